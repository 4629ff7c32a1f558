/*
 * Shows a modal popup in two modes: a titled message box with OK or OK/Cancel buttons, or a
 * text-only prompt. The static helpers hand every request to MessageBoxController.Instance instead
 * of drawing anything themselves. The instance ShowMessage overloads fill the texts, choose which
 * root is visible, place the OK button and store the callbacks. The OK and Cancel handlers,
 * reached by a click, a key or an auto-hide timer, run the stored callback, clear both callbacks
 * and close the view.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DordaTra.LCC.App;
using DordaTra.LCC.Res;
using DordaTra.LCC.UI.Controller;
using DordaTra.LCC.Localization;

namespace DordaTra.LCC.UI.View
{
    public class MessageBoxView : BaseView
    {
        /// <summary>
        /// Resource path of the view prefab, passed to Open and also returned by uiPath.
        /// </summary>
        public const string PATH = "ui/message_box/message_box_view";
        public override string uiPath => PATH;

        [SerializeField] private RectTransform m_MessageRoot;
        [SerializeField] private Image m_BgImg;
        [SerializeField] private TextMeshProUGUI m_TitleTMP;
        [SerializeField] private TextMeshProUGUI m_MessageTMP;
        [SerializeField] private Button m_CancelBtn;
        [SerializeField] private Button m_OKbtn;
        [SerializeField] private TextMeshProUGUI m_CancelTmp;
        [SerializeField] private TextMeshProUGUI m_OKTmp;

        [SerializeField] private RectTransform m_PromptRoot;
        [SerializeField] private Image m_PromptBgImg;
        [SerializeField] private TextMeshProUGUI m_PromptTMP;

        /// <summary>
        /// Read by Update to decide whether Escape means cancel; only the titled overloads set it,
        /// so after a prompt it still holds the last titled box's type.
        /// </summary>
        private MessageBoxType _messageBoxType;
        /// <summary>
        /// Held until either handler runs; both are cleared together so a later press or timer
        /// cannot fire an old callback.
        /// </summary>
        private Action _okAction, _cancelAction;

        public static MessageBoxView OpenView()
        {
            return Open<MessageBoxView>(PATH, LayerType.UI);
        }

        /// <summary>
        /// Static entry points route through MessageBoxController.Instance rather than a particular
        /// instance of this view.
        /// </summary>
        public static void ShowMessage(MessageBoxType messageBoxType, string title, string message, Action okAction = null, Action cancelAction = null)
        {
            MessageBoxController.Instance.ShowMessage(messageBoxType, title, message, okAction, cancelAction);
        }

        public static void ShowWhetherMessage(string title, string message, Action okAction = null, Action cancelAction = null)
        {
            MessageBoxController.Instance.ShowMessage(MessageBoxType.Whether, title, message, okAction, cancelAction);
        }

        public static void ShowWhetherMessage(string title, string message, string okTxt, string cancelTxt, Action okAction = null, Action cancelAction = null)
        {
            MessageBoxController.Instance.ShowMessage(MessageBoxType.Whether, title, message, okTxt, cancelTxt, okAction, cancelAction);
        }

        public static void ShowOKMessage(string title, string message, Action okAction = null, bool autoHide = true)
        {
            MessageBoxController.Instance.ShowOKMessage(title, message, okAction, autoHide);
        }

        public static void ShowPrompt(string message, bool autoHide = true)
        {
            MessageBoxController.Instance.ShowPrompt(message, autoHide);
        }

        protected override void Awake()
        {
            base.Awake();
        }

        private void Start()
        {
            // Listeners are added here and removed in OnDestroy, so each button carries exactly
            // one handler per instance.
            m_CancelBtn.onClick.AddListener(OnCancelBtnClickHandler);
            m_OKbtn.onClick.AddListener(OnOkBtnClickHandler);
        }

        private void OnDestroy()
        {
            m_CancelBtn.onClick.RemoveListener(OnCancelBtnClickHandler);
            m_OKbtn.onClick.RemoveListener(OnOkBtnClickHandler);
        }

        /// <summary>
        /// Uses localized default captions for the buttons; the next overload does the same layout
        /// with caller-supplied captions.
        /// </summary>
        public void ShowMessage(MessageBoxType messageBoxType, string title, string message, Action okAction, Action cancelAction = null, bool autoHide = true)
        {
            m_CancelTmp.text = ScriptLocalization.COMMON_CANCEL;
            m_OKTmp.text = ScriptLocalization.COMMON_OK;
            m_TitleTMP.text = title;
            m_MessageTMP.text = message;

            // localPosition is a struct, so a copy is edited and written back after the switch;
            // only x changes.
            var okTrans = m_OKbtn.transform.localPosition;
            _messageBoxType = messageBoxType;

            switch (messageBoxType)
            {
                case MessageBoxType.OK:
                    m_MessageRoot.gameObject.SetActive(true);
                    m_PromptRoot.gameObject.SetActive(false);
                    m_BgImg.sprite = ResMgr.Instance.LoadSprite("main", "ok_msg_bg");
                    // A single OK button is centred at x = 0 with Cancel hidden.
                    okTrans.x = 0f;
                    m_CancelBtn.gameObject.SetActive(false);
                    if (autoHide)
                    {
                        // Schedules the OK handler by name after 2 seconds; an earlier manual OK
                        // stops it through CancelInvoke in that handler.
                        Invoke(nameof(OnOkBtnClickHandler), 2f);
                    }
                    break;
                case MessageBoxType.Whether:
                    m_MessageRoot.gameObject.SetActive(true);
                    m_PromptRoot.gameObject.SetActive(false);
                    m_BgImg.sprite = ResMgr.Instance.LoadSprite("main", "weather_msg_bg");
                    // Moves OK to x = 73 so it sits beside the Cancel button that is shown next.
                    okTrans.x = 73;
                    m_CancelBtn.gameObject.SetActive(true);
                    break;
                case MessageBoxType.Prompt:
                    break;
            }

            m_OKbtn.transform.localPosition = okTrans;

            // Stored after the layout, replacing any callbacks from an earlier box.
            _okAction = okAction;
            _cancelAction = cancelAction;
        }

        public void ShowMessage(MessageBoxType messageBoxType, string title, string message, string okTxt, string cancelTxt, Action okAction, Action cancelAction = null, bool autoHide = true)
        {
            m_CancelTmp.text = cancelTxt;
            m_OKTmp.text = okTxt;
            m_TitleTMP.text = title;
            m_MessageTMP.text = message;

            var okTrans = m_OKbtn.transform.localPosition;
            _messageBoxType = messageBoxType;

            switch (messageBoxType)
            {
                case MessageBoxType.OK:
                    m_MessageRoot.gameObject.SetActive(true);
                    m_PromptRoot.gameObject.SetActive(false);
                    m_BgImg.sprite = ResMgr.Instance.LoadSprite("main", "ok_msg_bg");
                    okTrans.x = 0f;
                    m_CancelBtn.gameObject.SetActive(false);
                    if (autoHide)
                    {
                        Invoke(nameof(OnOkBtnClickHandler), 2f);
                    }
                    break;
                case MessageBoxType.Whether:
                    m_MessageRoot.gameObject.SetActive(true);
                    m_PromptRoot.gameObject.SetActive(false);
                    m_BgImg.sprite = ResMgr.Instance.LoadSprite("main", "weather_msg_bg");
                    okTrans.x = 73;
                    m_CancelBtn.gameObject.SetActive(true);
                    break;
                case MessageBoxType.Prompt:
                    break;
            }

            m_OKbtn.transform.localPosition = okTrans;

            _okAction = okAction;
            _cancelAction = cancelAction;
        }

        /// <summary>
        /// Only the Prompt type does anything; it shows no buttons and sets neither the callbacks
        /// nor _messageBoxType.
        /// </summary>
        public void ShowMessage(MessageBoxType messageBoxType, string message, bool autoHide = true)
        {
            if (messageBoxType == MessageBoxType.Prompt)
            {
                m_MessageRoot.gameObject.SetActive(false);
                m_PromptRoot.gameObject.SetActive(true);
                m_PromptTMP.text = message;
                // Rebuilds the layout first so the text's sizeDelta reflects the new message
                // rather than the previous one.
                LayoutRebuilder.ForceRebuildLayoutImmediate(m_PromptTMP.rectTransform);
                var size = m_PromptBgImg.rectTransform.sizeDelta;
                // Background width follows the text plus 50 units of padding, e.g. text width 200
                // gives a background 250 wide.
                size.x = m_PromptTMP.rectTransform.sizeDelta.x + 50;
                m_PromptBgImg.rectTransform.sizeDelta = size;

                if (autoHide)
                {
                    // A prompt closes itself through the OK handler after 3 seconds.
                    Invoke(nameof(OnOkBtnClickHandler), 3f);
                }
            }
        }

        private void Update()
        {
            // Escape cancels only a Whether box; Enter or keypad Enter confirms in any type,
            // including a prompt.
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                switch (_messageBoxType)
                {
                    case MessageBoxType.Whether:
                        OnCancelBtnClickHandler();
                        break;
                    default:
                        break;
                }
            }
            else if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter))
            {
                OnOkBtnClickHandler();
            }
        }

        /// <summary>
        /// Exceptions from the callback are logged, not rethrown, so the callbacks are still
        /// cleared and the box still closes.
        /// </summary>
        private void OnCancelBtnClickHandler()
        {
            try
            {
                _cancelAction?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            _okAction = null;
            _cancelAction = null;

            this.Close();
        }

        private void OnOkBtnClickHandler()
        {
            // Stops a pending auto-hide call so the handler does not run a second time after a
            // manual confirm.
            CancelInvoke(nameof(OnOkBtnClickHandler));
            try
            {
                _okAction?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            _okAction = null;
            _cancelAction = null;

            this.Close();
        }
    }
}
