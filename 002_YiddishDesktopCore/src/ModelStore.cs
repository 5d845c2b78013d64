using System.Net;
using System.Security.Cryptography;

namespace YiddishDesktop.Core;

// One model file: its name, its size, its true hash (so a half-written or wrong file
// is caught, not loaded), and the addresses it may be fetched from.
public sealed record ModelFile(string Name, long Size, string Sha256, string[] Urls, string Label);

public sealed record DownloadProgress(string Label, long Done, long Total, string Source)
{
    /// <summary>
    /// Done * 100 is taken before the division so small shares still round correctly; the cap at
    /// 100 keeps a file longer than Size from going over 100.
    /// </summary>
    public int Percent => Total > 0 ? (int)Math.Min(100, Done * 100 / Total) : 0;
}

// "disk_full" is decided before any byte moves; "offline" comes from network errors;
// "bad_file" is a download whose hash does not match; "blocked" is an answer that says no
// (an error status or a web page instead of the file).
public sealed class ModelDownloadFailed(string code, string detail) : Exception(detail)
{
    public string Code { get; } = code;
}

// Fetches a model into Folder unless a verified copy is already there. Bytes go to a
// .part file beside the final name, which a later try resumes with a Range request;
// the hash is checked before the file takes its real name and a .ok file records it.
// Each source is tried up to Attempts times with Backoff between tries, and progress
// is reported as DownloadProgress. Throws ModelDownloadFailed.
public sealed class ModelStore(ModelFile[] set, HttpClient http)
{
    private readonly HttpClient _http = http;
    public string Folder { get; init; } = "";

    public int Attempts { get; init; } = 5;
    public TimeSpan Stall { get; init; } = TimeSpan.FromSeconds(60);
    /// <summary>
    /// Waits grow with the attempt number: 2, 4, 8, 16 seconds, then 30 seconds from the fifth try
    /// on.
    /// </summary>
    public Func<int, TimeSpan> Backoff { get; init; } = n => TimeSpan.FromSeconds(Math.Min(30, 2 << n));

    public string PathOf(ModelFile m) => Path.Combine(Folder, m.Name);

    public bool Have(ModelFile m)
    {
        var path = PathOf(m);
        try
        {
            // A file of the right size without a matching .ok marker is treated as absent, because
            // its hash was never checked.
            return File.Exists(path)
                && new FileInfo(path).Length == m.Size
                && File.ReadAllText(path + ".ok").Trim() == m.Sha256;
        }
        catch (IOException) { return false; }
    }

    public long PartBytes(ModelFile m)
    {
        var part = PathOf(m) + ".part";
        return File.Exists(part) ? new FileInfo(part).Length : 0;
    }

