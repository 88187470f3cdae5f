/*
 * Switches the form between a processing layout and an idle layout driven by the session, and
 * loads browser URL filters from configuration. UpdateControlsForSession locks inputs, shows
 * progress, starts both save timers and calls GetDetail; ApplyRunningState re-enables inputs,
 * stops the timers and saves the session.
 */
using Microsoft.Web.WebView2.Core;
using Sunny.UI;
using System;

namespace Obsalin
{
	public partial class FrmBusinesslistCoKe : FrmWithCallBack
	{
		private void UpdateControlsForSession()
		{
			BtnContinue.Visible = false;
			// Compares against a value returned by Module1.SERT; any other last process changes
			// nothing except hiding BtnContinue.
			if (Session.LastProcess == Module1.SERT("", 1388863007))
			{
				Category.Enabled = false;
				LimitResults.Enabled = false;
				SaveToList.Enabled = false;
				BtnOtherOptions.Enabled = false;
				BtnActions.Enabled = false;
				Progres.Visible = true;
				BtnExportToExcel.Visible = false;
				Session.IsProcessing = true;
				Session.IsStopScroll = true;
				BtnProses.Text = BaseConfig<FormTextConfig>.Current.Stop;
				BtnProses.Enabled = true;
				timerSaveSetting.Enabled = true;
				timerSaveToDb.Enabled = true;
				GetDetail();
			}
		}

		private void HideWaitingIndicator()
		{
			TimerWaiting.Stop();
			Waiting.Visible = false;
		}

		private void InitFilterUrls()
		{
			if (!string.IsNullOrEmpty(Session.Cfg.FilterUrls))
			{
				// Empty segments are kept, so they are passed on to InitFilterUrl.
				string[] collection = Session.Cfg.FilterUrls.Split(Module1.SERT("⿎", 1527787442), StringSplitOptions.None);
				Browser.InitFilterUrl(collection, CoreWebView2WebResourceContext.All);
			}
		}

		private void ApplyRunningState()
		{
			Session.IsStopScroll = true;
			Session.IsProcessing = false;
			Category.Enabled = true;
			LimitResults.Enabled = true;
			SaveToList.Enabled = true;
			BtnAddList.Enabled = true;
			BtnRefreshList.Enabled = true;
			BtnOtherOptions.Enabled = true;
			BtnActions.Enabled = true;
			BtnProses.Text = BaseConfig<FormTextConfig>.Current.Start;
			BtnProses.Enabled = true;
			Progres.Visible = false;
			// Export is offered only when results exist.
			BtnExportToExcel.Visible = Result.Datas.Count > 0;
			timerSaveSetting.Enabled = false;
			timerSaveToDb.Enabled = false;
			Session.LastUpdate = DateTime.UtcNow;
			SaveSession(false);
		}

		private void IncrementProgress()
		{
			Progres.Value++;
		}
	}
}
