using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace YiddishDesktop.Core;

/// <summary>
/// Split-mode client. The device registers for a signed pass, which is
/// checked against this client's public key, device, model and kind, and
/// renewed before it runs out. Audio and the JSON doors travel with that pass.
/// When no fixed base address is given, the client follows the current server
/// address and may move once to a fallback server. Ctor throws on a bad key.
/// </summary>
public sealed class SplitClient : IDisposable
{
    public const string DefaultBase = "https://dictate.example/";
    public static readonly TimeSpan RenewBefore = TimeSpan.FromHours(2);

    readonly HttpClient _http;
    readonly byte[] _publicKey;
    readonly Uri? _fixed;

    /// <summary>
    /// The saved hearing config (JSON object), set from Main. Sent as a header
    /// on the requests Hearing picks for it.
    /// </summary>
    public static string Hears { get; set; } = "";

    public SplitClient(string baseUrl, string device, byte[] publicKey, string appVersion,
        HttpMessageHandler? handler = null, SplitPass? saved = null, string model = "v7b", string kind = "pc")
    {
        var b = baseUrl.EndsWith('/') ? baseUrl : baseUrl + "/";
        // Only an address other than DefaultBase is pinned. The default leaves _fixed null, so
        // Base follows ServerAddress.Now and the client may move to the fallback server.
        _fixed = b == DefaultBase ? null : new Uri(b);
        Device = device;
        _publicKey = publicKey;
        AppVersion = appVersion;
        Model = model;
        // Any kind other than "sound" becomes "pc". The pass checks below compare against this
        // normalised Kind, not the raw argument.
        Kind = kind == "sound" ? "sound" : "pc";
        _http = handler != null ? new HttpClient(handler) : new HttpClient();
        _http.Timeout = TimeSpan.FromSeconds(60);
        // A saved pass is reused only when it still matches this device, model and kind.
        if (saved != null)
        {
            var old = SplitPass.Read(saved.Token, publicKey);
            // The pass field Version holds the model name. A saved pass for another device, model
            // or kind is dropped silently, and the first authed call then registers again.
            if (old != null && old.Device == device && old.Version == model && old.Kind == Kind) Pass = old;
        }
    }

    public Uri Base => _fixed ?? new Uri(ServerAddress.Now);
    public string Device { get; }
    public string AppVersion { get; }
    /// <summary>
    /// The model the pass must name: a pass for another model is refused.
    /// </summary>
    public string Model { get; }
    /// <summary>kind: "pc" (the default) or "sound". The pass must name the
    /// same kind.</summary>
    public string Kind { get; }

    public SplitPass? Pass { get; private set; }

    /// <summary>The accepted agreement: its text hash and language.</summary>
    public (string, string)? Agreed { get; set; }

    /// <summary>Asked on register when no agreement has been accepted yet.</summary>
    public Func<Task<(string, string)?>>? AskAgreement { get; set; }

    public event Action<SplitPass>? PassChanged;

    /// <summary>The signed-in account's token, sent along on register when present.</summary>
    public Func<string?>? AccountToken { get; set; }

    public event Action? AccountSignedOut;

    public void ForgetPass() => Pass = null;

    public string LastReportRef { get; private set; } = "";

    Uri U(string path) => new Uri(Base, path);

    public async Task<SplitPass> EnsurePassAsync(CancellationToken ct = default)
    {
        var cur = Pass;
        // The current pass is reused only while FreshFor(RenewBefore) holds. Otherwise a full
        // register runs, which also asks for the agreement if none is stored.
        if (cur != null && cur.FreshFor(RenewBefore)) return cur;
        return await RegisterAsync(ct);
    }

