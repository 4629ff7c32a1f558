/*
 * Turns one UI marker into a button that reports its group and line indices. Start connects the
 * button click and the Hover component's pointer enter and exit to private handlers, and OnDestroy
 * removes them. Hovering scales the marker up to 1.2 and raises the hover event with the group
 * index and true; leaving resets the scale and raises it with false. A click raises the selection
 * event with both indices, read when the event fires, so the owner must set them before the user
 * can interact.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace DordaTra.LCC.UI.View
{
    public class ArchivingItem : MonoBehaviour
    {
        public event Action<int, int> OnArchivingSelectedHandler;

        public event Action<int, bool> OnArchivingHoverHandler;

        [SerializeField]
        private Button m_ArchivingBtn;
        [SerializeField]
        private Hover m_Hover;

        public int GroupIndex { get; set; }

        public int LineIndex { get; set; }

        /// <summary>
        /// Write-only; it sets the position relative to the parent, not the world position.
        /// </summary>
        public Vector3 Center
        {
            set
            {
                transform.localPosition = value;
            }
        }

        void Start()
        {
            m_ArchivingBtn.onClick.AddListener(OnArchivingBtnClickHandler);
            m_Hover.onPointerEnter.AddListener(OnPointEnterHandler);
            m_Hover.onPointerExit.AddListener(OnPointExitHandler);
        }

        void OnDestroy()
        {
            m_ArchivingBtn.onClick.RemoveListener(OnArchivingBtnClickHandler);
            m_Hover.onPointerEnter.RemoveListener(OnPointEnterHandler);
            m_Hover.onPointerExit.RemoveListener(OnPointExitHandler);
        }

        private void OnPointEnterHandler(PointerEventData eventData)
        {
            // This is an absolute scale, and exit resets to one, so any other scale given to the
            // item is lost after a hover.
            transform.localScale = Vector3.one * 1.2f;
            OnArchivingHoverHandler?.Invoke(GroupIndex, true);
        }

        private void OnPointExitHandler(PointerEventData eventData)
        {
            transform.localScale = Vector3.one;
            OnArchivingHoverHandler?.Invoke(GroupIndex, false);
        }

        private void OnArchivingBtnClickHandler()
        {
            OnArchivingSelectedHandler?.Invoke(GroupIndex, LineIndex);
        }
    }
}
