/*
 * Draws a rounded chip that shows either a glyph and text or, when the shortcut names keys, those
 * keys as small caps joined by plus signs. It runs an action on a click or on Enter or Space. The
 * constructor splits the shortcut once into _keys. Inner measures the content with the same cap
 * widths and separators that OnPaint draws, so the chip's width fits what is painted. Hover
 * changes the fill, and focus with visible cues changes the border to the accent colour.
 */
using System.Drawing.Drawing2D;

namespace YiddishDesktop;

/// <summary>A chip showing one way to do something: a glyph and text, or a keyboard shortcut as key caps.</summary>
internal sealed class WayChip : Control
{
    private readonly Look _l;
    private readonly char _glyph;
    private readonly string[] _keys;
    private bool _hover;
    private Font? _kf;

    public WayChip(Look l, char glyph, string text, string shortcut, Action click)
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint
               | ControlStyles.OptimizedDoubleBuffer | ControlStyles.Selectable
               | ControlStyles.StandardClick, true);
        _l = l; _glyph = glyph; Text = text;
        // "Ctrl + Shift+K" becomes ["Ctrl", "Shift", "K"]; empty pieces are dropped, so an empty
        // shortcut gives no keys and the chip shows glyph and text instead.
        _keys = shortcut.Split('+').Select(k => k.Trim()).Where(k => k != "").ToArray();
        Font = Ui.F(9.75f);
        Cursor = Cursors.Hand;
        TabStop = true;
        // Buttons and links announce themselves; a bare custom control does not.
        AccessibleRole = AccessibleRole.Link;
        // A screen reader hears the shortcut when one is given, otherwise the visible text.
        AccessibleName = shortcut != "" ? shortcut : text;
        Size = new Size(Inner() + l.P(18), l.P(34));
        Margin = new Padding(0, l.P(4), l.P(8), l.P(4));
        Click += (_, _) => BeginInvoke(click);
    }

    /// <summary>
    /// Created on first use and then reused; Dispose frees it only if it was ever made.
    /// </summary>
    private Font KeyFont => _kf ??= Ui.Semi(8.6f);

    /// <summary>
    /// A cap is its label plus 8 units of padding, but never narrower than 22, so a single letter
    /// still gets a cap as wide as it is tall.
    /// </summary>
    private int Cap(string k) => Math.Max(TextRenderer.MeasureText(k, KeyFont).Width + _l.P(8), _l.P(22));

    /// <summary>
    /// Text layout takes 24 units for the glyph and its gap plus the text width; key layout sums
    /// the caps plus a 16-unit plus sign between each pair, e.g. caps of 30 and 22 give 30+22+16 =
    /// 68, to which the constructor adds 18 units of chip padding.
    /// </summary>
    private int Inner() => _keys.Length == 0 ? _l.P(24) + TextRenderer.MeasureText(Text, Font).Width
                                             : _keys.Sum(Cap) + (_keys.Length - 1) * _l.P(16);

    protected override void Dispose(bool disposing)
    {
        // The chip's own font too: a control does not dispose the font it was given.
        if (disposing) { _kf?.Dispose(); Font.Dispose(); }
        base.Dispose(disposing);
    }

    protected override void OnMouseEnter(EventArgs e) { _hover = true; Invalidate(); base.OnMouseEnter(e); }
    protected override void OnMouseLeave(EventArgs e) { _hover = false; Invalidate(); base.OnMouseLeave(e); }

    // Keyboard-reachable: TabStop alone does not activate.
    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.KeyCode is Keys.Enter or Keys.Space) { OnClick(EventArgs.Empty); e.Handled = true; }
        base.OnKeyDown(e);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.Clear(Parent?.BackColor ?? _l.Bg);

        using (var path = Ui.Rounded(new Rectangle(0, 0, Width - 1, Height - 1), _l.P(10)))
        {
            using (var body = new SolidBrush(_hover ? _l.AccentSoft : _l.Card))
            using (var line = new Pen(Focused && ShowFocusCues ? _l.Accent : _l.Line))
            { g.FillPath(body, path); g.DrawPath(line, path); }
        }

        // Content mirrors in an RTL host.
        bool rtl = RightToLeft == RightToLeft.Yes;
        if (_keys.Length > 0)
        {
            int x = _l.P(9), kh = _l.P(22), ky = (Height - kh) / 2;
            for (int i = 0; i < _keys.Length; i++)
            {
                var kr = new Rectangle(x, ky, Cap(_keys[i]), kh);
                using (var p = Ui.Rounded(kr, _l.P(5)))
                {
                    using (var b = new SolidBrush(_l.Field)) g.FillPath(b, p);
                    using (var l = new Pen(_l.Line)) g.DrawPath(l, p);
                }
                TextRenderer.DrawText(g, _keys[i], KeyFont, kr, _l.Ink,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
                x += kr.Width;
                if (i < _keys.Length - 1)
                {
                    TextRenderer.DrawText(g, "+", Font, new Rectangle(x, 0, _l.P(16), Height), _l.Ink2,
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                    x += _l.P(16);
                }
            }
        }
        else
        {
            int gx = rtl ? Width - _l.P(9) - _l.P(15) : _l.P(9);
            Glyphs.Draw(g, _glyph, 15 * _l.S, new Rectangle(gx, 0, _l.P(15), Height), _l.AccentInk);
            var tr = rtl ? new Rectangle(0, 0, gx - _l.P(9), Height) : new Rectangle(gx + _l.P(24), 0, Width - gx - _l.P(24), Height);
            TextRenderer.DrawText(g, Text, Font, tr, _l.Ink,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix
                | (rtl ? TextFormatFlags.RightToLeft | TextFormatFlags.Right : 0));
        }
    }
}
