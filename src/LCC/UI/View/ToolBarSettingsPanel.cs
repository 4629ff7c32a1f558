/*
 * Keeps a toolbar settings panel in step with the app settings held in AppMgr.Instance.Info. Each
 * time the panel is enabled it copies those values into its toggles, sliders and unit and graphics
 * buttons through the no-notify setters, so the sync itself fires no handlers. Start, which runs
 * once, binds each control either straight to a ToolBarController.Instance setter or to a local
 * handler that checks data first. Button choices have no on/off state of their own, so their
 * handlers write through the controller and then repaint the highlight from whatever Info holds
 * afterwards.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using Dordatra.Log;
using I2.Loc;
using DordaTra.LCC.App;
using DordaTra.LCC.Res;
using DordaTra.LCC.UI.Controller;

namespace DordaTra.LCC.UI.View
{
    /// <summary>
    /// Control references are assigned in the Unity inspector and are used without null checks.
    /// </summary>
    public class ToolBarSettingsPanel : MonoBehaviour
    {
        /// <summary>
        /// Raised with false only when the panel closes itself through m_EmptyBtn. Nothing in this
        /// class raises it with true.
        /// </summary>
        public event Action<bool> ToolBarSettingsPanelActiveHandler;

        [SerializeField] private Toggle m_EnvironmentDataTgl;
        [SerializeField] private Toggle m_DetailsTgl;
        [SerializeField] private Toggle m_CollisionTgl;
        [SerializeField] private Toggle m_GridPlaneTgl;
        [SerializeField] private Toggle m_AcquisitionTrajectoryTgl;
        [SerializeField] private Toggle m_ProMeasureDataTgl;
        [SerializeField] private Slider m_MoveSpeedSlider;
        [SerializeField] private Slider m_TranslationSpeedSlider;
        [SerializeField] private Slider m_HeightSlider;
        /// <summary>
        /// Shown again on each enable and hidden when clicked, when it also closes the panel.
        /// </summary>
        [SerializeField] private Button m_EmptyBtn;
        [SerializeField] private Toggle m_PerformanceTgl;
        /// <summary>
        /// Performance, BalanceLow, Balance, BalanceHigh and Ultra act as one choice. OnEnable
        /// turns on only the toggle that matches the stored quality.
        /// </summary>
        [SerializeField] private Toggle m_BalanceLowTgl;
        [SerializeField] private Toggle m_BalanceTgl;
        [SerializeField] private Toggle m_BalanceHighTgl;
        [SerializeField] private Toggle m_UltraTgl;
        [SerializeField] private Button m_MetricBtn;
        [SerializeField] private Button m_ImperialBtn;
        /// <summary>
        /// Only one of m_MetricRoot and m_ImperialRoot is active at a time, so only the sub-unit
        /// buttons of the current system can be clicked.
        /// </summary>
        [SerializeField] private RectTransform m_MetricRoot;
        [SerializeField] private Button m_MeterBtn;
        [SerializeField] private Button m_CentimeterBtn;
        [SerializeField] private RectTransform m_ImperialRoot;
        [SerializeField] private Button m_FeetBtn;
        [SerializeField] private Button m_InchBtn;
        [SerializeField] private RectTransform m_AdvancedSettingsRoot;
        /// <summary>
        /// Only y is read: OnEnable sets the panel height from it and keeps the panel's current
        /// width.
        /// </summary>
        [SerializeField] private Vector2 m_ToolbarSettingsPanelSize;
        [SerializeField] private Button m_D3D11Btn;
        [SerializeField] private Button m_D3D12Btn;
        [SerializeField] private Toggle m_CrackArtifactRepairTgl;

        /// <summary>
        /// Runs on every activation, so settings changed elsewhere while the panel was hidden show
        /// up when it reopens. The WithoutNotify setters stop the listeners added in Start from
        /// writing the same values back, or from opening the missing-data message boxes.
        /// </summary>
        private void OnEnable()
        {
            var appSetting = AppMgr.Instance.Info;
            m_EnvironmentDataTgl.SetIsOnWithoutNotify(appSetting.environmentDataEnable);
            m_DetailsTgl.SetIsOnWithoutNotify(appSetting.isDetailsRendering);
            // Shown on only when the setting is on and collision data exists. For example,
            // isCollision true with HasCollision false shows the toggle off.
            m_CollisionTgl.SetIsOnWithoutNotify(appSetting.isCollision && LCCCtrlMgr.Instance.HasCollision);
            m_GridPlaneTgl.SetIsOnWithoutNotify(appSetting.showGridPlane);
            m_AcquisitionTrajectoryTgl.SetIsOnWithoutNotify(appSetting.acquisitionTrajectory);
            m_ProMeasureDataTgl.SetIsOnWithoutNotify(appSetting.proMeasureData);
            m_MoveSpeedSlider.SetValueWithoutNotify(appSetting.movingSpeed);
            m_HeightSlider.SetValueWithoutNotify(appSetting.height);
            m_TranslationSpeedSlider.SetValueWithoutNotify(appSetting.translationSpeed);
            // Unlike the other values, this state is read from ToolBarController and not from
            // Info.
            m_CrackArtifactRepairTgl.SetIsOnWithoutNotify(ToolBarController.Instance.CrackArtifactRepair);
            // The stored int is cast to the enum. A value that matches no case leaves all five
            // quality toggles as they were.
            switch ((RenderQualityType)appSetting.renderQuality)
            {
                case RenderQualityType.Performance:
                    m_PerformanceTgl.SetIsOnWithoutNotify(true);
                    m_BalanceLowTgl.SetIsOnWithoutNotify(false);
                    m_BalanceTgl.SetIsOnWithoutNotify(false);
                    m_BalanceHighTgl.SetIsOnWithoutNotify(false);
                    m_UltraTgl.SetIsOnWithoutNotify(false);
                    break;
                case RenderQualityType.BalanceLow:
                    m_PerformanceTgl.SetIsOnWithoutNotify(false);
                    m_BalanceLowTgl.SetIsOnWithoutNotify(true);
                    m_BalanceTgl.SetIsOnWithoutNotify(false);
                    m_BalanceHighTgl.SetIsOnWithoutNotify(false);
                    m_UltraTgl.SetIsOnWithoutNotify(false);
                    break;
                case RenderQualityType.Balance:
                    m_PerformanceTgl.SetIsOnWithoutNotify(false);
                    m_BalanceLowTgl.SetIsOnWithoutNotify(false);
                    m_BalanceTgl.SetIsOnWithoutNotify(true);
                    m_BalanceHighTgl.SetIsOnWithoutNotify(false);
                    m_UltraTgl.SetIsOnWithoutNotify(false);
                    break;
                case RenderQualityType.BalanceHigh:
                    m_PerformanceTgl.SetIsOnWithoutNotify(false);
                    m_BalanceLowTgl.SetIsOnWithoutNotify(false);
                    m_BalanceTgl.SetIsOnWithoutNotify(false);
                    m_BalanceHighTgl.SetIsOnWithoutNotify(true);
                    m_UltraTgl.SetIsOnWithoutNotify(false);
                    break;
                case RenderQualityType.Ultra:
                    m_PerformanceTgl.SetIsOnWithoutNotify(false);
                    m_BalanceLowTgl.SetIsOnWithoutNotify(false);
                    m_BalanceTgl.SetIsOnWithoutNotify(false);
                    m_BalanceHighTgl.SetIsOnWithoutNotify(false);
                    m_UltraTgl.SetIsOnWithoutNotify(true);
                    break;
            }
            // Reactivated here because OnEmptyBtnClickHandler hides it when the panel closes.
            m_EmptyBtn.gameObject.SetActive(true);
            this.UpdateMeasurementStatus();
            m_AdvancedSettingsRoot.gameObject.SetActive(true);
            // Only sizeDelta.y is replaced, and the panel's current width is left as it is.
            var panelRect = transform as RectTransform;
            var sizeDelta = panelRect.sizeDelta;
            sizeDelta.y = m_ToolbarSettingsPanelSize.y;
            panelRect.sizeDelta = sizeDelta;
            this.UpdateGraphicApiStatus();
        }

        /// <summary>
        /// Runs once, after the first OnEnable. So the first sync happens before any listener
        /// exists, and later syncs rely on the no-notify setters.
        /// </summary>
        private void Start()
        {
            // Method groups bind to the ToolBarController instance that exists when Start runs.
            m_EnvironmentDataTgl.onValueChanged.AddListener(ToolBarController.Instance.SetEnvironmentData);
            m_DetailsTgl.onValueChanged.AddListener(ToolBarController.Instance.SetDetailsRendering);
            // Collision and trajectory go through local handlers, which refuse to turn on when the
            // needed data is absent.
            m_CollisionTgl.onValueChanged.AddListener(SetCollisionHandler);
            m_GridPlaneTgl.onValueChanged.AddListener(ToolBarController.Instance.SetGridPlane);
            m_AcquisitionTrajectoryTgl.onValueChanged.AddListener(SetAcquisitionTrajectoryHandler);
            // Pro measure data and crack repair pass through thin local wrappers that forward the
            // value unchanged.
            m_ProMeasureDataTgl.onValueChanged.AddListener(this.SetProMeasureData);
            m_MoveSpeedSlider.onValueChanged.AddListener(ToolBarController.Instance.SetMovingSpeed);
            m_HeightSlider.onValueChanged.AddListener(ToolBarController.Instance.SetHeight);
            m_TranslationSpeedSlider.onValueChanged.AddListener(ToolBarController.Instance.SetTranslationSpeed);
            m_EmptyBtn.onClick.AddListener(this.OnEmptyBtnClickHandler);
            m_PerformanceTgl.onValueChanged.AddListener(OnPerformanceTglChangeHandler);
            m_BalanceLowTgl.onValueChanged.AddListener(OnBalanceLowTglChangeHandler);
            m_BalanceTgl.onValueChanged.AddListener(OnBalanceTglChangeHandler);
            m_BalanceHighTgl.onValueChanged.AddListener(OnBalanceHighTglChangeHandler);
            m_UltraTgl.onValueChanged.AddListener(OnUltraTglChangeHandler);
            m_MetricBtn.onClick.AddListener(this.OnMetricBtnClickHandler);
            m_ImperialBtn.onClick.AddListener(this.OnImperialBtnClickHandler);
            m_MeterBtn.onClick.AddListener(this.OnMeterBtnClickHandler);
            m_CentimeterBtn.onClick.AddListener(this.OnCentimeterBtnClickHandler);
            m_FeetBtn.onClick.AddListener(this.OnFeetBtnClickHandler);
            m_InchBtn.onClick.AddListener(this.OnInchBtnClickHandler);
            m_D3D11Btn.onClick.AddListener(OnD3D11BtnClickHandler);
            m_D3D12Btn.onClick.AddListener(OnD3D12BtnClickHandler);
            m_CrackArtifactRepairTgl.onValueChanged.AddListener(OnCrackArtifactRepairTglChangeHandler);
        }

        private void OnDestroy()
        {
        }

        /// <summary>
        /// Marks the active choice by swapping sprites: "btn-hover-bg" for the selected button and
        /// "transparent@4x4" for the other, both from the "main" set. The unit type picks which
        /// sub-root is visible and highlights Metric or Imperial. The category then highlights one
        /// sub-button. If the category does not belong to the current type, for example Metric with
        /// Feet, the sub-button sprites are left unchanged.
        /// </summary>
        private void UpdateMeasurementStatus()
        {
            var appSetting = AppMgr.Instance.Info;
            switch ((MeasurementUnitType)appSetting.measurementUnitType)
            {
                case MeasurementUnitType.Metric:
                    {
                        m_MetricBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "btn-hover-bg");
                        m_ImperialBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "transparent@4x4");
                        m_MetricRoot.gameObject.SetActive(true);
                        m_ImperialRoot.gameObject.SetActive(false);
                        // Only Meter and Centimeter are handled under Metric.
                        switch ((MeasurementUnitCategory)appSetting.measurementUnitCategory)
                        {
                            case MeasurementUnitCategory.Meter:
                                m_MeterBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "btn-hover-bg");
                                m_CentimeterBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "transparent@4x4");
                                break;
                            case MeasurementUnitCategory.Centimeter:
                                m_MeterBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "transparent@4x4");
                                m_CentimeterBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "btn-hover-bg");
                                break;
                        }
                    }
                    break;
                case MeasurementUnitType.Imperial:
                    {
                        m_MetricBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "transparent@4x4");
                        m_ImperialBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "btn-hover-bg");
                        m_MetricRoot.gameObject.SetActive(false);
                        m_ImperialRoot.gameObject.SetActive(true);
                        // Only Feet and Inch are handled under Imperial.
                        switch ((MeasurementUnitCategory)appSetting.measurementUnitCategory)
                        {
                            case MeasurementUnitCategory.Feet:
                                m_FeetBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "btn-hover-bg");
                                m_InchBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "transparent@4x4");
                                break;
                            case MeasurementUnitCategory.Inch:
                                m_FeetBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "transparent@4x4");
                                m_InchBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "btn-hover-bg");
                                break;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Highlights the button that matches the stored graphics API, using the same sprite pair.
        /// Any device type other than Direct3D11 or Direct3D12 leaves both sprites as they were.
        /// </summary>
        private void UpdateGraphicApiStatus()
        {
            var appSetting = AppMgr.Instance.Info;
            switch ((UnityEngine.Rendering.GraphicsDeviceType)appSetting.graphicApiType)
            {
                case UnityEngine.Rendering.GraphicsDeviceType.Direct3D11:
                    {
                        m_D3D11Btn.image.sprite = ResMgr.Instance.LoadSprite("main", "btn-hover-bg");
                        m_D3D12Btn.image.sprite = ResMgr.Instance.LoadSprite("main", "transparent@4x4");
                    }
                    break;
                case UnityEngine.Rendering.GraphicsDeviceType.Direct3D12:
                    {
                        m_D3D11Btn.image.sprite = ResMgr.Instance.LoadSprite("main", "transparent@4x4");
                        m_D3D12Btn.image.sprite = ResMgr.Instance.LoadSprite("main", "btn-hover-bg");
                    }
                    break;
            }
        }

        #region Event
        /// <summary>
        /// Turning off is always forwarded. Turning on reaches the controller only when collision
        /// data exists. Otherwise a message box is shown, and its OK callback switches the toggle
        /// back off without notify. The toggle looks on until OK is pressed, and the controller is
        /// never told true.
        /// </summary>
        private void SetCollisionHandler(bool isOn)
        {
            if (isOn)
            {
                if (LCCCtrlMgr.Instance.HasCollision)
                {
                    ToolBarController.Instance.SetCollision(true);
                }
                else
                {
                    // The callback uses the no-notify setter, so resetting the toggle does not
                    // re-enter this handler.
                    MessageBoxView.ShowOKMessage(DordaTra.LCC.Localization.ScriptLocalization.COMMON_TIP, LocalizationManager.GetTranslation("SETTING_MISS_COLLISION_FILE"), () =>
                    {
                        m_CollisionTgl.SetIsOnWithoutNotify(false);
                    });
                }
            }
            else
            {
                ToolBarController.Instance.SetCollision(false);
            }
        }

        /// <summary>
        /// Same pattern as SetCollisionHandler, with LCCCtrlMgr.Instance.HasPose as the gate.
        /// Without pose data the toggle falls back to off after OK.
        /// </summary>
        private void SetAcquisitionTrajectoryHandler(bool isOn)
        {
            if (isOn)
            {
                if (LCCCtrlMgr.Instance.HasPose)
                {
                    ToolBarController.Instance.SetAcquisitionTrajectory(true);
                }
                else
                {
                    MessageBoxView.ShowOKMessage(DordaTra.LCC.Localization.ScriptLocalization.COMMON_TIP, LocalizationManager.GetTranslation("SETTING_MISS_POSES_FILE"), () =>
                    {
                        m_AcquisitionTrajectoryTgl.SetIsOnWithoutNotify(false);
                    });
                }
            }
            else
            {
                ToolBarController.Instance.SetAcquisitionTrajectory(false);
            }
        }

        private void SetProMeasureData(bool isOn)
        {
            ToolBarController.Instance.SetProMeasureData(isOn);
        }

        /// <summary>
        /// Deactivates the panel first and then hides the button. Listeners to
        /// ToolBarSettingsPanelActiveHandler therefore run after the panel is already inactive.
        /// </summary>
        private void OnEmptyBtnClickHandler()
        {
            gameObject.SetActive(false);
            m_EmptyBtn.gameObject.SetActive(false);
            ToolBarSettingsPanelActiveHandler?.Invoke(false);
        }

        /// <summary>
        /// Only a true value is acted on. The false call a toggle gets when it is switched off is
        /// ignored, so only the newly chosen level reaches the controller.
        /// </summary>
        private void OnPerformanceTglChangeHandler(bool isOn)
        {
            if (isOn)
            {
                ToolBarController.Instance.SetRenderQualityType(RenderQualityType.Performance);
            }
        }

        private void OnBalanceLowTglChangeHandler(bool isOn)
        {
            if (isOn)
            {
                ToolBarController.Instance.SetRenderQualityType(RenderQualityType.BalanceLow);
            }
        }


        private void OnBalanceTglChangeHandler(bool isOn)
        {
            if (isOn)
            {
                ToolBarController.Instance.SetRenderQualityType(RenderQualityType.Balance);
            }
        }

        private void OnBalanceHighTglChangeHandler(bool isOn)
        {
            if (isOn)
            {
                ToolBarController.Instance.SetRenderQualityType(RenderQualityType.BalanceHigh);
            }
        }

        private void OnUltraTglChangeHandler(bool isOn)
        {
            if (isOn)
            {
                ToolBarController.Instance.SetRenderQualityType(RenderQualityType.Ultra);
            }
        }

        /// <summary>
        /// Switching system also resets the category to its first unit. Clicking Metric while
        /// already on Metric with Centimeter therefore goes back to Meter.
        /// </summary>
        private void OnMetricBtnClickHandler()
        {
            ToolBarController.Instance.SetMeasurementUnitType(MeasurementUnitType.Metric);
            ToolBarController.Instance.SetMeasurementUnitCategory(MeasurementUnitCategory.Meter);
            this.UpdateMeasurementStatus();
        }

        /// <summary>
        /// Same as the Metric handler, with Feet as the reset category.
        /// </summary>
        private void OnImperialBtnClickHandler()
        {
            ToolBarController.Instance.SetMeasurementUnitType(MeasurementUnitType.Imperial);
            ToolBarController.Instance.SetMeasurementUnitCategory(MeasurementUnitCategory.Feet);
            this.UpdateMeasurementStatus();
        }

        /// <summary>
        /// Changes only the category and leaves the unit type alone. The four sub-unit handlers
        /// depend on the visible root to keep the category within the current system.
        /// </summary>
        private void OnMeterBtnClickHandler()
        {
            ToolBarController.Instance.SetMeasurementUnitCategory(MeasurementUnitCategory.Meter);
            this.UpdateMeasurementStatus();

        }

        /// <summary>
        /// Category only, then repaints the highlight.
        /// </summary>
        private void OnCentimeterBtnClickHandler()
        {
            ToolBarController.Instance.SetMeasurementUnitCategory(MeasurementUnitCategory.Centimeter);
            this.UpdateMeasurementStatus();
        }

        /// <summary>
        /// Category only, then repaints the highlight.
        /// </summary>
        private void OnFeetBtnClickHandler()
        {
            ToolBarController.Instance.SetMeasurementUnitCategory(MeasurementUnitCategory.Feet);
            this.UpdateMeasurementStatus();
        }

        /// <summary>
        /// Category only, then repaints the highlight.
        /// </summary>
        private void OnInchBtnClickHandler()
        {
            ToolBarController.Instance.SetMeasurementUnitCategory(MeasurementUnitCategory.Inch);
            this.UpdateMeasurementStatus();
        }

        /// <summary>
        /// Writes the choice first and then repaints, so the highlight reflects whatever Info holds
        /// after the controller call.
        /// </summary>
        private void OnD3D11BtnClickHandler()
        {
            ToolBarController.Instance.SetGraphicApiType(UnityEngine.Rendering.GraphicsDeviceType.Direct3D11);
            this.UpdateGraphicApiStatus();
        }

        /// <summary>
        /// Same order as the Direct3D11 handler: write, then repaint.
        /// </summary>
        private void OnD3D12BtnClickHandler()
        {
            ToolBarController.Instance.SetGraphicApiType(UnityEngine.Rendering.GraphicsDeviceType.Direct3D12);
            this.UpdateGraphicApiStatus();
        }

        /// <summary>
        /// Forwarded as is. OnEnable later reads this state back from
        /// ToolBarController.Instance.CrackArtifactRepair.
        /// </summary>
        private void OnCrackArtifactRepairTglChangeHandler(bool isOn)
        {
            ToolBarController.Instance.SetCrackArtifactRepair(isOn);
        }
        #endregion
    }
}
