using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using YiddishDesktop.Core;

namespace YiddishDesktop;

internal sealed partial class AppWindow : Form
{
    private Look _l = new(1f);
    private Panel _body = new();
    private readonly List<(string Id, string Label, RailItem Row)> _nav = [];
    private string _page = "home";
    private readonly System.Windows.Forms.Timer _tick = new() { Interval = 60 };
    private readonly System.Windows.Forms.Timer _relayout = new() { Interval = 250 };
    private FlowLayoutPanel _pageBox = new();
    private readonly List<byte[]> _pictures = [];   // what the person has pasted or dropped
    private readonly FirstTry _try = new();
    private readonly Label[] _steps = new Label[3];
    private readonly System.Windows.Forms.Timer _toastTimer = new() { Interval = 8000 };
    private readonly List<Pill> _tryButtons = [];
    private readonly List<Action> _pageWork = [];   // what a page starts; stopped on leaving
    private string[] _postDraft = ["", "", ""];     // what each of the three boxes on the Just do this page holds
    private string _logText = "", _logState = "", _logRef = "";
    private string _contactMsg = "";
    private string _settingsTab = "";    // which tab the Settings page shows; "" until one is chosen
    private string _forgetState = "idle";   // the rebuild's idle / confirm / working / done / failed
    private volatile string _levelChosen = "";   // what the Level field holds right now, for a timer to read off the thread
    private readonly List<KeyRow> _keyRows = [];   // the settings page's two keys, knowing their own problem and how it can go away
    private readonly OneOpen _rows = new();   // which panel is open, and the one method that changes it

    public AppWindow(IAppHost app)
    {
        _app = app;
        Text = "Yiddish Desktop";
        Icon = ProgramIcon();
        StartPosition = FormStartPosition.CenterScreen;   // the first time; PutBack puts it where it last was
        FormBorderStyle = FormBorderStyle.Sizable;
        MaximizeBox = true; MinimizeBox = true; ShowInTaskbar = true; KeyPreview = true;
        AutoScaleMode = AutoScaleMode.None;
        // Own this window's thread up front, so a dictation that ends before anything asked for
        // the window still has a handle to queue the rebuild on.
        _ = Handle;
        _tick.Tick += (_, _) => { if (Visible) Live(); };
        // A resize is many of these by turns; the page catches up once, when it stops.
        _relayout.Tick += (_, _) => { _relayout.Stop(); Relayout(); SavePlace(); };
        _app.PartialSeen += OnPartial;
        _app.TextTyped += OnTyped;
        _app.DictationEnded += OnEnded;
        SystemEvents.UserPreferenceChanged += OnThemeMaybe;
        Rebuild();
    }

    // Queued rather than run inside the DPI change (WM_DPICHANGED), because Rebuild disposes every
    // control while the form is still handling the change.
    protected override void WndProc(ref Message m) { base.WndProc(ref m); if (m.Msg == 0x02E0) BeginInvoke(Rebuild); }

