using System.Collections.Generic;
using UnityEngine;

namespace DordaTra.Common.Utils
{
    public static class GeometryUtil
    {
        /// <summary>
        /// Whether point lies inside the polygon (even-odd rule); false for fewer than three
        /// corners.
        /// </summary>
        public static bool ContainsPoint(Vector2[] polyPoints, Vector2 point)
        {
            if (polyPoints == null || polyPoints.Length < 3)
            {
                return false;
            }
            bool inside = false;
            for (int i = 0, j = polyPoints.Length - 1; i < polyPoints.Length; j = i++)
            {
                Vector2 a = polyPoints[i], b = polyPoints[j];
                if ((a.y > point.y) != (b.y > point.y)
                    && point.x < (b.x - a.x) * (point.y - a.y) / (b.y - a.y) + a.x)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>
        /// The world-space centre of the bounding box of every mesh under model (inactive parts
        /// included); the model's position when it has no vertices.
        /// </summary>
        public static Vector3 CalculateTotalCenter(GameObject model)
        {
            bool any = false;
            Bounds bounds = new Bounds();
            foreach (MeshFilter meshFilter in model.GetComponentsInChildren<MeshFilter>(true))
            {
                Mesh mesh = meshFilter.sharedMesh;
                if (mesh == null)
                {
                    continue;
                }
                Matrix4x4 localToWorld = meshFilter.transform.localToWorldMatrix;
                foreach (Vector3 vertex in mesh.vertices)
                {
                    Vector3 world = localToWorld.MultiplyPoint3x4(vertex);
                    if (!any)
                    {
                        bounds = new Bounds(world, Vector3.zero);
                        any = true;
                    }
                    else
                    {
                        bounds.Encapsulate(world);
                    }
                }
            }
            return any ? bounds.center : model.transform.position;
        }

        /// <summary>
        /// Moves the vertices of every mesh under model so that the world point center comes to
        /// the model's origin; the transforms stay as they are.
        /// </summary>
        public static void AdjustMeshes(Vector3 center, GameObject model)
        {
            Vector3 offset = model.transform.position - center;
            var done = new HashSet<Mesh>();
            foreach (MeshFilter meshFilter in model.GetComponentsInChildren<MeshFilter>(true))
            {
                Mesh mesh = meshFilter.sharedMesh;
                // A mesh shared by several filters is moved once.
                if (mesh == null || !done.Add(mesh))
                {
                    continue;
                }
                Vector3 localOffset = meshFilter.transform.InverseTransformVector(offset);
                Vector3[] vertices = mesh.vertices;
                for (int i = 0; i < vertices.Length; i++)
                {
                    vertices[i] += localOffset;
                }
                mesh.vertices = vertices;
                mesh.RecalculateBounds();
            }
        }

        /// <summary>
        /// Gives every mesh under model a MeshCollider of that mesh, so the model can be hit by
        /// raycasts.
        /// </summary>
        public static void AddMeshColliderOnMesh(GameObject model)
        {
            foreach (MeshFilter meshFilter in model.GetComponentsInChildren<MeshFilter>(true))
            {
                if (meshFilter.sharedMesh == null)
                {
                    continue;
                }
                MeshCollider meshCollider = meshFilter.GetComponent<MeshCollider>() ?? meshFilter.gameObject.AddComponent<MeshCollider>();
                meshCollider.sharedMesh = meshFilter.sharedMesh;
            }
        }
    }
}
