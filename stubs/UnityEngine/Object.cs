// Stand-in for Unity's object model: UnityEngine.Object (destroyed objects compare equal to null),
// GameObject, Component, Behaviour, MonoBehaviour (coroutines), ScriptableObject, the yield instructions,
// HideFlags, the serialization attributes and ISerializationCallbackReceiver.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Object reads as null once m_Destroyed is set, through ==, the bool conversion and Equals.
    /// Each GameObject that is not an asset template joins SceneRuntime.SceneObjects, and each
    /// MonoBehaviour added to one joins SceneRuntime.Behaviours. Adding a component to an object
    /// that is active in the hierarchy has SceneRuntime awaken it. Coroutines are stacks of
    /// enumerators that SceneRuntime runs, and Destroy queues objects for SceneRuntime.
    /// </summary>
    public class Object
    {
        internal bool m_Destroyed;
        private string m_Name = "";

        public virtual string name { get => m_Name; set => m_Name = value ?? ""; }
        public HideFlags hideFlags { get; set; }

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && m_Destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => $"{name} ({GetType().FullName})";

        // One scene only: nothing is unloaded on a scene change.
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original) where T : Object => SceneRuntime.Instantiate(original);

        // As in Unity, the object goes at the end of the current frame (OnDestroy runs, then it reads as null).
        public static void Destroy(Object obj) => SceneRuntime.PendingDestroys.Add(obj);

        // Components of active scene objects only (no assets, nothing inactive).
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object =>
            SceneRuntime.SceneObjects.Where(go => go && go.activeInHierarchy)
                .SelectMany(go => go.m_Components).OfType<T>().Where(c => c).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;    // a loaded prefab template: never awoken or updated

        public Transform transform { get; }
        /// <summary>
        /// Any int is kept, while Unity rejects layers outside 0..31 with an error.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted and compared, unlike Unity, whose setter throws for a tag the
        /// project does not define.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool isStatic { get; set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var t in components) AddComponent(t);
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            m_IsAsset = asset;
            transform = new Transform();
            transform.Attach(this);
            m_Components.Add(transform);
            if (!asset) SceneRuntime.SceneObjects.Add(this);
        }

        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            var was = activeInHierarchy;
            m_ActiveSelf = value;
            SceneRuntime.ActiveChanged(this, was);
        }

        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            AddComponentInstance(c);
            if (!m_IsAsset && activeInHierarchy) SceneRuntime.Awaken(this);
            return c;
        }

        internal void AddComponentInstance(Component c)
        {
            c.Attach(this);
            m_Components.Add(c);
            if (c is MonoBehaviour mb && !m_IsAsset) SceneRuntime.Behaviours.Add(mb);
        }

        public T GetComponent<T>() => m_Components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => m_Components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => m_Components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        // Depth first, self included; without includeInactive only objects active in the hierarchy.
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            Collect(transform, includeInactive, result);
            return result.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            result.AddRange(t.gameObject.GetComponents<T>());
            foreach (var child in t.m_Children.ToArray()) Collect(child, includeInactive, result);
        }
    }

    public class Component : Object
    {
        private GameObject m_GameObject;

        internal void Attach(GameObject go) => m_GameObject = go;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;
        public override string name { get => m_GameObject?.name; set { if (m_GameObject != null) m_GameObject.name = value; } }
        public bool CompareTag(string t) => m_GameObject.CompareTag(t);

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain flag here: setting it calls no OnEnable or OnDisable, which Unity does when a
        /// behaviour is enabled or disabled.
        /// </summary>
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (gameObject.m_IsAsset || !gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return SceneRuntime.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.m_Owner == this) routine.Stop(); }
        public void StopAllCoroutines() => SceneRuntime.StopCoroutines(this, null);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        /// <summary>
        /// Only constructs the object, unlike Unity, whose CreateInstance also calls Awake and
        /// OnEnable on the new instance.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    // A running coroutine: a stack of enumerators (nested IEnumerators run inside it).
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal int m_WaitFrame;
        internal double m_WaitUntil;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_Owner = owner; m_Stack.Push(routine); }
        internal void Stop() { m_Done = true; m_Stack.Clear(); }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) => m_Seconds = seconds;
    }

    public class WaitForSecondsRealtime
    {
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) => waitTime = time;
    }

    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    // Unity runs such static methods at start; the one caller puts it on an instance method, so nothing runs it.
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute { }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
