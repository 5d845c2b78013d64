/*
 * Keeps the window's dictation indicators in step with the app, offers to remember a spelling
 * after dictated text is corrected, maintains My words along with the origin and tomb records
 * behind it, and builds the My words page. Live reads the app's busy state and the try tracker,
 * and writes to the controls only what has changed. Pages are rebuilt rather than updated in
 * place, so intent is carried across a rebuild in fields: _editingWrong, _prefill, _focusAdd and
 * _pendingToast. Callers set one of these fields first and then call ShowPage or RefreshPage.
 * PageWords consumes _prefill, _focusAdd and _pendingToast as it builds.
 */
using System.Drawing.Drawing2D;
using static YiddishDesktop.Ui;
using YiddishDesktop.Core;

namespace YiddishDesktop;

internal sealed partial class AppWindow : Form
{
    /// <summary>
    /// Detects the start of a dictation as a rising edge: busy now, but not busy on the previous
    /// call. Each control is written only when its wanted text or state differs from what it shows.
    /// </summary>
    private void Live()
    {
        var busy = _app.Busy;
        // This runs once per dictation start, and only if the pad's box has focus. Clearing
        // _padDictated keeps OnPadEdited quiet until new dictated text has been recorded.
        if (busy && !_wasBusy && !_padTarget && _pad is { Box: { IsDisposed: false } b } && b.Focused)
        { _padTarget = true; _padDictated = null; }
        // Both this check and the one above test the same edge, so a pad target set just above
        // already resets the tracker on the same call.
        if (busy && !_wasBusy && _padTarget) _try.Reset();
        // This must come after both edge checks; updating it earlier would hide the edge from
        // them.
        _wasBusy = busy;

        if (_mic is { IsDisposed: false } mic)
        {
            mic.Set(busy,
                busy ? Math.Clamp(_app.LastRms / 3000f, 0f, 1f) : 0f,
                T(busy ? "Finish" : "Start dictating"));
            if (busy && _padTarget) _try.Level(_app.LastRms);
            // The order of done matches _steps indexes 0 to 2, and each step's Tag holds its
            // untranslated caption.
            bool[] done = { _try.Heard, _try.Words, _try.Typed };
            for (int i = 0; i < 3; i++)
                if (_steps[i] is { IsDisposed: false } s
                    && s.Text != (done[i] ? "✓  " : "○  ") + T((string)s.Tag!))
                { s.Text = (done[i] ? "✓  " : "○  ") + T((string)s.Tag!);
                  s.ForeColor = done[i] ? _l.Ok : _l.Ink2; }
            // The flag is set once and persisted; the guard stops a save on every later call.
            if (_try.Typed && !_app.S.FirstTryDone) { _app.S.FirstTryDone = true; _app.SettingsChanged(); }

            if (_state is { IsDisposed: false } pill)
            {
                pill.Set(T(busy ? "Listening…" : "Ready to talk"), busy);
                // The pill sits at the left edge in right-to-left layouts and at the right edge
                // otherwise.
                pill.Left = L.Rtl ? 0 : pill.Parent!.Width - pill.Width;
            }
            if (_micLabel is { IsDisposed: false } lbl)
            {
                // Without a try box the generic prompt shows; with one, the tracker's hint key
                // chooses the text, and any key not listed gets the "It works" message.
                var want = _tryBox == null
                    ? (busy ? string.Format(T("Listening… press {0} or click to finish"), _app.KeyName)
                            : string.Format(T("Press {0} or the microphone, and watch the words appear."), _app.KeyName))
                    : _try.Hint(busy) switch
                    {
                        "start" => string.Format(T("Press {0} or the microphone, and read the sentence."), _app.KeyName),
                        "speak_up" => T("Talk a little louder, or closer to the microphone."),
                        "wait_words" => T("Listening…"),
                        "wait_typing" => T("Your words are on the way…"),
                        _ => string.Format(T("It works. Now press {0} in any program."), _app.KeyName),
                    };
                if (lbl.Text != want) lbl.Text = want;
            }
        }
        // one "Try it" card, two editors: the label means what's listening
        if (_tryButtons.Count > 0)
        {
            // Clearing this while idle returns the buttons to "Try it"; they read "Finish" only
            // during a dictation started from practice.
            if (!busy) _practiceTarget = false;
            string forWords = T(busy && _practiceTarget ? "Finish" : "Try it");
            foreach (var t in _tryButtons) if (!t.IsDisposed && t.Text != forWords) t.Text = forWords;
        }
        // Page-specific live updates run after the shared indicators.
        PageLive();
    }

