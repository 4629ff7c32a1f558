using UnityEngine;
using UnityEngine.UI;
using DordaTra.LCC.App;

namespace DordaTra.LCC.UI
{
    /// <summary>
    /// A view that UIMgr opens from a prefab path, sorts by depth and closes. Initialize runs once,
    /// when the view is created; OnShow runs at every open, OnHide at every hide.
    /// </summary>
    public abstract class BaseView : MonoBehaviour
    {
        public const string PATH = "";

        private Canvas _canvas;

        /// <summary>
        /// The path the view is opened from; UIMgr finds open views by it.
        /// </summary>
        public abstract string uiPath { get; }

        public int Depth { get; set; }

        public LayerType LayerType { get; set; } = LayerType.UI;

        public virtual UISortingLayer UISortingLayer => UISortingLayer.Normal;

        /// <summary>
        /// How many instances of the view may be open at once; with 1 an open view is reused.
        /// </summary>
        public virtual int MultiMax => 1;

        /// <summary>
        /// The Canvas on the view's root object (added when the prefab has none).
        /// </summary>
        public Canvas Canvas
        {
            get
            {
                if (_canvas == null)
                {
                    _canvas = GetComponent<Canvas>() ?? gameObject.AddComponent<Canvas>();
                }
                return _canvas;
            }
        }

        public static T Open<T>(string path, LayerType layerType = LayerType.UI) where T : BaseView
        {
            return UIMgr.Instance.OpenView<T>(path, layerType);
        }

        public static T Get<T>(LayerType layerType = LayerType.UI) where T : BaseView
        {
            return UIMgr.Instance.GetView<T>(layerType);
        }

        public static void Close<T>(LayerType layerType = LayerType.UI) where T : BaseView
        {
            UIMgr.Instance.CloseView<T>(layerType);
        }

        /// <summary>
        /// Brings the open view of type T to the top; nothing when none is open.
        /// </summary>
        public static void SetTop<T>(LayerType layerType = LayerType.UI) where T : BaseView
        {
            T view = Get<T>(layerType);
            if (view != null)
            {
                UIMgr.Instance.SetTop(view, layerType);
            }
        }

        protected virtual void Awake()
        {
            Initialize();
        }

        protected virtual void Initialize()
        {
        }

        public virtual void OnShow()
        {
        }

        public virtual void OnHide()
        {
        }

        public virtual void OnClose()
        {
        }

        /// <summary>
        /// Called when a view that is already open as many times as MultiMax allows is reused.
        /// </summary>
        public virtual void OnReset()
        {
        }

        /// <summary>
        /// Fits the view's CanvasScaler to the application's resolution.
        /// </summary>
        public virtual void ResetCanvasScaler()
        {
            CanvasScaler canvasScaler = GetComponent<CanvasScaler>();
            if (canvasScaler != null)
            {
                canvasScaler.referenceResolution = UIMgr.Instance.Resolution;
            }
        }

        public void Close()
        {
            UIMgr.Instance.CloseView(this);
        }

        public void Hide()
        {
            UIMgr.Instance.HideView(this);
        }
    }
}
