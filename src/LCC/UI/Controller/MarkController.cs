/*
 * Gives access to the annotation data stored on LCCCtrlMgr's LCCAttrs and opens or closes the
 * MarkView. isMarking is true while a MarkView is open in the UI layer.
 */
using UnityEngine;

namespace DordaTra.LCC.UI.Controller
{
    using Model = DordaTra.LCC.Model;

    public class MarkController : SingletonMono<MarkController>
    {
        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Creates an empty MarkInfo on the first read if LCCAttrs has none, so callers get the
        /// stored instance rather than null.
        /// </summary>
        public Model.MarkInfo markInfo
        {
            get
            {
                if (LCCCtrlMgr.Instance.LCCAttrs.annotation == null)
                {
                    LCCCtrlMgr.Instance.LCCAttrs.annotation = new Model.MarkInfo();
                }
                return LCCCtrlMgr.Instance.LCCAttrs.annotation;
            }
        }

        public bool isMarking
        {
            get
            {
                return SingletonMono<UIMgr>.Instance.GetView<UI.View.MarkView>(App.LayerType.UI) != null;
            }
        }

        /// <summary>
        /// Passing true opens the view and switches it to view mode; passing false closes any
        /// MarkView in the UI layer.
        /// </summary>
        public void ShowMarkView(bool show)
        {
            if (show)
            {
                UI.View.MarkView.OpenView().ShowViewMode(true);
            }
            else
            {
                UI.View.MarkView.Close<UI.View.MarkView>(App.LayerType.UI);
               
            }
        }
       
    }
}
