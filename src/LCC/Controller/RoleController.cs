/*
 * Manages the single player role in the LCC space: it creates the role from a prefab on first use,
 * places it at the born pose or the last saved pose, and keeps a marker that follows the mouse and
 * a marker at the clicked target. It reacts to LCCCtrlMgr load events. On an abnormal load begin
 * it may disable the role and cancel its auto-move, on load complete it resets to the born point,
 * and on reload it shows a spinner and waits for collision readiness before re-enabling the role.
 * Raycast notifications set a target that the role auto-moves to, and that marker hides when the
 * move ends. RolePos, RoleRotation, CameraPos and CameraRotation are shared state:
 * ResetToBornPoint and RemoveDefaultRole write them, and CreateRole and ResetToLastPoint read
 * them.
 */
using System;
using System.Collections;
using UnityEngine;
using DordaTra.Common.Observers;
using DordaTra.Common.Observers.Interfaces;
using DordaTra.LCC.App;
using DordaTra.LCC.Model;
using DordaTra.LCC.Res;

namespace DordaTra.LCC.Controller
{
    public class RoleController : SingletonMono<RoleController>
    {
        /// <summary>
        /// Hashed once when the class loads; Animator calls that take an int id can use these
        /// instead of the state names.
        /// </summary>
        public static int IDLE = Animator.StringToHash("idle");
        public static int WALK = Animator.StringToHash("walk");
        public static int RUN = Animator.StringToHash("run");
        public static int JUMP = Animator.StringToHash("jump");

        /// <summary>
        /// CreateRole loads the role prefab from "prefabs/" plus this name.
        /// </summary>
        [SerializeField]private string m_DefaultRoleName = "girl";
        private Role _defaultRole;
        
        [SerializeField]
        private GameObject m_RoleTargetTemplate;
        /// <summary>
        /// Set by CreateRole and cleared on every LCC load complete; ResetToLastPoint uses it to
        /// choose between restoring the saved pose and resetting to the born point.
        /// </summary>
        private bool _roleCreated = false;

        private GameObject _roleTargetMouseListener;
        private GameObject _roleTarget;
        /// <summary>
        /// Time.time of the last MouseFollow call, used to limit the mouse raycast to one per 0.05
        /// s.
        /// </summary>
        private float _lastTime = 0;

        /// <summary>
        /// True from the reload collision check until its callback; while set,
        /// OnLCCLoadBeginHandler does not disable the role.
        /// </summary>
        private bool _isWaitingCollision;
        /// <summary>
        /// Pose applied by CreateRole; overwritten from LCC attributes by ResetToBornPoint and with
        /// the role's last pose by RemoveDefaultRole.
        /// </summary>
        public Vector3 RolePos { get; set; } = Vector3.zero;
        public Quaternion RoleRotation { get; set; } = Quaternion.identity;
        // 角色的相机位置
        public Vector3 CameraPos { get; set; } = Vector3.zero;
        public Quaternion CameraRotation { get; set; } = Quaternion.identity;

        /// <summary>
        /// The role is created on first access. After RemoveDefaultRole destroys it, Unity's object
        /// equality makes the destroyed role compare equal to null, so the next access creates a
        /// new one at the saved pose.
        /// </summary>
        public Role DefaultRole
        {
            get
            {
                if (_defaultRole == null)
                {
                    this._defaultRole = CreateRole();
                }

                return _defaultRole;
            }
            private set => _defaultRole = value;
        }

        private void Awake()
        {
            // Registered in Awake so the singleton is set before Start methods run.
            SingletonMono<RoleController>.Instance = this;
        }

        void Start()
        {
            SingletonMono<LCCCtrlMgr>.Instance.OnLCCLoadBeginHandler += OnLCCLoadBeginHandler;
            SingletonMono<LCCCtrlMgr>.Instance.OnLCCLoadCompleteHandler += LCCLoadCompleteHandler;
            SingletonMono<LCCCtrlMgr>.Instance.OnLCCReloadCompleteHandler += OnLCCReloadCompleteHandler;
            // The RaycastLCC notification carries the hit point as a Notification<Vector3> body.
            Facade.Instance.RegisterObserver("RaycastLCC", RaycastLCCHandler);
        }

