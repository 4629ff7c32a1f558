// Stand-in for UnityEngine.Shader (the Unity engine is not available here): nothing is drawn, so
// a shader is only its name; property names map to stable ids.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        private static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        private Shader() { }

        /// <summary>Every name gives a shader, since none is compiled here.</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_Shaders)
            {
                if (!s_Shaders.TryGetValue(name, out var shader) || !shader) s_Shaders[name] = shader = new Shader { name = name };
                return shader;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out int id))
                {
                    id = s_Ids.Count + 1;
                    s_Ids[name] = id;
                    s_Names[id] = name;
                }
                return id;
            }
        }

        internal static string IdToName(int id)
        {
            lock (s_Ids) return s_Names.TryGetValue(id, out var n) ? n : null;
        }
    }
}
