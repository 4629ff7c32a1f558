/*
 * Shows a loading view while every model listed in the scene attributes is loaded through the
 * model importer controller, and places each loaded model in the scene. Start subscribes to the
 * controller's begin, progress, fail and complete events and then calls LoadModels; OnDestroy
 * removes the same four handlers. The counter _loadedCount goes up once for each model that loads,
 * fails, or is skipped because its file is missing. When it equals the model count, the loading
 * view closes. Progress for the model being loaded is scaled to that model's share of the whole
 * bar.
 */
using UnityEngine;
using DordaTra.Common.Utils;
using DordaTra.LCC.UI.Controller;
using DordaTra.LCC.Model;
using DordaTra.LCC.Localization;

namespace DordaTra.LCC.UI.View
{
    public class ModelImporterView : BaseView
    {
        ///////
        // Static Logic & Data
        //

        public const string PATH = "ui/model_importer/model_importer_view";

        public static ModelImporterView OpenView() => Open<ModelImporterView>(PATH, App.LayerType.UI);

        ///
        // Instance Logic & Data
        //
        
        public override string uiPath => PATH;

        /// <summary>
        /// Number of models handled so far, whether loaded, failed or skipped. LoadModels resets it
        /// to 0, and each path compares it to the model list's count to decide when to close the
        /// loading view.
        /// </summary>
        private int _loadedCount;

        protected override void Initialize()
        {
        }

        #region Message Handlers

        private void Start()
        {
            // Handlers are attached before LoadModels runs so that events raised while it starts
            // the loads reach this view.
            ModelImporterController.Instance.BeginLoadHandler += BeginLoadHandler;
            ModelImporterController.Instance.LoadProgressHandler += LoadProgressHandler;
            ModelImporterController.Instance.LoadFailHandler += LoadFailHandler;
            ModelImporterController.Instance.LoadCompleteHandler += LoadCompleteHandler;
            LoadModels();
        }

        private void OnDestroy()
        {
            ModelImporterController.Instance.BeginLoadHandler -= BeginLoadHandler;
            ModelImporterController.Instance.LoadProgressHandler -= LoadProgressHandler;
            ModelImporterController.Instance.LoadFailHandler -= LoadFailHandler;
            ModelImporterController.Instance.LoadCompleteHandler -= LoadCompleteHandler;
        }

        // 开始加载
        private void BeginLoadHandler(ModelAsset modelAsset)
        {
            Debugger.Log("BeginLoadHandler:" + modelAsset.path);
        }

        // 加载中
        private void LoadProgressHandler(float progress)
        {
            // Each model gets an equal share of the bar, and the current model's progress fills
            // only its own share. Example: with 4 models, modelShare is 0.25; with 2 already done
            // and progress 0.5, value is 2*0.25 + 0.5*0.25 = 0.625, shown as "62.50%".
            var modelShare = 1f / LCCCtrlMgr.Instance.LCCAttrs.models.Count;
            var value = (_loadedCount * modelShare) + (progress * modelShare);
            LoadingController.Instance.progress = value;
            LoadingController.Instance.progressTxt = string.Format("{0:0.00}%", value * 100);
        }

        // 加载失败
        private void LoadFailHandler(ModelAsset modelAsset)
        {
            // A failed model shows an error box but is still counted, so the loading view can
            // close once the remaining models finish.
            MessageBoxController.Instance.ShowOKMessage(ScriptLocalization.COMMON_ERROR_TIP, I2.Loc.LocalizationManager.GetTranslation("MODEL_IMPORTER_LOAD_FAIL"));

            _loadedCount++;
            if (_loadedCount == LCCCtrlMgr.Instance.LCCAttrs.models.Count)
            {
                LoadingController.Instance.CloseLoadingView();
                Debugger.Log("模型加载完成");
            }
        }

        // 加载完成
        private void LoadCompleteHandler(ModelAsset modelAsset, GameObject model)
        {
            // The meshes are adjusted using the center computed over the whole model, and mesh
            // colliders are added, before the stored transform is applied.
            GeometryUtil.AdjustMeshes(GeometryUtil.CalculateTotalCenter(model), model);
            GeometryUtil.AddMeshColliderOnMesh(model);

            // Stored position and rotation (Euler angles) are in the scene object's space and are
            // converted to world space here; scale is applied as stored.
            model.transform.position = LCCCtrlMgr.Instance.LCCObjectToWorldSpace(modelAsset.position.ToVector3());
            model.transform.rotation = LCCCtrlMgr.Instance.LCCObjectToWorldSpace(Quaternion.Euler(modelAsset.rotation.ToVector3()));
            model.transform.localScale = modelAsset.scale.ToVector3();

            // This is the same completion check as in the failure handler and the missing-file
            // branch; whichever of them brings the count to the total closes the loading view.
            _loadedCount++;
            if (_loadedCount == LCCCtrlMgr.Instance.LCCAttrs.models.Count)
            {
                LoadingController.Instance.CloseLoadingView();
                Debugger.Log("模型加载完成");
            }
        }

        // 定位到模型
        private void ModelAssetItemLocateHandler(string modelId)
        {
            Debugger.Log("ModelAssetItemLocateHandler:" + modelId);
        }

        #endregion

        #region Action

        // 加载模型
        private void LoadModels()
        {
            // The count restarts at zero so a repeated call does not add to an earlier run.
            _loadedCount = 0;
            // When there are no models, no loading view is opened, so there is nothing to close
            // and only a log entry is written.
            if (ModelImporterController.Instance.HasModels)
            {
                LoadingController.Instance.OpenLoadingView(I2.Loc.LocalizationManager.GetTranslation("MODEL_IMPORTER_LOADING"));
                LoadingController.Instance.progress = 0;
                LoadingController.Instance.progressTxt = string.Format("{0:0.00}%", 0);

                // A model whose file is missing is logged and counted as done, so the loading view
                // still closes once the others have loaded.
                foreach (var modelAsset in LCCCtrlMgr.Instance.LCCAttrs.models)
                {
                    // Each stored model path is relative to BaseDir and joined with "/".
                    var modelPath = LCCCtrlMgr.Instance.BaseDir + "/" + modelAsset.path;
                    if (System.IO.File.Exists(modelPath))
                    {
                        Debugger.Log("load path:" + modelPath);
                        // This only starts the load; the count goes up later in the complete or
                        // fail handler.
                        ModelImporterController.Instance.LoadModel(modelAsset);
                    }
                    else
                    {
                        Debugger.LogError("path:" + modelPath + " not exist!");
                        _loadedCount++;
                        if (_loadedCount == LCCCtrlMgr.Instance.LCCAttrs.models.Count)
                        {
                            LoadingController.Instance.CloseLoadingView();
                        }
                    }
                }
            }
            else
            {
                Debugger.Log("无模型加载！");
            }
        }

		#endregion
	}
}
