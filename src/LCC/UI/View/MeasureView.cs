/*
 * Drives the measuring panel. Two buttons pick distance or area mode, and the MeasureType setter
 * is the one place where a mode is applied: it highlights the chosen button, turns scene
 * raycasting and UI scrolling on or off, restarts a per-frame mouse coroutine, shows the
 * crosspointer and asks MeasurerMgr to close the current drawing and ready a new one. MeasurerMgr
 * reports back through events that hide or reshow the crosspointer and open the saved-measurement
 * description panel, and it disables this view's Hover while a point is dragged. Start wires all
 * of this and takes the distance-button path; OnClose and OnDestroy undo it, OnClose by switching
 * to None.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DordaTra.LCC.App;
using DordaTra.LCC.Model;
using DordaTra.LCC.UI.Controller;
using Hover = UnityEngine.UI.Hover;

namespace DordaTra.LCC.UI.View
{
    public class MeasureView : BaseView
    {
        public const string PATH = "ui/measure/measure_view";

        public static MeasureView OpenView()
        {
            return Open<MeasureView>(PATH, LayerType.UI);
        }

        public override string uiPath => PATH;

        [SerializeField] Hover m_Hover;

        [SerializeField] GameObject m_TipGO;

        [SerializeField] GameObject m_MeasureGO;

        [SerializeField] Button m_MeasureDistanceBtn;

        [SerializeField] Image m_MeasureDistanceBgImg;

        [SerializeField] Button m_MeasureAreaBtn;

        [SerializeField] Image m_MeasureAreaBgImg;

        [SerializeField] Button m_EmptyBtn;

        [SerializeField] MeasurerMgr m_MeasurerMgr;

        [SerializeField] Toggle m_HideArchivingTgl;

        [SerializeField] RectTransform m_ArchivingRoot;

        [SerializeField] Button m_ArchivingBackBtn;

        [SerializeField] TextMeshProUGUI m_DescriptionTMP;
        
        private MeasureType _measureType;
        public MeasureType MeasureType
        {
            get { return _measureType; }
            set
            {
                // Setting the same mode again does nothing, so repeated clicks cannot finish the
                // drawing in progress. The exception is None, which still re-notifies
                // MeasureController so a close always reaches the controller.
                if (value == _measureType)
                {
                    if (value == MeasureType.None)
                        MeasureController.Instance.SwitchMeasureType(_measureType);
                    return;
                }

                Debugger.Log($"MeasureType:{_measureType} ---> {value}");
                _measureType = value;
                // This must be assigned before the ReadyDraw calls below, because
                // MeasurerMgr.ReadyDraw copies its own MeasureType into the new item; the reverse
                // order would create the item with the old mode.
                m_MeasurerMgr.MeasureType = _measureType;
                switch (_measureType)
                {
                    case MeasureType.None:
                        m_MeasureDistanceBgImg.gameObject.SetActive(false);
                        m_MeasureAreaBgImg.gameObject.SetActive(false);

                        LCCCtrlMgr.Instance.Raycastable = false;
                        AppMgr.Instance.ScrollOnUI = false;
                        // The coroutine was started by name, and a name-started coroutine can only
                        // be stopped by the same name; the loop also exits by itself once the type
                        // is None.
                        StopCoroutine(nameof(MouseListenerCoroutine));

                        HideCrosspointer();
                        break;
                    case MeasureType.Distance:
                        m_MeasureDistanceBgImg.gameObject.SetActive(true);
                        m_MeasureAreaBgImg.gameObject.SetActive(false);

                        LCCCtrlMgr.Instance.Raycastable = true;
                        AppMgr.Instance.ScrollOnUI = true;

                        // Stopping first keeps exactly one listener running when switching
                        // straight from Area to Distance.
                        StopCoroutine(nameof(MouseListenerCoroutine));
                        
                        //开启延迟线程前，等待多0.5秒后，自动开始有十字显示
                        StartCoroutine(nameof(MouseListenerCoroutine));
                        ShowCrosspointerDelay(true, 0.5f);
                        // FinishDraw closes any half-drawn item under the previous mode, then
                        // ReadyDraw opens a fresh item that carries the new mode.
                        m_MeasurerMgr.FinishDraw();
                        m_MeasurerMgr.ReadyDraw();
                        
                        break;
                    case MeasureType.Area:
                        m_MeasureDistanceBgImg.gameObject.SetActive(false);
                        m_MeasureAreaBgImg.gameObject.SetActive(true);

                        LCCCtrlMgr.Instance.Raycastable = true;
                        AppMgr.Instance.ScrollOnUI = true;

                        // Same restart as in Distance, so only one listener survives a switch from
                        // Distance to Area.
                        StopCoroutine(nameof(MouseListenerCoroutine));

                        //开启延迟线程前，等待多0.5秒后，自动开始有十字显示
                        StartCoroutine(nameof(MouseListenerCoroutine));
                        ShowCrosspointerDelay(true, 0.5f);
                        
                        m_MeasurerMgr.FinishDraw();
                        m_MeasurerMgr.ReadyDraw();
                        break;
                }

                MeasureController.Instance.SwitchMeasureType(_measureType);
            }
        }
        
        /// <summary>
        /// True when nothing has been drawn yet. In None mode, and for any value not listed here,
        /// it reports true without asking MeasurerMgr.
        /// </summary>
        public bool IsBeforeDraw
        {
            get
            {
                switch (_measureType)
                {
                    case MeasureType.None:
                        return true;
                    case MeasureType.Distance:
                    case MeasureType.Area:
                        return m_MeasurerMgr.IsBeforeDraw;
                }

                return true;
            }
        }
        
        private void Start()
        {
            m_TipGO.SetActive(false);

            HideCrosspointer();

            // Start pairs each listener added here with a removal in OnDestroy.
            m_MeasureDistanceBtn.onClick.AddListener(OnMeasureDistanceBtnClickHandler);
            m_MeasureAreaBtn.onClick.AddListener(OnMeasureAreaBtnClickHandler);
            m_EmptyBtn.onClick.AddListener(OnEmptyBtnClickHandler);

            m_Hover.onPointerEnter.AddListener(OnPointEnterHandler);
            m_Hover.onPointerExit.AddListener(OnPointExitHandler);
            
            // MeasurerMgr needs this back-reference to call SetHoverEnable while a point is being
            // dragged.
            m_MeasurerMgr.MeasureView = this;
            m_MeasurerMgr.DrawStartHandler  += DrawStartHandler;
            m_MeasurerMgr.PointSelectedHandler  += PointSelectedHandler;
            m_MeasurerMgr.GeometryItemOperationHandler  += GeometryItemOperationHandler;
            m_MeasurerMgr.ArchivingSelectedHandler += ArchivingSelectedHandler;

            m_HideArchivingTgl.onValueChanged.AddListener(OnHideArchivingToggleValueChangedHandler);
            // Setting this to true makes MeasurerMgr build the saved items before the first live
            // item is readied below.
            m_MeasurerMgr.ArchivingEnable = true;
            m_ArchivingBackBtn.onClick.AddListener(OnArchivingBackBtnClickHandler);
            
            // Going through the click handler gives the same setup as pressing the distance
            // button, including showing the tip the first time.
            OnMeasureDistanceBtnClickHandler();

            // Turned off while this view exists and turned back on in OnDestroy.
            LCCCtrlMgr.Instance.CollisionMeshPriority = false;
        }
        
        private void OnDestroy()
        {
            m_MeasureDistanceBtn.onClick.RemoveListener(OnMeasureDistanceBtnClickHandler);
            m_MeasureAreaBtn.onClick.RemoveListener(OnMeasureAreaBtnClickHandler);
            m_EmptyBtn.onClick.RemoveListener(OnEmptyBtnClickHandler);
            
            m_Hover.onPointerEnter.RemoveListener(OnPointEnterHandler);
            m_Hover.onPointerExit.RemoveListener(OnPointExitHandler);
            
            m_MeasurerMgr.DrawStartHandler  -= DrawStartHandler;
            m_MeasurerMgr.PointSelectedHandler  -= PointSelectedHandler;
            m_MeasurerMgr.GeometryItemOperationHandler  -= GeometryItemOperationHandler;
            m_MeasurerMgr.ArchivingSelectedHandler -= ArchivingSelectedHandler;
            
            m_HideArchivingTgl.onValueChanged.RemoveListener(OnHideArchivingToggleValueChangedHandler);
            m_ArchivingBackBtn.onClick.RemoveListener(OnArchivingBackBtnClickHandler);

            LCCCtrlMgr.Instance.CollisionMeshPriority = true;
        }

        private void Update()
        {
            // Holding the left button dismisses the first-use tip.
            if (Input.GetMouseButton(0))
            {
                HideTip();
            }

            // Escape closes the description panel, but only once a saved measurement has opened
            // it.
            if (_archivingShowed && Input.GetKeyUp(KeyCode.Escape))
            {
                OnArchivingBackBtnClickHandler();
            }
        }
        
        private void OnHideArchivingToggleValueChangedHandler(bool isOn)
        {
            // The toggle reads as "hide", so on means archived items are removed and off rebuilds
            // them.
            m_MeasurerMgr.ArchivingEnable = !isOn;
        }
        
        private void DrawStartHandler(int groupIndex)
        {
        }

        private void PointSelectedHandler(int index, Vector3 point)
        {
            Debugger.Log($"第{index}个点,位置：{point}");
        }

        private void GeometryItemOperationHandler(bool status)
        {
            // True hides the crosspointer while an item reports an operation; false brings it back
            // after the usual half-second delay.
            if (status)
            {
                HideCrosspointer();
            }
            else
            {
                ShowCrosspointerDelay(true,0.5f);
            }
        }

        private bool _archivingShowed = false;
        
        private void ArchivingSelectedHandler(int groupIndex, int index)
        {
            // An unknown group returns null, and then the panel stays closed.
            var data = MeasureController.Instance.GetMeasureDataByGroupIndex(groupIndex);
            if (data != null)
            {
                _archivingShowed = true;

                if (data.GetMeasureType() == MeasureType.Distance)
                {
                    var description = data.GetDescription(index);
                    // Distance records can carry a text per segment; an empty segment text falls
                    // back to the group's description. Area records always show the group's
                    // description.
                    if (string.IsNullOrEmpty(description.content))
                        m_DescriptionTMP.text = data.description;
                    else
                        m_DescriptionTMP.text = description.content;
                }
                else
                {
                    m_DescriptionTMP.text = data.description;
                }

                m_ArchivingRoot.gameObject.SetActive(true);
            }
        }


        public override void OnClose()
        {
            // Routes through the setter, which switches off raycasting, scrolling, the mouse
            // listener and the crosspointer, and notifies MeasureController even when the mode is
            // already None.
            MeasureType = MeasureType.None;
        }

        /// <summary>
        /// 延迟显示十字
        /// </summary>
        private void ShowCrosspointerDelay(bool showCross, float delay = 0.5f)
        {
            // The delay is passed through, and the third argument is always false from this view.
            CrosspointerController.Instance.ShowCrosspointer(showCross, delay, false);
        }

        private void HideCrosspointer()
        {
            CrosspointerController.Instance.HideCrosspointer();
        }

        #region 鼠标监控

        private float _pressDownTime;
        /// <summary>
        /// Runs once per frame while a mode is active. When MeasurerMgr is not operating, a short
        /// right click (press and release under 0.5 s) finishes the current item and readies a new
        /// one. Example: down at 10.0 s and up at 10.3 s gives 0.3 &lt; 0.5, so a new item starts;
        /// a press held for 0.8 s is ignored. Note that IsOperating is true when every item
        /// operates, including when there are no items, and then right clicks do nothing.
        /// </summary>
        private IEnumerator MouseListenerCoroutine()
        {
            while (true)
            {
                if (_measureType == MeasureType.None)
                    yield break;
                
                if (m_MeasurerMgr.IsOperating == false)
                {
                    if (Input.GetMouseButtonDown(1))
                    {
                        _pressDownTime = Time.time;
                    }

                    if (Input.GetMouseButtonUp(1))
                    {
                        if (Time.time - _pressDownTime < 0.5f)
                        {
                            m_MeasurerMgr.FinishDraw();
                            m_MeasurerMgr.ReadyDraw();
                        }
                    }
                }

                yield return null;
            }
        }

        /// <summary>
        /// Called by MeasurerMgr around point dragging, so pointer enter and exit stop toggling the
        /// crosspointer during a drag.
        /// </summary>
        public void SetHoverEnable(bool enable)
        {
            m_Hover.enabled = enable;
        }

        #endregion

        #region tip

        /// <summary>
        /// Once set, this stays true, so the tip appears at most once per view instance; HideTip
        /// does not clear it.
        /// </summary>
        private bool _tipShowed = false;
        private void ShowTip()
        {
            m_TipGO.SetActive(true);
            _tipShowed = true;
        }

        private void HideTip()
        {
            if (m_TipGO.activeInHierarchy)
            {
                m_TipGO.SetActive(false);
            }
        }

        #endregion

        #region 丈量操作

        private void SwitchDistanceMeasureType()
        {
            MeasureType = MeasureType.Distance;
            if (_tipShowed == false)
                ShowTip();
        }

        private void SwitchAreaMeasureType()
        {
            MeasureType = MeasureType.Area;
            if (_tipShowed == false)
                ShowTip();
        }

        /// <summary>
        /// 删除所有画好的测量线和测量面
        /// </summary>
        private void InternalQuitMeasure()
        {
            // QuitDraw destroys every item, archived ones included, before the mode drops to None.
            m_MeasurerMgr.QuitDraw();
            
            MeasureType = MeasureType.None;
        }

        #endregion

        #region btn、hover
        
        private void OnPointEnterHandler(PointerEventData eventData)
        {
            if (MeasureType == MeasureType.None)
                return;
            
            // Unlike the button paths, this shows the crosspointer with no delay when the pointer
            // enters the hover area.
            CrosspointerController.Instance.ShowCrosspointer(true, 0f, false);
        }

        private void OnPointExitHandler(PointerEventData eventData)
        {
            if (MeasureType == MeasureType.None)
                return;
            
            CrosspointerController.Instance.HideCrosspointer();
        }
        
        //丈量距离点击，如果是其他工具，则切换为丈量距离
        private void OnMeasureDistanceBtnClickHandler()
        {
            // Clicking the already-active tool is a no-op, so the current drawing is not finished.
            switch (MeasureType)
            {
                case MeasureType.None:
                    SwitchDistanceMeasureType();
                    break;
                case MeasureType.Area:
                    SwitchDistanceMeasureType();
                    break;
                case MeasureType.Distance:
                    break;
            }
        }
        //丈量面积点击，如果是其他工具，则切换为丈量面积
        private void OnMeasureAreaBtnClickHandler()
        {
            switch (MeasureType)
            {
                case MeasureType.None:
                    SwitchAreaMeasureType();
                    break;
                case MeasureType.Distance:
                    SwitchAreaMeasureType();
                    break;
                case MeasureType.Area:
                    break;
            }
        }

        private void OnEmptyBtnClickHandler()
        {
            // With no mode active, the empty area closes the view; during measuring, it only
            // brings the crosspointer back after a delay.
            switch (MeasureType)
            {
                case MeasureType.None:
                    Close();
                    break;
                case MeasureType.Distance:
                case MeasureType.Area:
                    ShowCrosspointerDelay(true,0.5f);
                    break;
            }
        }

        private void OnArchivingBackBtnClickHandler()
        {
            // Hides the panel and clears its text so stale text is not shown next time;
            // _archivingShowed is left as it is.
            m_DescriptionTMP.text = string.Empty;
            m_ArchivingRoot.gameObject.SetActive(false);
        }
        #endregion
    }
}
