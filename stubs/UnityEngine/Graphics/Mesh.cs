// Stand-in for UnityEngine.Mesh, MeshFilter, Renderer and MeshRenderer (the Unity engine is not
// available here): meshes hold real vertices and triangles (per sub-mesh); renderers keep their
// materials and give world bounds, and draw nothing.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Mesh : Object
    {
        // Arrays are replaced, never changed in place: Instantiate's member-wise copy may share them.
        [SerializeField] private Vector3[] m_Vertices = new Vector3[0];
        [SerializeField] private int[][] m_SubMeshes = { new int[0] };
        [SerializeField] private Vector3[] m_Normals = new Vector3[0];
        [SerializeField] private Vector2[] m_UV = new Vector2[0];
        [SerializeField] private Vector2[] m_UV2 = new Vector2[0];
        [SerializeField] private Color[] m_Colors = new Color[0];

        /// <summary>Raised on every change of vertices or triangles (mesh colliders rebuild their search tree).</summary>
        internal int m_Version;

        public Mesh() { }

        /// <summary>
        /// This value is only stored: under UInt16 this stub still accepts more than 65535
        /// vertices, which Unity refuses for 16-bit indices.
        /// </summary>
        public IndexFormat indexFormat { get; set; }
        public Bounds bounds { get; set; }
        public int vertexCount => m_Vertices.Length;

        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])value.Clone(); m_Version++; } }
        /// <summary>
        /// Normals, uv, uv2 and colors arrays of any length are kept here, while Unity rejects,
        /// with an error, such arrays whose size differs from the vertex count.
        /// </summary>
        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = (Vector3[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = (Vector2[])value.Clone(); } }
        public Vector2[] uv2 { get { return (Vector2[])m_UV2.Clone(); } set { m_UV2 = (Vector2[])value.Clone(); } }
        public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = (Color[])value.Clone(); } }

        /// <summary>All sub-meshes' triangles one after another; setting makes a single sub-mesh.</summary>
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (var s in m_SubMeshes) all.AddRange(s);
                return all.ToArray();
            }
            set
            {
                if (!CheckIndices(value)) return;
                m_SubMeshes = new[] { (int[])value.Clone() };
                m_Version++;
                RecalculateBounds();
            }
        }

        public int subMeshCount
        {
            get { return m_SubMeshes.Length; }
            set
            {
                var subs = new int[System.Math.Max(0, value)][];
                for (int i = 0; i < subs.Length; i++) subs[i] = i < m_SubMeshes.Length ? m_SubMeshes[i] : new int[0];
                m_SubMeshes = subs;
                m_Version++;
            }
        }

        internal Vector3[] VerticesNoCopy => m_Vertices;
        internal int[][] SubMeshesNoCopy => m_SubMeshes;
        internal Vector2[] UVNoCopy => m_UV;

        private bool CheckIndices(int[] indices)
        {
            foreach (int i in indices)
            {
                if (i < 0 || i >= m_Vertices.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " + indices.Length + ", VertexCount: " + m_Vertices.Length);
                    return false;
                }
            }
            if (indices.Length % 3 != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                return false;
            }
            return true;
        }

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            m_SubMeshes = new[] { new int[0] };
            m_Normals = new Vector3[0];
            m_UV = new Vector2[0];
            m_UV2 = new Vector2[0];
            m_Colors = new Color[0];
            bounds = new Bounds();
            m_Version++;
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (var v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            var b = new Bounds();
            b.SetMinMax(min, max);
            bounds = b;
        }

        public void RecalculateNormals()
        {
            var normals = new Vector3[m_Vertices.Length];
            foreach (var tris in m_SubMeshes)
            {
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                    var n = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                    normals[a] += n; normals[b] += n; normals[c] += n;
                }
            }
            for (int i = 0; i < normals.Length; i++) normals[i] = normals[i].normalized;
            m_Normals = normals;
        }
    }

    public class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;
        /// <summary>
        /// Here mesh and sharedMesh are the same field, so reading mesh returns the shared mesh
        /// itself and edits through it reach every object that uses that mesh. Unity's
        /// MeshFilter.mesh instead makes and assigns the object's own copy on first use.
        /// </summary>
        public Mesh mesh { get { return m_Mesh; } set { m_Mesh = value; } }
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
    }

    public class Renderer : Component
    {
        [SerializeField] private Material[] m_Materials = new Material[0];
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private int m_SortingOrder;
        [System.NonSerialized] private bool m_Instanced; // the materials are this renderer's own copies

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { var m = m_Materials.Length > 0 ? (Material[])m_Materials.Clone() : new Material[1]; m[0] = value; m_Materials = m; m_Instanced = false; }
        }

        public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = (Material[])value.Clone(); m_Instanced = false; } }

        /// <summary>The renderer's own copy of its material, made at the first use, as Unity does.</summary>
        public Material material
        {
            get { Instance(); return m_Materials[0]; }
            set { sharedMaterial = value; m_Instanced = true; }
        }

        public Material[] materials
        {
            get { Instance(); return (Material[])m_Materials.Clone(); }
            set { sharedMaterials = value; m_Instanced = true; }
        }

        private void Instance()
        {
            if (m_Instanced && m_Materials.Length > 0) return;
            var m = m_Materials.Length > 0 ? (Material[])m_Materials.Clone() : new Material[1];
            for (int i = 0; i < m.Length; i++)
                m[i] = m[i] ? new Material(m[i]) { name = m[i].name + " (Instance)" } : new Material();
            m_Materials = m;
            m_Instanced = true;
        }

        /// <summary>World-space box around what the renderer draws.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        internal static Bounds TransformBounds(Bounds local, Matrix4x4 m)
        {
            Vector3 min = local.min, max = local.max;
            var b = new Bounds(m.MultiplyPoint3x4(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
            return b;
        }
    }

    public class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                return mesh ? TransformBounds(mesh.bounds, transform.localToWorldMatrix) : base.bounds;
            }
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
}
