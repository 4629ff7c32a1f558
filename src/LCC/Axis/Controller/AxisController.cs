/*
 * Drives a runtime transform gizmo through a proxy transform named axis, kept under m_AxisRoot.
 * CreateAxis places the proxy, enables the gizmo and adds the proxy as a target. The gizmo's
 * change events are read back from the proxy and raised as OnAxisChangedHandler with its absolute
 * position, rotation and scale, while start and finish events are passed straight on. RemoveAxis
 * and ResetAxis take the proxy out of the gizmo and disable it, but keep the proxy object for
 * reuse. The properties forward settings directly to the gizmo.
 */
using System;
using RuntimeGizmos;
using UnityEngine;
using DordaTra.LCC.App;

namespace DordaTra.LCC.Axis.Controller
{
    public class AxisController : SingletonMono<AxisController>
    {
        /// <summary>
        /// Carries the proxy's full pose after each gizmo change, not a delta.
        /// </summary>
        public event Action<Vector3, Quaternion, Vector3> OnAxisChangedHandler;
        public event Action OnAxisOperateStartHandler;
        public event Action OnAxisOperateFinishHandler;

        [SerializeField] private Transform m_AxisRoot;
        [SerializeField] private TransformGizmo m_TransformGizmo;

        public bool TransformGizmoEnable
        {
            set { m_TransformGizmo.enabled = value; }
        }

        public TransformSpace Space
        {
            get { return m_TransformGizmo.space; }
            set { m_TransformGizmo.space = value; }
        }

        public TransformType TransformType
        {
            get { return m_TransformGizmo.transformType; }
            set { m_TransformGizmo.transformType = value; }
        }
        
        public TransformPivot Pivot
        {
            get { return m_TransformGizmo.pivot; }
            set { m_TransformGizmo.pivot = value; }
        }

        public CenterType CenterType
        {
            get { return m_TransformGizmo.centerType; }
            set { m_TransformGizmo.centerType = value; }
        }

        public ScaleType ScaleType
        {
            get { return m_TransformGizmo.scaleType; }
            set { m_TransformGizmo.scaleType = value; }
        }
        public bool OnlyAxisYRotatable
        {
            get { return m_TransformGizmo.OnlyAxisYRotatable; }
            set { m_TransformGizmo.OnlyAxisYRotatable = value; }
        }
        public bool Scalable
        {
            get { return m_TransformGizmo.Scalable; }
            set { m_TransformGizmo.Scalable = value; }
        }
        public bool RotateViewDirOnAxisAny
        {
            get { return m_TransformGizmo.RotateViewDirOnAxisAny; }
            set { m_TransformGizmo.RotateViewDirOnAxisAny = value; }
        }

        

        private void Awake()
        {
            Instance = this;
            // The gizmo starts disabled, so nothing is shown until CreateAxis runs.
            TransformGizmoEnable = false;
        }

        private void Start()
        {
            // Subscribed in Start and removed in OnDestroy, so the gizmo holds no handlers of this
            // controller once it is destroyed.
            m_TransformGizmo.OnAxisChangedHandler += AxisChangedHandler;
            m_TransformGizmo.OnOneOperateStartHandler += OneOperateStartHandler;
            m_TransformGizmo.OnOneOperateFinishHandler += OneOperateFinishHandler;
        }

        private void OnDestroy()
        {
            m_TransformGizmo.OnAxisChangedHandler -= AxisChangedHandler;
            m_TransformGizmo.OnOneOperateStartHandler -= OneOperateStartHandler;
            m_TransformGizmo.OnOneOperateFinishHandler -= OneOperateFinishHandler;
        }

        /// <summary>
        /// _axisTrans is the proxy, created once and then reused; _target is the real object whose
        /// pose SynchronousAxis copies onto the proxy.
        /// </summary>
        private Transform _axisTrans;
        private Transform _target;
        
