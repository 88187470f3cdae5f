/*
 * Nested helper types behind the form's start-up, filtering and settings flows. One asynchronous
 * routine enables the controls and logs readiness. If the last session is flagged unfinished, it
 * asks whether to continue, then either rebinds the stored logs and results or resets the session,
 * and initialises the driver. A second asynchronous routine shows the settings dialog, saves the
 * session and rebuilds the browser when the filter URLs changed. The remaining classes hold one or
 * two captured values and a method that reads them, so each method can serve as a predicate or
 * callback over TreeNode, Lead, LeadTarget, Pluginsetting or key-value pairs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Sunny.UI;

namespace Obsalin
{
    public partial class FrmBusinesslistCoKe : FrmWithCallBack
    {
        private sealed partial class RunAsyncStateMachine : IAsyncStateMachine
        {
            /// <summary>
            /// Each call either starts the routine or resumes it after the driver initialisation
            /// finishes. States 0 and 1 mean resuming; any other value means the first run.
            /// </summary>
            void IAsyncStateMachine.MoveNext()
            {
                // State is read once, so the branch is chosen by the value at entry, before it is
                // overwritten below.
                int state = State;
                try
                {
                    TaskAwaiter<bool> initAwaiter;
                    // Both resume states take the same path, because the continue-or-reset choice
                    // was already applied before the await.
                    if (state == 0 || state == 1)
                    {
                        initAwaiter = awaiter;
                        // The stored awaiter is cleared and State set to -1 (running) before
                        // GetResult. That way a failure from InitDriver lands in the catch with
                        // the machine no longer marked as waiting.
                        awaiter = default(TaskAwaiter<bool>);
                        State = -1;
                        // GetResult rethrows any exception from InitDriver; its bool result is
                        // discarded.
                        initAwaiter.GetResult();
                    }
                    else
                    {
                        // On the first run the buttons are enabled and the ready message logged
                        // before any prompt appears.
                        Owner.BtnProses.Enabled = true;
                        Owner.BtnActions.Enabled = true;
                        Owner.AddLog(BaseConfig<FormTextConfig>.Current.ReadyToStart, global::Module1.SERT("缗缰缸缱", 1933344606), true);
                        if (Owner.IsLastSessionNotCompleted)
                        {
                            // The flag is cleared before asking, so the question is shown at most
                            // once per unfinished session.
                            Owner.IsLastSessionNotCompleted = false;
                            continueSession = Owner.ShowAskDialog(global::Module1.SERT("", 992391203), BaseConfig<FormTextConfig>.Current.SessionNotCompleted.Replace(global::Module1.SERT("", 252901366), Owner.ToolName), UIStyle.Orange, true);
                            if (continueSession)
                            {
                                Owner.BtnContinue.Visible = true;
                                // Continue path: the grids are pointed at the session's saved
                                // lists, and AdaPerubahan is set to true on each. ReCount is bound
                                // at run time through dynamic, so a FrmMenu without a matching
                                // ReCount throws here and faults the task via the catch.
                                Owner.Log.Datas = Owner.Session.Logs;
                                Owner.Log.AdaPerubahan = true;
                                Owner.Result.Datas = Owner.Session.Results;
                                Owner.Result.AdaPerubahan = true;
                                ((dynamic)Owner.FrmMenu).ReCount(Owner.Account, Owner.Result.Datas.Count.ToString());
                                Owner.timerSaveSetting.Enabled = true;
                                initAwaiter = Owner.Browser.InitDriver("").GetAwaiter();
                            }
                            else
                            {
                                Owner.BtnContinue.Visible = false;
                                // Reset path: page and scroll position go back to 1, the
                                // processing flags are cleared, and targets, logs and results are
                                // replaced with new empty lists. Those lists are then bound to the
                                // grids, and LastUpdate is stamped in UTC.
                                Owner.Session.Page = 1;
                                Owner.Session.ScrollKe = 1;
                                Owner.Session.IsProcessing = false;
                                Owner.Session.IsStopScroll = false;
                                Owner.Session.Targets = new List<LeadTarget>();
                                Owner.Session.Logs = new List<Log>();
                                Owner.Session.Results = new List<Lead>();
                                Owner.Log.Datas = Owner.Session.Logs;
                                Owner.Log.AdaPerubahan = true;
                                Owner.Result.Datas = Owner.Session.Results;
                                Owner.Result.AdaPerubahan = true;
                                Owner.Session.LastUpdate = DateTime.UtcNow;
                                Owner.timerSaveSetting.Enabled = true;
                                initAwaiter = Owner.Browser.InitDriver("").GetAwaiter();
                            }
                            // If InitDriver has already finished, execution goes straight on to
                            // GetResult. Otherwise the state and awaiter are stored and MoveNext
                            // is registered to run again on completion.
                            if (!initAwaiter.IsCompleted)
                            {
                                // 0 records the continue choice and 1 the reset choice, though the
                                // resume path treats both alike.
                                State = continueSession ? 0 : 1;
                                awaiter = initAwaiter;
                                RunAsyncStateMachine self = this;
                                Builder.AwaitUnsafeOnCompleted(ref initAwaiter, ref self);
                                return;
                            }
                            initAwaiter.GetResult();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // -2 marks the routine finished; SetException faults the task that callers
                    // observe.
                    State = -2;
                    Builder.SetException(ex);
                    return;
                }
                // Reached on the first run when no unfinished session exists, or after the driver
                // initialisation completes.
                State = -2;
                Builder.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
            }
        }

        /// <summary>
        /// Holds static delegate fields typed like the instance methods, plus one shared Instance.
        /// None of the methods touch instance state, so a single object serves every use.
        /// </summary>
        [Serializable]
        private sealed class FilterPredicates
        {
            public static Func<TreeNode, bool> CheckedNodeFilter;

            public static Func<TreeNode, string> NodeTextSelector;

            public static Func<TreeNode, bool> CheckedNodeFilterSecond;

            public static Func<TreeNode, string> NodeNameSelector;

            public static Func<TreeNode, bool> CheckedNodeFilterThird;

            public static Func<TreeNode, string> NodeCaptionSelector;

            public static Func<Lead, bool> LeadFilterFirst;

            public static Func<Lead, bool> LeadFilterSecond;

            public static Func<KeyValuePair<string, object>, bool> PairKeyFilterFirst;

            public static Func<KeyValuePair<string, object>, bool> PairKeyFilterSecond;

            public static Func<KeyValuePair<string, object>, bool> PairKeyFilterThird;

            public static Func<TreeNode, bool> CheckedNodeFilterFourth;

            public static Func<TreeNode, string> NodeTextSelectorSecond;

            public static Func<TreeNode, bool> CheckedNodeFilterFifth;

            public static Func<TreeNode, string> NodeTextSelectorThird;

            public static Func<TreeNode, bool> CheckedNodeFilterSixth;

            public static Func<TreeNode, string> NodeTextSelectorFourth;

            public static Func<Lead, bool> LeadFilterThird;

            public static readonly FilterPredicates Instance = new FilterPredicates();

            internal bool IsNodeChecked(TreeNode n)
            {
                return n.Checked;
            }

            internal string GetNodeText(TreeNode n)
            {
                return n.Text;
            }

            internal bool IsTreeNodeChecked(TreeNode n)
            {
                return n.Checked;
            }

            internal string GetNodeName(TreeNode n)
            {
                return n.Name;
            }

            internal bool IsCheckedTreeNode(TreeNode n)
            {
                return n.Checked;
            }

            internal string GetNodeCaption(TreeNode n)
            {
                return n.Text;
            }

            /// <summary>
            /// True only for a Progres of exactly 0; negative values give false.
            /// </summary>
            internal bool IsProgressZero(Lead x)
            {
                return x.Progres == 0;
            }

            /// <summary>
            /// Despite the name, this returns true only when Progres is 0 and IsNullOrEmpty reports
            /// Phone as having a value. A lead with Progres 0 and no phone gives false.
            /// </summary>
            internal bool IsPhoneMissing(Lead x)
            {
                return x.Progres == 0 && !x.Phone.IsNullOrEmpty();
            }

            /// <summary>
            /// string == is an ordinal, case-sensitive comparison, so keys differing only in case
            /// do not match.
            /// </summary>
            internal bool IsMatchingKeyFirst(KeyValuePair<string, object> x)
            {
                return x.Key == global::Module1.SERT("ⴵⴒⴏⴙⴎⴈ", 809053564);
            }

            internal bool IsMatchingKeySecond(KeyValuePair<string, object> x)
            {
                return x.Key == global::Module1.SERT("౹౜ై్ౘ\u0c49", 242879532);
            }

            internal bool IsMatchingKeyThird(KeyValuePair<string, object> x)
            {
                return x.Key == global::Module1.SERT("", 1934936643);
            }

            internal bool IsCheckedItem(TreeNode n)
            {
                return n.Checked;
            }

            internal string GetNodeKey(TreeNode n)
            {
                return n.Name;
            }

            internal bool IsCheckedEntry(TreeNode n)
            {
                return n.Checked;
            }

            internal string GetNodeLabel(TreeNode n)
            {
                return n.Text;
            }

            internal bool IsCheckedLeaf(TreeNode n)
            {
                return n.Checked;
            }

            internal string GetNodeDisplayText(TreeNode n)
            {
                return n.Text;
            }

            /// <summary>
            /// Accepts every Progres below 2, so 0, 1 and any negative value pass, while 2 fails.
            /// </summary>
            internal bool IsProgressBelowTwo(Lead x)
            {
                return x.Progres < 2;
            }
        }

        /// <summary>
        /// Kode must be set before MatchesPluginCode is used as a predicate. With a null Kode, only
        /// entries whose Kd is also null match.
        /// </summary>
        private sealed class PluginSettingMatcher
        {
            public string Kode;

            public PluginSettingMatcher()
            {
            }

            internal bool MatchesPluginCode(Pluginsetting x)
            {
                return x.Kd == Kode;
            }
        }

        /// <summary>
        /// Owner and inSecond are set before UpdateWaitingIndicator runs. The method shows the
        /// waiting control and starts its timer.
        /// </summary>
        private sealed class WaitingDisplay
        {
            public FrmBusinesslistCoKe Owner;

            public int inSecond;

            public WaitingDisplay()
            {
            }

            internal void UpdateWaitingIndicator()
            {
                Owner.Waiting.Visible = true;
                // Seconds are converted to milliseconds, e.g. inSecond 5 gives an Interval of
                // 5000. Values above 2147483 overflow int in the default unchecked context.
                Owner.TimerWaiting.Interval = inSecond * 1000;
                Owner.TimerWaiting.Start();
            }
        }

        /// <summary>
        /// Used as a predicate to find the target whose ExtId equals the captured ExtId, by ordinal
        /// string equality.
        /// </summary>
        private sealed class LeadDraft
        {
            public string ExtId;

            public LeadDraft()
            {
            }

            internal bool MatchesExtId(LeadTarget x)
            {
                return x.ExtId == ExtId;
            }
        }

        private sealed class ProgressTracker
        {
            public int Total;

            public FrmBusinesslistCoKe Owner;

            public ProgressTracker()
            {
            }

            internal void UpdateProgress()
            {
                // Value is reset to 0 before Maximum changes, so the bar restarts empty against
                // the new Total.
                Owner.Progres.Value = 0;
                Owner.Progres.Maximum = Total;
                Owner.Progres.Visible = true;
            }
        }

        /// <summary>
        /// All four target matchers compare LeadTarget.Id with the captured Lead.Id. Lead must be
        /// assigned before any of them runs, or they throw.
        /// </summary>
        private sealed class LeadContext
        {
            public Lead Lead;

            public LeadContext()
            {
            }

            internal bool MatchesTargetIdFirst(LeadTarget x)
            {
                return x.Id == Lead.Id;
            }

            internal bool MatchesTargetIdSecond(LeadTarget x)
            {
                return x.Id == Lead.Id;
            }

            /// <summary>
            /// Matches every lead sharing the captured ExtId, including the captured lead itself if
            /// it is in the searched list.
            /// </summary>
            internal bool MatchesLeadExtId(Lead x)
            {
                return x.ExtId == Lead.ExtId;
            }

            internal bool MatchesTargetIdThird(LeadTarget x)
            {
                return x.Id == Lead.Id;
            }

            internal bool MatchesTargetIdFourth(LeadTarget x)
            {
                return x.Id == Lead.Id;
            }
        }

        /// <summary>
        /// Uses AsyncVoidMethodBuilder, so callers cannot await it. An exception passed to
        /// SetException is raised on the current synchronisation context rather than returned.
        /// </summary>
        private sealed class SettingsSaveStateMachine : IAsyncStateMachine
        {
            public int State;

            public AsyncVoidMethodBuilder Builder;

            public object sender;

            public EventArgs e;

            public FrmBusinesslistCoKe Owner;

            private string PreviousFilterUrls;

            private FrmBusinesslistCoKeSetting SettingsDialog;

            private string CurrentFilterUrls;

            private TaskAwaiter<bool> BrowserAwaiter;

            public SettingsSaveStateMachine()
            {
            }

            /// <summary>
            /// The first run opens the settings dialog modally. The resume path (state 0) only
            /// completes the browser initialisation and disposes the dialog.
            /// </summary>
            void IAsyncStateMachine.MoveNext()
            {
                int state = State;
                try
                {
                    TaskAwaiter<bool> awaiter;
                    if (state != 0)
                    {
                        // The filter URLs are captured before the dialog opens, so an edit can be
                        // detected afterwards.
                        PreviousFilterUrls = Owner.Session.Cfg.FilterUrls;
                        SettingsDialog = new FrmBusinesslistCoKeSetting(Owner.Session);
                        SettingsDialog.Render();
                        SettingsDialog.ShowDialog();
                        // If the dialog is not confirmed, saving and the browser rebuild are
                        // skipped and the code goes straight to disposing the dialog.
                        if (SettingsDialog.IsOK)
                        {
                            Owner.SaveSession(true);
                            CurrentFilterUrls = Owner.Session.Cfg.FilterUrls;
                            // The browser is rebuilt only when the value differs, e.g. changing
                            // "a" to "b" tears down the driver and browser, sets up a new one and
                            // awaits InitBrowser, while leaving it unchanged does nothing.
                            if (PreviousFilterUrls != CurrentFilterUrls)
                            {
                                Owner.Driver?.DisposeAsync();
                                Owner.Browser?.DisposeBrowser();
                                Owner.SetupBrowser();
                                awaiter = Owner.Browser.InitBrowser().GetAwaiter();
                                if (!awaiter.IsCompleted)
                                {
                                    State = 0;
                                    BrowserAwaiter = awaiter;
                                    SettingsSaveStateMachine stateMachine = this;
                                    Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
                                    return;
                                }
                                awaiter.GetResult();
                            }
                            CurrentFilterUrls = null;
                        }
                    }
                    else
                    {
                        // Resuming after InitBrowser: the awaiter is restored and cleared and
                        // State set to -1, then GetResult surfaces any initialisation failure.
                        awaiter = BrowserAwaiter;
                        BrowserAwaiter = default(TaskAwaiter<bool>);
                        State = -1;
                        awaiter.GetResult();
                        CurrentFilterUrls = null;
                    }
                    // Both successful paths dispose the dialog here, after the browser work
                    // finishes.
                    SettingsDialog.Dispose();
                }
                catch (Exception exception)
                {
                    State = -2;
                    PreviousFilterUrls = null;
                    // The dialog may still be null if the constructor failed, hence the
                    // null-conditional dispose.
                    SettingsDialog?.Dispose();
                    SettingsDialog = null;
                    Builder.SetException(exception);
                    return;
                }
                State = -2;
                // References are dropped on completion so the finished machine keeps neither the
                // old URLs nor the dialog alive.
                PreviousFilterUrls = null;
                SettingsDialog = null;
                Builder.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
            }
        }
    }
}
