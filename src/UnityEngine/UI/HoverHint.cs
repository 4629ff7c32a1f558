/*
 * Shows one of two hint objects while the pointer is over this object, listening to the Hover
 * component's enter and exit events. When IsOn is true, entering shows m_Hint_On and hides hint;
 * otherwise it shows hint, and exiting hides both. Listeners are added in Start and removed in
 * OnDestroy, and [ExecuteAlways] makes these callbacks run in the editor too.
 */
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Hover))]
    [ExecuteAlways]
    public class HoverHint : MonoBehaviour
    {
        [SerializeField] private bool m_HideHitWhenHide = true;
        [SerializeField] private Hover m_Hover;
        [SerializeField] private GameObject hint;
        [SerializeField] private GameObject m_Hint_On;
        public bool IsOn { get; set; }

        private void Awake()
        {
            // Falls back to the Hover on this object, which RequireComponent guarantees, when none
            // was assigned in the Inspector.
            if (m_Hover == null)
            {
                m_Hover = GetComponent<Hover>();
            }
        }
        private void Start()
        {
            m_Hover.onPointerEnter.AddListener(OnPointEnterHandler);
            m_Hover.onPointerExit.AddListener(OnPointExitHandler);
        }

        private void OnDestroy()
        {
            m_Hover.onPointerEnter.RemoveListener(OnPointEnterHandler);
            m_Hover.onPointerExit.RemoveListener(OnPointExitHandler);
        }

        private void OnDisable()
        {
            // Hides both hints when this component is disabled, so neither stays visible with no
            // exit event to clear it.
            if (m_HideHitWhenHide)
            {
                hint.SetActive(false);
                // hint is used without a null check, while m_Hint_On is optional and skipped when
                // unassigned or destroyed.
                if (m_Hint_On)
                {
                    m_Hint_On.SetActive(false);
                }
            }
        }

        private void OnPointEnterHandler(PointerEventData eventData)
        {
            if (IsOn)
            {
                hint.SetActive(false);
                if(m_Hint_On)
                {
                    m_Hint_On.SetActive(true);
                }
            }
            else
            {
                // In the off state only hint is shown; m_Hint_On is left as it is.
                hint.SetActive(true);
            }
        }
        private void OnPointExitHandler(PointerEventData eventData)
        {
            if (IsOn)
            {
                if (m_Hint_On)
                {
                    m_Hint_On.SetActive(false);
                }
                hint.SetActive(false);
            }
            else
            {
                if (m_Hint_On)
                {
                    m_Hint_On.SetActive(false);
                }
                hint.SetActive(false);
            }
        }
    }
}
