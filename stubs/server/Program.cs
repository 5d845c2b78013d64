// Stands in for the maker's servers, for runs and tests on 127.0.0.1 only: the split API
// (v1/split/..., SplitClient), the accounts API (Accounts.cs, AccountClient), the update feed
// (files under /desktop/updates/, FeedSource) and a test build's download folder
// (App.GetNewBuild). HTTPS with the certificate cert.sh makes; start it with run.sh. Everything is
// kept in memory for the life of the process.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.Extensions.FileProviders;
using static Wire;

var app = WebApplication.CreateBuilder(args).Build();
var gate = new object();
double heard = 0;                 // seconds of final audio heard, for usage
long unlimitedUntil = 0;          // only POST /stub/plan sets it
var pieces = new Dictionary<string, List<short>>();     // live audio per X-YD-Piece
var signals = new Dictionary<string, List<double>>();   // frame energies per YDS1 piece id
var fixes = new Dictionary<string, int>();              // item → last accepted rev
var words = new Dictionary<string, string>();           // the word list: w → r
int wordsRev = 0, reports = 0;
var contacts = new Dictionary<string, string>();        // device → masked contact
// This server's settings, sent with the usage as the server's defaults: it offers the choice of
// what it hears, and takes the words people add.
var defaults = new JsonObject { ["hears"] = true, ["words_send"] = true };

// The update feed: whatever is in the folder, as it is. This server holds no feed key, so the
// shipped feed.sig is refused by the program; tests put their own signed feed in a folder of
// their own and pass it in YD_FEED_DIR.
var feedDir = Path.GetFullPath(Environment.GetEnvironmentVariable("YD_FEED_DIR") ?? "feed");
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(feedDir), RequestPath = "/desktop/updates", ServeUnknownFileTypes = true,
});

// A test build's hidden folder (UpdateInfo.HiddenFolder): "v7b-" and the first 24 hex digits of
// SHA-256 over the tester password (YD_TEST_PASSWORD), holding what is in YD_TESTER_DIR; its
// latest.json names the newest YiddishDesktop-Test-<version>.exe there, with the size and SHA-256 of
// the file itself.
if (Environment.GetEnvironmentVariable("YD_TEST_PASSWORD") is { Length: > 0 } testPassword)
{
    var hidden = "/desktop/v7b-" + Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(testPassword)))[..24];
    var testerDir = Directory.CreateDirectory(Path.GetFullPath(Environment.GetEnvironmentVariable("YD_TESTER_DIR") ?? "tester")).FullName;
    app.UseStaticFiles(new StaticFileOptions
    {
        FileProvider = new PhysicalFileProvider(testerDir), RequestPath = hidden, ServeUnknownFileTypes = true,
    });
    app.MapGet(hidden + "/latest.json", () =>
    {
        var newest = Directory.GetFiles(testerDir, "YiddishDesktop-Test-*.exe")
            .Select(f => (File: f, Version: Version.TryParse(Path.GetFileNameWithoutExtension(f)["YiddishDesktop-Test-".Length..], out var v) ? v : null))
            .Where(b => b.Version != null).MaxBy(b => b.Version);
        if (newest.File == null) return Error(404, "no_build");
        using var build = File.OpenRead(newest.File);
        return Results.Json(new JsonObject
        {
            ["version"] = newest.Version!.ToString(), ["url"] = Path.GetFileName(newest.File),
            ["sha256"] = Convert.ToHexStringLower(SHA256.HashData(build)), ["size"] = build.Length,
        });
    });
}

// The licence: the program checks a pass against the maker's public key, and only the maker's
// private key signs one, so register always refuses (SplitClient reads a 403 as "unauthorized").
app.MapPost("/v1/split/register", () => Error(403, "unauthorized"));

// Calls behind the pass. The program has already checked the pass it sends against the key it was
// built with; the stand-in holds no key to check it again, so it sees only that one of the right
// shape (claims.signature) came along.
var split = app.MapGroup("/v1/split").AddEndpointFilter(async (c, next) =>
    c.HttpContext.Request.Headers.Authorization.ToString() is var a && a.StartsWith("YDPass ")
        && a[7..].Split('.') is [{ Length: > 0 }, { Length: > 0 }]
        ? await next(c) : Error(401, "unauthorized"));

// No model exists to serve, nor a key for one.
split.MapGet("/model", () => Error(404, "no_model"));
split.MapPost("/key", () => Error(404, "no_model"));

