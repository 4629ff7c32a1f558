/*
 * Checks a server for a newer Windows build, downloads its upgrade package into the sandbox
 * Upgrade folder and hands off to an external updater program. CheckWindowsUpdate posts the app
 * and platform, and its handler stores the returned VersionData, which the later download and
 * upgrade calls read. The download is written to a temp-prefixed file and renamed on success, so a
 * file under the final name means a finished download. Progress and completion events drive the
 * loading view, and Upgrade starts the updater with the package path and quits the app.
 */
using System;
using System.Collections;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using DordaTra.Common.Utils;
using DordaTra.LCC.App;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using I2.Loc;
using DordaTra.LCC.Network;
using DordaTra.LCC.Res;
using DordaTra.LCC.UI.View;

namespace DordaTra.LCC.UI.Controller
{
    public class VersionController : SingletonMono<VersionController>
    {

        private const string TEMP = "temp";

        private string _currentVersion;

        private VersionData _versionData;

        public event Action<float> DownloadUpgradeFileProgress;
        public event Action<bool> DownloadUpgradeFileComplete;

        private void Awake()
        {
            SingletonMono<VersionController>.Instance = this;
            // The running build's version; CheckWindowsUpdateHandler parses it as a
            // System.Version.
            _currentVersion = Application.version;
        }

        private void Start()
        {
            // The controller subscribes to its own events, so other subscribers see the same
            // progress and result as the loading view.
            DownloadUpgradeFileProgress += DownloadProgressHandler;
            DownloadUpgradeFileComplete += DownloadCompleteHandler;
        }

        private void OnDestroy()
        {
            DownloadUpgradeFileProgress -= DownloadProgressHandler;
            DownloadUpgradeFileComplete -= DownloadCompleteHandler;
        }

        /// <summary>
        /// Copies the LCCViewerUpdater.exe stored in the sandbox Upgrade/currentVersion folder next
        /// to the app, overwriting any older copy, then removes that folder whether or not the copy
        /// succeeded.
        /// </summary>
        public void TryCopyUpdater()
        {
            string upgradeProgram =  ResUtil.GetSandBoxPath("Upgrade/"+  _currentVersion ) +"/LCCViewerUpdater.exe";
            string targetFile = AppDomain.CurrentDomain.BaseDirectory + "/LCCViewerUpdater.exe";
            UnityEngine.Debugger.Log($"upgradeProgram：{upgradeProgram}---targetFile:{targetFile}");
            try
            {
                if (File.Exists(upgradeProgram))
                {
                    File.Copy(upgradeProgram,  targetFile, true);
                }

            }
            catch (Exception e)
            {
                UnityEngine.Debugger.LogError("copy updateProgram.exe fail");
                UnityEngine.Debugger.LogException(e);
            }
            RemoveUpgradeDir(_currentVersion);
        }

        public void RemoveUpgradeDir(string version)
        {
            string path = "Upgrade/" + version;
            UnityEngine.Debugger.Log($"RemoveUpgradeDir：{path}");
            ResUtil.DelDir(path);
        }

        // 检测 windows 平台更新
        public void CheckWindowsUpdate()
        {
            Dictionary<string, string> paramDic = new Dictionary<string, string>
            {
                { "app", "LCC_VIEWER" },
                { "platform", "WINDOWS" }
            };
    
            var request = NetworkUtility.CreatePostHTTPRequest<VersionData>(CheckWindowsUpdateHandler, NetConfig.CHECK_UPDATE, paramDic);
            request.Send();
        }

        public void DownloadUpgradeZip()
        {
            if(_versionData == null)
            {
                return;
            }
          
            //文件已存在
            if (File.Exists(ResUtil.GetSandBoxPath(Path.Combine("Upgrade", UpgradeFileName()))))
            {
                UnityEngine.Debugger.Log($"升级包已存在直接升级");
                VersionView.OpenView().ShowDownloadInfo(_versionData);
            }
            //检测临时文件是否存在并删除
            else
            {
                // A leftover temp file comes from a download that did not finish, and it is
                // deleted before downloading again.
                string tempDownload = ResUtil.GetSandBoxPath(Path.Combine("Upgrade", TEMP + "-" + UpgradeFileName()));
                if (File.Exists(tempDownload))
                {
                    File.Delete(tempDownload);
                    UnityEngine.Debugger.Log($"存在临时文件{tempDownload}，可能上次下载失败");
                }
                DownloadUpgradeZip(_versionData.downloadUrl, tempDownload);
            }
        }

