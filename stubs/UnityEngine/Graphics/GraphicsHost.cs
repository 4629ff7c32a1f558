// The graphics stand-in's hooks into the Unity stand-in's engine (the engine is not available
// here): cameras render at the end of each frame; Resources.Load of a Sprite, Texture2D or
// Texture gives the image file found there, else a small blank placeholder (missing art).
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class GraphicsHost
    {
#pragma warning disable CA2255 // a library hooking itself into the engine when it loads
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Init()
        {
            var next = Resources.HostAssetLoader;
            Resources.HostAssetLoader = (path, type, file) => LoadArt(path, type, file) ?? next?.Invoke(path, type, file);
            Host.HostReset += Reset;
            Engine.EndOfFrame += Camera.RenderAll;
        }

        private static void Reset()
        {
            Camera.Reset();
            Collider.Reset();
            RenderTexture.Reset();
            Graphics.Reset();
            Engine.EndOfFrame -= Camera.RenderAll;
            Engine.EndOfFrame += Camera.RenderAll;
        }

        private static Object LoadArt(string path, Type type, string file)
        {
            bool sprite = type == typeof(Sprite);
            if (!sprite && type != typeof(Texture2D) && type != typeof(Texture)) return null;
            Texture2D texture = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            string ext = file == null ? "" : Path.GetExtension(file).ToLowerInvariant();
            if ((ext == ".png" || ext == ".jpg" || ext == ".jpeg" || ext == ".tga" || ext == ".bmp") && !texture.LoadImage(File.ReadAllBytes(file)))
                Debug.LogWarning("Resources.Load: " + file + " is not an image; a blank one stands in");
            texture.name = Path.GetFileName(path);
            if (!sprite) return texture;
            var s = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            s.name = texture.name;
            return s;
        }
    }
}
