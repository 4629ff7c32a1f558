/*
 * Implements a custom window title bar. Dragging the bar moves the window, and the buttons
 * minimize, switch between maximized and default size, and ask to quit. _isMaximized tracks the
 * maximized state. Each maximize, restore and drag is followed by LCCCtrlMgr.UpdateFov. Start adds
 * the drag entries to the EventTrigger and the button listeners.
 */
using DordaTra.LCC.App;
using DordaTra.LCC.UI.Controller;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace DordaTra.LCC.UI.View
{
    public class TitleBarView : BaseView
    {
        ///////
        // Static Logic & Data
        //

        public const string PATH = "ui/title_bar/title_bar_view";

        public static TitleBarView OpenView() => Open<TitleBarView>(PATH, App.LayerType.UI);

        ///
        // Instance Logic & Data
        //
        
        public override string uiPath => PATH;

        [SerializeField] private GameObject m_BtnRoot;
        [SerializeField] private EventTrigger m_DragBar;

        [SerializeField] private Button m_MinimizeBtn;

        [SerializeField] private Button m_MaximizeBtn;

        [SerializeField] private Button m_ExitBtn;

        /// <summary>
        /// True after this view maximizes the window; starts false and is cleared on restore or
        /// when a drag begins.
        /// </summary>
        private bool _isMaximized;

        protected override void Awake()
        {
            base.Awake();
        }

        private void Start()
        {
            var entryDrag = new EventTrigger.Entry()
            {
                eventID = EventTriggerType.Drag
            };

            entryDrag.callback.AddListener((data) =>
            {
                // Each drag event moves the window and then updates the field of view.
                ApplicationWindowCustomizeMgr.DragWindow();
                LCCCtrlMgr.Instance.UpdateFov();
            });

            m_DragBar.triggers.Add(entryDrag);

            var entryDragBegin = new EventTrigger.Entry()
            {
                eventID = EventTriggerType.BeginDrag
            };

            entryDragBegin.callback.AddListener((data) =>
            {
                // Dragging a maximized window first restores the default size, passing the mouse x
                // rounded to an int, and clears the flag. The following drag events then move the
                // restored window.
                if (_isMaximized)
                {
                    _isMaximized = false;
                    ApplicationWindowCustomizeMgr.SetDragDefaultWindow(Mathf.RoundToInt(Input.mousePosition.x));
                    LCCCtrlMgr.Instance.UpdateFov();
                }
            });

            m_DragBar.triggers.Add(entryDragBegin);

            m_MinimizeBtn.onClick.AddListener(() =>
            {
                ApplicationWindowCustomizeMgr.SetWindowMinimized();
                // Clearing the selection keeps the button from staying in its selected state after
                // the click.
                EventSystem.current.SetSelectedGameObject(null);
            });

            m_MaximizeBtn.onClick.AddListener(() =>
            {
                if (!_isMaximized)
                {
                    ApplicationWindowCustomizeMgr.SetWindowMaximized();
                    LCCCtrlMgr.Instance.UpdateFov();
                    _isMaximized = true;
                }
                else
                {
                    // 窗口化
                    ApplicationWindowCustomizeMgr.SetDefaultWindow();
                    LCCCtrlMgr.Instance.UpdateFov();
                    _isMaximized = false;
                }

                EventSystem.current.SetSelectedGameObject(null);
            });

            m_ExitBtn.onClick.AddListener(() =>
            {
                // Quitting goes through TitleBarController.TryQuitApp, with Application.Quit as
                // the callback it is given.
                TitleBarController.Instance.TryQuitApp(Application.Quit);
            });
        }
	}
}
