using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;

namespace YiddishDesktop;

/// <summary>
/// The microphone level, drawn in the window's own colours as a rounded track with an
/// accent fill. One value, 0…1.
/// </summary>
internal sealed class LevelBar : Control
{
    private readonly Look _l;
    private float _v;

    public LevelBar(Look l, int width)
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                 ControlStyles.UserPaint, true);
        _l = l;
        Size = new Size(width, l.P(10));
        Margin = new Padding(0, l.P(8), 0, l.P(4));
        // Announced as a progress bar, the role screen readers already know for a range.
        AccessibleRole = AccessibleRole.ProgressBar;
    }

    /// <summary>Clamped to 0…1, and repainted only when the value moves by more than half a
    /// percent.</summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public float Value
    {
        get => _v;
        // Changes of half a percent or less are dropped, so a fast meter feed does not repaint on
        // every sample.
        set { var c = Math.Clamp(value, 0f, 1f); if (Math.Abs(c - _v) > .005f) { _v = c; Invalidate(); } }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.Clear(Parent?.BackColor ?? _l.Card);
        g.SmoothingMode = SmoothingMode.AntiAlias;
        using (var track = Ui.Rounded(new Rectangle(0, 0, Width - 1, Height - 1), Height / 2 - 1))
        using (var b = new SolidBrush(_l.Line))
            g.FillPath(b, track);
        // The fill's width is the value's share of the track, for example 0.4 on a 200-pixel bar
        // gives 80.
        var w = (int)(Width * _v);
        // A rounded fill narrower than its own height cannot keep its rounded ends.
        if (w < Height) return; // below the pill's own width there is nothing to draw
        var right = RightToLeft == RightToLeft.Yes;
        // In a right-to-left window the fill grows from the right edge.
        using (var fill = Ui.Rounded(right ? new Rectangle(Width - 1 - w, 0, w, Height - 1)
                                          : new Rectangle(0, 0, w, Height - 1), Height / 2 - 1))
        using (var b = new SolidBrush(_l.Accent))
            g.FillPath(b, fill);
    }
}
