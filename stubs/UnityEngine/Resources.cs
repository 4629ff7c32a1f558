// Stand-in for UnityEngine.Resources and TextAsset (the Unity engine is not available here).
// Resources.Load<GameObject>(path) reads Resources/<path>.prefab beside the assemblies: a small
// JSON file naming the components of the root (and of named children) and, where needed, values
// of their serialized fields (a reference: the path of an object under the component's); the
// rest of the tree comes from serialized-field filling.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;
        public TextAsset(string text) { m_Bytes = System.Text.Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public string text => System.Text.Encoding.UTF8.GetString(m_Bytes);
        public byte[] bytes => m_Bytes;
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

        public static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type type)
        {
            string key = type.FullName + ":" + path;
            if (s_Cache.TryGetValue(key, out var cached) && cached) return cached;
            Object result = null;
            string prefab = Path.Combine(Root, path + ".prefab");
            if ((type == typeof(GameObject) || type == typeof(Object)) && File.Exists(prefab))
            {
                result = LoadPrefab(prefab, Path.GetFileName(path));
            }
            else if (typeof(Component).IsAssignableFrom(type) && File.Exists(prefab))
            {
                result = ((GameObject)Load(path, typeof(GameObject))).GetComponent(type);
            }
            else
            {
                string dir = Path.GetDirectoryName(Path.Combine(Root, path));
                string file = Directory.Exists(dir)
                    ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault(f => !f.EndsWith(".prefab"))
                    : null;
                if (file != null && type.IsAssignableFrom(typeof(TextAsset)))
                {
                    result = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
                }
                else if (HostAssetLoader != null)
                {
                    result = HostAssetLoader(path, type, file);
                }
            }
            if (result != null) s_Cache[key] = result;
            return result;
        }

        /// <summary>Other stand-in parts load their own asset types (textures, sprites) through this: (path, type, file or null).</summary>
        internal static Func<string, Type, string, Object> HostAssetLoader;

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        public static void UnloadAsset(Object asset) { }

        internal static void Reset() => s_Cache.Clear();

        private static GameObject LoadPrefab(string file, string name)
        {
            var json = JObject.Parse(File.ReadAllText(file));
            bool building = Engine.BuildingAsset;
            Engine.BuildingAsset = true;
            try
            {
                return Build(json, name, null);
            }
            finally
            {
                Engine.BuildingAsset = building;
            }
        }

        private static GameObject Build(JObject json, string defaultName, Transform parent)
        {
            var go = new GameObject((string)json["name"] ?? defaultName);
            if (json["rect"]?.Value<bool>() == true) go.AddComponent<RectTransform>();
            if (json["layer"] != null) go.layer = json["layer"].Value<int>();
            if (json["active"] != null) go.m_ActiveSelf = json["active"].Value<bool>();
            if (parent != null) go.transform.SetParent(parent, false);
            if (json["children"] is JArray children)
            {
                foreach (JObject child in children) Build(child, "GameObject", go.transform);
            }
            if (json["components"] is JArray components)
            {
                foreach (var entry in components)
                {
                    string typeName = entry.Type == JTokenType.String ? (string)entry : (string)entry["type"];
                    var type = FindType(typeName) ?? throw new InvalidDataException("Unknown component type " + typeName + " in " + defaultName);
                    var fields = (entry as JObject)?["fields"] as JObject;
                    // Field values are set before the empty references are filled, so a reference
                    // the prefab gives is not also made as a child.
                    Action<Component> set = c =>
                    {
                        if (fields == null) return;
                        foreach (var field in fields.Properties())
                        {
                            var f = Engine.SerializedFields(type).First(x => x.Name == field.Name);
                            f.SetValue(c, Reference(go, f.FieldType, field.Value) ?? field.Value.ToObject(f.FieldType));
                        }
                    };
                    var existing = go.GetComponent(type);
                    if (existing != null) set(existing);
                    else Engine.AddComponent(go, type, true, null, set);
                }
            }
            return go;
        }

        /// <summary>
        /// A reference field's value is the path of an object under the component's object (the
        /// prefab's children), "" for the object itself: that object, or its component of the
        /// field's type (added when it has none).
        /// </summary>
        private static object Reference(GameObject go, Type type, JToken value)
        {
            if (value.Type != JTokenType.String || !(type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))) return null;
            string path = (string)value;
            var target = path.Length == 0 ? go.transform : go.transform.Find(path) ?? throw new InvalidDataException("No object " + path + " under " + go.name);
            if (type == typeof(GameObject)) return target.gameObject;
            return target.GetComponent(type) ?? target.gameObject.AddComponent(type);
        }

        internal static Type FindType(string name)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                var t = asm.GetType(name, false);
                if (t != null) return t;
            }
            return null;
        }
    }
}
