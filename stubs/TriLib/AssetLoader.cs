// Stand-in for TriLib's model loading API in TriLibCore (AssetLoader, AssetLoaderZip, the load
// context, options and errors; the TriLib library is not available here). glTF and GLB models are
// read with SharpGLTF off the main thread; objects are built and the callbacks called on the main
// thread on later frames, in TriLib's order: onProgress, onLoad, onProgress up to 1, onMaterialsLoad;
// or onError instead.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using TriLibCore.Mappers;
using TriLibCore.Utils;
using UnityEngine;

namespace TriLibCore
{
    public class AssetLoaderOptions : ScriptableObject
    {
        /// <summary>Textures larger than this (in either side) are reported; 0: no limit.</summary>
        public int MaxTexturesResolution;
        // Kept as set: meshes and textures stay readable in this engine whatever these say.
        public bool MarkTexturesNoLongerReadable = true;
        public bool UseUnityNativeTextureLoader;
        public bool ReadEnabled;
        /// <summary>Asked, in order, for a texture file the model refers to.</summary>
        public TextureMapper[] TextureMappers;
        /// <summary>Asked for any other file the model refers to (buffers), and for textures that no texture mapper found.</summary>
        public ExternalDataMapper ExternalDataMapper;
    }

    public class AssetLoaderContext
    {
        /// <summary>The model's root object, set before onLoad.</summary>
        public GameObject RootGameObject;
        public GameObject WrapperGameObject;
        /// <summary>The model file (or zip) path, when the load has one.</summary>
        public string Filename;
        public string FileExtension;
        /// <summary>The folder where files the model refers to are looked for last.</summary>
        public string BasePath;
        public AssetLoaderOptions Options;
        public object CustomData;

        internal Action<AssetLoaderContext> OnLoad;
        internal Action<AssetLoaderContext> OnMaterialsLoad;
        internal Action<AssetLoaderContext, float> OnProgress;
        internal Action<IContextualizedError> OnError;
    }

    public interface IContextualizedError
    {
        Exception GetInnerException();
        AssetLoaderContext GetContext();
    }

    public class ContextualizedError : Exception, IContextualizedError
    {
        private readonly AssetLoaderContext m_Context;

        public ContextualizedError(Exception innerException, AssetLoaderContext context) : base(innerException.Message, innerException)
        {
            m_Context = context;
        }

        public Exception GetInnerException() => InnerException;
        public AssetLoaderContext GetContext() => m_Context;
    }

    public static class AssetLoader
    {
        public static AssetLoaderOptions CreateDefaultLoaderOptions(bool generateAssets = false, bool supressWarning = false)
        {
            return ScriptableObject.CreateInstance<AssetLoaderOptions>();
        }

        // haltTask (TriLib: build the context without starting the load) is accepted; loads always start here.
        public static AssetLoaderContext LoadModelFromFile(string path, Action<AssetLoaderContext> onLoad = null, Action<AssetLoaderContext> onMaterialsLoad = null,
            Action<AssetLoaderContext, float> onProgress = null, Action<IContextualizedError> onError = null, GameObject wrapperGameObject = null,
            AssetLoaderOptions assetLoaderOptions = null, object customContextData = null, bool haltTask = false)
        {
            var extension = FileUtils.GetFileExtension(path);
            if (extension == "zip")
            {
                return AssetLoaderZip.LoadModelFromZipFile(path, onLoad, onMaterialsLoad, onProgress, onError, wrapperGameObject, assetLoaderOptions, customContextData);
            }
            var context = CreateContext(path, extension, onLoad, onMaterialsLoad, onProgress, onError, wrapperGameObject, assetLoaderOptions, customContextData);
            return ModelLoading.Start(context, () =>
            {
                if (path == null) throw new ArgumentNullException(nameof(path));
                CheckReadable(extension, path);
                return new ModelLoading.Source { Data = File.ReadAllBytes(path), Name = path };
            });
        }

        /// <summary>Reads the stream (and closes it); the extension, else the filename's, else the content tells the format.</summary>
        public static AssetLoaderContext LoadModelFromStream(Stream stream, string filename = null, string fileExtension = null, Action<AssetLoaderContext> onLoad = null,
            Action<AssetLoaderContext> onMaterialsLoad = null, Action<AssetLoaderContext, float> onProgress = null, Action<IContextualizedError> onError = null,
            GameObject wrapperGameObject = null, AssetLoaderOptions assetLoaderOptions = null, object customContextData = null, bool haltTask = false)
        {
            var extension = string.IsNullOrEmpty(fileExtension) ? FileUtils.GetFileExtension(filename) : fileExtension.TrimStart('.').ToLowerInvariant();
            if (extension == "zip")
            {
                return AssetLoaderZip.LoadModelFromZipStream(stream, onLoad, onMaterialsLoad, onProgress, onError, wrapperGameObject, assetLoaderOptions, customContextData);
            }
            var context = CreateContext(filename, extension, onLoad, onMaterialsLoad, onProgress, onError, wrapperGameObject, assetLoaderOptions, customContextData);
            return ModelLoading.Start(context, () =>
            {
                if (stream == null) throw new ArgumentNullException(nameof(stream));
                byte[] data;
                using (stream) data = ModelLoading.ReadAll(stream);
                CheckReadable(string.IsNullOrEmpty(extension) ? Sniff(data) : extension, filename ?? "the stream");
                return new ModelLoading.Source { Data = data, Name = filename ?? "Model" };
            });
        }

