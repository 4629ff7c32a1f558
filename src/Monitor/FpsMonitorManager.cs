/*
 * Awake registers the component as Instance and hides both labels, and nothing is measured until
 * Enable resets the counters and shows the labels. Each frame Update adds one frame and the
 * unscaled frame time; once the interval has passed it writes the rate, restarts the count and,
 * with the audio module on and a listener set, reads the listener's output level.
 */
using TMPro;
using UnityEngine;

namespace Com.Dordatra.Monitor
{
    /// <summary>
    /// The on-screen monitor of debug mode: once enabled it measures the frame rate from the frames
    /// and shows it, and with its audio module on, the level of what the listener hears.
    /// </summary>
    public class FpsMonitorManager : MonoBehaviour
    {
        public enum ModuleState
        {
            Off,
            On
        }

        [SerializeField] private TextMeshProUGUI m_FpsTmp;
        [SerializeField] private TextMeshProUGUI m_AudioTmp;
        /// <summary>
        /// Seconds of unscaled time between label updates; the rate shown is the average over that
        /// span.
        /// </summary>
        [SerializeField] private float m_UpdateInterval = 0.5f;

        /// <summary>
        /// Reused each reading so no array is allocated per update; its length is the number of
        /// samples averaged.
        /// </summary>
        private readonly float[] _samples = new float[256];
        private bool _enabled;
        private int _frames;
        private float _elapsed;

        public static FpsMonitorManager Instance { get; private set; }

        public AudioListener AudioListener { get; set; }

        public ModuleState AudioModuleState { get; set; }

        private void Awake()
        {
            Instance = this;
            m_FpsTmp.gameObject.SetActive(false);
            m_AudioTmp.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            // Clears Instance only while it still points here, so a monitor registered by a later
            // Awake is kept.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void Enable()
        {
            _enabled = true;
            _frames = 0;
            _elapsed = 0f;
            m_FpsTmp.gameObject.SetActive(true);
            // Decided only here: turning the audio module on or setting the listener later makes
            // Update write the level, but the label stays hidden.
            m_AudioTmp.gameObject.SetActive(AudioModuleState == ModuleState.On && AudioListener != null);
        }

        private void Update()
        {
            if (!_enabled)
            {
                return;
            }
            _frames++;
            // Unscaled time keeps the rate true while Time.timeScale slows or pauses the game.
            _elapsed += Time.unscaledDeltaTime;
            if (_elapsed < m_UpdateInterval)
            {
                return;
            }
            // The real elapsed time, a little over the interval, divides: 31 frames in 0.52 s give
            // 59.6, shown as 60.
            m_FpsTmp.text = "FPS: " + Mathf.RoundToInt(_frames / _elapsed);
            _frames = 0;
            _elapsed = 0f;
            if (AudioModuleState == ModuleState.On && AudioListener != null)
            {
                // The listener's most recent output samples on channel 0.
                AudioListener.GetOutputData(_samples, 0);
                float sum = 0f;
                foreach (float sample in _samples)
                {
                    sum += sample * sample;
                }
                float rms = Mathf.Sqrt(sum / _samples.Length);
                // 20·log10 of the RMS gives decibels of full scale: an RMS of 0.1 reads -20.0 dB.
                // A zero RMS has no logarithm, so it shows as silent.
                m_AudioTmp.text = rms > 0f ? "Audio: " + (20f * Mathf.Log(rms, 10f)).ToString("0.0") + " dB" : "Audio: silent";
            }
        }
    }
}
