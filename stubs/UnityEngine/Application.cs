// Stand-in for UnityEngine.Application, Screen, SystemInfo and QualitySettings (the Unity engine
// is not available here).
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class Application
    {
        private static string s_PersistentDataPath;

        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                {
                    string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    HostSetPersistentDataPath(Path.Combine(home, ".config", companyName, productName));
                }
                return s_PersistentDataPath;
            }
        }

        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string version { get; set; } = "1.0.0";
        public static string productName { get; set; } = "LCCViewer";
        public static string companyName { get; set; } = "DordaTra";
        /// <summary>
        /// Always true in this stub, whereas in Unity it is false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;

        public static SystemLanguage systemLanguage
        {
            get
            {
                var culture = CultureInfo.CurrentUICulture;
                if (culture.Name.StartsWith("zh-Hans") || culture.Name == "zh-CN" || culture.Name == "zh-SG") return SystemLanguage.ChineseSimplified;
                if (culture.Name.StartsWith("zh")) return SystemLanguage.ChineseTraditional;
                foreach (SystemLanguage lang in Enum.GetValues(typeof(SystemLanguage)))
                {
                    if (lang.ToString() == culture.Parent.EnglishName || lang.ToString() == culture.EnglishName) return lang;
                }
                return culture.TwoLetterISOLanguageName == "iv" ? SystemLanguage.English : SystemLanguage.Unknown;
            }
        }

        /// <summary>Log messages: (message, stack trace, type).</summary>
        public static event LogCallback logMessageReceived;
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static void RaiseLog(string message, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(message, stackTrace, type);
        }

        /// <summary>True once Quit has been called; the player's loop stops.</summary>
        public static bool HostQuitRequested { get; private set; }

        /// <summary>The addresses that OpenURL was asked to open.</summary>
        public static readonly System.Collections.Generic.List<string> HostOpenedUrls = new System.Collections.Generic.List<string>();

        public static void Quit()
        {
            if (HostQuitRequested) return;
            HostQuitRequested = true;
            Debug.Log("Application.Quit");
            Engine.BroadcastToAll("OnApplicationQuit");
        }

        /// <summary>
        /// The exit code is ignored here, unlike Unity, whose player hands it to the ending
        /// process.
        /// </summary>
        public static void Quit(int exitCode) => Quit();

        /// <summary>
        /// No browser opens in this stub: the address is only recorded and logged, while Unity
        /// hands it to the system.
        /// </summary>
        public static void OpenURL(string url)
        {
            HostOpenedUrls.Add(url);
            Debug.Log("Application.OpenURL: " + url);
        }

        public static void HostSetPersistentDataPath(string path)
        {
            Directory.CreateDirectory(path);
            s_PersistentDataPath = path;
        }

        internal static void Reset()
        {
            HostQuitRequested = false;
            HostOpenedUrls.Clear();
            logMessageReceived = null;
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 here and never following a window, unlike Unity, which reports the
        /// current window's size.
        /// </summary>
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; }
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080, refreshRate = 60 };

    }

    public static class SystemInfo
    {
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string deviceName => Environment.MachineName;
        public static string processorType => "Stand-in CPU";
        public static int processorCount => Environment.ProcessorCount;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        /// <summary>
        /// The processor and graphics members give fixed values here rather than the real
        /// hardware's, as Unity reports.
        /// </summary>
        public static string graphicsDeviceName => "Stand-in renderer";
        public static string graphicsDeviceVersion => "none";
        public static int graphicsMemorySize => 0;
        public static int graphicsShaderLevel => 0;
        public static int maxTextureSize => 16384;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }
}
