/*
 * The harness runs every test body on one STA thread with a WinForms message loop, with helpers
 * that poll, answer modal dialogs and reach private members by reflection. Run posts the body to a
 * hidden host control, blocks the test thread until the body's task ends, and then closes all open
 * forms. Tests queue a dialog answer with Answer before the action that opens it and wait for
 * results with Until. Parallel runs are off because all tests share the one UI thread and
 * App.PathData.
 */
using Obsalin;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Runs test bodies on one WinForms thread with a message loop, as the program runs.</summary>
    public static class Ui
    {
        /// <summary>
        /// The host is created once per process; its handle is what ties BeginInvoke to the loop's
        /// thread.
        /// </summary>
        static readonly Control host = CreateHost();

        static Control CreateHost()
        {
            Control created = null;
            var ready = new ManualResetEventSlim();
            // ready is set only after the handle exists, so posting from other threads has a
            // window to reach; Application.Run then keeps the loop running, and the background
            // flag lets the process exit anyway.
            var thread = new Thread(() =>
            {
                created = new Control();
                created.CreateControl();
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            return created;
        }

        /// <summary>Runs the body on the UI thread in a fresh data folder.</summary>
        public static void Run(Func<Task> body, int seconds = 90)
        {
            var done = new TaskCompletionSource<bool>();
            // The async lambda runs as a fire-and-forget action, so its outcome and any exception
            // travel back only through done.
            host.BeginInvoke(new Action(async () =>
            {
                try
                {
                    // Each test gets a new folder under the temp path, so databases and session
                    // files start empty.
                    App.PathData = Path.Combine(Path.GetTempPath(), "obsalin-tests", Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
                    await body();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
                finally
                {
                    // The forms are copied to a list first because closing them changes OpenForms.
                    foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                        form.Close();
                }
            }));
            // The test waits up to seconds (90 by default), then GetResult rethrows the body's
            // exception, if any.
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(seconds)), "test timed out");
            done.Task.GetAwaiter().GetResult();
        }

        public static async Task Until(Func<bool> condition, string what, int seconds = 30)
        {
            // The condition is checked first, so one that is already true returns without delay;
            // only the delays are counted, so with 30 seconds the method throws after 601 delays
            // of 50 ms, and real time can run longer.
            for (var waited = 0; !condition(); waited += 50)
            {
                if (waited > seconds * 1000)
                    throw new TimeoutException("waiting for " + what);
                await Task.Delay(50);
            }
        }

        /// <summary>Answers the next modal dialog the program opens, once it shows.</summary>
        public static void Answer(Action<Form> answer)
        {
            // A WinForms timer ticks on the UI thread, inside modal loops too, and every 100 ms it
            // looks for the last modal form; it is disposed before the answer runs, so the answer
            // fires once.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (dialog == null) return;
                timer.Dispose();
                answer(dialog);
            };
            timer.Start();
        }

        /// <summary>
        /// Find searches every descendant by name and takes the first match; it throws if none is
        /// found.
        /// </summary>
        public static T Find<T>(this Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true)[0];

        /// <summary>
        /// Get reads a field declared on the object's own type by name, public or not; private
        /// fields of base types are not found this way.
        /// </summary>
        public static T Get<T>(this object owner, string field)
            => (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner);

        public static object Call(this object owner, string method, params object[] args)
            => owner.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(owner, args);

        public static bool Logged(FrmBusinesslistCoKe tool, Func<string, bool> message)
            => tool.Get<AxLog>("Log").Datas.Any(l => message(l.Message));

        /// <summary>Starts a run, waits for the end of its list pass, then stops it.</summary>
        public static async Task RunListPass(FrmBusinesslistCoKe tool)
        {
            var start = tool.Get<Button>("BtnProses");
            start.PerformClick();
            // The list pass counts as ended when a log line ends with "targets in the list"; the
            // second click stops the run.
            await Until(() => Logged(tool, m => m.EndsWith("targets in the list")), "the list pass");
            start.PerformClick();
        }

        /// <summary>The tool window as the program builds it, shown and ready to start.</summary>
        public static async Task<FrmBusinesslistCoKe> StartTool()
        {
            var tool = Program.CreateTool();
            tool.Show();
            // Ready means the start button is enabled and the Driver field has been set.
            await Until(() => tool.Get<Button>("BtnProses").Enabled && tool.Get<object>("Driver") != null, "the tool to be ready");
            return tool;
        }
    }
}
