/*
 * These tests run the tool against the site in its embedded browser and watch the log, the session
 * and the controls. They cover a start that collects category links and ends at the detail pass, a
 * continue over saved targets whose page can't be reached, and XPath lookups on a profile page
 * through the DevTools driver. They also cover picking a category, clearing the cache, options
 * reaching the session and the browser config, and opening a result's link with a double-click.
 * Work ends asynchronously, so most checks poll with Ui.Until on log messages or control state.
 */
using Obsalin;
using Sunny.UI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using WebView2.DevTools.Dom;
using Obsalin.Shared.MyExtensions;
using Xunit;

namespace Tests
{
    public class RunTests
    {
        /// <summary>
        /// The site root; target ids and log lines are built or stripped against it.
        /// </summary>
        const string Site = "https://www.businesslist.co.ke/";

        [Fact]
        public void Start_collects_the_category_links_then_the_detail_pass_ends_the_run_at_its_script_error_and_Stop_ends_a_run() => Ui.Run(async () =>
        {
            var tool = await Ui.StartTool();
            // A limit of 3 means the list pass keeps three targets, which are checked below by
            // path.
            tool.Get<TextBox>("LimitResults").Text = "3";
            var start = tool.Get<Button>("BtnProses");
            start.PerformClick();

            // The run counts as ended when a log line beginning "6 > " appears; the test takes
            // that line as the detail pass's script error, after which processing is off and the
            // save timer is disabled.
            await Ui.Until(() => Ui.Logged(tool, m => m.StartsWith("6 > ")), "the detail pass's script error");
            var session = tool.Get<AppSession>("Session");
            // ExtId holds the full company URL, so stripping the site and "company/" leaves the id
            // and slug to compare.
            Assert.Equal(new[] { "1001/nairobi-fresh-farms", "1002/mombasa-auto-parts", "1003/kisumu-builders" },
                session.Targets.Select(t => t.ExtId.Replace(Site + "company/", "")));
            Assert.Equal("Nairobi Fresh Farms", session.Targets[0].Name);
            Assert.False(session.IsProcessing);
            Assert.False(tool.Get<System.Timers.Timer>("timerSaveToDb").Enabled);

            // Start toggles: the first click sets IsProcessing, and the second stops at once,
            // restores the button text, re-enables the category box and logs the stop.
            start.PerformClick();
            Assert.True(session.IsProcessing);
            start.PerformClick();
            Assert.False(session.IsProcessing);
            Assert.Equal("Start", start.Text);
            Assert.True(tool.Get<ComboBox>("Category").Enabled);
            Assert.True(Ui.Logged(tool, m => m == "Stopped by user"));
        });

        [Fact]
        public void Continue_runs_the_detail_pass_over_the_saved_targets_and_a_missing_page_takes_the_cannot_be_reached_branch() => Ui.Run(async () =>
        {
            var tool = await Ui.StartTool();
            var session = tool.Get<AppSession>("Session");
            // Setting both min and max to 1 fixes the pause before the detail page, so the waiting
            // indicator shows and hides within the 5-second waits below.
            session.Cfg.IntervalDetailMin = session.Cfg.IntervalDetailMax = 1;
            session.Targets.Add(new LeadTarget { Id = 1, ExtId = "1004", Name = "Nakuru Dental Clinic", Url = Site + "company/1004/nakuru-dental-clinic" });
            // The modal dialog the run opens at its end is closed as soon as it shows; the last
            // wait checks that it has gone.
            Ui.Answer(dialog => dialog.Close());

            // The continue handler is invoked by reflection with a null sender.
            tool.Call("BtnContinue_Click", null, EventArgs.Empty);
            var waiting = tool.Get<Control>("Waiting");
            await Ui.Until(() => waiting.Visible, "the waiting indicator during the pause", 5);
            await Ui.Until(() => !waiting.Visible, "the waiting indicator hidden after the pause", 5);

            await Ui.Until(() => Ui.Logged(tool, m => m == "Business list completed!"), "the end of the detail pass");
            // The saved target's page is missing, so the log must carry the "5 > " line with its
            // URL and "Detail data not found"; the target is then removed and the pass logs
            // completion.
            Assert.True(Ui.Logged(tool, m => m == $"5 > {Site}company/1004/nakuru-dental-clinic > Detail data not found"));
            Assert.Empty(session.Targets);
            Assert.False(session.IsProcessing);
            Assert.False(tool.Get<Button>("BtnContinue").Visible);
            await Ui.Until(() => !Application.OpenForms.Cast<Form>().Any(f => f.Modal), "the success dialog answered");
        });