        void OnDestroy()
        {
            SingletonMono<LCCCtrlMgr>.Instance.OnLCCLoadBeginHandler -= OnLCCLoadBeginHandler;
            SingletonMono<LCCCtrlMgr>.Instance.OnLCCLoadCompleteHandler -= LCCLoadCompleteHandler;
            SingletonMono<LCCCtrlMgr>.Instance.OnLCCReloadCompleteHandler -= OnLCCReloadCompleteHandler;
            Facade.Instance?.RemoveObserver("RaycastLCC", RaycastLCCHandler);
        }

        /// <summary>
        /// Acts only when normal is false. The role is disabled only when the SDK supports
        /// collision and no collision wait is running; its auto-move is cancelled whenever a role
        /// exists.
        /// </summary>
        private void OnLCCLoadBeginHandler(bool normal)
        {
            if (!normal)
            {
                // LCC开始加载时禁用role脚本，避免角色在未加载的空间内下落
                if (_defaultRole != null)
                {
                    if (!_isWaitingCollision && SingletonMono<LCCCtrlMgr>.Instance.SdkSupportCollision)
                    {
                        _defaultRole.enabled = false;
                    }
                    // role看过去的LCC自动移动
                    CancelAutoMove();
                }
            }
        }

        /// <summary>
        /// Clearing _roleCreated makes ResetToLastPoint fall back to the born point until
        /// CreateRole runs again.
        /// </summary>
        private void LCCLoadCompleteHandler()
        {
            _roleCreated = false;
            _isWaitingCollision = false;
            ResetToBornPoint();
        }

        /// <summary>
        /// With a role and collision support, opens the spinner and asks LCCCtrlMgr whether
        /// collision is ready along a ray cast down the role's -up axis. Without collision support
        /// nothing happens here and the role keeps its enabled state.
        /// </summary>
        private void OnLCCReloadCompleteHandler()
        {
            if (_defaultRole != null && SingletonMono<LCCCtrlMgr>.Instance.SdkSupportCollision)
            {
                // 加载转菊花
                SingletonMono<UI.Controller.LoadingController>.Instance.OpenLoadingViewRotating();
                _isWaitingCollision = true;
                Ray ray = new Ray(_defaultRole.transform.position, -_defaultRole.transform.up);
                SingletonMono<LCCCtrlMgr>.Instance.CheckCollisionReady(ray,CheckCollisionReadyHandler, 10f);
            }
        }

        /// <summary>
        /// ready is only logged; both outcomes go through ResetRoleStatus.
        /// </summary>
        void CheckCollisionReadyHandler(bool ready)
        {
            Debugger.Log($"碰撞准备完毕：{ready}");
            // A timeout lets the role go as well, so the spinner never stays open.
            ResetRoleStatus();
        }


        /// <summary>
        /// Re-enables a role disabled by OnLCCLoadBeginHandler, closes the loading view and ends
        /// the collision wait.
        /// </summary>
        private void ResetRoleStatus()
        {
            if (_defaultRole != null)
            {
                _defaultRole.enabled = true;
            }
            SingletonMono<UI.Controller.LoadingController>.Instance.CloseLoadingView();
            _isWaitingCollision = false;
        }
        
        /// <summary>
        /// Ignored unless the app is in the Avatar perspective; otherwise the body is the hit point
        /// where the target marker goes and the role auto-moves.
        /// </summary>
        private void RaycastLCCHandler(INotification arg)
        {
            if (SingletonMono<AppMgr>.Instance.PerspectiveType != PerspectiveType.Avatar)
            {
                return;
            }
            var notification = arg as Notification<Vector3>;
            Debugger.Log($"raycast:{notification.Body}");
            // 创建role的目标点标识物
            CreateRoleTarget(notification.Body);
              
        }
        

