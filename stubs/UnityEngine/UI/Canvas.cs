// Stand-in for UnityEngine's Canvas, CanvasGroup, CanvasRenderer and RenderMode, and
// UnityEngine.UI's CanvasScaler and GraphicRaycaster. Nothing is drawn and there is no UI
// raycasting; they keep the state their callers set and read, and a root canvas in front of its
// camera is placed there as Unity places it.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] private float m_PlaneDistance = 100f;
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private string m_SortingLayerName = "Default";
        [SerializeField] private bool m_OverrideSorting;
        [SerializeField] private float m_ScaleFactor = 1f;
        // Not serialized: the stand-in would fill a null serialized Camera field with a new camera.
        private Camera m_WorldCamera;

        public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; Place(); } }
        public Camera worldCamera { get { return m_WorldCamera; } set { m_WorldCamera = value; Place(); } }
        public float planeDistance { get { return m_PlaneDistance; } set { m_PlaneDistance = value; Place(); } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
        public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value; } }
        public bool overrideSorting { get { return m_OverrideSorting; } set { m_OverrideSorting = value; } }
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = value; Place(); } }

        /// <summary>
        /// A root canvas in ScreenSpaceCamera mode with an orthographic camera (the callers' UI
        /// camera) stands planeDistance in front of it, turned as the camera, the size of the
        /// screen, and scaled so that one of its units covers scaleFactor pixels: its local (0, 0)
        /// is the screen's centre.
        /// </summary>
        private void Place()
        {
            if (m_RenderMode != RenderMode.ScreenSpaceCamera || m_WorldCamera == null || !m_WorldCamera.orthographic) return;
            var parent = transform.parent;
            if (parent != null && parent.GetComponentInParent<Canvas>() != null) return;
            var camera = m_WorldCamera.transform;
            float worldPerPixel = 2f * m_WorldCamera.orthographicSize / Screen.height;
            var rect = (RectTransform)transform;
            rect.sizeDelta = new Vector2(Screen.width, Screen.height) / m_ScaleFactor;
            rect.rotation = camera.rotation;
            rect.position = camera.position + camera.forward * m_PlaneDistance;
            Vector3 scale = Vector3.one * worldPerPixel * m_ScaleFactor, parentScale = parent != null ? parent.lossyScale : Vector3.one;
            rect.localScale = new Vector3(scale.x / parentScale.x, scale.y / parentScale.y, scale.z / parentScale.z);
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;
        [SerializeField] private bool m_IgnoreParentGroups;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
        public bool ignoreParentGroups { get { return m_IgnoreParentGroups; } set { m_IgnoreParentGroups = value; } }

        /// <summary>Whether the groups from t up to the root (up to a group ignoring its parents) let t be interacted with.</summary>
        internal static bool AllowsInteraction(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.interactable) return false;
                    if (g.ignoreParentGroups) return true;
                }
            }
            return true;
        }
    }

    /// <summary>Holds what a graphic hands to the renderer: its mesh and alpha.</summary>
    public sealed class CanvasRenderer : Component
    {
        private Mesh m_Mesh;
        private float m_Alpha = 1f;

        public void SetMesh(Mesh mesh) => m_Mesh = mesh;
        public void SetAlpha(float alpha) => m_Alpha = alpha;
    }
}

namespace UnityEngine.UI
{
    /// <summary>Sets its canvas's scaleFactor each frame from the screen size, as uGUI's scaler does.</summary>
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

        [SerializeField] private ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] private float m_ScaleFactor = 1f;
        [SerializeField] private Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] private ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [SerializeField] private float m_MatchWidthOrHeight;

        public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; } }
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = Mathf.Max(0.01f, value); } }
        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
        public ScreenMatchMode screenMatchMode { get { return m_ScreenMatchMode; } set { m_ScreenMatchMode = value; } }
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = Mathf.Clamp01(value); } }

        protected override void OnEnable() => Handle();

        private void Update() => Handle();

        private void Handle()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null) return;
            canvas.scaleFactor = m_UiScaleMode == ScaleMode.ScaleWithScreenSize ? ScreenSizeScale() : m_ScaleFactor;
        }

        private float ScreenSizeScale()
        {
            float rx = Screen.width / m_ReferenceResolution.x, ry = Screen.height / m_ReferenceResolution.y;
            switch (m_ScreenMatchMode)
            {
                case ScreenMatchMode.Expand: return Mathf.Min(rx, ry);
                case ScreenMatchMode.Shrink: return Mathf.Max(rx, ry);
                default:
                    // Weighted in log space, so matching halfway between a 2x and a 0.5x ratio gives 1x.
                    float log = Mathf.Lerp(Mathf.Log(rx, 2f), Mathf.Log(ry, 2f), m_MatchWidthOrHeight);
                    return Mathf.Pow(2f, log);
            }
        }
    }

    /// <summary>There is no UI raycasting here: the host delivers pointer events to objects by path.</summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
    }
}