    /// <summary>
    /// Compares the text last dictated into the pad with the pad's current text. If SpellingFix
    /// finds a replaced pair, the offer shows; otherwise the offer hides, unless it is tagged
    /// "done".
    /// </summary>
    private void OnPadEdited()
    {
        // Nothing is offered while dictating, or before any dictated text exists to compare
        // against.
        if (_pad == null || _remember == null || _app.Busy || _padDictated is null) return;
        if (SpellingFix.Find(_padDictated, _pad.Box.Text) is { } fix) { ShowRemember(fix.Item1, fix.Item2); return; }
        if (_remember.Tag is not "done") _remember.Visible = false;
    }

    /// <summary>
    /// Rebuilds the offer bar from nothing on each call. Clearing Controls and Tag means a new pair
    /// replaces an earlier offer and lifts any "done" mark.
    /// </summary>
    private void ShowRemember(string wrong, string right)
    {
        var box = _remember!;
        box.Controls.Clear();
        box.Tag = null;
        bool rtl = L.Rtl;
        int W = box.Width;

        // The text is given the bar's width minus P(160), which leaves room for the two pills in
        // the row.
        var text = _l.Text(Arrows.Pair(T("Remember this spelling?  {0} → {1}"), wrong, right), 10,
            false, _l.AccentInk, W - _l.P(160));
        text.BackColor = _l.AccentSoft;

        // "Not now" hides the bar, drops any pending edit target, and opens My words.
        void Snooze() { box.Visible = false; _editingWrong = null; ShowPage("words"); }
        void Offer(Label label, Pill remember) =>
            box.Controls.Add(_l.Row(W,
                label,
                remember,
                new Pill(_l, T("Not now"), Pill.Kind.Quiet, Snooze)));
        Offer(text,
            new Pill(_l, T("Remember"), Pill.Kind.Primary, () =>
            {
                // If the wrong form is already in My words, that line opens for editing and
                // nothing is saved here.
                if (Collided(wrong)) return;
                _editingWrong = wrong;
                SaveWords(MyWordsText.Add(_app.S.MyWords, wrong, right),
                    wrong, "remember");
                // Words brought here by Fix carry the server's ids, so the fix can go back for training.
                if (_fixBook != null && _fixSaid != null)
                    _app.FixSaved(_fixBook, _fixSaid, SpellingFix.At(_fixSaid, _pad!.Box.Text), wrong, right);
                // Only has an effect if My words is the current page.
                PulseRow(0);
                // The toast's undo removes the line by its wrong form and reopens My words.
                ShowToast(string.Format(T("Text is always fixed: {0} → {1}"), wrong, right),
                    () =>
                    {
                        _editingWrong = null;
                        SaveWords(MyWordsText.Remove(_app.S.MyWords, wrong));
                        ShowPage("words");
                    });
            }));
        box.Visible = true;
    }

    /// <summary>
    /// A word My words already types another way is not overwritten from the offer: the My words
    /// page opens on its line instead, where the person chooses between the two spellings.
    /// </summary>
    private bool Collided(string wrong)
    {
        // The lookup uses the trimmed word against the wrong forms parsed from My words.
        if (!TextPolish.ParseMyWords(_app.S.MyWords).ContainsKey(wrong.Trim())) return false;
        _editingWrong = wrong.Trim();
        ShowPage("words");
        return true;
    }

    /// <summary>A new word wears the New tint on My words, so showing that page again is the pulse;
    /// the row is then scrolled into view.</summary>
    private void PulseRow(int index)
    {
        // Off the words page there is nothing to pulse.
        if (_page != "words") return;
        RefreshPage();
        // If there are fewer rows than index, ElementAtOrDefault gives null and nothing scrolls.
        if (Descendants(_pageBox).OfType<WordRow>().ElementAtOrDefault(index) is { } row) _pageBox.ScrollControlIntoView(row);
    }

