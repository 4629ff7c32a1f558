// Stand-in for TriLib's AssetLoaderFilePicker component (the TriLib library is not available
// here): asks the host's file dialog for a model, then loads it; the object goes once the load has started.
using System;
using System.Collections.Generic;
using System.Linq;
using TriLibCore.SFB;
using TriLibCore.Utils;
using UnityEngine;

namespace TriLibCore
{
    public class AssetLoaderFilePicker : MonoBehaviour
    {
        public void LoadModelFromFilePickerAsync(string title, Action<AssetLoaderContext> onLoad, Action<AssetLoaderContext> onMaterialsLoad,
            Action<AssetLoaderContext, float> onProgress, Action<bool> onBeginLoad, Action<IContextualizedError> onError,
            GameObject wrapperGameObject, AssetLoaderOptions assetLoaderOptions, bool haltTask = false)
        {
            // The filter offers only the extensions of the readers here (glTF and GLB) plus zip.
            // TriLib's picker also lists the other formats it reads, such as FBX and OBJ, so those
            // files are not offered here.
            var accepted = Readers.Extensions.Concat(new[] { "zip" }).ToArray();
            var filters = new[] { new ExtensionFilter("Accepted Files", accepted) }
                .Concat(accepted.Select(e => new ExtensionFilter(null, e)))
                .Concat(new[] { new ExtensionFilter("All Files", "*") }).ToArray();
            StandaloneFileBrowser.OpenFilePanelAsync(title, null, filters, true, items =>
            {
                var item = FindModelFile(items);
                onBeginLoad?.Invoke(item != null);
                if (item != null)
                {
                    var customData = CustomDataHelper.CreateCustomDataDictionaryWithData(items);
                    var stream = item.OpenStream();
                    if (FileUtils.GetFileExtension(item.Name) == "zip")
                    {
                        if (stream != null) AssetLoaderZip.LoadModelFromZipStream(stream, onLoad, onMaterialsLoad, onProgress, onError, wrapperGameObject, assetLoaderOptions, customData);
                        else AssetLoaderZip.LoadModelFromZipFile(item.Name, onLoad, onMaterialsLoad, onProgress, onError, wrapperGameObject, assetLoaderOptions, customData);
                    }
                    else if (stream != null)
                    {
                        AssetLoader.LoadModelFromStream(stream, item.Name, FileUtils.GetFileExtension(item.Name), onLoad, onMaterialsLoad, onProgress, onError, wrapperGameObject, assetLoaderOptions, customData, haltTask);
                    }
                    else
                    {
                        AssetLoader.LoadModelFromFile(item.Name, onLoad, onMaterialsLoad, onProgress, onError, wrapperGameObject, assetLoaderOptions, customData, haltTask);
                    }
                }
                if (this != null) Destroy(gameObject);
            });
        }

        /// <summary>One chosen file is the model whatever its kind; among several, the first that a reader (or the zip loader) reads.</summary>
        private static ItemWithStream FindModelFile(IList<ItemWithStream> items)
        {
            if (items == null || items.Count == 0) return null;
            if (items.Count == 1) return items[0].HasData ? items[0] : null;
            return items.FirstOrDefault(i => i?.Name != null && (Readers.Extensions.Contains(FileUtils.GetFileExtension(i.Name)) || FileUtils.GetFileExtension(i.Name) == "zip"));
        }
    }
}
