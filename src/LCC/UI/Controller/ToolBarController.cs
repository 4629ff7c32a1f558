using System;
using UnityEngine;
using System.IO;
using DordaTra.LCC.App;
using UnityEngine.Rendering;
using DordaTra.LCC.Config;
using DordaTra.LCC.UI.View;
using I2.Loc;
using DordaTra.LCC.Localization;
using DordaTra.LCC.Model;

namespace DordaTra.LCC.UI.Controller
{
    public class ToolBarController : SingletonMono<ToolBarController>
    {
        [Header("性能模式分块加载splats阈值数量")]
        [SerializeField]
        int m_PerformanceSplats = 30_0000_00;
        [Header("性能模式最大加载splats数量")]
        [SerializeField]
        int m_PerformanceMaxSplats = 20_0000_00;
        [Header("性能模式最大渲染距离")]
        [SerializeField]
        float m_PerformanceDistance = 80f;

        [Header("低平衡模式分块加载splats阈值数量")]
        [SerializeField]
        int m_BalanceLowSplats = 100_0000_00;
        [Header("低平衡模式最大加载splats数量")]
        [SerializeField]
        int m_BalanceLowMaxSplats = 60_0000_00;
        [Header("低平衡模式最大渲染距离")]
        [SerializeField]
        float m_BalanceLowDistance = 100f;

        [Header("平衡模式分块加载splats阈值数量")]
        [SerializeField]
        int m_BalanceSplats = 150_0000_00;
        [Header("平衡模式最大加载splats数量")]
        [SerializeField]
        int m_BalanceMaxSplats = 100_0000_00;
        [Header("平衡模式最大渲染距离")]
        [SerializeField]
        float m_BalanceDistance = 150f;

        [Header("高平衡模式分块加载splats阈值数量")]
        [SerializeField]
        int m_BalanceHighSplats = 200_0000_00;
        [Header("高平衡模式最大加载splats数量")]
        [SerializeField]
        int m_BalanceHighMaxSplats = 150_0000_00;
        [Header("高平衡模式最大渲染距离")]
        [SerializeField]
        float m_BalanceHighDistance = 180f;

        [Header("质量模式分块加载splats阈值数量")]
        [SerializeField]
        int m_UltraSplats = 250_0000_00;
        [Header("质量模式最大加载splats数量")]
        [SerializeField]
        int m_UltraMaxSplats = 180_0000_00;
        [Header("质量模式最大渲染距离")]
        [SerializeField]
        float m_UltraDistance = 220f;

        [Header("GPU内存最大解压百分比")]
        [SerializeField]
        float m_MaxGPUUsePercent = 0.8f;

        public event Action<MeasurementUnitCategory> MeasurementUnitCategoryChangeHandler;
        public event Action<bool> ProMeasureDataChangeHandler;

        public bool CrackArtifactRepair { get; set; }

        void Awake()
        {
            Instance = this;
        }


        void Start()
        {
            LCCCtrlMgr.Instance.OnLCCLoadBeginHandler += OnLccLoadBeginHandler;
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler += OnLccLoadCompleteHandler;
            LCCCtrlMgr.Instance.OnLCCReloadCompleteHandler += OnLccReloadCompleteHandler;
        }

        void OnDestroy()
        {
            LCCCtrlMgr.Instance.OnLCCLoadBeginHandler -= OnLccLoadBeginHandler;
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler -= OnLccLoadCompleteHandler;
            LCCCtrlMgr.Instance.OnLCCReloadCompleteHandler -= OnLccReloadCompleteHandler;
        }

