using System.Drawing;
using System.Windows.Forms;
using YiddishDesktop.Core;
using Microsoft.Win32;

namespace YiddishDesktop;

/// <summary>The shortcut rows of the settings window: recording, checking, saving and testing
/// a key for each action. Also the progress of the contact form.</summary>
sealed partial class AppWindow : Form
{
    /// <summary>
    /// A style other than Both counts as a change too, so the back-to-defaults pill also
    /// shows for it.
    /// </summary>
    bool AnyKeyChanged() => ShortcutActions.All.Where(_app.ActionAvailable)
              .Any(a => _app.ShortcutOf(a) != ShortcutActions.Default(a))
        || _app.Style != KeyStyle.Both;

    /// <summary>Live: the explanation line, and the back-to-defaults pill.</summary>
    void ShortcutBits()
    {
        if (_howLine is { IsDisposed: false }) _howLine.Text = T(_app.KeyHow);
        if (_backDefaults is { IsDisposed: false }) _backDefaults.Visible = AnyKeyChanged();
    }

    /// <summary>Put the shortcut into a row in place. It refuses when the row is gone or, unless
    /// the change is the user's own, when whether the key works no longer matches the row.
    /// A new widest shortcut lays out every row again; otherwise only this one goes through
    /// <see cref="LayKeyRow"/>.</summary>
    bool ShowKey(KeyRow r, bool self)
    {
        // A row built while its key was taken has a different layout from one whose key works.
        // When the working state no longer matches `Taken`, false tells the caller to rebuild the
        // page. A change the user made themselves skips this check.
        if (r.Caps.IsDisposed || !self && _app.ShortcutWorking(r.Action) == r.Taken) return false;
        r.Caps.SetKeys(_app.ShortcutOf(r.Action).ToString());
        // Every row's caps share one column, so the width is the widest caps across all rows. If
        // it changed, every row moves, not only this one.
        var w = _keyRows.Max(k => k.Caps.Width);
        if (w != _capsW)
        {
            _capsW = w;
            foreach (var k in _keyRows) LayKeyRow(k);
        }
        else LayKeyRow(r);
        return true;
    }

    /// <summary>Where the words, the shortcut and the Change button sit: the words at the start,
    /// the Change button at the end and the key caps beside it. The row grows to fit the
    /// wrapped words.</summary>
    void LayKeyRow(KeyRow r)
    {
        var rtl = L.Rtl;
        var inner = r.Inner;
        // Mirrors a left-based position in right-to-left languages. With inner 400, x 0 and width
        // 100, the control goes to 300.
        int X(int x, int width) => rtl ? inner - x - width : x;
        // Width left for the two wrapped labels once the caps column, the Change button and 32
        // scaled pixels of gaps are taken out.
        var wide = inner - _capsW - r.Change.Width - _l.P(32);
        (r.Name.MaximumSize, r.Sub.MaximumSize) = (new Size(wide, 0), new Size(wide, 0));
        var height = r.Name.PreferredSize.Height + r.Sub.PreferredSize.Height;
        // The row is at least 52 scaled pixels tall, and otherwise the label height plus 14 of
        // padding. The labels are centred vertically in it.
        var h = Math.Max(_l.P(52), height + _l.P(14));
        var top = (h - height) / 2;
        r.Row.Height = h;
        r.Name.Location = new Point(X(0, r.Name.PreferredSize.Width), top);
        r.Sub.Location = new Point(X(0, r.Sub.PreferredSize.Width), top + r.Name.PreferredSize.Height);
        r.Change.Location = new Point(X(inner - r.Change.Width, r.Change.Width), (h - r.Change.Height) / 2);
        r.Caps.Location = new Point(X(inner - r.Change.Width - _l.P(14) - r.Caps.Width, r.Caps.Width),
            (h - r.Caps.Height) / 2 + 1);
    }

    /// <summary>Back to defaults. If every row can show its key in place, the open row closes,
    /// the current style chip is marked and gets the focus. Otherwise the page is built again.</summary>
    void BackToDefaults()
    {
        _app.ResetShortcuts();
        // `Any` stops at the first row that cannot show its key in place. Rows checked before it
        // are already updated, but the page is rebuilt anyway.
        if (_keyRows.Any(r => !ShowKey(r, false))) { RefreshPage(); return; }
        Pill now = null;
        InPlace(() =>
        {
            CloseRow();
            if (_styleChips is { IsDisposed: false }
                && _styleChips.Controls.OfType<Pill>().FirstOrDefault(p => p.Tag is KeyStyle s && s == _app.Style) is { } z)
            { Mark(_styleChips, z); now = z; }
            ShortcutBits();
        }, () => now);
    }

