using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using YiddishDesktop.Core;

namespace YiddishDesktop;

/// <summary>
/// A yes/no switch instead of a checkbox: a rounded track with a sliding knob.
/// CheckBox keeps the automation role and the Space toggle for free.
/// </summary>
internal sealed class Toggle : CheckBox
{
    private readonly Look _l;
    private readonly string _badge;

    /// <summary>
    /// A caption ending in the recommended tag loses it and gets a badge instead; the check uses
    /// the translated tag, so it has to match the caption's language.
    /// </summary>
    public Toggle(Look l, string text, bool on, Action<bool> changed, int width)
    {
        _badge = "";
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                 ControlStyles.UserPaint, true);
        // The recommended marker leaves the caption and becomes the same badge the cards
        // carry, so the two kinds of control say the same thing about a default the same way.
        var tag = "  " + L.T("(recommended)");
        if (text.EndsWith(tag))
        {
            text = text[..^tag.Length];
            _badge = Option.Badge();
        }
        _l = l;
        Text = text;
        Checked = on;
        Font = Ui.F(10.5f);
        Cursor = Cursors.Hand;
        AutoSize = false;   // the height has to come from the text, not from a guess
        // Screen readers get the badge in the name, since it is no longer part of Text.
        AccessibleName = text + (_badge != "" ? " — " + _badge : "");
        // Sized to the words, so a long caption wraps instead of being clipped.
        var m = TextRenderer.MeasureText(text, Font, new Size(width - l.P(56), 0), TextFormatFlags.WordBreak);
        // Never shorter than the switch, so a one-line caption still centres the track.
        Size = new Size(width, Math.Max(m.Height, l.P(24)) + l.P(8));
        Margin = new Padding(0, l.P(4), 0, l.P(2));
        CheckedChanged += (_, _) => { Invalidate(); changed(Checked); };
    }

    protected override void Dispose(bool disposing)
    {
        // A control does not dispose the font it was given.
        if (disposing) Font.Dispose();
        base.Dispose(disposing);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.Clear(Parent?.BackColor ?? _l.Card);
        g.SmoothingMode = SmoothingMode.AntiAlias;
        var right = RightToLeft == RightToLeft.Yes;
        var sw = _l.P(40); var sh = _l.P(22);
        // The vertical offset that centres the track within the row.
        var sx = (Height - sh) / 2;
        // The switch takes the edge away from the caption's start: the left edge in a
        // right-to-left window, the right edge otherwise.
        var x = right ? 0 : Width - sw - 1;
        var track = new Rectangle(x, sx, sw, sh);
        using (var p = Ui.Rounded(track, sh / 2 - 1))
        using (var b = new SolidBrush(Checked ? _l.Accent : _l.Line))
            g.FillPath(b, p);
        var knob = sh - _l.P(6);
        // The knob sits three pixels inside whichever end of the track the state chooses.
        var kx = Checked ? x + sw - knob - _l.P(3) : x + _l.P(3);
        using (var b = new SolidBrush(Color.White))
            g.FillEllipse(b, kx, sx + _l.P(3), knob, knob);
        if (Focused && ShowFocusCues)
        using (var pen = new Pen(_l.Accent, 1.5f))
        using (var p = Ui.Rounded(Rectangle.Inflate(track, 2, 2), sh / 2 + 1))
            g.DrawPath(pen, p);
        var textR = right ? new Rectangle(sw + _l.P(12), 0, Width - sw - _l.P(12), Height)
                          : new Rectangle(0, 0, Width - sw - _l.P(12), Height);
        TextRenderer.DrawText(g, Text, Font, textR, Enabled ? _l.Ink : _l.Ink2,
            TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix
            | (right ? TextFormatFlags.RightToLeft | TextFormatFlags.Right : 0));
        if (_badge == "") return;
        // The same tag the cards carry, after the words, so a switch recommends a default
        // the way a pick does. The words keep the room they measured before it existed.
        using var bf = Ui.Semi(8.25f);
        // The drawn width of the words, capped at the text area, since wrapped words never spread
        // wider than it.
        var tw = Math.Min(textR.Width, TextRenderer.MeasureText(Text, Font).Width);
        var bw = TextRenderer.MeasureText(_badge, bf).Width + _l.P(12);
        var bh = _l.P(17);
        var at = right
            ? new Rectangle(textR.Right - tw - _l.P(8) - bw, (Height - bh) / 2, bw, bh)
            : new Rectangle(textR.X + tw + _l.P(8), (Height - bh) / 2, bw, bh);
        // When the badge cannot fit on the line it is left out rather than pushing into the
        // caption.
        if (tw + bw + _l.P(8) > textR.Width) return;   // no room; the words win
        using (var p = Ui.Rounded(at, bh / 2 - 1))
        using (var bp = new SolidBrush(_l.Card))
        {
            g.FillPath(bp, p);
            using (var pen = new Pen(Color.FromArgb(110, _l.Accent)))
                g.DrawPath(pen, p);
        }
        TextRenderer.DrawText(g, _badge, bf, at, _l.AccentInk,
            TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
    }
}