        void OnLccLoadBeginHandler(bool needNotify)
        {
            bool supportRenderAll = SupportRenderAll((RenderQualityType)AppMgr.Instance.Info.renderQuality);
            switch ((RenderQualityType)AppMgr.Instance.Info.renderQuality)
            {
                case RenderQualityType.Performance:
                    if (!supportRenderAll)
                    {
                        Debugger.LogRed(string.Format("{0}===不支持全量加载", RenderQualityType.Performance));
                        LCCCtrlMgr.Instance.SetMaxRenderSplat(m_PerformanceSplats);
                    }
                    else
                    {
                        Debugger.LogGreen(string.Format("{0}===支持全量加载", RenderQualityType.Performance));
                        LCCCtrlMgr.Instance.SetMaxRenderSplat(1500_0000);
                    }
                    break;
                case RenderQualityType.BalanceLow:
                    if (!supportRenderAll)
                    {
                        Debugger.LogRed(string.Format("{0}===不支持全量加载", RenderQualityType.Balance));
                        LCCCtrlMgr.Instance.SetMaxRenderSplat(m_BalanceLowSplats);
                    }
                    else
                    {
                        Debugger.LogGreen(string.Format("{0}===支持全量加载", RenderQualityType.Balance));
                        LCCCtrlMgr.Instance.SetMaxRenderSplat(1500_0000);
                    }
                    break;
                case RenderQualityType.Balance:
                    if (!supportRenderAll)
                    {
                        Debugger.LogRed(string.Format("{0}===不支持全量加载", RenderQualityType.Balance));
                        LCCCtrlMgr.Instance.SetMaxRenderSplat(m_BalanceSplats);
                    }
                    else
                    {
                        Debugger.LogGreen(string.Format("{0}===支持全量加载", RenderQualityType.Balance));
                        LCCCtrlMgr.Instance.SetMaxRenderSplat(1500_0000);
                    }
                    break;
                case RenderQualityType.BalanceHigh:
                    if (!supportRenderAll)
                    {
                        Debugger.LogRed(string.Format("{0}===不支持全量加载", RenderQualityType.Balance));
                        LCCCtrlMgr.Instance.SetMaxRenderSplat(m_BalanceHighSplats);
                    }
                    else
                    {
                        Debugger.LogGreen(string.Format("{0}===支持全量加载", RenderQualityType.Balance));
                        LCCCtrlMgr.Instance.SetMaxRenderSplat(1500_0000);
                    }
                    break;
                case RenderQualityType.Ultra:
                    if (!supportRenderAll)
                    {
                        Debugger.LogRed(string.Format("{0}===不支持全量加载", RenderQualityType.Ultra));
                        LCCCtrlMgr.Instance.SetMaxRenderSplat(m_UltraSplats);
                    }
                    else
                    {
                        Debugger.LogGreen(string.Format("{0}===支持全量加载", RenderQualityType.Balance));
                        LCCCtrlMgr.Instance.SetMaxRenderSplat(1500_0000);
                    }
                    break;
            }
        }

        void OnLccLoadCompleteHandler()
        {
            InternalSetRenderQualityType((RenderQualityType)AppMgr.Instance.Info.renderQuality);
            LCCCtrlMgr.Instance.SetGraphicsAPI((GraphicsDeviceType)AppMgr.Instance.Info.graphicApiType);
            CrackArtifactRepair = AppMgr.Instance.Info.crackArtifactRepair;
        }

        void OnLccReloadCompleteHandler()
        {
            InternalSetRenderQualityType((RenderQualityType)AppMgr.Instance.Info.renderQuality);
            CaptureController.Instance.HideCapture();
        }

