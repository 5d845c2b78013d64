namespace YiddishDesktop.Core;

/// <summary>
/// The offer the app makes right after a dictation lands in someone else's
/// window: hand the app what just went in, so a word that was left wrong is
/// taught rather than typed again.
/// </summary>
public static class FixOffer {
    /// How long the offer stays, in seconds.
    public const int Seconds = 6;

    /// Only what went somewhere else: not into the app's own window, where the
    /// field is already in front of them, and not onto the clipboard, where
    /// there was no clear place for it to go at all.
    public static bool Should(bool on, string said, bool intoOurWindow, bool onClipboard)
        => on && said.Trim().Length > 0 && !intoOurWindow && !onClipboard;

    /// Where the little window goes while it is open: beside the caret when it
    /// is known and inside the work area, else above the mic button, else the
    /// bottom corner of the work area. Below the caret unless that runs off the
    /// bottom, then above it; always kept inside the work area.
    public static System.Drawing.Point Place(System.Drawing.Rectangle? caret,
        System.Drawing.Rectangle? bar, System.Drawing.Rectangle work, System.Drawing.Size size, int gap) {
        // A caret counts only with a height and its top-left inside the work area; a zero-width
        // caret is still accepted.
        System.Drawing.Point want = caret is { Width: >= 0, Height: > 0 } c && work.Contains(c.Left, c.Top)
            ? new(c.Right + gap, c.Bottom + gap)
            : bar is { Width: > 0 } b
                ? new(b.Left + (b.Width - size.Width) / 2, b.Top - size.Height - gap)
                : new(work.Right - size.Width - 4 * gap, work.Bottom - size.Height - 4 * gap);
        // Only a caret placement flips above; the bar and corner choices are left to the clamp.
        if (caret is { } cc && want.Y + size.Height > work.Bottom) want.Y = cc.Top - size.Height - gap;
        // The upper bound never falls below the lower, so a popup bigger than the work area pins
        // to its left or top edge instead of Clamp throwing.
        return new(Math.Clamp(want.X, work.Left, Math.Max(work.Left, work.Right - size.Width)),
                   Math.Clamp(want.Y, work.Top, Math.Max(work.Top, work.Bottom - size.Height)));
    }
}

/// <summary>
/// Whether a space belongs after what was typed, so the next sentence does not
/// stick to it.
/// </summary>
public static class SpaceAfter {
    /// Only when it is on, not onto the clipboard, and the text does not
    /// already end in a space.
    public static bool Wanted(bool on, string said, bool onClipboard) =>
        on && !onClipboard && said.Length > 0 && !char.IsWhiteSpace(said[^1]);

    /// Only in the same window, and only when no space is already left there.
    public static bool Continuing(bool sameWindow, bool spaceLeft) => sameWindow && !spaceLeft;
}
