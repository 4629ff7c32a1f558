// Stand-in for UnityEngine.Material (the Unity engine is not available here): it keeps the
// values set on it.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        [SerializeField] private Color m_Color = Color.white;
        private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        public Material() { }
        public Material(Material source) { if (source != null) { m_Color = source.m_Color; m_Values = new Dictionary<string, object>(source.m_Values); } }

        public Color color { get { return m_Color; } set { m_Color = value; } }

        public void SetColor(string name, Color value) { if (name == "_Color") m_Color = value; m_Values[name] = value; }
        public Color GetColor(string name) => name == "_Color" ? m_Color : m_Values.TryGetValue(name, out var v) ? (Color)v : Color.clear;
        public void SetTextureScale(string name, Vector2 value) => m_Values[name + "_ST"] = value;
        public Vector2 GetTextureScale(string name) => m_Values.TryGetValue(name + "_ST", out var v) ? (Vector2)v : Vector2.one;
    }
}
