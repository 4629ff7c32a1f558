// Stand-in for the runtime transform gizmo library (RuntimeGizmos.TransformGizmo), with the program maker's added members.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RuntimeGizmos
{
    /// <summary>
    /// Handles on the targets, dragged with the left mouse button. The handles of an axis are its line from the
    /// pivot (handleLength times the pivot's depth from the camera) and, for Rotate, its ring of that radius;
    /// a press within handleSelectPixels of one on screen selects that axis (a press on the pivot itself selects
    /// Axis.Any). While held, Move/Scale follow the mouse movement projected on the axis' screen direction,
    /// Rotate turns the grabbed ring point along its screen tangent. Nothing is drawn.
    /// </summary>
    public class TransformGizmo : MonoBehaviour
    {
        public TransformSpace space = TransformSpace.Global;
        public TransformType transformType = TransformType.Move;
        public TransformPivot pivot = TransformPivot.Pivot;
        public CenterType centerType = CenterType.All;
        public ScaleType scaleType = ScaleType.FromPoint;
        public bool OnlyAxisYRotatable;
        public bool Scalable = true;
        public bool RotateViewDirOnAxisAny;
        public float handleLength = 0.25f;
        public float handleSelectPixels = 10f;
        public float rotateAnySpeed = 0.5f;

        /// <summary>Raised each frame a drag changes the targets.</summary>
        public event Action OnAxisChangedHandler;
        public event Action OnOneOperateStartHandler;
        public event Action OnOneOperateFinishHandler;

        private readonly List<Transform> _targets = new List<Transform>();
        private Camera _camera;
        private Axis _axis = Axis.None;
        private TransformType _dragType;
        private Vector3 _lastMouse;
        private Vector3 _grabPoint;
        private Vector3 _rotateAxis;

        public Vector3 pivotPoint { get; private set; }
        private Transform mainTargetRoot => _targets.Count > 0 ? _targets[_targets.Count - 1] : null;

        public void AddTarget(Transform target, bool addCommand = true)
        {
            if (target == null || _targets.Contains(target)) return;
            _targets.Add(target);
            SetPivotPoint();
        }

        public void RemoveTarget(Transform target, bool addCommand = true)
        {
            if (!_targets.Remove(target)) return;
            if (_targets.Count == 0) EndDrag();
            SetPivotPoint();
        }

        public void ClearTargets(bool addCommand = true)
        {
            _targets.Clear();
            EndDrag();
        }

        /// <summary>Puts the pivot at the main target (Pivot, or Center with Solo) or at the centre of the targets.</summary>
        public void SetPivotPoint()
        {
            _targets.RemoveAll(t => t == null);
            if (_targets.Count == 0) return;
            if (pivot == TransformPivot.Pivot || centerType == CenterType.Solo) { pivotPoint = mainTargetRoot.position; return; }
            Vector3 sum = Vector3.zero;
            foreach (var t in _targets) sum += t.position;
            pivotPoint = sum / _targets.Count;
        }

        private void OnDisable() => EndDrag();

        private void Update()
        {
            _targets.RemoveAll(t => t == null);
            if (_axis == Axis.None)
            {
                if (Input.GetMouseButtonDown(0) && _targets.Count > 0) BeginDrag();
                return;
            }
            if (!Input.GetMouseButton(0)) { EndDrag(); return; }
            Vector3 delta = Input.mousePosition - _lastMouse;
            _lastMouse = Input.mousePosition;
            if (delta.sqrMagnitude > 0f && Drag(new Vector2(delta.x, delta.y))) OnAxisChangedHandler?.Invoke();
        }

        // ------------------------------------------------------------ selection

        private Camera Cam
        {
            get
            {
                if (_camera != null) return _camera;
                _camera = GetComponent<Camera>();
                if (_camera == null)
                {
                    foreach (var c in FindObjectsOfType<Camera>())
                    {
                        if (_camera == null || c.CompareTag("MainCamera")) _camera = c;
                    }
                }
                return _camera;
            }
        }

        private Vector3 AxisDirection(Axis axis)
        {
            Vector3 d = axis == Axis.X ? Vector3.right : axis == Axis.Y ? Vector3.up : Vector3.forward;
            return space == TransformSpace.Local ? mainTargetRoot.rotation * d : d;
        }

        private float HandleLength()
        {
            var cam = Cam.transform;
            return handleLength * Mathf.Max(0.01f, Mathf.Abs(Vector3.Dot(pivotPoint - cam.position, cam.forward)));
        }

        /// <summary>Screen point of a world point; false when it is behind the camera.</summary>
        private bool ToScreen(Vector3 world, out Vector2 screen)
        {
            Vector3 p = Cam.WorldToScreenPoint(world);
            screen = new Vector2(p.x, p.y);
            return p.z > 0f;
        }

        private static float SegmentDistance(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float t = ab.sqrMagnitude > 1e-6f ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / ab.sqrMagnitude) : 0f;
            return (p - (a + ab * t)).magnitude;
        }

        private void BeginDrag()
        {
            if (Cam == null) return;
            SetPivotPoint();
            Vector2 mouse = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            if (!ToScreen(pivotPoint, out Vector2 sp)) return;
            float length = HandleLength();
            bool rotate = transformType == TransformType.Rotate || transformType == TransformType.All;
            bool move = transformType == TransformType.Move || transformType == TransformType.All;
            bool scale = transformType == TransformType.Scale && Scalable;
            if (!rotate && !move && !scale) return;
            // Lines are Move's (or Scale's) handles, and Rotate's when it is alone; rings are Rotate's. A press on the
            // pivot selects Any; else the nearest line within reach wins, then the nearest ring.
            TransformType lineType = move ? TransformType.Move : scale ? TransformType.Scale : TransformType.Rotate;
            Axis best = Axis.None;
            if ((mouse - sp).magnitude <= handleSelectPixels * 0.6f && !(lineType == TransformType.Rotate && OnlyAxisYRotatable))
            {
                best = Axis.Any;
                // About the view direction, grabbed at the ring point towards the press.
                Vector2 d = mouse - sp;
                Vector3 towards = Cam.transform.right * d.x + Cam.transform.up * d.y;
                _rotateAxis = Cam.transform.forward;
                _grabPoint = pivotPoint + (towards.sqrMagnitude > 1e-8f ? towards.normalized : Cam.transform.right) * length;
                Select(best, lineType);
                return;
            }
            float bestDistance = handleSelectPixels;
            foreach (var axis in new[] { Axis.X, Axis.Y, Axis.Z })
            {
                if (lineType == TransformType.Rotate && OnlyAxisYRotatable && axis != Axis.Y) continue;
                if (!ToScreen(pivotPoint + AxisDirection(axis) * length, out Vector2 tip)) continue;
                float distance = SegmentDistance(mouse, sp, tip);
                if (distance < bestDistance) { best = axis; bestDistance = distance; }
            }
            if (best != Axis.None)
            {
                if (lineType == TransformType.Rotate) RingDistance(AxisDirection(best), length, mouse);
                Select(best, lineType);
                return;
            }
            if (!rotate) return;
            bestDistance = handleSelectPixels;
            Vector3 grab = Vector3.zero;
            foreach (var axis in new[] { Axis.X, Axis.Y, Axis.Z })
            {
                if (OnlyAxisYRotatable && axis != Axis.Y) continue;
                float distance = RingDistance(AxisDirection(axis), length, mouse);
                if (distance < bestDistance) { best = axis; bestDistance = distance; grab = _grabPoint; }
            }
            if (best == Axis.None) return;
            _rotateAxis = AxisDirection(best);
            _grabPoint = grab;
            Select(best, TransformType.Rotate);
        }

        /// <summary>
        /// Screen distance from the mouse to the ring of an axis (64 points); sets _grabPoint to the ring point
        /// nearest the mouse (the nearer to the camera on a tie) and _rotateAxis to the axis.
        /// </summary>
        private float RingDistance(Vector3 dir, float length, Vector2 mouse)
        {
            Vector3 perp = Vector3.Cross(dir, Mathf.Abs(dir.y) < 0.9f ? Vector3.up : Vector3.right).normalized * length;
            float ring = float.MaxValue, nearest = float.MaxValue, nearestDepth = float.MaxValue;
            Vector2 prev = Vector2.zero;
            bool prevOk = false;
            _rotateAxis = dir;
            for (int i = 0; i <= 64; i++)
            {
                Vector3 p = pivotPoint + Quaternion.AngleAxis(i * 360f / 64f, dir) * perp;
                Vector3 s3 = Cam.WorldToScreenPoint(p);
                Vector2 s = new Vector2(s3.x, s3.y);
                bool ok = s3.z > 0f;
                if (ok && prevOk) ring = Mathf.Min(ring, SegmentDistance(mouse, prev, s));
                float d = (mouse - s).magnitude;
                if (ok && (d < nearest - 0.5f || (d < nearest + 0.5f && s3.z < nearestDepth)))
                {
                    nearest = Mathf.Min(d, nearest); nearestDepth = s3.z; _grabPoint = p;
                }
                prev = s; prevOk = ok;
            }
            return ring;
        }

        private void Select(Axis axis, TransformType type)
        {
            _axis = axis;
            _dragType = type;
            _lastMouse = Input.mousePosition;
            OnOneOperateStartHandler?.Invoke();
        }

        private void EndDrag()
        {
            if (_axis == Axis.None) return;
            _axis = Axis.None;
            OnOneOperateFinishHandler?.Invoke();
        }

        // ------------------------------------------------------------ dragging

        /// <summary>World distance along dir for a mouse movement, through dir's screen direction at the pivot.</summary>
        private bool AlongAxis(Vector3 dir, Vector2 delta, out float amount)
        {
            amount = 0f;
            float length = HandleLength();
            if (!ToScreen(pivotPoint, out Vector2 a) || !ToScreen(pivotPoint + dir * length, out Vector2 b)) return false;
            Vector2 s = b - a;
            if (s.sqrMagnitude < 1e-4f) return false;
            amount = Vector2.Dot(delta, s) / s.sqrMagnitude * length;
            return true;
        }

        private List<Transform> Roots()
        {
            // A target under another target moves with it, so only the topmost are changed.
            var roots = new List<Transform>();
            foreach (var t in _targets)
            {
                bool nested = false;
                for (var p = t.parent; p != null && !nested; p = p.parent) nested = _targets.Contains(p);
                if (!nested) roots.Add(t);
            }
            return roots;
        }

        private bool Drag(Vector2 delta)
        {
            if (Cam == null || _targets.Count == 0) return false;
            var cam = Cam.transform;
            switch (_dragType)
            {
                case TransformType.Move:
                {
                    Vector3 move;
                    if (_axis == Axis.Any)
                    {
                        if (!AlongAxis(cam.right, delta, out float x) || !AlongAxis(cam.up, delta, out float y)) return false;
                        move = cam.right * x + cam.up * y;
                    }
                    else
                    {
                        Vector3 dir = AxisDirection(_axis);
                        if (!AlongAxis(dir, delta, out float amount)) return false;
                        move = dir * amount;
                    }
                    foreach (var t in Roots()) t.position += move;
                    pivotPoint += move;
                    return true;
                }
                case TransformType.Rotate:
                {
                    Quaternion q;
                    if (_axis == Axis.Any && !RotateViewDirOnAxisAny)
                    {
                        q = Quaternion.AngleAxis(-delta.x * rotateAnySpeed, cam.up) * Quaternion.AngleAxis(delta.y * rotateAnySpeed, cam.right);
                    }
                    else
                    {
                        // The grabbed ring point's screen movement for one degree: the mouse movement along it gives the angle.
                        if (!ToScreen(_grabPoint, out Vector2 g) || !ToScreen(pivotPoint + Quaternion.AngleAxis(1f, _rotateAxis) * (_grabPoint - pivotPoint), out Vector2 g1)) return false;
                        Vector2 perDegree = g1 - g;
                        if (perDegree.sqrMagnitude < 1e-6f) return false;
                        q = Quaternion.AngleAxis(Vector2.Dot(delta, perDegree) / perDegree.sqrMagnitude, _rotateAxis);
                        _grabPoint = pivotPoint + q * (_grabPoint - pivotPoint);
                    }
                    foreach (var t in Roots())
                    {
                        t.rotation = q * t.rotation;
                        t.position = pivotPoint + q * (t.position - pivotPoint);
                    }
                    return true;
                }
                case TransformType.Scale:
                {
                    Vector3 dir = _axis == Axis.Any ? cam.right : AxisDirection(_axis);
                    if (!AlongAxis(dir, delta, out float amount)) return false;
                    float factor = Mathf.Max(0.01f, 1f + amount / HandleLength());
                    foreach (var t in Roots())
                    {
                        Vector3 s = t.localScale;
                        t.localScale = _axis == Axis.X ? new Vector3(s.x * factor, s.y, s.z)
                            : _axis == Axis.Y ? new Vector3(s.x, s.y * factor, s.z)
                            : _axis == Axis.Z ? new Vector3(s.x, s.y, s.z * factor) : s * factor;
                        if (scaleType == ScaleType.FromPointOffset) t.position = pivotPoint + (t.position - pivotPoint) * factor;
                    }
                    return true;
                }
            }
            return false;
        }
    }
}
