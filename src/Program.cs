using System;
using System.Configuration;
using System.Windows.Forms;

namespace Obsalin
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(CreateTool());
        }

        /// <summary>The tool window for the account that App.config names, with its host menu.</summary>
        public static FrmBusinesslistCoKe CreateTool()
        {
            var settings = ConfigurationManager.AppSettings;
            var account = new Account { Code = settings["AccountCode"], Id = settings["AccountId"].ToInt(), Role = settings["AccountRole"] };
            var menu = new FrmMenu();
            return menu.Tool = new FrmBusinesslistCoKe(account, menu);
        }
    }

    /// <summary>The host program's menu, as far as the tool window calls it.</summary>
    public class FrmMenu
    {
        public FrmBusinesslistCoKe Tool;

        /// <summary>Shows the tool's result count in its window title.</summary>
        public void ReCount(Account account, string count)
        {
            Tool.Text = $"{Tool.ToolName} - {account.Code} ({count})";
        }
    }

    public class Account
    {
        public string Code { get; set; }
        public int Id { get; set; }
        public string Role { get; set; }

        public bool CheckUserIsMyWork() => Role == "MyWork";

        public bool CheckUserIsSuper() => Role == "Super";
    }
}
