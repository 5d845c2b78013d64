namespace YiddishDesktop.Core;

/// <summary>
/// Where one piece's time went: how long its audio was, how long writing it out took, the audio
/// context used and how many letters came out. Pure, so the test project pins it.
/// </summary>
public sealed record PieceTiming(double AudioSeconds, double WriteSeconds, int AudioContext, int Letters);
