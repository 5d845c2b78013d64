// Stands in for the maker's accounts API (AccountClient): phone sign-in, the account, the inviter,
// posts and signing out. The text message with the sign-in code stands in as a line
// "<phone> <code>" appended to the file named by YD_SMS_FILE (and written to the log), which is
// where a test reads the code it was "sent". Accounts are unpaid: no free days, no plan.
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using static Wire;

static class Accounts
{
    sealed record Challenge(string Phone, string Code, DateTime Until) { public int Wrong; }
    sealed class Account(string id, string phone, string invite)
    {
        public string Id = id, Phone = phone, Invite = invite;
        public string? InvitedBy;
        public JsonArray Posts = [];
    }

    static readonly object Gate = new();
    static readonly Dictionary<string, Challenge> Challenges = new();
    static readonly Dictionary<string, Account> ByPhone = new(), ByToken = new();

    static string Hex(int bytes) => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(bytes));

    public static void Map(WebApplication app)
    {
        app.MapGet("/v1/split/features", () => Results.Json(new JsonObject { ["accounts"] = true }));

        app.MapPost("/v1/split/account/code", async (HttpRequest req) =>
        {
            var o = await Json(req);
            var phone = (string?)o?["phone"] ?? "";
            if ((string?)o?["country_code"] != "1") return Error(400, "country");
            if (!Regex.IsMatch(phone, "^[2-9][0-9]{9}$")) return Error(400, "bad_phone");
            var code = RandomNumberGenerator.GetInt32(1_000_000).ToString("D6");
            var challenge = "ch_" + Hex(16);
            lock (Gate) Challenges[challenge] = new Challenge(phone, code, DateTime.UtcNow.AddMinutes(10));
            if (Environment.GetEnvironmentVariable("YD_SMS_FILE") is { Length: > 0 } file)
                await File.AppendAllTextAsync(file, $"{phone} {code}\n");
            app.Logger.LogInformation("sign-in code for {Phone}: {Code}", phone, code);
            return Results.Json(new JsonObject { ["challenge"] = challenge });
        });

        app.MapPost("/v1/split/account/verify", async (HttpRequest req) =>
        {
            var o = await Json(req);
            lock (Gate)
            {
                if (!Challenges.TryGetValue((string?)o?["challenge"] ?? "", out var ch) || ch.Until < DateTime.UtcNow) return Error(400, "expired");
                if (ch.Wrong >= 5) return Error(400, "locked");
                if ((string?)o?["code"] != ch.Code) { ch.Wrong++; return Error(400, "bad_code"); }
                Challenges.Remove((string)o!["challenge"]!);
                var first = !ByPhone.TryGetValue(ch.Phone, out var acct);
                if (acct == null) ByPhone[ch.Phone] = acct = new Account("acct_" + Hex(6), ch.Phone, Hex(3));
                var token = "ydt_" + Hex(16);
                ByToken[token] = acct;
                var answer = new JsonObject { ["token"] = token, ["account_id"] = acct.Id, ["first_sign_in"] = first };
                if (first && Inviter((string?)o["invited_by"], acct) is { } inviter)
                {
                    acct.InvitedBy = inviter.Id;
                    answer["inviter"] = new JsonObject { ["account_id"] = inviter.Id };
                }
                return Results.Json(answer);
            }
        });

        var me = app.MapGroup("/v1/split/account").AddEndpointFilter(async (c, next) =>
        {
            lock (Gate)
                if (!ByToken.TryGetValue(c.HttpContext.Request.Headers["X-Yiddish-Token"].ToString(), out var a)) return Error(401, "sign_in");
                else c.HttpContext.Items["account"] = a;
            return await next(c);
        });
        static Account Who(HttpRequest req) => (Account)req.HttpContext.Items["account"]!;

        me.MapGet("/me", (HttpRequest req) =>
        {
            var a = Who(req);
            lock (Gate)
                return Results.Json(new JsonObject
                {
                    ["account_id"] = a.Id,
                    ["free_days"] = new JsonObject { ["days_left"] = 0, ["months_earned"] = 0, ["months_cap"] = 10, ["grants"] = new JsonArray() },
                    ["referral"] = new JsonObject
                    {
                        ["enabled"] = true, ["link"] = $"{req.Scheme}://{req.Host}/i/{a.Invite}", ["short_code"] = a.Invite,
                        ["friends_per_month"] = 5, ["friends_toward_next"] = ByPhone.Values.Count(x => x.InvitedBy == a.Id) % 5,
                    },
                    ["posts"] = new JsonObject
                    {
                        ["enabled"] = true, ["has_post_month"] = false, ["items"] = a.Posts.DeepClone(),
                    },
                });
        });

        me.MapPost("/invited-by", async (HttpRequest req) =>
        {
            var o = await Json(req);
            var a = Who(req);
            lock (Gate)
            {
                if (a.InvitedBy != null) return Error(409, "already");
                var inviter = Inviter((string?)o?["invited_by"], a);
                if (inviter != null) a.InvitedBy = inviter.Id;
                return Results.Json(new JsonObject { ["recorded"] = inviter != null });
            }
        });

        me.MapPost("/posts", async (HttpRequest req) =>
        {
            var o = await Json(req);
            if (o?["pictures"] is not JsonArray pics || pics.Count is < 1 or > 3) return Error(400, "pictures");
            foreach (var p in pics)
            {
                byte[] bytes;
                try { bytes = Convert.FromBase64String((string?)p ?? ""); } catch (FormatException) { return Error(400, "picture_type"); }
                if (bytes.Length > 1_400_000) return Error(400, "picture_size");
            }
            if ((string?)o["group_name"] is not { Length: > 0 } group || (int?)o["members"] is not > 0) return Error(400, "pictures");
            lock (Gate)
                Who(req).Posts.Add(new JsonObject { ["status"] = "pending", ["group_name"] = group, ["sent_at"] = DateTime.UtcNow.ToString("O") });
            return Results.Json(new JsonObject { ["status"] = "pending" });
        });

        me.MapPost("/sign-out", (HttpRequest req) =>
        {
            lock (Gate) ByToken.Remove(req.Headers["X-Yiddish-Token"].ToString());
            return Results.Json(new JsonObject());
        });
    }

    // An inviter is named by their short code or their phone number, never oneself.
    static Account? Inviter(string? who, Account me)
    {
        who = who?.Trim() ?? "";
        var found = ByPhone.Values.FirstOrDefault(x => x.Invite == who || x.Phone == who);
        return found == me ? null : found;
    }
}
