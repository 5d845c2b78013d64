using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace YiddishDesktop;

/// <summary>
/// A rail destination: the page's icon above its words, with an accent pill behind them when
/// selected and a softer one on hover; the selected item's words are bold.
/// </summary>
internal sealed class RailItem : Control
{
    private readonly Look _l;
    private readonly char _glyph;
    private bool _hover;
    private bool _selected;

    public const int Pad = 2;
    public const int PillW = 60;

    /// <summary>Whether this destination is the page on screen.</summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool Selected
    {
        get => _selected;
        set { _selected = value; Invalidate(); }
    }

    /// <summary>The point size at which this destination's words fit the rail's text width,
    /// and the height they need there, searched.</summary>
    public static (float size, int height) Fit(Look l, string text, int railW)
    {
        // The available text width is the rail's width minus two pixels on each side, the same
        // width TextRect gives.
        return Core.RailLabel.Fit(text, railW - 2 * l.P(2), (w, s) =>
        { using var f = Ui.F(s, FontStyle.Bold); return TextRenderer.MeasureText(w, f, Size.Empty, Flags).Width; });
    }

    public RailItem(Look l, string text, char glyph, Action click, int railW)
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                 ControlStyles.UserPaint | ControlStyles.Selectable | ControlStyles.StandardClick, true);
        _l = l;
        _glyph = glyph;
        Text = text;
        Cursor = Cursors.Hand;
        TabStop = true;
        Font = Ui.F(Fit(l, text, railW).size);
        AccessibleRole = AccessibleRole.PageTab;
        AccessibleName = text;
        // Deep enough for the icon above and the words in bold, however many lines they take.
        using var wide = new Font(Font, FontStyle.Bold);
        var tw = TextRenderer.MeasureText(text, wide, new Size(railW - 2 * l.P(2), 0), Flags);
        // The 39 pixels above the words hold the icon band; TextRect starts at 32, inside that
        // band.
        Size = new Size(railW, l.P(39) + tw.Height);
        Margin = new Padding(0, 0, 0, l.P(2));
        // BeginInvoke lets the click handler finish before the pane is replaced.
        Click += (_, _) => BeginInvoke(click);   // deferred: the click swaps out the pane this item sits beside
    }

    internal Rectangle TextRect => new(_l.P(2), _l.P(32), Width - 2 * _l.P(2), Height - _l.P(32));

    private Rectangle PillRect()
    {
        // The pill follows the width of the words, never narrower than its minimum and
        // never wider than the item.
        using var wide = new Font(Font, FontStyle.Bold);
        // Sized by the bold measure, so the pill is just as wide whether the item is selected or
        // not.
        var w = Math.Min(Width - 1,
            Math.Max(_l.P(PillW), TextRenderer.MeasureText(Text, wide, new Size(TextRect.Width, 0), Flags).Width + _l.P(6)));
        return new((Width - w) / 2, 0, w, Height - 1);
    }

    protected override void OnMouseEnter(EventArgs e) { _hover = true; Invalidate(); base.OnMouseEnter(e); }
    protected override void OnMouseLeave(EventArgs e) { _hover = false; Invalidate(); base.OnMouseLeave(e); }
    protected override void OnGotFocus(EventArgs e) { Invalidate(); base.OnGotFocus(e); }
    protected override void OnLostFocus(EventArgs e) { Invalidate(); base.OnLostFocus(e); }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        // Enter and Space act like a click, since a plain Control gets no button keyboard
        // behaviour.
        if (e.KeyCode is Keys.Enter or Keys.Space)
        {
            OnClick(EventArgs.Empty);
            e.Handled = true;
        }
        base.OnKeyDown(e);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        // Cleared to the rail colour, not the parent's, since items always sit on the rail.
        g.Clear(_l.Side);
        var pill = PillRect();
        if (_selected || _hover)
            using (var p = Ui.Rounded(pill, _l.P(9)))
            using (var b = new SolidBrush(_selected ? _l.AccentSoft : _l.Chip))
                g.FillPath(b, p);
        if (Focused && ShowFocusCues)
            using (var p = Ui.Rounded(Rectangle.Inflate(pill, -1, -1), _l.P(8)))
            using (var pen = new Pen(_l.Accent, 1.5f))
                g.DrawPath(pen, p);
        var ink = _selected ? _l.AccentInk : _l.Ink2;
        // 21 units, scaled with the window so the mark keeps its proportion to the words.
        Glyphs.Draw(g, _glyph, 21f * _l.S, new Rectangle(0, _l.P(8), Width, _l.P(21)), ink);
        // The bold font is made only when selected; a null in a using statement is allowed and
        // just skipped.
        using var bold = _selected ? new Font(Font, FontStyle.Bold) : null;
        TextRenderer.DrawText(g, Text, bold ?? Font, TextRect, ink,
            Flags | (RightToLeft == RightToLeft.Yes ? TextFormatFlags.RightToLeft : 0));
    }

    private const TextFormatFlags Flags = TextFormatFlags.HorizontalCenter | TextFormatFlags.Top |
                                          TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix;
}
