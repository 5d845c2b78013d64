/*
 * Paints the window's mark itself: a filled accent circle with a white yud centred in it, and the
 * control's text beside it in ink. When RightToLeft is set, the layout mirrors, with the circle at
 * the right edge and the text to its left.
 */
using System.Drawing;
using System.Windows.Forms;

namespace YiddishDesktop;

/// <summary>
/// The window's mark: a yud in an accent-coloured circle, with the product name beside it.
/// </summary>
internal sealed class Brand : Control
{
    private readonly Look _l;

    public Brand(Look l, int width)
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                 ControlStyles.UserPaint, true);
        _l = l;
        Size = new Size(width, l.P(44));
        Margin = new Padding(0, l.P(4), 0, l.P(18));
        Font = Ui.F(12, FontStyle.Bold);
        Text = "Yiddish Desktop";
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        // Clearing to the parent's background lets the area around the circle blend in, falling
        // back to the side colour when there is no parent.
        g.Clear(Parent?.BackColor ?? _l.Side);
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        var right = RightToLeft == RightToLeft.Yes;
        var d = _l.P(32);
        var y = (Height - d) / 2;
        // In right-to-left mode, the circle's left edge sits 38 scaled units in from the right: 32
        // for its diameter plus 6 of inset.
        var x = right ? Width - d - _l.P(6) : _l.P(6);
        using (var b = new SolidBrush(_l.Accent))
            g.FillEllipse(b, x, y, d, d);
        using (var f = Ui.F(13, FontStyle.Bold))
            TextRenderer.DrawText(g, "י", f, new Rectangle(x, y, d, d), Color.White,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        // Either way, the text rectangle keeps a 10-unit gap from the circle and takes the rest of
        // the width.
        var tr = right ? new Rectangle(0, 0, x - _l.P(10), Height)
                       : new Rectangle(x + d + _l.P(10), 0, Width - x - d - _l.P(10), Height);
        TextRenderer.DrawText(g, Text, Font, tr, _l.Ink,
            (right ? TextFormatFlags.RightToLeft | TextFormatFlags.Right : 0) | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
    }
}
