/*
 * Checks the tool bar's settings panel and language menu through ProgramRunner. Each setting has
 * to take effect on the engine objects and be written to config.ini or systemsetting.ini. Toggles
 * that need scene files the scene lacks are refused with a message. Saved choices have to be used
 * by a fresh start in a new sandbox. StartWithScene passes the scene on the command line and waits
 * until it is loaded and the tool bar exists, so later clicks find their targets.
 */
using System;
using System.IO;
using DordaTra.LCC;
using DordaTra.LCC.App;
using DordaTra.LCC.Config;
using DordaTra.LCC.UI;
using DordaTra.LCC.UI.View;
using I2.Loc;
using UnityEngine;
using Xunit;

namespace LCC.Tests
{
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// Prefix for controls inside the settings panel; Screen prints these paths without the
        /// leading tool_bar_view/, which is why the check below strips it.
        /// </summary>
        private const string Panel = "tool_bar_view/m_ToolBarSettingsPanel/";
        private readonly ProgramRunner _runner = new ProgramRunner();

        public void Dispose() => _runner.Dispose();

        private void StartWithScene(string scene)
        {
            _runner.Start(scene);
            Assert.True(_runner.RunUntil(() => LCCCtrlMgr.Instance.AlreadyLoaded && UIMgr.Instance.GetView<ToolBarView>() != null));
        }

        /// <summary>
        /// The first renderer of the scene's LCCManager, looked up again at each use so it reflects
        /// a reload.
        /// </summary>
        private static LCCCore.Renderer SceneRenderer => UnityEngine.Object.FindObjectOfType<LCCCore.LCCManager>().Renderers[0];

        [Fact]
        public void PanelSettingsTakeEffectAndAreSavedCrackRepairSurvivingTheQualityReload()
        {
            StartWithScene(TestScene.Make(_runner.NewFolder("scene")));
            int reloads = 0;
            // Subscribed before the clicks so that the reload caused by the quality change is
            // counted.
            LCCCtrlMgr.Instance.OnLCCReloadCompleteHandler += () => reloads++;

            // The grid plane toggle is clicked once, so it ends off and is saved as false.
            _runner.Input("click tool_bar_view/m_SettingsTgl", "click " + Panel + "m_GridPlaneTgl",
                "click " + Panel + "m_ImperialBtn", "click " + Panel + "m_InchBtn",
                "click " + Panel + "m_AcquisitionTrajectoryTgl", "click " + Panel + "m_CrackArtifactRepairTgl",
                "click " + Panel + "m_UltraTgl", "type " + Panel + "m_TranslationSpeedSlider 0.5");
            // From the benchmark's Performance up to Ultra the scene becomes fully loaded: it reloads.
            Assert.True(_runner.RunUntil(() => reloads == 1 && UIMgr.Instance.GetView<CaptureView>() == null, 5f));

            Assert.False(AppMgr.Instance.ShowZeroPlane);
            // Turning on the trajectory adds one child under m_PoseRoot.
            Assert.Equal(1, AppMgr.Instance.transform.Find("m_PoseRoot").childCount);
            Assert.Equal(220f, SceneRenderer.MaxDistance);
            // Crack repair is read after the reload has finished, so it has to hold on the
            // reloaded renderer.
            Assert.True(SceneRenderer.CrackRepair);
            var saved = ConfigData.GetConfigData().lccInfo;
            Assert.False(saved.showGridPlane);
            Assert.Equal((int)MeasurementUnitType.Imperial, saved.measurementUnitType);
            Assert.Equal((int)MeasurementUnitCategory.Inch, saved.measurementUnitCategory);
            Assert.Equal((int)RenderQualityType.Ultra, saved.renderQuality);
            Assert.True(saved.acquisitionTrajectory);
            Assert.True(saved.crackArtifactRepair);
            // Every choice is saved in config.ini's lccInfo, with the units and the quality stored
            // as their enum values.
            Assert.Equal(0.5f, saved.translationSpeed);

            // Only the chosen system's unit row shows.
            Assert.Contains("m_ImperialRoot/m_InchBtn [button]", _runner.Screen());
            // Imperial hides the metric row, and switching to metric changes which row is printed.
            Assert.DoesNotContain("m_MeterBtn", _runner.Screen());
            _runner.Input("click " + Panel + "m_MetricBtn");
            Assert.Contains("m_MetricRoot/m_MeterBtn [button]", _runner.Screen());
            Assert.DoesNotContain("m_FeetBtn", _runner.Screen());

            // The quality toggles are one group: the chosen one alone shows on, and choosing it again changes nothing.
            var qualities = new[] { RenderQualityType.Performance, RenderQualityType.BalanceLow, RenderQualityType.Balance, RenderQualityType.BalanceHigh, RenderQualityType.Ultra };
            // Each quality is clicked twice: the change from the first click is waited out until
            // no capture view is left, and the second click has to leave the same toggle on.
            foreach (var quality in qualities)
            {
                _runner.Input("click " + Panel + "m_" + quality + "Tgl");
                Assert.True(_runner.RunUntil(() => UIMgr.Instance.GetView<CaptureView>() == null, 5f));
                _runner.Input("click " + Panel + "m_" + quality + "Tgl");
                foreach (var other in qualities)
                {
                    // Every toggle is checked in each round, so only the chosen one shows on.
                    Assert.Contains("m_" + other + "Tgl [toggle " + (other == quality ? "on" : "off") + "]", _runner.Screen());
                }
                // The saved value follows the last choice.
                Assert.Equal((int)quality, ConfigData.GetConfigData().lccInfo.renderQuality);
            }
        }

