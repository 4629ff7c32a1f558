// Stand-in for Cinemachine's virtual camera base, camera state and core registry (the Cinemachine package is not available here).
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    /// <summary>The pose a virtual camera computes for one frame: raw pose plus the corrections of its extensions.</summary>
    public struct CameraState
    {
        public Vector3 RawPosition;
        public Quaternion RawOrientation;
        public Vector3 PositionCorrection;
        public Quaternion OrientationCorrection;
        public Vector3 ReferenceUp;
        /// <summary>The point the camera looks at; NaN when it has none.</summary>
        public Vector3 ReferenceLookAt;

        public static CameraState Default => new CameraState
        {
            RawOrientation = Quaternion.identity, OrientationCorrection = Quaternion.identity,
            ReferenceUp = Vector3.up, ReferenceLookAt = new Vector3(float.NaN, float.NaN, float.NaN)
        };

        public bool HasLookAt => !float.IsNaN(ReferenceLookAt.x);
        public Vector3 CorrectedPosition => RawPosition + PositionCorrection;
        public Quaternion CorrectedOrientation => RawOrientation * OrientationCorrection;
        public Vector3 FinalPosition => CorrectedPosition;
        public Quaternion FinalOrientation => CorrectedOrientation;
    }

    public sealed class CinemachineCore
    {
        public enum Stage { Body, Aim, Noise, Finalize }

        // Enabled virtual cameras, the most recently enabled last.
        private static readonly List<CinemachineVirtualCameraBase> s_Active = new List<CinemachineVirtualCameraBase>();

        static CinemachineCore() { Host.HostReset += () => s_Active.Clear(); }

        private CinemachineCore() { }

        internal static void Add(CinemachineVirtualCameraBase vcam) { s_Active.Remove(vcam); s_Active.Add(vcam); }
        internal static void Remove(CinemachineVirtualCameraBase vcam) => s_Active.Remove(vcam);

        /// <summary>The live camera: the enabled, active one with the highest priority; on a tie the most recently enabled.</summary>
        internal static CinemachineVirtualCameraBase Live()
        {
            CinemachineVirtualCameraBase best = null;
            foreach (var v in s_Active)
            {
                if (v != null && v.isActiveAndEnabled && (best == null || v.Priority >= best.Priority)) best = v;
            }
            return best;
        }
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        [SerializeField] private int m_Priority = 10;
        private int _lastFrame = -1;

        public int Priority { get { return m_Priority; } set { m_Priority = value; } }
        public abstract Transform Follow { get; set; }
        public abstract Transform LookAt { get; set; }
        /// <summary>False asks the next update to start afresh (no carried-over input).</summary>
        public bool PreviousStateIsValid { get; set; }
        public CameraState State { get; private set; } = CameraState.Default;

        public virtual void ForceCameraPosition(Vector3 pos, Quaternion rot)
        {
            transform.SetPositionAndRotation(pos, rot);
            PreviousStateIsValid = true;
        }

        protected virtual void OnEnable() => CinemachineCore.Add(this);
        protected virtual void OnDisable() => CinemachineCore.Remove(this);

        /// <summary>Computes this frame's state; time (input, axes) advances only once a frame.</summary>
        internal CameraState UpdateState()
        {
            float deltaTime = _lastFrame == Time.frameCount ? 0f : Time.deltaTime;
            _lastFrame = Time.frameCount;
            if (!PreviousStateIsValid) deltaTime = 0f;
            var state = CameraState.Default;
            ComputeState(ref state, deltaTime);
            PreviousStateIsValid = true;
            return State = state;
        }

        /// <summary>Body (RawPosition), then Aim (RawOrientation), with the extensions called after each stage.</summary>
        protected abstract void ComputeState(ref CameraState state, float deltaTime);

        protected void InvokeExtensions(CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
        {
            foreach (var ext in GetComponents<CinemachineExtension>())
            {
                if (ext.isActiveAndEnabled) ext.InvokePostPipelineStageCallback(this, stage, ref state, deltaTime);
            }
        }

        /// <summary>Aim stage shared by the cameras: look at the target when there is one, else keep the given rotation.</summary>
        protected void Aim(ref CameraState state, Quaternion fallback, float deltaTime)
        {
            InvokeExtensions(CinemachineCore.Stage.Body, ref state, deltaTime);
            Vector3 dir = state.HasLookAt ? state.ReferenceLookAt - state.CorrectedPosition : Vector3.zero;
            state.RawOrientation = dir.sqrMagnitude > 1e-8f ? Quaternion.LookRotation(dir, state.ReferenceUp) : fallback;
            InvokeExtensions(CinemachineCore.Stage.Aim, ref state, deltaTime);
            InvokeExtensions(CinemachineCore.Stage.Noise, ref state, deltaTime);
            InvokeExtensions(CinemachineCore.Stage.Finalize, ref state, deltaTime);
        }
    }

    /// <summary>A virtual camera posed by its own transform (no body), aiming at LookAt when set.</summary>
    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        private Transform _follow;
        private Transform _lookAt;

        public override Transform Follow { get { return _follow; } set { _follow = value; } }
        public override Transform LookAt { get { return _lookAt; } set { _lookAt = value; } }

        protected override void ComputeState(ref CameraState state, float deltaTime)
        {
            state.RawPosition = transform.position;
            if (_lookAt != null) state.ReferenceLookAt = _lookAt.position;
            Aim(ref state, transform.rotation, deltaTime);
        }
    }
}
