// Stand-in for UnityEngine.Random (the Unity engine is not available here).
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random s_Random = new System.Random();

        /// <summary>In [0, 1], both ends included.</summary>
        public static float value => (float)(s_Random.Next(0, (1 << 24) + 1) / (double)(1 << 24));

        /// <summary>In [minInclusive, maxInclusive].</summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        /// <summary>In [minInclusive, maxExclusive); minInclusive when the range is empty.</summary>
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : s_Random.Next(minInclusive, maxExclusive);
    }
}
