using System;
using Cinemachine;
using UnityEngine;
using DordaTra.LCC.App;

namespace DordaTra.LCC.Controller
{
    /// <summary>
    /// The avatar: it walks to a target point over the frames, its animator running meanwhile, and
    /// gives the avatar camera the point to follow.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class Role : MonoBehaviour
    {
        /// <summary>
        /// Walking speed in m/s when the settings give none.
        /// </summary>
        [SerializeField] private float m_WalkSpeed = 1.4f;
        [SerializeField] private float m_ArriveDistance = 0.05f;
        /// <summary>
        /// The point the avatar camera follows and looks at, at head height.
        /// </summary>
        [SerializeField] private Transform m_CameraTarget;

        private Animator _animator;
        private CinemachineFreeLook _cinemachineFreeLook;
        private bool _autoMoving;
        private Vector3 _autoMoveTarget;

        /// <summary>
        /// Raised when a walk ends: true when the target was reached, false when it was cancelled.
        /// </summary>
        public event Action<bool> AutoMoveCompleteHandler;

        public bool IsKinematic { get; set; } = true;

        public bool SdkSupportCollision { get; set; }

        public bool IsAutoMoving => _autoMoving;

        public CinemachineFreeLook CinemachineFreeLook
        {
            get { return _cinemachineFreeLook; }
            set
            {
                _cinemachineFreeLook = value;
                if (value != null)
                {
                    value.Follow = m_CameraTarget;
                    value.LookAt = m_CameraTarget;
                }
            }
        }

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        public void AutoMoveTarget(Vector3 target)
        {
            _autoMoveTarget = target;
            _autoMoving = true;
            _animator.SetBool(RoleController.RUN, true);
        }

        public void CancelAutoMove()
        {
            if (!_autoMoving)
            {
                return;
            }
            StopMoving();
            AutoMoveCompleteHandler?.Invoke(false);
        }

        public void ResetStatus()
        {
            StopMoving();
        }

        private void StopMoving()
        {
            _autoMoving = false;
            _animator.SetBool(RoleController.RUN, false);
        }

        private void Update()
        {
            if (!_autoMoving)
            {
                return;
            }
            float speed = AppMgr.Instance.Info.movingSpeed > 0f ? AppMgr.Instance.Info.movingSpeed : m_WalkSpeed;
            Vector3 position = transform.position;
            Vector3 toTarget = _autoMoveTarget - position;
            Vector3 flat = new Vector3(toTarget.x, 0f, toTarget.z);
            float step = speed * Time.deltaTime;
            // The walk is along the ground plane; the height follows the path to the target.
            if (flat.magnitude <= Mathf.Max(step, m_ArriveDistance))
            {
                transform.position = _autoMoveTarget;
                StopMoving();
                AutoMoveCompleteHandler?.Invoke(true);
                return;
            }
            float part = step / flat.magnitude;
            transform.rotation = Quaternion.LookRotation(flat);
            transform.position = position + toTarget * part;
        }
    }
}
