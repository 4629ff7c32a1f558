/*
 * Keeps every open view in one list whose order decides stacking. ResortUI sorts that list by
 * UISortingLayer and gives each view a camera plane distance and a canvas sorting order from its
 * position, so the last entry draws on top. Open, hide and close all work through that list: they
 * set the view's render layer and camera, call its lifecycle method, and send a notification named
 * by the view's path with "open", "hide" or "close". New views are instantiated from prefabs
 * loaded by path and destroyed on close. Positions are converted into UI coordinates with a scale
 * factor computed once in Awake.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using DordaTra.Common.Observers;
using DordaTra.Common.Utils;
using DordaTra.LCC.App;
using DordaTra.LCC.Res;

namespace DordaTra.LCC.UI
{
    public class UIMgr : SingletonMono<UIMgr>
    {
        [SerializeField] private bool m_ListerResolutionChange = true;
        [SerializeField] private float m_ListenerResolutionInterval = 1f;
        [SerializeField] private Camera m_UICamera;

        private Transform _trans;
        private List<BaseView> _views = new List<BaseView>();
        /// <summary>
        /// Depth handed to the next new view: it starts at MAX_DEPTH, drops by _interval on each
        /// open and rises by the same amount on each close.
        /// </summary>
        private int _currentDepth = MAX_DEPTH;
        private const int _interval = 200;
        private const int MIN_DEPTH = -10000;
        private const int MAX_DEPTH = 10000;
        private const int MIN_LAYER_ORDER = 0;
        private int _layerOrderInterval = 10;
        /// <summary>
        /// Sorting order handed to the next new view; it steps by _layerOrderInterval on each open
        /// and close.
        /// </summary>
        private int _currentLayerOrder = 0;

        public event Action onBackHandler;

        public Camera UiCamera
        {
            get { return m_UICamera; }
        }

        /// <summary>
        /// World units per pixel of the app resolution height; dividing a UI camera world position
        /// by it gives UI coordinates.
        /// </summary>
        public float CanvasScaleFactor { get; private set; }

        public Vector2 Resolution
        {
            get
            {
                return SingletonMono<AppMgr>.Instance.Resolution;
            }
        }

        private void Awake()
        {
            Instance = this;
            _trans = transform;

            _currentLayerOrder = MIN_LAYER_ORDER;
            // Example: an orthographicSize of 5 and a resolution height of 1080 give 10 / 1080 ≈
            // 0.00926, so the camera's 10 world units of height map to 1080 UI units. The UI
            // camera must be assigned before Awake.
            CanvasScaleFactor = m_UICamera.orthographicSize * 2 / Resolution.y;
        }

        /// <summary>
        /// Moves the given view, if any, to the end of the list so it becomes the top of its
        /// sorting layer, then rebuilds depth and order for every view from its list position.
        /// </summary>
        private void ResortUI(BaseView topView = null)
        {
            if (topView != null)
            {
                _views.Remove(topView);
                _views.Add(topView);
            }

            // OrderBy is stable (List.Sort is not), so views sharing a UISortingLayer keep their
            // relative order and the given view stays last among them.
            _views = _views.OrderBy(view => view, Comparer<BaseView>.Create(ViewSorting)).ToList();
            for (int i = 0, len = _views.Count; i < len; i++)
            {
                BaseView view = _views[i];
                // Example with three views: indexes 0, 1 and 2 get depths 10000, 9800 and 9600 and
                // sorting orders 0, 10 and 20, so the last view is nearest the camera and drawn
                // last; the hierarchy sibling order is rebuilt to match.
                int depth = MAX_DEPTH - _interval * i;
                view.Depth = depth;
                view.Canvas.planeDistance = depth;
                view.Canvas.sortingOrder = _layerOrderInterval * i;
                view.transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// 设置指定view展示，只允许一个view置顶
        /// </summary>
        /// <param name="topView"></param>
        public void SetTop(BaseView topView, LayerType layerType = LayerType.UI)
        {
            if (topView == null)
            {
                return;
            }

            // Only the UI layer gets the UI camera and screen-space-camera mode; other layers keep
            // their canvas settings.
            topView.LayerType = layerType;
            topView.transform.SwitchLayer((int)layerType);

            if (layerType == LayerType.UI)
            {
                topView.Canvas.worldCamera = UiCamera;
                topView.Canvas.renderMode = RenderMode.ScreenSpaceCamera;
            }

            ResortUI(topView);
        }

        /// <summary>
        /// 打开view界面，即使之前已经打开也会展示
        /// </summary>
        public T OpenView<T>(string path, LayerType layerType = LayerType.UI) where T : BaseView
        {
            BaseView baseView = null;
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            // The search runs from the top of the list, so it finds the topmost view with this
            // path on this layer.
            baseView = TryGetView(path, layerType);
            // MultiMax caps the number of instances of one path. A value of exactly 1 always
            // reuses the existing view. Values above 1 reuse only once the cap is reached. Zero or
            // less never reuses, so every call creates a new instance.
            if (baseView != null && baseView.MultiMax > 0)
            {
                if (baseView.MultiMax <= 1)
                {
                    baseView.LayerType = layerType;
                    baseView.transform.SwitchLayer((int)layerType);
                    if (layerType == LayerType.UI)
                    {
                        baseView.Canvas.worldCamera = UiCamera;
                        baseView.Canvas.renderMode = RenderMode.ScreenSpaceCamera;
                    }
                    ResortUI(baseView);
                    baseView.OnShow();
                    Facade.Instance.SendNotification(path, baseView, "open");
                    return baseView as T;
                }
                else
                {
                    // The count covers views of this path on every layer type, while the search
                    // above matched only the given layer. Example: with MultiMax 3 and two open, a
                    // third is created; with three open, the topmost is reset and shown again.
                    int uiCount = GetViewCount(path);
                    if (baseView.MultiMax <= uiCount)
                    {
                        baseView.LayerType = layerType;
                        baseView.transform.SwitchLayer((int)layerType);
                        if (layerType == LayerType.UI)
                        {
                            baseView.Canvas.worldCamera = UiCamera;
                            baseView.Canvas.renderMode = RenderMode.ScreenSpaceCamera;
                        }
                        baseView.OnReset();
                        ResortUI(baseView);
                        baseView.OnShow();
                        Facade.Instance.SendNotification(path, baseView, "open");
                        return baseView as T;
                    }
                }
            }
            // The prefab loaded from the path needs a BaseView on its root, because the next lines
            // use the component directly.
            baseView = GameObject.Instantiate(SingletonMono<ResMgr>.Instance.Load<GameObject>(path), Vector3.zero, Quaternion.identity).GetComponent<BaseView>();
            // Passing false keeps the prefab's local transform values under this manager instead
            // of preserving its world position.
            baseView.transform.SetParent(_trans, false);
            baseView.transform.SwitchLayer((int)layerType);
            baseView.LayerType = layerType;
            if (layerType == LayerType.UI)
            {
                baseView.Canvas.worldCamera = UiCamera;
                baseView.Canvas.renderMode = RenderMode.ScreenSpaceCamera;
            }

            // These counter values are provisional; ResortUI below reassigns depth and sorting
            // order from the view's list position.
            baseView.Canvas.sortingOrder = _currentLayerOrder;
            _currentLayerOrder += _layerOrderInterval;

            baseView.Canvas.planeDistance = _currentDepth;
            baseView.Depth = _currentDepth;
            _views.Add(baseView);

            _currentDepth -= _interval;
            // The clamp keeps the counter at -10000 or above once more than 100 views are open
            // without being closed.
            if (_currentDepth < MIN_DEPTH)
            {
                _currentDepth = MIN_DEPTH;
            }

            ResortUI(baseView);
            // OnShow runs after the view is placed, so it sees its final depth and order; the
            // notification follows it.
            baseView.OnShow();

            Facade.Instance.SendNotification(path, baseView, "open");

            return baseView as T;
        }

        /// <summary>
        /// 打开view界面，即使之前已经打开也会展示
        /// </summary>
        public void OpenView(BaseView view, LayerType layerType = LayerType.UI)
        {
            if (view == null)
            {
                return;
            }

            view.LayerType = layerType;
            view.transform.SwitchLayer((int)layerType);

            if (layerType == LayerType.UI)
            {
                view.Canvas.worldCamera = UiCamera;
                view.Canvas.renderMode = RenderMode.ScreenSpaceCamera;
            }

            // ResortUI removes and then appends the view, so a view not yet in the list is added
            // to it here; the depth counters are not changed for it.
            ResortUI(view);
            view.OnShow();

            Facade.Instance.SendNotification(view.uiPath, view, "open");
        }

        /// <summary>
        /// 获取已经打开的指定view界面
        /// </summary>
        public T GetView<T>(string path, LayerType layerType = LayerType.UI) where T : BaseView
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            // Returns null when no view matches or when the match is not a T.
            BaseView view = TryGetView(path, layerType);

            if (view != null)
            {
                return view as T;
            }

            return null;
        }

        /// <summary>
        /// 获取已经打开的指定view界面
        /// </summary>
        public T GetView<T>(LayerType layerType = LayerType.UI) where T : BaseView
        {
            // The lookup compares the exact runtime type, so a subclass of T is not found.
            BaseView view = TryGetView<T>(layerType);

            if (view != null)
            {
                return view as T;
            }

            return null;
        }

        /// <summary>
        /// 隐藏view
        /// </summary>
        public void HideView(string path, LayerType layerType = LayerType.UI)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            BaseView view = TryGetView(path, layerType);

            if (view != null)
            {
                HideView(view);
            }
        }

        /// <summary>
        /// 隐藏view
        /// </summary>
        public void HideView(BaseView baseView)
        {
            if (baseView == null)
            {
                return;
            }

            // Hiding only moves the view to render layer 0 and calls OnHide. The view stays in the
            // list with its LayerType unchanged, so path lookups still find it and OpenView can
            // reuse it.
            baseView.transform.SwitchLayer(0);
            baseView.OnHide();
            Facade.Instance.SendNotification(baseView.uiPath, baseView, "hide");
        }

        /// <summary>
        /// 关闭指定路径的view界面
        /// </summary>
        public void CloseView(string path, LayerType layerType = LayerType.UI)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            BaseView view = TryGetView(path, layerType);

            if (view != null)
            {
                CloseView(view);
            }
        }

        /// <summary>
        /// 关闭指定类型的view界面
        /// </summary>
        public void CloseView<T>(LayerType layerType = LayerType.UI) where T : BaseView
        {
            BaseView view = TryGetView<T>(layerType);
            if (view != null)
            {
                CloseView(view);
            }
        }

        /// <summary>
        /// 关闭指定view界面 
        /// </summary>
        public void CloseView(BaseView baseView)
        {
            if (baseView == null)
            {
                return;
            }

            // Reverses the counter steps taken when a view was opened.
            _currentDepth += _interval;
            _currentLayerOrder -= _layerOrderInterval;

            _views.Remove(baseView);

            // Without an argument, ResortUI repacks the remaining views so their depths stay
            // contiguous from MAX_DEPTH.
            ResortUI();
            // OnClose and the notification run before Destroy, so listeners still get a live view
            // object.
            baseView.OnClose();
            Facade.Instance.SendNotification(baseView.uiPath, baseView, "close");
            Destroy(baseView.gameObject);
        }

        /// <summary>
        /// 关闭所有ui
        /// </summary>
        public void CloseAllViews()
        {
            // Iterates over a copy because CloseView removes entries from _views; only views in
            // the Normal sorting layer are closed, and the rest stay open.
            foreach (var view in new List<BaseView>(_views))
            {
                if (view.UISortingLayer == UISortingLayer.Normal)
                {
                    CloseView(view);
                }
            }
        }

        /// <summary>
        /// 重置分辨率
        /// </summary>
        public void ResetUICanvasScaler()
        {
            foreach (BaseView baseView in _views)
            {
                baseView.ResetCanvasScaler();
            }
        }

        #region 其他

        /// <summary>
        /// 将世界空间转换成UI空间坐标
        /// </summary>
        /// <param name="worldPos"></param>
        /// <returns></returns>
        public Vector3 WorldToUIPos(Vector3 worldPos)
        {
            // The world position is projected through AppMgr to the screen and then brought back
            // through the UI camera.
            Vector2 screenPos = SingletonMono<AppMgr>.Instance.WorldToScreenPoint(worldPos);
            return ScreenToUIPos(screenPos);
        }

        /// <summary>
        /// UIWorld 转换成UI空间坐标
        /// </summary>
        /// <param name="worldPos"></param>
        /// <returns></returns>
        public Vector3 UIWorldToUIPos(Vector3 worldPos)
        {
            Vector3 uiPos = worldPos;
            // Points already in the UI camera's world space only need the scale removed and z
            // flattened.
            uiPos /= SingletonMono<UIMgr>.Instance.CanvasScaleFactor;
            uiPos.z = 0;

            return uiPos;
        }

        /// <summary>
        /// 屏幕空间转UI空间坐标
        /// </summary>
        /// <param name="screenPos"></param>
        /// <returns></returns>
        public Vector3 ScreenToUIPos(Vector2 screenPos)
        {
            // The Vector2 becomes a point with z 0. Example: with a factor of 10 / 1080, a world y
            // of 2.5 becomes UI y 270.
            Vector3 uiPos = UiCamera.ScreenToWorldPoint(screenPos);
            uiPos /= SingletonMono<UIMgr>.Instance.CanvasScaleFactor;
            uiPos.z = 0;

            return uiPos;
        }

        /// <summary>
        /// 打印ui snapshoot
        /// </summary>
        public void LogSnapshoot()
        {
            Debugger.Log(GetSnapshoot());
        }

        /// <summary>
        /// 获取ui snapshoot
        /// </summary>
        /// <returns></returns>
        public string GetSnapshoot()
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine("ui snapshoot:[");

            foreach (var view in _views)
            {
                builder.AppendLine("\t" + view.gameObject.name);
            }

            // Removes the last character of the preceding line break so "]" follows the last view
            // name; with no views, the result is "ui snapshoot:[]".
            builder.Remove(builder.Length - 1, 1);
            builder.AppendLine("]");

            return builder.ToString();
        }

        #endregion

        #region 内部方法

        void OnApplicationPause(bool pause)
        {
            if (!pause)
            {
                // The method is called by name half a second after the app resumes from pause, so
                // the string must match the method name ResetUICanvasScaler.
                Invoke("ResetUICanvasScaler", 0.5f);
            }
        }

        private void Update()
        {
        }

        /// <summary>
        /// 获取当前显示的view的最顶层view
        /// </summary>
        /// <returns></returns>
        public BaseView GetTopView(UISortingLayer uiSortingLayer = UISortingLayer.Normal)
        {
            // Scans from the end of the list, which is the top, and returns the first view in the
            // given sorting layer, or null.
            for (int i = _views.Count - 1; i >= 0; i--)
            {
                BaseView view = _views[i];
                if (view.UISortingLayer == uiSortingLayer)
                {
                    return view;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches by path and LayerType property, searching from the top, so hidden views also
        /// match.
        /// </summary>
        private BaseView TryGetView(string path, LayerType layerType = LayerType.UI)
        {
            for (int i = _views.Count - 1; i >= 0; i--)
            {
                BaseView view = _views[i];
                if (view.uiPath == path && view.LayerType == layerType)
                {
                    return view;
                }
            }

            return null;
        }

        private BaseView TryGetView<T>(LayerType layerType = LayerType.UI) where T : BaseView
        {
            for (int i = _views.Count - 1; i >= 0; i--)
            {
                BaseView view = _views[i];
                if (view.GetType() == typeof(T) && view.LayerType == layerType)
                {
                    return view;
                }
            }

            return null;
        }

        /// <summary>
        /// Counts views with this path across all layer types.
        /// </summary>
        private int GetViewCount(string path)
        {
            int count = 0;
            for (int i = _views.Count - 1; i >= 0; i--)
            {
                if (_views[i].uiPath == path)
                {
                    count++;
                }
            }

            return count;
        }

        private void OnDestroy()
        {
            _views.Clear();
            _views = null;
        }

        /// <summary>
        /// Compares only UISortingLayer values and reports ties as equal, so lower layers come
        /// first in the list and are drawn below higher ones.
        /// </summary>
        private static int ViewSorting(BaseView x, BaseView y)
        {
            if (x.UISortingLayer < y.UISortingLayer)
            {
                return -1;
            }
            else if (x.UISortingLayer > y.UISortingLayer)
            {
                return 1;
            }

            return 0;
        }

        #endregion
    }
}
