using UnityEngine;

namespace DordaTra.LCC
{
    public static class FloatArrayExtension
    {
        /// <returns>The vector (x, y, z) of the array's first three values</returns>
        public static Vector3 ToVector3(this float[] values) =>
            new Vector3(values[0], values[1], values[2]);

        /// <returns>The quaternion (x, y, z, w) of the array's first four values</returns>
        public static Quaternion ToQuaternion(this float[] values) =>
            new Quaternion(values[0], values[1], values[2], values[3]);
    }
}
