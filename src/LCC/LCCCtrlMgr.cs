using I2.Loc;
using LCCCore;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using TinyplyCSharp;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using Dordatra.Common.Binary;
using DordaTra.Common.Observers;
using DordaTra.Common.Observers.Interfaces;
using DordaTra.Common.Utils;
using DordaTra.LCC.App;
using DordaTra.LCC.Config;
using DordaTra.LCC.Localization;
using DordaTra.LCC.Model;
using DordaTra.LCC.Res;
using DordaTra.LCC.UI.Controller;
using DordaTra.LCC.UI.View;

namespace DordaTra.LCC
{
    public class LCCCtrlMgr : SingletonMono<LCCCtrlMgr>
    {
        public event Action<bool> OnLCCLoadBeginHandler;
        public event Action OnLCCLoadCompleteHandler;
        public event Action OnLCCClipSaveCompleteHandler;
        public event Action OnLCCReloadCompleteHandler;

        [SerializeField]
        private LCCManager m_LCCManager;

        [SerializeField]
        private Vector3 m_PLYRotation = new Vector3(-110, 0, 0);

        private LCCCore.Renderer m_renderer;
        private LCCAttrs _lccAttrs;

        private Poses _poses;
        private readonly List<List<Vector3>> _posePoints = new List<List<Vector3>>();

        private SplatMeta _splatMeta;
        private string _savedPath;


        private bool _raycastable;

        private bool _hasCollision;
        private bool _sdkSupportCollision;
        private bool _collisionMeshPriority = true;

        private bool _collisionable;
        private bool _hasPose;


        private float _lastRaycastTime;

        [SerializeField]
        private Material m_ColliderMat;
        [SerializeField]
        private EnclosureCollider m_EnclosureCollider;
        [SerializeField]
        private Transform m_ColliderRoot;


        private float _pressDownTime = 0;
        private Vector3 _pressPos;


        private string _collisionPath;
        private Task _readCollisionTask;
        private Vector3[] _vertices;
        private int[] _indices;
        private Transform _collisionTrans;
        private Task<bool> _upgradeCollisionTask;
        private bool _needNotify;
        private bool _environmentable;
        private Coroutine _checkCollisionReadyCoroutine;

        /// <summary>
        /// <see cref="LCCAttrs"/>
        /// </summary>
        public LCCAttrs LCCAttrs { get { return _lccAttrs; } }

        /// <summary>
        /// <see cref="Poses"/>
        /// </summary>
        public Poses Poses
        {
            get
            {
                return _poses;
            }
            private set
            {
                _poses = value;
                _posePoints.Clear();
                if (_poses != null)
                {
                    // Fused poses take precedence and produce one world-space path per group.
                    // Plain poses produce a single path. Points are converted with the current
                    // transform, so they must be set after the transform reset.
                    if (_poses.fusionPoses != null && _poses.fusionPoses.Count > 0)
                    {
                        foreach (var poseItem in _poses.fusionPoses)
                        {
                            var points = new List<Vector3>();
                            for (int i = 0, count = poseItem.Count; i < count; i++)
                            {
                                points.Add(LCCObjectToWorldSpace(poseItem[i].T.ToVector3()));
                            }
                            _posePoints.Add(points);
                        }
                    }
                    else if (_poses.poses != null && _poses.poses.Count > 0)
                    {
                        var points = new List<Vector3>();
                        for (int i = 0, count = _poses.poses.Count; i < count; i++)
                        {
                            points.Add(LCCObjectToWorldSpace(_poses.poses[i].T.ToVector3()));
                        }
                        _posePoints.Add(points);
                    }

                }

            }
        }

        /// <summary>
        /// <see cref="Poses"/>
        /// </summary>
        public List<List<Vector3>> PosePoints
        {
            get { return _posePoints; }
        }

        /// <summary>
        /// <see cref="SplatMeta"/>
        /// </summary>
        public SplatMeta SplatMeta { get { return _splatMeta; } private set { _splatMeta = value; } }

