/*
 * Drives a free-flying camera from the keyboard and mouse each frame. Keys translate it, a left
 * drag turns it, holding the middle button turns it with the cursor locked, a right drag pans it
 * from the press point, and the wheel pushes it forward or back. Update records the pose and lets
 * Operate apply all input. AfterOperate then pulls the move back short of any collision hit along
 * the travelled path, and raises OnOperateHandler if the pose changed. Each drag or look mode is a
 * flag plus anchor values, set on a button press and cleared on release.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using DordaTra.Common.Utils;
using DordaTra.LCC.App;
using LCCCore;

namespace DordaTra.LCC
{
    public class CameraOperate : MonoBehaviour
    {
        [Range(1, 50)]
        [SerializeField]
        private float movementSpeed = 10f;
        [Range(1, 100)]
        [SerializeField]
        private float fastMovementSpeed = 30f;
        [Range(1, 8)]
        [SerializeField]
        private float freeLookSensitivity = 3f;
        [Range(1, 20)]
        [SerializeField]
        private float zoomSensitivity = 10f;
        
        /// <summary>
        /// Set while the middle button is held (through StartLooking); the mouse axes then turn the
        /// camera every frame.
        /// </summary>
        private bool isRotating;
        private float moveSpeed;
        /// <summary>
        /// Right-button pan state. mouseStart and traStart hold the pointer and camera position at
        /// the press, and Move offsets from them instead of accumulating.
        /// </summary>
        private bool isMoving;
        private Vector3 mouseStart;
        private Vector3 traStart;
        /// <summary>
        /// Pointer position of the previous frame during a left drag, so each frame turns by only
        /// the new movement.
        /// </summary>
        private Vector3 lastMouse;
        private bool isTurning;

        /// <summary>
        /// Distance kept from the scene's collision.
        /// </summary>
        [SerializeField]
        private float collisionRadius = 0.2f;

        /// <summary>
        /// Raised when a key, drag or wheel has moved or turned the camera.
        /// </summary>
        public event Action OnOperateHandler;

        /// <summary>
        /// Setting this to false disables the component, which also runs OnDisable and releases a
        /// locked cursor.
        /// </summary>
        public bool IsEnable
        {
            get { return enabled; }
            set { enabled = value; }
        }

        /// <summary>
        /// When set, a left drag turns the camera only while Alt is held.
        /// </summary>
        public bool RotateNeedPressAlt { get; set; }

        /// <summary>
        /// When set, the wheel also moves the camera while the pointer is over UI.
        /// </summary>
        public bool ScrollOnUI { get; set; }

        /// <summary>
        /// Translation speed from 0 to 1, spread over the movement speed's range.
        /// </summary>
        public float MoveSpeed
        {
            set
            {
                // Mathf.Lerp clamps value to 0..1. A value of 0.5 gives 25.5 and a fast speed of
                // 76.5, while 1 gives 50 and a fast speed of 100 (150 capped).
                movementSpeed = Mathf.Lerp(1f, 50f, value);
                fastMovementSpeed = Mathf.Min(100f, movementSpeed * 3f);
            }
        }

        /// <summary>
        /// When set, the camera does not move through the scene's collision.
        /// </summary>
        public bool Collisionable { get; set; }

        /// <summary>
        /// Whether the collision is the SDK's own (else the program's collision mesh).
        /// </summary>
        public bool SdkSupportCollision { get; set; }

        private void Start()
        {
            // Only read here; a later change needs the MoveSpeed setter.
            MoveSpeed = AppMgr.Instance.Info.translationSpeed;
        }

        private void Update()
        {
            // The pose before input is kept so AfterOperate can measure this frame's move and tell
            // whether anything changed.
            Vector3 startPosition = transform.position;
            Quaternion startRotation = transform.rotation;
            Operate();
            AfterOperate(startPosition, startRotation);
        }

        private void Operate()
        {
            // Holding left Shift switches every key move and the right-drag pan to the fast speed
            // for this frame.
            moveSpeed = Input.GetKey(KeyCode.LeftShift) ? fastMovementSpeed : movementSpeed;

            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
            {
                // Key moves scale by Time.deltaTime, so speed is in units per second; opposite
                // keys held together cancel out.
                transform.position += -transform.right * moveSpeed * Time.deltaTime;
            }

            if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
            {
                transform.position += transform.right * moveSpeed * Time.deltaTime;
            }

            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
            {
                transform.position += transform.forward * moveSpeed * Time.deltaTime;
            }

            if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
            {
                transform.position += -transform.forward * moveSpeed * Time.deltaTime;
            }

            // Q and E move along the camera's own up axis, which tilts with pitch.
            if (Input.GetKey(KeyCode.Q))
            {
                transform.position += transform.up * moveSpeed * Time.deltaTime;
            }

            if (Input.GetKey(KeyCode.E))
            {
                transform.position += -transform.up * moveSpeed * Time.deltaTime;
            }

            // R and F move along world up, so height changes the same way wherever the camera
            // looks.
            if (Input.GetKey(KeyCode.R))
            {
                transform.position += Vector3.up * moveSpeed * Time.deltaTime;
            }

            if (Input.GetKey(KeyCode.F))
            {
                transform.position += -Vector3.up * moveSpeed * Time.deltaTime;
            }


            if (isRotating)
            {
                // Euler angles are rebuilt with roll forced to zero; pitch decreases as the mouse
                // moves up, so the view tilts up.
                float newRotationY = transform.localEulerAngles.y + Input.GetAxis("Mouse X") * freeLookSensitivity;
                float newRotationX = transform.localEulerAngles.x - Input.GetAxis("Mouse Y") * freeLookSensitivity;
                transform.localEulerAngles = new Vector3(newRotationX, newRotationY, 0f);
            }

            if (isMoving)
            {
                // Release is checked before press, so on the release frame panning ends before
                // Move would run at the end of Operate.
                if (Input.GetMouseButtonUp(1))
                {
                    isMoving = false;
                }
            }
            
            if(Input.GetMouseButtonDown(1))
            {   
                isMoving = true;
                mouseStart = Input.mousePosition;
                traStart = transform.position;
            }

            // A left drag turns the camera (with Alt held when RotateNeedPressAlt); a press over UI
            // does not start it.
            bool altHeld = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
            // If the press fails the Alt or UI check, a turn already running is left as is; a turn
            // ends only on left release.
            if (Input.GetMouseButtonDown(0) && (!RotateNeedPressAlt || altHeld) && !UIUtil.IsPointerOverUIObject(Input.mousePosition))
            {
                isTurning = true;
                lastMouse = Input.mousePosition;
            }
            else if (Input.GetMouseButtonUp(0))
            {
                isTurning = false;
            }
            if (isTurning && Input.GetMouseButton(0))
            {
                // Only the pointer's movement since the previous frame is used, at 0.1 degree per
                // pixel times the sensitivity: 30 pixels right at sensitivity 3 adds 9 degrees of
                // yaw.
                Vector3 drag = Input.mousePosition - lastMouse;
                lastMouse = Input.mousePosition;
                float pitch = transform.localEulerAngles.x - drag.y * 0.1f * freeLookSensitivity;
                float yaw = transform.localEulerAngles.y + drag.x * 0.1f * freeLookSensitivity;
                transform.localEulerAngles = new Vector3(pitch, yaw, 0f);
            }

            var wheelMove = Input.GetAxis("Mouse ScrollWheel");
            // The wheel step is not scaled by deltaTime, so each notch moves wheelMove times
            // zoomSensitivity along the view direction whatever the frame rate.
            if (wheelMove != 0 && (ScrollOnUI || !UIUtil.IsPointerOverUIObject(Input.mousePosition)))
            {
                transform.position += transform.forward * wheelMove * zoomSensitivity;
            }
            
            // Mouse2 is the middle button; holding it enters the cursor-locked look mode.
            if (Input.GetKeyDown(KeyCode.Mouse2))
            {
                StartLooking();
            }
            else if (Input.GetKeyUp(KeyCode.Mouse2))
            {
                StopLooking();
            }

            if (isMoving)
            {
                // Move runs last and sets the position from traStart, so while panning it replaces
                // key and wheel moves made earlier in this frame.
                Move();
            }
        }

        /// <summary>
        /// Stops a move short of the scene's collision, and tells listeners when the camera moved
        /// or turned.
        /// </summary>
        private void AfterOperate(Vector3 startPosition, Quaternion startRotation)
        {
            Vector3 delta = transform.position - startPosition;
            if (Collisionable && delta.sqrMagnitude > 0f)
            {
                // The ray starts at the pre-input position and reaches the move plus
                // collisionRadius, so an obstacle just past the end of the move is also found.
                var ray = new Ray(startPosition, delta.normalized);
                float reach = delta.magnitude + collisionRadius;
                float hitDistance = -1f;
                if (SdkSupportCollision)
                {
                    if (LCCCtrlMgr.Instance.RaycastMesh(ray, out HitResult hit, out Bounds bounds, reach))
                    {
                        // The SDK hit gives a point, so its distance from the start is used as the
                        // ray distance.
                        hitDistance = Vector3.Distance(startPosition, hit.hitPos);
                    }
                }
                else if (Physics.Raycast(ray, out RaycastHit hit, reach))
                {
                    hitDistance = hit.distance;
                }
                if (hitDistance >= 0f)
                {
                    // The camera stops collisionRadius before the hit and never behind its start.
                    // Moving 1.0 with radius 0.2 and a hit at 0.5 ends at 0.3, while a hit at 0.1
                    // keeps it at the start. Only position is corrected; rotation stays.
                    transform.position = startPosition + ray.direction * Mathf.Max(0f, hitDistance - collisionRadius);
                }
            }
            // Compared after the collision correction, so a move that is fully blocked with no
            // turn raises no event.
            if (transform.position != startPosition || transform.rotation != startRotation)
            {
                OnOperateHandler?.Invoke();
            }
        }

        private void OnDisable()
        {
            // Restores a visible, unlocked cursor if the component is disabled mid-look.
            StopLooking();
        }

        public void StartLooking()
        {
            isRotating = true;
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
        }

        public void StopLooking()
        {
            isRotating = false;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }
        private void Move()
        {
            var offset = Input.mousePosition - mouseStart;
            // Pan is 0.01 of moveSpeed per pixel, opposite to the drag: dragging 100 pixels right
            // at speed 10 puts the camera 10 units left of where it was at the press.
            transform.position = traStart + transform.up * -offset.y * 0.01f * moveSpeed +
                                 transform.right * -offset.x * 0.01f * moveSpeed;
        }
    }
}
