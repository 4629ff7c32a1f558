/*
 * Shows a loading view while LCC content loads and moves a simulated progress bar until the reload
 * finishes. Start subscribes to LCCCtrlMgr's load-begin and reload-complete events, and OnDestroy
 * unsubscribes from them. When a load begins with needNotify false, the view opens, progress
 * resets to 0 and a coroutine raises progress by 10% per second of frame time. When the reload
 * completes, the coroutine stops, progress is set to 100% and the view closes after 0.2 seconds.
 */
using UnityEngine;

namespace DordaTra.LCC.UI.Controller
{
    public class LoadingController : SingletonMono<LoadingController>
    {
        private void Awake()
        {
            Instance = this;
        }


        private void Start()
        {
            LCCCtrlMgr.Instance.OnLCCLoadBeginHandler += OnLCCLoadBeginHandler;
            LCCCtrlMgr.Instance.OnLCCReloadCompleteHandler += OnLCCReLoadCompleteHandler;
        }

        private void OnDestroy()
        {
            LCCCtrlMgr.Instance.OnLCCLoadBeginHandler -= OnLCCLoadBeginHandler;
            LCCCtrlMgr.Instance.OnLCCReloadCompleteHandler -= OnLCCReLoadCompleteHandler;
        }

        /// <summary>
        /// Only a false needNotify opens the view and starts the simulation; a true value does
        /// nothing here.
        /// </summary>
        private void OnLCCLoadBeginHandler(bool needNotify)
        {
            if (!needNotify)
            {
                LoadingController.Instance.OpenLoadingView(I2.Loc.LocalizationManager.GetTranslation("COMMON_LCC_SCENE_LOADING", true, 0, true, false, null, null, true));

                LoadingController.Instance.progress = 0;
                LoadingController.Instance.progressTxt = string.Format("{0:0.00}%", 0);

                // Stopping by name before starting leaves a single simulation running if loading
                // begins again before it ends. Only coroutines started with the same name string
                // can be stopped this way.
                StopCoroutine("MockLoadingProgressCoroutine");
                StartCoroutine("MockLoadingProgressCoroutine");
            }
           
        }

        private void OnLCCReLoadCompleteHandler()
        {
            StopCoroutine("MockLoadingProgressCoroutine");
            LoadingController.Instance.progress = 1;
            LoadingController.Instance.progressTxt = string.Format("{0:0.00}%",100);

            // The delay lets the 100% text show briefly. Invoke calls CloseLoadingView on this
            // component by method name.
            Invoke("CloseLoadingView", 0.2f);
        }

        /// <summary>
        /// Progress grows by deltaTime * 0.1, so it tracks elapsed seconds divided by 10. For
        /// example, 5 s gives 0.5, shown as "50.00%". The loop ends once more than 10 s have
        /// passed, and the bar stays there until the completion handler sets it to exactly 1.
        /// </summary>
        System.Collections.IEnumerator MockLoadingProgressCoroutine()
        {
            float cost = 0f;
            float progress = 0f;
            while(cost<=10f)
            {
                yield return null;
                cost += Time.deltaTime;
                progress += Time.deltaTime * 0.1f;
                LoadingController.Instance.progress = progress;
                LoadingController.Instance.progressTxt = string.Format("{0:0.00}%", progress * 100);
            }
        }

        /// <summary>
        /// This property is write-only. Each set looks up the open LoadingView in the UI layer and
        /// drops the value if no view is open.
        /// </summary>
        public string progressTxt
        {
            set
            {               
                var loadingView = SingletonMono<UIMgr>.Instance.GetView<DordaTra.LCC.UI.View.LoadingView>(App.LayerType.UI);
                if (loadingView)
                {
                    loadingView.progressTxt = value;
                }
            }
        }

        public float progress
        {
            set
            {
                var loadingView = SingletonMono<UIMgr>.Instance.GetView<DordaTra.LCC.UI.View.LoadingView>(App.LayerType.UI);
                if (loadingView)
                {
                    loadingView.progress = value;
                }
            }
        }

        /// <summary>
        /// With a null cancelHandler, Cancelable and CancelHandler are left as OpenView set them.
        /// </summary>
        public DordaTra.LCC.UI.View.LoadingView OpenLoadingView(string title, 
            App.PivotType pivotType = App.PivotType.CenterMiddle, 
            System.Action cancelHandler = null)
        {
           var view =  DordaTra.LCC.UI.View.LoadingView.OpenView(App.LoadingMode.Normal);
            view.PivotType = pivotType;
            view.titleTxt = title;
            if (cancelHandler != null)
            {
                view.Cancelable = true;
                view.CancelHandler = cancelHandler;   
            }
            return view;
            
        }

        public DordaTra.LCC.UI.View.LoadingView OpenLoadingViewRotating()
        {
            return DordaTra.LCC.UI.View.LoadingView.OpenView(App.LoadingMode.Rotating);
        }

        public void CloseLoadingView()
        {
            DordaTra.LCC.UI.View.LoadingView.Close<DordaTra.LCC.UI.View.LoadingView>(App.LayerType.UI);
        }

       
    }
}
