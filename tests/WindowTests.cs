/*
 * Checks the host window as driven through the title bar, the hand-off of quit to a listener, the
 * splash sequence, and debug mode. Every test feeds text input to its own ProgramRunner and reads
 * the screen dump, HostWindow and Application.HostQuitRequested. Dispose tears the runner down.
 */
using System;
using System.IO;
using System.Threading;
using DordaTra.LCC.App;
using DordaTra.LCC.UI;
using DordaTra.LCC.UI.Controller;
using DordaTra.LCC.UI.View;
using Dordatra.Log;
using UnityEngine;
using Xunit;

namespace LCC.Tests
{
    public class WindowTests : IDisposable
    {
        private readonly ProgramRunner _runner = new ProgramRunner();

        public void Dispose() => _runner.Dispose();

        [Fact]
        public void TitleBarMaximizesRestoresDragsMinimizesAndQuits()
        {
            _runner.Start("type=studio");
            _runner.Input("mouse 1280 1420", "click title_bar_view/m_MaximizeBtn");
            Assert.Contains("window x=0 y=0 2560x1440 maximized", _runner.Screen());
            _runner.Input("click title_bar_view/m_MaximizeBtn");
            // Restoring puts the 1920x1080 window in the centre of the 2560x1440 screen:
            // (2560-1920)/2 = 320 and (1440-1080)/2 = 180. Matching the newline right after the
            // size, with \r removed, shows the maximized flag is gone.
            Assert.Contains("window x=320 y=180 1920x1080\n", _runner.Screen().Replace("\r", ""));

            // A drag on a maximized window first restores it under the cursor, then moves it.
            _runner.Input("click title_bar_view/m_MaximizeBtn", "drag title_bar_view/m_DragBar 1380 1400");
            Assert.Contains("window x=420 y=20 1920x1080\n", _runner.Screen().Replace("\r", ""));
            _runner.Input("click title_bar_view/m_MinimizeBtn");
            Assert.True(HostWindow.Minimized);

            _runner.Input("click title_bar_view/m_ExitBtn");
            Assert.True(Application.HostQuitRequested);
        }

        [Fact]
        public void ExitWithAListenerHandsItTheQuit()
        {
            _runner.Start("type=studio");
            Action quit = null;
            // With a handler on OnQuitAppHandler, the exit button passes the quit action to it
            // instead of quitting.
            TitleBarController.Instance.OnQuitAppHandler += q => quit = q;
            _runner.Input("click title_bar_view/m_ExitBtn");
            Assert.False(Application.HostQuitRequested);
            // Calling the handed-over action performs the quit.
            quit();
            Assert.True(Application.HostQuitRequested);
        }

        [Fact]
        public void SplashPlaysItsVideoThenTheMainSceneStarts()
        {
            // The leading true puts the splash in front of the main scene for this start.
            _runner.Start(true, "type=studio");
            Assert.Contains("view Splash\n  m_RawImg [image 1920x1080]", _runner.Screen().Replace("\r", ""));

            // The splash shows for 1 s of real time.
            Assert.True(_runner.RunUntil(() => { Thread.Sleep(5); return UIMgr.Instance?.GetView<TitleBarView>() != null; }, 10f));
            Assert.DoesNotContain("view Splash", _runner.Screen());
            Assert.NotNull(UIMgr.Instance.GetView<StartupView>());
            // Without debug mode the log goes only to its file.
            Assert.False(OutLogger.instance.logScreen);
            Assert.Single(Directory.GetFiles(Path.Combine(_runner.DataPath, "Logs")));
        }

        [Fact]
        public void DebugModeShowsTheScreenLogAndTheFpsMonitor()
        {
            Directory.CreateDirectory(_runner.DataPath);
            // config.ini holds JSON. It is written before Start so debug mode is on from the
            // beginning.
            File.WriteAllText(Path.Combine(_runner.DataPath, "config.ini"), "{\"debug\": true}");
            _runner.Start("type=studio");
            _runner.Run(1.5f);

            Assert.True(AppMgr.Instance.IsDebug);
            string screen = _runner.Screen();
            Assert.Contains("view fpsMonitor\n  m_FpsTmp \"FPS: 60\"", screen.Replace("\r", ""));
            // With debug on, log lines also appear on screen, tagged [Log].
            Assert.Contains("[Log] RemoveUpgradeDir", screen);
            string log = Assert.Single(Directory.GetFiles(Path.Combine(_runner.DataPath, "Logs")));
            // The startup argument is written to the log file as well.
            Assert.Contains("studio arg:type=studio", File.ReadAllText(log));
        }
    }
}
