using System.Text.RegularExpressions;

namespace YiddishDesktop.Core;

/// <summary>
/// Which running files count as another copy of the app that should be closed: the installed
/// and test executables, and a raw downloaded installer.
/// </summary>
public static class OtherCopy
{
    /// <summary>
    /// Matches names such as "YiddishDesktop-4.1.2.exe" or "YiddishDesktop-One-4.1.2.exe", in any
    /// letter case.
    /// </summary>
    static readonly Regex RawDownload = new(@"^YiddishDesktop(-One)?-\d+\.\d+\.\d+\.exe$", RegexOptions.IgnoreCase);

    /// <summary>
    /// Exact file names only, compared without regard to case.
    /// </summary>
    public static bool ShouldClose(string fileName) =>
        fileName.Equals("Yiddish Desktop.exe", StringComparison.OrdinalIgnoreCase)
        || fileName.Equals("YiddishDesktop-Test.exe", StringComparison.OrdinalIgnoreCase)
        || RawDownload.IsMatch(fileName);
}
