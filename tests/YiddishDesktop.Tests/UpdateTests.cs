using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Windows.Forms;
using YiddishDesktop.Core;
using static YiddishDesktop.Tests.UiThread;

namespace YiddishDesktop.Tests;

/// Updates as the Updater runs them: the feed fetched over HTTP and checked with the tests' own key,
/// the packages downloaded and checked against it, and the rules that decide when to restart or undo.
public class UpdateTests : IDisposable
{
    /// <summary>
    /// No request reaches this host: Folder answers by the last path segment alone.
    /// </summary>
    const string Base = "https://127.0.0.1/desktop/updates/";
    readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "yd-upd-" + Guid.NewGuid().ToString("n"))).FullName;
    readonly TestKey _key = new();
    /// <summary>
    /// FeedSource reads this state through its getter, so tests can read Seq after a fetch, and
    /// UndoRule writes to it.
    /// </summary>
    readonly UpdateState _state = new();
    readonly Folder _web;
    readonly FeedSource _src;

    public UpdateTests()
    {
        _web = new Folder(_dir);
        // _web is the handler, so every request FeedSource makes is answered from _dir.
        _src = new FeedSource(() => Base, new[] { _key.Public }, 1, () => _state, () => { }, new Version(1, 1, 0),
            UpdatePolicy.DeviceTag("device"), _web);
    }

    /// <summary>
    /// xUnit disposes each instance after its test, so each test's folder goes.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, true);

    /// Puts a package in the served folder and returns its entry for the feed.
    JsonObject Package(string version, string type, byte[] bytes, int percent = 100) => new()
    {
        ["PackageId"] = SignedFeed.AppId, ["Version"] = version, ["Type"] = type,
        ["FileName"] = Save($"YD-{version}-{type.ToLowerInvariant()}.nupkg", bytes),
        ["SHA256"] = Convert.ToHexStringLower(SHA256.HashData(bytes)), ["SHA1"] = "0", ["Size"] = bytes.Length,
    };

    /// <summary>
    /// Returns the name, so Package can use it as the asset's FileName.
    /// </summary>
    string Save(string name, byte[] bytes) { File.WriteAllBytes(Path.Combine(_dir, name), bytes); return name; }

    /// feed.json with a release per asset version, and feed.sig by the tests' own key.
    void Publish(long seq, params JsonObject[] assets)
    {
        // One release per distinct asset version. 1.3.0 gets ring percent 0, so the first test
        // publishes it without making it the target.
        var releases = new JsonArray(assets.Select(a => (string)a["Version"]!).Distinct()
            .Select(v => (JsonNode)new JsonObject { ["version"] = v, ["ring"] = new JsonObject { ["percent"] = v == "1.3.0" ? 0 : 100 } }).ToArray());
        var feed = Encoding.UTF8.GetBytes(new JsonObject
        {
            ["format"] = SignedFeed.Format, ["app"] = SignedFeed.AppId, ["seq"] = seq, ["issued_at"] = "2026-12-01T00:00:00Z",
            ["releases"] = releases, ["assets"] = new JsonArray(assets.Cast<JsonNode>().ToArray()),
        }.ToJsonString());
        Save("feed.json", feed);
        // The signature file is the JSON from FeedSig stored as UTF-8 bytes.
        Save("feed.sig", Encoding.UTF8.GetBytes(_key.FeedSig(feed)));
    }

    static byte[] Bytes(int n, byte seed) => Enumerable.Range(0, n).Select(i => (byte)(i * 7 + seed)).ToArray();

    [Fact]
    public async Task The_library_is_offered_only_the_target_s_full_package_and_newer_deltas()
    {
        // 1.1.0 is the running version, 1.2.0 has both a full package and a delta, and 1.3.0 has
        // ring 0.
        Publish(1, Package("1.1.0", "Full", Bytes(50, 1)), Package("1.2.0", "Full", Bytes(60, 2)),
            Package("1.2.0", "Delta", Bytes(10, 3)), Package("1.3.0", "Full", Bytes(70, 4)));

        var feed = await _src.GetReleaseFeed(null!, SignedFeed.AppId, "win");

        // Only the target 1.2.0's full package and its delta are listed. The running 1.1.0 full
        // package and the out-of-ring 1.3.0 are both left out.
        Assert.Equal(new[] { "YD-1.2.0-delta.nupkg", "YD-1.2.0-full.nupkg" }, feed.Assets.Select(a => a.FileName).OrderBy(n => n));
    }

    [Fact]
    public async Task A_download_resumes_and_is_kept_when_size_and_SHA256_match()
    {
        // 200000 bytes with 70000 already in the .part file. DownloadChecked asks for
        // bytes=70000-, Folder answers 206 with the other 130000, and the joined file must match
        // the signed size and SHA-256.
        var pkg = Bytes(200_000, 5);
        Publish(1, Package("1.2.0", "Full", pkg));
        await _src.FetchAsync();
        var local = Path.Combine(_dir, "got.nupkg");
        File.WriteAllBytes(local + ".part", pkg.Take(70_000).ToArray());

        await _src.DownloadChecked(_src.Feed!.Full(new Version(1, 2, 0))!, local, null, default);

        Assert.Equal(pkg, File.ReadAllBytes(local));
        // Exactly one ranged request was made, starting at the .part file's length.
        Assert.Equal("bytes=70000-", _web.Ranges.Single());
    }

    [Fact]
    public async Task A_package_unlike_the_signed_one_is_thrown_away()
    {
        Publish(1, Package("1.2.0", "Full", Bytes(1000, 6)));
        await _src.FetchAsync();
        // Replaced after the fetch with the same size but other bytes, so only the SHA-256 can
        // tell them apart.
        Save("YD-1.2.0-full.nupkg", Bytes(1000, 7));   // same size, other bytes
        var local = Path.Combine(_dir, "got.nupkg");

        await Assert.ThrowsAsync<InvalidDataException>(() => _src.DownloadChecked(_src.Feed!.Full(new Version(1, 2, 0))!, local, null, default));

        // Neither the finished file nor the partial one is left after the mismatch.
        Assert.False(File.Exists(local) || File.Exists(local + ".part"));
        Assert.Equal(2, _web.Asked.Count(u => u.EndsWith(".nupkg")));   // tried once more
    }

    [Fact]
    public void A_restart_waits_for_work_and_quiet_time_but_quiet_time_not_for_Update_now()
    {
        // With 30 minutes idle: a Normal update is held in quiet time unless asked for, and
        // Blocked never applies. A Normal update does not apply after 19 minutes idle, while
        // Required applies after one.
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
        // Records the update from 1.1.0 to 1.2.0 at time t, with the undo package.
        UndoRule.Updating(_state, "1.1.0", "1.2.0", "undo/YD-1.1.0-full.nupkg", t);

        // A first crash a day later is not enough. A second crash on day two makes two within
        // three days, so undo is due.
        Assert.False(UndoRule.OnStart(_state, "1.2.0", crashed: true, t.AddDays(1)));
        Assert.True(UndoRule.OnStart(_state, "1.2.0", crashed: true, t.AddDays(2)));

        // Recorded again, the update gets a crash at day one and another at day four, which fall
        // outside one three-day window.
        UndoRule.Updating(_state, "1.1.0", "1.2.0", "undo/YD-1.1.0-full.nupkg", t);
        UndoRule.OnStart(_state, "1.2.0", crashed: true, t.AddDays(1));
        Assert.False(UndoRule.OnStart(_state, "1.2.0", crashed: true, t.AddDays(4)));   // past the window
    }

    /// Serves a folder the way the stand-in server's static files do, a Range from its start included.
    sealed class Folder(string dir) : HttpMessageHandler
    {
        /// <summary>
        /// Asked holds every path requested, and Ranges each Range header as sent, for the tests to
        /// assert on.
        /// </summary>
        public readonly List<string> Asked = new(), Ranges = new();

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage r, CancellationToken ct)
        {
            Asked.Add(r.RequestUri!.PathAndQuery);
            // Serves by the last URI segment only, so the host and folders in the URL do not
            // matter.
            var f = Path.Combine(dir, r.RequestUri.Segments.Last());
            if (!File.Exists(f)) return Task.FromResult(new HttpResponseMessage(HttpStatusCode.NotFound));
            var b = File.ReadAllBytes(f);
            // Only the first range's start is used, and the body runs from there to the file's
            // end. A start above zero gets 206, and anything else gets 200 with the whole file.
            var from = (int)(r.Headers.Range?.Ranges.First().From ?? 0);
            if (r.Headers.Range != null) Ranges.Add(r.Headers.Range.ToString());
            return Task.FromResult(new HttpResponseMessage(from > 0 ? HttpStatusCode.PartialContent : HttpStatusCode.OK)
            { Content = new ByteArrayContent(b, from, b.Length - from) });
        }
    }
}

