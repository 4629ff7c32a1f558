/*
 * Provides the edit panel for moving or rotating the whole scene object with a runtime gizmo
 * handle, and for resetting it. ShowEditor switches the panel and handle on or off. The move and
 * rotate buttons toggle the handle's mode, tracked by _isMove and _isRotate and mirrored by two
 * highlight images. While the editor is shown, handle drags write the new position and rotation to
 * LCCCtrlMgr and turn off camera control for the length of the drag. OnClose unsubscribes the
 * handle events and removes the handle.
 */
using UnityEngine;
using UnityEngine.UI;
using RuntimeGizmos;
using DordaTra.LCC.App;
using DordaTra.LCC.UI.Controller;
using DordaTra.LCC.Axis.Controller;

namespace DordaTra.LCC.UI.View
{
    public class PLYView : BaseView
    {
        ///////
        // Static Logic & Data
        //

        public const string PATH = "ui/ply/ply_view";

        public static PLYView OpenView() => Open<PLYView>(PATH, App.LayerType.UI);

        ///
        // Instance Logic & Data
        //
        
        public override string uiPath => PATH;

        /// <summary>
        /// Panel that holds the handle buttons; ShowEditor shows and hides it.
        /// </summary>
        [SerializeField] private RectTransform m_EditRoot;
        [SerializeField] private Button m_MoveBtn;
        [SerializeField] private Button m_RotateBtn;
        [SerializeField] private Button m_ResetBtn;
        [SerializeField] private Image m_MoveSelectedImg;
        [SerializeField] private Image m_RotateSelectedImg;

        /// <summary>
        /// Gates the three axis handlers, so handle events that arrive while the editor is hidden
        /// change nothing.
        /// </summary>
        private bool _isShow;
        /// <summary>
        /// After any button handler at most one of _isMove and _isRotate is true; both are false
        /// once the selected button is clicked again.
        /// </summary>
        private bool _isMove;
        private bool _isRotate;

        protected override void Initialize()
        {
            base.Initialize();

            // The view starts in Move mode with its highlight on, which matches the Move type that
            // CreateAxis sets.
            _isMove = true;
            _isRotate = false;
            m_MoveSelectedImg.gameObject.SetActive(true);
            m_RotateSelectedImg.gameObject.SetActive(false);
        }

        private void Start()
        {
            m_MoveBtn.onClick.AddListener(OnMoveBtnClickHandler);
            m_RotateBtn.onClick.AddListener(OnRotateBtnClickHandler);
            m_ResetBtn.onClick.AddListener(OnResetBtnClickHandler);

            // These handle events are subscribed here and unsubscribed in OnClose.
            AxisController.Instance.OnAxisChangedHandler += OnAxisChangedHandler;
            AxisController.Instance.OnAxisOperateStartHandler += OnAxisOperateStartHandler;
            AxisController.Instance.OnAxisOperateFinishHandler += OnAxisOperateFinishHandler;
        }

        public override void OnClose()
        {
            base.OnClose();

            AxisController.Instance.OnAxisChangedHandler -= OnAxisChangedHandler;
            AxisController.Instance.OnAxisOperateStartHandler -= OnAxisOperateStartHandler;
            AxisController.Instance.OnAxisOperateFinishHandler -= OnAxisOperateFinishHandler;

            // Removing the handle on close means no gizmo stays attached to the scene object after
            // the view is gone.
            RemoveAxis();
        }

        #region Axis Handler
        // 创建轴
        private void CreateAxis()
        {
            AxisController.Instance.CreateAxis(LCCCtrlMgr.Instance.transform);
            // Scaling is off, so the handle only moves and rotates; OnAxisChangedHandler ignores
            // its scale argument.
            AxisController.Instance.TransformType = TransformType.Move;
            AxisController.Instance.Scalable = false;
        }