    /// <summary>
    /// The order matters. Tombs are first taken against the previous words; then origins are pruned
    /// to the new lines, or a record is added for the added word; then that word is stamped; then
    /// tombs are recomputed against the new lines; and only then is the list saved.
    /// </summary>
    private void SaveWords(string lines, string? added = null, string how = "typed")
    {
        var prev = _app.S.MyWords;
        var seen = Learn.State(_app.S, _app.Computer);
        var oldTombs = WordMarks.Tombs(_app.S.WordTombs, prev, _app.S.WordOrigins, seen);
        _app.S.WordOrigins = added == null
            ? WordBook.Keep(_app.S.WordOrigins, lines)
            : WordBook.Record(_app.S.WordOrigins, lines, added, how, DateTime.Now,
                              _app.TermsTrain, prev);
        // When no pair matches, FirstOrDefault yields a default tuple whose first item is null, so
        // the null test is what decides whether to stamp the word.
        if (added != null && _app.S.WordOrigins.TryGetValue(added.Trim(), out var o)
            && MyWordsText.Pairs(lines).FirstOrDefault(p => p.Item1 == added.Trim()) is var (w, to) && w != null)
        {
            (o.Mark, o.MarkAt) = WordMarks.StampFor(prev, oldTombs, w, to, how,
                                                    DateTime.UtcNow, seen);
        }

        // The new tombs start from those taken before the change, so the difference between old
        // and new lines can be seen.
        _app.S.WordTombs = WordMarks.Tombs(oldTombs, lines, _app.S.WordOrigins, seen);
        _app.SaveMyWords(lines);
    }

    /// <summary>Delete one word, with an undo that brings back its line and where it came from.</summary>
    private void DelWord(string wrong)
    {
        // The old text and a pruned copy of the origins are captured before saving, so the undo
        // can restore both.
        string before = _app.S.MyWords;
        var from = WordBook.Keep(_app.S.WordOrigins, before);
        SaveWords(MyWordsText.Remove(before, wrong));
        // Held until the page is rebuilt, which would otherwise remove a bar shown now.
        _pendingToast = (string.Format(T("Deleted: {0}"), wrong), () => { RestoreWords(before, from); ShowPage("words"); });
        WordsAgain();
    }

    /// <summary>The mirror of BuildSnip: the snippet goes, the settings are saved, the page is drawn again.</summary>
    private void DelSnip(Snippet s)
    {
        // The snippet is removed by reference, so only the instance the row was built from is
        // removed.
        _app.S.Snippets.Remove(s);
        _app.SettingsChanged();
        RefreshPage();
    }

    private void WordsAgain()
    {
        // Refreshes the page if it is already open, and navigates to it otherwise.
        if (_page == "words") RefreshPage(); else ShowPage("words");
    }

    /// <summary>Undo a whole block of words, and the Origin rows only it introduced.</summary>
    private void RestoreWords(string lines, Dictionary<string, WordOrigin> from)
    {
        // Tombs are first brought up to date against the current words, then taken again against
        // the restored lines using the captured origins. The origins are then pruned to those
        // restored lines.
        var seen = Learn.State(_app.S, _app.Computer);
        _app.S.WordTombs = WordMarks.Tombs(WordMarks.Tombs(_app.S.WordTombs, _app.S.MyWords, _app.S.WordOrigins, seen),
                                           lines, from, seen);
        _app.S.WordOrigins = WordBook.Keep(from, lines);
        _app.SaveMyWords(lines);
    }

    /// <summary>"Add this to My words": a word to fix, pre-filled on the My words page.
    /// [how] records the way it was chosen.</summary>
    public void AddWordFrom(string wrong, string right, string how = "typed")
    {
        // PageWords reads this on its next build and clears it.
        _prefill = (wrong, right, how);
        _editingWrong = null;
        ShowPage("words");
    }

