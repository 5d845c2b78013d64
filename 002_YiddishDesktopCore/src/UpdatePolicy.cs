using System.Security.Cryptography;
using System.Text;

namespace YiddishDesktop.Core;

public enum UpdateLevel { None, Normal, Required, Blocked }

public sealed record UpdatePlan(UpdateLevel Level, FeedRelease? Target, string Why);

/// <summary>Pure device-ring + version logic.</summary>
public static class UpdatePolicy
{
    /// <summary>
    /// The tag is the first 16 hex characters of a salted SHA-256 of the device id, so the feed can
    /// list devices without naming them.
    /// </summary>
    public static string DeviceTag(string deviceId)
        => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes("yd-ring|" + deviceId)))[..16];

    /// <summary>
    /// The first 8 hex digits taken mod 100 give a stable bucket 0..99; percent 0 admits no bucket
    /// and 100 admits all.
    /// </summary>
    public static int Bucket(string tag) => (int)(Convert.ToUInt32(tag[..8], 16) % 100);

    public static bool InRing(FeedRelease r, string tag) => r.Devices.Contains(tag) || Bucket(tag) < r.Percent;

    public static UpdatePlan Decide(Feed f, Version me, string tag, bool serverSaysRequired = false)
    {
        // Version.Build is -1 when undefined, and -1 would compare lower than a feed's x.y.0;
        // revision is dropped too.
        me = new Version(me.Major, me.Minor, Math.Max(0, me.Build));   // an undefined build counts as 0
        bool InMyBuild(FeedRelease r) => (f.MinVersion is null || r.Version >= f.MinVersion) && !f.Blocked.Contains(r.Version);
        // Only releases newer than this one that have a Full asset for their version and are
        // neither below the minimum nor blocked are candidates.
        var inMyRing = f.Releases.Where(r => r.Version > me && f.Full(r.Version) is not null && InMyBuild(r)).ToList();
        var best = inMyRing.Where(r => InRing(r, tag)).OrderByDescending(r => r.Version).ToList();
        var level =
            f.Blocked.Contains(me)                ? UpdateLevel.Blocked  :
            f.MinVersion is { } mv && me < mv || serverSaysRequired ? UpdateLevel.Required :
            best.Count > 0                        ? UpdateLevel.Normal   :
                                                    UpdateLevel.None;
        if (level == UpdateLevel.None) return new(level, null, "up_to_date");
        // Normal moves to the newest release in this machine's ring; Required/Blocked move to the
        // lowest eligible release (the floor).
        if (level == UpdateLevel.Normal) return new(level, best[0], "newer");
        // The floor ignores ring membership, so a forced move can go to a release outside this
        // machine's rollout.
        var floor = inMyRing.OrderBy(r => r.Version).FirstOrDefault();
        // below_min (rule #1) is what FORCED this; reasons are stable diagnostic strings. server_required = no
        // local mandate, the server said so.
        var why = floor is null ? "nothing_to_move_to" : level == UpdateLevel.Blocked ? "blocked"
                : serverSaysRequired && (f.MinVersion is null || me >= f.MinVersion) ? "server_required"
                : "below_min";
        return new(level, floor, why);
    }

    /// <summary>The feed's assets that belong to the chosen target: nothing newer than it,
    /// Full only for its version, deltas only above the running version.</summary>
    public static IEnumerable<FeedAsset> AssetsFor(Feed f, UpdatePlan p, Version me)
        => p.Target is { } t
            ? f.Assets.Where(a => a.Version <= t.Version           // nothing newer
                && (a.Type == "Full" ? a.Version == t.Version      // the target's full nupkg only
                                     : a.Version > me))            // deltas newer than the running version
            : Array.Empty<FeedAsset>();
}
