using System;
using System.IO;
using DordaTra.LCC;
using DordaTra.LCC.App;
using DordaTra.LCC.Config;
using DordaTra.LCC.UI;
using DordaTra.LCC.UI.View;
using UnityEngine;
using Xunit;

namespace LCC.Tests
{
    public class SceneLoadingTests : IDisposable
    {
        private readonly ProgramRunner _runner = new ProgramRunner();

        public void Dispose() => _runner.Dispose();

        [Fact]
        public void SceneFromTheCommandLineLoadsWithCollisionAndIsAddedToTheHistory()
        {
            string scene = TestScene.Make(_runner.NewFolder("one"));
            _runner.Start(scene);
            Assert.True(_runner.RunUntil(() => LCCCtrlMgr.Instance.AlreadyLoaded && LCCCtrlMgr.Instance.HasCollision));
            // The loading view closes after its 10 s effect.
            Assert.True(_runner.RunUntil(() => UIMgr.Instance.GetView<SceneLoadingView>() == null, 15f));

            Assert.NotNull(UIMgr.Instance.GetView<ToolBarView>());
            var collision = LCCCtrlMgr.Instance.GetComponentInChildren<MeshCollider>();
            // Two faces, each kept both ways round.
            Assert.Equal(12, collision.sharedMesh.triangles.Length);
            // The camera stands at the spawn point: 3 m south of the centre at eye height.
            Assert.True(Vector3.Distance(new Vector3(0f, 1.6f, -3f), AppMgr.Instance.CameraPos) < 1e-3f, AppMgr.Instance.CameraPos.ToString());
            var history = ConfigData.GetConfigData().sceneHistoryInfo.GetAllSceneHistoryDatas();
            Assert.Contains(history, h => h.scenePath == scene);
        }
    }
}
