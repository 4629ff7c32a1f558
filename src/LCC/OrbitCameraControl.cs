/*
 * Holds the orbit state and rebuilds this object's transform from it whenever a setter or the
 * per-frame input changes it. Input is read only while control is active, and presses and the
 * wheel over UI are ignored. A change from input applies the transform once and raises
 * OnOperateHandler, while the setters apply without raising it.
 */
using System;
using Cinemachine;
using UnityEngine;
using DordaTra.Common.Utils;
using DordaTra.LCC.App;

namespace DordaTra.LCC
{
    /// <summary>
    /// Orbit camera: a pivot, a distance and a rotation place the virtual camera on this object,
    /// which the brain puts on the main camera. A left drag turns around the pivot, a right or
    /// middle drag moves the pivot, the wheel changes the distance.
    /// </summary>
    [RequireComponent(typeof(CinemachineVirtualCamera))]
    public class OrbitCameraControl : MonoBehaviour
    {
        [SerializeField] private float m_RotateSpeed = 0.2f;
        [SerializeField] private float m_ZoomSpeed = 1f;
        [SerializeField] private float m_MinDistance = 0.1f;
        [SerializeField] private float m_MaxDistance = 1000f;
        [SerializeField] private float m_MaxPitch = 89f;

        private Vector3 _position;
        private float _distance = 1f;
        /// <summary>
        /// Pitch is in x and yaw in y; z stays zero because SetRotation and the input both leave it
        /// at zero.
        /// </summary>
        private Vector3 _euler;
        private bool _controlActive;
        private bool _rotating;
        private bool _panning;
        private Vector3 _lastMouse;

        /// <summary>
        /// Raised when the user's input has moved or turned the camera.
        /// </summary>
        public event Action OnOperateHandler;

        /// <summary>
        /// Pivot translation speed from 0 to 1.
        /// </summary>
        public float TranslateSpeed { get; set; } = 0.12f;

        public Vector3 TargetPosition => _position;

        public Quaternion TargetRotation => Quaternion.Euler(_euler);

        public void SetPosition(Vector3 position)
        {
            _position = position;
            Apply();
        }

        public void SetDistance(float distance)
        {
            _distance = Mathf.Clamp(distance, m_MinDistance, m_MaxDistance);
            Apply();
        }

        public void SetRotation(Vector3 euler)
        {
            // Pitch is folded into -180..180 so that the input clamp to ±m_MaxPitch works on a
            // signed value; yaw is stored as given.
            _euler = new Vector3(SignedAngle(euler.x), euler.y, 0f);
            Apply();
        }

        public void SetControlActive(bool active)
        {
            _controlActive = active;
            _rotating = false;
            _panning = false;
        }

        private static float SignedAngle(float angle)
        {
            // C#'s % keeps the dividend's sign, so 350 folds to -10, -370 to -10, and 190 to -170.
            angle %= 360f;
            return angle > 180f ? angle - 360f : angle < -180f ? angle + 360f : angle;
        }

        private void Apply()
        {
            Quaternion rotation = TargetRotation;
            transform.rotation = rotation;
            // The camera sits _distance behind the pivot along its own forward axis, so it always
            // faces the pivot; with zero angles and distance 5 it sits at pivot minus (0, 0, 5).
            transform.position = _position - rotation * Vector3.forward * _distance;
        }

        private void Start()
        {
            TranslateSpeed = AppMgr.Instance.Info.translationSpeed;
        }

        private void Update()
        {
            if (!_controlActive)
            {
                return;
            }
            Vector3 mouse = Input.mousePosition;
            bool overUI = UIUtil.IsPointerOverUIObject(mouse);
            if (Input.GetMouseButtonDown(0) && !overUI)
            {
                _rotating = true;
                _lastMouse = mouse;
            }
            if ((Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2)) && !overUI)
            {
                _panning = true;
                _lastMouse = mouse;
            }
            if (Input.GetMouseButtonUp(0))
            {
                _rotating = false;
            }
            if (Input.GetMouseButtonUp(1) || Input.GetMouseButtonUp(2))
            {
                _panning = false;
            }

            bool operated = false;
            // Because _lastMouse is updated every frame, drag holds only this frame's movement and
            // is zero on the frame of the press.
            Vector3 drag = mouse - _lastMouse;
            _lastMouse = mouse;
            if (_rotating && drag != Vector3.zero)
            {
                // Moving the mouse up lowers pitch; at speed 0.2 a 50-pixel drag turns the camera
                // 10 degrees.
                _euler.x = Mathf.Clamp(_euler.x - drag.y * m_RotateSpeed, -m_MaxPitch, m_MaxPitch);
                _euler.y += drag.x * m_RotateSpeed;
                operated = true;
            }
            if (_panning && drag != Vector3.zero)
            {
                // Pixels move the pivot in the view plane, scaled by the distance and the speed.
                float scale = _distance * Mathf.Lerp(0.0005f, 0.01f, TranslateSpeed);
                // With TranslateSpeed 0.12 the factor is about 0.00164, so at distance 10 a
                // 100-pixel drag moves the pivot about 1.64 units against the mouse direction.
                _position -= (transform.right * drag.x + transform.up * drag.y) * scale;
                operated = true;
            }
            float wheel = Input.GetAxis("Mouse ScrollWheel");
            if (wheel != 0f && !overUI)
            {
                // Wheel 0.1 at zoom speed 1 multiplies the distance by 0.9; a wheel value of 1 or
                // more gives zero or less, which the clamp raises to m_MinDistance.
                _distance = Mathf.Clamp(_distance * (1f - wheel * m_ZoomSpeed), m_MinDistance, m_MaxDistance);
                operated = true;
            }
            if (operated)
            {
                Apply();
                OnOperateHandler?.Invoke();
            }
        }
    }
}
