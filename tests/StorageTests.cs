/*
 * These tests check what the tool writes to the local SQL database: added lists, the picked list
 * kept across reloads, session saves with one detail row per lead, and the timer that copies
 * results into organization and individual tables. Count and direct DataContext queries read the
 * stored rows, while WithResults and AnswerAddList prepare the grid and the add-list dialog. Saves
 * finish asynchronously, so the tests poll row counts instead of asserting right after the call.
 */
using Obsalin;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class StorageTests
    {
        /// <summary>
        /// Count puts the table text straight into the SQL, so a parenthesised subquery works too;
        /// the tests use that to count distinct keys.
        /// </summary>
        static int Count(string table)
        {
            using var db = new DataContext("localDB");
            return db.ExecuteScalar<int>($"select count(*) from {table}");
        }

        /// <summary>
        /// Adds two leads with phones and URLs to the results grid and returns it so a test can
        /// edit its table later.
        /// </summary>
        static async Task<AxScrape> WithResults(FrmBusinesslistCoKe tool)
        {
            var result = tool.Get<AxScrape>("Result");
            result.AddData(new Lead { Name = "Nairobi Fresh Farms", Phone = "202223344", Url = "https://www.businesslist.co.ke/company/1001/nairobi-fresh-farms" });
            result.AddData(new Lead { Name = "Kisumu Builders", Phone = "572021188", Url = "https://www.businesslist.co.ke/company/1003/kisumu-builders" });
            return result;
        }

        /// <summary>
        /// An empty name presses Cancel instead of OK, so the empty case is exercised by
        /// cancelling.
        /// </summary>
        static void AnswerAddList(string name) => Ui.Answer(dialog =>
        {
            dialog.Find<TextBox>("ListName").Text = name;
            dialog.Find<Button>(name == "" ? "BtnCancel" : "BtnOk").PerformClick();
        });

        [Fact]
        public void Adding_a_list_stores_it_and_selects_it_for_the_session_and_an_empty_name_stores_none() => Ui.Run(async () =>
        {
            var tool = await Ui.StartTool();
            var tree = tool.Get<TreeView>("SaveToList");

            AnswerAddList("Nairobi hotels");
            tool.Get<Button>("BtnAddList").PerformClick();
            // The new list must be stored under the demo account with type Data and this tool's
            // name, and its Id becomes session.DataList.
            await Ui.Until(() => tree.SelectedNode?.Text == "Nairobi hotels", "the new list selected");

            using (var db = new DataContext("localDB"))
            {
                var list = db.Fetch<AppList>("select * from AppList").Single();
                Assert.Equal(("demo", "Nairobi hotels", "Data", "FrmBusinesslistCoKe"), (list.Account, list.Description, list.Type, list.Tool));
                Assert.Equal(list.Id, tool.Get<AppSession>("Session").DataList);
            }

            AnswerAddList("");
            tool.Get<Button>("BtnAddList").PerformClick();
            // After a cancel there is nothing to wait for, so a fixed one-second pause gives any
            // stray insert time to appear before counting.
            await Task.Delay(1000);
            Assert.Equal(1, Count("AppList"));
            Assert.Equal(new[] { "Nairobi hotels" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
        });

        [Fact]
        public void The_picked_list_survives_a_refresh_and_an_other_options_OK() => Ui.Run(async () =>
        {
            // Zeta is inserted before Alpha, yet the first node is Alpha, so the tree does not
            // follow insertion order.
            using (var db = new DataContext("localDB"))
                foreach (var name in new[] { "Zeta", "Alpha" })
                    await db.InsertAsync(new AppList { Account = "demo", Description = name, Tool = "FrmBusinesslistCoKe", Type = "Data" });
            var tool = await Ui.StartTool();
            var tree = tool.Get<TreeView>("SaveToList");
            var session = tool.Get<AppSession>("Session");
            // Selecting a node sets session.DataList; the node's Name is that id as a string.
            tree.SelectedNode = tree.Nodes[0];
            var picked = session.DataList;
            Assert.Equal("Alpha", tree.SelectedNode.Text);

            // AssertKept waits for the tree to reload both lists and then pauses briefly so a late
            // reselect can settle, before checking that the session and the selected node still
            // point at the picked list.
            async Task AssertKept()
            {
                await Ui.Until(() => tree.Nodes.Count == 2, "the reloaded lists");
                await Task.Delay(500);
                Assert.Equal((picked, picked.ToString()), (session.DataList, tree.SelectedNode?.Name));
            }

            tool.Get<Button>("BtnRefreshList").PerformClick();
            await AssertKept();
            Ui.Answer(dialog => dialog.Find<Button>("BtnOk").PerformClick());
            tool.Get<Button>("BtnOtherOptions").PerformClick();
            await AssertKept();
        });

        [Fact]
        public void Saving_the_session_stores_its_run_and_a_detail_row_per_lead_and_saving_again_updates_it() => Ui.Run(async () =>
        {
            var tool = await Ui.StartTool();
            await WithResults(tool);

            // The first save creates one session, one history row and a detail row per lead; the
            // second adds only a history row, so the session and detail rows are updated rather
            // than duplicated.
            tool.SaveSession();
            await Ui.Until(() => Count("AppSessionHistory") == 1, "the first save");
            Assert.Equal((1, 2), (Count("AppSession"), Count("AppSessionDetail")));

            tool.SaveSession();
            await Ui.Until(() => Count("AppSessionHistory") == 2, "the second save");
            Assert.Equal((1, 2), (Count("AppSession"), Count("AppSessionDetail")));
            using var db = new DataContext("localDB");
            Assert.Equal(new[] { "Nairobi Fresh Farms", "Kisumu Builders" }, db.Fetch<string>("select ProfileName from AppSessionDetail order by Idx"));
            Assert.Equal("- Page 1 - 2", db.ExecuteScalar<string>("select Name from AppSession"));
        });

        [Fact]
        public void The_save_timer_stores_each_lead_with_an_organization_or_individual_row_under_a_key_of_its_own() => Ui.Run(async () =>
        {
            var tool = await Ui.StartTool();
            var result = await WithResults(tool);
            // List id 7 is set directly; it must appear in every organization row and in the
            // selection row.
            tool.Get<AppSession>("Session").DataList = 7;
            var timer = tool.Get<System.Timers.Timer>("timerSaveToDb");
            using var db = new DataContext("localDB");
            string[] Rows(string sql) => db.Fetch<string>(sql).ToArray();

            // The timer runs only for the wait and is then turned off so the checks see a stable
            // table; the two leads give two organization rows with distinct _idx keys.
            timer.Enabled = true;
            await Ui.Until(() => Count("Organizations") == 2, "the organizations", 10);
            timer.Enabled = false;

            var lead = db.Fetch<BusinesslistCoKe>("select * from BusinesslistCoKe").First();
            Assert.Equal(("Nairobi Fresh Farms", "202223344", "BusinesslistCoKe"), (lead.ProfileName, lead.CompanyPhone, lead.Type));
            // The IndividualSelect row links list 7 and this tool to the first stored lead's _idx.
            Assert.Equal(lead._idx, db.ExecuteScalar<int>("select IndividualId from IndividualSelect where ListId = 7 and TblName = 'FrmBusinesslistCoKe'"));
            Assert.Equal(new[] { "202223344 demo 7 FrmBusinesslistCoKe", "572021188 demo 7 FrmBusinesslistCoKe" },
                Rows("select Phone || ' ' || CreatedBy || ' ' || ListId || ' ' || Tool from Organizations order by _idx"));
            Assert.Equal(2, Count("(select distinct _idx from Organizations)"));

            var table = (DataTable)result.TableResult.DataSource;
            // Filling Contact Person makes the next timer pass add one individual per lead, while
            // the organization count stays at 2.
            table.Rows[0]["Contact Person"] = "Jane Otieno";
            table.Rows[1]["Contact Person"] = "John Kamau";
            timer.Enabled = true;
            await Ui.Until(() => Count("Individuals") == 2, "the individuals", 10);
            timer.Enabled = false;

            Assert.Equal(new[] { "Jane Otieno 202223344 demo FrmBusinesslistCoKe", "John Kamau 572021188 demo FrmBusinesslistCoKe" },
                Rows("select FirstName || ' ' || Phone || ' ' || CreatedBy || ' ' || Tool from Individuals order by _idx"));
            Assert.Equal(2, Count("(select distinct _idx from Individuals)"));
            Assert.Equal(2, Count("Organizations"));
        });
    }
}
