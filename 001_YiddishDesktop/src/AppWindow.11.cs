/*
 * Settings and account handlers for the app window. Most switches and pickers write one field of
 * _app.S, call SettingsChanged to save it, and then use InPlace to refresh the marks on the page.
 * The command fields are the exception: their setters only write, and SaveCommands saves once for
 * all of them. The phone sign-in keeps _phone, _codeByCall and _challenge between StartPhone and
 * Verify so that a code can be resent or sent the other way. The microphone test owns its timers
 * and microphone, and registers a cancel in _pageWork so that leaving the page ends it.
 */
using System.Drawing;
using Microsoft.Win32;
using YiddishDesktop.Core;

namespace YiddishDesktop;

sealed partial class AppWindow : Form
{
    async void ReadTerms(Card terms)
    {
        // The checks after the await matter because the window or the card may have closed during
        // the read, and the card is hidden only while TermsTrain is still on.
        await _app.ReadNewTerms();
        if (IsDisposed || terms.IsDisposed || !_app.TermsTrain) return;
        InPlace(() => terms.Visible = false, null);
    }

    // Forgetting what is stored: a line of the panel, and what shows when it fails.
    Label ForgetLine(string en, Color c, int inner) => _l.Text(T(en), 10f, false, c, inner, 2, 6);

    void ForgetFailed(FlowLayoutPanel box, int inner, string en)
    {
        // Adds the failure text and a retry pill that runs DoForget again.
        box.Controls.Add(ForgetLine(en, _l.Ink, inner));
        box.Controls.Add(_l.Row(inner, Tall(new Pill(_l, T("Try again"), Pill.Kind.Primary, DoForget, false, true))));
    }

    /// <summary>
    /// Puts the forget control back in its idle state, with the delete button showing.
    /// </summary>
    void ForgetCancel() => SetForget("idle", "Delete my recordings");

    /// <summary>
    /// While the question is open, the same button reads Cancel.
    /// </summary>
    void ForgetAsk() => SetForget("ask", "Cancel");

    // The switches of the settings panel: each one saves straight away.
    void SetCleanUp(bool v)
    {
        _app.S.CleanUp = v;
        _app.SettingsChanged();
    }

    void SetPunctuation(bool v)
    {
        _app.S.Punctuation = v;
        _app.SettingsChanged();
    }

    void SetProgramStyle(bool v)
    {
        _app.S.ProgramStyle = v;
        _app.SettingsChanged();
    }

    void SetSpaceAfter(bool v)
    {
        _app.S.SpaceAfter = v;
        _app.SettingsChanged();
    }

    void SetFixButton(bool v)
    {
        _app.S.FixButton = v;
        _app.SettingsChanged();
    }

    void SetTypeAtEnd(bool v)
    {
        _app.S.TypeAtEnd = v;
        // Marks the live typing choice as set by hand, which the other switches do not do.
        _app.S.LiveChosenByHand = true;
        _app.SettingsChanged();
    }

    /// <summary>
    /// These getters and setters write the setting without saving it; SaveCommands saves once after
    /// all fields are set.
    /// </summary>
    string GetNewLineCmd() => _app.S.CmdNewLine;
    void SetNewLineCmd(string v) => _app.S.CmdNewLine = v;
    string GetParagraphCmd() => _app.S.CmdParagraph;
    void SetParagraphCmd(string v) => _app.S.CmdParagraph = v;
    string GetScratchCmd() => _app.S.CmdScratch;
    void SetScratchCmd(string v) => _app.S.CmdScratch = v;

    // An x position inside a card, mirrored when the layout runs right to left.
    static int Mirror(bool rtl, Card card, int x, int width) => !rtl ? x : card.Inner - x - width;

    void SaveCommands(List<(Framed, Action<string>)> fields, Label saved)
    {
        foreach (var (box, set) in fields)
            set(box.Box.Text.Trim());
        _app.SettingsChanged();
        saved.Text = "✓  " + T("Saved.");
    }

    void SetHears(string id, Pill chip, FlowLayoutPanel hchips)
    {
        _app.SetHears(id);
        InPlace(() => Mark(hchips, chip), null);
    }

    void SetBetterWords(bool on, Option quick, Option slow, Pill fix, FlowLayoutPanel stateRow)
    {
        _app.SetBetterWords(on);
        InPlace(() => RefreshBetter(quick, slow, fix, stateRow), null);
    }

