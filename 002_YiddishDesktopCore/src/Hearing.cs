namespace YiddishDesktop.Core;

/// <summary>Which language the listener hears, and the script tests that go with it.</summary>
public static class Hearing
{
    /// <summary>The reading is guessed from the context; this is the default.</summary>
    public const string Auto = "";

    public const string Yiddish = "yi";

    public const string English = "en";

    /// <summary>The saved setting as one of the three values; anything
    /// else is Auto.</summary>
    public static string Norm(string? v)
        => v == Yiddish || v == English ? v : Auto;

    /// <summary>The setting as it takes effect: Auto when the setting is
    /// not offered.</summary>
    public static string Effective(string? pick, bool offered)
        => offered ? Norm(pick) : Auto;

    /// <summary>The header value to send: none for Auto, and only on the
    /// split/write and split/audio endpoints.</summary>
    public static string? Header(string? hears, string path)
    {
        var h = Norm(hears);
        // Suffix test, so a path with a query string after it gets no header.
        return h.Length > 0 && (path.EndsWith("split/write") || path.EndsWith("split/audio")) ? h : null;
    }

    /// <summary>The script a token is written in. Digits and punctuation are
    /// neither, and never count either way.</summary>
    public static Script ScriptOf(string w)
    {
        bool heb = false, lat = false;
        foreach (var c in w)
        {
            if (char.IsLetter(c))
            {
                // Hebrew block and Alphabetic Presentation Forms; a token with any Hebrew letter
                // counts as Hebrew even when Latin letters are mixed in.
                if (c is (>= '\uFB1D' and <= '\uFB4F') or (>= '\u0590' and <= '\u05FF')) heb = true;
                else if (c is (>= 'A' and <= 'Z') or (>= 'a' and <= 'z') or (>= '\u00C0' and <= '\u024F')) lat = true;
            }
        }
        // Hebrew wins over Latin in a mixed token.
        return heb ? Script.Hebrew : lat ? Script.Latin : Script.None;
    }

    /// <summary>The clause is English and nothing else: at least four
    /// Latin-script words, and no Hebrew-script one at all.</summary>
    public static bool IsEnglishClause(IEnumerable<string> words)
    {
        var latin = 0;
        foreach (var w in words)
            switch (ScriptOf(w))
            {
                // A single Hebrew-script word makes the whole clause not English.
                case Script.Hebrew: return false;
                case Script.Latin: latin++; break;
            }
        // Fewer than four Latin words is too little to call the clause English; an empty clause is
        // not English.
        return latin >= 4;
    }

    /// <summary>Is the word at <paramref name="i"/> set in Yiddish, given
    /// the words around it? Yes if a neighbour is in Hebrew script, or if no
    /// word in the clause is and the clause is not plainly English.</summary>
    public static bool YiddishAround(IReadOnlyList<string> words, int i)
    {
        if (i > 0 && ScriptOf(words[i - 1]) == Script.Hebrew)
            return true;
        if (i + 1 < words.Count && ScriptOf(words[i + 1]) == Script.Hebrew)
            return true;
        // With no Hebrew neighbour, a clause with no Hebrew word is Yiddish unless it is plainly
        // English; an empty list gives true.
        return !words.Any(w => ScriptOf(w) == Script.Hebrew) && !IsEnglishClause(words);
    }

    /// <summary>Whether a pair may apply to this typing: always, unless it
    /// would turn Latin-script typing into Hebrew script while English is
    /// heard or no Yiddish is around it.</summary>
    public static bool PairMayApply(string typed, string right, bool yiddishAround, string hears)
        => ScriptOf(typed) != Script.Latin
           || ScriptOf(right) != Script.Hebrew
           || Norm(hears) != English & yiddishAround;

    /// <summary>What the settings page offers, and in what order:
    /// (setting, display name).</summary>
    public static readonly (string Id, string Name)[] Choices =
    {
        (Auto, "Auto"),
        (Yiddish, "Yiddish"),
        (English, "English"),
    };

    public enum Script { None, Hebrew, Latin }
}
