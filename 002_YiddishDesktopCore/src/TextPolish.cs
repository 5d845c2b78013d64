using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace YiddishDesktop.Core;

/// <summary>
/// Cleans up a transcript before it is typed: filler sounds, voice commands, the user's own
/// spellings and snippets.
/// </summary>
public sealed class TextPolish
{
    /// <summary>Filler sounds, dropped when CleanUp is on.</summary>
    static readonly HashSet<string> Fillers = new(StringComparer.OrdinalIgnoreCase)
    {
        "אה", "אהה", "אהם", "אמ", "אממ", "עה", "עהם", "עם",
        "uh", "uhm", "um", "umm", "hmm", "er", "erm",
    };

    /// <summary>Transcripts that, said on their own, are a scratch command.</summary>
    static readonly string[][] Scratch =
    {
        new[] { "אויסמעקן" },
        new[] { "מעק", "אויס" },
        new[] { "scratch", "that" },
        new[] { "delete", "that" },
    };

    public bool CleanUp { get; set; } = true;

    /// <summary>
    /// When off, punctuation is taken out, except where it stands between digits:
    /// "4,294" and "3.14" keep theirs.
    /// </summary>
    public bool Punctuation { get; set; } = true;

    /// <summary>The user's own words for a new line and for a new paragraph.</summary>
    public string NewLineWords { get; set; } = "";
    public string ParagraphWords { get; set; } = "";

    /// <summary>The user's own words for a scratch command; see IsScratchPiece.</summary>
    public string ScratchWords { get; set; } = "";

    /// <summary>
    /// The user's own spellings: what is heard, then how it is written. A pair applies only
    /// where Hearing.PairMayApply allows it.
    /// </summary>
    public IReadOnlyDictionary<string, string> MyWords { get; set; } = new Dictionary<string, string>();
    public bool SoundsLikeOn { get; set; } = true;

    /// <summary>Passed on to Hearing.PairMayApply when a pair from MyWords is checked.</summary>
    public string Hears { get; set; } = "";

    /// <summary>Whole transcripts replaced by a stored text, keyed by SnippetKey.</summary>
    public IReadOnlyDictionary<string, string> Snippets { get; set; } = new Dictionary<string, string>();

    /// <summary>
    /// The built-in voice commands: the words, the text they insert, and whether they may
    /// stand anywhere rather than only at the end.
    /// </summary>
    static readonly (string[] Tokens, string Insert, bool Below)[] Commands =
    {
        (new[] { "נייע", "שורה" }, "\n", true),
        (new[] { "new", "line" }, "\n", true),
        (new[] { "נייער", "פאראגראף" }, "\n\n", true),
        (new[] { "new", "paragraph" }, "\n\n", true),
    };

    /// <summary>The built-in commands, then the user's own words for a new line and a new paragraph.</summary>
    IEnumerable<(string[] Tokens, string Insert, bool Below)> AllCommands()
    {
        foreach (var c in Commands)
        {
            yield return c;
        }

        var nl = Own(NewLineWords);
        // Empty or punctuation-only user words add no command, so an empty phrase can never match.
        if (nl.Length > 0)
        {
            yield return (nl, "\n", true);
        }

        var par = Own(ParagraphWords);
        if (par.Length > 0)
        {
            yield return (par, "\n\n", true);
        }
    }

    public static string SnippetKey(string said)
    {
        return string.Join(' ', said.Split((char[])null!, StringSplitOptions.RemoveEmptyEntries)
            .Select(Bare).Where(w => w.Length > 0));
    }

    static string[] Own(string s)
    {
        return s.Split((char[])null!, StringSplitOptions.RemoveEmptyEntries).Select(Bare).Where(w => w.Length > 0).ToArray();
    }

    static string Bare(string w)
    {
        // Trims Latin and Hebrew quote and punctuation marks at the edges only; marks inside a
        // word stay.
        return w.Trim('.', ',', '!', '?', ':', ';', '"', '\'', '״', '׳').ToLowerInvariant();
    }

