namespace YiddishDesktop.Core;

/// <summary>
/// The widest content takes on a wide window: a page wider than the cap is held to it, and what
/// is left over is the indent.
/// </summary>
public static class PageColumn
{
    public const int Max = 960;

    /// <summary>
    /// With 1200 available and a cap of 960, the result is (960, 240). Any available width at or
    /// below the cap gives an indent of 0.
    /// </summary>
    public static (int Width, int Indent) Fit(int available, int max) =>
        available > max ? (max, available - max) : (available, 0);
}
