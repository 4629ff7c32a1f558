/*
 * Tracks whether the pointer is over a UI rectangle and raises enter and exit events once per
 * change. The event system's pointer callbacks and a per-frame poll of the mouse both go through
 * OnPointerEnter and OnPointerExit, which share the _inside flag. Whichever path sees a change
 * first fires the event, and the other is then ignored. ZoneContains, also used by the hover-group
 * classes, does the screen-space test.
 */
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Raises pointer enter and exit for its rectangle: from the event system's pointer events, and
    /// each frame from where the mouse is on screen.
    /// </summary>
    public class Hover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [Serializable]
        public class HoverEvent : UnityEvent<PointerEventData> { }

        [SerializeField] private HoverEvent m_OnPointerEnter = new HoverEvent();
        [SerializeField] private HoverEvent m_OnPointerExit = new HoverEvent();

        /// <summary>
        /// Shared by both paths, so enter and exit alternate and a repeated enter or exit is
        /// dropped.
        /// </summary>
        private bool _inside;

        public HoverEvent onPointerEnter => m_OnPointerEnter;
        public HoverEvent onPointerExit => m_OnPointerExit;

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_inside) return;
            _inside = true;
            m_OnPointerEnter.Invoke(eventData);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!_inside) return;
            _inside = false;
            m_OnPointerExit.Invoke(eventData);
        }

        private void Update()
        {
            var rect = transform as RectTransform;
            if (rect == null) return;
            Bounds zone = new Bounds(rect.rect.center, rect.rect.size);
            bool inside = ZoneContains(transform, zone, Input.mousePosition);
            if (inside != _inside)
            {
                // The built event carries only the mouse position; its other fields keep their
                // defaults.
                var data = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
                if (inside) OnPointerEnter(data); else OnPointerExit(data);
            }
        }

        private void OnDisable()
        {
            // Clears the flag without raising exit, so a pointer already inside raises enter again
            // once re-enabled.
            _inside = false;
        }

        /// <summary>
        /// Whether a screen point lies in a zone given in a transform's local space (its x/y extent),
        /// through the camera of the canvas the transform is on.
        /// </summary>
        public static bool ZoneContains(Transform transform, Bounds zone, Vector2 screenPoint)
        {
            Canvas canvas = transform.GetComponentInParent<Canvas>();
            // With an overlay canvas, or no canvas, the camera stays null and world coordinates
            // are taken as screen pixels.
            Camera camera = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            for (int i = 0; i < 4; i++)
            {
                // i walks the corners: 0 (min,min), 1 (min,max), 2 (max,min), 3 (max,max).
                var local = new Vector3(i < 2 ? zone.min.x : zone.max.x, i % 2 == 0 ? zone.min.y : zone.max.y, 0f);
                Vector3 world = transform.TransformPoint(local);
                Vector3 screen = camera != null ? camera.WorldToScreenPoint(world) : world;
                minX = Mathf.Min(minX, screen.x); maxX = Mathf.Max(maxX, screen.x);
                minY = Mathf.Min(minY, screen.y); maxY = Mathf.Max(maxY, screen.y);
            }
            // Tests the screen-aligned box around the projected corners, so for a rotated
            // rectangle the box's extra area also counts as inside.
            return screenPoint.x >= minX && screenPoint.x <= maxX && screenPoint.y >= minY && screenPoint.y <= maxY;
        }
    }
}