        // 轴改变
        private void OnAxisChangedHandler(Vector3 pos, Quaternion rotation, Vector3 scale)
        {
            if (_isShow)
            {
                LCCCtrlMgr.Instance.Position = pos;
                LCCCtrlMgr.Instance.Rotation = rotation;
            }
        }

        // 操作轴开始
        private void OnAxisOperateStartHandler()
        {
            if (_isShow)
            {
                // Camera control stays off from the start of a handle drag until
                // OnAxisOperateFinishHandler turns it back on, so the drag does not also move the
                // camera.
                AppMgr.Instance.CameraOperateEnable = false;
            }
        }

        // 操作轴结束
        private void OnAxisOperateFinishHandler()
        {
            if (_isShow)
            {
                AppMgr.Instance.CameraOperateEnable = true;
            }
        }

        // 移除轴
        private void RemoveAxis()
        {
            AxisController.Instance.RemoveAxis(LCCCtrlMgr.Instance.transform);
        }
		#endregion

		// 显示编辑界面
		public void ShowEditor(bool show)
        {
            _isShow = show;
            if (show)
            {
                // The handle is attached to the scene object's transform, so dragging it moves the
                // whole point cloud. CreateAxis gives it Move, so the buttons show Move again.
                CreateAxis();
                _isMove = true;
                _isRotate = false;
                m_MoveSelectedImg.gameObject.SetActive(true);
                m_RotateSelectedImg.gameObject.SetActive(false);

                m_EditRoot.gameObject.SetActive(true);
            }
            else
            {
                // Hiding removes the handle; a later ShowEditor(true) creates a new one.
                RemoveAxis();
                m_EditRoot.gameObject.SetActive(false);
            }
        }

        #region 坐标轴按钮
        private void OnMoveBtnClickHandler()
        {
            // Clicking Move while it is already selected removes the handle and clears the
            // selection, leaving no mode active.
            if (_isMove)
            {
                RemoveAxis();
                _isMove = false;
                m_MoveSelectedImg.gameObject.SetActive(false);
            }
            else
            {
                // _isMove is false here, so a new handle is created unless Rotate is the selected
                // mode. After Move was deselected, the type is still Move, so CreateAxis runs;
                // when Rotate is selected, the existing handle just switches to Move below.
                if ((!_isMove && AxisController.Instance.TransformType == TransformType.Move)
                    || (!_isRotate && AxisController.Instance.TransformType == TransformType.Rotate))
                {
                    // 新建
                    CreateAxis();
                }
                m_MoveSelectedImg.gameObject.SetActive(true);
                m_RotateSelectedImg.gameObject.SetActive(false);
                // The type is set after CreateAxis, which always resets it to Move.
                AxisController.Instance.TransformType = TransformType.Move;
                _isMove = true;
                _isRotate = false;
            }
        }

        private void OnRotateBtnClickHandler()
        {
            if (_isRotate)
            {
                RemoveAxis();
                _isRotate = false;
                m_RotateSelectedImg.gameObject.SetActive(false);
            }
            else
            {
                // Mirror of the Move case: _isRotate is false here, so a new handle is created
                // unless Move is the selected mode, in which case the existing handle switches to
                // Rotate.
                if ((!_isRotate && AxisController.Instance.TransformType == TransformType.Rotate)
                    || (!_isMove && AxisController.Instance.TransformType == TransformType.Move))
                {
                    // 新建
                    CreateAxis();
                }
                m_MoveSelectedImg.gameObject.SetActive(false);
                m_RotateSelectedImg.gameObject.SetActive(true);
                // This must follow CreateAxis, because otherwise a newly created handle would stay
                // in Move mode.
                AxisController.Instance.TransformType = TransformType.Rotate;
                _isRotate = true;
                _isMove = false;
            }
        }

        private void OnResetBtnClickHandler()
        {
            // After the scene object's transform is reset, the handle is synchronized so it
            // matches the reset pose.
            LCCCtrlMgr.Instance.ResetLCCTransform();
            AxisController.Instance.SynchronousAxis();
        }
		#endregion
	}
}
