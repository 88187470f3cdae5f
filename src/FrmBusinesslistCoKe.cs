/*
 * Runs a browser-driven scrape of one business directory site and stores its results in the local
 * database. StartScrape reloads the shared Session, marks it as processing and points the WebView
 * at the session's opening URL. Browser events then take over: OnBrowserReady calls ScrapeList
 * while processing is on, and OnDriverInitiated attaches the DevTools context. The timerSaveToDb
 * handler calls SaveToMyObsaLin, which copies every result row into the tool table and then into
 * either Organizations or Individuals. SaveSession records the run, its rows and a history entry,
 * and SetDataList fills the category combo from a JSON file and the list tree from AppList.
 */
using AngleSharp.Dom;
using Mapster;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Sunny.UI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using WebView2.DevTools.Dom;
using Selector = System.String;

namespace Obsalin
{
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
    public partial class FrmBusinesslistCoKe : FrmWithCallBack
    {
        #region DECLARE

        /// <summary>
        /// Account whose Code and Id stamp every database row written here and whose role checks
        /// decide, in SetDataList, whether the list buttons are shown.
        /// </summary>
        public Account Account;
        public object FrmMenu;

        /// <summary>
        /// ToolId is written into the Organizations and Individuals rows, and ToolCode keys the
        /// ScrapeRunning counter row, the Tool columns and the session lookups.
        /// </summary>
        public int ToolId = 187;
        public string ToolCode = "FrmBusinesslistCoKe";
        public string ToolName = "Business list";
        /// <summary>
        /// Base address of the site. SetupBrowser appends a category query to it, and SetDataList
        /// matches it case-insensitively against each JSON entry's CompanyUrl.
        /// </summary>
        public string UrlUtama = "https://www.businesslist.co.ke/";
        /// <summary>
        /// SetDataList sets this to -1 and ResetCount puts it back to 0.
        /// </summary>
        public int CountNewMessage = 0;

        AxLog Log;
        AxScrape Result;
        AxBrowser Browser;
        AppSession Session;
        WebView2DevToolsContext Driver;
        bool IsLastSessionNotCompleted = false;
        DateTime LastUpdateSession = DateTime.Now;

        List<string> LstStr = new List<string>();

        readonly AngleSharp.Html.Parser.HtmlParser Parser = new();

        /// <summary>
        /// Thirty-second timer, created disabled.
        /// </summary>
        readonly System.Timers.Timer timerSaveSetting = new()
        {
            Interval = 30000,
            Enabled = false
        };
        /// <summary>
        /// Three-second timer. OnTimerSaveToDb stops it for the length of each save and restarts it
        /// only while Session.IsProcessing is true, so it falls idle after Stop clears that flag.
        /// </summary>
        readonly System.Timers.Timer timerSaveToDb = new()
        {
            Interval = 3000,
            Enabled = false
        };

        System.ComponentModel.IContainer components;
        UISplitContainer MainContainer;
        UITabControl Tab1;
        TabPage TabProcess;
        TabPage TabResult;
        TabPage TabLogs;
        UIButton BtnProses;
        UICheckBox IsLoadImages;
        UIButton BtnExportToExcel;
        UILabel LblOptions;
        UILabel LblLimitResults;
        UITextBox LimitResults;
        UILabel LblData;
        UICheckBox IsDebug;
        UIButton BtnActions;
        UIProcessBar Progres;
        UIButton BtnOtherOptions;
        UIProgressIndicator Waiting;
        System.Windows.Forms.Timer TimerWaiting;
        UIComboBox Category;
        UILabel LblCategory;
        UIButton BtnContinue;
        UILabel LblSaveToList;
        UIComboTreeView SaveToList;
        UISymbolButton BtnAddList;
        UISymbolButton BtnRefreshList;
        UIContextMenuStrip MnActions;
        ToolStripMenuItem MnClearCache;
        ToolStripMenuItem MnTest;

        #endregion DECLARE

        #region FORM REGION

        /// <summary>
        /// Only stores the account and menu references after building the controls. Session,
        /// Browser and Result are assigned later, so handlers that touch Session need SetDataList
        /// or StartScrape to have run first.
        /// </summary>
        public FrmBusinesslistCoKe(Account account, object frmMenu)
        {
            InitializeComponent();

            Account = account;
            FrmMenu = frmMenu;
        }

        /// <summary>
        /// One button toggles the run. When Session.IsProcessing is false it starts a scrape;
        /// otherwise it stops the scrape and logs that the user stopped it.
        /// </summary>
        private void BtnProses_Click(object sender, EventArgs e)
        {
            if (Session.IsProcessing == false)
            {
                StartScrape();
            }
            else
            {
                StopScrape();
                AddLog(BaseConfig<FormTextConfig>.Current.StopByUser, "(Stop by user)", true);
            }
        }

        /// <summary>
        /// Runs UpdateControlsForSession on the UI thread through Invoke.
        /// </summary>
        private void BtnContinue_Click(object sender, EventArgs e)
        {
            Invoke(new Action(UpdateControlsForSession));
        }

