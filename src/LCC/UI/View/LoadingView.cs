/*
 * Loading overlay opened on the UI layer through OpenView, which also picks between the progress
 * panel and the rotating indicator. Callers fill in the title, the progress text and the slider
 * value through write-only properties. They may also move the panel with PivotType, and may show a
 * cancel button whose click calls CancelHandler.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DordaTra.LCC.App;

namespace DordaTra.LCC.UI.View
{
    public class LoadingView : BaseView
    {
        public const string PATH = "ui/loading/loading_view";
        private LoadingMode _loadingMode = LoadingMode.Normal;
        [SerializeField] private RectTransform m_NormalRoot;
        [SerializeField] private TextMeshProUGUI m_TitleTmp;
        [SerializeField] private TextMeshProUGUI m_ProgressTmp;
        [SerializeField] private Slider m_ProgressSlider;
        [SerializeField] private Button m_CancelBtn;
        [SerializeField] private RectTransform m_RotateRoot;
        private PivotType _pivotType = PivotType.CenterMiddle;

        public static LoadingView OpenView(LoadingMode loadingMode = LoadingMode.Normal)
        {
            // The default mode is Normal, which shows the progress panel and hides the rotating
            // root.
            var view = Open<LoadingView>(PATH, LayerType.UI);
            view.LoadingMode = loadingMode;
            return view;
        }

        public LoadingMode LoadingMode
        {
            set
            {
                _loadingMode = value;
                // Any mode other than the two listed leaves both roots as they were.
                switch (_loadingMode)
                {
                    case LoadingMode.Normal:
                        m_NormalRoot.gameObject.SetActive(true);
                        m_RotateRoot.gameObject.SetActive(false);
                        break;
                    case LoadingMode.Rotating:
                        m_NormalRoot.gameObject.SetActive(false);
                        m_RotateRoot.gameObject.SetActive(true);
                        break;
                }
            }
        }

        public string titleTxt { set => m_TitleTmp.text = value; }
        public string progressTxt { set => m_ProgressTmp.text = value; }
        public float progress { set => m_ProgressSlider.value = value; }

        public PivotType PivotType
        {
            set
            {
                _pivotType = value;
                // Only m_NormalRoot moves; the rotating root keeps its place. CenterMiddle returns
                // it to the parent's origin, RightTop puts it at a fixed local offset, and other
                // values leave it untouched.
                switch (value)
                {
                    case PivotType.CenterMiddle:
                        m_NormalRoot.localPosition = Vector3.zero;
                        break;
                    case PivotType.RightTop:
                        m_NormalRoot.localPosition = new Vector3(755, 415, 0);
                        break;
                }
            }
        }

        private bool _cancelable;
        /// <summary>
        /// Setting this also shows or hides the cancel button to match.
        /// </summary>
        public bool Cancelable { get => _cancelable; set { _cancelable = value; m_CancelBtn.gameObject.SetActive(value); } }
        public System.Action CancelHandler { get; set; }
        public override string uiPath => PATH;

        private void Start()
        {
            m_CancelBtn.onClick.AddListener(OnCancelBtnClickHandler);
        }

        private void OnCancelBtnClickHandler()
        {
            // With no handler set, a click does nothing.
            CancelHandler?.Invoke();
        } 
    }
}
