/*
 * Runs the viewer's main toolbar. Start wires every button and toggle to a handler and subscribes
 * to events from AppMgr, LCCCtrlMgr, MeasureController and the observer Facade, and OnDestroy
 * removes those subscriptions again. A file load starts from the path field, the confirm button or
 * the file dialog. It passes a PLY warning dialog where the path ends in "ply" and goes to
 * LCCCtrlMgr or ToolBarController, and errors come back through ShowErrorMsg. The help, settings
 * and perspective panels are kept apart, so opening one closes the others. Measure and mark
 * sessions are quit through QuitMeasureHandler and QuitMarkHandler, which then run any stored
 * follow-up action once.
 */
using I2.Loc;
using LCCCore;
using System;
using System.Collections;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DordaTra.LCC.App;
using DordaTra.LCC.Controller;
using DordaTra.LCC.Localization;
using DordaTra.LCC.Model;
using DordaTra.LCC.Res;
using DordaTra.LCC.UI.Controller;

namespace DordaTra.LCC.UI.View
{
    public class ToolBarView : BaseView
    {
        /// <summary>
        /// Hides the base PATH with new. OpenView passes this value to Open and uiPath returns it,
        /// so both name the same UI resource.
        /// </summary>
        public new const string PATH = "ui/tool_bar/tool_bar_view";

        /// <summary>
        /// 坐标轴左右按钮，设置相机的位置
        /// </summary>
        public const string BOLL_X = "boll_x";
        /// <summary>
        /// Gray counterpart of BOLL_X. SixViewListenerCoroutine matches the hit collider's name
        /// against it and rotates Left, the opposite of BOLL_X's Right.
        /// </summary>
        public const string BOLL_X_GRAY = "boll_x_gray";
        /// <summary>
        /// 坐标轴上下按钮，设置相机的位置
        /// </summary>
        public const string BOLL_Y = "boll_y";
        /// <summary>
        /// Gray counterpart of BOLL_Y. A hit on it rotates Up, while BOLL_Y rotates Bottom.
        /// </summary>
        public const string BOLL_Y_GRAY = "boll_y_gray";
        /// <summary>
        /// 坐标轴前后按钮，设置相机的位置
        /// </summary>
        public const string BOLL_Z = "boll_z";
        /// <summary>
        /// Gray counterpart of BOLL_Z. A hit on it rotates Forward, while BOLL_Z rotates Back.
        /// </summary>
        public const string BOLL_Z_GRAY = "boll_z_gray";

        /// <summary>
        /// Error banner root. ShowErrorMsg shows it, and HideErrorMsg hides it and clears the text,
        /// both at the start of each load attempt and after ERROR_MSG_MAX_DURATION.
        /// </summary>
        [SerializeField] private GameObject m_ErrorMsgGO;
        [SerializeField] private TextMeshProUGUI m_ErrorMsgTMP;

        /// <summary>
        /// 设置导入文件的路径
        /// </summary>
        [SerializeField] private InputField m_FilePathInputField;
        /// <summary>
        /// Submits the field's current text through OnInputFilePathConfirm, which first asks to
        /// quit any active measure or mark session.
        /// </summary>
        [SerializeField] private Button m_PathConfirmBtn;
        /// <summary>
        /// 对于长路径，复制按钮提示
        /// </summary>
        [SerializeField] private Hover m_CopyBtnHover;
        /// <summary>
        /// Hidden in Initialize and shown by the fullPath setter, so it appears only once a path
        /// has been stored.
        /// </summary>
        [SerializeField] private Button m_CopyBtn;
        /// <summary>
        /// 对于长路径，悬浮后显示的文件全路径文本框背景
        /// </summary>
        [SerializeField] private Image m_FullPathBgImg;
        /// <summary>
        /// Receives the stored path with every backslash doubled. For example, C:\data\a.lcc is
        /// shown as C:\\data\\a.lcc, while the input field keeps the single backslashes.
        /// </summary>
        [SerializeField] private TextMeshProUGUI m_FullPathTmp;
        /// <summary>
        /// 选择文件按钮
        /// </summary>
        [SerializeField] private Button m_OpenFileBtn;
        /// <summary>
        /// 一键复位
        /// </summary>
        [SerializeField] private Button m_RelocateBtn;
        /// <summary>
        /// Its text is chosen from the current perspective (TOOLBAR_RESET_CENTER_POINT in
        /// PivotMode, TOOLBAR_RELOCATE otherwise). It is set again on every perspective change and
        /// language change.
        /// </summary>
        [SerializeField] private TextMeshProUGUI m_RelocateHintTmp;
        /// <summary>
        /// 点云模式
        /// </summary>
        [SerializeField] private Toggle m_PointcloudTgl;
        /// <summary>
        /// 测量
        /// </summary>
        [SerializeField] private Button m_MeatureBtn;
        /// <summary>
        /// Measure indicator, shown while MeasureType is Distance or Area and when ShowMeasure
        /// starts, and hidden on MeasureType.None.
        /// </summary>
        [SerializeField] private Image m_MeatureCheckedImg;
        /// <summary>
        /// 标点
        /// </summary>
        [SerializeField] private Toggle m_MarkTgl;
        [SerializeField] private HoverHint m_MarkHoverHint;
        /// <summary>
        /// 过渡
        /// </summary>
        [SerializeField] private Transform m_TransitionRoot;
        /// <summary>
        /// Visible only in LCCMode.Transition. OnLCCModeChangedHandler shows or hides
        /// m_TransitionRoot around it.
        /// </summary>
        [SerializeField] private Toggle m_TransitionTgl;
        /// <summary>
        /// 视角
        /// </summary>
        [SerializeField] private Button m_PerspectiveBtn;
        /// <summary>
        /// 切换视角的选择面板
        /// </summary>
        [SerializeField] private RectTransform m_PerspectivePanel;
        /// <summary>
        /// 视角按钮选中状态
        /// </summary>
        [SerializeField] private Image m_PerspectiveSelectedImg;
        /// <summary>
        /// 取消切换视角
        /// </summary>
        [SerializeField] private Button m_CancelPerspectiveBtn;
        /// <summary>
        /// 自由视角
        /// </summary>
        [SerializeField] private Button m_SelfModeBtn;
        /// <summary>
        /// After OnPerspectiveTypeChangedHandler, only the selected image of the current mode is
        /// active among the three mode buttons.
        /// </summary>
        [SerializeField] private Image m_SelfModeSelectedImg;
        /// <summary>
        /// 环绕视角
        /// </summary>
        [SerializeField] private Button m_PivotModeBtn;
        [SerializeField] private Image m_PivotModeSelectedImg;
        /// <summary>
        /// 第三人称视角
        /// </summary>
        [SerializeField] private Button m_AvatarBtn;
        [SerializeField] private Image m_AvatarSelectedImg;
        /// <summary>
        /// 六坐标系面板
        /// </summary>
        [SerializeField] private RectTransform m_SixViewPanel;
        /// <summary>
        /// Its local rotation is copied from AppMgr.Instance.CameraRotation on every camera operate
        /// or set event, so the six-view axes turn with the camera.
        /// </summary>
        [SerializeField] private Transform m_SixViewAxisRoot;
        /// <summary>
        /// 设置
        /// </summary>
        [SerializeField] private Toggle m_SettingsTgl;
        /// <summary>
        /// 帮助
        /// </summary>
        [SerializeField] private Toggle m_HelpTgl;
        /// <summary>
        /// Opened and closed through OnHelpClickHandler, HelpCancelHandler and the F1 key in
        /// Update. Opening it closes the settings and perspective panels.
        /// </summary>
        [SerializeField] private GameObject m_HelpPanel;
        /// <summary>
        /// 自由视角
        /// </summary>
        [SerializeField] private GameObject m_SelfModeHelpRoot;
        [SerializeField] private Button m_SelfModeHelpBtn;
        /// <summary>
        /// The help tab images mirror the main selector. RefreshHelpPerspectiveType activates
        /// exactly one root and its matching selected image.
        /// </summary>
        [SerializeField] private Image m_SelfModeHelpSelectedImg;
        /// <summary>
        /// 环视视角
        /// </summary>
        [SerializeField] private GameObject m_PivotModeHelpRoot;
        [SerializeField] private Button m_PivotModeHelpBtn;
        [SerializeField] private Image m_PivotModeHelpSelectedImg;
        /// <summary>
        /// 第三人称视
        /// </summary>
        [SerializeField] private GameObject m_AvatarHelpRoot;
        [SerializeField] private Button m_AvatarHelpBtn;
        [SerializeField] private Image m_AvatarHelpSelectedImg;
        /// <summary>
        /// Both this button and m_HelpCancelBtn call HelpCancelHandler, which closes the panel
        /// without firing the help toggle's listener.
        /// </summary>
        [SerializeField] private Button m_HelpCloseBtn;
        [SerializeField] private Button m_HelpCancelBtn;
        /// <summary>
        /// 设置面板
        /// </summary>
        [SerializeField] private ToolBarSettingsPanel m_ToolBarSettingsPanel;
        /// <summary>
        /// 版本号
        /// </summary>
        [SerializeField] private TextMeshProUGUI m_VersionTxt;
        /// <summary>
        /// 截屏
        /// </summary>
        [SerializeField] private Button m_SnapshotBtn;
        /// <summary>
        /// 语言
        /// </summary>
        [SerializeField] private RectTransform m_LanguageRoot;
        /// <summary>
        /// Shows the translated name of the active language. The languageKey setter sets it after a
        /// successful switch.
        /// </summary>
        [SerializeField] private TextMeshProUGUI m_LanguageTmp;
        [SerializeField] private Button m_SelectLanguageBtn;
        /// <summary>
        /// Drop-down list of the three language buttons. Every language button closes it after use,
        /// and so does the empty button.
        /// </summary>
        [SerializeField] private RectTransform m_LanguageListRoot;
        [SerializeField] private Button m_LanguageCNBtn;
        [SerializeField] private Button m_LanguageENBtn;
        [SerializeField] private Button m_LanguageJPBtn;
        /// <summary>
        /// Only closes the language list and leaves the language unchanged.
        /// </summary>
        [SerializeField] private Button m_LanguageEmtpyBtn;