// Unpaid: free minutes counted from what was heard; a plan only as a test set it.
split.MapGet("/usage", () =>
{
    lock (gate)
    {
        var o = new JsonObject { ["free_seconds"] = 3600, ["free_left_seconds"] = Math.Max(0, 3600 - heard), ["beta_free"] = false, ["defaults"] = defaults.DeepClone() };
        if (unlimitedUntil > 0) o["unlimited_until"] = unlimitedUntil;
        return Results.Json(o);
    }
});
bool Used() => heard >= 3600 && unlimitedUntil <= DateTimeOffset.UtcNow.ToUnixTimeSeconds();
string Item() => $"{DateTime.UtcNow:yyyy-MM-dd}.{Guid.NewGuid():N}";

split.MapPost("/audio", async (HttpRequest req) =>
{
    var body = await Bytes(req);
    if (body.Length % 2 != 0) return Error(400, "bad_audio");
    var piece = req.Headers["X-YD-Piece"].ToString();
    var live = req.Headers["X-YD-Live"].ToString();
    // Asked to hear English only, it writes English letters by the same rule.
    var letters = req.Headers["X-YD-Hears"] == "en" ? Speech.English : Speech.Yiddish;
    lock (gate)
    {
        if (Used()) return Error(402, "minutes_used");
        if (live != "")
        {
            // Live words: the new samples must follow what is held for the piece; from 0 starts
            // it again.
            if (piece == "" || !int.TryParse(live, out var from)) return Error(400, "bad_live");
            if (from == 0) pieces[piece] = new List<short>();
            if (!pieces.TryGetValue(piece, out var held) || held.Count != from)
            {
                req.HttpContext.Response.Headers["X-YD-Held"] = (held?.Count ?? 0).ToString();
                return Error(409, "live_out_of_order");
            }
            held.AddRange(Speech.Pcm(body));
            return Results.Json(new JsonObject { ["live"] = from + body.Length / 2, ["text"] = Speech.FromPcm(held, letters) });
        }
        // A final carries the whole piece again, so what live words held for it is let go.
        if (piece != "") pieces.Remove(piece);
        heard += body.Length / 2 / 16000.0;
        var o = new JsonObject { ["text"] = Speech.FromPcm(Speech.Pcm(body), letters) };
        if (req.Headers["X-YD-Item"] == "1") o["item"] = Item();
        return Results.Json(o);
    }
});

split.MapPost("/translate", async (HttpRequest req) =>
{
    var body = await Bytes(req);
    if (body.Length % 2 != 0) return Error(400, "bad_audio");
    lock (gate)
    {
        if (Used()) return Error(402, "minutes_used");
        heard += body.Length / 2 / 16000.0;
        return Results.Json(new JsonObject { ["text"] = Speech.FromPcm(Speech.Pcm(body), Speech.English) });
    }
});

// The front half's signal, "YDS1": kind (0 final, 1 live), piece id, first frame and count,
// then count×1024 int8 codes and count float32 scales.
split.MapPost("/write", async (HttpRequest req) =>
{
    var b = await Bytes(req);
    if (b.Length < 32 || Encoding.ASCII.GetString(b, 0, 4) != "YDS1") return Error(400, "bad_signal");
    int from = (int)BitConverter.ToUInt32(b, 24), count = (int)BitConverter.ToUInt32(b, 28);
    if ((long)b.Length != 32 + 1028L * count) return Error(400, "bad_signal");
    var id = Convert.ToHexStringLower(b, 8, 16);
    var energy = new List<double>();
    for (int f = 0; f < count; f++)
    {
        double sum = 0;
        for (int j = 0; j < 1024; j++) sum += Math.Abs((sbyte)b[32 + f * 1024 + j]);
        energy.Add(BitConverter.ToSingle(b, 32 + count * 1024 + f * 4) * sum / 1024);
    }
    lock (gate)
    {
        if (Used()) return Error(402, "minutes_used");
        if (b[4] == 1)
        {
            // A preview adds its frames at their place in the piece; the text is the whole piece.
            var held = signals.TryGetValue(id, out var h) ? h : signals[id] = new List<double>();
            if (from > held.Count) return Error(409, "live_out_of_order");
            held.RemoveRange(from, held.Count - from);
            held.AddRange(energy);
            return Results.Json(new JsonObject { ["text"] = Speech.FromSignal(held, Speech.Yiddish) });
        }
        signals.Remove(id);
        heard += count * 0.08;
        var o = new JsonObject { ["text"] = Speech.FromSignal(energy, Speech.Yiddish) };
        if (req.Headers["X-YD-Item"] == "1") o["item"] = Item();
        return Results.Json(o);
    }
});

// Corrections: a rev not above the one already taken for the item is stale.
split.MapPost("/fix", async (HttpRequest req) =>
{
    var o = await Json(req);
    if (o?["item"] is not JsonValue iv || !iv.TryGetValue<string>(out var item) || !Regex.IsMatch(item, @"^\d{4}-\d{2}-\d{2}\.[0-9a-f]{32}$")
        || o["rev"] is not JsonValue rv || !rv.TryGetValue<int>(out var rev) || rev is < 1 or > 20 || o["spans"] is not JsonArray)
        return Error(400, "bad_fix");
    lock (gate)
    {
        if (fixes.TryGetValue(item, out var had) && rev <= had) return Results.Json(new JsonObject { ["rev"] = had }, statusCode: 409);
        fixes[item] = rev;
        return Results.Json(new JsonObject { ["rev"] = rev });
    }
});

