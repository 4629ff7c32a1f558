// Stand-in for UnityEngine.Material (the Unity engine is not available here): it keeps the
// shader and the property values set on it (nothing is drawn with them).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private static readonly int s_Color = Shader.PropertyToID("_Color");
        private static readonly int s_MainTex = Shader.PropertyToID("_MainTex");

        // Replaced, never changed in place, on each write: Instantiate's member-wise copy may share it.
        private Dictionary<int, object> m_Values = new Dictionary<int, object>();

        public Material() { }
        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            if (source == null) return;
            shader = source.shader;
            m_Values = new Dictionary<int, object>(source.m_Values);
            name = source.name;
        }

        public Shader shader { get; set; }

        public Color color { get { return GetColor(s_Color); } set { SetColor(s_Color, value); } }
        public Texture mainTexture { get { return GetTexture(s_MainTex); } set { SetTexture(s_MainTex, value); } }

        private void Set(int id, object value) => m_Values = new Dictionary<int, object>(m_Values) { [id] = value };
        private T Get<T>(int id, T fallback) => m_Values.TryGetValue(id, out var v) && v is T t ? t : fallback;

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => Set(nameID, value);
        public Color GetColor(int nameID) => Get(nameID, nameID == s_Color ? Color.white : Color.clear);

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => Set(nameID, value);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => Get(nameID, 0f);

        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => Set(nameID, value);

        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => Set(nameID, value);
        public Texture GetTexture(int nameID) { var t = Get<Texture>(nameID, null); return t ? t : null; }

        // Tiling and offset are kept as Unity keeps them, in the "<name>_ST" vector (scale xy, offset zw).
        private int StId(int nameID) => Shader.PropertyToID(Shader.IdToName(nameID) + "_ST");

        public void SetTextureScale(string name, Vector2 value) => SetTextureScale(Shader.PropertyToID(name), value);
        public void SetTextureScale(int nameID, Vector2 value) { var st = GetST(nameID); Set(StId(nameID), new Vector4(value.x, value.y, st.z, st.w)); }

        private Vector4 GetST(int nameID) => Get(StId(nameID), new Vector4(1f, 1f, 0f, 0f));
    }
}
