using System.Text.RegularExpressions;

namespace YiddishDesktop.Core;

/// <summary>
/// What a cleaned piece is worth before any arithmetic sees it: whatever carries no words is
/// absence — bracketed captions and nonspeech tags are notation, not speech. Pure, so the test
/// project pins it.
/// </summary>
public static class PieceText
{
    static readonly Regex Spaces = new(@"\s+", RegexOptions.Compiled);
    static readonly Regex OnlyMarks = new(@"^[\s\p{P}\p{S}]*$", RegexOptions.Compiled);

    /// <summary>Captions in brackets or parentheses removed, whitespace collapsed and trimmed, and a
    /// word repeated more than three times in a row kept three times — "" when nothing but
    /// punctuation and symbols survives.</summary>
    public static string Clean(string text)
    {
        // Unclosed brackets are left in place; nested ones match only up to the first closing
        // mark.
        text = Regex.Replace(text, @"\[[^\]]*\]|\([^)]*\)", " ");   // captions go, their words stay
        text = Spaces.Replace(text, " ").Trim();
        var words = new List<string>();   // repeat limit: compare the new word against the THREE
        foreach (var w in text.Split(' '))  // already kept
            if (words.Count < 3 || words[^1] != w || words[^2] != w || words[^3] != w)
                words.Add(w);
        text = string.Join(' ', words);
        // Also maps an empty or whitespace-only input to "".
        return OnlyMarks.IsMatch(text) ? "" : text;
    }
}
