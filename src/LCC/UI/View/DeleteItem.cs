/*
 * A Unity component that shows a delete and cancel pair for one indexed entry and reports each
 * click with that index, and hover changes as a bool. After TraceNumberItem subscribes, each
 * center update from a NumberItem moves the delete button to that center plus a fixed offset. A
 * second offset is used when IsPro is true. Assigning HoverBoundsGroup moves the enter and exit
 * listeners to the new group.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DordaTra.LCC.UI.View
{
    public class DeleteItem : MonoBehaviour
    {
        [SerializeField]
        private Vector3 m_Offset = new Vector3(0, -65, 0);

        /// <summary>
        /// Used in place of m_Offset when IsPro is true, so the same center gives (100, -81.5, 0).
        /// </summary>
        [SerializeField]
        private Vector3 m_OffsetPro = new Vector3(0, -101.5f, 0);
        [SerializeField]
        private Button m_DeleteBtn;
        [SerializeField]
        private Button m_CancelBtn;
        [SerializeField]
        private HoverBoundsGroup m_HoverBoundsGroup;
        [SerializeField]
        private HoverBounds m_DeleteHoverBounds;

        public event Action<bool> OnHoverHandler;
        public event Action<int> OnCancelHandler;
        public event Action<int> OnDeleteHandler;

        public int Index { get; set; }
        public bool IsPro { get; set; }
        public Vector3 Center
        {
            // IsPro is read on each set, so changing it only moves the button at the next center
            // update.
            set { 
                m_DeleteBtn.transform.localPosition = value + (IsPro?m_OffsetPro:m_Offset);
            }
        }
        public HoverBoundsGroup HoverBoundsGroup
        {
            set
            {
                // Unhooking the old group first stops it from raising OnHoverHandler after
                // replacement and avoids double listeners when the same group is assigned again.
                if (m_HoverBoundsGroup != null)
                {
                    this.m_HoverBoundsGroup.onPointerEnter.RemoveListener(OnPointEnterHandler);
                    this.m_HoverBoundsGroup.onPointerExit.RemoveListener(OnPointExitHandler);
                }

                m_HoverBoundsGroup = value;
                m_DeleteHoverBounds.HoverBoundsGroup = value;
                this.m_HoverBoundsGroup.onPointerEnter.AddListener(OnPointEnterHandler);
                this.m_HoverBoundsGroup.onPointerExit.AddListener(OnPointExitHandler);
            }
        }

        // Start is called before the first frame update
        void Start()
        {
            m_CancelBtn.onClick.AddListener(OnCancelBtnClickHandler);
            m_DeleteBtn.onClick.AddListener(OnDeleteBtnClickHandler);
        }

        /// <summary>
        /// Pair with UnTraceNumberItem on the same item; until then, the item's center updates keep
        /// moving this delete button.
        /// </summary>
        public void TraceNumberItem(NumberItem numberItem)
        {
            if (numberItem == null)
                return;
            numberItem.CenterPosUpdateHandler += OnCenterPosUpdateHandler;
        }


        public void UnTraceNumberItem(NumberItem numberItem)
        {
            if (numberItem == null)
                return;
            numberItem.CenterPosUpdateHandler -= OnCenterPosUpdateHandler;
        }

        void OnCenterPosUpdateHandler(NumberItem numberItem, Vector3 center)
        {
            Center = center;
        }

        void OnPointEnterHandler(UnityEngine.EventSystems.PointerEventData eventData)
        {
            OnHoverHandler?.Invoke(true);
        }

        void OnPointExitHandler(UnityEngine.EventSystems.PointerEventData eventData)
        {
            OnHoverHandler?.Invoke(false);
        }

        void OnDeleteBtnClickHandler()
        {
            // Index is passed so listeners know which entry to delete.
            OnDeleteHandler.Invoke(Index);
        }    

        void OnCancelBtnClickHandler()
        {
            OnCancelHandler?.Invoke(Index);
        }
    }
}
