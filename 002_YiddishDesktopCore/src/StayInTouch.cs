using System;
using System.Text.RegularExpressions;

namespace YiddishDesktop.Core;

/// <summary>
/// The ask to stay in touch. Once someone has used dictation enough and has neither given an
/// address nor turned the ask down, we put it to them: an email address or a phone number, or no.
/// The server keeps what they give.
/// </summary>
public static class StayInTouch
{
    public const string Shown = "We'll send news about updates and Yiddish Tools offers.";

    // What reads as an email: a local part of up to 64 characters, a domain, and a top-level part
    // of two to 24 letters.
    private static readonly Regex Email = new(@"^[^@\s<>""',;:]{1,64}@[A-Za-z0-9-]+(\.[A-Za-z0-9-]+)*\.[A-Za-z]{2,24}$");

    /// <summary>
    /// Returns the kind ("email" or "phone") and the cleaned text, or null when it reads as
    /// neither. Anything with an @ is judged only as an email.
    /// </summary>
    public static (string, string)? Norm(string s)
    {
        s = (s ?? "").Trim();
        if (s.Contains('@'))
        {
            var e = s.ToLowerInvariant();
            // Lower-cased before the length check and the match, so the stored email is
            // lower-case. 254 caps the whole address, and two dots in a row are refused even where
            // the pattern would pass them.
            return e.Length <= 254 && Email.IsMatch(e) && !e.Contains("..") ? ("email", e) : null;
        }
        // Spaces, brackets, dots and dashes are stripped first, so "(020) 555-1234" becomes
        // "0205551234", ten digits, and passes. The leading plus is kept.
        var p = Regex.Replace(s, @"[\s().\-]", "");
        return Regex.IsMatch(p, @"^\+?\d{7,15}$") ? ("phone", p) : null;
    }

    // Whether to put it to someone: only once the first try is done and they have neither given
    // an address nor dismissed the ask, and then after 300 words dictated in all, or two days
    // after we first saw them use it.
    public static bool Offer(bool firstTryDone, DateTime? firstUseUtc, long wordsAll, bool given, bool dismissed, DateTime nowUtc) =>
        firstTryDone && !given && !dismissed && (wordsAll >= 300 || firstUseUtc is { } t && nowUtc - t >= TimeSpan.FromDays(2));
}
