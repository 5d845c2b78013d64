/*
 * Declares the contract the window uses to reach the tray-side application, plus three small
 * helper objects nested in AppWindow. fz holds one shortcut recording in progress: its timer,
 * message panel and the two handlers it hooked. KeyTest holds one wait for a shortcut to be
 * pressed. PlanCaption builds clickable caption labels and their click handlers. fz and KeyTest
 * keep their delegates as fields so that Release and Stop can detach exactly those instances
 * before any UI is touched. A recording ends through Done or Cancel, and a key test through Tested
 * or Expired.
 */
using Microsoft.Win32;
using System.Windows.Forms;
using YiddishDesktop.Core;

namespace YiddishDesktop;

/// Interface the window talks to. The tray supplies it.
internal interface IAppHost
{
    Settings S { get; }

    /// An update that finished in the background, waiting for its chance.
    /// Null when there is nothing to offer.
    string? UpdateReady { get; }
    void ShowUpdate();

    (string Result, string Version) UpdateChecked { get; }
    string UpdateCode { get; }

    void WindowOpened();
    string KeyName { get; }
    string EnglishKey { get; }
    string WordbookKey { get; }
    string KeyHow { get; }
    bool Busy { get; }
    float LastRms { get; }
    bool CountsMinutesHere { get; }
    int MinutesLeftToday { get; }
    IReadOnlyList<(DateTime At, string Text)> Recent { get; }
    HistoryBook History { get; }
    SplitUsage? Usage { get; }
    Task RefreshUsage();
    bool BetterWords { get; }
    /// What the line beneath the switch says.
    string BetterState { get; }
    (string Action, long Bytes)? BetterNeed { get; }
    bool SetBetterWords(bool on);

    bool AccountsVisible { get; }
    AccountClient Accounts { get; }
    string? AccountToken { get; }
    string Computer { get; }
    void SignedInNow(SignedIn si, bool askWho);
    Task SignOutNow();
    void SetHistoryDays(int days);
    void ClearHistory();
    void ToggleDictation(bool english = false);
    void InsertAgain(string text, IntPtr where);
    void SaveMyWords(string lines);
    bool HearsOffered { get; }
    string HearsPick { get; }
    void SetHears(string id);
    void OpenPlans();
    void CheckForUpdates();
    void CopyFilterRequest();
    void ContactSupport();
    void OpenLog();
    string LogPreview();
    Task<(string Message, string PageId)> SendLog(string cleaned);
    string SaveLogCopy(string cleaned);
    Task<(string Message, string Closed)> SaveContact(string contact, string shown);
    Task<string> RemoveContact();
    void SettingsChanged();
    void PutMicBack();
    void SetLanguage(string code);
    event Action<string> PartialSeen;
    event Action<string> TextTyped;
    event Action DictationEnded;

    KeyHook Hook { get; }
    KeyStyle Style { get; set; }
    bool HighIsDefault { get; }

    bool LiveWordsOn { get; }
    void FixSaved(IReadOnlyList<KeptPiece> book, string said, int at,
        string wrong, string right);

    string? TestingAction { get; set; }
    event Action<string> ShortcutTested;
    bool ActionAvailable(string action);
    /// ok only once the key has been pressed through the keyboard on this
    /// machine, not merely accepted by the validator.
    bool ShortcutWorking(string action);
    ShortcutSpec? ShortcutOf(string action);
    IReadOnlyDictionary<string, ShortcutSpec> Shortcuts();
    /// null when the spec may be saved, else the reason, in the words for it.
    string? TryShortcut(string action, ShortcutSpec spec);
    ShortcutSpec SuggestFree(string action);
    bool SetShortcut(string action, ShortcutSpec spec);
    void ResetShortcuts();
    bool TermsTrain { get; }
    Task ReadNewTerms();

    Task<(string Action, int Count, DateTime? Deleted)> DeleteRecordings();
    void StartVoicePractice();
}

internal sealed partial class AppWindow : Form
{
    private sealed partial class fz
    {
        /// <summary>
        /// These fields are assigned by whoever creates the object, and null! only silences the
        /// compiler. Release dereferences timer, akz, leave and locked, so all of them must be set
        /// before Release, Cancel or Done runs.
        /// </summary>
        public AppWindow akz = null!;
        public System.Windows.Forms.Timer timer = null!;
        public FlowLayoutPanel msg = null!;
        public string action = "";
        public EventHandler leave = null!;
        /// <summary>
        /// SystemEvents.SessionSwitch is a static event, so a handler left attached would keep this
        /// object and its window reachable. Release detaches it.
        /// </summary>
        public SessionSwitchEventHandler locked = null!;
        /// <summary>
        /// Cached on the first Retry, so repeated retries reuse one RecordAgain delegate instead of
        /// allocating a new one each time.
        /// </summary>
        Action? alb;

