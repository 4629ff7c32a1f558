/*
 * Boots the application from a singleton that survives scene loads: Start first runs
 * AppInitialize, then Startup. AppInitialize prunes old log files, picks a language, parses
 * command-line arguments into launch flags and a model path, and applies saved configuration.
 * Startup opens the title bar, then either runs a device benchmark or goes straight on. Both
 * routes end in the same choice: load the path found on the command line after a short delay, or
 * show the startup view. The _loadPath field carries that path from parsing to the choice, so the
 * two steps must run in this order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Dordatra.Log;
using DordaTra.LCC.Config;
using DordaTra.LCC.In;
using DordaTra.LCC.Network;
using DordaTra.LCC.Res;
using DordaTra.LCC.UI.Controller;
using DordaTra.LCC.UI.View;
using Com.Dordatra.Monitor;

namespace DordaTra.LCC.App
{
    //应用入口
    public class AppEntry : SingletonMono<AppEntry>
    {
        /// <summary>
        /// When false, the automatic update check is skipped even outside studio mode; the updater
        /// copy still runs.
        /// </summary>
        [Tooltip("是否可更新")]
        [SerializeField] private bool m_Upgradable = true;
        [Tooltip("build号")]
        [SerializeField] private string m_BuildNO;
        [Tooltip("build时间")]
        [SerializeField] private string m_BuildTime;
        /// <summary>
        /// Runs only when the saved config asks for a new benchmark; its finish event resumes
        /// startup in place of Startup.
        /// </summary>
        [SerializeField] private DeviceProfileBenchmark m_DeviceProfileBenchmark;

        /// <summary>
        /// Holds a .lcc or .splat path taken from the command line; it stays null when none was
        /// given, which sends startup to the startup view.
        /// </summary>
        private string _loadPath;

        //build号
        public string BuildNO { get { return m_BuildNO; } set { m_BuildNO = value; } }
        //build时间
        public string BuildTime { get { return m_BuildTime; } set { m_BuildTime = value; } }

        private void Awake()
        {
            // Set in Awake, which runs before any Start, so other components can reach the
            // instance from their own Start; DontDestroyOnLoad keeps it across scene loads.
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        private void Start()
        {
            // AppInitialize must finish first because it fills _loadPath and the config-derived
            // flags that Startup reads.
            AppInitialize();
            Startup();
        }

        private void AppInitialize()
        {
            // Old logs are pruned from both the main and the Upgrade log folders before the
            // logger's base directory is set.
            RemoveLogFiles();
            OutLogger.instance.baseDir = Application.persistentDataPath;
            // With no saved key, the system language picks among the three supported ones, and any
            // other system language falls back to English. A saved key is kept as it is, except
            // that the three Chinese enum names collapse to Chinese; a saved ChineseSimplified
            // becomes Chinese, a saved Japanese stays Japanese.
            if (string.IsNullOrEmpty(AppMgr.Instance.LanguageKey))
            {
                if (Application.systemLanguage == SystemLanguage.Chinese || Application.systemLanguage == SystemLanguage.ChineseSimplified || Application.systemLanguage == SystemLanguage.ChineseTraditional)
                {
                    AppMgr.Instance.SetLanguage("Chinese");
                }
                else if (Application.systemLanguage == SystemLanguage.Japanese)
                {
                    AppMgr.Instance.SetLanguage("Japanese");
                }
                else
                {
                    AppMgr.Instance.SetLanguage("English");
                }
            }
            else
            {
                if(AppMgr.Instance.LanguageKey == SystemLanguage.Chinese.ToString() || AppMgr.Instance.LanguageKey == SystemLanguage.ChineseSimplified.ToString() || AppMgr.Instance.LanguageKey == SystemLanguage.ChineseTraditional.ToString())
                {
                    AppMgr.Instance.SetLanguage("Chinese");
                }
                else
                {
                    AppMgr.Instance.SetLanguage(AppMgr.Instance.LanguageKey);
                }
            }
            Debugger.Log("build version:" + Application.version);
            Debugger.Log("build NO:" + BuildNO);
            Debugger.Log("build time:" + BuildTime);
            Debugger.Log("lcc sdk version:" + LCCCtrlMgr.Instance.GetLCCSDKVersion());
            Com.Unity.Common.Utils.Loom.Initialize();
            string loadPath = string.Empty;
            string[] commandLineArgs = Environment.GetCommandLineArgs();
            // Cleared only by a type segment whose value is studio, which suppresses the automatic
            // update check further down.
            bool isAutoCheckUpdate = true;
            foreach (string item in commandLineArgs)
            {
                Debugger.Log("studio arg:" + item);
                // An argument starting with type is a list of segments separated by '|', each
                // turned into a Param by Param.ToArg, with null results skipped. Segments are
                // handled left to right and arguments in order, so a later segment overwrites an
                // earlier one; two language segments leave the second in force.
                if (!string.IsNullOrEmpty(item) && item.StartsWith("type"))
                {                    
                    string[] args = item.Split("|", StringSplitOptions.None);
                    if (args != null && args.Length > 0)
                    {
                        List<Param> commands = new List<Param>(item.Length);
                        foreach (var para in args)
                        {
                            commands.Add(Param.ToArg(para));
                        }
                        foreach (var setting in commands)
                        {
                            if (setting != null)
                            {
                                Debugger.Log(string.Format("param:{0}", setting));
                                switch (setting.type)
                                {
                                    // Any type segment marks a command-line start and forces
                                    // Normal mode whatever its value; only capture and studio have
                                    // further effects.
                                    case "type":
                                        Debugger.Log("program start with command line.");
                                        AppMgr.Instance.IsCommandLineStart = true;
                                        AppMgr.Instance.LCCMode = LCCMode.Normal;
                                        if (setting.value == "capture")
                                        {
                                            CaptureController.Instance.Capture = true;
                                        }
                                        else if (setting.value == "studio")
                                        {
                                            isAutoCheckUpdate = false;
                                        }        
                                        break;
                                    // Only these three names are accepted; any other value leaves
                                    // the language chosen earlier in place.
                                    case "language":
                                        Debugger.Log("set language:" + setting.value);
                                        switch(setting.value)
                                        {
                                            case "Chinese":
                                                AppMgr.Instance.SetLanguage("Chinese");
                                                break;
                                            case "English":
                                                AppMgr.Instance.SetLanguage("English");
                                                break;
                                            case "Japanese":
                                                AppMgr.Instance.SetLanguage("Japanese");
                                                break;
                                        }
                                        break;
                                    // Only values ending in .splat or .lcc are taken. The last
                                    // accepted path, from here or from a bare .lcc argument, is
                                    // the one kept.
                                    case "lccUrl":
                                        if (setting.value.EndsWith(".splat"))
                                        {
                                            loadPath = setting.value;
                                        }
                                        else if (setting.value.EndsWith(".lcc"))
                                        {
                                            loadPath = setting.value;
                                        }
                                        break;
                                    // input, output and quit are ignored unless Capture is already
                                    // on, so within one argument the type segment with value
                                    // capture must come before them.
                                    case "input":
                                        if(CaptureController.Instance.Capture)
                                        {
                                            CaptureController.Instance.Input = setting.value;
                                        }
                                        break;
                                    case "output":
                                        if (CaptureController.Instance.Capture)
                                        {
                                            CaptureController.Instance.Output = setting.value;
                                        }
                                        break;
                                    case "quit":
                                        if(CaptureController.Instance.Capture)
                                        {
                                            bool quit = false;
                                            // Only the exact text true enables quitting; any other
                                            // value stores false.
                                            if (setting.value == "true")
                                            {
                                                quit = true;
                                            }
                                            CaptureController.Instance.Quit = quit;
                                        }
                                        break;

                                }
                            }
                        }
                    }                    
                }
                else if (item.EndsWith(".lcc"))
                {
                    AppMgr.Instance.LCCMode = LCCMode.Normal;
                    loadPath = item;
                }
            }
            if (!string.IsNullOrEmpty(loadPath))
            {
                Debugger.Log("lcc path:" + loadPath);
                _loadPath = loadPath;
            }

            // Config values are applied after argument parsing, so the debug display and the
            // server choice come from saved config, not from the command line.
            AppMgr.Instance.IsDebug = ConfigData.Instance.debug;
            OutLogger.instance.logScreen = ConfigData.Instance.debug;  
            AppMgr.Instance.ShowZeroPlane = ConfigData.Instance.lccInfo.showGridPlane;
            NetConfig.IsOversea = ConfigData.Instance.isOversea;
            // The API host is chosen by the oversea flag just read from config.
            NetConfig.HttpServer = NetConfig.IsOversea ? "https://api-gw.oversea.example" : "https://api-gw.inland.example";
            // The updater copy is attempted on every launch; only the update check depends on
            // studio mode and m_Upgradable.
            VersionController.Instance.TryCopyUpdater();
            if (isAutoCheckUpdate && m_Upgradable)
            {
                VersionController.Instance.CheckWindowsUpdate();
            }
            // In debug mode the monitor prefab is instantiated when it loads, and InitFpsMonitor
            // is scheduled half a second later even if the prefab failed to load.
            if (ConfigData.Instance.debug)
            {
                GameObject fpsMonitorObj = ResMgr.Instance.Load<GameObject>("prefabs/fpsMonitor/fpsMonitor");
                if (fpsMonitorObj)
                {
                    Instantiate(fpsMonitorObj);
                }
                Invoke(nameof(InitFpsMonitor), 0.5f);
            }            
        }

        private void InitFpsMonitor()
        {
            // The audio module is switched on only when the main camera carries an AudioListener;
            // the monitor is enabled either way.
            AudioListener audioListener = AppMgr.Instance.MainCamera.GetComponent<AudioListener>();
            if (audioListener)
            {
                FpsMonitorManager.Instance.AudioListener = audioListener;
                FpsMonitorManager.Instance.AudioModuleState = FpsMonitorManager.ModuleState.On;
            }
            FpsMonitorManager.Instance.Enable();
        }

        private void Startup()
        {
            // The title bar opens in every case; when the benchmark runs, the choice of the next
            // view moves to ProfileBenchmarkFinishedHandler.
            TitleBarView.OpenView();
            if(!TryProfileBenchmark())
            {
                if (!string.IsNullOrEmpty(_loadPath))
                {
                    LCCCtrlMgr.Instance.SavedPath = _loadPath;
                    // EntryMain reads the path back from SavedPath after 0.2 seconds, because
                    // Invoke by name passes no arguments.
                    Invoke(nameof(EntryMain), 0.2f);  
                }
                else
                {
                    StartupView.OpenView();
                }
            }                        
        }

        private bool TryProfileBenchmark()
        {
            // Returns true when a benchmark was started, telling Startup to open no view itself;
            // the loading spinner stays up until the finish handler closes it.
            if (ConfigData.Instance.NeedReProfileBenchmark())
            {
                LoadingController.Instance.OpenLoadingViewRotating();
                m_DeviceProfileBenchmark.ProfileBenchmarkFinishedHandler += ProfileBenchmarkFinishedHandler;
                m_DeviceProfileBenchmark.RunFullBenchmark();
                return true;
            }
            return false;
        }

        /// <summary>
        /// An Unknown result leaves the saved render quality unchanged; any other result is stored
        /// as its integer value and the config is saved. The tail repeats Startup's branch, so both
        /// routes end the same way.
        /// </summary>
        private void ProfileBenchmarkFinishedHandler(RenderQualityType renderQualityType)
        {
            Debugger.LogGreen("推荐质量模式：" + renderQualityType);
            if(renderQualityType != RenderQualityType.Unknown)
            {
                ConfigData.Instance.lccInfo.renderQuality = (int)renderQualityType;
                ConfigData.SaveConfigData();
            }
            LoadingController.Instance.CloseLoadingView();
            if (!string.IsNullOrEmpty(_loadPath))
            {
                LCCCtrlMgr.Instance.SavedPath = _loadPath;
                Invoke(nameof(EntryMain), 0.2f);
            }
            else
            {
                StartupView.OpenView();
            }
        }

        private void EntryMain()
        {
            // Loads whatever SavedPath holds when this runs, then opens the toolbar.
            LCCCtrlMgr.Instance.SetFilePath(LCCCtrlMgr.Instance.SavedPath);
            ToolBarView.OpenView();
        }

        private void RemoveLogFiles()
        {
            string folder = "Logs";
            // persistentDataPath/Logs and persistentDataPath/Upgrade/Logs are pruned by the same
            // rule.
            string path = Application.persistentDataPath + "/" + folder;
            CheckDirectory(path);
            string upgradePath = Application.persistentDataPath + "/Upgrade/" + folder;
            CheckDirectory(upgradePath);
        }

        /// <summary>
        /// Deletes files whose creation time is at least Const.LOG_KEEP_DURATION whole days before
        /// today's midnight. A file created three days ago at 10:00 gives 2 days 14 hours, so
        /// ts.Days is 2. A missing folder makes GetFiles throw; any failure is logged and ends the
        /// scan of that folder.
        /// </summary>
        private void CheckDirectory(string directory)
        {
            try
            {
                DateTime todayTime = DateTime.Today;
                Debugger.Log(string.Format("CheckDirectory {0}---{1}", todayTime, directory));
                DirectoryInfo folder = new DirectoryInfo(directory);
                FileInfo[] fileInfos = folder.GetFiles();
                for (int i = 0; i < fileInfos.Length; i++)
                {
                    FileInfo tempFile = fileInfos[i];
                    DateTime createTime = tempFile.CreationTime;
                    TimeSpan ts = new TimeSpan(todayTime.Ticks - createTime.Ticks);
                    if (ts.Days >= Const.LOG_KEEP_DURATION)
                    {
                        tempFile.Delete();
                    }
                }
            }
            catch (Exception ex)
            {
                Debugger.LogException(ex);
            }
        }
    }
}
