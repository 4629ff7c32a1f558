// Stand-in for UnityEngine.AudioListener (the Unity engine is not available here): the component
// that hears the scene. No sound is played here, so what it hears is silence.
using System;

namespace UnityEngine
{

    public sealed class AudioListener : Behaviour
    {
        private static float s_Volume = 1f;

        static AudioListener()
        {
            Host.HostReset += () => { s_Volume = 1f; pause = false; };
        }

        public static float volume { get => s_Volume; set => s_Volume = Mathf.Clamp01(value); }
        public static bool pause { get; set; }

        /// <summary>The output samples of a channel: silence.</summary>
        public static void GetOutputData(float[] samples, int channel) => Array.Clear(samples, 0, samples.Length);

    }
}
