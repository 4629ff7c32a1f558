using DordaTra.LCC.App;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A button that also raises onDoubleClick when a second click follows the first within
    /// Const.CLICK_INTERVAL_MAX seconds.
    /// </summary>
    public class DoubleClickButton : Button
    {
        [SerializeField] private UnityEvent m_OnDoubleClick = new UnityEvent();

        private float _lastClickTime = float.MinValue;

        public UnityEvent onDoubleClick => m_OnDoubleClick;

        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            float now = Time.unscaledTime;
            if (now - _lastClickTime <= Const.CLICK_INTERVAL_MAX)
            {
                // The pair is used up, so a third click starts a new pair.
                _lastClickTime = float.MinValue;
                m_OnDoubleClick.Invoke();
            }
            else
            {
                _lastClickTime = now;
            }
        }
    }
}
