/*
 * Checks that the save timer writes the whole session (targets, results, log lines and config) to
 * a JSON file. It then checks that a tool started after App.PathData moves to a new folder,
 * holding only a copy of that file, loads each part back.
 */
using Obsalin;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class ContinueTests
    {
        [Fact]
        public void The_session_timer_writes_the_session_that_the_next_start_loads() => Ui.Run(async () =>
        {
            var tool = await Ui.StartTool();
            var session = tool.Get<AppSession>("Session");
            session.Targets.Add(new LeadTarget { Id = 1, ExtId = "1003", Name = "Kisumu Builders", Url = "https://www.businesslist.co.ke/company/1003/kisumu-builders" });
            session.Cfg.IntervalDetailMax = 9;
            tool.Get<AxScrape>("Result").AddData(new Lead { Name = "Nairobi Fresh Farms" });
            tool.AddLog("before the restart", "(Test)");

            var timer = tool.Get<System.Timers.Timer>("timerSaveSetting");
            // With a 100 ms interval, the save happens during the wait below.
            timer.Interval = 100;
            timer.Enabled = true;
            var file = Path.Combine(App.PathSessions, "demo_FrmBusinesslistCoKe.json");
            // This waits for the log text and not just for the file, so a file written before the
            // data was added does not pass.
            await Ui.Until(() => File.Exists(file) && File.ReadAllText(file).Contains("before the restart"), "the saved session");
            timer.Enabled = false;
            tool.Close();

            // The new data folder keeps the restarted tool from reading the first tool's files;
            // only the copied session file carries state across.
            App.PathData = App.PathData.TrimEnd(Path.DirectorySeparatorChar) + "-restarted" + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(App.PathSessions);
            File.Copy(file, Path.Combine(App.PathSessions, Path.GetFileName(file)));
            var restarted = await Ui.StartTool();

            var loaded = restarted.Get<AppSession>("Session");
            // NotSame shows the session was rebuilt from the file, not handed over in memory.
            Assert.NotSame(session, loaded);
            Assert.Equal("Kisumu Builders", loaded.Targets.Single().Name);
            Assert.Equal("Nairobi Fresh Farms", loaded.Results.Single().Name);
            Assert.Contains(loaded.Logs, l => l.Message == "before the restart");
            Assert.Equal(9, loaded.Cfg.IntervalDetailMax);
        });
    }
}
