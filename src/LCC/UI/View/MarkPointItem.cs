/*
 * Clickable marker for one mark. A copy of a PointItem template shows an icon chosen by the mark's
 * category, and a title tag appears beside it while the pointer is over it. Awake builds the icon
 * copy, and Start adds raycast, hover and button components to it. The pointer enter and exit
 * handlers swap icons, scale the icon and enable or disable the button. Clicks raise
 * OnSelectedHandler and hover changes raise OnMarkPointHoverHandler, both with the mark's id.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DordaTra.LCC.App;
using DordaTra.LCC.Model;
using DordaTra.LCC.Res;

namespace DordaTra.LCC.UI.View
{
    public class MarkPointItem : MonoBehaviour
    {
        public event Action<int> OnSelectedHandler;
        public event Action<int, bool> OnMarkPointHoverHandler;

        private MarkData _markData;
        public MarkData MarkData
        {
            get => _markData;
            set
            {
                if (value == null) return;
                _markData = value;
                m_TitleTMP.text = _markData.title;
                // Rebuilds the title's layout right away so its rect already has the width of the
                // new text, which the background is then sized from: a 120-wide title gives a
                // 170-wide background.
                LayoutRebuilder.ForceRebuildLayoutImmediate(m_TitleTMP.rectTransform);
                var deltaSize = m_TitleBgImg.rectTransform.sizeDelta;
                deltaSize.x = m_TitleTMP.rectTransform.sizeDelta.x + 50f;
                m_TitleBgImg.rectTransform.sizeDelta = deltaSize;
                // Resets the icon to the non-hover sprite for this mark's category.
                hover = false;
            }
        }

        [SerializeField] private Transform m_Root;
        [SerializeField] private PointItem m_PointItemTemplate;
        [SerializeField] private Image m_TitleBgImg;
        [SerializeField] private TextMeshProUGUI m_TitleTMP;
        [SerializeField] private float m_MaxFar = 10f;
        private PointItem _pointItem;
        private Hover _hover;
        private Button _btn;

        public float Scale
        {
            set
            {
                m_Root.localScale = Vector3.one * value;
            }
        }

        private bool hover
        {
            set
            {
                if (_markData == null) return;
                Sprite sprite = null;
                // Sprite names come from the "main" set and take a _hover suffix while hovered: a
                // video mark shows icon_video_hover on hover and icon_video otherwise. Unknown
                // categories use the generic mark icons.
                switch (_markData.GetIconCategory())
                {
                    case IconCategory.Image:
                        sprite = SingletonMono<ResMgr>.Instance.LoadSprite("main", value ? "icon_image_hover" : "icon_image");
                        break;
                    case IconCategory.Text:
                        sprite = SingletonMono<ResMgr>.Instance.LoadSprite("main", value ? "icon_text_hover" : "icon_text");
                        break;
                    case IconCategory.Video:
                        sprite = SingletonMono<ResMgr>.Instance.LoadSprite("main", value ? "icon_video_hover" : "icon_video");
                        break;
                    case IconCategory.Link:
                        sprite = SingletonMono<ResMgr>.Instance.LoadSprite("main", value ? "icon_link_hover" : "icon_link");
                        break;
                    default:
                        sprite = SingletonMono<ResMgr>.Instance.LoadSprite("main", value ? "icon_mark_hover" : "icon_mark");
                        break;
                }
                _pointItem.SetPointImg(sprite);
            }
        }

        public Vector3 WorldPos { get; set; }

        private void Awake()
        {
            // Editable false turns off raycasts on the copy's graphic and makes the copy's own
            // PointItem pointer handlers return early, which leaves input to the components added
            // in Start.
            _pointItem = m_PointItemTemplate.gameObject.GenerateCopy<PointItem>(m_Root);
            Sprite sprite = SingletonMono<ResMgr>.Instance.LoadSprite("main", "icon_mark");
            _pointItem.SetPointImg(sprite);
            _pointItem.Editable = false;
        }

        private void Start()
        {
            Empty4Raycast empty4Raycast = _pointItem.gameObject.AddComponent<Empty4Raycast>();
            _hover = _pointItem.gameObject.AddComponent<Hover>();
            // The button's target is the raycast graphic added above. It stays non-interactable
            // except while the pointer is over the marker, so a click only registers during hover,
            // and keyboard navigation is turned off.
            _btn = _hover.gameObject.AddComponent<UnityEngine.UI.Button>();
            _btn.targetGraphic = empty4Raycast;
            _btn.interactable = false;
            Navigation navigation = Navigation.defaultNavigation;
            navigation.mode = Navigation.Mode.None;
            _btn.navigation = navigation;
            _btn.onClick.AddListener(OnSelectBtnClickHandler);
            // Runs the exit handler once before listening, so the marker starts unhovered with its
            // title tag hidden.
            OnPointExitHandler(new PointerEventData(EventSystem.current));
            _hover.onPointerEnter.AddListener(OnPointEnterHandler);
            _hover.onPointerExit.AddListener(OnPointExitHandler);
        }

        private void OnDestroy()
        {
            // A marker destroyed before its Start has no hover or button to unsubscribe.
            if (_hover == null) return;
            _hover.onPointerEnter.RemoveListener(OnPointEnterHandler);
            _hover.onPointerExit.RemoveListener(OnPointExitHandler);
            _btn.onClick.RemoveListener(OnSelectBtnClickHandler);
        }

        public void SetPos(Vector3 pos)
        {
            transform.localPosition = pos;
        }

        public void RefreshScale()
        {

        }

        private void OnPointEnterHandler(PointerEventData eventData)
        {
            if (_markData == null) return;
            _btn.interactable = true;
            // The title tag only appears when there is title text to show.
            if( !string.IsNullOrEmpty(m_TitleTMP .text))
            {
                m_TitleBgImg.gameObject.SetActive(true);
            }
            _pointItem.transform.localScale = Vector3.one * 1.2f;
            hover = true;
            OnMarkPointHoverHandler?.Invoke(_markData.id, true);
        }

        private void OnPointExitHandler(PointerEventData eventData)
        {
            _btn.interactable = false;
            m_TitleBgImg.gameObject.SetActive(false);
            _pointItem.transform.localScale = Vector3.one;
            hover = false;
            // The visual reset above runs even without mark data; only the notification needs an
            // id.
            if (_markData == null) return;
            OnMarkPointHoverHandler?.Invoke(_markData.id, false);
        }

        private void OnSelectBtnClickHandler()
        {
            if (_markData == null) return;
            OnSelectedHandler?.Invoke(_markData.id);
        }
    }
}
