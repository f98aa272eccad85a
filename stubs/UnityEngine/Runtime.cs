// Stand-in for Unity's player loop internals: the scene registry, MonoBehaviour messages (Awake, Start, Update,
// OnDestroy, found by reflection), coroutines, Destroy (at the end of the frame, and every object on reset),
// Instantiate (deep copy of the serialized
// state) and the frame-pumped SynchronizationContext. Driven by EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    internal static class SceneRuntime
    {
        internal static readonly List<GameObject> SceneObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> MessageCache = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly FrameSynchronizationContext SyncContext = new FrameSynchronizationContext();

        // ---- messages ----

        private static MethodInfo FindMessage(Type type, string message)
        {
            var key = (type, message);
            if (MessageCache.TryGetValue(key, out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
            return MessageCache[key] = m;
        }

        // As Unity: an exception thrown by a message is logged and the loop goes on.
        internal static void Send(MonoBehaviour mb, string message)
        {
            var m = FindMessage(mb.GetType(), message);
            if (m == null) return;
            // The method must return void to be called here: any other return type fails to bind
            // and is logged as an exception. Unity runs a Start that returns IEnumerator as a
            // coroutine.
            try { ((Action)Delegate.CreateDelegate(typeof(Action), mb, m))(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // Awake on every not yet awoken MonoBehaviour of the active part of the hierarchy under go.
        internal static void Awaken(GameObject go)
        {
            // Only Awake is sent when an object wakes or is activated. Unity also sends OnEnable
            // to each enabled behaviour right after its Awake, and OnEnable or OnDisable on every
            // later change of activation.
            if (go.m_IsAsset || !go.activeInHierarchy) return;
            foreach (var c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_Awoken && mb)
                {
                    mb.m_Awoken = true;
                    Send(mb, "Awake");
                }
            }
            foreach (var child in go.transform.m_Children.ToArray()) Awaken(child.gameObject);
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (go.m_IsAsset) return;
            var now = go.activeInHierarchy;
            if (!wasActive && now) Awaken(go);
            // Deactivating an object stops the coroutines of its behaviours.
            else if (wasActive && !now)
                foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(true)) StopCoroutines(mb, null);
        }

        // ---- frame ----

        internal static void RunFrame(Action frameHook)
        {
            foreach (var mb in Behaviours.ToArray())
            {
                if (mb && mb.m_Awoken && !mb.m_Started && mb.isActiveAndEnabled)
                {
                    mb.m_Started = true;
                    Send(mb, "Start");
                }
            }
            // Only Start and Update are sent each frame here, whereas Unity also sends FixedUpdate
            // and LateUpdate.
            foreach (var mb in Behaviours.ToArray())
                if (mb && mb.m_Started && mb.isActiveAndEnabled) Send(mb, "Update");

            try { frameHook?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }

            foreach (var co in Coroutines.ToArray())
            {
                if (co.m_Done) continue;
                if (!co.m_Owner) co.Stop();
                else if (Ready(co)) Step(co);
            }
            Coroutines.RemoveAll(c => c.m_Done);

            SyncContext.Pump();

            foreach (var obj in PendingDestroys.ToArray()) DestroyNow(obj);
            PendingDestroys.Clear();
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            Coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in Coroutines)
                if (co.m_Owner == (object)owner && (routine == null || co.m_Stack.LastOrDefault() == routine)) co.Stop();
        }

        private static void Step(Coroutine co)
        {
            while (co.m_Stack.Count > 0)
            {
                var top = co.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.Stop();
                    return;
                }
                if (co.m_Done) return;
                if (!more) { co.m_Stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { co.m_Stack.Push(nested); continue; }
                co.m_Wait = y;
                co.m_WaitFrame = Time.frameCount;
                if (y is WaitForSeconds ws) co.m_WaitUntil = Time.s_Time + ws.m_Seconds;
                else if (y is WaitForSecondsRealtime wr) co.m_WaitUntil = Time.s_UnscaledTime + wr.waitTime;
                return;
            }
            co.m_Done = true;
            // Coroutines waiting for this one go on in the same frame.
            foreach (var waiting in Coroutines.ToArray())
                if (!waiting.m_Done && waiting.m_Wait == co && Time.frameCount > waiting.m_WaitFrame) Step(waiting);
        }

        private static bool Ready(Coroutine co)
        {
            if (Time.frameCount <= co.m_WaitFrame) return false;
            switch (co.m_Wait)
            {
                case WaitForSeconds _: return Time.s_Time >= co.m_WaitUntil - 1e-6;
                case WaitForSecondsRealtime _: return Time.s_UnscaledTime >= co.m_WaitUntil - 1e-6;
                case Coroutine c: return c.m_Done;
                default: return true;
            }
        }

        // ---- destroy ----

        internal static readonly List<Object> PendingDestroys = new List<Object>();

        private static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                go.transform.SetParent(null);
                DestroyTree(go);
            }
            else if (obj is Component c && !(c is Transform)) DestroyComponent(c);
            else obj.m_Destroyed = true;
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (var child in go.transform.m_Children.ToArray()) DestroyTree(child.gameObject);
            foreach (var c in go.m_Components.ToArray()) DestroyComponent(c);
            go.m_Destroyed = true;
            SceneObjects.Remove(go);
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb, null);
                // No OnDisable is sent before OnDestroy here, whereas Unity first sends OnDisable
                // to a behaviour that is active and enabled.
                if (mb.m_Awoken) Send(mb, "OnDestroy");
                Behaviours.Remove(mb);
            }
            if (!(c is Transform)) c.gameObject.m_Components.Remove(c);
            c.m_Destroyed = true;
        }

        internal static void Reset()
        {
            foreach (var go in SceneObjects.ToArray())
                if (go) DestroyTree(go);
            SceneObjects.Clear();
            PendingDestroys.Clear();
            Behaviours.Clear();
            Coroutines.Clear();
            SyncContext.Clear();
        }

        // ---- instantiate ----

        // A copy of a GameObject (or of a component's GameObject) and everything under it, without a parent, at the
        // original's world position and rotation.
        internal static T Instantiate<T>(T original) where T : Object
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            // Only a GameObject or a component can be copied here, since any other Object fails
            // the cast. Unity also clones other objects, such as a ScriptableObject.
            var srcGo = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var root = CloneTree(srcGo, map);
            foreach (var pair in map)
                if (pair.Key is Component c && !(c is Transform)) SerializedState.CopyFields(c, pair.Value, map);
            root.name = srcGo.name + "(Clone)";
            root.transform.localPosition = srcGo.transform.position;
            root.transform.localRotation = srcGo.transform.rotation;
            Awaken(root);
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, false)
            {
                layer = src.layer, tag = src.tag, hideFlags = src.hideFlags, isStatic = src.isStatic
            };
            go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (var c in src.m_Components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
                go.AddComponentInstance(copy);
                map[c] = copy;
            }
            foreach (var child in src.transform.m_Children)
            {
                CloneTree(child.gameObject, map).transform.SetParentCore(go.transform, false);
            }
            return go;
        }
    }

    // Which fields Unity serializes, and copying them (Instantiate) with references into the copied
    // hierarchy remapped.
    internal static class SerializedState
    {
        private static readonly Dictionary<Type, FieldInfo[]> Cache = new Dictionary<Type, FieldInfo[]>();
        private static readonly Type[] EngineBases =
        {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject),
            typeof(GameObject), typeof(Transform)
        };

        private static bool IsEngineType(Type t) => t.Assembly == typeof(Object).Assembly && t.Namespace != null &&
                                                    t.Namespace.StartsWith("UnityEngine");

        // Public and [SerializeField] fields of serializable types, inherited ones too; engine stand-in
        // classes keep all their state fields.
        internal static FieldInfo[] Fields(Type type)
        {
            if (Cache.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && Array.IndexOf(EngineBases, t) < 0 && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly || !IsSerializableType(f.FieldType)) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField)) || IsEngineType(t)) list.Add(f);
                }
            }
            list.Reverse();
            return Cache[type] = list.ToArray();
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (IsEngineType(t) && t.IsValueType) return true;
            var element = ElementType(t);
            if (element != null) return ElementType(element) == null && IsSerializableType(element);
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t) &&
                   (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null) &&
                   t.Namespace?.StartsWith("System") != true;
        }

        internal static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetElementType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map));
        }

        private static object CopyValue(object v, Type type, Dictionary<Object, Object> map)
        {
            // A null field stays null in the copy, whereas Unity's serializer gives a null field
            // of a [Serializable] class a new default instance.
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (type.IsPrimitive || type.IsEnum || v is string || IsEngineType(type)) return v;
            var element = ElementType(type);
            if (element != null)
            {
                var src = (IList)v;
                if (type.IsArray)
                {
                    var arr = Array.CreateInstance(element, src.Count);
                    for (var i = 0; i < src.Count; i++) arr.SetValue(CopyValue(src[i], element, map), i);
                    return arr;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in src) list.Add(CopyValue(item, element, map));
                return list;
            }
            var copy = Activator.CreateInstance(v.GetType(), true);
            CopyFields(v, copy, map);
            return copy;
        }
    }

    // Single-threaded context pumped once per frame, so an await continuation resumes on the frame loop.
    internal sealed class FrameSynchronizationContext : SynchronizationContext
    {
        private readonly Queue<(SendOrPostCallback, object)> _queue = new Queue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_queue) _queue.Enqueue((d, state));
        }

        /// <summary>
        /// The callback runs at once on the calling thread. Unity's context queues a Send from
        /// another thread and blocks that thread until the main thread runs the callback.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state) => d(state);
        public override SynchronizationContext CreateCopy() => this;

        internal void Pump()
        {
            (SendOrPostCallback, object)[] items;
            lock (_queue)
            {
                items = _queue.ToArray();
                _queue.Clear();
            }
            foreach (var (d, state) in items)
            {
                try { d(state); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal void Clear()
        {
            lock (_queue) _queue.Clear();
        }
    }
}
