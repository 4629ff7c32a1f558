/*
 * Keeps a most-recently-used list of opened scenes, keyed by scene path and capped at MAX_COUNT
 * entries, with the newest entry at the end. Adding a path that is already present moves it to the
 * end instead of duplicating it. Once the cap is exceeded, the oldest entry at index 0 is dropped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DordaTra.LCC.UI.Model
{
    /// <summary>
    /// 场景历史记录信息
    /// </summary>
    [Serializable]
    public class SceneHistoryInfo
    {
        public string version = VERSION;
        public const string VERSION = "1.0.0";
        public const int MAX_COUNT = 24;
        public List<SceneHistoryData> sceneHistoryDatas;

        /// <summary>
        /// Returns the stored list itself, not a copy, so edits made by a caller change the
        /// history; it is null while nothing has been added or assigned.
        /// </summary>
        public List<SceneHistoryData> GetAllSceneHistoryDatas()
        {
            return sceneHistoryDatas;
        }

        public void AddSceneHistoryData(SceneHistoryData sceneHistoryData)
        {
            if (sceneHistoryData == null)
            {
                return;
            }

            if (sceneHistoryDatas == null)
            {
                sceneHistoryDatas = new List<SceneHistoryData>();
            }

            //检测当前添加的历史记录是否存在，如果存在则删除已存在的
            int deleteIndex = -1;
            for (int i = 0, len = sceneHistoryDatas.Count; i < len; ++i)
            {
                if (sceneHistoryDatas[i].scenePath == sceneHistoryData.scenePath)
                {
                    deleteIndex = i;
                    break;
                }
            }

            // A path that is already listed is removed first, so re-adding it moves it to the end
            // and leaves the count unchanged.
            if (deleteIndex >= 0)
            {
                Debugger.LogRed($"记录:{sceneHistoryData.scenePath}已存在，删除重新添加");
                sceneHistoryDatas.RemoveAt(deleteIndex);
            }

            sceneHistoryDatas.Add(sceneHistoryData);

            // Example: with 24 entries a new path makes 25, so index 0, the oldest, is removed to
            // get back to 24; a re-added path never reaches this because one entry was removed
            // above.
            if (sceneHistoryDatas.Count > MAX_COUNT)
            {
                sceneHistoryDatas.RemoveAt(0);
            }
        }

        public void RemoveSceneHistoryData(string scenePath)
        {
            if (sceneHistoryDatas == null)
            {
                return;
            }

            // Only the first entry with a matching path is removed; an unknown path leaves the
            // list unchanged.
            for (int i = 0, len = sceneHistoryDatas.Count; i < len; ++i)
            {
                if (sceneHistoryDatas[i].scenePath == scenePath)
                {
                    sceneHistoryDatas.RemoveAt(i);
                    return;
                }
            }
        }

    }

    [Serializable]
    public class SceneHistoryData
    {
        public string sceneName;
        public string scenePath;
        public string sceneThumbnail;
        public string lastOpenDate;
    }
}
