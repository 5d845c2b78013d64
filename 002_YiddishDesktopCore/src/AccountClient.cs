using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace YiddishDesktop.Core;

/// <summary>
/// one answer from the split core: the body on success, a short code otherwise
/// </summary>
public sealed record AccountAnswer<T>(T? Value, string Code = "", int RetryAfter = 0)
{
    /// <summary>
    /// true when the room answered well
    /// </summary>
    public bool Ok => Code == "" && Value != null;
}

/// <summary>
/// the split accounts API for the apps: asking for a code, signing in, the account,
/// the inviter, posts and signing out, with the server's errors turned into short codes
/// </summary>
public sealed class AccountClient : IDisposable
{
    private readonly HttpClient _http;
    private readonly Uri? _fixed;

    /// <summary>
    /// the room's address: the fixed one when one was passed, otherwise the current
    /// server address
    /// </summary>
    public Uri Base => _fixed ?? new Uri(ServerAddress.Now);

    /// <summary>
    /// a test passes a handler; everyone else gets the standard one
    /// </summary>
    /// <param name="baseUrl">the room's address, used as given</param>
    /// <param name="handler">a stand-in for the network; null for the real one</param>
    public AccountClient(string baseUrl, HttpMessageHandler? handler = null)
    {
        var b = baseUrl.EndsWith('/') ? baseUrl : baseUrl + "/";
        // Passing this exact address leaves _fixed null, so Base follows ServerAddress.Now on
        // every call instead of pinning one address.
        _fixed = b == "https://server.example/" ? null : new Uri(b);
        _http = handler is null
            ? new HttpClient { Timeout = TimeSpan.FromSeconds(30) }
            : new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) };
    }

    /// <summary>
    /// can anyone have an account yet: whether the server says accounts are on;
    /// anything else is a no
    /// </summary>
    public async Task<bool> AccountsOpenAsync()
    {
        // Any failure, a missing key or a non-true value counts as closed; only a literal true
        // opens accounts.
        var (body, err, _) = await Send(HttpMethod.Get, "v1/split/features", null, null);
        return err == "" && (bool?)body?["accounts"] == true;
    }

    /// <summary>
    /// a clean number, or null when there isn't one
    /// </summary>
    /// <remarks>
    /// strips any of the decorations people type around a number (brackets, dashes, spaces,
    /// a leading country 1); what's left has to be a real ten-digit number, so a long one
    /// with an extra piece at the end doesn't come out as a good one
    /// </remarks>
    public static string? Phone(string typed)
    {
        var d = new string(typed.Where(char.IsAsciiDigit).ToArray());
        // An eleven-digit number starting with 1 loses that country 1, e.g. "1 (212) 555-0100"
        // gives "2125550100"; twelve digits stay too long and come back null.
        if (d.Length == 11 && d[0] == '1') d = d[1..];
        // A first digit of 0 or 1 is refused, so "0125550100" is null even at ten digits.
        return d.Length == 10 && d[0] is not ('0' or '1') ? d : null;
    }

    /// <summary>
    /// ask the room to text or call this number a code; the challenge goes back for the
    /// caller to keep
    /// </summary>
    public async Task<AccountAnswer<string>> AskCodeAsync(string phone, bool call, string lang, string computer)
    {
        var (body, err, retry) = await Send(HttpMethod.Post, "v1/split/account/code",
            new JsonObject
            {
                ["phone"] = phone,
                ["country_code"] = "1",
                ["channel"] = call ? "call" : "text",
                ["lang"] = lang,
                ["computer"] = computer,
            }, null);
        // A success with an empty or missing challenge is reported as "offline", so Ok is true
        // only when there is a challenge to keep.
        return err == ""
            ? new AccountAnswer<string>((string?)body?["challenge"],
                (string?)body?["challenge"] is { Length: > 0 } ? "" : "offline")
            : new AccountAnswer<string>(null, err, retry);
    }

    /// <summary>
    /// turn the code into a signed-in account; a name and an inviter's name go along
    /// when given
    /// </summary>
    public async Task<AccountAnswer<SignedIn>> VerifyAsync(string challenge, string code6,
        string? name, string? invitedBy, string computer, string lang)
    {
        var body = new JsonObject
        {
            ["challenge"] = challenge,
            ["code"] = code6.Trim(),
            ["computer"] = computer,
            ["lang"] = lang,
        };
        // Blank or whitespace-only names are left out of the body entirely rather than sent empty.
        if (!string.IsNullOrWhiteSpace(name)) body["name"] = name.Trim();
        if (!string.IsNullOrWhiteSpace(invitedBy)) body["invited_by"] = invitedBy.Trim();
        var (b, err, retry) = await Send(HttpMethod.Post, "v1/split/account/verify", body, null);
        if (err != "") return new AccountAnswer<SignedIn>(null, err, retry);
        var token = (string?)b?["token"] ?? "";
        // A success without a token starting "ydt_" is treated as "offline"; InviterRecorded is
        // true only when "inviter" is a JSON object.
        return token.StartsWith("ydt_")
            ? new AccountAnswer<SignedIn>(
                new SignedIn(token, b?["account_id"]?.ToString() ?? "",
                    (bool?)b?["first_sign_in"] == true, b?["inviter"] is JsonObject), "")
            : new AccountAnswer<SignedIn>(null, "offline");
    }

    /// <summary>
    /// the signed-in account as the server has it
    /// </summary>
    public async Task<AccountAnswer<AccountInfo>> MeAsync(string token)
    {
        var (body, err, retry) = await Send(HttpMethod.Get, "v1/split/account/me", null, token);
        if (err != "") return new AccountAnswer<AccountInfo>(null, err, retry);
        // Send returns a non-null body whenever err is empty, so the ! holds; a body Parse rejects
        // becomes "offline".
        var info = AccountInfo.Parse(body!.ToJsonString());
        return info != null
            ? new AccountAnswer<AccountInfo>(info, "")
            : new AccountAnswer<AccountInfo>(null, "offline");
    }

    /// <summary>
    /// record who invited the signed-in account after the fact
    /// </summary>
    public async Task<AccountAnswer<bool>> InvitedByAsync(string token, string who)
    {
        var (body, err, retry) = await Send(HttpMethod.Post, "v1/split/account/invited-by",
            new JsonObject { ["invited_by"] = who.Trim() }, token);
        // On success Value is false when "recorded" is missing, and Code is empty, so Ok still
        // reads true.
        return err == ""
            ? new AccountAnswer<bool>((bool?)body?["recorded"] == true, "")
            : new AccountAnswer<bool>(false, err, retry);
    }

    /// <summary>
    /// send a group's post with its pictures; the answer is the status the server gives it
    /// </summary>
    public async Task<AccountAnswer<string>> PostAsync(string token, IReadOnlyList<byte[]> pictures,
        string group, int members, string link)
    {
        var jpegs = new JsonArray();
        foreach (var p in pictures) jpegs.Add(Convert.ToBase64String(p));
        var body = new JsonObject
        {
            ["pictures"] = jpegs,
            ["group_name"] = group.Trim(),
            ["members"] = members,
        };
        if (!string.IsNullOrWhiteSpace(link)) body["link"] = link.Trim();
        var (b, err, retry) = await Send(HttpMethod.Post, "v1/split/account/posts", body, token);
        // A success without a "status" string reads as "pending".
        return err == ""
            ? new AccountAnswer<string>((string?)b?["status"] ?? "pending", "")
            : new AccountAnswer<string>(null, err, retry);
    }

    /// <summary>
    /// let this computer's token go; best effort
    /// </summary>
    public async Task SignOutAsync(string token)
    {
        // Send already catches its own failures; this catch covers anything thrown around it, so
        // sign-out never throws.
        try { await Send(HttpMethod.Post, "v1/split/account/sign-out", new JsonObject(), token); }
        catch (Exception) { }
    }

    private async Task<(JsonObject? Body, string Error, int RetryAfter)> Send(
        HttpMethod method, string path, JsonObject? body, string? token)
    {
        try
        {
            using var req = new HttpRequestMessage(method, new Uri(Base, path));
            if (token != null) req.Headers.TryAddWithoutValidation("X-Yiddish-Token", token);
            if (body != null)
                req.Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json");
            using var res = await _http.SendAsync(req);
            var text = await res.Content.ReadAsStringAsync();
            JsonObject? o;
            // A body that isn't a JSON object, or isn't JSON, becomes null instead of throwing.
            try { o = JsonNode.Parse(text) as JsonObject; }
            catch (Exception) { o = null; }
            // Success with an unreadable body still gives an empty object, never null.
            if (res.IsSuccessStatusCode) return (o ?? new JsonObject(), "", 0);
            // Error statuses take the server's "error" and "retry_after" when present; otherwise
            // "offline" and 0.
            return (null, (string?)o?["error"] ?? "offline", (int?)o?["retry_after"] ?? 0);
        }
        catch (Exception) { return (null, "offline", 0); }
    }

    public void Dispose() => _http.Dispose();
}