/// "Check now" on the settings page, with the program started as Main starts it and the stand-in's
/// feed: signed by the tests' key, not the maker's, so the program refuses it and says which refusal.
[Collection("server")]
public class CheckNowTests(StandInServer server) : IDisposable
{
    /// <summary>
    /// The program's HOME and XDG folders move into a temp folder for this test, and are restored
    /// at Dispose.
    /// </summary>
    readonly Profile _home = new();

    public void Dispose()
    {
        _home.Dispose();
        foreach (var f in new[] { "feed.json", "feed.sig" }) File.Delete(Path.Combine(server.FeedDir, f));
    }

    [Fact]
    public void Check_now_shows_the_refusal_of_a_feed_the_maker_did_not_sign()
    {
        var feed = Encoding.UTF8.GetBytes(new JsonObject
        {
            ["format"] = SignedFeed.Format, ["app"] = SignedFeed.AppId, ["seq"] = 1, ["issued_at"] = "2026-12-01T00:00:00Z",
            ["releases"] = new JsonArray(), ["assets"] = new JsonArray(),
        }.ToJsonString());
        File.WriteAllBytes(Path.Combine(server.FeedDir, "feed.json"), feed);
        // Signed by a fresh TestKey, which the program does not list.
        var sig = new TestKey().FeedSig(feed);
        File.WriteAllText(Path.Combine(server.FeedDir, "feed.sig"), sig);
        // The stand-in serves it as written, over HTTPS trusted though HOME moved (see Profile).
        using (var http = new HttpClient()) Assert.Equal(sig, http.GetStringAsync(server.Base + "desktop/updates/feed.sig").Result);
        // The feed's address as a signed feed would have set it, whatever address the build holds.
        new UpdateState { Base = server.Base + "desktop/updates/" }.Save(Updater.StatePath);

        string before = "", after = "";
        UiThread.Run(() =>
        {
            // The whole program starts as Main starts it, on the WinForms thread that UiThread
            // keeps.
            var app = Program.Start(["--after-update"])!;
            try
            {
                app.S.AutoUpdates = false;   // no check by itself: the one below is the only one
                // ShowUpdate opens the settings page, and DoEvents lets the window build before
                // its text is read.
                app.ShowUpdate();
                Application.DoEvents();
                var window = Application.OpenForms.OfType<AppWindow>().First();
                before = Says(window);
                // Finds the pill by its localised label and clicks it, which starts the check.
                All(window).OfType<Pill>().First(p => p.Text == L.T("Check now")).PerformClick();
                // Polls up to 100 times, 100 ms apart, about ten seconds, pumping messages so the
                // check's result reaches the window.
                for (var i = 0; i < 100 && !Says(window).Contains("bad_signature"); i++) { Thread.Sleep(100); Application.DoEvents(); }
                after = Says(window);
            }
            finally { app.Quit(); Program.ReleaseOneCopyLock(); }
        });

        // Before the click no refusal is shown. After it, the support code starts with the build
        // version and the refusal reason follows it.
        Assert.Contains("Looks for updates by itself", before);
        Assert.DoesNotContain("bad_signature", before);
        Assert.Contains($"Code for support: {BuildInfo.Version}-0-", after);
        Assert.Contains("· bad_signature", after);
    }
}

