using System.Linq;

namespace YiddishDesktop.Core;

/// Sizing the helper tabs' labels.
public static class RailLabel
{
    public const float Start = 8.25f, Floor = 7.5f, Step = 0.25f;

    /// The largest size (from Start down by Step) at which the longest
    /// word fits the tab. If even the Floor size does not fit, Floor is
    /// the size used. The second value is that longest word's width.
    /// Words are measured, not counted in characters, so this holds in
    /// any language.
    public static (float Size, int LongestWord) Fit(
        string label, int width, Func<string, float, int> wordWidth)
    {
        var words = (label ?? "").Split(' ',
            StringSplitOptions.RemoveEmptyEntries);
        for (float size = Start; ; size -= Step)
        {
            int longest = words.Length == 0 ? 0 : words.Max(w => wordWidth(w, size));
            // The 0.001 slack keeps rounding from skipping the Floor. Sizes tried are 8.25, 8.0,
            // 7.75, 7.5, then the search stops whatever the width.
            if (longest <= width || size - Step < Floor - 0.001f)
            {
                return (size, longest);
            }
        }
    }
}
