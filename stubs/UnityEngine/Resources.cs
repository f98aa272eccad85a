// Stand-in for Unity's Resources API: assets are files under EngineHost.AssetRoot, loaded once and shared.
//
// Asset file format (paths are relative to the root, '/' separated, without extension, as for Resources.Load):
// - `x.json` whose top-level object has "$type" (a full C# type name, searched in every loaded assembly; engine
//   types may omit "UnityEngine.") is an asset of that type, named after the file. Its other keys are the
//   serialized fields as Unity serializes them: public and [SerializeField] fields, inherited ones too, no
//   [NonSerialized], readonly or unserializable (e.g. Dictionary, decimal) ones. Values: numbers, strings,
//   enums by name or number, lists/arrays as JSON arrays, nested [Serializable] classes/structs as objects,
//   Unity structs as {"x":..,"y":..} (Color {"r","g","b","a"}). For engine classes (AudioSource, BoxCollider,
//   AnimationClip, AnimationCurve {"keys":[{"time","value"}]} ...) the keys may also be their properties
//   ("volume", "center", "length", "isLooping", "enabled"). ISerializationCallbackReceiver.OnAfterDeserialize
//   runs after the fields are set. Unknown keys are reported with Debug.LogWarning.
// - Reference: a field of a UnityEngine.Object type holds the path of another asset ("Settings/Monster_1"),
//   loaded once and shared; a Component-typed field given a prefab path gets that component of the prefab root.
//   A path with no file for an art type (Texture, Texture2D, Sprite, Mesh, Material, Shader, AudioClip,
//   AnimationClip) gives a blank object named after the path's last part (a missing AnimationClip lasts 1 s).
// - Prefab: "$type":"GameObject" with optional "layer", "tag", "active" (default true), local "position",
//   "rotation" (Euler degrees {"x","y","z"}), "scale", "components": [{"$type":..., fields}] and "children":
//   [GameObjects, each with a "name"]. The root is named after the file. A prefab is an inactive template:
//   nothing in it is awoken or updated; Object.Instantiate makes live copies.
// - In-prefab reference: a GameObject/Component/Transform field whose value starts with '#' names an object
//   of the same prefab by its child path from the root: "#" is the root, "#Body/Head" = root.Find("Body/Head");
//   a Component-typed field gets that object's component of the field's type.
// - Text: `x.txt`, `x.xml`, `x.bytes`, `x.csv`, or a `x.json` without "$type", is a TextAsset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
    }

    public static class Resources
    {
        private static readonly string[] Extensions = { ".json", ".txt", ".xml", ".bytes", ".csv" };
        private static readonly Type[] ArtTypes =
        {
            typeof(Texture), typeof(Texture2D), typeof(Sprite), typeof(Mesh), typeof(Material), typeof(Shader),
            typeof(AudioClip), typeof(AnimationClip)
        };
        private static readonly Dictionary<string, Object> Cache = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Type> TypeCache = new Dictionary<string, Type>();

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            var obj = LoadPath(path);
            if (obj == null && ArtTypes.Contains(systemTypeInstance)) obj = Placeholder(path, systemTypeInstance);
            return systemTypeInstance.IsInstanceOfType(obj) ? obj : null;
        }

        // Every asset under the folder and its subfolders ("" = all), in path order.
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var dir = Path.Combine(EngineHost.AssetRoot, path ?? "");
            if (!Directory.Exists(dir)) return Array.Empty<Object>();
            return Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories)
                .Where(f => Extensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .Select(f => Path.ChangeExtension(Path.GetRelativePath(EngineHost.AssetRoot, f), null).Replace('\\', '/'))
                .Distinct().OrderBy(p => p, StringComparer.Ordinal)
                .Select(LoadPath).Where(systemTypeInstance.IsInstanceOfType).ToArray();
        }

        // Everything loaded stays referenced by the cache: nothing to unload.
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();

        internal static void Reset()
        {
            foreach (var obj in Cache.Values)
            {
                if (obj is GameObject go) foreach (var t in go.GetComponentsInChildren<Transform>(true)) Mark(t.gameObject);
                obj.m_Destroyed = true;
            }
            Cache.Clear();
        }

        private static void Mark(GameObject go)
        {
            foreach (var c in go.m_Components) c.m_Destroyed = true;
            go.m_Destroyed = true;
        }

        private static Object Placeholder(string path, Type type)
        {
            var obj = (Object)Activator.CreateInstance(type, true);
            obj.name = path.Substring(path.LastIndexOf('/') + 1);
            if (obj is AnimationClip clip) clip.length = 1f;
            return Cache[path] = obj;
        }

        private static Object LoadPath(string path)
        {
            path = path.Trim('/');
            if (Cache.TryGetValue(path, out var cached) && cached) return cached;
            var file = Extensions.Select(e => Path.Combine(EngineHost.AssetRoot, path + e)).FirstOrDefault(File.Exists);
            if (file == null) return null;
            var text = File.ReadAllText(file);
            var name = Path.GetFileName(path);
            JObject json = null;
            if (file.EndsWith(".json"))
            {
                try { json = JToken.Parse(text) as JObject; }
                catch (Newtonsoft.Json.JsonReaderException e) { throw new FormatException($"Asset '{path}': {e.Message}", e); }
            }
            if (json == null || json["$type"] == null) return Cache[path] = new TextAsset(text) { name = name };
            return new AssetReader(path).Read(json, name);
        }

        internal static Type FindType(string name)
        {
            if (TypeCache.TryGetValue(name, out var type)) return type;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = asm.GetType(name) ?? asm.GetType("UnityEngine." + name);
                if (type != null) break;
            }
            return TypeCache[name] = type ?? throw new TypeLoadException($"Asset type '{name}' not found.");
        }

        // Reads one asset file: the object (and for a prefab its hierarchy), then its fields.
        private sealed class AssetReader
        {
            private readonly string _path;
            private GameObject _root;
            private readonly List<(object target, JObject json)> _pending = new List<(object, JObject)>();

            internal AssetReader(string path) => _path = path;

            internal Object Read(JObject json, string name)
            {
                var type = FindType((string)json["$type"]);
                Object obj;
                if (type == typeof(GameObject)) obj = _root = BuildObject(json, name);
                else
                {
                    obj = (Object)Activator.CreateInstance(type, true);
                    obj.name = name;
                    _pending.Add((obj, json));
                }
                Cache[_path] = obj;
                foreach (var (target, j) in _pending) ReadInto(target, j);
                return obj;
            }

            private GameObject BuildObject(JObject json, string name)
            {
                var go = new GameObject(name, true);
                go.layer = (int?)json["layer"] ?? 0;
                go.tag = (string)json["tag"] ?? "Untagged";
                go.m_ActiveSelf = (bool?)json["active"] ?? true;
                var t = go.transform;
                if (json["position"] != null) t.localPosition = (Vector3)ReadValue(json["position"], typeof(Vector3));
                if (json["rotation"] != null) t.localEulerAngles = (Vector3)ReadValue(json["rotation"], typeof(Vector3));
                if (json["scale"] != null) t.localScale = (Vector3)ReadValue(json["scale"], typeof(Vector3));
                foreach (JObject cj in json["components"] ?? new JArray())
                {
                    var c = (Component)Activator.CreateInstance(FindType((string)cj["$type"]), true);
                    go.AddComponentInstance(c);
                    _pending.Add((c, cj));
                }
                foreach (JObject child in json["children"] ?? new JArray())
                    BuildObject(child, (string)child["name"] ?? "GameObject").transform.SetParentCore(t, false);
                return go;
            }

            private void ReadInto(object target, JObject json)
            {
                var type = target.GetType();
                var fields = SerializedState.Fields(type);
                foreach (var prop in json.Properties())
                {
                    if (prop.Name == "$type") continue;
                    var f = Array.Find(fields, x => x.Name == prop.Name);
                    if (f != null)
                    {
                        f.SetValue(target, ReadValue(prop.Value, f.FieldType));
                        continue;
                    }
                    var p = type.GetProperty(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    var setter = p?.GetSetMethod(true);
                    if (setter != null && p.DeclaringType.Assembly == typeof(Object).Assembly)
                        setter.Invoke(target, new[] { ReadValue(prop.Value, p.PropertyType) });
                    else Debug.LogWarning($"Asset '{_path}': {type.Name} has no serialized field '{prop.Name}'.");
                }
                if (target is ISerializationCallbackReceiver r) r.OnAfterDeserialize();
            }

            private object ReadValue(JToken token, Type type)
            {
                if (token == null || token.Type == JTokenType.Null)
                    return type.IsValueType ? Activator.CreateInstance(type) : null;
                if (typeof(Object).IsAssignableFrom(type)) return Reference((string)token, type);
                if (type.IsEnum)
                    return token.Type == JTokenType.String ? Enum.Parse(type, (string)token) : Enum.ToObject(type, (long)token);
                if (type.IsPrimitive || type == typeof(string)) return token.ToObject(type);
                var element = SerializedState.ElementType(type);
                if (element != null)
                {
                    var items = ((JArray)token).Select(t => ReadValue(t, element)).ToList();
                    if (type.IsArray)
                    {
                        var arr = Array.CreateInstance(element, items.Count);
                        for (var i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                        return arr;
                    }
                    var list = (IList)Activator.CreateInstance(type);
                    foreach (var item in items) list.Add(item);
                    return list;
                }
                var value = Activator.CreateInstance(type, true);
                ReadInto(value, (JObject)token);
                return value;
            }

            private Object Reference(string path, Type type)
            {
                if (string.IsNullOrEmpty(path)) return null;
                Object obj;
                if (path.StartsWith("#"))
                {
                    var t = _root == null ? null : path.Length == 1 ? _root.transform : _root.transform.Find(path.Substring(1));
                    if (t == null) throw new FormatException($"Asset '{_path}': no object '{path}' in the prefab.");
                    obj = t.gameObject;
                }
                else obj = Load(path, typeof(Object)) ?? (ArtTypes.Contains(type) ? Placeholder(path, type) : null);
                if (obj is GameObject go && typeof(Component).IsAssignableFrom(type)) obj = go.GetComponent(type);
                if (obj == null || !type.IsInstanceOfType(obj))
                    Debug.LogWarning($"Asset '{_path}': reference '{path}' is not a {type.Name}.");
                return type.IsInstanceOfType(obj) ? obj : null;
            }
        }
    }
}
