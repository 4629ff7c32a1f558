// Stand-in for UnityEngine.Resources and TextAsset (the Unity engine is not available here).
// Resources.Load<GameObject>(path) reads Resources/<path>.prefab beside the assemblies: a small
// JSON file naming the components of the root (and of named children), where needed their local
// positions and values of their serialized fields (for a reference, the path of the object in the
// prefab); the rest of the tree comes from serialized-field filling.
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
            if (json["position"] is JArray p) go.transform.localPosition = new Vector3((float)p[0], (float)p[1], (float)p[2]);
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
                    var c = go.GetComponent(type);
                    if (c == null) Engine.AddComponent(go, type, true, null, added => SetFields(added, fields));
                    else SetFields(c, fields);
                }
            }
            return go;
        }

        /// <summary>
        /// Field values of a prefab's component, set before the empty ones are filled. A string for
        /// a field of an object type is the path of that object from the component's object ("" for
        /// the object itself: a reference to an object elsewhere in the prefab), or from the prefab's
        /// root when it starts with "/".
        /// </summary>
        private static void SetFields(Component c, JObject fields)
        {
            if (fields == null) return;
            foreach (var field in fields.Properties())
            {
                var f = Engine.SerializedFields(c.GetType()).First(x => x.Name == field.Name);
                if (typeof(Object).IsAssignableFrom(f.FieldType) && field.Value.Type == JTokenType.String)
                {
                    string path = (string)field.Value;
                    var from = path.StartsWith("/") ? c.transform.root : c.transform;
                    path = path.TrimStart('/');
                    var target = (path.Length == 0 ? from : from.Find(path))?.gameObject ?? throw new InvalidDataException("No object at " + path);
                    f.SetValue(c, f.FieldType == typeof(GameObject) ? target : target.GetComponent(f.FieldType) ?? Engine.AddComponent(target, f.FieldType, true));
                }
                else f.SetValue(c, field.Value.ToObject(f.FieldType));
            }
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
