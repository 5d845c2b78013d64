using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace YiddishDesktop.Core;

public sealed record Feed(
    long Seq,                              // must never go down on this machine
    DateTime IssuedAt,                     // UTC
    string App,
    IReadOnlyList<FeedRelease> Releases,   // may include releases we already have — that's fine
    IReadOnlyList<FeedAsset> Assets,       // verbatim Velopack entries: PackageId/Version/Type/FileName/SHA256/SHA1/Size/path
    Version? MinVersion,
    IReadOnlyList<Version> Blocked,
    IReadOnlyList<DateOnly> QuietDates,    // Yom Tov; Sat/Sun/after-Erev handled by code
    string? Base)                          // where this feed lives; null = the build's default
{
    public FeedAsset? Full(Version v) => Assets.FirstOrDefault(a => a.Type == "Full" && a.Version == v);
    public FeedAsset? Asset(string fileName) => Assets.FirstOrDefault(a => a.FileName == fileName);
}

/// <summary>The one place that turns "bytes we fetched + signature" into a
/// trusted <see cref="Feed"/>, and keeps the byte contract in ONE place.</summary>
public static class SignedFeed
{
    public const string Format   = "yd-feed-v1";
    public const string AppId    = "ElnoNix.Desktop";
    public const string DefaultBase = "https://updates.example/desktop/updates/";
    public const string BeforeBase  = "https://legacy-updates.example/desktop/updates/";
    static readonly Regex SafeName = new(@"^[A-Za-z0-9][A-Za-z0-9._-]{0,120}$");
    static readonly Regex Hex64    = new(@"^[0-9a-f]{64}$");

    /// Exactly what was signed: bytes + fixed 11-byte preamble.
    public static byte[] Message(byte[] feed)
    {
        // The preamble is the format tag plus a newline, 11 ASCII bytes; the signature covers
        // preamble and feed bytes, so a signature made for another format does not verify here.
        var pref = Encoding.ASCII.GetBytes(Format + "\n");
        var msg  = new byte[pref.Length + feed.Length];
        new ReadOnlySpan<byte>(pref).CopyTo(msg);
        new ReadOnlySpan<byte>(feed).CopyTo(msg.AsSpan(pref.Length));
        return msg;
    }

    /// <summary>Try every key. Returns null when the sig is unreadable, when no key verifies it,
    /// or when the feed is under lastSeq / under builtMinSeq. out why explains.</summary>
    public static Feed? Check(byte[] feed, string sigFile, IReadOnlyList<byte[]> keys,
                              long lastSeq, long builtMinSeq, out string why)
    {
        why = "";
        byte[] sig;
        // A missing "sig" field, bad JSON or bad base64 all end up as no_signature, the same as a
        // wrong length.
        try { sig = Convert.FromBase64String((string?)JsonNode.Parse(sigFile)?["sig"] ?? ""); }
        catch { why = "no_signature"; return null; }
        // Ed25519 signatures are always 64 bytes; any other length is rejected before trying keys.
        if (sig.Length != 64) { why = "no_signature"; return null; }
        var msg = Message(feed);
        // Any one listed key verifying is enough, so a new key can be added alongside the old one.
        if (!keys.Any(k => Ed25519.Verify(k, msg, sig))) { why = "bad_signature"; return null; }
        // Parsing happens only after the signature verifies, so unsigned bytes never reach the
        // JSON reader.
        var f = Parse(feed, out why);
        if (f is null) return null;
        // The floor is the higher of the last seq seen and the built-in minimum; an equal seq
        // passes, so re-fetching the same feed is accepted.
        if (f.Seq < Math.Max(lastSeq, builtMinSeq)) { why = $"old_feed {f.Seq} < {Math.Max(lastSeq, builtMinSeq)}"; return null; }
        return f;
    }

