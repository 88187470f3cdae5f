/*
 * These tests drive the tool's modal dialogs from the UI thread. Each round queues an answer with
 * Ui.Answer, clicks the button that opens the dialog, and then waits in Answered until no modal
 * form is left. The first test checks that the category dialog writes its pick into the session
 * and the category box, leaves the other options alone, and that cancel changes nothing. The
 * second checks the settings dialog, including that a URL filter set there makes the rebuilt
 * browser refuse matching addresses while the site root and a list run still work.
 */
using Obsalin;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class DialogTests
    {
        /// <summary>
        /// Answered finishes once no open form is modal, so a test moves on only after the queued
        /// answer has closed the dialog; Until's default 30 seconds bounds the wait.
        /// </summary>
        static async Task Answered() => await Ui.Until(() => !Application.OpenForms.Cast<Form>().Any(f => f.Modal), "the dialog answered");

        [Fact]
        public void Other_options_OK_puts_the_chosen_category_in_the_session_and_on_the_process_tab_and_cancel_changes_nothing() => Ui.Run(async () =>
        {
            var tool = await Ui.StartTool();
            var session = tool.Get<AppSession>("Session");
            session.TargetLimit = 4;
            session.IsDebug = true;

            // The answer is queued before the click so its timer is already ticking when the
            // dialog appears.
            Ui.Answer(dialog =>
            {
                // The dialog must open with the first category selected; index 5 is then picked,
                // and the assertions below expect it to come back as Hotels.
                Assert.Equal("Agriculture", ((CatData)dialog.Find<ListBox>("Categories").SelectedItem).category);
                dialog.Find<ListBox>("Categories").SelectedIndex = 5;
                dialog.Find<Button>("BtnOk").PerformClick();
            });
            tool.Get<Button>("BtnOtherOptions").PerformClick();
            await Answered();

            Assert.Equal("Hotels", session.Category);
            Assert.Equal("Hotels", tool.Get<ComboBox>("Category").Text);
            // TargetLimit and IsDebug were set before the dialog and must still hold after OK, so
            // the write-back touches only the category.
            Assert.Equal("4", tool.Get<TextBox>("LimitResults").Text);
            Assert.True(tool.Get<CheckBox>("IsDebug").Checked);

            // The second round picks index 0 but cancels, so the category must stay Hotels.
            Ui.Answer(dialog =>
            {
                dialog.Find<ListBox>("Categories").SelectedIndex = 0;
                dialog.Find<Button>("BtnCancel").PerformClick();
            });
            tool.Get<Button>("BtnOtherOptions").PerformClick();
            await Answered();
            Assert.Equal("Hotels", session.Category);
        });

        [Fact]
        public void Settings_OK_changes_the_session_and_a_new_filter_makes_the_rebuilt_browser_refuse_its_URLs_and_run_and_cancel_changes_nothing() => Ui.Run(async () =>
        {
            var tool = await Ui.StartTool();
            var session = tool.Get<AppSession>("Session");
            const string company = "https://www.businesslist.co.ke/company/1001/nairobi-fresh-farms";

            // AnswerSettings edits the object shown in the property grid and then presses the
            // named button; both rounds set an interval of 7, so only the button decides whether
            // the edits land.
            void AnswerSettings(string button, string filter) => Ui.Answer(dialog =>
            {
                var settings = (AppSettings)dialog.Find<PropertyGrid>("Settings").SelectedObject;
                settings.FilterUrls = filter;
                settings.IntervalDetailMax = 7;
                dialog.Find<Button>(button).PerformClick();
            });

            AnswerSettings("BtnCancel", "*");
            tool.Get<ToolStripMenuItem>("MnSetting").PerformClick();
            await Answered();
            // After cancel the config still has an empty filter and an interval of 5, so edits
            // made in the grid don't reach session.Cfg without OK.
            Assert.Equal(("", 5), (session.Cfg.FilterUrls, session.Cfg.IntervalDetailMax));

            AnswerSettings("BtnOk", "https://www.businesslist.co.ke/company/*");
            tool.Get<ToolStripMenuItem>("MnSetting").PerformClick();
            await Answered();
            Assert.Equal(7, session.Cfg.IntervalDetailMax);

            var browser = tool.Get<AxBrowser>("Browser");
            // The browser is rebuilt after the settings change, so the test waits for it to have a
            // document again.
            await Ui.Until(() => browser.WebView.Document != null, "the rebuilt browser");
            // A company page matches the wildcard filter, so navigation returns false and the page
            // shows a blocked text; the site root does not match and loads.
            Assert.False(await browser.NavigateAndWaitAsync(company, 5000));
            Assert.Contains("blocked", browser.WebView.Document.Body.TextContent);
            Assert.True(await browser.NavigateAndWaitAsync("https://www.businesslist.co.ke/", 5000));

            // A limit of 2 must still cap a list pass under the new filter.
            tool.Get<TextBox>("LimitResults").Text = "2";
            await Ui.RunListPass(tool);
            Assert.Equal(2, session.Targets.Count);
        });
    }
}
