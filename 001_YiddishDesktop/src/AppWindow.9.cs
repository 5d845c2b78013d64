/*
 * Builds two settings pages as cards of controls and runs the live microphone meters on the first.
 * SectionMicrophone lists the microphones with a meter per row and adds a three-second test, where
 * and how the floating microphone button shows, its size and style, the silence stop and a sounds
 * toggle. It sets _levelChosen and only then starts LiveLevels. LiveLevels opens each listed
 * microphone, repaints the meters every 80 ms, adds a hint to the panel it is handed if the chosen
 * microphone stays quiet, and registers its own teardown in _pageWork. SectionShortcuts lays out
 * one hand-positioned row per available action, then the key-style chips and a back-to-defaults
 * button, keeping the rows in _keyRows and the chips in _styleChips for later handlers. Play
 * replays the last test recording, and MicProblem writes a problem message with a settings button
 * into a given panel.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using YiddishDesktop.Core;
using static YiddishDesktop.Ui;

namespace YiddishDesktop;

sealed partial class AppWindow : Form
{
    /// <summary>Microphone: which one, and the level, so it can be told to work. A level bar that never
    /// moves is ambiguous: it is also what a microphone SHOULD look like when the room is quiet.
    /// So the row you are LOOKING at moves, which is only true if you are looking at the room.</summary>
    void SectionMicrophone(int w)
    {
        // The previous list is kept in shown before _micShown is replaced, so a device absent from
        // the last build can be labeled as just plugged in; on the first build shown is null and
        // no row gets that label.
        var devs = Mic.Devices();
        var shown = _micShown;
        _micShown = devs;
        _micLookAt = Environment.TickCount64;
        _micCombo = null;
        var rtl = L.Rtl;

        var mic = AddCard(w, "Which microphone", null, '\uE720');
        // dash is the width left for each option's text beside its meter: at a scale where P
        // returns its argument and Inner is 600, 600 - 120 - 16 = 464.
        var meterW = _l.P(120); // the live bars, one per microphone
        var dash = mic.Inner - meterW - _l.P(16);
        var meters = new List<(string Device, LevelBar Bar)>();
        // windows is declared before the Windows' choice option exists because that option's own
        // click handler refers to it; lambdas capture the variable, so they see the value assigned
        // once the option is built.
        Option windows = null;

        // flat starts empty; LiveLevels puts its "we don't hear anything" message in it.
        var flat = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
            FlowDirection = FlowDirection.TopDown, WrapContents = false, MaximumSize = new Size(mic.Inner, 0), Margin = Padding.Empty, BackColor = _l.Card };
        var msg = "";

        // With no microphones there are no rows, no meters and no note about recording, and
        // LiveLevels is not started.
        if (devs.Count == 0)
        {
            mic.Controls.Add(_l.Text(T("Plug in a microphone"), 11f, true, _l.Ink, mic.Inner, 4, 0));
            mic.Controls.Add(_l.Row(mic.Inner, new Pill(_l, T("Microphone settings"), Pill.Kind.Primary, () => Ui.Open("ms-settings:sound"))));
        }
        else
        {
            // want is -1 when the saved device is empty or not in the list; msg then stays "", the
            // value _levelChosen gets for Windows' choice.
            var want = MicPick.IndexOf(_app.S.MicDevice, devs);
            msg = want >= 0 ? devs[want] : "";

            var opts = new List<Option>();
            Label goneNote = null;
            FlowLayoutPanel goneRow = null;
            // Windows' choice starts selected exactly when no listed device matches the saved one.
            // goneNote and goneRow are still null here, but the handler captures the variables and
            // reads whatever is assigned to them further down.
            var w0 = new Option(_l, Rec(T("Windows' choice"), true), T("Usually the right one."),
                want < 0, () => PickDefaultMic(windows, opts, goneNote, goneRow, devs), dash, false, "", false);
            opts.Add(w0);
            windows = w0;
            mic.Controls.Add(Tile(w0, "", rtl, meterW, meters));

            foreach (var d in devs)
            {
                var fresh = shown is not null && !shown.Contains(d);
                Option o = null;
                // When want is -1 the comparison is against null, so no device row starts
                // selected.
                o = new Option(_l, d, "", d == (want >= 0 ? devs[want] : null), () => PickMic(d, o, opts, goneNote, goneRow, devs),
                    dash, false, fresh ? T("Plugged in just now") : "", true);
                opts.Add(o);
                mic.Controls.Add(Tile(o, d, rtl, meterW, meters));
            }
            // A saved device that is not plugged in gets an explanatory note, and "Pick another"
            // moves focus to opts[0], the Windows' choice option.
            if (_app.S.MicDevice != "" && want < 0)
            {
                mic.Controls.Add(goneNote = _l.Text(string.Format(T("{0} isn't plugged in right now, so Windows' choice listens meanwhile."), _app.S.MicDevice), 9.75f, false, _l.Ink2, mic.Inner, 4, 0));
                mic.Controls.Add(goneRow = _l.Row(mic.Inner, new Pill(_l, T("Pick another"), Pill.Kind.Secondary, () => opts[0].Focus())));
            }
        }

        if (devs.Count > 0)
        {
            var observe = _l.Text(T("Only the level is shown; nothing is recorded."), 9.0f, false, _l.Ink2, mic.Inner, 6, 0)
                .With(l => l.BackColor = _l.Card);
            mic.Controls.Add(observe);
        }
        mic.Controls.Add(flat);
        var aboveLoss = _l.Text(T("The list updates by itself when you plug a microphone in."), 9.0f, false, _l.Ink2, mic.Inner, 2, 0).With(l => l.BackColor = _l.Card);
        mic.Controls.Add(aboveLoss);
        mic.Controls.Add(_l.Row(mic.Inner, new Pill(_l, T("Windows sound settings"), Pill.Kind.Quiet, () => Ui.Open("ms-settings:sound"))));
        mic.Controls.Add(new Panel { BackColor = _l.Line, Size = new Size(mic.Inner, 1), Margin = new Padding(0, _l.P(10), 0, _l.P(10)) });

        var micMsg = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
            FlowDirection = FlowDirection.TopDown, WrapContents = false, MaximumSize = new Size(mic.Inner, 0), Margin = Padding.Empty, BackColor = _l.Card };
        Pill go = null;
        // go is declared first so the click handler can pass the button itself to MicTest.
        go = new Pill(_l, T("Test: record 3 seconds"), Pill.Kind.Secondary, () => MicTest(go, micMsg), false, true, '\uE720');
        // Narrower by the button BESIDE it: the button, then the reason as a sentence in its own place.
        var said = _l.Text(T("You hear it back. It stays on this computer."),
            9.4f, false, _l.Ink2, mic.Inner - go.Width - _l.P(24), 8, 0).With(l => l.BackColor = _l.Card);
        mic.Controls.Add(_l.Row(mic.Inner, go, said));
        _micLevel = new LevelBar(_l, mic.Inner)
            { BackColor = _l.Card, Margin = new Padding(0, _l.P(8), 0, 0) };
        mic.Controls.Add(_micLevel);
        mic.Controls.Add(micMsg);
        // _levelChosen must be set before LiveLevels, which copies it to notice later changes of
        // choice; "" stands for Windows' choice.
        _levelChosen = msg;
        if (devs.Count > 0) LiveLevels(meters, flat);

        // WHERE THE WORDS SHOW. One of these at a time, and the choice is the thing made.
        var where = AddCard(w, "Where your words show", "The microphone button above the taskbar. Click it to start, right-click it for the menu. Drag it anywhere.", '\uE82D');
        var current = MicBar.Of(_app.S.MicBarMode, _app.S.ShowMicPanel);
        var shows = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
            WrapContents = false, FlowDirection = rtl ? FlowDirection.RightToLeft : FlowDirection.LeftToRight, Margin = Padding.Empty, BackColor = _l.Card };
        // Three cards share the width with two gaps of P(10): at unit scale an inner width of 630
        // gives (630 - 20) / 3 = 203 each.
        var each = (where.Inner - _l.P(10) * 2) / 3;
        var n = 0;
        foreach (var (mode, title, sub) in new[] {
            ("always", "Always", T("Always there, ready to click; it widens to show your words while you talk.")),
            ("dictating", "Only while dictating", T("It shows only while you talk, with your words as they come.")),
            ("hidden", "Hidden", string.Format(T("Never shown. {0} still works; the words just appear where you type."), _app.KeyName))})
        {
            var m = mode;
            ShowCard card = null;
            card = new ShowCard(_l, n, Rec(T(title), m == "always"), sub, m == current, () => PickShow(m, card, shows), each)
            {
                // The gap goes on the side facing the next card: a right margin on the first two
                // in left-to-right, a left margin on the last two in right-to-left, so three
                // widths plus two gaps fill the row.
                Margin = new Padding(rtl && n > 0 ? _l.P(10) : 0, 0, !rtl && n < 2 ? _l.P(10) : 0, 0)
            };
            shows.Controls.Add(card);
            n++;
        }
        where.Controls.Add(shows);

        // ITS SIZE.
        var size = Core.MicButton.SizeOf(_app.S.MicButtonSize);
        var style = Core.MicButton.StyleOf(_app.S.MicButtonStyle);
        var sizeHead = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
            WrapContents = false, Margin = new Padding(0, _l.P(16), 0, _l.P(6)), BackColor = _l.Card };
        sizeHead.Controls.Add(_l.Text(T("Size of the button"), 10.2f, true, _l.Ink, where.Inner, 0, 0));
        sizeHead.Controls.Add(new NewTag(_l));
        where.Controls.Add(sizeHead);
        var sizes = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
            WrapContents = true, MaximumSize = new Size(where.Inner, 0), Margin = Padding.Empty, BackColor = _l.Card };
        // tiles is handed to every size chip's handler while still empty; the style loop below
        // fills it, so by the time a size is clicked the handler has all the style pictures.
        var tiles = new List<ButtonPick>();
        foreach (var code in Core.MicButton.Sizes)
        {
            var id = code;
            Pill chip = null;
            chip = new Pill(_l, Rec(T(Core.MicButton.SizeLabel(id)), id == "medium"), Pill.Kind.Chip,
                () => PickSize(id, chip, sizes, tiles)) { Selected = id == size };
            sizes.Controls.Add(chip);
        }
        where.Controls.Add(sizes);

        // ITS STYLE IS A PICTURE, not chips: pictures of the button itself, as it
        // will look on this computer, with your language's word underneath.
        var styleHead = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
            WrapContents = false, Margin = new Padding(0, _l.P(16), 0, _l.P(6)), BackColor = _l.Card };
        styleHead.Controls.Add(_l.Text(T("Style of the button"), 10.2f, true, _l.Ink, where.Inner, 0, 0));
        styleHead.Controls.Add(new NewTag(_l));
        where.Controls.Add(styleHead);
        var styles = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
            WrapContents = true, MaximumSize = new Size(where.Inner, 0), Margin = Padding.Empty, BackColor = _l.Card };
        // Five across when they fit; three on the narrow page.
        var tw = where.Inner / 5 - _l.P(8);
        // Each tile also has P(4) margin on both sides, so width plus 8 is one fifth of the row.
        // At unit scale an inner width of 600 gives 112, below 124, so 192 and three across; 800
        // gives 152 and stays five across.
        if (tw < _l.P(124)) tw = where.Inner / 3 - _l.P(8);
        foreach (var code in Core.MicButton.Styles)
        {
            var id = code;
            ButtonPick tile = null;
            tile = new ButtonPick(_l, size, id, _app.KeyName, id == style, () => PickStyle(id, tile, styles), tw)
            { Margin = new Padding(_l.P(4), 0, _l.P(4), _l.P(8)) };
            styles.Controls.Add(tile);
            tiles.Add(tile);
        }
        where.Controls.Add(styles);

        // Only there when there IS one: a button that was never moved has nothing to put back.
        if (_app.S.MicPanelX is not null)
        {
            FlowLayoutPanel back = null;
            Pill put = null;
            // back is assigned in the next statement, after put's handler is built; the handler
            // captures the variable, so BackToMic receives the row the button sits in.
            put = new Pill(_l, T("Put it back above the taskbar"), Pill.Kind.Secondary, () => BackToMic(back));
            where.Controls.Add(back = _l.Row(where.Inner, put));
        }

        // Stop by itself.
        var quiet = AddCard(w, "Stop by itself", "When you forget to finish, it stops after this much quiet. Never while you hold the key.", '\uE720');
        var chips = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
            WrapContents = true, MaximumSize = new Size(quiet.Inner, 0), Margin = Padding.Empty };
        foreach (var sec in SilenceStop.Choices)
        {
            var kept = sec;
            Pill chip = null;
            // A choice of 0 means never; Rec's second argument is true only for 30 seconds, and
            // the chip matching the saved value starts selected.
            chip = new Pill(_l, Rec(kept == 0 ? T("Never") : string.Format(T("After {0} seconds"), kept), kept == 30), Pill.Kind.Chip,
                () => PickStopAfter(kept, chip, chips)) { Selected = kept == _app.S.StopAfterSilence };
            chips.Controls.Add(chip);
        }
        quiet.Controls.Add(chips);

        var sounds = AddCard(w, "Sounds", null, '\uE720');
        sounds.Controls.Add(new Toggle(_l, Rec(T("A soft sound when dictation starts and stops"), true), _app.S.Sounds, SetSounds, sounds.Inner));
    }

    /// <summary>One meter per microphone, live, and nothing recorded. The microphones are
    /// closed again when you leave this page.</summary>
    void LiveLevels(List<(string Device, LevelBar Bar)> meters, FlowLayoutPanel flat)
    {
        // While the app is busy or a test recording runs, no microphone is opened and the meters
        // stay still.
        if (_app.Busy || _testing) return;
        var level = new float[meters.Count];
        var mics = new List<Mic>();
        var started = Environment.TickCount64;
        var loudest = 0f;
        var told = false;
        for (var i = 0; i < meters.Count; i++)
        {
            var k = i;
            var mic = new Mic(meters[i].Device);
            mic.Data += c =>
            {
                // Each chunk's RMS goes into that meter's slot; only the microphone whose name
                // equals _levelChosen feeds loudest, which drives the quiet warning.
                var v = MicCheck.Rms(c);
                level[k] = v;
                if (meters[k].Device == _levelChosen) loudest = Math.Max(loudest, v);
            };
            // Start returns "" on success; a microphone that fails to start is disposed at once,
            // its slot stays 0 and its bar stays empty.
            if (mic.Start() == "") mics.Add(mic); else mic.Dispose();
        }
        var ui = new System.Windows.Forms.Timer { Interval = 80 };
        var seen = _levelChosen;
        ui.Tick += (_, _) =>
        {
            if (seen != _levelChosen) // chosen another microphone: its SILENCE counts now
            {
                seen = _levelChosen;
                started = Environment.TickCount64; loudest = 0;
                // A warning already shown for the previous choice is removed, so the new choice
                // gets its own five seconds.
                if (told && !flat.IsDisposed) InPlace(() => Clear(flat));
                told = false;
            }
            for (var i = 0; i < meters.Count; i++)
                if (!meters[i].Bar.IsDisposed) meters[i].Bar.Value = Math.Clamp(level[i] / 3000f, 0f, 1f);
            // The warning comes once per choice, after more than 5 seconds since the start or the
            // last change with no chunk from the chosen microphone above 60. If the chosen
            // microphone failed to start, loudest stays 0 and the warning still comes.
            if (!told && Environment.TickCount64 - started > 5000 && loudest < 60
                && !flat.IsDisposed)
            {
                told = true;
                InPlace(() =>
                {
                    // Inside the panel beside the list, about THE ROW YOU CHOSE, which is the
                    // microphone being watched.
                    flat.Controls.Add(_l.Text(T("We don't hear anything from this microphone"), 10f, false, _l.Ink, flat.MaximumSize.Width, 6, 0));
                    flat.Controls.Add(_l.Row(flat.MaximumSize.Width, new Pill(_l, T("Windows sound settings"), Pill.Kind.Secondary, () => Ui.Open("ms-settings:sound"))));
                });
            }
        };
        ui.Start();
        // Teardown waits in _pageWork; an error while stopping or disposing one microphone is
        // swallowed so the others are still closed.
        _pageWork.Add(() => { ui.Stop(); ui.Dispose(); foreach (var mic in mics) { try { mic.Stop(); mic.Dispose(); } catch { } } });
    }

    void Play()
    {
        // Nothing happens until a test has stored a recording. SoundPlayer.Play returns at once
        // and plays in the background; a failure is only logged.
        if (_lastTestWav is null) return;
        try { new System.Media.SoundPlayer(new MemoryStream(_lastTestWav)).Play(); }
        catch (Exception e) { Log.Write("test playback: " + e.Message); }
    }

    void MicProblem(FlowLayoutPanel msg, string code)
    {
        string url;
        string head, btn;
        // Any code other than "mic_private" gets the plug-in message and the sound settings page.
        if (code == "mic_private")
        {
            head = "Windows is keeping the microphone private";
            btn = "Open microphone settings";
            url = "ms-settings:privacy-microphone";
        }
        else
        {
            head = "Plug in a microphone"; btn = "Microphone settings"; url = "ms-settings:sound";
        }
        msg.Controls.Add(_l.Text(T(head), 10.5f, true, _l.Ink, msg.MaximumSize.Width, 8, 0));
        msg.Controls.Add(_l.Row(msg.MaximumSize.Width, new Pill(_l, T(btn), Pill.Kind.Primary, () => Ui.Open(url))));
    }

    // ---------- Shortcuts ----------

    static string ActionTitle(string a) => a switch
    {
        "english" => "Translate to English",
        "wordbook" => "Add a word to My words",
        "again" => "Type my last dictation again",
        _ => "Dictate",
    };

    /// <summary>
    /// Like ActionTitle, any action name not listed falls back to the dictation text.
    /// </summary>
    static string ActionSub(string a) => a switch
    {
        "english" => "Speak Yiddish, it types the English translation.",
        "wordbook" => "Select a word in any program, press the key, and write it your way.",
        "again" => "Your last words, typed once more where your cursor is.",
        _ => "Talk Yiddish or English; it types where your cursor is.",
    };

    void SectionShortcuts(int w)
    {
        // Rebuilding the page first closes any open row and forgets the old rows, since _keyRows
        // is refilled below.
        _rows.Close();
        _openMsg = null; _keyRows.Clear();
        var howLine = _l.Text(T(_app.KeyHow), 9.75f, false, _l.Ink2, w, 0, 10);
        // The line's minimum height is the tallest it would be for any key style, so switching
        // style does not make the page jump.
        howLine.MinimumSize = new Size(0, KeyStyles.Max(s => HowLineHeight(s, howLine, w)));
        _pageBox.Controls.Add(howLine); _howLine = howLine;

        var shortcuts = AddCard(w, "Shortcuts", null, '\uE765');
        var actions = ShortcutActions.All.Where(_app.ActionAvailable).ToList();
        var caps = actions.Select(a => Caps(a)).ToList();
        // keyW is the widest key box of all rows, so every row's key box and text column line up;
        // the same value is kept in _capsW.
        var keyW = caps.Max(c => c.Width);
        var rtl = L.Rtl;
        for (var i = 0; i < actions.Count; i++)
        {
            var a = actions[i];
            var spec = _app.ShortcutOf(a);
            var words = caps[i];
            if (i > 0) shortcuts.Controls.Add(new Panel { BackColor = _l.Line,
                Size = new Size(shortcuts.Inner, 1), Margin = new Padding(0, _l.P(4), 0, _l.P(4)) });
            var msg = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
                FlowDirection = FlowDirection.TopDown, WrapContents = false,
                MaximumSize = new Size(shortcuts.Inner, 0), Margin = Padding.Empty, BackColor = _l.Card };
            var replace = new Pill(_l, T("Change"), Pill.Kind.Secondary, () => OpenRow(a, msg));
            // ONE width for the text column, so the titles, the descriptions, and the
            // key boxes all form their own lines.
            // THE TEXT FEEDS THE ROW'S HEIGHT, so the row is as tall as its text.
            var colW = shortcuts.Inner - keyW - replace.Width - _l.P(32);
            var title = new Label { Text = T(ActionTitle(a)), Font = Ui.Semi(10.5f), ForeColor = _l.Ink, AutoSize = true,
                MaximumSize = new Size(colW, 0), UseMnemonic = false, BackColor = _l.Card };
            var sub = new Label { Text = T(ActionSub(a)), Font = Ui.F(9.4f), ForeColor = _l.Ink2, AutoSize = true,
                MaximumSize = new Size(colW, 0), UseMnemonic = false, BackColor = _l.Card };
            var text = title.PreferredSize.Height + sub.PreferredSize.Height;
            // At unit scale a 20-pixel title and an 18-pixel description give 38; 38 + 14 = 52,
            // equal to the minimum, and top = (52 - 38) / 2 = 7.
            var rowH = Math.Max(_l.P(52), text + _l.P(14));
            var row = new Panel { Size = new Size(shortcuts.Inner, rowH), BackColor = _l.Card, Margin = Padding.Empty };
            row.Controls.Add(title);
            row.Controls.Add(sub);
            words.Margin = Padding.Empty;
            row.Controls.Add(words);
            row.Controls.Add(replace);
            var top = (rowH - text) / 2;
            title.Location = new Point(Mirror(rtl, shortcuts, 0, title.PreferredSize.Width), top);
            sub.Location = new Point(Mirror(rtl, shortcuts, 0, sub.PreferredSize.Width), top + title.PreferredSize.Height);
            // Every x goes through Mirror with the control's width; the Change button sits at the
            // far end, the key box P(14) before it.
            replace.Location = new Point(Mirror(rtl, shortcuts, shortcuts.Inner - replace.Width, replace.Width), (rowH - replace.Height) / 2);
            words.Location = new Point(Mirror(rtl, shortcuts, shortcuts.Inner - replace.Width - _l.P(14) - words.Width, words.Width),
                (rowH - words.Height) / 2 + 1);
            shortcuts.Controls.Add(row);
            shortcuts.Controls.Add(msg);
            // The last argument is true when the shortcut is not working, the same condition that
            // triggers the refusal below.
            _keyRows.Add(new KeyRow(a, row, words, replace, msg, title, sub,
                shortcuts.Inner, !_app.ShortcutWorking(a)));
            _capsW = keyW;
            if (!_app.ShortcutWorking(a))
                Refusal(msg, a, spec, "taken", null); // said, not only painted

            // The confirmation for a just-saved shortcut shows on one rebuild only, because
            // _justSaved is cleared here.
            if (_justSaved == a) { _justSaved = null; Saved(msg, a); }
        }

        var style = AddCard(w, "How the dictation key works", null, '\0');
        var k0 = _app.Style;
        var chips = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
            WrapContents = true, MaximumSize = new Size(style.Inner, 0), Margin = Padding.Empty };
        foreach (var (k, name) in new[] { (KeyStyle.Both, "Tap or hold"),
            (KeyStyle.Tap, "Tap to start, tap to finish"), (KeyStyle.Hold, "Hold while talking"),
            (KeyStyle.DoubleTap, "Hold, or double-tap to keep it on") })
        {
            var key = k;
            Pill chip = null;
            // Rec is marked for the Both style only; Tag carries each chip's style for code that
            // later walks _styleChips.
            chip = new Pill(_l, Rec(T(name), key == KeyGesture.ParseStyle("both")), Pill.Kind.Chip,
                () => PickKeyStyle(key, chip, chips)) { Selected = key == k0, Tag = key };
            chips.Controls.Add(chip);
        }
        style.Controls.Add(chips);
        _styleChips = chips;

        // The label shows the default dictation key through Ltr, and the button is visible only
        // while AnyKeyChanged reports a change.
        _backDefaults = new Pill(_l, string.Format(T("Back to the defaults ({0})"), Ltr(ShortcutActions.Default("dictate").ToString())), Pill.Kind.Quiet, BackToDefaults)
            { Visible = AnyKeyChanged() };
        _pageBox.Controls.Add(_backDefaults); // under the chips it belongs to, not under the search
    }

    /// <summary>Keeps key names such as "Ctrl + Shift + D" left to right inside right-to-left text.</summary>
    static string Ltr(string keys) => L.Rtl ? "\u200E" + keys + "\u200E" : keys;
}
