/*
 * Drives the scene loading screen with simulated progress that does not read real load progress. A
 * load begin that asks for notification reopens SceneLoadingView and starts a timed ramp. Load
 * completion stops that ramp and hides the mask. The camera-placed event then triggers an effect
 * in front of the camera and starts a second ramp, which carries the bar from where the first ramp
 * stopped up to 100%. The view closes half a second after that. The Progress, ProgressTxt and
 * ShowMask setters only forward to an open view and do nothing otherwise.
 */
using System.Collections;
using UnityEngine;
using DordaTra.LCC.App;
using DordaTra.LCC.UI.View;

namespace DordaTra.LCC.UI.Controller
{
    public class SceneLoadingController : SingletonMono<SceneLoadingController>
    {
        [Header("加载特效距离相机位置(m)")]
        [SerializeField] private float m_VFXDistance = 5f;

        /// <summary>
        /// Holds the last value written by the first ramp, so the second ramp starts from there and
        /// the bar does not jump back.
        /// </summary>
        private float _loadSceneProgress;

        public string ProgressTxt
        {
            set
            {
                var view = UIMgr.Instance.GetView<SceneLoadingView>(LayerType.UI);
                if (view)
                {
                    view.ProgressTxt = value;
                }
            }
        }

        public float Progress
        {
            set
            {
                var view = UIMgr.Instance.GetView<SceneLoadingView>(LayerType.UI);
                if (view)
                {
                    view.Progress = value;
                }
            }
        }
        
        public bool ShowMask
        {
            set
            {
                var view = UIMgr.Instance.GetView<SceneLoadingView>(LayerType.UI);
                if (view)
                {
                    view.ShowMask = value;
                }
            }
        }

        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            LCCCtrlMgr.Instance.OnLCCLoadBeginHandler += OnLCCLoadBeginHandler;
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler += OnLCCLoadCompleteHandler;
            LCCCtrlMgr.Instance.OnLCCReloadCompleteHandler += OnLCCReloadCompleteHandler;
            AppMgr.Instance.OnAfterSetCameraTransformHandler += TriggerVFX;
        }

        private void OnDestroy()
        {
            LCCCtrlMgr.Instance.OnLCCLoadBeginHandler -= OnLCCLoadBeginHandler;
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler -= OnLCCLoadCompleteHandler;
            LCCCtrlMgr.Instance.OnLCCReloadCompleteHandler -= OnLCCReloadCompleteHandler;
            AppMgr.Instance.OnAfterSetCameraTransformHandler -= TriggerVFX;
        }

        private void OnLCCLoadBeginHandler(bool needNotify)
        {
            if (needNotify)
            {
                CloseSceneLoadingView();
                OpenSceneLoadingView();
                Progress = 0f;
                ProgressTxt = string.Format("{0:0.00}%", 0);
                // Coroutines started by name can only be stopped by name. Stopping both here keeps
                // two ramps from writing the bar at once after a repeated load.
                StopCoroutine("MockSceneLoadingProgressCoroutine");
                StopCoroutine("MockSceneVFXProgressCoroutine");
                StartCoroutine("MockSceneLoadingProgressCoroutine");
            }
        }

        private void OnLCCLoadCompleteHandler()
        {
            StopCoroutine("MockSceneLoadingProgressCoroutine");
            ShowMask = false;
        }

        private void OnLCCReloadCompleteHandler()
        {
        }

        private IEnumerator MockSceneLoadingProgressCoroutine()
        {
            float cost = 0;
            float progress = 0;
            _loadSceneProgress = 0f;
            
            // At 0.1 per second the bar reaches about 1.0 after ten seconds; for example, after 4
            // s it reads 0.40 and shows "40.00%". If load completion arrives first, the ramp is
            // cut off partway.
            while (cost <= 10f)
            {
                yield return null;
                cost += Time.deltaTime;
                progress += Time.deltaTime * 0.1f;
                Progress = progress;
                _loadSceneProgress = progress;
                ProgressTxt = string.Format("{0:0.00}%", progress * 100);
            }
        }

        private IEnumerator MockSceneVFXProgressCoroutine()
        {
            float cost = 0f;
            float progress = _loadSceneProgress;
            float duration = 10f;
            // Spreads the remaining distance over the fixed steps in ten seconds. For example,
            // starting at 0.35 with a fixedDeltaTime of 0.02 gives 500 steps of 0.0013 each.
            float interval = (1f - _loadSceneProgress) / (duration / Time.fixedDeltaTime);
            Debugger.Log($"progress: {progress}, interval: {interval}");
            WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();
            while (cost <= duration)
            {
                yield return waitForFixedUpdate;
                cost += Time.fixedDeltaTime;
                progress += interval;
                Progress = progress;
                ProgressTxt = string.Format("{0:0.00}%", progress * 100);
            }
            // Snaps to exactly 100%, because the summed float steps can end slightly off 1.
            Progress = 1f;
            ProgressTxt = string.Format("{0:0.00}%", 100);
            // Invoke by method name calls CloseSceneLoadingView after 0.5 s, so the full bar stays
            // visible briefly.
            Invoke("CloseSceneLoadingView", 0.5f);
        }
        
        private void TriggerVFX()
        {
            //防止动图截图时弹出loading界面
            if (CaptureController.Instance.Capture)
            {
                Progress = 1f;
                ProgressTxt = string.Format("{0:0.00}%", 100);
                Invoke("CloseSceneLoadingView", 0.5f);
                return;
            }
            Vector3 vfxPos = AppMgr.Instance.CameraPos + AppMgr.Instance.MainCamera.transform.forward * m_VFXDistance; //相机往前 VFXDistance 距离
            LCCCtrlMgr.Instance.TriggerVFX(vfxPos);
            // Only this path starts the second ramp, so during a capture the bar jumps straight to
            // full instead.
            StartCoroutine("MockSceneVFXProgressCoroutine");
        }

        public SceneLoadingView OpenSceneLoadingView()
        {
            return SceneLoadingView.OpenView();
        }

        public void CloseSceneLoadingView()
        {
            BaseView.Close<SceneLoadingView>(LayerType.UI);
        }
    }

}