    // Fix is here when the better package has fallen: it means trying again,
    // or making room first.
    void RetryUpgrade(Option quick, Option slow, Pill fix, FlowLayoutPanel stateRow)
    {
        // When space is short and the better words are off, this only opens the storage page and
        // returns without a refresh.
        if (_app.BetterNeed is { Item1: "space" } && !_app.BetterWords) { Ui.Open("ms-settings:storagesense"); return; }
        // A failed download is restarted by switching the better words on again.
        if (_app.BetterState == "failed") _app.SetBetterWords(true);
        InPlace(() => RefreshBetter(quick, slow, fix, stateRow), null);
    }

    void RefreshBetter(Option quick, Option slow, Pill fix, FlowLayoutPanel stateRow)
    {
        // The quick and slow options are always opposite, so exactly one is marked.
        quick.On = !_app.BetterWords;
        slow.On = _app.BetterWords;
        if (_betterState is { IsDisposed: false })
            _betterState.Text = BetterStateText();
        // A need counts only while the better words are off; for example, a need of ("space", …)
        // with them off shows "Free up space".
        bool need = _app.BetterNeed.HasValue && !_app.BetterWords;
        fix.Text = T(need && _app.BetterNeed.Value.Item1 == "space" ? "Free up space" : "Try again");
        fix.Visible = need || _app.BetterState == "failed";
        // The row stays visible if it holds either the fix pill or some state text.
        stateRow.Visible = fix.Visible || BetterStateText() != "";
    }

    async Task StartPhone(Framed phone, bool call)
    {
        var d = AccountClient.Phone(phone.Box.Text);
        // A null from Phone means the number was not accepted, so no request is sent.
        if (d == null) { Say(T("Please check the number: 10 digits, like 845 555 0150."), phone.Box); return; }
        _phone = phone.Box.Text;
        // These are remembered so that OtherWay can flip the channel and SendAgain can repeat it.
        _codeByCall = call;
        var a = await _app.Accounts.AskCodeAsync(d, call, L.Lang, _app.Computer);
        _codeFail = a.Ok ? null : a.Code;
        if (a.Ok) { _challenge = a.Value; _accNote = T(call ? "We're calling you now with the code." : "We sent you a code by text."); }
        else _accNote = a.Code == "not_sent"
            ? T(call ? "The call didn't go through. We can text you the code instead." : "The text didn't go through. We can call you with the code instead.")
            : AccountWords(a.Code, a.RetryAfter).Item1;
        RefreshAccount();
    }

    void TextCode(Framed phone) => _ = StartPhone(phone, false);
    void CallCode(Framed phone) => _ = StartPhone(phone, true);
    void OtherWay(Framed phone) => _ = StartPhone(phone, !_codeByCall);
    void SendAgain(Framed phone) => _ = StartPhone(phone, _codeByCall);

    async void Verify(string challenge, Framed code, Framed name, Framed who)
    {
        // Keeps only ASCII digits, so "12 34-56" becomes "123456"; fewer than four digits stops
        // before the request.
        var digits = new string(code.Box.Text.Where(char.IsAsciiDigit).ToArray());
        if (digits is not { Length: >= 4 }) { Say(T("Type the code first."), code.Box); return; }
        var a = await _app.Accounts.VerifyAsync(challenge, digits, name.Box.Text, who.Box.Text, _app.Computer, L.Lang);
        if (a.Ok)
        {
            // The second argument is true when the who field is blank.
            _app.SignedInNow(a.Value, string.IsNullOrWhiteSpace(who.Box.Text));
            _challenge = null;
            // Clearing the challenge and _me makes RefreshAccount show the signed-in state.
            _me = null;
            _accNote = T("You're signed in.");
        }
        else
        {
            // An expired or locked code cannot be tried again: a new one is needed.
            if (a.Code is "expired" or "locked") _challenge = null;
            _accNote = AccountWords(a.Code, a.RetryAfter).Item1;
        }
        RefreshAccount();
    }

    // A microphone with its level meter beside it.
    Control Tile(Control o, string dev, bool rtl, int meterW, List<(string, LevelBar)> meters)
    {
        var row = new FlowLayoutPanel
        {
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            WrapContents = false,
            FlowDirection = rtl ? FlowDirection.RightToLeft : FlowDirection.LeftToRight,
            Margin = Padding.Empty, BackColor = _l.Card
        };
        var bar = new LevelBar(_l, meterW) { BackColor = _l.Card };
        // The top margin centres the bar against the control; for example, heights of 40 and 10
        // give (40 - 10) / 2 = 15, and a taller bar gets 0.
        bar.Margin = new Padding(_l.P(16), Math.Max(0, (o.Height - bar.Height) / 2), 0, 0);
        row.Controls.Add(o);
        row.Controls.Add(bar);
        // The device name is paired with its bar so that the meter can be matched to its
        // microphone.
        meters.Add((dev, bar));
        return row;
    }

