using System.Text.Json.Nodes;

namespace YiddishDesktop.Core;

/// <summary>Server-pushed advisory read from the <c>server_app_news</c> member of the server defaults.
/// <c>FeedSeq</c> is the server's announcement counter; <c>MinVersion</c> is the minimum app version
/// the server asks for. Both null/0 when the server sends neither
/// (see <see cref="ServerAppNews.From"/>: a malformed member → absent, never an update).</summary>
public sealed record ServerAppNews(long FeedSeq, Version? MinVersion)
{
    /// <summary>null-object from the decoded <c>server_app_news</c> member; null when absent/empty/
    /// unparseable (a member with neither field is not an announcement).</summary>
    public static ServerAppNews? From(JsonNode? n)
    {
        if (n is not JsonObject o) return null;
        // Only a positive whole number counts; a missing, non-numeric, zero or negative feed_seq
        // becomes 0.
        var feed = o["feed_seq"] is JsonValue fv && fv.TryGetValue<long>(out var fq) && fq > 0 ? fq : 0;
        Version? minv = null;
        var ms = (string?)o["min_version"];
        if (ms is { Length: > 0 } && Version.TryParse(ms, out var mv)) minv = mv;
        // Returning null when neither field is set keeps "no announcement" separate from a zeroed
        // record, so callers only see a record that carries a counter or a version.
        return feed == 0 && minv is null ? null : new ServerAppNews(feed, minv);
    }
}

/// <summary>Split usage bucket: the free allowance and what is left of it and of the day, plus the
/// server's defaults for this account. <see cref="Defaults"/> is null when the server attaches nothing.</summary>
public sealed record SplitUsage(double FreeSeconds, double FreeLeftSeconds, double DayLeftSeconds,
    long UnlimitedUntil = 0, bool BetaFree = false, ServerDefaults? Defaults = null)
{
    public int FreeMinutes => (int)Math.Round(FreeSeconds / 60.0);       // server window allowance
    /// <summary>
    /// Negative remainders clamp to 0 and partial minutes round down, so 119 seconds left shows 1
    /// minute.
    /// </summary>
    public int FreeMinutesLeft => (int)Math.Floor(Math.Max(0, FreeLeftSeconds) / 60.0);

    public static SplitUsage? Parse(string? json)
    {
        // Any parse or cast failure, such as a string where a number belongs, yields null rather
        // than a partial record.
        try
        {
            // Both free fields are required, so a body lacking either is rejected outright instead
            // of read as a zero allowance.
            if (JsonNode.Parse(json ?? "") is not JsonObject o || o["free_left_seconds"] is null || o["free_seconds"] is null)
                return null;
            return new SplitUsage((double)o["free_seconds"]!, (double)o["free_left_seconds"]!,
                (double?)o["day_left_seconds"] ?? 0, (long?)o["unlimited_until"] ?? 0,
                (bool?)o["beta_free"] ?? false, ServerDefaults.From(o["defaults"]));
        }
        catch (Exception)
        {
            return null;
        }
    }
}

/// <summary>The public key used for the split signature check.</summary>
public static class SplitKeys
{
    // The Ed25519 PUBLIC key (hex). Public by design = inside every copy shipped to people;
    // the matching private key never leaves the server.
    public const string PublicHex = "ce25e877ffc4424e07e21b69906d237e2a0ff93c11cb38e701f06c7ef175dad1";
    /// <summary>
    /// A fresh array is built on each read.
    /// </summary>
    public static byte[] Public => Convert.FromHexString(PublicHex);
}
