/*
 * Two dialogs that edit a tool's stored session. The category dialog loads every site's categories
 * from the tool's JSON data list when it is built. It then shows a list passed to it and writes
 * the selected category into the session shared through FrmWithCallBack, either from its Save
 * setting button or when OK closes it. The settings dialog works on a JSON copy of the session's
 * AppSettings, so only OK replaces them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Obsalin
{
    /// <summary>Other options: the category of the tool session, picked from the category data list.</summary>
    public class FrmBusinesslistCoKeO : FrmWithCallBack
    {
        public Account Account;
        public int ToolId;
        public string ToolCode;
        public string ToolName;
        public List<CatData> ds;
        public readonly Button BtnSaveSetting = new Button { Name = nameof(BtnSaveSetting), Text = "Save setting", Dock = DockStyle.Bottom };
        private readonly ListBox _categories = new ListBox { Name = "Categories", Dock = DockStyle.Fill, DisplayMember = nameof(CatData.category) };

        public FrmBusinesslistCoKeO()
        {
            Text = "Other options";
            ClientSize = new Size(320, 360);
            var path = $@"Content\DataLists\Scrape\{nameof(FrmBusinesslistCoKe)}.json".GetFullPathOf();
            // Each site in the file carries its own categories; SelectMany flattens them into one
            // list in file order.
            ds = JsonConvert.DeserializeObject<List<JsSite>>(File.ReadAllText(path)).SelectMany(s => s.CatData).ToList();
            Controls.AddRange(new Control[] { _categories, BtnSaveSetting });
            BtnSaveSetting.Click += async (s, e) => await SaveCategory();
        }

        /// <summary>Shows the dialog; OK stores the chosen category in the tool session.</summary>
        public new DialogResult ShowDialog()
        {
            var result = ShowDialogWithButtons(this, null);
            if (result == DialogResult.OK)
                SaveCategory();
            return result;
        }

        /// <summary>Lists the categories and picks the one whose name or number is selected.</summary>
        public void ShowCategories(List<CatData> categories, string selected)
        {
            _categories.Items.Clear();
            _categories.Items.AddRange(categories.ToArray());
            // Matches either the number or the name; when nothing matches, the list shows no
            // selection.
            _categories.SelectedItem = categories.FirstOrDefault(c => c.numCategory == selected || c.category == selected);
        }

        private async Task SaveCategory()
        {
            var session = await GetAppSession(Account.Code, ToolCode);
            // With no selection, the session keeps its earlier category.
            session.Category = (_categories.SelectedItem as CatData)?.category ?? session.Category;
            await SaveAppSession(session);
        }
    }

    /// <summary>Settings: the tool session's AppSettings, edited on a copy that OK writes back.</summary>
    public class FrmBusinesslistCoKeSetting : Form
    {
        private readonly AppSession _session;
        private readonly PropertyGrid _grid = new PropertyGrid { Name = "Settings", Dock = DockStyle.Fill };

        public FrmBusinesslistCoKeSetting(AppSession session)
        {
            _session = session;
            Text = "Settings";
            ClientSize = new Size(420, 420);
            Controls.Add(_grid);
        }

        public bool IsOK { get; private set; }

        /// <summary>
        /// The JSON round trip gives the grid a separate object, so edits that are cancelled never
        /// reach the session; Render has to run before ShowDialog.
        /// </summary>
        public void Render() => _grid.SelectedObject = JsonConvert.DeserializeObject<AppSettings>(JsonConvert.SerializeObject(_session.Cfg));

        public new DialogResult ShowDialog()
        {
            var result = FrmWithCallBack.ShowDialogWithButtons(this, null);
            if (result == DialogResult.OK)
            {
                // OK replaces the session's settings with the edited copy; the session is not
                // written to disk here.
                _session.Cfg = (AppSettings)_grid.SelectedObject;
                IsOK = true;
            }
            return result;
        }
    }
}
