using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using YiddishDesktop.Core;

namespace YiddishDesktop.Tests;

/// Updates as the Updater runs them: the feed fetched over HTTP and checked with the tests' own key,
/// the packages downloaded and checked against it, and the rules that decide when to restart or undo.
public class UpdateTests : IDisposable
{
    const string Base = "https://127.0.0.1/desktop/updates/";
    readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "yd-upd-" + Guid.NewGuid().ToString("n"))).FullName;
    readonly TestKey _key = new();
    readonly UpdateState _state = new();
    readonly Folder _web;
    readonly FeedSource _src;

    public UpdateTests()
    {
        _web = new Folder(_dir);
        _src = new FeedSource(() => Base, new[] { _key.Public }, 1, () => _state, () => { }, new Version(1, 1, 0),
            UpdatePolicy.DeviceTag("device"), _web);
    }

    public void Dispose() => Directory.Delete(_dir, true);

    /// Puts a package in the served folder and returns its entry for the feed.
    JsonObject Package(string version, string type, byte[] bytes, int percent = 100) => new()
    {
        ["PackageId"] = SignedFeed.AppId, ["Version"] = version, ["Type"] = type,
        ["FileName"] = Save($"YD-{version}-{type.ToLowerInvariant()}.nupkg", bytes),
        ["SHA256"] = Convert.ToHexStringLower(SHA256.HashData(bytes)), ["SHA1"] = "0", ["Size"] = bytes.Length,
    };

    string Save(string name, byte[] bytes) { File.WriteAllBytes(Path.Combine(_dir, name), bytes); return name; }

    /// feed.json with a release per asset version, and feed.sig by the tests' own key.
    void Publish(long seq, params JsonObject[] assets)
    {
        var releases = new JsonArray(assets.Select(a => (string)a["Version"]!).Distinct()
            .Select(v => (JsonNode)new JsonObject { ["version"] = v, ["ring"] = new JsonObject { ["percent"] = v == "1.3.0" ? 0 : 100 } }).ToArray());
        var feed = Encoding.UTF8.GetBytes(new JsonObject
        {
            ["format"] = SignedFeed.Format, ["app"] = SignedFeed.AppId, ["seq"] = seq, ["issued_at"] = "2026-12-01T00:00:00Z",
            ["releases"] = releases, ["assets"] = new JsonArray(assets.Cast<JsonNode>().ToArray()),
        }.ToJsonString());
        Save("feed.json", feed);
        Save("feed.sig", Encoding.UTF8.GetBytes(_key.FeedSig(feed)));
    }

    static byte[] Bytes(int n, byte seed) => Enumerable.Range(0, n).Select(i => (byte)(i * 7 + seed)).ToArray();

    [Fact]
    public async Task A_fetched_feed_is_recorded_and_gives_the_plan()
    {
        Publish(3, Package("1.2.0", "Full", Bytes(100, 1)));

        Assert.NotNull(await _src.FetchAsync());

        Assert.Equal((UpdateLevel.Normal, new Version(1, 2, 0)), (_src.Plan?.Level, _src.Plan?.Target?.Version));
        Assert.Equal((3L, (string?)null), (_state.Seq, _state.Refused));
        Assert.NotNull(_state.CheckedUtc);
        // Every request carries a fresh query, so no cache answers for the feed.
        Assert.All(_web.Asked, u => Assert.Contains("?n=", u));
    }

    [Fact]
    public async Task The_stand_in_server_s_own_feed_is_refused_and_the_refusal_kept()
    {
        // The stand-in holds no feed key: its feed.sig verifies under no key the program has.
        foreach (var f in new[] { "feed.json", "feed.sig" })
            File.Copy(Path.Combine(Root(), "stubs", "server", "feed", f), Path.Combine(_dir, f));

        Assert.Null(await _src.FetchAsync());

        Assert.Equal(("bad_signature", "bad_signature"), (_src.Refused, _state.Refused));
        Assert.Null(_src.Plan);
    }

    [Fact]
    public async Task The_library_is_offered_only_the_target_s_full_package_and_newer_deltas()
    {
        Publish(1, Package("1.1.0", "Full", Bytes(50, 1)), Package("1.2.0", "Full", Bytes(60, 2)),
            Package("1.2.0", "Delta", Bytes(10, 3)), Package("1.3.0", "Full", Bytes(70, 4)));

        var feed = await _src.GetReleaseFeed(null!, SignedFeed.AppId, "win");

        Assert.Equal(new[] { "YD-1.2.0-delta.nupkg", "YD-1.2.0-full.nupkg" }, feed.Assets.Select(a => a.FileName).OrderBy(n => n));
    }

    [Fact]
    public async Task A_download_resumes_and_is_kept_when_size_and_SHA256_match()
    {
        var pkg = Bytes(200_000, 5);
        Publish(1, Package("1.2.0", "Full", pkg));
        await _src.FetchAsync();
        var local = Path.Combine(_dir, "got.nupkg");
        File.WriteAllBytes(local + ".part", pkg.Take(70_000).ToArray());

        await _src.DownloadChecked(_src.Feed!.Full(new Version(1, 2, 0))!, local, null, default);

        Assert.Equal(pkg, File.ReadAllBytes(local));
        Assert.Equal("bytes=70000-", _web.Ranges.Single());
    }

    [Fact]
    public async Task A_package_unlike_the_signed_one_is_thrown_away()
    {
        Publish(1, Package("1.2.0", "Full", Bytes(1000, 6)));
        await _src.FetchAsync();
        Save("YD-1.2.0-full.nupkg", Bytes(1000, 7));   // same size, other bytes
        var local = Path.Combine(_dir, "got.nupkg");

        await Assert.ThrowsAsync<InvalidDataException>(() => _src.DownloadChecked(_src.Feed!.Full(new Version(1, 2, 0))!, local, null, default));

        Assert.False(File.Exists(local) || File.Exists(local + ".part"));
        Assert.Equal(2, _web.Asked.Count(u => u.EndsWith(".nupkg")));   // tried once more
    }

    [Fact]
    public void A_restart_waits_for_work_and_quiet_time_but_quiet_time_not_for_Update_now()
    {
        var idle = TimeSpan.FromMinutes(30);
        Assert.False(ApplyRule.MayApply(UpdateLevel.Normal, asked: false, working: false, micOpen: false, idle, quiet: true));
        Assert.True(ApplyRule.MayApply(UpdateLevel.Normal, asked: true, working: false, micOpen: false, idle, quiet: true));
        Assert.False(ApplyRule.MayApply(UpdateLevel.Blocked, asked: true, working: true, micOpen: false, idle, quiet: false));
        Assert.False(ApplyRule.MayApply(UpdateLevel.Normal, false, false, false, TimeSpan.FromMinutes(19), false));
        Assert.True(ApplyRule.MayApply(UpdateLevel.Required, false, false, false, TimeSpan.FromMinutes(1), false));
    }

    [Fact]
    public void Two_crashes_within_three_days_of_an_update_undo_it()
    {
        var t = new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc);
        UndoRule.Updating(_state, "1.1.0", "1.2.0", "undo/YD-1.1.0-full.nupkg", t);

        Assert.False(UndoRule.OnStart(_state, "1.2.0", crashed: true, t.AddDays(1)));
        Assert.True(UndoRule.OnStart(_state, "1.2.0", crashed: true, t.AddDays(2)));

        UndoRule.Updating(_state, "1.1.0", "1.2.0", "undo/YD-1.1.0-full.nupkg", t);
        UndoRule.OnStart(_state, "1.2.0", crashed: true, t.AddDays(1));
        Assert.False(UndoRule.OnStart(_state, "1.2.0", crashed: true, t.AddDays(4)));   // past the window
    }

    static string Root([System.Runtime.CompilerServices.CallerFilePath] string here = "") =>
        Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here)!, "..", ".."));

    /// Serves a folder the way the stand-in server's static files do, a Range from its start included.
    sealed class Folder(string dir) : HttpMessageHandler
    {
        public readonly List<string> Asked = new(), Ranges = new();

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage r, CancellationToken ct)
        {
            Asked.Add(r.RequestUri!.PathAndQuery);
            var f = Path.Combine(dir, r.RequestUri.Segments.Last());
            if (!File.Exists(f)) return Task.FromResult(new HttpResponseMessage(HttpStatusCode.NotFound));
            var b = File.ReadAllBytes(f);
            var from = (int)(r.Headers.Range?.Ranges.First().From ?? 0);
            if (r.Headers.Range != null) Ranges.Add(r.Headers.Range.ToString());
            return Task.FromResult(new HttpResponseMessage(from > 0 ? HttpStatusCode.PartialContent : HttpStatusCode.OK)
            { Content = new ByteArrayContent(b, from, b.Length - from) });
        }
    }
}
