using Cinemachine;
using DordaTra.LCC;
using DordaTra.LCC.App;
using DordaTra.LCC.Axis.Controller;
using DordaTra.LCC.Clip;
using DordaTra.LCC.Controller;
using DordaTra.LCC.FrameBuffer;
using DordaTra.LCC.Monomer;
using DordaTra.LCC.Res;
using DordaTra.LCC.Splash;
using DordaTra.LCC.UI;
using DordaTra.LCC.UI.Controller;
using RuntimeGizmos;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

namespace LCC.Player
{
    /// <summary>
    /// The two scenes of the program, built in code where Unity would load scene files: the
    /// objects and the references a scene file would hold; the rest comes from the stand-in's
    /// serialized-field filling.
    /// </summary>
    public static class Scenes
    {
        public const string Splash = "splash";
        public const string Main = "main";

        public static void Register()
        {
            SceneManager.HostRegisterScene(Splash, BuildSplash);
            SceneManager.HostRegisterScene(Main, BuildMain);
        }

        /// <summary>The splash: its video plays into a raw image while "main" loads.</summary>
        public static void BuildSplash()
        {
            var root = new GameObject("Splash", typeof(RectTransform));
            root.AddComponent<Canvas>();
            // The splash video is an asset of the scene: here a placeholder clip of 3 s.
            var texture = new RenderTexture(HostWindow.DefaultWidth, HostWindow.DefaultHeight, 0);
            var video = Host.AddComponent<VideoPlayer>(new GameObject("player"), ("m_Clip", new VideoClip("splash", 3d)), ("m_TargetTexture", texture));
            video.transform.SetParent(root.transform, false);
            var image = Host.AddComponent<RawImage>(new GameObject("m_RawImg", typeof(RectTransform)), ("m_Texture", texture));
            image.transform.SetParent(root.transform, false);
            image.gameObject.SetActive(false);
            Host.AddComponent<SplashInit>(root, ("player", video), ("m_RawImg", image), ("splashMilliseconds", 1000));
        }

        /// <summary>The main scene: the camera rig, the managers and every controller.</summary>
        public static void BuildMain()
        {
            var cameraGo = new GameObject("Main Camera") { tag = "MainCamera" };
            var camera = cameraGo.AddComponent<Camera>();
            cameraGo.AddComponent<AudioListener>();
            var brain = cameraGo.AddComponent<CinemachineBrain>();
            var operate = cameraGo.AddComponent<CameraOperate>();
            var frameBuffer = cameraGo.AddComponent<CameraFrameBuffer>();
            var gizmo = cameraGo.AddComponent<TransformGizmo>();

            var freeLookGo = new GameObject("FreeLook Camera");
            var freeLook = freeLookGo.AddComponent<CinemachineFreeLook>();
            freeLookGo.AddComponent<FreeLookInputAxisProvider>();
            var collider = freeLookGo.AddComponent<CinemachineCollider>();
            var customCollider = freeLookGo.AddComponent<CustomCinemachineCollider>();
            freeLookGo.SetActive(false);

            // Scenes are stored right-handed with Z up: this root turns them into the engine's
            // left-handed Y-up space (LCC (x, y, z) is shown at (x, z, y)).
            var zUp = new GameObject("RightHandZUp").transform;
            zUp.localRotation = Quaternion.Euler(-90f, 0f, 0f);
            zUp.localScale = new Vector3(1f, -1f, 1f);

            var orbit = new GameObject("OrbitCamera").AddComponent<OrbitCameraControl>();
            orbit.gameObject.SetActive(false);

            // The camera's fields of view, horizontal and vertical, for framing the whole scene: the
            // main camera's 60 degrees upright, 91.49 across the 16:9 screen.
            Host.AddComponent<AppMgr>(new GameObject("AppMgr"),
                ("m_MainCamera", camera), ("m_CameraOperate", operate), ("m_CinemachineBrain", brain),
                ("m_CameraFrameBuffer", frameBuffer), ("m_CinemachineFreeLook", freeLook),
                ("m_CinemachineCollider", collider), ("m_CustomCinemachineCollider", customCollider),
                ("m_OrbitCameraControl", orbit), ("m_RightHandZUpTrans", zUp), ("m_CameraFov", new Vector2(91.49f, 60f)));
            new GameObject("ResMgr").AddComponent<ResMgr>();

            var uiCamera = new GameObject("UICamera").AddComponent<Camera>();
            uiCamera.orthographic = true;
            uiCamera.orthographicSize = 5f;
            Host.AddComponent<UIMgr>(new GameObject("UIMgr", typeof(RectTransform)), ("m_UICamera", uiCamera));
            new GameObject("EventSystem").AddComponent<EventSystem>();

            // The collision mesh's root is an object of its own: LCCCtrlMgr gives it the scene's pose.
            var colliderRoot = new GameObject("ColliderRoot").transform;
            Host.AddComponent<LCCCtrlMgr>(new GameObject("LCCCtrlMgr"), ("m_ColliderMat", new Material()), ("m_ColliderRoot", colliderRoot));
            new GameObject("ClipMgr").AddComponent<ClipMgr>();
            // The labelled boxes' template (hidden): a root that each copy shows, with the box's twelve edges.
            var boxRoot = new GameObject("m_Root").transform;
            var edges = new LineRenderer[12];
            for (int i = 0; i < edges.Length; i++)
            {
                edges[i] = new GameObject("Edge" + i).AddComponent<LineRenderer>();
                edges[i].transform.SetParent(boxRoot, false);
            }
            var box = Host.AddComponent<MonomerElement>(new GameObject("MonomerElement"), ("m_Root", boxRoot), ("_lineRenderers", edges));
            boxRoot.SetParent(box.transform, false);
            box.gameObject.SetActive(false);
            var monomerMgr = Host.AddComponent<MonomerMgr>(new GameObject("MonomerMgr"), ("m_Workable", true), ("m_MonomerElement", box));
            box.transform.SetParent(monomerMgr.transform, false);
            Host.AddComponent<AxisController>(new GameObject("AxisController"), ("m_TransformGizmo", gizmo));
            new GameObject("RoleController").AddComponent<RoleController>();

            new GameObject("LoadingController").AddComponent<LoadingController>();
            new GameObject("MessageBoxController").AddComponent<MessageBoxController>();
            new GameObject("TitleBarController").AddComponent<TitleBarController>();
            new GameObject("StartupController").AddComponent<StartupController>();
            new GameObject("ToolBarController").AddComponent<ToolBarController>();
            new GameObject("SceneLoadingController").AddComponent<SceneLoadingController>();
            new GameObject("CaptureController").AddComponent<CaptureController>();
            new GameObject("CrosspointerController").AddComponent<CrosspointerController>();
            new GameObject("MeasureController").AddComponent<MeasureController>();
            new GameObject("MarkController").AddComponent<MarkController>();
            new GameObject("TransitionController").AddComponent<TransitionController>();
            new GameObject("PLYController").AddComponent<PLYController>();
            new GameObject("ModelImporterController").AddComponent<ModelImporterController>();
            new GameObject("VersionController").AddComponent<VersionController>();
            new GameObject("AppEntry").AddComponent<AppEntry>();
        }
    }
}
