/*
 * Runs the program through ProgramRunner and checks what a first start leaves behind: the
 * benchmark's saved render quality, the title bar and start view, a pruned log folder, and the
 * language read from systemsetting.ini beside the test binaries. A second test checks how the view
 * manager finds and closes a view that has moved between layers. Each test gets a fresh runner
 * from the field initializer. Dispose tears the runner down and deletes the settings file, so one
 * test's language cannot carry into the next.
 */
using System;
using System.IO;
using DordaTra.LCC.App;
using DordaTra.LCC.Config;
using DordaTra.LCC.UI;
using DordaTra.LCC.UI.View;
using I2.Loc;
using Xunit;

namespace LCC.Tests
{
    public class StartupTests : IDisposable
    {
        private readonly ProgramRunner _runner = new ProgramRunner();
        /// <summary>
        /// The settings file sits in the test assembly's base directory, not in the runner's data
        /// path, so it outlives the runner and Dispose must delete it itself.
        /// </summary>
        private readonly string _systemSetting = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "systemsetting.ini");

        public void Dispose()
        {
            _runner.Dispose();
            // File.Delete does nothing when the file is absent, so tests that never write it can
            // share this Dispose.
            File.Delete(_systemSetting);
        }

        [Fact]
        public void StartOpensTitleBarAndStartViewPrunesOldLogsAndTakesTheLanguageBesideTheProgram()
        {
            string logs = Path.Combine(_runner.DataPath, "Logs");
            Directory.CreateDirectory(logs);
            string oldLog = Path.Combine(logs, "old.log");
            string recentLog = Path.Combine(logs, "recent.log");
            File.WriteAllText(oldLog, "old");
            // Backdating old.log by 40 days while recent.log keeps today's time lets the test
            // check that only the aged file is removed.
            File.SetCreationTime(oldLog, DateTime.Today.AddDays(-40));
            File.WriteAllText(recentLog, "recent");
            File.WriteAllText(_systemSetting, "[Setting]\nLanguage=Japanese\n");

            // This is set before Start, and the assertions below expect the benchmark run with no
            // scene history saved yet.
            _runner.FirstStart = true;
            _runner.Start();
            _runner.Run(1f);

            // The benchmark measures the test scene out of sight, then saves its choice, drops the
            // test scene and opens the start view.
            Assert.NotNull(AppMgr.Instance.MainCamera.targetTexture);
            Assert.Null(UIMgr.Instance.GetView<StartupView>());
            // The start view is still absent after the first second and appears only once the
            // benchmark finishes, so the test polls with RunUntil instead of waiting a fixed time.
            Assert.True(_runner.RunUntil(() => UIMgr.Instance.GetView<StartupView>() != null));
            var saved = ConfigData.GetConfigData();
            Assert.Equal((int)RenderQualityType.Performance, saved.lccInfo.renderQuality);
            Assert.False(saved.NeedReProfileBenchmark());
            Assert.Null(saved.sceneHistoryInfo.GetAllSceneHistoryDatas());
            Assert.Null(AppMgr.Instance.MainCamera.targetTexture);

            Assert.NotNull(UIMgr.Instance.GetView<TitleBarView>());
            Assert.NotNull(UIMgr.Instance.GetView<StartupView>());
            Assert.Contains("view title_bar_view", _runner.Screen());
            Assert.Contains("view startup_view", _runner.Screen());
            Assert.False(File.Exists(oldLog));
            Assert.True(File.Exists(recentLog));
            Assert.Equal("Japanese", LocalizationManager.CurrentLanguage);
        }

        [Fact]
        public void AViewPutOnAnotherLayerIsFoundAndClosedOnThatLayer()
        {
            _runner.Start("type=studio");
            var view = UIMgr.Instance.GetView<StartupView>();
            // SetTop moves the view to the Model layer, where a lookup for that layer must find
            // it. OpenView onto Player then moves it again, so the Model lookup afterwards comes
            // back null.
            UIMgr.Instance.SetTop(view, LayerType.Model);
            Assert.Same(view, UIMgr.Instance.GetView<StartupView>(LayerType.Model));
            UIMgr.Instance.OpenView(view, LayerType.Player);
            Assert.Null(UIMgr.Instance.GetView<StartupView>(LayerType.Model));
            // Closing by path has to name the layer the view now lives on. The short run gives the
            // close a frame before the screen is read.
            UIMgr.Instance.CloseView(StartupView.PATH, LayerType.Player);
            _runner.Run(0.1f);
            Assert.DoesNotContain("view startup_view", _runner.Screen());
        }
    }
}
