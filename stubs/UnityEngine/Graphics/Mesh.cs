// Stand-in for UnityEngine.Mesh, MeshFilter, Renderer and MeshRenderer (the Unity engine is not
// available here): meshes hold real vertices and triangles.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Mesh : Object
    {
        [SerializeField] private Vector3[] m_Vertices = new Vector3[0];
        [SerializeField] private int[] m_Triangles = new int[0];
        [SerializeField] private Vector3[] m_Normals = new Vector3[0];
        [SerializeField] private Vector2[] m_UV = new Vector2[0];

        public IndexFormat indexFormat { get; set; }
        public Bounds bounds { get; set; }
        public int vertexCount => m_Vertices.Length;
        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])value.Clone(); } }
        public int[] triangles { get { return (int[])m_Triangles.Clone(); } set { m_Triangles = (int[])value.Clone(); } }
        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = (Vector3[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = (Vector2[])value.Clone(); } }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (var v in m_Vertices) b.Encapsulate(v);
            bounds = b;
        }

        public void RecalculateNormals()
        {
            var normals = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                var n = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                normals[a] += n; normals[b] += n; normals[c] += n;
            }
            for (int i = 0; i < normals.Length; i++) normals[i] = normals[i].normalized;
            m_Normals = normals;
        }
    }

    public class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;
        public Mesh mesh { get { return m_Mesh; } set { m_Mesh = value; } }
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
    }

    public class Renderer : Component
    {
        [SerializeField] private Material m_Material;
        [SerializeField] private bool m_Enabled = true;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public Material material { get { return m_Material ?? (m_Material = new Material()); } set { m_Material = value; } }
        public Material sharedMaterial { get { return m_Material; } set { m_Material = value; } }
    }

    public class MeshRenderer : Renderer
    {
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
}
