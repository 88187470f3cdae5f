using Obsalin;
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
    }
}
