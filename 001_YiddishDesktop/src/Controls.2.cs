/*
 * Owner-drawn WinForms controls for picking options and showing status. Option and ShowCard behave
 * as radio-style cards that take keyboard focus, turn Enter or Space into Click, and run their
 * click action only while unselected; TrayCap and StatePill only display text. Each control sizes
 * itself by measuring its text with TextRenderer, either in its constructor or, for StatePill, in
 * Set, and then draws everything in OnPaint. That drawing is mirrored when RightToLeft is Yes, and
 * the fonts each control creates are released in Dispose.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace YiddishDesktop;

/// <summary>One option row: filled card with a round radio.</summary>
internal sealed class Option : Control
{
    /// <summary>
    /// Colours, the Light flag and every size used for layout and painting come from this Look.
    /// </summary>
    private readonly Look _l;
    private readonly string _title, _sub, _badge;
    /// <summary>
    /// _boxed keeps a Line-coloured border even without hover; _good gives the badge chip a fixed
    /// green fill and Ok-coloured text instead of an accent outline.
    /// </summary>
    private readonly bool _boxed, _good;
    /// <summary>
    /// Title, subtitle and badge fonts, created here and disposed in Dispose.
    /// </summary>
    private readonly Font _b, _s, _t;
    /// <summary>
    /// Set by mouse enter and leave; it changes the border and fill only while the row is
    /// unselected.
    /// </summary>
    private bool _hover;

    public Option(Look l, string title, string sub, bool on, Action click, int width,
        bool boxed = false, string badge = "", bool goodBadge = false)
    {
        // StandardClick raises Click on mouse up, and Selectable with TabStop lets the row take
        // focus so OnKeyDown sees Enter and Space; all drawing happens in OnPaint,
        // double-buffered.
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
            | ControlStyles.StandardClick | ControlStyles.Selectable, true);
        _l = l; _on = on; _boxed = boxed; _good = goodBadge; _sub = sub;
        // A title ending in two spaces plus the recommended text loses that suffix, and the chip
        // text from Badge replaces whatever badge argument was passed.
        string rec = "  " + L.T("(recommended)");
        if (title.EndsWith(rec))
        { title = title[..^rec.Length]; badge = Badge(); }
        _title = title; _badge = badge;
        _b = Ui.Semi(10.5f); _s = Ui.F(9.4f); _t = Ui.Semi(8.25f);
        // Wrap width used only for sizing; OnPaint computes its own text column width.
        int textW = width - l.P(50);
        // Height is the word-wrapped title plus the word-wrapped subtitle; an empty subtitle adds
        // nothing.
        int textH = TextRenderer.MeasureText(_title, _b, new Size(textW, 0), TextFormatFlags.WordBreak).Height
            + (sub == "" ? 0 : TextRenderer.MeasureText(sub, _s, new Size(textW, 0), TextFormatFlags.WordBreak).Height);
        Size = new Size(width, textH + l.P(14));
        Margin = new Padding(0, 0, 0, l.P(4));
        Cursor = Cursors.Hand;
        // Exposed to screen readers as a radio button.
        TabStop = true;
        AccessibleRole = AccessibleRole.RadioButton;
        // The badge no longer sits in the title, so it is appended after a dash to keep it in the
        // announced name.
        AccessibleName = _title + (_badge != "" ? " — " + _badge : "");
        AccessibleDescription = sub;
        // Clicking a row that is already selected does nothing; otherwise the action is posted
        // with BeginInvoke and runs after the current message has been handled, not inside the
        // Click handlers.
        Click += (_, _) => { if (!On) BeginInvoke(click); }; // after the button has left its own pump
    }

    /// <summary>"(recommended)" becomes a capitalised label; it is translated.</summary>
    public static string Badge()
    {
        // Parentheses and spaces are trimmed from both ends, then a lowercase first letter is
        // capitalised: "(recommended)" gives "recommended", which becomes "Recommended". An
        // all-punctuation result is empty, and an empty badge draws no chip.
        string t = L.T("(recommended)").Trim('(', ')', ' ');
        return t.Length > 0 && char.IsLower(t[0])
            ? char.ToUpper(t[0]) + t[1..] : t;
    }

    /// <summary>
    /// Starts from the constructor's value; the setter repaints only on an actual change.
    /// </summary>
    private bool _on;
    /// <summary>Selected state. Setting it repaints.</summary>
    [System.ComponentModel.DesignerSerializationVisibility(
        System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    public bool On { get => _on; set { if (_on == value) return; _on = value; Invalidate(); } }

    /// <summary>
    /// Releases the three fonts this control created.
    /// </summary>
    protected override void Dispose(bool disposing)
    { if (disposing) { _b.Dispose(); _s.Dispose(); _t.Dispose(); } base.Dispose(disposing); }

    protected override void OnMouseEnter(EventArgs e) { _hover = true; Invalidate(); base.OnMouseEnter(e); }
    protected override void OnMouseLeave(EventArgs e) { _hover = false; Invalidate(); base.OnMouseLeave(e); }
    /// <summary>
    /// Keyboard activation goes through OnClick, so it passes the same unselected check as a mouse
    /// click.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Space)
        { OnClick(EventArgs.Empty); e.Handled = true; }
        base.OnKeyDown(e);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        // Clearing to the parent's background makes the rounded corners blend in; Card is used
        // when there is no parent.
        g.Clear(Parent?.BackColor ?? _l.Card);
        var r = new Rectangle(0, 0, Width - 1, Height - 1);
        // Border priority: selected gives a translucent accent (alpha 90 on light, 140 on dark),
        // boxed or hovered gives Line, and otherwise the border matches the background and
        // disappears.
        Color border = On
            ? Color.FromArgb(_l.Light ? 90 : 140, _l.Accent)
            : _boxed ? _l.Line : _hover ? _l.Line : Parent?.BackColor ?? _l.Card;
        using GraphicsPath gp = Ui.Rounded(r, _l.P(9));
        // Fill follows the same order: AccentSoft when selected, Field on hover, otherwise the
        // background.
        using var fill = new SolidBrush(On ? _l.AccentSoft : _hover ? _l.Field : Parent?.BackColor ?? _l.Card);
        g.FillPath(fill, gp);
        // Keyboard focus shows as an accent border.
        using var pen = new Pen(Focused && ShowFocusCues ? _l.Accent : border);
        g.DrawPath(pen, gp);

        bool rtl = RightToLeft == RightToLeft.Yes;
        int d = _l.P(18), p = _l.P(10), top = _l.P(7);
        // The radio dot sits at the left padding, or at the same distance from the right edge in
        // RTL.
        int dotX = rtl ? Width - p - d : p;
        using (var ring = new Pen(On ? _l.Accent : _l.Ink2, 2f * _l.S))
            g.DrawEllipse(ring, dotX + 1, top + 2, d - 2, d - 2);
        if (On) using (var dotFill = new SolidBrush(_l.Accent))
            g.FillEllipse(dotFill, dotX + _l.P(5), top + 2 + _l.P(4), d - _l.P(10), d - _l.P(10));

        int textX = rtl ? 0 : dotX + d + _l.P(10);
        // The text column is the width left after the dot, its padding and two gaps.
        int textW = Width - d - p - _l.P(10) - _l.P(10);
        TextFormatFlags tf = TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak
            | (rtl ? TextFormatFlags.RightToLeft | TextFormatFlags.Right : 0);
        // In RTL the text box ends _l.P(10) before the dot, keeping the same gap as the
        // left-to-right layout.
        if (rtl) textX = dotX - _l.P(10) - textW;     // measured against the dot
        // The single-line title width is capped at the column width; the chip is placed just past
        // it, or just before it in RTL.
        int titleW = Math.Min(textW, TextRenderer.MeasureText(_title, _b).Width);
        // The wrapped title height sets where the subtitle starts and centres the chip.
        int titleH = TextRenderer.MeasureText(_title, _b, new Size(textW, 0), TextFormatFlags.WordBreak).Height;
        TextRenderer.DrawText(g, _title, _b, new Rectangle(textX, top, textW, titleH),
            _l.Ink, tf);
        if (_badge != "")
        {
            int cw = TextRenderer.MeasureText(_badge, _t).Width + _l.P(12);
            int ch = _l.P(17);
            // The chip is centred on the title block: a 40 px title with a 17 px chip gives an
            // offset of (40 - 17) / 2 = 11.
            Rectangle chipR = rtl
                ? new Rectangle(textX + textW - titleW - _l.P(6) - cw, top + (titleH - ch) / 2, cw, ch)
                : new Rectangle(textX + titleW + _l.P(6), top + (titleH - ch) / 2, cw, ch);
            using GraphicsPath chipP = Ui.Rounded(chipR, ch / 2 - 1);
            // The good chip uses fixed green tones, one set for light looks and another for dark.
            using var chipBg = new SolidBrush(_good
                ? Color.FromArgb(_l.Light ? 227 : 40, _l.Light ? 244 : 70, _l.Light ? 235 : 52)
                : _l.Card);
            g.FillPath(chipBg, chipP);
            // A plain chip gets an accent outline at alpha 110 over a Card fill.
            if (!_good) using (var cp = new Pen(Color.FromArgb(110, _l.Accent)))
                g.DrawPath(cp, chipP);
            TextRenderer.DrawText(g, _badge, _t, chipR,
                _good ? _l.Ok : _l.AccentInk,
                TextFormatFlags.NoPrefix | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
        // The subtitle fills the remaining height below the title in the same column.
        if (_sub != "")
            TextRenderer.DrawText(g, _sub, _s, new Rectangle(textX, top + titleH, textW, Height - top - titleH),
                _l.Ink2, tf);
    }
}

/// <summary>Image card with a check dot on the picture's edge.</summary>
internal sealed class ShowCard : Control
{
    private readonly Look _l;
    /// <summary>
    /// Chooses the picture: 0 draws a disc with a glyph, 1 a wide pill with a bar, 2 a bubble with
    /// two lines, and any other value a short pill with only a dot.
    /// </summary>
    private readonly int _kind;
    private bool _on;
    private readonly string _title, _sub, _badge;
    private readonly Font _b, _s, _t;

    [System.ComponentModel.DesignerSerializationVisibility(
        System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    public bool On { get => _on; set { if (_on == value) return; _on = value; Invalidate(); } }

    /// <summary>
    /// The badge is derived from the title as in Option; there is no badge parameter.
    /// </summary>
    public ShowCard(Look l, int kind, string title, string sub, bool on, Action click, int width)
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
            | ControlStyles.StandardClick | ControlStyles.Selectable, true);
        _l = l; _kind = kind; _on = on; _sub = sub;
        string rec = "  " + L.T("(recommended)");
        _badge = "";
        if (title.EndsWith(rec)) { title = title[..^rec.Length]; _badge = Option.Badge(); }
        _title = title;
        _b = Ui.Semi(10.1f); _s = Ui.F(9f); _t = Ui.Semi(8.25f);
        // Only the subtitle is measured; the picture and title band take a fixed _l.P(90) above
        // it, plus _l.P(10) below.
        int subH = TextRenderer.MeasureText(sub, _s, new Size(width - l.P(16), 0),
            TextFormatFlags.WordBreak).Height;
        Size = new Size(width, l.P(90) + subH + l.P(10));
        Cursor = Cursors.Hand;
        // Same radio-button semantics as Option.
        TabStop = true;
        AccessibleRole = AccessibleRole.RadioButton;
        // Unlike Option, the accessible name is the title alone, without the badge.
        AccessibleName = title;
        AccessibleDescription = sub;
        // Same deferred, unselected-only action as Option, checked against _on.
        Click += (_, _) => { if (!_on) BeginInvoke(click); }; // after the button has left its own pump
    }

    protected override void Dispose(bool disposing)
    { if (disposing) { _b.Dispose(); _s.Dispose(); _t.Dispose(); } base.Dispose(disposing); }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Space)
        { OnClick(EventArgs.Empty); e.Handled = true; }
        base.OnKeyDown(e);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.Clear(Parent?.BackColor ?? _l.Card);
        var card = new Rectangle(1, 1, Width - 3, Height - 3);
        // When selected, a 3 px AccentSoft halo is drawn one pixel outside the card outline.
        if (_on) using (GraphicsPath gp = Ui.Rounded(Rectangle.Inflate(card, 1, 1), _l.P(11)))
            using (var halo = new Pen(_l.AccentSoft, 3f)) g.DrawPath(halo, gp);
        // The border is accent when the card is selected or shows keyboard focus, otherwise Line.
        using (GraphicsPath gp = Ui.Rounded(card, _l.P(10)))
        using (var border = new Pen(_on || Focused && ShowFocusCues ? _l.Accent : _l.Line))
            g.DrawPath(border, gp);

        // The picture strip is inset _l.P(8) and is _l.P(46) tall, and every kind draws inside it.
        var art = new Rectangle(_l.P(8), _l.P(8), Width - _l.P(16), _l.P(46));
        using (GraphicsPath ap = Ui.Rounded(art, _l.P(7)))
        using (var grad = new LinearGradientBrush(art, Color.FromArgb(159, 178, 218),
            Color.FromArgb(203, 214, 234), 80f))
        {
            g.FillPath(grad, ap);
            // The clip is narrowed to the rounded strip so the ground band takes its rounded
            // bottom corners, then the previous clip is put back.
            Region clip = g.Clip;
            g.SetClip(ap);
            // A near-opaque pale band _l.P(12) high along the strip's bottom.
            using (var grnd = new SolidBrush(Color.FromArgb(230, 240, 243, 249)))
                g.FillRectangle(grnd, art.X, art.Bottom - _l.P(12), art.Width, _l.P(12));
            g.Clip = clip;
            // Setting Clip copies the region, so the one taken from g is let go here.
            clip.Dispose();
        }
        int cx = art.X + art.Width / 2;
        if (_kind == 2)                            // voice line bubble
        {
            // The bubble is placed from the strip's left edge, not centred on cx like the other
            // kinds.
            var rect = new Rectangle(art.X + _l.P(14), art.Y + _l.P(6), _l.P(92), _l.P(26));
            using (GraphicsPath bp = Ui.Rounded(rect, _l.P(4)))
                using (var white = new SolidBrush(Color.White)) g.FillPath(white, bp);
            using var ink = new SolidBrush(Color.FromArgb(154, 163, 181));
            g.FillRectangle(ink, rect.Right - _l.P(64), rect.Y + _l.P(9), _l.P(56), _l.P(2));
            g.FillRectangle(ink, rect.Right - _l.P(64), rect.Y + _l.P(16), _l.P(56), _l.P(2));
        }
        else if (_kind == 0) // keyboard: lift the dot out of the grey so it reads
        {
            int dsz = _l.P(24), is_ = _l.P(17);
            var bg = new Rectangle(cx - dsz / 2, art.Bottom - _l.P(9) - dsz, dsz, dsz);
            // Three translucent ellipses, each 2k wider and shifted down _l.P(1), overlap most
            // near the disc, so the shadow darkens toward it.
            for (int k = 3; k >= 1; k--)
                using (var shadow = new SolidBrush(Color.FromArgb(18, 0, 0, 0)))
                    g.FillEllipse(shadow, bg.X - k, bg.Y - k + _l.P(1), bg.Width + 2 * k, bg.Height + 2 * k);
            using (var face = new SolidBrush(Color.White)) g.FillEllipse(face, bg);
            // Accent disc under the keyboard glyph.
            using (var ic = new SolidBrush(_l.Accent))
                g.FillEllipse(ic, cx - is_ / 2, bg.Y + (dsz - is_) / 2, is_, is_);
            // Without Glyphs the accent disc is drawn with no symbol on it.
            if (Glyphs.Have) using (Font f = Glyphs.F(9f * _l.S))
                TextRenderer.DrawText(g, "\uE720", f,
                    new Rectangle(cx - is_ / 2, bg.Y + (dsz - is_) / 2, is_, is_),
                    Color.White,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
        }
        else
        {
            // Kind 1 gets a wide pill (_l.P(96)); any other kind gets a short one (_l.P(30)).
            int pw = _l.P(_kind == 1 ? 96 : 30), ph = _l.P(12);
            var pill = new Rectangle(cx - pw / 2, art.Bottom - _l.P(15) - ph, pw, ph);
            using (GraphicsPath pp = Ui.Rounded(pill, ph / 2 - 1))
                using (var white = new SolidBrush(Color.White)) g.FillPath(white, pp);
            using (var dot = new SolidBrush(_l.Accent))
                g.FillEllipse(dot, pill.X + _l.P(2), pill.Y + _l.P(2), _l.P(8), _l.P(8));
            if (_kind == 1) using (var bar = new SolidBrush(Color.FromArgb(154, 163, 181)))
                g.FillRectangle(bar, pill.X + _l.P(14), pill.Y + _l.P(5), pill.Width - _l.P(22), _l.P(2));
        }

        bool rtl = RightToLeft == RightToLeft.Yes;
        int top = art.Bottom + _l.P(8), d = _l.P(16);
        int dotX = rtl ? Width - _l.P(8) - d : _l.P(8); // mirrored for Hebrew/Yiddish
        using (var ring = new Pen(_on ? _l.Accent : _l.Ink2, 2f * _l.S))
            g.DrawEllipse(ring, dotX + 1, top + 3, d - 2, d - 2);
        if (_on) using (var fill = new SolidBrush(_l.Accent))
            g.FillEllipse(fill, dotX + _l.P(4), top + 3 + _l.P(3), d - _l.P(8), d - _l.P(8));
        TextFormatFlags tf = TextFormatFlags.NoPrefix
            | (rtl ? TextFormatFlags.RightToLeft | TextFormatFlags.Right : 0);
        // The title is measured unwrapped and uncapped, and the badge is placed right after its
        // end, or before it in RTL.
        int titleW = TextRenderer.MeasureText(_title, _b).Width;
        int titleX = rtl ? dotX - _l.P(8) - titleW : dotX + d + _l.P(8);
        // The title sits in a band _l.P(22) tall and is vertically centred; the badge is centred
        // in the same band.
        TextRenderer.DrawText(g, _title, _b,
            new Rectangle(titleX, top, titleW + 2, _l.P(22)), _l.Ink,
            tf | TextFormatFlags.VerticalCenter);
        if (_badge != "")
        {
            int bw = TextRenderer.MeasureText(_badge, _t).Width + _l.P(12);
            int bh = _l.P(17);
            var badge = rtl
                ? new Rectangle(titleX - _l.P(6) - bw, top + (_l.P(22) - bh) / 2, bw, bh)
                : new Rectangle(titleX + titleW + _l.P(6), top + (_l.P(22) - bh) / 2, bw, bh);
            using GraphicsPath bp = Ui.Rounded(badge, bh / 2 - 1);
            using var badgeFill = new SolidBrush(_l.Card);
            g.FillPath(badgeFill, bp);
            using var badgePen = new Pen(Color.FromArgb(110, _l.Accent));
            g.DrawPath(badgePen, bp);
            TextRenderer.DrawText(g, _badge, _t, badge, _l.AccentInk,
                TextFormatFlags.NoPrefix | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
        // The subtitle spans the card's full inner width under the title band, not the title's
        // indented column.
        TextRenderer.DrawText(g, _sub, _s,
            new Rectangle(_l.P(8), top + _l.P(26), Width - _l.P(16), Height - top - _l.P(26)),
            _l.Ink2, tf | TextFormatFlags.WordBreak);
    }
}

/// <summary>Small labelled cap for the tray, with the app's mark.</summary>
internal sealed class TrayCap : Control
{
    private readonly Look _l;
    public TrayCap(Look l, string text)
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        // The font comes from Ui and is owned by this control.
        _l = l; Text = text; Font = Ui.Semi(9f);
        AccessibleName = text; // describes what it does, not glyphs
        // Width is _l.P(38) for the mark and gaps plus the text width; height is fixed.
        Size = new Size(l.P(38) + TextRenderer.MeasureText(text, Font).Width, l.P(31));
    }

    // A control does not dispose the font it was given.
    protected override void Dispose(bool disposing)
    { if (disposing) Font.Dispose(); base.Dispose(disposing); }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.Clear(Parent?.BackColor ?? _l.Card);
        // The card is drawn _l.P(3) shorter than the control, and the Line-coloured copy drawn
        // first, _l.P(3) lower, shows beneath it as a raised edge.
        int h = Height - _l.P(3);
        using (GraphicsPath sp = Ui.Rounded(new Rectangle(0, _l.P(3), Width - 1, h - 1), _l.P(6)))
        using (var s = new SolidBrush(_l.Line)) g.FillPath(s, sp);
        using (GraphicsPath bp = Ui.Rounded(new Rectangle(0, 0, Width - 1, h), _l.P(6)))
        using (var bg = new SolidBrush(_l.Card))
        using (var border = new Pen(_l.Line))
        { g.FillPath(bg, bp); g.DrawPath(border, bp); }

        int glyph = _l.P(18), gy = (h - glyph) / 2;
        using (var dot = new SolidBrush(_l.Accent))
            g.FillEllipse(dot, _l.P(5), gy, glyph, glyph);
        // The white mark is drawn centred on the accent disc.
        Ui.Yud(g, new RectangleF(_l.P(5), gy, glyph, glyph), 8.5f * _l.S, Color.White);

        bool rtl = RightToLeft == RightToLeft.Yes;
        // Text starts after the disc on both sides; RTL changes only the reading order, not the
        // layout.
        TextRenderer.DrawText(g, Text, Font,
            new Rectangle(_l.P(5) + glyph + _l.P(6), 0, Width, h), _l.Ink,
            TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter
            | (rtl ? TextFormatFlags.RightToLeft : 0));
    }
}

/// <summary>Topbar state readout — a dot and word, no button.</summary>
internal sealed class StatePill : Control
{
    private readonly Look _l;
    /// <summary>
    /// Chooses accent colours when true, and the Ok colour on a green tint when false.
    /// </summary>
    private bool _busy;
    public StatePill(Look l)
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        _l = l; Font = Ui.Semi(9.4f);
    }

    public void Set(string text, bool busy)
    {
        // Repeated calls with the same text and state skip remeasuring, resizing and repainting.
        if (Text == text && _busy == busy) return;
        Text = text; _busy = busy;
        AccessibleName = text; // the indicator only ever had a visual form
        // Width follows the text plus _l.P(36) for the dot and padding, so the pill resizes
        // whenever the text changes.
        Size = new Size(TextRenderer.MeasureText(text, Font).Width + _l.P(36), _l.P(27));
        Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.Clear(Parent?.BackColor ?? _l.Bg);
        Color fg = _busy ? _l.AccentInk : _l.Ok;
        // The idle background is a fixed green tint, lighter for light looks and darker for dark.
        Color bg = _busy ? _l.AccentSoft
            : _l.Light ? Color.FromArgb(227, 244, 235) : Color.FromArgb(28, 51, 40);
        // A radius of Height / 2 - 1 gives fully rounded ends.
        using (GraphicsPath gp = Ui.Rounded(new Rectangle(0, 0, Width - 1, Height - 1), Height / 2 - 1))
        using (var fill = new SolidBrush(bg)) g.FillPath(fill, gp);

        bool rtl = RightToLeft == RightToLeft.Yes;
        int dot = _l.P(7), dotX = rtl ? Width - _l.P(11) - dot : _l.P(11);
        using (var dotBrush = new SolidBrush(fg))
            g.FillEllipse(dotBrush, dotX, (Height - dot) / 2, dot, dot);
        // In RTL the text box starts at _l.P(11) and is right-aligned so it ends before the dot on
        // the right.
        var textRect = rtl
            ? new Rectangle(_l.P(11), 0, Width - _l.P(36), Height)
            : new Rectangle(dotX + dot + _l.P(7), 0, Width, Height);
        TextRenderer.DrawText(g, Text, Font, textRect, fg,
            TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter
            | (rtl ? TextFormatFlags.RightToLeft | TextFormatFlags.Right : 0));
    }
}

/// <summary>What a page offers the update feature: read-only state from
/// whoever owns it, and calls that report back to them.</summary>
internal interface IUpdateHost
{
    /// <summary>Dictating right now.</summary>
    bool Working { get; }
    /// <summary>The microphone is open.</summary>
    bool MicOpen { get; }
    /// <summary>The window is visible on screen.</summary>
    bool WindowShown { get; }
    /// <summary>The language on screen, not the one saved.</summary>
    string Lang { get; }
    /// <summary>An update is ready to restart into.</summary>
    void Ready(string version, string size, string note, bool canRestart);
    /// <summary>A download is on its way.</summary>
    void Moving(string version);
    /// <summary>Something is wrong; <paramref name="canTry"/> says whether
    /// it can be tried again.</summary>
    void Needed(bool canTry);
    /// <summary>Lets go of what a restart has to replace.</summary>
    void ReleaseForRestart();
    /// <summary>An obstacle or failure to show.</summary>
    void Report(string what);
    /// <summary>The feature changed state and something open may refresh.</summary>
    void Changed();
}
