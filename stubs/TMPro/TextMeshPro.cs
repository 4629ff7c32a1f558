// Stand-in for TextMesh Pro's TMP_Text and TextMeshProUGUI: the text, its size, and a plain
// estimate of its preferred size from the characters and the font size (no font is read).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected float m_fontSize = 36f;

        public virtual string text { get { return m_text; } set { if (m_text == value) return; m_text = value; SetVerticesDirty(); } }
        public float fontSize { get { return m_fontSize; } set { m_fontSize = value; SetVerticesDirty(); } }

        public float preferredWidth => GetPreferredValues(m_text).x;
        public float preferredHeight => GetPreferredValues(m_text).y;

        /// <summary>
        /// Width of the longest line and height of all lines, unwrapped: a wide (CJK) character
        /// counts one em, any other 0.55 em; a line is 1.2 em high.
        /// </summary>
        public Vector2 GetPreferredValues(string text)
        {
            if (string.IsNullOrEmpty(text)) return Vector2.zero;
            float width = 0f, line = 0f;
            int lines = 1;
            foreach (char c in text)
            {
                if (c == '\n') { lines++; line = 0f; continue; }
                if (c == '\r') continue;
                line += (IsWide(c) ? 1f : 0.55f) * m_fontSize;
                if (line > width) width = line;
            }
            return new Vector2(width, lines * 1.2f * m_fontSize);
        }

        private static bool IsWide(char c) => c >= 0x1100 && (c <= 0x115F || (c >= 0x2E80 && c <= 0xA4CF) || (c >= 0xAC00 && c <= 0xD7A3) || (c >= 0xF900 && c <= 0xFAFF) || (c >= 0xFE30 && c <= 0xFE4F) || (c >= 0xFF00 && c <= 0xFF60) || (c >= 0xFFE0 && c <= 0xFFE6));
    }

    public class TextMeshProUGUI : TMP_Text
    {
        /// <summary>Text draws glyphs, not a quad: no mesh here.</summary>
        protected override void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }
}
