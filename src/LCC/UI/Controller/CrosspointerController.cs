/*
 * Opens, hides and animates the single crosspointer overlay on the UI layer, creating the view on
 * demand and skipping a show when the mouse is over UI.
 */
using UnityEngine;
using UnityEngine.UI;
using DordaTra.Common.Utils;
using DordaTra.LCC.App;
using DordaTra.LCC.Model;
using DordaTra.LCC.Res;
using DordaTra.LCC.UI.View;

namespace DordaTra.LCC.UI.Controller
{
    public class CrosspointerController : SingletonMono<CrosspointerController>
    {
        private void Awake()
        {
            Instance = this;
        }

        public void ShowCrosspointer(bool showCross, float delay = 0.5f, bool showOnUI = false)
        {
            // With showOnUI false, a request to show the cross while the mouse is over a UI
            // element is dropped; requests that hide the cross always pass.
            if (showCross && !showOnUI && UIUtil.IsPointerOverUIObject(Input.mousePosition))
            {
                return;
            }

            CrosspointerView.OpenView().ShowCrosspointer(showCross, delay);
        }

        public void HideCrosspointer()
        {
            var crosspointerView = CrosspointerView.Get<CrosspointerView>(LayerType.UI);
            // Only an already opened view is hidden; nothing is created just to hide it.
            if (crosspointerView != null)
            {
                crosspointerView.HideCrosspointer();
                crosspointerView.Hide();
            }
        }

        public void CrosspointerToggleAnim()
        {
            var crosspointerView = CrosspointerView.Get<CrosspointerView>(LayerType.UI);
            // The toggle animation opens the view first if it is not open yet.
            if (crosspointerView == null)
            {
                crosspointerView = CrosspointerView.OpenView();
            }
            crosspointerView.CrosspointerToggleAnim();
        }
    }
}
