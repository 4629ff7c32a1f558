/*
 * Manages a set of linked LCC spaces stored under TransitionDir. The transition.lct JSON file
 * describes the spaces and their links, and each space's files sit in a subfolder named by its
 * guid. LoadLCCTransition must run first; until data is loaded, the open and switch methods do
 * nothing or return false or null, and the edit methods skip the change. Opening a space resolves
 * its .lcc file and passes the path to LCCCtrlMgr.SetFilePath. After a load completes in
 * Transition mode, OnLoadMasterTransitionSpaceHandler is raised if the loaded file belongs to the
 * master space.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using DordaTra.LCC.App;
using DordaTra.LCC.Model;
using DordaTra.LCC.Res;
using DordaTra.LCC.UI.View;

namespace DordaTra.LCC.UI.Controller
{
    public class TransitionController :  SingletonMono<TransitionController>
    {
        public const string TRANSITION_LCT = "transition.lct";
        
        public string TransitionDir { get; set; }

        
        private TransitionStatus _transitionStatus;
        /// <summary>
        /// Setting the status also switches an open TransitionView to pure mode for None or viewer
        /// mode for View; IsTransitioning is true for any status except None.
        /// </summary>
        public TransitionStatus TransitionStatus {
            get => _transitionStatus;

            set
            {
                _transitionStatus = value;
                TransitionView transitionView = BaseView.Get<TransitionView>(LayerType.UI);
                switch (value)
                {
                    case TransitionStatus.None:
                        transitionView?.SwitchToPure();
                        break;
                    case TransitionStatus.View:
                        transitionView?.SwitchToViewer();
                        break;
                }
            }
        }
        private LCCTransition _lccTransition;
        public LCCTransition LCCTransition => _lccTransition;

        private LCCTransitionSpace _currentLCCTransitionSpace;
        public LCCTransitionSpace CurrentLCCTransitionSpace => _currentLCCTransitionSpace;
        public bool IsTransitioning => _transitionStatus != TransitionStatus.None;

        /// <summary>
        /// Raised after every add, replace or remove call, even when no transition data is loaded.
        /// </summary>
        public event Action OnLinkModifiedHandler;
        // 第一次进入viewer的channel时，如果加载主空间则会直接跳转到主空间并显示
        public event Action<string, LCCTransitionSpace> OnLoadMasterTransitionSpaceHandler;

        private void Awake()
        {
            SingletonMono<TransitionController>.Instance = this;
        }

        void Start()
        {
            SingletonMono<LCCCtrlMgr>.Instance.OnLCCLoadCompleteHandler += OnLccLoadCompleteHandler;
        }
        
        void OnDestroy()
        {
            SingletonMono<LCCCtrlMgr>.Instance.OnLCCLoadCompleteHandler -= OnLccLoadCompleteHandler;
        }

        /// <summary>
        /// In Transition mode, resolves the master space's file as OpenMasterTransitionSpace does
        /// and compares it with LCCCtrlMgr.SavedPath. Only on a match is the handler given the path
        /// of transition.lct and the master space.
        /// </summary>
        private void OnLccLoadCompleteHandler()
        {
            if (SingletonMono<AppMgr>.Instance.LCCMode == LCCMode.Transition)
            {
                LCCTransitionSpace masterTransitionSpace = _lccTransition?.GetMasterTransitionSpace();
                if (masterTransitionSpace != null)
                {
                    string dir = Path.Combine(TransitionDir, masterTransitionSpace.guid);
                    // lccFileName falls back to meta.lcc; for example, guid "a1" gives
                    // TransitionDir/a1/meta.lcc.
                    string filePath = Path.Combine(dir, masterTransitionSpace.lccFileName??"meta.lcc");
                    if (!File.Exists(filePath))
                    {
                        // 第一次加载的 lcc还不存在
                        Debugger.LogError($"file {filePath} not exist！");
                        // If the named file is missing, the first *.lcc file in the space folder
                        // is used; if there is none, nothing is raised.
                        string[] fileArr = Directory.GetFiles(dir, "*.lcc");
                        if(fileArr is not {Length: > 0})
                            return;
                        filePath = fileArr[0];
                    }
                    if (filePath == SingletonMono<LCCCtrlMgr>.Instance.SavedPath)
                        // 加载master
                    {
                        string path = TransitionDir + "/" + "transition.lct";
                        OnLoadMasterTransitionSpaceHandler?.Invoke(path, masterTransitionSpace);
                    }                            
                }
            }
        }

        /// <summary>
        /// Resolves the master space's file with the same fallback and makes that space current
        /// before passing the path on. If no file is found, the current space is left unchanged.
        /// </summary>
        public void OpenMasterTransitionSpace()
        {
            if (_lccTransition == null) return;
            LCCTransitionSpace masterTransitionSpace = _lccTransition.GetMasterTransitionSpace();
            if (masterTransitionSpace != null)
            {
                string dir = Path.Combine(TransitionDir, masterTransitionSpace.guid);
                string filePath = Path.Combine(dir, masterTransitionSpace.lccFileName??"meta.lcc");
                if (!File.Exists(filePath))
                {
                    // 第一次加载的 lcc还不存在
                    Debugger.LogError($"file {filePath} not exist！");
                    string[] fileArr = Directory.GetFiles(dir, "*.lcc");
                    if(fileArr is not {Length: > 0})
                        return;
                    filePath = fileArr[0];
                }
                _currentLCCTransitionSpace = masterTransitionSpace;
                SingletonMono<LCCCtrlMgr>.Instance.SetFilePath(filePath);
            }
        }

        public void SwitchTransitionSpace(string guid)
        {
            // The current space changes only when OpenTransitionSpace found a file to load.
            if (OpenTransitionSpace(guid))
            {
                _currentLCCTransitionSpace = _lccTransition.GetTransitionSpace(guid);
            }
        }

        /// <summary>
        /// Returns true once a path has been passed to LCCCtrlMgr. It returns false with no loaded
        /// data, an unknown guid or no .lcc file, and it does not change CurrentLCCTransitionSpace.
        /// </summary>
        public bool OpenTransitionSpace(string guid)
        {
            if (_lccTransition == null) return false;
            LCCTransitionSpace transitionSpace = _lccTransition.GetTransitionSpace(guid);
            if (transitionSpace != null)
            {
                string dir = Path.Combine(TransitionDir, transitionSpace.guid);
                string filePath = Path.Combine(dir, transitionSpace.lccFileName??"meta.lcc");
                if (!File.Exists(filePath))
                {
                    // 第一次加载的 lcc还不存在
                    Debugger.LogError($"file {filePath} not exist！");
                    string[] fileArr = Directory.GetFiles(dir, "*.lcc");
                    if(fileArr is not {Length: > 0})
                        return false;
                    filePath = fileArr[0];
                }
                SingletonMono<LCCCtrlMgr>.Instance.SetFilePath(filePath);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Opens the TransitionView, then sets TransitionStatus, which puts that view in viewer
        /// mode when show is true and in pure mode otherwise.
        /// </summary>
        public void ShowTransition(bool show)
        {
            if(show)
            {
                TransitionView.OpenView();
                TransitionStatus = TransitionStatus.View;
            }
            else
            {
                TransitionView.OpenView();
                TransitionStatus = TransitionStatus.None;
            }
            
        }

        /// <summary>
        /// Reads TransitionDir/transition.lct as UTF-8 JSON. It returns false when the file is
        /// missing or reading or parsing throws; on a throw, the data loaded earlier is kept.
        /// </summary>
        public bool LoadLCCTransition()
        {
            string configPath = TransitionDir + "/" + TRANSITION_LCT;
            try
            {
                if (File.Exists(configPath))
                {
                    string transitionJson = File.ReadAllText(configPath, System.Text.Encoding.UTF8);
                    _lccTransition = JsonConvert.DeserializeObject<LCCTransition>(transitionJson);
                    // An empty file (or "null") reads as no data.
                    return _lccTransition != null;
                }
                else
                {
                    Debugger.LogWarning("lcp file " + configPath + " is not exists!");
                }
            }
            catch (Exception e)
            {
                Debugger.LogError("read config " + configPath + " fail!");
                Debugger.LogException(e);
            }
            return false;
        }

        /// <summary>
        /// Writes only when data is loaded, and returns false otherwise or when serializing or
        /// writing throws.
        /// </summary>
        public bool SaveLCCTransition()
        {
            string configPath = TransitionDir + "/" + TRANSITION_LCT;
            try
            {
                if (_lccTransition != null)
                {
                    string transitionJson = JsonConvert.SerializeObject(_lccTransition);
                    // Example: {"links":[null]} is written as {"links":[]}.
                    transitionJson = transitionJson.Replace("[null]", "[]");
                    File.WriteAllText(configPath, transitionJson, System.Text.Encoding.UTF8);
                    return true;
                }
            }
            catch (Exception e)
            {
                Debugger.LogError("write LCC Transition " + configPath + " fail!");
                Debugger.LogException(e);
            }

            return false;
        }
        
        #region transition

        /// <summary>
        /// get transition space
        /// </summary>
        /// <param name="guid">transition space guid</param>
        /// <returns></returns>
        public LCCTransitionSpace GetTransitionSpace(string guid)
        {
            if (_lccTransition != null)
            {
                return _lccTransition.GetTransitionSpace(guid);
            }

            return null;
        }
        
        public bool AnyLinkExist()
        {
            return _lccTransition != null && _lccTransition.AnyLinkExist();
        }

        /// <summary>
        /// add new TransitionSpace or replace a new one when its guid is already in LCCTransition.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="forceAdd"></param>
        public void AddOrReplaceTransitionData(LCCTransitionSpace target, bool forceAdd = false)
        {
            if (_lccTransition != null)
            {
                _lccTransition.AddOrReplaceTransitionSpace(target, forceAdd);
            }
            
            if(OnLinkModifiedHandler != null)
                OnLinkModifiedHandler();
        }

        /// <summary>
        /// remove the specified TransitionSpace from LCCTransition
        /// </summary>
        /// <param name="guid">TransitionSpace guid</param>
        public void RemoveTransitionSpace(string guid)
        {
            if (_lccTransition != null)
            {
                _lccTransition.RemoveTransitionSpace(guid);
            }

            if (OnLinkModifiedHandler != null)
                OnLinkModifiedHandler();
        }


        /// <summary>
        /// remove Transition link from LCCTransition
        /// </summary>
        /// <param name="fromGuid">from :transitionSpace guid</param>
        /// <param name="toGuid">to :transitionSpace guid</param>
        public void RemoveTransitionLinkData(string fromGuid, string toGuid)
        {
            if (_lccTransition != null)
            {
                _lccTransition.RemoveTransitionLinkData(fromGuid,toGuid);
            }

            if (OnLinkModifiedHandler != null)
                OnLinkModifiedHandler();
        }
        #endregion

        /// <summary>
        /// Loads attrs.lcp from the folder that contains path and reports whether its guid is
        /// already a space in the loaded data. lccAttrs is set even when the result is false, and
        /// attrs with an empty guid throw NullReferenceException.
        /// </summary>
        public bool ExistSpace(string path,out LCCAttrs lccAttrs)
        {
            string attrsPath = Path.Combine(ResUtil.GetDirectoryByPath(path), "attrs.lcp");
            lccAttrs = SingletonMono<LCCCtrlMgr>.Instance.LoadLCCAtts(attrsPath);
            if(lccAttrs != null)
            {
                if (string.IsNullOrEmpty(lccAttrs.guid))
                    throw new NullReferenceException("lcc attrs is illegal");
                return _lccTransition != null && _lccTransition.ExistTransitionSpace(lccAttrs.guid);
            }
            return false;
        }
        
        /// <summary>
        /// Copies every file under the folder containing path, recursively, into TransitionDir/guid
        /// and reports progress through the callback. For example, a path ending in space/meta.lcc
        /// copies all of space into the guid folder. It returns false without copying when path is
        /// empty or is not an existing file.
        /// </summary>
        public async Task<bool> CopyLCCDir2SpaceRoot(string path, string guid, Action<float> progress)
        {
            if (String.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return false;
            }
            FileInfo fileInfo = new FileInfo(path);
            string rootDir = fileInfo.Directory.FullName;
            return await ResUtil.CopyFilesAsync(rootDir, TransitionDir + "/" + guid, "*.*",
                SearchOption.AllDirectories, progress);
        }

        /// <summary>
        /// Deletes the space folder with all its contents and ignores a missing folder; the space's
        /// entry in the transition data is not touched.
        /// </summary>
        public void RemoveSpaceLCC(string guid)
        {
            string path = Path.Combine(TransitionDir, guid);
            if (Directory.Exists(path))
            {
                Directory.Delete(path,true);
            }
        }
    }
}
