using UnityEngine;

namespace DordaTra.LCC
{
    public static class TransformExtension
    {
        /// <summary>
        /// Hides a UI element by scale while it stays active.
        /// </summary>
        public static void SetScaleZero(this Transform transform)
        {
            transform.localScale = Vector3.zero;
        }

        public static void SetScaleOne(this Transform transform)
        {
            transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Puts the object and all its children, at any depth, on the layer.
        /// </summary>
        public static void SwitchLayer(this Transform transform, int layer)
        {
            transform.gameObject.layer = layer;
            for (int i = 0, count = transform.childCount; i < count; i++)
            {
                transform.GetChild(i).SwitchLayer(layer);
            }
        }
    }
}
