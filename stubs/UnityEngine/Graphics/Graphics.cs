// Stand-in for UnityEngine.Graphics, GL and Gizmos (the Unity engine is not available here):
// Blit copies pixels (the material's shader is not run), GL.Clear fills the active target,
// and the screen is a texture of the Screen's size that cameras without a target render into.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Graphics
    {
        private static RenderTexture s_Screen;

        /// <summary>What is on screen: cameras without a targetTexture render here.</summary>
        internal static RenderTexture ScreenBuffer
        {
            get
            {
                if (s_Screen == null) s_Screen = new RenderTexture(Screen.width, Screen.height, 24) { name = "Screen" };
                else if (s_Screen.width != Screen.width || s_Screen.height != Screen.height) { s_Screen.width = Screen.width; s_Screen.height = Screen.height; }
                return s_Screen;
            }
        }

        /// <summary>Copies source over the whole of dest (null: the screen), scaled; dest becomes the active target.</summary>
        public static void Blit(Texture source, RenderTexture dest) => Blit(source, dest, null, -1);
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
        {
            var target = dest ?? ScreenBuffer;
            if (source != null) target.CopyScaled(source);
            RenderTexture.active = dest;
        }

        internal static void Reset() => s_Screen = null;
    }

    public static class GL
    {
        /// <summary>Clears the active render texture (the screen when none) to backgroundColor.</summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f)
        {
            if (clearColor) (RenderTexture.active ?? Graphics.ScreenBuffer).Fill(backgroundColor);
        }
    }

    /// <summary>Editor drawing: OnDrawGizmos is never called outside the editor, and nothing is drawn.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        Direct3D11 = 2, Null = 4, OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21
    }

    public enum CameraEvent
    {
        BeforeDepthTexture = 0, AfterDepthTexture = 1, BeforeForwardOpaque = 10, AfterForwardOpaque = 11,
        BeforeSkybox = 14, AfterSkybox = 15, BeforeForwardAlpha = 16, AfterForwardAlpha = 17,
        BeforeImageEffects = 18, AfterImageEffects = 19, AfterEverything = 20
    }

    public enum BuiltinRenderTextureType { RenderTexture = -2, BindableTexture = -1, None = 0, CurrentActive = 1, CameraTarget = 2 }

    /// <summary>A render target: a built-in one (the camera's target, the active one) or a texture.</summary>
    public struct RenderTargetIdentifier
    {
        internal BuiltinRenderTextureType m_Type;
        internal Texture m_Texture;

        public RenderTargetIdentifier(BuiltinRenderTextureType type) { m_Type = type; m_Texture = null; }
        public RenderTargetIdentifier(Texture tex) { m_Type = tex != null ? BuiltinRenderTextureType.RenderTexture : BuiltinRenderTextureType.None; m_Texture = tex; }

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier(type);
        public static implicit operator RenderTargetIdentifier(Texture tex) => new RenderTargetIdentifier(tex);

        internal Texture Resolve(RenderTexture cameraTarget)
        {
            switch (m_Type)
            {
                case BuiltinRenderTextureType.CameraTarget: return cameraTarget;
                case BuiltinRenderTextureType.CurrentActive: return RenderTexture.active ?? Graphics.ScreenBuffer;
                case BuiltinRenderTextureType.RenderTexture: return m_Texture ? m_Texture : null;
                default: return null;
            }
        }
    }

    /// <summary>A list of blits that a camera runs when it renders (at its CameraEvent).</summary>
    public class CommandBuffer : System.IDisposable
    {
        private readonly System.Collections.Generic.List<(RenderTargetIdentifier src, RenderTargetIdentifier dst)> m_Blits =
            new System.Collections.Generic.List<(RenderTargetIdentifier, RenderTargetIdentifier)>();

        public string name { get; set; } = "Unnamed command buffer";

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) => m_Blits.Add((source, dest));
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat) => m_Blits.Add((source, dest));

        public void Clear() => m_Blits.Clear();
        public void Release() => m_Blits.Clear();
        public void Dispose() => m_Blits.Clear();

        internal void Execute(RenderTexture cameraTarget)
        {
            foreach (var (src, dst) in m_Blits)
            {
                var from = src.Resolve(cameraTarget);
                var to = dst.Resolve(cameraTarget);
                if (from != null && to != null && from != to) to.CopyScaled(from);
            }
        }
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { None = 0, R8G8B8A8_SRGB = 4, R8G8B8A8_UNorm = 8 }
}
