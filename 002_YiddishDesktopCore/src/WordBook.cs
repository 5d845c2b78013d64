using System.Globalization;

namespace YiddishDesktop.Core;

/// <summary>The rows of the words screen, in display order, with each one's origin.</summary>
public static class WordBook
{
    public sealed record Row(string Wrong, string Right, WordOrigin? From);

    /// <summary>
    /// Newest first; words with no known origin after them. On a tie the later line
    /// in the file comes first.
    /// </summary>
    public static List<Row> Ordered(string lines, IReadOnlyDictionary<string, WordOrigin> from)
        => MyWordsText.Pairs(lines)
            .Select((p, i) => (p, i, from: from.TryGetValue(p.Wrong, out var o) ? o : null))
            .ToList()
            .OrderByDescending(x => x.from?.At ?? DateTime.MinValue).ThenByDescending(x => x.i)
            .Select(x => new Row(x.p.Wrong, x.p.Right, x.from))
            .ToList();

    /// <summary>
    /// The origins after a save (or Undo, or Remove): the word just made — by which way,
    /// and whether it came after the term switch (<paramref name="afterTerms"/>, only for a
    /// word that wasn't already in <paramref name="beforeLines"/>) — and the words of the file
    /// after (which is what a delete drops). Imports never count as after it.
    /// </summary>
    public static Dictionary<string, WordOrigin> Record(
        IReadOnlyDictionary<string, WordOrigin> from, string lines, string wrong,
        string how, DateTime at, bool afterTerms = false, string? beforeLines = null)
    {
        // Origins of words no longer in the file are dropped here, so a delete clears them.
        var kept = Keep(from, lines);
        var w = wrong.Trim();
        // This new origin never copies Mark or MarkAt from the old one.
        kept[w] = new WordOrigin
        {
            How = WordWays.Known(how), At = at,
            AfterTerms = afterTerms && WordWays.Known(how) != WordWays.Import
                && (beforeLines is null
                    || !TextPolish.ParseMyWords(beforeLines.Replace("\r\n", "\n")).ContainsKey(w)),
        };
        return kept;
    }

    /// <summary>The origins of the words still in the file.</summary>
    public static Dictionary<string, WordOrigin> Keep(IReadOnlyDictionary<string, WordOrigin> from, string lines)
    {
        var have = TextPolish.ParseMyWords(lines.Replace("\r\n", "\n"));
        // Copies are made so changes to the result never touch the caller's origins.
        return from.Where(kv => have.ContainsKey(kv.Key))
            .ToDictionary(kv => kv.Key, kv => new WordOrigin
            { How = kv.Value.How, At = kv.Value.At, AfterTerms = kv.Value.AfterTerms,
              Mark = kv.Value.Mark, MarkAt = kv.Value.MarkAt });
    }

    /// <summary>The word when it was made, for a hover — “just now”, “today”, “yesterday”, “Tuesday”, “8 Mar”.</summary>
    public static string When(DateTime at, DateTime now)
    {
        // A time up to a minute ahead still reads "just now", to allow for small clock skew.
        if (now - at < TimeSpan.FromMinutes(10) && at <= now.AddMinutes(1)) return "just now";
        if (at.Date == now.Date) return "today";
        if (at.Date == now.Date.AddDays(-1)) return "yesterday";
        // Only the five days before yesterday get a weekday name, so no weekday shows twice.
        if (at.Date > now.Date.AddDays(-7) && at.Date < now.Date) return at.DayOfWeek.ToString();
        return at.ToString("d MMM", CultureInfo.InvariantCulture);
    }

    /// <summary>Made in the last day — what carries the “New” tag.</summary>
    public static bool IsNew(Row r, DateTime now)
        => r.From is { } o && now - o.At < TimeSpan.FromDays(1);
}
