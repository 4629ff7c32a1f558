// Stand-in for UnityEngine.Texture2D and ImageConversion (the Unity engine is not available
// here): real pixels; LoadImage decodes PNG/JPG with StbImageSharp, EncodeToPNG/EncodeToJPG
// encode with StbImageWriteSharp. Rows are stored bottom first, as Unity does; files are top first.
using System;
using System.IO;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        private TextureFormat m_Format;
        private bool m_MipChain;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        /// <summary>
        /// The linear argument is ignored in this stub, so the texture's colour space does not
        /// change, whereas in Unity it chooses linear rather than sRGB sampling.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Format = textureFormat;
            m_MipChain = mipChain;
            SetSize(width, height, new Color32(0, 0, 0, 0));
        }

        public TextureFormat format => m_Format;

        internal override bool HasAlpha => m_Format != TextureFormat.RGB24 && m_Format != TextureFormat.RGB565 && m_Format != TextureFormat.R8
            && m_Format != TextureFormat.R16 && m_Format != TextureFormat.RHalf && m_Format != TextureFormat.RFloat && m_Format != TextureFormat.DXT1
            && m_Format != TextureFormat.RGHalf && m_Format != TextureFormat.RGFloat;

        private static Texture2D s_White;
        public static Texture2D whiteTexture
        {
            get
            {
                if (s_White == null) { s_White = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" }; s_White.Fill(new Color32(255, 255, 255, 255)); }
                return s_White;
            }
        }

        public Color GetPixel(int x, int y) => Read(Wrap(x, width), Wrap(y, height));
        /// <summary>
        /// mipLevel is ignored in this stub, which keeps only the top level, whereas Unity reads
        /// the given mip level.
        /// </summary>
        public Color GetPixel(int x, int y, int mipLevel) => GetPixel(x, y);

        public void SetPixel(int x, int y, Color color) => Write(Wrap(x, width), Wrap(y, height), color);
        /// <summary>
        /// mipLevel is ignored here as well, so the write always goes to the top level, whereas
        /// Unity writes the given mip level.
        /// </summary>
        public void SetPixel(int x, int y, Color color, int mipLevel) => SetPixel(x, y, color);

        /// <summary>Uploads to the GPU in Unity; here the pixels are already the texture's.</summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        /// <summary>Copies the source rectangle of the active render texture (the screen when none) to (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            Texture from = RenderTexture.active ?? (Texture)Graphics.ScreenBuffer;
            CopyBlock(from, (int)source.x, (int)source.y, (int)source.width, (int)source.height, destX, destY);
        }

        public bool Reinitialize(int width, int height) => Reinitialize(width, height, m_Format, m_MipChain);

        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            m_Format = format;
            m_MipChain = hasMipMap;
            SetSize(width, height, new Color32(0, 0, 0, 0));
            return true;
        }

        internal void LoadDecoded(int w, int h, byte[] rgba, TextureFormat format)
        {
            m_Format = format;
            SetSize(w, h, default);
            var pixels = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                int row = (h - 1 - y) * w * 4;
                for (int x = 0; x < w; x++)
                {
                    int i = row + x * 4;
                    pixels[y * w + x] = new Color32(rgba[i], rgba[i + 1], rgba[i + 2], rgba[i + 3]);
                }
            }
            WriteAll(pixels);
        }

        /// <summary>Pixels top row first, as image files hold them, with 3 or 4 bytes each.</summary>
        internal byte[] ToFileOrder(int channels)
        {
            int w = width, h = height;
            var bytes = new byte[w * h * channels];
            for (int y = 0; y < h; y++)
            {
                int row = (h - 1 - y) * w * channels;
                for (int x = 0; x < w; x++)
                {
                    var c = Read(x, y);
                    int i = row + x * channels;
                    bytes[i] = c.r; bytes[i + 1] = c.g; bytes[i + 2] = c.b;
                    if (channels == 4) bytes[i + 3] = c.a;
                }
            }
            return bytes;
        }
    }

    public static class ImageConversion
    {
        /// <summary>Decodes PNG or JPG bytes into the texture, which takes the image's size (PNG: RGBA32, JPG: RGB24). False when the bytes are no image.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null) throw new NullReferenceException("tex");
            if (data == null || data.Length == 0) return false;
            StbImageSharp.ImageResult image;
            try
            {
                image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                // In this stub, data that does not decode leaves the texture as it was, whereas
                // Unity replaces it with a small question-mark image before returning false.
                return false;
            }
            if (image == null || image.Width <= 0 || image.Height <= 0) return false;
            bool jpg = data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8;
            // markNonReadable is ignored in this stub, so the pixels stay readable, whereas in
            // Unity true drops the CPU copy after upload.
            tex.LoadDecoded(image.Width, image.Height, image.Data, jpg ? TextureFormat.RGB24 : TextureFormat.RGBA32);
            return true;
        }

        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            int channels = tex.HasAlpha ? 4 : 3;
            using (var stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(tex.ToFileOrder(channels), tex.width, tex.height,
                    channels == 4 ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue, stream);
                return stream.ToArray();
            }
        }

        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            using (var stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WriteJpg(tex.ToFileOrder(3), tex.width, tex.height,
                    StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, Math.Clamp(quality, 1, 100));
                return stream.ToArray();
            }
        }

        public static byte[] EncodeToJPG(this Texture2D tex) => EncodeToJPG(tex, 75);
    }
}
