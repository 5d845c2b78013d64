using System.Text;
using System.Text.Json.Nodes;
using System.Security.Cryptography;
using YiddishDesktop.Core;

namespace YiddishDesktop.Tests;

/// The core's server clients against the server stand-in over HTTPS: signing in, the split API behind
/// a pass the tests signed themselves, and the update feed signed with the tests' own key.
[Collection("server")]
public class ServerTests(StandInServer server)
{
    /// <summary>
    /// xUnit makes a new class instance for each test, so each test signs its passes with a new
    /// key.
    /// </summary>
    readonly TestKey _key = new();

    /// A client holding a pass for this device that the test signed; the stand-in never issues one.
    SplitClient Client(string device) =>
        new(server.Base, device, _key.Public, BuildInfo.Version, saved: SplitPass.Read(_key.Pass(device, "v7b"), _key.Public));

    static string Device() => "test-" + Guid.NewGuid().ToString("n");

    /// 16 kHz PCM: each stretch a square wave of that loudness (RMS = amplitude) for that long.
    static byte[] Pcm(params (int Amp, double Seconds)[] stretches)
    {
        // Each sample alternates +amp and -amp, so the RMS of every stretch is exactly amp. There
        // are 16000 samples a second, 2 bytes each.
        var s = new List<byte>();
        foreach (var (amp, secs) in stretches)
            for (int i = 0; i < (int)(secs * 16000); i++)
                s.AddRange(BitConverter.GetBytes((short)(i % 2 == 0 ? amp : -amp)));
        return s.ToArray();
    }

    [Fact]
    public async Task A_phone_signs_in_with_the_code_it_was_texted_and_signs_out()
    {
        using var c = new AccountClient(server.Base);
        var phone = "212" + RandomNumberGenerator.GetInt32(1_000_000, 10_000_000);

        Assert.True(await c.AccountsOpenAsync());
        var ask = await c.AskCodeAsync(phone, false, "yi", "test-pc");
        Assert.True(ask.Ok);
        var code = File.ReadAllLines(server.SmsFile).Last(l => l.StartsWith(phone + " ")).Split(' ')[1];

        // A code that cannot be the real one: 000000, or 111111 when 000000 was the code sent.
        Assert.Equal("bad_code", (await c.VerifyAsync(ask.Value!, code == "000000" ? "111111" : "000000", null, null, "test-pc", "yi")).Code);
        var signed = await c.VerifyAsync(ask.Value!, code, "Test", null, "test-pc", "yi");
        Assert.True(signed.Ok);
        Assert.StartsWith("ydt_", signed.Value!.Token);
        Assert.True(signed.Value.FirstSignIn);

        var me = await c.MeAsync(signed.Value.Token);
        Assert.Equal((true, signed.Value.AccountId), (me.Ok, me.Value?.AccountId));

        await c.SignOutAsync(signed.Value.Token);
        // After sign-out the same token is refused with the code sign_in.
        Assert.Equal("sign_in", (await c.MeAsync(signed.Value.Token)).Code);
    }

    [Fact]
    public async Task Audio_comes_back_as_text_worked_out_from_the_sound()
    {
        using var c = Client(Device());
        // Voiced from RMS 500, a letter per 100 ms, the letter stepping every 200 of RMS:
        // 1100 → letter 5 (ו) five times, 2500 → letter 12 (מ) three times.
        var pcm = Pcm((0, 0.2), (1100, 0.5), (0, 0.2), (2500, 0.3), (0, 0.2));

        // The silences between the stretches split the letters into two words.
        Assert.Equal("ווווו מממ", await c.AudioAsync(pcm));
        var (text, item) = await c.AudioItemAsync(pcm, null);
        Assert.Equal("ווווו מממ", text);
        Assert.True(EasyFix.IsItem(item));
        // One second of silence gives empty text, not an error.
        Assert.Equal("", await c.AudioAsync(Pcm((0, 1.0))));
    }

    [Fact]
    public async Task A_fix_is_taken_once_per_rev_of_its_item()
    {
        using var c = Client(Device());
        var (_, item) = await c.AudioItemAsync(Pcm((1100, 0.5)), null);
        JsonObject Fix(int rev) => new() { ["item"] = item, ["rev"] = rev, ["source"] = "fix_chip", ["spans"] = new JsonArray() };

        var first = await c.FixAsync(Fix(1));
        // The first fix at rev 1 is taken with 200 and rev 1. The same rev again gets 409 with the
        // server's rev 1. Rev 2 is then taken.
        Assert.Equal((200, 1), (first.Status, (int?)first.Body?["rev"]));
        var stale = await c.FixAsync(Fix(1));
        Assert.Equal((409, 1), (stale.Status, (int?)stale.Body?["rev"]));
        Assert.Equal(200, (await c.FixAsync(Fix(2))).Status);
    }

