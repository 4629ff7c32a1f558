// Stand-in for UnityEngine.GeometryUtility (the Unity engine is not available here): the view
// frustum's planes and the box test against them.
namespace UnityEngine
{
    public static class GeometryUtility
    {
        /// <summary>Left, right, bottom, top, near, far; the normals point into the frustum.</summary>
        public static Plane[] CalculateFrustumPlanes(Camera camera) => CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix);

        public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
        {
            var m = worldToProjectionMatrix;
            Vector4 r0 = m.GetRow(0), r1 = m.GetRow(1), r2 = m.GetRow(2), r3 = m.GetRow(3);
            return new[] { Make(r3 + r0), Make(r3 - r0), Make(r3 + r1), Make(r3 - r1), Make(r3 + r2), Make(r3 - r2) };
        }

        private static Plane Make(Vector4 p)
        {
            float len = new Vector3(p.x, p.y, p.z).magnitude;
            return new Plane(new Vector3(p.x, p.y, p.z) / len, p.w / len);
        }

    }
}
