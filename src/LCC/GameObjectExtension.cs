using UnityEngine;

namespace DordaTra.LCC
{
    public static class GameObjectExtension
    {
        /// <summary>
        /// Instantiates the template under parent (keeping its local placement) and activates the
        /// copy, so an inactive template in a view can stamp out active items.
        /// </summary>
        /// <returns>The copy</returns>
        public static GameObject GenerateCopy(this GameObject template, Transform parent)
        {
            GameObject copy = Object.Instantiate(template, parent);
            copy.SetActive(true);
            return copy;
        }

        /// <returns>The copy's component T</returns>
        public static T GenerateCopy<T>(this GameObject template, Transform parent) where T : Component
        {
            return GenerateCopy(template, parent).GetComponent<T>();
        }
    }
}
