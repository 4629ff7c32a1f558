// Stand-in for UnityEngine.LineRenderer (the Unity engine is not available here): it keeps its
// points, widths and colours (nothing is drawn).
using System;

namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
        // A new line renderer has two points, (0,0,0) and (0,0,1), and width 1, as Unity's.
        [SerializeField] private Vector3[] m_Positions = { Vector3.zero, Vector3.forward };
        [SerializeField] private float m_StartWidth = 1f;
        [SerializeField] private float m_EndWidth = 1f;
        [SerializeField] private float m_WidthMultiplier = 1f;
        [SerializeField] private Color m_StartColor = Color.white;
        [SerializeField] private Color m_EndColor = Color.white;
        [SerializeField] private bool m_UseWorldSpace = true;
        [SerializeField] private bool m_Loop;

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { var p = m_Positions; Array.Resize(ref p, Math.Max(0, value)); m_Positions = p; }
        }

        public float startWidth { get { return m_StartWidth; } set { m_StartWidth = value; } }
        public float endWidth { get { return m_EndWidth; } set { m_EndWidth = value; } }
        public float widthMultiplier { get { return m_WidthMultiplier; } set { m_WidthMultiplier = value; } }
        public Color startColor { get { return m_StartColor; } set { m_StartColor = value; } }
        public Color endColor { get { return m_EndColor; } set { m_EndColor = value; } }
        public bool useWorldSpace { get { return m_UseWorldSpace; } set { m_UseWorldSpace = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length) throw new ArgumentOutOfRangeException(nameof(index), "LineRenderer.SetPosition index out of bounds");
            var p = (Vector3[])m_Positions.Clone();
            p[index] = position;
            m_Positions = p;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= m_Positions.Length) throw new ArgumentOutOfRangeException(nameof(index), "LineRenderer.GetPosition index out of bounds");
            return m_Positions[index];
        }

        /// <summary>Sets the first positions.Length points (up to positionCount), as Unity does.</summary>
        public void SetPositions(Vector3[] positions)
        {
            var p = (Vector3[])m_Positions.Clone();
            Array.Copy(positions, p, Math.Min(positions.Length, p.Length));
            m_Positions = p;
        }

        /// <summary>
        /// Unlike Unity, which takes the bounds from the line it renders, this box covers only the
        /// stored points (moved to world space when useWorldSpace is off), grown by the wider of
        /// the two end widths times widthMultiplier.
        /// </summary>
        public override Bounds bounds
        {
            get
            {
                if (m_Positions.Length == 0) return base.bounds;
                var m = m_UseWorldSpace ? Matrix4x4.identity : transform.localToWorldMatrix;
                var b = new Bounds(m.MultiplyPoint3x4(m_Positions[0]), Vector3.zero);
                foreach (var p in m_Positions) b.Encapsulate(m.MultiplyPoint3x4(p));
                b.Expand(Math.Max(m_StartWidth, m_EndWidth) * m_WidthMultiplier);
                return b;
            }
        }
    }
}