    /// <summary>
    /// POST /v1/split/register: needs the accepted agreement; the pass that
    /// comes back must be signed for this device, model and kind.
    /// </summary>
    public async Task<SplitPass> RegisterAsync(CancellationToken ct = default)
    {
        (string, string) agreed;
        // AskAgreement is called only when nothing has been accepted yet. If it returns null,
        // Agreed stays null and the call fails with not_agreed without touching the network.
        if (Agreed == null && AskAgreement != null) Agreed = await AskAgreement();
        if (Agreed is { } ok) agreed = ok;
        else throw new ListenerProblem("not_agreed", "the agreement was not accepted");
        var req = new JsonObject { ["device"] = Device, ["model"] = Model, ["app_version"] = AppVersion, ["kind"] = Kind,
            ["agreement"] = new JsonObject { ["text_sha256"] = agreed.Item1, ["lang"] = agreed.Item2 } };
        var account = AccountToken?.Invoke();
        if (!string.IsNullOrEmpty(account)) req["account_token"] = account;
        // Register sends no pass (authed: false), so a 401 here is not answered by registering
        // again; it surfaces as "unauthorized".
        using var r = await Send(() => new HttpRequestMessage(HttpMethod.Post, U("v1/split/register"))
        {
            Content = new StringContent(req.ToJsonString(), Encoding.UTF8, "application/json"),
        }, authed: false, ct);
        var obj = JsonNode.Parse(await r.Content.ReadAsStringAsync(ct)) as JsonObject;
        // The sign-out notice, the defaults and the app news are delivered before the pass is
        // checked. Listeners get them even when the returned pass is then refused.
        if ((string?)obj?["account"] == "signed_out") AccountSignedOut?.Invoke();
        var p = SplitPass.Read((string?)obj?["pass"] ?? "", _publicKey);
        HeardDefaults(obj?["defaults"]);
        HeardApp(obj?["app"]);
        // A pass that fails the signature check, or that names another device, model or kind, is
        // never stored, and PassChanged does not fire.
        if (p == null || p.Device != Device || p.Version != Model || p.Kind != Kind)
            throw new ListenerProblem("unauthorized", "the pass was not signed by Lakeside Labs");
        Pass = p;
        PassChanged?.Invoke(p);
        return p;
    }

    /// <summary>GET /v1/split/model → staging file → atomic move.</summary>
    public async Task DownloadModelAsync(string path, IProgress<DownloadProgress>? progress = null,
        CancellationToken ct = default)
    {
        // ResponseHeadersRead lets the body stream to disk in 64 KiB reads instead of being
        // buffered whole in memory.
        using var r = await Send(() => Authed(HttpMethod.Get, "v1/split/model"), authed: true, ct,
            HttpCompletionOption.ResponseHeadersRead);
        // Without a Content-Length the total is 0. Progress then reports 0 as the total, and the
        // length check after the loop is skipped.
        var total = r.Content.Headers.ContentLength ?? 0;
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // Data goes to the ".part" file first, so a cut-off download never replaces the file at
        // path.
        var tmp = path + ".part";
        using var src = await r.Content.ReadAsStreamAsync(ct);
        using (var dst = File.Create(tmp))
        {
            var buf = new byte[65536];
            long done = 0, lastReport = 0;
            int n;
            while ((n = await src.ReadAsync(buf, ct)) > 0)
            {
                await dst.WriteAsync(buf.AsMemory(0, n), ct);
                done += n;
                // Progress is reported once more than 4,000,000 bytes have arrived since the last
                // report. With full 65,536-byte reads that is every 62nd read (62 × 65,536 =
                // 4,063,232). No report is made for the final short stretch.
                if (done - lastReport > 4_000_000)
                {
                    lastReport = done;
                    progress?.Report(new DownloadProgress("Yiddish listener", done, total, "our server"));
                }
            }
            // This throw comes before the move, so the existing file at path stays as it was.
            if (total > 0 && done != total) throw new ListenerProblem("offline", "download cut off");
        }
        // The move happens after dst is closed by the block above, and it overwrites any older
        // model.
        File.Move(tmp, path, overwrite: true);
    }

    /// <summary>POST /v1/split/key → the key bytes and their sha256.</summary>
    public async Task<(byte[] Key, string Sha256)> KeyAsync(CancellationToken ct = default)
    {
        using var r = await Send(() =>
        {
            var req = Authed(HttpMethod.Post, "v1/split/key");
            req.Content = new ByteArrayContent(Array.Empty<byte>());
            return req;
        }, authed: true, ct);
        var obj = JsonNode.Parse(await r.Content.ReadAsStringAsync(ct)) as JsonObject;
        // A missing key yields an empty array and an empty hash rather than an exception. A key
        // that is not valid hex throws FormatException.
        return (Convert.FromHexString((string?)obj?["key"] ?? ""), (string?)obj?["sha256"] ?? "");
    }

