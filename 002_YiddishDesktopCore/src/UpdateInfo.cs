using System.Text.Json.Nodes;

namespace YiddishDesktop.Core;

/// <summary>
/// The small question every copy asks: is there a newer Yiddish Desktop, where is it, and what's
/// its fingerprint? A tiny manifest, latest.json, sits in the hidden folder next to the one whole
/// installer per release:
///   {"version":"4.1.2","url":"YiddishDesktop-Test.exe","sha256":"⟨64 hex⟩","size":34500000,"notes":"…"}
///
/// A flavour may bring its own "urls", "sha256s" and "sizes" entries, which win over the plain
/// ones. Unknown top-level keys are ignored; a manifest without an https address, a 64-digit
/// fingerprint and a positive size is refused.
/// </summary>
public sealed record UpdateInfo(Version Version, string Url, string Sha256, long Size, string Notes)
{
    /// <summary>Every tester download goes to ONE page.</summary>
    public const string DownloadPage = "https://updates.example/desktop/";

    /// <summary>
    /// "v7b-" + the first 24 hex digits of SHA-256 over the UTF-8 password, on the download page
    /// (a build may name another).
    /// </summary>
    public static string HiddenFolder(string password, string page = DownloadPage) =>
        page + "v7b-" +
        Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(
            System.Text.Encoding.UTF8.GetBytes(password))).Substring(0, 24) + "/";

    public static string ManifestUrlFor(string password, string page = DownloadPage) => HiddenFolder(password, page) + "latest.json";

    /// <summary>
    /// Lenient JSON parse of an untrusted manifest. Invalid JSON returns null instead of
    /// throwing, so a broken feed is no worse than no feed. A relative download name is resolved
    /// against <paramref name="baseUrl"/>; a flavour's own address, fingerprint and size win
    /// where the manifest has them.
    /// </summary>
    public static UpdateInfo? Parse(string json, string? baseUrl = null, string? flavour = null)
    {
        try
        {
            // A non-object root or a missing or unparsable version refuses the manifest.
            if (JsonNode.Parse(json) is not JsonObject o || !Version.TryParse((string?)o["version"], out var v))
                return null;
            var url = (flavour is not null ? (string?)o["urls"]?[flavour] : null) ?? (string?)o["url"] ?? "";
            // Names containing ".." are left as they are, so they then fail the https check below.
            if (!url.Contains("://") && baseUrl is not null && url.Length > 0 && !url.Contains(".."))
                url = new Uri(new Uri(baseUrl), url).ToString();           // relative names, resolved by the client
            // Lowercased so fingerprints compare the same whatever case the manifest uses.
            var sha256 = ((string?)o["sha256"] ?? "").ToLowerInvariant();
            if (flavour is not null && (string?)o["sha256s"]?[flavour] is { } own)
                sha256 = own.ToLowerInvariant();
            // Kept as a node so a string or fractional size fails TryGetValue and refuses the
            // manifest.
            JsonNode? size = (flavour is not null ? o["sizes"]?[flavour] : null) ?? o["size"];  // the file's TOTAL
            if (!url.StartsWith("https://") || sha256.Length != 64 || size is not JsonValue z || !z.TryGetValue<long>(out var n) || n <= 0)
                return null;
            return new UpdateInfo(v, url, sha256, n, (string?)o["notes"] ?? "");
        }
        catch { return null; }
    }

    /// <summary>True if this release is strictly newer than the running build.</summary>
    public bool NewerThan(Version current)
        => Version > new Version(current.Major, current.Minor, Math.Max(0, current.Build));

    /// <summary>The same fact as a model file: its name, how big, its fingerprint and where it is.</summary>
    public ModelFile AsFile() => new(
        $"YiddishDesktop-Test-{Version}.exe", Size, Sha256,
        new[] { Url }, $"Yiddish Desktop {Version}");
}
