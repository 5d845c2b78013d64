/*
 * Draws the rail's app mark in a 32-unit square: a rounded accent fill, a white yud, and two
 * nearly concentric white arcs centred on the right-hand side.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace YiddishDesktop;

/// <summary>
/// The app's mark for the rail: a rounded accent square carrying a white yud, with two
/// speech arcs beside it.
/// </summary>
internal sealed class RailMark : Control
{
    private readonly Look _l;

    public RailMark(Look l)
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                 ControlStyles.UserPaint, true);
        _l = l;
        Size = new Size(l.P(32), l.P(32));
        Margin = new Padding(l.P(22), 0, l.P(22), l.P(14));
        AccessibleName = "Yiddish Desktop";
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.Clear(_l.Side);
        using (var p = Ui.Rounded(new Rectangle(0, 0, Width - 1, Height - 1), _l.P(9)))
        using (var b = new SolidBrush(_l.Accent))
            g.FillPath(b, p);
        // Coordinates are written for a 32-pixel square and multiplied by s, so at width 64 the
        // yud's box starts at (17, 25).
        var s = Width / 32f;
        Ui.Yud(g, new RectangleF(8.5f * s, 12.5f * s, 8f * s, 8f * s), 8.5f * s, Color.White);
        using var ring = new Pen(Color.FromArgb(230, 255, 255, 255), 1.8f * s)
            { StartCap = LineCap.Round, EndCap = LineCap.Round };
        // Each arc's sweep is split evenly around zero degrees, so it opens to the right.
        g.DrawArc(ring, 9.1f * s, 10.0f * s, 12.0f * s, 12.0f * s, -47f, 94f);
        g.DrawArc(ring, 5.4f * s, 6.0f * s, 20.0f * s, 20.0f * s, -44f, 88f);
    }
}
