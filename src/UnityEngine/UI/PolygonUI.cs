/*
 * Draws a filled polygon from m_Vertexs as a UI graphic and limits raycast hits to that outline.
 * DrawPolygon stores the vertices, keeps a 2D copy in _points for hit tests and marks the vertices
 * dirty, so OnPopulateMesh rebuilds the mesh.
 */
using DordaTra.Common.Utils;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(CanvasRenderer))]
    public class PolygonUI : MaskableGraphic, ICanvasRaycastFilter
    {
        [SerializeField] private Vector3[] m_Vertexs;

        private Vector2[] _points;

        public float scaleFactor { get; set; } = 1f;

        public void DrawPolygon(Vector3[] vertexs)
        {
            m_Vertexs = vertexs;
            _points = new Vector2[m_Vertexs.Length];
            for (int i = 0, count = _points.Length; i < count; i++)
            {
                // The z of each vertex is dropped when copied into _points.
                _points[i] = m_Vertexs[i];
            }

            SetVerticesDirty();
        }

        private void RecalcBounds()
        {
            Vector3 min = Vector3.one * float.MaxValue;
            Vector3 max = Vector3.one * float.MinValue;
            foreach (var position in m_Vertexs)
            {
                min = Vector3.Min(min, position);
                max = Vector3.Max(max, position);
            }

            // Size is the bounding box: vertices (0,0), (4,0), (0,3) give sizeDelta (4, 3), with z
            // discarded.
            rectTransform.sizeDelta = max - min;
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            Color32 color32 = color;
            vh.Clear();
            for (int i = 0, count = m_Vertexs.Length; i < count; i++)
            {
                vh.AddVert(m_Vertexs[i], color32, new Vector2(0f, 0f));
            }

            // Fans triangles out from vertex 0, n-2 of them: 5 vertices give (1,2,0), (2,3,0),
            // (3,4,0), which matches the outline for convex polygons.
            for (int i = 0, count = m_Vertexs.Length; i < count - 2; i++)
            {
                vh.AddTriangle(i + 1, i + 2, (0));
            }
        }

        void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            for (int i = 0, count = m_Vertexs.Length; i < count; i++)
            {
                Gizmos.DrawSphere(m_Vertexs[i], 0.1f);
            }
        }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            var globalMousePos = eventCamera.ScreenToWorldPoint(sp);
            // Scales the world point by 1/scaleFactor and flattens z before testing it against
            // _points.
            globalMousePos /= scaleFactor;
            globalMousePos.z = 0;
            return GeometryUtil.ContainsPoint(_points, globalMousePos);
        }
    }
}