    private void OnThemeMaybe(object s, UserPreferenceChangedEventArgs e)
    {
        // Only a change of light or dark is worth a rebuild; other General changes are ignored.
        // This event arrives on another thread, hence BeginInvoke.
        if (e.Category != UserPreferenceCategory.General || Look.WindowsLight() == _l.Light || IsDisposed) return;
        BeginInvoke(Rebuild);
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // Closing by the person only hides the window; closing for shutdown or with AllowClose set
        // goes through.
        if (!AllowClose && e.CloseReason == CloseReason.UserClosing)
        { e.Cancel = true; Hide(); Closed2?.Invoke(); return; }
        base.OnFormClosing(e);
    }
    public event Action? Closed2;

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // SystemEvents is static and would keep this form alive through the handler if not
            // unsubscribed.
            SystemEvents.UserPreferenceChanged -= OnThemeMaybe;
            _app.PartialSeen -= OnPartial; _app.TextTyped -= OnTyped; _app.DictationEnded -= OnEnded;
            _tick.Dispose(); _relayout.Dispose(); _toastTimer.Dispose(); StopPageWork();
        }
        base.Dispose(disposing);
    }

    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        if (keyData == Keys.Escape && _rows.Open != null) { CloseRow(); return true; }
        return base.ProcessCmdKey(ref msg, keyData);
    }

    protected override void OnVisibleChanged(EventArgs e)
    {
        base.OnVisibleChanged(e);
        if (Visible) { _tick.Start(); Rebuild(); _app.WindowOpened(); }
        else { _tick.Stop(); StopPageWork(); SavePlace(); }
    }

    /// <summary>
    /// The icon the exe carries; a drawn one when that cannot be read.
    /// </summary>
    private static Icon ProgramIcon()
    {
        try { return Icon.ExtractAssociatedIcon(Application.ExecutablePath) ?? Ui.MakeIcon(false); }
        catch { return Ui.MakeIcon(false); }
    }

    protected override void OnSizeChanged(EventArgs e)
    {
        base.OnSizeChanged(e);
        // Nothing to do until the window is first laid out, and nothing to do if it never was: a
        // minimise is a size change, and it should not cost a rebuild of the page behind it.
        if (!_placed || !IsHandleCreated || WindowState == FormWindowState.Minimized) return;
        // Stop then Start restarts the 250 ms wait, so only the last size change of a drag fires.
        _relayout.Stop();
        _relayout.Start();
    }

    /// <summary>
    /// Lay the page out again for the size it has now.
    ///
    /// This runs once, at the end of a resize, rather than for every pixel the border moved,
    /// and keeps what was typed in the home page's card.
    /// </summary>
    private void Relayout()
    {
        // An unchanged body size means the timer fired with nothing to do; this also covers the
        // tick that follows a page just shown, since ShowPage records the size.
        if (IsDisposed || _body == null || _body.IsDisposed || _body.ClientSize == _laid) return;
        // Only the home page's card keeps its draft, read before ShowPage disposes it.
        var draft = _page == "home" ? _pad?.Box.Text : null;
        ShowPage(_page);
        // What was typed in the card keeps its text in the new one.
        if (!string.IsNullOrEmpty(draft) && _pad is { } p && p.Box.Text != draft) { p.Box.Text = draft; ShowEnd(p.Box); }
    }

    /// <summary>Where this window was the last time, if that is still a part of the screen; first run, or the screen is gone, means it stays where it was put.</summary>
    private void PutBack()
    {
        var place = WindowPlace.Restore(_app.S.WindowBounds,
            Screen.AllScreens.Select(s => (s.WorkingArea.X, s.WorkingArea.Y, s.WorkingArea.Width, s.WorkingArea.Height)).ToArray(),
            MinimumSize.Width, MinimumSize.Height);
        // A null result, or any part missing, leaves the centred start position in place.
        if (place is not ({ } x, { } y, { } w, { } h, { } max)) return;
        StartPosition = FormStartPosition.Manual;
        Bounds = new Rectangle(x, y, w, h);
        // The bounds are set first so they become the restore size under the maximised state.
        if (max) WindowState = FormWindowState.Maximized;
    }

    /// <summary>Remember the place, so the next start puts the window where this one left it.</summary>
    private void SavePlace()
    {
        // A minimised window's bounds are not a place to come back to.
        if (!_placed || IsDisposed || WindowState == FormWindowState.Minimized) return;
        // When maximised or minimised, Bounds is the screen-filling shape; RestoreBounds is the
        // normal size to come back to.
        var b = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
        var saved = WindowPlace.Save(b.X, b.Y, b.Width, b.Height, WindowState == FormWindowState.Maximized);
        // Writing only on change keeps a plain timer tick or hide from touching storage.
        if (saved != _app.S.WindowBounds) { _app.S.WindowBounds = saved; try { _app.S.Save(); } catch { /* nowhere to write it now; next time */ } }
    }

    /// <summary>Rebuild the whole window from scratch: sidebar, page, colours, all in this one place.</summary>
    public void Rebuild()
    {
        if (IsDisposed) return;
        // Page work is stopped before the controls it may touch are disposed.
        StopPageWork();
        SuspendLayout();
        using (var g = CreateGraphics()) _l = new Look(g.DpiX / 96f);
        // Attribute 20 asks the window manager for the dark title bar; 1 is dark, 0 light.
        try { int dark = _l.Light ? 0 : 1; DwmSetWindowAttribute(Handle, 20, ref dark, sizeof(int)); } catch { /* only affects the title bar shade */ }

        // A copy is taken because disposing a child removes it from Controls.
        foreach (var c in Controls.Cast<Control>().ToList()) c.Dispose();
        Controls.Clear();
        _nav.Clear();

        // Sizes go through P so they scale with the DPI: at 144 DPI the scale is 1.5 and 920
        // becomes 1380.
        MinimumSize = SizeFromClientSize(new Size(_l.P(920), _l.P(648)));
        // Where the window was put down is what the first page is drawn around, so the shape is fit
        // before anything is laid out; otherwise the window opens one way, jumps, and rebuilds.
        if (!_placed)
        {
            _placed = true;
            ClientSize = new Size(_l.P(920), _l.P(648));
            PutBack();
        }
        BackColor = _l.Bg; ForeColor = _l.Ink; Font = Ui.F(10, FontStyle.Regular);
        RightToLeft = L.Rtl ? RightToLeft.Yes : RightToLeft.No;
        RightToLeftLayout = false;
        Text = "Yiddish Desktop";

        // ---- the one panel besides the page ----
        //   the mark, then the page list, then what changes from minute to minute, at the bottom
        var items = YiddishDesktop.Core.Rail.Items(_app.AccountsVisible, SettingsSections().Count > 0);
        // The rail is as wide as its widest label needs, padded 2 each side, and never narrower
        // than 76 scaled.
        int navW = Math.Max(_l.P(76), items.Max(r => RailItem.Fit(_l, T(r.Label), _l.P(76)).Item2 + 2 * _l.P(2)));
        var nav = new Panel { Dock = L.Rtl ? DockStyle.Right : DockStyle.Left, Width = navW, BackColor = _l.Side,
                              Padding = _l.P(0, 12, 0, 12) };
        var list = new FlowLayoutPanel { Dock = DockStyle.Top, FlowDirection = FlowDirection.TopDown, WrapContents = false,
                                         AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, BackColor = _l.Side };
        // The mark centred across the rail.
        var glyphMark = new RailMark(_l);
        // An odd leftover goes to the right margin, so the mark sits centred to within a pixel.
        glyphMark.Margin = new Padding((navW - glyphMark.Width) / 2, 0, navW - glyphMark.Width - (navW - glyphMark.Width) / 2, glyphMark.Margin.Bottom);
        list.Controls.Add(glyphMark);
        foreach (var row in items)
        {
            var id = row.Id;
            var ri = new RailItem(_l, T(row.Label), row.Glyph, () => ShowPage(id), navW);
            _nav.Add((id, row.Label, ri));
            list.Controls.Add(ri);
        }
        // Footer is added before the list; docking runs in reverse of adding, so the bottom footer
        // takes its space first.
        nav.Controls.Add(Footer(navW));
        nav.Controls.Add(list);

        // ---- the page ----
        _body = new Panel { Dock = DockStyle.Fill, BackColor = _l.Bg };

        Controls.Add(nav);
        Controls.Add(_body);
        // The fill panel is brought to the front so it is docked last and takes only what the rail
        // leaves.
        _body.BringToFront();
        ResumeLayout(true);

        // A page may no longer exist (an account was cut off); don't land on a dead page.
        if (_nav.All(n => n.Id != _page)) _page = "home";
        ShowPage(_page);
    }

    /// <summary>
    /// The bottom of the rail: a tick, the minute line, the version, and a line for an update once one is ready.
    /// </summary>
    private Control Footer(int w)
    {
        var col = new FlowLayoutPanel
        {
            Dock = DockStyle.Bottom, FlowDirection = FlowDirection.TopDown, WrapContents = false,
            AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, BackColor = _l.Side, Cursor = Cursors.Hand,
        };
        var plan = PlanLine();
        // The captions are PlanCaption's, measured to wrap at the rail's width.
        var caption = new PlanCaption { width = w, owner = this };
        Label E(string text, float size, Color ink, int top) => caption.Caption(text, size, ink, top);
        var mark = E(Glyphs.Have ? '\uE73E'.ToString() : "✓", 9f, _l.Ok, 0);
        if (Glyphs.Have) mark.Font = Glyphs.F(18f * _l.S);   // a tick that seats on the baseline, not one that shouts
        var hit = _minuteLine = E(plan, 7.9f, _l.Ink2, 6);
        hit.Padding = _l.P(6, 0, 6, 0);
        var ver = E(typeof(AppWindow).Assembly.GetName().Version?.ToString(3) ?? "", 7.9f, _l.Ink2, 6);
        // The minute line opens Minutes & plan; the tick and the version, the account.
        foreach (var c in new Control[] { mark, hit, ver }) { c.Click += c == hit ? caption.OpenPlan : (_, _) => ShowPage("account"); col.Controls.Add(c); }
        var update = _app.UpdateReady;
        if (update != null)
        {   // One line, in the accent colour.
            var line = E("● " + T("Update ready"), 7.9f, _l.AccentInk, 4);
            line.Click += (_, _) => (_app as App)?.InstallNow();
            col.Controls.Add(line);
            Tip(line, "Yiddish Desktop " + update);
        }
        Tip(hit, T("Minutes & plan"));
        return col;
    }

    /// <summary>
    /// What the minute line should read: the test minutes left today when they are counted here;
    /// otherwise what the account's usage says.
    /// </summary>
    private string PlanLine()
    {
        // Minutes counted here win over any account usage.
        if (_app.CountsMinutesHere) return string.Format(T("Test minutes left today: {0}"), _app.MinutesLeftToday);
        // Unlimited for now: say until when.
        if (_app.Usage is { UnlimitedUntil: > 0 } cut && DateTimeOffset.FromUnixTimeSeconds(cut.UnlimitedUntil) > DateTimeOffset.UtcNow)
            return string.Format(T("Unlimited until {0}"), DateTimeOffset.FromUnixTimeSeconds(cut.UnlimitedUntil).ToLocalTime().ToString("d MMM"));
        if (_app.Usage is { BetaFree: true }) return T("Free while in beta");
        if (_app.Usage == null) return T("Minutes & plan");
        return string.Format(T("{0} free minutes left"), _app.Usage.FreeMinutesLeft);
    }

    // The width a page's column may take: the body less the page's side padding and a vertical scroll bar.
    private int RawW => _body.ClientSize.Width - _l.P(32) - _l.P(15) - SystemInformation.VerticalScrollBarWidth;
    private int ContentW => YiddishDesktop.Core.PageColumn.Fit(RawW, _l.P(960)).Width;

    public void ShowPage(string id)
    {
        if (IsDisposed || _body.IsDisposed) return;
        StopPageWork();
        _page = id;
        // Recorded before the page is built so Relayout can tell a real size change from a repeat.
        _laid = _body.ClientSize;
        // The strip is child of the old page box, so it is disposed by the clear below.
        _tail = null;                     // its controls go with the clear below; a new page needs a new one
        foreach (var (Id, _, Row) in _nav) Row.Selected = Id == id;

        _body.SuspendLayout();
        // Children are copied to a list first because disposing one removes it from the collection
        // being walked.
        foreach (var c in _body.Controls.Cast<Control>().ToList()) c.Dispose();
        _body.Controls.Clear();
        _toast = null;
        _tryButtons.Clear();
        _mic = null;

        _pageBox = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false,
            AutoScroll = id != "home",   // the home page does not scroll
            BackColor = _l.Bg,
            Padding = L.Rtl ? _l.P(15, 22, 32, 20) : _l.P(32, 22, 15, 20),
        };
        // Centre the column when the window is wider than a page wants: the excess goes half to each side.
        int extra = YiddishDesktop.Core.PageColumn.Fit(RawW, _l.P(960)).Indent;
        if (extra > 0)
            _pageBox.Padding = new Padding(_pageBox.Padding.Left + extra / 2, _pageBox.Padding.Top, _pageBox.Padding.Right + extra - extra / 2, _pageBox.Padding.Bottom);
        _body.Controls.Add(_pageBox);
        // Keep the scroll range right as the page lays out, and give back the held end space once the person scrolls.
        var box = _pageBox;
        box.Layout += (_, _) => FitScroll(box);
        box.Scroll += (_, _) => LetGoEnd(box);
        // The wheel's offset is not applied yet when the event fires, so the check is queued until
        // after it.
        box.MouseWheel += (_, _) => BeginInvoke(new Action(() => LetGoEnd(box)));

        int cw = ContentW;
        switch (id)
        {
            case "words":    PageWords(cw); break;
            case "history":  PageHistory(cw); break;
            case "settings": PageSettings(cw); break;
            case "help":     PageHelp(cw); break;
            case "plan":     PagePlan(cw); break;
            case "account":  PageAccount(cw); break;
            default:         PageHome(cw); break;
        }
        _body.ResumeLayout(true);
        FitScroll(_pageBox);
        // The target is checked for disposal because it may belong to a page this call has just
        // cleared.
        if (_scrollTo is { IsDisposed: false } want)
        {
            _pageBox.ScrollControlIntoView(want);
            if (_focusContact is { IsDisposed: false } f) f.Focus();
        }
        // Both are one-shot: cleared whether used or not, so a later page change does not scroll
        // to them.
        _scrollTo = null; _focusContact = null;
    }

    /// <summary>A tooltip that goes with its control: the frame and the pages are built anew often,
    /// and a tooltip holds a window of its own until it is disposed.</summary>
    private static void Tip(Control c, string text)
    {
        var tip = new ToolTip();
        tip.SetToolTip(c, text);
        c.Disposed += (_, _) => tip.Dispose();
    }

    /// <summary>
    /// Change what is on screen and lay the page out exactly once, keeping the scroll position where
    /// it was. Afterwards the keyboard goes to what <paramref name="focus"/> names, if it can be seen,
    /// and Trace gets a line on where the page ended up.
    /// </summary>
    private void InPlace(Action change, Func<Control?>? focus = null)
    {
        // With no live page there is no position to keep; the change still runs.
        if (_pageBox.IsDisposed) { change(); return; }
        var keep0 = _pageBox.AutoScrollPosition;
        // The visible bottom edge in content coordinates: AutoScrollPosition.Y is negative, so
        // scrolled 400 with an 600-pixel view gives 1000, the line that must stay reachable.
        int held = -keep0.Y + _pageBox.ClientSize.Height;   // the line what we were reading rests on now
        // Focus is dropped before the change, so removing the focused control does not send the
        // keyboard to some other control and scroll the page to it.
        if (focus != null && _pageBox.ContainsFocus) ActiveControl = null;   // take focus off what the change may remove
        _pageBox.SuspendLayout();
        // Layout is resumed in finally so a change that throws does not leave the page frozen.
        try { change(); }
        finally
        {
            _pageBox.ResumeLayout(true);
            HoldEnd(held);
            FitScroll(_pageBox);
            _pageBox.PerformLayout();
            // The laying out only rewrote the flow's scroll offset; what is on screen must stay
            // where the person was reading it, which is not where its layout put it.
            if (_pageBox.AutoScrollPosition != keep0) _pageBox.AutoScrollPosition = new Point(-keep0.X, -keep0.Y);
            // Runs after the scroll is put back, so the in-view test sees the final position.
            if (focus != null) FocusInView(focus());
            Trace?.Invoke($"pos {-keep0.Y} -> {-_pageBox.AutoScrollPosition.Y} · view {_pageBox.ClientSize.Height} · real end {RealEnd(_pageBox)} · held {(_tail is { Visible: true } ? _tail.Height : 0)} px · " +
                $"range {_pageBox.AutoScrollMinSize.Height} / display {_pageBox.DisplayRectangle.Height} · focus {ActiveControl?.GetType().Name}'{ActiveControl?.Text}'");
        }
    }

    /// <summary>
    /// Where the content really ends right now: the lowest bottom edge plus its margin and the flow's own bottom padding.
    /// </summary>
    private int RealEnd(FlowLayoutPanel box)
    {
        int bottom = 0;
        // The strip itself is left out, or the held space would count as content and never be
        // given back; subtracting the negative scroll offset turns screen positions into content
        // positions.
        foreach (Control c in box.Controls) if (c.Visible && !ReferenceEquals(c, _tail)) bottom = Math.Max(bottom, c.Bottom - box.AutoScrollPosition.Y + c.Margin.Bottom);
        return bottom + box.Padding.Bottom;
    }

    /// <summary>
    /// Hold empty space at the end of the page so that line <paramref name="keep"/> can still be reached after
    /// the content got shorter; hide it again when the content reaches there anyway. WinForms clips a
    /// scroll position to the layout area, which is why a strip is added rather than the position alone kept.
    /// </summary>
    private void HoldEnd(int keep)
    {
        // The space still missing below the content; at zero or less the content reaches the held
        // line by itself, so any strip already there is hidden rather than removed.
        int extra = keep - RealEnd(_pageBox);
        if (extra <= 0) { if (_tail is { IsDisposed: false, Visible: true }) _tail.Visible = false; return; }
        // The strip is made again when it went with a page clear or was never made, since ShowPage
        // drops the reference but the old control may still exist elsewhere.
        if (_tail == null || _tail.IsDisposed || !ReferenceEquals(_tail.Parent, _pageBox))
        {
            _tail = new Panel { Width = 1, Margin = Padding.Empty, BackColor = _l.Bg, TabStop = false, AccessibleRole = AccessibleRole.Default };
            _pageBox.Controls.Add(_tail);
        }
        // The strip must be the last child so the flow lays it under everything else; content
        // added since it was made would otherwise land below it.
        _pageBox.Controls.SetChildIndex(_tail, _pageBox.Controls.Count - 1);
        _tail.Height = extra; _tail.Visible = true;
    }

    /// <summary>The person scrolling takes the held space back, once what they are looking at no longer reaches into it.</summary>
    private void LetGoEnd(FlowLayoutPanel box)
    {
        // A late event from a page already replaced finds a different box and does nothing.
        if (!ReferenceEquals(box, _pageBox) || _pageBox.IsDisposed || _tail is not { IsDisposed: false, Visible: true } gap) return;
        // Only once the view stops short of the real content end can the strip go without the
        // scroll position being clipped back and the page jumping.
        if (-box.AutoScrollPosition.Y + box.ClientSize.Height > RealEnd(box)) return;   // still being held; nothing to give back
        gap.Visible = false; FitScroll(box);
    }

    /// <summary>Give the keyboard to <paramref name="want"/> if it can take it and is in view;
    /// otherwise to the next control after it, outside it, that can take it and is in view.</summary>
    private void FocusInView(Control? want)
    {
        if (want == null || want.IsDisposed || _pageBox.IsDisposed) return;
        if (Real(want) && InView(want)) { want.Focus(); return; }
        bool past = false;
        // Descendants yields in tree order, so "past" marks every control after the wanted one;
        // those inside it are skipped because they may be going with it.
        foreach (var c in Descendants(_pageBox))
        {
            if (ReferenceEquals(c, want)) { past = true; continue; }
            if (!past || IsIn(c, want) || !Real(c) || !InView(c)) continue;
            c.Focus(); return;
        }

        bool InView(Control d)
        {
            var r = _pageBox.RectangleToClient(d.RectangleToScreen(d.ClientRectangle));
            // Only a control entirely inside the visible area counts; one partly cut off would
            // scroll the page when it took focus.
            return r.Top >= 0 && r.Bottom <= _pageBox.ClientSize.Height;
        }
        static bool Real(Control d)
            => d.CanFocus && d is Pill or TextBoxBase or CheckBox or Option or ShowCard or ButtonPick;
    }

    private static bool IsIn(Control c, Control root)
    {
        for (var p = c.Parent; p != null; p = p.Parent) if (ReferenceEquals(p, root)) return true;
        return false;
    }

    /// <summary>Select one of a set of controls that each paint Selected or On, plain or accent.</summary>
    private static void Mark(IEnumerable<Control> group, Control chosen)
    {
        foreach (var c in group)
        {
            if (c is Pill b) b.Selected = ReferenceEquals(b, chosen);
            else if (c is Option o) o.On = ReferenceEquals(o, chosen);
            else if (c is ShowCard sc) sc.On = ReferenceEquals(sc, chosen);
            else if (c is ButtonPick bp) bp.On = ReferenceEquals(bp, chosen);
        }
    }
    private static void Mark(Control panel, Control chosen) => Mark(panel.Controls.Cast<Control>(), chosen);

    private static IEnumerable<Control> Descendants(Control c)
    {
        foreach (Control k in c.Controls) { yield return k; foreach (var d in Descendants(k)) yield return d; }
    }

    private void Hold(Control c, bool on)
    {
        if (!c.IsHandleCreated || c.IsDisposed) return;
        // Turning redraw off lets many changes happen unseen; turning it on repaints the control,
        // its frame and all children at once.
        SendMessage(c.Handle, WM_SETREDRAW, on ? 1 : 0, 0);
        if (on) RedrawWindow(c.Handle, 0, 0, 0x0001 | 0x0004 | 0x0080 | 0x0400);  // invalidate, erase, all children, frame
    }
}
