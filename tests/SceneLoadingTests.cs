/*
 * Drives the player end to end through ProgramRunner to check scene loading: a scene given on the
 * command line or as a studio argument, paths typed into the tool bar or given to the open-file
 * dialog, old collision files that ask to be upgraded, path checks, missing key files and a binary
 * PLY collision mesh. Each test starts a session and waits for conditions with RunUntil, which
 * returns false once its time limit passes, so the Assert.True around it fails. It then inspects
 * engine objects, the managers' singletons, the printed screen and the saved history. The helpers
 * at the end build scenes and read which scene was recorded last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DordaTra.LCC;
using DordaTra.LCC.App;
using DordaTra.LCC.Config;
using DordaTra.LCC.Localization;
using DordaTra.LCC.Monomer;
using DordaTra.LCC.UI;
using DordaTra.LCC.UI.View;
using I2.Loc;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace LCC.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own runner and sandbox, and
    /// Dispose clears the engine objects and restores statics before the next test runs.
    /// </summary>
    public class SceneLoadingTests : IDisposable
    {
        private readonly ProgramRunner _runner = new ProgramRunner();

        public void Dispose() => _runner.Dispose();

        [Fact]
        public void SceneFromTheCommandLineLoadsWithCollisionAndLabelledBoxesAndIsAddedToTheHistory()
        {
            // Scaled by 2 and raised 0.5 m: the floor z = 0 from -5 to 5 stands at world height 0.5, 20 m wide.
            string dir = _runner.NewFolder("one");
            // The callback sets the position and scale on the transform of the JSON object that
            // Make passes it, before the scene is written.
            string scene = TestScene.Make(dir, a =>
            {
                a["transform"]["position"] = new JArray(0, 0, 0.5);
                a["transform"]["scale"] = new JArray(2, 2, 2);
            });
            // A labelled box written beside the scene; the checks below expect its centre at scene
            // point (1, 2, 1).
            File.WriteAllText(Path.Combine(dir, "obj_obb_labeled.json"), "[{\"obb\":[1,2,1,2,4,2,0,0,0.7071068,0.7071068]}]");
            _runner.Start(scene);
            // Both flags must hold at once, within the default 30 s limit.
            Assert.True(_runner.RunUntil(() => LCCCtrlMgr.Instance.AlreadyLoaded && LCCCtrlMgr.Instance.HasCollision));
            // The loading view closes after its 10 s effect.
            Assert.True(_runner.RunUntil(() => UIMgr.Instance.GetView<SceneLoadingView>() == null, 15f));

            Assert.NotNull(UIMgr.Instance.GetView<ToolBarView>());
            // The first start opens the help with its toggle.
            Assert.Contains("m_HelpTgl [toggle on]", _runner.Screen());
            Assert.Contains("m_HelpPanel/m_HelpCloseBtn [button]", _runner.Screen());
            var collision = UnityEngine.Object.FindObjectOfType<MeshCollider>();
            // Two faces, each kept both ways round.
            Assert.Equal(12, collision.sharedMesh.triangles.Length);
            // Bounds starts at the first world-space vertex rather than the origin, so Encapsulate
            // yields only the mesh's own extent.
            var bounds = new Bounds(collision.transform.TransformPoint(collision.sharedMesh.vertices[0]), Vector3.zero);
            foreach (var v in collision.sharedMesh.vertices) bounds.Encapsulate(collision.transform.TransformPoint(v));
            // Scene z is up, so the floor's square doubles to -10..10 on world x and z, and its
            // height lands on world y; the message prints the bounds when the check fails.
            Assert.True(Vector3.Distance(new Vector3(-10f, 0.5f, -10f), bounds.min) < 1e-3f && Vector3.Distance(new Vector3(10f, 0.5f, 10f), bounds.max) < 1e-3f, bounds.ToString());
            // The camera stands at the spawn point: 3 m south of the centre at eye height, in scene terms.
            Assert.True(Vector3.Distance(new Vector3(0f, 3.7f, -6f), AppMgr.Instance.CameraPos) < 1e-3f, AppMgr.Instance.CameraPos.ToString());
            // The box's twelve edges are placed around its centre, at its half-size's corners.
            var box = MonomerMgr.Instance.GetComponentsInChildren<MonomerElement>()[0];
            var ends = new List<Vector3>();
            // Each LineRenderer gives its two end points, so twelve edges give 24.
            foreach (var edge in box.Root.GetComponentsInChildren<LineRenderer>()) ends.AddRange(new[] { edge.GetPosition(0), edge.GetPosition(1) });
            Assert.Equal(24, ends.Count);
            // The box centre in scene terms, mapped through the same scale and lift into world
            // space before it is compared with the element's position.
            var centre = LCCCtrlMgr.Instance.LCCObjectToWorldSpace(new Vector3(1f, 2f, 1f));
            Assert.True(Vector3.Distance(centre, box.Position) < 1e-3f, box.Position.ToString());
            // Each end is a corner, so its distance from the centre is the length of the
            // half-size, √(1² + 2² + 1²) = √6 ≈ 2.449 here, compared to three decimal places.
            Assert.All(ends, end => Assert.Equal(Mathf.Sqrt(6f), Vector3.Distance(centre, end), 3));
            var history = ConfigData.GetConfigData().sceneHistoryInfo.GetAllSceneHistoryDatas();
            // Loading from the command line also records the scene in the saved history.
            Assert.Contains(history, h => h.scenePath == scene);
        }

        [Fact]
        public void ToolBarOpensAnotherSceneCopiesItsPathAndShowsBadPathMessages()
        {
            string first = TestScene.Make(_runner.NewFolder("one"));
            string second = TestScene.Make(_runner.NewFolder("two"));
            string third = TestScene.Make(_runner.NewFolder("three"));
            // Studio builds the single argument that starts in studio mode with the scene as
            // lccUrl; NewestInHistory is polled because loading takes several frames.
            _runner.Start(Studio(first));
            Assert.True(_runner.RunUntil(() => NewestInHistory() == first));

            // Typing a path into the field loads it, and SavedPath then follows the new scene.
            _runner.Input("type tool_bar_view/m_FilePathInputField " + second);
            Assert.True(_runner.RunUntil(() => NewestInHistory() == second));
            Assert.Equal(second, LCCCtrlMgr.Instance.SavedPath);

            // Copy puts the current path on the system clipboard and shows a localised prompt.
            _runner.Input("click tool_bar_view/m_CopyBtn");
            Assert.Equal(second, GUIUtility.systemCopyBuffer);
            Assert.Contains("m_PromptTMP \"" + LocalizationManager.GetTranslation("COMMON_COPY_SUCCESS") + "\"", _runner.Screen());

            // The quoted empty text is typed as an empty string and is refused with the empty-path
            // message.
            _runner.Input("type tool_bar_view/m_FilePathInputField \"\"");
            Assert.Contains("m_ErrorMsgTMP \"" + ScriptLocalization.ERROR_FILE_PATH_EMPTY + "\"", _runner.Screen());
            // A relative path is refused as invalid, and after both refusals the loaded path is
            // still the second scene.
            _runner.Input("type tool_bar_view/m_FilePathInputField two/scene.lcc");
            Assert.Contains("m_ErrorMsgTMP \"" + ScriptLocalization.ERROR_FILE_PATH_UNVALID + "\"", _runner.Screen());
            Assert.Equal(second, LCCCtrlMgr.Instance.SavedPath);

            // The open-file button's dialog is answered by the host.
            _runner.Answer(third);
            // The queued answer is taken by the dialog that this click opens; Output records the
            // dialog's title.
            _runner.Input("click tool_bar_view/m_OpenFileBtn");
            Assert.True(_runner.RunUntil(() => NewestInHistory() == third));
            Assert.Contains("dialog: Open file: Select LCC", _runner.Output);
        }

        [Fact]
        public void CancelledPlyWarningAndCancelledPathConfirmLeaveNothingBehindForTheOpenFileButton()
        {
            string first = TestScene.Make(_runner.NewFolder("one"));
            string second = TestScene.Make(_runner.NewFolder("two"));
            string ply = Path.Combine(_runner.NewFolder("ply"), "cloud.ply");
            File.WriteAllText(ply, "ply");
            _runner.Start(Studio(first));
            Assert.True(_runner.RunUntil(() => NewestInHistory() == first));
            // Waits out the loading view's effect so the later checks on views start after it has
            // closed.
            Assert.True(_runner.RunUntil(() => UIMgr.Instance.GetView<SceneLoadingView>() == null, 15f));

            // A PLY picked with the open-file button, its warning cancelled: the capture cover goes.
            _runner.Answer(ply);
            _runner.Input("click tool_bar_view/m_OpenFileBtn");
            // The warning box opens some frames after the click, so the test polls for it and lets
            // one more short step pass before clicking Cancel.
            Assert.True(_runner.RunUntil(() => UIMgr.Instance.GetView<MessageBoxView>() != null));
            _runner.Run(0.1f);
            _runner.Input("click message_box_view/m_CancelBtn");
            // Half a second lets the cancel finish before the capture view is checked.
            _runner.Run(0.5f);
            Assert.Null(UIMgr.Instance.GetView<CaptureView>());

            // Path confirm while measuring, its quit question cancelled: a later open-file load
            // does not try the field's path as well.
            _runner.Input("click tool_bar_view/m_MeatureBtn", "type tool_bar_view/m_FilePathInputField two/scene.lcc",
                "click tool_bar_view/m_PathConfirmBtn", "click message_box_view/m_CancelBtn");
            // Before this, measuring is on, a relative path is typed and confirmed, and the quit
            // question is cancelled; if the field's path were kept and tried along with this load,
            // its invalid-path error would show.
            _runner.Answer(second);
            _runner.Input("click tool_bar_view/m_OpenFileBtn");
            Assert.True(_runner.RunUntil(() => NewestInHistory() == second));
            Assert.DoesNotContain("m_ErrorMsgTMP", _runner.Screen());
        }

        [Fact]
        public void OldCollisionIsUpgradedOnYesAndLoadedWithoutOnNo()
        {
            // OldCollisionScene puts a three-byte collision.bin beside the scene, and loading it
            // raises the upgrade question.
            string upgraded = OldCollisionScene("yes");
            _runner.Start(Studio(upgraded));
            Assert.True(_runner.RunUntil(() => UIMgr.Instance.GetView<MessageBoxView>() != null));
            _runner.Run(0.1f);
            Assert.Contains(LocalizationManager.GetTranslation("COMMON_COLLISION_UPGRADE_TIP"), _runner.Screen());
            // OK converts it, and a collision.lci appears beside the scene.
            _runner.Input("click message_box_view/m_OKbtn");
            Assert.True(_runner.RunUntil(() => NewestInHistory() == upgraded));
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(upgraded), "collision.lci")));
            // The rotating loading view closes again.
            Assert.Null(UIMgr.Instance.GetView<LoadingView>());

            // The second scene goes through the tool bar field in the same session; Cancel loads
            // it without writing a .lci.
            string kept = OldCollisionScene("no");
            _runner.Input("type tool_bar_view/m_FilePathInputField " + kept);
            // One short step lets the message box open before Cancel is clicked.
            _runner.Run(0.1f);
            _runner.Input("click message_box_view/m_CancelBtn");
            Assert.True(_runner.RunUntil(() => NewestInHistory() == kept));
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(kept), "collision.lci")));

            // A conversion that throws (this meta gives it no bounding box) still loads the scene.
            string failed = OldCollisionScene("failed");
            // The scene file is JSON, so removing its boundingBox key is enough to make the
            // conversion throw.
            var meta = JObject.Parse(File.ReadAllText(failed));
            meta.Remove("boundingBox");
            File.WriteAllText(failed, meta.ToString());
            _runner.Input("type tool_bar_view/m_FilePathInputField " + failed);
            _runner.Run(0.1f);
            _runner.Input("click message_box_view/m_OKbtn");
            // The 5 s limit turns a hang after the failed conversion into a test failure, and the
            // loading view must be gone afterwards.
            Assert.True(_runner.RunUntil(() => NewestInHistory() == failed, 5f));
            Assert.Null(UIMgr.Instance.GetView<LoadingView>());
        }

        [Fact]
        public void CheckFilePathTakesEmptyRelativeAndWrongTypeAsBadAndAbsoluteAndRemotePathsAsGood()
        {
            _runner.Start();
            // Whitespace counts as empty, a path without a root is invalid, other file types are
            // refused, the type check ignores case as A.LCC shows, and drive-letter and https
            // paths both count as good.
            var cases = new[]
            {
                ("", ScriptLocalization.ERROR_FILE_PATH_EMPTY),
                ("   ", ScriptLocalization.ERROR_FILE_PATH_EMPTY),
                ("scenes/a.lcc", ScriptLocalization.ERROR_FILE_PATH_UNVALID),
                ("/data/a.txt", ScriptLocalization.ERROR_FILE_PATH_NOT_SPLAT),
                ("/data/A.LCC", ""),
                ("C:\\data\\a.ply", ""),
                ("https://host/a.lct", ""),
            };
            foreach (var (path, message) in cases)
            {
                // CheckFilePath returns true only when the expected message is empty, and for good
                // paths failed comes back as an empty string.
                Assert.Equal(message.Length == 0, LCCCtrlMgr.Instance.CheckFilePath(path, out string failed));
                Assert.Equal(message, failed);
            }
        }

        [Fact]
        public void MissingDataAndIndexAreBothNamedAndAMissingSceneFileShowsNoMessage()
        {
            string scene = TestScene.Make(_runner.NewFolder("bare"));
            File.Delete(Path.Combine(Path.GetDirectoryName(scene), "data.bin"));
            File.Delete(Path.Combine(Path.GetDirectoryName(scene), "index.bin"));
            _runner.Start();

            // A scene file that does not exist is refused without any message box.
            Assert.False(LCCCtrlMgr.Instance.SetFilePath(Path.Combine(_runner.NewFolder("none"), "scene.lcc")));
            Assert.Null(UIMgr.Instance.GetView<MessageBoxView>());
            // With the scene present but data.bin and index.bin deleted, loading is refused, and
            // after a frame one message names both files, joined by a comma in this order.
            Assert.False(LCCCtrlMgr.Instance.SetFilePath(scene));
            _runner.Run(0.1f);
            Assert.Contains(string.Format(ScriptLocalization.ERROR_MISS_KEY_FILES, "data.bin,index.bin"), _runner.Screen());
        }

        [Fact]
        public void BinaryLittleEndianCollisionPlyBuildsTheMesh()
        {
            string scene = TestScene.Make(_runner.NewFolder("binary"));
            using (var writer = new BinaryWriter(File.Create(Path.Combine(Path.GetDirectoryName(scene), "collision.ply"))))
            {
                // An ASCII header for 4 float vertices and 2 faces, whose index lists have a byte
                // count and uint entries; the binary body below must match it exactly.
                writer.Write(System.Text.Encoding.ASCII.GetBytes("ply\nformat binary_little_endian 1.0\nelement vertex 4\nproperty float x\nproperty float y\nproperty float z\n"
                    + "element face 2\nproperty list uchar uint vertex_indices\nend_header\n"));
                // BinaryWriter writes little-endian, as the header states: the corners of a 10 m
                // square at z = 0.
                foreach (var v in new[] { -5f, -5f, 0f, 5f, -5f, 0f, 5f, 5f, 0f, -5f, 5f, 0f }) writer.Write(v);
                foreach (var face in new[] { new uint[] { 0, 1, 2 }, new uint[] { 0, 2, 3 } })
                {
                    // Each face starts with its count byte, 3, followed by three uint indices.
                    writer.Write((byte)3);
                    foreach (var i in face) writer.Write(i);
                }
            }
            _runner.Start(Studio(scene));
            Assert.True(_runner.RunUntil(() => LCCCtrlMgr.Instance.HasCollision));

            var mesh = UnityEngine.Object.FindObjectOfType<MeshCollider>().sharedMesh;
            // The mesh keeps the file's coordinates unchanged in its local vertices.
            Assert.Equal(new Vector3(5f, 5f, 0f), mesh.vertices[2]);
            // Each face is followed by its reverse, 0,1,2 and then 2,1,0, so two faces give 12
            // indices.
            Assert.Equal(new[] { 0, 1, 2, 2, 1, 0, 0, 2, 3, 3, 2, 0 }, mesh.triangles);
        }

        /// <summary>
        /// A scene whose folder holds a collision.bin, which loading treats as an old collision
        /// that needs upgrading.
        /// </summary>
        private string OldCollisionScene(string name)
        {
            string scene = TestScene.Make(_runner.NewFolder(name));
            File.WriteAllBytes(Path.Combine(Path.GetDirectoryName(scene), "collision.bin"), new byte[] { 1, 2, 3 });
            return scene;
        }

        private static string Studio(string scene) => "type=studio|lccUrl=" + scene;

        /// <summary>
        /// The last entry counts as the newest; returns null when there is no history yet, which
        /// keeps the polls above waiting.
        /// </summary>
        private static string NewestInHistory()
        {
            var history = ConfigData.Instance.sceneHistoryInfo.GetAllSceneHistoryDatas();
            return history == null || history.Count == 0 ? null : history[history.Count - 1].scenePath;
        }
    }
}
