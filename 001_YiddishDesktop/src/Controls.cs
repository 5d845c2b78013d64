/*
 * Provides the window's colour palette and scale, and three controls drawn with it: a rounded
 * button (Pill), a read-only selectable text box (ReadText) and a rounded panel (Card). Look is
 * built once with a scale factor and picks a light or dark palette. Its P method turns design
 * pixels into scaled pixels, which the controls use for every padding, radius and size. Pill and
 * Card both clear their background to the parent's colour before filling a rounded path, so the
 * corners blend into the page. ReadText passes mouse-wheel messages up to the nearest
 * auto-scrolling ancestor.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace YiddishDesktop;

/// The window's colours and scale, light or dark as Windows is set.
internal sealed class Look
{
    /// <summary>
    /// Fixed for the life of this Look; a later change of the Windows theme only shows in a Look
    /// built afterwards.
    /// </summary>
    public readonly bool Light;
    public readonly float S;
    public readonly Color Bg, Side, Card, Ink, Ink2, Line;
    public readonly Color AccentSoft, AccentInk, Ok;
    public readonly Color Field, Chip;

    // Overrides the Windows setting when set.
    internal static bool? ForceLight;
    public Look(float scale)
    {
        S = scale;
        Light = ForceLight ?? WindowsLight();
        if (Light)
        {
            Bg = Color.FromArgb(246, 247, 250);
            Side = Color.FromArgb(238, 241, 247);
            Card = Color.White;
            Ink = Color.FromArgb(21, 24, 30);
            Ink2 = Color.FromArgb(92, 99, 114);
            Line = Color.FromArgb(225, 229, 236);
            AccentSoft = Color.FromArgb(229, 236, 253);
            AccentInk = Color.FromArgb(37, 74, 200);
            Ok = Color.FromArgb(22, 121, 76);
            Field = Color.FromArgb(250, 251, 253);
            Chip = Color.FromArgb(238, 240, 245);
        }
        else
        {
            Bg = Color.FromArgb(22, 24, 29);
            Side = Color.FromArgb(28, 31, 38);
            Card = Color.FromArgb(34, 37, 45);
            Ink = Color.FromArgb(238, 240, 245);
            Ink2 = Color.FromArgb(160, 168, 184);
            Line = Color.FromArgb(52, 57, 68);
            AccentSoft = Color.FromArgb(40, 52, 96);
            AccentInk = Color.FromArgb(159, 180, 255);
            Ok = Color.FromArgb(76, 200, 140);
            Field = Color.FromArgb(27, 29, 35);
            Chip = Color.FromArgb(46, 50, 60);
        }
    }

    /// <summary>
    /// Set by its initializer and identical in both palettes.
    /// </summary>
    public readonly Color Accent = Color.FromArgb(47, 91, 234);

    /// <summary>
    /// Rounds to the nearest integer with Math.Round's default banker's rounding. At S = 1.5, P(15)
    /// = 22.5 gives 22 and P(9) = 13.5 gives 14.
    /// </summary>
    public int P(int px) => (int)Math.Round(px * S);
    public Padding P(int l, int t, int r, int b) => new Padding(P(l), P(t), P(r), P(b));

    public static bool WindowsLight()
    {
        try
        {
            // A missing key or value gives null or the default 1, and any non-int value also
            // counts as light. Only an int other than 1, such as 0, selects dark.
            return Microsoft.Win32.Registry.GetValue(
                @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Themes\Personalize",
                "AppsUseLightTheme", 1) is not int v || v == 1;
        }
        catch { return true; }
    }

    /// <summary>
    /// A width of 0 leaves MaximumSize unbounded, so the label grows on one line. UseMnemonic off
    /// shows an ampersand literally.
    /// </summary>
    public Label Text(string s, float size = 10f, bool bold = false, Color? color = null,
        int width = 0, int top = 0, int bottom = 0) => new()
    {
        Text = s, Font = Ui.F(size, bold ? FontStyle.Bold : FontStyle.Regular),
        ForeColor = color ?? Ink, AutoSize = true, MaximumSize = new Size(width, 0),
        Margin = new Padding(0, P(top), 0, P(bottom)), UseMnemonic = false,
    };

    /// <summary>
    /// The row wraps its items once they pass width and sits 6 scaled pixels below what precedes
    /// it.
    /// </summary>
    public FlowLayoutPanel Row(int width, params Control[] items)
    {
        var f = new FlowLayoutPanel
        {
            AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = true,
            MaximumSize = new Size(width, 0), Margin = new Padding(0, P(6), 0, 0),
            Padding = Padding.Empty,
        };
        f.Controls.AddRange(items);
        return f;
    }
}

/// Rounded, self-sized, with the colours above. Selection is a colour and
/// a weight, no tick.
internal sealed class Pill : Control
{
    public enum Kind { Primary, Secondary, Quiet, Chip, Nav, Tab, Outline }
    private readonly Look _l;
    private Kind _kind;
    private readonly bool _big;
    /// <summary>
    /// Read only by OnPaint. Leaving the control clears both, so a press released outside does not
    /// stay drawn as pressed.
    /// </summary>
    private bool _hover, _down;

    /// Raise a Secondary button to the primary role, or lower it back. Only
    /// those two move: a button styled another way keeps its style.
    public void Emphasize(bool primary)
    {
        var k = primary ? Kind.Primary : Kind.Secondary;
        // Any other kind is left alone, and repainting happens only when the kind actually
        // changes.
        if (_kind is Kind.Primary or Kind.Secondary && _kind != k)
        {
            _kind = k;
            Invalidate();
        }
    }
    private bool _selected;
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool Selected { get => _selected; set { _selected = value; Invalidate(); } }

    /// A fixed width, so two equal controls keep it whatever the caption.
    /// Zero lets Fit measure the caption.
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public int FixedWidth { get; set; }
    /// <summary>
    /// Created on the first paint of a selected Nav pill and disposed with the control.
    /// </summary>
    private Font? _bold;

    public Pill(Look l, string text, Kind kind, Action click, bool big = false,
        bool focusable = true, char glyph = '\0')
    {
        // One codepoint, or none while the glyph set is absent.
        _glyph = Glyphs.Have ? glyph : (char)0;
        // With user painting, all-painting-in-WM_PAINT and double buffering, every pixel comes
        // from OnPaint without flicker. ResizeRedraw is needed because the layout depends on size.
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint
            | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.StandardClick, true);
        // A control that is not focusable still gets the click path.
        SetStyle(ControlStyles.Selectable, focusable);
        TabStop = focusable;
        _l = l; _kind = kind; _big = big;
        // This must follow the assignment of _l and _kind, because OnTextChanged calls Fit, which
        // reads them.
        Text = text;
        Cursor = Cursors.Hand;
        Font = kind == Kind.Nav ? Ui.F(10.5f)
            : Ui.Semi(big ? 11.25f : kind is Kind.Chip or Kind.Outline ? 9.4f : 10.1f);
        AccessibleRole = AccessibleRole.PushButton;
        AccessibleName = text;
        Margin = new Padding(0, 0, l.P(8), l.P(4));
        // BeginInvoke runs the action after the click message has finished, so it may remove or
        // replace this pill. Clicks while disabled, including PerformClick, are dropped.
        Click += (_, _) => { if (Enabled) BeginInvoke(click); };
        // Measured again here because the earlier Fit triggered by Text ran before Font was set.
        Fit();
    }

    /// <summary>
    /// The width is the text plus horizontal padding on both sides plus room for a glyph. For a
    /// Secondary pill at scale 1 with text 80×17: 80 + 30 = 110, or 133 with a glyph. The height is
    /// 34, or the text height plus 6 if larger. FixedWidth replaces only the width.
    /// </summary>
    public void Fit()
    {
        var t = TextRenderer.MeasureText(Text, Font);
        int px = _l.P(_big ? 22 : _kind == Kind.Quiet ? 6 : _kind == Kind.Chip ? 12 : 15);
        int gw = _glyph == 0 ? 0 : _l.P(_big ? 27 : 23);
        // Tab and Outline override whatever padding the first choice gave them.
        if (_kind == Kind.Tab) px = _l.P(12);
        if (_kind == Kind.Outline) px = _l.P(9);
        // Nav height follows its text with 8 scaled pixels above and below; the other kinds use
        // fixed heights.
        int h = _kind == Kind.Nav ? t.Height + 2 * _l.P(8)
            : _l.P(_big ? 44 : _kind == Kind.Quiet ? 28 : _kind == Kind.Chip ? 30 : _kind == Kind.Tab ? 38 : 34);
        Size = new Size(FixedWidth > 0 ? FixedWidth : t.Width + 2 * px + gw,
            Math.Max(h, t.Height + _l.P(6)));
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing) _bold?.Dispose();
        base.Dispose(disposing);
    }

    protected override void OnTextChanged(EventArgs e)
    {
        // Keeps the accessible name and the size in step with the caption.
        base.OnTextChanged(e); AccessibleName = Text; Fit(); Invalidate();
    }

    protected override void OnMouseEnter(EventArgs e) { _hover = true; Invalidate(); base.OnMouseEnter(e); }
    protected override void OnMouseLeave(EventArgs e) { _hover = _down = false; Invalidate(); base.OnMouseLeave(e); }
    protected override void OnMouseDown(MouseEventArgs e) { _down = true; Invalidate(); base.OnMouseDown(e); }
    protected override void OnMouseUp(MouseEventArgs e) { _down = false; Invalidate(); base.OnMouseUp(e); }
    protected override void OnGotFocus(EventArgs e) { Invalidate(); base.OnGotFocus(e); }
    protected override void OnLostFocus(EventArgs e) { Invalidate(); base.OnLostFocus(e); }
    protected override void OnEnabledChanged(EventArgs e) { Invalidate(); base.OnEnabledChanged(e); }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        // Enter and Space go through OnClick, and so reach the same deferred handler as a mouse
        // click.
        if (e.KeyCode is Keys.Enter or Keys.Space)
        {
            OnClick(EventArgs.Empty);
            e.Handled = true;
        }
        base.OnKeyDown(e);
    }

    /// <summary>A click from code (Enter in a box beside it), through the Click handler as keys are.</summary>
    public void PerformClick() => OnClick(EventArgs.Empty);

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        // Clear the backing to the parent's own colour so the rounded
        // corners have nothing but the page behind them.
        g.Clear(Parent?.BackColor ?? _l.Bg);

        // Tabs have no pill at all: words with a line.
        if (_kind == Kind.Tab)
        {
            // Selected uses the accent ink, hover the full ink, and the rest the secondary ink.
            Color at = _selected ? _l.AccentInk : _hover ? _l.Ink : _l.Ink2;
            // Keep the text clear of the line.
            TextRenderer.DrawText(g, Text, Font, new Rectangle(0, 0, Width, Height - _l.P(3)),
                at, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
            // The selection line is 3 scaled pixels at the bottom, the strip the text rectangle
            // above leaves free.
            if (_selected) using (var b = new SolidBrush(_l.Accent))
                    g.FillRectangle(b, 0, Height - _l.P(3), Width, _l.P(3));
            // Keyboard focus is announced by a frame the colours and the line
            // do not produce on their own.
            if (Focused && ShowFocusCues)
                using (var p = new Pen(_l.Accent, 1.5f))
                    g.DrawRectangle(p, 1, 1, Width - 3, Height - _l.P(5));
            return;
        }

        Color fill, ink;
        // Secondary falls to default. A disabled Primary keeps white text on an accent at alpha
        // 110.
        switch (_kind)
        {
            case Kind.Primary:
                fill = !Enabled ? Color.FromArgb(110, _l.Accent)
                    : _down ? ControlPaint.Dark(_l.Accent, 0.1f)
                    : _hover ? ControlPaint.Light(_l.Accent, 0.12f) : _l.Accent;
                ink = Color.White; break;
            case Kind.Quiet:
                fill = _hover ? _l.AccentSoft : Parent?.BackColor ?? _l.Card;
                ink = _l.AccentInk; break;
            case Kind.Nav:
                fill = _selected ? _l.AccentSoft : _hover ? _l.Chip : Parent?.BackColor ?? _l.Side;
                ink = _selected ? _l.AccentInk : _l.Ink; break;
            case Kind.Chip:
                fill = _selected ? _l.Accent : _hover ? _l.AccentSoft : _l.Chip;
                ink = _selected ? Color.White : _l.Ink; break;
            case Kind.Outline:
                fill = _hover ? _l.AccentSoft : _l.Card; ink = _l.Ink; break;
            default:
                fill = _hover ? _l.AccentSoft : _l.Chip; ink = _l.Ink; break;
        }
        // Every other disabled kind uses the secondary ink on its normal fill.
        if (!Enabled && _kind != Kind.Primary) ink = _l.Ink2;

        var rr = new Rectangle(0, 0, Width - 1, Height - 1);
        // The radius is capped at half the height minus 1. At scale 1 a 28-px Quiet pill gets
        // min(13, 9) = 9, while a shorter control becomes fully round at the ends.
        using (var path = Ui.Rounded(rr, Math.Min(Height / 2 - 1,
                   _kind == Kind.Nav ? _l.P(8) : _l.P(_big ? 12 : 9))))
        using (var brush = new SolidBrush(fill))
            g.FillPath(brush, path);
        if (_kind == Kind.Outline)
            using (var path = Ui.Rounded(rr, Math.Min(Height / 2 - 1, _l.P(7))))
            using (var pen = new Pen(_l.Line)) g.DrawPath(pen, path);
        // Keyboard focus gets its own ring, distinct from the selection one
        // (WCAG 2.4.7).
        if (Focused && ShowFocusCues)
            using (var path = Ui.Rounded(Rectangle.Inflate(rr, -2, -2),
                       Math.Max(2, Math.Min(Height / 2 - 3, _l.P(7)))))
            using (var pen = new Pen(_kind == Kind.Primary ? Color.White : _l.Accent, 1.5f))
                g.DrawPath(pen, path);

        // Captions stay on one line and end in an ellipsis when the pill is too narrow, for
        // example under FixedWidth.
        var flags = TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine
            | TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis;
        if (_kind == Kind.Nav)
        {
            // Nav text is inset 12 scaled pixels and aligned to the reading side, in bold while
            // selected.
            var r = Rectangle.Inflate(rr, -_l.P(12), 0);
            bool rl0 = RightToLeft == RightToLeft.Yes;
            flags |= rl0 ? TextFormatFlags.Right | TextFormatFlags.RightToLeft : TextFormatFlags.Left;
            TextRenderer.DrawText(g, Text, _selected ? (_bold ??= new Font(Font, FontStyle.Bold)) : Font,
                r, ink, flags);
        }
        else
        {
            bool rl = RightToLeft == RightToLeft.Yes;
            var tw = TextRenderer.MeasureText(Text, Font).Width;
            int size = _l.P(_big ? 19 : 16), gap = _glyph == 0 ? 0 : size + _l.P(_big ? 8 : 7);
            // The glyph and text are centred as one block. Width 133, text 80 and gap 16 + 7 = 23
            // give x0 = 15. Left to right, the glyph is drawn at 15 and the text at 38. Right to
            // left, the text is at 15 and the glyph at 15 + 80 + 23 − 16 = 102.
            int x0 = (Width - tw - gap) / 2;
            if (gap > 0)
                Glyphs.Draw(g, _glyph, size * _l.S, new Rectangle(rl ? x0 + tw + gap - size : x0, 0, size, Height), ink);
            TextRenderer.DrawText(g, Text, Font,
                new Rectangle(rl ? x0 : x0 + gap, 0, tw + 1, Height), ink,
                flags | (rl ? TextFormatFlags.RightToLeft : TextFormatFlags.Left));
        }
    }

    private readonly char _glyph;
}

/// Read-only text that can be selected and copied, sized to its words. The
/// mouse wheel goes on to the page that scrolls.
internal sealed class ReadText : TextBox
{
    private const int WM_MOUSEWHEEL = 0x020A;

    [DllImport("user32.dll", EntryPoint = "SendMessage")]
    private static extern IntPtr SendMessage(IntPtr h, int msg, IntPtr w, IntPtr l);

    public ReadText(string text, Font font, Color ink, Color bg, int width)
    {
        // No border or scroll bars, and no tab stop, so the box reads as plain text that can still
        // be selected and copied.
        Multiline = true; ReadOnly = true; BorderStyle = BorderStyle.None;
        WordWrap = true;
        ScrollBars = ScrollBars.None; TabStop = false;
        // Always right to left, whatever the parent is set to.
        RightToLeft = RightToLeft.Yes;
        Font = font; ForeColor = ink; BackColor = bg;
        Text = text; Width = width;
        // Empty text is measured as a single space so the box keeps one line of height. The 4
        // pixels leave room beyond the measured text.
        Height = TextRenderer.MeasureText(text.Length == 0 ? " " : text, font,
            new Size(width, 0), TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl).Height + 4;
    }

    protected override void WndProc(ref Message m)
    {
        if (m.Msg == WM_MOUSEWHEEL)
        {
            // The wheel is sent to the nearest ancestor with AutoScroll on and is not handled
            // here. With no such ancestor, the box handles it as usual.
            for (var c = Parent; c != null; c = c.Parent)
            {
                if (c is ScrollableControl { AutoScroll: true })
                {
                    SendMessage(c.Handle, m.Msg, m.WParam, m.LParam);
                    return;
                }
            }
        }
        base.WndProc(ref m);
    }
}

/// A filled panel with slightly rounder corners than the window.
internal sealed class Card : FlowLayoutPanel
{
    private readonly Look _l;
    /// <summary>
    /// The width left for content. A 400-pixel card at scale 1 has 36 pixels of horizontal padding,
    /// so Inner is 364.
    /// </summary>
    public readonly int Inner;
    public Card(Look l, int width)
    {
        _l = l;
        FlowDirection = FlowDirection.TopDown;
        WrapContents = false;
        AutoSize = true; AutoSizeMode = AutoSizeMode.GrowAndShrink;
        // Equal minimum and maximum widths fix the width, while auto-size lets the height follow
        // the contents.
        MinimumSize = new Size(width, 0); MaximumSize = new Size(width, 0);
        Padding = l.P(18, 16, 18, 16);
        Margin = new Padding(0, 0, 0, l.P(12));
        BackColor = l.Card;
        DoubleBuffered = true;
        Inner = width - Padding.Horizontal;
    }

    /// <summary>
    /// Outside the rounded path the parent's colour shows; inside it is filled with the card colour
    /// and edged with the line colour, at a radius of 11 scaled pixels.
    /// </summary>
    protected override void OnPaintBackground(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.Clear(Parent?.BackColor ?? _l.Bg);
        g.SmoothingMode = SmoothingMode.AntiAlias;
        using var path = Ui.Rounded(new Rectangle(0, 0, Width - 1, Height - 1), _l.P(11));
        using (var brush = new SolidBrush(_l.Card)) g.FillPath(brush, path);
        using var pen = new Pen(_l.Line);
        g.DrawPath(pen, path);
    }
}
