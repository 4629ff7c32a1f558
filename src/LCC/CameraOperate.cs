using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace DordaTra.LCC
{
    public class FreeCamOperation : MonoBehaviour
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
        
        private bool isRotating;
        private float moveSpeed;
        private bool isMoving;
        private Vector3 mouseStart;
        private Vector3 traStart;

        private void Update()
        {
            moveSpeed = Input.GetKey(KeyCode.LeftShift) ? fastMovementSpeed : movementSpeed;

            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
            {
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

            // Q and E move along the camera's own up axis, while R and F use world up.
            if (Input.GetKey(KeyCode.Q))
            {
                transform.position += transform.up * moveSpeed * Time.deltaTime;
            }

            if (Input.GetKey(KeyCode.E))
            {
                transform.position += -transform.up * moveSpeed * Time.deltaTime;
            }

            if (Input.GetKey(KeyCode.R))
            {
                transform.position += Vector3.up * moveSpeed * Time.deltaTime;
            }

            if (Input.GetKey(KeyCode.F))
            {
                transform.position += -Vector3.up * moveSpeed * Time.deltaTime;
            }


            // Roll is forced to 0 each frame, so only yaw and pitch build up.
            if (isRotating)
            {
                float newRotationY = transform.localEulerAngles.y + Input.GetAxis("Mouse X") * freeLookSensitivity;
                float newRotationX = transform.localEulerAngles.x - Input.GetAxis("Mouse Y") * freeLookSensitivity;
                transform.localEulerAngles = new Vector3(newRotationX, newRotationY, 0f);
            }

            if (isMoving)
            {
                // Release is checked before press, so a press later in the same frame still starts
                // a new drag.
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

            var wheelMove = Input.GetAxis("Mouse ScrollWheel");
            if (wheelMove != 0)
            {
                // The wheel step is not scaled by deltaTime, so each notch moves a fixed distance.
                transform.position += transform.forward * wheelMove * zoomSensitivity;
            }
            
            // Holding the middle button hides and locks the cursor for free-look. OnDisable
            // restores it so the cursor is not left locked.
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
                Move();
            }
        }

        private void OnDisable()
        {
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
        /// <summary>
        /// This pans from the position at drag start, not incrementally. For example, a 100 px drag
        /// right at speed 10 moves 10 units left.
        /// </summary>
        private void Move()
        {
            var offset = Input.mousePosition - mouseStart;
            // Because it is recomputed from the start each frame, pressing Shift mid-drag rescales
            // the whole offset at once.
            transform.position = traStart + transform.up * -offset.y * 0.01f * moveSpeed +
                                 transform.right * -offset.x * 0.01f * moveSpeed;
        }
    }
}
