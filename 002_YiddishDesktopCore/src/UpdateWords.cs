namespace YiddishDesktop.Core;

/// <summary>
/// The tray's one-line update status: what the updater last did, in the time it happened,
/// and the sizes it talks about (<see cref="Size"/>). Kept apart from the tray for the same
/// reason as <see cref="PieceText"/>: the test project links core sources only.
/// </summary>
public static class UpdateWords
{
    /// <summary>
    /// The "Up to date" line: the wording plus HOW RECENTLY updates were looked for —
    /// "checked just now" / "5 min ago" / "4 hours ago". A stamp that is absent (never checked)
    /// yields "Looks for updates by itself" with no age; a stamp in the future reads as just now.
    /// </summary>
    public static (string Word, string Min) Checked(DateTime? checkedUtc, DateTime nowUtc)
    {
        if (checkedUtc is not { } t) return ("Looks for updates by itself", "");
        // Negative ages from a clock ahead of now clamp to 0 and read as just now.
        var m = (int)Math.Max(0, (nowUtc - t).TotalMinutes);
        if (m < 1) return ("Up to date ✓, checked just now", "");
        // Example: 119 minutes reads "119 min ago", 150 minutes reads "2 hours ago" because the
        // hours are truncated.
        return m >= 120
            ? ("Up to date ✓, checked {0} hours ago", (m / 60).ToString())   // whole hours — "2 hours, 37 min" is noise on the tray
            : ("Up to date ✓, checked {0} min ago",   m.ToString());
    }
    /// <summary>"4.1.2-790-4821" — version, seq, and the tag's first four characters uppercased.</summary>
    public static string ShortCode(string version, long seq, string tag)
        => $"{version}-{seq}-{tag[..4].ToUpperInvariant()}";

    /// <summary>How big, talking to non-techies: under 10 MB with one decimal ("3.2 MB", never less
    /// than 0.1), from 10 MB whole megabytes ("36 MB").</summary>
    public static string Size(long bytes) => bytes < 10L << 20
        ? Math.Max(0.1, Math.Round(bytes / 1048576.0, 1)).ToString(System.Globalization.CultureInfo.InvariantCulture) + " MB"
        : $"{bytes >> 20} MB";

    /// <summary>
    /// How many bytes applying this plan has to download: the deltas when they are exactly one per
    /// release between this version and the target and cost less than the target's full package;
    /// the full package otherwise. No target or no full package: nothing.
    /// </summary>
    public static long DownloadBytes(Feed f, UpdatePlan p, Version me)
    {
        if (p.Target is not { } target || f.Full(target.Version) is not { } full) return 0;
        // Deltas are used only when every release in (me, target] has exactly one; a gap or a
        // duplicate makes the counts differ and falls back to the full package.
        var chain = f.Assets.Where(a => a.Type == "Delta" && a.Version > me && a.Version <= target.Version).ToList();
        var needed = f.Releases.Count(r => r.Version > me && r.Version <= target.Version);
        return chain.Count > 0 && chain.Count == needed && chain.Sum(d => d.Size) < full.Size
            ? chain.Sum(d => d.Size) : full.Size;
    }
}
