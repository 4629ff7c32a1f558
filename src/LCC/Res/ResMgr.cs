using System.IO;
using UnityEngine;

namespace DordaTra.LCC.Res
{
    /// <summary>
    /// Loads the program's assets from Resources (prefabs, textures, atlas sprites) and the user's
    /// files from disk (thumbnails, media).
    /// </summary>
    public class ResMgr : SingletonMono<ResMgr>
    {
        private void Awake()
        {
            Instance = this;
        }

        public T Load<T>(string path) where T : Object
        {
            T asset = Resources.Load<T>(path);
            if (asset == null)
            {
                Debugger.LogWarning("ResMgr: no resource at " + path);
            }
            return asset;
        }

        /// <summary>
        /// The sprite named name of the atlas folder atlas (Resources/atlas/name).
        /// </summary>
        public Sprite LoadSprite(string atlas, string name)
        {
            return Load<Sprite>(atlas + "/" + name);
        }

        /// <summary>
        /// Decodes an image file into a texture, scaled down (keeping its aspect) to fit maxSize;
        /// null when the file is missing or is not an image.
        /// </summary>
        public Texture LoadTextureFromLocal(Vector2 maxSize, string filePath)
        {
            byte[] bytes = LoadBytes(filePath);
            if (bytes == null)
            {
                return null;
            }
            Texture2D texture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
            if (!texture.LoadImage(bytes))
            {
                Debugger.LogWarning("ResMgr: not an image: " + filePath);
                Destroy(texture);
                return null;
            }
            float scale = Mathf.Min(1f, Mathf.Min(maxSize.x / texture.width, maxSize.y / texture.height));
            if (scale >= 1f)
            {
                return texture;
            }
            Texture2D scaled = Downscale(texture, Mathf.Max(1, Mathf.RoundToInt(texture.width * scale)), Mathf.Max(1, Mathf.RoundToInt(texture.height * scale)));
            Destroy(texture);
            return scaled;
        }

        /// <summary>
        /// The bytes of a file on disk; null when it does not exist.
        /// </summary>
        public byte[] LoadBytes(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                Debugger.LogWarning("ResMgr: file not found: " + path);
                return null;
            }
            return File.ReadAllBytes(path);
        }

        /// <summary>
        /// Box filter: each target pixel is the mean of the source pixels it covers.
        /// </summary>
        private static Texture2D Downscale(Texture2D source, int width, int height)
        {
            Texture2D result = new Texture2D(width, height, TextureFormat.ARGB32, false);
            int sw = source.width, sh = source.height;
            for (int y = 0; y < height; y++)
            {
                int y0 = y * sh / height, y1 = Mathf.Max(y0 + 1, (y + 1) * sh / height);
                for (int x = 0; x < width; x++)
                {
                    int x0 = x * sw / width, x1 = Mathf.Max(x0 + 1, (x + 1) * sw / width);
                    Color sum = new Color(0f, 0f, 0f, 0f);
                    for (int sy = y0; sy < y1; sy++)
                    {
                        for (int sx = x0; sx < x1; sx++)
                        {
                            sum += source.GetPixel(sx, sy);
                        }
                    }
                    result.SetPixel(x, y, sum / ((x1 - x0) * (y1 - y0)));
                }
            }
            result.Apply();
            return result;
        }
    }
}
