// Stand-in for TriLib's TriLibCore.Textures texture loading (the TriLib library is not available
// here): what the loader finds while reading a model's textures, reported on the main thread.
using System;

namespace TriLibCore.Textures
{
    public static class TextureLoaders
    {
        /// <summary>A texture that could not be read (missing file, unknown or broken image): its name.</summary>
        public static event Action<string> LoadTextureFailed;

        /// <summary>A texture larger than the options' MaxTexturesResolution: its name, width and height.</summary>
        public static event Action<string, int, int> OverMaxTexturesResolution;

        // Not cleared on a host reset: the program's TextureLoadersExtension relays these once per process.
        internal static void RaiseLoadTextureFailed(string textureName) => LoadTextureFailed?.Invoke(textureName);
        internal static void RaiseOverMaxTexturesResolution(string textureName, int width, int height) => OverMaxTexturesResolution?.Invoke(textureName, width, height);
    }
}
