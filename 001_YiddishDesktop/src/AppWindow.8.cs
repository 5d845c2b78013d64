/*
 * Builds the controls for two settings pages, one for how speech is written out and one for
 * general app behaviour. Each section method asks AddCard for cards sized to the width w, then
 * fills them with toggles, pills, chips and text rows. Each control is wired to a Set… helper or
 * an _app call, so the page reads from the shared _app state and writes changes back to it. On the
 * writing page, the Quick and Better words options, their status text and the retry button share
 * local variables captured by their callbacks, and the status label is kept in the _betterState
 * field. Layout direction follows L.Rtl throughout.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using YiddishDesktop.Core;

namespace YiddishDesktop;

internal sealed partial class AppWindow : Form
{
    private void SectionWriting(int w)
    {
        bool rtl = L.Rtl;

        // The card about which language is heard is added only when the app offers that choice, so
        // the page can have one card fewer.
        if (_app.HearsOffered)
        {
            var hears = AddCard(w, "What it hears",
                "Auto types each language in its own letters. Pick one if you only speak that language.",
                '\uE720');
            // A MaximumSize height of 0 leaves the height free, while the width cap makes the
            // chips wrap onto new lines instead of widening the card.
            var chips = new FlowLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                WrapContents = true,
                MaximumSize = new Size(hears.Inner, 0),
                Margin = Padding.Empty
            };
            foreach (var (id, label) in Hearing.Choices)
            {
                // The chip is declared before it is built so the click callback can capture the
                // variable and pass the chip itself to SetHears once the assignment has run.
                Pill? chip = null;
                // The choice with the empty id passes true to Rec, and a chip starts selected only
                // when its id equals the current pick.
                chip = new Pill(_l, Rec(T(label), id == ""), Pill.Kind.Chip,
                    () => SetHears(id, chip, chips))
                { Selected = id == _app.HearsPick };
                chips.Controls.Add(chip);
            }
            hears.Controls.Add(chips);
        }

        var way = AddCard(w, "Quick, or better words", null, '\uE82D');
        // Two options share one row with a gap between them: with Inner 600 and a gap of 10, each
        // gets (600 - 10) / 2 = 295.
        int half = (way.Inner - _l.P(10)) / 2;
        // Wrapping is off so both options stay on one row, and the flow direction flips for
        // right-to-left so Quick stays on the reading-start side.
        var ways = new FlowLayoutPanel
        {
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            WrapContents = false,
            FlowDirection = rtl ? FlowDirection.RightToLeft : FlowDirection.LeftToRight,
            Margin = Padding.Empty,
            BackColor = _l.Card
        };
        // All four are declared up front because each callback hands all of them to its helper;
        // the closures read them at click time, after they have all been assigned.
        Option quick = null, slow = null; Pill fixBtn = null; FlowLayoutPanel stateRow = null;
        quick = new(_l, Rec(T("Quick"), !_app.HighIsDefault), T("Words come in right away."),
            !_app.BetterWords, () => SetBetterWords(false, quick, slow, fixBtn, stateRow), half);
        slow = new(_l, Rec(T("Better words"), _app.HighIsDefault), T("Gets more words right."),
            _app.BetterWords, () => SetBetterWords(true, quick, slow, fixBtn, stateRow), half);
        // Both options get the taller height so the row lines up even when one description wraps
        // to more lines.
        int rowH = Math.Max(quick.Height, slow.Height);
        quick.Height = slow.Height = rowH;
        // The gap goes on the side of Quick that faces Better words: its right margin in
        // left-to-right layout, its left margin in right-to-left.
        quick.Margin = new Padding(rtl ? _l.P(10) : 0, 0,
            rtl ? 0 : _l.P(10), 0);
        slow.Margin = Padding.Empty;
        ways.Controls.Add(quick);
        ways.Controls.Add(slow);
        way.Controls.Add(ways);
        // The status text is kept in a field so it can be updated after the page is built; its
        // width leaves 200 for the button beside it.
        _betterState = _l.Text(BetterStateText(), 9.4f, false, _l.Ink2, way.Inner - _l.P(200), 6);
        fixBtn = new Pill(_l, T("Try again"), Pill.Kind.Secondary, () => RetryUpgrade(quick, slow, fixBtn, stateRow));
        stateRow = _l.Row(way.Inner, _betterState, fixBtn);
        way.Controls.Add(stateRow);
        // RefreshBetter runs once here so the options, status row and retry button match the
        // current state as soon as they are built.
        void Backend() { RefreshBetter(quick, slow, fixBtn, stateRow); }
        Backend();

        var auto = AddCard(w, "Clean-up", null, '\uE70F');
        var tidy = new Toggle(_l, Rec(T("Tidy up as I talk: drop אה and אמ, fix the spaces"), true),
            _app.S.CleanUp, SetCleanUp, auto.Inner);
        auto.Controls.Add(tidy); Tip(tidy, T("Off = typed exactly as you said it."));
        // A one-pixel panel in the line colour serves as a divider between toggles.
        auto.Controls.Add(new Panel { BackColor = _l.Line, Size = new Size(auto.Inner, 1),
            Margin = new Padding(0, _l.P(4), 0, _l.P(4)) });
        var punct = new Toggle(_l, Rec(T("Full stops, commas and question marks"), true),
            _app.S.Punctuation, SetPunctuation, auto.Inner);
        auto.Controls.Add(punct); Tip(punct, T("Off = only the words, for chats that don't need them."));
        auto.Controls.Add(new Panel { BackColor = _l.Line, Size = new Size(auto.Inner, 1),
            Margin = new Padding(0, _l.P(4), 0, _l.P(4)) });
        var style = new Toggle(_l, Rec(T("Fit the writing to the program"), true),
            _app.S.ProgramStyle, SetProgramStyle, auto.Inner);
        auto.Controls.Add(style); Tip(style, T("Chats: no full stop at the end. Word and e-mail: a full stop at the end."));

        var after = AddCard(w, "After your words", null, '\uE73E');
        var space = new Toggle(_l, Rec(T("Add a space after the text"), true),
            _app.S.SpaceAfter, SetSpaceAfter, after.Inner);
        after.Controls.Add(space);
        Tip(space, T("So the next sentence doesn't stick to this one."));
        after.Controls.Add(new Panel { BackColor = _l.Line, Size = new Size(after.Inner, 1),
            Margin = new Padding(0, _l.P(4), 0, _l.P(4)) });
        var fix = new Toggle(_l, Rec(T("Show Fix beside the words for a few seconds"), true),
            _app.S.FixButton, SetFixButton, after.Inner);
        after.Controls.Add(fix);
        Tip(fix, T("Click Fix to correct a word in our window; your spelling is remembered."));

        var talking = AddCard(w, "While you talk", null, '\uE8BD');
        // This toggle is inverted: when it is on, the words are typed at the end, and its starting
        // state is the negation of LiveWordsOn.
        var live = new Toggle(_l, T("Type it all when I finish"), !_app.LiveWordsOn,
            SetTypeAtEnd, talking.Inner);
        talking.Controls.Add(live);
        Tip(live, T("Off = your words appear while you talk, and each sentence is checked once more when you pause."));

        var cmds = AddCard(w, "Say it to do it", "These words always work. Add your own words for each, if you like.", '\uE8BD');
        (string title, string word, string english, Func<string> current, Action<string> put)[]
            buttons =
            [
                ("a new line", "נייע שורה", "new line", GetNewLineCmd, SetNewLineCmd),
                ("a new paragraph", "נייער פאראגראף", "new paragraph", GetParagraphCmd, SetParagraphCmd),
                ("takes back what was just typed", "אויסמעקן", "scratch that", GetScratchCmd, SetScratchCmd)
            ];
        // Each field is paired with its setter so SaveCommands can write every command word in one
        // step when Save is pressed, not as the user types.
        List<(Framed, Action<string>)> fields = [];
        // The entry field has a fixed width on the far edge, and the rest of each row is laid out
        // from it.
        int side = _l.P(160);
        foreach (var (title, word, english, current, put) in buttons)
        {
            var row = new Panel
            {
                Size = new Size(cmds.Inner, _l.P(38)), BackColor = _l.Card, Margin = Padding.Empty
            };
            var label = _l.Text(T(title), 10.1f, false, _l.Ink, 0, 0);
            label.BackColor = _l.Card;
            var ivrit = new Label
            {
                Text = word, Font = Ui.F(11f, FontStyle.Bold), ForeColor = _l.AccentInk,
                AutoSize = true, RightToLeft = RightToLeft.Yes, UseMnemonic = false, BackColor = _l.Card
            };
            var pron = new Label
            {
                Text = english, Font = Ui.Semi(9.75f), ForeColor = _l.Ink, BackColor = _l.Chip,
                AutoSize = true, Padding = _l.P(6, 1, 6, 1), UseMnemonic = false,
                RightToLeft = RightToLeft.No
            };
            var field = Field(side, "");
            field.Margin = Padding.Empty;
            field.Height = _l.P(30);
            field.Box.Font = Ui.F(10.5f);
            // The field starts with the user's current extra words for that command.
            field.Box.Text = current();
            Tip(field.Box, T("Your own words (optional)"));
            // The controls are added before they are positioned; the positions below rely on their
            // PreferredSize.
            foreach (var c in new Control[] { label, ivrit, pron, field })
            {
                row.Controls.Add(c);
            }

            // The row is laid out from the right edge inwards. With Inner 600, side 160, a 12 px
            // gap and a pill 80 wide, the pronunciation pill starts at 600 - 160 - 12 - 80 = 348.
            // The Yiddish word then sits 8 px before that. These are left-edge positions before
            // Mirror applies the right-to-left mirroring.
            int phonetic = cmds.Inner - side - _l.P(12) - pron.PreferredSize.Width;
            int translation = phonetic - _l.P(8) - ivrit.PreferredSize.Width;
            // Each control is centred vertically in the row: a label 20 high in a row 38 high gets
            // a top of (38 - 20) / 2 = 9.
            label.Location = new Point(Mirror(rtl, cmds, 0, label.PreferredSize.Width), (row.Height - label.PreferredSize.Height) / 2);
            ivrit.Location = new Point(Mirror(rtl, cmds, translation, ivrit.PreferredSize.Width), (row.Height - ivrit.PreferredSize.Height) / 2);
            pron.Location = new Point(Mirror(rtl, cmds, phonetic, pron.PreferredSize.Width), (row.Height - pron.PreferredSize.Height) / 2);
            // The field's left edge is Inner - side, so in left-to-right layout it sits flush with
            // the card's far edge.
            field.Location = new Point(Mirror(rtl, cmds, cmds.Inner - side, side), (row.Height - field.Height) / 2);
            cmds.Controls.Add(row);
            fields.Add((field, put));
        }

        // The confirmation label starts empty; SaveCommands receives it so it can report the
        // result next to the Save button.
        var saved = _l.Text("", 10f, false, _l.Ok, _l.P(200), 8);
        cmds.Controls.Add(_l.Row(cmds.Inner, new Pill(_l, T("Save"), Pill.Kind.Primary, () => SaveCommands(fields, saved)), saved));
    }
    // ---------------- General ----------------

    private void SectionGeneral(int w)
    {
        // The General page uses AddCard without a description or icon for each of its cards.
        var start = AddCard(w, "When Windows starts");
        // This setting and the two below write straight into the settings and then notify through
        // SettingsChanged, instead of going through a Set… helper.
        start.Controls.Add(new Toggle(_l, Rec(T("Start Yiddish Desktop with Windows"), true),
            _app.S.StartWithWindows, v => { _app.S.StartWithWindows = v; _app.SettingsChanged(); }, start.Inner));
        start.Controls.Add(_l.Text(T("It waits quietly by the clock until you press your key."), 9.5f, color: _l.Ink2,
            width: start.Inner));

        var lang = AddCard(w, "Screen language");
        var picks = new FlowLayoutPanel
        {
            AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = true,
            MaximumSize = new Size(lang.Inner, 0), Margin = Padding.Empty
        };
        // The language names appear in their own scripts and are not passed through T, so each one
        // reads the same in every screen language.
        foreach (var (code, label) in new[]
        {
            ("en", "English"), ("yi", "ייִדיש"), ("he", "עברית")
        })
        {
            // A pill is shown as selected only when its code is the current screen language.
            picks.Controls.Add(new Pill(_l, label, Pill.Kind.Chip, () => _app.SetLanguage(code)) { Selected = L.Lang == code });
        }
        lang.Controls.Add(picks);
        lang.Controls.Add(_l.Text(T("Light and dark follow Windows."), 9.5f, false, _l.Ink2,
            lang.Inner, 8));

        var help = AddCard(w, "When something goes wrong");
        help.Controls.Add(new Toggle(_l,
            Rec(T("Send us a short problem report by itself"), true),
            _app.S.AutoReports,
            v => { _app.S.AutoReports = v; _app.SettingsChanged(); }, help.Inner));
        // The explanation's width leaves 150 for the preview button beside it.
        help.Controls.Add(_l.Row(help.Inner, _l.Text(
            T("Only the app's own log — never your words, never your name. At most once in 10 minutes."),
            9.5f, color: _l.Ink2, width: help.Inner - _l.P(150)),
            new Pill(_l, T("See what's sent"), Pill.Kind.Quiet, () => OpenLogPreview())));

        var updates = AddCard(w, "Updates");
        updates.Controls.Add(new Toggle(_l, Rec(T("Look for a new version by itself"), true),
            _app.S.AutoUpdates, v => { _app.S.AutoUpdates = v; _app.SettingsChanged(); }, updates.Inner));
        // UpdateChecked gives a status format and a detail; an empty status adds nothing after the
        // version sentence.
        var (status, detail) = _app.UpdateChecked;
        string state = string.Format(T("You have version {0}."),
            typeof(AppWindow).Assembly.GetName().Version?.ToString(3)) +
            (status.Length > 0 ? " " + string.Format(T(status), detail) : "");

        updates.Controls.Add(_l.Row(updates.Inner, _l.Text(state, 10f, false, _l.Ink2, 0, 8),
            new Pill(_l, T("Check now"), Pill.Kind.Secondary, _app.CheckForUpdates)));
        // This note reflects the setting at the time the page is built, so switching the toggle
        // does not add or remove it on its own.
        if (!_app.S.AutoUpdates)
        {
            updates.Controls.Add(_l.Text(T("Checking by itself is off — required updates still come."), 9.5f,
                color: _l.Ink2, width: updates.Inner));
        }

        // The support code line appears only when UpdateCode is non-empty.
        if (_app.UpdateCode.Length > 0)
        {
            updates.Controls.Add(_l.Text(string.Format(T("Code for support: {0}"), _app.UpdateCode), 9f,
                color: _l.Ink2, width: updates.Inner));
        }
    }
}
