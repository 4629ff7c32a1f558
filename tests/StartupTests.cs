using System;
using System.IO;
using DordaTra.LCC.UI;
using DordaTra.LCC.UI.View;
using I2.Loc;
using Xunit;

namespace LCC.Tests
{
    public class StartupTests : IDisposable
    {
        private readonly ProgramRunner _runner = new ProgramRunner();
        private readonly string _systemSetting = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "systemsetting.ini");

        public void Dispose()
        {
            _runner.Dispose();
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
            File.SetCreationTime(oldLog, DateTime.Today.AddDays(-40));
            File.WriteAllText(recentLog, "recent");
            File.WriteAllText(_systemSetting, "[Setting]\nLanguage=Japanese\n");

            _runner.Start();
            _runner.Run(1f);

            Assert.NotNull(UIMgr.Instance.GetView<TitleBarView>());
            Assert.NotNull(UIMgr.Instance.GetView<StartupView>());
            Assert.Contains("view title_bar_view", _runner.Screen());
            Assert.Contains("view startup_view", _runner.Screen());
            Assert.False(File.Exists(oldLog));
            Assert.True(File.Exists(recentLog));
            Assert.Equal("Japanese", LocalizationManager.CurrentLanguage);
        }
    }
}
