/*
 * Keeps the PLY view in step with scene loading. Each time a load completes, it closes any open
 * PLYView and reopens it with its editor shown if LCCCtrlMgr reports IsPLY. ShowPLYView switches
 * only the editor and the PLYViewEnable flag, while ClosePLYView closes the view itself.
 */
using UnityEngine;
using DordaTra.LCC.App;
using DordaTra.LCC.UI.View;

namespace DordaTra.LCC.UI.Controller
{
    public class PLYController : SingletonMono<PLYController>
    {
        public bool PLYViewEnable { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler += OnLCCLoadCompleteHandler;
        }

        private void OnDestroy()
        {
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler -= OnLCCLoadCompleteHandler;
        }

        private void OnLCCLoadCompleteHandler()
        {
            // Closing first stops a view from the previous load from staying open in a scene that
            // is not PLY.
            ClosePLYView();
            if (LCCCtrlMgr.Instance.IsPLY)
            {
                ShowPLYView(true);
            }
        }

        public void ShowPLYView(bool show)
        {
            if (show)
            {
                var view = PLYView.OpenView();
                PLYViewEnable = true;
                view.ShowEditor(true);
            }
            else
            {
                PLYViewEnable = false;
                // Hiding never opens a view: if none is open, only the flag changes.
                PLYView view = BaseView.Get<PLYView>(LayerType.UI);
                view?.ShowEditor(false);
            }
        }

        public void ClosePLYView()
        {
            PLYViewEnable = false;
            BaseView.Close<PLYView>(LayerType.UI);
        }
    }
}
