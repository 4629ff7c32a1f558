// Stand-in for Cinemachine's brain and blend definition (the Cinemachine package is not available here).
using System;
using UnityEngine;

namespace Cinemachine
{
    [Serializable]
    public struct CinemachineBlendDefinition
    {
        public enum Style { Cut, EaseInOut, Linear }

        public Style m_Style;
        public float m_Time;

        public CinemachineBlendDefinition(Style style, float time) { m_Style = style; m_Time = time; }

        public float BlendTime => m_Style == Style.Cut ? 0f : m_Time;

        internal float Evaluate(float t) => m_Style == Style.EaseInOut ? t * t * (3f - 2f * t) : t;
    }

    /// <summary>
    /// Sits on the camera: each update puts its object at the pose of the live virtual camera (the enabled,
    /// active one with the highest priority). When the live camera changes to another while the brain runs,
    /// the pose blends from the last output over m_DefaultBlend's time (simulated time).
    /// </summary>
    public class CinemachineBrain : MonoBehaviour
    {
        public CinemachineBlendDefinition m_DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.EaseInOut, 2f);

        private CinemachineVirtualCameraBase _live;
        private bool _hadLive;
        private int _lastFrame = -1;
        private float _blendDuration;
        private float _blendElapsed;
        private Vector3 _fromPosition;
        private Quaternion _fromRotation;

        public bool IsBlending => _blendDuration > 0f && _blendElapsed < _blendDuration - 1e-4f;

        public void ManualUpdate() => UpdateFrame();

        private void LateUpdate() => UpdateFrame();

        private void OnDisable()
        {
            // A brain turned on again cuts to its camera: nothing is blended across a pause.
            _live = null;
            _hadLive = false;
            _blendDuration = 0f;
        }

        private void UpdateFrame()
        {
            bool newFrame = _lastFrame != Time.frameCount;
            _lastFrame = Time.frameCount;
            var live = CinemachineCore.Live();
            if (!ReferenceEquals(live, _live))
            {
                if (live != null && _hadLive && m_DefaultBlend.BlendTime > 0f)
                {
                    _fromPosition = transform.position;
                    _fromRotation = transform.rotation;
                    _blendDuration = m_DefaultBlend.BlendTime;
                    _blendElapsed = 0f;
                }
                else if (live != null)
                {
                    _blendDuration = 0f;
                }
                _live = live;
                _hadLive |= live != null;
            }
            if (live == null) return;
            var state = live.UpdateState();
            Vector3 pos = state.FinalPosition;
            Quaternion rot = state.FinalOrientation;
            if (_blendDuration > 0f)
            {
                if (newFrame) _blendElapsed += Time.deltaTime;
                if (_blendElapsed >= _blendDuration - 1e-4f) _blendDuration = 0f;
                else
                {
                    float t = m_DefaultBlend.Evaluate(Mathf.Clamp01(_blendElapsed / _blendDuration));
                    pos = Vector3.Lerp(_fromPosition, pos, t);
                    rot = Quaternion.Slerp(_fromRotation, rot, t);
                }
            }
            transform.SetPositionAndRotation(pos, rot);
        }
    }
}
