/*
 * Checks the update feed from bytes to a decision. FeedJson builds a feed document and TestKey
 * signs it. SignedFeed.Check or Parse turns it into a Feed, and UpdatePolicy.Decide and QuietTime
 * judge that Feed against the running version and the calendar.
 */
using System.Text;
using YiddishDesktop.Core;

namespace YiddishDesktop.Tests;

/// The signed update feed and the rules an update rests on.
public class FeedTests
{
    /// <summary>
    /// Built by string concatenation, so version, minVersion and blocked go in unescaped. A null
    /// minVersion becomes an empty min_version string, and a null blocked gives an empty blocked
    /// list. The one release has ring percent 100 and a single English note.
    /// </summary>
    internal static byte[] FeedJson(long seq, string version = "1.2.0", string? minVersion = null, string? blocked = null) =>
        Encoding.UTF8.GetBytes(
            "{\"format\":\"yd-feed-v1\",\"app\":\"ElnoNix.Desktop\",\"seq\":" + seq + ",\"issued_at\":\"2026-12-01T00:00:00Z\"," +
            "\"releases\":[{\"version\":\"" + version + "\",\"ring\":{\"percent\":100},\"notes\":{\"en\":\"Faster.\"}}]," +
            "\"assets\":[{\"PackageId\":\"ElnoNix.Desktop\",\"Version\":\"" + version + "\",\"Type\":\"Full\"," +
            "\"FileName\":\"YD-" + version + "-full.nupkg\",\"SHA256\":\"" + new string('a', 64) + "\",\"SHA1\":\"b\",\"Size\":10}]," +
            "\"min_version\":\"" + minVersion + "\",\"blocked_versions\":[" + (blocked is null ? "" : "\"" + blocked + "\"") + "]," +
            "\"quiet_dates\":[\"2026-12-25\"]}");

    [Fact]
    public void Only_a_feed_signed_by_a_listed_key_at_or_above_the_last_seq_is_taken()
    {
        var key = new TestKey();
        var feed = FeedJson(seq: 5);
        var keys = new[] { key.Public };

        // A lastSeq equal to the feed's seq is accepted, because the rule is at or above, so
        // fetching the same feed again still passes.
        var good = SignedFeed.Check(feed, key.FeedSig(feed), keys, lastSeq: 5, builtMinSeq: 1, out _);
        Assert.Equal(5, good?.Seq);
        // The feed carries only an English note, so asking for another language here gets the
        // English text back.
        Assert.Equal("Faster.", good?.Releases[0].Note("yi"));

        // The flip hits the closing quote before the last bracket, which also breaks the JSON. The
        // reason is still bad_signature, not a parse error, because the signature was made over
        // the untouched bytes and is judged first.
        var changed = (byte[])feed.Clone();
        changed[changed.Length - 3] ^= 1;
        Assert.Null(SignedFeed.Check(changed, key.FeedSig(feed), keys, 0, 1, out var why));
        Assert.Equal("bad_signature", why);

        // Seq 5 below a remembered seq of 6 is an old feed. Only the start of the reason is fixed,
        // so Check may add detail after old_feed.
        Assert.Null(SignedFeed.Check(feed, key.FeedSig(feed), keys, lastSeq: 6, builtMinSeq: 1, out why));
        Assert.StartsWith("old_feed", why);
    }

    /// <summary>
    /// Parses without any signature, for rule tests that need only a Feed. The null-forgiving
    /// operator assumes every FeedJson parses.
    /// </summary>
    static Feed Parsed(byte[] json) => SignedFeed.Parse(json, out _)!;

    [Fact]
    public void The_update_level_follows_the_feed()
    {
        var tag = UpdatePolicy.DeviceTag("device");
        var me = new Version(1, 1, 0);

        // Running 1.1.0 against a feed whose only release is 1.1.0 leaves nothing to offer.
        Assert.Equal(UpdateLevel.None, UpdatePolicy.Decide(Parsed(FeedJson(1, "1.1.0")), me, tag).Level);
        var normal = UpdatePolicy.Decide(Parsed(FeedJson(1)), me, tag);
        Assert.Equal((UpdateLevel.Normal, new Version(1, 2, 0)), (normal.Level, normal.Target?.Version));
        // A min_version of 1.2.0, above the running 1.1.0, raises the level from Normal to
        // Required. The server's own flag gives the reason server_required, and a blocked list
        // naming 1.1.0 gives Blocked.
        Assert.Equal(UpdateLevel.Required, UpdatePolicy.Decide(Parsed(FeedJson(1, minVersion: "1.2.0")), me, tag).Level);
        Assert.Equal("server_required", UpdatePolicy.Decide(Parsed(FeedJson(1)), me, tag, serverSaysRequired: true).Why);
        Assert.Equal(UpdateLevel.Blocked, UpdatePolicy.Decide(Parsed(FeedJson(1, blocked: "1.1.0")), me, tag).Level);
    }

    [Fact]
    public void Quiet_time_is_Shabbos_and_the_feed_s_Yom_Tov()
    {
        var yomTov = new[] { DateOnly.ParseExact("2026-12-25", "yyyy-MM-dd") };
        // Quiet runs from Friday 13:00 to Sunday 00:59. For a listed date it runs from 13:00 the
        // day before to 00:59 the day after. One minute outside either edge is not quiet.
        Assert.True(QuietTime.IsQuiet(new DateTime(2026, 12, 11, 13, 0, 0), yomTov));   // Friday 13:00
        Assert.True(QuietTime.IsQuiet(new DateTime(2026, 12, 13, 0, 59, 0), yomTov));   // Sunday 00:59
        Assert.False(QuietTime.IsQuiet(new DateTime(2026, 12, 13, 1, 0, 0), yomTov));   // Sunday 01:00
        Assert.True(QuietTime.IsQuiet(new DateTime(2026, 12, 24, 13, 0, 0), yomTov));   // Erev Yom Tov 13:00
        Assert.False(QuietTime.IsQuiet(new DateTime(2026, 12, 24, 12, 59, 0), yomTov));
        Assert.True(QuietTime.IsQuiet(new DateTime(2026, 12, 26, 0, 59, 0), yomTov));
    }
}