        internal void Release()
        {
            // The timer is stopped before it is disposed, so no further tick reaches this session
            // once it has ended.
            timer.Stop();
            timer.Dispose();
            akz.Deactivate -= leave;
            SystemEvents.SessionSwitch -= locked;
        }

        internal void Cancel()
        {
            Release();
            // Only Cancel tells the hook to stop recording. Done is reached after a recording has
            // produced its result.
            akz._app.Hook.StopRecording();
        }

        internal void Done(ShortcutRecorder rec)
        {
            // Release comes first, so neither the timer nor a deactivation can act on this session
            // while its outcome is shown.
            Release();
            // The window or the message panel may have closed while the key was being recorded;
            // there is then nothing left to update.
            if (akz.IsDisposed || msg.IsDisposed) return;
            var spec = rec.Result;
            if (spec != null)
            {
                akz.Choose(action, spec, msg);
                return;
            }
            // A null Result means no key was captured, so Retry is handed to akz.InPlace instead
            // of choosing a spec.
            akz.InPlace(new Action(Retry), null);
        }

        internal void Retry()
        {
            akz.Clear(msg);
            // The "Record again" button is added only if this action's row is still the open one
            // in _rows. A row the user has since left stays cleared.
            if (akz._rows.Open == action)
                msg.Controls.Add(akz._l.Row(msg.MaximumSize.Width,
                    new Pill(akz._l, T("Record again"), Pill.Kind.Quiet, alb ??= new Action(RecordAgain))));
        }

        internal void RecordAgain()
        {
            akz.Record(action, msg);
        }
    }

    private sealed class KeyTest
    {
        /// <summary>
        /// Stop disposes this timer and unsubscribes seen, so a KeyTest ends exactly once, whether
        /// Tested or Expired runs first.
        /// </summary>
        public System.Windows.Forms.Timer timer = null!;
        public AppWindow owner = null!;
        public Action<string> seen = null!;
        public string action = "";
        public Label line = null!;
        public ShortcutSpec key = null!;

        internal void Stop()
        {
            timer.Stop();
            timer.Dispose();
            owner._app.ShortcutTested -= seen;
            // TestingAction is cleared only if it still names this action, so a test started since
            // for another action is not cancelled.
            if (owner._app.TestingAction == action)
                owner._app.TestingAction = null;
        }

        internal void Tested(string a)
        {
            // ShortcutTested is raised for any action; reports about other actions are ignored and
            // the wait goes on.
            if (a != action) return;
            Stop();
            // The label may be gone if its page was rebuilt during the test.
            if (!line.IsDisposed)
            {
                line.Text = "✓  " + string.Format(T("It works — {0} is your key."), T(key.ToString()));
                line.ForeColor = owner._l.Ok;
            }
        }

        internal void Expired(object? sender, EventArgs e)
        {
            Stop();
            if (!line.IsDisposed) line.Text = "";
        }
    }

    private sealed class PlanCaption
    {
        public int width;
        public AppWindow owner = null!;
        public EventHandler? click;

        /// <summary>
        /// The height is measured with word wrap at width minus 12 scaled pixels, plus 2. At scale
        /// 1.5 and width 300, the text wraps at 282 and 3 px are added.
        /// </summary>
        internal Label Caption(string text, float size, Color ink, int top) => new()
        {
            Text = text, Font = Ui.F(size, FontStyle.Regular), ForeColor = ink, AutoSize = false,
            TextAlign = ContentAlignment.TopCenter, UseMnemonic = false, Cursor = Cursors.Hand,
            Size = new Size(width, TextRenderer.MeasureText(text, Ui.F(size, FontStyle.Regular),
                new Size(width - owner._l.P(12), 0), TextFormatFlags.WordBreak).Height + owner._l.P(2)),
            Margin = new Padding(0, owner._l.P(top), 0, 0),
        };

        internal void OpenPlan(object? sender, EventArgs e)
        {
            owner.ShowPage("plan");
        }

        internal void OpenUpdate(object? sender, EventArgs e)
        {
            owner._app.ShowUpdate();
        }
    }
}
