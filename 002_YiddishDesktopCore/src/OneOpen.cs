namespace YiddishDesktop.Core;

/// <summary>
/// One of these is open at a time, and a second opens in its place.
/// </summary>
public sealed class OneOpen
{
    public string? Open { get; private set; }

    /// <summary>The reveal of <paramref name="id"/> is clicked — open it, or put it away if it is
    /// already the one open. Returns whether it is open after.</summary>
    public bool Toggle(string id) => (Open = Open == id ? null : id) == id;

    public void Close() => Open = null;
}
