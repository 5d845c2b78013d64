using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace YiddishDesktop;

/// <summary>The window. One screen at a time: there is always a way back, nothing is a wall.</summary>
internal sealed partial class AppWindow : Form
{
    private Control StepRow(int n, string text, int width)
    {
        var row = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
            WrapContents = true, MaximumSize = new Size(width, 0),
            Margin = new Padding(0, _l.P(4), 0, _l.P(2)), BackColor = _l.Card };
        row.Controls.Add(new NumDot(_l, n) { Margin = new Padding(0, _l.P(2), _l.P(12), 0) });
        // Every "{0}" in the text becomes a key-cap of the current shortcut. Text pieces that are
        // only spaces are dropped.
        foreach (var (part, i) in text.Split("{0}").Select((p, i) => (p, i)))
        {
            if (part.Trim().Length > 0)
            {
                var t = _l.Text(part.Trim(), 10.5f);
                t.Margin = new Padding(0, _l.P(5), _l.P(4), 0);
                t.MaximumSize = new Size(width - _l.P(40), 0);
                row.Controls.Add(t);
            }
            // The key-cap goes after every piece except the last, so there is one key-cap for each
            // "{0}".
            if (i < text.Split("{0}").Length - 1)
                row.Controls.Add(new KeyCaps(_l, _app.KeyName == "" ? "—" : _app.KeyName, true) { Margin = new Padding(0, _l.P(1), _l.P(4), 0) });
        }
        return row;
    }

    private void TryCommand()
    {
        if (_practice == null || _practice.IsDisposed) return;
        // The practice box becomes the target only when dictation isn't already running.
        if (!_app.Busy) _practiceTarget = true;
        Activate();
        _practice.Focus();
        // The caret goes to the end so that dictated text is added after what is already there.
        _practice.SelectionStart = _practice.TextLength;
        _app.ToggleDictation(false);
    }

    /// <summary>"Help me" → open the window on our side, down at the log, with what we'd send.</summary>
    public void OpenLogPreview()
    {
        // The send state is reset, so a preview always starts on the Send and Cancel buttons, not
        // on an earlier outcome.
        _logOpen = true; _logText = _app.LogPreview(); _logState = ""; _scrollToLog = true;
        ShowPage("help");
    }

    /// <summary>Everything about the note to us: what we'd send, and how it's going.</summary>
    private void LogCard(int w)
    {
        var c = AddCard(w, "This is exactly what we'll send", "The app's own log — no words you dictated, no Windows user name.", '\uE946');
        var view = new TextBox
        {
            Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, WordWrap = false,
            BorderStyle = BorderStyle.None, BackColor = _l.Field, ForeColor = _l.Ink,
            Font = new Font("Consolas", 8.6f), RightToLeft = RightToLeft.No,   // the log is English lines — keep it reading the same way either way
            Size = new Size(c.Inner, _l.P(150)), Margin = new Padding(0, _l.P(4), 0, _l.P(8)),
            Text = _logText.Trim() == "" ? T("The log is empty — nothing to send yet.") : _logText.Replace("\n", "\r\n"),
        };
        c.Controls.Add(view);
        // The box does not dispose the font it was given, and the card is drawn anew often.
        view.Disposed += (_, _) => view.Font.Dispose();
        // Setting the selection once the handle exists keeps the text box from opening scrolled to
        // the end of the log.
        view.HandleCreated += (_, _) => { view.SelectionStart = 0; view.SelectionLength = 0; };   // open at the top, not half-scrolled to the end

        // When the log is empty, Send isn't offered and only Cancel remains.
        bool hasLog = _logText.Trim() != "";
        switch (_logState)
        {
            case "sending": c.Controls.Add(_l.Text(T("Sending…"), 10, color: _l.Ink2, width: c.Inner)); break;
            case "sent":
                c.Controls.Add(_l.Row(c.Inner, new Control[] { _l.Text("✓  " + T("Sent — thank you. We'll look at it.") + (_logRef != "" ? "  " + string.Format(T("Reference {0}"), _logRef) : ""), 10, color: _l.Ok, width: c.Inner - _l.P(120)), new Pill(_l, T("Done"), Pill.Kind.Secondary, () => { _logOpen = false; ShowPage("home"); }) }));
                break;
            case "saved":
                c.Controls.Add(_l.Row(c.Inner, new Control[] { _l.Text("✓  " + T("Saved on your desktop as \"Yiddish Desktop log.txt\". Attach it to an e-mail to us."), 10, color: _l.Ok, width: c.Inner - _l.P(200)), new Pill(_l, T("Contact support"), Pill.Kind.Primary, _app.ContactSupport) }));
                break;
            case "error":
                // Try again goes through the same path as Send: the card shows "Sending…" first,
                // then the log is sent again.
                c.Controls.Add(_l.Row(c.Inner, new Control[] { _l.Text(T("We couldn't send it right now."), 10, width: c.Inner - _l.P(260)), new Pill(_l, T("Try again"), Pill.Kind.Primary, () => { _logState = "sending"; ShowLogAgain(); SendLog(); }), new Pill(_l, T("Save a copy"), Pill.Kind.Secondary, () => SaveLog()) }));
                break;
            default:
                var bts = _l.Row(c.Inner, Array.Empty<Control>());
                if (hasLog) bts.Controls.Add(new Pill(_l, T("Send"), Pill.Kind.Primary, () => { _logState = "sending"; ShowLogAgain(); SendLog(); }));
                bts.Controls.Add(new Pill(_l, T("Cancel"), Pill.Kind.Quiet, () => { _logOpen = false; ShowPage("home"); }));
                c.Controls.Add(bts);
                break;
        }
        // The request to scroll is used once, so later redraws don't jump back to the log card.
        if (_scrollToLog) { _scrollToLog = false; _scrollTo = c; }
    }

    /// <summary>Sends the log the card shows; the card then says how it went, with the reference we gave it.</summary>
    private async void SendLog()
    {
        var (msg, id) = await _app.SendLog(_logText);
        // An empty message means it arrived.
        _logState = msg == "" ? "sent" : "error";
        _logRef = id ?? "";
        ShowLogAgain();
    }

    /// <summary>Puts a copy of the log on the desktop, for an e-mail to us.</summary>
    private void SaveLog()
    {
        _app.SaveLogCopy(_logText);
        _logState = "saved";
        ShowLogAgain();
    }

    /// <summary>Re-render just the log card (keeps the rest of the page and its scroll position).</summary>
    private void ShowLogAgain()
    {
        // Only redraws while the help page is up. A send that finishes after the user has moved to
        // another page doesn't pull them back.
        if (_page == "help" && !IsDisposed) { _scrollToLog = true; ShowPage("help"); }
    }

    /// <summary>"Stay in touch": the newsletter sign-up, and the way to be removed from it.</summary>
    private void ContactCard(int w)
    {
        var c = AddCard(w, "Stay in touch",
            T("We'll send news about updates and Yiddish Tools offers.") + " " + T("Only if you like — leave a phone number or an e-mail."), '\uE8BD');
        if (_contactFocus) { _contactFocus = false; _scrollTo = c; }

        // When a contact is already saved, the card offers removal in place of the entry field.
        if (_app.S.ContactMasked != "")
        {
            c.Controls.Add(_l.Row(c.Inner, new Control[]
            {
                _l.Text(string.Format(T("We'll write to {0}."), _app.S.ContactMasked), 10.5f, width: c.Inner - _l.P(150)),
                new Pill(_l, T("Remove me"), Pill.Kind.Secondary, () => { _ = SendContact(async () => { var m = await _app.RemoveContact(); if (m == "") _contactMsg = T("Removed. We won't write to you."); return m; }); }),
            }));
        }
        else
        {
            var box = Field(_l.P(280), "Phone or e-mail");
            box.Box.RightToLeft = RightToLeft.No;   // a mixed-direction line reads as one item; let the text decide
            var keep = new Pill(_l, T("Keep me posted"), Pill.Kind.Primary, () =>
                _ = SendContact(async () => (await _app.SaveContact(box.Box.Text ?? "", T(Core.StayInTouch.Shown))).Message));
            // Enter does the same as the button, and marking it handled keeps the key from being
            // processed further.
            box.Box.KeyDown += (_, e) => { if (e.KeyCode == Keys.Enter) { e.Handled = true; keep.PerformClick(); } };
            c.Controls.Add(_l.Row(c.Inner, new Control[] { box, keep }));
            // When this card was scrolled to, its field is marked to take focus.
            if (_scrollTo == c) _focusContact = box.Box;
        }

        if (_contactMsg != "")
        {
            c.Controls.Add(_l.Text(_contactMsg, 9.75f, color: _contactBad ? _l.Ink : _l.Ok, width: c.Inner, top: 4, bottom: 4));
            // A success note shows once and is cleared. A problem, or the "One moment…" wait,
            // stays until something replaces it.
            if (!_contactBad && _contactMsg != T("One moment…")) _contactMsg = "";   // a passing note shows once; a problem or a wait stays up
        }
        else
        {
            c.Controls.Add(_l.Text(T("We never share it. Remove it here any time."), 9.4f, color: _l.Ink2, width: c.Inner, top: 4, bottom: 4));
        }
    }

    /// <summary>"Help" → the little "…" beside it: a menu with the way to open our log.</summary>
    private void HelpMore(Card c)
    {
        // The menu follows the app's reading direction.
        var menu = new ContextMenuStrip { RightToLeft = L.Rtl ? RightToLeft.Yes : RightToLeft.No };
        menu.Items.Add(T("Open the log"), null, (_, _) => _app.OpenLog());
        // Each click makes a new menu; it goes once closed, after its item has run.
        menu.Closed += (_, _) => BeginInvoke(() => menu.Dispose());
        menu.Show(Cursor.Position);
    }

    // ――― Settings: the sections, and the tab bar ――― 

    /// <summary>The Settings page: a bar of tabs up top, and the chosen tab's section beneath it.</summary>
    private void PageSettings(int w)
    {
        Title("Settings");
        var sections = SettingsSections();
        // A remembered tab id that no longer exists falls back to the first tab.
        if (sections.All(t => t.Id != _settingsTab)) _settingsTab = sections[0].Id;
        var bar = new Panel { Size = new Size(w, _l.P(38)), Margin = new Padding(0, 0, 0, _l.P(14)), BackColor = _l.Bg };
        int x = 0;
        foreach (var (id, title) in sections)
        {
            var tab = new Pill(_l, T(title), Pill.Kind.Tab, () => SwitchSettingsTab(id))
                { Selected = id == _settingsTab, Margin = Padding.Empty, Tag = id };
            bar.Controls.Add(tab);
            // In right-to-left layouts the tabs are laid out from the right edge, so the first tab
            // sits at the right.
            tab.Location = new Point(L.Rtl ? w - x - tab.Width : x, 0);
            x += tab.Width + _l.P(4);
        }
        bar.Controls.Add(new Panel { BackColor = _l.Line, Bounds = new Rectangle(0, bar.Height - 1, w, 1) });
        _pageBox!.Controls.Add(bar);
        _tabRow = bar;
        SettingsSection(_settingsTab, w);
    }

    /// <summary>Change tab in place: the bar stays, only what's under it is rebuilt.</summary>
    private void SwitchSettingsTab(string id)
    {
        var bar = _tabRow;
        // When the bar isn't the one on screen, an in-place swap has nothing to work on, so the
        // whole Settings page is drawn on the chosen tab.
        if (_page != "settings" || bar == null || bar.IsDisposed || bar.Parent != _pageBox)
        {
            _settingsTab = id;
            ShowPage("settings");
            return;
        }
        // Clicking the tab that is already open changes nothing and keeps the scroll position.
        if (id == _settingsTab) return;
        // Work started by the old section stops before its controls are disposed.
        StopPageWork();
        _settingsTab = id;
        foreach (Control c in bar.Controls)
            if (c is Pill p) p.Selected = (string?)p.Tag == id;
        // Everything after the tab bar belongs to the old section, so that is what is disposed;
        // the bar and anything above it stay.
        int from = _pageBox!.Controls.IndexOf(bar) + 1;
        Hold(_pageBox, false);
        _pageBox.SuspendLayout();
        try
        {
            // ToList takes a copy first, because disposing a control removes it from the
            // collection being walked.
            foreach (var old in _pageBox.Controls.Cast<Control>().Skip(from).ToList()) old.Dispose();
            // A new section starts at the top, not at the old section's scroll position.
            _pageBox.AutoScrollPosition = Point.Empty;
            _tail = null;
            SettingsSection(id, ContentW);
        }
        finally
        {
            _pageBox.ResumeLayout(true);
            FitScroll(_pageBox);
            Hold(_pageBox, true);
            _pageBox.PerformLayout();
        }
    }

    /// <summary>Open Settings on one tab — the per-tab links elsewhere and the tray's quick settings land here.</summary>
    public void ShowSettings(string section)
    {
        // Asking for the tab that is already open redraws it in place instead of rebuilding the
        // page.
        if (_page == "settings" && _settingsTab == section && !_pageBox!.IsDisposed) { RefreshPage(); return; }
        if (_page == "settings") { SwitchSettingsTab(section); return; }
        _settingsTab = section;
        ShowPage("settings");
    }

    /// <summary>A taller button: at least 96 wide and 44 high.</summary>
    private Pill Tall(Pill p) { p.MinimumSize = new Size(Math.Max(p.MinimumSize.Width, _l.P(96)), _l.P(44)); return p; }

    /// <summary>"Your recordings": what is kept, the way to delete it, and — until they're accepted — a note
    /// about our terms with a button to read them.</summary>
    private void SectionPrivacy(int w)
    {
        var c = AddCard(w, "Your recordings");
        c.Controls.Add(_l.Text(T("What you dictate is kept (sound and text), with the fixes you make, to make our Yiddish better. You can delete it at any time."),
            10, color: _l.Ink2, width: c.Inner, top: 2, bottom: 10));

        // The forget ceremony lives in one box so "ask" can become "busy" can become the outcome without
        // reflowing the whole section: each state is a different set of children in the same box.
        var box = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
            FlowDirection = FlowDirection.TopDown, WrapContents = false, MaximumSize = new Size(c.Inner, 0),
            Margin = Padding.Empty, BackColor = _l.Card };
        c.Controls.Add(box);
        _forgetBox = box;
        ForgetRow(box);

        // The terms card shows only while the training terms are not yet accepted.
        if (!_app.TermsTrain)
        {
            var terms = AddCard(w, "Our terms");
            // Only until the terms about training are accepted.
            terms.Controls.Add(_l.Text(T("Our terms have one new sentence, about fixes and training."), 10, color: _l.Ink2, width: terms.Inner, top: 2, bottom: 8));
            terms.Controls.Add(_l.Row(terms.Inner, new[] { Tall(new Pill(_l, T("Read it"), Pill.Kind.Secondary, () => ReadTerms(terms))) }));
        }
    }

    /// <summary>The forget ceremony's current line and button(s), inside <paramref name="box"/>. Reused by
    /// <see cref="SetForget"/> so a state change swaps the children in place.</summary>
    private void ForgetRow(FlowLayoutPanel box)
    {
        int inner = box.MaximumSize.Width;
        void line(string s, Color? color = null) => box.Controls.Add(_l.Text(T(s), 10, color: color ?? _l.Ink2, width: inner, top: 2, bottom: 6));
        void retry(string s)
        {
            line(s);
            box.Controls.Add(_l.Row(inner, new[] { Tall(new Pill(_l, T("Try again"), Pill.Kind.Primary, DoForget)),
                                                   Tall(new Pill(_l, T("Later"), Pill.Kind.Secondary, () => SetForget(null))) }));
        }
        switch (_forgetState)
        {
            case "ask":
                line("Delete everything you said before? This cannot be undone.", _l.Ink);
                box.Controls.Add(_l.Row(inner, new[] { Tall(new Pill(_l, T("Delete"), Pill.Kind.Primary, DoForget)),
                                                       Tall(new Pill(_l, T("Cancel"), Pill.Kind.Secondary, () => SetForget(null))) }));
                break;
            case "busy":
                line("Deleting…");
                break;
            case "done":
                line("Deleted. Nothing you said on this computer before now is kept.", _l.Ok);
                break;
            case "incomplete":
                retry("Not everything was deleted yet.");
                break;
            case "offline":
                retry("No connection right now, so nothing was deleted yet.");
                break;
            case "server":
                retry("Something went wrong on our side, so nothing was deleted yet.");
                break;
            case "cap":
                // Without a time from the server, the message shows a time one hour from now.
                box.Controls.Add(_l.Text(string.Format(T("Not deleted yet. Try again at {0}."), (_forgetAt ?? DateTime.Now.AddHours(1)).ToString("H:mm")), 10, width: inner, top: 2, bottom: 8));
                break;
            default:    // "idle": the quiet button that opens the way in
                box.Controls.Add(_l.Row(inner, new[] { Tall(new Pill(_l, T("Delete my recordings"), Pill.Kind.Secondary, () => SetForget("ask"))) }));
                break;
        }
    }

    /// <summary>Swap the forget box's content — in place when the page is still up, else just remember it.</summary>
    private void SetForget(string? state, string? focus = null)
    {
        _forgetState = state;
        var box = _forgetBox;
        // When the privacy tab isn't showing, the state is only remembered; ForgetRow draws it the
        // next time the section opens.
        if (box == null || box.IsDisposed || _page != "settings" || _settingsTab != "privacy") return;   // nothing up to keep still; it draws right next open
        Control? to = null;
        InPlace(() =>
        {
            Clear(box);
            ForgetRow(box);
            // Focus goes to the button whose text matches the requested one, or to the first
            // button, so the keyboard isn't left on a control that was just removed.
            to = focus == null ? null : Descendants(box).OfType<Pill>().FirstOrDefault(p => p.Text == T(focus));
            to ??= Descendants(box).OfType<Pill>().FirstOrDefault();
        }, () => to);
    }

    private async void DoForget()
    {
        SetForget("busy", null);
        DateTime? at = null;
        string to;
        // Learn.Deleted runs only when DeleteRecordings returns without throwing.
        try { (to, _, at) = await _app.DeleteRecordings(); Learn.Deleted(_app.S); }
        catch (Exception ex) { Log.Write("delete my recordings: " + ex.GetType().Name); to = "server"; }
        _forgetAt = at;
        // When the window has closed, the outcome is stored so the next window opens showing it.
        if (IsDisposed) { _forgetState = to; return; }    // resume in that mood
        SetForget(to);
    }

    /// <summary>The Settings tabs, in order: id and title.</summary>
    private static List<(string Id, string Title)> SettingsSections() => new()
    {
        ("shortcuts", "Shortcuts"),
        ("microphone", "Microphone"),
        ("writing", "Writing"),
        ("general", "General"),
        ("privacy", "Privacy"),
    };

    private void SettingsSection(string id, int w)
    {
        switch (id)
        {
            case "microphone": SectionMicrophone(w); break;
            case "general": SectionGeneral(w); break;
            case "writing": SectionWriting(w); break;
            case "privacy": SectionPrivacy(w); break;
            default: SectionShortcuts(w); break;
        }
    }

    /// <summary>On Home, the shortcut card gets a link that opens the Shortcuts tab.</summary>
    private void HomeShortcutExtras(Card keys) =>
        keys.Controls.Add(_l.Row(keys.Inner, new[] { new Pill(_l, T("Change the shortcut"), Pill.Kind.Quiet, () => ShowSettings("shortcuts")) }));

    private string Rec(string label, bool isDefault) => isDefault ? label + "  " + T("(recommended)") : label;

    /// <summary>Called when Windows says the default input changed or a device plugged/unplugged — and also on a
    /// slow clock while the microphone list is shown. Only re-renders when the list of microphones actually changed,
    /// so an open dropdown isn't closed for nothing.</summary>
    public void MicsMaybeChanged()
    {
        // Each guard leaves the page as it is: nothing is shown to refresh, a test is running, or
        // the microphone dropdown is open and a re-render would close it.
        if (IsDisposed || _micShown == null || _page != "settings" || _settingsTab != "microphone") return;
        if (_testing) return;                                 // mid-test: leave the page as it is
        if (_micCombo is { IsDisposed: false } cb && cb.DroppedDown) return;
        // Only re-renders when the device list differs in order or content from what was drawn, so
        // an unchanged list never rebuilds the page.
        if (!Mic.Devices().SequenceEqual(_micShown)) RefreshPage();
    }

    /// <summary>The improved mode's status line: "Getting ready…" (with a percentage while it downloads), what it
    /// still needs, or "On" when it's ready.</summary>
    private string BetterStateText()
    {
        var s = _app.BetterState;
        // "downloading" is 11 characters, so s[12..] skips it and the separator after it:
        // "downloading 42" gives "Getting ready — 42%". With nothing after the word, the plain
        // wait text shows.
        if (s.StartsWith("downloading")) return s.Length > 12 ? string.Format(T("Getting ready — {0}%"), s[12..]) : T("Getting ready…");
        // "space " is 6 characters, so s[6..] is the number of megabytes still needed.
        if (s.StartsWith("space "))   return string.Format(T("Needs {0} MB more free space on this computer."), s[6..]);
        if (s.StartsWith("memory "))  return T("Needs more free memory. Close a few programs, then try again.");
        // "failed" and any state not listed give an empty line, which leaves a hidden row hidden.
        return s switch { "ready" => "✓  " + T("On"), "failed" => "", "getting" => T("Getting ready…"), _ => "" };
    }

    /// <summary>What changes with the clock on the page: the microphone list, the improved mode's status line,
    /// and the level meter while the microphone is being tested.</summary>
    private void PageLive()
    {
        // Every two seconds, look whether the microphones changed.
        if (_micShown != null && Environment.TickCount64 - _micLookAt > 2000)
        { _micLookAt = Environment.TickCount64; MicsMaybeChanged(); }
        // The Improved line — nothing to ask for, so it just fills in: "Getting ready…", then the percentage.
        if (_betterState is { IsDisposed: false } bst)
        {
            var want = BetterStateText();
            if (bst.Text != want)
            {
                bst.Text = want;
                // An empty status never opens its row; only text that has something to say makes a
                // hidden row visible.
                if (want != "" && bst.Parent is { Visible: false } row)
                    InPlace(() => row.Visible = true);                          // a row the page didn't open with
            }
        }

        // The meter: the test's loudness as a position from 0 to 1, empty when not testing.
        if (_micLevel is { IsDisposed: false } lb)
            lb.Value = _testing ? Math.Clamp(_testRms / 3000f, 0f, 1f) : 0f;
        // The rail's minute line follows the usage the program asks for after each take.
        if (_minuteLine is { IsDisposed: false } ml && PlanLine() is var plan && ml.Text != plan) ml.Text = plan;
    }
}
