// Stand-in for the Sunny.UI control library (not served by NuGet): each control is the WinForms control it
// looks like, with only the members this program calls.
using System.Drawing;
using System.Windows.Forms;

namespace Sunny.UI
{
    public enum UIStyle { Orange }

    public class UIButton : Button
    {
        public ContentAlignment TextAlignment { get => TextAlign; set => TextAlign = value; }

        public void ShowContextMenuStrip(ContextMenuStrip menu, int x, int y) => menu.Show(this, x, y);
    }

    public class UISymbolButton : UIButton { }
    public class UILabel : Label { }
    public class UITextBox : TextBox { }
    public class UICheckBox : CheckBox { }
    public class UIProcessBar : ProgressBar { }
    public class UITabControl : TabControl { }
    public class UISplitContainer : SplitContainer { }
    public class UIContextMenuStrip : ContextMenuStrip { }
    public class UIComboTreeView : TreeView { }

    public class UIProgressIndicator : ProgressBar
    {
        public UIProgressIndicator() { Style = ProgressBarStyle.Marquee; }
    }

    /// <summary>SelectedIndexChanged is raised when the user picks an item or code sets SelectedIndex through
    /// this type, not when the items are reloaded.</summary>
    public class UIComboBox : ComboBox
    {
        public new event System.EventHandler SelectedIndexChanged;

        public new int SelectedIndex
        {
            get => base.SelectedIndex;
            set { base.SelectedIndex = value; SelectedIndexChanged?.Invoke(this, System.EventArgs.Empty); }
        }

        protected override void OnSelectionChangeCommitted(System.EventArgs e)
        {
            base.OnSelectionChangeCommitted(e);
            SelectedIndexChanged?.Invoke(this, e);
        }
    }

    public static class UIFormDialogs
    {
        public static bool ShowAskDialog(this Form form, string title, string message, UIStyle style, bool showMask)
            => MessageBox.Show(form, message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;

        public static void ShowSuccessDialog(this Form form, string message, bool showMask)
            => MessageBox.Show(form, message, "", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }
}
