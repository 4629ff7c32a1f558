// Stand-in for UnityEngine.UI's Selectable, Navigation, Button, Toggle, ToggleGroup, Slider and
// InputField: their state and events. A pointer click (delivered by the host through
// ExecuteEvents) clicks a button or flips a toggle when it is active and interactable.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        [SerializeField] private Mode m_Mode;

        public Mode mode { get { return m_Mode; } set { m_Mode = value; } }

        public static Navigation defaultNavigation => new Navigation { m_Mode = Mode.Automatic };
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour, IPointerDownHandler
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;
        [SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }

        /// <summary>The graphic that shows the state; by default the graphic on the same object.</summary>
        public Graphic targetGraphic
        {
            get { if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>(); return m_TargetGraphic; }
            set { m_TargetGraphic = value; }
        }

        /// <summary>The target graphic as an Image; an object made without one gets its Image here, as a scene's button has.</summary>
        public Image image
        {
            // An object with no graphic gets an Image added here; Unity's getter returns null.
            get { if (targetGraphic == null) m_TargetGraphic = gameObject.AddComponent<Image>(); return m_TargetGraphic as Image; }
            set { m_TargetGraphic = value; }
        }

        /// <summary>Interactable, and no enclosing CanvasGroup forbids it.</summary>
        public virtual bool IsInteractable() => m_Interactable && CanvasGroup.AllowsInteraction(transform);

        /// <summary>A press selects the object unless its navigation is off (callers clear the selection after clicks).</summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            // With no current EventSystem this throws; Unity checks for one and skips the
            // selection.
            if (IsInteractable() && m_Navigation.mode != Navigation.Mode.None) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        private void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleEvent m_OnValueChanged = new ToggleEvent();
        public Graphic graphic;
        [SerializeField] private ToggleGroup m_Group;

        public ToggleEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public bool isOn { get { return m_IsOn; } set { Set(value, true); } }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        /// <summary>An enabled toggle counts in its group (the prefab gives the group).</summary>
        protected override void OnEnable() { if (m_Group != null) m_Group.m_Toggles.Add(this); }

        protected override void OnDisable() { if (m_Group != null) m_Group.m_Toggles.Remove(this); }

        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            // In a group, turning one on turns the others off; the last one on stays on unless the group allows switching off.
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            // The graphic's alpha changes at once; by default Unity fades it over a short time.
            if (graphic != null) graphic.canvasRenderer.SetAlpha(m_IsOn ? 1f : 0f);
            if (sendCallback) m_OnValueChanged.Invoke(m_IsOn);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;
        internal readonly List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }

        public bool AnyTogglesOn() => m_Toggles.Exists(t => t != null && t.isOn);

        internal void NotifyToggleOn(Toggle toggle, bool sendCallback)
        {
            foreach (var t in m_Toggles.ToArray())
            {
                if (t == toggle || t == null) continue;
                if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
            }
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value, true); } }
        public bool wholeNumbers { get { return m_WholeNumbers; } set { m_WholeNumbers = value; Set(m_Value, true); } }
        public float value { get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; } set { Set(value, true); } }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (v == m_Value) return;
            m_Value = v;
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public string text { get { return m_Text; } set { SetText(value, true); } }
        /// <summary>Raised when editing ends: the host raises it after typing into the field.</summary>
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        private void SetText(string value, bool sendCallback)
        {
            value = value ?? string.Empty;
            if (m_Text == value) return;
            m_Text = value;
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }
    }
}
