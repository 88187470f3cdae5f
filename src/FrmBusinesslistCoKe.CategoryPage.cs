/*
 * Navigates the embedded browser to the page of the category chosen on the form, and refreshes the
 * data list on request.
 */
using System;
using System.Windows.Forms;
using WebView2.DevTools.Dom;

namespace Obsalin
{
	public partial class FrmBusinesslistCoKe : FrmWithCallBack
	{
		private async void OpenCategoryPage(object sender, EventArgs e)
		{
			// Tracks the stage reached so the error log can report where it failed.
			int step = 0;
			try
			{
				step = 1;
				Session.Category = Category.Text;
				step = 2;
				string categoryId = GetCategoryId(Session.Category);
				step = 3;
				string url = UrlUtama + Module1.SERT("ᒦ", 653005961) + categoryId;
				step = 4;
				if (Browser != null)
				{
					// Stops any load in progress, then waits at most 30000 milliseconds for the
					// new page.
					Browser.WebView.Stop();
					await Browser.NavigateAndWaitAsync(url, 30000);
				}
			}
			catch (Exception ex)
			{
				// Errors are logged rather than rethrown, because callers cannot await an async
				// void method.
				AddLog(string.Format(Module1.SERT("", 1490716544), step, ex.Message), Module1.SERT("", 1663826398), true);
			}
		}

		private async void ReloadDataList()
		{
			await SetDataList(true);
		}
	}
}
