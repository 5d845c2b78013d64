/*
 * Builds parts of the main window: a notice strip at the bottom of the body with an optional undo
 * and a timed exit, the import and export of the word list, and the History, Minutes & plan and
 * Help pages. Page builders add controls to _pageBox at width w and take sizes, colors and labels
 * from _l. Import and export store their outcome in _pendingToast and then show the words page
 * again. The History page stores _historyFill so that a change of kept days can redraw the results
 * in place instead of rebuilding the page. ShowToast and ToastAway share _toast, _toastBar and
 * _toastTimer, and ToastGone is the timer's handler.
 */
using System.Text;
using System.Text.RegularExpressions;
using YiddishDesktop.Core;

namespace YiddishDesktop;

internal sealed partial class AppWindow : Form
{
    /// <summary>
    /// Replaces any notice on screen with a new one. When undo is given, the toast's action first
    /// removes the notice and then runs undo, so the strip is already gone when undo works. The
    /// timer is restarted, so each new notice gets the full time.
    /// </summary>
    internal void ShowToast(string text, Action? undo)
    {
        // The old strip is disposed before the fields are cleared, so two strips never stack at
        // the bottom of the body.
        _toastBar?.Dispose();
        _toastBar = null;
        _toast = null;
        Toast toast = new(_l, text, undo is null ? null : () => { ToastAway(); undo(); });
        // A full-width strip docked at the bottom, whose height NoticeStrip.Height works out from
        // the toast's height and a padding of P(10).
        Panel bar = new()
        {
            Dock = DockStyle.Bottom,
            Height = NoticeStrip.Height(toast.Height, _l.P(10)),
            Width = _body.ClientSize.Width,
            BackColor = _l.Bg
        };
        bar.Controls.Add(toast);
        // Centered across the strip, P(10) below its top. Because it is anchored to the top alone,
        // with no left or right anchor, it keeps its relative place across the width as the strip
        // resizes.
        toast.Location = new Point((bar.Width - toast.Width) / 2, _l.P(10));
        toast.Anchor = AnchorStyles.Top;
        _toast = toast;
        _toastBar = bar;
        _body.Controls.Add(bar);
        _toastTimer.Stop();
        // Removing the handler before adding it keeps ToastGone attached once, however many
        // notices have been shown.
        _toastTimer.Tick -= ToastGone;
        _toastTimer.Tick += ToastGone;
        _toastTimer.Start();
    }

    /// <summary>When the timer runs out it steps away — unless the mouse is on it, so the words can be read.</summary>
    private void ToastGone(object? s, EventArgs e)
    {
        // The timer is stopped at once. It is started again only to give the reader another round
        // while the pointer rests on the toast.
        _toastTimer.Stop();
        // Cursor.Position is in screen coordinates, so it is turned into the toast's own
        // coordinates before the hit test.
        if (_toast is { IsDisposed: false } shown &&
            shown.ClientRectangle.Contains(shown.PointToClient(Cursor.Position))) { _toastTimer.Start(); return; }
        if (_toast is { IsDisposed: false }) ToastAway();
    }

    /// <summary>
    /// Removes the current strip. The fields are cleared first, so a later ShowToast or timer tick
    /// finds no toast even when the strip was already disposed.
    /// </summary>
    private void ToastAway()
    {
        Panel? bar = _toastBar;
        _toastBar = null;
        _toast = null;
        if (bar is null || bar.IsDisposed) return;
        // A page that does not scroll has no position to keep, so the strip is simply disposed.
        if (_pageBox.IsDisposed || !_pageBox.AutoScroll) { bar.Dispose(); return; }

        // The page keeps its place while the bar leaves.
        Point view = _pageBox.AutoScrollPosition;
        // Layout is held while the strip goes. HoldEnd gets the bottom of the visible area plus
        // the strip's height: with the page scrolled to Y = -300, a client height of 500 and a
        // 40-pixel strip, that is 300 + 500 + 40 = 840.
        _pageBox.SuspendLayout();
        HoldEnd(-view.Y + _pageBox.ClientSize.Height + bar.Height);
        bar.Dispose();
        _pageBox.ResumeLayout(true);
        // The scroll range is fitted again after the strip is gone, so it matches the new height
        // before the position is restored.
        FitScroll(_pageBox);
        _pageBox.PerformLayout();
        // AutoScrollPosition reads back negative but is set with positive values, so the signs are
        // flipped when the saved place is put back.
        if (_pageBox.AutoScrollPosition != view) _pageBox.AutoScrollPosition = new Point(-view.X, -view.Y);
    }