        internal static AssetLoaderContext CreateContext(string filename, string extension, Action<AssetLoaderContext> onLoad, Action<AssetLoaderContext> onMaterialsLoad,
            Action<AssetLoaderContext, float> onProgress, Action<IContextualizedError> onError, GameObject wrapperGameObject, AssetLoaderOptions options, object customContextData)
        {
            string basePath = null;
            if (!string.IsNullOrEmpty(filename))
            {
                try { basePath = Path.GetDirectoryName(Path.GetFullPath(filename)); } catch (Exception) { }
            }
            return new AssetLoaderContext
            {
                Filename = filename, FileExtension = extension, BasePath = basePath, WrapperGameObject = wrapperGameObject,
                Options = options ?? CreateDefaultLoaderOptions(), CustomData = customContextData,
                OnLoad = onLoad, OnMaterialsLoad = onMaterialsLoad, OnProgress = onProgress, OnError = onError
            };
        }

        /// <summary>Model formats that a user may hand in but that no reader here reads.</summary>
        internal static readonly string[] OtherModelExtensions = { "fbx", "obj", "stl", "ply", "3mf", "dae", "3ds", "blend", "usd", "usdz", "max", "ma", "mb" };

        internal static void CheckReadable(string extension, string name)
        {
            if (Readers.Extensions.Contains(extension)) return;
            var format = string.IsNullOrEmpty(extension) ? "this kind of" : extension.ToUpperInvariant();
            throw new NotSupportedException("Cannot load " + Path.GetFileName(name) + ": no reader for " + format
                + " models here; only glTF (.gltf) and GLB (.glb) models, or a zip holding one, can be loaded");
        }

        private static string Sniff(byte[] data)
        {
            if (data.Length >= 4 && data[0] == 'g' && data[1] == 'l' && data[2] == 'T' && data[3] == 'F') return "glb";
            foreach (var b in data)
            {
                if (b == '{') return "gltf";
                if (!char.IsWhiteSpace((char)b) && b != 0xEF && b != 0xBB && b != 0xBF) break;
            }
            return null;
        }
    }

    /// <summary>Loads the glTF or GLB model held in a zip archive; the files it refers to are looked for in the archive first.</summary>
    public static class AssetLoaderZip
    {
        public static AssetLoaderContext LoadModelFromZipFile(string path, Action<AssetLoaderContext> onLoad = null, Action<AssetLoaderContext> onMaterialsLoad = null,
            Action<AssetLoaderContext, float> onProgress = null, Action<IContextualizedError> onError = null, GameObject wrapperGameObject = null,
            AssetLoaderOptions assetLoaderOptions = null, object customContextData = null, string filenameExtension = null, bool haltTask = false)
        {
            var context = AssetLoader.CreateContext(path, "zip", onLoad, onMaterialsLoad, onProgress, onError, wrapperGameObject, assetLoaderOptions, customContextData);
            return ModelLoading.Start(context, () =>
            {
                if (path == null) throw new ArgumentNullException(nameof(path));
                return ReadZip(File.OpenRead(path), filenameExtension);
            });
        }

        /// <summary>filenameExtension: the model's extension (or a name carrying it) to pick among the archive's entries; else the first glTF/GLB found.</summary>
        public static AssetLoaderContext LoadModelFromZipStream(Stream stream, Action<AssetLoaderContext> onLoad = null, Action<AssetLoaderContext> onMaterialsLoad = null,
            Action<AssetLoaderContext, float> onProgress = null, Action<IContextualizedError> onError = null, GameObject wrapperGameObject = null,
            AssetLoaderOptions assetLoaderOptions = null, object customContextData = null, string filenameExtension = null, bool haltTask = false)
        {
            var context = AssetLoader.CreateContext(null, "zip", onLoad, onMaterialsLoad, onProgress, onError, wrapperGameObject, assetLoaderOptions, customContextData);
            return ModelLoading.Start(context, () =>
            {
                if (stream == null) throw new ArgumentNullException(nameof(stream));
                return ReadZip(stream, filenameExtension);
            });
        }

        private static ModelLoading.Source ReadZip(Stream stream, string hint)
        {
            var files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Read, false))
            {
                foreach (var entry in archive.Entries)
                {
                    if (entry.Name.Length == 0) continue; // a folder
                    using (var s = entry.Open()) files[entry.FullName.Replace('\\', '/')] = ModelLoading.ReadAll(s);
                }
            }
            var wanted = hint == null ? null : hint.Contains(".") ? FileUtils.GetFileExtension(hint) : hint.ToLowerInvariant();
            if (!Readers.Extensions.Contains(wanted)) wanted = null;
            var model = files.Keys.FirstOrDefault(n => wanted != null && FileUtils.GetFileExtension(n) == wanted)
                ?? files.Keys.FirstOrDefault(n => Readers.Extensions.Contains(FileUtils.GetFileExtension(n)));
            if (model == null)
            {
                var other = files.Keys.FirstOrDefault(n => AssetLoader.OtherModelExtensions.Contains(FileUtils.GetFileExtension(n)));
                if (other != null) AssetLoader.CheckReadable(FileUtils.GetFileExtension(other), other);
                throw new InvalidDataException("The zip archive holds no glTF (.gltf) or GLB (.glb) model");
            }
            var folder = model.Contains("/") ? model.Substring(0, model.LastIndexOf('/') + 1) : string.Empty;
            return new ModelLoading.Source
            {
                Data = files[model], Name = model,
                Local = name => files.TryGetValue(NormalizePath(folder + name), out var bytes) ? bytes : null
            };
        }

        private static string NormalizePath(string path)
        {
            var parts = new List<string>();
            foreach (var part in path.Replace('\\', '/').Split('/'))
            {
                if (part == "..") { if (parts.Count > 0) parts.RemoveAt(parts.Count - 1); }
                else if (part.Length > 0 && part != ".") parts.Add(part);
            }
            return string.Join("/", parts);
        }
    }
}