        /// <summary>
        /// Stores the response before comparing, so the data is kept even when no upgrade is
        /// offered. Versions compare part by part; for example, 1.2.10 is newer than 1.2.9.
        /// </summary>
        private void CheckWindowsUpdateHandler(ApiResult<VersionData> apiResult)
        {
            UnityEngine.Debugger.Log($"CheckWindowsUpdateHandler:{apiResult.code}");
            _versionData = apiResult.data;
            Version current = new Version(_currentVersion);
            Version newVersion = new Version(apiResult.data.version);
            
            UnityEngine.Debugger.Log($"当前版本：{_currentVersion}，最新版本：{apiResult.data.version}，是否需要更新：{newVersion > current}");

            if (newVersion > current)
            {
                VersionView.OpenView().ShowUpgradeInfo(_versionData);
            }
        }
        
        /// <summary>
        /// 开始下载文件
        /// </summary>
        /// <param name="url"></param>
        /// <param name="fullPath"></param>
        private void DownloadUpgradeZip(string url,string fullPath)
        {
            StartCoroutine(DownloadFileCoroutine(url,fullPath));
        }

        /// <summary>
        /// Streams the response straight to path and reports downloadProgress, from 0 to 1, every
        /// frame. The loading view opens here, and DownloadCompleteHandler closes it for either
        /// outcome.
        /// </summary>
        private IEnumerator DownloadFileCoroutine(string url,String path)
        {
            UnityEngine.Debugger.Log($"开始下载升级包:{url}");
            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                SingletonMono<LoadingController>.Instance.OpenLoadingView(LocalizationManager.GetTranslation("VERSION_UPGRADE_DOWNLOADING"));
                request.downloadHandler = new DownloadHandlerFile(path); 
                request.SendWebRequest();

                while (!request.isDone)
                {
                    DownloadUpgradeFileProgress?.Invoke(request.downloadProgress);
                    yield return null;
                }

                if (request.result != UnityWebRequest.Result.Success)
                {
                    UnityEngine.Debugger.LogError("下载失败: " + request.error);
                    DownloadUpgradeFileComplete?.Invoke(false);
                }
                else
                {
                    UnityEngine.Debugger.Log("文件下载成功，保存在: " + path);
                    string fullPath = ResUtil.GetSandBoxPath(Path.Combine("Upgrade", UpgradeFileName()));
                    //下载完成文件后重命名保证缓存正确
                    File.Move(path, fullPath);
                    DownloadUpgradeFileComplete?.Invoke(true);
                }
            }
        }

        /// <summary>
        /// Only the file-name part of the server's fileName is used; for example, "builds/app.zip"
        /// gives "app.zip".
        /// </summary>
        private string UpgradeFileName()
        {
            return Path.GetFileName(_versionData.fileName);
        }

        private void DownloadProgressHandler(float progress)
        {
            SingletonMono<LoadingController>.Instance.progress = progress;
            // Example: progress 0.4567 is shown as "45.67%".
            SingletonMono<LoadingController>.Instance.progressTxt = String.Format("{0:0.00}%", progress * 100);
        }

        private void DownloadCompleteHandler(bool success)
        {
            SingletonMono<LoadingController>.Instance.CloseLoadingView();
            if (success)
            {
                VersionView.OpenView().ShowDownloadInfo(_versionData);
            }
        }

        public void Upgrade()
        {
            Upgrade( _versionData.version);
        }

        /// <summary>
        /// Stops any running updater, starts it, and quits the app once the process has started. If
        /// the updater file is missing nothing happens; a start failure is logged and the app keeps
        /// running.
        /// </summary>
        private void Upgrade(string version)
        {
            ProgramUtil.KillProcessByName("LCCViewerUpdater.exe");
            string upgradeProgram =  AppDomain.CurrentDomain.BaseDirectory + "/LCCViewerUpdater.exe";
            UnityEngine.Debugger.Log("starting upgrade program " + upgradeProgram);
            if (File.Exists(upgradeProgram))
            {
                try
                {
                    string zipPath = ResUtil.GetSandBoxPath(Path.Combine("Upgrade", UpgradeFileName()));
                    //下载的zip解压后地址  persistentDataPath
                    string dir = Application.persistentDataPath;
                    // Example: version 2.1.0 gives "type=lccviewer|version=2.1.0|dir=" followed by
                    // the persistent data path, then "|zip=" and the package path.
                    string param = "type=lccviewer" + "|version=" + version + "|dir=" + dir + "|zip=" + zipPath;
                    
                    ProcessStartInfo info = new ProcessStartInfo()
                    {
                        FileName = upgradeProgram,
                        Arguments = param,
                        UseShellExecute = true,
                        // Elevation ("runas") exists only on Windows; elsewhere the updater
                        // starts as it is.
                        Verb = OperatingSystem.IsWindows() ? "runas" : string.Empty
                    };

                    Process startProgram = new Process()
                    {
                        StartInfo = info
                    };
                    startProgram.Start();

                    Application.Quit();

                }
                catch (Exception e)
                {
                    UnityEngine.Debugger.LogError("start upgrade program " + upgradeProgram + " fail!");
                    UnityEngine.Debugger.LogException(e);
                }
            }
        }
    }
}
