using System.Drawing;
using System.Windows.Forms;

namespace YiddishDesktop;

/// <summary>
/// A borderless multi-line text box inside a drawn rounded frame in the window's own
/// colours, with an optional icon in a lane beside the text.
/// </summary>
internal sealed class Framed : Panel
{
    private readonly Look _l;

    public Framed(Look l, int width, int lines, bool rtl, char glyph = '\0')
    {
        _l = l;
        DoubleBuffered = true; // the frame repaints on focus
        BackColor = l.Field;
        // This inner padding keeps the text box clear of the drawn frame and its rounded corners.
        Padding = l.P(12, 10, 12, 10);
        Margin = new Padding(0, l.P(8), 0, l.P(4));
        Box = new TextBox
        {
            Multiline = true, BorderStyle = BorderStyle.None, Dock = DockStyle.Fill,
            BackColor = l.Field, ForeColor = l.Ink, Font = Ui.F(13, FontStyle.Regular),
            AcceptsReturn = true, ScrollBars = ScrollBars.Vertical,
            RightToLeft = rtl ? RightToLeft.Yes : RightToLeft.No,
        };
        // The height is the line height of a Hebrew letter times the line count, plus the padding
        // and a small allowance.
        Size = new Size(width, TextRenderer.MeasureText("א", Box.Font).Height * lines + Padding.Vertical + l.P(4));
        Controls.Add(Box);
        Box.GotFocus += (_, _) => Invalidate();   // the frame takes the accent while focused
        Box.LostFocus += (_, _) => Invalidate();
        // No icon font means no glyph and no lane for it.
        _glyph = Glyphs.Have ? glyph : '\0';      // no font, no glyph and no lane for it
        _glyphRtl = rtl;
        // The 24-pixel lane is taken on the side where the text starts: the right in a
        // right-to-left box, the left otherwise.
        if (_glyph != 0)
            Padding = rtl ? new Padding(Padding.Left, Padding.Top, Padding.Right + l.P(24), Padding.Bottom)
                          : new Padding(Padding.Left + l.P(24), Padding.Top, Padding.Right, Padding.Bottom);
    }

    public readonly TextBox Box;

    /// <summary>Where a marker goes: the lane the padding left behind, not the text's.</summary>
    internal Rectangle GlyphRect => _glyph != 0
        ? new Rectangle(_glyphRtl ? Width - _l.P(12) - _l.P(20) : _l.P(12), 0, _l.P(20), Height)
        : Rectangle.Empty;

    private readonly char _glyph;
    private readonly bool _glyphRtl;

    protected override void OnPaintBackground(PaintEventArgs e)
    {
        var g = e.Graphics;
        // The area outside the rounded frame takes the parent's colour so the corners don't show
        // the field colour.
        g.Clear(Parent?.BackColor ?? _l.Card);
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        using (var p = Ui.Rounded(new Rectangle(0, 0, Width - 1, Height - 1), _l.P(10)))
        {
            using (var b = new SolidBrush(_l.Field))
                g.FillPath(b, p);
            // While the box has focus the frame is thicker and uses the accent colour.
            using (var pen = new Pen(Box.Focused ? _l.Accent : _l.Line, Box.Focused ? 1.6f : 1f))
                g.DrawPath(pen, p);
            if (_glyph != 0)
                Glyphs.Draw(g, _glyph, 15f * _l.S, GlyphRect, _l.Ink2);
        }
    }
}
