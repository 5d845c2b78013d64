using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.IO.Compression;
using Velopack;
using Velopack.Logging;
using Velopack.Sources;

namespace YiddishDesktop.Core;

/// <summary>
/// The updating library's source, served from the signed release feed: the
/// feed is fetched and verified once per check, and each download is taken by
/// the path the feed gives and kept only if its size and SHA-256 match the
/// feed. An asset the feed does not list is not downloaded.
/// </summary>
public sealed class FeedSource : IUpdateSource
{
    readonly Func<string> _base;
    readonly IReadOnlyList<byte[]> _keys;
    readonly long _builtMinSeq;
    readonly Func<UpdateState> _state;
    readonly Action _save;
    readonly HttpClient _http;
    readonly Version? _me;
    readonly string _tag;
    /// <summary>
    /// Set only when the fallback address answered; downloads then use it too, until the next
    /// fetch.
    /// </summary>
    string? _using;

    /// <summary>The feed from the last successful fetch: signed and accepted.</summary>
    public Feed? Feed { get; private set; }

    /// <summary>What was decided for the last accepted feed.</summary>
    public UpdatePlan? Plan { get; private set; }

    /// <summary>Why the feed was refused, when it was.</summary>
    public string? Refused { get; private set; }

    public Action<string>? Log { get; set; }

    /// <summary>Whether the service says an update is required.</summary>
    public Func<bool> ServerSaysRequired { get; set; } = () => false;

    public FeedSource(Func<string> baseUrl, IReadOnlyList<byte[]> keys, long builtMinSeq,
                      Func<UpdateState> state, Action save, Version? me, string deviceTag,
                      HttpMessageHandler? handler = null)
    {
        _base = baseUrl;
        _keys = keys;
        _builtMinSeq = builtMinSeq;
        _state = state;
        _save = save;
        _me = me;
        _tag = deviceTag;
        // A supplied handler is left to its owner and not disposed with the client.
        _http = handler == null ? new HttpClient() : new HttpClient(handler, disposeHandler: false);
        _http.Timeout = TimeSpan.FromSeconds(30);
        // Throws when no version is given; the version is needed for the agent string.
        _http.DefaultRequestHeaders.UserAgent.ParseAdd("YiddishDesktop/" + me!.ToString(3));
    }

    string Base => _using ?? _base();

