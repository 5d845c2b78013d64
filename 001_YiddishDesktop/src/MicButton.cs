using System.Drawing.Drawing2D;

namespace YiddishDesktop;

/// <summary>The round recording button. Accent normally; red when busy; soft halo.</summary>
internal sealed class MicButton : Control
{
    private readonly Look _l;
    private float _level;
    private bool _busy;
    private bool _hover;
    private readonly int _d, _r1, _r2;

    /// <summary>Above the taskbar the idle button wears the style picked in Settings, at these
    /// sizes; null paints the accent.</summary>
    public string? Style;
    public Core.MicButton.Dims Dims;

    public MicButton(Look l, Action click, bool small = false)
    {
        // Unscaled sizes: disc diameter, soft ring width and idle halo width; each is scaled
        // through P only when used.
        _d = small ? 54 : 68;
        _r1 = small ? 6 : 8;
        _r2 = small ? 12 : 16;
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint
               | ControlStyles.OptimizedDoubleBuffer | ControlStyles.SupportsTransparentBackColor
               | ControlStyles.StandardClick, true);
        _l = l;
        // The square fits disc, ring and idle halo on both sides: 68 + 2 × (8 + 16) = 116 units,
        // or 90 for the small button.
        Size = new Size(l.P(_d + 2 * (_r1 + _r2)),
                        l.P(_d + 2 * (_r1 + _r2)));
        Cursor = Cursors.Hand;
        AccessibleRole = AccessibleRole.PushButton;
        // BeginInvoke runs the action after the click event has finished unwinding. Only the left
        // button clicks it: the right one is for the menu.
        Click += (_, e) => { if (e is not MouseEventArgs { Button: not MouseButtons.Left }) BeginInvoke(click); };
    }

    public void Set(bool busy, float level, string name)
    {
        level = Math.Clamp(level, 0f, 1f);
        // Level changes under 0.03 with the same busy state skip the repaint, so a stream of
        // nearly equal levels does not redraw every sample.
        if (busy == _busy && Math.Abs(level - _level) < .03f) return;
        _busy = busy; _level = level; AccessibleName = name;
        Invalidate();
    }

    protected override void OnMouseEnter(EventArgs e) { _hover = true; Invalidate(); base.OnMouseEnter(e); }
    protected override void OnMouseLeave(EventArgs e) { _hover = false; Invalidate(); base.OnMouseLeave(e); }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        // Idle in a style, it sits on the desktop as the style's tile in Settings pictures it.
        if (Style != null && !_busy)
        {
            g.Clear(ButtonPick.Desktop(_l));
            ButtonPick.DrawButton(g, Style, Dims, 1f, new Rectangle(0, 0, Height - 1, Height - 1), _hover);
            return;
        }
        // Corners outside the circles are filled with the card colour.
        g.Clear(_l.Card);

        int cx = Width / 2, d = _l.P(_d), r1 = _l.P(_r1);
        // Idle halo is _r2; busy halo is 5/8 of _r2 plus up to half of _r2 by level. With _r2 = 16
        // and level 0.5 that is 10 + 4 = 14 units.
        int grow = _l.P(_busy ? _r2 * 5 / 8 + (int)(_r2 / 2 * _level) : _r2);

        using (var halo = new SolidBrush(Color.FromArgb(_l.Light ? 115 : 120, _l.AccentSoft)))
            g.FillEllipse(halo, cx - d / 2 - r1 - grow, cx - d / 2 - r1 - grow, d + 2 * (r1 + grow), d + 2 * (r1 + grow));
        using (var soft = new SolidBrush(_l.AccentSoft))
            g.FillEllipse(soft, cx - d / 2 - r1, cx - d / 2 - r1, d + 2 * r1, d + 2 * r1);

        Color fill = _busy ? Color.FromArgb(220, 64, 52)
                   : _hover ? ControlPaint.Light(_l.Accent, .12f) : _l.Accent;
        using (var b = new SolidBrush(fill))
            g.FillEllipse(b, cx - d / 2, cx - d / 2, d, d);

        // Busy shows a white 20-unit stop square in place of the mic glyph.
        if (_busy)
        {
            using (var w = new SolidBrush(Color.White))
                g.FillRectangle(w, cx - _l.P(10), cx - _l.P(10), _l.P(20), _l.P(20));
        }
        else
        {
            // _d identifies the small variant, which gets a 24 glyph against 28.
            Glyphs.Draw(g, (char)0xE720, (_d == 54 ? 24 : 28) * _l.S,
                        new Rectangle(cx - d / 2, cx - d / 2, d, d), Color.White);
        }
    }
}
