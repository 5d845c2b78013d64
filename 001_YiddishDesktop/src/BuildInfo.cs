using System.Linq;
using System.Reflection;

namespace YiddishDesktop;

/// <summary>Constants injected via AssemblyMetadata at build time.</summary>
internal static class BuildInfo
{
    /// <summary>
    /// Returns null when no AssemblyMetadata attribute has this key; the key match is
    /// case-sensitive.
    /// </summary>
    private static string? Meta(string key)
    {
        // Every property reads the attributes again on each access, nothing is cached; with
        // duplicate keys the first attribute returned wins.
        return typeof(BuildInfo).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(a => a.Key == key)?.Value;
    }

    /// <summary>Build version with three components, e.g. "0.13.9"; empty when the assembly has no version.</summary>
    public static string Version
        => typeof(BuildInfo).Assembly.GetName().Version?.ToString(3) ?? "";

    /// <summary>V7B password; null when not injected or empty.</summary>
    public static string? Password
    {
        get
        {
            string? v = Meta("V7bPassword");
            // An empty injected value is treated as absent so callers only need a null check.
            return v == null || v.Length == 0 ? null : v;
        }
    }

    /// <summary>Default listener variant, normalized to the canonical set; "split6" when not injected.</summary>
    public static string DefaultListener
        => YiddishDesktop.Core.ListenerIds.Normalize(Meta("DefaultListener") ?? "split6");

    /// <summary>Update feed URL injected at build time. Falls back to the default feed when missing, empty,
    ///  not https:// or not ending with "/".</summary>
    public static string FeedBase
    {
        get
        {
            string? v = Meta("FeedBase");
            if (v == null || v.Length == 0) {
                return "https://app.example/desktop/updates/";
            }
            // StartsWith and EndsWith here use culture-sensitive comparison; the trailing "/" rule
            // lets callers append file names directly, e.g. base + "releases.json".
            return v.StartsWith("https://") && v.EndsWith("/") ? v : "https://app.example/desktop/updates/";
        }
    }

    /// <summary>The page the tester downloads are under, injected at build time. Falls back to the code's own
    ///  when missing, empty, not https:// or not ending with "/".</summary>
    public static string DownloadPage
        => Meta("DownloadPage") is { } v && v.StartsWith("https://") && v.EndsWith("/") ? v : YiddishDesktop.Core.UpdateInfo.DownloadPage;

    /// <summary>Feed signing keys injected at build time; null when not injected.</summary>
    public static string? FeedKeySet => Meta("FeedKeys");

    /// <summary>Anti-rollback floor for the feed sequence number; 1 when missing, unparsable or not positive.</summary>
    public static long FeedMinSeq => long.TryParse(Meta("FeedMinSeq"), out long v) && v > 0 ? v : 1;

    /// <summary>True only when the build carries TestCrash metadata equal to "start".</summary>
    public static bool TestCrash
        => Meta("TestCrash") == "start";

    /// <summary>Host root for the split bundles injected at build time. Falls back to the default host when
    ///  missing, empty or not https://.</summary>
    public static string SplitBase
    {
        get
        {
            string? v = Meta("SplitBase");
            if (v == null || v.Length == 0)
            {
                return "https://app.example/";
            }
            // Unlike FeedBase, no trailing "/" is required here, so callers joining paths cannot
            // assume one.
            return v.StartsWith("https://") ? v : "https://app.example/";
        }
    }
}
