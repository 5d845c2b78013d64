using Microsoft.Win32;

namespace YiddishDesktop;

internal sealed partial class AppWindow : Form
{
    /// <summary>Sizes the scroll area to the bottom of the visible content. The minimum size is only set again
    /// when it changes.</summary>
    private static void FitScroll(FlowLayoutPanel box)
    {
        // Without AutoScroll the minimum size has no effect, and a disposed panel must not be
        // touched.
        if (box.IsDisposed || !box.AutoScroll) return;
        var bottom = 0;
        foreach (Control c in box.Controls)
            if (c.Visible) bottom = Math.Max(bottom, c.Bottom - box.AutoScrollPosition.Y + c.Margin.Bottom);
        var need = new Size(0, bottom + box.Padding.Bottom);
        // Re-assigning an unchanged MinSize still triggers another layout pass, so only assign it when it
        // actually changes.
        if (box.AutoScrollMinSize != need) box.AutoScrollMinSize = need;
    }

    /// <summary>Rebuilds the current page in place on the periodic poll, so its answers update. The scroll
    /// position and the focused control survive the swap.</summary>
    private void RefreshPage()
    {
        if (IsDisposed || _body.IsDisposed) return;
        var scroll = _pageBox.IsDisposed ? Point.Empty : _pageBox.AutoScrollPosition;
        // Capture the ACTIVE control only when it belongs to the page's content. If focus has already moved off
        // the content (outside _pageBox), there is nothing to restore.
        var focused = !_pageBox.IsDisposed && _pageBox.ContainsFocus ? ActiveControl : null;
        (Type, string, string) fid = focused is null ? default : (focused.GetType(), focused.Text, focused.AccessibleName);
        Hold(_body, false);
        // The finally makes sure Hold(_body, true) always runs, even when ShowPage throws.
        try
        {
            ShowPage(_page);
            // The fresh controls start at the top — put the learner back where they were, and the same field.
            if (scroll != Point.Empty && _pageBox.AutoScroll)
                _pageBox.AutoScrollPosition = new Point(-scroll.X, -scroll.Y);
        }
        finally { Hold(_body, true); }
        if (fid.Item1 is not null)
        {
            var hit = Descendants(_pageBox).FirstOrDefault(c => c.GetType() == fid.Item1
                && c.Text == fid.Item2 && c.AccessibleName == fid.Item3 && c.CanFocus);
            // The field the learner was on is still there — back on it; this is what keeps mid-typing safe.
            if (hit is not null)
            {
                hit.Focus();
                // Focusing can scroll the field into view, so the saved position is put back when
                // it moved.
                if (_pageBox.AutoScrollPosition != scroll) _pageBox.AutoScrollPosition = new Point(-scroll.X, -scroll.Y);
            }
        }
    }

    private void Title(string text, string? sub = null)
    {
        // The title keeps a 12 margin when alone, or 4 when a subtitle follows and supplies the
        // 12.
        _pageBox.Controls.Add(H1(T(text), ContentW, sub is null ? 12 : 4));
        if (sub is not null) _pageBox.Controls.Add(_l.Text(T(sub), 9.75f, false, _l.Ink2, ContentW, 0, 12));
    }

    /// <summary>A standard page header.</summary>
    private Label H1(string text, int width, int bottom = 0) => new()
    {
        Text = text, Font = Ui.Semi(18), ForeColor = _l.Ink, AutoSize = true,
        MaximumSize = new Size(width, 0), Margin = new Padding(0, 0, 0, _l.P(bottom)), UseMnemonic = false,
    };

    private Card AddCard(int w, string? title = null, string? sub = null, char glyph = '\0', Control? into = null)
    {
        var c = new Card(_l, w);
        // The card's INNER width sets the wrap width of the title and the subtitle.
        if (title is not null)
            c.Controls.Add(new CardTitle(_l, T(title), glyph, c.Inner) { Margin = new Padding(0, 0, 0, _l.P(sub is null ? 8 : 4)) });
        if (sub is not null) c.Controls.Add(_l.Text(T(sub), 9.75f, false, _l.Ink2, c.Inner, 0, 8));
        (into ?? _pageBox).Controls.Add(c);
        return c;
    }

    /// <summary>Cancel whatever the current page started of its own, so no page-bound work keeps running after
    /// the page is left.</summary>
    private void StopPageWork()
    {
        // The list is copied first, so a stop action that changes _pageWork cannot break the loop.
        foreach (var stop in _pageWork.ToList())
            try { stop(); } catch { /* keep cancelling the rest */ }
        // Cleared even when some stop actions threw, so none of them runs again on the next page.
        _pageWork.Clear();
    }

    /// <summary>
    /// Either the saved flag or any word counted in usage is enough.
    /// </summary>
    private bool FirstTryDone => _app.S.FirstTryDone || _app.S.Usage.WordsAll > 0;
}
