using UnityEngine;

namespace DordaTra.LCC
{
    public static class FloatExtension
    {
        /// <returns>True if the float is not close to zero</returns>
        public static bool IsNonZero(this float value) =>
            Mathf.Abs(value) > 0.0001f;
    }
}
