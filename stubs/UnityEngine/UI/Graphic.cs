// Stand-in for UnityEngine.UI's Graphic, MaskableGraphic, Image, RawImage, VertexHelper and
// UnityEngine's UIVertex and ICanvasRaycastFilter. Nothing is drawn, but a graphic whose vertices
// are dirty builds its mesh at the end of the frame (OnPopulateMesh, which subclasses override)
// and hands it to its CanvasRenderer.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector4 uv0;

        public static UIVertex simpleVert => new UIVertex { position = Vector3.zero, color = new Color32(255, 255, 255, 255), uv0 = Vector4.zero };
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }
}

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        private readonly List<UIVertex> m_Vertices = new List<UIVertex>();
        private readonly List<int> m_Indices = new List<int>();

        public int currentVertCount => m_Vertices.Count;

        public void Clear() { m_Vertices.Clear(); m_Indices.Clear(); }

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0)
        {
            var v = UIVertex.simpleVert;
            v.position = position; v.color = color; v.uv0 = uv0;
            m_Vertices.Add(v);
        }

        public void AddVert(UIVertex v) => m_Vertices.Add(v);

        public void AddTriangle(int idx0, int idx1, int idx2) { m_Indices.Add(idx0); m_Indices.Add(idx1); m_Indices.Add(idx2); }

        public void FillMesh(Mesh mesh)
        {
            var positions = new Vector3[m_Vertices.Count];
            var uvs = new Vector2[m_Vertices.Count];
            for (int i = 0; i < positions.Length; i++) { positions[i] = m_Vertices[i].position; uvs[i] = m_Vertices[i].uv0; }
            // Only positions, the first two UV components and triangles reach the mesh; Unity's
            // FillMesh also sets vertex colours, normals, tangents and the other UV channels.
            mesh.vertices = positions;
            mesh.uv = uvs;
            mesh.triangles = m_Indices.ToArray();
            mesh.RecalculateBounds();
        }
    }

    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_DefaultMaterial;
        private static readonly VertexHelper s_VertexHelper = new VertexHelper();

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;
        private bool m_VerticesDirty = true;
        private Mesh m_Mesh;

        public virtual Color color { get { return m_Color; } set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public virtual Material material { get { return m_Material != null ? m_Material : s_DefaultMaterial ?? (s_DefaultMaterial = new Material()); } set { m_Material = value; } }
        public RectTransform rectTransform => transform as RectTransform;

        public CanvasRenderer canvasRenderer
        {
            get
            {
                var r = GetComponent<CanvasRenderer>();
                return r != null ? r : gameObject.AddComponent<CanvasRenderer>();
            }
        }

        public virtual void SetAllDirty() => SetVerticesDirty();
        public virtual void SetVerticesDirty() => m_VerticesDirty = true;

        protected override void OnEnable() => SetAllDirty();

        private void LateUpdate()
        {
            if (m_VerticesDirty) UpdateGeometry();
        }

        /// <summary>Builds the mesh through OnPopulateMesh and hands it to the CanvasRenderer.</summary>
        protected virtual void UpdateGeometry()
        {
            m_VerticesDirty = false;
            if (rectTransform == null) return;
            s_VertexHelper.Clear();
            // Unlike uGUI, no IMeshModifier components, such as Shadow or Outline, change the
            // vertices before the mesh is filled.
            OnPopulateMesh(s_VertexHelper);
            if (m_Mesh == null) m_Mesh = new Mesh { name = "Graphic Mesh" };
            s_VertexHelper.FillMesh(m_Mesh);
            canvasRenderer.SetMesh(m_Mesh);
        }

        /// <summary>The default mesh: one quad over the rect in the graphic's colour.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = rectTransform.rect;
            Color32 c = color;
            vh.Clear();
            vh.AddVert(new Vector2(r.xMin, r.yMin), c, new Vector4(0f, 0f, 0f, 0f));
            vh.AddVert(new Vector2(r.xMin, r.yMax), c, new Vector4(0f, 1f, 0f, 0f));
            vh.AddVert(new Vector2(r.xMax, r.yMax), c, new Vector4(1f, 1f, 0f, 0f));
            vh.AddVert(new Vector2(r.xMax, r.yMin), c, new Vector4(1f, 0f, 0f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }
    }

    /// <summary>
    /// Nothing is masked or clipped here, unlike uGUI, where a Mask or RectMask2D above the graphic
    /// limits what it shows.
    /// </summary>
    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); } }
        /// <summary>
        /// Image has no OnPopulateMesh of its own, so it draws the default quad: unlike uGUI,
        /// neither the sprite nor fillAmount changes the mesh.
        /// </summary>
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }

        /// <summary>
        /// Unity sizes the rect to the sprite's pixel size; the Sprite stand-in carries no size, so
        /// the rect keeps its size here.
        /// </summary>
        public void SetNativeSize() => SetAllDirty();
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture { get { return m_Texture; } set { if (m_Texture == value) return; m_Texture = value; SetVerticesDirty(); } }
    }
}