    [Fact]
    public async Task The_word_list_syncs_with_the_rev_and_hash_the_client_checks()
    {
        using var c = Client(Device());
        var pairs = new List<WordMarks.Pair> { new("באָבע", "זיידע", "key", 1), new("טאָג", "נאַכט", "typed", 2) };
        // With nothing on the server and resetDue set, the plan is a reset, then one add for both
        // pairs.
        var ops = WordsSync.Plan(new Dictionary<string, string>(), pairs, addsOn: true, resetDue: true);
        Assert.Equal(new[] { "reset", "add" }, ops.Select(o => o.Kind));

        // The reset goes with rev 0 and returns the hash of no pairs plus the server's rev. Each
        // later op must carry that rev plus one.
        var reset = await c.WordsAsync(WordsSync.Body(ops[0], 0, "desktop"));
        Assert.Equal((200, WordMarks.Hash([])), (reset.Status, (string?)reset.Body?["hash"]));
        var rev = (int)reset.Body!["rev"]!;
        var add = await c.WordsAsync(WordsSync.Body(ops[1], rev + 1, "desktop"));
        Assert.Equal((200, rev + 1, WordMarks.Hash(pairs.Select(p => (p.W, p.R)))), (add.Status, (int?)add.Body?["rev"], (string?)add.Body?["hash"]));

        // A rev out of step is refused with the server's own rev and hash to start again from.
        var stale = await c.WordsAsync(WordsSync.Body(ops[1], rev + 1, "desktop"));
        // Sending the same rev again is refused with 409, and the reply carries the server's rev.
        Assert.Equal((409, rev + 1), (stale.Status, (int?)stale.Body?["rev"]));
        // A remove names words only. The hash left is that of the one remaining pair.
        var remove = await c.WordsAsync(WordsSync.Body(new WordsSync.Op("remove", [], ["באָבע"]), rev + 2, "desktop"));
        Assert.Equal(WordMarks.Hash([("טאָג", "נאַכט")]), (string?)remove.Body?["hash"]);
    }

    [Fact]
    public async Task A_contact_is_kept_masked_for_its_device_and_removed()
    {
        using var c = Client(Device());

        Assert.Equal(("", "s***@example.org"), await c.ContactSaveAsync("someone@example.org", "yi", "settings"));
        Assert.Equal(("", true, "s***@example.org"), await c.ContactGetAsync());
        // A new device's client sees no contact: contacts are kept per device.
        Assert.Equal(("", false, (string?)null), await Client(Device()).ContactGetAsync());   // another device's
        Assert.Equal("bad_contact", (await c.ContactSaveAsync("not a contact", "yi", "settings")).Err);

        Assert.Equal("", await c.ContactRemoveAsync());
        Assert.Equal(("", false, (string?)null), await c.ContactGetAsync());
    }

    [Fact]
    public async Task Without_a_pass_register_is_refused_and_nothing_goes_through()
    {
        // The stand-in cannot sign for the maker's key, so it gives no pass at all.
        using var c = new SplitClient(server.Base, Device(), _key.Public, BuildInfo.Version) { Agreed = ("0", "yi") };

        // Without a pass, audio throws ListenerProblem, while the contact call reports
        // unauthorized in Err instead of throwing. Pass stays null afterwards.
        Assert.Equal("unauthorized", (await Assert.ThrowsAsync<ListenerProblem>(() => c.AudioAsync(Pcm((1100, 0.5))))).Code);
        Assert.Equal("unauthorized", (await c.ContactGetAsync()).Err);
        Assert.Null(c.Pass);
    }

    [Fact]
    public async Task The_stand_in_s_feed_signed_with_the_test_key_is_fetched_and_planned()
    {
        // The package bytes exist only to hash, so the feed's SHA256 and Size agree with a real
        // package.
        var pkg = Enumerable.Range(0, 50_000).Select(i => (byte)(i * 7)).ToArray();
        var feed = Encoding.UTF8.GetBytes(new JsonObject
        {
            ["format"] = SignedFeed.Format, ["app"] = SignedFeed.AppId, ["seq"] = 2, ["issued_at"] = "2026-12-01T00:00:00Z",
            ["releases"] = new JsonArray(new JsonObject { ["version"] = "1.2.0", ["ring"] = new JsonObject { ["percent"] = 100 } }),
            ["assets"] = new JsonArray(new JsonObject
            {
                ["PackageId"] = SignedFeed.AppId, ["Version"] = "1.2.0", ["Type"] = "Full", ["FileName"] = "YD-1.2.0-full.nupkg",
                ["SHA256"] = Convert.ToHexStringLower(SHA256.HashData(pkg)), ["SHA1"] = "0", ["Size"] = pkg.Length,
            }),
        }.ToJsonString());
        File.WriteAllBytes(Path.Combine(server.FeedDir, "feed.json"), feed);
        File.WriteAllText(Path.Combine(server.FeedDir, "feed.sig"), _key.FeedSig(feed));
        var state = new UpdateState();
        // FeedSource here runs as version 1.1.0, with its state in memory and a save callback that
        // does nothing.
        var src = new FeedSource(() => server.Base + "desktop/updates/", new[] { _key.Public }, 1, () => state, () => { },
            new Version(1, 1, 0), UpdatePolicy.DeviceTag("device"));

        Assert.NotNull(await src.FetchAsync());
        // A fetch that passes stores the feed's seq 2 in the state and plans 1.2.0 as the target.
        Assert.Equal((2L, new Version(1, 2, 0)), (state.Seq, src.Plan?.Target?.Version));
    }
}
