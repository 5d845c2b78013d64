namespace YiddishDesktop.Core;

/// <summary>
/// Edits the My words text (lines of “sound it out = how to write it”) while keeping
/// its shape — edit history, headings, anything else the person wrote by hand.
/// Spellings compare on their trimmed form, so “  wrong  =” is the same word as “wrong=”.
/// </summary>
public static class MyWordsText
{
    /// <summary>Add (or adjust) a word, dropping any old line for it wherever it was.</summary>
    public static string Add(string lines, string wrong, string right)
    {
        // Every old line for the word goes, wherever it sat, so the fresh line at the end is the
        // only one left.
        var kept = Lines(lines).Where(l => !Same(l, wrong)).ToList();
        kept.Add($"{wrong} = {right}");
        return string.Join('\n', kept);
    }

    /// <summary>Put a word back the way it stood in <paramref name="before"/>, or drop it if it wasn't there.</summary>
    public static string Undo(string lines, string wrong, string before)
    {
        // Drop the current line first; a word that wasn't in the earlier text then stays gone.
        var kept = Lines(lines).Where(l => !Same(l, wrong)).ToList();
        // Only the lines of the earlier text for this word come back, and they land at the end.
        foreach (var l in Lines(before))
            if (Same(l, wrong)) kept.Add(l);
        return string.Join('\n', kept);
    }

    /// <summary>Remove a word; everything else is left exactly as it was.</summary>
    public static string Remove(string lines, string wrong)
        => string.Join('\n', Lines(lines).Where(l => !Same(l, wrong)));

    /// <summary>Add the imported words that aren't here yet; words already here keep theirs.</summary>
    public static string Merge(string lines, string imported)
    {
        // Words already here are never overwritten by the import.
        var have = TextPolish.ParseMyWords(lines.Replace("\r\n", "\n"));
        var kept = Lines(lines).ToList();
        foreach (var (wrong, right) in TextPolish.ParseMyWords(imported.Replace("\r\n", "\n")))
        {
            if (!have.ContainsKey(wrong))
            {
                kept.Add($"{wrong} = {right}");
                // Recording each added word stops a word listed twice in the import from being
                // added twice.
                have[wrong] = right;
            }
        }
        return string.Join('\n', kept);
    }

    /// <summary>The words of the text, as spelling pairs.</summary>
    public static List<(string Wrong, string Right)> Pairs(string lines)
        => TextPolish.ParseMyWords(lines.Replace("\r\n", "\n"))
            .Select(kv => (kv.Key, kv.Value))
            .ToList();

    /// <summary>
    /// Blank and whitespace-only lines are dropped, so every edit also removes empty lines.
    /// </summary>
    private static IEnumerable<string> Lines(string s)
        => s.Replace("\r\n", "\n").Split('\n').Where(l => l.Trim().Length > 0);

    /// <summary>
    /// Only the first '=' splits, so a spelling holding '=' stays whole on the right.
    /// </summary>
    private static bool Same(string line, string wrong)
        => line.Split('=', 2)[0].Trim() == wrong.Trim();
}
