// Stand-in for Cinemachine's extension base and its collider extension (the Cinemachine package is not available here).
using UnityEngine;

namespace Cinemachine
{
    /// <summary>
    /// A component beside a virtual camera that corrects its state: the camera calls it, while enabled,
    /// after each pipeline stage (Body, Aim, Noise, Finalize).
    /// </summary>
    public abstract class CinemachineExtension : MonoBehaviour
    {

        internal void InvokePostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
            => PostPipelineStageCallback(vcam, stage, ref state, deltaTime);

        protected abstract void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime);
    }

    /// <summary>
    /// Keeps the line from the look-at target to the camera clear: after the Body stage, a hit on the
    /// m_CollideAgainst layers pulls the camera in front of the obstacle (objects tagged m_IgnoreTag are passed through).
    /// </summary>
    public class CinemachineCollider : CinemachineExtension
    {
        public LayerMask m_CollideAgainst = 1;
        public string m_IgnoreTag = string.Empty;
        public float m_MinimumDistanceFromTarget = 0.1f;
        public float m_CameraRadius = 0.1f;

        protected override void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
        {
            if (stage != CinemachineCore.Stage.Body) return;
            if (!state.HasLookAt) return;
            Vector3 target = state.ReferenceLookAt;
            Vector3 toCamera = state.CorrectedPosition - target;
            float distance = toCamera.magnitude;
            if (distance < 1e-4f) return;
            Vector3 dir = toCamera / distance;
            Vector3 origin = target;
            float travelled = 0f;
            for (int i = 0; i < 8 && travelled < distance; i++)
            {
                if (!Physics.Raycast(new Ray(origin, dir), out RaycastHit hit, distance - travelled, m_CollideAgainst)) return;
                travelled += hit.distance;
                if (!string.IsNullOrEmpty(m_IgnoreTag) && hit.collider != null && hit.collider.CompareTag(m_IgnoreTag))
                {
                    travelled += 1e-3f;
                    origin = target + dir * travelled;
                    continue;
                }
                float keep = Mathf.Max(travelled - m_CameraRadius, m_MinimumDistanceFromTarget);
                if (keep >= distance) return;
                state.PositionCorrection += target + dir * keep - state.CorrectedPosition;
                return;
            }
        }
    }
}
