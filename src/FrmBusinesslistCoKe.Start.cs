/*
 * Sets up the scraper form on load and drives the list pass that turns category-page links into
 * session targets. Load builds the log and result controls and restores options from the session.
 * It then records whether leftover targets mark an unfinished run, starts the browser, opens the
 * category page, hooks the two save timers and starts the run sequence. The settings timer copies
 * the controls' data into the session before saving it. ScrapeList enables both timers, collects
 * targets, logs the count and hands off to GetDetail.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Obsalin
{
	public partial class FrmBusinesslistCoKe : FrmWithCallBack
	{
		private async void FrmBusinesslistCoKe_Load(object sender, EventArgs e)
		{
			Log = new AxLog { Dock = DockStyle.Fill };
			TabLogs.Controls.Add(Log);
			Result = new AxScrape { Dock = DockStyle.Fill };
			Result.OpenUrl += OnResultOpenUrl;
			TabResult.Controls.Add(Result);
			TranslateForm();
			await SetDataList();
			await SetTabOptions();
			// This is read before any scraping adds targets, so it reflects only what the stored
			// session carried over.
			IsLastSessionNotCompleted = Session.Targets.Count > 0;
			SetupBrowser();
			Session.OpeningUrl = Browser.Cfg.OpeningUrl;
			await Browser.InitBrowser();
			OpenCategoryPage(this, EventArgs.Empty);
			// SynchronizingObject makes both timers raise Elapsed on the form's thread, which the
			// handlers need because they read control data.
			timerSaveSetting.SynchronizingObject = this;
			timerSaveToDb.SynchronizingObject = this;
			timerSaveToDb.Elapsed += OnTimerSaveToDb;
			timerSaveSetting.Elapsed += OnTimerSaveSetting;
			// Starts the run sequence at State -1; Load returns without waiting for it to finish.
			var stateMachine = new RunAsyncStateMachine { Builder = AsyncVoidMethodBuilder.Create(), Owner = this, State = -1 };
			stateMachine.Builder.Start(ref stateMachine);
		}

		private void MnSetting_Click(object sender, EventArgs e)
		{
			var stateMachine = new SettingsSaveStateMachine { Builder = AsyncVoidMethodBuilder.Create(), Owner = this, State = -1, sender = sender, e = e };
			stateMachine.Builder.Start(ref stateMachine);
		}

		private async void OnTimerSaveSetting(object source, EventArgs e)
		{
			// Copies the controls' current lists into the session first, so the saved snapshot
			// matches what is on screen.
			Session.SetData(Result.Datas, Log.Datas);
			await SaveAppSession(Session);
		}

		private void SaveToList_AfterSelect(object sender, TreeViewEventArgs e)
		{
			Session.DataList = e.Node.Name.ToInt();
		}

		/// <summary>List pass: the category page's company links become the session's targets (no duplicate ExtId,
		/// up to the limit); then the detail pass.</summary>
		private async Task ScrapeList()
		{
			timerSaveSetting.Enabled = true;
			timerSaveToDb.Enabled = true;
			foreach (var element in await GetList())
			{
				// Checked before each element: with TargetLimit 10 and 4 targets already present,
				// at most 6 are added.
				if (Session.Targets.Count >= Session.TargetLimit)
					break;
				// The link's href serves as both the external id and the URL of the target.
				var draft = new LeadDraft { ExtId = await element.EvaluateFunctionAsync<string>("el => el.href", element) };
				if (Session.Targets.Any(draft.MatchesExtId))
					continue;
				var name = await element.EvaluateFunctionAsync<string>("el => el.innerText", element);
				// The next id is the current maximum plus one. On an empty list DefaultIfEmpty
				// yields 0, so the first target gets 1, and ids left from a prior session continue
				// (targets 1 to 4 give 5).
				var id = Session.Targets.Select(x => x.Id).DefaultIfEmpty().Max() + 1;
				Session.Targets.Add(new LeadTarget { Id = id, ExtId = draft.ExtId, Url = draft.ExtId, Name = name.Trim() });
			}
			AddLog(string.Format(T._("{0} targets in the list"), Session.Targets.Count), T._("(List)"));
			await GetDetail();
		}

		private Task<string> RunScript(string js)
		{
			// Runs JavaScript in the WebView2 page; the returned string is the script result
			// encoded as JSON.
			return Browser.WebView.CoreWebView2.ExecuteScriptAsync(js);
		}

		private async Task SetTabOptions()
		{
			// FindStringExact returns -1 when the stored category is not in the list, which leaves
			// nothing selected.
			Category.SelectedIndex = Category.FindStringExact(Session.Category);
			LimitResults.Text = Session.TargetLimit.ToString();
			IsDebug.Checked = Session.IsDebug;
			IsLoadImages.Checked = Session.IsLoadImage;
		}

		private sealed partial class RunAsyncStateMachine
		{
			public int State;

			public AsyncVoidMethodBuilder Builder;

			public FrmBusinesslistCoKe Owner;

			/// <summary>
			/// Holds the pending bool await while the sequence is suspended between steps.
			/// </summary>
			private TaskAwaiter<bool> awaiter;

			private bool continueSession;
		}
	}
}
