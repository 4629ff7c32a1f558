/*
 * Runs the program in capture mode through ProgramRunner and checks what it leaves on disk. Each
 * test builds a scene with TestScene.Make, writes viewpoints with Views, and starts the program
 * with pipe-separated key=value arguments. It then ticks frames with Paced until the host asks to
 * quit or a file appears. Checks cover the PNGs under snapshots, the JSON file beside each one,
 * and the viewDatas list in view_info.json.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using DordaTra.LCC.App;
using StbImageSharp;
using UnityEngine;
using Xunit;

namespace LCC.Tests
{
    public class CaptureTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test gets its own runner,
        /// and Dispose releases it.
        /// </summary>
        private readonly ProgramRunner _runner = new ProgramRunner();

        public void Dispose() => _runner.Dispose();

        [Fact]
        public void CaptureRunWritesAPngAndJsonPerViewpointAndQuits()
        {
            string dir = _runner.NewFolder("scene");
            string scene = TestScene.Make(dir);
            string input = Path.Combine(dir, "views.json");
            File.WriteAllText(input, Views(0f, 2f));
            string output = Path.Combine(_runner.NewFolder("out"), "result");

            // With quit=true, the test waits for the host's quit request, not for a file, and
            // allows up to 20 s for it.
            _runner.Start("type=capture|input=" + input + "|output=" + output + "|quit=true", scene);
            Assert.True(Paced(() => Application.HostQuitRequested, 20f));

            // AllDirectories is needed because shots land in subfolders, not directly in
            // snapshots.
            var pngs = Directory.GetFiles(Path.Combine(output, "snapshots"), "*.png", SearchOption.AllDirectories);
            Assert.Equal(2, pngs.Length);
            foreach (string png in pngs)
            {
                var image = ImageResult.FromMemory(File.ReadAllBytes(png));
                var camera = AppMgr.Instance.MainCamera;
                // Comparing tuples checks width and height in one assertion against the main
                // camera's pixel size.
                Assert.Equal((camera.pixelWidth, camera.pixelHeight), (image.Width, image.Height));
                Assert.True(File.Exists(Path.ChangeExtension(png, ".json")));
            }
            var views = (JArray)JObject.Parse(File.ReadAllText(Path.Combine(output, "view_info.json")))["viewDatas"];
            // Both lists are sorted before comparing, so the order of files on disk need not match
            // the order in viewDatas.
            Assert.Equal(pngs.Select(Path.GetFileName).OrderBy(n => n), views.Select(v => (string)v["captureImg"]).OrderBy(n => n));
            // Each viewpoint was visited: its position comes back in the scene's coordinates.
            Assert.Equal(new[] { 0f, 2f }, views.Select(v => (float)Math.Round((float)v["Position"]["x"], 3)).OrderBy(x => x));
        }

        [Fact]
        public void WithQuitFalseTheProgramKeepsRunningAndTheSnapshotButtonCapturesTheView()
        {
            string dir = _runner.NewFolder("scene");
            string scene = TestScene.Make(dir);
            string input = Path.Combine(dir, "views.json");
            File.WriteAllText(input, Views(1f));
            string output = _runner.NewFolder("out");
            string viewInfo = Path.Combine(output, "view_info.json");

            _runner.Start("type=capture|input=" + input + "|output=" + output + "|quit=false", scene);
            // Waits for view_info.json, then runs one more second with a condition that never
            // holds, so that any later quit would show up.
            Assert.True(Paced(() => File.Exists(viewInfo), 20f));
            Paced(() => false, 1f);
            Assert.False(Application.HostQuitRequested);

            Assert.Contains("m_SnapshotBtn [button]", _runner.Screen());
            // The second click, a frame later, is ignored (the real time between them gives a
            // second shot a folder of its own).
            _runner.Input("click tool_bar_view/m_SnapshotBtn");
            Thread.Sleep(150);
            _runner.Input("click tool_bar_view/m_SnapshotBtn");
            Paced(() => false, 0.5f);
            // One shot comes from the single viewpoint and one from the first click, giving 2 PNGs
            // and 2 viewDatas entries.
            Assert.Equal(2, Directory.GetFiles(Path.Combine(output, "snapshots"), "*.png", SearchOption.AllDirectories).Length);
            Assert.Equal(2, ((JArray)JObject.Parse(File.ReadAllText(viewInfo))["viewDatas"]).Count);
        }

        [Fact]
        public void OutputBeforeTypeCaptureIsIgnoredAndTheScenesViewInfoIsTaken()
        {
            string dir = _runner.NewFolder("scene");
            string scene = TestScene.Make(dir);
            File.WriteAllText(Path.Combine(dir, "view_info.json"), Views(1f));
            string output = Path.Combine(_runner.NewFolder("out"), "ignored");

            // The output key comes before the second type key and is dropped, so results go beside
            // the scene in dir.
            _runner.Start("type=studio|output=" + output + "|type=capture", scene);
            Assert.True(Paced(() => Application.HostQuitRequested, 20f));

            Assert.False(Directory.Exists(output));
            string png = Assert.Single(Directory.GetFiles(Path.Combine(dir, "snapshots"), "*.png", SearchOption.AllDirectories));
            var view = Assert.Single((JArray)JObject.Parse(File.ReadAllText(Path.Combine(dir, "view_info.json")))["viewDatas"]);
            Assert.Equal(Path.GetFileName(png), (string)view["captureImg"]);
        }

        /// <summary>Viewpoints 3 m south of the centre at eye height, looking north, at these x.</summary>
        private static string Views(params float[] xs)
        {
            // Rotation has x and w both equal to √½, which is a quarter turn about x.
            var views = xs.Select(x => new JObject
            {
                ["Position"] = new JObject { ["x"] = x, ["y"] = -3, ["z"] = 1.6 },
                ["Rotation"] = new JObject { ["x"] = 0.70710678, ["y"] = 0, ["z"] = 0, ["w"] = 0.70710678 },
                ["fov_v"] = 60, ["aspect"] = 1.7777778, ["captureImg"] = ""
            });
            return new JObject { ["viewDatas"] = new JArray(views) }.ToString();
        }

        /// <summary>
        /// Frames paced nearer to real time, as in the player: a shot's folder is named after the
        /// real time in tenths of a second.
        /// </summary>
        private static bool Paced(Func<bool> condition, float maxSeconds)
        {
            // Ticks one frame, then sleeps 5 ms, until the condition holds, Time.time passes the
            // deadline or the host requests quit. A quit ends the wait early.
            for (float end = Time.time + maxSeconds; !condition() && Time.time < end && !Application.HostQuitRequested; Thread.Sleep(5)) Host.Tick();
            // The condition is read again after the loop. For Paced(() => false, …) the result is
            // ignored and only the elapsed frames matter.
            return condition();
        }
    }
}
