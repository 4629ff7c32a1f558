// Stand-in for UnityEngine.EventSystems' UIBehaviour, EventSystem, BaseInputModule,
// StandaloneInputModule and BaseInput. There is no UI raycasting here: the host delivers pointer
// events to objects itself (through ExecuteEvents), so nothing is ever "under the pointer".
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components; the life cycle methods are virtual, as subclasses override them.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        private static EventSystem s_Current;
        private GameObject m_CurrentSelected;
        private bool m_Selecting;

        static EventSystem() { Host.HostReset += () => s_Current = null; }

        /// <summary>
        /// The event system that woke last. Callers use it without checking (a click handler clears
        /// the selection through it), so when none is present one is made on first use.
        /// </summary>
        public static EventSystem current
        {
            get
            {
                if (s_Current == null) s_Current = FindObjectOfType<EventSystem>();
                if (s_Current == null) s_Current = new GameObject("EventSystem").AddComponent<EventSystem>();
                return s_Current;
            }
            set { s_Current = value; }
        }

        public BaseInputModule currentInputModule
        {
            get
            {
                var module = GetComponent<BaseInputModule>();
                return module != null ? module : gameObject.AddComponent<StandaloneInputModule>();
            }
        }

        protected override void OnEnable() { s_Current = this; }

        protected override void OnDisable() { if (s_Current == this) s_Current = null; }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        /// <summary>Deselects the old object and selects the new one, sending them IDeselectHandler/ISelectHandler.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_Selecting) { Debug.LogError("Attempting to select " + selected + " while already selecting an object."); return; }
            if (selected == m_CurrentSelected) return;
            m_Selecting = true;
            try
            {
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally { m_Selecting = false; }
        }

        /// <summary>No UI raycasting here: the pointer is never over a UI object.</summary>
        public bool IsPointerOverGameObject() => false;
        public bool IsPointerOverGameObject(int pointerId) => false;

        /// <summary>No UI raycasting here: nothing is hit, the list is left empty.</summary>
        public void RaycastAll(PointerEventData eventDataCurrentPosition, List<RaycastResult> raycastResults) => raycastResults.Clear();
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        private BaseInput m_Input;

        public BaseInput input
        {
            get
            {
                if (m_Input == null) m_Input = GetComponent<BaseInput>();
                if (m_Input == null) m_Input = gameObject.AddComponent<BaseInput>();
                return m_Input;
            }
        }
    }

    public class StandaloneInputModule : BaseInputModule
    {
    }

    /// <summary>What input modules read: the stand-in's Input, which the host drives.</summary>
    public class BaseInput : UIBehaviour
    {
        public virtual Vector2 mousePosition => Input.mousePosition;
    }
}
