/*
 * Supplies Cinemachine with mouse-look input. A left drag that starts off UI records the pointer's
 * movement each frame, and GetAxisValue turns that movement into axis values.
 */
using System.Collections;
using Cinemachine;
using UnityEngine;
using DordaTra.Common.Utils;

namespace DordaTra.LCC
{
    public class FreeLookInputAxisProvider : MonoBehaviour, AxisState.IInputAxisProvider
    {
        [Range(0.001f, 1f)]
        [SerializeField]
        private float m_RotateSpeed = 0.3f;
        
        [Range(1, 100f)]
        [SerializeField]
        private float m_ScrollSpeed = 50f;
        
        [Range(0.5f, 5f)]
        [SerializeField]
        private float m_ScrollDampen = 1.5f;

        private bool _isRotate;
        private Vector3 _mouseStart;
        private Vector3 _offset;
        private bool _isScroll;
        private float _scrollValue;
        private Coroutine _coroutine;

        public float GetAxisValue(int axis)
        {
            // Axis 0 is horizontal and 1 vertical; any other axis reads zero. Values are negated
            // and scaled: a 20-pixel drag right with speed 0.3 returns -6 on axis 0.
            switch (axis)
            {
                case 0:
                    return -_offset.x * m_RotateSpeed;
                case 1:
                    return -_offset.y * m_RotateSpeed;
                default:
                    return 0;
            }
        }

        private void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                // Returning here skips the rest of this frame's Update, so no rotation starts from
                // a press over UI.
                if (UIUtil.IsPointerOverUIObject(Input.mousePosition))
                    return;
                _isRotate = true;
                _mouseStart = Input.mousePosition;
            }

            if (_isRotate && Input.GetMouseButton(0))
            {
                // _mouseStart advances every frame, so _offset is only the latest frame's movement
                // and drops to zero when the pointer holds still.
                _offset = Input.mousePosition - _mouseStart;
                _mouseStart = Input.mousePosition;
            }

            if (Input.GetMouseButtonUp(0))
            {
                // Release zeroes the offset so the camera stops turning instead of repeating the
                // last delta.
                _isRotate = false;
                _offset = Vector3.zero;
            }
        }

        private IEnumerator ScrollDampenCoroutine(float scroll)
        {
            if (scroll > 0)
            {
                while (scroll > 0.01f)
                {
                    scroll = Mathf.Lerp(scroll, 0, Time.deltaTime * m_ScrollDampen);
                    _scrollValue = scroll;
                    yield return null;
                }
            }
            else
            {
                while (scroll < -0.01f)
                {
                    scroll = Mathf.Lerp(scroll, 0, Time.deltaTime * m_ScrollDampen);
                    _scrollValue = scroll;
                    yield return null;
                }
            }
            _isScroll = false;
        }
    }
}
