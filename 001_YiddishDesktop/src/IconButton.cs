/*
 * Draws a small square button showing one glyph, and runs a given action on a click or on Enter or
 * Space. Hovering sets _hover and OnPaint reads it together with focus; only then does it fill a
 * rounded soft-accent background behind the glyph, otherwise the glyph shows alone.
 */
using System.Drawing.Drawing2D;

namespace YiddishDesktop;

/// <summary>A focusable, click-activated button with no chrome.</summary>
internal sealed class IconButton : Control
{
    private readonly Look _l;
    private readonly char _glyph;
    private bool _hover;

    public IconButton(Look l, char glyph, string name, Action click)
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint
               | ControlStyles.OptimizedDoubleBuffer | ControlStyles.Selectable
               | ControlStyles.StandardClick, true);
        _l = l; _glyph = glyph;
        Size = new Size(l.P(28), l.P(28));
        Cursor = Cursors.Hand;
        TabStop = true;
        AccessibleRole = AccessibleRole.PushButton;
        AccessibleName = name;
        // BeginInvoke posts the action to the message queue, so it runs after the click handler
        // has returned rather than inside it.
        Click += (_, _) => BeginInvoke(click);
    }

    protected override void OnMouseEnter(EventArgs e) { _hover = true; Invalidate(); base.OnMouseEnter(e); }
    protected override void OnMouseLeave(EventArgs e) { _hover = false; Invalidate(); base.OnMouseLeave(e); }

    // Keyboard-reachable but ghost-looking until hovered or focused.
    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.KeyCode is Keys.Enter or Keys.Space) { OnClick(EventArgs.Empty); e.Handled = true; }
        base.OnKeyDown(e);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.Clear(BackColor);
        // Focus alone shows the highlight only while Windows displays focus cues, so a button
        // focused by a mouse click stays plain.
        if (_hover || (Focused && ShowFocusCues))
        {
            using var path = Ui.Rounded(new Rectangle(0, 0, Width - 1, Height - 1), _l.P(7));
            using var b = new SolidBrush(_l.AccentSoft);
            g.FillPath(b, path);
        }
        Glyphs.Draw(g, _glyph, 15 * _l.S, new Rectangle(0, 0, Width, Height), _l.AccentInk);
    }
}
