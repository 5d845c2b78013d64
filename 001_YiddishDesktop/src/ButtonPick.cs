using System.Drawing.Drawing2D;

namespace YiddishDesktop;

/// <summary>
/// A picture of the desktop button in one style, on this computer's desktop colour, with the
/// style's word and a check dot underneath. Selected like ShowCard.
/// </summary>
internal sealed class ButtonPick : Control
{
    private readonly Look _l;
    private readonly string _style, _key, _title;
    private readonly Font _b, _k;
    private Core.MicButton.Dims _dims;
    private bool _on;

    [System.ComponentModel.DesignerSerializationVisibility(
        System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    public bool On { get => _on; set { if (_on == value) return; _on = value; Invalidate(); } }

    public ButtonPick(Look l, string size, string style, string keyName, bool on, Action click, int width)
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
            | ControlStyles.StandardClick | ControlStyles.Selectable, true);
        _l = l; _style = style; _key = keyName; _on = on;
        _dims = Core.MicButton.For(size);
        _title = L.T(Core.MicButton.StyleLabel(style));
        _b = Ui.Semi(10.1f); _k = Ui.F(8.25f);
        // The picture is as tall as the largest button, so changing the size never resizes tiles.
        Size = new Size(width, l.P(8 + 92 + 8 + 22 + 8));
        Cursor = Cursors.Hand;
        TabStop = true;
        AccessibleRole = AccessibleRole.RadioButton;
        AccessibleName = _title;
        // As on ShowCard: the selected tile ignores clicks, and the handler runs after this click.
        Click += (_, _) => { if (!_on) BeginInvoke(click); };
    }

    /// <summary>Redraws the button at another size.</summary>
    public void ShowSize(string size) { _dims = Core.MicButton.For(size); Invalidate(); }

    protected override void Dispose(bool disposing)
    { if (disposing) { _b.Dispose(); _k.Dispose(); } base.Dispose(disposing); }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Space)
        { OnClick(EventArgs.Empty); e.Handled = true; }
        base.OnKeyDown(e);
    }

    static Color C(uint argb) => Color.FromArgb(unchecked((int)argb));

    /// <summary>The desktop the styles are checked against, light or dark as this computer is.</summary>
    internal static Color Desktop(Look l) => C(l.Light ? Core.MicButton.LightDesktop : Core.MicButton.DarkDesktop);

    /// <summary>
    /// The button itself in one style, its ring in <paramref name="rr"/> at scale <paramref name="s"/>:
    /// shadow, ring, disc, outline and glyph. The button above the taskbar is drawn by it too, so it
    /// looks as its tile here shows it.
    /// </summary>
    internal static void DrawButton(Graphics g, string style, Core.MicButton.Dims dims, float s, Rectangle rr, bool hover = false)
    {
        var p = Core.MicButton.Colors(style);
        int ring = rr.Width, disc = (int)Math.Round(dims.Disc * s);
        if (p.Shadow)
            for (int k = 3; k >= 1; k--)
                using (var shadow = new SolidBrush(Color.FromArgb(18, 0, 0, 0)))
                    g.FillEllipse(shadow, rr.X - k, rr.Y - k + (int)Math.Round(s), rr.Width + 2 * k, rr.Height + 2 * k);
        var dr = Rectangle.Inflate(rr, -(ring - disc) / 2, -(ring - disc) / 2);
        using (var edge = new Pen(C(p.Edge), p.EdgeWidth * s))
        {
            if (p.HasRing)
            {
                using (var rb = new SolidBrush(C(p.Ring))) g.FillEllipse(rb, rr);
                g.DrawEllipse(edge, rr);
            }
            using (var db = new SolidBrush(C(hover ? p.DiscHover : p.Disc))) g.FillEllipse(db, dr);
            // Minimal has no ring; its thin outline goes round the disc instead.
            if (!p.HasRing) g.DrawEllipse(edge, dr);
        }
        Glyphs.Draw(g, Glyphs.Mic, dims.Glyph * s, dr, C(hover ? p.GlyphHover : p.Glyph));
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.Clear(Parent?.BackColor ?? _l.Card);
        var card = new Rectangle(1, 1, Width - 3, Height - 3);
        if (_on) using (GraphicsPath gp = Ui.Rounded(Rectangle.Inflate(card, 1, 1), _l.P(11)))
            using (var halo = new Pen(_l.AccentSoft, 3f)) g.DrawPath(halo, gp);
        using (GraphicsPath gp = Ui.Rounded(card, _l.P(10)))
        using (var border = new Pen(_on || Focused && ShowFocusCues ? _l.Accent : _l.Line))
            g.DrawPath(border, gp);

        // The desktop the styles are checked against, light or dark as this computer is.
        var art = new Rectangle(_l.P(8), _l.P(8), Width - _l.P(16), _l.P(92));
        using (GraphicsPath ap = Ui.Rounded(art, _l.P(7)))
        using (var desk = new SolidBrush(Desktop(_l)))
            g.FillPath(desk, ap);
        Region clip = g.Clip;
        g.SetClip(art);
        // The key's name sits beside the button only in the Shortcut style.
        bool key = _style == Core.MicButton.Shortcut && _key != "";
        int ring = _l.P(_dims.Ring), gap = _l.P(6);
        int kw = key ? TextRenderer.MeasureText(_key, _k).Width : 0;
        int x = art.X + Math.Max(0, (art.Width - ring - (key ? gap + kw : 0)) / 2), y = art.Y + (art.Height - ring) / 2;
        var rr = new Rectangle(x, y, ring, ring);
        DrawButton(g, _style, _dims, _l.S, rr);
        if (key)
            TextRenderer.DrawText(g, _key, _k, new Rectangle(rr.Right + gap, art.Y, art.Right - rr.Right - gap, art.Height),
                C(Core.MicButton.Colors(_style).Text), TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        g.Clip = clip;
        // Setting Clip copies the region, so the one taken from g is let go here.
        clip.Dispose();

        bool rtl = RightToLeft == RightToLeft.Yes;
        int top = art.Bottom + _l.P(8), d = _l.P(16);
        int dotX = rtl ? Width - _l.P(8) - d : _l.P(8);
        using (var ring2 = new Pen(_on ? _l.Accent : _l.Ink2, 2f * _l.S))
            g.DrawEllipse(ring2, dotX + 1, top + 3, d - 2, d - 2);
        if (_on) using (var fill = new SolidBrush(_l.Accent))
            g.FillEllipse(fill, dotX + _l.P(4), top + 3 + _l.P(3), d - _l.P(8), d - _l.P(8));
        int tx = rtl ? _l.P(8) : dotX + d + _l.P(8);
        TextRenderer.DrawText(g, _title, _b, new Rectangle(tx, top, Width - d - _l.P(24), _l.P(22)), _l.Ink,
            TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis
            | (rtl ? TextFormatFlags.RightToLeft | TextFormatFlags.Right : 0));
    }
}
