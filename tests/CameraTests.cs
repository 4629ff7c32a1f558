using System;
using System.Reflection;
using DordaTra.LCC;
using DordaTra.LCC.App;
using DordaTra.LCC.Controller;
using DordaTra.LCC.UI;
using DordaTra.LCC.UI.View;
using LCC.Player;
using UnityEngine;
using Xunit;

namespace LCC.Tests
{
    public class CameraTests : IDisposable
    {
        private readonly ProgramRunner _runner = new ProgramRunner();

        public void Dispose() => _runner.Dispose();

        private static Transform Camera => AppMgr.Instance.MainCamera.transform;

        private void StartScene()
        {
            _runner.Start("type=studio|lccUrl=" + TestScene.Make(_runner.NewFolder("scene")));
            Assert.True(_runner.RunUntil(() => LCCCtrlMgr.Instance.AlreadyLoaded && UIMgr.Instance.GetView<ToolBarView>() != null));
            _runner.Run(0.5f);
        }

        private void Perspective(string button) => _runner.Input("click tool_bar_view/m_PerspectiveBtn", "click tool_bar_view/" + button);

        private static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f)
            => Assert.True(Vector3.Distance(expected, actual) < tolerance, $"expected {expected}, got {actual}");

        [Fact]
        public void FreeFlyMovesWithKeysAndMouseOrbitTurnsToASixViewSideAndTheAvatarWalksToAClick()
        {
            StartScene();
            Vector3 start = Camera.position, forward = Camera.forward;
            _runner.Input("key W down");
            _runner.Run(1f);
            _runner.Input("key W up");
            // At the saved translation speed (0.12 by default): 6.88 m/s straight ahead.
            Vector3 moved = Camera.position - start;
            Assert.InRange(Vector3.Dot(moved, forward), 6.88f, 7.3f);
            Assert.True(Vector3.Cross(moved, forward).magnitude < 1e-3f);

            // Orbit: the pivot is 1 m ahead; the x ball of the axis turns the view to look along +x.
            Perspective("m_PivotModeBtn");
            Assert.Equal(PerspectiveType.PivotMode, AppMgr.Instance.PerspectiveType);
            Vector3 pivot = Camera.position + Camera.forward;
            var ball = UIMgr.Instance.UiCamera.WorldToScreenPoint(Session.Find("tool_bar_view/m_SixViewAxisRoot/boll_x").transform.position);
            _runner.Input($"mouse {ball.x} {ball.y} down", $"mouse {ball.x} {ball.y} up");
            _runner.Run(1.5f);
            Near(Vector3.right, Camera.forward);
            Near(pivot - Vector3.right, Camera.position);

            // Back in free-fly, a 100 px drag to the right turns the camera 30 degrees to the right.
            Perspective("m_SelfModeBtn");
            _runner.Input("mouse 960 540 down", "mouse 1060 540", "mouse 1060 540 up");
            Assert.Equal(120f, Camera.eulerAngles.y, 3);

            // Avatar: the role stands at the born point and walks to a clicked point of the scene.
            Perspective("m_AvatarBtn");
            _runner.Run(2.5f);
            var role = RoleController.Instance.DefaultRole;
            Near(new Vector3(0f, 0f, -2f), role.transform.position);
            Assert.True(LCCCtrlMgr.Instance.RaycastLCC(new Vector3(960f, 300f, 0f), out Vector3 target));
            _runner.Input("mouse 960 300 down", "mouse 960 300 up");
            var marker = (GameObject)typeof(RoleController).GetField("_roleTarget", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(RoleController.Instance);
            Assert.True(role.IsAutoMoving && marker.activeSelf);
            Near(target, marker.transform.position);
            Assert.True(_runner.RunUntil(() => !role.IsAutoMoving, 10f));
            Near(target, role.transform.position);
            Assert.False(marker.activeSelf);
            // The avatar camera follows the role and looks at its head.
            var head = role.transform.Find("m_CameraTarget").position;
            Assert.True(Vector3.Angle(Camera.forward, head - Camera.position) < 0.5f);
        }

        [Fact]
        public void LeavingAvatarRestoresTheFreeFlyPoseRelocateFollowsTheModeAndCollisionStopsTheCamera()
        {
            StartScene();
            // Free-fly does not pass through the floor: it stops 0.2 m above it.
            _runner.Input("key F down");
            _runner.Run(1f);
            _runner.Input("key F up");
            Near(new Vector3(0f, 0.2f, -3f), Camera.position);
            // Relocate puts it back at the spawn point.
            _runner.Input("click tool_bar_view/m_RelocateBtn");
            Near(new Vector3(0f, 1.6f, -3f), Camera.position);

            Quaternion rotation = Camera.rotation;
            Perspective("m_AvatarBtn");
            _runner.Run(2.5f);
            var role = RoleController.Instance.DefaultRole;
            _runner.Input("mouse 960 300 down", "mouse 960 300 up");
            _runner.Run(0.2f);
            Assert.True(role.IsAutoMoving);
            // Relocate stops the walk and puts the role back at the born point.
            _runner.Input("click tool_bar_view/m_RelocateBtn");
            Assert.False(role.IsAutoMoving);
            Near(new Vector3(0f, 0f, -2f), role.transform.position);

            // Leaving Avatar removes the role and brings the camera back to the pose it left.
            Perspective("m_SelfModeBtn");
            _runner.Run(3f);
            Assert.True(role == null);
            Near(new Vector3(0f, 1.6f, -3f), Camera.position);
            Assert.True(Quaternion.Angle(rotation, Camera.rotation) < 0.1f);

            // In orbit, relocate turns the camera, where it stands, to the clip box centre.
            Perspective("m_PivotModeBtn");
            Vector3 position = Camera.position;
            _runner.Input("click tool_bar_view/m_RelocateBtn");
            Near(position, Camera.position);
            Assert.True(Vector3.Angle(Camera.forward, new Vector3(0f, 1.5f, 0f) - position) < 0.1f);
        }

        [Fact]
        public void WithoutASpawnPointRelocateFramesTheSceneFromTheBackAndLeavingAvatarMidBlendGivesFreeFlyBack()
        {
            _runner.Start("type=studio|lccUrl=" + TestScene.Make(_runner.NewFolder("scene"), a => a.Remove("spawnPoint")));
            Assert.True(_runner.RunUntil(() => LCCCtrlMgr.Instance.AlreadyLoaded && UIMgr.Instance.GetView<ToolBarView>() != null));
            _runner.Run(2.5f);
            // The orbit's z ball turns to the back; free-fly's relocate then frames the whole scene from there.
            Perspective("m_PivotModeBtn");
            var ball = UIMgr.Instance.UiCamera.WorldToScreenPoint(Session.Find("tool_bar_view/m_SixViewAxisRoot/boll_z").transform.position);
            _runner.Input($"mouse {ball.x} {ball.y} down", $"mouse {ball.x} {ball.y} up");
            _runner.Run(1.5f);
            Assert.Equal(DirectionType.Back, AppMgr.Instance.DirectionType);
            Perspective("m_SelfModeBtn");
            _runner.Input("click tool_bar_view/m_RelocateBtn");
            _runner.Run(2.5f);
            Near(Vector3.forward, Camera.forward);
            // The box's 5 m half-height fits the 60 degree view 8.66 m away, plus its 1.5 m half-depth.
            Near(LCCCtrlMgr.Instance.GetLCCBounds().center - new Vector3(0f, 0f, 10.16f), Camera.position, 0.01f);

            // Leaving Avatar while its blend still runs puts the free-fly pose back and hands the keys back.
            Vector3 pose = Camera.position;
            Perspective("m_AvatarBtn");
            _runner.Run(0.5f);
            Perspective("m_SelfModeBtn");
            _runner.Run(2.5f);
            Near(pose, Camera.position);
            _runner.Input("key W down");
            _runner.Run(0.5f);
            _runner.Input("key W up");
            Assert.True(Vector3.Dot(Camera.position - pose, Camera.forward) > 1f, Camera.position.ToString());
        }
    }
}
