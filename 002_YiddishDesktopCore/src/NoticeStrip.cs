namespace YiddishDesktop.Core;

/// The strip that holds a notice line. The words and the buttons stay
/// clear of it; the drawing measures its strip like this.
public static class NoticeStrip
{
    /// The strip's height: the notice plus a gap above and below.
    public static int Height(int notice, int gap) => notice + 2 * gap;

    /// Whether two boxes overlap. Zero-size boxes meet nothing.
    public static bool Overlap(
        (int X, int Y, int W, int H) a, (int X, int Y, int W, int H) b)
        => a.W > 0 && a.H > 0 && b.W > 0 && b.H > 0
           && a.X < b.X + b.W && b.X < a.X + a.W
           && a.Y < b.Y + b.H && b.Y < a.Y + a.H;
}