// The word list, as WordsSync sends it: reset (rev 0), removes and adds, each other op at the
// next rev. The hash is the one the client checks.
split.MapPost("/words", async (HttpRequest req) =>
{
    var o = await Json(req);
    var op = (string?)o?["op"];
    if (o == null || (int?)o["norm_v"] != 1 || op is not ("reset" or "remove" or "add") || o["rev"] is not JsonValue rv || !rv.TryGetValue<int>(out var rev))
        return Error(400, "bad_words");
    lock (gate)
    {
        if (op != "reset" && rev != wordsRev + 1) return Results.Json(new JsonObject { ["rev"] = wordsRev, ["hash"] = WordsHash() }, statusCode: 409);
        if (op == "reset") words.Clear();
        foreach (var n in o["items"] as JsonArray ?? [])
            if (op == "remove") words.Remove((string?)n ?? "");
            else if (op == "add" && (string?)n?["w"] is { Length: > 0 } w && (string?)n?["r"] is { Length: > 0 } r) words[w] = r;
        wordsRev++;
        return Results.Json(new JsonObject { ["rev"] = wordsRev, ["hash"] = WordsHash() });
    }
});
string WordsHash() => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(
    string.Join("\n", words.Select(p => p.Key + "\x1F" + p.Value).Order(StringComparer.Ordinal)))));

// Nothing of the recordings is kept here but the pieces still open; those go.
split.MapPost("/forget", async (HttpRequest req) =>
{
    var o = await Json(req);
    if ((string?)o?["confirm"] != "delete-my-recordings") return Error(400, "confirm");
    lock (gate) { pieces.Clear(); signals.Clear(); }
    return Results.Json(new JsonObject());
});

split.MapPost("/report", async (HttpRequest req) =>
{
    var o = await Json(req);
    if ((string?)o?["log"] is not { } log) return Error(400, "bad_report");
    lock (gate) reports++;
    return Results.Json(new JsonObject { ["ref"] = $"R{reports:D4}-{Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(log)))[..8]}" });
});

// Stay in touch: one contact per device, only ever shown back masked.
split.MapPost("/contact", async (HttpRequest req) =>
{
    var c = ((string?)(await Json(req))?["contact"] ?? "").Trim();
    string masked;
    if (Regex.IsMatch(c, @"^[^@\s]+@[^@\s]+\.[A-Za-z]{2,24}$")) masked = c[0] + "***" + c[c.IndexOf('@')..];
    else if (Regex.IsMatch(c, @"^\+?\d{7,15}$")) masked = new string('*', c.Length - 2) + c[^2..];
    else return Error(400, "bad_contact");
    lock (gate) contacts[req.Headers["X-YD-Device"].ToString()] = masked;
    return Results.Json(new JsonObject { ["masked"] = masked });
});
split.MapGet("/contact", (HttpRequest req) =>
{
    lock (gate)
        return Results.Json(contacts.TryGetValue(req.Headers["X-YD-Device"].ToString(), out var m)
            ? new JsonObject { ["stored"] = true, ["masked"] = m } : new JsonObject { ["stored"] = false });
});
split.MapDelete("/contact", (HttpRequest req) =>
{
    lock (gate) contacts.Remove(req.Headers["X-YD-Device"].ToString());
    return Results.Json(new JsonObject());
});

// TEST ONLY, not part of the maker's API: the billing stand-in answers unpaid until a test sets
// a plan here, {"unlimited_until": unix seconds}.
app.MapPost("/stub/plan", async (HttpRequest req) =>
{
    var o = await Json(req);
    lock (gate) unlimitedUntil = (long?)o?["unlimited_until"] ?? 0;
    return Results.Json(new JsonObject { ["unlimited_until"] = unlimitedUntil });
});

Accounts.Map(app);
app.Run();

// Small helpers the split and accounts stand-ins share.
static class Wire
{
    public static IResult Error(int status, string code) => Results.Json(new JsonObject { ["error"] = code }, statusCode: status);

    public static async Task<byte[]> Bytes(HttpRequest req)
    {
        using var ms = new MemoryStream();
        await req.Body.CopyToAsync(ms);
        return ms.ToArray();
    }

    public static async Task<JsonObject?> Json(HttpRequest req)
    {
        try { return JsonNode.Parse(await Bytes(req)) as JsonObject; }
        catch (System.Text.Json.JsonException) { return null; }
    }
}
