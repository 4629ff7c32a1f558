/*
 * Runs the start screen, where a scene file is chosen from a file dialog, by dropping files onto
 * the window, or by clicking an entry in the saved scene history. Start plays the background
 * video, wires the select button and the drop event, and builds one history item per unique scene
 * path in reverse list order. Every route ends in OpenSelectFileHandler. For paths ending in "ply"
 * it asks for confirmation first. If ToolBarController loads the file, it closes this view and
 * opens the toolbar view. A history entry whose file is gone is removed from the list and from the
 * saved config after the user dismisses the error.
 */
using System.Collections.Generic;
using DordaTra.LCC.Config;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using DordaTra.LCC.Localization;
using DordaTra.LCC.UI.Model;
using DordaTra.LCC.UI.Controller;

namespace DordaTra.LCC.UI.View
{
    public class StartupView : BaseView
    {
        ///////
        // Static Logic & Data
        //

        public const string PATH = "ui/startup/startup_view";

        public static StartupView OpenView() => Open<StartupView>(PATH, App.LayerType.UI);

        ///
        // Instance Logic & Data
        //
        
        public override string uiPath => PATH;

        [SerializeField] private Button m_SelectBtn;
        [SerializeField] private RectTransform m_NoHistoryRoot;
        [SerializeField] private MVideoPlayer m_VideoPlayer;
        [SerializeField] private SceneHistoryItem m_SceneHistoryItemTemplate;
        [SerializeField] private RectTransform m_ContentRoot;

        /// <summary>
        /// History items keyed by scene path. The key check keeps one item per path, and the
        /// missing-file callback uses this dictionary to find the item to destroy.
        /// </summary>
        private readonly Dictionary<string, SceneHistoryItem> _sceneHistoryItems = new Dictionary<string, SceneHistoryItem>();

        private void Start()
        {
            m_VideoPlayer.Prepare();
            m_VideoPlayer.Play();
            m_SelectBtn.onClick.AddListener(OnSelectBtnHandler);
            // This drop subscription is removed in OnDestroy.
            DragDropHandler.instance.fileDropEvent += FileDragDropHandler;
            GenerateSceneHistoryItems();
        }

        private void OnDestroy()
        {
            DragDropHandler.instance.fileDropEvent -= FileDragDropHandler;
        }

        private void FileDragDropHandler(string[] filePaths)
        {
            if (filePaths != null && filePaths.Length > 0)
            {
                // Only the first dropped path is used; a null or empty first path does nothing.
                var path = filePaths[0];
                if (string.IsNullOrEmpty(path)) return;
                OpenSelectFileHandler(path);
            }
        }

        private void SetErrorMsg(string msg)
        {
        }

        private SceneHistoryItem SceneHistoryItemGenerator()
        {
            return m_SceneHistoryItemTemplate.gameObject.GenerateCopy<SceneHistoryItem>(m_ContentRoot);
        }

        private void GenerateSceneHistoryItems()
        {
            // A missing history config and an empty history list both show the no-history
            // placeholder.
            if (ConfigData.Instance.sceneHistoryInfo == null)
            {
                m_NoHistoryRoot.gameObject.SetActive(true);
                return;
            }

            var list = ConfigData.Instance.sceneHistoryInfo.GetAllSceneHistoryDatas();
            if (list != null && list.Count > 0)
            {
                m_NoHistoryRoot.gameObject.SetActive(false);
                // 加载倒序
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    var sceneHistoryData = list[i];
                    if (!_sceneHistoryItems.ContainsKey(sceneHistoryData.scenePath))
                    {
                        var item = SceneHistoryItemGenerator();
                        item.OnClickSceneHistoryItemHandler += OnClickSceneHistoryItemHandler;
                        item.SceneHistoryData = sceneHistoryData;
                        _sceneHistoryItems.Add(sceneHistoryData.scenePath, item);
                    }
                }

                // The layout is rebuilt at once so the content root's size reflects the new items
                // in this frame.
                LayoutRebuilder.ForceRebuildLayoutImmediate(m_ContentRoot);
            }
            else
            {
                m_NoHistoryRoot.gameObject.SetActive(true);
            }
        }

        // 打开项目
        private void OnClickSceneHistoryItemHandler(SceneHistoryItem sceneHistoryItem)
        {
            if (sceneHistoryItem.SceneHistoryData != null)
            {
                var scenePath = sceneHistoryItem.SceneHistoryData.scenePath;
                // The file is checked when the item is clicked. If it is missing, an error box is
                // shown, and cleanup runs only in that box's OK callback.
                if (!System.IO.File.Exists(scenePath))
                {
                    MessageBoxView.ShowOKMessage(ScriptLocalization.COMMON_ERROR_TIP, LocalizationManager.GetTranslation("COMMON_FILE_NO_FOUND"), () => 
                    {
                        // The item is removed from the view and the dictionary, then from the
                        // saved history, and the config is written. TryGetValue skips all of this
                        // if the item was already removed.
                        if (_sceneHistoryItems.TryGetValue(scenePath, out var item))
                        {
                            Destroy(item.gameObject);
                            _sceneHistoryItems.Remove(scenePath);
                            LayoutRebuilder.ForceRebuildLayoutImmediate(m_ContentRoot);

                            ConfigData.Instance.sceneHistoryInfo.RemoveSceneHistoryData(scenePath);
                            ConfigData.SaveConfigData();
                        }
                    });
                }
                else
                {
                    OpenSelectFileHandler(sceneHistoryItem.SceneHistoryData.scenePath);
                }
            }
        }

        private void OpenSelectFileHandler(string path)
        {
            // The check is case-sensitive and matches any path ending in those letters. For
            // example, "scene.ply" matches but "scene.PLY" does not.
            if (path.EndsWith("ply"))
            {
                // PLY files need confirmation before LoadFile runs; cancelling leaves the start
                // screen open. All other paths load at once below.
                MessageBoxView.ShowWhetherMessage(ScriptLocalization.COMMON_TIP, LocalizationManager.GetTranslation("PLY_IMPORT_WARNING"), LocalizationManager.GetTranslation("COMMON_CONTINUE_TO_IMPORT"), ScriptLocalization.COMMON_CANCEL, () =>
                {
                    // 进入视图
                    if (ToolBarController.Instance.LoadFile(path))
                    {
                        Debugger.Log("进入主场景");
                        Close();
                        ToolBarView.OpenView();
                    }
                });
            }
            else
            {
                // 进入视图
                if (ToolBarController.Instance.LoadFile(path))
                {
                    // The view closes only when LoadFile returns true; on false the start screen
                    // stays open.
                    Debugger.Log("进入主场景");
                    Close();
                    ToolBarView.OpenView();
                }
            }
        }

        // 选择
        private void OnSelectBtnHandler()
        {
            LCCCtrlMgr.Instance.OpenSelectFile(OpenSelectFileHandler, SetErrorMsg);
        }
	}
}
