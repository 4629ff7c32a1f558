using System;
using TriLibCore.Textures;

namespace DordaTra.LCC
{
    /// <summary>
    /// The model loader's texture problems as the program's events: a texture that could not be
    /// loaded, and one larger than the loader options' maximum resolution.
    /// </summary>
    public static class TextureLoadersExtension
    {
        public static event Action<string> LoadTextureFailHandler
        {
            add => TextureLoaders.LoadTextureFailed += value;
            remove => TextureLoaders.LoadTextureFailed -= value;
        }

        public static event Action<string, int, int> OverMaxTexturesResolutionHandler
        {
            add => TextureLoaders.OverMaxTexturesResolution += value;
            remove => TextureLoaders.OverMaxTexturesResolution -= value;
        }
    }
}