        [Fact]
        public void The_XPath_lookups_of_the_detail_pass_find_their_parts_and_an_invalid_expression_gives_null() => Ui.Run(async () =>
        {
            var tool = await Ui.StartTool();
            Assert.True(await tool.Get<AxBrowser>("Browser").NavigateAndWaitAsync(Site + "company/1001/nairobi-fresh-farms", 5000));
            var driver = tool.Get<WebView2DevToolsContext>("Driver");

            // Text finds the first match through FindElementSafe and runs a JavaScript function on
            // it, innerText by default; a missing element or an invalid expression yields null,
            // which the last two asserts rely on.
            async Task<string> Text(string xpath, string script = "el => el.innerText")
            {
                var element = await driver.FindElementSafe(xpath, true);
                return element == null ? null : (await element.EvaluateFunctionAsync<string>(script, element)).Trim();
            }

            Assert.Equal("Nairobi Fresh Farms - Nairobi, Kenya", await Text("//title"));
            Assert.Equal("Nairobi Central", await Text("//ul[starts-with(@class,'breadcrumbs')]/li[6]//a"));
            Assert.Equal("Moi Avenue 12, Nairobi, Kenya",
                await Text("//h1//span[@itemprop='name']", "el => el.parentElement.parentElement.querySelector('address,.js-address').innerText"));
            Assert.Equal("www.nairobifreshfarms.co.ke", await Text("//td[.='Website']/following-sibling::td"));
            // The text() step selects the link's text node, which holds the review count.
            Assert.Equal("4 reviews", await Text("//div[@class='rating rating--large rating--clickable']//a/text()"));
            // The script reads the attribute rather than the element's text.
            Assert.Equal("36.8219", await Text("//div[@data-map-lng]", "el => el.getAttribute('data-map-lng')"));
            // A loaded profile page has no cannot-be-reached text, so this lookup gives null.
            Assert.Null(await Text("//div[contains(.,'This site can’t be reached')]"));
            Assert.Null(await Text("//div[starts-with(@class,"));
        });

        [Fact]
        public void Picking_a_category_takes_it_into_the_session_and_opens_its_page() => Ui.Run(async () =>
        {
            var tool = await Ui.StartTool();
            var category = tool.Get<UIComboBox>("Category");
            var view = tool.Get<AxBrowser>("Browser").WebView;

            // Setting SelectedIndex alone must update the session and navigate; index 2 is
            // Construction.
            category.SelectedIndex = 2;

            Assert.Equal("Construction", tool.Get<AppSession>("Session").Category);
            // The category page's address must equal the site root plus an encoded path; the page
            // shows the cannot-be-reached text, and the category list then reloads to 8 entries
            // with the choice kept.
            await Ui.Until(() => view.Source.AbsoluteUri == Site + "%E1%92%A6", "the category page");
            Assert.Contains("This site can’t be reached", view.Document.Body.TextContent);
            await Ui.Until(() => category.Items.Count == 8, "the reloaded categories");
            Assert.Equal("Construction", category.Text);
        });

        [Fact]
        public void Clear_cache_clears_the_page_storage_and_the_results_grid_after_confirmation() => Ui.Run(async () =>
        {
            var tool = await Ui.StartTool();
            var core = tool.Get<AxBrowser>("Browser").WebView.CoreWebView2;
            // Both storage areas are seeded so that clearing can be checked; the Yes button is
            // matched with its mnemonic ampersand removed.
            await core.ExecuteScriptAsync("localStorage.setItem('seen', '1'); sessionStorage.setItem('page', '2');");
            var result = tool.Get<AxScrape>("Result");
            result.AddData(new Lead { Name = "Nairobi Fresh Farms" });
            Ui.Answer(dialog => dialog.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == "Yes").PerformClick());

            tool.Get<ToolStripMenuItem>("MnClearCache").PerformClick();
            // Clearing sets the grid's DataSource to null, and the grid then shows 10 empty rows.
            await Ui.Until(() => result.TableResult.DataSource == null, "the grid reset");

            // ExecuteScriptAsync returns the result as JSON, so a removed item reads as the string
            // "null".
            Assert.Equal("null", await core.ExecuteScriptAsync("localStorage.getItem('seen')"));
            Assert.Equal("null", await core.ExecuteScriptAsync("sessionStorage.getItem('page')"));
            Assert.Equal(10, result.TableResult.Rows.Count);
            Assert.True(result.TableResult.Rows.Cast<DataGridViewRow>().All(r => r.Cells.Cast<DataGridViewCell>().All(c => c.Value == null)));
        });

        [Fact]
        public void The_options_reach_the_session_and_the_browser() => Ui.Run(async () =>
        {
            var tool = await Ui.StartTool();
            var session = tool.Get<AppSession>("Session");
            var browser = tool.Get<AxBrowser>("Browser");
            var limit = tool.Get<TextBox>("LimitResults");

            limit.Text = "25";
            // "2x" is not a number, so TargetLimit keeps the 25 from the previous entry.
            limit.Text = "2x";
            tool.Get<CheckBox>("IsDebug").Checked = true;
            tool.Get<CheckBox>("IsLoadImages").Checked = true;

            Assert.Equal(25, session.TargetLimit);
            // Each checkbox must update both the session and the browser's config.
            Assert.True(session.IsDebug && browser.Cfg.IsDebug);
            Assert.True(session.IsLoadImage && browser.Cfg.IsAllowImages);
        });

        [Fact]
        public void Double_clicking_a_result_opens_its_profile_link_in_the_browser() => Ui.Run(async () =>
        {
            var tool = await Ui.StartTool();
            var result = tool.Get<AxScrape>("Result");
            result.AddData(new Lead { Name = "Kisumu Builders", Url = Site + "company/1003/kisumu-builders" });

            // OnCellDoubleClick is invoked by reflection for column 0, row 0, the only row;
            // success is judged by the page title the browser reaches.
            result.TableResult.Call("OnCellDoubleClick", new DataGridViewCellEventArgs(0, 0));

            var view = tool.Get<AxBrowser>("Browser").WebView;
            await Ui.Until(() => view.Document.Title == "Kisumu Builders - Kisumu, Kenya", "the profile page");
        });
    }
}