    // --- My words -------------------------------------------------------------------------------

    private void ImportWords()
    {
        using OpenFileDialog pick = new()
        {
            Filter = T("Text files") + " (*.txt)|*.txt|*.*|*.*",
            Title = T("Import a list…")
        };
        // Cancelling the dialog leaves the words and the page untouched.
        if (pick.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            // The text and the origins from before the merge are captured so that the notice's
            // undo can put both back.
            string before = _app.S.MyWords;
            Dictionary<string, WordOrigin> beforeFrom = WordBook.Keep(_app.S.WordOrigins, before);
            // Reading or merging can throw. Any failure goes to the catch below before SaveMyWords
            // runs, so nothing is saved.
            string merged = MyWordsText.Merge(before, File.ReadAllText(pick.FileName));
            // Only the words the list brought in count as imported.
            var known = TextPolish.ParseMyWords(before.Replace("\r\n", "\n"));
            // One timestamp is shared by every word this import records.
            DateTime now = DateTime.Now;
            // Origins are first kept for the words still in the merged list. Then each wrong form
            // that the old list lacked is recorded as coming from an import.
            Dictionary<string, WordOrigin> from = WordBook.Keep(_app.S.WordOrigins, merged);
            foreach ((string wrong, string right) in MyWordsText.Pairs(merged))
                if (!known.ContainsKey(wrong)) from = WordBook.Record(from, merged, wrong, "import", now);
            // The count is the change in pairs: 10 pairs before and 14 after the merge give "Added
            // 4 words."
            int added = MyWordsText.Pairs(merged).Count - MyWordsText.Pairs(before).Count;
            _app.S.WordOrigins = from;
            _app.SaveMyWords(merged);
            // The notice is stored rather than shown, and ShowPage below rebuilds the words page.
            // Its undo restores the old text and origins together, then shows the page again.
            _pendingToast = (string.Format(T("Added {0} words."), added),
                () => { RestoreWords(before, beforeFrom); ShowPage("words"); });
        }
        catch (Exception ex)
        {
            Log.Write("my words import: " + ex.Message);
            // A failed read stores a notice with no undo, since nothing was changed.
            _pendingToast = (T("That file could not be read. Pick a text file with one \"wrong = right\" per line."), null);
        }
        // Reached after success and failure alike, so the page is shown again after either
        // outcome.
        ShowPage("words");
    }

    private void ExportWords()
    {
        using SaveFileDialog pick = new()
        {
            Filter = T("Text files") + " (*.txt)|*.txt",
            FileName = "My words.txt",
            Title = T("Save a copy…")
        };
        // Cancelling leaves no file and no notice.
        if (pick.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            // Line ends are written as CRLF, and UTF8Encoding(true) puts a byte-order mark at the
            // start of the file.
            File.WriteAllText(pick.FileName, _app.S.MyWords.Replace("\n", "\r\n"), new UTF8Encoding(true));
            _pendingToast = (T("Saved a copy."), null);
        }
        catch (Exception ex)
        {
            Log.Write("my words export: " + ex.Message);
            _pendingToast = (T("That place could not be written. Pick another folder."), null);
        }
        // The words page is shown again after success or failure.
        ShowPage("words");
    }

    // --- History --------------------------------------------------------------------------------

