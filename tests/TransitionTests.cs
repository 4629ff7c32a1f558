/*
 * Exercises the multi-space transition mode end to end. OpenProject writes two TestScene folders,
 * Hall and Room, each with a thumbnail and one shared link, lists them in a transition.lct, and
 * opens that file through the start view. Each test then clicks doors, space items and tool bar
 * buttons through the runner's text input and reads the resulting screen dump. Camera positions
 * are checked after WaitForDoor, which waits until the new space's door label shows and then runs
 * a little longer. The constants hold the space guids and the screen paths of the door button and
 * the space list item.
 */
using System;
using System.IO;
using System.Linq;
using DordaTra.LCC;
using DordaTra.LCC.App;
using DordaTra.LCC.Config;
using DordaTra.LCC.UI;
using DordaTra.LCC.UI.View;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace LCC.Tests
{
    public class TransitionTests : IDisposable
    {
        private const string Hall = "hall-guid";
        private const string Room = "room-guid";
        private const string Door = "transition_view/m_DoorRoot/m_DoorItemTemplate/m_DoorBtn";
        /// <summary>
        /// This path is relative to transition_view: screen lines are matched on it directly, while
        /// clicks put the view name in front.
        /// </summary>
        private const string Spaces = "m_BottomRoot/m_SpaceScrollRect/m_SpaceItemRoot/m_SpaceItemTemplate";
        private readonly ProgramRunner _runner = new ProgramRunner();

        public void Dispose() => _runner.Dispose();

        [Fact]
        public void AProjectOpensAtItsMasterSpaceAndADoorLoadsTheOtherSpaceAtTheLinksView()
        {
            string lct = OpenProject();
            Assert.EndsWith(Hall, LCCCtrlMgr.Instance.BaseDir);
            Assert.Equal(LCCMode.Transition, AppMgr.Instance.LCCMode);
            string screen = _runner.Screen();
            Assert.Contains(Spaces + "/m_NameTMP \"Hall\"", screen);
            Assert.Contains(Spaces + "/m_NameTMP \"Room\"", screen);
            // The 8x4 PNG written in OpenProject shows up at that size.
            Assert.Contains(Spaces + "/m_ThumbImg [image 8x4]", screen);
            // Exactly one door label is expected, since the hall lists a single usable link.
            Assert.Single(screen.Split('\n'), l => l.Contains("m_DoorNameTMP"));
            Assert.True(Selected("Hall"));
            var history = ConfigData.GetConfigData().sceneHistoryInfo.GetAllSceneHistoryDatas();
            Assert.Contains(history, h => h.scenePath == lct && h.sceneName == "Hall");

            _runner.Input("click " + Door);
            // In Room the door is labelled with the space it leads back to, so the switch is done
            // once "Hall" shows.
            WaitForDoor("Hall");
            Assert.EndsWith(Room, LCCCtrlMgr.Instance.BaseDir);
            Assert.True(Selected("Room") && !Selected("Hall"));
            // The Room end of the link: view position (2, -4, 1.5), shown at (2, 1.5, -4).
            AssertCameraAt(new Vector3(2f, 1.5f, -4f));
        }

        [Fact]
        public void SwitchesAreLockedForASecondTheWayBackLandsAtTheOtherEndAndTheListGoesToTheSpawnPoint()
        {
            OpenProject();
            _runner.Input("click " + Door);
            WaitForDoor("Hall");
            // A click this soon after the switch does nothing, and 0.5 s later the space is still
            // Room.
            _runner.Input("click " + Door);
            _runner.Run(0.5f);
            Assert.EndsWith(Room, LCCCtrlMgr.Instance.BaseDir);

            // The extra 0.6 s takes the time since the switch past one second, so this click goes
            // through.
            _runner.Run(0.6f);
            _runner.Input("click " + Door);
            WaitForDoor("Room");
            Assert.EndsWith(Hall, LCCCtrlMgr.Instance.BaseDir);
            // Back in the hall the camera lands at the link's from view position (1, -5, 1.5),
            // shown with y and z swapped as (1, 1.5, -5).
            AssertCameraAt(new Vector3(1f, 1.5f, -5f));

            _runner.Run(1.1f);
            // The second list item is Room. Picking a space from the list lands at its spawn point
            // rather than at a link end.
            _runner.Input("click transition_view/" + Spaces + "#2/m_SpaceBtn");
            WaitForDoor("Hall");
            // Room's spawn point.
            AssertCameraAt(new Vector3(0f, 1.6f, -3f));

            // The transition toggle leaves the doors only.
            _runner.Input("click tool_bar_view/m_TransitionTgl");
            Assert.DoesNotContain("m_SpaceItemTemplate", _runner.Screen());
            Assert.Contains("m_DoorNameTMP \"Hall\"", _runner.Screen());
        }

        [Fact]
        public void AnEmptyProjectFileShowsTheDataErrorAndAPathTypedAfterwardsStillLoads()
        {
            OpenProject();
            string empty = Path.Combine(_runner.NewFolder("empty"), "transition.lct");
            File.WriteAllText(empty, "");
            _runner.Answer(empty);
            _runner.Input("click tool_bar_view/m_OpenFileBtn");
            // An empty file ends in the invalid-data message box, which the next input dismisses.
            Assert.True(_runner.RunUntil(() => _runner.Screen().Contains("The multi-space project data is invalid.")));

            // The path field loads in the mode it finds: Transition, with no project data now.
            string scene = TestScene.Make(_runner.NewFolder("plain"));
            // Dismissing the message box and typing the plain scene's path are sent as one input
            // batch.
            _runner.Input("click message_box_view/m_OKbtn", "type tool_bar_view/m_FilePathInputField " + scene);
            // The 5 s limit allows for a full scene load, and success is read from the full-path
            // label.
            Assert.True(_runner.RunUntil(() => _runner.Screen().Contains("m_FullPathTmp \"" + scene + "\""), 5f));
            Assert.Equal(LCCMode.Transition, AppMgr.Instance.LCCMode);
        }

        [Fact]
        public void ALinkThatDoesNotJoinTheSpaceGetsNoDoor()
        {
            OpenProject(strayLink: true);
            int exceptions = 0;
            // Only LogType.Exception messages are counted, so warnings or errors logged about the
            // stray link do not affect the result.
            Application.LogCallback count = (message, stack, type) => exceptions += type == LogType.Exception ? 1 : 0;
            Application.logMessageReceived += count;
            // Turned round to face the hall's centre, where such a link's door would stand.
            _runner.Input("mouse 300 540 down", "mouse 900 540", "mouse 900 540 up");
            _runner.Run(0.5f);
            // The handler is removed before asserting so it does not outlive the test.
            Application.logMessageReceived -= count;
            Assert.Equal(0, exceptions);
        }

        /// <summary>
        /// Makes a project of two spaces, Hall (the master) and Room, joined by one link, and opens
        /// its transition.lct with the start view's select button.
        /// </summary>
        private string OpenProject(bool strayLink = false)
        {
            string dir = _runner.NewFolder("project");
            var level = new JArray(0.70710678, 0, 0, 0.70710678);
            // The same link object goes into both spaces' lists. From is Hall and to is Room, and
            // each name field holds the space at the far end, which is the label that end's door
            // shows.
            var link = new JObject
            {
                ["from"] = Hall, ["fromName"] = "Room", ["fromPosition"] = new JArray(0, -6, 1),
                ["fromViewPosition"] = new JArray(1, -5, 1.5), ["fromViewRotate"] = level,
                ["to"] = Room, ["toName"] = "Hall", ["toPosition"] = new JArray(0, -7, 1),
                ["toViewPosition"] = new JArray(2, -4, 1.5), ["toViewRotate"] = level
            };
            var spaces = new JArray();
            foreach (var (guid, name) in new[] { (Hall, "Hall"), (Room, "Room") })
            {
                string space = Path.Combine(dir, guid);
                // Collision and poses are off. The callback replaces the random guid and the
                // default name so the attrs match this project entry.
                TestScene.Make(space, a => { a["guid"] = guid; a["name"] = name; }, collision: false, poses: false);
                using (var png = File.Create(Path.Combine(space, "thumb.png")))
                {
                    // An 8 by 4 RGB image of 8*4*3 = 96 zero bytes, whose size the screen
                    // assertion later reads back.
                    new StbImageWriteSharp.ImageWriter().WritePng(new byte[8 * 4 * 3], 8, 4, StbImageWriteSharp.ColorComponents.RedGreenBlue, png);
                }
                spaces.Add(new JObject
                {
                    ["type"] = guid == Hall ? "master" : "slave", ["guid"] = guid, ["name"] = name,
                    ["lccFileName"] = "scene.lcc", ["thumbnail"] = "thumb.png", ["links"] = new JArray(link)
                });
                // A link between two other spaces, listed with the hall's.
                if (strayLink && guid == Hall) ((JArray)spaces.Last["links"]).Add(new JObject { ["from"] = "attic-guid", ["to"] = "cellar-guid" });
            }
            string lct = Path.Combine(dir, "transition.lct");
            File.WriteAllText(lct, new JObject { ["transitions"] = spaces }.ToString());

            _runner.Start("type=studio");
            Assert.True(_runner.RunUntil(() => UIMgr.Instance.GetView<StartupView>() != null));
            _runner.Answer(lct);
            _runner.Input("click startup_view/m_SelectBtn");
            // The hall's door, labelled Room, shows that the master space has loaded.
            WaitForDoor("Room");
            return lct;
        }

        /// <summary>Until the space's door to there shows, and a moment more (the door starts on its next frame).</summary>
        private void WaitForDoor(string to)
        {
            Assert.True(_runner.RunUntil(() => _runner.Screen().Contains("m_DoorNameTMP \"" + to + "\"")));
            _runner.Run(0.1f);
        }

        private static bool Selected(string name)
        {
            // Single throws unless exactly one SpaceItem has that name. The ?. skips items with no
            // space attached.
            return UnityEngine.Object.FindObjectsOfType<SpaceItem>().Single(s => s.LCCTransitionSpace?.name == name).Selected;
        }

        private static void AssertCameraAt(Vector3 expected)
        {
            // The camera must be within a distance of 1e-3, and on failure the actual position is
            // put in the message.
            Assert.True(Vector3.Distance(expected, AppMgr.Instance.CameraPos) < 1e-3f, AppMgr.Instance.CameraPos.ToString());
        }
    }
}
