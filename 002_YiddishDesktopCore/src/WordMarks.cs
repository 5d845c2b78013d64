using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using static System.Convert;

namespace YiddishDesktop.Core;

/// The signature on a remembered word's place line — the only thing let through is what our own
/// key signed, so a word cannot be conjured by hand and sent away. Pure so the promise is testable.
public static class WordMarks
{
    /// The stamp: HMAC-SHA256 of "ydw1|computer|gen|wrong|right|ticksUtc", base64.
    public static string Sign(byte[] k, string computer, int gen, string wrong, string right, long atTicksUtc)
        => ToBase64String(HMACSHA256.HashData(k, Encoding.UTF8.GetBytes($"ydw1|{computer}|{gen}|{wrong}|{right}|{atTicksUtc}")));

    /// The token a gravestone lists instead of the word itself: the first 22 characters of the
    /// base64 HMAC of the trimmed word.
    public static string Tomb(byte[] k, string s)
        => ToBase64String(HMACSHA256.HashData(k, Encoding.UTF8.GetBytes("ydt1|" + s.Trim()))).Substring(0, 22);

    static bool Valid(string w, string r, WordOrigin o, State s)
    {
        // A line with no mark or no mark time never validates, so it can be neither shared nor
        // spared a gravestone.
        if (o?.Mark is not { } m || o.MarkAt is not { } at) return false;
        // The comparison runs in constant time over the decoded bytes; a mark that is not valid
        // base64 counts as not holding rather than throwing.
        try { return CryptographicOperations.FixedTimeEquals(FromBase64String(m), FromBase64String(Sign(s.Key, s.Computer, s.Gen, w, r, at.Ticks))); }
        catch (FormatException) { return false; }
    }

    /// The pairs that may be lent to the crowd: each line whose origin is known, not imported, whose
    /// mark holds under this key and was made no earlier than when the key was agreed. None at all
    /// unless training is on and the key has been agreed.
    public static List<Pair> Eligible(string lines, IReadOnlyDictionary<string, WordOrigin> from, State s)
    {
        var list = new List<Pair>();
        // Without training on and an agreed time, the list is empty even when every mark holds.
        if (!s.Trains || s.AgreedAtUtc is not { } stood) return list;
        foreach (var (w, r) in MyWordsText.Pairs(lines ?? ""))
            if (from.TryGetValue(w, out var o) && WordWays.Known(o.How) != "import" && Valid(w, r, o, s)
                && !(o.MarkAt < stood))
                list.Add(new(w, r, WordWays.Known(o.How), new DateTimeOffset(DateTime.SpecifyKind(o.MarkAt!.Value, DateTimeKind.Utc)).ToUnixTimeSeconds()));
        return list;
    }

    /// The gravestones: those given, plus one for each side of every line whose mark does not hold,
    /// in ordinal order.
    public static List<string> Tombs(IEnumerable<string> tombs, string lines, IReadOnlyDictionary<string, WordOrigin> from, State s)
    {
        // Duplicates collapse here, so a word already buried or buried from both sides appears
        // once.
        var set = new HashSet<string>(tombs ?? []);
        foreach (var (w, r) in MyWordsText.Pairs(lines ?? ""))
            if (!Valid(w, r, from.TryGetValue(w, out var o) ? o : null, s))
                { set.Add(Tomb(s.Key, w)); set.Add(Tomb(s.Key, r)); }
        // Ordinal order keeps the output stable across cultures and runs.
        return [.. set.Order(StringComparer.Ordinal)];
    }

    /// The place line to write for an edit, with its time — or none: when not training, before the key
    /// was agreed, for an import, with an empty side, when the wrong word is already listed, or when
    /// either side is among the gravestones. The stamp is made now.
    public static (string? Stamp, DateTime? MarkAt) StampFor(string beforeLines, IEnumerable<string> tombs, string wrong, string right, string how, DateTime nowUtc, State s)
    {
        // Sides are trimmed before signing, so the stamp covers the trimmed words that validation
        // will later see.
        wrong = wrong.Trim(); right = right.Trim();
        // A non-UTC time is refused, since its ticks would sign a different instant than the one
        // stored as MarkAt.
        if (nowUtc.Kind != DateTimeKind.Utc || !s.Trains || s.AgreedAtUtc is not { } stood || nowUtc < stood
            || WordWays.Known(how) == "import" || wrong == "" || right == "") return (null, null);
        // Only a new wrong word gets a stamp; re-editing an existing line yields none.
        if (TextPolish.ParseMyWords((beforeLines ?? "").Replace("\r\n", "\n")).ContainsKey(wrong)) return (null, null);
        // A non-collection enumerable is copied once so the two Contains checks do not enumerate
        // it twice.
        var t = tombs as ICollection<string> ?? [.. tombs ?? []];
        return t.Contains(Tomb(s.Key, wrong)) || t.Contains(Tomb(s.Key, right)) ? (null, null) : (Sign(s.Key, s.Computer, s.Gen, wrong, right, nowUtc.Ticks), nowUtc);
    }

    /// <summary>
    /// Key, Computer and Gen all enter every stamp, so changing any of them invalidates all earlier
    /// marks.
    /// </summary>
    public sealed record State(byte[] Key, string Computer, int Gen, DateTime? AgreedAtUtc, bool Trains);
    public sealed record Pair(string W, string R, string How, long At);

    /// An order-independent SHA-256 of the pairs, as lowercase hex.
    public static string Hash(IEnumerable<(string W, string R)> pairs)
        => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(string.Join("\n", pairs.Select(p => p.W + "\u001F" + p.R).Order(StringComparer.Ordinal))))).ToLowerInvariant();
}