    /// <summary>Stops the page's running work, then clears and closes the open row.</summary>
    void CloseRow()
    {
        StopPageWork();
        if (_openMsg is { IsDisposed: false }) Clear(_openMsg);
        _openMsg = null;
        _rows.Close();
    }

    void OpenRow(string a, FlowLayoutPanel msg) => InPlace(() => OpenRowNow(a, msg), null);

    void OpenRowNow(string a, FlowLayoutPanel msg)
    {
        StopPageWork();
        if (_openMsg is { IsDisposed: false } o) Clear(o);
        _openMsg = null;
        Clear(msg);
        // Toggle returns false when the click closed the row that was already open. The old
        // message is already cleared, so nothing more is built.
        if (!_rows.Toggle(a)) return;
        _openMsg = msg;
        var rec = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
                                    FlowDirection = FlowDirection.TopDown, WrapContents = false,
                                    MaximumSize = msg.MaximumSize, Margin = new Padding(0, _l.P(4), 0, 0),
                                    BackColor = _l.Card };
        msg.Controls.Add(rec);
        var picks = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
                                      WrapContents = false, MaximumSize = new Size(msg.MaximumSize.Width, 0),
                                      Margin = new Padding(0, _l.P(8), 0, 0), BackColor = _l.Card };
        var labelPick = _l.Text(T("Or pick one:"), 9.5f, false, _l.Ink2, 0, 6);
        labelPick.BackColor = _l.Card;
        picks.Controls.Add(labelPick);
        // Running width of the picks strip, starting with its label and an 8-pixel gap.
        var fits = labelPick.PreferredSize.Width + _l.P(8);
        var current = _app.ShortcutOf(a);
        foreach (var alt in ShortcutActions.Picks(a))
        {
            var spec = ShortcutSpec.Parse(alt);
            var p = new Pill(_l, Rec(T(spec.ToString()), spec == ShortcutActions.Default(a)), Pill.Kind.Chip,
                () => Choose(a, spec, rec)) { Selected = spec == current };
            // The first pick that would overflow the message width ends the list, and later,
            // narrower picks are not tried. With a 300-wide strip, 200 already used and a 120-wide
            // pick, that pick and all after it are left out.
            if (fits + p.Width + p.Margin.Horizontal > msg.MaximumSize.Width) break;
            fits += p.Width + p.Margin.Horizontal;
            picks.Controls.Add(p);
        }
        msg.Controls.Add(picks);
        msg.Controls.Add(_l.Row(msg.MaximumSize.Width, new Pill(_l, T("Test this shortcut"), Pill.Kind.Quiet, () => StartTest(a, msg))));
        Record(a, rec);
    }

    void Clear(FlowLayoutPanel msg)
    {
        if (msg.IsDisposed) return;
        // The controls are copied first because disposing a control removes it from `msg.Controls`
        // during the loop.
        foreach (Control c in msg.Controls.Cast<Control>().ToList()) c.Dispose();
        msg.Controls.Clear();
    }

    /// <summary>Records the next keys pressed for the action. Stop, the 10-second timer,
    /// leaving the window or locking Windows end the recording. What was recorded goes
    /// through <see cref="Choose"/>.</summary>
    void Record(string action, FlowLayoutPanel msg)
    {
        // Ends any recording or test still running, so only one hook callback and one set of
        // handlers is live at a time.
        StopPageWork();
        Clear(msg);
        var say = _l.Text(T("Press the keys you want…"), 11, true, _l.AccentInk, msg.MaximumSize.Width - _l.P(120), 6);
        msg.Controls.Add(_l.Row(msg.MaximumSize.Width, say, new Pill(_l, T("Stop"), Pill.Kind.Secondary, () => _app.Hook.StopRecording())));
        msg.Controls.Add(_l.Text(T("For example Ctrl + Y, or F9. Esc stops."), 9.5f, false, _l.Ink2, msg.MaximumSize.Width, 2));
        var timer = new System.Windows.Forms.Timer { Interval = 10000 };
        timer.Tick += (_, _) => _app.Hook.StopRecording();
        EventHandler leave = (_, _) => _app.Hook.StopRecording();
        SessionSwitchEventHandler locked = (_, _) => _app.Hook.StopRecording();    // Win+L while recording: no code reads the keys while Windows is locked
        Deactivate += leave;
        SystemEvents.SessionSwitch += locked;
        timer.Start();
        var z = new fz { akz = this, timer = timer, msg = msg, action = action, leave = leave, locked = locked };
        // StopPageWork runs this cleanup, which ends the recording and unhooks the window, session
        // and timer handlers so a later recording does not also stop on them.
        _pageWork.Add(z.Cancel);
        // What was recorded goes to Choose; nothing recorded offers to record again.
        _app.Hook.Record(z.Done);
    }

    void Choose(string action, ShortcutSpec spec, FlowLayoutPanel msg)
    {
        if (msg.IsDisposed) return;
        var v = ShortcutRules.Check(spec, action, _app.Shortcuts());
        // A blocked key gets an explanation and a working alternative, never an option to save it
        // anyway.
        if (v.Blocked) { InPlace(() => { Clear(msg); Refusal(msg, action, spec, v.Code, v.Other); }, null); return; }
        if (v.Ask is not null) { InPlace(() => { Clear(msg); Ask(msg, action, spec, v.Ask); }, null); return; }
        Apply(action, spec, msg);
    }

    void Apply(string action, ShortcutSpec spec, FlowLayoutPanel msg)
    {
        // Re-checked on the way in: an answer shown a few seconds ago can be stale, and the
        // key can still be taken by something else.
        if (_app.TryShortcut(action, spec) != null || !_app.SetShortcut(action, spec))
        { InPlace(() => { Clear(msg); Refusal(msg, action, spec, "taken"); }, null); return; }
        // Only a row whose message panel still exists can be updated in place.
        var row = _keyRows.FirstOrDefault(r => r.Action == action && !r.Msg.IsDisposed);
        if (row is null || !ShowKey(row, true))
        { _justSaved = action; RefreshPage(); return; }
        // After saving, focus goes back to the row's Change button.
        InPlace(() => { CloseRow(); Clear(row.Msg); Saved(row.Msg, action); ShortcutBits(); }, () => row.Change);
    }

    /// <summary>Guidance, not arguments: the unavailable answers say why, with a key that does
    /// work beside them and never a second confirmation.</summary>
    void Refusal(FlowLayoutPanel msg, string action, ShortcutSpec spec, string code, string other = null)
    {
        var k = spec.ToString();
        string line = code switch
        {
            "needs_modifier" => string.Format(T("{0} alone would stop you typing it. Add Ctrl, Alt or Win."), k),
            "windows" => string.Format(T("Windows keeps {0} for itself."), k),
            "every_program" => string.Format(T("Every program uses {0} already."), k),
            "single_alone" => string.Format(T("{0} works alone — press it without other keys."), T(new ShortcutSpec(Mods.None, spec.Vk).ToString())),
            "same_as" => string.Format(T("{0} is already your key for \"{1}\"."), k, T(ActionTitle(other ?? ""))),
            "taken" => string.Format(T("{0} is used by another program"), k),
            _ => T("That key can't be a shortcut. Pick a letter, a number or an F-key, with Ctrl, Alt or Win."),
        };
        msg.Controls.Add(_l.Text(line, 10.5f, false, _l.Ink, msg.MaximumSize.Width, 8));
        var row = _l.Row(msg.MaximumSize.Width);
        // A free-key button is offered only when one can be suggested. "Try another key" is always
        // there.
        if (_app.SuggestFree(action) is { } free)
            row.Controls.Add(new Pill(_l, string.Format(T("Use {0}"), free), Pill.Kind.Primary, () => Apply(action, free, msg)));
        row.Controls.Add(new Pill(_l, T("Try another key"), Pill.Kind.Secondary, () => Record(action, msg)));
        msg.Controls.Add(row);
    }

    /// <summary>The judgement calls: never a refusal, always the user's choice.</summary>
    void Ask(FlowLayoutPanel msg, string action, ShortcutSpec spec, string ask)
    {
        var k = spec.ToString();
        string line = ask switch
        {
            "redo" => T("In Word and many programs, Ctrl + Y means Redo. While Yiddish Desktop runs, Ctrl + Y starts dictating instead."),
            "caps_lock" => T("Caps Lock becomes your dictation key: hold it while you talk, or tap it to start and stop. For capital letters, use Shift."),
            "mouse" => T("The side button of your mouse starts dictating. While Yiddish Desktop runs, it no longer goes back in the browser."),
            _ => string.Format(T("While Yiddish Desktop runs, {0} is only for dictating."), T(k)),
        };
        msg.Controls.Add(_l.Text(line, 10.5f, false, _l.Ink, msg.MaximumSize.Width, 8));
        msg.Controls.Add(_l.Row(msg.MaximumSize.Width,
            new Pill(_l, string.Format(T("Use {0}"), T(k)), Pill.Kind.Primary, () => Apply(action, spec, msg)),
            new Pill(_l, string.Format(T("Keep {0}"), T(_app.ShortcutOf(action).ToString())), Pill.Kind.Secondary, () => Clear(msg))));
    }

    /// <summary>After saving, the row asks for the key once to test it.</summary>
    void Saved(FlowLayoutPanel msg, string action)
    {
        msg.Controls.Add(_l.Text("✓  " + T("Saved."), 10.5f, true, _l.Ok, msg.MaximumSize.Width, 8));
        StartTest(action, msg);
    }

    /// <summary>Asks for the key once. The line beside the row says whether pressing it reached
    /// this action, or, after 30 seconds, that nothing was heard.</summary>
    void StartTest(string action, FlowLayoutPanel msg)
    {
        if (msg.IsDisposed) return;
        var k = _app.ShortcutOf(action);
        var line = _l.Text(string.Format(T("Press {0} now to try it."), T(k.ToString())), 10.5f, false, _l.Ink2, msg.MaximumSize.Width, 4);
        msg.Controls.Add(line);
        var timer = new System.Windows.Forms.Timer { Interval = 30000 };
        // `seen` is assigned to a variable first so the same delegate instance can be unsubscribed
        // later.
        Action<string> seen = null;
        // KeyTest.Stop ends the test: the timer, the subscription, and TestingAction while it still
        // names this action, so the keys work again once the test has its answer.
        var test = new KeyTest { timer = timer, owner = this, action = action, line = line, key = k };
        seen = heard =>
        {
            if (msg.IsDisposed) return;                           // navigated away: the message is gone
            test.Stop();
            // A null `heard` comes from the 30-second timer and means no key reached any action.
            var ok = heard == action;
            line.Text = ok ? T("It works.")
                           : heard is null ? T("Nothing was heard. Some keyboards need the shortcut the quick way: hold Ctrl and press, while a program is open.")
                           : string.Format(T("That reached {0} instead. Some programs keep a key of their own."), T(ActionTitle(heard)));
            line.ForeColor = ok ? _l.Ok : _l.Ink;
        };
        timer.Tick += (_, _) => seen(null);
        // Marks which action is under test, so its key press is reported through ShortcutTested.
        _app.TestingAction = action;
        _app.ShortcutTested += test.seen = seen;
        timer.Start();
        // Unsubscribing here keeps a later test from also receiving this one's results.
        _pageWork.Add(test.Stop);
    }

    /// <summary>How long saved texts are kept, in words.</summary>
    internal static string KeepWords(int d) => d <= 0
        ? T("Not kept on this computer: your dictations show here for an hour, while the app is open.")
        : string.Format(T("Kept for {0} days, only on this computer, locked to your Windows account."), d);

    /// <summary>Sends the contact details and shows how it went on the help page.</summary>
    async Task SendContact(Func<Task<string>> go)
    {
        _contactMsg = T("One moment…");
        _contactBad = false;
        ShowContactState();
        string answer;
        try
        {
            // Any exception from sending is treated as "offline" and gets the generic try-again
            // message. An empty answer means success.
            answer = await go();
        }
        catch (Exception)
        {
            answer = "offline";
        }
        if (answer != "")
        {
            _contactMsg = T(answer == "bad_contact"
                ? "That doesn't look like a phone number or an e-mail. Check it and try again."
                : "We couldn't save it right now. Please try again in a moment.");
            _contactBad = true;
        }
        // Saved: the wait is over; a note the sending left (Removed) stays to be shown once.
        else if (_contactMsg == T("One moment…")) _contactMsg = "";
        ShowContactState();
    }

    void ShowContactState()
    {
        // The status only redraws the page while the help page is showing and the window is open.
        // Otherwise the message waits in the fields.
        if (_page == "help" && !IsDisposed)
        {
            _contactFocus = true;
            ShowPage("help");
        }
    }

    sealed class Pad { public required TextBox Box; public required Control Frame; }

    /// <summary>One shortcut row on the page and the controls in it.</summary>
    sealed record KeyRow(string Action, Panel Row, KeyCaps Caps, Pill Change,
                         FlowLayoutPanel Msg, Label Name, Label Sub, int Inner, bool Taken);
}
