// Stand-in for UnityEngine.Texture and its enums (the Unity engine is not available here): a
// texture holds real pixels, row 0 at the bottom as in Unity. A texture filled with one colour
// keeps only that colour until a single pixel is written, so cleared frames cost nothing.
using System;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12,
        RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, R8 = 63
    }

    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;
        private Color32[] m_Pixels; // null: every pixel is m_Fill
        private Color32 m_Fill;
        private int m_PixelsOwner;  // instance id of the texture that owns m_Pixels (a member-wise copy shares it until it writes)

        public virtual int width => m_Width;
        public virtual int height => m_Height;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;

        /// <summary>False for formats without alpha: their pixels read back opaque.</summary>
        internal virtual bool HasAlpha => true;

        internal void SetSize(int w, int h, Color32 fill)
        {
            if (w <= 0 || h <= 0)
            {
                Debug.LogError("Texture size must be positive, not " + w + "x" + h + "; 1x1 is used");
                w = Math.Max(1, w); h = Math.Max(1, h);
            }
            m_Width = w;
            m_Height = h;
            Fill(fill);
        }

        internal bool IsUniform => m_Pixels == null;
        internal Color32 FillColor => m_Fill;

        internal void Fill(Color32 c)
        {
            if (!HasAlpha) c.a = 255;
            m_Pixels = null;
            m_Fill = c;
        }

        internal Color32 Read(int x, int y) => m_Pixels == null ? m_Fill : m_Pixels[y * m_Width + x];

        internal void Write(int x, int y, Color32 c)
        {
            if (!HasAlpha) c.a = 255;
            Own()[y * m_Width + x] = c;
        }

        private Color32[] Own()
        {
            if (m_Pixels == null)
            {
                m_Pixels = new Color32[m_Width * m_Height];
                Array.Fill(m_Pixels, m_Fill);
            }
            else if (m_PixelsOwner != GetInstanceID())
            {
                m_Pixels = (Color32[])m_Pixels.Clone();
            }
            m_PixelsOwner = GetInstanceID();
            return m_Pixels;
        }

        /// <summary>All pixels, bottom row first.</summary>
        internal Color32[] ReadAll()
        {
            var all = new Color32[m_Width * m_Height];
            if (m_Pixels == null) Array.Fill(all, m_Fill); else Array.Copy(m_Pixels, all, all.Length);
            return all;
        }

        internal void WriteAll(Color32[] pixels)
        {
            if (pixels.Length < m_Width * m_Height) throw new ArgumentException("Too few pixels: " + pixels.Length + " for " + m_Width + "x" + m_Height);
            var own = Own();
            Array.Copy(pixels, own, own.Length);
            if (!HasAlpha) for (int i = 0; i < own.Length; i++) own[i].a = 255;
        }

        /// <summary>Copies a w x h block from (sx, sy) of src to (dx, dy) of this, clipped to both textures.</summary>
        internal void CopyBlock(Texture src, int sx, int sy, int w, int h, int dx, int dy)
        {
            if (sx < 0) { w += sx; dx -= sx; sx = 0; }
            if (sy < 0) { h += sy; dy -= sy; sy = 0; }
            if (dx < 0) { w += dx; sx -= dx; dx = 0; }
            if (dy < 0) { h += dy; sy -= dy; dy = 0; }
            w = Math.Min(w, Math.Min(src.m_Width - sx, m_Width - dx));
            h = Math.Min(h, Math.Min(src.m_Height - sy, m_Height - dy));
            if (w <= 0 || h <= 0) return;
            if (src.m_Pixels == null && w == m_Width && h == m_Height) { Fill(src.m_Fill); return; }
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    Write(dx + x, dy + y, src.Read(sx + x, sy + y));
        }

        /// <summary>The whole of src stretched over the whole of this (nearest pixel).</summary>
        internal void CopyScaled(Texture src)
        {
            if (src.m_Pixels == null) { Fill(src.m_Fill); return; }
            if (src.m_Width == m_Width && src.m_Height == m_Height) { WriteAll(src.m_Pixels); return; }
            var own = Own();
            for (int y = 0; y < m_Height; y++)
            {
                int syy = y * src.m_Height / m_Height;
                for (int x = 0; x < m_Width; x++)
                {
                    var c = src.m_Pixels[syy * src.m_Width + x * src.m_Width / m_Width];
                    if (!HasAlpha) c.a = 255;
                    own[y * m_Width + x] = c;
                }
            }
        }

        /// <summary>A texel coordinate mapped into the texture by the wrap mode.</summary>
        internal int Wrap(int v, int size)
        {
            switch (wrapMode)
            {
                case TextureWrapMode.Clamp: return Math.Clamp(v, 0, size - 1);
                case TextureWrapMode.Mirror:
                    {
                        int period = size * 2, m = ((v % period) + period) % period;
                        return m < size ? m : period - 1 - m;
                    }
                case TextureWrapMode.MirrorOnce: return Math.Clamp(v < 0 ? -v - 1 : v, 0, size - 1);
                default: return ((v % size) + size) % size;
            }
        }
    }
}
