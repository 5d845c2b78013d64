using System.Drawing;
using System.Windows.Forms;
using YiddishDesktop.Core;

namespace YiddishDesktop;

/// <summary>
/// A hotkey drawn as a row of key-caps, one per key, joined by plus signs, each cap with a
/// small drop shadow beneath it.
/// </summary>
internal sealed class KeyCaps : Control
{
    private readonly Look _l;

    /// <summary>
    /// The compact form: smaller font, narrower caps and a shallower row.
    /// </summary>
    private readonly bool _chip;

    /// <param name="small">
    /// Shallower caps in the card colour, for shortcuts shown beside other controls.
    /// </param>
    public KeyCaps(Look l, string shortcut, bool small = false, bool chip = false)
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                 ControlStyles.UserPaint, true);
        _l = l;
        _small = small || chip;
        _chip = chip;
        Font = chip ? Ui.Semi(8.6f)
             : small ? Ui.Semi(9.4f)
             : Ui.F(13, FontStyle.Bold);
        Margin = new Padding(0, l.P(4), l.P(10), l.P(4));
        SetKeys(shortcut);
    }

    /// <summary>Replaces every cap in place and resizes the control to fit them.</summary>
    public void SetKeys(string shortcut)
    {
        // Empty pieces and spaces around '+' are dropped, so "Ctrl + +" yields one cap; an empty
        // shortcut gives no caps at all.
        _keys = shortcut.Split('+').Select(k => k.Trim()).Where(k => k != "").ToArray();
        AccessibleName = shortcut;
        var w = 0;
        var h = _chip ? _l.P(22) : _small ? _l.P(28) : TextRenderer.MeasureText("W", Font).Height + _l.P(12);
        foreach (var k in _keys) w += Cap(k) + Plus();
        // The loop adds a plus after every cap, one more than is drawn, so one is taken back;
        // Math.Max keeps a one-pixel width when there are no keys. The extra three pixels hold the
        // shadow below each cap.
        Size = new Size(Math.Max(1, w - Plus()), h + _l.P(3));
        Invalidate();
    }
    private string[] _keys = Array.Empty<string>();
    private readonly bool _small;

    /// <summary>
    /// A cap is its text plus side room, but never narrower than its minimum, so a one-letter key
    /// stays square-ish next to a long name like "Ctrl".
    /// </summary>
    private int Cap(string k) => _chip
        ? Math.Max(TextRenderer.MeasureText(k, Font).Width + _l.P(8), _l.P(22))
        : Math.Max(TextRenderer.MeasureText(k, Font).Width + _l.P(_small ? 14 : 18), _l.P(_small ? 28 : 40));
    private int Plus() => TextRenderer.MeasureText("+", Font).Width + _l.P(_small ? 8 : 4);

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        // Cleared to the parent's colour so the rounded corners blend into whatever the row sits
        // on.
        g.Clear(Parent?.BackColor ?? _l.Card);
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        var x = 0;
        var h = Height - _l.P(3);   // the shadow's allowance
        for (var i = 0; i < _keys.Length; i++)
        {
            var w = Cap(_keys[i]);
            var r = new Rectangle(x, 0, w, h);
            // The shadow is the same shape drawn first and pushed down a few pixels, so only its
            // lower lip shows under the cap.
            using (var s = Ui.Rounded(new Rectangle(x, _l.P(_small ? 2 : 3), w - 1, h - 1), _l.P(_small ? 6 : 7)))
            using (var sb = new SolidBrush(_l.Line))
                g.FillPath(sb, s);
            using (var p = Ui.Rounded(new Rectangle(r.X, r.Y, r.Width - 1, r.Height - 1), _l.P(_small ? 6 : 7)))
            {
                using (var b = new SolidBrush(_small ? _l.Card : _l.Field))
                    g.FillPath(b, p);
                using (var pen = new Pen(_l.Line))
                    g.DrawPath(pen, p);
            }
            TextRenderer.DrawText(g, _keys[i], Font, r, _l.Ink,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
            x += w;
            // Plus signs go only between caps, matching the width SetKeys measured.
            if (i < _keys.Length - 1)
            {
                var pw = Plus();
                TextRenderer.DrawText(g, "+", Font, new Rectangle(x, 0, pw, h),
                    _l.Ink2, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                x += pw;
            }
        }
    }
}
