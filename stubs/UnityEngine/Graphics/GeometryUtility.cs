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

        /// <summary>True when the box is inside or crosses every plane.</summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center, e = bounds.extents;
            foreach (var plane in planes)
            {
                var n = plane.normal;
                float r = e.x * Mathf.Abs(n.x) + e.y * Mathf.Abs(n.y) + e.z * Mathf.Abs(n.z);
                if (plane.GetDistanceToPoint(c) + r < 0f) return false;
            }
            return true;
        }
    }
}
