/*
 * Owner-drawn pieces for correction cards: a row pairing a heard word with its correction, plus
 * its source, glyph and optional New pill; a title line with an accent glyph; a numbered circle;
 * and a rounded panel with a solid or dashed hairline. Each one clears to its parent's background
 * colour before drawing, so the rounded corners blend in. Those that check RightToLeft mirror
 * their layout. Fonts created in a constructor are freed in that control's Dispose.
 */
using System.ComponentModel;
using System.Drawing.Drawing2D;
using YiddishDesktop.Core;

namespace YiddishDesktop;

/// <summary>One correction row: the heard and the right word, where it came from, and a "New" pill.</summary>
internal sealed class WordRow : Control
{
    private readonly Look _l;
    private readonly string _wrong, _right, _from;
    private readonly bool _new, _last;
    private readonly Font _big, _bold, _small, _tag;
    private bool _hover;

    /// <summary>
    /// Width comes from the caller and height is fixed at 49 units; the four fonts made here belong
    /// to the row.
    /// </summary>
    public WordRow(Look l, string wrong, string right, string from, bool isNew, bool last, int width)
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint
               | ControlStyles.OptimizedDoubleBuffer, true);
        _l = l; _wrong = wrong; _right = right; _from = from; _new = isNew; _last = last;
        _big   = Ui.F(12, FontStyle.Strikeout);
        _bold  = Ui.F(12, FontStyle.Bold);
        _small = Ui.F(9);
        _tag   = Ui.F(8.25f, FontStyle.Bold);

        Size = new Size(width, l.P(49));
        Margin = Padding.Empty;
        // Read aloud as the right word, a dash, the wrong word, then the source.
        AccessibleName = $"{right} — {wrong}. {from}";
        Cursor = Cursors.Hand;
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public char Glyph { get; init; }

    /// <summary>The wrong/right pair only, without the source text.</summary>
    public Rectangle PairArea { get; private set; }

    protected override void Dispose(bool disposing)
    {
        if (disposing) { _big.Dispose(); _bold.Dispose(); _small.Dispose(); _tag.Dispose(); }
        base.Dispose(disposing);
    }

    protected override void OnMouseEnter(EventArgs e) { _hover = true; Invalidate(); base.OnMouseEnter(e); }
    protected override void OnMouseLeave(EventArgs e) { _hover = false; Invalidate(); base.OnMouseLeave(e); }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.Clear(Parent?.BackColor ?? _l.Card);
        bool rtl = RightToLeft == RightToLeft.Yes;

        // A new pair gets a soft-accent fill even without hover; any other row gets the field fill
        // on hover or, unless it is the last row, a bottom hairline.
        if (_new || _hover)
        {
            using var path = Ui.Rounded(new Rectangle(0, 0, Width - 1, Height - 1), _l.P(9));
            using var b = new SolidBrush(_new ? _l.AccentSoft : _l.Field);
            g.FillPath(b, path);
        }
        else if (!_last)
        {
            using var p = new Pen(_l.Line);
            g.DrawLine(p, 0, Height - 1, Width, Height - 1);
        }

        // New rows, which carry a filled background, are inset 12 units instead of 4; flow keeps
        // 40 units clear at the far end.
        int pad = _l.P(_new ? 12 : 4);
        int flow = _l.P(40);

        // ← or → depending on which side is right.
        string arrow = Arrows.Between(_wrong, _right);
        int iw = TextRenderer.MeasureText(_right, _bold).Width;
        int lw = TextRenderer.MeasureText(arrow,  _small).Width;
        int bw = TextRenderer.MeasureText(_wrong, _big).Width;
        // The pair's full width is both words, the arrow and 2 units on each side of the arrow;
        // words of 50 and 60 px with a 12 px arrow give 50+12+60+4 = 126.
        int tw = iw + lw + bw + _l.P(4);

        // The pair starts pad from the left edge, or in RTL ends pad from the right edge.
        int tx = rtl ? Width - pad - tw : pad;

        // The arrow decides which word sits at the left end.
        var (lft, lftF, lftC, lftW) = arrow == "←"
            ? (_right, _bold, _l.Ink, iw) : (_wrong, _big, _l.Ink2, bw);
        // With ← the bold right word sits at the left and the struck-out wrong word at the right;
        // any other arrow puts the wrong word first.
        var (rgt, rgtF, rgtC, rgtW) = arrow == "←"
            ? (_wrong, _big, _l.Ink2, bw) : (_right, _bold, _l.Ink, iw);
        const TextFormatFlags tf = TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix;

        TextRenderer.DrawText(g, lft, lftF, new Rectangle(tx, 0, lftW, Height), lftC, tf);
        TextRenderer.DrawText(g, arrow, _small, new Rectangle(tx + lftW + _l.P(2), 0, lw, Height), _l.Ink2, tf);
        TextRenderer.DrawText(g, rgt, rgtF, new Rectangle(tx + lftW + lw + _l.P(4), 0, rgtW, Height), rgtC, tf);
        PairArea = new Rectangle(tx, 0, tw, Height);

        // Where the pair came from, at the other end, with its glyph beside it.
        string from = _from;
        int fw = TextRenderer.MeasureText(from, _small).Width;
        int gw = _l.P(14), gap = _l.P(6);
        // The inner edge of the source text is pad plus flow from the far side: its right edge in
        // left-to-right, its left edge in RTL.
        int rx = rtl ? pad + flow : Width - pad - flow;
        var tr = rtl ? new Rectangle(rx, 0, fw, Height) : new Rectangle(rx - fw, 0, fw, Height);
        TextRenderer.DrawText(g, from, _small, tr, _l.Ink2,
            tf | (rtl ? TextFormatFlags.RightToLeft : 0));
        // The glyph sits one gap beyond the source text, on the side facing the pair.
        Rectangle gr = rtl ? new Rectangle(tr.Right + gap, 0, gw, Height)
                           : new Rectangle(tr.Left - gap - gw, 0, gw, Height);
        Glyphs.Draw(g, Glyph, 14 * _l.S, gr, _l.Ink2);

        if (_new)
        {
            string nw = L.T("New");
            int pw = TextRenderer.MeasureText(nw, _tag).Width + _l.P(14);
            int ph = _l.P(18);
            // The pill goes one more gap further toward the pair, past the glyph; a radius just
            // under half its height makes the ends round.
            Rectangle pill = rtl ? new Rectangle(gr.Right + gap, (Height - ph) / 2, pw, ph)
                                 : new Rectangle(gr.Left - gap - pw, (Height - ph) / 2, pw, ph);
            using (var path = Ui.Rounded(pill, ph / 2 - 1))
            { using (var b = new SolidBrush(_l.Accent)) g.FillPath(b, path); }
            TextRenderer.DrawText(g, nw, _tag, pill, Color.White,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
        }
    }
}

