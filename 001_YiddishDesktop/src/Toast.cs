/*
 * Paints a dark rounded banner with a green tick circle and a sentence. When an undo action is
 * given, it also shows an Undo link that runs that action on click. The constructor sizes the
 * control with the same spacing that OnPaint uses to lay out the parts, from the left or mirrored
 * from the right in an RTL host. OnPaint also stores the link's rectangle in _undoR, which the
 * mouse move and click handlers hit-test.
 */
using System.Drawing.Drawing2D;

namespace YiddishDesktop;

/// <summary>A dark confirmation banner: a tick, a sentence and an optional Undo link.</summary>
internal sealed class Toast : Control
{
    private readonly Look _l;
    private readonly Action? _undo;
    private readonly Font _f, _u;
    private Rectangle _undoR;
    private static readonly Color Back = Color.FromArgb(31, 36, 51);
    private static readonly Color Undo = Color.FromArgb(169, 188, 255);
    private static readonly Color Tick = Color.FromArgb(46, 158, 100);

    public Toast(Look l, string text, Action? undo)
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint
               | ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer, true);
        _l = l; _undo = undo; Text = text;
        _f = Ui.F(9.75f);
        _u = Ui.Semi(9.75f);
        // Width is 44 units for the tick and its margins, plus the text, plus either a 12-unit end
        // margin or a 16-unit gap, the Undo label and 12 more; with 100 px text, a 40 px label and
        // _l.P mapping one unit to one pixel, that is 44+100+16+40+12 = 212.
        int w = l.P(44) + TextRenderer.MeasureText(text, _f).Width
              + (undo == null ? l.P(12) : l.P(16) + TextRenderer.MeasureText(L.T("Undo"), _u).Width + l.P(12));
        Size = new Size(w, l.P(42));
        AccessibleRole = AccessibleRole.Alert;
        AccessibleName = text;
    }

    protected override void Dispose(bool disposing)
    {
        // Both fonts are created by this toast's constructor, so they are freed with it.
        if (disposing) { _f.Dispose(); _u.Dispose(); }
        base.Dispose(disposing);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        Cursor = _undoR.Contains(e.Location) ? Cursors.Hand : Cursors.Default;
        base.OnMouseMove(e);
    }

    protected override void OnMouseClick(MouseEventArgs e)
    {
        // _undoR is only set while painting, so before the first paint it is empty and no click
        // can hit it.
        if (_undo != null && _undoR.Contains(e.Location)) BeginInvoke(_undo);
        base.OnMouseClick(e);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.Clear(Parent?.BackColor ?? _l.Bg);
        using (var path = Ui.Rounded(new Rectangle(0, 0, Width - 1, Height - 1), _l.P(10)))
        { using (var b = new SolidBrush(Back)) g.FillPath(b, path); }

        // Content mirrors in an RTL host.
        bool rtl = RightToLeft == RightToLeft.Yes;
        int size = _l.P(22), half = (Height - size) / 2;
        int chkX = rtl ? Width - _l.P(12) - size : _l.P(12);
        using (var b = new SolidBrush(Tick)) g.FillEllipse(b, chkX, half, size, size);
        Glyphs.Draw(g, '\uE73E', 12 * _l.S, new Rectangle(chkX, half, size, size), Color.White);

        int tw = TextRenderer.MeasureText(Text, _f).Width;
        var tr = rtl ? new Rectangle(chkX - _l.P(10) - tw, 0, tw, Height)
                     : new Rectangle(chkX + size + _l.P(10), 0, tw, Height);
        TextRenderer.DrawText(g, Text, _f, tr, Color.White,
            TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix
            | (rtl ? TextFormatFlags.RightToLeft | TextFormatFlags.Right : 0));

        if (_undo == null) return;
        string ut = L.T("Undo");
        int uw = TextRenderer.MeasureText(ut, _u).Width;
        _undoR = rtl ? new Rectangle(tr.Left - _l.P(16) - uw, 0, uw, Height)
                     : new Rectangle(tr.Right + _l.P(16), 0, uw, Height);
        TextRenderer.DrawText(g, ut, _u, _undoR, Undo,
            TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
    }
}
