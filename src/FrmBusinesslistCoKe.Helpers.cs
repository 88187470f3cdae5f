/*
 * Helper members for a listing-scrape form: they map a category label to an identifier, show a
 * waiting indicator on the UI thread, forward log lines, apply translated captions and collect
 * listing title links from the page. Each helper reads shared form state such as the Log and
 * Result controls, the Driver page handle and the current FormTextConfig. TranslateForm should run
 * after the controls exist, because it writes their Text properties directly.
 */
using Obsalin;
using Sunny.UI;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WebView2.DevTools.Dom;

namespace Obsalin
{
    public partial class FrmBusinesslistCoKe : FrmWithCallBack
    {
        /// <summary>
        /// Looks up the identifier paired with a category label by comparing it against one decoded
        /// label after another and returning the decoded identifier of the first match.
        /// </summary>
        private string GetCategoryId(string Category)
        {
            // Stays empty when no label matches, so an unknown or null category comes back as an
            // empty string, not an exception.
            var Id = "";
            // C# string equality is ordinal and case-sensitive, so a label that differs only in
            // letter case or spacing falls through every branch.
            if (Category == Module1.SERT("", 1330225596))
                Id = Module1.SERT("", 779515801);
            else if (Category == Module1.SERT("", 1200627840))
                Id = Module1.SERT("", 679006235);
            else if (Category == Module1.SERT("Ⓦⓧ⓫⓼ⓧ⓺⓻", 1002382468))
                Id = Module1.SERT("", 1067537532);
            else if (Category == Module1.SERT("", 1863182261))
                Id = Module1.SERT("", 887011488);
            else if (Category == Module1.SERT("", 1006999225))
                Id = Module1.SERT("", 2049962699);
            else if (Category == Module1.SERT("⥤⥓⥗⥚⤖⥳⥅⥂⥗⥂⥓", 490350898))
                Id = Module1.SERT("", 1846915318);
            else if (Category == Module1.SERT("", 289749525))
                Id = Module1.SERT("", 2054280574);
            else if (Category == Module1.SERT("", 1309205451))
                Id = Module1.SERT("", 1753988729);
            else if (Category == Module1.SERT("", 1919424703))
                Id = Module1.SERT("⭹⭻⭮⭿⭽\u2B75⭨⭣⬵⭩⭹⭲\u2B75\u2B75⭶⭩⬷⭱⭿\u2B74⭣⭻", 1012869910);
            else if (Category == Module1.SERT("", 459499278))
                Id = Module1.SERT("", 287228777);
            else if (Category == Module1.SERT("", 1380989371))
                Id = Module1.SERT("", 1453558683);
            else if (Category == Module1.SERT("ƩƂƘƉƞƘƍƅƂƁƉƂƘǌǊǌơƉƈƅƍ", 1824260584))
                Id = Module1.SERT("", 1328531169);
            else if (Category == Module1.SERT("", 659953809))
                Id = Module1.SERT("", 2124182651);
            else if (Category == Module1.SERT("", 1046013936))
                Id = Module1.SERT("", 1078462972);
            else if (Category == Module1.SERT("", 1791223104))
                Id = Module1.SERT("", 352761700);
            else if (Category == Module1.SERT("", 1813641330))
                Id = Module1.SERT("", 288668530);
            else if (Category == Module1.SERT("", 839703712))
                Id = Module1.SERT("", 2048007079);
            else if (Category == Module1.SERT("", 2024766814))
                Id = Module1.SERT("", 2050472847);
            else if (Category == Module1.SERT("⡨⡎⡝⡘⡙⡏⡑⡙⡒⠜⠚⠜⡿⡓⡒⡏⡈⡎⡉⡟⡈⡕⡓⡒", 1577986104))
                Id = Module1.SERT("", 1212075003);
            else if (Category == Module1.SERT("", 761705037))
                Id = Module1.SERT("✙✛✎✟✝✕✈✃❕✎✈✛✔✉✊✕✈✎❗✗✕✎✕✈✓✔✝", 1010640758);
            else if (Category == Module1.SERT("", 1956271881))
                Id = Module1.SERT("", 321208760);
            else if (Category == Module1.SERT("ㄹㄛㄆㄙㄌㄛㄝㄐ", 334246245))
                Id = Module1.SERT("", 1287928595);
            // Only one branch can run, so if a label appeared twice, its first pairing would win.
            return Id;
        }

        /// <summary>
        /// Zero or negative durations do nothing, so no indicator is built for them.
        /// </summary>
        public void ShowWaiting(int inSecond)
        {
            if (inSecond > 0)
                Invoke(new Action(new WaitingDisplay { Owner = this, inSecond = inSecond }.UpdateWaitingIndicator));
        }

        public void AddLog(string Message, string Category = "Info", bool AddToDebug = true)
        {
            // Logging is silently dropped while the Log control is null.
            if (Log != null)
                this.Log.AddData(ToolName, Message, Category, AddToDebug);
        }

        public void TranslateForm()
        {
            // Every caption below comes from this one config instance, so switching the current
            // config and calling this method again relabels the whole form.
            var ct = BaseConfig<FormTextConfig>.Current;

            LblCategory.Text = ct.Category;
            LblLimitResults.Text = ct.LimitResults;
            LblData.Text = ct.Data;
            LblSaveToList.Text = ct.SaveToList;
            LblOptions.Text = ct.Options;
            IsDebug.Text = ct.IsDebug;
            IsLoadImages.Text = ct.IsLoadImages;

            BtnProses.Text = ct.Start;
            BtnContinue.Text = ct.Continue;
            BtnExportToExcel.Text = ct.ExportToExcel;
            BtnOtherOptions.Text = ct.OtherOptions;
            BtnActions.Text = ct.Actions;

            MnClearCache.Text = ct.ClearCache;
            MnTest.Text = ct.Test;

            TabProcess.Text = ct.Process;
            TabResult.Text = ct.Results;
            TabLogs.Text = ct.Logs;

            // The null-conditional calls skip the Log and Result panels when they are not set.
            Log?.Translate();
            Result?.Translate();
        }

        public async void ScrollAndNextPage()
        {
        }

        /// <summary>
        /// Gathers every element whose data-cy attribute equals listing-title-link on the driven
        /// page; the list holds as many elements as are currently rendered.
        /// </summary>
        public async Task<List<HtmlElement>> GetList()
        {
            return await Driver.QuerySelectorAll("[data-cy=\"listing-title-link\"]");
        }
    }
}
