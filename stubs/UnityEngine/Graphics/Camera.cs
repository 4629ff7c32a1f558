// Stand-in for UnityEngine.Camera (the Unity engine is not available here). Projection is real
// (perspective and orthographic, Unity's matrices); rendering draws nothing: a camera "renders"
// its background colour into its target (its targetTexture, else the screen) at the end of each
// frame or on Render(), then runs its command buffers and the OnRenderImage of its object.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        private static readonly List<Camera> s_Enabled = new List<Camera>();

        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private float m_NearClipPlane = 0.3f;
        [SerializeField] private float m_FarClipPlane = 1000f;
        [SerializeField] private bool m_Orthographic;
        [SerializeField] private float m_OrthographicSize = 5f;
        [SerializeField] private float m_Depth;
        [SerializeField] private int m_CullingMask = -1;
        [SerializeField] private CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [SerializeField] private Color m_BackgroundColor = new Color(49f / 255f, 77f / 255f, 121f / 255f, 5f / 255f);
        [SerializeField] private RenderTexture m_TargetTexture;
        [SerializeField] private Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        private float m_Aspect = -1f;
        private Matrix4x4? m_Projection;
        private readonly List<(CameraEvent evt, CommandBuffer buffer)> m_CommandBuffers = new List<(CameraEvent, CommandBuffer)>();

        /// <summary>The first enabled camera tagged "MainCamera", else null.</summary>
        public static Camera main => s_Enabled.FirstOrDefault(c => c && c.isActiveAndEnabled && c.CompareTag("MainCamera"));

        /// <summary>Vertical field of view in degrees.</summary>
        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = Mathf.Clamp(value, 1e-5f, 179f); } }
        public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
        public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        /// <summary>Half the view's height in world units.</summary>
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public float depth { get { return m_Depth; } set { m_Depth = value; } }
        public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
        public CameraClearFlags clearFlags { get { return m_ClearFlags; } set { m_ClearFlags = value; } }
        public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }
        public RenderTexture targetTexture { get { return m_TargetTexture ? m_TargetTexture : null; } set { m_TargetTexture = value; } }
        /// <summary>The viewport in 0..1 of the target.</summary>
        public Rect rect { get { return m_Rect; } set { m_Rect = value; } }

        /// <summary>The viewport in pixels of the target (the targetTexture, else the screen).</summary>
        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
                float x0 = Mathf.Clamp01(m_Rect.xMin), y0 = Mathf.Clamp01(m_Rect.yMin), x1 = Mathf.Clamp01(m_Rect.xMax), y1 = Mathf.Clamp01(m_Rect.yMax);
                return new Rect(x0 * w, y0 * h, (x1 - x0) * w, (y1 - y0) * h);
            }
        }

        public int pixelWidth => (int)Math.Round(pixelRect.width);
        public int pixelHeight => (int)Math.Round(pixelRect.height);

        /// <summary>Width over height: the pixel size's ratio unless set.</summary>
        public float aspect
        {
            get { return m_Aspect > 0f ? m_Aspect : pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; }
            set { m_Aspect = value; }
        }

        /// <summary>World to view space: the camera at the origin looking down -Z (OpenGL style, as Unity).</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                var inv = Quaternion.Inverse(transform.rotation);
                return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(inv * -transform.position, inv, Vector3.one);
            }
        }

        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_Projection.HasValue) return m_Projection.Value;
                float a = aspect;
                return m_Orthographic
                    ? Matrix4x4.Ortho(-m_OrthographicSize * a, m_OrthographicSize * a, -m_OrthographicSize, m_OrthographicSize, m_NearClipPlane, m_FarClipPlane)
                    : Matrix4x4.Perspective(m_FieldOfView, a, m_NearClipPlane, m_FarClipPlane);
            }
            set { m_Projection = value; }
        }

        /// <summary>x, y in 0..1 of the viewport; z is the distance along the view direction.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var v = worldToCameraMatrix.MultiplyPoint3x4(position);
            var clip = projectionMatrix * new Vector4(v.x, v.y, v.z, 1f);
            float w = clip.w != 0f ? clip.w : 1e-20f;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -v.z);
        }

        /// <summary>x, y in pixels from the bottom-left; z is the distance along the view direction.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var vp = WorldToViewportPoint(position);
            var r = pixelRect;
            return new Vector3(r.x + vp.x * r.width, r.y + vp.y * r.height, vp.z);
        }

        /// <summary>The world point at distance z along the view direction, seen at viewport (x, y).</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position) => cameraToWorldMatrix.MultiplyPoint3x4(ViewPoint(position.x, position.y, position.z));

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewport(position));

        /// <summary>From the near plane through the viewport point.</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            var toWorld = cameraToWorldMatrix;
            var near = toWorld.MultiplyPoint3x4(ViewPoint(position.x, position.y, m_NearClipPlane));
            var far = toWorld.MultiplyPoint3x4(ViewPoint(position.x, position.y, m_FarClipPlane));
            return new Ray(near, far - near);
        }

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewport(position));

        private Vector3 ScreenToViewport(Vector3 p)
        {
            var r = pixelRect;
            return new Vector3(r.width != 0f ? (p.x - r.x) / r.width : 0f, r.height != 0f ? (p.y - r.y) / r.height : 0f, p.z);
        }

        // The view-space point at depth d (distance along the view) on the line of viewport (x, y).
        private Vector3 ViewPoint(float x, float y, float d)
        {
            var inv = projectionMatrix.inverse;
            float nx = x * 2f - 1f, ny = y * 2f - 1f;
            var a = inv.MultiplyPoint(new Vector3(nx, ny, -1f));
            var b = inv.MultiplyPoint(new Vector3(nx, ny, 1f));
            float t = b.z != a.z ? (-d - a.z) / (b.z - a.z) : 0f;
            return a + (b - a) * t;
        }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer) => m_CommandBuffers.Add((evt, buffer));
        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer) => m_CommandBuffers.RemoveAll(e => e.evt == evt && e.buffer == buffer);

        /// <summary>Renders once now (enabled or not): the background into the target, then command buffers and image effects.</summary>
        public void Render()
        {
            RenderTexture final = targetTexture ?? Graphics.ScreenBuffer;
            var effects = new List<MonoBehaviour>();
            foreach (var mb in gameObject.GetComponents<MonoBehaviour>())
            {
                if (mb.isActiveAndEnabled && Engine.FindMethod(mb.GetType(), "OnRenderImage", 2) != null) effects.Add(mb);
            }
            RenderTexture frame = final;
            if (effects.Count > 0)
            {
                frame = RenderTexture.GetTemporary(final.width, final.height);
                frame.CopyScaled(final);
            }
            if (m_ClearFlags != CameraClearFlags.Depth && m_ClearFlags != CameraClearFlags.Nothing) ClearViewport(frame);
            RunCommandBuffers(frame, true);
            // Image effects, chained: each reads the previous one's output; the last writes the target (null: the screen).
            var src = frame;
            for (int i = 0; i < effects.Count; i++)
            {
                bool last = i == effects.Count - 1;
                var dst = last ? targetTexture : RenderTexture.GetTemporary(final.width, final.height);
                Engine.Call(effects[i], "OnRenderImage", src, dst);
                if (src != final) RenderTexture.ReleaseTemporary(src);
                src = dst;
            }
            RunCommandBuffers(final, false);
        }

        private void ClearViewport(RenderTexture frame)
        {
            var r = pixelRect;
            int x0 = (int)Math.Round(r.xMin), y0 = (int)Math.Round(r.yMin), x1 = (int)Math.Round(r.xMax), y1 = (int)Math.Round(r.yMax);
            Color32 c = m_BackgroundColor;
            if (x0 <= 0 && y0 <= 0 && x1 >= frame.width && y1 >= frame.height) { frame.Fill(c); return; }
            for (int y = Math.Max(0, y0); y < Math.Min(frame.height, y1); y++)
                for (int x = Math.Max(0, x0); x < Math.Min(frame.width, x1); x++)
                    frame.Write(x, y, c);
        }

        private void RunCommandBuffers(RenderTexture cameraTarget, bool beforeImageEffects)
        {
            foreach (var (evt, buffer) in m_CommandBuffers.ToList())
            {
                if ((evt < CameraEvent.BeforeImageEffects) == beforeImageEffects) buffer.Execute(cameraTarget);
            }
        }

        private void OnEnable()
        {
            if (!s_Enabled.Contains(this)) s_Enabled.Add(this);
        }

        private void OnDisable() => s_Enabled.Remove(this);

        /// <summary>Every enabled camera renders at the end of the frame, lowest depth first.</summary>
        internal static void RenderAll()
        {
            s_Enabled.RemoveAll(c => !c);
            foreach (var camera in s_Enabled.Where(c => c.isActiveAndEnabled).OrderBy(c => c.m_Depth).ToList())
            {
                try { camera.Render(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void Reset() => s_Enabled.Clear();
    }
}
