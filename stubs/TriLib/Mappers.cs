// Stand-in for TriLib's TriLibCore.Mappers (the TriLib library is not available here): mappers
// find the files a model refers to (buffers, textures). The loader asks them, on its loading
// thread, before it looks beside the model file.
using System.Collections.Generic;
using System.IO;
using TriLibCore.SFB;
using TriLibCore.Utils;
using UnityEngine;

namespace TriLibCore.Mappers
{
    /// <summary>Finds a file the model refers to; null: not found here.</summary>
    public class ExternalDataMapper : ScriptableObject
    {
        public virtual Stream Map(AssetLoaderContext assetLoaderContext, string originalFilename, out string finalPath)
        {
            finalPath = null;
            return null;
        }
    }

    /// <summary>Finds a texture file the model refers to; null: not found here.</summary>
    public class TextureMapper : ScriptableObject
    {
        public virtual Stream Map(AssetLoaderContext assetLoaderContext, string textureName) => null;
    }

    /// <summary>Looks among the files chosen in the file picker (the load's custom data) for one of that name.</summary>
    public class FilePickerExternalDataMapper : ExternalDataMapper
    {
        public override Stream Map(AssetLoaderContext assetLoaderContext, string originalFilename, out string finalPath)
        {
            return FindPicked(assetLoaderContext, originalFilename, out finalPath);
        }

        internal static Stream FindPicked(AssetLoaderContext context, string filename, out string finalPath)
        {
            finalPath = null;
            var items = CustomDataHelper.GetCustomData<IList<ItemWithStream>>(context.CustomData);
            if (items == null || filename == null) return null;
            var shortName = Path.GetFileName(filename.Replace('\\', '/'));
            foreach (var item in items)
            {
                if (item?.Name == null || !string.Equals(Path.GetFileName(item.Name), shortName, System.StringComparison.OrdinalIgnoreCase)) continue;
                finalPath = item.Name;
                var stream = item.OpenStream();
                if (stream != null) return stream;
                if (File.Exists(item.Name)) return File.OpenRead(item.Name);
            }
            return null;
        }
    }

    public class FilePickerTextureMapper : TextureMapper
    {
        public override Stream Map(AssetLoaderContext assetLoaderContext, string textureName)
        {
            return FilePickerExternalDataMapper.FindPicked(assetLoaderContext, textureName, out _);
        }
    }
}