    // If it is already here and names its own hash, this returns at once.
    public async Task<string> EnsureAsync(ModelFile m, IProgress<DownloadProgress>? progress = null, CancellationToken ct = default)
    {
        if (Have(m))
        {
            return PathOf(m);
        }
        Directory.CreateDirectory(Folder);
        var final = PathOf(m);
        var part = final + ".part";
        var drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(Folder))!);
        // Only the bytes not yet in the .part file count, plus 200 MB of headroom; a 1.5 GB model
        // with 1 GB already fetched needs about 700 MB free.
        var needed = m.Size - PartBytes(m);
        if (drive.AvailableFreeSpace < needed + 200_000_000)
        {
            throw new ModelDownloadFailed("disk_full", $"{drive.AvailableFreeSpace / 1_000_000} MB free");
        }

        // If every source fails, this is thrown, replaced by whatever the last failure was.
        ModelDownloadFailed last = new("offline", "no source answered");
        foreach (var url in m.Urls)
        {
            for (var attempt = 0; attempt < Attempts; attempt++)
            {
                ct.ThrowIfCancellationRequested();
                try
                {
                    await DownloadOnce(m, url, part, progress, ct);
                    // A short body with no error means the stream ended early; the next try
                    // resumes from the .part length.
                    if (new FileInfo(part).Length < m.Size)
                    {
                        continue;
                    }
                    var got = await HashAsync(part, ct);
                    if (got != m.Sha256)
                    {
                        // The file arrived wrong: throw it away and try the next source.
                        File.Delete(part);
                        last = new ModelDownloadFailed("bad_file", $"{url} gave {got[..12]}");
                        break;
                    }
                    // The real name is given only after the hash matches, and the .ok marker is
                    // written after the move, so a crash in between leaves a file that Have
                    // rejects and that is fetched again.
                    File.Move(part, final, overwrite: true);
                    await File.WriteAllTextAsync(final + ".ok", m.Sha256, ct);
                    return final;
                }
                // This source said no and would again: do not retry it, move on to the next one.
                catch (ModelDownloadFailed e) when (e.Code == "blocked")
                {
                    last = e;
                    break;
                }
                catch (Exception e) when (e is HttpRequestException or IOException or TimeoutException or OperationCanceledException
                                            && !ct.IsCancellationRequested)
                {
                    last = new ModelDownloadFailed("offline", e.Message);
                    await Task.Delay(Backoff(attempt), ct);
                }
            }
        }
        throw last;
    }

    private async Task DownloadOnce(ModelFile m, string url, string part, IProgress<DownloadProgress>? progress, CancellationToken ct)
    {
        var have = File.Exists(part) ? new FileInfo(part).Length : 0;
        // A .part file longer than the model cannot be a prefix of it, so it is started again.
        if (have > m.Size)
        {
            File.Delete(part);
            have = 0;
        }
        using var req = new HttpRequestMessage(HttpMethod.Get, url);
        if (have > 0)
        {
            req.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(have, null);
        }
        using var stall = CancellationTokenSource.CreateLinkedTokenSource(ct);
        stall.CancelAfter(Stall);
        // ResponseHeadersRead lets the body stream to disk instead of being buffered in memory.
        using var resp = await _http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, stall.Token);
        // 416 with a full-size file: there is nothing left to fetch.
        if (resp.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable && have == m.Size)
        {
            return;
        }
        if (!resp.IsSuccessStatusCode)
        {
            throw new ModelDownloadFailed("blocked", $"{url} answered {(int)resp.StatusCode}");
        }
        if (resp.Content.Headers.ContentType?.MediaType?.Contains("html") == true)
        {
            throw new ModelDownloadFailed("blocked", $"{url} answered a web page (a filter?)");
        }
        // No 206 means the Range header was ignored and the whole body is coming:
        // restart the file rather than appending the body to the half already there.
        if (resp.StatusCode != HttpStatusCode.PartialContent)
        {
            have = 0;
        }

        using var src = await resp.Content.ReadAsStreamAsync(stall.Token);
        // Create truncates the old .part when the server sent the whole file; Append adds to it
        // only after a 206.
        using var dst = new FileStream(part, have == 0 ? FileMode.Create : FileMode.Append, FileAccess.Write, FileShare.None, 1 << 20);
        var buf = new byte[1 << 20];
        long done = have, lastReport = 0;
        var source = new Uri(url).Host;
        while (true)
        {
            // Every read gets a fresh stall window.
            stall.CancelAfter(Stall);
            var n = await src.ReadAsync(buf, stall.Token);
            if (n == 0)
            {
                break;
            }
            // Writes use only the caller's token, so the stall timer covers reads from the network
            // and not the disk.
            await dst.WriteAsync(buf.AsMemory(0, n), ct);
            done += n;
            // Progress is reported about every 4 MB, and always once at full size so the last
            // report reads 100%.
            if (done - lastReport >= 4_000_000 || done == m.Size)
            {
                lastReport = done;
                progress?.Report(new DownloadProgress(m.Label, done, m.Size, source));
            }
        }
    }

    private static async Task<string> HashAsync(string path, CancellationToken ct)
    {
        using var f = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 1 << 20);
        var sha = await SHA256.HashDataAsync(f, ct);
        // Lowercase hex, so ModelFile.Sha256 must be lowercase too or every download counts as
        // bad_file.
        return Convert.ToHexStringLower(sha);
    }
}