        /// <summary>
        /// Inserts a new AppList only when the trimmed dialog text is non-empty. Part2 chooses the
        /// type: true gives "Filter", false gives "Data". The tree is rebuilt in every case, even
        /// when the dialog is cancelled.
        /// </summary>
        private async void BtnAddList_Click(object sender, EventArgs e)
        {
            var resp = ShowAddListDialog();
            var added = false;
            if (resp.Part1.TrimEx() != "")
            {
                var newList = new AppList
                {
                    Id = 0,
                    Account = Account.Code,
                    Code = resp.Part1.TrimEx(),
                    Description = resp.Part1.TrimEx(),
                    Type = resp.Part2 ? "Filter" : "Data",
                    Tool = ToolCode,
                    Count = 0,
                    CreatedTime = DateTime.Now,
                    CreatedBy = Account.Code,
                    UpdatedTime = DateTime.Now,
                    UpdatedBy = Account.Code,
                    Action = "Insert"
                };

                // The Base64Url is computed after all other fields are filled and before the
                // insert, so the stored row carries it.
                newList.Base64Url = newList.ToBase64Url();
                using var clx = new DataContext("localDB");
                await clx.InsertAsync(newList);
                added = true;
            }

            SaveToList.ClearNodes();
            // The RootText and RootValue aliases give each AppList row the text and value used to
            // build its tree node.
            var sql = $"select *, Description RootText, Id RootValue from {nameof(AppList)} where Account = @0 order by Id";
            using var cl = new DataContext("localDB");
            var ds = (await cl.FetchAsync<AppList>(sql, Account.Code)).ToList();
            ds.ForEach(dt =>
            {
                var tnItem = new TreeNode();
                SaveToList.CreateControl(ref tnItem, dt.RootText, dt.RootValue.ToString());
            });
            // Rows come back ordered by Id, so after an insert the last index is selected. For
            // example, with lists of Id 3, 7 and a new 9, index 2 is selected.
            if (added == true)
            {
                SaveToList.SetSelectedNodeByIndex(ds.Count - 1);
            }
            SaveToList.Update();
        }

        /// <summary>
        /// Rebuilds the categories and lists, passing true to mark that the call came from the
        /// refresh button.
        /// </summary>
        private async void BtnRefreshList_Click(object sender, EventArgs e)
        {
            await SetDataList(true);
        }

        private void BtnExportToExcel_Click(object sender, EventArgs e)
        {
            Result.ExportData(BtnExportToExcel.Text);
        }

        private void BtnActions_Click(object sender, EventArgs e)
        {
            BtnActions.ShowContextMenuStrip(MnActions, 0, BtnActions.Height);
        }

        /// <summary>
        /// The options dialog gets the current account and tool identity, with its categories
        /// preselected from Category.Tag. Its own save button is hidden.
        /// </summary>
        private async void BtnOtherOptions_Click(object sender, EventArgs e)
        {
            using var frm = new FrmBusinesslistCoKeO
            {
                Account = Account,
                ToolId = ToolId,
                ToolCode = ToolCode,
                ToolName = ToolName
            };
            frm.ShowCategories(frm.ds, Category.Tag.ToStr());
            // Session is reloaded before the dialog opens. SetTabOptions reapplies the options
            // only when the dialog returns OK.
            Session = await GetAppSession(Account.Code, ToolCode);
            frm.BtnSaveSetting.Visible = false;
            if (frm.ShowDialog() == DialogResult.OK)
            {
                await SetTabOptions();
            }
        }

        /// <summary>
        /// Acts only after a Yes answer to the confirmation prompt.
        /// </summary>
        private async void MnClearCache_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Anda akan menghapus hasil penggalian saat ini. Apakah Anda yakin?", "Konfirmasi", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // Browser storage and the DevTools network cache can be cleared only once
                // OnDriverInitiated has assigned Driver.
                if (Driver != null)
                {
                    RunScript("localStorage.clear();");
                    RunScript("sessionStorage.clear();");
                    await Driver.EndToEnd.PerformCommandAsync("Network.clearBrowserCache");
                }
                if (Result != null)
                {
                    // How the result grid is emptied depends on Log.Cfg.IsDataTable. Without a
                    // bound table, rows and columns are removed and the log is reset against the
                    // grid. With one, the grid is unbound and refilled with 10 empty rows that
                    // keep the current column count.
                    if (!Log.Cfg.IsDataTable)
                    {
                        Result.TableResult.Rows.Clear();
                        Result.TableResult.Columns.Clear();
                        Log.ResetDS(Result.TableResult);
                    }
                    else
                    {
                        Result.TableResult.DataSource = null;
                        Result.TableResult.FillWithEmptyData(10, Result.TableResult.Columns.Count);
                    }
                }