    void SetSounds(bool v)
    {
        _app.S.Sounds = v;
        _app.SettingsChanged();
    }

    void PickMic(string name, Option o, List<Option> opts, Control goneNote, Control goneRow, List<string> devs)
    {
        _app.S.MicDevice = name;
        _app.SettingsChanged();
        // The log holds a position rather than the device name; an empty name means Windows'
        // default, and a name missing from devs logs as device 0.
        Log.Write("microphone: " + (name == "" ? "Windows' choice" : "device " + (devs.IndexOf(name) + 1)));
        _levelChosen = name;
        InPlace(() =>
        {
            Mark(opts, o);
            // Picking any microphone hides the note and row about a missing one.
            if (goneNote != null) goneNote.Visible = false;
            if (goneRow != null) goneRow.Visible = false;
        }, null);
    }

    void PickDefaultMic(Option w0, List<Option> opts, Control goneNote, Control goneRow, List<string> devs) =>
        PickMic("", w0, opts, goneNote, goneRow, devs);

    void PickShow(string m, ShowCard card, FlowLayoutPanel shows)
    {
        _app.S.MicBarMode = m;
        // The panel is shown only for the "always" mode.
        _app.S.ShowMicPanel = m == "always";
        _app.SettingsChanged();
        InPlace(() => Mark(shows, card), null);
    }

    void PickSize(string id, Pill chip, FlowLayoutPanel sizes, List<ButtonPick> tiles)
    {
        _app.S.MicButtonSize = id;
        _app.SettingsChanged();
        // Every style tile previews the new size, not just the chosen chip.
        InPlace(() => { Mark(sizes, chip); foreach (var tile in tiles) tile.ShowSize(id); }, null);
    }

    void PickStyle(string id, ButtonPick tile, FlowLayoutPanel styles)
    {
        _app.S.MicButtonStyle = id;
        _app.SettingsChanged();
        InPlace(() => Mark(styles, tile), null);
    }

    void BackToMic(FlowLayoutPanel back)
    {
        _app.PutMicBack();
        // The back row is hidden only when PutMicBack left no stored panel position.
        if (!_app.S.MicPanelX.HasValue)
            InPlace(() => back.Visible = false, () => back);
    }

    void PickStopAfter(int sec, Pill chip, FlowLayoutPanel qchips)
    {
        _app.S.StopAfterSilence = sec;
        _app.SettingsChanged();
        InPlace(() => Mark(qchips, chip), null);
    }

    Action? Cancelled;

