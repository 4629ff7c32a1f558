// Stand-in for UnityEngine.EventSystems' BaseEventData, PointerEventData and RaycastResult: the
// data the host fills in when it delivers a pointer event.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        private readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }

        /// <summary>
        /// With no event system given, this stub falls back to EventSystem.current; Unity reads
        /// only the one passed in, so a null there throws.
        /// </summary>
        public BaseInputModule currentInputModule => (m_EventSystem != null ? m_EventSystem : EventSystem.current).currentInputModule;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public int pointerId { get; set; } = -1;
        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public int clickCount { get; set; }
        public float clickTime { get; set; }
        public bool eligibleForClick { get; set; }
        public bool dragging { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public float distance;
        public Vector3 worldPosition;
        public Vector2 screenPosition;

    }
}
