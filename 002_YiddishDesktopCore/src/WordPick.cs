using System;
using System.Collections.Generic;
using System.Linq;

namespace YiddishDesktop.Core;

// How Wrong=Right is hung on a word the user picked on the page: the letters picked, tidied,
// and the guess to offer first — the nearest word recently heard. Pure, so it is testable.
public static class WordPick
{
    /// <summary>
    /// Includes Hebrew geresh and gershayim and typographic quotes and dashes, so they are trimmed
    /// like ASCII punctuation.
    /// </summary>
    static readonly char[] Edge = ['.', ',', '?', '!', ':', ';', '"', '\'', '(', ')', '[', ']', '״', '׳', '-', '–', '—', '…', '“', '”', '„', '«', '»'];

    /// Whether Save may run at all for a pre-filled pair.
    public static bool CanSave(string wrong, string right)
        => wrong.Trim().Length > 0 && right.Trim().Length > 0
           && wrong.Trim() != right.Trim() && !wrong.Contains('=') && !right.Contains('=');

    /// The selection tidied: edge punctuation trimmed off each word, words joined by single spaces;
    /// null when it is empty, longer than 40, holds '=' or a line break, is more than three words,
    /// or has no letter at all.
    public static string? Clean(string sel)
    {
        // A null selection is refused outright; other methods here expect non-null strings.
        if (sel is null) return null;
        var s = string.Join(' ', sel.Split(null as char[], StringSplitOptions.RemoveEmptyEntries)
                                    .Select(w => w.Trim(Edge)).Where(w => w.Length > 0));
        // The line-break test looks at the raw selection because splitting on whitespace would
        // already have removed it.
        if (s.Length == 0 || s.Length > 40 || s.Contains('=') || sel.Contains('\n')
            || s.Count(c => c == ' ') > 2 || !s.Any(char.IsLetter)) return null;
        return s;
    }

    /// The whole word the cursor is resting in or on: a run of letters, digits and the quote, dash
    /// and geresh marks that belong to a word; null when there is no word there.
    public static string? WordAt(string text, int at)
    {
        // Word-internal quotes, maqaf and geresh keep Hebrew abbreviations such as those with
        // gershayim whole.
        static bool In(char c) => char.IsLetterOrDigit(c) || "\"'-־׳״".IndexOf(c) >= 0;
        if (string.IsNullOrEmpty(text) || at < 0) return null;
        // A cursor at or past the end is pulled onto the last character.
        at = Math.Min(at, text.Length - 1);
        if (!In(text[at]) && at > 0 && In(text[at - 1])) at--;   // a cursor just past a word's end
        if (!In(text[at])) return null;
        int a = at, b = at;
        while (a > 0 && In(text[a - 1])) a--;
        while (b < text.Length - 1 && In(text[b + 1])) b++;
        // The found run still goes through Clean, so edge quotes and dashes are trimmed and a run
        // of digits alone gives null.
        return Clean(text[a..(b + 1)]);
    }

    /// Correcting the web: the word picked → (what was heard, what you were trying to say). <c>heard</c>
    /// is the nearest word within a small edit distance in the recent lines, or the picked word itself
    /// when it appears there or nothing is near; <c>right</c> is always the picked word.
    public static (string Heard, string Right) Prefill(string picked, IEnumerable<string> recentNewestFirst)
    {
        // Short words allow one edit, longer ones two; a picked word of length 3 matches only at
        // distance 1.
        int slack = picked.Length <= 3 ? 1 : 2;
        string? best = null; int bestD = int.MaxValue;
        foreach (var line in recentNewestFirst.Take(20))
            foreach (var w in line.Split(null as char[], StringSplitOptions.RemoveEmptyEntries))
            {
                var c = w.Trim(Edge);
                if (c.Length < 2) continue;
                // An exact match anywhere means the word was heard correctly, so it ends the
                // search at once.
                if (c == picked) return (picked, picked);
                int d = Distance(c, picked);
                // Strict less-than keeps the earliest match among ties, which is the newest line.
                if (d <= slack && d < bestD) { best = c; bestD = d; }
            }
        return best is null ? (picked, picked) : (best, picked);
    }

    public static int Distance(string a, string b)
    {
        // Beyond slack anyway, so any value above 2 serves; the real distance is skipped.
        if (Math.Abs(a.Length - b.Length) > 2) return 3;
        var prev = new int[b.Length + 1]; var cur = new int[b.Length + 1];
        for (int j = 0; j <= b.Length; j++) prev[j] = j;
        for (int i = 1; i <= a.Length; i++)
        {
            cur[0] = i;
            for (int j = 1; j <= b.Length; j++)
                cur[j] = Math.Min(Math.Min(prev[j] + 1, cur[j - 1] + 1), prev[j - 1] + (a[i - 1] == b[j - 1] ? 0 : 1));
            (prev, cur) = (cur, prev);
        }
        // After the final swap prev holds the last computed row.
        return prev[b.Length];
    }
}
