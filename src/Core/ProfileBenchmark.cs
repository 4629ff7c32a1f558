using System;
using System.Diagnostics;
using UnityEngine;

namespace DordaTra.Core
{
    public enum PerformanceLevel
    {
        Low,
        Medium,
        High
    }

    /// <summary>
    /// Measures this machine's arithmetic speed: a fixed matrix workload timed a few times, the best
    /// run giving the score (work per second). There is no compute shader here, so the work runs on
    /// the CPU and supportComputeShader is reported false.
    /// </summary>
    public class ProfileBenchmark : MonoBehaviour
    {
        [SerializeField] private int m_Iterations = 200000;
        [SerializeField] private int m_Runs = 3;

        private Matrix4x4 _result;

        /// <summary>(supportComputeShader, total duration s, best run s, score, level)</summary>
        public event Action<bool, float, float, float, PerformanceLevel> ProfileBenchmarkFinishedHandler;

        public void RunFullBenchmark()
        {
            var total = Stopwatch.StartNew();
            double best = double.MaxValue;
            Matrix4x4 m = Matrix4x4.identity;
            for (int run = 0; run < m_Runs; run++)
            {
                var watch = Stopwatch.StartNew();
                Matrix4x4 step = Matrix4x4.TRS(new Vector3(0.001f, 0f, 0f), Quaternion.Euler(0.01f, 0.02f, 0.03f), Vector3.one);
                for (int i = 0; i < m_Iterations; i++)
                {
                    m = m * step;
                }
                best = Math.Min(best, watch.Elapsed.TotalSeconds);
            }
            float bestSeconds = (float)Math.Max(best, 1e-6);
            _result = m;
            float score = m_Iterations / bestSeconds;
            PerformanceLevel level = score > 20_000_000 ? PerformanceLevel.High : score > 5_000_000 ? PerformanceLevel.Medium : PerformanceLevel.Low;
            ProfileBenchmarkFinishedHandler?.Invoke(false, (float)total.Elapsed.TotalSeconds, bestSeconds, score, level);
        }

        /// <summary>True when the graphics adapter's name is that of a GPU built into the CPU.</summary>
        public bool DetectIntegratedGPU()
        {
            string name = SystemInfo.graphicsDeviceName ?? string.Empty;
            foreach (var mark in new[] { "Intel", "UHD", "Iris", "Radeon(TM) Graphics", "Radeon Graphics", "Vega" })
            {
                if (name.Contains(mark))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
