using Cinemachine;
using LCCCore;
using UnityEngine;

namespace DordaTra.LCC
{
    /// <summary>
    /// Keeps the avatar camera in front of the scene's SDK collision: after the body stage it casts
    /// from the look-at target to the camera and pulls the camera in before a hit.
    /// </summary>
    public class CustomCinemachineCollider : CinemachineExtension
    {
        [SerializeField] private float m_CameraRadius = 0.2f;
        [SerializeField] private float m_MinimumDistanceFromTarget = 0.3f;

        protected override void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
        {
            if (stage != CinemachineCore.Stage.Body || !state.HasLookAt)
            {
                return;
            }
            Vector3 target = state.ReferenceLookAt;
            Vector3 toCamera = state.CorrectedPosition - target;
            float distance = toCamera.magnitude;
            if (distance < 1e-4f)
            {
                return;
            }
            var ray = new Ray(target, toCamera / distance);
            if (LCCCtrlMgr.Instance.RaycastMesh(ray, out HitResult hit, out Bounds bounds, distance + m_CameraRadius))
            {
                float hitDistance = Vector3.Distance(target, hit.hitPos);
                float keep = Mathf.Max(m_MinimumDistanceFromTarget, hitDistance - m_CameraRadius);
                if (keep < distance)
                {
                    state.PositionCorrection += ray.GetPoint(keep) - state.CorrectedPosition;
                }
            }
        }
    }
}