    /// <summary>Whether a whole transcript is a scratch command.</summary>
    public static bool IsScratch(string text)
    {
        // Splits on spaces only, and empty words after trimming stay in, so a stray "," makes the
        // sequence miss.
        string[] all = text.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(Bare).ToArray();
        return Scratch.Any(s => s.SequenceEqual(all));
    }

    /// <summary>Whether a whole transcript is a scratch command, the user's own words included.</summary>
    public bool IsScratchPiece(string text)
    {
        if (IsScratch(text))
        {
            return true;
        }

        string[] own = Own(ScratchWords);
        // An empty ScratchWords never matches, so blank text cannot count as a scratch command.
        return own.Length > 0 && own.SequenceEqual(Own(text));
    }

    public string Apply(string text)
    {
        return ApplyTracked(text).Text;
    }

    public Tracked ApplyTracked(string text)
    {
        // The key is the transcript split on any whitespace, punctuation trimmed and lower-cased,
        // so "Sign off." and "sign off" find the same snippet.
        if (Snippets.Count > 0 && Snippets.TryGetValue(SnippetKey(text), out var snippet))
        {
            // A snippet replaces the whole transcript, so none of its tokens comes from a spoken
            // word.
            return new Tracked(snippet, Enumerable.Repeat(-1, EasyFix.Tokens(snippet).Length).ToArray());
        }

        List<string> words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
        List<string> output = new();
        List<int> from = new();
        for (int i = 0; i < words.Count; i++)
        {
            string bare = Bare(words[i]);
            // Fillers are checked before commands, so a filler is dropped even when it starts a
            // command phrase.
            if (CleanUp && Fillers.Contains(bare))
            {
                continue;
            }

            // The first matching command wins, so built-in commands go before the user's own; a
            // command with Below false matches only at the end of the transcript.
            var cmd = AllCommands().FirstOrDefault(c =>
                i + c.Tokens.Length <= words.Count
                && c.Tokens.Select((s, k) => Bare(words[i + k]) == s).All(x => x)
                && (c.Below || i + c.Tokens.Length == words.Count));
            if (cmd.Tokens != null)
            {
                // A command at the very start, with nothing before it, becomes a token of its own
                // with no origin.
                if (output.Count > 0)
                {
                    // A command glues its line break onto the previous word, dropping a trailing
                    // period or comma first, so "done. new line" gives "done\n".
                    output[^1] = output[^1].TrimEnd('.', ',') + cmd.Insert;
                }
                else if (cmd.Insert.StartsWith('\n'))
                {
                    output.Add(cmd.Insert);
                    from.Add(-1);
                }

                // Skips the rest of the command's words; the loop's own increment covers the last
                // one.
                i += cmd.Tokens.Length - 1;
                continue;
            }

            string word = words[i];
            if (MyWords.Count > 0)
            {
                string plain = word.Trim('.', ',', '!', '?', ':', ';');
                if (MyWords.TryGetValue(plain, out var mine))
                {
                    if (Hearing.PairMayApply(plain, mine, Hearing.YiddishAround(words, i), Hears))
                    {
                        // Only the bare part is swapped, so punctuation around the word stays
                        // where it was.
                        word = word.Replace(plain, mine);
                    }
                }
                else if (SoundsLikeOn && plain.Length > 0)
                {
                    // The join is tried only when the first word carries no punctuation, so a word
                    // ending a sentence is never merged with the next.
                    if (word == plain && i + 1 < words.Count)
                    {
                        string next = words[i + 1].Trim('.', ',', '!', '?', ':', ';');
                        if (next.Length >= 2 && plain.Length >= 2
                            && Hearing.ScriptOf(next) != Hearing.Script.Latin
                            && !MyWords.ContainsKey(next)
                            && !SoundsLike.IsShort(plain) && !SoundsLike.IsShort(next)
                            && SoundsLike.Find(plain, MyWords, false) == null
                            && SoundsLike.Find(next, MyWords, false) == null)
                        {
                            // Two adjacent words that match nothing alone are tried joined, so a
                            // spelling heard as two parts can still be found; both are consumed
                            // and marked -1.
                            string? joined = SoundsLike.Find(plain + next, MyWords, true);
                            if (joined != null)
                            {
                                output.Add(words[i + 1].Replace(next, joined));
                                from.Add(-1);
                                i++;
                                continue;
                            }
                        }
                    }

                    string? like = SoundsLike.Find(plain, MyWords, false);
                    if (like != null)
                    {
                        word = word.Replace(plain, like);
                    }
                }
            }

            output.Add(word);
            // A word rewritten by MyWords or SoundsLike no longer equals its input, so it is
            // marked -1 rather than pointing at the word it replaced.
            from.Add(word == words[i] ? i : -1);
        }

        string result = string.Join(' ', output);
        if (CleanUp)
        {
            result = Regex.Replace(result, @"\s+([.,!?:;])", "$1");
        }

        if (!Punctuation)
        {
            // Strips runs of punctuation unless a digit follows or precedes, so "4,294" keeps its
            // comma; dropping a mark can leave a double space, collapsed once here.
            result = Regex.Replace(result, @"(?<!\d)[.,!?:;]+|[.,!?:;]+(?!\d)", "").Replace("  ", " ").Trim(' ');
        }

        List<(string Core, int From)> pieces = new();
        for (int y = 0; y < output.Count; y++)
        {
            string[] tokens = EasyFix.Tokens(output[y]);
            foreach (string token in tokens)
            {
                // A word that became several tokens, such as one ending in an inserted "\n", gives
                // each token -1, since no single token stands for the input word.
                pieces.Add((EasyFix.CoreOf(token), tokens.Length == 1 ? from[y] : -1));
            }
        }

        string[] fin = EasyFix.Tokens(result);
        int[] origin = Enumerable.Repeat(-1, fin.Length).ToArray();
        var kept = pieces.Where(x => x.Core.Length > 0).ToList();
        var slots = Enumerable.Range(0, fin.Length).Where(k => EasyFix.CoreOf(fin[k]).Length > 0).ToList();
        // Origins are mapped only when the non-empty token cores line up one to one; if cleanup
        // changed the count, every token keeps -1 rather than risk a wrong index.
        if (kept.Count == slots.Count)
        {
            for (int k = 0; k < slots.Count; k++)
            {
                // A slot whose core differs from the piece in the same position keeps -1, so a
                // changed word is never credited to an input word.
                if (kept[k].Core == EasyFix.CoreOf(fin[slots[k]]))
                {
                    origin[slots[k]] = kept[k].From;
                }
            }
        }

        return new Tracked(result, origin);
    }

    /// <summary>
    /// What ApplyTracked returns: the text Apply produces, plus for each token of it the
    /// index of the input word it came from, or -1.
    /// </summary>
    public sealed record Tracked(string Text, int[] Origin);

    /// <summary>Reads "heard = written" lines into a map; lines without both sides are skipped.</summary>
    public static Dictionary<string, string> ParseMyWords(string lines)
    {
        Dictionary<string, string> map = new();
        // Splits on the first '=' only, so the written side may itself hold '='; a later line for
        // the same heard word overwrites an earlier one.
        foreach (string line in lines.Split('\n'))
        {
            string[] p = line.Split('=', 2);
            if (p.Length != 2)
            {
                continue;
            }

            string name = p[0].Trim();
            if (name == null || name.Length == 0)
            {
                continue;
            }

            string @out = p[1].Trim();
            if (@out == null || @out.Length == 0)
            {
                continue;
            }

            map[name] = @out;
        }

        return map;
    }
}
