using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using DordaTra.LCC;
using DordaTra.LCC.App;
using DordaTra.LCC.UI;
using DordaTra.LCC.UI.Controller;
using DordaTra.LCC.UI.View;
using Newtonsoft.Json.Linq;
using SharpGLTF.Schema2;
using UnityEngine;
using Xunit;

namespace LCC.Tests
{
    public class PlyAndModelTests : IDisposable
    {
        private readonly ProgramRunner _runner = new ProgramRunner();

        public void Dispose() => _runner.Dispose();

        private static LCCCtrlMgr Lcc => LCCCtrlMgr.Instance;

        private static Vector3 Screen(Vector3 world) => AppMgr.Instance.MainCamera.WorldToScreenPoint(world);

        /// <summary>A drag with the left button from one world point to another, as seen on screen.</summary>
        private void Drag(Vector3 from, Vector3 to)
        {
            Vector3 a = Screen(from), b = Screen(to);
            _runner.Input($"mouse {a.x} {a.y} down", $"mouse {b.x} {b.y}", $"mouse {b.x} {b.y} up");
        }

        /// <summary>
        /// cloud.ply with its cloud_lccdata folder, whose attrs put the cloud 5 m in front of the
        /// camera's default place; opened from the start view after the PLY warning.
        /// </summary>
        private void OpenPly()
        {
            string dir = _runner.NewFolder("ply");
            File.WriteAllText(Path.Combine(dir, "cloud.ply"), "ply\nformat ascii 1.0\nelement vertex 3\nproperty float x\nproperty float y\nproperty float z\nend_header\n-2 -2 0\n2 -2 0\n2 2 1\n");
            Directory.CreateDirectory(Path.Combine(dir, "cloud_lccdata"));
            File.WriteAllText(Path.Combine(dir, "cloud_lccdata", "attrs.lcp"), "{\"version\":\"2.0\",\"transform\":{\"position\":[0,5,0],\"rotation\":[0,0,0,1],\"scale\":[1,1,1]}}");
            _runner.Start("type=studio");
            _runner.Answer(Path.Combine(dir, "cloud.ply"));
            _runner.Input("click startup_view/m_SelectBtn", "click message_box_view/m_OKbtn");
            Assert.True(_runner.RunUntil(() => UIMgr.Instance.GetView<PLYView>() != null));
            _runner.Run(0.5f);
        }

        [Fact]
        public void PlyOpensWithItsPoseEditorAMoveDragShiftsTheSceneAndResetRestoresIt()
        {
            OpenPly();
            Assert.Equal(LCCCore.SourceType.PLY, Lcc.SourceType);
            Assert.EndsWith("ply/cloud_lccdata", Lcc.BaseDir);
            Vector3 start = new Vector3(0f, 0f, 5f);
            Assert.True(Vector3.Distance(start, Lcc.Position) < 1e-4f, Lcc.Position.ToString());
            // The x handle, grabbed 0.6 m out, dragged on screen by what 1 m along x spans there.
            Drag(start + new Vector3(0.6f, 0f, 0f), start + new Vector3(1.6f, 0f, 0f));
            Assert.True(Vector3.Distance(start + Vector3.right, Lcc.Position) < 1e-3f, Lcc.Position.ToString());
            _runner.Input("click ply_view/m_ResetBtn");
            Assert.True(Vector3.Distance(start, Lcc.Position) < 1e-4f, Lcc.Position.ToString());
        }