    /// <summary>Downloads and verifies the feed, falling back to the earlier address when the
    /// built-in one does not answer, and records the outcome in the update state.</summary>
    public async Task<Feed?> FetchAsync(CancellationToken ct = default)
    {
        var primary = _base();
        // Reset first so a failed fetch does not keep the previous fallback address.
        _using = null;
        byte[] feed;
        string sig;
        // A query that differs on every request keeps caches from answering it.
        var nonce = "?n=" + DateTime.UtcNow.Ticks.ToString("x");

        try
        {
            feed = await _http.GetByteArrayAsync(primary + "feed.json" + nonce, ct);
            sig = await _http.GetStringAsync(primary + "feed.sig" + nonce, ct);
        }
        catch (Exception e) when ((e is HttpRequestException or TaskCanceledException)
                                  && primary == "https://dictate.example/desktop/updates/"
                                  && !ct.IsCancellationRequested)
        {
            var earlier = "https://updates-legacy.example/desktop/updates/";
            try
            {
                feed = await _http.GetByteArrayAsync(earlier + "feed.json" + nonce, ct);
                sig = await _http.GetStringAsync(earlier + "feed.sig" + nonce, ct);
                _using = earlier;
                Log?.Invoke("update feed: reached on the earlier address");
            }
            catch (Exception inner) when (inner is HttpRequestException or TaskCanceledException)
            {
                Refused = "offline";
                Log?.Invoke("update feed: not reached (" + inner.GetType().Name + ")");
                return null;
            }
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
        {
            Refused = "offline";
            Log?.Invoke("update feed: not reached (" + e.GetType().Name + ")");
            return null;
        }

        var state = _state();
        // Check is given both the stored and built-in minimum sequence so an older signed feed is
        // refused.
        var accepted = SignedFeed.Check(feed, sig, _keys, state.Seq, _builtMinSeq, out var reason);
        if (accepted == null)
        {
            Refused = reason;
            // The refusal is saved so it survives a restart.
            state.Refused = reason;
            _save();
            Log?.Invoke("update feed refused: " + reason);
            return null;
        }

        Refused = null;
        // Max keeps the recorded sequence from ever going backwards.
        state.Seq = Math.Max(state.Seq, accepted.Seq);
        state.CheckedUtc = DateTime.UtcNow;
        state.Refused = null;
        // The next base address is taken only from a feed that passed the check above.
        if (accepted.Base != null && accepted.Base != state.Base)
        {
            state.Base = accepted.Base;
            Log?.Invoke("update feed: next address from the signed feed");
        }
        _save();
        Feed = accepted;
        Plan = UpdatePolicy.Decide(accepted, _me, _tag, ServerSaysRequired());
        return accepted;
    }

    // ---- the library's source interface, served from the signed feed ----
    public async Task<VelopackAssetFeed> GetReleaseFeed(
        IVelopackLogger logger, string appId, string channel,
        Guid? stagingId = null, VelopackAsset? latestLocalRelease = null)
    {
        var reachable = await FetchAsync();
        // An unreachable or refused feed is reported to the library as empty, so it finds no
        // update rather than failing.
        if (reachable == null || Plan == null)
        {
            return new VelopackAssetFeed { Assets = Array.Empty<VelopackAsset>() };
        }
        return new VelopackAssetFeed
        {
            Assets = UpdatePolicy.AssetsFor(reachable, Plan, _me).Select(ToVelopack).ToArray(),
        };
    }

    static VelopackAsset ToVelopack(FeedAsset a) => new()
    {
        PackageId = a.PackageId,
        Version = Velopack.SemanticVersion.Parse(a.Version!.ToString(3)),
        Type = a.Type == "Full" ? VelopackAssetType.Full : VelopackAssetType.Delta,
        FileName = a.FileName,
        SHA256 = a.Sha256.ToUpperInvariant(),
        SHA1 = a.Sha1.ToUpperInvariant(),
        Size = a.Size,
    };

    public async Task DownloadReleaseEntry(IVelopackLogger logger, VelopackAsset toDownload, string localFile,
                                           Action<int> progress, CancellationToken cancelToken = default)
    {
        // Files the accepted feed does not list are refused, even when the library asks for them.
        var asset = Feed?.Asset(toDownload.FileName)
            ?? throw new InvalidOperationException("not in the signed feed: " + toDownload.FileName);
        await DownloadChecked(asset, localFile, progress, cancelToken);
    }

    /// <summary>Downloads a package the feed names, resuming a <c>.part</c> file
    /// left from an earlier attempt, and keeps it only if its size and SHA-256
    /// match the feed; a mismatch is deleted and tried once more.</summary>
    public async Task DownloadChecked(FeedAsset a, string localFile,
                                      Action<int>? progress, CancellationToken ct)
    {
        var part = localFile + ".part";
        var url = Base + a.Path;
        // At most two passes: a mismatch after the second throws.
        for (var attempt = 0; ; attempt++)
        {
            var have = File.Exists(part) ? new FileInfo(part).Length : 0;
            // A part file longer than the package cannot be a prefix of it, so it is restarted.
            if (have > a.Size) { File.Delete(part); have = 0; }
            if (have < a.Size)
            {
                using var req = new HttpRequestMessage(HttpMethod.Get, url);
                if (have > 0) req.Headers.Range = new(have, null);
                using var r = await _http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, ct);
                // A full 200 reply to a range request sends the whole file, so writing starts
                // over.
                if (have > 0 && r.StatusCode == HttpStatusCode.OK) have = 0;   // the server did not keep the place
                else if (have > 0 && r.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
                { File.Delete(part); continue; }
                r.EnsureSuccessStatusCode();
                using var src = await r.Content.ReadAsStreamAsync(ct);
                using var dst = new FileStream(part, have > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write);
                var buf = new byte[65536];
                var got = have;
                for (int k; 0 < (k = await src.ReadAsync(buf, ct));)
                {
                    await dst.WriteAsync(buf.AsMemory(0, k), ct);
                    got += k;
                    // Stops reading once over the expected size; the length check below then
                    // rejects it.
                    if (got > a.Size) break;
                    // Percent from bytes so far, e.g. 30 MB of 120 MB gives 25.
                    progress?.Invoke((int)(got * 100 / a.Size));
                }
            }
            // Size first, so a wrong-length file is not hashed.
            if (new FileInfo(part).Length == a.Size && Sha256Of(part) == a.Sha256)
            {
                // The package appears under its final name only after it matches.
                File.Move(part, localFile, overwrite: true);
                progress?.Invoke(100);
                return;
            }
            File.Delete(part);
            Log?.Invoke("update download: " + a.Type + " package did not match the signed fingerprint"
                + (attempt == 0 ? ", once more" : ""));
            if (attempt >= 1) throw new InvalidDataException("package does not match the signed feed: " + a.FileName);
        }
    }

    /// <summary>Fingerprint of a package's content, independent of how it is zipped: the
    /// lib/ entries in ordinal order, each as its name, a zero byte and its SHA-256, hashed
    /// together. Empty if unreadable.</summary>
    public static string ContentHash(string nupkg)
    {
        try
        {
            using var zip = ZipFile.OpenRead(nupkg);
            using var h = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
            // Only files under lib/, ordinal order, so the result does not depend on entry order
            // or culture.
            foreach (var e in zip.Entries.Where(e => e.FullName.StartsWith("lib/") && !e.FullName.EndsWith('/')).OrderBy(e => e.FullName, StringComparer.Ordinal))
            {
                using var s = e.Open();
                h.AppendData(Encoding.UTF8.GetBytes(e.FullName));
                // A zero byte separates the name from its hash so boundaries cannot shift.
                h.AppendData([0]);
                h.AppendData(SHA256.HashData(s));
            }
            return Convert.ToHexStringLower(h.GetHashAndReset());
        }
        catch (Exception) { return ""; }
    }

    public static string Sha256Of(string path)
    {
        using var s = File.OpenRead(path);
        return Convert.ToHexStringLower(SHA256.HashData(s));
    }

    /// <summary>Whether the package the built-in updater has just written is what the feed
    /// announced, by size and SHA-256 or by content fingerprint; what does not match is
    /// deleted.</summary>
    public bool VerifyRebuilt(string packagePath, Version? v)
    {
        var a = Feed?.Full(v);
        if (a == null || !File.Exists(packagePath))
        {
            Log?.Invoke("update: no prepared package to check");
            return false;
        }
        // && binds tighter than ||: either exact size and hash match, or, when a 64-char content
        // fingerprint is given, the content matches.
        var ok = new FileInfo(packagePath).Length == a.Size
            && Sha256Of(packagePath) == a.Sha256
            || a.ContentSha256.Length == 64 && ContentHash(packagePath) == a.ContentSha256;
        if (!ok)
        {
            // A failed delete is ignored; the result is still false.
            try { File.Delete(packagePath); } catch (Exception) { }
            Log?.Invoke("update: the prepared package did not match the signed feed (deleted)");
        }
        return ok;
    }
}