    /// <summary>
    /// Sets how many days the history keeps. The page is rebuilt only when the list changed and cannot
    /// be refilled in place.
    /// </summary>
    private void KeepDays(int d, Action marks)
    {
        // The counts before and after the change show whether the new setting dropped any entries.
        int had = _app.History.Items.Count;
        _app.SetHistoryDays(d);
        int now = _app.History.Items.Count;
        // A full rebuild is needed when the list has emptied, because the page then shows its
        // empty card instead of search and results. It is also needed when no fill routine is
        // registered, as after an empty page, which never sets one. Otherwise only the chips and
        // the label change in place, and the list is refilled if its size changed.
        if (now != had && (now == 0 || _historyFill is null)) RefreshPage();
        else InPlace(() => { marks(); if (now != had) _historyFill?.Invoke(); });
    }

    private void PageHistory(int w)
    {
        int days = _app.S.HistoryDays;
        _pageBox.Controls.Add(H1(T("History"), w, 4));
        Label kept = _l.Text(KeepWords(days), 9.75f, false, _l.Ink2, w, 0, 12);
        // The label's minimum height is the tallest of the three wordings at this width. Picking
        // another setting therefore never changes the label's height, and the controls below it do
        // not move.
        kept.MinimumSize = new Size(0, new[] { 7, 30, 0 }.Max(d => KeepMarkMin(d, days)));
        _pageBox.Controls.Add(kept);
        // Measured with the label's own font, wrapped at its width; the choice on screen is one of
        // the three, so it needs no room of its own.
        int KeepMarkMin(int d, int _) => TextRenderer.MeasureText(KeepWords(d), kept.Font, new Size(w, 0), TextFormatFlags.WordBreak).Height;

        // Cleared so that an empty page keeps no fill routine from an earlier build; FillHistory
        // sets it again when a list exists.
        _historyFill = null;
        FlowLayoutPanel keep = new()
        {
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            WrapContents = true,
            MaximumSize = new Size(w, 0),
            Margin = new Padding(0, 0, 0, _l.P(12))
        };
        keep.Controls.Add(_l.Text(T("Keep:"), 10f, color: _l.Ink2, top: 6));
        // The "Don't keep" chip stands for 0, and it is also the one marked for any setting below
        // zero.
        foreach ((int d, string text) in new[] { (7, "7 days"), (30, "30 days"), (0, "Don't keep on this computer") })
        {
            // chip is declared before it is assigned so that the click handler can compare each
            // pill in the row with this one.
            Pill? chip = null;
            chip = new(_l, Rec(T(text), d == 7), Pill.Kind.Chip, () => KeepDays(d, () =>
                {
                    foreach (Control c in keep.Controls)
                        if (c is Pill p) p.Selected = p == chip;
                    // Read back from the settings rather than taken from d, so the label shows the
                    // value SetHistoryDays kept.
                    kept.Text = KeepWords(_app.S.HistoryDays);
                })) { Selected = d == days || (d == 0 && days <= 0) };
            keep.Controls.Add(chip);
        }
        _pageBox.Controls.Add(keep);

        HistoryBook book = _app.History;

        // With no items the page ends at an empty card that offers a try of dictation. No search
        // or list is built, and _historyFill stays null.
        if (book.Items.Count == 0)
        {
            Card empty = AddCard(w, "Nothing here yet");
            empty.Controls.Add(_l.Text(string.Format(T("Press {0} in any program and talk. What you say shows here too."), _app.KeyName),
                10f, color: _l.Ink2, width: empty.Inner));
            empty.Controls.Add(_l.Row(empty.Inner, new Pill(_l, T("Try it now"), Pill.Kind.Primary, () => _app.StartVoicePractice())));
            return;
        }

        var search = Field(Math.Min(w, _l.P(420)), "Search", L.Rtl, 1, '\uE721');
        Pill clear = new(_l, T("Clear history"), Pill.Kind.Quiet, () => { });
        // Clearing takes two clicks. The first only turns the pill into a confirmation, and the
        // second clears the history.
        clear.Click += (_, _) =>
        {
            if (!_clearAsked) { _clearAsked = true; clear.Text = T("Yes, clear it all"); clear.Fit(); _toastTimer.Stop(); return; }
            _toastTimer.Stop();
            _app.ClearHistory();
            // The page shows the cleared history at once; the notice goes on the page built anew.
            IfPage("history", RefreshPage);
            // The notice has no undo, because the cleared history is not kept for restoring.
            ShowToast(T("History cleared."), null);
        };
        // Each build of the page starts with the confirmation not yet asked.
        _clearAsked = false;
        _pageBox.Controls.Add(_l.Row(w, search, clear));

        // The days are the results and the search filters them, so they grow in one column. A flow
        // wraps its rows in places of its own choosing.
        FlowLayoutPanel results = new()
        {
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            FlowDirection = FlowDirection.TopDown,
            WrapContents = false,
            MaximumSize = new Size(w, 0),
            Margin = new Padding(0, _l.P(8), 0, 0),
            BackColor = _l.Bg
        };
        _pageBox.Controls.Add(results);
        // Each keystroke refills the list with the trimmed query. FillHistory records that query
        // in _historyFill, so a later refill keeps the current search.
        search.Box.TextChanged += (_, _) => FillHistory(results, w, book, search.Box.Text.Trim());
        FillHistory(results, w, book, "");
    }

