// Stand-in for the splat renderer SDK's collision queries (namespace LCCCore): ray, sphere and
// capsule tests against triangles in world space. The SDK has no collider of its own here; the
// triangles are those of the collision mesh the program builds (an active object named
// "collision" with a MeshFilter), or the faces of the scene's bounding box.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LCCCore
{
    internal static class CollisionQuery
    {
        /// <summary>Name of the object that carries the program's collision mesh.</summary>
        internal const string MeshObjectName = "collision";

        private class Entry
        {
            public Mesh Mesh;
            public Matrix4x4 Matrix;
            public int VertexCount;
            public Vector3[] World; // three corners per triangle
            public Bounds Bounds;
        }

        private static readonly Dictionary<MeshFilter, Entry> s_Cache = new Dictionary<MeshFilter, Entry>();

        static CollisionQuery()
        {
            Host.HostReset += () => s_Cache.Clear();
        }

        /// <summary>World triangles of the active collision meshes, or null when there are none.</summary>
        internal static Vector3[] MeshTriangles(out Bounds bounds)
        {
            bounds = new Bounds();
            var parts = new List<Entry>();
            var seen = new HashSet<MeshFilter>();
            foreach (var filter in UnityEngine.Object.FindObjectsOfType<MeshFilter>())
            {
                if (filter.gameObject.name != MeshObjectName || filter.sharedMesh == null) continue;
                seen.Add(filter);
                var mesh = filter.sharedMesh;
                var matrix = filter.transform.localToWorldMatrix;
                if (!s_Cache.TryGetValue(filter, out var e) || e.Mesh != mesh || e.VertexCount != mesh.vertexCount || !SameMatrix(e.Matrix, matrix))
                {
                    e = new Entry { Mesh = mesh, Matrix = matrix, VertexCount = mesh.vertexCount, World = ToWorld(mesh, matrix) };
                    if (e.World.Length > 0) e.Bounds = new Bounds(e.World[0], Vector3.zero);
                    foreach (var p in e.World) e.Bounds.Encapsulate(p);
                    s_Cache[filter] = e;
                }
                if (e.World.Length > 0) parts.Add(e);
            }
            foreach (var stale in new List<MeshFilter>(s_Cache.Keys)) if (!seen.Contains(stale)) s_Cache.Remove(stale);
            if (parts.Count == 0) return null;
            bounds = parts[0].Bounds;
            foreach (var e in parts) bounds.Encapsulate(e.Bounds);
            if (parts.Count == 1) return parts[0].World;
            var all = new List<Vector3>();
            foreach (var e in parts) all.AddRange(e.World);
            return all.ToArray();
        }

        private static Vector3[] ToWorld(Mesh mesh, Matrix4x4 matrix)
        {
            var v = mesh.vertices;
            var t = mesh.triangles;
            var world = new Vector3[t.Length - t.Length % 3];
            for (int i = 0; i < world.Length; i++) world[i] = matrix.MultiplyPoint3x4(v[t[i]]);
            return world;
        }

        private static bool SameMatrix(Matrix4x4 a, Matrix4x4 b)
        {
            for (int i = 0; i < 16; i++) if (a[i] != b[i]) return false;
            return true;
        }

        /// <summary>The twelve triangles of a box's faces (min/max in local space) placed by matrix.</summary>
        internal static Vector3[] BoxTriangles(Vector3 min, Vector3 max, Matrix4x4 matrix)
        {
            var c = new Vector3[8];
            for (int i = 0; i < 8; i++)
                c[i] = matrix.MultiplyPoint3x4(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z));
            int[] faces = { 0, 1, 3, 2, 4, 5, 7, 6, 0, 1, 5, 4, 2, 3, 7, 6, 0, 2, 6, 4, 1, 3, 7, 5 };
            var tris = new Vector3[36];
            for (int f = 0; f < 6; f++)
            {
                Vector3 a = c[faces[f * 4]], b = c[faces[f * 4 + 1]], d = c[faces[f * 4 + 2]], e = c[faces[f * 4 + 3]];
                tris[f * 6] = a; tris[f * 6 + 1] = b; tris[f * 6 + 2] = d;
                tris[f * 6 + 3] = a; tris[f * 6 + 4] = d; tris[f * 6 + 5] = e;
            }
            return tris;
        }

        /// <summary>Nearest hit of the ray (direction normalized) on the triangles, both sides, within maxDistance.</summary>
        internal static bool Raycast(Vector3[] tris, Ray ray, float maxDistance, out float distance)
        {
            distance = float.PositiveInfinity;
            Vector3 o = ray.origin, d = ray.direction;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                if (RayTriangle(o, d, tris[i], tris[i + 1], tris[i + 2], out float t) && t <= maxDistance && t < distance) distance = t;
            }
            return !float.IsPositiveInfinity(distance);
        }

        // Moller-Trumbore, without back-face culling.
        private static bool RayTriangle(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, out float t)
        {
            t = 0f;
            Vector3 e1 = b - a, e2 = c - a, p = Vector3.Cross(d, e2);
            float det = Vector3.Dot(e1, p);
            if (Mathf.Abs(det) < 1e-12f) return false;
            float inv = 1f / det;
            Vector3 s = o - a;
            float u = Vector3.Dot(s, p) * inv;
            if (u < 0f || u > 1f) return false;
            Vector3 q = Vector3.Cross(s, e1);
            float v = Vector3.Dot(d, q) * inv;
            if (v < 0f || u + v > 1f) return false;
            t = Vector3.Dot(e2, q) * inv;
            return t >= 0f;
        }

        /// <summary>
        /// Pushes the sphere out of the triangles, deepest contact first, a few rounds; delta is the
        /// total push. True when the sphere touched any triangle.
        /// </summary>
        internal static bool PushSphere(Vector3[] tris, Vector3 center, float radius, out Vector3 delta)
        {
            return Push(tris, center, center, radius, out delta);
        }

        /// <summary>As PushSphere for the capsule start-end of radius.</summary>
        internal static bool PushCapsule(Vector3[] tris, Vector3 start, Vector3 end, float radius, out Vector3 delta)
        {
            return Push(tris, start, end, radius, out delta);
        }

        private static bool Push(Vector3[] tris, Vector3 start, Vector3 end, float radius, out Vector3 delta)
        {
            delta = Vector3.zero;
            if (tris == null || radius <= 0f) return false;
            bool touched = false;
            for (int round = 0; round < 8; round++)
            {
                Vector3 s = start + delta, e = end + delta;
                Vector3 lo = Vector3.Min(s, e) - Vector3.one * radius, hi = Vector3.Max(s, e) + Vector3.one * radius;
                float deepest = 0f;
                Vector3 push = Vector3.zero;
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    Vector3 a = tris[i], b = tris[i + 1], c = tris[i + 2];
                    if (Mathf.Max(a.x, Mathf.Max(b.x, c.x)) < lo.x || Mathf.Min(a.x, Mathf.Min(b.x, c.x)) > hi.x ||
                        Mathf.Max(a.y, Mathf.Max(b.y, c.y)) < lo.y || Mathf.Min(a.y, Mathf.Min(b.y, c.y)) > hi.y ||
                        Mathf.Max(a.z, Mathf.Max(b.z, c.z)) < lo.z || Mathf.Min(a.z, Mathf.Min(b.z, c.z)) > hi.z) continue;
                    SegmentTriangle(s, e, a, b, c, out Vector3 onSegment, out Vector3 onTriangle);
                    Vector3 away = onSegment - onTriangle;
                    float dist = away.magnitude;
                    float depth = radius - dist;
                    if (depth <= deepest) continue;
                    Vector3 dir;
                    if (dist > 1e-6f) dir = away / dist;
                    else
                    {
                        // On the triangle: out along its normal, to the side of the shape's middle.
                        dir = Vector3.Cross(b - a, c - a).normalized;
                        if (Vector3.Dot((s + e) * 0.5f - a, dir) < 0f) dir = -dir;
                    }
                    deepest = depth;
                    push = dir * depth;
                }
                if (deepest <= 1e-5f) break;
                touched = true;
                delta += push;
            }
            return touched;
        }

        // Closest points between the segment p-q (a point when p == q) and the triangle a-b-c.
        private static void SegmentTriangle(Vector3 p, Vector3 q, Vector3 a, Vector3 b, Vector3 c, out Vector3 onSegment, out Vector3 onTriangle)
        {
            onSegment = p;
            onTriangle = ClosestOnTriangle(p, a, b, c);
            if ((q - p).sqrMagnitude < 1e-12f) return;
            float best = (onSegment - onTriangle).sqrMagnitude;
            Vector3 dir = q - p;
            float len = dir.magnitude;
            if (RayTriangle(p, dir / len, a, b, c, out float t) && t <= len)
            {
                onSegment = onTriangle = p + dir / len * t;
                return;
            }
            Vector3 tq = ClosestOnTriangle(q, a, b, c);
            if ((q - tq).sqrMagnitude < best) { best = (q - tq).sqrMagnitude; onSegment = q; onTriangle = tq; }
            Vector3[] edge = { a, b, b, c, c, a };
            for (int k = 0; k < 6; k += 2)
            {
                SegmentSegment(p, q, edge[k], edge[k + 1], out Vector3 s1, out Vector3 s2);
                if ((s1 - s2).sqrMagnitude < best) { best = (s1 - s2).sqrMagnitude; onSegment = s1; onTriangle = s2; }
            }
        }

        // Closest point on triangle a-b-c to p (by the Voronoi regions of its corners and edges).
        private static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) return a;
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            float denom = 1f / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }

        // Closest points between segments p1-q1 and p2-q2.
        private static void SegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
            float s, t;
            if (a <= 1e-12f && e <= 1e-12f) { c1 = p1; c2 = p2; return; }
            if (a <= 1e-12f) { s = 0f; t = Mathf.Clamp01(f / e); }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= 1e-12f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                else
                {
                    float b = Vector3.Dot(d1, d2), denom = a * e - b * b;
                    s = denom > 1e-12f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                    else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - c) / a); }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }
    }
}
