using System.Drawing.Drawing2D;

namespace YiddishDesktop;

/// <summary>The "New" badge beside a heading, drawn like Option's badge chip.</summary>
internal sealed class NewTag : Control
{
    private readonly Look _l;

    public NewTag(Look l)
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        _l = l; Text = L.T("New"); Font = Ui.Semi(8.25f);
        AccessibleName = Text;
        Size = new Size(TextRenderer.MeasureText(Text, Font).Width + l.P(12), l.P(17));
        // Lowered a little so it lines up with the heading's text beside it.
        Margin = new Padding(l.P(6), l.P(2), 0, 0);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.Clear(Parent?.BackColor ?? _l.Card);
        var r = new Rectangle(0, 0, Width - 1, Height - 1);
        using (GraphicsPath p = Ui.Rounded(r, Height / 2 - 1))
        using (var fill = new SolidBrush(_l.AccentSoft))
            g.FillPath(fill, p);
        TextRenderer.DrawText(g, Text, Font, r, _l.AccentInk,
            TextFormatFlags.NoPrefix | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
    }
}