        /// <summary>
        /// 支持渲染Splats总数全量展示
        /// </summary>
        /// <param name="renderQualityType"></param>
        /// <returns></returns>
        bool SupportRenderAll(RenderQualityType renderQualityType)
        {
            switch (renderQualityType)
            {
                case RenderQualityType.Performance:
                    if (LCCCtrlMgr.Instance.SplatsCountFullLoadable(m_PerformanceSplats))
                    {
                        return true;
                    }
                    break;
                case RenderQualityType.BalanceLow:
                    if (LCCCtrlMgr.Instance.SplatsCountFullLoadable(m_BalanceLowSplats))
                    {
                        return true;
                    }
                    break;
                case RenderQualityType.Balance:
                    if (LCCCtrlMgr.Instance.SplatsCountFullLoadable(m_BalanceSplats))
                    {
                        return true;
                    }
                    break;
                case RenderQualityType.BalanceHigh:
                    if (LCCCtrlMgr.Instance.SplatsCountFullLoadable(m_BalanceHighSplats))
                    {
                        return true;
                    }
                    break;
                case RenderQualityType.Ultra:
                    if (LCCCtrlMgr.Instance.SplatsCountFullLoadable(m_UltraSplats))
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        bool IsHigherRenderQuality(RenderQualityType preRenderQualityType, RenderQualityType renderQualityType)
        {
            switch (preRenderQualityType)
            {
                case RenderQualityType.Performance:
                    return renderQualityType > RenderQualityType.Performance;
                case RenderQualityType.BalanceLow:
                    if (renderQualityType == RenderQualityType.Balance ||
                        renderQualityType == RenderQualityType.BalanceHigh ||
                        renderQualityType == RenderQualityType.Ultra)
                    {
                        return true;
                    }
                    break;
                case RenderQualityType.Balance:
                    if (renderQualityType == RenderQualityType.BalanceHigh ||
                        renderQualityType == RenderQualityType.Ultra)
                    {
                        return true;
                    }
                    break;
                case RenderQualityType.BalanceHigh:
                    if (renderQualityType == RenderQualityType.Ultra)
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        void InternalSetRenderQualityType(RenderQualityType renderQualityType)
        {
            switch (renderQualityType)
            {
                case RenderQualityType.Performance:
                    LCCCtrlMgr.Instance.SetStartLod(2);
                    LCCCtrlMgr.Instance.SetMaxSplats(m_PerformanceMaxSplats);
                    LCCCtrlMgr.Instance.SetMaxDistance(m_PerformanceDistance);
                    break;
                case RenderQualityType.BalanceLow:
                    LCCCtrlMgr.Instance.SetStartLod(1);
                    LCCCtrlMgr.Instance.SetMaxSplats(m_BalanceLowMaxSplats);
                    LCCCtrlMgr.Instance.SetMaxDistance(m_BalanceLowDistance);
                    break;
                case RenderQualityType.Balance:
                    LCCCtrlMgr.Instance.SetStartLod(1);
                    if (ExtraConfig.Instance.ExtraConfigData != null && ExtraConfig.Instance.ExtraConfigData.startLOD >= 0)
                    {
                        LCCCtrlMgr.Instance.SetStartLod(ExtraConfig.Instance.ExtraConfigData.startLOD);
                    }
                    LCCCtrlMgr.Instance.SetMaxSplats(m_BalanceMaxSplats);
                    LCCCtrlMgr.Instance.SetMaxDistance(m_BalanceDistance);
                    break;
                case RenderQualityType.BalanceHigh:
                    LCCCtrlMgr.Instance.SetStartLod(0);
                    if (ExtraConfig.Instance.ExtraConfigData != null && ExtraConfig.Instance.ExtraConfigData.startLOD >= 0)
                    {
                        LCCCtrlMgr.Instance.SetStartLod(ExtraConfig.Instance.ExtraConfigData.startLOD);
                    }
                    LCCCtrlMgr.Instance.SetMaxSplats(m_BalanceHighMaxSplats);
                    LCCCtrlMgr.Instance.SetMaxDistance(m_BalanceHighDistance);
                    break;
                case RenderQualityType.Ultra:
                    LCCCtrlMgr.Instance.SetStartLod(0);
                    if (ExtraConfig.Instance.ExtraConfigData != null && ExtraConfig.Instance.ExtraConfigData.startLOD >= 0)
                    {
                        LCCCtrlMgr.Instance.SetStartLod(ExtraConfig.Instance.ExtraConfigData.startLOD);
                    }
                    LCCCtrlMgr.Instance.SetMaxSplats(m_UltraMaxSplats);
                    LCCCtrlMgr.Instance.SetMaxDistance(m_UltraDistance);
                    break;
            }
        }

        public bool LoadFile(string path)
        {
            if (File.Exists(path))
            {
                if (path.EndsWith("lcc", StringComparison.OrdinalIgnoreCase) || path.EndsWith("ply"))
                {
                    Debugger.Log("load file:" + path);
                    bool success = LCCCtrlMgr.Instance.SetFilePath(path);
                    if (success)
                        AppMgr.Instance.LCCMode = LCCMode.Normal;
                    return success;
                }
                else if (path.EndsWith("lct", StringComparison.OrdinalIgnoreCase))
                {
                    //LCT只能导入坐标转化存档，不能用来导入lcc地图
                    FileInfo fileInfo = new FileInfo(path);
                    TransitionController.Instance.TransitionDir = fileInfo.Directory.FullName;
                    if (TransitionController.Instance.LoadLCCTransition())
                    {
                        TransitionController.Instance.OpenMasterTransitionSpace();
                        AppMgr.Instance.LCCMode = LCCMode.Transition;
                        return true;
                    }
                    else
                    {
                        MessageBoxView.ShowOKMessage(ScriptLocalization.COMMON_ERROR_TIP, LocalizationManager.GetTranslation("TRANSITION_DATA_ERROR"), null);
                    }
                }
                else
                {
                    Debugger.LogError("不支持文件扩展名:" + path);
                }
            }
            return false;
        }

        // 环境数据可以单独更新
        public void SetEnvironmentData(bool isOn)
        {
            Debugger.Log(string.Format("SetEnvironmentData {0}", isOn));
            AppMgr.Instance.Info.environmentDataEnable = isOn;
            LCCCtrlMgr.Instance.SetEnvironmentData(isOn);
            ConfigData.SaveConfigData();
        }

        public void SetDetailsRendering(bool isOn)
        {
            Debugger.Log(string.Format("SetDetailsRendering {0}", isOn));
            AppMgr.Instance.Info.isDetailsRendering = isOn;
            ConfigData.SaveConfigData();
        }

        public void SetCollision(bool isOn)
        {
            Debugger.Log(string.Format("SetCollision {0}", isOn));
            LCCCtrlMgr.Instance.Collisionable = isOn;
            AppMgr.Instance.RefreshCollisionStatus();
        }

        public void SetGridPlane(bool isOn)
        {
            Debugger.Log(string.Format("SetGridPlane {0}", isOn));
            AppMgr.Instance.ShowZeroPlane = isOn;
            AppMgr.Instance.Info.showGridPlane = isOn;
            ConfigData.SaveConfigData();
        }

        public void SetAcquisitionTrajectory(bool isOn)
        {
            Debugger.Log(string.Format("SetAcquisitionTrajectory {0}", isOn));
            AppMgr.Instance.Info.acquisitionTrajectory = isOn;
            if (!isOn)
            {
                AppMgr.Instance.ClearPoses();
            }
            else
            {
                AppMgr.Instance.DrawPoses(LCCCtrlMgr.Instance.PosePoints);
            }
            ConfigData.SaveConfigData();
        }

        public void SetProMeasureData(bool isOn)
        {
            Debugger.Log(string.Format("SetProMeasureData {0}", isOn));
            AppMgr.Instance.Info.proMeasureData = isOn;
            ProMeasureDataChangeHandler?.Invoke(isOn);
            ConfigData.SaveConfigData();
        }

        public void SetMovingSpeed(float speed)
        {
            Debugger.Log(string.Format("SetMovingSpeed {0}", speed));
            AppMgr.Instance.Info.movingSpeed = speed;
            ConfigData.SaveConfigData();
        }

        public void SetHeight(float height)
        {
            Debugger.Log(string.Format("SetHeight {0}", height));
            AppMgr.Instance.Info.height = height;
            ConfigData.SaveConfigData();
        }

        public void SetTranslationSpeed(float speed)
        {
            Debugger.Log(string.Format("SetTranslationSpeed {0}", speed));
            AppMgr.Instance.Info.translationSpeed = speed;
            AppMgr.Instance.TranslationSpeed = speed;
            ConfigData.SaveConfigData();
        }

        public void SetRenderQualityType(RenderQualityType renderQualityType)
        {
            Debugger.Log(string.Format("SetRenderQualityType {0}", renderQualityType));
            // 渲染模式相同，不处理
            if (AppMgr.Instance.Info.renderQuality == (int)renderQualityType) { return; }

            RenderQualityType preRenderQualityType = (RenderQualityType)AppMgr.Instance.Info.renderQuality;//原来档位
            bool isHigherQuality = IsHigherRenderQuality(preRenderQualityType, renderQualityType);//从低到高
            bool isPreRenderAll = LCCCtrlMgr.Instance.IsRenderAll;//原来是否全量
            bool isRenderAll = SupportRenderAll(renderQualityType);//现在是否全量

            AppMgr.Instance.Info.renderQuality = (int)renderQualityType;
            Debugger.LogGreen(string.Format("{0}原来全量：{1}===》现在全量：{2}", isHigherQuality ? "从低到高" : "从高到低", isPreRenderAll, isRenderAll));
            if (isHigherQuality)
            {
                if (!isPreRenderAll && isRenderAll)
                {
                    CaptureController.Instance.ShowCapture(LCCCtrlMgr.Instance.Reload);
                }
                else
                {
                    InternalSetRenderQualityType(renderQualityType);
                }
            }
            else
            {
                if (isPreRenderAll && !isRenderAll)
                {
                    CaptureController.Instance.ShowCapture(LCCCtrlMgr.Instance.Reload);
                }
                else
                {
                    InternalSetRenderQualityType(renderQualityType);
                }
            }
            ConfigData.SaveConfigData();
        }

        public void SetMeasurementUnitType(MeasurementUnitType measurementUnitType)
        {
            Debugger.Log(string.Format("SetMeasurementUnitType {0}", measurementUnitType));
            AppMgr.Instance.Info.measurementUnitType = (int)measurementUnitType;
            ConfigData.SaveConfigData();
        }

        public void SetMeasurementUnitCategory(MeasurementUnitCategory measurementUnitCategory)
        {
            Debugger.Log(string.Format("SetMeasurementUnitCategory {0}", measurementUnitCategory));
            AppMgr.Instance.Info.measurementUnitCategory = (int)measurementUnitCategory;
            MeasurementUnitCategoryChangeHandler?.Invoke(measurementUnitCategory);
            ConfigData.SaveConfigData();
        }

        public void SetGraphicApiType(GraphicsDeviceType graphicApiType)
        {
            Debugger.Log(string.Format("SetGraphicApiType {0}", graphicApiType));
            LCCCtrlMgr.Instance.SetGraphicsAPI(graphicApiType);
            AppMgr.Instance.Info.graphicApiType = (int)graphicApiType;
            ConfigData.SaveConfigData();
        }

        public void SetCrackArtifactRepair(bool crackArtifactRepair)
        {
            CrackArtifactRepair = crackArtifactRepair;
            // Saved where every load and reload reads it back.
            AppMgr.Instance.Info.crackArtifactRepair = crackArtifactRepair;

            LCCCtrlMgr.Instance.SetCrack(crackArtifactRepair);
            ConfigData.SaveConfigData();
        }
    }
}
