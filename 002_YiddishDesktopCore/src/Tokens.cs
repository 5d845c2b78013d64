/*
 * Mints and checks signed tokens: a JSON claims body, base64url-encoded behind a "yt1" prefix,
 * then an HMAC-SHA256 of that prefixed payload under a shared secret. Verify recomputes the
 * signature from the first two parts, compares it in fixed time, and only then parses the claims
 * and checks scope and expiry. B64 and Unb64 are the shared encoding both directions rely on.
 */
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;

namespace YiddishDesktop.Core;

public static class Tokens {
    public sealed record Claims(string Scope, long Exp, int MaxSeconds, string Jti, string? Sub);

    public static string Mint(byte[] secret, string scope, int maxSeconds,
        string? sub = null, int ttlSeconds = 120, long? now = null) {
        var claims = new System.Text.Json.Nodes.JsonObject {
            ["scope"] = scope,
            ["exp"] = (now ?? DateTimeOffset.UtcNow.ToUnixTimeSeconds()) + ttlSeconds,
            ["jti"] = Guid.NewGuid().ToString(),
            ["sub"] = sub,
            ["max_seconds"] = maxSeconds,
        };
        string body = claims.ToJsonString();
        string payload = $"yt1.{B64(Encoding.UTF8.GetBytes(body))}";
        // The signature covers "yt1.<body>" exactly as sent, so Verify can recompute it from the
        // first two parts without decoding anything.
        return payload + "." + B64(HMACSHA256.HashData(secret, Encoding.UTF8.GetBytes(payload)));
    }

    public static Claims? Verify(byte[] secret, string token, string scope,
        out string reason, long? now = null) {
        reason = "";
        var parts = (token ?? "").Split('.');
        if (parts.Length != 3 || parts[0] != "yt1") { reason = "malformed"; return null; }
        string sig = B64(HMACSHA256.HashData(secret, Encoding.UTF8.GetBytes($"{parts[0]}.{parts[1]}")));
        // The signature is checked before any parsing, so an unsigned body never reaches the JSON
        // parser.
        if (!CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(sig), Encoding.ASCII.GetBytes(parts[2])))
        { reason = "bad_signature"; return null; }
        System.Text.Json.Nodes.JsonObject o;
        try {
            o = System.Text.Json.Nodes.JsonNode.Parse(Encoding.UTF8.GetString(Unb64(parts[1]))) as System.Text.Json.Nodes.JsonObject
                ?? throw new Exception();
        } catch { reason = "malformed"; return null; }
        // Missing claims fall back to empty or zero; a missing exp becomes 0 and fails the expiry
        // check against any current clock.
        var c = new Claims((string?)o["scope"] ?? "", (long?)o["exp"] ?? 0,
                           (int?)o["max_seconds"] ?? 0, (string?)o["jti"] ?? "", (string?)o["sub"]);
        if (c.Scope != scope) { reason = "wrong_scope"; return null; }
        // A token still passes in the second equal to exp: with exp 1000, now 1000 is accepted and
        // 1001 is expired.
        if (c.Exp < (now ?? DateTimeOffset.UtcNow.ToUnixTimeSeconds())) { reason = "expired"; return null; }
        return c;
    }

    static string B64(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    static byte[] Unb64(string s) {
        s = s.Replace('-', '+').Replace('_', '/');
        // Restores the stripped padding: a length of 6 gets two '=' characters, while a length of
        // 8 gets none.
        return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
    }
}
