using System.Drawing;

namespace YiddishDesktop.Core;

/// Where the answer box goes when it overlaps a given window: to that window's right, else its
/// left, else above it, as long as it fits in the work area; it stays put when none fits or
/// nothing is overlapped.
public static class Dodge
{
    public static Point Place(Rectangle bar, Rectangle? window, Rectangle work, int gap)
    {
        // A null or zero-width window counts as nothing overlapped.
        if (window is { Width: > 0 } w && w.IntersectsWith(bar))
        {
            // Only the right edge is checked for a sideways move; the vertical position is kept as
            // it is.
            if (w.Right + gap + bar.Width <= work.Right) return new(w.Right + gap, bar.Y);
            if (w.Left - gap - bar.Width >= work.Left) return new(w.Left - gap - bar.Width, bar.Y);
            if (w.Top - gap - bar.Height >= work.Top) return new(bar.X, w.Top - gap - bar.Height);
        }
        return bar.Location;
    }

    /// <summary>
    /// True when the window is in front and still overlaps the box even after the move, for example
    /// when no side fits.
    /// </summary>
    public static bool Covered(Rectangle bar, Rectangle? window, bool windowInFront, Rectangle work, int gap)
        => windowInFront && window is { Width: > 0 } w
           && w.IntersectsWith(new Rectangle(Place(bar, window, work, gap), bar.Size));
}