        /// <summary>
        /// Backing store for fullPath. It holds the last saved or loaded path and is what the copy
        /// button puts on the clipboard.
        /// </summary>
        private string _fullPath;
        /// <summary>
        /// Milliseconds passed to Task.Delay in ShowErrorMsg, so an error stays visible for 5
        /// seconds.
        /// </summary>
        private const int ERROR_MSG_MAX_DURATION = 5000;
        private Action _quitClipAction;

        /// <summary>
        /// Writing a path shows the copy button, fills the input field and fills the full-path
        /// text. The value must be non-null because Replace is called on it, and Start checks for
        /// null or empty before assigning.
        /// </summary>
        private string fullPath
        {
            get => _fullPath;
            set
            {
                _fullPath = value;
                m_CopyBtn.gameObject.SetActive(true);
                m_FilePathInputField.text = value;
                m_FullPathTmp.text = value.Replace("\\", "\\\\");
            }
        }

        /// <summary>
        /// Write-only switch for the UI language. Only "Chinese", "English" and "Japanese" are
        /// handled, and any other string is ignored. The buttons and label change only when
        /// AppMgr.Instance.SetLanguage returns true.
        /// </summary>
        private string languageKey
        {
            set
            {
                switch (value)
                {
                    case "Chinese":
                        // On success the chosen button gets the highlight sprite and stops being
                        // clickable, the other two get the transparent sprite and become
                        // clickable, and LocalizeAll(true) relocalizes the open UI with the new
                        // language.
                        if (AppMgr.Instance.SetLanguage("Chinese"))
                        {
                            m_LanguageCNBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "btn-hover-bg");
                            m_LanguageCNBtn.interactable = false;
                            m_LanguageENBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "transparent@4x4");
                            m_LanguageENBtn.interactable = true;
                            m_LanguageJPBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "transparent@4x4");
                            m_LanguageJPBtn.interactable = true;
                            m_LanguageTmp.text = LocalizationManager.GetTermTranslation("TOOLBAR_CN");
                            LocalizationManager.LocalizeAll(true);
                        }
                        break;
                    case "English":
                        if (AppMgr.Instance.SetLanguage("English"))
                        {
                            m_LanguageCNBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "transparent@4x4");
                            m_LanguageCNBtn.interactable = true;
                            m_LanguageENBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "btn-hover-bg");
                            m_LanguageENBtn.interactable = false;
                            m_LanguageJPBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "transparent@4x4");
                            m_LanguageJPBtn.interactable = true;
                            m_LanguageTmp.text = LocalizationManager.GetTermTranslation("TOOLBAR_EN");
                            LocalizationManager.LocalizeAll(true);
                        }
                        break;
                    case "Japanese":
                        if (AppMgr.Instance.SetLanguage("Japanese"))
                        {
                            m_LanguageCNBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "transparent@4x4");
                            m_LanguageCNBtn.interactable = true;
                            m_LanguageENBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "transparent@4x4");
                            m_LanguageENBtn.interactable = true;
                            m_LanguageJPBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "btn-hover-bg");
                            m_LanguageJPBtn.interactable = false;
                            m_LanguageTmp.text = LocalizationManager.GetTermTranslation("TOOLBAR_JP");
                            LocalizationManager.LocalizeAll(true);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Opens the toolbar on the UI layer through the base class's Open, using PATH.
        /// </summary>
        public static ToolBarView OpenView()
        {
            return Open<ToolBarView>(PATH, LayerType.UI);
        }

        public override string uiPath => PATH;

        private void OnEnable()
        {
            // On the very first launch the help panel opens automatically; the saved flag then
            // stops it from opening again. The handler is called directly because the toggle's
            // listener is only added in Start, after this first OnEnable.
            if (AppMgr.Instance.SavedFirstOpen <= 0)
            {
                OnHelpClickHandler(true);
                AppMgr.Instance.SavedFirstOpen = 1;
            }
            // Each enable syncs the settings panel to the toggle's state. The snapshot button is
            // visible only while CaptureController.Instance.Capture is true.
            m_ToolBarSettingsPanel.gameObject.SetActive(m_SettingsTgl.isOn);
            m_SnapshotBtn.gameObject.SetActive(CaptureController.Instance.Capture);
        }

        /// <summary>
        /// The view starts with the copy button, the perspective panel and its highlight, the
        /// six-view panel and the help panel hidden. Later handlers show them when state requires.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            m_CopyBtn.gameObject.SetActive(false);
            m_PerspectivePanel.gameObject.SetActive(false);
            m_SixViewPanel.gameObject.SetActive(false);
            m_PerspectiveSelectedImg.gameObject.SetActive(false);
            m_HelpPanel.gameObject.SetActive(false);
        }

        private void Start()
        {
            var version = "Viewer v" + Application.version;
            if (AppMgr.Instance.BetaNumber > 0)
            {
                if(AppMgr.Instance.BetaNumber <= 1)
                {
                    version ??= string.Empty;
                }else
                {
                    version = string.Format("{0}.{1}", version, AppMgr.Instance.BetaNumber);
                }
            }
            else if (AppMgr.Instance.GrayNumber > 0)
            {
                if (AppMgr.Instance.GrayNumber <= 1)
                {
                    version += "-beta";
                }else
                {
                    version = string.Format("{0}-beta.{1}", version, AppMgr.Instance.GrayNumber);
                }
            }
            m_VersionTxt.text = version;

            // Clears any banner, then restores a previously saved path into the field and the
            // full-path text. An empty saved path leaves the copy button hidden.
            HideErrorMsg();
            if (!string.IsNullOrEmpty(LCCCtrlMgr.Instance.SavedPath))
            {
                fullPath = LCCCtrlMgr.Instance.SavedPath;
            }
            // A command-line start hides the language selector and does not apply the saved
            // language. Otherwise the saved language goes through the languageKey setter.
            if (AppMgr.Instance.IsCommandLineStart)
            {
                m_LanguageRoot.gameObject.SetActive(false);
            }
            else
            {
                languageKey = AppMgr.Instance.GetLanguage();
                m_LanguageRoot.gameObject.SetActive(true);
            }

            // onEndEdit fires when editing of the path field ends, and OnInputFilePath then tries
            // to load the typed path.
            m_FilePathInputField.onEndEdit.AddListener(OnInputFilePath);
            m_PathConfirmBtn.onClick.AddListener(OnInputFilePathConfirm);
            m_CopyBtnHover.onPointerEnter.AddListener(OnCopyBtnPointerEnter);
            m_CopyBtnHover.onPointerExit.AddListener(OnCopyBtnPointerExit);
            m_CopyBtn.onClick.AddListener(OnCopyBtnClickHandler);

            m_OpenFileBtn.onClick.AddListener(OnOpenFileBtnClickHandler);

            m_RelocateBtn.onClick.AddListener(OnRelocateClickHandler);

            m_PointcloudTgl.onValueChanged.AddListener(OnPointcloudClickHandler);

            m_MeatureBtn.onClick.AddListener(OnMeasureClickHandler);

            // If data was already loaded before Start, the load-complete event has already fired,
            // so the marks are opened here instead of in OnLCCLoadCompleteHandler.
            if (LCCCtrlMgr.Instance.AlreadyLoaded)
            {
                DefaultOpenMark();
            }
            m_MarkTgl.onValueChanged.AddListener(OnMarkToggleValueChangedHandler);
            
            m_PerspectiveBtn.onClick.AddListener(OnPerspectiveBtnClickHandler);
            m_CancelPerspectiveBtn.onClick.AddListener(OnCancelPerspectiveBtnClickHandler);
            m_SelfModeBtn.onClick.AddListener(OnSelfModeBtnClickHandler);
            m_PivotModeBtn.onClick.AddListener(OnPivotModeBtnClickHandler);
            m_AvatarBtn.onClick.AddListener(OnAvatarBtnClickHandler);
            // Applies the current perspective once, so the buttons, six-view panel and relocate
            // hint match AppMgr before any change event arrives.
            OnPerspectiveTypeChangedHandler(AppMgr.Instance.PerspectiveType);

            m_SettingsTgl.onValueChanged.AddListener(OnToolBarSettingsPanelActiveHandler);

            m_HelpTgl.onValueChanged.AddListener(OnHelpClickHandler);
            m_SelfModeHelpBtn.onClick.AddListener(OnSelfModeHelpBtnClickHandler);
            m_PivotModeHelpBtn.onClick.AddListener(OnPivotModeHelpBtnClickHandler);
            m_AvatarHelpBtn.onClick.AddListener(OnAvatarHelpBtnClickHandler);
            m_HelpCloseBtn.onClick.AddListener(HelpCancelHandler);
            m_HelpCancelBtn.onClick.AddListener(HelpCancelHandler);

            m_SnapshotBtn.onClick.AddListener(OnSnapshotBtnClickHandler);

            m_SelectLanguageBtn.onClick.AddListener(OnSelectLanguageBtnClickHandler);
            m_LanguageCNBtn.onClick.AddListener(OnLanguageCNBtnClickHandler);
            m_LanguageENBtn.onClick.AddListener(OnLanguageENBtnClickHandler);
            m_LanguageJPBtn.onClick.AddListener(OnLanguageJPBtnClickHandler);
            m_LanguageEmtpyBtn.onClick.AddListener(OnLanguageEmptyBtnClickHandler);

            // The settings panel can report its own open or close, and that goes to the same
            // handler, which keeps m_SettingsTgl in sync without notifying.
            m_ToolBarSettingsPanel.ToolBarSettingsPanelActiveHandler += OnToolBarSettingsPanelActiveHandler;

            AppMgr.Instance.OnPerspectiveTypeChangedHandler += OnPerspectiveTypeChangedHandler;
            AppMgr.Instance.OnLCCModeChangedHandler += OnLCCModeChangedHandler;
            // InitializeLCCModeStatus removes itself after its first call, so the mode UI is set
            // up from AppMgr.Instance.LCCMode on the first load completion only. Later mode
            // changes arrive through OnLCCModeChangedHandler.
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler += InitializeLCCModeStatus;
            m_TransitionTgl.onValueChanged.AddListener(OnTransitionToggleValueChangedHandler);

            MeasureController.Instance.OnMeasureTypeChangedHandler += MeasureTypeChangedHandler;

            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler += OnLCCLoadCompleteHandler;

            // Both the measure view and the mark view notify through the Facade under their view
            // paths, and OnViewChangedHandler handles the open and close notes of both.
            DordaTra.Common.Observers.Facade.Instance.RegisterObserver("ui/measure/measure_view", OnViewChangedHandler);
            DordaTra.Common.Observers.Facade.Instance.RegisterObserver("ui/mark/mark_view", OnViewChangedHandler);

            // Both camera events share one handler, so the six-view axes follow the camera whether
            // it was moved by input or set by code.
            AppMgr.Instance.OnCameraOperateHandler += OnCameraOperateHandler;
            AppMgr.Instance.OnCameraSetHandler += OnCameraOperateHandler;

            AppMgr.Instance.OnLanguageChangedHandler += OnLanguageChangedHandler;
        }

        /// <summary>
        /// Removes every subscription made in Start. Facade.Instance is null-checked here, unlike
        /// the other singletons.
        /// </summary>
        private void OnDestroy()
        {
            AppMgr.Instance.OnPerspectiveTypeChangedHandler -= OnPerspectiveTypeChangedHandler;
            AppMgr.Instance.OnLCCModeChangedHandler -= OnLCCModeChangedHandler;
            MeasureController.Instance.OnMeasureTypeChangedHandler -= MeasureTypeChangedHandler;
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler -= OnLCCLoadCompleteHandler;
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler -= InitializeLCCModeStatus;
            DordaTra.Common.Observers.Facade.Instance?.RemoveObserver("ui/measure/measure_view", OnViewChangedHandler);
            DordaTra.Common.Observers.Facade.Instance?.RemoveObserver("ui/mark/mark_view", OnViewChangedHandler);
            AppMgr.Instance.OnCameraOperateHandler -= OnCameraOperateHandler;
            AppMgr.Instance.OnCameraSetHandler -= OnCameraOperateHandler;
            AppMgr.Instance.OnLanguageChangedHandler -= OnLanguageChangedHandler;
        }

        /// <summary>
        /// The relocate hint is set from code, so it is looked up again after a language switch.
        /// The languageKey argument is not read, because the term depends only on the current
        /// perspective.
        /// </summary>
        private void OnLanguageChangedHandler(string languageKey)
        {
            switch (AppMgr.Instance.PerspectiveType)
            {
                case PerspectiveType.SelfMode:
                    m_RelocateHintTmp.text = LocalizationManager.GetTranslation("TOOLBAR_RELOCATE");
                    break;
                case PerspectiveType.PivotMode:
                    m_RelocateHintTmp.text = LocalizationManager.GetTranslation("TOOLBAR_RESET_CENTER_POINT");
                    break;
                case PerspectiveType.Avatar:
                    m_RelocateHintTmp.text = LocalizationManager.GetTranslation("TOOLBAR_RELOCATE");
                    break;
            }
        }

        /// <summary>
        /// Stops the six-view listener by name first, so that repeated switches into PivotMode
        /// never run two listeners. Unity's string overload of StopCoroutine only stops coroutines
        /// started with the string overload, as StartCoroutine below is.
        /// </summary>
        private void OnPerspectiveTypeChangedHandler(PerspectiveType perspectiveType)
        {
            StopCoroutine("SixViewListenerCoroutine");
            switch (perspectiveType)
            {
                case PerspectiveType.SelfMode:
                    m_PerspectiveBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "perspective_first_person_normal");

                    m_SelfModeSelectedImg.gameObject.SetActive(true);
                    m_PivotModeSelectedImg.gameObject.SetActive(false);
                    m_AvatarSelectedImg.gameObject.SetActive(false);

                    m_SixViewPanel.gameObject.SetActive(false);

                    // Turning off raycastTarget on the current mode's button makes clicks on it
                    // pass through, so only the other two modes can be picked.
                    m_SelfModeBtn.image.raycastTarget = false;
                    m_PivotModeBtn.image.raycastTarget = true;
                    m_AvatarBtn.image.raycastTarget = true;

                    m_MeatureBtn.interactable = true;

                    m_RelocateHintTmp.text = LocalizationManager.GetTranslation("TOOLBAR_RELOCATE");
                    m_RelocateBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "relocate-normal");

                    break;
                case PerspectiveType.PivotMode:
                    // Only PivotMode restarts the listener, because the six-view axes it raycasts
                    // against are visible only in this mode.
                    StartCoroutine("SixViewListenerCoroutine");
                    m_PerspectiveBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "perspective_orbit_normal");

                    m_SelfModeSelectedImg.gameObject.SetActive(false);
                    m_PivotModeSelectedImg.gameObject.SetActive(true);
                    m_AvatarSelectedImg.gameObject.SetActive(false);

                    m_SixViewPanel.gameObject.SetActive(true);

                    m_SelfModeBtn.image.raycastTarget = true;
                    m_PivotModeBtn.image.raycastTarget = false;
                    m_AvatarBtn.image.raycastTarget = true;

                    m_MeatureBtn.interactable = true;

                    m_RelocateHintTmp.text = LocalizationManager.GetTranslation("TOOLBAR_RESET_CENTER_POINT");
                    m_RelocateBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "reset_center_point");

                    break;
                case PerspectiveType.Avatar:
                    m_PerspectiveBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "perspective_third_person_normal");

                    m_SelfModeSelectedImg.gameObject.SetActive(false);
                    m_PivotModeSelectedImg.gameObject.SetActive(false);
                    m_AvatarSelectedImg.gameObject.SetActive(true);

                    m_SixViewPanel.gameObject.SetActive(false);

                    m_SelfModeBtn.image.raycastTarget = true;
                    m_PivotModeBtn.image.raycastTarget = true;
                    m_AvatarBtn.image.raycastTarget = false;

                    // Measuring is not offered in Avatar mode. The other two modes make the
                    // measure button clickable again.
                    m_MeatureBtn.interactable = false;

                    m_RelocateHintTmp.text = LocalizationManager.GetTranslation("TOOLBAR_RELOCATE");
                    m_RelocateBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "relocate-normal");

                    break;
            }
            // Keeps the help panel's tabs on the new mode, whether or not the help panel is open.
            RefreshHelpPerspectiveType(perspectiveType);
        }

        /// <summary>
        /// Polls for a left-click each frame while PivotMode is active. A ray is cast from the UI
        /// camera through the mouse position against layer 5 only (mask 1 &lt;&lt; 5 = 32), and the
        /// hit object's name picks a rotation direction. Names other than the six constants are
        /// ignored, and the loop ends only when StopCoroutine runs or the object is disabled.
        /// </summary>
        private IEnumerator SixViewListenerCoroutine()
        {
            while (true)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    var ray = SingletonMono<UIMgr>.Instance.UiCamera.ScreenPointToRay(Input.mousePosition);
                    if (Physics.Raycast(ray, out var hit, float.PositiveInfinity, 1 << 5))
                    {
                        var go = hit.collider.gameObject;
                        UnityEngine.Debugger.Log("hit object: " + go.name);

                        switch (go.name)
                        {
                            case BOLL_X:
                                AppMgr.Instance.PivotModeRotateWithCenter(DirectionType.Right);
                                break;
                            case BOLL_X_GRAY:
                                AppMgr.Instance.PivotModeRotateWithCenter(DirectionType.Left);
                                break;
                            case BOLL_Y:
                                AppMgr.Instance.PivotModeRotateWithCenter(DirectionType.Bottom);
                                break;
                            case BOLL_Y_GRAY:
                                AppMgr.Instance.PivotModeRotateWithCenter(DirectionType.Up);
                                break;
                            case BOLL_Z:
                                AppMgr.Instance.PivotModeRotateWithCenter(DirectionType.Back);
                                break;
                            case BOLL_Z_GRAY:
                                AppMgr.Instance.PivotModeRotateWithCenter(DirectionType.Forward);
                                break;
                        }
                    }
                }

                // Waits one frame, so GetMouseButtonDown is checked once per frame.
                yield return null;
            }
        }

        /// <summary>
        /// Normal mode hides the transition controls, re-enables perspective switching and closes
        /// TransitionView. Avatar mode stays disabled for PLY or MESH sources. Transition mode
        /// disables perspective switching and turns the transition on.
        /// </summary>
        private void OnLCCModeChangedHandler(LCCMode lccMode)
        {
            switch (lccMode)
            {
                case LCCMode.Normal:
                    m_TransitionRoot.gameObject.SetActive(false);
                    SetPerspectiveTypeEnable(true);
                    if (LCCCtrlMgr.Instance.IsPLY || LCCCtrlMgr.Instance.SourceType == SourceType.MESH)
                    {
                        m_AvatarBtn.interactable = false;
                    }
                    else
                    {
                        m_AvatarBtn.interactable = true;
                    }
                    SingletonMono<UIMgr>.Instance.CloseView<TransitionView>(LayerType.UI);
                    break;
                case LCCMode.Transition:
                    SetPerspectiveTypeEnable(false);
                    m_TransitionRoot.gameObject.SetActive(true);
                    // The toggle is set without notify and the handler is then called directly, so
                    // ShowTransition(true) runs even when the toggle was already on and no change
                    // event would fire.
                    m_TransitionTgl.SetIsOnWithoutNotify(true);
                    OnTransitionToggleValueChangedHandler(true);
                    break;
            }
        }

        /// <summary>
        /// Ignored during Transition mode. On a "close" note from the measure or mark view, the PLY
        /// view comes back only when neither measuring nor marking is active and the loaded data is
        /// PLY. "open" notes do nothing.
        /// </summary>
        private void OnViewChangedHandler(DordaTra.Common.Observers.Interfaces.INotification note)
        {
            if (AppMgr.Instance.LCCMode == LCCMode.Transition)
            {
                return;
            }
            switch (note.Type)
            {
                case "open":
                    break;
                case "close":
                    if (!MeasureController.Instance.IsMeasuring
                        && !MarkController.Instance.isMarking
                        && LCCCtrlMgr.Instance.IsPLY)
                    {
                        PLYController.Instance.ShowPLYView(true);
                    }
                    break;
            }
        }

        private void OnCameraOperateHandler()
        {
            // Copies the camera rotation to the axis gizmo's local rotation so the six-view panel
            // mirrors the camera orientation.
            m_SixViewAxisRoot.localRotation = AppMgr.Instance.CameraRotation;
        }

        /// <summary>
        /// Shows one help page and its tab highlight, hiding the other two pairs. A perspective
        /// type outside the three cases leaves the panel unchanged.
        /// </summary>
        private void RefreshHelpPerspectiveType(PerspectiveType perspectiveType)
        {
            switch (perspectiveType)
            {
                case PerspectiveType.SelfMode:
                    m_SelfModeHelpRoot.gameObject.SetActive(true);
                    m_PivotModeHelpRoot.gameObject.SetActive(false);
                    m_AvatarHelpRoot.gameObject.SetActive(false);

                    m_SelfModeHelpSelectedImg.gameObject.SetActive(true);
                    m_PivotModeHelpSelectedImg.gameObject.SetActive(false);
                    m_AvatarHelpSelectedImg.gameObject.SetActive(false);
                    break;
                case PerspectiveType.PivotMode:
                    m_SelfModeHelpRoot.gameObject.SetActive(false);
                    m_PivotModeHelpRoot.gameObject.SetActive(true);
                    m_AvatarHelpRoot.gameObject.SetActive(false);

                    m_SelfModeHelpSelectedImg.gameObject.SetActive(false);
                    m_PivotModeHelpSelectedImg.gameObject.SetActive(true);
                    m_AvatarHelpSelectedImg.gameObject.SetActive(false);
                    break;
                case PerspectiveType.Avatar:
                    m_SelfModeHelpRoot.gameObject.SetActive(false);
                    m_PivotModeHelpRoot.gameObject.SetActive(false);
                    m_AvatarHelpRoot.gameObject.SetActive(true);

                    m_SelfModeHelpSelectedImg.gameObject.SetActive(false);
                    m_PivotModeHelpSelectedImg.gameObject.SetActive(false);
                    m_AvatarHelpSelectedImg.gameObject.SetActive(true);
                    break;
            }
        }

        private void Update()
        {
            // Assigning isOn, rather than setting it without notify, fires onValueChanged, so F1
            // goes through OnHelpClickHandler and closes the settings and perspective panels when
            // opening.
            if (Input.GetKeyDown(KeyCode.F1))
            {
                m_HelpTgl.isOn = !m_HelpTgl.isOn;
            }
        }

        /// <summary>
        /// Replaces only the visible field text without firing its events. _fullPath and the
        /// full-path text are untouched, so the copy button still yields the last stored path.
        /// </summary>
        public void SetInputFile(string path)
        {
            m_FilePathInputField.SetTextWithoutNotify(path);
        }

        /// <summary>
        /// Runs after each successful load. It resets the environment and trajectory flags, takes
        /// collision support from the SDK, shows the new path and hides the capture shown before
        /// loading. The mark view is closed and then reopened by DefaultOpenMark only if the new
        /// data has marks. The point-cloud toggle returns to its off look without calling
        /// SetRenderingMode.
        /// </summary>
        private void OnLCCLoadCompleteHandler()
        {
            AppMgr.Instance.Info.environmentDataEnable = true;
            AppMgr.Instance.Info.acquisitionTrajectory = false;
            AppMgr.Instance.Info.isCollision = LCCCtrlMgr.Instance.SdkSupportCollision;

            fullPath = LCCCtrlMgr.Instance.SavedPath;
            MarkController.Instance.ShowMarkView(false);

            CaptureController.Instance.HideCapture();

            DefaultOpenMark();

            SetRenderingUI(false);
        }

        /// <summary>
        /// Handles a path typed into the field. The PLY check is a case-sensitive suffix test, so
        /// "scan.ply" asks for confirmation while "scan.PLY" goes straight to SetFilePath. Choosing
        /// cancel in the warning passes null as the action and leaves the load undone.
        /// </summary>
        private void OnInputFilePath(string path)
        {
            HideErrorMsg();

            if (path.EndsWith("ply"))
            {
                MessageBoxView.ShowWhetherMessage(
                    ScriptLocalization.COMMON_TIP, 
                    LocalizationManager.GetTranslation("PLY_IMPORT_WARNING"), 
                    LocalizationManager.GetTranslation("COMMON_CONTINUE_TO_IMPORT"), 
                    ScriptLocalization.COMMON_CANCEL, 
                    () => { 
                        LCCCtrlMgr.Instance.SetFilePath(path, ShowErrorMsg); 
                    }, 
                    null);
            }else
            {
                LCCCtrlMgr.Instance.SetFilePath(path, ShowErrorMsg);
            }
        }

        private void OnInputFilePathConfirm()
        {
            // Assigning isOn here fires the help toggle's listener, so the help panel closes
            // through OnHelpClickHandler(false).
            if (m_HelpTgl.isOn)
            {
                m_HelpTgl.isOn = false;
            }

            // An active measure or mark session must be quit first; the load is stored as the
            // follow-up action and runs only when the user confirms quitting (cancel drops it).
            if (MeasureController.Instance.IsMeasuring)
            {
                _quitMeasureAction = OnInputFilePathConfirmHandler;
                MessageBoxController.Instance.ShowMessage(
                    MessageBoxType.Whether, 
                    LocalizationManager.GetTranslation("MEASURE_QUIT"), 
                    LocalizationManager.GetTranslation("MEASURE_QUIT_TIP"), 
                    QuitMeasureHandler, 
                    () => _quitMeasureAction = null);
            }
            else if (MarkController.Instance.isMarking)
            {
                _quitMarkAction = OnInputFilePathConfirmHandler;
                MessageBoxController.Instance.ShowMessage(
                    MessageBoxType.Whether, 
                    LocalizationManager.GetTranslation("MARK_QUIT"), 
                    LocalizationManager.GetTranslation("MARK_QUIT_TIP"), 
                    QuitMarkHandler, 
                    () => _quitMarkAction = null);
            }
            else
            {
                OnInputFilePathConfirmHandler();
            }
        }

        /// <summary>
        /// Reads m_FilePathInputField.text when it runs and again inside the confirm lambda. If the
        /// field changes while the warning is open, the newer text is loaded.
        /// </summary>
        private void OnInputFilePathConfirmHandler()
        {
            HideErrorMsg();
            if (m_FilePathInputField.text.EndsWith("ply"))
            {
                MessageBoxView.ShowWhetherMessage(ScriptLocalization.COMMON_TIP, LocalizationManager.GetTranslation("PLY_IMPORT_WARNING"), LocalizationManager.GetTranslation("COMMON_CONTINUE_TO_IMPORT"), ScriptLocalization.COMMON_CANCEL, () => { LCCCtrlMgr.Instance.SetFilePath(m_FilePathInputField.text, ShowErrorMsg); },
                    null);
            }
            else
            {
                LCCCtrlMgr.Instance.SetFilePath(m_FilePathInputField.text, ShowErrorMsg);
            }
        }

        /// <summary>
        /// Swaps the copy icon to its hover sprite, and OnCopyBtnPointerExit restores the normal
        /// sprite.
        /// </summary>
        private void OnCopyBtnPointerEnter(PointerEventData eventData)
        {
            m_CopyBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "copy_hover");
        }

        private void OnCopyBtnPointerExit(PointerEventData eventData)
        {
            m_CopyBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "copy_normal");
        }

        /// <summary>
        /// Clearing the EventSystem selection drops focus from the clicked button. The clipboard
        /// gets fullPath, which is the stored path and not the field's current text.
        /// </summary>
        private void OnCopyBtnClickHandler()
        {
            EventSystem.current.SetSelectedGameObject(null);
            GUIUtility.systemCopyBuffer = fullPath;
            MessageBoxView.ShowPrompt(LocalizationManager.GetTranslation("COMMON_COPY_SUCCESS"), true);
        }

        /// <summary>
        /// Closes help, settings and the perspective panel before starting the file dialog, so none
        /// of them stay over the loading flow.
        /// </summary>
        private void OnOpenFileBtnClickHandler()
        {
            EventSystem.current.SetSelectedGameObject(null);
            if (m_HelpTgl.isOn)
            {
                m_HelpTgl.isOn = false;
            }
            if (m_SettingsTgl.isOn)
            {
                OnToolBarSettingsPanelActiveHandler(false);
            }
            HidePerspectivePanel();
            OnOpenFileHandler();
        }

        private void OnOpenFileHandler()
        {
            HideErrorMsg();
            // A capture is shown before the file dialog opens, and HideCapture is called when
            // LoadFile returns false or the PLY warning is cancelled.
            CaptureController.Instance.ShowCapture(OpenFileHandler);
        }

        /// <summary>
        /// The selection callback quits any measure or mark session before loading, so the new data
        /// does not start with an old session open. When LoadFile returns false, the capture is
        /// hidden again. ShowErrorMsg receives the dialog's error messages.
        /// </summary>
        private void OpenFileHandler()
        {
            LCCCtrlMgr.Instance.OpenSelectFile((path) => {
                if (path.EndsWith("ply"))
                {
                    // The PLY warning's confirm branch repeats the non-PLY path, and its cancel
                    // branch hides the capture, because no load follows.
                    MessageBoxView.ShowWhetherMessage(ScriptLocalization.COMMON_TIP, LocalizationManager.GetTranslation("PLY_IMPORT_WARNING"), LocalizationManager.GetTranslation("COMMON_CONTINUE_TO_IMPORT"), ScriptLocalization.COMMON_CANCEL, () =>
                    {
                        if (MeasureController.Instance.IsMeasuring)
                        {
                            QuitMeasureHandler();
                        }
                        if (MarkController.Instance.isMarking)
                        {
                            QuitMarkHandler();
                        }
                        if (!ToolBarController.Instance.LoadFile(path))
                        {
                            CaptureController.Instance.HideCapture();
                        }
                    },
                    CaptureController.Instance.HideCapture);
                }
                else
                {
                    if (MeasureController.Instance.IsMeasuring)
                    {
                        QuitMeasureHandler();
                    }
                    if (MarkController.Instance.isMarking)
                    {
                        QuitMarkHandler();
                    }
                    if (!ToolBarController.Instance.LoadFile(path))
                    {
                        CaptureController.Instance.HideCapture();
                    }
                }
            }, ShowErrorMsg);
        }

        /// <summary>
        /// Hides the banner and empties its text. Called before each load attempt and at the end of
        /// ShowErrorMsg's delay.
        /// </summary>
        private void HideErrorMsg()
        {
            m_ErrorMsgGO.SetActive(false);
            m_ErrorMsgTMP.text = string.Empty;
        }

        /// <summary>
        /// A non-empty msg is treated as a localization term and replaced by its translation. An
        /// empty or null msg still shows the banner with no text. The method is async void, so
        /// callers do not wait for the delay, and the banner hides itself after 5 seconds.
        /// </summary>
        private async void ShowErrorMsg(string msg)
        {
            if (!string.IsNullOrEmpty(msg))
            {
                msg = LocalizationManager.GetTranslation(msg);
            }
            m_ErrorMsgGO.SetActive(true);
            m_ErrorMsgTMP.text = msg;
            await Task.Delay(ERROR_MSG_MAX_DURATION);
            // The view may have been destroyed during the delay.
            if (this == null) return;
            HideErrorMsg();
        }

        /// <summary>
        /// Relocate depends on the perspective. SelfMode resets the camera transform, PivotMode
        /// moves the orbit camera to the center point, and Avatar cancels auto-move before putting
        /// the role back at its born point.
        /// </summary>
        private void OnRelocateClickHandler()
        {
            EventSystem.current.SetSelectedGameObject(null);
            if (m_HelpTgl.isOn)
            {
                m_HelpTgl.isOn = false;
            }
            switch (AppMgr.Instance.PerspectiveType)
            {
                case PerspectiveType.SelfMode:
                    AppMgr.Instance.ResetCameraTransform();
                    break;
                case PerspectiveType.PivotMode:
                    AppMgr.Instance.SetOrbitCamera2CenterPoint();
                    break;
                case PerspectiveType.Avatar:
                    RoleController.Instance.CancelAutoMove();
                    RoleController.Instance.ResetToBornPoint();
                    break;
            }
        }

        /// <summary>
        /// Updates the toggle look and then switches the renderer, closing help first like the
        /// other toolbar actions.
        /// </summary>
        private void OnPointcloudClickHandler(bool isPointcloud)
        {            
            EventSystem.current.SetSelectedGameObject(null);
            if (m_HelpTgl.isOn)
            {
                m_HelpTgl.isOn = false;
            }
            SetRenderingUI(isPointcloud);
            LCCCtrlMgr.Instance.SetRenderingMode(isPointcloud);
        }

        /// <summary>
        /// Sets the toggle without notify so that calls from code, such as after a load, do not
        /// re-enter OnPointcloudClickHandler. The sprite is picked from the mode.
        /// </summary>
        private void SetRenderingUI(bool isPointcloud)
        {
            m_PointcloudTgl.SetIsOnWithoutNotify(isPointcloud);
            m_PointcloudTgl.image.sprite = ResMgr.Instance.LoadSprite("main", isPointcloud ? "rendering-switch-point-mode" : "rendering-switch-normal");
        }

        /// <summary>
        /// Shows the measure indicator for Distance or Area and hides it for None. Other measure
        /// types leave it as it is.
        /// </summary>
        private void MeasureTypeChangedHandler(MeasureType measureType)
        {
            switch (measureType)
            {
                case MeasureType.None:
                    m_MeatureCheckedImg.gameObject.SetActive(false);
                    return;
                case MeasureType.Distance:
                case MeasureType.Area:
                    m_MeatureCheckedImg.gameObject.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// Works as a toggle. When idle it starts measuring. When measuring it asks to quit through
        /// TryQuitMeasure and first re-enables Avatar unless marking is active. An open PLY view is
        /// closed first in both cases.
        /// </summary>
        private void OnMeasureClickHandler()
        {
            EventSystem.current.SetSelectedGameObject(null);
            if (m_HelpTgl.isOn)
            {
                m_HelpTgl.isOn = false;
            }
            if (PLYController.Instance.PLYViewEnable)
            {
                PLYController.Instance.ShowPLYView(false);
            }
            if (!MeasureController.Instance.IsMeasuring)
            {
                ShowMeasure();
            }
            else
            {
                if (!MarkController.Instance.isMarking)
                {
                    SetAvatarPerspectiveTypeEnable(true);
                }
                MeasureController.Instance.TryQuitMeasure();
            }
        }

        /// <summary>
        /// Avatar is disabled while measuring. If marking is active, MarkView is brought back on
        /// top so it is not hidden by the measure UI.
        /// </summary>
        private void ShowMeasure()
        {
            SetAvatarPerspectiveTypeEnable(false);
            m_MeatureCheckedImg.gameObject.SetActive(true);
            MeasureController.Instance.ShowMeasure();
            if (MarkController.Instance.isMarking)
            {
                SetTop<MarkView>(LayerType.UI);
            }
        }

        private Action _quitMeasureAction;
        /// <summary>
        /// Avatar is re-enabled only when no mark session still holds it disabled. The follow-up
        /// action stored by OnInputFilePathConfirm runs once after the quit and is then cleared, so
        /// a later quit does not repeat it.
        /// </summary>
        private void QuitMeasureHandler()
        {
            if (!MarkController.Instance.isMarking)
            {
                SetAvatarPerspectiveTypeEnable(true);
            }
            MeasureController.Instance.QuitMeasure();
            _quitMeasureAction?.Invoke();
            _quitMeasureAction = null;
        }

        /// <summary>
        /// Opens the mark view only when the loaded data has at least one mark. A null or empty
        /// list leaves the mark toggle as it is.
        /// </summary>
        private void DefaultOpenMark()
        {
            var marks = MarkController.Instance.markInfo.marks;
            if(marks != null && marks.Count > 0)
            {
                OnMarkToggleValueChangedHandler(true);
            }
        }

        private bool _isMarkOn;
        /// <summary>
        /// Shared by the toggle and by DefaultOpenMark. It closes help and any open PLY view,
        /// stores the requested state and applies it in MarkClickHandler.
        /// </summary>
        private void OnMarkToggleValueChangedHandler(bool isOn)
        {
            EventSystem.current.SetSelectedGameObject(null);
            if (m_HelpTgl.isOn)
            {
                m_HelpTgl.isOn = false;
            }
            if (PLYController.Instance.PLYViewEnable)
            {
                PLYController.Instance.ShowPLYView(false);
            }
            _isMarkOn = isOn;
            MarkClickHandler();
        }

        /// <summary>
        /// When turning on, the toggle is set without notify because DefaultOpenMark calls this
        /// without the toggle having been clicked. When turning off, only the view is closed, since
        /// a click has already switched the toggle off.
        /// </summary>
        private void MarkClickHandler()
        {
            if (_isMarkOn)
            {
                m_MarkTgl.SetIsOnWithoutNotify(true);
            }
            MarkController.Instance.ShowMarkView(_isMarkOn);
        }

        Action _quitMarkAction;
        /// <summary>
        /// Unticks the toggle without notify, closes the mark view, then runs and clears the
        /// follow-up action stored by OnInputFilePathConfirm.
        /// </summary>
        private void QuitMarkHandler()
        {
            m_MarkTgl.SetIsOnWithoutNotify(false);
            MarkController.Instance.ShowMarkView(false);

            _quitMarkAction?.Invoke();
            _quitMarkAction = null;
        }

        /// <summary>
        /// True while the perspective panel is open. HidePerspectivePanel resets it, so every path
        /// that closes the panel keeps the flag in step.
        /// </summary>
        private bool _isPerspectiveOn;
        private void OnCancelPerspectiveBtnClickHandler()
        {
            HidePerspectivePanel();
        }

        /// <summary>
        /// Opens or closes the perspective panel, closing the settings panel first. The selected
        /// image and the panel are shown together.
        /// </summary>
        private void OnPerspectiveBtnClickHandler()
        {
            EventSystem.current.SetSelectedGameObject(null);
            if (m_SettingsTgl.isOn)
            {
                OnToolBarSettingsPanelActiveHandler(false);
            }
            if (_isPerspectiveOn)
            {
                HidePerspectivePanel();
            }
            else
            {
                m_PerspectiveSelectedImg.gameObject.SetActive(true);
                m_PerspectivePanel.gameObject.SetActive(true);
                _isPerspectiveOn = true;
            }
        }

        private void OnSelfModeBtnClickHandler()
        {
            // Writes the mode to AppMgr and closes the panel. The other mode buttons do the same
            // with their own type.
            AppMgr.Instance.PerspectiveType = PerspectiveType.SelfMode;
            HidePerspectivePanel();
        }

        private void OnPivotModeBtnClickHandler()
        {
            AppMgr.Instance.PerspectiveType = PerspectiveType.PivotMode;
            HidePerspectivePanel();
        }

        private void OnAvatarBtnClickHandler()
        {
            AppMgr.Instance.PerspectiveType = PerspectiveType.Avatar;
            HidePerspectivePanel();
        }

        /// <summary>
        /// Enables or disables the whole perspective selector and always closes its panel, so a
        /// disabled selector never stays open.
        /// </summary>
        private void SetPerspectiveTypeEnable(bool enable)
        {
            m_PerspectiveBtn.interactable = enable;
            HidePerspectivePanel();
        }

        /// <summary>
        /// Affects only the Avatar choice. Measuring disables it, and quitting the measure enables
        /// it again unless marking is active.
        /// </summary>
        private void SetAvatarPerspectiveTypeEnable(bool enable)
        {
            m_AvatarBtn.interactable = enable;
            HidePerspectivePanel();
        }

        private void HidePerspectivePanel()
        {
            // activeInHierarchy is false when a parent is inactive, so in that case the panel's
            // own active flag is left as it is. The highlight and _isPerspectiveOn are reset every
            // time.
            if (m_PerspectivePanel.gameObject.activeInHierarchy)
            {
                m_PerspectivePanel.gameObject.SetActive(false);
            }
            m_PerspectiveSelectedImg.gameObject.SetActive(false);
            _isPerspectiveOn = false;
        }

        /// <summary>
        /// Runs once: it applies the current LCCMode to the toolbar and then unsubscribes itself
        /// from the load-complete event.
        /// </summary>
        private void InitializeLCCModeStatus()
        {
            OnLCCModeChangedHandler(AppMgr.Instance.LCCMode);
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler -= InitializeLCCModeStatus;
        }

        private void OnTransitionToggleValueChangedHandler(bool isOn)
        {
            // Closes help, then shows or hides the transition through TransitionController.
            // OnLCCModeChangedHandler also calls this directly when entering Transition mode.
            EventSystem.current.SetSelectedGameObject(null);
            if (m_HelpTgl.isOn)
            {
                m_HelpTgl.isOn = false;
            }
            TransitionController.Instance.ShowTransition(isOn);
        }

        /// <summary>
        /// Toggles the language list from its current visibility in the hierarchy.
        /// </summary>
        private void OnSelectLanguageBtnClickHandler()
        {
            EventSystem.current.SetSelectedGameObject(null);
            if(m_LanguageListRoot.gameObject.activeInHierarchy)
            {
                m_LanguageListRoot.gameObject.SetActive(false);
            }
            else
            {
                m_LanguageListRoot.gameObject.SetActive(true);
            }
        }


        /// <summary>
        /// Tries the switch through the languageKey setter and closes the list whether or not the
        /// switch succeeded. The EN and JP handlers work the same way.
        /// </summary>
        private void OnLanguageCNBtnClickHandler()
        {
            languageKey = "Chinese";
            m_LanguageListRoot.gameObject.SetActive(false);
        }

        private void OnLanguageENBtnClickHandler()
        {
            languageKey = "English";
            m_LanguageListRoot.gameObject.SetActive(false);
        }

        private void OnLanguageJPBtnClickHandler()
        {
            languageKey = "Japanese";
            m_LanguageListRoot.gameObject.SetActive(false);
        }

        private void OnLanguageEmptyBtnClickHandler()
        {
            m_LanguageListRoot.gameObject.SetActive(false);
        }

        /// <summary>
        /// Disables the snapshot button for 0.2 seconds to block repeated captures. Invoke finds
        /// ResetSnapshotBtnInteractable by its name string, so renaming that method would stop the
        /// button from coming back.
        /// </summary>
        private void OnSnapshotBtnClickHandler()
        {
            m_SnapshotBtn.interactable = false;
            CaptureController.Instance.Capture4Local(null);
            Invoke("ResetSnapshotBtnInteractable", 0.2f);
        }

        private void ResetSnapshotBtnInteractable()
        {
            m_SnapshotBtn.interactable = true;
        }

        /// <summary>
        /// Opening settings closes help and the perspective panel. The toggle is set without notify
        /// so that calls from the panel or from other handlers do not call this handler again.
        /// </summary>
        private void OnToolBarSettingsPanelActiveHandler(bool isOn)
        {
            EventSystem.current.SetSelectedGameObject(null);
            if (isOn)
            {
                if(m_HelpTgl.isOn)
                {
                    OnHelpClickHandler(false);
                }
                HidePerspectivePanel();
            }
            m_SettingsTgl.SetIsOnWithoutNotify(isOn);
            m_ToolBarSettingsPanel.gameObject.SetActive(isOn);
        }

        /// <summary>
        /// Opening help closes settings and the perspective panel and shows the help page for the
        /// current perspective. Closing only hides the panel. The toggle is set without notify so
        /// direct calls, such as from OnEnable, keep it in sync without recursion.
        /// </summary>
        private void OnHelpClickHandler(bool isOn)
        {
            EventSystem.current.SetSelectedGameObject(null);
            if(isOn)
            {
                if (m_SettingsTgl.isOn)
                {
                    OnToolBarSettingsPanelActiveHandler(false);
                }
                HidePerspectivePanel();
            }
            m_HelpTgl.SetIsOnWithoutNotify(isOn);
            m_HelpPanel.SetActive(isOn);
            if(isOn)
            {
                RefreshHelpPerspectiveType(AppMgr.Instance.PerspectiveType);
            }
        }

        /// <summary>
        /// Lets the user browse each mode's help page without changing the actual perspective. The
        /// pivot and avatar buttons work the same way.
        /// </summary>
        private void OnSelfModeHelpBtnClickHandler()
        {
            RefreshHelpPerspectiveType(PerspectiveType.SelfMode);
        }

        private void OnPivotModeHelpBtnClickHandler()
        {
            RefreshHelpPerspectiveType(PerspectiveType.PivotMode);
        }

        private void OnAvatarHelpBtnClickHandler()
        {
            RefreshHelpPerspectiveType(PerspectiveType.Avatar);
        }

        /// <summary>
        /// Closes help without firing the toggle's listener. The settings and perspective panels
        /// are left as they are.
        /// </summary>
        private void HelpCancelHandler()
        {
            m_HelpTgl.SetIsOnWithoutNotify(false);
            m_HelpPanel.SetActive(false);
        }
    }
}
