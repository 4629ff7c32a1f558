// Stand-in for UnityEngine.Time (the Unity engine is not available here): simulated time, each
// frame 1/60 s.
namespace UnityEngine
{
    public static class Time
    {
        public const float FrameLength = 1f / 60f;

        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeScale { get; set; } = 1f;
        /// <summary>
        /// A fixed 1/60 s times timeScale, where Unity measures each frame's real length.
        /// </summary>
        public static float deltaTime => FrameLength * timeScale;
        public static float unscaledDeltaTime => FrameLength;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            time += deltaTime;
            unscaledTime += FrameLength;
            frameCount++;
        }

        internal static void Reset()
        {
            time = 0f;
            unscaledTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }
}