        /// <summary>
        /// lcc file saved absolute path,it may be a network uri,or lcc local path on the file system
        /// </summary>
        public string SavedPath
        {
            get
            {
                return _savedPath;
            }
            set
            {
                _savedPath = value;
                if (!string.IsNullOrEmpty(value))
                {
                    // Backslashes are normalised before splitting. A PLY is redirected to a
                    // sibling "<name>_lccdata" folder that holds meta.lcc, so paths are derived
                    // from that folder.
                    var filePath = value.Replace(@"\", "/");
                    BaseDir = ResUtil.GetDirectoryByPath(filePath);
                    LCCFileName = ResUtil.GetFileNameByPath(filePath);

                    if (IsPLY)
                    {
                        PLYName = ResUtil.GetFileNameByPath(filePath).Replace(".ply", string.Empty);
                        PLYName = PLYName.Replace("." + "ply".ToUpper(), string.Empty);

                        Debugger.Log("ply name:" + PLYName);

                        BaseDir = BaseDir + "/" + PLYName + "_lccdata";

                        LCCFileName = "meta.lcc";
                    }
                    AssetsDir = BaseDir + "/assets";
                    Debugger.Log("base dir :" + BaseDir);
                    // Any path not starting with http: or https: counts as local. This check is
                    // case-sensitive.
                    IsLocalPath = !value.StartsWith("http:") && !value.StartsWith("https:");
                }
                else
                {
                    IsLocalPath = false;
                }
            }
        }

        /// <summary>
        /// is saved path a local path on the file system,
        /// </summary>
        public bool IsLocalPath { get; private set; }

        /// <summary>
        /// lcc file is stored <see cref="SavedPath"/> is a file path, <see cref="BaseDir"/> is path's folder path
        /// </summary>
        public string BaseDir { get; private set; }

        /// <summary>
        /// lcc file <see cref="SavedPath"/>  file name that ends with ".lcc"
        /// </summary>
        public string LCCFileName { get; private set; }


        /// <summary>
        /// lcc file <see cref="SavedPath"/> assets base dir(the lcc file dir) + /assets
        /// </summary>
        public string AssetsDir { get; private set; }


        /// <summary>
        /// Whether can impact raycast the LCC Cloud Point Data
        /// </summary>
        public bool Raycastable
        {
            get
            {
                return _raycastable;
            }
            set
            {
                _raycastable = value;
                // The timestamp is pushed 0.3 s ahead, and Update ignores a release within 0.2 s
                // of _lastRaycastTime. Because of this, the click that toggled raycasting does not
                // also pick a point.
                _lastRaycastTime = Time.time + 0.3f;// Set a cooldown time to the upgrade when set raycastable proper to distinguish state switch is triggered by Mouse click
            }
        }
        /// <summary>
        /// lcc file is loaded successfully
        /// </summary>
        public bool AlreadyLoaded { get; set; }
        /// <summary>
        /// is a ply file path ,ends with ".ply" 
        /// </summary>
        public bool IsPLY { get; set; }
        /// <summary>
        /// ply file name
        /// </summary>
        public string PLYName { get; set; }


        /// <summary>
        /// <see cref="LCCCore.SourceType"/>
        /// </summary>
        public LCCCore.SourceType SourceType
        {
            get
            {
                return GetSourceType();
            }
        }
        /// <summary>
        /// <see cref="LCCCore.DataType"/>
        /// </summary>
        public LCCCore.DataType DataType
        {
            get
            {
                return GetDataType();
            }
        }
        /// <summary>
        /// <see cref="Matrix4x4"/> point from object local space to world space
        /// </summary>
        public Matrix4x4 LocalToWorldMatrix
        {
            get { return transform.localToWorldMatrix; }
        }
        /// <summary>
        /// <see cref="Matrix4x4"/> point from world space to object local space
        /// </summary>
        public Matrix4x4 WorldToLocalMatrix
        {
            get { return transform.worldToLocalMatrix; }
        }

        /// <summary>
        /// <see cref="Transform.position"/>
        /// </summary>
        public Vector3 Position
        {
            get { return transform.position; }
            set
            {
                transform.position = value;
                m_ColliderRoot.position = value;
            }
        }
        /// <summary>
        /// <see cref="Transform.rotation"/>
        /// </summary>
        public Quaternion Rotation
        {
            get { return transform.rotation; }
            set
            {
                transform.rotation = value;
                m_ColliderRoot.rotation = value;
            }
        }
        /// <summary>
        /// <see cref="Transform.localScale"/>
        /// </summary>
        public Vector3 Scale
        {
            get { return transform.localScale; }
            set
            {
                transform.localScale = value;
                m_ColliderRoot.localScale = value;
            }
        }
        /// <summary>
        /// max side of the bounds(after scaled )
        /// </summary>
        public float MaxLengthOfSide
        {
            get
            {
                var bds = GetLCCBounds();
                return Mathf.Max(Mathf.Max(bds.size.x, bds.size.y), bds.size.z);
            }
        }
        /// <summary>
        /// min side of the bounds(after scaled )
        /// </summary>
        public float MinLengthOfSide
        {
            get
            {
                var bds = GetLCCBounds();
                return Mathf.Min(Mathf.Min(bds.size.x, bds.size.y), bds.size.z);
            }
        }
        /// <summary>
        /// average side of the bounds(after scaled )
        /// </summary>
        public float AvgLengthOfSide
        {
            get
            {
                var bds = GetLCCBounds();
                return (bds.size.x + bds.size.y + bds.size.z) / 3f;
            }
        }
        /// <summary>
        /// ply file rotation local in editor and custom build, but not for sdk
        /// </summary>
        public Vector3 PLYRotation
        {
            get { return m_PLYRotation; }
            set
            {
                m_PLYRotation = value;
            }
        }

        /// <summary>
        /// success to load mesh(file/custom)
        /// </summary>
        public bool HasCollision
        {
            get
            {
                return _hasCollision;
            }
            private set
            {
                Debugger.Log($"HasCollision:{value}");
                // Clearing collision drops the mesh buffers and destroys the collision object.
                // Setting it in either direction mirrors the value into Collisionable.
                if (!value)
                {
                    _vertices = null;
                    _indices = null;
                    if (_collisionTrans)
                    {
                        Destroy(_collisionTrans.gameObject);
                    }
                }
                _hasCollision = value;
                Collisionable = value;
                AppMgr.Instance.RefreshCollisionStatus();
            }
        }
        /// <summary>
        /// whether sdk can support mesh loaded(build itself in sdk)
        /// </summary>
        public bool SdkSupportCollision
        {
            get
            {
                return _sdkSupportCollision;
            }
            private set
            {
                Debugger.LogGreen($"SdkSupportCollision:{value}");
                _sdkSupportCollision = value;
                if (value && !HasCollision)
                {
                    HasCollision = true;
                }
            }
        }

        public bool CollisionMeshPriority
        {
            get { return _collisionMeshPriority; }
            set
            {
                _collisionMeshPriority = value;
            }
        }


        /// <summary>
        /// whether Collisionable
        /// </summary>
        public bool Collisionable
        {
            get { return _collisionable; }
            set
            {
                _collisionable = value;
                // When the SDK owns the collider, it is toggled through the renderer. Otherwise
                // the generated collision GameObject is activated or deactivated, if one exists.
                if (_sdkSupportCollision)
                {
                    SetColliderEnabled(value);
                }
                else if (_collisionTrans)
                {
                    _collisionTrans.gameObject.SetActive(_collisionable);
                }
                AppMgr.Instance.Info.isCollision = value;
            }
        }

        public bool HasPose
        {
            get
            {
                return _hasPose;
            }
            private set
            {
                Debugger.Log($"HasPose:{value}");
                _hasPose = value;
                if (!value)
                {
                    AppMgr.Instance.ClearPoses();
                }
            }
        }

        private void Awake()
        {
            SingletonMono<LCCCtrlMgr>.Instance = this;
            m_renderer = m_LCCManager.GetRender(transform);
        }
        void Start()
        {
        }

        /// <summary>
        /// load lcc from path
        /// </summary>
        /// <param name="path"> local or remote lcc file path</param>
        /// <param name="needNotify">if reload not notify data loaded. just reload progress </param>
        private void LoadLCCPath(string path, bool needNotify = true)
        {
            Debugger.Log("Load LCC Path:" + path);
            IsPLY = path.EndsWith(".ply");
            SavedPath = path;
            _needNotify = needNotify;
            // load  SplatMeta first , asyncGPULoadable need splats count 
            LoadSplatMetaData();

            _lccAttrs = LoadLCCAtts();

            ExtraConfig.Instance.ClearExtraConfigData();
            //check render all, it must  before load SetRenderAll must be called
            if(ExtraConfig.Instance.TryLoadExtraConfigData(BaseDir, out ExtraConfigData data))
            {
                if (data.allRender)
                {
                    SetRenderAll(true);
                }
            }

            ResetLCCTransform();
            // Loading continues through CollisionUpgradeHandler either immediately or after the
            // upgrade dialog and conversion finish. Without this call the scene never loads.
            CheckCollisionNeedUpgrade();
        }

        /// <summary>
        /// CollisionUpgrade complete
        /// </summary>
        private void CollisionUpgradeHandler()
        {
            OnLCCLoadBeginHandler?.Invoke(_needNotify);
            // The coroutine is started by name, so StopCoroutine by name can cancel a pending load
            // before restarting it.
            StopCoroutine("LoadLCCCoroutine");
            StartCoroutine("LoadLCCCoroutine");
        }

        private IEnumerator LoadLCCCoroutine()
        {
            // One frame is waited before loading, so begin-handlers invoked above can react first.
            yield return null;
            m_renderer.Load(SavedPath, PlatformType.Native, LCCLoadedHandler);
        }

        /// <summary>
        /// cctrlmgr load complete
        /// </summary>
        private void LCCLoadedHandler()
        {
            _environmentable = true;
            m_renderer.SetEnvironment(true);
            
            // On a reload, _needNotify is false. In that case the collision, poses, extra config
            // and completion event are skipped, and only the environment is restored.
            if (_needNotify)// first load, not reload
            {
                // A PLY transform is reset again after load because SourceType is known reliably
                // only once the renderer has loaded the data.
                if (IsPLY || SourceType == SourceType.PLY)// reset ply transform
                {
                    ResetLCCTransform();
                }

                AlreadyLoaded = true;
                LoadCollision();

                PosesProcesses();

                ExtraConfigProcesses();

                SetCrack(ConfigData.Instance.lccInfo.crackArtifactRepair);

                OnLCCLoadCompleteHandler?.Invoke();
            }

        }

        /// <summary>
        /// internal reload
        /// </summary>
        private void InternalReload()
        {
            if (string.IsNullOrEmpty(SavedPath))
            {
                return;
            }
            Debugger.Log("reload:" + SavedPath);
            if (ExtraConfig.Instance.ExtraConfigData != null && ExtraConfig.Instance.ExtraConfigData.allRender)
            {
                SetRenderAll(true);
            }
            OnLCCLoadBeginHandler?.Invoke(false);
            m_renderer.Load(SavedPath, PlatformType.Native, ReloadCompletedHandler);
        }

        /// <summary>
        /// after reload complete,
        /// 1. viewpoint and mesh is still, need resetHierarchy again
        /// 2. settings status inheritance
        /// 3. local markpoints clear, reload again
        /// </summary>
        private void ReloadCompletedHandler()
        {
            m_renderer.SetEnvironment(_environmentable);

            Collisionable = _collisionable;

            SetCrack(ConfigData.Instance.lccInfo.crackArtifactRepair);

            OnLCCReloadCompleteHandler?.Invoke();
        }

        /// <summary>
        /// file path must endWith '.lcc' or '.ply'
        /// </summary>
        public bool SetFilePath(string path, UnityAction<string> onFailedMsg = null)
        {
            if (!CheckFilePath(path, out string failedMsg))
            {
                onFailedMsg?.Invoke(failedMsg);
                return false;
            }
            // The integrity check runs only for local paths ending in lcc. Remote paths and PLY or
            // LCT files skip it.
            if (!path.StartsWith("http:") && !path.StartsWith("https:") && path.EndsWith("lcc"))
            {
                if (!LCCFilesIntegrityCheck(path, out string lostFile))
                {
                    if (!string.IsNullOrEmpty(lostFile))
                    {
                        MessageBoxView.ShowOKMessage(ScriptLocalization.COMMON_ERROR_TIP, string.Format(ScriptLocalization.ERROR_MISS_KEY_FILES, lostFile));
                    }
                    return false;
                }
            }
            LoadLCCPath(path);
            return true;
        }

        /// <summary>
        /// reload lcc path
        /// </summary>
        public void Reload()
        {
            InternalReload();
        }

        private bool LCCFilesIntegrityCheck(string path, out string missFile)
        {
            missFile = string.Empty;
            bool successful = true;
            if (!File.Exists(path))
            {
                return false;
            }
            path = path.Replace(@"\", "/");
            string baseDir = ResUtil.GetDirectoryByPath(path);
            // Both data.bin and index.bin must sit beside the lcc file, and missing names are
            // joined with a comma. A missing lcc file itself returns false with an empty name, so
            // no message is shown.
            if (!File.Exists(Path.Combine(baseDir, "data.bin")))
            {
                missFile = "data.bin";
                successful = false;
            }
            if (!File.Exists(Path.Combine(baseDir, "index.bin")))
            {
                if (string.IsNullOrEmpty(missFile))
                {
                    missFile = "index.bin";
                }
                else
                {
                    missFile = $"{missFile},index.bin";
                }
                successful = false;
            }

            return successful;
        }

        /// <summary>
        /// file path must endWith '.lcc' or '.ply'.
        /// remote data,must be complete url with http or https
        /// </summary>
        public bool CheckFilePath(string path, out string failedMsg)
        {
            if (string.IsNullOrEmpty(path))
            {
                failedMsg = ScriptLocalization.ERROR_FILE_PATH_EMPTY;
                return false;
            }
            var filePath = path.Trim().ToLower();
            if (filePath.Length <= 0)
            {
                failedMsg = ScriptLocalization.ERROR_FILE_PATH_EMPTY;
                return false;
            }
            // Paths with no scheme, no drive colon and no root are rejected as not absolute.
            if (!filePath.Contains("http") && !filePath.Contains("https") && !filePath.Contains(":") && !Path.IsPathRooted(filePath))
            {
                failedMsg = ScriptLocalization.ERROR_FILE_PATH_UNVALID;
                return false;
            }
            string extension = Path.GetFileName(filePath);
            if (!extension.EndsWith(".lcc") && !extension.EndsWith(".ply") && !extension.EndsWith(".lct"))
            {
                failedMsg = ScriptLocalization.ERROR_FILE_PATH_NOT_SPLAT;
                return false;
            }
            failedMsg = "";
            return true;
        }

        /// <summary>
        /// call file browser to select lcc file
        /// </summary>
        public async void OpenSelectFile(UnityAction<string> onSelectFile = null, UnityAction<string> onFailedMsg = null)
        {
            string filePath = await ResUtil.BrowserSelectFile("Select LCC", new string[] { "lcc", "ply", "lct" });
            // onSelectFile is still invoked after a failed check, including with an empty path.
            if (!CheckFilePath(filePath, out string failedMsg))
            {
                onFailedMsg?.Invoke(failedMsg);
            }
            onSelectFile?.Invoke(filePath);
        }

        /// <summary>
        /// load collision
        /// </summary>
        public void LoadCollision()
        {
            // Setting HasCollision to false first destroys any previous collision object and
            // clears the vertex and index buffers.
            HasCollision = false;
            // If the SDK reports that it can enable its own collider, the SdkSupportCollision
            // setter also marks HasCollision. Otherwise the simple mesh from the attributes is
            // read instead.
            SdkSupportCollision = SetColliderEnabled(true);
            if (!SdkSupportCollision)
            {
                GenerateCollision();
            }
        }

        /// <summary>
        /// load lcc file meta
        /// </summary>
        private void LoadSplatMetaData()
        {
            var fullPath = SavedPath;
            if (IsPLY)
            {
                fullPath = BaseDir + "/" + LCCFileName;
            }
            m_renderer.GetMeta(fullPath, out SplatMeta meta);
            SplatMeta = meta;
        }


        /// <summary>
        /// <see cref="LCCAttrs"/>  from BaseDir+ "/attrs.lcp"
        /// </summary>
        /// <returns>
        ///<seealso cref="LoadLCCAtts(string)"/>
        /// </returns>
        public LCCAttrs LoadLCCAtts()
        {
            var fullPath = BaseDir + "/attrs.lcp";
            return LoadLCCAtts(fullPath);
        }


        /// <summary>
        /// <see cref="LCCAttrs"/>  from file from param fullPath"
        /// </summary>
        /// <returns>
        ///<seealso cref="LoadLCCAtts()"/>
        /// </returns>
        public LCCAttrs LoadLCCAtts(string fullPath)
        {
            try
            {
                if (File.Exists(fullPath))
                {
                    string txt = File.ReadAllText(fullPath, Encoding.UTF8);
                    // A quoted "false" for sceneModified is turned into a JSON boolean so
                    // deserialization into the bool field does not fail.
                    txt = txt.Replace("\"sceneModified\":\"false\"", "\"sceneModified\":false");
                    return JsonConvert.DeserializeObject<LCCAttrs>(txt);
                }
                else
                {
                    Debugger.LogWarning("lcp file " + fullPath + " is not exists!");
                }
            }
            catch (Exception ex)
            {
                Debugger.LogError("read config " + fullPath + " fail!");
                Debugger.LogException(ex);
            }
            // Awlays make sure the variable isn't null
            return new LCCAttrs() { annotation = new MarkInfo() };
        }

        /// <summary>
        /// save lcc atts change
        /// </summary>
        public bool SaveLCCAtts()
        {
            string fileName = "attrs.lcp";
            var fullPath = LCCCtrlMgr.Instance.BaseDir + "/" + fileName;
            try
            {
                if (_lccAttrs != null)
                {
                    string txt = JsonConvert.SerializeObject(_lccAttrs);
                    // An empty path array serializes as [null], and this rewrites it back to an
                    // empty array.
                    txt = txt.Replace("[null]", "[]");// for the pose fusionPoses path array
                    File.WriteAllText(fullPath, txt, Encoding.UTF8);
                    return true;
                }

            }
            catch (Exception ex)
            {
                Debugger.LogError("write LCCAtts " + fullPath + " fail!");
                Debugger.LogException(ex);
            }
            return false;
        }


        private void PosesProcesses()
        {
            Debugger.Log("PosesProcesses");

            HasPose = false;

            if (_lccAttrs != null && _lccAttrs.poses != null && !string.IsNullOrEmpty(_lccAttrs.poses.path))
            {
                var fullPath = BaseDir + "/" + _lccAttrs.poses.path;

                try
                {

                    if (File.Exists(fullPath))
                    {
                        var json = File.ReadAllText(fullPath);
                        Poses = JsonConvert.DeserializeObject<Poses>(json);
                        HasPose = true;
                    }
                    else
                    {
                        Debugger.LogError("poses file not exist !");
                    }


                }
                catch (Exception ex)
                {
                    Debugger.LogError("read poses " + fullPath + " fail!");
                    Debugger.LogException(ex);
                }

            }
        }

        private void ExtraConfigProcesses()
        {
            if (ExtraConfig.Instance.ExtraConfigData != null)
            {
                QualitySettings.vSyncCount = ExtraConfig.Instance.ExtraConfigData.VSync ? 1 : 0;
                Debugger.Log("垂直同步：" + (ExtraConfig.Instance.ExtraConfigData.VSync ? "开启" : "关闭"));

                if (ExtraConfig.Instance.ExtraConfigData.endLOD >= 0)
                {
                    SetEndLod(ExtraConfig.Instance.ExtraConfigData.endLOD);
                }
                if (ExtraConfig.Instance.ExtraConfigData.raycastRadius > 0)
                {
                    SetRaycastRadius(ExtraConfig.Instance.ExtraConfigData.raycastRadius);
                }
            }
        }

        /// <summary>
        /// when false render mesh or quad, default to pointcloud
        /// </summary>
        public void SetRenderingMode(bool isPointcloud)
        {
            if (isPointcloud)
            {
                m_renderer.SwitchRenderMode(LCCCore.RenderMode.PointCloud);
            }
            else
            {
                m_renderer.SwitchRenderMode(LCCCore.RenderMode.Quad);
            }
        }

        /// <summary>
        /// enable or disable the environment data
        /// </summary>
        /// <param name="isOn">whether load environment</param>
        public void SetEnvironmentData(bool isOn)
        {
            _environmentable = isOn;
            m_renderer.SetEnvironment(isOn);
        }
        /// <summary>
        /// trigger vfx
        /// </summary>
        /// <param name="vfxPos">vfx point to world position</param>
        public void TriggerVFX(Vector3 vfxPos)
        {
            Debugger.Log(string.Format("TriggerVFX:{0}", vfxPos));
            m_renderer.TriggerVFX(vfxPos, 0);
        }
        /// <summary>
        /// set lcc clip,
        /// BoundingBox is the min and max points in Object space 
        /// SplatMix.BoundingBox = PointCloudMix.BoundingBox = Axis Aligned BoundingBox in Object Space
        /// SplatMix.colorAdjustments =  PointCloudMix.colorAdjustments
        /// <see cref="LCCCore.Renderer.SetClip(List{DataMix})"/>
        /// </summary>
        /// <param name="mixes">splat/point cloud data mix</param>
        public void SetClip(List<DataMix> mixes)
        {
            if (mixes != null && mixes.Count > 0)
            {
                m_renderer.SetClip(mixes);
            }
        }
        /// <summary>
        /// quit clip mode
        /// </summary>
        public void QuitClip()
        {
            m_renderer.QuitClipMode();
        }

        /// <summary>
        /// tell sdk fov to calculation lod insert
        /// </summary>
        [Obsolete]
        public void UpdateFov()
        {
        }

        public void Dispose()
        {
            m_renderer?.Dispose();
        }

        /// <summary>
        /// get lcc's bounds (local origin coordinate), be attention
        /// 1. it return the global bounds for all mix data, 
        /// 2. it always return the bounds in Local space (not the world space which under scale and position transform based on the local space)
        /// </summary>
        /// <returns></returns>
        public Bounds GetLCCBounds()
        {
            m_renderer.GetBounds(out Vector3 max, out Vector3 min);
            Bounds bounds = new Bounds();
            bounds.min = min;
            bounds.max = max;
            // The size is forced non-negative in case the renderer reports min and max the wrong
            // way round.
            bounds.size = new Vector3(Mathf.Abs(bounds.size.x), Mathf.Abs(bounds.size.y), Mathf.Abs(bounds.size.z));
            return bounds;
        }

        /// <summary>
        /// get sdk version
        /// </summary>
        public string GetLCCSDKVersion()
        {
            return typeof(LCCCore.Renderer).GetTypeInfo().Assembly.GetCustomAttribute<System.Reflection.AssemblyFileVersionAttribute>().Version;
        }
        /// <summary>
        /// get sdk <see cref="LCCCore.SourceType"/>
        /// </summary>
        public SourceType GetSourceType()
        {
            try
            {
                return m_renderer.GetSourceType();
            }
            catch (Exception)
            {
                // When the renderer is not ready and throws, the source type falls back to None.
                ;
            }
            return SourceType.None;
        }
        /// <summary>
        /// get lcc's data type from splat meta, <see cref="LCCCore.DataType"/>
        /// </summary>
        /// <returns></returns>
        public DataType GetDataType()
        {
            return m_renderer.GetDataType();
        }

        /// <summary>
        /// control mesh(file/custom) raycastable
        /// </summary>
        /// <param name="enable"></param>
        /// <returns></returns>
        public bool SetColliderEnabled(bool enable)
        {
            return m_renderer.SetColliderEnable(enable);
        }

        /// <summary>
        /// raycast,if [splat/point cloud] and [mesh] data both exits,both test,the *near hit point return first
        /// </summary>
        /// <param name="mousePosition">A 2D position in pixels.</param>
        /// <param name="hit">hit result</param>
        /// <returns>whether hit something</returns>
        public bool Raycast(Vector3 mousePosition, out HitResult hit)
        {
            if (CollisionMeshPriority && RaycastMesh(mousePosition, out hit))
            {
                return true;
            }
            return RaycastLCC(mousePosition, out hit);
        }

        /// <summary>
        /// raycast,if [splat/point cloud] and [mesh] data both exits,both test,the *near hit point return first
        /// </summary>
        /// <param name="mousePosition">A 2D position in pixels.</param>
        /// <param name="pos">hit postion</param>
        /// <returns></returns>
        public bool Raycast(Vector3 mousePosition, out Vector3 pos)
        {
            if (Raycast(mousePosition, out HitResult hit))
            {
                pos = hit.hitPos;
                return true;
            }
            pos = Vector3.zero;
            return false;
        }
        /// <summary>
        /// raycast splat/point cloud (Not test not mesh data)
        /// </summary>
        /// <param name="mousePosition">A 2D position in pixels.</param>
        /// <param name="hit">hit result</param>
        /// <returns></returns>
        public bool RaycastLCC(Vector3 mousePosition, out HitResult hit)
        {
            if (ExtraConfig.Instance.ExtraConfigData != null && ExtraConfig.Instance.ExtraConfigData.raycastDistance > 0)
            {
                return m_LCCManager.Raycast(mousePosition, out hit, ExtraConfig.Instance.ExtraConfigData.raycastDistance);
            }
            return m_LCCManager.Raycast(mousePosition, out hit);
        }
        /// <summary>
        /// raycast splat/point cloud (Not test not mesh data)
        /// </summary>
        /// <param name="ray">A ray in space: but at the m_LCCManager.Raycast method ,the origin of the ray point is mouse position.</param>
        /// <param name="hit">hit result</param>
        /// <param name="maxDistance">max raycast distance, default to 300</param>
        /// <returns></returns>
        public bool RaycastLCC(Ray ray, out HitResult hit, float maxDistance = 300f)
        {
            if (ExtraConfig.Instance.ExtraConfigData != null && ExtraConfig.Instance.ExtraConfigData.raycastDistance > 0)
            {
                return m_renderer.Raycast(ray, out hit, ExtraConfig.Instance.ExtraConfigData.raycastDistance);
            }
            return m_renderer.Raycast(ray, out hit, maxDistance);
        }

        /// <summary>
        /// raycast splat/point cloud (Not test not mesh data)
        /// </summary>
        /// <param name="mousePosition">A 2D position in pixels.</param>
        /// <param name="pos">hit pos</param>
        /// <returns></returns>
        public bool RaycastLCC(Vector3 mousePosition, out Vector3 pos)
        {
            if (RaycastLCC(mousePosition, out HitResult hit))
            {
                pos = hit.hitPos;
                return true;
            }
            pos = Vector3.zero;
            return false;
        }

        /// <summary>
        /// raycast only mesh data(not test mesh data)
        /// </summary>
        /// <param name="mousePosition">A 2D position in pixels.</param>
        /// <param name="hit">hit result</param>
        /// <returns></returns>
        public bool RaycastMesh(Vector3 mousePosition, out HitResult hit)
        {
            return m_LCCManager.RaycastMesh(mousePosition, out hit);
        }

        /// <summary>
        /// raycast only mesh data(not test mesh data)
        /// </summary>
        /// <param name="mousePosition">A 2D position in pixels.</param>
        /// <param name="pos">hit pos</param>
        /// <returns></returns>
        public bool RaycastMesh(Vector3 mousePosition, out Vector3 pos)
        {
            if (RaycastMesh(mousePosition, out HitResult hit))
            {
                pos = hit.hitPos;
                return true;
            }
            pos = Vector3.zero;
            return false;
        }

        /// <summary>
        /// raycast vertex with a ray & return bool
        /// </summary>
        /// <param name="ray">A ray in space.</param>
        /// <param name="hit">hit result</param>
        public bool RaycastMesh(Ray ray, out HitResult hit)
        {
            return m_renderer.RaycastMesh(ray, out hit);
        }

        /// <summary>
        /// raycast vertex with a ray & return bool
        /// </summary>
        /// <param name="ray">A ray in space.</param>
        /// <param name="hit">hit result</param>
        /// <param name="bounds">the bounding box of engine.</param>
        /// <param name="maxDistance"> maxDistance is used to limit the max distance between result and ray origin</param>
        public bool RaycastMesh(Ray ray, out HitResult hit, out Bounds bounds, float maxDistance = 70f)
        {
            return m_renderer.RaycastMesh(ray, out hit, out bounds, maxDistance);
        }

        /// <summary>
        /// Check for an intersection between a sphere and the LCC mesh (or LCC points
        /// return false if LCC mesh is currently unavailable
        /// </summary>
        /// <param name="sphere">A sphere in space.</param>
        /// <param name="delta">delta.</param>
        /// <returns></returns>
        public bool IntersectsSphere(Sphere sphere, out Vector3 delta)
        {
            delta = Vector3.zero;
            // Collision queries are refused until the first load completes, and delta stays zero.
            if (!AlreadyLoaded)
                return false;
            return m_renderer.IntersectsSphere(sphere, out delta);
        }

        /// <summary>
        /// Check for an intersection between a Capsule and the LCC mesh (or LCC points)
        /// return false if LCC mesh is currently unavailable
        /// </summary>
        /// <param name="capsule">A Capsule in space.</param>
        /// <param name="delta">delta.</param>
        /// <returns></returns>
        public bool IntersectsCapsule(Capsule capsule, out Vector3 delta)
        {
            delta = Vector3.zero;
            if (!AlreadyLoaded)
                return false;
            return m_renderer.IntersectsCapsule(capsule, out delta);
        }
        /// <summary>
        /// replace maxRenderSplat by splat count
        /// </summary>
        /// <param name="renderAll"></param>
        public void SetRenderAll(bool renderAll = true)
        {
            Debugger.Log($"SetRenderAll:{renderAll}");
            m_renderer.SetRenderAll(renderAll);
        }

        /// <summary>
        /// every block's max splats will be not more than maxSplats, default to 1,000w
        /// <see cref="LCCCore.Renderer.SetMaxRenderSplat(int)"/>
        /// </summary>
        public void SetMaxRenderSplat(int maxSplats)
        {
            // Values from the extra config, when set, override every argument passed to these
            // renderer setters.
            if (ExtraConfig.Instance.ExtraConfigData != null && ExtraConfig.Instance.ExtraConfigData.allRenderSplatsCount > 0)
            {
                maxSplats = ExtraConfig.Instance.ExtraConfigData.allRenderSplatsCount;
            }
            Debugger.Log($"SetMaxRenderSplat:{maxSplats}");
            m_LCCManager.SetMaxRenderSplat(maxSplats);
        }
        /// <summary>
        /// let lcc render complete detail or the given lod (default start to 0)
        /// </summary>
        /// <param name="lod"></param>
        public void SetStartLod(int lod = 0)
        {
            if (ExtraConfig.Instance.ExtraConfigData != null && ExtraConfig.Instance.ExtraConfigData.startLOD >= 0)
            {
                lod = ExtraConfig.Instance.ExtraConfigData.startLOD;
            }
            Debugger.Log($"SetStartLod:{lod}");
            m_renderer.SetStartLod(lod);
        }

        /// <summary>
        /// let some lod and below will never be rendered
        /// </summary>
        public void SetEndLod(int lod)
        {
            if (ExtraConfig.Instance.ExtraConfigData != null && ExtraConfig.Instance.ExtraConfigData.endLOD >= 0)
            {
                lod = ExtraConfig.Instance.ExtraConfigData.endLOD;
            }
            Debugger.Log($"SetEndLod:{lod}");
            m_renderer.SetEndLod(lod);
        }

        public void SetRaycastRadius(float radius)
        {
            m_renderer.SetRaycastDelta(radius);
        }

        /// <summary>
        /// SplatsManage.MaxSplats for most model buffer size (default to 10,000,000)
        /// and lower value may greatly reduce GPU memory,but may reduce the status of clear model when at the high location 
        /// <see cref="LCCCore.Renderer.SetMaxSplats(int)"/>
        /// </summary>
        public void SetMaxSplats(int maxSplats = 10000000)
        {
            if (ExtraConfig.Instance.ExtraConfigData != null && ExtraConfig.Instance.ExtraConfigData.blockMaxSplatsCount > 0)
            {
                maxSplats = ExtraConfig.Instance.ExtraConfigData.blockMaxSplatsCount;
            }
            Debugger.Log($"SetMaxSplats:{maxSplats}");
            m_renderer.SetMaxSplats(maxSplats);
        }
        /// <summary>
        /// set the max distance of unity camera to every block <see cref="LCCCore.Renderer.SetMaxDistance"/>
        /// </summary>
        /// <param name="maxDistance"></param>
        public void SetMaxDistance(float maxDistance)
        {
            if (ExtraConfig.Instance.ExtraConfigData != null && ExtraConfig.Instance.ExtraConfigData.blockMaxDistance > 0)
            {
                maxDistance = ExtraConfig.Instance.ExtraConfigData.blockMaxDistance;
            }
            Debugger.Log($"SetMaxDistance:{maxDistance}");
            m_renderer.SetMaxDistance(maxDistance);
        }

        /// <summary>
        /// decompress splats in gpu, not reflect how many splats render in the device at the same time
        /// </summary>
        /// <returns>mb</returns>
        public int GetDecompressSplatsSizeOnGPU()
        {
            if (SplatMeta == null)
            {
                return 0;
            }
            long splatsCount = SplatMeta.GetSplatsCount(0);
            // Estimated decompressed bytes are 32*5 + 64*3 per splat, which is 352 bytes. For
            // 1,000,000 splats that is 352,000,000 bytes, or 335 MB after the two divisions by
            // 1024. The arithmetic stays in long until the final cast.
            int mb = (int)((splatsCount * 32 * 5 + splatsCount * 64 * 3) / 1024 / 1024);
            Debugger.Log($"splatsCount:{splatsCount}, mbSize:{mb}");
            return mb;
        }

        /// <summary>
        /// whether all splats count is fully Loadable, bypass the splatsCount not more than some value (max value for performance issues)
        /// </summary>
        /// <param name="maxSplatCount"></param>
        /// <returns></returns>
        public bool SplatsCountFullLoadable(int maxSplatCount)
        {
            if (ExtraConfig.Instance.ExtraConfigData != null && ExtraConfig.Instance.ExtraConfigData.allRender)
            {
                return true;
            }
            if (SplatMeta == null)
            {
                return false;
            }

            long splatsCount = SplatMeta.GetSplatsCount(0);

            // A configured allRenderSplatsCount overrides the caller's limit. The comparison is
            // strict, so a count equal to the limit is not loadable.
            if (ExtraConfig.Instance.ExtraConfigData != null && ExtraConfig.Instance.ExtraConfigData.allRenderSplatsCount > 0)
            {
                return splatsCount < ExtraConfig.Instance.ExtraConfigData.allRenderSplatsCount;
            }

            return splatsCount < maxSplatCount;
        }

        /// <summary>
        /// whether the gpu memory can load all splat data or support 
        /// </summary>
        /// <param name="maxRate"> device gpu memory to use rate</param>
        /// <returns>rate</returns>
        public bool GPUMemoryFullRenderable(float maxRate = 0.8f)
        {
            if (ExtraConfig.Instance.ExtraConfigData != null && ExtraConfig.Instance.ExtraConfigData.allRender)
            {
                return true;
            }
            try
            {
                var memorySize = AppMgr.Instance.GetGraphicsMemorySize();
                var decompressSize = GetDecompressSplatsSizeOnGPU();
                Debugger.Log($"memorySize:{memorySize}mb, maxRate:{maxRate}, memorySize:{memorySize * maxRate}mb, decompressSize:{decompressSize}mb");
                // With 8192 MB of graphics memory and the default rate of 0.8, the scene is fully
                // renderable only while the decompressed size is below 6553.6 MB.
                return memorySize * maxRate > decompressSize;

            }
            catch (Exception ex)
            {
                Debugger.LogError("RenderAllable fail");
                Debugger.LogException(ex);
            }
            return false;
        }

        /// <summary>
        /// set Graphics API
        /// </summary>
        /// <param name="graphicsDeviceType"></param>
        public void SetGraphicsAPI(GraphicsDeviceType graphicsDeviceType)
        {
            Debugger.Log($"SetGraphicsAPI:{graphicsDeviceType}");
            m_renderer.SetGraphicsAPI(graphicsDeviceType);
        }

        /// <summary>
        /// set crack repair on
        /// </summary>
        /// <param name="crackRepair"></param>
        public void SetCrack(bool crackRepair)
        {
            m_renderer.SetCrack(crackRepair);
        }

        /// <summary>
        /// splat count for LOD lod infinite
        /// </summary>
        public bool IsRenderAll
        {
            get
            {
                return m_renderer.IsRenderAll;
            }
        }

        public void ResetLCCTransform()
        {
            Matrix4x4 mtx;
            Quaternion quaternion;
            Vector3 position, scale;
            try
            {
                if (_lccAttrs != null)
                {
                    Debugger.Log($"SourceType:{SourceType}");
                    if (SourceType != SourceType.PLY)
                    {
                        if (_lccAttrs.version == "1.0")
                        {
                            // PLY Incorrect handling of 1.0 scaling Data
                            var storedScale = _lccAttrs.transform.scale.ToVector3();
                            // This matches a 1.0 transform whose y scale truncates to -1 while x
                            // is exactly 1 and z truncates to 1. Only that y component is flipped
                            // back to 1, and this happens before the matrix is built from it.
                            if (storedScale.x == 1f && (int)storedScale.y == -1 && (int)storedScale.z == 1f)
                            {
                                _lccAttrs.transform.scale[1] = 1f;
                            }
                        }
                    }

                    mtx = Matrix4x4.TRS(
                        _lccAttrs.transform.position.ToVector3(),
                        _lccAttrs.transform.rotation.ToQuaternion(),
                        _lccAttrs.transform.scale.ToVector3());
                    // The stored TRS is composed under the right-handed Z-up root, then decomposed
                    // so that Position, Rotation and Scale also move the collider root.
                    MatrixExtension.DecomposeMatrix(AppMgr.Instance.RightHandZUpTrans.localToWorldMatrix * mtx, out position, out quaternion, out scale);
                    Position = position;
                    Rotation = quaternion;
                    Scale = scale;
                    // Returning here skips the fallback below. The fallback runs only when
                    // attributes are null or reading the transform throws.
                    return;
                }
            }
            catch (Exception)
            {
                Debugger.LogWarning("there is no lcc transform data");
            }//ignore

            Quaternion q = Quaternion.identity;
            // Without transform data, a PLY source gets the configurable m_PLYRotation and every
            // other source gets identity, both under the Z-up root.
            if (SourceType == SourceType.PLY)
            {
                q = Quaternion.Euler(m_PLYRotation);
            }
            mtx = Matrix4x4.TRS(Vector3.zero, q, Vector3.one);
            MatrixExtension.DecomposeMatrix(AppMgr.Instance.RightHandZUpTrans.localToWorldMatrix * mtx, out position, out quaternion, out scale);
            Position = position;
            Rotation = quaternion;
            Scale = scale;
        }

        /// <summary>
        /// SetColliderEnabled silence
        /// </summary>
        /// <param name="collisionable"></param>
        public void SetCollisionSilence(bool collisionable)
        {
            if (!HasCollision)
            {
                return;
            }
            if (_sdkSupportCollision)
            {
                SetColliderEnabled(collisionable);
            }
            else
            {
                // This path assumes _collisionTrans exists whenever HasCollision is true and the
                // SDK does not own the collider.
                _collisionTrans.gameObject.SetActive(collisionable);
            }
        }

        /// <summary>
        /// check Collision Ready
        /// </summary>
        /// <param name="ray"></param>
        /// <param name="complete"></param>
        /// <param name="duration"></param>
        public void CheckCollisionReady(Ray ray, Action<bool> complete = null, float duration = 10f)
        {
            // Only one readiness check runs at a time. A new request cancels the previous one
            // without invoking its callback.
            if (_checkCollisionReadyCoroutine != null)
            {
                StopCoroutine(_checkCollisionReadyCoroutine);
                _checkCollisionReadyCoroutine = null;
            }

            _checkCollisionReadyCoroutine = StartCoroutine(CheckCollisionCoroutine(ray, complete, duration));
        }

        private IEnumerator CheckCollisionCoroutine(Ray ray, Action<bool> complete, float duration)
        {
            var time = Time.time;
            var waitForSeconds = new WaitForSeconds(1f);
            // The mesh is re-tested once per second until it is hit or the duration runs out. The
            // callback receives true on the first hit and false on timeout.
            while (Time.time - time < duration)
            {
                if (RaycastMesh(ray, out HitResult _))
                {
                    complete?.Invoke(true);
                    yield break;
                }
                yield return waitForSeconds;
            }
            complete?.Invoke(false);
        }

        private void Update()
        {
            if (!Raycastable)
            {
                return;
            }
            var mousePosition = Input.mousePosition;

            if (Input.GetMouseButtonDown(0))// click may call raycast upgrade
            {
                // Returning before the press time is stored leaves the previous press values in
                // place. The UI check applies only on press, not on release.
                if (UIUtil.IsPointerOverUIObject(mousePosition))
                {
                    Debugger.Log("click ui !");
                    return;
                }
                _pressDownTime = Time.time;
                _pressPos = mousePosition;
            }
            if (Input.GetMouseButtonUp(0))
            {
                // A release counts as a click only if it is shorter than 0.5 s, at least 0.2 s
                // after the last raycast or toggle, and within 10 pixels of the press position.
                if (Time.time - _pressDownTime >= 0.5f)
                {
                    return;
                }
                if (Time.time - _lastRaycastTime < 0.2f)
                {
                    return;
                }
                if (Vector3.Distance(_pressPos, mousePosition) > 10f)
                {
                    return;
                }
                Debugger.Log("click to get point");
                // The mesh is tried first only when the SDK owns the collider and mesh priority is
                // on. Otherwise the splat or point data is raycast.
                if (_sdkSupportCollision)
                {
                    if (CollisionMeshPriority && RaycastMesh(mousePosition, out HitResult hit))
                    {
                        Debugger.Log($"RaycastMesh get point {hit.hitPos}");
                        Facade.Instance.SendNotification("RaycastLCC", hit.hitPos);
                    }
                    else if (RaycastLCC(mousePosition, out hit))
                    {
                        Debugger.Log($"get point {hit.hitPos}");
                        Facade.Instance.SendNotification("RaycastLCC", hit.hitPos);
                    }
                }
                else
                {
                    if (RaycastLCC(mousePosition, out HitResult hit))
                    {
                        Debugger.Log($"get point {hit.hitPos}");
                        Facade.Instance.SendNotification("RaycastLCC", hit.hitPos);
                    }
                }
                // This is recorded even when nothing was hit, so a burst of fast clicks produces
                // at most one raycast every 0.2 s.
                _lastRaycastTime = Time.time;
            }
        }
        /// <summary>
        /// convert world position to lcc object position
        /// </summary>
        /// <param name="point"></param>
        public Vector3 WorldToLCCObjectSpace(Vector3 point)
        {
            return transform.worldToLocalMatrix.MultiplyPoint(point);
        }
        /// <summary>
        /// convert world rotation quaternion x/y/z to lcc rotation quaternion x/y/z w
        /// <see cref="https://docs.unity3d.com/ScriptReference/Quaternion.html"/> 
        /// </summary>
        /// <param name="quaternion"></param>
        public Quaternion WorldToLCCObjectSpace(Quaternion quaternion)
        {
            var mtx = Matrix4x4.TRS(Vector3.zero, quaternion, Vector3.one);
            MatrixExtension.DecomposeMatrixRotation(transform.worldToLocalMatrix * mtx, out Quaternion quatResult);
            return quatResult;
        }
        /// <summary>
        /// convert lcc object position to world position
        /// </summary>
        /// <param name="point"></param>
        public Vector3 LCCObjectToWorldSpace(Vector3 point)
        {
            return transform.localToWorldMatrix.MultiplyPoint(point);
        }
        /// <summary>
        /// convert lcc rotation quaternion x/y/z w to world rotation quaternion x/y/z
        /// <see cref="https://docs.unity3d.com/ScriptReference/Quaternion.html"/> 
        /// </summary>
        /// <param name="quaternion"></param>
        public Quaternion LCCObjectToWorldSpace(Quaternion quaternion)
        {
            var mtx = Matrix4x4.TRS(Vector3.zero, quaternion, Vector3.one);
            MatrixExtension.DecomposeMatrixRotation(transform.localToWorldMatrix * mtx, out Quaternion quatResult);
            return quatResult;
        }

        /// <summary>
        /// check collision need an upgrade
        /// </summary>
        private void CheckCollisionNeedUpgrade()
        {
            var dataPath = BaseDir + "/collision.bin";
            var collisionPath = BaseDir + "/collision.lci";
            // An upgrade is offered only when the old collision.bin exists and collision.lci has
            // not been produced yet.
            if (File.Exists(dataPath) && !File.Exists(collisionPath))
            {
                MessageBoxView.ShowWhetherMessage(ScriptLocalization.COMMON_UPGRADE_TIP_TITLE, LocalizationManager.GetTranslation("COMMON_COLLISION_UPGRADE_TIP", true), () =>
                {
                    // The native conversion runs on a worker thread. The coroutine polls it each
                    // frame and resumes loading on the main thread, whether the conversion
                    // succeeded or failed. The loading view opens first: the coroutine closes it,
                    // already in its first step when the conversion is that quick.
                    LoadingController.Instance.OpenLoadingViewRotating();
                    _upgradeCollisionTask = Task.Run(UpgradeCollisionExecutor);
                    StartCoroutine("CheckCollisionUpgradeCoroutine");
                }, CollisionUpgradeHandler);
            }
            else
            {
                CollisionUpgradeHandler();
            }
        }

        /// <summary>
        /// 升级碰撞体
        /// </summary>
        private bool UpgradeCollisionExecutor()
        {
            if (SplatMeta != null)
            {
                string dataPath = BaseDir + "/collision.bin";
                string collisionPath = BaseDir + "/collision.lci";
                Debugger.Log($"ply file: {dataPath},lci file: {collisionPath}");
                //----升级碰撞体
                System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                sw.Start();
                // The native return value is treated as success only when greater than zero.
                int result = meshSplitWrapper(SplatMeta.boundingBox.min, SplatMeta.boundingBox.max, SplatMeta.cellLengthX, SplatMeta.cellLengthY, dataPath, collisionPath);
                sw.Stop();
                Debugger.Log($"meshSplit:{result > 0},cost time:{sw.ElapsedMilliseconds}ms");
                return result > 0;
                //----
            }
            return false;
        }
        [DllImport("MeshSplitLib", CallingConvention = CallingConvention.Cdecl)]
        public static extern int meshSplitWrapper(float[] min, float[] max, float cellLengthX, float cellLengthY, string inputFilePath, string outputFilePath);

        private IEnumerator CheckCollisionUpgradeCoroutine()
        {
            while (true)
            {
                if (_upgradeCollisionTask.IsCompleted)
                {
                    // A conversion that threw (e.g. the native library failed to load) counts as
                    // failed, so loading still continues.
                    if (!_upgradeCollisionTask.IsFaulted && _upgradeCollisionTask.Result)
                    {
                        Debugger.LogGreen("碰撞体升级成功！");
                    }
                    else
                    {
                        Debugger.LogRed($"碰撞体升级失败！");
                    }
                    Debugger.Log($"Collision upgrade complete ");
                    break;
                }
                yield return null;
            }
            LoadingController.Instance.CloseLoadingView();
            CollisionUpgradeHandler();
            _upgradeCollisionTask.Dispose();
            _upgradeCollisionTask = null;
        }

        [ContextMenu("GenerateCollision")]
        private void GenerateCollision()
        {
            if (_lccAttrs == null || _lccAttrs.collider == null || _lccAttrs.collider.simpleMesh == null || string.IsNullOrEmpty(_lccAttrs.collider.simpleMesh.path))
            {
                return;
            }
            _collisionPath = Path.Combine(BaseDir, _lccAttrs.collider.simpleMesh.path);

            _readCollisionTask = Task.Run(ReadCollisionFile);
            StartCoroutine("CheckReadCollisionCoroutine");
        }

        private IEnumerator CheckReadCollisionCoroutine()
        {
            while (true)
            {
                if (_readCollisionTask.IsCompleted)
                {
                    Debugger.Log($"ReadCollisionFile success ");
                    break;
                }
                yield return null;
            }
            // Mesh and GameObject creation is done here on the main thread, after the worker task
            // has filled _vertices and _indices.
            GenerateMeshCollider(_vertices, _indices);
            _readCollisionTask.Dispose();
            _readCollisionTask = null;
        }
        private void ReadCollisionFile()
        {
            if (File.Exists(_collisionPath))
            {
                // The stream is kept undisposed because the PLY reader reads it again after
                // parsing the header.
                MemoryStream stream = new MemoryStream(File.ReadAllBytes(_collisionPath));// do not dispose stream,late access
                PlyFile plyFile = new PlyFile();
                plyFile.ParseHeader(stream);

                Debugger.Log("[ply_header] Type: " + (plyFile.IsBinaryFile() ? "binary" : "ascii"));
                foreach (string comment in plyFile.GetComments())
                    Debugger.Log("\t[ply_header] Comment: " + comment);
                foreach (string infoStr in plyFile.GetInfo())
                    Debugger.Log("\t[ply_header] Info: " + infoStr);
                foreach (var element in plyFile.GetElements())
                {
                    StringBuilder str = new StringBuilder("\t[ply_header] element: " + element.Name + "(" + element.Size + ")");
                    foreach (var prop in element.Properties)
                    {
                        str.Append("\t[ply_header] \tproperty: " + prop.Name + " (type=" + PlyHelper.PropertyTable[prop.PropertyType].Str + ")");
                        if (prop.IsList) str.Append(" (list_type=" + PlyHelper.PropertyTable[prop.ListType].Str + ")");
                    }
                    Debugger.Log(str.ToString());
                }

                // Properties must be requested before Read, and only the requested ones are
                // filled. Each vertex is read as three consecutive floats.
                var vertices = plyFile.RequestPropertiesFromElement("vertex", new List<string>() { "x", "y", "z" });
                var faces = plyFile.RequestPropertiesFromElement("face", new List<string>() { "vertex_indices" });
                plyFile.Read(stream);

                if (vertices != null)
                {
                    Debugger.Log("\tRead " + vertices.Count + string.Format(" total vertices,byte size:{0}", vertices.Buffer.SizeBytes()));
                    MBinaryReader reader = new MBinaryReader(vertices.Buffer.Get());
                    int i;
                    i = 0;
                    _vertices = new Vector3[vertices.Count];
                    for (; i < vertices.Count; i++)
                    {
                        var item = Vector3.zero;
                        item.x = reader.ReadSingle();
                        item.y = reader.ReadSingle();
                        item.z = reader.ReadSingle();
                        _vertices[i] = item;
                    }
                    reader.Close();
                    reader = null;
                }
                if (faces != null)
                {
                    Debugger.Log("\tRead " + faces.Count + string.Format(" total faces (triangles),byte size:{0}", faces.Buffer.SizeBytes()));
                    MBinaryReader reader = new MBinaryReader(faces.Buffer.Get());
                    // Each face occupies six slots: its three read indices followed by the same
                    // three in reverse order, so the triangle collides from both sides. For 100
                    // faces that is 600 ints. This assumes every face is a triangle.
                    int i = 0, size = faces.Count * 3 * 2;
                    _indices = new int[size];
                    for (; i < size; i++)
                    {
                        // On reaching the next multiple of 3 after a read triangle, the three
                        // indices just read are copied in reverse into the following three slots,
                        // and reading resumes after them. For example, slots 3,4,5 receive slots
                        // 2,1,0, then i jumps to 6.
                        if (i > 0 && i % 3 == 0)
                        {
                            // every triangle add rever triangle
                            _indices[i] = _indices[i - 1];
                            _indices[i + 1] = _indices[i - 2];
                            _indices[i + 2] = _indices[i - 3];
                            i += 3;
                            // Once the last reversed triangle is written, i lands on size and the
                            // loop must stop before the switch writes past the end.
                            if (i >= size)
                            {
                                break;
                            }
                        }
                        // Only 32-bit signed and unsigned index types are read. For any other type
                        // the slot keeps its default of 0 and the reader does not advance.
                        switch (faces.T)
                        {
                            case TinyplyCSharp.Type.UINT32:
                                _indices[i] = (int)reader.ReadUInt32();
                                break;
                            case TinyplyCSharp.Type.INT32:
                                _indices[i] = reader.ReadInt32();
                                break;
                        }
                    }
                    reader.Close();
                    reader = null;

                }
            }
            else
            {
                // A missing file leaves the buffers null, so GenerateMeshCollider will also mark
                // that there is no collision.
                HasCollision = false;
            }

        }
        private void GenerateMeshCollider(Vector3[] vertices, int[] indices)
        {
            if (vertices == null || indices == null)
            {
                HasCollision = false;
                return;
            }
            // Any earlier collision object is destroyed so that regenerating never leaves two
            // colliders under the root.
            if (_collisionTrans)
            {
                Destroy(_collisionTrans.gameObject);
            }
            //----生成碰撞体
            GameObject collisionObject = new GameObject("collision");
            _collisionTrans = collisionObject.transform;
            _collisionTrans.SetParent(m_ColliderRoot, false);
            var mesh = new Mesh();
            mesh.vertices = vertices;
            //use 32bits Ints
            mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            mesh.triangles = indices;
            mesh.RecalculateBounds();
            mesh.RecalculateNormals();
            collisionObject.AddComponent<MeshFilter>().mesh = mesh;
            var meshRenderer = collisionObject.AddComponent<MeshRenderer>();
            meshRenderer.material = m_ColliderMat;
            var collider = collisionObject.AddComponent<MeshCollider>();
            collider.cookingOptions = MeshColliderCookingOptions.CookForFasterSimulation | MeshColliderCookingOptions.EnableMeshCleaning | MeshColliderCookingOptions.WeldColocatedVertices;
            // The renderer is kept only so the mesh can be shown for debugging. It is hidden, and
            // only the MeshCollider is used.
            meshRenderer.enabled = false;
            HasCollision = true;
        }
    }
}