        [Fact]
        public void PoseEditorButtonsPickTheHandleAndMeasureHidesTheEditorUntilItCloses()
        {
            OpenPly();
            Vector3 start = Lcc.Position;
            Quaternion rotation = Lcc.Rotation;
            // Rotate: a drag across the y handle turns the scene about the vertical, in place.
            _runner.Input("click ply_view/m_RotateBtn");
            Drag(start + new Vector3(0f, 0.6f, 0f), start + new Vector3(0.3f, 0.6f, 0f));
            Assert.True(Quaternion.Angle(rotation, Lcc.Rotation) > 5f);
            Assert.True(Vector3.Angle(Vector3.up, Lcc.Rotation * Quaternion.Inverse(rotation) * Vector3.up) < 0.1f);
            Assert.True(Vector3.Distance(start, Lcc.Position) < 1e-4f);
            // A second click removes the handle: the same drag turns the camera instead.
            rotation = Lcc.Rotation;
            _runner.Input("click ply_view/m_RotateBtn");
            Drag(start + new Vector3(0f, 0.6f, 0f), start + new Vector3(0.3f, 0.6f, 0f));
            Assert.Equal(rotation, Lcc.Rotation);
            _runner.Input("click tool_bar_view/m_RelocateBtn"); // the camera back in place

            // Measuring hides the editor and its handle; closing the measure brings them back.
            _runner.Input("click tool_bar_view/m_MeatureBtn");
            Assert.False(EditRoot.activeSelf);
            Assert.DoesNotContain("m_MoveBtn", _runner.Screen());
            _runner.Input("click tool_bar_view/m_MeatureBtn");
            _runner.Run(0.5f);
            Assert.True(EditRoot.activeSelf);
            Assert.Contains("m_EditRoot/m_MoveBtn [button]", _runner.Screen());
            Drag(start + new Vector3(0.6f, 0f, 0f), start + new Vector3(1.6f, 0f, 0f));
            Assert.True(Vector3.Distance(start + Vector3.right, Lcc.Position) < 1e-3f, Lcc.Position.ToString());

            // Rotate picked, then the editor hidden and shown: it is back in Move, so Rotate picks
            // the rotation handle again instead of removing it.
            _runner.Input("click ply_view/m_RotateBtn", "click tool_bar_view/m_MeatureBtn", "click tool_bar_view/m_MeatureBtn");
            _runner.Run(0.5f);
            _runner.Input("click ply_view/m_RotateBtn");
            rotation = Lcc.Rotation;
            start = Lcc.Position;
            Drag(start + new Vector3(0f, 0.6f, 0f), start + new Vector3(0.3f, 0.6f, 0f));
            Assert.True(Quaternion.Angle(rotation, Lcc.Rotation) > 5f);
        }

        /// <summary>A GLB of one triangle whose bounds are centred at (1.5, 0.5, 0), off its origin.</summary>
        private static void WriteTriangleGlb(string path)
        {
            var model = ModelRoot.CreateModel();
            var positions = model.CreateAccessor();
            var bytes = new float[] { 1, 0, 0, 2, 0, 0, 1, 1, 0 }.SelectMany(BitConverter.GetBytes).ToArray();
            positions.SetData(model.UseBufferView(bytes), 0, 3, DimensionType.VEC3, EncodingType.FLOAT, false);
            var primitive = model.CreateMesh("triangle").CreatePrimitive();
            primitive.SetVertexAccessor("POSITION", positions);
            model.UseScene("scene").CreateNode("triangle").Mesh = primitive.LogicalParent;
            model.SaveGLB(path);
        }

        private static JObject Model(string id, string path, params float[] position)
            => new JObject { ["id"] = id, ["path"] = path, ["position"] = new JArray(position), ["rotation"] = new JArray(0, 0, 90), ["scale"] = new JArray(1, 1, 1) };

        private void StartWithModels(params JObject[] models)
        {
            string dir = _runner.NewFolder("models");
            Directory.CreateDirectory(Path.Combine(dir, "assets"));
            WriteTriangleGlb(Path.Combine(dir, "assets", "triangle.glb"));
            File.WriteAllText(Path.Combine(dir, "assets", "broken.glb"), "not a model");
            _runner.Start("type=studio|lccUrl=" + TestScene.Make(dir, attrs => attrs["models"] = new JArray(models)));
            // The model importer view opens after the scene and shows its loading view.
            Assert.True(_runner.RunUntil(() => _runner.Screen().Contains("Loading models...")));
        }

