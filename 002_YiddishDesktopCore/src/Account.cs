using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace YiddishDesktop.Core;

/// <summary>One contribution-post submission as the server last reported it.</summary>
public sealed record AccountPost(string Status, string Group, string DeclineReason,
                                 DateTimeOffset? SentAt);

/// <summary>One row of earned/bought free days. EndsAt is null when the server
/// reports no expiry.</summary>
public sealed record AccountGrant(string Source, int Days, string Status,
                                  DateTimeOffset? EndsAt);

/// <summary>
/// The per-install account state the server reports with the heartbeat, parsed
/// from one heartbeat ACK body: the free-days meter, the private referral link,
/// and contribution-post progress.
/// </summary>
/// <remarks>
/// <para>Unknown fields are ignored on purpose: the ACK may carry other data
/// alongside these, and the account state may add fields without notice.</para>
/// </remarks>
public sealed record AccountInfo(
    string AccountId,
    DateTimeOffset? UnlimitedUntil,
    int DaysLeft,
    int MonthsEarned,
    int MonthsCap,
    bool InviteOn,
    string Link,
    string Code,
    int FriendsPerMonth,
    int FriendsTowardNext,
    bool PostsOn,
    bool HasPostMonth,
    IReadOnlyList<AccountPost> Posts,
    IReadOnlyList<AccountGrant> Grants)
{
    /// <summary>Parses a heartbeat ACK body; null when the body is malformed or is not
    /// an object carrying the account state.</summary>
    public static AccountInfo? Parse(string json)
    {
        // Any exception, including a wrong-kind value such as a string where an int is expected,
        // turns the whole body into null rather than a partial result.
        try
        {
            // Only account_id is required. Bodies without it carry no account state and are
            // rejected even when they are otherwise valid JSON.
            if (JsonNode.Parse(json) is not JsonObject root || root["account_id"] is null)
            {
                return null;
            }

            var days = root["free_days"] as JsonObject;
            var refer = root["referral"] as JsonObject;
            var posts = root["posts"] as JsonObject;

            var postItems = new List<AccountPost>();
            if (posts?["items"] is JsonArray pitems)
            {
                // Non-object entries in the array are skipped, so a mixed array still yields its
                // well-formed posts.
                foreach (var p in pitems.OfType<JsonObject>())
                {
                    postItems.Add(new AccountPost(
                        (string?)p["status"] ?? "",
                        (string?)p["group_name"] ?? "",
                        (string?)p["decline_reason"] ?? "",
                        Ts(p["sent_at"])));
                }
            }

            var grantItems = new List<AccountGrant>();
            if (days?["grants"] is JsonArray gitems)
            {
                // Grant days default to 0, and an expiry that is missing or fails to parse stays
                // null, which means no expiry.
                foreach (var g in gitems.OfType<JsonObject>())
                {
                    grantItems.Add(new AccountGrant(
                        (string?)g["source"] ?? "",
                        (int?)g["days"] ?? 0,
                        (string?)g["status"] ?? "",
                        Ts(g["ends_at"])));
                }
            }

            // Absent numeric fields fall back to fixed defaults: a months cap of 10 and 5 friends
            // per month, zero for the counters. A missing referral or posts object reads as
            // disabled with an empty link.
            return new AccountInfo(
                root["account_id"]!.ToString(),
                Ts(days?["unlimited_until"]),
                (int?)days?["days_left"] ?? 0,
                (int?)days?["months_earned"] ?? 0,
                (int?)days?["months_cap"] ?? 10,
                (bool?)refer?["enabled"] ?? false,
                (string?)refer?["link"] ?? "",
                (string?)refer?["short_code"] ?? (string?)refer?["code"] ?? "",
                (int?)refer?["friends_per_month"] ?? 5,
                (int?)refer?["friends_toward_next"] ?? 0,
                (bool?)posts?["enabled"] ?? false,
                (bool?)posts?["has_post_month"] ?? false,
                postItems,
                grantItems);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>Timestamp string node → offset, tolerant of null/absent values.</summary>
    internal static DateTimeOffset? Ts(JsonNode? n)
        => n is JsonValue v && v.TryGetValue<string>(out var s)
           && DateTimeOffset.TryParse(s, out var dt)
           ? dt
           : null;
}
