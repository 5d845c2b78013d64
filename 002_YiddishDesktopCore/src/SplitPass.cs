using System.Text.Json.Nodes;

namespace YiddishDesktop.Core;

/// <summary>
/// A signed pass that works without a server.
///
/// Wire format:
///   base64url(claimBytes) "." base64url(signature)
///   claimBytes = UTF-8 JSON: { "d": device, "v": version, "c": cut, "exp": expiry,
///                "k": kind, "a": account, "u": unlimited until, "g": g }
///   signature  = Ed25519 over claimBytes, checked against the given public key
/// Unknown claims are ignored.
/// </summary>
public sealed record SplitPass(string Token, string Device, string Version, string Cut,
    long Expires, string Kind = "pc", string? Account = null, long UnlimitedUntil = 0, long G = 0)
{
    /// <summary>An account pass whose unlimited period has not yet ended.</summary>
    public bool Unlimited => Account != null && UnlimitedUntil > DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    /// <summary>
    /// Positive only while expiry is more than margin away; an expiry of 0 is long past and never
    /// fresh.
    /// </summary>
    public bool FreshFor(TimeSpan margin) =>
        DateTimeOffset.FromUnixTimeSeconds(Expires) - DateTimeOffset.UtcNow > margin;

    /// <summary>Null if the token is bad for any reason.</summary>
    public static SplitPass? Read(string token, byte[] publicKey)
    {
        try
        {
            // Exactly one dot: claims and signature.
            var parts = token.Split('.');
            if (parts.Length != 2) return null;
            var claimBytes = B64U(parts[0]);
            // The signature is checked over the raw claim bytes before any parsing, so nothing
            // unverified is read.
            if (!Ed25519.Verify(publicKey, claimBytes, B64U(parts[1]))) return null;
            if (JsonNode.Parse(claimBytes) is not JsonObject c) return null;
            // Missing claims fall back to defaults: empty strings, 0 times and kind "pc". Account
            // stays null if absent.
            return new SplitPass(token, (string?)c["d"] ?? "", (string?)c["v"] ?? "", (string?)c["c"] ?? "",
                (long?)c["exp"] ?? 0, (string?)c["k"] ?? "pc", (string?)c["a"], (long?)c["u"] ?? 0,
                (long?)c["g"] ?? 0);
        }
        catch (Exception) { return null; }
    }

    private static byte[] B64U(string s)
    {
        s = s.Replace('-', '+').Replace('_', '/');
        // Adds back the padding base64url drops, e.g. length 6 gets "==" to reach 8.
        return Convert.FromBase64String(s + new string('=', (4 - s.Length % 4) % 4));
    }
}
