/*
 * Replays a list of saved camera viewpoints and records a screenshot plus pose for each one, and
 * also shows a frozen camera frame while the scene switches. When loading completes with Capture
 * set, viewpoints read from JSON are queued. TryCapture moves the camera to one viewpoint, and
 * Capture4Local saves a PNG and its pose. Its completion schedules the next attempt half a second
 * later, so captures run strictly one after another. Each recorded pose is appended to _viewInfo,
 * and the whole list is rewritten to view_info.json under Output after every capture.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using DordaTra.LCC.App;
using DordaTra.LCC.UI.View;

namespace DordaTra.LCC.UI.Controller
{
    public class CaptureController : SingletonMono<CaptureController>
    {

        /// <summary>
        /// Root object of view_info.json; Newtonsoft fills viewDatas by matching the JSON property
        /// to the field name.
        /// </summary>
        [Serializable]
        public class ViewInfo
        {
            public List<ViewData> viewDatas;
        }

        [Serializable]
        public class ViewData
        {
            /// <summary>
            /// One camera pose in LCC object space, with its vertical field of view, aspect and the
            /// image file name taken from it; TryCapture restores only Position and Rotation, so
            /// fov_v and aspect are recorded but not reapplied.
            /// </summary>
            public Vector3Struct Position;
            public QuaternionStruct Rotation;
            public float fov_v;
            public float aspect;
            public string captureImg;
        }

        /// <summary>
        /// Plain field copy of Vector3, so the JSON holds exactly x, y and z; ToVector3 and the
        /// Vector3 constructor convert both ways.
        /// </summary>
        public struct Vector3Struct
        {
            public float x;
            public float y;
            public float z;

            public Vector3 ToVector3()
            {
                return new Vector3(x, y, z);
            }

            public Vector3Struct(float x, float y, float z)
            {
                this.x = x;
                this.y = y;
                this.z = z;
            }

            public Vector3Struct(Vector3 vector3)
            {
                x = vector3.x;
                y = vector3.y;
                z = vector3.z;
            }
        }

        /// <summary>
        /// Plain field copy of Quaternion, so the JSON holds exactly x, y, z and w.
        /// </summary>
        public struct QuaternionStruct
        {
            public float x;
            public float y;
            public float z;
            public float w;

            public Quaternion ToQuaternion()
            {
                return new Quaternion(x, y, z, w);
            }

            public QuaternionStruct(float x, float y, float z, float w)
            {
                this.x = x;
                this.y = y;
                this.z = z;
                this.w = w;
            }

            public QuaternionStruct(Quaternion quaternion)
            {
                x = quaternion.x;
                y = quaternion.y;
                z = quaternion.z;
                w = quaternion.w;
            }
        }

        /// <summary>
        /// When true, the application exits as soon as the capture queue runs empty; set it to
        /// false to keep running after a batch.
        /// </summary>
        public bool Quit { get; set; } = true;
        /// <summary>
        /// Holds the loaded viewpoints until StartCapture queues them, then collects the poses
        /// recorded by Capture4Local for SaveViewInfo to write out.
        /// </summary>
        private ViewInfo _viewInfo;

        /// <summary>
        /// Path to a view_info JSON file; when null or empty, LoadViewInfo uses view_info.json in
        /// the LCC base directory.
        /// </summary>
        public string Input
        {
            get => _input;
            set => _input = value;
        }
        private string _input;

        public string Output
        {
            // Falls back to the LCC base directory when unset, so snapshots and view_info.json
            // land there by default.
            get
            {
                if (string.IsNullOrEmpty(_output))
                {
                    return LCCCtrlMgr.Instance.BaseDir;
                }

                return _output;
            }
            set
            {
                _output = value;
            }
        }
        private string _output;

        /// <summary>
        /// Read on each load-complete event; a capture batch starts only when this is true.
        /// </summary>
        public bool Capture
        {
            set; get;
        }
        /// <summary>
        /// Viewpoints still waiting to be captured, consumed one per TryCapture.
        /// </summary>
        private readonly Queue<ViewData> _viewDataQueue = new();

        private void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler += OnLCCLoadCompleteHandler;
        }

        private void OnDestroy()
        {
            // Mirrors the subscription in Start so later load events no longer reach a destroyed
            // controller.
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler -= OnLCCLoadCompleteHandler;
        }

        private void OnLCCLoadCompleteHandler()
        {
            if (Capture)
            {
                // The batch starts only when Capture is set; viewpoints come from Input or the
                // default view_info.json.
                _viewInfo = LoadViewInfo();
                StartCapture();
            }
        }

        public void ShowCapture(Action complete = null)
        {
            // The grabbed frame goes into a newly opened CaptureView, so the screen shows a still
            // image. complete runs only after the texture is assigned, which lets callers switch
            // spaces behind that image.
            AppMgr.Instance.CaptureCamera4Texture((texture2D) =>
            {
                CaptureView.OpenView().CaptureTexture = texture2D;
                complete?.Invoke();
            });
        }

        public void HideCapture()
        {
            CloseCaptureView();
        }

        /// <summary>
        /// A delay of zero or less closes at once; otherwise Invoke defers the close, and
        /// HideCapture uses the 0.2 s default.
        /// </summary>
        public void CloseCaptureView(float delay = 0.2f)
        {
            if (delay <= 0)
            {
                InternalCloseCaptureView();
                return;
            }
            Invoke(nameof(InternalCloseCaptureView), delay);
        }

        private void InternalCloseCaptureView()
        {
            BaseView.Close<CaptureView>(LayerType.UI);
        }

        private void StartCapture()
        {
            // Clearing first drops any viewpoints left over from an earlier batch.
            _viewDataQueue.Clear();
            // A missing file leaves _viewInfo null, so nothing is queued, TryCapture never runs
            // and the application is not quit.
            if (_viewInfo != null)
            {
                foreach (var viewData in new List<ViewData>(_viewInfo.viewDatas))
                {
                    _viewDataQueue.Enqueue(viewData);
                }
                // Nulling _viewInfo makes Capture4Local start a fresh list, so the saved
                // view_info.json holds only this batch's captures instead of appending to the
                // loaded viewpoints.
                _viewInfo = null;
                TryCaptureDelay();
            }
        }

        private void TryCaptureDelay()
        {
            // Invoke schedules each step half a second after the previous capture callback, on a
            // later frame.
            Invoke(nameof(TryCapture), 0.5f);
        }

        private void TryCapture()
        {
            if (_viewDataQueue.Count > 0)
            {
                ViewData viewData = _viewDataQueue.Dequeue();
                // Stored poses are in LCC object space and are converted to world space before
                // they are applied to the camera.
                var position = LCCCtrlMgr.Instance.LCCObjectToWorldSpace(viewData.Position.ToVector3());
                var rotation = LCCCtrlMgr.Instance.LCCObjectToWorldSpace(viewData.Rotation.ToQuaternion());
                // GetViewData applies the same -180° roll about z before storing the rotation; the
                // two rolls add up to -360°, a full turn.
                rotation *= Quaternion.Euler(0, 0, -180);
                AppMgr.Instance.SetCameraTransform(position, rotation);
                // Capture4Local calls TryCaptureDelay whether or not the capture succeeded, so the
                // loop keeps going until the queue is empty.
                Capture4Local(TryCaptureDelay);
            }
            else if (Quit)
            {
                // Reached only once the queue is empty; when Quit is false, the controller just
                // stays idle.
                Application.Quit();
            }
        }


        /// <summary>
        /// Returns null when the file does not exist; otherwise it reads the file as UTF-8 and lets
        /// Newtonsoft build the ViewInfo.
        /// </summary>
        public ViewInfo LoadViewInfo()
        {
            string path = string.Empty;
            if (string.IsNullOrEmpty(Input))
            {
                path = Path.Combine(Path.Combine(LCCCtrlMgr.Instance.BaseDir), "view_info.json");
            }
            else
            {
                path = Input;
            }
            if (File.Exists(path))
            {
                return JsonConvert.DeserializeObject<ViewInfo>(File.ReadAllText(path, Encoding.UTF8));
            }
            return null;
        }

        /// <summary>
        /// Creates Output if needed and overwrites view_info.json with the current _viewInfo. If
        /// Input names that same file, the loaded list is replaced on disk, but the queue already
        /// holds its entries.
        /// </summary>
        public bool SaveViewInfo()
        {
            var output = Output;
            if (!Directory.Exists(output))
            {
                Directory.CreateDirectory(output);
            }
            var filePath = Path.Combine(output, "view_info.json");
            string text = JsonConvert.SerializeObject(_viewInfo);
            File.WriteAllText(filePath, text, Encoding.UTF8);
            return true;
        }


        public void Capture4Local(Action complete = null)
        {
            // The format runs down to tenths of a second, so captures within the same tenth share
            // one folder and the same file names.
            string timestamp = DateTime.Now.ToString("yyyyMMddHHmmssf");
            // Each capture gets its own folder, Output/snapshots/<timestamp>, which holds
            // <timestamp>.png and <timestamp>.json.
            string snapshotPath = Path.Combine(Path.Combine(Output, "snapshots"), timestamp);
            if (!Directory.Exists(snapshotPath))
            {
                Directory.CreateDirectory(snapshotPath);
            }
            string snapshotImagePath = Path.Combine(snapshotPath, timestamp + ".png");
            AppMgr.Instance.CaptureCamera(snapshotImagePath, (success) =>
            {
                // A failed capture (already logged) is not recorded; the next one still runs.
                if (!success)
                {
                    complete?.Invoke();
                    return;
                }
                // The pose is read when the capture callback runs, so it describes the camera as
                // it is at that moment.
                var viewData = GetViewData();
                viewData.captureImg = timestamp + ".png";
                string text = JsonConvert.SerializeObject(viewData);
                File.WriteAllText(Path.Combine(snapshotPath, timestamp + ".json"), text, Encoding.UTF8);
                // Created lazily because StartCapture nulls it; a single capture outside a batch
                // appends to whatever _viewInfo already holds.
                if (_viewInfo == null)
                {
                    _viewInfo = new ViewInfo()
                    {
                        viewDatas = new List<ViewData>()
                    };
                }
                _viewInfo.viewDatas.Add(viewData);
                // The whole list is rewritten on every capture, so view_info.json stays current
                // even if a batch stops midway.
                SaveViewInfo();

                Debugger.Log("capture success :" + snapshotImagePath);
                complete?.Invoke();
            });
        }

        /// <summary>
        /// Takes the position from CameraPosRightUpZ unchanged, while the rotation is rolled -180°
        /// about z and converted from world to LCC object space; captureImg is left for the caller
        /// to fill.
        /// </summary>
        private ViewData GetViewData()
        {
            var cameraRotation = AppMgr.Instance.CameraRotation;
            cameraRotation *= Quaternion.Euler(0, 0, -180);
            return new ViewData()
            {
                Position = new Vector3Struct(AppMgr.Instance.CameraPosRightUpZ),
                Rotation = new QuaternionStruct(LCCCtrlMgr.Instance.WorldToLCCObjectSpace(cameraRotation)),
                fov_v = AppMgr.Instance.MainCamera.fieldOfView,
                aspect = AppMgr.Instance.MainCamera.aspect
            };
        }
    }
}