        [Fact]
        public void CollisionAndTrajectoryAreRefusedOnASceneWithoutThem()
        {
            // A scene made without its collision and poses files.
            StartWithScene(TestScene.Make(_runner.NewFolder("bare"), collision: false, poses: false));
            _runner.Input("click tool_bar_view/m_SettingsTgl");
            // Each toggle is paired with the localization term of the message it should raise.
            foreach (var (toggle, term) in new[] { ("m_CollisionTgl", "SETTING_MISS_COLLISION_FILE"), ("m_AcquisitionTrajectoryTgl", "SETTING_MISS_POSES_FILE") })
            {
                _runner.Input("click " + Panel + toggle);
                Assert.Contains("\"" + LocalizationManager.GetTranslation(term) + "\"", _runner.Screen());
                // After OK the toggle is printed as off again.
                _runner.Input("click message_box_view/m_OKbtn");
                Assert.Contains(Panel.Substring("tool_bar_view/".Length) + toggle + " [toggle off]", _runner.Screen());
            }
            // Nothing was turned on behind the refusals.
            Assert.False(LCCCtrlMgr.Instance.Collisionable);
            Assert.Equal(0, AppMgr.Instance.transform.Find("m_PoseRoot").childCount);
        }

        [Fact]
        public void JapaneseAndTheTranslationSpeedChosenInOneRunAreUsedAtTheNextStart()
        {
            StartWithScene(TestScene.Make(_runner.NewFolder("scene")));
            _runner.Input("click tool_bar_view/m_SelectLanguageBtn", "click tool_bar_view/m_LanguageJPBtn");

            Assert.Equal("Japanese", LocalizationManager.CurrentLanguage);
            Assert.Contains("m_LanguageTmp \"日本語\"", _runner.Screen());
            Assert.Contains("m_RelocateHintTmp \"初期位置に戻る\"", _runner.Screen());
            // The language is stored in systemsetting.ini, apart from config.ini.
            string ini = File.ReadAllText(Path.Combine(_runner.DataPath, "systemsetting.ini"));
            Assert.Contains("Language=Japanese", ini);
            _runner.Input("click tool_bar_view/m_SettingsTgl", "type " + Panel + "m_TranslationSpeedSlider 1");
            // config.ini is read after the slider move, so it already holds speed 1.
            string config = File.ReadAllText(Path.Combine(_runner.DataPath, "config.ini"));

            // The next start, in the same sandbox.
            using var next = new ProgramRunner();
            // The first run is disposed before the second starts, so its engine objects and
            // statics are gone as after a real exit; its files were read into strings first
            // because Dispose deletes its folder. When xUnit calls Dispose again later, the
            // DirectoryNotFoundException it gets is an IOException and is caught.
            _runner.Dispose();
            Directory.CreateDirectory(next.DataPath);
            // The saved files go into the new sandbox's data path before Start, so the start reads
            // them.
            File.WriteAllText(Path.Combine(next.DataPath, "systemsetting.ini"), ini);
            File.WriteAllText(Path.Combine(next.DataPath, "config.ini"), config);
            next.Start(TestScene.Make(next.NewFolder("scene")));
            Assert.Equal("Japanese", LocalizationManager.CurrentLanguage);
            // W moves at the saved speed 1: 50 m/s.
            Assert.True(next.RunUntil(() => LCCCtrlMgr.Instance.AlreadyLoaded));
            var camera = AppMgr.Instance.MainCamera.transform;
            Vector3 start = camera.position;
            next.Input("key W down");
            next.Run(1f);
            next.Input("key W up");
            // Only movement along the camera's forward axis counts: one second at 50 m/s is 50 m,
            // and the upper bound leaves room for frame timing.
            Assert.InRange(Vector3.Dot(camera.position - start, camera.forward), 50f, 52f);
        }
    }
}
