using System;
using System.Globalization;
using System.Linq;

namespace YiddishDesktop.Core;

/// <summary>Where the window comes back. A restored coordinate can be wrong — the screen the corner
/// was saved on may be gone — so it is kept inside a screen that is still there. The string is
/// "x,y,width,height,maximised", all integers.</summary>
public static class WindowPlace
{
    public static string Save(int x, int y, int w, int h, bool max) =>
        x + "," + y + "," + w + "," + h + "," + (max ? 1 : 0);

    /// <summary>What to put the window back to, kept inside a space that is still there — the same
    /// size if it still fits, for what people set it to themselves — or null when there is nothing
    /// to restore.</summary>
    public static (int X, int Y, int W, int H, bool Max)? Restore(string? saved,
        (int X, int Y, int W, int H)[] screens, int minW, int minH)
    {
        string[] parts = (saved ?? "").Split(',');
        if (parts.Length != 5 || screens.Length == 0) return null;
        var nums = new int[5];
        for (int k = 0; k < 5; k++)
            if (!int.TryParse(parts[k], NumberStyles.Integer, CultureInfo.InvariantCulture, out nums[k])) return null;
        int x = nums[0], y = nums[1], w = nums[2], h = nums[3];
        // The saved window belongs to the screen holding its centre: x 100 with width 800 puts the
        // centre at 500.
        var s = screens.FirstOrDefault(a => x + w / 2 >= a.X && x + w / 2 < a.X + a.W && y + h / 2 >= a.Y && y + h / 2 < a.Y + a.H);
        // No screen holds the centre, so the first one listed is used.
        if (s == default) s = screens[0];
        // A screen smaller than the minimum wins over the minimum, so the window never outgrows
        // it.
        w = Math.Clamp(w, Math.Min(minW, s.W), s.W);
        h = Math.Clamp(h, Math.Min(minH, s.H), s.H);
        // Clamped after the size, so that s.X + s.W - w is never below s.X and the window lies
        // wholly on the screen.
        x = Math.Clamp(x, s.X, s.X + s.W - w);
        y = Math.Clamp(y, s.Y, s.Y + s.H - h);
        // Any value other than 1 reads as not maximised.
        return (x, y, w, h, nums[4] == 1);
    }
}