/// <summary>A card's title line: an accent glyph and the wrapped title. It never takes keyboard focus.</summary>
internal sealed class CardTitle : Control
{
    private readonly Look _l;
    private readonly char _glyph;

    public CardTitle(Look l, string text, char glyph, int width)
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint
               | ControlStyles.OptimizedDoubleBuffer, true);
        _l = l; Text = text; _glyph = glyph;
        Font = Ui.Semi(11.25f);
        AccessibleRole = AccessibleRole.StaticText;
        AccessibleName = text;
        SetStyle(ControlStyles.Selectable, false);
        TabStop = false;
        // Height is the word-wrapped text height in the width minus 27 units, which leaves room
        // for the 18-unit glyph and 9-unit gap, plus 2 units.
        Size = new Size(width, TextRenderer.MeasureText(
            text, Font, new Size(width - l.P(27), 0), TextFormatFlags.WordBreak).Height + l.P(2));
    }

    protected override void Dispose(bool disposing)
    {
        // A control does not dispose the font it was given.
        if (disposing) Font.Dispose();
        base.Dispose(disposing);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.Clear(Parent?.BackColor ?? _l.Card);
        bool rtl = RightToLeft == RightToLeft.Yes;
        int size = _l.P(18), gap = _l.P(9);
        // fh is one line's height, so the glyph is centred on the first line of a wrapped title.
        int fh = TextRenderer.MeasureText("Ag", Font).Height;

        int gx = rtl ? Width - size : 0;
        // With no glyph font or no glyph, the glyph's width and gap drop to zero and the text
        // takes the full width.
        if (Glyphs.Have && _glyph != 0)
            Glyphs.Draw(g, _glyph, 17 * _l.S, new Rectangle(gx, 0, size, fh), _l.Accent);
        else { size = 0; gap = 0; gx = rtl ? Width : 0; }

        var tr = rtl ? new Rectangle(0, 0, gx - gap, Height)
                     : new Rectangle(size + gap, 0, Width - size - gap, Height);
        TextRenderer.DrawText(g, Text, Font, tr, _l.Ink,
            TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix
            | (rtl ? TextFormatFlags.RightToLeft | TextFormatFlags.Right : 0));
    }
}

/// <summary>A number in a soft accent circle.</summary>
internal sealed class NumDot : Control
{
    private readonly Look _l;

    public NumDot(Look l, int n)
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint
               | ControlStyles.OptimizedDoubleBuffer, true);
        _l = l; Text = n.ToString();
        Size = new Size(l.P(26), l.P(26));
        Font = Ui.F(9.75f, FontStyle.Bold);
        AccessibleName = Text;
    }

    protected override void Dispose(bool disposing)
    {
        // A control does not dispose the font it was given.
        if (disposing) Font.Dispose();
        base.Dispose(disposing);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.Clear(Parent?.BackColor ?? _l.Card);
        // The circle fills the whole control, one pixel in from the right and bottom edges.
        using (var b = new SolidBrush(_l.AccentSoft)) g.FillEllipse(b, 0, 0, Width - 1, Height - 1);
        TextRenderer.DrawText(g, Text, Font, new Rectangle(0, 0, Width, Height), _l.AccentInk,
            TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
    }
}

/// <summary>Rounded — and optionally dashed — card with a hairline border.</summary>
internal sealed class SoftPanel : Panel
{
    private readonly Look _l;
    private readonly int _radius;
    private readonly bool _dashed;
    private readonly Color _fill;

    public SoftPanel(Look l, int radius, Color fill, bool dashed = false)
    {
        _l = l; _radius = radius; _fill = fill; _dashed = dashed;
        // BackColor is set to the fill, so children here that clear to their parent's colour match
        // the card.
        BackColor = fill;
        DoubleBuffered = true;
        // A resize repaints the whole panel, so the rounded border is redrawn at the new size.
        SetStyle(ControlStyles.ResizeRedraw, true);
    }

    protected override void OnPaintBackground(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        // Corners outside the rounded path show the parent's colour, or _l.Bg when there is no
        // parent.
        g.Clear(Parent?.BackColor ?? _l.Bg);
        using var path = Ui.Rounded(new Rectangle(0, 0, Width - 1, Height - 1), _l.P(_radius));
        using (var b = new SolidBrush(_fill)) g.FillPath(b, path);
        using var pen = new Pen(_l.Line, 1f);
        // Dash lengths are in pen widths, so with this 1-width pen the dashes are 4 px long with 3
        // px gaps.
        if (_dashed) pen.DashPattern = new float[] { 4f, 3f };
        g.DrawPath(pen, path);
    }
}
