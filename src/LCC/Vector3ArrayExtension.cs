using System;
using System.Collections.Generic;
using UnityEngine;

namespace DordaTra.LCC
{
    /// <summary>
    /// Geometry of a polygon given by its corners in order (closed from the last corner back to
    /// the first), in world space.
    /// </summary>
    public static class Vector3ArrayExtension
    {
        /// <summary>
        /// The area of a plane polygon; for corners slightly off one plane, the area of the
        /// polygon's projection on its mean plane.
        /// </summary>
        public static float CalculateArea(this Vector3[] points)
        {
            if (points == null || points.Length < 3)
            {
                return 0f;
            }
            NewellNormal(points, out double nx, out double ny, out double nz);
            return (float)(0.5 * Math.Sqrt(nx * nx + ny * ny + nz * nz));
        }

        /// <summary>
        /// Whether the polygon is not convex: a corner turns against the others, or the outline
        /// crosses itself. Collinear corners and repeated points are ignored; a triangle is
        /// never hollow.
        /// </summary>
        public static bool IsHollow(this Vector3[] points)
        {
            if (points == null || points.Length < 4)
            {
                return false;
            }
            List<double[]> poly = Project(points);
            if (poly.Count == 0)
            {
                // No net area: a symmetric crossing outline, unless the corners are on a line.
                return PlaneNormal(points) != Vector3.zero;
            }
            int count = poly.Count;
            if (count < 4)
            {
                return false;
            }
            double turning = 0;
            for (int i = 0; i < count; i++)
            {
                double[] a = poly[(i + count - 1) % count], b = poly[i], c = poly[(i + 1) % count];
                double e1x = b[0] - a[0], e1y = b[1] - a[1], e2x = c[0] - b[0], e2y = c[1] - b[1];
                double cross = e1x * e2y - e1y * e2x;
                double dot = e1x * e2x + e1y * e2y;
                double lengths = Math.Sqrt((e1x * e1x + e1y * e1y) * (e2x * e2x + e2y * e2y));
                // The projection is oriented so that a convex outline turns left (cross > 0).
                if (cross < -1e-6 * lengths)
                {
                    return true;
                }
                turning += Math.Atan2(cross, dot);
            }
            // A simple convex outline turns once around; a star-shaped crossing one more often.
            return Math.Abs(turning - 2 * Math.PI) > 1e-3;
        }

        /// <summary>
        /// Whether every point lies within tolerance of the plane of the first point and the first
        /// two others not on one line with it. Fewer than four points, or all on one line, are coplanar.
        /// </summary>
        public static bool PointsAreCoplanar(this Vector3[] points, float tolerance)
        {
            if (points == null || points.Length < 4)
            {
                return true;
            }
            Vector3 origin = points[0];
            Vector3 normal = PlaneNormal(points);
            if (normal == Vector3.zero)
            {
                return true;
            }
            foreach (Vector3 point in points)
            {
                if (Mathf.Abs(Vector3.Dot(point - origin, normal)) > tolerance)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The unit normal of the plane of the first point and the first two others not on one
        /// line with it; zero when all are on one line.
        /// </summary>
        private static Vector3 PlaneNormal(Vector3[] points)
        {
            Vector3 origin = points[0];
            for (int i = 1; i < points.Length; i++)
            {
                for (int j = i + 1; j < points.Length; j++)
                {
                    Vector3 e1 = points[i] - origin, e2 = points[j] - origin;
                    Vector3 cross = Vector3.Cross(e1, e2);
                    // Nearly parallel edges (under about 0.06 degrees apart) give no reliable plane.
                    if (cross.magnitude > 1e-3f * e1.magnitude * e2.magnitude && cross.magnitude > 0f)
                    {
                        return cross.normalized;
                    }
                }
            }
            return Vector3.zero;
        }

        /// <summary>
        /// Twice the polygon's vector area (Newell's method): its length is twice the area and its
        /// direction the normal of the side the corners turn left around.
        /// </summary>
        private static void NewellNormal(Vector3[] points, out double nx, out double ny, out double nz)
        {
            nx = ny = nz = 0;
            Vector3 o = points[0];
            for (int i = 0; i < points.Length; i++)
            {
                Vector3 a = points[i] - o, b = points[(i + 1) % points.Length] - o;
                nx += (double)a.y * b.z - (double)a.z * b.y;
                ny += (double)a.z * b.x - (double)a.x * b.z;
                nz += (double)a.x * b.y - (double)a.y * b.x;
            }
        }

        /// <summary>
        /// The corners in 2D coordinates of the polygon's mean plane, oriented so that the outline
        /// winds counter-clockwise, without repeated points. Empty when the corners are on a line.
        /// </summary>
        private static List<double[]> Project(Vector3[] points)
        {
            var result = new List<double[]>();
            NewellNormal(points, out double nx, out double ny, out double nz);
            double length = Math.Sqrt(nx * nx + ny * ny + nz * nz);
            double extent = 0;
            foreach (Vector3 p in points)
            {
                extent = Math.Max(extent, (p - points[0]).magnitude);
            }
            if (length <= 1e-9 * extent * extent)
            {
                return result;
            }
            nx /= length;
            ny /= length;
            nz /= length;
            // u: any unit vector across the normal; v = n x u, so (u, v, n) is right-handed.
            double ux = 0, uy = nz, uz = -ny;
            if (Math.Abs(nx) >= 0.9)
            {
                ux = -nz;
                uy = 0;
                uz = nx;
            }
            double ul = Math.Sqrt(ux * ux + uy * uy + uz * uz);
            ux /= ul;
            uy /= ul;
            uz /= ul;
            double vx = ny * uz - nz * uy, vy = nz * ux - nx * uz, vz = nx * uy - ny * ux;
            double scale = 0;
            foreach (Vector3 p in points)
            {
                scale = Math.Max(scale, Math.Abs(p.x) + Math.Abs(p.y) + Math.Abs(p.z));
            }
            double epsilon = Math.Max(scale, 1) * 1e-7;
            foreach (Vector3 p in points)
            {
                double[] q = { p.x * ux + p.y * uy + p.z * uz, p.x * vx + p.y * vy + p.z * vz };
                if (result.Count > 0 && Near(result[result.Count - 1], q, epsilon))
                {
                    continue;
                }
                result.Add(q);
            }
            if (result.Count > 1 && Near(result[0], result[result.Count - 1], epsilon))
            {
                result.RemoveAt(result.Count - 1);
            }
            return result;
        }

        private static bool Near(double[] a, double[] b, double epsilon)
        {
            return Math.Abs(a[0] - b[0]) <= epsilon && Math.Abs(a[1] - b[1]) <= epsilon;
        }
    }
}
