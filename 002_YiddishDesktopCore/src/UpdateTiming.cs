using System;
using System.Security.Cryptography;
using System.Text;

namespace YiddishDesktop.Core;

/// <summary>When to check for updates and when the Updates tab puts the question: a check every
/// hour, the start spread over ten minutes by the machine's own name, and the same version not
/// asked about again for twenty hours.</summary>
public static class UpdateTiming
{
    public static readonly TimeSpan Every = TimeSpan.FromHours(1);
    public static readonly TimeSpan QuietSameVersion = TimeSpan.FromHours(20);
    public static readonly TimeSpan OnOpenAfter = TimeSpan.FromMinutes(10);

    /// <summary>How long after midnight UTC a computer asks. SHA-256, not GetHashCode: a .NET hash
    /// codes string content differently on each run unless told not to, so every run would see a
    /// different minute than the last.</summary>
    public static TimeSpan Offset(string computer) =>
        TimeSpan.FromSeconds(BitConverter.ToUInt32(SHA256.HashData(Encoding.UTF8.GetBytes(computer ?? "")), 0) % 600);

    /// <summary>Whether the Updates tab puts the question: always when he asked, or when nothing
    /// has been shown yet; otherwise only when the offered version is newer than the one shown, or
    /// the same one has been quiet long enough.</summary>
    public static bool Show(string? offered, string? shownVersion, DateTime? shownAt, DateTime now, bool asked)
    {
        // With nothing shown yet, there is no version and no time to compare against.
        if (asked || shownVersion == null || shownAt == null) return true;
        // A version that fails to parse cannot count as newer, but it still shows once twenty
        // hours have passed.
        return Version.TryParse(offered, out var o) && Version.TryParse(shownVersion, out var s) && o > s
            || now - shownAt.Value >= QuietSameVersion;
    }
}
