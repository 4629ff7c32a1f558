/*
 * Records opened scenes in the saved history held by ConfigData. After an LCC load completes in
 * Normal mode, it stores the saved path and the open time, plus a name and thumbnail. These come
 * from the load's attributes, or from the file name for a path ending in ply. After a master
 * transition space loads in Transition mode, it stores the space's name and a thumbnail path under
 * the scene's folder. Each entry is added and the config is saved at once, and paths not present
 * on disk add no entry.
 */
using System;
using System.IO;
using UnityEngine;
using DordaTra.LCC.App;
using DordaTra.LCC.Config;
using DordaTra.LCC.Model;
using DordaTra.LCC.UI.Model;
namespace DordaTra.LCC.UI.Controller
{
    public class StartupController : SingletonMono<StartupController>
    {
        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler += OnLccLoadCompleteHandler;
            TransitionController.Instance.OnLoadMasterTransitionSpaceHandler += OnLoadMasterTransitionSpaceHandler;
        }

        private void OnDestroy()
        {
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler -= OnLccLoadCompleteHandler;
        }

        private void OnLccLoadCompleteHandler()
        {
            string path = LCCCtrlMgr.Instance.SavedPath;
            if (!File.Exists(path)) return;
            var sceneMode = AppMgr.Instance.LCCMode;
            switch (sceneMode)
            {
                case LCCMode.Normal:
                    {
                        SceneHistoryData data = new SceneHistoryData();
                        data.scenePath = path;
                        data.lastOpenDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm");
                        // The extension is matched by suffix only. An lcc path without attributes,
                        // or a path with any other ending, stores an entry holding only the path
                        // and the date.
                        if (path.EndsWith("lcc"))
                        {
                            if (LCCCtrlMgr.Instance.LCCAttrs != null)
                            {
                                data.sceneName = LCCCtrlMgr.Instance.LCCAttrs.name;
                                data.sceneThumbnail = LCCCtrlMgr.Instance.BaseDir + "/" + LCCCtrlMgr.Instance.LCCAttrs.thumbnail;
                            }
                        }
                        else if (path.EndsWith("ply"))
                        {
                            FileInfo fileInfo = new FileInfo(path);
                            data.sceneName = fileInfo.Name;
                        }
                        Debugger.LogGreen("打开文件" + path + "，存入历史记录");
                        ConfigData.Instance.sceneHistoryInfo.AddSceneHistoryData(data);
                        ConfigData.SaveConfigData();
                        break;
                    }
            }
        }

        private void OnLoadMasterTransitionSpaceHandler(string path, LCCTransitionSpace transitionSpace)
        {
            if (!File.Exists(path)) return;
            var sceneMode = AppMgr.Instance.LCCMode;
            switch (sceneMode)
            {
                case LCCMode.Normal:
                    // Normal mode stops here because the load-complete handler already records
                    // those scenes.
                    return;
                case LCCMode.Transition:
                    {
                        FileInfo fileInfo = new FileInfo(path);
                        // The thumbnail path is built from the scene file's folder, then the space
                        // guid, then the thumbnail name. The image is therefore looked up in a
                        // subfolder named after the space's guid.
                        string thumbnail = string.Format("{0}/{1}/{2}", fileInfo.Directory, transitionSpace.guid, transitionSpace.thumbnail);
                        SceneHistoryData data = new SceneHistoryData();
                        data.scenePath = path;
                        data.sceneName = transitionSpace.name;
                        data.sceneThumbnail = thumbnail;
                        data.lastOpenDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm");
                        Debugger.LogGreen("打开跳转空间文件" + path + "，存入历史记录");
                        ConfigData.Instance.sceneHistoryInfo.AddSceneHistoryData(data);
                        ConfigData.SaveConfigData();
                        break;
                    }
            }
        }
    }
}