    /// <summary>feed.json from bytes that are ALREADY verified.</summary>
    public static Feed? Parse(byte[] feed, out string why)
    {
        why = "";
        try
        {
            var n = JsonNode.Parse(feed) as JsonObject;
            if (n is null) { why = "not_json"; return null; }
            if ((string?)n["format"] != Format) { why = "wrong_format"; return null; }
            if ((string?)n["app"]    != AppId)  { why = "other_app"; return null; }
            // Seq must be a whole number of at least 1; a string, a fraction or zero gives no_seq.
            if (n["seq"] is not JsonValue sv || !sv.TryGetValue<long>(out var seq) || seq < 1) { why = "no_seq"; return null; }
            // A timestamp with no zone is read as UTC; a missing issued_at throws and is reported
            // as bad_feed.
            var issued = DateTime.Parse((string?)n["issued_at"] ?? "", null, System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal);

            // Releases. A percent that is not an int means 100.
            var releases = new List<FeedRelease>();
            foreach (var r in n["releases"]?.AsArray() ?? new JsonArray())
            {
                var ver = Version.Parse((string?)r!["version"]!);
                var ring = r["ring"] as JsonObject;
                var p = ring?["percent"] as JsonValue;
                // A percent that is present but not an int, or is absent, means 100; ints are
                // clamped to 0..100.
                int pct = p is not null && p.TryGetValue<int>(out var pi) ? Math.Clamp(pi, 0, 100) : 100;
                var devs = ring?["devices"]?.AsArray() ?? new JsonArray();
                // Device tags are lower-cased to match DeviceTag's hex output; empty entries are
                // dropped.
                var ids = devs.Select(d => (((string?)d) ?? "").ToLowerInvariant()).Where(d => d.Length > 0).ToList();
                var notes = new Dictionary<string, string>();
                if (r["notes"] is JsonObject no) foreach (var (k, v) in no) notes[k] = (((string?)v) ?? "").Trim();
                releases.Add(new FeedRelease(ver, pct, ids, notes));
            }

            // Assets: ONLY our AppId, only installable types, safe names, real hashes.
            var assets = new List<FeedAsset>();
            foreach (var a in n["assets"]?.AsArray() ?? new JsonArray())
            {
                var file  = (string?)a!["FileName"];
                var asset = new FeedAsset((string?)a["PackageId"]!, Version.Parse((string?)a["Version"]!), (string?)a["Type"]!,
                    file!, ((string?)a["SHA256"] ?? "").ToLowerInvariant(), ((string?)a["SHA1"] ?? "").ToLowerInvariant(),
                    (long)a["Size"]!, (string?)a["path"] ?? file!, ((string?)a["ContentSHA256"] ?? "").ToLowerInvariant());
                // One bad asset rejects the whole feed rather than just skipping that asset.
                if (asset.PackageId != AppId
                    || asset.Type is not ("Full" or "Delta")
                    || !SafeName.IsMatch(asset.FileName) || !SafeName.IsMatch(asset.Path)
                    || !Hex64.IsMatch(asset.Sha256) || asset.Size <= 0)
                { why = "bad_asset " + asset.FileName; return null; }
                assets.Add(asset);
            }
            var minStr = (string?)n["min_version"];
            var min = minStr is { Length: > 0 } ? Version.Parse(minStr) : null;
            var blocked = (n["blocked_versions"]?.AsArray() ?? new JsonArray()).Select(b => Version.Parse((string?)b!)).ToList();
            var quiet = (n["quiet_dates"]?.AsArray() ?? new JsonArray()).Select(d => DateOnly.ParseExact((string?)d!, "yyyy-MM-dd")).ToList();
            var baseStr = (string?)n["base"];
            // A base that is not https or lacks a trailing slash becomes null, meaning the build's
            // default is used.
            var baseUrl = baseStr is { Length: > 0 } && baseStr.StartsWith("https://") && baseStr.EndsWith("/") ? baseStr : null;
            return new Feed(seq, issued, AppId, releases, assets, min, blocked, quiet, baseUrl);
        }
        catch (Exception e) { why = "bad_feed " + e.GetType().Name; return null; }
    }
}
