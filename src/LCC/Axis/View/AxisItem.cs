/*
 * Implements a self-contained move-and-rotate handle with X, Y and Z arrows and a ring. On a left
 * click, Update raycasts for a collider tagged Axis that belongs to this handle, maps the
 * collider's name to an operation, highlights that part and records the starting pose. While the
 * button is held, the handle moves along the chosen local axis or turns about its own up axis, and
 * each frame it reports deltas together with index. Releasing restores the normal colours and ends
 * the drag. SetWithoutNotify moves the handle from code and resets the delta baseline without
 * raising events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DordaTra.LCC.App;

namespace DordaTra.LCC.Axis.View
{
    public class AxisItem : MonoBehaviour
    {
        /// <summary>
        /// Receives index, the position change and the rotation change since the previous reported
        /// frame or the last SetWithoutNotify.
        /// </summary>
        public Action<int, Vector3, Quaternion> OnAxisChangedHandler;
        /// <summary>
        /// Raised once for each press that hits one of this handle's mapped colliders.
        /// </summary>
        public Action<int> OnOneOperateStartHandler;

        [SerializeField] private Transform m_AxisX;
        [SerializeField] private Transform m_AxisY;
        [SerializeField] private Transform m_AxisZ;
        [SerializeField] private Transform m_RotateCircle;
        [SerializeField] private MeshRenderer m_AxisXLineMR;
        [SerializeField] private MeshRenderer m_AxisXArrowMR;
        [SerializeField] private MeshRenderer m_AxisYLineMR;
        [SerializeField] private MeshRenderer m_AxisYArrowMR;
        [SerializeField] private MeshRenderer m_AxisZLineMR;
        [SerializeField] private MeshRenderer m_AxisZArrowMR;
        [SerializeField] private MeshRenderer m_RotateCircleMR;
        [Header("旋转速度")]
        [SerializeField] private float m_RotateSpeed = 30;
        [Header("颜色变化")]
        [SerializeField] private Color m_AxisXNormal = new Color(216, 60, 93, 255) / 255;
        [SerializeField] private Color m_AxisXSelected = new Color(255, 255, 0, 255) / 255;
        [SerializeField] private Color m_AxisYNormal = new Color(51, 100, 255, 255) / 255;
        [SerializeField] private Color m_AxisYSelected = new Color(255, 255, 0, 255) / 255;
        [SerializeField] private Color m_AxisZNormal = new Color(219, 170, 44, 255) / 255;
        [SerializeField] private Color m_AxisZSelected = new Color(255, 255, 0, 255) / 255;
        [SerializeField] private Color m_RotateCircleNormal = new Color(0, 255, 0, 255) / 255;
        [SerializeField] private Color m_RotateCircleSelected = new Color(255, 255, 0, 255) / 255;
        [SerializeField] private int m_SortingOrder = 5;

        private enum AxisOperateType
        {
            None,
            X,
            Y,
            Z,
            Rotate
        }

        private AxisOperateType _AxisOperateType;
        /// <summary>
        /// None restores every part's normal colour, while the other values only highlight their
        /// own part. The previous highlight is therefore cleared by the None that is set on mouse
        /// release.
        /// </summary>
        private AxisOperateType axisOperateType
        {
            get { return _AxisOperateType; }
            set
            {
                _AxisOperateType = value;
                switch(_AxisOperateType)
                {
                    case AxisOperateType.None:
                        m_AxisXLineMR.material.color = m_AxisXNormal;
                        m_AxisXArrowMR.material.color = m_AxisXNormal;
                        m_AxisYLineMR.material.color = m_AxisYNormal;
                        m_AxisYArrowMR.material.color = m_AxisYNormal;
                        m_AxisZLineMR.material.color = m_AxisZNormal;
                        m_AxisZArrowMR.material.color = m_AxisZNormal;
                        m_RotateCircleMR.material.color = m_RotateCircleNormal;
                        break;
                    case AxisOperateType.X:
                        m_AxisXLineMR.material.color = m_AxisXSelected;
                        m_AxisXArrowMR.material.color = m_AxisXSelected;
                        break;
                    case AxisOperateType.Y:
                        m_AxisYLineMR.material.color = m_AxisYSelected;
                        m_AxisYArrowMR.material.color = m_AxisYSelected;
                        break;
                    case AxisOperateType.Z:
                        m_AxisZLineMR.material.color = m_AxisZSelected;
                        m_AxisZArrowMR.material.color = m_AxisZSelected;
                        break;
                    case AxisOperateType.Rotate:
                        m_RotateCircleMR.material.color = m_RotateCircleSelected;
                        break;
                }
            }
        }

        /// <summary>
        /// Keys are the names of the collider objects; a tagged collider with any other name starts
        /// no drag.
        /// </summary>
        private Dictionary<string, AxisOperateType> _colliderNameAxisOperateTypeDic = new Dictionary<string, AxisOperateType>()
        {
            {"x_axis", AxisOperateType.X},
            {"y_axis", AxisOperateType.Y},
            {"z_axis", AxisOperateType.Z},
            {"圆环面", AxisOperateType.Rotate},
        };

        private void Awake()
        {
            m_AxisXLineMR.sortingOrder = m_SortingOrder;
            m_AxisXArrowMR.sortingOrder = m_SortingOrder;
            m_AxisYLineMR.sortingOrder = m_SortingOrder;
            m_AxisYArrowMR.sortingOrder = m_SortingOrder;
            m_AxisZLineMR.sortingOrder = m_SortingOrder;
            m_AxisZArrowMR.sortingOrder = m_SortingOrder;
            m_RotateCircleMR.sortingOrder = m_SortingOrder;
        }
        
        /// <summary>
        /// Baseline for the deltas sent through OnAxisChangedHandler; it is updated after each drag
        /// frame and by SetWithoutNotify.
        /// </summary>
        private Vector3 _lastPos;
        private Quaternion _lastQua = Quaternion.identity;
        public int index { get; set; }
        public void SetWithoutNotify(Vector3 pos)
        {
            // The rotation is left as it is, but it becomes the new baseline, so the next drag
            // reports no rotation change from before this call.
            transform.position = pos;
            _lastPos = pos;
            _lastQua = transform.rotation;
        }
        public void SetWithoutNotify(Vector3 pos, Quaternion quaternion)
        {
            transform.position = pos;
            _lastPos = pos;
            transform.rotation = quaternion;
            _lastQua = quaternion;
        }

        private bool _isMouseDrag;
        private Vector3 _screenPosition;//物体的屏幕坐标点
        private Vector3 _offset;//偏移量
        private Vector3 _dragBeforeGameObjPos;
        private Vector3 _lastDragPos;
        private Quaternion _dragBeforeGameObjRotate;
        private RotateDirection _rotateDirection;
        private void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                GameObject go = GetSelectedObj(Input.mousePosition);
                if (go == null)
                {
                    // With nothing tagged Axis under the cursor, the whole Update ends here, so
                    // this frame's held and release checks are skipped too.
                    return;
                }
                Debugger.Log(go.name);
                // Only a collider of this handle starts its drag, so other handles stay put.
                if (go.GetComponentInParent<AxisItem>() == this && _colliderNameAxisOperateTypeDic.TryGetValue(go.name, out AxisOperateType type))
                {
                    axisOperateType = type;
                    _dragBeforeGameObjPos = transform.position;
                    // The handle's screen depth is reused as z for every mouse conversion, keeping
                    // the dragged point at the handle's distance from the camera.
                    _screenPosition = AppMgr.Instance.WorldToScreenPoint(_dragBeforeGameObjPos);
                    switch(axisOperateType)
                    {
                        case AxisOperateType.X:
                        case AxisOperateType.Y:
                        case AxisOperateType.Z:
                            // The offset between the handle and the mouse's world point at press
                            // keeps the handle from jumping to the cursor.
                            _offset = _dragBeforeGameObjPos - AppMgr.Instance.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, _screenPosition.z));
                            break;
                        case AxisOperateType.Rotate:
                            _lastDragPos = Input.mousePosition;
                            _dragBeforeGameObjRotate = transform.rotation;
                            // The direction is fixed for the whole drag by the camera and mouse
                            // positions at press. Camera below the handle with the mouse below its
                            // screen point, or camera level or above with the mouse at or above
                            // it, gives Clockwise; the other cases give Anticlockwise.
                            if (AppMgr.Instance.CameraPos.y < _dragBeforeGameObjPos.y)
                            {
                                if (Input.mousePosition.y < _screenPosition.y)
                                {
                                    _rotateDirection = RotateDirection.Clockwise;
                                }
                                else
                                {
                                    _rotateDirection = RotateDirection.Anticlockwise;
                                }
                            }
                            else
                            {
                                if (Input.mousePosition.y < _screenPosition.y)
                                {
                                    _rotateDirection = RotateDirection.Anticlockwise;
                                }
                                else
                                {
                                    _rotateDirection = RotateDirection.Clockwise;
                                }
                            }
                            break;
                    }
                    _isMouseDrag = true;
                    OnOneOperateStartHandler?.Invoke(index);
                }
            }
            if (Input.GetMouseButton(0))
            {
                // While Alt is held, dragging pauses and none of the baselines advance.
                if(Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
                {
                    return;
                }
                if (_isMouseDrag)
                {
                    Vector3 mouseScreenPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, _screenPosition.z);
                    Vector3 mouseWorldPos = AppMgr.Instance.ScreenToWorldPoint(mouseScreenPos);
                    Vector3 mouseOffsetWorldPos = mouseWorldPos + _offset;
                    Vector3 pos = Vector3.zero;
                    Quaternion quaternion = Quaternion.identity;
                    switch (axisOperateType)
                    {
                        case AxisOperateType.X:
                            // The move is absolute from the drag start: the offset mouse point and
                            // the start position are both projected on the current axis and
                            // subtracted. With right = (1,0,0), a start of (2,0,0) and an offset
                            // mouse point of (5,3,1), pos is (3,0,0) and the handle goes to
                            // (5,0,0).
                            pos = Vector3.Project(mouseOffsetWorldPos, transform.right) - Vector3.Project(_dragBeforeGameObjPos, transform.right);                            
                            break;
                        case AxisOperateType.Y:
                            pos = Vector3.Project(mouseOffsetWorldPos, transform.up) - Vector3.Project(_dragBeforeGameObjPos, transform.up);                            
                            break;
                        case AxisOperateType.Z:
                            pos = Vector3.Project(mouseOffsetWorldPos, transform.forward) - Vector3.Project(_dragBeforeGameObjPos, transform.forward);                            
                            break;
                        case AxisOperateType.Rotate:
                            // Only horizontal mouse movement since the last frame turns the ring:
                            // 10 pixels at speed 30 and 0.02 s gives 6 degrees. Multiplying on the
                            // right turns the handle about its own up axis.
                            float offsetX = (mouseScreenPos.x - _lastDragPos.x) * m_RotateSpeed * Time.deltaTime;
                            switch(_rotateDirection)
                            {
                                case RotateDirection.Clockwise:
                                    quaternion = Quaternion.AngleAxis(offsetX, Vector3.up);
                                    break;
                                case RotateDirection.Anticlockwise:
                                    quaternion = Quaternion.AngleAxis(-offsetX, Vector3.up);
                                    break;
                            }
                            break;
                    }
                    // For axis moves the quaternion stays identity, so the rotation is unchanged;
                    // for the ring pos stays zero, so the handle is held at its drag-start
                    // position.
                    transform.position = _dragBeforeGameObjPos + pos;
                    transform.rotation = (transform.rotation * quaternion);

                    // Deltas are measured against the previous frame: position as a difference,
                    // rotation as current times the inverse of last, so delta times last gives the
                    // current rotation.
                    OnAxisChangedHandler?.Invoke(index, transform.position - _lastPos,
                        transform.rotation * Quaternion.Inverse(_lastQua));

                    _lastPos = transform.position;
                    _lastQua = transform.rotation;
                    // Stored on every dragged frame, though only the ring case reads it.
                    _lastDragPos = mouseScreenPos;
                }
            }
            if(Input.GetMouseButtonUp(0))
            {
                // Runs on every release, even when no drag took place, and raises no finish event.
                axisOperateType = AxisOperateType.None;
                _isMouseDrag = false;
            }
        }

        private GameObject GetSelectedObj(Vector2 pos)
        {
            Ray ray = AppMgr.Instance.MainCamera.ScreenPointToRay(pos);
            // Only the nearest hit counts: if a collider in front of a handle is not tagged Axis,
            // the result is null.
            if(Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity))
            {                
                if(hit.collider.CompareTag("Axis"))
                {
                    return hit.collider.gameObject;
                }
            }
            return null;
        }
    }
}