    /// <summary>
    /// The list: what matches the search, a card a day, newest first, each dictation with Insert
    /// again and Copy. It is also the page's fill routine, so a change of days redraws it in place.
    /// </summary>
    private void FillHistory(FlowLayoutPanel results, int w, HistoryBook book, string query)
    {
        // The routine is saved with its own arguments, the current query included, so a refill
        // redraws exactly this view.
        _historyFill = () => FillHistory(results, w, book, query);
        // A copy is walked, because disposing a child removes it from Controls.
        foreach (var c in results.Controls.Cast<Control>().ToList()) c.Dispose();
        // Grouping is done against the current time, which decides which day counts as today and
        // which as yesterday.
        var days = HistoryDays.Group(book.Find(query), DateTime.Now);
        // A search that matches nothing shows a single line instead of cards.
        if (days.Count == 0) results.Controls.Add(_l.Text(T("Nothing found."), 10f, color: _l.Ink2, width: w));
        foreach (var day in days)
        {
            var card = AddCard(w, into: results);
            // Today and yesterday by name, an older day by its weekday and date.
            string name = day.Kind switch
            {
                HistoryDays.Kind.Today => Cap(T("today")),
                HistoryDays.Kind.Yesterday => Cap(T("yesterday")),
                _ => T(day.Date.DayOfWeek.ToString()) + " · " + day.Date.ToString("d MMM"),
            };
            card.Controls.Add(_l.Text(name, 10.5f, true, _l.Ink, card.Inner, 0, 4));
            foreach (var item in day.Items)
            {
                // Read-only text, so a word can be selected and right-clicked into My words.
                var text = new ReadText(item.Text, Ui.F(12f), _l.Ink, _l.Card, card.Inner);
                WordMenu(text, false);
                // Each entry gets a row with its time in H:mm form, such as 9:05 or 14:30, and its
                // two actions. The text goes under the row.
                card.Controls.Add(_l.Row(card.Inner, _l.Text(item.At.ToString("H:mm"), 9f, color: _l.Ink2),
                    new Pill(_l, T("Insert again"), Pill.Kind.Quiet, () => _app.InsertAgain(item.Text, PreviousWindow)),
                    new Pill(_l, T("Copy"), Pill.Kind.Quiet, () => { Typer.SetClipboard(item.Text); ShowToast(T("Copied"), null); })));
                card.Controls.Add(text);
            }
        }
    }

    /// <summary>Runs <paramref name="then"/> only while <paramref name="page"/> is the one on screen.</summary>
    private void IfPage(string page, Action then) { if (_page == page && !IsDisposed) then(); }

    /// <summary>The text with its first letter in capitals.</summary>
    private static string Cap(string s) => s.Length > 0 ? char.ToUpperInvariant(s[0]) + s[1..] : s;

