using Sunny.UI;
using System.Drawing;
using System.Windows.Forms;

namespace Obsalin
{
    partial class FrmBusinesslistCoKe
    {
        ToolStripMenuItem MnSetting;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                components?.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            MainContainer = new UISplitContainer();
            Tab1 = new UITabControl();
            TabProcess = new TabPage();
            TabResult = new TabPage();
            TabLogs = new TabPage();
            LblCategory = new UILabel();
            Category = new UIComboBox();
            LblLimitResults = new UILabel();
            LimitResults = new UITextBox();
            LblData = new UILabel();
            LblSaveToList = new UILabel();
            SaveToList = new UIComboTreeView();
            BtnAddList = new UISymbolButton();
            BtnRefreshList = new UISymbolButton();
            LblOptions = new UILabel();
            IsDebug = new UICheckBox();
            IsLoadImages = new UICheckBox();
            BtnProses = new UIButton();
            BtnContinue = new UIButton();
            BtnExportToExcel = new UIButton();
            BtnOtherOptions = new UIButton();
            BtnActions = new UIButton();
            Progres = new UIProcessBar();
            Waiting = new UIProgressIndicator();
            TimerWaiting = new Timer(components);
            MnActions = new UIContextMenuStrip();
            MnClearCache = new ToolStripMenuItem();
            MnTest = new ToolStripMenuItem();
            MnSetting = new ToolStripMenuItem();
            SuspendLayout();
            //
            // MainContainer: the browser in Panel1, the tabs in Panel2
            //
            MainContainer.Dock = DockStyle.Fill;
            MainContainer.Name = nameof(MainContainer);
            MainContainer.Size = new Size(1100, 700);
            MainContainer.SplitterDistance = 660;
            MainContainer.Panel2.Controls.Add(Tab1);
            Tab1.Dock = DockStyle.Fill;
            Tab1.Name = nameof(Tab1);
            Tab1.TabPages.AddRange(new[] { TabProcess, TabResult, TabLogs });
            TabProcess.Name = nameof(TabProcess);
            TabResult.Name = nameof(TabResult);
            TabLogs.Name = nameof(TabLogs);
            //
            // TabProcess
            //
            Place(LblCategory, 12, 15, 100, 23);
            Place(Category, 120, 12, 260, 23);
            Category.DropDownStyle = ComboBoxStyle.DropDownList;
            Place(LblLimitResults, 12, 48, 100, 23);
            Place(LimitResults, 120, 45, 80, 23);
            LimitResults.Text = "10";
            Place(LblData, 12, 81, 100, 23);
            Place(LblSaveToList, 12, 108, 100, 23);
            Place(SaveToList, 120, 105, 220, 96);
            SaveToList.HideSelection = false;
            Place(BtnAddList, 346, 105, 34, 28);
            BtnAddList.Text = "+";
            Place(BtnRefreshList, 346, 139, 34, 28);
            BtnRefreshList.Text = "↻";
            Place(LblOptions, 12, 213, 100, 23);
            Place(IsDebug, 120, 210, 100, 23);
            Place(IsLoadImages, 226, 210, 154, 23);
            Place(BtnProses, 12, 250, 180, 36);
            BtnProses.Enabled = false;
            Place(BtnContinue, 200, 250, 180, 36);
            BtnContinue.Visible = false;
            Place(BtnOtherOptions, 12, 294, 180, 36);
            Place(BtnActions, 200, 294, 180, 36);
            BtnActions.Enabled = false;
            Place(BtnExportToExcel, 12, 338, 368, 36);
            BtnExportToExcel.Visible = false;
            Place(Progres, 12, 386, 368, 20);
            Progres.Visible = false;
            Place(Waiting, 12, 414, 368, 12);
            Waiting.Visible = false;
            //
            // MnActions
            //
            MnActions.Items.AddRange(new ToolStripItem[] { MnClearCache, MnTest, MnSetting });
            MnActions.Name = nameof(MnActions);
            MnClearCache.Name = nameof(MnClearCache);
            MnTest.Name = nameof(MnTest);
            MnSetting.Name = nameof(MnSetting);
            MnSetting.Text = "Settings";
            //
            // Handlers
            //
            BtnProses.Click += BtnProses_Click;
            BtnContinue.Click += BtnContinue_Click;
            BtnAddList.Click += BtnAddList_Click;
            BtnRefreshList.Click += BtnRefreshList_Click;
            BtnExportToExcel.Click += BtnExportToExcel_Click;
            BtnActions.Click += BtnActions_Click;
            BtnOtherOptions.Click += BtnOtherOptions_Click;
            MnClearCache.Click += MnClearCache_Click;
            MnTest.Click += MnTest_Click;
            MnSetting.Click += MnSetting_Click;
            Category.SelectedIndexChanged += OpenCategoryPage;
            Category.SelectedIndexChanged += Category_SelectedIndexChanged;
            SaveToList.AfterSelect += SaveToList_AfterSelect;
            LimitResults.KeyDown += LimitResults_KeyDown;
            LimitResults.TextChanged += LimitResults_TextChanged;
            IsDebug.CheckedChanged += IsDebug_CheckedChanged;
            IsLoadImages.CheckedChanged += IsLoadImages_CheckedChanged;
            TimerWaiting.Tick += TimerWaiting_Tick;
            Load += FrmBusinesslistCoKe_Load;
            //
            // FrmBusinesslistCoKe
            //
            ClientSize = new Size(1100, 700);
            Controls.Add(MainContainer);
            Name = nameof(FrmBusinesslistCoKe);
            Text = ToolName;
            ResumeLayout(false);
        }

        private void Place(Control control, int x, int y, int width, int height)
        {
            control.SetBounds(x, y, width, height);
            TabProcess.Controls.Add(control);
        }
    }
}
