/*
 * Draggable vertex marker used by the geometry views; it places itself at a stored local position
 * and turns pointer input into events keyed by its Index. Start hooks enter and exit through a
 * Hover component, and press, release and drag through an EventTrigger. Every handler does nothing
 * unless both Editable and Hoverable are true, and the press, release and drag handlers react to
 * the left button only. A press records the offset from the pointer to the point's screen position
 * and turns hover off. Drags report the pointer plus that offset in screen pixels, and a release
 * turns hover back on.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DordaTra.LCC.App;

namespace DordaTra.LCC.UI.View
{
    public class PointItem : GeometryBase<PointItem>
    {
        public event Action<int, bool> PointHoverHandler;
        public event Action<int> PointDownHandler;
        public event Action<int> PointUpHandler;
        public event Action<int, Vector3> PointDragHandler;
        public int Index { get; set; }
        public Vector3 WorldPos { get; set; }
        public override GeometryType GeometryType => GeometryType.Point;
        public bool Hoverable { get; set; }

        [SerializeField] private Graphic m_Graphic;
        [SerializeField] private EventTrigger m_PointEventTrigger;
        [SerializeField] private Image m_EditPointPenImg;
        [SerializeField] private Image m_PointImg;
        [SerializeField] private Hover m_Hover;

        private Vector3 _pos;

        private bool _editable;
        public bool Editable
        {
            get { return _editable; }
            set
            {
                _editable = value;
                // Editable also sets whether the graphic is hit by UI raycasts, in addition to
                // gating the handlers below.
                m_Graphic.raycastTarget = value;
            }
        }

        private Vector2 _diff;

        void Start()
        {
            m_Hover.onPointerEnter.AddListener(OnPointEnterHandler);
            m_Hover.onPointerExit.AddListener(OnPointExitHandler);
            var pointerDownEntry = new EventTrigger.Entry();
            pointerDownEntry.eventID = EventTriggerType.PointerDown;
            pointerDownEntry.callback.AddListener(OnPointPointDownHandler);
            m_PointEventTrigger.triggers.Add(pointerDownEntry);
            var pointerUpEntry = new EventTrigger.Entry();
            pointerUpEntry.eventID = EventTriggerType.PointerUp;
            pointerUpEntry.callback.AddListener(OnPointPointUpHandler);
            m_PointEventTrigger.triggers.Add(pointerUpEntry);
            var dragEntry = new EventTrigger.Entry();
            dragEntry.eventID = EventTriggerType.Drag;
            dragEntry.callback.AddListener(OnPointDragHandler);
            m_PointEventTrigger.triggers.Add(dragEntry);
        }

        public override bool Draw()
        {
            // Reapplies the position stored by SetPos; the index argument of SetPos is ignored
            // because a point has a single position.
            transform.localPosition = _pos;
            return true;
        }

        public override void SetPos(int index, Vector3 pos)
        {
            _pos = pos;
            transform.localPosition = pos; 
        }

        /// <summary>
        /// With setNativeSize, the image takes the sprite's native size and the item's own
        /// RectTransform is resized to match.
        /// </summary>
        public void SetPointImg(Sprite pointSprite,bool setNativeSize =true)
        {
            m_PointImg.sprite = pointSprite;
            if(setNativeSize)
            {
                m_PointImg.SetNativeSize();
				(transform as RectTransform).sizeDelta = m_PointImg.rectTransform.sizeDelta;
			}
        }

        public void SetHoverStatus(bool status)
        {
            // True shows the pen image in place of the point image, and false does the reverse.
            m_PointImg.gameObject.SetActive(!status);
            m_EditPointPenImg.gameObject.SetActive(status);
        }

        private void OnPointEnterHandler(PointerEventData eventData)
        {
            if (!Editable || !Hoverable) return;
            PointHoverHandler?.Invoke(Index, true);
        }

        private void OnPointExitHandler(PointerEventData eventData)
        {
            if (!Editable || !Hoverable) return;
            PointHoverHandler?.Invoke(Index, false);
        }

        private void OnPointPointUpHandler(BaseEventData data)
        {
            if (!Editable || !Hoverable) return;
            PointerEventData eventData = data as PointerEventData;
            if (eventData == null) return;
            if (eventData.button != PointerEventData.InputButton.Left) return;
            // Re-enables the Hover component that the press turned off.
            m_Hover.enabled = true;
            PointUpHandler?.Invoke(Index);
        }

        private void OnPointPointDownHandler(BaseEventData data)
        {
            if (!Editable || !Hoverable) return;
            PointerEventData eventData = data as PointerEventData;
            if (eventData == null) return;
            if (eventData.button != PointerEventData.InputButton.Left) return;
            // Stored offset from the pointer to the point centre, in screen pixels, keeps the
            // point from jumping under the cursor when the drag starts.
            m_Hover.enabled = false;
            var posUI = SingletonMono<UIMgr>.Instance.ScreenToUIPos(data.currentInputModule.input.mousePosition);
            // Example: a point drawn at screen (100,200) and pressed at (90,195) gives an offset
            // of (10,5), so a later drag to (150,250) reports (160,255).
            _diff = (Vector2)SingletonMono<UIMgr>.Instance.UiCamera.WorldToScreenPoint(transform.position) - data.currentInputModule.input.mousePosition;
            Debugger.Log($"mousePosition:{data.currentInputModule.input.mousePosition},uiPos:{posUI},diff:{_diff}");
            PointDownHandler?.Invoke(Index);
        }

        private void OnPointDragHandler(BaseEventData data)
        {
            if (!Editable || !Hoverable) return;
            PointerEventData eventData = data as PointerEventData;
            if (eventData == null) return;
            if (eventData.button != PointerEventData.InputButton.Left) return;
            // The point's screen position: the pointer plus the offset taken at the press.
            var pos = data.currentInputModule.input.mousePosition + _diff;
            PointDragHandler?.Invoke(Index, pos);
        }
    }
}
