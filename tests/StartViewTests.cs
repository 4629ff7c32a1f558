/*
 * Checks the start view that the player shows when started without a scene: its history list built
 * from config.ini, double-clicks on history items, the select button's file dialog and files
 * dropped onto the window. WriteHistory writes config.ini before Start, so the list is built from
 * it. Items are then addressed by the index after # in the item template's path, with 1 the
 * newest.
 */
using System;
using System.IO;
using System.Linq;
using DordaTra.LCC;
using DordaTra.LCC.UI;
using DordaTra.LCC.UI.View;
using I2.Loc;
using LCC.Player;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

namespace LCC.Tests
{
    public class StartViewTests : IDisposable
    {
        private const string ClickItem = "click startup_view/m_ContentRoot/m_SceneHistoryItemTemplate#";
        private readonly ProgramRunner _runner = new ProgramRunner();

        public void Dispose() => _runner.Dispose();

        [Fact]
        public void HistoryIsListedNewestFirstAndADoubleClickOpensASceneOrDropsAMissingOne()
        {
            string scene = TestScene.Make(_runner.NewFolder("kept"));
            string thumbnail = Path.Combine(Path.GetDirectoryName(scene), "thumb.png");
            File.WriteAllBytes(thumbnail, new Texture2D(8, 4).EncodeToPNG());
            string missing = Path.Combine(_runner.NewFolder("gone"), "scene.lcc");
            // Written oldest first, so the missing scene is the newest and is listed first.
            WriteHistory((scene, "Kept", thumbnail), (missing, "Gone", ""));
            _runner.Start();
            _runner.Run(0.1f);

            string screen = _runner.Screen();
            // Gone has to appear, and before Kept.
            Assert.True(screen.IndexOf("\"Gone\"") >= 0 && screen.IndexOf("\"Gone\"") < screen.IndexOf("\"Kept\""), screen);
            // Two items; the template is not shown.
            Assert.Equal(3, screen.Split("m_ThumbBtn").Length);
            // Item 2 is the kept scene; its thumbnail is the 8 by 4 PNG written above, so the
            // texture is 8 wide.
            Assert.Equal(8, Session.Find("startup_view/m_ContentRoot/m_SceneHistoryItemTemplate#2/m_ThumbImg").GetComponent<RawImage>().texture.width);
            Assert.True(Session.Find("startup_view/m_VideoPlayer").GetComponent<VideoPlayer>().isPlaying);

            // Two clicks in a row on the missing scene make a double click, which reports it as
            // not found.
            _runner.Input(ClickItem + "1/m_ThumbBtn", ClickItem + "1/m_ThumbBtn");
            Assert.Contains(LocalizationManager.GetTranslation("COMMON_FILE_NO_FOUND"), _runner.Screen());
            _runner.Input("click message_box_view/m_OKbtn");
            // After OK the missing scene is dropped from config.ini, and Single fails unless only
            // the kept scene is left.
            var saved = JObject.Parse(File.ReadAllText(Path.Combine(_runner.DataPath, "config.ini")));
            Assert.Equal(scene, (string)((JArray)saved["sceneHistoryInfo"]["sceneHistoryDatas"]).Single()["scenePath"]);

            // The kept scene has moved up to item 1; a double click loads it and replaces the
            // start view with the tool bar.
            _runner.Input(ClickItem + "1/m_ThumbBtn", ClickItem + "1/m_ThumbBtn");
            Assert.True(_runner.RunUntil(() => LCCCtrlMgr.Instance.AlreadyLoaded));
            Assert.Null(UIMgr.Instance.GetView<StartupView>());
            Assert.NotNull(UIMgr.Instance.GetView<ToolBarView>());
        }

        [Fact]
        public void SelectButtonAsksForAFileAndADroppedPlyAsksToContinueFirst()
        {
            string scene = TestScene.Make(_runner.NewFolder("scene"));
            string ply = Path.Combine(_runner.NewFolder("ply"), "points.ply");
            TestScene.WriteFloorPly(ply);
            _runner.Start();
            _runner.Run(0.1f);

            // A cancelled dialog opens nothing.
            _runner.Answer("");
            // The empty answer counts as a cancelled dialog; the title and filters are printed to
            // Output.
            _runner.Input("click startup_view/m_SelectBtn");
            Assert.Contains("dialog: Open file: Select LCC; filters: lcc, ply, lct", _runner.Output);
            _runner.Answer(ply);
            _runner.Input("click startup_view/m_SelectBtn");
            // A PLY first raises a warning, and Cancel keeps the start view open.
            Assert.Contains(LocalizationManager.GetTranslation("PLY_IMPORT_WARNING"), _runner.Screen());
            _runner.Input("click message_box_view/m_CancelBtn");
            Assert.NotNull(UIMgr.Instance.GetView<StartupView>());

            // Only the first dropped file is opened.
            _runner.Input("drop " + ply + " " + scene);
            // The drop names the PLY first, so its warning is the one that opens, and OK loads it;
            // SavedPath shows the scene file was not opened.
            _runner.Input("click message_box_view/m_OKbtn");
            Assert.True(_runner.RunUntil(() => LCCCtrlMgr.Instance.AlreadyLoaded));
            Assert.Equal(ply, LCCCtrlMgr.Instance.SavedPath);
            Assert.NotNull(UIMgr.Instance.GetView<ToolBarView>());
        }

        [Fact]
        public void OneClickOrTwoClicksTooFarApartAreNoDoubleClick()
        {
            WriteHistory((Path.Combine(_runner.NewFolder("gone"), "scene.lcc"), "Gone", ""));
            _runner.Start();
            _runner.Run(0.1f);

            _runner.Input(ClickItem + "1/m_ThumbBtn");
            // With 0.6 s between the two clicks they do not count as a double click, so no message
            // box opens.
            _runner.Run(0.6f);
            _runner.Input(ClickItem + "1/m_ThumbBtn");
            Assert.Null(UIMgr.Instance.GetView<MessageBoxView>());
            // The second click starts a new pair.
            _runner.Input(ClickItem + "1/m_ThumbBtn");
            // The third click comes right after the second, making a new pair that opens the
            // not-found message.
            Assert.NotNull(UIMgr.Instance.GetView<MessageBoxView>());
        }

        /// <summary>config.ini with these scenes in the history, oldest first.</summary>
        private void WriteHistory(params (string path, string name, string thumbnail)[] scenes)
        {
            var list = new JArray();
            foreach (var (path, name, thumbnail) in scenes)
            {
                // Each entry carries the fields the history reads back; the thumbnail may be
                // empty.
                list.Add(new JObject { ["scenePath"] = path, ["sceneName"] = name, ["sceneThumbnail"] = thumbnail, ["lastOpenDate"] = "2024/01/01 10:00" });
            }
            Directory.CreateDirectory(_runner.DataPath);
            var config = new JObject { ["sceneHistoryInfo"] = new JObject { ["version"] = "1.0.0", ["sceneHistoryDatas"] = list } };
            File.WriteAllText(Path.Combine(_runner.DataPath, "config.ini"), config.ToString());
        }
    }
}