    /// <summary>Right-click menu for a word box (History, and the Add fields):
    /// adding the word, and the usual clipboard ones.</summary>
    private void WordMenu(TextBoxBase box, bool editable)
    {
        // An editable box records the word as coming from Home; a read-only box records it as
        // coming from History.
        string how = editable ? "home" : "history";
        var m = new ContextMenuStrip { RightToLeft = L.Rtl ? RightToLeft.Yes : RightToLeft.No };
        var add = new ToolStripMenuItem("") { Font = new Font(m.Font, FontStyle.Bold) };
        // This is set when the menu opens and read when the item is clicked, so each click acts on
        // the word under the cursor at the time of opening.
        string? word = null;
        add.Click += (_, _) => { if (word is { } w) AddWordFrom(w, w, how); };
        m.Items.Add(add);
        m.Items.Add(new ToolStripSeparator());
        if (editable)
            m.Items.Add(T("Cut"), null, (_, _) => box.Cut());
        m.Items.Add(T("Copy"), null, (_, _) =>
        {
            // With nothing selected, the whole text is copied, unless it is blank.
            if (box.SelectionLength > 0) box.Copy();
            else if (box.Text.Trim() != "") Typer.SetClipboard(box.Text);
        });
        if (editable)
            m.Items.Add(T("Paste"), null, (_, _) => box.Paste());
        m.Items.Add(T("Select all"), null, (_, _) => { box.Focus(); box.SelectAll(); });
        m.Opening += (_, _) =>
        {
            // A selection takes precedence over the word under the mouse pointer.
            int at = box.GetCharIndexFromPosition(box.PointToClient(Cursor.Position));
            word = box.SelectionLength > 0 ? WordPick.Clean(box.SelectedText) : WordPick.WordAt(box.Text, at);
            add.Text = word == null ? "" : string.Format(T("Add \"{0}\" to my words"), word);
            // Items[1] is the separator; it hides together with the add item when there is no
            // word.
            add.Visible = m.Items[1].Visible = word != null;
        };
        box.ContextMenuStrip = m;
        // The box does not dispose its menu, and pages with word boxes are built anew often.
        box.Disposed += (_, _) => { add.Font.Dispose(); m.Dispose(); };
    }

    private Framed Field(int width, string placeholder, bool rtl = true, int lines = 1,
                         char glyph = '\0')
    {
        var f = new Framed(_l, width, lines, rtl, glyph);
        // Single-line fields turn off multiline, Return handling and scroll bars on the box that
        // Framed created.
        if (lines == 1) { f.Box.Multiline = false; f.Box.AcceptsReturn = false; f.Box.ScrollBars = ScrollBars.None; }
        f.Box.PlaceholderText = T(placeholder);
        f.Box.Font = F(12);
        f.Margin = new Padding(0, _l.P(4), _l.P(8), _l.P(4));
        return f;
    }

    // ── Pages ──

