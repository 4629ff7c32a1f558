// Stand-in for Cinemachine's FreeLook camera and AxisState (the Cinemachine package is not available here).
using System;
using UnityEngine;

namespace Cinemachine
{
    /// <summary>An input-driven value: Value moves by input * m_MaxSpeed per second, wrapped or clamped to its range.</summary>
    [Serializable]
    public struct AxisState
    {
        /// <summary>A component on the camera's object that feeds its axes: 0 = X, 1 = Y.</summary>
        public interface IInputAxisProvider
        {
            float GetAxisValue(int axis);
        }

        public float Value;
        public float m_MaxSpeed;
        public string m_InputAxisName;
        public float m_InputAxisValue;
        public bool m_InvertInput;
        public float m_MinValue;
        public float m_MaxValue;
        public bool m_Wrap;

        public AxisState(float minValue, float maxValue, bool wrap, float maxSpeed, string name, bool invert, float value)
        {
            m_MinValue = minValue; m_MaxValue = maxValue; m_Wrap = wrap; m_MaxSpeed = maxSpeed;
            m_InputAxisName = name; m_InvertInput = invert; m_InputAxisValue = 0f; Value = value;
        }

        /// <summary>Reads the input (the provider's axis, else the named input axis) and moves Value by it.</summary>
        internal void Update(float deltaTime, IInputAxisProvider provider, int axis)
        {
            if (provider != null) m_InputAxisValue = provider.GetAxisValue(axis);
            else if (!string.IsNullOrEmpty(m_InputAxisName)) m_InputAxisValue = Input.GetAxis(m_InputAxisName);
            float input = m_InvertInput ? -m_InputAxisValue : m_InputAxisValue;
            Value = Clamp(Value + input * m_MaxSpeed * deltaTime);
        }

        internal float Clamp(float v)
        {
            if (!m_Wrap) return Mathf.Clamp(v, m_MinValue, m_MaxValue);
            float range = m_MaxValue - m_MinValue;
            return range > 0f ? m_MinValue + Mathf.Repeat(v - m_MinValue, range) : v;
        }
    }

    /// <summary>
    /// Three orbits (top, middle, bottom) around Follow: the X axis is the heading in degrees around world up,
    /// the Y axis (0 bottom .. 1 top) picks the height and radius between the orbits; the camera looks at LookAt.
    /// </summary>
    public class CinemachineFreeLook : CinemachineVirtualCameraBase
    {
        [Serializable]
        public struct Orbit
        {
            public float m_Height;
            public float m_Radius;
            public Orbit(float h, float r) { m_Height = h; m_Radius = r; }
        }

        public Orbit[] m_Orbits = { new Orbit(4.5f, 1.75f), new Orbit(2.5f, 3f), new Orbit(0.4f, 1.3f) };
        public AxisState m_XAxis = new AxisState(-180f, 180f, true, 300f, "Mouse X", false, 0f);
        public AxisState m_YAxis = new AxisState(0f, 1f, false, 2f, "Mouse Y", true, 0.5f);

        private Transform _follow;
        private Transform _lookAt;
        private Quaternion _forcedRotation = Quaternion.identity;

        public override Transform Follow { get { return _follow; } set { _follow = value; } }
        public override Transform LookAt { get { return _lookAt; } set { _lookAt = value; } }

        /// <summary>Puts the camera at pos: the axes are set to the orbit point nearest to it around Follow.</summary>
        public override void ForceCameraPosition(Vector3 pos, Quaternion rot)
        {
            _forcedRotation = rot;
            if (_follow != null)
            {
                Vector3 offset = pos - _follow.position;
                float flat = new Vector2(offset.x, offset.z).magnitude;
                if (flat > 1e-4f) m_XAxis.Value = m_XAxis.Clamp(Mathf.Atan2(-offset.x, -offset.z) * Mathf.Rad2Deg);
                float best = float.MaxValue;
                for (int i = 0; i <= 200; i++)
                {
                    float y = i / 200f;
                    OrbitAt(y, out float h, out float r);
                    float d = (h - offset.y) * (h - offset.y) + (r - flat) * (r - flat);
                    if (d < best) { best = d; m_YAxis.Value = m_YAxis.Clamp(y); }
                }
            }
            base.ForceCameraPosition(pos, rot);
        }

        /// <summary>Height and radius at a Y value, linear between bottom (0), middle (0.5) and top (1).</summary>
        private void OrbitAt(float y, out float height, out float radius)
        {
            if (m_Orbits == null || m_Orbits.Length < 3) { height = 0f; radius = 0f; return; }
            y = Mathf.Clamp01(y);
            Orbit a = y >= 0.5f ? m_Orbits[1] : m_Orbits[2], b = y >= 0.5f ? m_Orbits[0] : m_Orbits[1];
            float t = y >= 0.5f ? (y - 0.5f) * 2f : y * 2f;
            height = Mathf.Lerp(a.m_Height, b.m_Height, t);
            radius = Mathf.Lerp(a.m_Radius, b.m_Radius, t);
        }

        protected override void ComputeState(ref CameraState state, float deltaTime)
        {
            if (deltaTime > 0f)
            {
                var provider = GetComponent<AxisState.IInputAxisProvider>();
                m_XAxis.Update(deltaTime, provider, 0);
                m_YAxis.Update(deltaTime, provider, 1);
            }
            if (_follow != null)
            {
                OrbitAt(m_YAxis.Value, out float h, out float r);
                state.RawPosition = _follow.position + Quaternion.AngleAxis(m_XAxis.Value, Vector3.up) * new Vector3(0f, h, -r);
            }
            else
            {
                state.RawPosition = transform.position;
            }
            if (_lookAt != null) state.ReferenceLookAt = _lookAt.position;
            Aim(ref state, _follow != null && _lookAt == null ? Quaternion.AngleAxis(m_XAxis.Value, Vector3.up) : _forcedRotation, deltaTime);
            transform.SetPositionAndRotation(state.FinalPosition, state.FinalOrientation);
        }
    }
}