    /// <summary>Three seconds from the microphone, then offered for playback. The microphone
    /// is released the moment the recording is in.</summary>
    void MicTest(Pill go, FlowLayoutPanel msg)
    {
        // The _testing flag is set only after the microphone starts, and End clears it.
        if (_testing) return; // a second press would start a second counter
        StopPageWork(); // the level meters hold this microphone
        Clear(msg);
        if (_app.Busy)
        {
            msg.Controls.Add(_l.Text(T("Finish the dictation first, then test."), 10.5f, false, _l.Ink, msg.MaximumSize.Width, 8, 0));
            return;
        }
        const int secs = 3;
        var gate = new object();
        var bytes = new List<byte>();
        var pieces = new List<float>();
        var mic = new Mic(_app.S.MicDevice);
        // The handler appends under gate because End copies the same lists under that lock;
        // _testRms is written outside it.
        mic.Data += c =>
        {
            var rms = MicCheck.Rms(c);
            lock (gate) { bytes.AddRange(c); pieces.Add(rms); }
            _testRms = rms;
        };
        // Start returns an empty string on success and otherwise a problem text, which MicProblem
        // shows after the microphone is disposed.
        var failed = mic.Start();
        if (failed != "")
        {
            mic.Dispose();
            MicProblem(msg, failed);
            return;
        }
        _testing = true;
        go.Enabled = false;

        var left = secs;
        var ended = false;
        // timer fires once, after the whole three seconds, and ends the test; count ticks each
        // second only to update the label.
        var timer = new System.Windows.Forms.Timer { Interval = secs * 1000 };
        var count = new System.Windows.Forms.Timer { Interval = 1000 };
        void End(bool show)
        {
            // The ended flag makes End run once, whether it is reached from the timer or from
            // Cancelled.
            if (ended) return;
            ended = true;
            timer.Stop();
            timer.Dispose();
            count.Stop();
            count.Dispose();
            mic.Stop();
            mic.Dispose();
            _testing = false;
            _testRms = 0;
            if (!go.IsDisposed) { go.Enabled = true; go.Text = T("Test again"); }
            // A cancelled test, or one whose page is gone, releases everything but shows no
            // verdict.
            if (!show || msg.IsDisposed) return;
            byte[] bs;
            List<float> r;
            // The copies taken under the lock let the verdict and playback work without racing the
            // handler.
            lock (gate) { bs = bytes.ToArray(); r = pieces.ToList(); }
            var verdict = MicCheck.Judge(r);
            var (text, good) = verdict switch
            {
                "good" => ("We hear you clearly.", true),
                "quiet" => ("We hear you, but softly. Come a little closer, or pick another microphone above.", false),
                "loud" => ("That's very loud. Move the microphone a little further away.", false),
                _ => ("We heard only silence. The microphone may be muted — or pick another one above.", false)
            };
            msg.Controls.Add(_l.Text((good ? "✓  " : "") + T(text), 10.5f, good, good ? _l.Ok : _l.Ink, msg.MaximumSize.Width, 8));
            var row = _l.Row(msg.MaximumSize.Width);
            // Playback and its pill appear only when some audio arrived.
            if (bs.Length > 0)
            {
                _lastTestWav = DoorListener.Wav(MicCheck.Samples(bs));
                Play();
                row.Controls.Add(new Pill(_l, T("Play it again"), Pill.Kind.Secondary, Play, false, true));
            }
            if (!good) row.Controls.Add(new Pill(_l, T("Microphone settings"),
                Pill.Kind.Secondary, () =>
                {
                    Ui.Open("ms-settings:sound");
                }, false, true));
            msg.Controls.Add(row);
            Log.Write("microphone test: " + verdict);
        }
        EventHandler tick = null!;
        // With secs at 3, the label reads "Listening… 2", then "Listening… 1", and nothing at
        // zero.
        tick = (_, __) => { left--; if (!go.IsDisposed && left > 0) go.Text = string.Format(T("Listening… {0}"), left); };
        count.Tick += tick;
        timer.Tick += (_, _) => End(true);
        // Cancelled ends the test without showing a verdict.
        Cancelled = () => End(false);
        // Leaving the page ends the test, or a tick after the page is gone would touch go and msg,
        // which no longer exist, and would leave _testing set.
        _pageWork.Add(() => Cancelled?.Invoke()); // LEAVING MID-TEST MUST NOT FIRE LATER
        timer.Start();
        count.Enabled = true;
    }

    // The keyboard card: how tall a style's explanation is, and the keys it shows.
    int HowLineHeight(KeyStyle k, Label howLine, int w) =>
        TextRenderer.MeasureText(T(KeyGesture.HowLine(k)), howLine.Font, new Size(w, 0), TextFormatFlags.WordBreak).Height;

    /// <summary>
    /// Shows the current shortcut for the action as key caps.
    /// </summary>
    KeyCaps Caps(string action) => new KeyCaps(_l, _app.ShortcutOf(action).ToString(), true, false);

    void PickKeyStyle(KeyStyle k, Pill chip, FlowLayoutPanel chips)
    {
        _app.Style = k;
        // ShortcutBits redraws the shortcut parts of the page for the new style.
        InPlace(() => { Mark(chips, chip); ShortcutBits(); }, null);
    }

    // Recording stops when the timer runs out, when the focus leaves, or when
    // the session is locked or disconnected.
    void StopHook() => _app.Hook.StopRecording();

    /// <summary>
    /// This overload matches an event handler signature.
    /// </summary>
    void StopHook(object sender, EventArgs e) => _app.Hook.StopRecording();

    void StopWhenAway(object sender, SessionSwitchEventArgs e)
    {
        // BeginInvoke queues the stop on the window's thread instead of running it inside the
        // session event.
        if (e.Reason is SessionSwitchReason.ConsoleDisconnect or SessionSwitchReason.RemoteDisconnect or SessionSwitchReason.SessionLock)
            BeginInvoke(new System.Action(StopHook));
    }
}
