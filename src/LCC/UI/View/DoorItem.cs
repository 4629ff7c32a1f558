/*
 * Shows one door marker on the transition screen: a name label whose background is sized to the
 * text, an icon whose sprite swaps on hover, and a button that reports the destination space guid
 * to subscribers. TransitionView assigns Door, stores WorldPos and places the marker with SetPos.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DordaTra.Common;
using DordaTra.LCC.App;
using DordaTra.LCC.Model;
using DordaTra.LCC.Res;

namespace DordaTra.LCC.UI.View
{
    using Image = UnityEngine.UI.Image;

    public class DoorItem : MonoBehaviour
    {
        [SerializeField] private Image m_DoorImg;
        [SerializeField] private Hover m_Hover;
        [SerializeField] private Button m_DoorBtn;
        [SerializeField] private Image m_DoorBgImg;
        [SerializeField] private TMPro.TextMeshProUGUI m_DoorNameTMP;
        private Door _door;
        /// <summary>
        /// Raised on click with the door's to value, which TransitionView treats as the guid of the
        /// space to switch to.
        /// </summary>
        public event Action<string> OnDoorSelectedHandler;

        /// <summary>
        /// World position of the door, kept alongside the canvas position set through SetPos.
        /// </summary>
        public Vector3 WorldPos { get; set; }

        public Door Door
        {
            get => _door;
            set
            {
                // The setter needs a non-null door, because it reads doorName straight away.
                _door = value;
                m_DoorNameTMP.text = _door.doorName;
                // The background width is the text's preferred width capped at the label width,
                // plus 50 of padding; its height is the preferred height. For example, a 300-wide
                // name in a 200-wide label gives 200 + 50 = 250.
                var preferredSize = m_DoorNameTMP.GetPreferredValues(_door.doorName);
                preferredSize.x = Mathf.Min(preferredSize.x, m_DoorNameTMP.rectTransform.sizeDelta.x);
                preferredSize.x = preferredSize.x + 50;
                m_DoorBgImg.rectTransform.sizeDelta = preferredSize;
            }
        }

        public bool ShowDoorImg
        {
            set => m_DoorImg.gameObject.SetActive(value);
        }

        void Start()
        {
            m_Hover.onPointerEnter.AddListener(OnPointEnterHandler);
            m_Hover.onPointerExit.AddListener(OnPointExitHandler);
            m_DoorBtn.onClick.AddListener(OnDoorBtnClickHandler);
        }

        private void OnDestroy()
        {
            m_Hover.onPointerEnter.RemoveListener(OnPointEnterHandler);
            m_Hover.onPointerExit.RemoveListener(OnPointExitHandler);
        }

        private void OnPointEnterHandler(UnityEngine.EventSystems.PointerEventData eventData)
        {
            // Entering and leaving with the pointer swap between two sprites loaded from the main
            // resource group.
            m_DoorImg.sprite = ResMgr.Instance.LoadSprite("main", "door_selected");
        }

        private void OnPointExitHandler(UnityEngine.EventSystems.PointerEventData eventData)
        {
            m_DoorImg.sprite = ResMgr.Instance.LoadSprite("main", "door_normal");
        }


        public void SetPos(Vector3 pos)
        {
            // The position is local to the parent, and TransitionView passes canvas coordinates
            // from WorldToUIPos.
            transform.localPosition = pos;
        }

        private void OnDoorBtnClickHandler()
        {
            OnDoorSelectedHandler?.Invoke(_door.to);
        }
    }
}
