/*
 * Loads 3D model assets through TriLib one at a time, parents each under this object and tracks it
 * by asset id, and reports begin, progress, failure and completion through events. LoadModel
 * either reactivates a cached model in Transition mode or queues the asset. TryLoadModel starts a
 * load only when none is in flight, marking it by pushing the asset id onto _loadingAssetQueue,
 * and sends a one-item list through the file-picker pipeline to AssetLoader. OnMaterialsLoad or
 * OnError then pops that id, checks it against the head of the waiting queue and calls
 * TryLoadModel again, so the two queues advance together. When an LCC load completes, current
 * models are hidden or destroyed, and the importer view reopens if LCCAttrs lists models.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using StbImageSharp;

using TriLibCore;
using TriLibCore.Mappers;
using TriLibCore.SFB;
using TriLibCore.Textures;
using TriLibCore.Utils;
using DordaTra.LCC.App;

namespace DordaTra.LCC.UI.Controller
{
    using Model = DordaTra.LCC.Model;

    public class ModelImporterController : SingletonMono<ModelImporterController>
    {
        public event System.Action<Model.ModelAsset> BeginLoadHandler;
        public event System.Action<float> LoadProgressHandler;
        public event System.Action<Model.ModelAsset> LoadFailHandler;
        public event System.Action<Model.ModelAsset,GameObject> LoadCompleteHandler;

        /// <summary>
        /// Returns the open importer view in the UI layer, or null if none is open.
        /// </summary>
        public View.ModelImporterView ModelImporterView
        {
            get
            {
                return SingletonMono<UIMgr>.Instance.GetView<View.ModelImporterView>(App.LayerType.UI);
            }
        }

        /// <summary>
        /// True only when LCCAttrs exists and its models list is non-null and non-empty.
        /// </summary>
        public bool HasModels
        {
            get
            {
                if (LCCCtrlMgr.Instance.LCCAttrs != null)
                {
                    if (LCCCtrlMgr.Instance.LCCAttrs.models != null && LCCCtrlMgr.Instance.LCCAttrs.models.Count > 0)
                    {
                        return true;
                    }
                }
                return false;                
            }
        }

        private void Awake()
        {
            Instance = this;
        }


        /// <summary>
        /// The TextureLoadersExtension handlers are static events, so the removals in OnDestroy
        /// keep them from calling into a destroyed component.
        /// </summary>
        private void Start()
        {
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler += OnLCCLoadCompleteHandler;
            AppMgr.Instance.OnLCCModeChangedHandler += OnLCCModeChangedHandler;
     
            TextureLoadersExtension.LoadTextureFailHandler += OnLoadTextureFailHandler;
            TextureLoadersExtension.OverMaxTexturesResolutionHandler += OnOverMaxTexturesResolutionHandler;
        }

        private void OnDestroy()
        {
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler -= OnLCCLoadCompleteHandler;
            AppMgr.Instance.OnLCCModeChangedHandler -= OnLCCModeChangedHandler;

            TextureLoadersExtension.LoadTextureFailHandler -= OnLoadTextureFailHandler;
            TextureLoadersExtension.OverMaxTexturesResolutionHandler -= OnOverMaxTexturesResolutionHandler;
        }
    
        private void OnLoadTextureFailHandler(string textureName)
        {
            Debug.LogError("Could not load texture [" + textureName + "]");
        }

        private void OnOverMaxTexturesResolutionHandler(string textureName, int width, int height)
        {
            Debug.LogError($"Texture {textureName} resolution is too high: {width}x{height}");
        }

        /// <summary>
        /// Only the waiting queue is cleared. A load already in flight keeps its id, and when it
        /// finishes against the empty queue OnMaterialsLoad destroys its result.
        /// </summary>
        private void OnLCCLoadCompleteHandler()
        {
            _waitingLoadAssetQueue.Clear();

            SingletonMono<UIMgr>.Instance.CloseView<UI.View.ModelImporterView>(App.LayerType.UI);
            foreach (var item in _models)
            {
                if (item.Value != null)
                {
                    // In Transition mode, models are hidden rather than destroyed. Those loaded in
                    // that mode are still held in _cacheModels, where LoadModel can reactivate
                    // them.
                    if (AppMgr.Instance.LCCMode == LCCMode.Transition)
                    {
                        item.Value.SetActive(false);
                    }
                    else
                    {
                        Destroy(item.Value);
                    }
                  
                }
            }
            // Cleared in every mode, so ShowModel no longer reaches any of these objects.
            _models.Clear();

          

            if (HasModels)
            {           
                // After a 0.5 s delay, Invoke calls LoadModesHandler by name to reopen the
                // importer view.
                Invoke("LoadModesHandler", 0.5f);
            }
        }

        private void LoadModesHandler()
        {
            UI.View.ModelImporterView.OpenView();
        }

        /// <summary>
        /// Normal mode drops the cache, and with it the current models that came from it;
        /// Transition mode drops both the cache and the current models.
        /// </summary>
        private void OnLCCModeChangedHandler(LCCMode lccMode)
        {
            UnityEngine.Debugger.Log(string.Format("OnLCCModeChangedHandler:{0}",lccMode));
            switch (lccMode)
            {
                case LCCMode.Normal:
                    foreach (var item in _cacheModels)
                    {
                        if (item.Value != null)
                        {
                            Destroy(item.Value);
                        }
                        // Removing by key drops from _models only the entries that came from the
                        // cache; current models loaded outside Transition mode stay tracked.
                        _models.Remove(item.Key);
                    }
                    _cacheModels.Clear();
                    break;
                case LCCMode.Transition:
                    foreach (var item in _cacheModels)
                    {
                        if (item.Value != null)
                        {
                            Destroy(item.Value);
                        }
                    }
                    _cacheModels.Clear();

                    foreach (var item in _models)
                    {
                        if (item.Value != null)
                        {
                            Destroy(item.Value);
                        }
                    }
                    _models.Clear();
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// _models maps asset id to the loaded root now in use. The waiting queue holds requested
        /// assets, and its head is the asset being loaded. The loading queue is filled only when
        /// empty, so it holds at most one id and acts as the busy marker.
        /// </summary>
        readonly Dictionary<string, GameObject> _models = new Dictionary<string, GameObject>();
        readonly Queue<Model.ModelAsset> _waitingLoadAssetQueue = new Queue<Model.ModelAsset>();
        readonly Queue<string> _loadingAssetQueue = new Queue<string>();

        /// <summary>
        /// Holds roots loaded while in Transition mode, keyed by asset id, so LoadModel can reuse
        /// them without loading again.
        /// </summary>
        readonly Dictionary<string, GameObject> _cacheModels = new Dictionary<string, GameObject>();

        /// <summary>
        /// In Transition mode, a cached id is reactivated and reported complete at once without
        /// queueing. Otherwise the asset is queued. Requesting the same id twice outside Transition
        /// mode queues two loads, and the second result replaces the first.
        /// </summary>
        public void LoadModel(Model.ModelAsset modelAsset)
        {
            if (AppMgr.Instance.LCCMode == LCCMode.Transition&& _cacheModels.TryGetValue(modelAsset.id,out var modelObj))
            {
                modelObj.SetActive(true);
                if (!_models.ContainsKey(modelAsset.id))
                {
                    _models.Add(modelAsset.id, modelObj);
                }
                LoadCompleteHandler?.Invoke(modelAsset, modelObj);          
            }
            else
            {
                _waitingLoadAssetQueue.Enqueue(modelAsset);
                TryLoadModel();
            }
        }

        void TryLoadModel()
        {
            // Only one load runs at a time; the next one is started from the completion or error
            // callback.
            if (_loadingAssetQueue.Count > 0)
            {
                return;
            }
            if (_waitingLoadAssetQueue.Count > 0)
            {
                // Peek rather than Dequeue keeps the asset at the head, so OnBeginLoad can report
                // it and the callbacks can match its id.
                var modelAsset = _waitingLoadAssetQueue.Peek();

                _loadingAssetQueue.Enqueue(modelAsset.id);

                // Texture resolution is capped by the serialized field, and textures stay
                // readable.
                var mAssetLoaderOptions = AssetLoader.CreateDefaultLoaderOptions(false,false);
                mAssetLoaderOptions.MaxTexturesResolution = m_MaxTexturesResolution;
                mAssetLoaderOptions.MarkTexturesNoLongerReadable = false;
                mAssetLoaderOptions.UseUnityNativeTextureLoader = true;
                mAssetLoaderOptions.ReadEnabled = true;

                var path = modelAsset.path;
                // Paths starting with "assets" are resolved against BaseDir, for example
                // "assets/a.glb" becomes BaseDir + "/assets/a.glb". Any other path is used
                // unchanged.
                if (path.StartsWith("assets"))
                {
                    path =  LCCCtrlMgr.Instance.BaseDir + "/" + modelAsset.path;
                }
              
                LoadModelFromFilePickerAsync(path,
                    OnLoad, OnMaterialsLoad, OnProgress, OnBeginLoad,
                    OnError, mAssetLoaderOptions);
            }
        }


        public void ShowModel(string modelId,bool show)
        {
            if (_models.TryGetValue(modelId,out var modelObj))
            {
                modelObj.SetActive(show);
            }
        }

        static AssetLoaderFilePicker Create()
        {
            var filePickerGameObject = new GameObject("AssetLoaderFilePicker");
            return filePickerGameObject.AddComponent<AssetLoaderFilePicker>();
        }

        /// <summary>
        /// Per-load state, overwritten on each LoadModelFromFilePickerAsync call. It holds one
        /// load's callbacks at a time because TryLoadModel never starts a second load while one is
        /// in flight.
        /// </summary>
        private IList<ItemWithStream> _items;
        private string _modelExtension;
        private Action<AssetLoaderContext> _onLoad;
        private Action<AssetLoaderContext> _onMaterialsLoad;
        private Action<AssetLoaderContext, float> _onProgress;
        private Action<IContextualizedError> _onError;
        private Action<bool> _onBeginLoad;
        private GameObject _wrapperGameObject;
        private AssetLoaderOptions _assetLoaderOptions;
        private bool _haltTask;

        /// <summary>
        /// Stores the callbacks and options, then wraps the path in a single ItemWithStream that
        /// has only its Name set and passes it to OnItemsWithStreamSelected, as a file picker
        /// would.
        /// </summary>
        private void LoadModelFromFilePickerAsync(string filePath, 
            Action<AssetLoaderContext> onLoad,
            Action<AssetLoaderContext> onMaterialsLoad, 
            Action<AssetLoaderContext, float> onProgress, 
            Action<bool> onBeginLoad,
            Action<IContextualizedError> onError, 
            AssetLoaderOptions assetLoaderOptions, 
            bool haltTask = false)
        {
            _onLoad = onLoad;
            _onMaterialsLoad = onMaterialsLoad;
            _onProgress = onProgress;
            _onError = onError;
            _onBeginLoad = onBeginLoad;
            _assetLoaderOptions = assetLoaderOptions;
            _haltTask = haltTask;
            try
            {
              
                var tempList = new List<ItemWithStream>();
                var item = new ItemWithStream();
                item.Name = filePath;

                tempList.Add(item);  
              
                OnItemsWithStreamSelected(tempList);

            }
            catch (Exception)
            {
                throw;
            }
        }

        private void HandleFileLoading()
        {
            StartCoroutine(DoHandleFileLoading());
        }

        /// <summary>
        /// A load counts as selected only if the first item reports HasData. Begin is reported in
        /// every case, then two end-of-frame yields pass before any loading. If nothing is
        /// selected, the coroutine stops after reporting begin.
        /// </summary>
        private IEnumerator DoHandleFileLoading()
        {
            var filesSelected = _items != null && _items.Count > 0 && _items[0].HasData;
            _onBeginLoad?.Invoke(filesSelected);
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            if (!filesSelected)
            {
                yield break;
            }
            var itemWithStream = FindModelFile();
            var filename = itemWithStream.Name;
            var stream = itemWithStream.OpenStream();
            if (_assetLoaderOptions == null)
            {
                _assetLoaderOptions = AssetLoader.CreateDefaultLoaderOptions(false, true);
            }
            // The file-picker texture mapper and external data mapper are added only if missing,
            // so reusing one options object does not add duplicate mappers.
            if (!ArrayUtils.ContainsType<FilePickerTextureMapper>(_assetLoaderOptions.TextureMappers))
            {
                var filePickerTextureMapper = ScriptableObject.CreateInstance<FilePickerTextureMapper>();
                if (_assetLoaderOptions.TextureMappers == null)
                {
                    _assetLoaderOptions.TextureMappers = new TextureMapper[] { filePickerTextureMapper };
                }
                else
                {
                    ArrayUtils.Add(ref _assetLoaderOptions.TextureMappers, filePickerTextureMapper);
                }
            }
            if (!(_assetLoaderOptions.ExternalDataMapper is FilePickerExternalDataMapper))
            {
                _assetLoaderOptions.ExternalDataMapper = ScriptableObject.CreateInstance<FilePickerExternalDataMapper>();
            }
            // The extension picks the route. A "zip" file goes to the zip loader, by stream if one
            // opened or else by file name. Any other file loads from the stream if present, or
            // else from the file, so "x.glb" with no stream goes to LoadModelFromFile.
            _modelExtension = filename != null ? FileUtils.GetFileExtension(filename) : null;
            if (_modelExtension == "zip")
            {
                if (stream != null)
                {
                    AssetLoaderZip.LoadModelFromZipStream(stream, _onLoad, _onMaterialsLoad, _onProgress, _onError, _wrapperGameObject, _assetLoaderOptions, CustomDataHelper.CreateCustomDataDictionaryWithData(_items), filenameExtension: filename);
                }
                else
                {
                    AssetLoaderZip.LoadModelFromZipFile(filename, _onLoad, _onMaterialsLoad, _onProgress, _onError, _wrapperGameObject, _assetLoaderOptions, CustomDataHelper.CreateCustomDataDictionaryWithData(_items));
                }
            }
            else if (stream != null)
            {
                AssetLoader.LoadModelFromStream(stream, filename, _modelExtension, _onLoad, _onMaterialsLoad, _onProgress, _onError, _wrapperGameObject, _assetLoaderOptions, CustomDataHelper.CreateCustomDataDictionaryWithData(_items), _haltTask);
            }
            else
            {
                AssetLoader.LoadModelFromFile(filename, _onLoad, _onMaterialsLoad, _onProgress, _onError, _wrapperGameObject, _assetLoaderOptions, CustomDataHelper.CreateCustomDataDictionaryWithData(_items), _haltTask);
            }
        }

        /// <summary>
        /// Builds the picker filters in this order: "Accepted Files" combining fbx and glb, then
        /// one filter for each of those extensions, then "All Files".
        /// </summary>
        private static ExtensionFilter[] GetExtensions()
        {
            var mSupportedFiles = new[] { "fbx", "glb" };
            var result = new List<ExtensionFilter>();
            var mainList = new List<string>();
            for (var i = 0; i < mSupportedFiles.Length; i++)
            {
                var ext = mSupportedFiles[i];
                result.Add(new ExtensionFilter(null, ext));
                mainList.Add(ext);
            }
            result.Add(new ExtensionFilter("All Files", "*"));
            result.Insert(0, new ExtensionFilter("Accepted Files", mainList.ToArray()));
            return result.ToArray();
        }

        /// <summary>
        /// Returns the only item when there is one. Otherwise it returns the first item whose
        /// extension TriLib's Readers support, or null if none matches.
        /// </summary>
        private ItemWithStream FindModelFile()
        {
            //The Model Importer component only accepts one model importation per time.
            if (_items.Count == 1)
            {
                return _items.First();
            }
            
            var extensions = Readers.Extensions;
            for (var i = 0; i < _items.Count; i++)
            {
                var itemWithStream = _items[i];
                if (itemWithStream.Name != null)
                {
                    var extension = FileUtils.GetFileExtension(itemWithStream.Name);
                    if (extensions.Contains(extension))
                    {
                        return itemWithStream;
                    }
                }
            }
            return null;
        }

        

        /// <summary>
        /// Null input is ignored. Otherwise the items are stored, and loading is queued through
        /// Dispatcher.InvokeAsync rather than run inline.
        /// </summary>
        private void OnItemsWithStreamSelected(IList<ItemWithStream> itemsWithStream)
        {
            if (itemsWithStream == null)
            {
                return;
            }
            _items = itemsWithStream;
            Dispatcher.InvokeAsync(HandleFileLoading);
        }

        /// <summary>
        /// Reports the head of the waiting queue, or null if the queue was cleared after this load
        /// started.
        /// </summary>
        private void OnBeginLoad(bool filesSelected)
        {
            Model.ModelAsset modelData = null;
            if (_waitingLoadAssetQueue.Count > 0)
            {
                modelData = _waitingLoadAssetQueue.Peek();
            }
            BeginLoadHandler?.Invoke(modelData);
        }
    
        /// <summary>
        /// Dequeues the in-flight id and, when it is still the head asset's, the head asset and
        /// reports its failure; then starts the next load.
        /// </summary>
        private void OnError(IContextualizedError error)
        {
            Debugger.LogError($"An error occurred while loading your Model: {error.GetInnerException()}");

            // This presumes a load is in flight; Queue.Dequeue throws if the loading queue is
            // empty.
            var id = _loadingAssetQueue.Dequeue();
           
            Model.ModelAsset modelData =null;
            // A mismatched id means the queue changed during the load, as in OnMaterialsLoad; the
            // failure is then no current request's, and the head asset waits for its own load.
            if (_waitingLoadAssetQueue.Count > 0 && _waitingLoadAssetQueue.Peek().id == id)
            {
                modelData = _waitingLoadAssetQueue.Dequeue();
                LoadFailHandler?.Invoke(modelData);
            }
        
            TryLoadModel();
        }
  
        /// <summary>
        /// Passes TriLib's progress value to listeners unchanged.
        /// </summary>
        private void OnProgress(AssetLoaderContext assetLoaderContext, float progress)
        {
            LoadProgressHandler?.Invoke(progress);
        }

        /// <summary>
        /// Completion is handled here rather than in OnLoad because the model counts as ready only
        /// once its materials are loaded.
        /// </summary>
        private void OnMaterialsLoad(AssetLoaderContext assetLoaderContext)
        {
            UnityEngine.Debugger.Log("Materials loaded. Model fully loaded.");

            var id = _loadingAssetQueue.Dequeue();

            if (_waitingLoadAssetQueue.Count > 0)
            {
                var modelAsset = _waitingLoadAssetQueue.Peek();

                if (id == modelAsset.id)
                {
                    _waitingLoadAssetQueue.Dequeue();

                    // Turning off any Animation component keeps imported clips from playing on
                    // their own.
                    var animation = assetLoaderContext.RootGameObject.GetComponent<Animation>();
                    if (animation != null)
                    {
                        animation.enabled = false;
                    }
                  
                    // With worldPositionStays false, the model keeps its local transform values
                    // and is placed relative to this object.
                    assetLoaderContext.RootGameObject.transform.SetParent(transform,false);
                    
                    // The same asset queued twice: the later load replaces the earlier model.
                    if (_models.TryGetValue(modelAsset.id, out var oldModel))
                    {
                        Destroy(oldModel);
                    }
                    _models[modelAsset.id] = assetLoaderContext.RootGameObject;

                    // Loads made in Transition mode are also cached, so a later LoadModel call in
                    // that mode reactivates this object instead of loading again.
                    if (AppMgr.Instance.LCCMode == LCCMode.Transition)
                    {
                        Debugger.Log("add cache id:" + modelAsset.id);
                        _cacheModels[modelAsset.id] = assetLoaderContext.RootGameObject;
                    }

                    LoadCompleteHandler?.Invoke(modelAsset, assetLoaderContext.RootGameObject);
                }
                else
                {
                    // The loaded id does not match the head asset, so the result is discarded and
                    // the head asset stays queued.
                    Destroy(assetLoaderContext.RootGameObject);
                    Debugger.LogError("模型加载错误，加载id不匹配");
                }
              
               
            }
            else
            {
                // The waiting queue is empty, for example after OnLCCLoadCompleteHandler cleared
                // it, so the result has no requester and is destroyed.
                Destroy(assetLoaderContext.RootGameObject);
                Debugger.LogError("模型加载错误，加载列表为空，已被清理掉");
            }
           
            // Runs on every path, after the loading queue has been emptied, so the next queued
            // asset starts.
            TryLoadModel();
        }

        /// <summary>
        /// Only logs; the model is placed and reported in OnMaterialsLoad.
        /// </summary>
        private void OnLoad(AssetLoaderContext assetLoaderContext)
        {
            UnityEngine.Debugger.Log("Model loaded. Loading materials.");
           

          
        }
        /// <summary>
        /// Applied as MaxTexturesResolution to every load that TryLoadModel starts.
        /// </summary>
        [Header("支持最大贴图分辨率")]
        [SerializeField] int m_MaxTexturesResolution = 2048;
    }

}
