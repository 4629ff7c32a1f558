/*
 * Measures frame rate over two independent windows, a short one and a longer average, and raises
 * an event with the rounded rate each time a window fills. Both use unscaled time, so changing
 * Time.timeScale does not skew them.
 */
using System;
using UnityEngine;

namespace DordaTra.LCC
{
    public class FPSCounter : MonoBehaviour
    {
        [SerializeField] private float m_UpdateInterval = 1f;
        [SerializeField] private float m_AverageInterval = 5f;
        [SerializeField] private bool m_Workable = true;

        private float _accumTime;
        private int _accumFrames;
        private int _fps;

        private int _avgFPS;
        private float _avgAccumTime;
        private int _avgAccumFrames;

        public event Action<int> FPSCalculatedHandler;
        public event Action<int> AverageFPSCalculatedHandler;
        
        public bool Workable
        {
            get => m_Workable;
            set
            {
                m_Workable = value;

                // Clearing the partial windows keeps time from before a pause out of the next
                // result; the last reported rates are kept.
                _accumTime = 0;
                _accumFrames = 0;
                _avgAccumTime = 0;
                _avgAccumFrames = 0;
            }
        }

        private void Update()
        {
            if (!m_Workable)
                return;

            _accumTime += Time.unscaledDeltaTime;
            _accumFrames++;
            if (_accumTime >= m_UpdateInterval)
            {
                // Rate is frames over actual elapsed time, not the nominal interval: 58 frames in
                // 1.02 seconds gives 56.86, rounded to 57.
                _fps = Mathf.RoundToInt(_accumFrames / _accumTime);
                _accumTime = 0;
                _accumFrames = 0;
                FPSCalculatedHandler?.Invoke(_fps);
            }

            _avgAccumTime += Time.unscaledDeltaTime;
            _avgAccumFrames++;
            if (_avgAccumTime >= m_AverageInterval)
            {
                _avgFPS = Mathf.RoundToInt(_avgAccumFrames / _avgAccumTime);
                _avgAccumTime = 0;
                _avgAccumFrames = 0;
                AverageFPSCalculatedHandler?.Invoke(_avgFPS);
            }
        }
    }
}