        public void CreateAxis(Transform target)
        {
            // The real target is added as well as the proxy, so the gizmo holds both transforms at
            // once. A previous target is removed first, so it no longer moves with the new one.
            RemoveTarget(_target);
            _target = target;
            AddTarget(target);
            // The proxy starts at the target's current position, rotation and local scale.
            CreateAxis(target.position, target.rotation, target.localScale);
        }

        public void CreateAxis(Vector3 pos, Quaternion rotation, Vector3 scale)
        {
            // An existing proxy is reused. ResetAxis removes it from the gizmo and resets
            // OnlyAxisYRotatable to false and Scalable to true, so settings made before this call
            // are lost and must be applied again afterwards.
            if(_axisTrans)
            {
                ResetAxis();
            }
            else
            {
                GameObject axis = new GameObject("axis");
                axis.transform.SetParent(m_AxisRoot, false);
                _axisTrans = axis.transform;
            }
            _axisTrans.position = pos;
            _axisTrans.rotation = rotation;
            _axisTrans.localScale = scale;
            TransformGizmoEnable = true;
            AddTarget(_axisTrans);
        }

        public void CreateAxis(Vector3 pos, Quaternion rotation)
        {
            CreateAxis(pos, rotation, Vector3.one);
        }

        public void CreateAxis(Vector3 pos)
        {
            CreateAxis(pos, Quaternion.identity, Vector3.one);
        }
        
        /// <summary>
        /// Removes the given transform (nothing when null), forgets _target and detaches the proxy;
        /// the proxy object itself is not destroyed.
        /// </summary>
        public void RemoveAxis(Transform target = null)
        {
            RemoveTarget(target);
            _target = null;
            ResetAxis();
        }

        private void ResetAxis()
        {
            if(_axisTrans)
            {
                RemoveTarget(_axisTrans);
            }
            OnlyAxisYRotatable = false;
            Scalable = true;
            TransformGizmoEnable = false;
        }

        public void SynchronousAxis()
        {        
            // Without a tracked target only the pivot is recalculated; with one, the proxy first
            // takes the target's pose.
            if(_target)
            {                
                _axisTrans.position = _target.position;
                _axisTrans.rotation = _target.rotation;
                _axisTrans.localScale = _target.localScale;
            }
            m_TransformGizmo.SetPivotPoint();
        }

        private System.Collections.IEnumerator SynchronousAxisCoroutine()
        {
            TransformGizmoEnable = false;
            yield return null;
            TransformGizmoEnable = true;
        }

        private void OneOperateStartHandler()
        {
            OnAxisOperateStartHandler?.Invoke();
        }

        private void OneOperateFinishHandler()
        {
            OnAxisOperateFinishHandler?.Invoke();
        }

        /// <summary>
        /// Null transforms are ignored; addCommand is passed to the gizmo unchanged.
        /// </summary>
        public void AddTarget(Transform target, bool addCommand = true)
        {
            if (target != null)
            {
                m_TransformGizmo.AddTarget(target, addCommand);
            }
        }

        public void RemoveTarget(Transform target, bool addCommand = true)
        {
            if (target != null)
            {
                m_TransformGizmo.RemoveTarget(target, addCommand);
            }
        }

        /// <summary>
        /// Also disables the gizmo, but leaves _target and the proxy fields set.
        /// </summary>
        public void ClearTargets(bool addCommand = true)
        {
            m_TransformGizmo.ClearTargets(addCommand);
            TransformGizmoEnable = false;
        }

        /// <summary>
        /// Gizmo changes that arrive before any CreateAxis are dropped, since there is no proxy to
        /// read.
        /// </summary>
        private void AxisChangedHandler()
        {
            if(_axisTrans)
            {
                AxisChangedHandler(_axisTrans.position, _axisTrans.rotation, _axisTrans.localScale);
            }
        }

        private void AxisChangedHandler(Vector3 pos, Quaternion rotate, Vector3 scale)
        {
            OnAxisChangedHandler?.Invoke(pos, rotate, scale);
        }
    }
}
