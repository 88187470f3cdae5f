/*
 * These tests check what the tool shows at start and how it reacts to saved state. A list row
 * stored before start must appear in the save-to tree. A session JSON in the sessions folder must
 * reach the controls, the session and the browser config. An account owning no lists must not see
 * the list buttons, and the host's ReCount and Stop must update the title and dispose the browser.
 * Each test relies on Ui.Run's fresh data folder, so rows and files from other tests don't carry
 * over.
 */
using Newtonsoft.Json;
using Obsalin;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_shows_the_data_list_categories_and_the_save_to_lists() => Ui.Run(async () =>
        {
            // The row is stored before the tool is built so the tool's start-up load can pick it
            // up; the tree lists it by Description.
            using (var db = new DataContext("localDB"))
                await db.InsertAsync(new AppList { Account = "demo", Code = "Hotels", Description = "Hotels Nairobi", Tool = "FrmBusinesslistCoKe", Type = "Data" });

            var tool = await Ui.StartTool();

            var category = tool.Get<ComboBox>("Category");
            Assert.Equal(8, category.Items.Count);
            Assert.Equal("Agriculture", category.Text);
            Assert.Equal(new[] { "Hotels Nairobi" }, tool.Get<TreeView>("SaveToList").Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.True(tool.Get<Button>("BtnAddList").Visible);
            Assert.Equal(new[] { "Process", "Results", "Logs" }, tool.Get<TabControl>("Tab1").TabPages.Cast<TabPage>().Select(p => p.Text));
        });

        [Fact]
        public void A_start_shows_the_saved_sessions_options_and_a_run_takes_its_limit() => Ui.Run(async () =>
        {
            // The file is named after the demo account and the tool, and holds a category, a limit
            // of 2 and debug on.
            var saved = new AppSession("FrmBusinesslistCoKe", "FrmBusinesslistCoKe", new AppSettings()) { Category = "Hotels", TargetLimit = 2, IsDebug = true };
            Directory.CreateDirectory(App.PathSessions);
            File.WriteAllText(Path.Combine(App.PathSessions, "demo_FrmBusinesslistCoKe.json"), JsonConvert.SerializeObject(saved));

            var tool = await Ui.StartTool();
            var session = tool.Get<AppSession>("Session");
            Assert.Equal(("Hotels", "2", true), (tool.Get<ComboBox>("Category").Text, tool.Get<TextBox>("LimitResults").Text, tool.Get<CheckBox>("IsDebug").Checked));
            // The limit shows as the text "2" in the box and as the number 2 in the session, and
            // the debug flag reaches the browser config.
            Assert.Equal(("Hotels", 2, true), (session.Category, session.TargetLimit, tool.Get<AxBrowser>("Browser").Cfg.IsDebug));
            await Ui.RunListPass(tool);
            Assert.Equal(2, session.Targets.Count);
        });

        [Fact]
        public void The_list_owner_buttons_are_hidden_for_an_account_that_owns_no_lists() => Ui.Run(async () =>
        {
            // The form is built directly rather than through Program.CreateTool so it runs as a
            // guest with role User; its ready wait checks only the start button.
            var tool = new FrmBusinesslistCoKe(new Account { Code = "guest", Id = 2, Role = "User" }, new FrmMenu());
            tool.Show();
            await Ui.Until(() => tool.Get<Button>("BtnProses").Enabled, "the tool to be ready");

            Assert.False(tool.Get<Button>("BtnAddList").Visible);
            Assert.False(tool.Get<Button>("BtnRefreshList").Visible);
        });

        [Fact]
        public void The_host_counts_results_in_the_title_and_stops_the_tool() => Ui.Run(async () =>
        {
            var tool = await Ui.StartTool();
            var view = tool.Get<AxBrowser>("Browser").WebView;

            ((dynamic)tool.FrmMenu).ReCount(tool.Account, "3");
            tool.Stop();

            Assert.Equal("Business list - demo (3)", tool.Text);
            Assert.False(tool.Get<AppSession>("Session").IsProcessing);
            // Stop must dispose the web view and empty the panel that held it.
            Assert.True(view.IsDisposed);
            Assert.Empty(tool.Get<SplitContainer>("MainContainer").Panel1.Controls);
        });
    }
}
