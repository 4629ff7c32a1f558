/*
 * Runs the program against a LocalUpdateServer to check the update flow: the version check
 * request, the offer shown in VersionView, the download into the data folder, and the updater
 * arguments written on reboot. A third test checks the status codes NetworkUtility reports.
 * StartWithServer sets the server URL in an environment variable before starting the program.
 * Dispose stops the server, clears that variable and deletes the args file, so later tests see no
 * server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DordaTra.LCC.Network;
using DordaTra.LCC.UI;
using DordaTra.LCC.UI.View;
using UnityEngine;
using UpdateServer;
using Xunit;

namespace LCC.Tests
{
    public class UpdateTests : IDisposable
    {
        private readonly ProgramRunner _runner = new ProgramRunner();
        private readonly LocalUpdateServer _server = new LocalUpdateServer();
        /// <summary>
        /// This file is written beside the test binaries, not in the data path, so Dispose deletes
        /// it itself.
        /// </summary>
        private readonly string _updaterArgs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LCCViewerUpdater.args");

        public void Dispose()
        {
            _server.Stop();
            _runner.Dispose();
            Environment.SetEnvironmentVariable(NetConfig.SERVER_VARIABLE, null);
            File.Delete(_updaterArgs);
        }

        /// <summary>Starts the update server offering that version of a zip, and the program pointed at it.</summary>
        private byte[] StartWithServer(string version)
        {
            string zip = Path.Combine(_runner.NewFolder("server"), "LCCViewer-" + version + ".zip");
            var bytes = new byte[300_000];
            // A fixed seed gives the same 300,000 bytes on every run. The returned copy lets the
            // test compare the download byte for byte.
            new System.Random(7).NextBytes(bytes);
            File.WriteAllBytes(zip, bytes);
            _server.Start(0, version, zip, "Faster loading");
            // This is set before the program starts and cleared again in Dispose.
            Environment.SetEnvironmentVariable(NetConfig.SERVER_VARIABLE, _server.Url);
            _runner.Start();
            return bytes;
        }

        [Fact]
        public void NewerVersionIsOfferedDownloadedAndTheRebootStartsTheUpdater()
        {
            byte[] zip = StartWithServer("9.1.0");
            Assert.True(_runner.RunUntil(() => UIMgr.Instance.GetView<VersionView>() != null));
            _runner.Run(0.1f);
            Assert.Equal("/api/app/version/check", _server.LastCheckPath);
            Assert.Equal("{\"app\":\"LCC_VIEWER\",\"platform\":\"WINDOWS\"}", _server.LastCheckBody);
            string screen = _runner.Screen();
            Assert.Contains("\"Current version: " + Application.version + "\"", screen);
            Assert.Contains("\"New version: 9.1.0\"", screen);
            Assert.Contains("\"Faster loading\"", screen);
            // The offer shows the upgrade panel only: no reboot before the download.
            Assert.DoesNotContain("m_RebootBtn", screen);

            _runner.Input("click version_view/m_UpgradeBtn");
            Assert.True(_runner.RunUntil(() => _runner.Screen().Contains("Version 9.1.0 has been downloaded")));
            Assert.DoesNotContain("m_UpgradeBtn", _runner.Screen());
            string downloaded = Path.Combine(_runner.DataPath, "Upgrade", "LCCViewer-9.1.0.zip");
            Assert.Equal(zip, File.ReadAllBytes(downloaded));
            // No temp- copy may remain once the download reports done.
            Assert.False(File.Exists(Path.Combine(_runner.DataPath, "Upgrade", "temp-LCCViewer-9.1.0.zip")));

            _runner.Run(0.1f);
            _runner.Input("click version_view/m_RebootBtn");
            Assert.True(Application.HostQuitRequested);
            // The file may appear after the click returns, so the test spins for up to 5000 ms
            // until it ends with its closing newline.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(_updaterArgs) && File.ReadAllText(_updaterArgs).EndsWith("\n"), 5000));
            // The arguments are pipe-separated key=value pairs on one line, ending in a newline.
            Assert.Equal("type=lccviewer|version=9.1.0|dir=" + _runner.DataPath + "|zip=" + downloaded + "\n", File.ReadAllText(_updaterArgs));
        }

        [Fact]
        public void AnOlderVersionOpensNothing()
        {
            StartWithServer("0.9.0");
            // The test waits for the check itself, then one more second to show that no view opens
            // afterwards.
            Assert.True(_runner.RunUntil(() => _server.CheckCount == 1));
            _runner.Run(1f);
            Assert.Null(UIMgr.Instance.GetView<VersionView>());
        }

        [Fact]
        public void NetworkUtilityPassesAnErrorStatusOnReportsNoResponseAs500AndAnEmptySuccessAsItsStatus()
        {
            _runner.StartEngine();
            string zip = Path.Combine(_runner.NewFolder("server"), "a.zip");
            File.WriteAllBytes(zip, new byte[0]);
            _server.Start(0, "1.0.0", zip);
            var codes = new List<int>();
            // The server does not serve this path, and its 404 is passed on as the code.
            NetworkUtility.CreateGetHTTPRequest<VersionData>(r => codes.Add(r.code), _server.Url + "missing",
                new Dictionary<string, string> { { "a", "1" } }).Send();
            Assert.True(_runner.RunUntil(() => codes.Count == 1));
            // The empty zip: a 200 with an empty body.
            NetworkUtility.CreateGetHTTPRequest<VersionData>(r => codes.Add(r.code), _server.DownloadUrl).Send();
            Assert.True(_runner.RunUntil(() => codes.Count == 2, 5f));
            // With the server stopped, the post gets no response, which is reported as 500.
            _server.Stop();
            NetworkUtility.CreatePostHTTPRequest<VersionData>(r => codes.Add(r.code), _server.Url + "check",
                new Dictionary<string, string>()).Send();
            Assert.True(_runner.RunUntil(() => codes.Count == 3));
            // The codes come in send order because each RunUntil waits for one reply before the
            // next request goes out.
            Assert.Equal(new[] { 404, 200, 500 }, codes);
        }
    }
}
