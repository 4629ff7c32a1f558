// Stand-in for the splat renderer SDK's LCCManager component (namespace LCCCore): it hands out one
// Renderer per scene transform, turns screen positions into rays through the main camera for the
// raycasts, and keeps the render budget.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace LCCCore
{
    public class LCCManager : MonoBehaviour
    {
        private readonly List<Renderer> _renderers = new List<Renderer>();

        /// <summary>Most splats drawn at once (the render quality budget), set by SetMaxRenderSplat.</summary>
        public int MaxRenderSplat { get; private set; } = 10000000;

        public IReadOnlyList<Renderer> Renderers => _renderers;

        /// <summary>The renderer that draws under parent (made on first call).</summary>
        public Renderer GetRender(Transform parent)
        {
            var r = _renderers.Find(x => x.transform == parent);
            if (r == null)
            {
                r = new Renderer(this, parent);
                _renderers.Add(r);
            }
            return r;
        }

        public void SetMaxRenderSplat(int maxSplats) => MaxRenderSplat = maxSplats;

        /// <summary>Nearest hit of the loaded scenes' boxes under the screen position (pixels).</summary>
        public bool Raycast(Vector3 mousePosition, out HitResult hit, float maxDistance = 300f)
        {
            hit = default;
            if (!ScreenRay(mousePosition, out var ray)) return false;
            bool any = false;
            foreach (var r in _renderers)
            {
                if (r.Raycast(ray, out var h, maxDistance) && (!any || h.distance < hit.distance))
                {
                    hit = h;
                    any = true;
                }
            }
            return any;
        }

        /// <summary>Hit of the collision mesh under the screen position (pixels).</summary>
        public bool RaycastMesh(Vector3 mousePosition, out HitResult hit)
        {
            hit = default;
            if (!ScreenRay(mousePosition, out var ray)) return false;
            var tris = CollisionQuery.MeshTriangles(out _);
            if (tris == null || !CollisionQuery.Raycast(tris, ray, float.PositiveInfinity, out float t)) return false;
            hit.hitPos = ray.GetPoint(t);
            hit.distance = t;
            return true;
        }

        // Camera.main.ScreenPointToRay(position), looked up by name: the camera's projection is
        // another part of the stand-in, and this keeps the assembly building without it.
        private static bool ScreenRay(Vector3 screenPosition, out Ray ray)
        {
            ray = default;
            var camera = typeof(Camera).GetProperty("main", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as Camera;
            if (camera == null) return false;
            foreach (var method in typeof(Camera).GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                var ps = method.GetParameters();
                if (method.Name != "ScreenPointToRay" || method.ReturnType != typeof(Ray) || ps.Length == 0 || ps[0].ParameterType != typeof(Vector3)) continue;
                var args = new object[ps.Length];
                args[0] = screenPosition;
                bool usable = true;
                for (int i = 1; i < ps.Length; i++)
                {
                    usable &= ps[i].IsOptional;
                    args[i] = ps[i].DefaultValue;
                }
                if (!usable) continue;
                ray = (Ray)method.Invoke(camera, args);
                return true;
            }
            return false;
        }

        private void OnDestroy()
        {
            foreach (var r in _renderers) r.Dispose();
            _renderers.Clear();
        }
    }
}