        /// <summary>
        /// 
        /// 创建对象角色对象
        /// 
        /// </summary>
        public Role CreateRole()
        {
            // Instantiates under this controller's transform; with the default name "girl" the
            // prefab path is "prefabs/girl".
            Role role = GameObjectExtension.GenerateCopy<Role>(SingletonMono<ResMgr>.Instance.Load<GameObject>("prefabs/"+ m_DefaultRoleName), transform);
            role.transform.position = RolePos;
            role.transform.rotation = RoleRotation;
            role.tag = "Player";
            role.gameObject.layer = (int)LayerType.Player;
            // When the role's auto-move ends, the click target marker is hidden.
            role.AutoMoveCompleteHandler += OnRoleAutoMoveCompleteHandler;

            // The mouse marker and the click target are both copies of m_RoleTargetTemplate;
            // RemoveDefaultRole destroys both.
            _roleTargetMouseListener = GameObjectExtension.GenerateCopy(m_RoleTargetTemplate, transform);
            
            // LCC raycasting is on while a role exists; RemoveDefaultRole turns it off.
            SingletonMono<LCCCtrlMgr>.Instance.Raycastable = true;
            
            // Stopping first keeps a single MouseListenerCoroutine running when the role is
            // created again. Unity stops a coroutine by name only if it was started by name, so
            // both calls use the string.
            StopCoroutine("MouseListenerCoroutine");
            StartCoroutine("MouseListenerCoroutine");
            _roleCreated = true;
            return role;
        }
        /// <summary>
        /// 角色自动移动结束回调
        /// </summary>
        /// <param name="finished"></param>
        void OnRoleAutoMoveCompleteHandler(bool finished)
        {
            HideRoleTarget();
        }

        /// <summary>
        /// Saves the role's pose and the current camera pose before destroying the role, so the
        /// next DefaultRole access recreates it where it stood and ResetToLastPoint can restore the
        /// camera.
        /// </summary>
        public void RemoveDefaultRole()
        {
            if (_defaultRole != null)
            {
                RolePos = _defaultRole.transform.position;
                RoleRotation = _defaultRole.transform.rotation;
                CameraPos = SingletonMono<AppMgr>.Instance.CameraPos;
                CameraRotation = SingletonMono<AppMgr>.Instance.CameraRotation;
                Destroy(_defaultRole.gameObject);
            }

            if (_roleTargetMouseListener)
            {
                Destroy(_roleTargetMouseListener);
            }

            if (_roleTarget)
            {
                Destroy(_roleTarget);
            }
            
            StopCoroutine("MouseListenerCoroutine");
            SingletonMono<LCCCtrlMgr>.Instance.Raycastable = false;
        }

        /// <summary>
        /// Reads the born pose and camera pose from LCCAttrs.role, converts each from LCC object
        /// space to world space and moves the free-look camera. When LCCAttrs is null nothing is
        /// changed. Any exception falls back to the zero position, the identity rotation and the
        /// default camera.
        /// </summary>
        public void ResetToBornPoint()
        {
            try
            {
                if (SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs != null)
                {
                    RolePos =
                        SingletonMono<LCCCtrlMgr>.Instance.LCCObjectToWorldSpace(
                            SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs.role.position.ToVector3());
                    RoleRotation =
                        SingletonMono<LCCCtrlMgr>.Instance.LCCObjectToWorldSpace(
                            SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs.role.rotation.ToQuaternion());
                    Vector3 cameraPosition =
                        SingletonMono<LCCCtrlMgr>.Instance.LCCObjectToWorldSpace(
                            SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs.role.cameraPosition.ToVector3());
                    Quaternion cameraRotation =
                        SingletonMono<LCCCtrlMgr>.Instance.LCCObjectToWorldSpace(
                            SingletonMono<LCCCtrlMgr>.Instance.LCCAttrs.role.cameraRotation.ToQuaternion());
                    CameraPos = cameraPosition;
                    CameraRotation = cameraRotation;
                    
                    SingletonMono<AppMgr>.Instance.SetFreeLookCameraTransform(cameraPosition,cameraRotation);
                }
            }
            catch (Exception e)
            {
                Debugger.LogWarning("there is no role point data");
                RolePos = Vector3.zero;
                RoleRotation = Quaternion.identity;
                CameraPos = Vector3.zero;
                CameraRotation = Quaternion.identity;
                SingletonMono<AppMgr>.Instance.SetDefaultFreeLookCameraTransform();
            }
            
            // An existing role is moved to the resulting pose and its status is reset.
            if (_defaultRole != null)
            {
                _defaultRole.transform.position = RolePos;
                _defaultRole.transform.rotation = RoleRotation;
                _defaultRole.ResetStatus();
            }
        }