/// "Get the new build" in a test build's tray, against the stand-in's folder of test builds.
[Collection("server")]
public class TestBuildTests(StandInServer server)
{
    [Fact]
    public void Get_the_new_build_fetches_the_newest_from_the_testers_folder_and_checks_it()
    {
        // Two builds sit in the testers' folder. 0.13.5 is the newer one, and 0.13.1 holds three
        // bytes, so fetching the wrong one fails the comparison.
        var build = Encoding.ASCII.GetBytes("the installer of a newer test build");
        File.WriteAllBytes(Path.Combine(server.TesterDir, "YiddishDesktop-Test-0.13.5.exe"), build);
        File.WriteAllBytes(Path.Combine(server.TesterDir, "YiddishDesktop-Test-0.13.1.exe"), [1, 2, 3]);
        // The profile is kept until the method ends, after the assertions have read the downloaded
        // file.
        using var home = new Profile();
        UiThread.Run(() =>
        {
            var app = Program.Start(["--background"])!;
            try
            {
                // The password this computer keeps, as a test build's own would be.
                app.S.SetV7bPassword(StandInServer.TestPassword);
                // GetNewBuild is an instance method that is not public, so reflection invokes it
                // and the returned Task is awaited by polling.
                var get = (Task)typeof(App).GetMethod("GetNewBuild", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.Invoke(app, null)!;
                // Waits up to 300 rounds of 50 ms, about fifteen seconds, pumping messages each
                // time.
                for (var i = 0; i < 300 && !get.IsCompleted; i++) { Thread.Sleep(50); Application.DoEvents(); }
            }
            finally { app.Quit(); Program.ReleaseOneCopyLock(); }
        });
        var got = Path.Combine(Listeners.ModelDir, "YiddishDesktop-Test-0.13.5.exe");
        Assert.Equal(build, File.ReadAllBytes(got));
        // Next to the build, an .ok file holds its SHA-256 in lower-case hex.
        Assert.Equal(Convert.ToHexStringLower(SHA256.HashData(build)), File.ReadAllText(got + ".ok"));
    }
}
