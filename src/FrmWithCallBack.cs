/*
 * Base form for the tools. It keeps one AppSession per account and tool in a static cache keyed by
 * its file path and shared by every form in the process. GetAppSession has to hand out a session
 * before SaveAppSession can write it, because saving looks up the file path from the cached
 * instance. The async methods do their file work synchronously and return completed tasks. It also
 * builds the modal OK/Cancel dialogs, including the new-list prompt.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Obsalin
{
    /// <summary>The base of the tool forms: what any tool shares (its session on disk, the list dialog).</summary>
    public class FrmWithCallBack : Form
    {
        private static readonly Dictionary<string, AppSession> Sessions = new Dictionary<string, AppSession>();

        public class AddListResult
        {
            public string Part1;
            public bool Part2;
        }

        /// <summary>The session of this account and tool: loaded once from its file under App.PathSessions, or new.</summary>
        public async Task<AppSession> GetAppSession(string accountCode, string toolCode)
        {
            // Account "A1" and tool "T" give Sessions\A1_T.json; this path is also the cache key.
            var file = Path.Combine(App.PathSessions, $"{accountCode}_{toolCode}.json");
            if (!Sessions.TryGetValue(file, out var session))
            {
                session = File.Exists(file)
                    ? JsonConvert.DeserializeObject<AppSession>(File.ReadAllText(file))
                    : new AppSession(toolCode, toolCode, new AppSettings());
                // Cached even when freshly created, so later calls return this same instance along
                // with its edits.
                Sessions[file] = session;
            }
            return session;
        }

        public async Task SaveAppSession(AppSession session)
        {
            Directory.CreateDirectory(App.PathSessions);
            // The key is found by reference, so a session not obtained from GetAppSession makes
            // First throw.
            File.WriteAllText(Sessions.First(x => x.Value == session).Key, JsonConvert.SerializeObject(session, Formatting.Indented));
        }

        public async Task<bool> GenerateJsonAsync(object data, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(data, Formatting.Indented));
            return true;
        }

        /// <summary>Asks for a new list's name (Part1, empty on cancel) and whether it is a filter list (Part2).</summary>
        public AddListResult ShowAddListDialog()
        {
            using var dialog = new Form { Text = "Add list", ClientSize = new Size(320, 110) };
            var name = new TextBox { Name = "ListName", Location = new Point(12, 12), Width = 296 };
            var filter = new CheckBox { Name = "IsFilter", Text = "Filter list", Location = new Point(12, 42), AutoSize = true };
            dialog.Controls.AddRange(new Control[] { name, filter });
            var ok = ShowDialogWithButtons(dialog, this) == DialogResult.OK;
            // The texts are read before the using block disposes the dialog; on cancel the name is
            // empty and the flag false.
            return new AddListResult { Part1 = ok ? name.Text : "", Part2 = ok && filter.Checked };
        }

        /// <summary>Shows a fixed dialog with OK and Cancel buttons at its foot.</summary>
        public static DialogResult ShowDialogWithButtons(Form dialog, IWin32Window owner)
        {
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            var ok = new Button { Name = "BtnOk", Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Name = "BtnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
            // Right-to-left flow puts Cancel, the first one added, at the far right with OK to its
            // left.
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            dialog.Controls.Add(buttons);
            // Enter presses OK and Escape presses Cancel; each button's DialogResult closes the
            // modal dialog with that result.
            dialog.AcceptButton = ok;
            dialog.CancelButton = cancel;
            dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
            dialog.StartPosition = FormStartPosition.CenterParent;
            dialog.MinimizeBox = dialog.MaximizeBox = false;
            return dialog.ShowDialog(owner);
        }
    }
}
