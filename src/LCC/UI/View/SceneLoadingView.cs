/*
 * Shows a scene-loading screen that plays its video on Start. It exposes write-only properties for
 * the progress text, the fill of the progress image, and whether the mask is shown.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace DordaTra.LCC.UI.View
{
    public class SceneLoadingView : BaseView
    {
        ///////
        // Static Logic & Data
        //

        public const string PATH = "ui/scene_loading/scene_loading_view";

        public static SceneLoadingView OpenView() => Open<SceneLoadingView>(PATH, App.LayerType.UI);

        ///
        // Instance Logic & Data
        //
        
        public override string uiPath => PATH;

        [SerializeField] private RectTransform m_MaskRoot;
        [SerializeField] private MVideoPlayer m_VideoPlayer;
        [SerializeField] private TextMeshProUGUI m_ProgressTmp;
        [SerializeField] private Slider m_ProgressSlider;
        [SerializeField] private Image m_ProgressImg;

        public string ProgressTxt { set => m_ProgressTmp.text = value; }
        /// <summary>
        /// Progress drives the image fill amount, which Unity clamps to the range 0 to 1.
        /// </summary>
        public float Progress { set => m_ProgressImg.fillAmount = value; }
        public bool ShowMask { set => m_MaskRoot.gameObject.SetActive(value); }

        private void Start()
        {
            m_VideoPlayer.Play();
        }
    }
}