    /// <summary>The request to the filter company goes to the clipboard, and the card says so.</summary>
    private void CopyFilterMessage(Label copied)
    {
        // The request is copied first, and only then does the label confirm it.
        _app.CopyFilterRequest();
        copied.Text = T("Copied — paste it in an e-mail to your filter");
    }

    // --- Minutes & plan -------------------------------------------------------------------------

    private void PagePlan(int w)
    {
        Title("Minutes & plan");
        Card counter = AddCard(w, "Your free minutes");
        // The counter has four cases: minutes counted here, a beta flag in the usage report, the
        // report's own figures, or a placeholder before any report exists.
        if (_app.CountsMinutesHere)
        {
            _app.S.SecondsLeft();    // rolls a stale day and month over first
            // Rounded up, so this never reads a minute left that the next dictation cannot spend.
            int dayLeft = Math.Max(0, 15 - (int)Math.Ceiling(_app.S.UsedSecondsDay / 60.0));
            // The month works the same way: 3,601 seconds count as 61 minutes, and the floor of
            // Math.Max shows 0 of 60 rather than -1.
            int monLeft = Math.Max(0, 60 - (int)Math.Ceiling(_app.S.UsedSecondsMonth / 60.0));
            // For example, 61 seconds used today round up to 2 minutes and show 13 of 15.
            counter.Controls.Add(_l.Text(string.Format(T("Today: {0} of {1} test minutes left"), dayLeft, 15),
                12f, true, _l.Ink, width: counter.Inner, top: 2));
            counter.Controls.Add(_l.Text(string.Format(T("This month: {0} of {1}"), monLeft, 60), 10.5f, color: _l.Ink2,
                width: counter.Inner, top: 4));
        }
        else if (_app.Usage is { BetaFree: true })
        {
            counter.Controls.Add(_l.Text(T("Free while in beta"), 12f, true, _l.Ink, width: counter.Inner, top: 2));
            counter.Controls.Add(_l.Text(T("Talk as much as you like, up to 4 hours a day."),
                10f, color: _l.Ink2, width: counter.Inner, top: 4));
        }
        else if (_app.Usage is { } usage)
        {
            counter.Controls.Add(_l.Text(string.Format(T("{0} of {1} free minutes left on this computer"),
                usage.FreeMinutesLeft, usage.FreeMinutes), 12f, true, _l.Ink, width: counter.Inner, top: 2));
            counter.Controls.Add(_l.Text(T("Counted for this computer, so a new install changes nothing."),
                10f, color: _l.Ink2, width: counter.Inner, top: 4));
        }
        else
            counter.Controls.Add(_l.Text(T("Your free minutes show here after your first dictation."),
                10.5f, color: _l.Ink, width: counter.Inner, top: 2));

        // The note beside Refresh starts empty and reads "Checking…" while the usage is fetched.
        Label note = _l.Text("", 9.5f, color: _l.Ink2, width: _l.P(240), top: 8);
        // Refresh is offered only when the minutes come from the usage report and are not counted
        // here.
        if (!_app.CountsMinutesHere)
            counter.Controls.Add(_l.Row(counter.Inner,
                new Pill(_l, T("Refresh"), Pill.Kind.Secondary, async () =>
                {
                    note.Text = T("Checking…");
                    await _app.RefreshUsage();
                    // The await can outlast the window or the page, so the page is rebuilt only
                    // while this window is open on the plan page.
                    if (!IsDisposed && _page == "plan") RefreshPage();
                }), note));

        // The beta is free, so the offer for it is gone — the hours above are the real cap.
        if (_app.Usage is { BetaFree: true }) return;

        // Shown only when the beta is not free, because the method returns above in that case.
        Card paid = AddCard(w, "Unlimited · $19.99/month",
            "No monthly stop. Pay on the Fernhill website, then sign in.");
        // The second pill opens a fixed sign-in address through Ui.Open.
        paid.Controls.Add(_l.Row(paid.Inner,
            new Pill(_l, T("Get Unlimited"), Pill.Kind.Primary, _app.OpenPlans),
            new Pill(_l, T("I already have a plan · Sign in"), Pill.Kind.Secondary, () => Ui.Open("https://account.example/login"))));
    }

