/*
 * Runs measurement mode. It opens and closes the MeasureView, broadcasts measure-type switches,
 * and passes every measure-data query or edit through to LCCCtrlMgr.Instance.LCCAttrs. IsMeasuring
 * is true while a MeasureView is open in the UI layer.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DordaTra.LCC.UI.Controller
{
    using Model = DordaTra.LCC.Model;

    public class MeasureController : SingletonMono<MeasureController>
    {
        public bool IsMeasuring
        {
            get
            {
                return SingletonMono<UIMgr>.Instance.GetView<View.MeasureView>(App.LayerType.UI) != null;
            }
        }

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// This is a public delegate field, not an event, so assigning it with = replaces every
        /// existing subscriber.
        /// </summary>
        public System.Action<App.MeasureType> OnMeasureTypeChangedHandler;

        /// <summary>
        /// Raises the change to any listeners and stores nothing here.
        /// </summary>
        public void SwitchMeasureType(App.MeasureType measureType)
        {
            OnMeasureTypeChangedHandler?.Invoke(measureType);
        }

        public void QuitMeasure()
        {       
            View.MeasureView.Close<View.MeasureView>(App.LayerType.UI);
        }

        /// <summary>
        /// The crosspointer is hidden before the view opens.
        /// </summary>
        public void ShowMeasure()
        {
            SingletonMono<CrosspointerController>.Instance.HideCrosspointer();
            View.MeasureView.OpenView();
        }

       

        /// <summary>
        /// Quits at once only when a MeasureView is open and nothing has been drawn yet
        /// (IsBeforeDraw). In every other case, including when no view is open, it shows a
        /// confirmation box and quits only through its OK action.
        /// </summary>
        public void TryQuitMeasure()
        {
            var measureView = SingletonMono<UIMgr>.Instance.GetView<View.MeasureView>(App.LayerType.UI);
            if (measureView != null && measureView.IsBeforeDraw)
            {
                QuitMeasure();
            }
            else
            {
                SingletonMono<MessageBoxController>.Instance.ShowMessage(App.MessageBoxType.Whether, I2.Loc.LocalizationManager.GetTranslation("MEASURE_QUIT", true, 0, true, false, null, null, true), I2.Loc.LocalizationManager.GetTranslation("MEASURE_QUIT_TIP", true, 0, true, false, null, null, true), QuitMeasure);
            }
        }

        /// <summary>
        /// The methods below keep no state; they hand the group index, data or type straight to
        /// LCCAttrs and return its result.
        /// </summary>
        public Model.MeasureData GetMeasureDataByGroupIndex(int groupIndex)
        {
            return LCCCtrlMgr.Instance.LCCAttrs.GetMeasureDataByGroupIndex(groupIndex);
        }

        public void AddOrReplaceMeasureData(Model.MeasureData target, bool forceAdd = false)
        {
            LCCCtrlMgr.Instance.LCCAttrs.AddOrReplaceMeasureData(target, forceAdd);
        }

        public void RemoveMeasureDataByGroupIndex(int groupIndex)
        {
            LCCCtrlMgr.Instance.LCCAttrs.RemoveMeasureDataByGroupIndex(groupIndex);
        }

        public List<Model.MeasureData> GetAllMeasureData()
        {
            return LCCCtrlMgr.Instance.LCCAttrs.GetAllMeasureData();
        }

        public System.Collections.Generic.List<Model.MeasureData> GetMeasureDataByType(App.MeasureType measureType)
        {
            return LCCCtrlMgr.Instance.LCCAttrs.GetMeasureDataByType(measureType);
        }

        public int GetCurrentGroupIndex()
        {
            return LCCCtrlMgr.Instance.LCCAttrs.GetCurrentGroupIndex();
        }
    }
}
