namespace YiddishDesktop.Core;

/// <summary>What the little microphone looks like: the ring on its own, or the wider live shape
/// while you are dictating.</summary>
public static class MicLook
{
    /// <summary>The ring's size, square.</summary>
    public const int Ring = 64;

    /// <summary>
    /// The ring's inner disc, drawn inside the 64-wide square.
    /// </summary>
    public const int Blue = 46;

    /// <summary>
    /// How far the ring's edge sits in from the square's side.
    /// </summary>
    public const int RingEdge = 9;

    /// <summary>The live shape while you are dictating.</summary>
    public const int LiveWidth = 400;

    public const int LiveHeight = 64;

    /// <summary>
    /// The size of the glyph drawn on the mark.
    /// </summary>
    public const int Glyph = 15;

    /// <summary>The whole mark's size: the live shape while dictating, the ring otherwise.</summary>
    public static (int, int) Size(bool live) => live ? (LiveWidth, LiveHeight) : (Ring, Ring);
}