                GC.SuppressFinalize(this);
            }
        }

        private void MnTest_Click(object sender, EventArgs e)
        { }

        /// <summary>
        /// Each category change calls SetDataList, which clears and reloads the category items and
        /// the list tree.
        /// </summary>
        private async void Category_SelectedIndexChanged(object sender, EventArgs e)
        {
            await SetDataList();
        }

        /// <summary>
        /// Pressing Enter in the limit box acts like pressing the start/stop button, and marking
        /// the key handled stops further processing of it.
        /// </summary>
        private void LimitResults_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.Handled = true;
                BtnProses_Click(this, e);
            }
        }

        private void LimitResults_TextChanged(object sender, EventArgs e)
        {
            // Only numeric text changes TargetLimit. Empty or non-numeric text keeps the previous
            // limit, so typing "12a" leaves the value from "12".
            if (!string.IsNullOrEmpty(LimitResults.Text))
            {
                if (StringHelper.IsNumber(LimitResults.Text))
                    Session.TargetLimit = Convert.ToInt32(LimitResults.Text);
            }
        }

        /// <summary>
        /// Updates the session flag and, when a browser already exists, its live config, so the
        /// change applies without rebuilding the browser.
        /// </summary>
        private void IsDebug_CheckedChanged(object sender, EventArgs e)
        {
            Session.IsDebug = IsDebug.Checked;
            if (Browser != null)
                Browser.Cfg.IsDebug = IsDebug.Checked;
        }

        /// <summary>
        /// Same pattern as the debug checkbox, for image loading.
        /// </summary>
        private void IsLoadImages_CheckedChanged(object sender, EventArgs e)
        {
            Session.IsLoadImage = IsLoadImages.Checked;
            if (Browser != null)
                Browser.Cfg.IsAllowImages = IsLoadImages.Checked;
        }

        /// <summary>
        /// The tick comes from a Windows Forms timer, and the indicator is hidden through Invoke.
        /// </summary>
        private void TimerWaiting_Tick(object sender, EventArgs e)
        {
            Invoke(new Action(HideWaitingIndicator));
        }

        #endregion FORM REGION

        #region BROWSER

        /// <summary>
        /// Any exception thrown by Invoke or InitFilterUrls is swallowed here, so the browser
        /// initialisation sequence carries on.
        /// </summary>
        private void OnBrowserInitiated()
        {
            try
            {
                Invoke(new Action(InitFilterUrls));
            }
            catch { }
        }

        /// <summary>
        /// The button is switched to STOP on the UI thread first. ScrapeList runs only when a
        /// scrape has been started, so a ready event outside a run changes only the button.
        /// </summary>
        async void OnBrowserReady()
        {
            Invoke(new Action(() =>
            {
                BtnProses.TextAlignment = ContentAlignment.MiddleCenter;
                BtnProses.Text = "STOP";
                BtnProses.Enabled = true;
            }));

            if (Session.IsProcessing == true)
            {
                await ScrapeList();
            }
        }

        /// <summary>
        /// Driver stays null until this completes. The Page domain is enabled and the network cache
        /// cleared before any scraping uses the context.
        /// </summary>
        async void OnDriverInitiated()
        {
            Driver = await Browser.WebView.GetDevToolsContext(true);
            _ = await Driver.EndToEnd.SendAsync("Page.enable");
            await Driver.EndToEnd.PerformCommandAsync("Network.clearBrowserCache");
        }

        void OnResponseFiltered(object sender, ObsalinEventArgs e)
        {
        }

        /// <summary>
        /// Navigates the shared WebView to the URL raised by the result view.
        /// </summary>
        void OnResultOpenUrl(object sender, string e)
        {
            Browser.WebView.Source = new Uri(e);
        }

        /// <summary>
        /// Any save exception is swallowed. The finally block decides whether the timer resumes.
        /// </summary>
        async void OnTimerSaveToDb(object source, EventArgs e)
        {
            try
            {
                timerSaveToDb.Stop();
                await SaveToMyObsaLin();
            }
            catch { }
            finally
            {
                if (Session.IsProcessing)
                    timerSaveToDb.Start();
            }
        }

        #endregion BROWSER

        #region SCRAPE


        /// <summary>
        /// step records how far setup got, so the error log shows where it failed: 1 while building
        /// the config, 2 while wiring events, 3 while adding the WebView to the left panel.
        /// </summary>
        void SetupBrowser()
        {
            var step = 0;
            try
            {
                step = 1;
                // The session folder is PathSessions followed by the account code, a backslash,
                // the account Id and an underscore. For code "abc" and Id 5 that is PathSessions +
                // "abc\5_".
                var session = string.Concat(App.PathSessions, Account.Code, "\\", Account.Id, "_");
                var category = GetCategoryId(Session.Category);
                // The opening URL is the base address plus "?cat=" and the ID that GetCategoryId
                // returns for Session.Category.
                var url = UrlUtama + $"?cat={category}";

                // Automatic browser and driver initialisation is off, so those steps and their
                // events happen later, under the browser's control.
                var cfg = new ObsalinBrowserConfig
                {
                    IsDefaultImageDetection = true,
                    SessionFolder = session,
                    OpeningUrl = url,
                    AutoInitBrowser = false,
                    AutoInitDriver = false,
                    AutoOpenDevTools = false,
                    IsAllowImages = IsLoadImages.Checked,
                    DeleteFolderBeforeStart = false,
                    IsDebug = IsDebug.Checked
                };

                Browser = new AxBrowser(cfg);
                step = 2;
                Browser.BrowserInitiated += OnBrowserInitiated;
                Browser.BrowserReady += OnBrowserReady;
                Browser.DriverInitiated += OnDriverInitiated;
                Browser.ResponseFiltered += OnResponseFiltered;
                step = 3;
                MainContainer.Panel1.Controls.Add(Browser.WebView);
            }
            catch (Exception ex)
            {
                AddLog($"[SETUP_BROWSER ERROR {step}] {ex.Message}", "(Error)", true);
            }
        }

        /// <summary>
        /// Order matters here. The session is reloaded, unblocked and marked as processing before
        /// navigation, because OnBrowserReady and OnTimerSaveToDb both read IsProcessing.
        /// </summary>
        async void StartScrape()
        {
            AddLog(T._("Starting!"), T._("(Start)"));
            LimitResults.Focus();

            Session = await GetAppSession(Account.Code, ToolCode);

            Session.IsBlock = false;

            Session.IsProcessing = true;

            if (Browser != null)
            {
                // AdditionalData is reset to an empty dynamic object and saved before navigation.
                Session.AdditionalData = new
                {
                }.AsDynamic();

                await SaveAppSession(Session);
                // Navigation goes to the session's own opening URL, then the method waits five
                // seconds before returning.
                Browser.WebView.Source = new Uri(Session.GetOpeningUrl());
                await Task.Delay(5000);
            }
            else
            {
                AddLog(T._("ERORR! Browser is null, please restart"), T._("(End)"));
            }
        }

        /// <summary>
        /// Stopping runs ApplyRunningState on the UI thread.
        /// </summary>
        void StopScrape()
        {
            Invoke(new Action(ApplyRunningState));
        }

        /// <summary>
        /// Returns without saving only when SaveData is true and the log has no rows. A call with
        /// SaveData false always proceeds.
        /// </summary>
        public async void SaveSession(bool SaveData = false)
        {
            if ((Log.DsLog == null || Log.DsLog.Rows.Count == 0) && SaveData == true)
                return;

            var logName = $"Log_{DateTime.Now:yyyyMMdd-HHmm}";
            var fileLog = new NLogger(logName);
            AddLog(T._("Save session!"), T._("(Info)"));
            try
            {
                // The session name is built from the category ID and the RowIdx of the first and
                // last grid rows. For example, if GetCategoryId returns 12 and the RowIdx values
                // run from 1 to 50, the name is "12 - Page 1 - 50". When the grid is empty or the
                // first RowIdx is 0, the page part is blank.
                var categoryId = GetCategoryId(Category.Text.TrimEx());

                var rowCount = Result.TableResult.Rows.Count;
                var start = (rowCount == 0) ? 0 : Result.TableResult.RowIdx(0).ToInt();
                var end = (rowCount == 0) ? 0 : Result.TableResult.RowIdx(rowCount - 1).ToInt();
                var listNumber = $@"{(start == 0 ? "" : $"Page {start:N0} - {end:N0}")}";
                var sessionName = $"{categoryId} - {listNumber}".TrimEx();

                var newSession = new Obsalin.Shared.ObsalinModels.AppSession
                {
                    Id = 0,
                    Name = sessionName,
                    Account = Account.Code,
                    Tool = ToolCode,
                    ToolName = ToolName,
                    BaseUrl = "",
                    Query = null,
                    Type = null,
                    ListNumber = $"{categoryId} - {listNumber}".TrimEx(),
                    Category = categoryId,
                    Country = null,
                    Prov = null,
                    City = null,
                    ChannelId = null,
                    IsProcessing = Session.IsProcessing.ToByte(),
                    IsBlock = false.ToByte(),
                    IsSaveData = SaveData.ToByte(),
                    CountsOf = true.ToByte(),
                    UntilMark = 1,
                    OnlyToday = false.ToByte(),
                    IsOverwrite = false.ToByte(),
                    LogFileName = logName,
                    Config = $"{Session.Config}",
                    DataList = Session.DataList,
                    CreatedTime = DateTime.Now,
                    CreatedBy = Account.Code,
                    UpdatedTime = DateTime.Now,
                    UpdatedBy = Account.Code,
                    Action = "Insert",
                };

                newSession.Base64Url = newSession.ToBase64Url();
                using var cl = new DataContext("localDB");
                // Only the most recent session for this account and tool is compared. If its Name
                // equals the new name, that row is updated and its detail rows are deleted so they
                // can be written again. Otherwise a new session row is inserted.
                var sql = $@"select Id, Name from {nameof(AppSession)} where Account = @0 and Tool = @1 order by CreatedTime desc";
                var sesName = cl.FetchFirst<Obsalin.Shared.ObsalinModels.AppSession>(sql, Account.Code, ToolCode);
                if (sesName != null && sesName.Name == sessionName)
                {
                    newSession.Id = sesName.Id;
                    await cl.UpdateAsync(newSession);
                    await cl.ExecuteAsync($@"DELETE FROM {nameof(AppSessionDetail)} WHERE Account = @0 and Tool = @1 and SessionId = @2",
                        Account.Code, ToolCode, newSession.Id);
                }
                else
                {
                    await cl.InsertAsync(newSession);
                }

                var i = 0;
                // Writes one detail row per row of the bound DataTable. Field<T> throws if a named
                // column is missing, which ends the loop and is only written to the file log.
                foreach (DataRow row in (Result.TableResult.DataSource as DataTable).Rows)
                {
                    i++;
                    fileLog.Write($"*** [SAVE_SESSION] Processing row {i} of {rowCount}", false, true);

                    var newSessDetail = new AppSessionDetail
                    {
                        Id = 0,
                        Account = Account.Code,
                        Tool = ToolCode,
                        SessionId = newSession.Id,
                        SessionName = sessionName,
                        Idx = row.Field<int>("RowIdx"),
                        Result = newSession.TypeList,
                        Category = categoryId,
                        ProfileName = row.Field<string>("Name"),
                        ContactPersonTitle = row.Field<string>("Title"),
                        ContactPersonName = row.Field<string>("Contact Person"),
                        IsContactPersonMan = "",
                        CompanyEmail = row.Field<string>("Email"),
                        CompanyWebsite = row.Field<string>("Website"),
                        CompanyPhone = row.Field<string>("Tel"),
                        CompanyPhone2 = row.Field<string>("Phone"),
                        CompanyMobile = row.Field<string>("Mobile"),
                        CompanyFax = row.Field<string>("Fax"),
                        CompanyAddress = row.Field<string>("Address"),
                        City = row.Field<string>("Municipa"),
                        Province = row.Field<string>("Region"),
                        Country = row.Field<string>("Country"),
                        Category2 = row.Field<string>("Category"),
                        Category3 = row.Field<string>("Category3"),
                        Category4 = row.Field<string>("Category4"),
                        Category5 = row.Field<string>("Category5"),
                        Category6 = row.Field<string>("Category6"),
                        Category7 = row.Field<string>("Category7"),
                        Category8 = row.Field<string>("Category8"),
                        Category9 = row.Field<string>("Category9"),
                        Category10 = row.Field<string>("Category10"),
                        Facebook = row.Field<string>("Facebook URL"),
                        Instagram = row.Field<string>("Instagram URL"),
                        LinkedIn = row.Field<string>("LinkedIn URL"),
                        YouTube = row.Field<string>("YouTube URL"),
                        Twitter = row.Field<string>("Twitter URL"),
                        BrandName = row.Field<string>("Brand"),
                        ResultA1 = row.Field<string>("Profile Link"),
                        CreatedTime = DateTime.Now,
                        CreatedBy = Account.Code,
                        UpdatedTime = DateTime.Now,
                        UpdatedBy = Account.Code,
                        Action = "Insert",
                    };

                    // The detail Base64Id is the "#BASE64#" prefix followed by ToBase64 of phone
                    // and email joined with "|".
                    newSessDetail.Base64Id = $"#BASE64#{newSessDetail.ToBase64($"{newSessDetail.CompanyPhone}|{newSessDetail.CompanyEmail}")}";
                    newSessDetail.StrValue1 = row.ToJson();

                    _ = await cl.InsertAsync(newSessDetail);
                }

                // Adds a "Save session!" log entry unless the last log message already says that.
                if (Log == null || Log.DsLog == null || Log.DsLog.Rows.Count == 0 ||
                    Log.DsLog.Rows[Log.DsLog.Rows.Count - 1].Field<string>("Message") != T._("Save session!"))
                {
                    AddLog(T._("Save session!"), T._("(Info)"), false);
                }

                // History rows are looked up by Base64Url. When one exists, Mapster's Adapt copies
                // the new session's values onto it, and history rows for this session Id are
                // deleted. The row is then updated under the found history Id with a fresh
                // ExecutedTime. Otherwise a new history row is inserted.
                var sqlHis = $@"select Id from {nameof(AppSessionHistory)} where Base64Url = @0 and Account = @1 order by ExecutedTime desc";
                var ses = await cl.FetchFirstAsync<AppSessionHistory>(sqlHis, newSession.Base64Url, Account.Code);
                if (ses != null)
                {
                    var historyId = ses.Id;
                    newSession.Adapt(ses);
                    await cl.ExecuteAsync($@"DELETE FROM {nameof(AppSessionHistory)} WHERE Account = @0 and Tool = @1 and SessionId = @2",
                        Account.Code, ToolCode, newSession.Id);
                    newSession.Id = historyId;
                    newSession.ExecutedTime = DateTime.Now;
                    await cl.UpdateAsync(nameof(AppSessionHistory), "Id", newSession, newSession.Id, null);
                } else
                {
                    await cl.InsertAsync(nameof(AppSessionHistory), "Id", true, newSession);
                }
            }
            catch (Exception e)
            {
                fileLog.Write($"*** [SAVE_SESSION ERROR] {e.Message}", true);
            }
        }

        /// <summary>
        /// Processes every row of the bound table on each call. A new DataContext is opened per row
        /// and disposed when that iteration ends.
        /// </summary>
        public async Task SaveToMyObsaLin()
        {
            try
            {
                var src = Result.TableResult.DataSource as DataTable;
                if (src != null && src.Rows.Count > 0)
                {
                    foreach (DataRow row in src.Rows)
                    {
                        var rowJson = row.ToJson();
                        using var cl = new DataContext("localDB");
                        // Creates the ScrapeRunning row for this tool with _idx 0 only if none
                        // exists. runId is whatever this statement returns.
                        var runId = (int) await cl.ExecuteReturnAsync("INSERT OR REPLACE INTO ScrapeRunning(Tool, [_idx]) SELECT @0, 0 WHERE NOT EXISTS(SELECT 1 FROM ScrapeRunning WHERE Tool = @0);",
                            ToolCode);
                        // Each row takes the next counter value as its _idx. If the counter is at
                        // 10, the tool row gets 11, and the Organizations or Individuals insert
                        // below takes 12.
                        var _idx = (int) await cl.ExecuteReturnAsync(@"UPDATE ScrapeRunning SET [_idx] = [_idx] + 1 WHERE Tool = @0 RETURNING [_idx], Tool;",
                            ToolCode);
                        // StrValue2 joins Tel and Mobile with no separator, and StrValue3 joins
                        // Email and Website the same way. Base64Id below is built from StrValue2
                        // alone.
                        var strValue2 = $"{row.Field<string>("Tel")}{row.Field<string>("Mobile")}".TrimEx();
                        var strValue3 = $"{row.Field<string>("Email")}{row.Field<string>("Website")}".TrimEx();

                        var newBizList = new BusinesslistCoKe
                        {
                            _idx = _idx,
                            Id = 0,
                            RunId = runId,
                            Type = "BusinesslistCoKe",
                            SessionId = Session.Id,
                            SessionName = Session.Name,
                            Category = Session.Category,
                            ProfileName = row.Field<string>("Name").TrimEx(),
                            BrandName = row.Field<string>("Brand").TrimEx(),
                            ContactPersonTitle = row.Field<string>("Title").TrimEx(),
                            ContactPersonName = row.Field<string>("Contact Person").TrimEx(),
                            IsContactPersonMan = "",
                            CompanyEmail = row.Field<string>("Email").TrimEx(),
                            CompanyWebsite = row.Field<string>("Website").TrimEx(),
                            CompanyPhone = row.Field<string>("Tel").TrimEx(),
                            CompanyPhone2 = row.Field<string>("Phone").TrimEx(),
                            CompanyMobile = row.Field<string>("Mobile").TrimEx(),
                            CompanyFax = row.Field<string>("Fax").TrimEx(),
                            CompanyAddress = row.Field<string>("Address").TrimEx(),
                            City = row.Field<string>("Municipa").TrimEx(),
                            Province = row.Field<string>("Region").TrimEx(),
                            Country = row.Field<string>("Country").TrimEx(),
                            Category2 = row.Field<string>("Category").TrimEx(),
                            Category3 = row.Field<string>("Category3").TrimEx(),
                            Category4 = row.Field<string>("Category4").TrimEx(),
                            Category5 = row.Field<string>("Category5").TrimEx(),
                            Category6 = row.Field<string>("Category6").TrimEx(),
                            Category7 = row.Field<string>("Category7").TrimEx(),
                            Category8 = row.Field<string>("Category8").TrimEx(),
                            Category9 = row.Field<string>("Category9").TrimEx(),
                            Category10 = row.Field<string>("Category10").TrimEx(),
                            ColA1 = "",
                            ColA2 = "",
                            ResultA1 = row.Field<string>("Profile Link"),
                            LicenseNumber = "",
                            Facebook = row.Field<string>("Facebook URL").TrimEx(),
                            Instagram = row.Field<string>("Instagram URL").TrimEx(),
                            LinkedIn = row.Field<string>("LinkedIn URL").TrimEx(),
                            YouTube = row.Field<string>("YouTube URL").TrimEx(),
                            Twitter = row.Field<string>("Twitter URL").TrimEx(),
                            Account = Account.Code,
                            CreatedTime = DateTime.Now,
                            CreatedBy = Account.Code,
                            UpdatedTime = DateTime.Now,
                            UpdatedBy = Account.Code,
                            Action = "Insert",
                            StrValue1 = rowJson,
                            StrValue2 = strValue2,
                            StrValue3 = strValue3
                        };

                        newBizList.Base64Id = $"#BASE64#{newBizList.ToBase64(strValue2)}";
                        newBizList.Base64Url = newBizList.ToBase64Url();

                        await cl.InsertOrUpdateAsync(newBizList);

                        // Links the current session list to this tool's row through its _idx.
                        var query = $@"INSERT OR REPLACE INTO IndividualSelect(ListId, TblName, IndividualId) VALUES(@0, @1, @2);";
                        await cl.ExecuteAsync(query, Session.DataList, ToolCode, _idx);

                        // IsCompany sends the row to Organizations; otherwise it goes to
                        // Individuals.
                        if (newBizList.IsCompany() == true)
                        {
                            // Each @n binds to the nth argument in the call below. Any change to
                            // the column list, the placeholders or the argument order has to be
                            // made in all three together.
                            var queryOrg1 = @"INSERT OR REPLACE INTO Organizations
                                            ([_idx], Account, ListId, SessionUrl, CompanyEmail, Id, Description, Category, CompanyWebsite, CompanyAddress, 
                                            CompanyTwitter, CompanyLinkedIn, CountryCode, Phone, OwnerName, OwnerPhone, Owner, Managers, TemplateId, 
                                            ListOwner, ListManager, ThreadId, ThreadStatus, ThreadCampaignId, CampaignId, CampaignStatus, CampaignMedia, 
                                            CampaignContacted, CampaignReplied, StatusA, StatusB, StatusC, StatusD, Reminders, Profession, SalesPotential, 
                                            NextVisitStatus, NextVisit, NextVisitReminder, NextSampleStatus, NextSample, CreatedBy, CreatedTime, UpdatedBy, UpdatedTime,
                                            NextSampleReminder, Base64Id, Base64Url, StrValue1, StrValue2, StrValue3, StrValue4, StrValue5, Tool)
                                            VALUES
                                            (@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, 
                                            @10, @11, @12, @13, @14, @15, @16, @17, @18, 
                                            @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, 
                                            @29, @30, @31, @32, @33, @34, @35, @36, @37, @38, 
                                            @39, @40, @41, @42, @43, @44, @45, @46, @47, @48,
                                            @49, @50, @51, @52, @53)";

                            var queryOrg2 = @"UPDATE ""Organizations"" SET _idx = [_Idx] WHERE _idx = @0 and Account = @1 and ListId = @2;";

                            var _idxOrg = (int)await cl.ExecuteReturnAsync(@"UPDATE ScrapeRunning SET [_idx] = [_idx] + 1 WHERE Tool = @0 RETURNING [_idx];", ToolCode);
                            // _idxOrg fills both the _idx and Id columns. The opening URL of the
                            // session fills SessionUrl.
                            await cl.ExecuteAsync(queryOrg1, _idxOrg, Account.Code, Session.DataList, Session.GetOpeningUrl(), 
                                newBizList.CompanyEmail, _idxOrg, newBizList.BrandName, newBizList.Category, newBizList.CompanyWebsite, 
                                newBizList.CompanyAddress, newBizList.Twitter, newBizList.LinkedIn, newBizList.Country, newBizList.CompanyPhone, 
                                newBizList.ContactPersonName, "", "", "", ToolId, Account.Id, "", "", "", "", "", "", "", "", "",
                                "", "", "", "", "", "", "", "", "", "", "", "",
                                Account.Code, DateTime.Now, Account.Code, DateTime.Now, "", newBizList.Base64Id, newBizList.Base64Url, "", "", "", "", "", ToolCode);

                            await cl.ExecuteAsync(queryOrg2, _idxOrg, Account.Code, Session.DataList);
                        }
                        else
                        {
                            // Uses the same positional binding as the Organizations insert, here
                            // over placeholders @0 to @69.
                            var queryInd1 = @"INSERT OR REPLACE INTO Individuals(_idx, Account, ListId, SessionUrl, IndustryId, CompanyEmail, Id, Salutation,
                                            FirstName, Title, Category, CategoryNumber, CompanyWebsite, Nationality,  Mobile, Phone, CompanyFax, CompanyAddress, StaffId,
                                            NumEmployees, CompanyFacebook, CompanyInstagram, CompanyLinkedIn, CompanyYouTube, CompanyTwitter,  Place, CountryCode, BrandName,
                                            FirstContactedDate, ListOwner, ListManager, CompanyOwner, CompanyDM, CompanyManagers, TemplateUrl, ParseStatus, ThreadId,
                                            ThreadStatus, ThreadMultiId, ThreadCampaignId, CampaignId, CampaignName, CampaignMedia, CampaignContacted, CampaignReplied,
                                            StatusA, StatusB, StatusC, StatusD, Reminders, Profession, SalesPotential, NextVisitStatus, NextVisit, NextVisitReminder,
                                            NextSampleStatus, NextSample, CreatedBy, CreatedTime, UpdatedBy, UpdatedTime,  NextSampleReminder,
                                            Base64Id, Base64Url, StrValue1, StrValue2, StrValue3, StrValue4, StrValue5, Tool)
                                            VALUES
                                            (@0, @1, @2, @3, @4, @5, @6, @7,
                                            @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18,
                                            @19, @20, @21, @22, @23, @24, @25, @26, @27, @28,
                                            @29, @30, @31, @32, @33, @34, @35, @36, @37, @38,
                                            @39, @40, @41, @42, @43, @44, @45, @46, @47, @48, 
                                            @49, @50, @51, @52, @53, @54, @55, @56, @57, @58, 
                                            @59, @60, @61, @62, @63, @64, @65, @66, @67, @68,
                                            @69)";

                            var queryInd2 = @"UPDATE ""Individuals"" SET _idx = [_Idx] WHERE _idx = @0 and Account = @1 and ListId = @2;";

                            // Takes a further counter value, which fills both _idx and Id of the
                            // individual row.
                            var _idxInd = (int)await cl.ExecuteReturnAsync(@"UPDATE ScrapeRunning SET [_idx] = [_idx] + 1 WHERE Tool = @0 RETURNING [_idx];", ToolCode);
                            await cl.ExecuteAsync(queryInd1, _idxInd, Account.Code, Session.DataList, Session.GetOpeningUrl(), "", newBizList.CompanyEmail, _idxInd, 
                                newBizList.ContactPersonTitle, newBizList.ContactPersonName, "Title", newBizList.Category, "", newBizList.CompanyWebsite, newBizList.Country, 
                                newBizList.CompanyMobile, newBizList.CompanyPhone, newBizList.CompanyFax, newBizList.CompanyAddress, "", "", newBizList.Facebook, newBizList.Instagram, 
                                newBizList.LinkedIn, newBizList.YouTube, newBizList.Twitter, newBizList.City, "", newBizList.BrandName, "", Account.Code, Account.Code, "", "", 
                                "", "", "", ToolId, Account.Id, "", "", "", "", "", "", "",
                                "", "", "", "", "", "", "", "", "", "", "", "",
                                Account.Code, DateTime.Now, Account.Code, DateTime.Now, "", newBizList.Base64Id, newBizList.Base64Url, "", "", "", "", "", ToolCode);

                            await cl.ExecuteAsync(queryInd2, _idxInd, Account.Code, Session.DataList);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // A failure in any row stops the remaining rows for this call. The error is logged
                // and the table is processed again on the next timer tick.
                AddLog($"[SAVE_TO_DB ERROR] {ex.Message}", "(Error)", true);
            }
        }

        /// <summary>
        /// Category items come from a JSON file named after this form's type under
        /// Content\DataLists\Scrape. The file is generated first if it does not exist.
        /// </summary>
        public async Task SetDataList(bool CallFromRefresh = false)
        {
            Category.ClearItems();
            var Sites = new List<dynamic>
            {
            };
            CountNewMessage = -1;

            var path = $@"Content\DataLists\Scrape\{GetType().Name}.json".GetFullPathOf();
            if (!File.Exists(path))
            {
                _ = await GenerateJsonAsync(Sites.ToObj<dynamic>().siteData, path);
            }

            var jsStr = File.ReadAllText(path);
            var site = JsonConvert.DeserializeObject<List<JsSite>>(jsStr);
            // Only the entry whose CompanyUrl equals UrlUtama, ignoring case, supplies categories.
            // Its numCategory values become the item values and its category names the displayed
            // text. With no match, the combo stays empty.
            var js = site.FirstOrDefault(x => x.CompanyUrl.ToLower().Equals(UrlUtama.ToLower()));

            if (js != null)
            {
                var lstCats = js.CatData.Select(x => x.category).ToArray();
                var lstNumCat = js.CatData.Select(x => x.numCategory).ToArray();
                Category.SetDataSource(lstNumCat, lstCats);
            }

            // Session is reloaded here, and the handlers that use it depend on that.
            Session = await GetAppSession(Account.Code, ToolCode);

            var sql = $"select Id RootValue, Description RootText FROM {nameof(AppList)} where Account = @0 order by Description";
            using var cl = new DataContext("localDB");
            // When the account has no lists, a single "Select list" node with value 0 is shown
            // instead.
            var ds = (await cl.FetchAsync<IndividualSelect>(sql, Account.Code)).DefaultIfEmpty(new IndividualSelect { RootValue = 0, RootText = T._("Select list") }).ToList();

            SaveToList.ClearNodes();
            ds.ForEach(dt =>
            {
                var tnItem = new TreeNode();
                SaveToList.CreateControl(ref tnItem, dt.RootText, dt.RootValue.ToString());
                // The node whose value equals Session.DataList is selected, which restores the
                // list chosen for the saved session.
                if (dt.RootValue == Session.DataList)
                {
                    var tmpNode = new TreeNode { Name = dt.RootValue.ToString() };
                    SaveToList.SetSelectedNode(tmpNode, TNSelAction.Select);
                }
            });

            // The add and refresh buttons are shown only to super users or users for whom
            // CheckUserIsMyWork returns true.
            bool IsMyWork = Account.CheckUserIsMyWork();
            bool IsSuper = Account.CheckUserIsSuper();
            bool IsOwner = IsSuper || IsMyWork;
            BtnAddList.Visible = IsOwner;
            BtnRefreshList.Visible = IsOwner;
        }

        /// <summary>
        /// Clearing IsProcessing first keeps OnTimerSaveToDb from restarting the timer. The
        /// DevTools context is disposed without awaiting, before the browser itself is disposed.
        /// </summary>
        public void Stop()
        {
            Session.IsProcessing = false;
            Log?.Stop();
            Result?.Stop();
            Driver?.DisposeAsync();
            Browser?.DisposeBrowser();
        }

        /// <summary>
        /// Sets the counter back to 0.
        /// </summary>
        public void ResetCount()
        {
            CountNewMessage = 0;
        }

        #endregion SCRAPE
    }
}
