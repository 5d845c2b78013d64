namespace YiddishDesktop.Core;

/// <summary>
/// The dictation to type again: the newest one that still has words once trimmed.
/// </summary>
public static class LastAgain {
    /// <summary>
    /// Only whitespace is skipped; the first trimmed entry with text wins, and an empty history
    /// gives null.
    /// </summary>
    public static string? Pick(IEnumerable<string> newestFirst) =>
        newestFirst.Select(t => t.Trim()).FirstOrDefault(t => t.Length > 0);
}