    private void PageWords(int w)
    {
        var rtl = L.Rtl;
        var all = MyWordsText.Pairs(_app.S.MyWords);

        var top = new Panel { Size = new Size(w, _l.P(36)), Margin = new Padding(0, 0, 0, _l.P(4)), BackColor = _l.Bg };
        var title = H1(T("My words"), w, 0);
        top.Controls.Add(title);
        // The title sits at the right edge in right-to-left layouts and is centred vertically.
        title.Location = new Point(rtl ? w - title.PreferredSize.Width : 0,
                                   (top.Height - title.PreferredSize.Height) / 2);
        // end counts pixels taken from the far edge. For example, with w = 600, a first pill 100
        // wide and P(12) = 12, the pill lands at x = 500 (or 0 in right-to-left) and end becomes
        // 112. A second pill 120 wide then lands at 368 (or 112).
        int end = 0;
        foreach (var q in new[] {
            all.Count > 0 ? new Pill(_l, T("Save a copy…"), Pill.Kind.Quiet, ExportWords) : null,
            new Pill(_l, T("Import a list…"), Pill.Kind.Quiet, ImportWords) })
            if (q is not null)
            {
                top.Controls.Add(q);
                end += q.Width;
                q.Location = new Point(rtl ? end - q.Width : w - end, (top.Height - q.Height) / 2);
                end += _l.P(12);
            }
        _pageBox!.Controls.Add(top);

        _pageBox.Controls.Add(_l.Text(T("A word that comes out wrong once is typed your way from then on."),
            9.75f, false, _l.Ink2, w, 0, 8));

        // every way in, beside each other
        var ways = new FlowLayoutPanel
        {
            AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = true,
            MaximumSize = new Size(w, 0), Margin = new Padding(0, 0, 0, _l.P(6)), BackColor = _l.Bg,
        };
        var label = _l.Text(T("Teach it a word, wherever you are:"), 9.4f, false, _l.Ink2);
        label.Margin = new Padding(0, _l.P(12), _l.P(8), 0);
        ways.Controls.Add(label);
        // An empty shortcut key means no shortcut chip is added.
        if (_app.WordbookKey != "")
            ways.Controls.Add(new WayChip(_l, '\uE765', "", _app.WordbookKey, () =>
                AddWordFrom("", Clipboard.GetText().Trim())));
        ways.Controls.Add(new WayChip(_l, '\uE81C', T("Right-click a word in History"), "",
            () => ShowPage("history")));
        ways.Controls.Add(new WayChip(_l, '\uE70F', T("Remember this spelling?"), "",
            () => ShowPage("home")));
        // The label is at index 0, so index 1 is the shortcut chip, which is present whenever this
        // branch runs.
        if (_app.WordbookKey != "")
            Tip(ways.Controls[1], string.Format(
                T("Tip: select a word in any program and press {0} to add it here."),
                _app.WordbookKey));
        _pageBox.Controls.Add(ways);

        // ── Add a word ──
        var add = new Card(_l, w) { Padding = _l.P(16, 12, 16, 12) };
        _pageBox.Controls.Add(add);
        if (_app.WordbookKey != "")
        {
            var way = new FlowLayoutPanel
            {
                AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = true,
                MaximumSize = new Size(w, 0), BackColor = _l.Bg,
                FlowDirection = rtl ? FlowDirection.RightToLeft : FlowDirection.LeftToRight,
                Margin = new Padding(0, _l.P(4), 0, _l.P(10)),
            };
            var tip = _l.Text(T("Add a word to My words from any program: select it and press"),
                9.4f, false, _l.Ink2);
            tip.Margin = new Padding(0, _l.P(6), _l.P(6), 0);
            // what you'd read on the keyboard itself
            var shortcut = new KeyCaps(_l, rtl ? LearnTip.HebrewCaps(_app.WordbookKey) : _app.WordbookKey);
            // The screen reader hears "Windows" and "plus" instead of the symbols shown on the
            // caps.
            shortcut.AccessibleName = _app.WordbookKey.Replace("Win", "Windows").Replace("+", " plus ");
            way.Controls.Add(tip);
            way.Controls.Add(shortcut);
            _pageBox.Controls.Add(way);
        }

        int capsW = _l.P(96), gap = _l.P(10);
        // The two fields share what is left after the button column and two gaps. With Inner =
        // 600, capsW = 96 and gap = 10, each field is 242 wide.
        int fieldW = (add.Inner - capsW - 2 * gap) / 2;
        int RX(int x, int width) => rtl ? add.Inner - x - width : x;   // mirrored within the row
        int boxH = _l.P(36);
        var row = new Panel { Size = new Size(add.Inner, _l.P(62)), BackColor = _l.Card, Margin = Padding.Empty };
        add.Controls.Add(row);
        var wrong = Field(fieldW, "");
        var right = Field(fieldW, "");
        var l1 = _l.Text(T("As it comes out"), 9f, false, _l.Ink2);
        var l2 = _l.Text(T("As you want it"), 9f, false, _l.Ink2);
        foreach (var (f, lab, x) in new[] { (wrong, l1, 0), (right, l2, fieldW + gap) })
        {
            f.Margin = Padding.Empty;
            f.Height = boxH;   // single-line inputs are a fixed height, not 3 lines tall
            row.Controls.Add(f);
            row.Controls.Add(lab);
            // Fields are aligned to the bottom of the row and their labels to the top.
            f.Location = new Point(RX(x, fieldW), row.Height - f.Height);
            lab.Location = new Point(RX(x, lab.PreferredSize.Width), 0);
        }
        // If the word being edited is no longer in My words, the fields stay empty.
        if (_editingWrong is { } e
            && TextPolish.ParseMyWords(_app.S.MyWords).TryGetValue(e, out var eRight))
        { wrong.Box.Text = e; right.Box.Text = eRight; }      // editing shows your words
        var same = _l.Text("", 9.4f, false, _l.Ink2, add.Inner, 4);
        // "Add" or "Save" is a property of what's being edited, not of the page
        var fresh = _editingWrong is null;
        var how = "typed";           // where these came from — see Record
        string? pickedWrong = null;
        // arrivals are consumed the instant they're used
        if (_prefill is { } pf)
        {
            _prefill = null;
            wrong.Box.Text = pf.Item1;
            right.Box.Text = pf.Item2;
            how = pf.Item3;
            pickedWrong = pf.Item1;
            if (pf.Item1 == pf.Item2)                     // identical boxes mean Add refuses — say so
                same.Text = T("Write it on the right the way you want it typed.");
            // BeginInvoke defers placing the caret until the current message has been handled and
            // the field is on the page.
            BeginInvoke(() => wrong.Box.Select(wrong.Box.TextLength, 0));
        }
        else if (_focusAdd) { _focusAdd = false; BeginInvoke(() => right.Box.Focus()); }

        // Refuses empty or identical forms. When editing, the old line is removed first, so
        // renaming the wrong form replaces the entry instead of adding a second one.
        void BuildAdd()
        {
            string was = wrong.Box.Text.Trim(), want = right.Box.Text.Trim();
            if (was == "" || want == "" || was == want)
            { same.Text = T("Write it on the right the way you want it typed."); return; }
            var lines = _app.S.MyWords;
            if (!fresh && _editingWrong is { } old && old != was) lines = MyWordsText.Remove(lines, old);
            _editingWrong = null;
            SaveWords(MyWordsText.Add(lines, was, want), was, was == pickedWrong ? how : "typed");
            WordsAgain();
        }

        right.Box.KeyDown += (_, e) => { if (e.KeyCode == Keys.Enter) { BuildAdd(); e.SuppressKeyPress = true; } };
        // Enter goes to "As you want it"; from there one more confirms
        wrong.Box.KeyDown += (_, e) => { if (e.KeyCode == Keys.Enter) { right.Box.Focus(); e.SuppressKeyPress = true; } };
        var addButton = new Pill(_l, T(_editingWrong is null ? "Add" : "Save"), Pill.Kind.Primary, BuildAdd,
            false, true, _editingWrong == null ? '\uE710' : '\0') { Margin = Padding.Empty };
        // The button is at least as wide as the column reserved for it.
        addButton.Size = new Size(Math.Max(addButton.Width, capsW), _l.P(36));
        row.Controls.Add(addButton);
        addButton.Location = new Point(RX(add.Inner - addButton.Width, addButton.Width),
                                       row.Height - addButton.Height);
        // The reason under the boxes, below the row, so the row doesn't move with it
        add.Controls.Add(same);
        // The reason line takes space only while it has text, and it follows later changes through
        // TextChanged.
        same.Visible = same.Text != "";
        same.TextChanged += (_, _) => same.Visible = same.Text != "";

        // ── Your words ──
        var rows = WordBook.Ordered(_app.S.MyWords, _app.S.WordOrigins);
        var card = new Card(_l, w) { Padding = _l.P(16, 10, 16, 10) };
        _pageBox.Controls.Add(card);
        card.Controls.Add(new CardTitle(_l,
            rows.Count == 0 ? T("Your words show here") : string.Format(T("Your words ({0})"), rows.Count),
            '\0', card.Inner) { Margin = new Padding(0, _l.P(2), 0, _l.P(4)) });
        if (rows.Count == 0)
            card.Controls.Add(_l.Text(T("Add one above, or right-click a word in History."),
                9.75f, false, _l.Ink2, card.Inner, 2, 6));
        var now = DateTime.Now;
        for (int i = 0; i < rows.Count; i++)
        {
            var entry = rows[i];
            var from = entry.From;
            // A word added with the shortcut shows the key itself, spaced around "+"; other
            // origins show their translated way name. Both are followed by the time. A word with
            // no origin reads "Added before".
            string left = from is { } o ? (o.How == "key" && _app.WordbookKey != ""
                    ? _app.WordbookKey.Replace("+", " + ") : T(WayName(o.How))) + " · " + When(o.At, now)
                          : T("Added before");
            // Only the first row can carry the New tint.
            bool isNew = i == 0 && WordBook.IsNew(entry, now);
            var it = new WordRow(_l, entry.Wrong, entry.Right, left, isNew, i == rows.Count - 1, card.Inner)
                { Glyph = from is { } ori ? Glyphs.Way(ori.How) : '\0' };   // how each word came in
            var del = new IconButton(_l, '\uE74D', T("Delete"), () => DelWord(entry.Wrong)) {
                BackColor = isNew ? _l.AccentSoft : _l.Card };
            it.Controls.Add(del);
            // The delete button sits at the far edge and is inset by 8 when the row has the New
            // tint.
            del.Location = new Point(rtl ? _l.P(isNew ? 8 : 0) : it.Width - del.Width - _l.P(isNew ? 8 : 0),
                                     (it.Height - del.Height) / 2);
            // Clicking a row opens the add card on this word to change it: the page is built anew
            // with the word in the fields, as Collided opens it, so Save replaces its line.
            it.Click += (_, _) => { _editingWrong = entry.Wrong; _focusAdd = true; ShowPage("words"); };
            Tip(it, T("Click to change it"));
            card.Controls.Add(it);
        }

        // ── Snippets ──
        var snips = AddCard(w, "Snippets",
            "Say a short phrase, and a text you saved is typed: your address, a signature, a greeting.", '\uE8BD', null);
        var say = Field(snips.Inner, "When I say (2 words or more), for example: מיין אדרעס");
        var text = Field(snips.Inner, "It types", true, 3);
        text.Box.Font = F(11);
        snips.Controls.Add(say);
        snips.Controls.Add(text);

        void BuildSnip()
        {
            var phrase = say.Box.Text.Trim();
            var typed = text.Box.Text;
            // The phrase is trimmed, but the typed text is stored exactly as written, including
            // its line breaks.
            if (phrase == "" || typed.Trim() == "") return;
            _app.S.Snippets.Add(new Snippet { Say = phrase, Text = typed });
            _app.SettingsChanged();
            RefreshPage();
        }

        snips.Controls.Add(_l.Row(snips.Inner,
            new Pill(_l, T("Add snippet"), Pill.Kind.Primary, BuildSnip, false, true, '\uE710')));
        // The rows are built from a copy of the list.
        foreach (var s in _app.S.Snippets.ToList())
        {
            var first = s.Text.Split('\n')[0];
            // The preview is the first line, cut to 50 characters. An ellipsis is added when it
            // was cut or when more lines follow: a single 60-character line shows 50 characters
            // and "…", and two short lines show the first one and "…".
            if (first.Length > 50 || s.Text.Contains('\n')) first = (first.Length > 50 ? first[..50] : first) + "…";
            var r = _l.Row(snips.Inner,
                new Label { Text = "\"" + s.Say + "\"   →   " + first, Font = F(11), ForeColor = _l.Ink, AutoSize = true,
                    MaximumSize = new Size(snips.Inner - _l.P(120), 0), RightToLeft = RightToLeft.Yes,
                    Margin = new Padding(0, _l.P(6), _l.P(12), 0), UseMnemonic = false },
                new Pill(_l, T("Delete"), Pill.Kind.Quiet, () => DelSnip(s)));
            r.Margin = Padding.Empty;
            snips.Controls.Add(r);
        }

        // a toast held over from before the page was rebuilt
        if (_pendingToast is { } pend) { _pendingToast = null; ShowToast(pend.Item1, pend.Item2); }
    }

    /// <summary>
    /// Any value not listed, including "typed", reads "Typed here".
    /// </summary>
    private static string WayName(string how) => how switch
    {
        "key" => "Selected, then the shortcut", "remember" => "Remember this spelling?",
        "history" => "from History", "home" => "from Home",
        "import" => "from a list",
        "fixed" => "Fixed after typing",
        _ => "Typed here",
    };

    /// <summary>When a word was added: a relative phrase, or a short date.</summary>
    private static string When(DateTime at, DateTime now)
    {
        // If WordBook's phrase starts with a digit, the date is shown instead, as the day number
        // and an abbreviated month name; otherwise the phrase is translated.
        var rel = WordBook.When(at, now);
        return rel.Length > 0 && char.IsDigit(rel[0]) ? at.ToString("d MMM") : T(rel);
    }
}
