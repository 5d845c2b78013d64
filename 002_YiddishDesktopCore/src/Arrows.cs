using System.Linq;

namespace YiddishDesktop.Core;

/// The arrow between a pair points from the first word to the second in reading order: rightwards
/// as a rule, and leftwards when both words are in Hebrew script, which reads right to left.
public static class Arrows
{
    /// <summary>
    /// Covers the Hebrew block and the Hebrew presentation forms.
    /// </summary>
    public static bool Hebrew(string s) => s.Any(c => c is >= '\u0590' and <= '\u05FF' or >= '\uFB1D' and <= '\uFB4F');

    public static string Between(string a, string b) => Hebrew(a) && Hebrew(b) ? "←" : "→";

    /// <summary>
    /// Either arrow in the format is replaced by the one fitting this pair, so one format string
    /// serves both directions.
    /// </summary>
    public static string Pair(string format, string a, string b) =>
        string.Format(format.Replace("→", Between(a, b)).Replace("←", Between(a, b)), a, b);
}
