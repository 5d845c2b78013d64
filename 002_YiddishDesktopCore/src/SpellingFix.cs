using System.Linq;

namespace YiddishDesktop.Core;

/// Spelling corrections: a text as written and the same text as the user
/// corrected it, differing in exactly one word.
public static class SpellingFix
{
    /// Characters that edge a word but are not part of it.
    private static readonly char[] Edge =
        ['.', ',', '?', '!', ':', ';', '"', '\'', '(', ')', '״', '׳', '-', '–', '—'];

    /// The index of the single word that changed, or -1 when the pair is
    /// not a correction.
    public static int At(string dictated, string now)
    {
        // Find guarantees equal word counts and exactly one differing word, so n[k] is in range.
        if (Find(dictated, now) == null)
        {
            return -1;
        }
        // A null separator splits on any whitespace, the same way Find splits.
        string[] d = dictated.Split((char[])null!, StringSplitOptions.RemoveEmptyEntries);
        string[] n = now.Split((char[])null!, StringSplitOptions.RemoveEmptyEntries);
        for (int k = 0; k < d.Length; k++)
        {
            if (d[k] != n[k])
            {
                return k;
            }
        }
        return -1;
    }

    /// The corrected pair (was, now), or null when the pair is not a
    /// correction: the same words in the same order, apart in exactly one word.
    public static (string Was, string Now)? Find(string dictated, string now)
    {
        string[] d = dictated.Split((char[])null!, StringSplitOptions.RemoveEmptyEntries);
        string[] n = now.Split((char[])null!, StringSplitOptions.RemoveEmptyEntries);
        // An empty dictation never counts as a correction.
        if (d.Length == 0 || d.Length != n.Length)
        {
            return null;
        }
        int at = -1;
        for (int k = 0; k < d.Length; k++)
        {
            if (d[k] == n[k])
            {
                continue;
            }
            if (at >= 0)
            {
                return null;
            }
            at = k;
        }
        if (at < 0)
        {
            return null;
        }
        // Edge characters are trimmed only at the ends; inner hyphens and quotes stay. "colour,"
        // versus "color." gives ("colour", "color").
        string was = d[at].Trim(Edge), now2 = n[at].Trim(Edge);
        // A one-character original is rejected, as is a word that differs only in edge marks, e.g.
        // "word," versus "word.".
        if (was.Length < 2 || now2.Length < 1 || was == now2
            || was.Contains('=') || now2.Contains('='))
        {
            return null;
        }
        // Both sides must be letter words — numbers and signs are text edits,
        // not spelling ones.
        if (!was.Any(char.IsLetter) || !now2.Any(char.IsLetter))
        {
            return null;
        }
        return (was, now2);
    }
}