        [Fact]
        public void SceneModelsLoadCentredAtTheirAttrsPlaceAndAMissingFileDoesNotHoldTheLoading()
        {
            StartWithModels(Model("a", "assets/triangle.glb", 1f, 2f, 0.5f), Model("b", "assets/gone.glb", 0f, 0f, 0f));
            Assert.True(_runner.RunUntil(() => UIMgr.Instance.GetView<LoadingView>() == null, 5f));
            var model = ModelImporterController.Instance.transform.Find("triangle");
            // Centred on its bounds and placed at the scene point (1, 2, 0.5), world (1, 0.5, 2).
            var collider = model.GetComponentInChildren<MeshCollider>();
            Assert.True(Vector3.Distance(new Vector3(1f, 0.5f, 2f), collider.bounds.center) < 1e-4f, collider.bounds.center.ToString());
            // Euler angles (0, 0, 90) about the scene's z (world up): the model's z stays on it and
            // its y turns to the scene's -x.
            Assert.True(Vector3.Distance(Vector3.up, model.forward) < 1e-4f && Vector3.Distance(Vector3.left, model.up) < 1e-4f, model.rotation.eulerAngles.ToString());
            // The missing file is only logged.
            Assert.DoesNotContain("message_box_view", _runner.Screen());
        }

        [Fact]
        public void AModelThatFailsToLoadShowsTheFailureAndTheLoadingCloses()
        {
            StartWithModels(Model("c", "assets/broken.glb", 0f, 0f, 0f));
            Assert.True(_runner.RunUntil(() => UIMgr.Instance.GetView<LoadingView>() == null, 5f));
            Assert.Contains("The model could not be loaded.", _runner.Screen());
        }

        [Fact]
        public void AModelListedTwiceLoadsOnceAndTheLoadingCloses()
        {
            StartWithModels(Model("a", "assets/triangle.glb", 1f, 2f, 0.5f), Model("a", "assets/triangle.glb", 0f, 0f, 0f));
            Assert.True(_runner.RunUntil(() => UIMgr.Instance.GetView<LoadingView>() == null, 5f));
            _runner.Run(0.1f);
            Assert.Single(ModelImporterController.Instance.transform.Cast<Transform>(), t => t.name == "triangle");
        }

        [Fact]
        public void AModelAskedForAfterASceneLoadDroppedTheWaitingOnesLoadsThoughTheEarlierLoadFails()
        {
            StartWithModels(Model("a", "assets/triangle.glb", 0f, 0f, 0f), Model("c", "assets/broken.glb", 0f, 0f, 0f));
            Assert.True(_runner.RunUntil(() => UIMgr.Instance.GetView<LoadingView>() == null, 5f));
            var importer = ModelImporterController.Instance;
            var models = Lcc.LCCAttrs.models;
            foreach (var m in models) m.path = Path.Combine(Lcc.BaseDir, m.path);
            var failed = new List<string>();
            var loaded = new List<string>();
            bool sceneLoaded = false;
            importer.LoadFailHandler += m => failed.Add(m?.id);
            importer.LoadCompleteHandler += (m, go) => loaded.Add(m.id);
            Lcc.OnLCCLoadCompleteHandler += () => sceneLoaded = true;

            // The broken model starts loading as another scene (without models) does; that scene
            // is read in the first frame and done in the second, before the model fails.
            Assert.True(ToolBarController.Instance.LoadFile(TestScene.Make(_runner.NewFolder("other"))));
            importer.LoadModel(models[1]);
            Host.Tick();
            SpinWait.SpinUntil(() => ThreadPool.PendingWorkItemCount == 0, 5000);
            Thread.Sleep(100);
            Host.Tick();
            Assert.True(sceneLoaded);
            importer.LoadModel(models[0]);

            Assert.True(_runner.RunUntil(() => loaded.Count > 0, 5f));
            Assert.Equal(new[] { "a" }, loaded);
            Assert.Empty(failed);
        }

        private static GameObject EditRoot => UIMgr.Instance.GetView<PLYView>().transform.Find("m_EditRoot").gameObject;
    }
}