      /// <summary>
      /// Has no effect until CreateRole has made the mouse marker.
      /// </summary>
      public void ShowRoleTargetMouse(bool show)
      {
        if (_roleTargetMouseListener != null)
        {
          _roleTargetMouseListener.SetActive(show);
        }
      }
        

        public void ResetToLastPoint()
        {
            if (_roleCreated)
            {
                if (_defaultRole != null)
                {
                    // Makes the role kinematic for 0.5 s while it is moved, then
                    // ResetKinematicFalse restores physics. A role that is already kinematic is
                    // left as it is and no timer is set.
                    if (!_defaultRole.IsKinematic)
                    {
                        _defaultRole.IsKinematic = true;
                        Invoke("ResetKinematicFalse", 0.5f);
                    }

                    _defaultRole.transform.position = RolePos;
                    _defaultRole.transform.rotation = RoleRotation;
                    SingletonMono<AppMgr>.Instance.SetFreeLookCameraTransform(CameraPos, CameraRotation);
                }

              

            }
            else
            {
                ResetToBornPoint();
            }
        }

        public void CancelAutoMove()
        {
            if (_defaultRole != null)
            {
                _defaultRole.CancelAutoMove();
            }
        }
        

        void ResetKinematicFalse()
        {
            if (_defaultRole != null)
            {
                _defaultRole.IsKinematic = false;
            }
        }

        /// <summary>
        /// Creates the click target marker once and reuses it; each hit moves it to pos and starts
        /// the role's auto-move there if a role exists.
        /// </summary>
        void CreateRoleTarget(Vector3 pos)
        {
            if (_roleTarget == null)
            {
                _roleTarget = GameObjectExtension.GenerateCopy(m_RoleTargetTemplate,transform);
            }
            _roleTarget.SetActive(true);
            _roleTarget.transform.position = pos;
            _defaultRole?.AutoMoveTarget(pos);
        }
        
        void HideRoleTarget()
        {
            if (_roleTarget != null)
            {
                _roleTarget.SetActive(false);
            }
        }

        /// <summary>
        /// Runs every frame until stopped but raycasts only when more than 0.05 s have passed. For
        /// example, at 60 fps (about 16.7 ms per frame) it raycasts about every fourth frame.
        /// </summary>
        IEnumerator MouseListenerCoroutine()
        {
            while(true)
            {
                if(Time.time - _lastTime > 0.05f)
                {
                    MouseFollow(Input.mousePosition);
                    _lastTime = Time.time;
                }
                yield return null;
            }
        }

        /// <summary>
        /// On a miss the mouse marker stays where it was.
        /// </summary>
        void MouseFollow(Vector3 mousePos)
        {
            if (SingletonMono<LCCCtrlMgr>.Instance.Raycast(mousePos,out Vector3 pos))
            {
                if(_roleTargetMouseListener != null)
                {
                    _roleTargetMouseListener.transform.position = pos;
                }
            }
        }

        float CalcRoleTargetScale(Transform target)
        {
            // 0 . 透视投影:   10像素的红点，放远了也要显示为红点的样式
            // 公式：屏幕长 / 相机视野夹角 == 相机到目标位置的距离 / 映射边界宽
            // 推导公式：映射边界宽 = 相机到目标距离 * 2 * tan(相机视野夹角 / 2)
            
            float distance = Vector3.Distance(target.position, SingletonMono<AppMgr>.Instance.CameraPos);
            // The distance is measured to AppMgr.CameraPos, and the vertical field of view is
            // taken from the main camera.
            float fieldOfView = SingletonMono<AppMgr>.Instance.MainCamera.fieldOfView;
            float fieldOfViewRad = fieldOfView * Mathf.Deg2Rad;
            float mappingRange = 2 * distance * Mathf.Tan(fieldOfViewRad / 2);
            
            // Example: distance 10 and fieldOfView 60 give mappingRange = 2 * 10 * tan(30°) ≈
            // 11.55; with Screen.height 1080 the result is 200 / 1080 * 11.55 ≈ 2.14.
            return (200f / Screen.height) * mappingRange;
        }
    }
}
