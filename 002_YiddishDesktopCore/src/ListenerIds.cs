namespace YiddishDesktop.Core;

/// <summary>
/// The listener builds that can be chosen. Only these ids are accepted; an
/// unknown one is the default, never an error, so a selection made in a later
/// build than this one falls back cleanly.
/// </summary>
public static class ListenerIds
{
    public const string One = "split6";
    public const string Three = "server";
    public const string Two = "split";

    /// <summary>
    /// Order here is the order offered.
    /// </summary>
    public static readonly string[] All = [One, Three, Two];

    /// <summary>
    /// One is the default: null or any unknown id maps to it.
    /// </summary>
    public static string Normalize(string? id)
        => id is Three or Two ? id : One;
}