    // --- Help -----------------------------------------------------------------------------------

    private void PageHelp(int w)
    {
        Title("Help");
        // Read once and used for every mirrored position on this page.
        bool rtl = L.Rtl;

        Card steps = AddCard(w, "How it works", glyph: '\uE897');
        int n = 0;
        foreach (string raw in new[]
        {
            "1.  Click where you want the words — WhatsApp, Word, an e-mail, anywhere.",
            // While the bar is hidden there is nothing to click.
            MicBar.Of(_app.S.MicBarMode, _app.S.ShowMicPanel) == "hidden"
                ? "2.  Press {0} and talk Yiddish."
                : "2.  Press {0} (or click the blue microphone above the taskbar) and talk Yiddish.",
            "3.  The words are typed as you talk. Press {0} again to finish."
        })
        {
            // The leading number is stripped after translation, so "2.  Press {0}…" becomes "Press
            // {0}…". The count n supplies the number instead, so the numbers follow the list
            // whatever a translation writes.
            string text = Regex.Replace(T(raw), @"^\s*\d\.\s*", "");
            steps.Controls.Add(StepRow(++n, text, steps.Inner));
        }

        // And once you know the basics: what you can say, and a place to try it.
        Card cmds = AddCard(w, "Learn the commands", "Say it, and it happens. Try each one here.",
            glyph: '\uE8BD');
        // box is the practice pad's width, and row is the width left for the command rows with
        // P(14) between them.
        int box = _l.P(230), row = cmds.Inner - box - _l.P(14);
        // A panel of fixed height in which every control is placed by hand.
        Panel list = new()
        {
            BackColor = _l.Card, Margin = Padding.Empty,
            Size = new Size(cmds.Inner, _l.P(178))
        };
        cmds.Controls.Add(list);
        // Emptied on each build, so the list holds only this page's buttons.
        _tryButtons.Clear();
        // Mirrors a place on the list for right-to-left.
        int Mx(int at, int width) => rtl ? cmds.Inner - at - width : at;
        // Rows are P(58) tall, with a one-pixel rule under each but the last, so y steps by rowH +
        // 1. In Mx, with Inner at 600, a control 100 wide placed at 0 lands at 500 right to left.
        int rowH = _l.P(58);
        int y = 0;
        (string phrase, string say, string means)[] commands =
        {
            ("נייע שורה", "new line", "a new line"),
            ("נייער פאראגראף", "new paragraph", "a new paragraph"),
            ("אויסמעקן", "scratch that", "takes back what was just typed")
        };
        for (int k = 0; k < commands.Length; k++)
        {
            (string phrase, string say, string means) = commands[k];
            // The Yiddish phrase is laid out right to left whatever the interface direction.
            // UseMnemonic is off so that an ampersand shows as text.
            Label py = new()
            {
                Text = phrase,
                Font = Ui.F(11.25f, FontStyle.Bold),
                ForeColor = _l.AccentInk,
                AutoSize = true,
                RightToLeft = RightToLeft.Yes,
                UseMnemonic = false,
                BackColor = _l.Card
            };
            Label pen = _l.Text(T(means), 10.5f, color: _l.Ink);
            pen.BackColor = _l.Card;
            Label or_ = _l.Text(T("or in English:"), 9.75f, color: _l.Ink2);
            or_.BackColor = _l.Card;
            // The English phrase stays left to right, even in a right-to-left layout.
            Label en = new()
            {
                Text = say,
                Font = Ui.Semi(9.75f),
                ForeColor = _l.Ink,
                BackColor = _l.Chip,
                AutoSize = true,
                Padding = _l.P(6, 1, 6, 1),
                UseMnemonic = false,
                RightToLeft = RightToLeft.No
            };
            // The first row's button is the primary one.
            Pill tryIt = new(_l, T("Try it"), k == 0 ? Pill.Kind.Primary : Pill.Kind.Secondary, TryCommand, glyph: '\uE720');
            // The width is fixed so that the button also has room for the word "Finish" plus
            // P(53).
            tryIt.FixedWidth = Math.Max(tryIt.Width, TextRenderer.MeasureText(T("Finish"), tryIt.Font).Width + _l.P(53));
            tryIt.Fit();
            _tryButtons.Add(tryIt);
            foreach (Control c in new Control[] { py, pen, or_, en, tryIt })
                list.Controls.Add(c);
            const int gap = 122, gap2 = 12;
            // The text columns start P(122) + P(12) from the near edge, past the phrase.
            int x = _l.P(gap) + _l.P(gap2);
            // The phrase is centered vertically in its row.
            py.Location = new Point(Mx(0, py.PreferredSize.Width), y + (rowH - py.PreferredSize.Height) / 2);
            pen.Location = new Point(Mx(x, pen.PreferredSize.Width), y + _l.P(8));
            or_.Location = new Point(Mx(x, or_.PreferredSize.Width), y + _l.P(32));
            en.Location = new Point(Mx(x + or_.PreferredSize.Width + _l.P(4), en.PreferredSize.Width), y + _l.P(31));
            // The button ends at row, before the gap and the pad.
            tryIt.Location = new Point(Mx(row - tryIt.Width, tryIt.Width), y + (rowH - tryIt.Height) / 2);
            // A rule between the rows. The last one has nothing under it to separate.
            if (k < commands.Length - 1)
                list.Controls.Add(new Panel
                {
                    BackColor = _l.Line,
                    Bounds = new Rectangle(Mx(0, row), y + rowH, row, 1)
                });
            y += rowH + 1;
        }

        // The pad goes on the far side.
        int padX = rtl ? 0 : cmds.Inner - box;
        // Left to right, the pad sits at Inner - box; right to left, it sits at 0.
        Label said = _l.Text(T("Practice pad"), 9.75f, true, _l.Ink);
        said.BackColor = _l.Card;
        list.Controls.Add(said);
        // The heading is aligned to the pad's outer edge in either direction.
        said.Location = new Point(rtl ? padX + box - said.PreferredSize.Width : padX, 0);

        // The pad sits under its heading, P(24) from the top and P(118) tall.
        SoftPanel pad = new(_l, 10, _l.Field, true) { Bounds = new Rectangle(padX, _l.P(24), box, _l.P(118)) };
        list.Controls.Add(pad);
        Label hint = _l.Text(T("What you say here stays in this box."), 8.6f, color: _l.Ink2, width: box - _l.P(24));
        hint.BackColor = _l.Field;
        pad.Controls.Add(hint);
        hint.Location = new Point(rtl ? box - _l.P(12) - hint.PreferredSize.Width : _l.P(12), _l.P(10));
        // The box fills the pad under the hint, with P(12) insets, and is rebuilt with each page.
        // Its height is P(118) - P(24) less the hint's height.
        _practice = new TextBox
        {
            Multiline = true, BorderStyle = BorderStyle.None, BackColor = _l.Field,
            ForeColor = _l.Ink, Font = Ui.F(10.5f), RightToLeft = RightToLeft.Yes,
            ScrollBars = ScrollBars.None, AcceptsReturn = true,
            Bounds = new Rectangle(_l.P(12), _l.P(14) + hint.PreferredSize.Height,
                box - _l.P(24), _l.P(118) - _l.P(24) - hint.PreferredSize.Height)
        };
        pad.Controls.Add(_practice);

        Pill firstWords = new(_l, T("Add your own words"), Pill.Kind.Quiet, () => ShowPage("words"), glyph: '\uE710');
        list.Controls.Add(firstWords);
        // Placed under the pad, aligned to its outer edge.
        firstWords.Location = new Point(rtl ? padX + box - firstWords.Width : padX, _l.P(148));

        // The person's own words for the commands, where they set any.
        List<(string, string)> mine = new[]
        {
            (_app.S.CmdNewLine, "a new line"),
            (_app.S.CmdParagraph, "a new paragraph"),
            (_app.S.CmdScratch, "takes back what was just typed")
        }.Where(x => x.Item1.Trim() != "").ToList();
        // Only commands given a non-blank word of their own are listed, and the line is left out
        // when there are none.
        if (mine.Count > 0)
            cmds.Controls.Add(_l.Text(T("Your own words:") + "  " +
                string.Join("   ·   ", mine.Select(x => x.Item1 + " = " + T(x.Item2))),
                9.75f, color: _l.Ink, width: cmds.Inner, top: 6));

        // Two cards share the width, with P(12) between them.
        int half = (w - _l.P(12)) / 2;
        FlowLayoutPanel side = new()
        {
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            WrapContents = false,
            FlowDirection = rtl ? FlowDirection.RightToLeft : FlowDirection.LeftToRight,
            Margin = Padding.Empty,
            BackColor = _l.Bg
        };
        _pageBox.Controls.Add(side);

        Card filter = AddCard(half, "Using an internet filter?",
            "Your filter company can allow Yiddish Desktop in a minute. We wrote the request for you.",
            '\uEA18', side);
        filter.Margin = new Padding(0, 0, rtl ? 0 : _l.P(12), _l.P(12));
        Label copied = _l.Text("", 9.4f, color: _l.Ok, width: filter.Inner, top: 4);
        filter.Controls.Add(new Pill(_l, T("Copy the request"), Pill.Kind.Primary, () => CopyFilterMessage(copied),
            glyph: '\uE8C8') { Margin = new Padding(0, _l.P(4), 0, 0) });
        filter.Controls.Add(copied);

        Card talk = AddCard(half, "We're here to help", null, '\uE8BD', side);
        talk.Margin = new Padding(rtl ? _l.P(12) : 0, 0, 0, _l.P(12));
        FlowLayoutPanel acts = new()
        {
            AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
            WrapContents = true, MaximumSize = new Size(half - _l.P(36), 0),
            Margin = new Padding(0, _l.P(4), 0, 0), BackColor = _l.Card
        };
        acts.Controls.Add(new Pill(_l, T("Contact support"), Pill.Kind.Outline, () => _app.ContactSupport(), glyph: '\uE8BD')
            { Margin = new Padding(0, 0, _l.P(4), _l.P(6)) });
        acts.Controls.Add(new Pill(_l, T("Check for updates"), Pill.Kind.Outline, () => _app.CheckForUpdates(), glyph: '\uE72C')
            { Margin = new Padding(0, 0, _l.P(2), _l.P(6)) });
        acts.Controls.Add(new Pill(_l, T("Send the log"), Pill.Kind.Outline, OpenLogPreview, glyph: '\uE946')
            { Margin = new Padding(0, 0, _l.P(2), _l.P(6)) });
        acts.Controls.Add(new IconButton(_l, '\uE712', T("More"), () => ShowPage("settings"))
            { Margin = new Padding(0, _l.P(3), 0, 0) });
        talk.Controls.Add(acts);

        // Both cards take the taller one's height.
        int cardH = Math.Max(filter.PreferredSize.Height, talk.PreferredSize.Height);
        // Both cards get the same minimum, so the row stays even whichever card holds more text.
        filter.MinimumSize = new Size(half, cardH);
        talk.MinimumSize = new Size(half, cardH);

        // The log card is added only while _logOpen is set.
        if (_logOpen) LogCard(w);
        ContactCard(w);
        // The promise about the words, stated beside the screen it applies to. The mark stands in
        // where the icon font is missing.
        Label note = _l.Text((Glyphs.Have ? "" : "ⓘ  ") + T("We keep what you dictate to make our Yiddish better."), 9.4f,
            color: _l.Ink2, width: w);
        // The tooltip gives the fuller wording of the note.
        Tip(note, T("Your words go to our Yiddish engine to be written, and we keep them to make our Yiddish better."));
        _pageBox.Controls.Add(note);
    }
}
