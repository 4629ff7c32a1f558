/*
 * Shows one scene history entry as a card with its name, last-open date and thumbnail, and raises
 * an event carrying itself when the thumbnail is double-clicked. Assigning SceneHistoryData fills
 * the texts and loads the thumbnail from a local file. The card destroys the loaded texture when
 * it is destroyed, and hovering enlarges the thumbnail button by five percent.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DordaTra.LCC.Res;
using DordaTra.LCC.UI.Model;

namespace DordaTra.LCC.UI
{
    public class SceneHistoryItem : MonoBehaviour
    {
        [SerializeField] private UIRoundedRawImage m_ThumbImg;
        [SerializeField] private TextMeshProUGUI m_TitleTmp;
        [SerializeField] private TextMeshProUGUI m_DateTmp;
        [SerializeField] private DoubleClickButton m_ThumbBtn;
        [SerializeField] private Hover m_Hover;

        private SceneHistoryData _sceneHistoryData;
        private Texture _thumbnailTexture;

        public event System.Action<SceneHistoryItem> OnClickSceneHistoryItemHandler;

        public SceneHistoryData SceneHistoryData
        {
            get
            {
                return _sceneHistoryData;
            }
            set
            {
                // The value must not be null, because its fields are read right away.
                _sceneHistoryData = value;
                m_TitleTmp.text = _sceneHistoryData.sceneName;
                m_DateTmp.text = _sceneHistoryData.lastOpenDate;
                //加载缩略图
                Texture texture = SingletonMono<ResMgr>.Instance.LoadTextureFromLocal(new Vector2(1024f,1024f), _sceneHistoryData.sceneThumbnail);
                if (texture != null)
                {
                    _thumbnailTexture = texture;
                    m_ThumbImg.texture = texture;
                }
            }
        }

        void Start()
        {
            m_ThumbBtn.onDoubleClick.AddListener(OnThumbBtnClickHandler);
            m_Hover.onPointerEnter.AddListener(OnHoverEnterHandler);
            m_Hover.onPointerExit.AddListener(OnHoverExitHandler);
        }

        void OnDestroy()
        {
            //卸载缩略图
            if (_thumbnailTexture != null)
            {
                // The card owns the texture it loaded, so it frees it here when the card goes
                // away.
                Destroy(_thumbnailTexture);
            }
        }

        private void OnHoverEnterHandler(UnityEngine.EventSystems.PointerEventData eventData)
        {
            m_ThumbBtn.transform.localScale = Vector3.one * 1.05f;
        }

        private void OnHoverExitHandler(UnityEngine.EventSystems.PointerEventData eventData)
        {
            m_ThumbBtn.transform.localScale = Vector3.one;
        }

        private void OnThumbBtnClickHandler()
        {
            // Listeners receive this card and read its SceneHistoryData to learn which scene was
            // chosen.
            OnClickSceneHistoryItemHandler?.Invoke(this);
        }
    }
}
