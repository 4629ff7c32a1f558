// Stand-in for UnityEngine.RenderTexture (the Unity engine is not available here): a texture
// that cameras, Graphics.Blit and GL.Clear write into. GetTemporary hands out pooled textures
// and ReleaseTemporary gives them back to the pool, as Unity does.
using System.Collections.Generic;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7,
        ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16
    }

    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> s_Pool = new List<RenderTexture>();
        private static RenderTexture s_Active;
        private bool m_Created;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.depth = depth;
            this.format = format;
            SetSize(width, height, new Color32(0, 0, 0, 0));
        }

        public RenderTexture(int width, int height, int depth, GraphicsFormat format) : this(width, height, depth, RenderTextureFormat.Default)
        {
            graphicsFormat = format;
        }

        public new int width { get { return m_Width; } set { if (value != m_Width) SetSize(value, m_Height, new Color32(0, 0, 0, 0)); } }
        public new int height { get { return m_Height; } set { if (value != m_Height) SetSize(m_Width, value, new Color32(0, 0, 0, 0)); } }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public GraphicsFormat graphicsFormat { get; set; } = GraphicsFormat.R8G8B8A8_UNorm;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public int antiAliasing { get; set; } = 1;
        public bool enableRandomWrite { get; set; }
        internal bool m_Temporary;

        /// <summary>The target that ReadPixels reads and GL.Clear clears; null is the screen.</summary>
        public static RenderTexture active
        {
            get { return s_Active ? s_Active : null; }
            set { s_Active = value; }
        }

        /// <summary>
        /// In this stub this only marks the texture as created, whereas Unity allocates the GPU
        /// resource here.
        /// </summary>
        public bool Create() { m_Created = true; return true; }

        /// <summary>Frees the GPU side: the contents are lost.</summary>
        public void Release()
        {
            m_Created = false;
            Fill(new Color32(0, 0, 0, 0));
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default,
            RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1)
        {
            // readWrite is ignored in this stub and plays no part in matching pooled textures,
            // whereas Unity uses it to choose sRGB or linear.
            for (int i = 0; i < s_Pool.Count; i++)
            {
                var rt = s_Pool[i];
                if (rt && rt.m_Width == width && rt.m_Height == height && rt.depth == depthBuffer && rt.format == format && rt.antiAliasing == antiAliasing)
                {
                    s_Pool.RemoveAt(i);
                    return rt;
                }
            }
            return new RenderTexture(width, height, depthBuffer, format) { antiAliasing = antiAliasing, m_Temporary = true, name = "TempBuffer " + width + "x" + height, m_Created = true };
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, GraphicsFormat format)
        {
            var rt = GetTemporary(width, height, depthBuffer);
            rt.graphicsFormat = format;
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null || !temp.m_Temporary || s_Pool.Contains(temp)) return;
            // Released textures stay in this pool until Reset, unlike Unity, which frees
            // temporaries that go unused for a few frames.
            s_Pool.Add(temp);
        }

        internal static void Reset()
        {
            s_Pool.Clear();
            s_Active = null;
        }
    }
}
