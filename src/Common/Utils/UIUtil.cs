using UnityEngine;
using UnityEngine.EventSystems;

namespace DordaTra.Common.Utils
{
    public static class UIUtil
    {
        /// <summary>
        /// Whether the pointer at screenPosition is over a UI element, as the event system sees
        /// it (its pointer is the mouse, so screenPosition is the mouse position).
        /// </summary>
        public static bool IsPointerOverUIObject(Vector3 screenPosition)
        {
            EventSystem eventSystem = EventSystem.current;
            return eventSystem != null && eventSystem.IsPointerOverGameObject();
        }
    }
}
