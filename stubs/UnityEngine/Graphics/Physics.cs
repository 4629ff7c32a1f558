// Stand-in for UnityEngine.Physics, RaycastHit and the colliders (the Unity engine is not
// available here): rays and swept spheres are tested for real against the colliders that exist
// (mesh triangles in world space through the collider's transform, boxes, spheres), with layer
// masks and triggers as Unity has them. As in Unity, mesh triangles are hit from their front side
// only, and a collider that already holds the ray's origin is not hit. There is no simulation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    [Flags]
    public enum MeshColliderCookingOptions { None = 0, CookForFasterSimulation = 2, EnableMeshCleaning = 4, WeldColocatedVertices = 8, UseFastMidphase = 16 }

    public struct RaycastHit
    {
        internal Collider m_Collider;

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
        public Transform transform => m_Collider ? m_Collider.transform : null;
        /// <summary>The hit triangle (index into mesh.triangles / 3) of a mesh collider, else -1.</summary>
        public int triangleIndex { get; internal set; }
        public Vector3 barycentricCoordinate { get; set; }
    }

    /// <summary>
    /// Each query reads every live collider at its transform as it stands at that moment. In Unity,
    /// when Physics.autoSyncTransforms is off, queries may not see a moved transform until
    /// Physics.SyncTransforms or the next simulation step.
    /// </summary>
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = -1;

        public static bool queriesHitTriggers { get; set; } = true;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(ray, 0f, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(ray, 0f, maxDistance, layerMask, queryTriggerInteraction, out _);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(new Ray(origin, direction), 0f, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(new Ray(origin, direction), 0f, maxDistance, layerMask, queryTriggerInteraction, out _);

        /// <summary>Every collider the ray hits (one hit each), in no particular order, as Unity.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            if (ray.direction == Vector3.zero) return hits.ToArray();
            foreach (var c in Candidates(layerMask, queryTriggerInteraction))
            {
                if (c.Cast(ray, 0f, maxDistance, out var hit)) hits.Add(hit);
            }
            return hits.ToArray();
        }

        private static bool Cast(Ray ray, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q, out RaycastHit hitInfo)
        {
            hitInfo = default;
            if (ray.direction == Vector3.zero) return false;
            bool found = false;
            foreach (var c in Candidates(layerMask, q))
            {
                if (c.Cast(ray, radius, found ? hitInfo.distance : maxDistance, out var hit) && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }

        private static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            Collider.s_All.RemoveAll(c => c.m_Destroyed);
            return Collider.s_All.Where(c => c.IsLive && (layerMask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger)).ToList();
        }

        // ---------------------------------------------------------------- shared geometry

        /// <summary>Entry distance of a ray into a sphere; false when it misses or starts inside.</summary>
        internal static bool RaySphere(Vector3 o, Vector3 d, Vector3 center, float r, out float t)
        {
            var m = o - center;
            float b = Vector3.Dot(m, d), c = Vector3.Dot(m, m) - r * r;
            t = 0f;
            if (c < 0f) return false;
            // r² less the squared distance of the ray from the centre (not b² - c, which loses the
            // small difference of two large numbers far from the origin).
            var closest = m - b * d;
            float disc = r * r - Vector3.Dot(closest, closest);
            if (b > 0f || disc < 0f) return false;
            t = -b - MathF.Sqrt(disc);
            return true;
        }

        /// <summary>
        /// A sphere of radius r moving from o along d (unit) against triangle a, b, c (front side only):
        /// the face, then its edges and corners. Gives the travel t, the contact point and the normal.
        /// </summary>
        internal static bool SweepTriangle(Vector3 o, Vector3 d, float r, Vector3 a, Vector3 b, Vector3 c, float maxT,
            out float t, out Vector3 point, out Vector3 normal, out Vector3 bary)
        {
            t = 0f; point = default; bary = default;
            normal = Vector3.Cross(b - a, c - a);
            float len = normal.magnitude;
            if (len < 1e-20f) return false;
            normal /= len;
            float dn = Vector3.Dot(d, normal);
            if (dn >= 0f) return false; // back side, or along the plane
            float dist = Vector3.Dot(o - a, normal);
            float tp = (dist - r) / -dn;
            bool found = false;
            if (tp >= 0f && tp <= maxT)
            {
                var p = o + d * tp - normal * r;
                if (Barycentric(p, a, b, c, out bary)) { t = tp; point = p; return true; }
            }
            if (r <= 0f || dist < -r) return false;
            t = maxT;
            // Edges (cylinders) and corners (spheres).
            Vector3[] v = { a, b, c };
            for (int i = 0; i < 3; i++)
            {
                Vector3 p0 = v[i], p1 = v[(i + 1) % 3];
                if (RaySphere(o, d, p0, r, out float ts) && ts <= t) { t = ts; point = p0; found = true; }
                var e = p1 - p0;
                var m = o - p0;
                float ee = Vector3.Dot(e, e), de = Vector3.Dot(d, e), me = Vector3.Dot(m, e);
                float qa = ee - de * de, qb = ee * Vector3.Dot(m, d) - me * de, qc = ee * (Vector3.Dot(m, m) - r * r) - me * me;
                if (qa < 1e-12f || qc < 0f) continue;
                float disc = qb * qb - qa * qc;
                if (disc < 0f) continue;
                float tc = (-qb - MathF.Sqrt(disc)) / qa;
                float s = (me + tc * de) / ee;
                if (tc >= 0f && tc <= t && s >= 0f && s <= 1f) { t = tc; point = p0 + e * s; found = true; }
            }
            if (!found) return false;
            var n = o + d * t - point;
            if (n.sqrMagnitude > 0f) normal = n.normalized;
            Barycentric(point, a, b, c, out bary);
            return true;
        }

        internal static bool Barycentric(Vector3 p, Vector3 a, Vector3 b, Vector3 c, out Vector3 bary)
        {
            Vector3 v0 = b - a, v1 = c - a, v2 = p - a;
            float d00 = Vector3.Dot(v0, v0), d01 = Vector3.Dot(v0, v1), d11 = Vector3.Dot(v1, v1), d20 = Vector3.Dot(v2, v0), d21 = Vector3.Dot(v2, v1);
            float denom = d00 * d11 - d01 * d01;
            bary = default;
            if (denom == 0f) return false;
            float v = (d11 * d20 - d01 * d21) / denom, w = (d00 * d21 - d01 * d20) / denom, u = 1f - v - w;
            bary = new Vector3(u, v, w);
            const float eps = -1e-5f;
            return u >= eps && v >= eps && w >= eps;
        }
    }

    /// <summary>Base of the colliders: every collider made is known to Physics.</summary>
    public abstract class Collider : Component
    {
        internal static readonly List<Collider> s_All = new List<Collider>();

        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;

        protected Collider() { s_All.Add(this); }

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        /// <summary>World-space box around the collider.</summary>
        public abstract Bounds bounds { get; }

        internal bool IsLive => !m_Destroyed && m_GameObject != null && !m_GameObject.m_IsAsset && m_Enabled && m_GameObject.activeInHierarchy;

        /// <summary>This collider alone (layers and triggers aside).</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            return ray.direction != Vector3.zero && IsLive && Cast(ray, 0f, maxDistance, out hitInfo);
        }

        /// <summary>ray.direction is a unit vector; radius 0 is a ray.</summary>
        internal abstract bool Cast(Ray ray, float radius, float maxDistance, out RaycastHit hit);

        internal RaycastHit Hit(Vector3 point, Vector3 normal, float distance, int triangle = -1, Vector3 bary = default)
            => new RaycastHit { m_Collider = this, point = point, normal = normal, distance = distance, triangleIndex = triangle, barycentricCoordinate = bary };

        internal static void Reset() => s_All.Clear();
    }

    public class SphereCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private float m_Radius = 0.5f;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        private float WorldRadius { get { var s = transform.lossyScale; return m_Radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }

        public override Bounds bounds => new Bounds(transform.TransformPoint(m_Center), Vector3.one * (2f * WorldRadius));

        internal override bool Cast(Ray ray, float radius, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            var c = transform.TransformPoint(m_Center);
            float r = WorldRadius;
            if (!Physics.RaySphere(ray.origin, ray.direction, c, r + radius, out float t) || t > maxDistance) return false;
            var n = (ray.GetPoint(t) - c).normalized;
            hit = Hit(c + n * r, n, t);
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        public override Bounds bounds => Renderer.TransformBounds(new Bounds(m_Center, m_Size), transform.localToWorldMatrix);

        // In the box's own space, where the ray's parameter stays the world distance. A swept
        // sphere meets the box grown by its radius (exact on faces, a little early at edges).
        internal override bool Cast(Ray ray, float radius, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            var toLocal = transform.worldToLocalMatrix;
            Vector3 o = toLocal.MultiplyPoint3x4(ray.origin), d = toLocal.MultiplyVector(ray.direction);
            var s = transform.lossyScale;
            var grow = new Vector3(radius / Mathf.Max(1e-20f, Mathf.Abs(s.x)), radius / Mathf.Max(1e-20f, Mathf.Abs(s.y)), radius / Mathf.Max(1e-20f, Mathf.Abs(s.z)));
            Vector3 lo = m_Center - Vector3.Scale(m_Size, Vector3.one * 0.5f) - grow, hi = m_Center + Vector3.Scale(m_Size, Vector3.one * 0.5f) + grow;
            float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
            int axis = -1;
            float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (d[i] == 0f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                float side = -1f;
                if (t1 > t2) { (t1, t2) = (t2, t1); side = 1f; }
                if (t1 > tNear) { tNear = t1; axis = i; sign = side; }
                if (t2 < tFar) tFar = t2;
            }
            if (axis < 0 || tNear > tFar || tNear < 0f || tNear > maxDistance) return false;
            var localNormal = Vector3.zero;
            localNormal[axis] = sign;
            var n = toLocal.transpose.MultiplyVector(localNormal).normalized;
            hit = Hit(ray.GetPoint(tNear) - n * radius, n, tNear);
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        private static readonly ConditionalWeakTable<Mesh, MeshTree> s_Trees = new ConditionalWeakTable<Mesh, MeshTree>();

        [SerializeField] private Mesh m_Mesh;
        [SerializeField] private bool m_Convex;
        [System.NonSerialized] private bool m_MeshSet;

        /// <summary>When never set, the mesh of the object's MeshFilter, as Unity takes it when the collider is added.</summary>
        public Mesh sharedMesh
        {
            get
            {
                if (!m_MeshSet && m_Mesh == null) m_Mesh = GetComponent<MeshFilter>()?.sharedMesh;
                return m_Mesh ? m_Mesh : null;
            }
            set { m_Mesh = value; m_MeshSet = true; }
        }

        /// <summary>
        /// convex and cookingOptions are only stored: casts always test the mesh's own triangles
        /// and nothing is cooked. Unity tests a convex collider against the convex hull of the mesh
        /// instead.
        /// </summary>
        public bool convex { get { return m_Convex; } set { m_Convex = value; } }
        public MeshColliderCookingOptions cookingOptions { get; set; } = MeshColliderCookingOptions.CookForFasterSimulation | MeshColliderCookingOptions.EnableMeshCleaning
            | MeshColliderCookingOptions.WeldColocatedVertices | MeshColliderCookingOptions.UseFastMidphase;

        public override Bounds bounds
        {
            get
            {
                var mesh = sharedMesh;
                return mesh != null ? Renderer.TransformBounds(mesh.bounds, transform.localToWorldMatrix) : new Bounds(transform.position, Vector3.zero);
            }
        }

        internal override bool Cast(Ray ray, float radius, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            var mesh = sharedMesh;
            if (mesh == null || mesh.vertexCount == 0) return false;
            // Any change that raises the mesh's version (vertices, triangles, subMeshCount or
            // Clear) rebuilds the tree on the next cast, so edits to a shared mesh show up in
            // queries at once. Unity's MeshCollider keeps the shape it cooked until sharedMesh is
            // assigned again.
            if (!s_Trees.TryGetValue(mesh, out var tree) || tree.Version != mesh.m_Version)
            {
                tree = new MeshTree(mesh);
                s_Trees.AddOrUpdate(mesh, tree);
            }
            // The tree is searched in the mesh's space, where the ray's parameter stays the world
            // distance; each candidate triangle is tested in world space.
            var toWorld = transform.localToWorldMatrix;
            var toLocal = transform.worldToLocalMatrix;
            var s = transform.lossyScale;
            float minScale = Mathf.Max(1e-20f, Mathf.Min(Mathf.Abs(s.x), Mathf.Min(Mathf.Abs(s.y), Mathf.Abs(s.z))));
            Vector3 o = ray.origin, d = ray.direction;
            float best = maxDistance;
            int bestTri = -1;
            Vector3 bestPoint = default, bestNormal = default, bestBary = default;
            tree.Search(toLocal.MultiplyPoint3x4(o), toLocal.MultiplyVector(d), radius / minScale, () => best, tri =>
            {
                Vector3 a = toWorld.MultiplyPoint3x4(tree.V[tree.T[tri * 3]]), b = toWorld.MultiplyPoint3x4(tree.V[tree.T[tri * 3 + 1]]), c = toWorld.MultiplyPoint3x4(tree.V[tree.T[tri * 3 + 2]]);
                if (Physics.SweepTriangle(o, d, radius, a, b, c, best, out float t, out var p, out var n, out var bary) && t <= best)
                {
                    best = t; bestTri = tri; bestPoint = p; bestNormal = n; bestBary = bary;
                }
            });
            if (bestTri < 0) return false;
            hit = Hit(bestPoint, bestNormal, best, bestTri, bestBary);
            return true;
        }
    }

    /// <summary>A bounding-volume tree over a mesh's triangles, in the mesh's space.</summary>
    internal sealed class MeshTree
    {
        private struct Node { public Vector3 Min, Max; public int Left, Right, Start, Count; }

        public readonly int Version;
        public readonly Vector3[] V;
        public readonly int[] T;
        private readonly int[] m_Order;
        private readonly Vector3[] m_Centroid;
        private readonly List<Node> m_Nodes = new List<Node>();

        public MeshTree(Mesh mesh)
        {
            Version = mesh.m_Version;
            V = mesh.VerticesNoCopy;
            T = mesh.SubMeshesNoCopy.SelectMany(x => x).ToArray();
            int n = T.Length / 3;
            m_Order = Enumerable.Range(0, n).ToArray();
            m_Centroid = new Vector3[n];
            for (int i = 0; i < n; i++) m_Centroid[i] = (V[T[i * 3]] + V[T[i * 3 + 1]] + V[T[i * 3 + 2]]) / 3f;
            if (n > 0) Build(0, n);
        }

        // Node boxes are the union of their children's, so each triangle's corners are read once.
        private int Build(int start, int count)
        {
            int index = m_Nodes.Count;
            m_Nodes.Add(new Node { Left = -1, Start = start, Count = count });
            Node node = m_Nodes[index];
            if (count <= 4)
            {
                node.Min = node.Max = V[T[m_Order[start] * 3]];
                for (int i = start; i < start + count; i++)
                {
                    for (int k = 0; k < 3; k++) { var v = V[T[m_Order[i] * 3 + k]]; node.Min = Vector3.Min(node.Min, v); node.Max = Vector3.Max(node.Max, v); }
                }
                m_Nodes[index] = node;
                return index;
            }
            Vector3 cmin = m_Centroid[m_Order[start]], cmax = cmin;
            for (int i = start + 1; i < start + count; i++) { var c = m_Centroid[m_Order[i]]; cmin = Vector3.Min(cmin, c); cmax = Vector3.Max(cmax, c); }
            var ext = cmax - cmin;
            int axis = ext.x >= ext.y && ext.x >= ext.z ? 0 : ext.y >= ext.z ? 1 : 2;
            float mid = (cmin[axis] + cmax[axis]) * 0.5f;
            int split = start;
            for (int i = start; i < start + count; i++)
            {
                if (m_Centroid[m_Order[i]][axis] < mid) { (m_Order[i], m_Order[split]) = (m_Order[split], m_Order[i]); split++; }
            }
            if (split - start < count / 8 || start + count - split < count / 8)
            {
                // Lopsided: split at the median instead, so the tree stays shallow.
                var keys = new float[count];
                var items = new int[count];
                Array.Copy(m_Order, start, items, 0, count);
                for (int i = 0; i < count; i++) keys[i] = m_Centroid[items[i]][axis];
                Array.Sort(keys, items);
                Array.Copy(items, 0, m_Order, start, count);
                split = start + count / 2;
            }
            node.Left = Build(start, split - start);
            node.Right = Build(split, start + count - split);
            node.Min = Vector3.Min(m_Nodes[node.Left].Min, m_Nodes[node.Right].Min);
            node.Max = Vector3.Max(m_Nodes[node.Left].Max, m_Nodes[node.Right].Max);
            m_Nodes[index] = node;
            return index;
        }

        /// <summary>Calls test for each triangle whose box (grown by grow) the ray meets before best().</summary>
        public void Search(Vector3 o, Vector3 d, float grow, Func<float> best, Action<int> test)
        {
            if (m_Nodes.Count == 0) return;
            var stack = new Stack<int>();
            stack.Push(0);
            var g = new Vector3(grow, grow, grow);
            while (stack.Count > 0)
            {
                var node = m_Nodes[stack.Pop()];
                if (!Slab(o, d, node.Min - g, node.Max + g, best())) continue;
                if (node.Left < 0)
                {
                    for (int i = node.Start; i < node.Start + node.Count; i++) test(m_Order[i]);
                    continue;
                }
                stack.Push(node.Right);
                stack.Push(node.Left);
            }
        }

        private static bool Slab(Vector3 o, Vector3 d, Vector3 lo, Vector3 hi, float maxT)
        {
            float tNear = 0f, tFar = maxT;
            for (int i = 0; i < 3; i++)
            {
                if (d[i] == 0f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                float inv = 1f / d[i];
                float t1 = (lo[i] - o[i]) * inv, t2 = (hi[i] - o[i]) * inv;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tNear) tNear = t1;
                if (t2 < tFar) tFar = t2;
                if (tNear > tFar) return false;
            }
            return true;
        }
    }
}
