using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;

namespace YiddishDesktop.Tests;

/// A signing key of the tests' own: the product's keys stay the maker's, so every signed thing a test
/// needs (a pass, a feed) is signed here and checked against this public key.
public sealed class TestKey
{
    readonly Ed25519PrivateKeyParameters _private = new(new Org.BouncyCastle.Security.SecureRandom());

    public byte[] Public => _private.GeneratePublicKey().GetEncoded();

    public byte[] Sign(byte[] message)
    {
        var s = new Ed25519Signer();
        s.Init(true, _private);
        s.BlockUpdate(message, 0, message.Length);
        return s.GenerateSignature();
    }

    /// A split pass as the server would issue it: base64url(claims) "." base64url(signature).
    public string Pass(string device, string model, string kind = "pc", long? exp = null)
    {
        var claims = Encoding.UTF8.GetBytes(new System.Text.Json.Nodes.JsonObject
        {
            ["d"] = device, ["v"] = model, ["c"] = "t", ["k"] = kind,
            ["exp"] = exp ?? DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeSeconds(),
        }.ToJsonString());
        return B64U(claims) + "." + B64U(Sign(claims));
    }

    /// feed.sig for feed.json bytes, as SignedFeed.Check reads it.
    public string FeedSig(byte[] feed) =>
        new System.Text.Json.Nodes.JsonObject { ["sig"] = Convert.ToBase64String(Sign(YiddishDesktop.Core.SignedFeed.Message(feed))) }.ToJsonString();

    static string B64U(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}
