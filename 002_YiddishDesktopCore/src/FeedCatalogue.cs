using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.Json;

namespace YiddishDesktop.Core;

/// <summary>
/// One release on the feed: its version, the percentage of users it goes to, the devices it
/// is for, and its notes per language.
/// </summary>
public sealed record FeedRelease(
    Version Version,
    int Percent,
    IReadOnlyList<string> Devices,
    IReadOnlyDictionary<string, string> Notes)
{
    public string Note(string lang)
    {
        string say;
        // A missing or empty note in the asked language falls back to English, even an empty
        // English one, and otherwise to "".
        if (Notes.TryGetValue(lang, out say) && say.Length > 0)
        {
            return say;
        }

        if (Notes.TryGetValue("en", out say))
        {
            return say;
        }

        return "";
    }
}

/// <summary>
/// One file of a release, with the sums and size it is checked against and its path.
/// </summary>
public sealed record FeedAsset(
    string PackageId,
    Version Version,
    string Type,
    string FileName,
    string Sha256,
    string Sha1,
    long Size,
    string Path,
    string ContentSha256 = "");
