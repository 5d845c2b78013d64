namespace YiddishDesktop.Core;

/// <summary>
/// The home page's row of tiles.
/// </summary>
public static class HomeTiles
{
    /// <summary>How many tiles to a row at this width: four across if, with three
    /// <paramref name="gap"/>s between them, each is at least <paramref name="minTile"/> wide,
    /// two if not.</summary>
    public static int PerRow(int width, int gap, int minTile) =>
        (width - 3 * gap) / 4 >= minTile ? 4 : 2;
}
