/*
 * Holds the application-wide camera and settings state as a scene singleton. It owns the main
 * camera and switches it among three control rigs: a free-fly CameraOperate, an OrbitCameraControl
 * driven through a CinemachineBrain, and a CinemachineFreeLook that follows the default role. The
 * PerspectiveType setter is the hub: it records the previous mode, hands the current or saved pose
 * to the incoming rig, toggles the rigs and the brain, refreshes collision settings and raises
 * OnPerspectiveTypeChangedHandler. Load events from LCCCtrlMgr reset the direction and mode and
 * put the camera at the spawn point. View buttons go through RotateWithBounds, which fits bounds
 * into m_CameraFov and moves the camera by a short brain-driven move or by turning the orbit rig
 * at a fixed rate. Alongside this it keeps the language in a sandbox systemsetting.ini and in I2
 * Localization, takes screenshots, draws pose polylines and converts to and from a right-handed,
 * z-up frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Cinemachine;
using I2.Loc;
using UnityEngine;
using UnityEngine.Rendering;
using DordaTra.LCC.Config;
using DordaTra.LCC.Controller;
using DordaTra.LCC.Res;
using Debugger = UnityEngine.Debugger;

namespace DordaTra.LCC.App
{
	/// <summary>
	/// Awake registers this instance as SingletonMono&lt;AppMgr&gt;.Instance, so it must be in the
	/// scene before other code reads AppMgr.Instance. No member checks the serialized references
	/// below for null, so each is expected to be assigned in the inspector.
	/// </summary>
	public class AppMgr : SingletonMono<AppMgr>
	{
        /// <summary>
        /// Shader property ID of _MainTex, looked up once and used by DrawPoses to set the texture
        /// tiling of each pose line's material.
        /// </summary>
        public static int MAIN_TEX = Shader.PropertyToID("_MainTex");

        /// <summary>
        /// Set in the inspector and only read back through GrayNumber and BetaNumber; nothing in
        /// this class changes either number at run time.
        /// </summary>
        [Header("灰度版本号")]
        [SerializeField]
        private int m_GrayNumber;
        [Header("Beta版本号")]
        [SerializeField]
        private int m_BetaNumber;

        /// <summary>
        /// The camera every rig ends up moving: poses are read from and written to its transform,
        /// and the screenshot methods render it.
        /// </summary>
        [SerializeField]
        private Camera m_MainCamera;
        /// <summary>
        /// Receives the FrameBufferable flag and supplies cameraTexture when that flag is turned
        /// on.
        /// </summary>
        [SerializeField]
        private FrameBuffer.CameraFrameBuffer m_CameraFrameBuffer;
        /// <summary>
        /// Free-fly controller used in SelfMode; its IsEnable is turned off while the orbit rig, a
        /// smooth move or Avatar mode controls the camera.
        /// </summary>
        [SerializeField]
        private CameraOperate m_CameraOperate;
        [SerializeField]
        private CinemachineBrain m_CinemachineBrain;
        /// <summary>
        /// Orbit rig used in PivotMode and by the smooth moves; its object is activated whenever
        /// the brain is meant to take the camera from it.
        /// </summary>
        [SerializeField]
        private OrbitCameraControl m_OrbitCameraControl;
        /// <summary>
        /// Third-person rig, activated only on the way into Avatar mode, where it is handed to the
        /// default role.
        /// </summary>
        [SerializeField]
        private CinemachineFreeLook m_CinemachineFreeLook;
        /// <summary>
        /// RefreshCollisionStatus turns one of these two colliders on in Avatar mode when collision
        /// is on, picking by SdkSupportCollision; SelfMode and PivotMode turn both off.
        /// </summary>
        [SerializeField]
        private CinemachineCollider m_CinemachineCollider;
        [SerializeField]
        private CustomCinemachineCollider m_CustomCinemachineCollider;
        /// <summary>
        /// Shown and hidden through ShowZeroPlane.
        /// </summary>
        [SerializeField]
        private Transform m_ZeroPlane;

        /// <summary>
        /// Template line and the parent of the copies DrawPoses makes; the template object itself
        /// is only copied, never changed.
        /// </summary>
        [SerializeField]
        private Transform m_PoseRoot;
        [SerializeField]
        private LineRenderer m_PoseLineRenderer;
        [Header("分辨率")]
        [SerializeField]
        private Vector2 m_Resolution = new Vector2(1920, 1080);
        /// <summary>
        /// How far ahead of the camera the orbit pivot is placed when control passes to the orbit
        /// rig, on mode switches and in SetCameraTransformSmooth; the same value is passed as the
        /// orbit distance.
        /// </summary>
        [Header("轨道相机半径")]
        [SerializeField]
        private float m_OrbitRadius = 1.0f;
        /// <summary>
        /// Horizontal (x) and vertical (y) field of view in degrees, read only by GetMaxDistance;
        /// each must be above 0, since a zero angle makes the tangent 0 and the fitted distance
        /// infinite.
        /// </summary>
        [Header("相机横向和纵向FOV")]
        [SerializeField]
        private Vector2 m_CameraFov;
        /// <summary>
        /// Its local space is the right-handed, z-up frame used by ToRightHandZUp and ToLeftHand.
        /// </summary>
        [SerializeField]
        private Transform m_RightHandZUpTrans;
        private const string SAVED_FIRST_OPEN = "SAVED_FIRST_OPEN";
        /// <summary>
        /// Cache for LanguageKey; an empty value means nothing has been read yet, so the getter
        /// goes back to the file.
        /// </summary>
        private string _languageKey = string.Empty;

        /// <summary>
        /// Windows-only P/Invoke into shell32, used by both administrator checks at the end of the
        /// class.
        /// </summary>
        [DllImport("shell32.dll", SetLastError = true)]
        private static extern bool IsUserAnAdmin();

        /// <summary>
        /// OnCameraOperateHandler is raised for user input forwarded from CameraOperate and
        /// OrbitCameraControl, and also right after OnCameraSetHandler by the methods that set the
        /// pose in code.
        /// </summary>
        public event Action OnCameraOperateHandler;
        public event Action OnCameraSetHandler;
        public event Action OnAfterSetCameraTransformHandler;
        public event Action<LCCMode> OnLCCModeChangedHandler;
        public event Action<string> OnLanguageChangedHandler;
        public event Action<PerspectiveType> OnPerspectiveTypeChangedHandler;

        /// <summary>
        /// Set by FrameBufferable and FrameBufferRegister; the command buffer built in
        /// CreateCommandBuffer blits into whichever texture this holds at build time.
        /// </summary>
        public RenderTexture CameraTexture { get; set; }

        public Camera MainCamera
        {
	        get
	        {
		        return m_MainCamera;
	        }
        }

        public Transform RightHandZUpTrans => m_RightHandZUpTrans;

        public bool IsDebug { get; set; }

        /// <summary>
        /// 灰度版本【appStr，appInt】
        /// </summary>
        public int GrayNumber => m_GrayNumber;

        /// <summary>
        /// Beta版本
        /// </summary>
        public int BetaNumber => m_BetaNumber;

        /// <summary>
        /// 首次打开  0未打开 1已打开
        /// </summary>
        public int SavedFirstOpen
        {
            get
            {
                // A missing key reads as 0, the same as never opened; the setter stores any int it
                // is given without checking it.
                if (PlayerPrefs.HasKey(SAVED_FIRST_OPEN))
                {
                    return PlayerPrefs.GetInt(SAVED_FIRST_OPEN);
                }
                return 0;
            }
            set { PlayerPrefs.SetInt(SAVED_FIRST_OPEN, value); }
        }

        /// <summary>
        /// Reads through to ConfigData's lccInfo on every access; nothing is cached here.
        /// </summary>
        public LCCInfo Info
        {
	        get
	        {
		        return ConfigData.Instance.lccInfo;
	        }
        }

        private LCCMode _lccMode;
        /// <summary>
        /// The setter raises OnLCCModeChangedHandler on every assignment, even one that repeats the
        /// current value; OnLCCLoadCompleteHandler reads the mode to decide how to reset the
        /// camera.
        /// </summary>
        public LCCMode LCCMode
        {
            get
            {
                return _lccMode;
            }

            set
            {
                _lccMode = value;
                OnLCCModeChangedHandler?.Invoke(value);
            }
        }

        public bool IsCommandLineStart { get; set; }

        public string LanguageKey
        {
            get
            {
                // The file is read only while the cache is empty. Once a Language line has been
                // found, later gets return the cached value; if the file has no such line or
                // reading fails, the cache stays empty and the next get reads the file again.
                if (string.IsNullOrEmpty(_languageKey))
                {
                    // The source copy is looked for in the application's base directory; the
                    // sandbox copy is the one that is read and written.
                    DirectoryInfo directory = new DirectoryInfo(System.AppDomain.CurrentDomain.BaseDirectory);
                    Debugger.Log(directory.FullName);
                    string sourceFilePath = Path.Combine(directory.FullName, "systemsetting.ini");
                    string desFilePath = ResUtil.GetSandBoxPath("systemsetting.ini");

                    // With neither file present nothing is read and the key stays empty.
                    if (File.Exists(sourceFilePath) || File.Exists(desFilePath))
                    {
                        try
                        {
                            // The ini file next to the executable (the installer's choice) is
                            // copied to the sandbox only while the sandbox has none, so the
                            // choice the setter writes there is the one read at the next start.
                            if (!File.Exists(desFilePath))
                            {
                                File.Copy(sourceFilePath, desFilePath);
                            }
                            // Every line starting with Language overwrites the key, so the last
                            // such line wins; for example Language=en yields en.
                            string[] lines = File.ReadAllLines(desFilePath);
                            foreach (string line in lines)
                            {
                                if (line.StartsWith("Language"))
                                {
                                    _languageKey = line.Replace("Language=", string.Empty);
                                }
                            }
                        }
                        catch (IOException e)
                        {
                            // Only IOException is caught here; other exceptions, such as
                            // UnauthorizedAccessException, reach the caller.
                            Debugger.LogError("get language fail from file:" + desFilePath);
                            Debugger.LogException(e);
                        }
                    }
                }
                return _languageKey;
            }

            set
            {
                // Only the sandbox copy is written, and the cached _languageKey follows it, so the
                // getter returns the new value.
                _languageKey = value;
                string desFilePath = ResUtil.GetSandBoxPath("systemsetting.ini");
                List<string> lines = new List<string>();

                // An existing file is rewritten with each Language line replaced and every other
                // line kept in order. A file with no Language line is written back unchanged, so
                // the new value then lives only in the cache.
                if (File.Exists(desFilePath))
                {
                    string[] fileLines = File.ReadAllLines(desFilePath);
                    foreach (string line in fileLines)
                    {
                        if (line.StartsWith("Language"))
                        {
                            lines.Add("Language=" + value);
                        }
                        else
                        {
                            lines.Add(line);
                        }
                    }
                }
                else
                {
                    // With no sandbox file yet, a minimal file with a [LanguageSettings] section
                    // is created.
                    lines.Add("[LanguageSettings]");
                    lines.Add("Language=" + value);
                }

                // Write errors are not caught and reach the caller; because _languageKey was set
                // first, the cache still holds the new value if this throws.
                File.WriteAllLines(desFilePath, lines.ToArray());
            }
        }

        private DirectionType _directionType;
        private DirectionType _lastDirectionType;
        /// <summary>
        /// Each assignment, including one that repeats the current value, moves the old value into
        /// _lastDirectionType. SelfModeRotateWithBounds uses that to undo a second press of Up or
        /// Bottom.
        /// </summary>
        public DirectionType DirectionType
        {
	        get
	        {
		        return _directionType;
	        }
	        set
	        {
                
		        Debugger.Log($"{_directionType} ====> {value}");
                _lastDirectionType = _directionType;
		        _directionType = value;
	        }
        }

        private bool _frameBufferable;
        public bool FrameBufferable
        {
            get
            {
                return _frameBufferable;
            }
            set
            {
                // Repeating the current value does nothing, so the frame buffer is told only about
                // changes.
                if (_frameBufferable.Equals(value))
                {
                    return;
                }

                _frameBufferable = value;
                m_CameraFrameBuffer.frameBufferable = value;
                
                if (_frameBufferable)
                {
                    // The texture is taken from the frame buffer only when it is turned on.
                    // Turning it off leaves CameraTexture pointing at the last texture.
                    CameraTexture = m_CameraFrameBuffer.cameraTexture;
                }
            }
        }

        public Vector2 Resolution
        {
            get
            {
                return m_Resolution;
            }
        }

        /// <summary>
        /// 相机控制开关
        /// </summary>
        public bool CameraOperateEnable
        {
            // Write-only pass-through; the mode switches and the smooth-move coroutine use it to
            // hand control to or from the free-fly rig.
            set
            {
                m_CameraOperate.IsEnable = value;
            }
        }

        /// <summary>
        /// 相机旋转是否需要按住alt键
        /// </summary>
        public bool RotateNeedPressAlt
        {
            set
            {
                m_CameraOperate.RotateNeedPressAlt = value;
            }
        }

        public bool ScrollOnUI
        {
            set
            {
                m_CameraOperate.ScrollOnUI = value;
            }
        }

        /// <summary>
        /// 相机漫游/注视点平移速度,范围0到1
        /// </summary>
        public float TranslationSpeed
        {
            // The speed goes only to the rig of the current mode and is not stored, so it has to
            // be set again after a mode change; in None or Avatar the value is dropped.
            set
            {
                switch (PerspectiveType)
                {
                    case PerspectiveType.SelfMode:
                        m_CameraOperate.MoveSpeed = value;
                        break;
                    case PerspectiveType.PivotMode:
                        m_OrbitCameraControl.TranslateSpeed = value;
                        break;
                }
            }
        }

        /// <summary>
        /// 相机位置
        /// </summary>
        public Vector3 CameraPos
        {
            get
            {
                return m_MainCamera.transform.position;
            }
        }
        /// <summary>
        /// 相机旋转
        /// </summary>
        public Quaternion CameraRotation
        {
            get
            {
                return m_MainCamera.transform.rotation;
            }
        }
        /// <summary>
        /// 相机位置（右手坐标系，z轴朝上）
        /// </summary>
        public Vector3 CameraPosRightUpZ
        {
            get
            {
                // Converted through LCCCtrlMgr's object-space mapping, not through
                // m_RightHandZUpTrans, which ToRightHandZUp uses.
                return LCCCtrlMgr.Instance.WorldToLCCObjectSpace(m_MainCamera.transform.position);
            }
        }
        /// <summary>
        /// 相机旋转（右手坐标系，z轴朝上）
        /// </summary>
        public Quaternion CameraRotationRightUpZ
        {
            get
            {
                return LCCCtrlMgr.Instance.WorldToLCCObjectSpace(m_MainCamera.transform.rotation);
            }
        }

        public float OrbitRadius => m_OrbitRadius;

        /// <summary>
        /// _lastPerspectiveType is the mode before the latest change; RollbackPerspectiveType
        /// returns to it.
        /// </summary>
        private PerspectiveType _perspectiveType = PerspectiveType.None;
        private PerspectiveType _lastPerspectiveType = PerspectiveType.None;

        /// <summary>
        /// Free-fly pose saved on entering Avatar. Leaving Avatar for SelfMode or PivotMode
        /// rebuilds the camera from this pose rather than from the camera's current one.
        /// </summary>
        private Vector3 _freePerspectivePos = Vector3.zero;
        private Quaternion _freePerspectiveRotation = Quaternion.identity;
        private Vector3 _freePerspectiveForward;

        public PerspectiveType PerspectiveType
        {
            get
            {
                return _perspectiveType;
            }
            set
            {
                // Assigning the current mode returns at once, with no collision refresh and no
                // event.
                if (_perspectiveType == value)
                {
                    return;
                }

                _lastPerspectiveType = _perspectiveType;

                // First step, keyed by the outgoing mode: hand the current or saved pose to the
                // rig that takes over. Example: leaving SelfMode for PivotMode or Avatar with the
                // camera at (0,1,0) looking along +z and m_OrbitRadius 1 puts the orbit pivot at
                // (0,1,1), facing +z, at distance 1.
                switch (_perspectiveType)
                {
                    // From None, only a switch to SelfMode prepares the orbit rig; None to
                    // PivotMode or Avatar hands over no pose.
                    case PerspectiveType.None:
                        if (value == PerspectiveType.SelfMode)
                        {
                            Vector3 targetPivot = CameraPos + m_MainCamera.transform.forward * m_OrbitRadius;
                            Quaternion targetRotation = Quaternion.LookRotation(m_MainCamera.transform.forward);
                            SetOrbitCameraTransform(targetPivot, targetRotation, m_OrbitRadius);
                        }
                        break;
                    case PerspectiveType.SelfMode:
                        if (value == PerspectiveType.PivotMode || value == PerspectiveType.Avatar)
                        {
                            Vector3 targetPivot = CameraPos + m_MainCamera.transform.forward * m_OrbitRadius;
                            Quaternion targetRotation = Quaternion.LookRotation(m_MainCamera.transform.forward);
                            SetOrbitCameraTransform(targetPivot, targetRotation, m_OrbitRadius);
                        }
                        break;
                    // PivotMode to SelfMode writes the current pose back to the camera, which
                    // raises both pose events; PivotMode to Avatar hands over nothing here.
                    case PerspectiveType.PivotMode:
                        if (value == PerspectiveType.SelfMode)
                        {
                            SetCameraTransform(CameraPos, CameraRotation);
                        }
                        break;
                    case PerspectiveType.Avatar:
                        if (value == PerspectiveType.SelfMode)
                        {
                            // Leaving Avatar returns smoothly to the free-fly pose that was saved
                            // when Avatar was entered; while the blend into Avatar still runs, the
                            // smooth move would be dropped, so the pose is set at once.
                            if (m_CinemachineBrain.IsBlending)
                            {
                                SetCameraTransform(_freePerspectivePos, _freePerspectiveRotation);
                            }
                            else
                            {
                                SetCameraTransformSmooth(_freePerspectivePos, _freePerspectiveRotation);
                            }
                        }
                        else if (value == PerspectiveType.PivotMode)
                        {
                            Vector3 targetPivot = _freePerspectivePos + _freePerspectiveForward * m_OrbitRadius;
                            Quaternion targetRotation = Quaternion.LookRotation(_freePerspectiveForward);
                            SetOrbitCameraTransform(targetPivot, targetRotation, m_OrbitRadius);
                        }
                        break;
                }

                // The new mode is stored before the second switch, so RefreshCollisionStatus and
                // the event listeners below read it.
                _perspectiveType = value;
                // Second step, keyed by the incoming mode: turn rigs and the brain on or off.
                // Switching to None matches no case, so the rigs stay as they were.
                switch (value)
                {
                    case PerspectiveType.SelfMode:
                        // Coming from Avatar, free-fly is not enabled here unless a blend was still
                        // running. The smooth coroutine started above turns the orbit rig and
                        // brain off and re-enables CameraOperate once its blend ends.
                        if (_lastPerspectiveType != PerspectiveType.Avatar || m_CinemachineBrain.IsBlending)
                        {
                            CameraOperateEnable = true;
                            m_OrbitCameraControl.gameObject.SetActive(false);
                            m_CinemachineBrain.enabled = false;
                        }

                        m_CinemachineFreeLook.gameObject.SetActive(false);
                        // SelfMode and PivotMode both remove the default role; only Avatar uses
                        // it.
                        RoleController.Instance.RemoveDefaultRole();
                        break;
                    // PivotMode hands control to the orbit rig through the brain and turns
                    // free-fly off.
                    case PerspectiveType.PivotMode:
                        CameraOperateEnable = false;
                        m_OrbitCameraControl.gameObject.SetActive(true);
                        m_OrbitCameraControl.SetControlActive(true);
                        m_CinemachineFreeLook.gameObject.SetActive(false);
                        m_CinemachineBrain.enabled = true;
                        RoleController.Instance.RemoveDefaultRole();
                        break;
                    case PerspectiveType.Avatar:
                        // The free-fly pose is saved before the coroutine hands the camera to the
                        // FreeLook. StartCoroutine runs the coroutine up to its first yield right
                        // here, so the brain and orbit rig are already on when this case ends.
                        _freePerspectivePos = CameraPos;
                        _freePerspectiveRotation = CameraRotation;
                        _freePerspectiveForward = m_MainCamera.transform.forward;
                        CameraOperateEnable = false;
                        StartCoroutine("SetAvatarPerspectiveTypeCoroutine");
                        break;
                }

                // In Avatar this reads RoleController.Instance.DefaultRole, so the default role
                // must already exist when Avatar is entered.
                RefreshCollisionStatus();
                OnPerspectiveTypeChangedHandler?.Invoke(_perspectiveType);
            }
            }

        public bool ShowZeroPlane
        {
            get
            {
                // activeInHierarchy is false whenever a parent is inactive, so the getter can read
                // false right after the setter was given true.
                return m_ZeroPlane.gameObject.activeInHierarchy;
            }
            set
            {
                m_ZeroPlane.gameObject.SetActive(value);
            }
        }

        void Awake()
        {
	        SingletonMono<AppMgr>.Instance = this;
        }

        void Start()
        {
            // Subscribes to both rigs and to LCCCtrlMgr's load events; OnDestroy removes the same
            // four handlers, so a subscription added here needs its pair there. Setting Forward
            // also seeds _lastDirectionType.
            m_CameraOperate.OnOperateHandler += CameraOperateHandler;
            m_OrbitCameraControl.OnOperateHandler += CameraOperateHandler;
            LCCCtrlMgr.Instance.OnLCCLoadBeginHandler += OnOnLCCLoadBeginHandler;
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler += OnLCCLoadCompleteHandler;
            DirectionType = DirectionType.Forward;
        }

        void OnDestroy()
        {
            m_CameraOperate.OnOperateHandler -= CameraOperateHandler;
            m_OrbitCameraControl.OnOperateHandler -= CameraOperateHandler;
            LCCCtrlMgr.Instance.OnLCCLoadBeginHandler -= OnOnLCCLoadBeginHandler;
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler -= OnLCCLoadCompleteHandler;
        }

        void Update()
        {
	        // The brain is updated by hand here, once per frame and only while enabled, so code
	        // that toggles m_CinemachineBrain.enabled decides whether this update runs.
	        if (m_CinemachineBrain.enabled)
		        m_CinemachineBrain.ManualUpdate();
        }

        void OnOnLCCLoadBeginHandler(bool needNotify)
        {
            // With needNotify false the orbit and FreeLook rigs stay as they are during the load;
            // true hides both.
            if (needNotify)
            {
                m_OrbitCameraControl.gameObject.SetActive(false);
                m_CinemachineFreeLook.gameObject.SetActive(false);
            }
        }

        void OnLCCLoadCompleteHandler()
        {
            // Each load completion resets the direction to Forward, so the first view button after
            // a load starts from Forward.
            DirectionType = DirectionType.Forward;
            switch (this.LCCMode)
            {
                case LCCMode.Normal:
                {
                    // First load, from None: entering SelfMode runs the setter's None case, and
                    // the camera then goes to the spawn point.
                    if (PerspectiveType == PerspectiveType.None)
                    {
                        PerspectiveType = PerspectiveType.SelfMode;
                        ResetCameraTransform();
                    }
                    else
                    {
                        // Later loads switch to SelfMode; if the mode already is SelfMode the
                        // setter returns early and leaves the rigs as they are.
                        PerspectiveType = PerspectiveType.SelfMode;
                        // _cameraSmoothCoroutine keeps its handle after a move ends, so this
                        // branch runs once any smooth move has been started. It forces the end
                        // state the coroutine would have set, so a move stopped here does not
                        // leave the orbit rig and brain on.
                        if (null != _cameraSmoothCoroutine)
                        {
                            base.StopCoroutine(_cameraSmoothCoroutine);
                            
                            // 关闭惯性漫游必需代码
                            m_OrbitCameraControl.gameObject.SetActive(false);
                            m_CinemachineBrain.enabled = false;
                            m_CameraOperate.IsEnable = true;
                        }
                        ResetCameraTransform();
                    }
                }
                    break;
                case LCCMode.Transition:
                {
                    PerspectiveType = PerspectiveType.SelfMode;
                    ResetCameraTransform();
                }
                    break;
                // Nothing is reset in None, yet OnAfterSetCameraTransformHandler is still raised
                // below.
                case LCCMode.None:
                {
                }
                    break;
                
            }
            

            OnAfterSetCameraTransformHandler?.Invoke();
        }

        void CameraOperateHandler()
        {
	        this.OnCameraOperateHandler?.Invoke();
        }

        /// <summary>
        /// 注册相机画面拷贝
        /// </summary>
        private void FrameBufferRegister()
        {
            _commandBuffer = CreateCommandBuffer();
            // The blit runs after all rendering, so it copies the finished frame. It relies on
            // CameraTexture being the one allocated on the next line by the time the camera
            // renders.
            m_MainCamera.AddCommandBuffer(CameraEvent.AfterEverything, _commandBuffer);

            // The temporary texture is screen-sized with no depth buffer. FrameBufferUnRegister
            // releases it, so the two calls must be paired, and a screen size change in between is
            // not followed.
            CameraTexture = RenderTexture.GetTemporary(Screen.width, Screen.height, 0, RenderTextureFormat.Default);
        }
        private void FrameBufferUnRegister()
        {
            // The buffer is detached from the camera before the texture it blits into is released,
            // and only then disposed.
            m_MainCamera.RemoveCommandBuffer(CameraEvent.AfterEverything, _commandBuffer);

            RenderTexture.ReleaseTemporary(CameraTexture);

            _commandBuffer.Dispose();
            _commandBuffer = null;
        }

        /// <summary>
        /// Copies made by DrawPoses, kept here until ClearPoses destroys them.
        /// </summary>
        private readonly List<LineRenderer> _lineRenderers = new List<LineRenderer>();

        private CommandBuffer _commandBuffer;
        /// <summary>
        /// The blit target is fixed when the buffer is built, so a later change to CameraTexture
        /// does not redirect it.
        /// </summary>
        private CommandBuffer CreateCommandBuffer()
        {
            var cb = new CommandBuffer{name = "copy_main_camera_frame_buffer"};
            cb.Blit(BuiltinRenderTextureType.CameraTarget, CameraTexture);
            return cb;
        }

        /// <summary>
        /// Pushes LCCCtrlMgr's Collisionable and SdkSupportCollision to whichever controller owns
        /// the camera in the current mode. It runs after every mode change and can be called again
        /// when those flags change; in None it does nothing.
        /// </summary>
        public void RefreshCollisionStatus()
        {
            switch (_perspectiveType)
            {
                case PerspectiveType.SelfMode:
                    {
                        m_CameraOperate.Collisionable = LCCCtrlMgr.Instance.Collisionable;
                        m_CameraOperate.SdkSupportCollision = LCCCtrlMgr.Instance.SdkSupportCollision;
                        m_CinemachineCollider.enabled = false;
                        m_CustomCinemachineCollider.enabled = false;
                    }
                    break;
                case PerspectiveType.PivotMode:
                    {
                        m_CinemachineCollider.enabled = false;
                        m_CustomCinemachineCollider.enabled = false;
                    }
                    break;
                // With collision on, the role becomes non-kinematic and the custom collider is
                // chosen when the SDK supports collision, otherwise Cinemachine's own; this branch
                // turns one collider on without touching the other.
                case PerspectiveType.Avatar:
                    {
                        Role role = RoleController.Instance.DefaultRole;
                        bool sdkSupportCollision = LCCCtrlMgr.Instance.SdkSupportCollision;
                        if (LCCCtrlMgr.Instance.Collisionable)
                        {
                            role.IsKinematic = false;
                            if (sdkSupportCollision)
                            {
                                m_CustomCinemachineCollider.enabled = true;
                            }
                            else
                            {
                                m_CinemachineCollider.enabled = true;
                            }
                        }
                        else
                        {
                            // With collision off, the role is kinematic and both colliders are
                            // off; either way the role receives the SDK flag.
                            role.IsKinematic = true;
                            m_CinemachineCollider.enabled = false;
                            m_CustomCinemachineCollider.enabled = false;
                        }
                        role.SdkSupportCollision = sdkSupportCollision;
                    }
                    break;
            }
        }

        #region 控制相机
        /// <summary>
        /// 设置相机到出生点
        /// </summary>
        public void ResetCameraTransform()
        {
            try
            {
                // With no LCCAttrs the camera is left where it is, but both events below still
                // fire.
                if (LCCCtrlMgr.Instance.LCCAttrs != null)
                {
                    // The spawn point is stored in the LCC object's space and mapped to world
                    // space before use.
                    m_MainCamera.transform.position = LCCCtrlMgr.Instance.LCCObjectToWorldSpace(LCCCtrlMgr.Instance.LCCAttrs.spawnPoint.position.ToVector3());
                    // Data of version 1.0 gets an identity rotation, so its spawn rotation is not
                    // used.
                    if (LCCCtrlMgr.Instance.LCCAttrs.version == "1.0")
                    {
                        m_MainCamera.transform.rotation = Quaternion.identity;
                    }
                    else
                    {
                        m_MainCamera.transform.rotation = LCCCtrlMgr.Instance.LCCObjectToWorldSpace(LCCCtrlMgr.Instance.LCCAttrs.spawnPoint.rotation.ToQuaternion());
                    }
                }
            }
            catch (Exception)
            {
                // Any exception while reading the spawn point, for example a null spawnPoint, ends
                // up here.
                Debugger.LogWarning("there is no spawn point data");
                // For SOURCE_TYPE_XG the view is framed on the LCC bounds from the current
                // direction; other sources get a fixed pose 1.6 above the origin, looking along
                // +z.
                if (LCCCtrlMgr.Instance.SourceType == LCCCore.SourceType.SOURCE_TYPE_XG)
                {
                    SetDefaultForwardView();
                }
                else
                {
                    m_MainCamera.transform.position = new Vector3(0f, 1.6f, 0f);
                    m_MainCamera.transform.rotation = Quaternion.identity;
                }
            }

            // These fire straight away, before any smooth move started by SetDefaultForwardView
            // has finished.
            OnCameraSetHandler?.Invoke();
            OnCameraOperateHandler?.Invoke();
        }

        public void SetDefaultForwardView()
        {
            // Frames the whole LCC bounds from the current direction; RotateWithBounds moves the
            // camera only in SelfMode or PivotMode.
            Bounds bounds = LCCCtrlMgr.Instance.GetLCCBounds();
            RotateWithBounds(bounds, _directionType, true);
        }

        /// <summary>
        /// 设置相机变换信息 
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="rotation"></param>
        public void SetCameraTransform(Vector3 pos, Quaternion rotation)
        {
	        // Sets the pose directly, with no blend, then raises OnCameraSetHandler and
	        // OnCameraOperateHandler in that order.
	        m_MainCamera.transform.position = pos;
	        m_MainCamera.transform.rotation = rotation;

            OnCameraSetHandler?.Invoke();
            OnCameraOperateHandler?.Invoke();
        }
        public void SetCameraTransformSmooth(Vector3 pos, Quaternion rotation)
        {
            // A call made while the brain is blending is dropped without notice. Otherwise the new
            // coroutine's handle replaces the stored one, and no earlier coroutine is stopped.
            if (m_CinemachineBrain.IsBlending)
            {
                return;
            }
            _cameraSmoothCoroutine = StartCoroutine(SetCameraTransformSmoothCoroutine(pos, rotation));
        }

        Coroutine _orbitCameraSmoothCoroutine;
        Coroutine _cameraSmoothCoroutine;
        IEnumerator SetCameraTransformSmoothCoroutine(Vector3 pos, Quaternion rotation)
        {
            // The orbit rig is set up from the target pose. For pos (0,1,0), identity rotation and
            // radius 1, forward is +z and the pivot goes to (0,1,1), facing +z, at distance 1.
            Vector3 forward = rotation * Vector3.forward;
            Vector3 targetPivot = pos + forward * m_OrbitRadius;
            Quaternion orbitRotation = Quaternion.LookRotation(forward);
            SetOrbitCameraTransform(targetPivot, orbitRotation, m_OrbitRadius);
            CameraOperateEnable = false;
            m_OrbitCameraControl.gameObject.SetActive(true);
            m_OrbitCameraControl.SetControlActive(true);
            m_CinemachineBrain.enabled = true;
            // The wait lasts the brain's default blend time; with a time of 0 the loop is skipped
            // and control goes straight back to free-fly.
            float duration = m_CinemachineBrain.m_DefaultBlend.BlendTime;
            float elapsed = 0;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                // The events are raised after each frame's yield, so listeners see that frame's
                // pose.
                yield return null;

                OnCameraSetHandler?.Invoke();
                OnCameraOperateHandler?.Invoke();
            }

            // Hands control back to free-fly: orbit rig off, brain off, CameraOperate on. This is
            // the same state OnLCCLoadCompleteHandler forces when it stops this coroutine.
            m_OrbitCameraControl.gameObject.SetActive(false);
            m_CinemachineBrain.enabled = false;
            CameraOperateEnable = true;
        }
        public void SetOrbitCameraTransform(Vector3 pos, Quaternion rotation, float radius)
        {
	        // Pivot, distance and rotation (as Euler angles) are set in that order. Both pose
	        // events fire on every call, so the smooth orbit coroutines raise them every frame.
	        m_OrbitCameraControl.SetPosition(pos);
	        m_OrbitCameraControl.SetDistance(radius);
	        m_OrbitCameraControl.SetRotation(rotation.eulerAngles);

            OnCameraSetHandler?.Invoke();
            OnCameraOperateHandler?.Invoke();
        }

        public void SetOrbitCameraTransformSmooth(Vector3 pos, Quaternion rotation, float radius)
        {
            // Acts only in PivotMode. A running orbit move is stopped first, so the newest request
            // wins.
            if (PerspectiveType != PerspectiveType.PivotMode)
            {
                return;
            }

            if (_orbitCameraSmoothCoroutine != null)
            {
                StopCoroutine(_orbitCameraSmoothCoroutine);
                _orbitCameraSmoothCoroutine = null;
            }

            _orbitCameraSmoothCoroutine = StartCoroutine(SetOrbitCameraTransformSmoothCoroutineV2(pos, rotation, radius));
        }

        IEnumerator SetOrbitCameraTransformSmoothCoroutineV2(Vector3 pos, Quaternion rotation, float radius)
        {
            // 度/秒
            float turnRate = 360f * (90f / 180f) / 0.7853981633974483f;
            // turnRate works out to 360 × 0.5 / 0.7854 ≈ 229.2 degrees per second, so a 90 degree
            // turn takes about 0.39 s at any frame rate. Pivot and distance are set to their
            // targets at once; only the rotation is eased.
            while (true)
            {
                float deltaTime = Time.deltaTime;
                float step = deltaTime * turnRate;
                Quaternion cur = m_OrbitCameraControl.TargetRotation;
                // Each frame turns by step degrees. At 60 fps step is about 3.8, so from 90
                // degrees away the slerp fraction is 3.8 / 90 ≈ 0.042.
                Quaternion target = RotateTowards(cur, rotation, step);
                SetOrbitCameraTransform(pos, target, radius);
                // The test uses the rotation from before this frame's turn, so the loop ends one
                // frame after the target is reached.
                if (Quaternion.Angle(cur, rotation) < 0.0001f)
                {
                    yield return null;
                    break;
                }
                yield return null;
            }

            // A final exact set removes any leftover error; OnCameraOperateHandler is raised once
            // more a frame later.
            SetOrbitCameraTransform(pos, rotation, radius);
            yield return null;

            OnCameraOperateHandler?.Invoke();
        }

        private Quaternion RotateTowards(Quaternion from, Quaternion to, float step)
        {
            // Slerps by step / angle, capped at 1, so the result is step degrees closer to the
            // target or exactly on it. Example: 10 degrees away with step 4 gives t = 0.4, and
            // with step 12 t is capped at 1. The zero-angle return avoids dividing by zero.
            float angle = Quaternion.Angle(from, to);
            if (angle == 0f)
            {
                return from;
            }

            float t = Mathf.Min(1f, step / angle);
            return Quaternion.Slerp(from, to, t);
        }

        IEnumerator SetOrbitCameraTransformSmoothCoroutine(Vector3 pos, Quaternion rotation, float radius)
        {
            // Fixed-time variant: position and rotation are interpolated over the brain's default
            // blend time with t = elapsed / duration, clamped to 0..1. For example, 0.5 s into a 2
            // s blend gives t = 0.25. A duration of 0 skips the loop and sets the target at once.
            float duration = m_CinemachineBrain.m_DefaultBlend.BlendTime;
            float elapsed = 0;
            Vector3 startPosition = m_OrbitCameraControl.TargetPosition;
            Quaternion startRotation = m_OrbitCameraControl.TargetRotation;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / duration);
                Vector3 targetPosition = Vector3.Lerp(startPosition, pos, t);
                Quaternion targetRotation = Quaternion.Slerp(startRotation, rotation, t);
                SetOrbitCameraTransform(targetPosition, targetRotation, radius);
                yield return null;
            }

            SetOrbitCameraTransform(pos, rotation, radius);
        }

        /// <summary>
        /// 设置相机默认旋转（z轴朝前）
        /// </summary>
        public void SetDefaultFreeLookCameraTransform()
        {
            // Uses the middle of the FreeLook's three orbits: the position is (0, that orbit's
            // height, its radius), and the rotation is identity.
            Vector3 pos = new Vector3(0, m_CinemachineFreeLook.m_Orbits[1].m_Height, m_CinemachineFreeLook.m_Orbits[1].m_Radius);
            SetFreeLookCameraTransform(pos, Quaternion.identity);
        }

        /// <summary>
        /// 设置相机变换信息（FreeLookCamera的方向旋转是固定的，需要使用此方法矫正一遍相机旋转）
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="rotation"></param>
        public void SetFreeLookCameraTransform(Vector3 pos, Quaternion rotation)
        {
	        StartCoroutine(InternalSetFreeLookCameraTransformCoroutine(pos, rotation));
        }

        IEnumerator InternalSetFreeLookCameraTransformCoroutine(Vector3 pos, Quaternion rotation)
        {
	        // The pose is forced now and again one frame later, so the second call reapplies it
	        // after that frame's updates.
	        m_CinemachineFreeLook.ForceCameraPosition(pos, rotation);
	        yield return null;
	        m_CinemachineFreeLook.ForceCameraPosition(pos, rotation);
        }

        private IEnumerator SetAvatarPerspectiveTypeCoroutine()
        {
            // Brain and orbit rig are on for the rest of this frame; at the frame's end the orbit
            // rig goes off and the FreeLook takes over.
            m_CinemachineBrain.enabled = true;
            m_OrbitCameraControl.gameObject.SetActive(true);
            yield return new WaitForEndOfFrame();
            m_OrbitCameraControl.gameObject.SetActive(false);
            m_CinemachineFreeLook.gameObject.SetActive(true);
            // The default role receives the FreeLook and is put back at its last point;
            // RoleController.Instance.DefaultRole must exist by then.
            RoleController.Instance.DefaultRole.CinemachineFreeLook = m_CinemachineFreeLook;
            RoleController.Instance.ResetToLastPoint();
        }

        /// <summary>
        /// 将相机转到中心点
        /// </summary>
        public void SetOrbitCamera2CenterPoint()
        {
	        // Aims at the bounds center, or at the clip box's world position when LCCAttrs has
	        // one; LCCAttrs must not be null here.
	        Vector3 lookAt = LCCCtrlMgr.Instance.GetLCCBounds().center;
	        if (null != LCCCtrlMgr.Instance.LCCAttrs.clipBox)
	        {
		        MatrixExtension.DecomposeMatrix(LCCCtrlMgr.Instance.LocalToWorldMatrix * LCCCtrlMgr.Instance.LCCAttrs.clipBox.GenerateTRS(), out Vector3 position, out Quaternion rotation, out Vector3 scale);
		        lookAt = position;
	        }
	        // The camera's current distance to the target becomes the orbit distance, so only the
	        // viewing direction is changed.
	        float distance = Vector3.Distance(CameraPos, lookAt);
	        Quaternion lookRotation = Quaternion.LookRotation(lookAt - CameraPos);
	        SetOrbitCameraTransform(lookAt, lookRotation, distance);
        }

        /// <summary>
        /// 将世界坐标转相机所在的2D坐标系
        /// </summary>
        /// <param name="worldPos"></param>
        /// <returns></returns>
        public Vector3 WorldToScreenPoint(Vector3 worldPos)
        {
	        return m_MainCamera.WorldToScreenPoint(worldPos);
        }

		/// <summary>
		/// 将屏幕坐标转世界坐标
		/// </summary>
		/// <param name="screenPos"></param>
		/// <returns></returns>
		public Vector3 ScreenToWorldPoint(Vector3 screenPos)
		{
			// The z of screenPos is the distance from the camera in world units; with z = 0 a
			// perspective camera returns its own position.
			return m_MainCamera.ScreenToWorldPoint(screenPos);
		}

		/// <summary>
		/// 计算物体与相机方向的夹角
		/// </summary>
		/// <param name="worldPos"></param>
		/// <returns></returns>
		public float CalcIncludedAngleWithCamera(Vector3 worldPos)
		{
			// The clamp keeps rounding past ±1 from making Acos return NaN. Results run from 0 to
			// 180: a point straight ahead gives 0, one square to the side 90, one behind 180. A
			// point at the camera's own position normalizes to zero and gives 90.
			Vector3 dir = (worldPos - MainCamera.transform.position).normalized;
			float cosAngle = Vector3.Dot(dir, MainCamera.transform.forward);
			return Mathf.Acos(Mathf.Clamp(cosAngle, -1f, 1f)) * Mathf.Rad2Deg;
		}
        #endregion

        /// <summary>
        /// 设置当前语言
        /// </summary>
        /// <param name="languageKey"></param>
        public bool SetLanguage(string languageKey)
        {
            // Only a language that I2 Localization knows is accepted. I2 is switched first, then
            // the choice is written to the sandbox ini, then listeners are told; a write error
            // thrown by LanguageKey arrives after I2 has already changed.
            if (LocalizationManager.HasLanguage(languageKey))
            {
                LocalizationManager.CurrentLanguage = languageKey;
                LanguageKey = languageKey;
                OnLanguageChangedHandler?.Invoke(languageKey);
                return true;
            }
            Debugger.LogError($"Do not have {languageKey} localization");
            return false;
        }
        /// <summary>
        /// 获取当前语言
        /// </summary>
        /// <returns></returns>
        public string GetLanguage()
        {
            // Returns I2's current language, which can differ from LanguageKey, the value stored
            // in the ini.
            return LocalizationManager.CurrentLanguage;
        }

        public void RollbackPerspectiveType()
        {
            // Goes back one step only: the setter records the mode being left, and clearing
            // _lastPerspectiveType afterwards makes a second call do nothing. Example: SelfMode to
            // Avatar leaves last = SelfMode; a rollback returns to SelfMode and sets last to None.
            if (_lastPerspectiveType != PerspectiveType.None)
            {
                PerspectiveType = _lastPerspectiveType;
                _lastPerspectiveType = PerspectiveType.None;
            }
        }

        /// <summary>
        /// Dispatches on the current mode and ignores the request in None or Avatar. With
        /// wholeScene true the whole bounds are fitted into view; with false the camera keeps its
        /// current distance to the bounds center and only its direction changes.
        /// </summary>
        public void RotateWithBounds(Bounds bounds, DirectionType directionType, bool wholeScene)
        {
            switch (PerspectiveType)
            {
                case PerspectiveType.SelfMode:
                    SelfModeRotateWithBounds(bounds, directionType, wholeScene);
                    break;
                case PerspectiveType.PivotMode:
                    PivotModeRotateWithBounds(bounds, directionType, wholeScene);
                    break;
            }
        }

        public void PivotModeRotateWithCenter(DirectionType directionType)
        {
            if (PerspectiveType != PerspectiveType.PivotMode)
            {
                return;
            }

            // Turns the orbit camera around its current pivot: a zero-size bounds sits at the
            // pivot and wholeScene is false, so the distance stays the camera's distance to the
            // pivot.
            Vector3 center = m_OrbitCameraControl.TargetPosition;
            Bounds bounds = new Bounds(center, Vector3.zero);
            PivotModeRotateWithBounds(bounds, directionType, false);
        }

        void SelfModeRotateWithBounds(Bounds bounds, DirectionType directionType, bool wholeScene)
        {
            // A repeat of Up or Bottom returns to the direction before it, through
            // RotateWithBounds. Example: Forward then Up leaves last = Forward, and Up again goes
            // back to Forward.
            if (directionType == DirectionType.Bottom
		        || directionType == DirectionType.Up)
            {
                if (DirectionType == directionType)
                {
	                RotateWithBounds(bounds, _lastDirectionType, wholeScene);
	                return;
                }
            }

            float distance = 0;
            Quaternion rotation = m_MainCamera.transform.rotation;
            Vector3 pos = m_MainCamera.transform.position;
            if (wholeScene == false)
            {
	            distance = Vector3.Distance(pos, bounds.center);
            }
            // Left and Right step relative to the current direction: Left cycles Forward, Left,
            // Back, Right, and Right cycles the reverse; from Up or Bottom they go to Left or
            // Right. Up, Bottom, Forward and Back are absolute. Yaws: Forward -180, Left -270,
            // Back 0, Right -90.
            switch (directionType)
            {
	            case DirectionType.Left:
	            {
		            switch (DirectionType)
		            {
			            case DirectionType.Forward:
			            {
				            DirectionType = DirectionType.Left;
				            rotation = Quaternion.Euler(0, -270, 0);
				            if (wholeScene)
				            {
					            // For a side view the depth axis is x: the z and y extents must
					            // fit the view, and the x extent is added so the distance is
					            // counted from the near face.
					            distance = GetMaxDistance(bounds.extents.z, bounds.extents.y) + bounds.extents.x;
				            }
			            }
				            break;
			            case DirectionType.Back:
			            {
				            DirectionType = DirectionType.Right;
				            rotation = Quaternion.Euler(0, -90, 0);
				            if (wholeScene)
				            {
					            distance = GetMaxDistance(bounds.extents.z, bounds.extents.y) + bounds.extents.x;
				            }
			            }
				            break;
			            case DirectionType.Left:
			            {
				            DirectionType = DirectionType.Back;
				            rotation = Quaternion.Euler(0, 0, 0);
				            if (wholeScene)
				            {
					            distance = GetMaxDistance(bounds.extents.x, bounds.extents.y) + bounds.extents.z;
				            }
			            }
				            break;
			            case DirectionType.Right:
			            {
				            DirectionType = DirectionType.Forward;
				            rotation = Quaternion.Euler(0, -180, 0);
				            if (wholeScene)
				            {
					            distance = GetMaxDistance(bounds.extents.x, bounds.extents.y) + bounds.extents.z;
				            }
			            }
				            break;
			            case DirectionType.Up:
			            {
				            DirectionType = DirectionType.Left;
				            rotation = Quaternion.Euler(0, -270, 0);
				            if (wholeScene)
				            {
					            distance = GetMaxDistance(bounds.extents.z, bounds.extents.y) + bounds.extents.x;
				            }
			            }
				            break;
			            case DirectionType.Bottom:
			            {
				            DirectionType = DirectionType.Left;
				            rotation = Quaternion.Euler(0, -270, 0);
				            if (wholeScene)
				            {
					            distance = GetMaxDistance(bounds.extents.z, bounds.extents.y) + bounds.extents.x;
				            }
			            }
				            break;
		            }
	            }
		            break;
	            case DirectionType.Right:
	            {
		            switch (DirectionType)
		            {
			            case DirectionType.Forward:
			            {
				            DirectionType = DirectionType.Right;
				            rotation = Quaternion.Euler(0, -90, 0);
				            if (wholeScene)
				            {
					            distance = GetMaxDistance(bounds.extents.z, bounds.extents.y) + bounds.extents.x;
				            }
			            }
				            break;
			            case DirectionType.Back:
			            {
				            DirectionType = DirectionType.Left;
				            rotation = Quaternion.Euler(0, -270, 0);
				            if (wholeScene)
				            {
					            distance = GetMaxDistance(bounds.extents.z, bounds.extents.y) + bounds.extents.x;
				            }
			            }
				            break;
			            case DirectionType.Left:
			            {
				            DirectionType = DirectionType.Forward;
				            rotation = Quaternion.Euler(0, -180, 0);
				            if (wholeScene)
				            {
					            distance = GetMaxDistance(bounds.extents.x, bounds.extents.y) + bounds.extents.z;
				            }
			            }
				            break;
			            case DirectionType.Right:
			            {
				            DirectionType = DirectionType.Back;
				            rotation = Quaternion.Euler(0, 0, 0);
				            if (wholeScene)
				            {
					            distance = GetMaxDistance(bounds.extents.x, bounds.extents.y) + bounds.extents.z;
				            }
			            }
				            break;
			            case DirectionType.Up:
			            {
				            DirectionType = DirectionType.Right;
				            rotation = Quaternion.Euler(0, -90, 0);
				            if (wholeScene)
				            {
					            distance = GetMaxDistance(bounds.extents.z, bounds.extents.y) + bounds.extents.x;
				            }
			            }
				            break;
			            case DirectionType.Bottom:
			            {
				            DirectionType = DirectionType.Right;
				            rotation = Quaternion.Euler(0, -90, 0);
				            if (wholeScene)
				            {
					            distance = GetMaxDistance(bounds.extents.z, bounds.extents.y) + bounds.extents.x;
				            }
			            }
				            break;
		            }
	            }
		            break;
	            case DirectionType.Up:
	            {
		            DirectionType = DirectionType.Up;
		            rotation = Quaternion.Euler(-90, -180, 0);
		            if (wholeScene)
		            {
			            distance = GetMaxDistance(bounds.extents.x, bounds.extents.z) + bounds.extents.y;
		            }
	            }
		            break;
	            case DirectionType.Bottom:
	            {
		            DirectionType = DirectionType.Bottom;
		            rotation = Quaternion.Euler(90, -180, 0);
		            if (wholeScene)
		            {
			            distance = GetMaxDistance(bounds.extents.x, bounds.extents.z) + bounds.extents.y;
		            }
	            }
		            break;
	            case DirectionType.Forward:
	            {
		            DirectionType = DirectionType.Forward;
		            rotation = Quaternion.Euler(0, -180, 0);
		            if (wholeScene)
		            {
			            distance = GetMaxDistance(bounds.extents.x, bounds.extents.y) + bounds.extents.z;
		            }
	            }
		            break;
	            case DirectionType.Back:
	            {
		            DirectionType = DirectionType.Back;
		            rotation = Quaternion.Euler(0, 0, 0);
		            if (wholeScene)
		            {
			            distance = GetMaxDistance(bounds.extents.x, bounds.extents.y) + bounds.extents.z;
		            }
	            }
		            break;
            }

            // The camera sits distance back from the center, opposite its view direction. Example:
            // Forward has yaw -180, so with center (0,0,0) and distance 14 newPos is (0,0,14),
            // looking along -z.
            Vector3 newPos = rotation * new Vector3(0,0,-distance) + bounds.center;
	        // The move is dropped while the brain is blending, even though DirectionType has
	        // already changed above.
	        SetCameraTransformSmooth(newPos, rotation);
            Debugger.Log($"original distance:{distance},now distance:{Vector3.Distance(bounds.center, newPos)}");
        }

        void PivotModeRotateWithBounds(Bounds bounds, DirectionType directionType, bool wholeScene)
        {
            float distance = 0;
            Quaternion rotation = m_MainCamera.transform.rotation;

            if (wholeScene == false)
            {
                distance = Vector3.Distance(m_MainCamera.transform.position, bounds.center);
            }

            // Here every direction is absolute, with no Left/Right cycle and no Up/Bottom toggle,
            // and the angles differ from SelfMode's: Forward (0,0,0), Back (0,-180,0), Left
            // (0,-90,0), Right (0,-270,0), Up (-90,0,0), Bottom (90,0,0).
            switch (directionType)
            {
                case DirectionType.Left:
                {
                    DirectionType = DirectionType.Left;
                    rotation = Quaternion.Euler(0, -90, 0);
                    if (wholeScene)
                    {
                        distance = GetMaxDistance(bounds.extents.z, bounds.extents.y) + bounds.extents.x;
                    }
                }
                    break;
                case DirectionType.Right:
                {
                    DirectionType = DirectionType.Right;
                    rotation = Quaternion.Euler(0, -270, 0);
                    if (wholeScene)
                    {
                        distance = GetMaxDistance(bounds.extents.z, bounds.extents.y) + bounds.extents.x;
                    }
                }
                    break;
                case DirectionType.Up:
                {
                    DirectionType = DirectionType.Up;
                    rotation = Quaternion.Euler(-90, 0, 0);
                    if (wholeScene)
                    {
                        distance = GetMaxDistance(bounds.extents.x, bounds.extents.z) + bounds.extents.y;
                    }
                }
                    break;
                case DirectionType.Bottom:
                {
                    DirectionType = DirectionType.Bottom;
                    rotation = Quaternion.Euler(90, 0, 0);
                    if (wholeScene)
                    {
                        distance = GetMaxDistance(bounds.extents.x, bounds.extents.z) + bounds.extents.y;
                    }
                }
                    break;
                case DirectionType.Forward:
                {
                    DirectionType = DirectionType.Forward;
                    rotation = Quaternion.Euler(0, 0, 0);
                    if (wholeScene)
                    {
                        distance = GetMaxDistance(bounds.extents.x, bounds.extents.y) + bounds.extents.z;
                    }
                }
                    break;
                case DirectionType.Back:
                {
                    DirectionType = DirectionType.Back;
                    rotation = Quaternion.Euler(0, -180, 0);
                    if (wholeScene)
                    {
                        distance = GetMaxDistance(bounds.extents.x, bounds.extents.y) + bounds.extents.z;
                    }
                }
                    break;
            }
            Debugger.Log($"rotation：{rotation.eulerAngles}, distance:{distance}");

            Vector3 pivot = bounds.center;
            // The bounds center becomes the pivot; SetOrbitCameraTransformSmooth applies it only
            // in PivotMode.
            SetOrbitCameraTransformSmooth(pivot, rotation, distance);
        }

        float GetMaxDistance(float width, float height)
        {
	        // Distance at which a half-size fits inside half the view angle, d = extent / tan(fov
	        // / 2), per axis, keeping the larger. Example: fov (90, 60) with extents 10 and 5
	        // gives 10 / tan 45 = 10 and 5 / tan 30 ≈ 8.66, so 10. The caller then adds the depth
	        // extent, e.g. 4, for 14.
	        float d1 = width / Mathf.Tan(m_CameraFov.x / 2 * Mathf.Deg2Rad);
	        float d2 = height / Mathf.Tan(m_CameraFov.y / 2 * Mathf.Deg2Rad);

	        return d1 > d2 ? d1 : d2;
        }
        /// <summary>
        /// Maps a world point into m_RightHandZUpTrans's local space; ToLeftHand does the reverse
        /// with localToWorldMatrix, so the two undo each other.
        /// </summary>
        public Vector3 ToRightHandZUp(Vector3 point)
        {
            // 计算最终点
            return m_RightHandZUpTrans.worldToLocalMatrix.MultiplyPoint(point);
        }

        public Quaternion ToRightHandZUp(Quaternion quaternion)
        {
            // A rotation-only matrix is multiplied by the frame's matrix, and the rotation is read
            // back with MatrixExtension.DecomposeMatrixRotation.
            var transMatrix = Matrix4x4.TRS(Vector3.zero, quaternion, Vector3.one);
            
            MatrixExtension.DecomposeMatrixRotation(m_RightHandZUpTrans.worldToLocalMatrix * transMatrix, out var rotation);
            
            return rotation;
        }

        public Vector3 ToLeftHand(Vector3 point)
        {
            // 计算最终点
            return m_RightHandZUpTrans.localToWorldMatrix.MultiplyPoint(point);
        }

        public Quaternion ToLeftHand(Quaternion quaternion)
        {
            var transMatrix = Matrix4x4.TRS(Vector3.zero, quaternion, Vector3.one);
            
            // Same as ToRightHandZUp for rotations, but through localToWorldMatrix, so it maps
            // back out of the z-up frame.
            MatrixExtension.DecomposeMatrixRotation(m_RightHandZUpTrans.localToWorldMatrix * transMatrix, out var rotation);
            
            return rotation;
        }

        #region screenShoot
        /// <summary>
        /// 抓取相机画面
        /// </summary>
        /// <returns></returns>
        public byte[] CaptureCamera()
        {
            // Renders the camera's full pixel area and returns it as PNG bytes.
            return CaptureCameraPNG(new Rect(0,0,m_MainCamera.pixelWidth, m_MainCamera.pixelHeight));
        }

        public byte[] CaptureCameraPNG(Rect rect)
        {
            // The texture exists only to be encoded and is destroyed before returning; the JPG
            // variant below does the same with Unity's default JPG quality.
            Texture2D shot = CaptureCamera4Texture(rect);
            byte[] bytes = shot.EncodeToPNG();
            Destroy(shot);
            return bytes;
        }

        public byte[] CaptureCameraJPG(Rect rect)
        {
            var shot = CaptureCamera4Texture(rect);
            byte[] bytes = shot.EncodeToJPG();
            Destroy(shot);
            return bytes;
        }

        /// <summary>
        /// 抓取相机画面，用于相机列表的封面抓取
        /// </summary>
        /// <param name="complete"></param>
        /// <returns></returns>
        public void CaptureCamera4Texture(Action<Texture2D> complete)
        {
            // Waits for the frame's end, then renders and passes the texture to complete; the
            // receiver owns that texture and has to destroy it.
            StartCoroutine(CaptureCamera4TextureCoroutine(complete));
        }

        private IEnumerator CaptureCamera4TextureCoroutine(Action<Texture2D> complete)
        {
            yield return new WaitForEndOfFrame();
            Texture2D image = CaptureCamera4Texture(new Rect(0, 0, m_MainCamera.pixelWidth, m_MainCamera.pixelHeight));
            complete?.Invoke(image);
        }
        
        /// <summary>
        /// 抓取相机画面，用于相机列表的封面抓取
        /// </summary>
        /// <returns></returns>
        public Texture2D CaptureCamera4Texture(Rect rect)
        {
	        // The camera's own target is saved and put back, so this works with or without a
	        // target texture. The camera renders once more into a temporary texture of rect's size
	        // with a 24-bit depth buffer.
	        RenderTexture rt = m_MainCamera.targetTexture;
	        RenderTexture renderTexture = RenderTexture.GetTemporary((int) rect.width, (int) rect.height, 24);
	        m_MainCamera.targetTexture = renderTexture;
	        m_MainCamera.Render();
	        // RGB24 drops alpha, and the texture has no mipmaps.
	        Texture2D shot = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGB24, false);
	        // RenderTexture.active is put back before the temporary texture is released.
	        RenderTexture lastActive = RenderTexture.active;
	        RenderTexture.active = renderTexture;
	        // rect is read from the temporary texture and written at the texture's origin.
	        shot.ReadPixels(new Rect(rect), 0, 0);
	        shot.Apply();
	        RenderTexture.active = lastActive;
	        RenderTexture.ReleaseTemporary(renderTexture);
	        m_MainCamera.targetTexture = rt;

	        return shot;
        }

        public void CaptureCamera(string path, Action<bool> complete)
        {
            StartCoroutine(CaptureCameraCoroutine(path, complete));
        }

        private IEnumerator CaptureCameraCoroutine(string path, Action<bool> complete)
        {
            // Waits one frame and then for that frame's end before capturing.
            yield return null;
            yield return new WaitForEndOfFrame();
            bool success = CaptureCameraPNG(new Rect(0, 0, m_MainCamera.pixelWidth, m_MainCamera.pixelHeight), path);
            complete?.Invoke(success);
        }

        /// <summary>
        /// 抓取相机画面并保存成PNG
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="path"></param>
        public bool CaptureCameraPNG(Rect rect, string path)
        {
            try
            {
                // Any exception while rendering, encoding or writing is logged and turned into
                // false; an existing file is deleted first and then written anew.
                byte[] bytes = CaptureCameraPNG(rect);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                File.WriteAllBytes(path, bytes);
                return true;
            }
            catch (Exception e)
            {
                Debugger.LogError($"capture save to {path} fail!");
                Debugger.LogException(e);
            }

            return false;
        }
        #endregion

        public void ClearPoses()
        {
	        foreach (var line in _lineRenderers)
	        {
		        // The material copy that DrawPoses made goes with its line.
		        Destroy(line.material);
		        Destroy(line.gameObject);
	        }

	        // The list is emptied, so the next DrawPoses starts from no lines.
	        _lineRenderers.Clear();
        }

        public void DrawPoses(List<List<Vector3>> points)
        {
	        // Earlier lines are always cleared first, so a null or empty list just removes what
	        // was drawn.
	        ClearPoses();

	        if (points == null || points.Count == 0)
	        {
		        return;
	        }

	        // Each inner list becomes one line: a copy of the template placed under m_PoseRoot,
	        // switched on, with its points in list order.
	        foreach (var p in points)
	        {
		        LineRenderer lineRenderer = m_PoseLineRenderer.gameObject.GenerateCopy(m_PoseRoot).GetComponent<LineRenderer>();
		        lineRenderer.gameObject.SetActive(true);
		        lineRenderer.positionCount = p.Count;
		        lineRenderer.SetPositions(p.ToArray());
		        // Reading material gives each line its own material instance. Its _MainTex tiling
		        // is set to the point count, so 5 points give a tiling of (5, 1).
		        lineRenderer.material.SetTextureScale(MAIN_TEX, new Vector2(p.Count, 1f));
		        _lineRenderers.Add(lineRenderer);
	        }
        }

        /// <summary>
        /// 获取显存大小
        /// </summary>
        /// <returns></returns>
        public int GetGraphicsMemorySize()
        {
            // Unity reports this value in megabytes.
            return SystemInfo.graphicsMemorySize;
        }

        /// <summary>
        /// 判断当前是否是管理员启动应用
        /// </summary>
        /// <returns></returns>
        public bool IsRunningAsAdministrator()
        {
	        // Returns the shell's own answer to whether the current process has administrator
	        // rights.
	        return IsUserAnAdmin();
        }

        public bool IsUserAdmin()
        {
	        using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
	        {
		        // Being in the Administrators group is not enough. The process must also run
		        // elevated: a running process's StartInfo never holds the verb it was started
		        // with, so the shell's own test is asked.
		        bool isAdmin = new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
		        bool startupAsAdmin = false;
		        // The shell check runs only for members of the Administrators group, and any
		        // exception from it leaves startupAsAdmin false; the process handle is opened only
		        // to log its id.
		        if (isAdmin)
		        {
			        try
			        {
				        using (var process = Process.GetCurrentProcess())
				        {
					        Debugger.Log("IsUserAdmin Process " + process.Id);
					        startupAsAdmin = IsUserAnAdmin();
				        }
			        }
			        catch (Exception)
			        {
			        }
		        }

		        // Returns true only when both checks pass. A failure of the shell's test counts as
		        // not started as admin.
		        return isAdmin & startupAsAdmin;
	        }
        }
	}
}