    public Task<string> WriteAsync(byte[] signal, CancellationToken ct = default)
        => Text("v1/split/write", signal, ct);

    public Task<(string Text, string? Item)> WriteItemAsync(byte[] signal, CancellationToken ct = default)
        => TextItem("v1/split/write", signal, ct, null);

    public Task<(string Text, string? Item)> AudioItemAsync(byte[] pcm16, string? piece, CancellationToken ct = default)
        => TextItem("v1/split/audio", pcm16, ct, piece);

    public Task<(int Status, JsonObject? Body, int RetryAfter)> FixAsync(JsonObject body, CancellationToken ct = default)
        => DoorR(HttpMethod.Post, "v1/split/fix", body, ct);

    public Task<(int Status, JsonObject? Body, int RetryAfter)> WordsAsync(JsonObject body, CancellationToken ct = default)
        => DoorR(HttpMethod.Post, "v1/split/words", body, ct);

    /// <summary>POST /v1/split/forget: "session" or, for anything else, "computer".</summary>
    public Task<(int Status, JsonObject? Body, int RetryAfter)> ForgetAsync(string scope, string nonce, CancellationToken ct = default)
        => DoorR(HttpMethod.Post, "v1/split/forget", new JsonObject
        {
            ["confirm"] = "delete-my-recordings",
            ["at"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            ["nonce"] = nonce,
            ["scope"] = scope == "session" ? "session" : "computer",
        }, ct);

    /// <summary>
    /// The server's defaults, fired whenever a register answer carries them.
    /// </summary>
    public event Action<ServerDefaults>? DefaultsHeard = null;

    internal void HeardDefaults(JsonNode? n)
    {
        var d = ServerDefaults.From(n);
        if (d != null) DefaultsHeard?.Invoke(d);
    }

    /// <summary>
    /// The server's word on this build, fired whenever a register answer
    /// carries it.
    /// </summary>
    public event Action<ServerAppNews>? AppHeard = null;

    internal void HeardApp(JsonNode? n)
    {
        var a = ServerAppNews.From(n);
        if (a != null) AppHeard?.Invoke(a);
    }

    public Task<string> AudioAsync(byte[] pcm16, CancellationToken ct = default)
        => Text("v1/split/audio", pcm16, ct);

    public Task<string> AudioAsync(byte[] pcm16, string? piece, CancellationToken ct = default)
        => Text("v1/split/audio", pcm16, ct, piece);

    /// <summary>
    /// POST /v1/split/audio in live mode: the answer must name the sample
    /// position that follows this chunk.
    /// </summary>
    public async Task<string> AudioLiveAsync(byte[] pcm16, string piece, int from, CancellationToken ct = default)
    {
        using var r = await Send(() =>
        {
            var req = Authed(HttpMethod.Post, "v1/split/audio");
            req.Headers.TryAddWithoutValidation("X-YD-Piece", piece);
            req.Headers.TryAddWithoutValidation("X-YD-Live", from.ToString(CultureInfo.InvariantCulture));
            req.Content = new ByteArrayContent(pcm16);
            req.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            return req;
        }, authed: true, ct, live: true);
        var obj = JsonNode.Parse(await r.Content.ReadAsStringAsync(ct)) as JsonObject;
        // A missing or non-numeric "live" field is taken to mean the server has no live mode at
        // all.
        if (obj?["live"] is not JsonValue live || !live.TryGetValue<long>(out var next))
            throw new ListenerProblem("no_live", "this server has no live words");
        // pcm16 holds 16-bit samples, two bytes each. With from = 16000 and 32,000 bytes sent, the
        // server must answer 32000. Any other value means the server and the client disagree on
        // position.
        if (next != from + pcm16.Length / 2) throw new ListenerProblem("busy", "live out of step");
        return (string?)obj["text"] ?? "";
    }

    public Task<string> TranslateAsync(byte[] pcm16, CancellationToken ct = default)
        => Text("v1/split/translate", pcm16, ct);

    /// <summary>GET /v1/split/usage; null when it cannot be read.</summary>
    public async Task<SplitUsage?> UsageAsync(CancellationToken ct = default)
    {
        // Only ListenerProblem turns into null. Cancellation and malformed JSON still propagate to
        // the caller.
        try
        {
            using var r = await Send(() => Authed(HttpMethod.Get, "v1/split/usage"), authed: true, ct);
            return SplitUsage.Parse(await r.Content.ReadAsStringAsync(ct));
        }
        catch (ListenerProblem) { return null; }
    }

    /// <summary>POST /v1/split/report; "" on success, else the error code.</summary>
    public async Task<string> ReportAsync(string kind, string cleanedLog, CancellationToken ct = default)
    {
        var (status, body) = await Door(HttpMethod.Post, "v1/split/report", new JsonObject
        {
            ["kind"] = kind,
            ["app_version"] = AppVersion,
            ["log"] = cleanedLog,
        }, ct);
        // LastReportRef keeps its previous value when a report fails.
        if (status == 200) LastReportRef = (string?)body?["ref"] ?? "";
        return status == 200 ? "" : ErrorOf(status, body);
    }

    /// <summary>POST /v1/split/contact.</summary>
    public async Task<(string Err, string? Masked)> ContactSaveAsync(string contact, string lang, string shown,
        CancellationToken ct = default)
    {
        var (status, body) = await Door(HttpMethod.Post, "v1/split/contact",
            new JsonObject { ["contact"] = contact, ["lang"] = lang, ["shown"] = shown, ["app_version"] = AppVersion }, ct);
        return status == 200 ? ("", (string?)body?["masked"])
            : (ErrorOf(status, body), null);
    }
    public async Task<(string Err, bool Stored, string? Masked)> ContactGetAsync(CancellationToken ct = default)
    {
        var (status, body) = await Door(HttpMethod.Get, "v1/split/contact", null, ct);
        return status == 200 ? ("", (bool?)body?["stored"] ?? false, (string?)body?["masked"])
            : (ErrorOf(status, body), false, null);
    }
    public async Task<string> ContactRemoveAsync(CancellationToken ct = default)
    {
        var (status, body) = await Door(HttpMethod.Delete, "v1/split/contact", null, ct);
        return status == 200 ? "" : ErrorOf(status, body);
    }
    /// <summary>"offline" when no answer came back, else the server's error code or the status.</summary>
    static string ErrorOf(int status, JsonObject? o) => status == 0 ? "offline" : ((string?)o?["error"] ?? status.ToString());

    /// <summary>
    /// One JSON door: the status &amp; body back.
    /// </summary>
    async Task<(int Status, JsonObject? Body)> Door(HttpMethod method, string path, JsonObject? body, CancellationToken ct)
    {
        var (status, obj, _) = await DoorR(method, path, body, ct);
        return (status, obj);
    }
    async Task<(int Status, JsonObject? Body, int RetryAfter)> DoorR(HttpMethod method, string path, JsonObject? body, CancellationToken ct)
    {
        // JSON doors never throw for network or pass trouble; they return status 0 for offline, or
        // 401 with the problem code in the body. A 401 on the first try drops the pass and loops,
        // so EnsurePassAsync registers again. A second 401 is returned as it is.
        for (var attempt = 0; ; attempt++)
        {
            try { await EnsurePassAsync(ct); }
            catch (ListenerProblem lp) { return (lp.Code == "offline" ? 0 : 401, new JsonObject { ["error"] = lp.Code }, 0); }
            var req = Authed(method, path);
            if (body != null) req.Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json");
            HttpResponseMessage r;
            try { r = await _http.SendAsync(req, ct); }
            catch (HttpRequestException) { return (0, null, 0); }
            catch (TaskCanceledException) when (!ct.IsCancellationRequested) { return (0, null, 0); }
            using (r)
            {
                JsonObject? obj = null;
                // A body that is not a JSON object leaves obj null, and the status alone is
                // returned.
                try { obj = JsonNode.Parse(await r.Content.ReadAsStringAsync(ct)) as JsonObject; } catch { }
                if (r.StatusCode == System.Net.HttpStatusCode.Unauthorized && attempt == 0) { Pass = null; continue; }
                // Only a Retry-After given as a delay is read. The date form, or no header, gives
                // 0.
                return ((int)r.StatusCode, obj, (int?)r.Headers.RetryAfter?.Delta?.TotalSeconds ?? 0);
            }
        }
    }

    async Task<string> Text(string path, byte[] body, CancellationToken ct, string? piece = null)
    {
        using var r = await Send(() =>
        {
            var req = Authed(HttpMethod.Post, path);
            if (piece != null) req.Headers.TryAddWithoutValidation("X-YD-Piece", piece);
            req.Content = new ByteArrayContent(body);
            req.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            return req;
        }, authed: true, ct);
        return (string?)(JsonNode.Parse(await r.Content.ReadAsStringAsync(ct)) as JsonObject)?["text"]
            ?? throw new ListenerProblem("engine_error", "no text in the answer");
    }

    async Task<(string Text, string? Item)> TextItem(string path, byte[] body, CancellationToken ct, string? piece)
    {
        using var r = await Send(() =>
        {
            var req = Authed(HttpMethod.Post, path);
            if (piece != null) req.Headers.TryAddWithoutValidation("X-YD-Piece", piece);
            req.Headers.TryAddWithoutValidation("X-YD-Item", "1");
            req.Content = new ByteArrayContent(body);
            req.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            return req;
        }, authed: true, ct);
        var obj = JsonNode.Parse(await r.Content.ReadAsStringAsync(ct)) as JsonObject;
        var text = (string?)obj?["text"] ?? throw new ListenerProblem("engine_error", "no text in the answer");
        string? item = null;
        // The cast throws when "item" is not a string. That case is treated as no item, as is
        // anything EasyFix.IsItem rejects.
        try { item = (string?)obj?["item"]; } catch { }
        return (text, EasyFix.IsItem(item) ? item : null);
    }

    HttpRequestMessage Authed(HttpMethod method, string path)
    {
        var req = new HttpRequestMessage(method, U(path));
        req.Headers.TryAddWithoutValidation("Authorization", "YDPass " + Pass?.Token);
        req.Headers.TryAddWithoutValidation("X-YD-Device", Device);
        // Hearing.Header chooses by path whether the saved config goes out. Null means no
        // X-YD-Hears header.
        var hears = Hearing.Header(Hears, path);
        if (hears != null) req.Headers.TryAddWithoutValidation("X-YD-Hears", hears);
        return req;
    }

    /// <summary>
    /// Ensure fresh pass → send → on 401 or 403/sound_only, register again and
    /// repeat once → map JSON error codes. A network failure is retried once;
    /// without a fixed base, the client may then move once to the fallback
    /// server. A 429 with a wait of at most 3 s is waited out and retried,
    /// except in live mode.
    /// </summary>
    async Task<HttpResponseMessage> Send(Func<HttpRequestMessage> make, bool authed, CancellationToken ct,
        HttpCompletionOption how = HttpCompletionOption.ResponseContentRead, bool live = false)
    {
        // The pass is checked once before the loop. Later retries rely on the re-register steps
        // inside the loop instead.
        if (authed) await EnsurePassAsync(ct);
        var moved = false;
        for (var attempt = 0; ; attempt++)
        {
            HttpResponseMessage r;
            // make() builds a fresh request on every attempt because a sent HttpRequestMessage
            // cannot be sent again.
            try { r = await _http.SendAsync(make(), how, ct); }
            catch (HttpRequestException) when (attempt == 0) { continue; }
            catch (HttpRequestException e)
            {
                // Setting attempt to -1 makes the next pass through the loop attempt 0. The
                // fallback server then gets the same one retry, re-register and 429 wait as the
                // first server.
                if (MoveToFallback(ref moved)) { attempt = -1; continue; }
                throw new ListenerProblem("offline", e.Message);
            }
            catch (TaskCanceledException e) when (!ct.IsCancellationRequested)
            {
                if (MoveToFallback(ref moved)) { attempt = -1; continue; }
                throw new ListenerProblem("offline", "timed out: " + e.Message);
            }
            if (r.IsSuccessStatusCode)
            {
                // A real answer is JSON: a web page in front of the server answers 200 too.
                if (r.Content.Headers.ContentType?.MediaType?.Contains("html") == true)
                {
                    r.Dispose();
                    if (MoveToFallback(ref moved)) { attempt = -1; continue; }
                    throw new ListenerProblem("blocked", "a web page instead of our server");
                }
                return r;
            }
            // The error code and headers are read before the response is disposed.
            var code = await ErrorCode(r);
            var st = r.StatusCode;
            var retryIn = r.Headers.RetryAfter?.Delta;
            r.Dispose();
            // Pass is cleared first, so RegisterAsync always asks for a new pass. If that register
            // fails, its exception leaves Send.
            if (st == System.Net.HttpStatusCode.Unauthorized && authed && attempt == 0) { Pass = null; await RegisterAsync(ct); continue; }
            // A "pc" pass refused with sound_only gets one fresh register. Kind stays "pc", so the
            // retry only helps if the server now issues a pass that is accepted.
            if (st == System.Net.HttpStatusCode.Forbidden && code == "sound_only" && authed && attempt == 0 && Kind == "pc")
            { Pass = null; await RegisterAsync(ct); continue; }
            // Only a short wait of at most 3 s on the first attempt is waited out here. Longer
            // waits, and every 429 in live mode, surface as "busy" with the delay in the message.
            if (st == (System.Net.HttpStatusCode)429 && attempt == 0 && !live
                && retryIn is { } waiting && waiting <= TimeSpan.FromSeconds(3))
            { await Task.Delay(waiting, ct); continue; }
            // 402 maps to minutes_used. The day caps keep their own code. Any status not listed
            // maps to engine_error with the raw status and code.
            throw st switch
            {
                System.Net.HttpStatusCode.PaymentRequired => new ListenerProblem("minutes_used", code),
                System.Net.HttpStatusCode.Forbidden when code == "update_required" => new ListenerProblem("update_required", code),
                System.Net.HttpStatusCode.Unauthorized or System.Net.HttpStatusCode.Forbidden => new ListenerProblem("unauthorized", code),
                (System.Net.HttpStatusCode)429 when code is "day_cap" or "ip_day_cap" => new ListenerProblem(code, code),
                (System.Net.HttpStatusCode)429 or System.Net.HttpStatusCode.ServiceUnavailable
                    => new ListenerProblem("busy", code + (retryIn is { } t ? $" retry {t.TotalSeconds:0}s" : "")),
                _ => new ListenerProblem("engine_error", $"{(int)st} {code}" + (r.Headers.TryGetValues("X-YD-Held", out var held) ? " held=" + held.FirstOrDefault() : ""))
            };
        }
    }

    /// <summary>
    /// Moves once to the fallback server when the base address is not fixed.
    /// </summary>
    bool MoveToFallback(ref bool moved)
    {
        // ServerAddress.Fallback decides whether a move takes place. After a move, Base reads the
        // new address from ServerAddress.Now. The moved flag limits this to one move per Send
        // call.
        if (moved || _fixed != null || !ServerAddress.Fallback(Base.ToString())) return false;
        moved = true;
        return true;
    }

    static async Task<string> ErrorCode(HttpResponseMessage r)
    {
        // If the body is unreadable or has no "error" field, the numeric status stands in as the
        // code, for example "502".
        try { return (string?)(JsonNode.Parse(await r.Content.ReadAsStringAsync()) as JsonObject)?["error"] ?? ((int)r.StatusCode).ToString(); }
        catch { return ((int)r.StatusCode).ToString(); }
    }

    public void Dispose() => _http.Dispose();

    /// <summary>
    /// This machine's id: HMAC-SHA256 keyed with "YiddishDesktop/device/v1"
    /// over machine-guid|volume-serial|tpm-hash (UTF-8, machine guid
    /// lower-cased), as lower-case hex.
    /// </summary>
    public static string DeviceId(string machineGuid, string volumeSerial, string? tpmHash = null)
    {
        // The GUID is trimmed and lower-cased and the serial only trimmed, so case changes in the
        // GUID keep the same id. A null TPM hash leaves an empty last field after the second "|".
        var input = Encoding.UTF8.GetBytes($"{machineGuid.Trim().ToLowerInvariant()}|{volumeSerial.Trim()}|{tpmHash ?? ""}");
        return Convert.ToHexStringLower(HMACSHA256.HashData(Encoding.UTF8.GetBytes("YiddishDesktop/device/v1"), input));
    }
}
