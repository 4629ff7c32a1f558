/*
 * Picks a RenderQualityType for the current device and reports it through the
 * ProfileBenchmarkFinishedHandler event. RunFullBenchmark first matches the graphics device name
 * against four whitelists, and only when none match does it run a measurement. The FPS measurement
 * loads a test scene through LCCCtrlMgr and waits for FPSCounter to report an average. The compute
 * measurement repeats ProfileBenchmark runs and averages the scores of m_Count accepted results.
 * Each measurement hands off through event subscriptions that are removed once they fire, maps its
 * number to a tier index using a threshold array, turns that index into a quality, and logs device
 * details.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using DordaTra.Core;
using DordaTra.LCC.App;
using Debugger = UnityEngine.Debugger;

namespace DordaTra.LCC.App
{
    public class DeviceProfileBenchmark : MonoBehaviour
    {
        /// <summary>
        /// Number of accepted compute-shader runs to average; the result is produced only when
        /// _index counts up to exactly this value.
        /// </summary>
        [SerializeField] private int m_Count = 5;
        /// <summary>
        /// Chooses between the FPS test-scene path and the compute-shader ProfileBenchmark path
        /// when no whitelist matches.
        /// </summary>
        [SerializeField] private bool m_UseFPS = true;

        [Header("是否隐藏测试场景")]
        [SerializeField] private bool m_HideWhenTestScene = true;
        private const string TEST_LCC = "TestData/meta.lcc";

        /// <summary>
        /// Entries are matched as substrings of SystemInfo.graphicsDeviceName, so a short entry
        /// matches every device name that contains it. The lists are checked from the Ultra list
        /// down to this one, and the first hit wins.
        /// </summary>
        [Header("低平衡模式硬件白名单")]
        public List<string> m_BalanceLowWhiteList = new();

        [Header("平衡模式硬件白名单")]
        public List<string> m_BalanceWhiteList = new();

        [Header("高平衡模式硬件白名单")]
        public List<string> m_BalanceHighWhiteList = new();

        [Header("质量模式硬件白名单")]
        public List<string> m_UltraWhiteList = new();

        [SerializeField] private ProfileBenchmark m_ProfileBenchmark;
        [SerializeField] private FPSCounter m_FPSCounter;

        /// <summary>
        /// Compared with the compute score after it is divided by 10,000; the values must be
        /// ascending for the downward scan in CalculatePerformanceTier to return the highest
        /// threshold reached.
        /// </summary>
        [Header("分级阈值(万)")]
        public float[] performanceTiers = { 50, 100, 200, 400, 800 };

        /// <summary>
        /// With these defaults a device needs at least 100 FPS to get above Performance, because
        /// index 0 gives the same result as falling below every threshold.
        /// </summary>
        [Header("fps分级阈值")]
        public float[] fpsTiers = { 50, 100, 200, 400, 800 };

        /// <summary>
        /// Raised with the chosen quality; Unknown is reported when the test scene file is absent
        /// or LCCCtrlMgr refuses its path.
        /// </summary>
        public event Action<RenderQualityType> ProfileBenchmarkFinishedHandler;
  
        /// <summary>
        /// Together with _index, accumulates accepted compute runs; both are reset only once
        /// m_Count runs have been reached.
        /// </summary>
        private float _totalScore = 0;
        private int _index;
        private void Start()
        {
            // The compute-shader path receives its results only through this subscription.
            m_ProfileBenchmark.ProfileBenchmarkFinishedHandler += OnProfileBenchmarkFinishedHandler;
        }

        public void RunFullBenchmark()
        {
            foreach (var deviceName in m_UltraWhiteList)
            {
                if (!SystemInfo.graphicsDeviceName.Contains(deviceName)) 
                    continue;
                
                Debugger.LogGreen($"deviceName：{deviceName}在白名单中，直接使用质量模式");
                ProfileBenchmarkFinishedHandler?.Invoke(RenderQualityType.Ultra);
                return;
            }
            
            foreach (var deviceName in m_BalanceHighWhiteList)
            {
                if (!SystemInfo.graphicsDeviceName.Contains(deviceName)) 
                    continue;
                
                Debugger.LogGreen($"deviceName：{deviceName}在白名单中，直接使用高平衡模式");
                ProfileBenchmarkFinishedHandler?.Invoke(RenderQualityType.BalanceHigh);
                return;
            }
            
            foreach (var deviceName in m_BalanceWhiteList)
            {
                if (!SystemInfo.graphicsDeviceName.Contains(deviceName)) 
                    continue;
                
                Debugger.LogGreen($"deviceName：{deviceName}在白名单中，直接使用平衡模式");
                ProfileBenchmarkFinishedHandler?.Invoke(RenderQualityType.Balance);
                return;
            }
            
            foreach (var deviceName in m_BalanceLowWhiteList)
            {
                if (!SystemInfo.graphicsDeviceName.Contains(deviceName)) 
                    continue;
                
                Debugger.LogGreen($"deviceName：{deviceName}在白名单中，直接使用低平衡模式");
                ProfileBenchmarkFinishedHandler?.Invoke(RenderQualityType.BalanceLow);
                return;
            }
            
            if (m_UseFPS)
            {
                RunFullFPSBenchmarkExecutor();
            }
            else
            {
                RunFullComputeShaderBenchmarkExecutor();
            }
        }

        private void RunFullFPSBenchmarkExecutor()
        {
            // Builds the StreamingAssets path to the test scene and converts forward slashes to
            // the platform separator before checking that the file exists.
            var path = Application.streamingAssetsPath + "/" + TEST_LCC;
            path = path.Replace("/", Path.DirectorySeparatorChar.ToString());
            if (File.Exists(path))
            {
                // Subscribed before loading starts. The handler removes itself once the load
                // completes, or here when the test scene is refused, so that it never takes the
                // user's scene for the test scene.
                SingletonMono<LCCCtrlMgr>.Instance.OnLCCLoadCompleteHandler += OnLCCLoadCompleteHandler;
                if (SingletonMono<LCCCtrlMgr>.Instance.SetFilePath(path))
                {
                    // Rendering the main camera into a screen-sized temporary texture keeps the
                    // test scene off screen; the texture is released when the average FPS arrives.
                    if (m_HideWhenTestScene)
                        SingletonMono<AppMgr>.Instance.MainCamera.targetTexture = RenderTexture.GetTemporary(Screen.width, Screen.height);
                }
                else
                {
                    SingletonMono<LCCCtrlMgr>.Instance.OnLCCLoadCompleteHandler -= OnLCCLoadCompleteHandler;
                    ProfileBenchmarkFinishedHandler?.Invoke(RenderQualityType.Unknown);
                }
            }
            else
            {
                ProfileBenchmarkFinishedHandler?.Invoke(RenderQualityType.Unknown);
            }
        }

        /// <summary>
        /// Runs once the test scene has loaded. It clears AlreadyLoaded on LCCCtrlMgr, and
        /// subscribes to the FPS average before enabling the counter so the handler is in place
        /// when counting starts.
        /// </summary>
        private void OnLCCLoadCompleteHandler()
        {
            SingletonMono<LCCCtrlMgr>.Instance.OnLCCLoadCompleteHandler -= OnLCCLoadCompleteHandler;
            SingletonMono<LCCCtrlMgr>.Instance.AlreadyLoaded = false;

            m_FPSCounter.AverageFPSCalculatedHandler += OnFPSCounterAverageFPSCalculatedHandler;
            m_FPSCounter.Workable = true;
        }
        
        /// <summary>
        /// Scans thresholds from highest to lowest and returns the index of the first one reached.
        /// With the defaults, 120 FPS fails 800, 400 and 200 and stops at index 1 (100); 30 FPS
        /// reaches none and returns 0.
        /// </summary>
        private int CalculateFPSTier(int averageFPS)
        {
            for (int i = fpsTiers.Length - 1; i >= 0; i--)
            {
                if (averageFPS >= fpsTiers[i])
                {
                    return i;
                }
            }
            return 0;
        }
        /// <summary>
        /// Ends the FPS path: it detaches itself, restores on-screen rendering if it was
        /// redirected, disposes the test scene and clears SavedPath, stops the counter, then
        /// reports the tier as a quality.
        /// </summary>
        private void OnFPSCounterAverageFPSCalculatedHandler(int averageFPS)
        {
            m_FPSCounter.AverageFPSCalculatedHandler -= OnFPSCounterAverageFPSCalculatedHandler;

            if (m_HideWhenTestScene)
            {
                RenderTexture.ReleaseTemporary(SingletonMono<AppMgr>.Instance.MainCamera.targetTexture);
                SingletonMono<AppMgr>.Instance.MainCamera.targetTexture = null;
            }

            SingletonMono<LCCCtrlMgr>.Instance.Dispose();
            SingletonMono<LCCCtrlMgr>.Instance.SavedPath = string.Empty;
            m_FPSCounter.Workable = false;
            var tier = CalculateFPSTier(averageFPS);
            // Only indexes 1 to 4 have their own case; 0, and any index above 4 from a longer
            // threshold array, become Performance.
            switch (tier)
            {
                case 4:
                    ProfileBenchmarkFinishedHandler?.Invoke(RenderQualityType.Ultra);
                    break;
                case 3:
                    ProfileBenchmarkFinishedHandler?.Invoke(RenderQualityType.BalanceHigh);
                    break;
                case 2:
                    ProfileBenchmarkFinishedHandler?.Invoke(RenderQualityType.Balance);
                    break;
                case 1:
                    ProfileBenchmarkFinishedHandler?.Invoke(RenderQualityType.BalanceLow);
                    break;
                default:
                    ProfileBenchmarkFinishedHandler?.Invoke(RenderQualityType.Performance);
                    break;
            }

                //打印设备信息
            string cpu = "CPU: " + SystemInfo.processorType + " [" + SystemInfo.processorCount + " cores]";
            string ram = "RAM: " + SystemInfo.systemMemorySize + " MB";
            string graphicsApi = "Graphics API: " + SystemInfo.graphicsDeviceVersion;
            string gpu = "GPU: " + SystemInfo.graphicsDeviceName;
            string vram = "VRAM: " + SystemInfo.graphicsMemorySize + "MB. Max texture size: " + SystemInfo.maxTextureSize + "px. Shader level: " + SystemInfo.graphicsShaderLevel;
            Resolution resolution = Screen.currentResolution;
            string screen = "Screen: " + resolution.width + "x" + resolution.height + "@" + resolution.refreshRate + "Hz";
            string os = "OS: " + SystemInfo.operatingSystem + " [" + SystemInfo.deviceType + "]";
            string adapterType = "显卡类型: " + (m_ProfileBenchmark.DetectIntegratedGPU() ? "集成显卡" : "独立显卡");
            string fps = "平均fps: " + averageFPS;

            StringBuilder sb = new StringBuilder();
            sb.AppendLine(cpu);
            sb.AppendLine(ram);
            sb.AppendLine(graphicsApi);
            sb.AppendLine(gpu);
            sb.AppendLine(vram);
            sb.AppendLine(screen);
            sb.AppendLine(os);
            sb.AppendLine(adapterType);
            sb.AppendLine(fps);
            
            Debugger.Log(sb.ToString());
            Debugger.Log("测试完成");
        }

        /// <summary>
        /// Best time of the previous accepted compute run, or -1 before the first result. It is not
        /// reset between full benchmarks, so later runs are compared against earlier ones.
        /// </summary>
        private float _lastBest = -1f;

        /// <summary>
        /// Called by ProfileBenchmark after each compute run. A run whose best is more than five
        /// times the last accepted best is dropped and repeated one second later without counting.
        /// Otherwise its score is added and the next run is scheduled, until m_Count runs are done.
        /// For example, with m_Count 5 and scores summing to 7,500,000, the average of 1,500,000
        /// scales to 150 and lands in tier 1, BalanceLow.
        /// </summary>
        private void OnProfileBenchmarkFinishedHandler(bool supportComputeShader,float duration, float best, float score, PerformanceLevel performanceLevel)
        {
            if (_lastBest < 0)
            {
                // Seeds the comparison, so the first run is compared with itself and, when its
                // best is positive, accepted.
                _lastBest = best;
            }
            
            // 如果性能波动超过5倍，表示性能差异过大，重新测试本次
            if (best > _lastBest * 5f)
            {
                Debugger.LogRed("性能差异过大，重新测试!");
                Invoke(nameof(RunFullComputeShaderBenchmarkExecutor), 1f);
                return;
            }
            
            _lastBest = best;
            Debugger.Log($"测试结果: {duration}s, {best}s, {score}");
            _index++;
            Debugger.Log($"第{_index}次测试完成: {duration}s, {best}s, {score}");
            _totalScore += score;
            if (_index == m_Count)
            {
                _index = 0;
                // Divides by m_Count rather than by the number of runs attempted, since rejected
                // runs never reach _totalScore.
                var average = _totalScore / m_Count;
                _totalScore = 0;
                
                var tier = CalculatePerformanceTier(average);
                switch (tier)
                {
                    case 4:
                        ProfileBenchmarkFinishedHandler?.Invoke(RenderQualityType.Ultra);
                        break;
                    case 3:
                        ProfileBenchmarkFinishedHandler?.Invoke(RenderQualityType.BalanceHigh);
                        break;
                    case 2:
                        ProfileBenchmarkFinishedHandler?.Invoke(RenderQualityType.Balance);
                        break;
                    case 1:
                        ProfileBenchmarkFinishedHandler?.Invoke(RenderQualityType.BalanceLow);
                        break;
                    default:
                        ProfileBenchmarkFinishedHandler?.Invoke(RenderQualityType.Performance);
                        break;
                }

                //打印设备信息
                string cpu = "CPU: " + SystemInfo.processorType + " [" + SystemInfo.processorCount + " cores]";
                string ram = "RAM: " + SystemInfo.systemMemorySize + " MB";
                string graphicsApi = "Graphics API: " + SystemInfo.graphicsDeviceVersion;
                string gpu = "GPU: " + SystemInfo.graphicsDeviceName;
                string vram = "VRAM: " + SystemInfo.graphicsMemorySize + "MB. Max texture size: " + SystemInfo.maxTextureSize + "px. Shader level: " + SystemInfo.graphicsShaderLevel;
                Resolution resolution = Screen.currentResolution;
                string screen = "Screen: " + resolution.width + "x" + resolution.height + "@" + resolution.refreshRate + "Hz";
                string os = "OS: " + SystemInfo.operatingSystem + " [" + SystemInfo.deviceType + "]";
                string adapterType = "显卡类型: " + (m_ProfileBenchmark.DetectIntegratedGPU() ? "集成显卡" : "独立显卡");
                string supportString = "是否支持Compute Shader: " + supportComputeShader;
                string countString = "测试次数: " + m_Count;
                string averageScore = "平均得分: " + average.ToString("0.00");

                StringBuilder sb = new StringBuilder();
                sb.AppendLine(cpu);
                sb.AppendLine(ram);
                sb.AppendLine(graphicsApi);
                sb.AppendLine(gpu);
                sb.AppendLine(vram);
                sb.AppendLine(screen);
                sb.AppendLine(os);
                sb.AppendLine(adapterType);
                sb.AppendLine(supportString);
                sb.AppendLine(countString);
                sb.AppendLine(averageScore);
                
                Debugger.Log(sb.ToString());
                Debugger.Log("测试完成");
            }
            else
            {
                Invoke(nameof(RunFullComputeShaderBenchmarkExecutor), 1f);
            }
        }

        private int CalculatePerformanceTier(float score)
        {
            // Puts the score in the same units as performanceTiers; otherwise the scan works like
            // CalculateFPSTier.
            score /= 10000;
            for (int i = performanceTiers.Length - 1; i >= 0; i--)
            {
                if (score >= performanceTiers[i])
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Starts one ProfileBenchmark run; its result comes back through
        /// OnProfileBenchmarkFinishedHandler, which calls this method again by name through Invoke
        /// until enough runs are accepted.
        /// </summary>
        private void RunFullComputeShaderBenchmarkExecutor()
        {
            m_ProfileBenchmark.RunFullBenchmark();
        }
    }
}
