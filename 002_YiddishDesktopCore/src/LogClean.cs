using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace YiddishDesktop.Core;

/// <summary>
/// What the support log can say about a writer, and what it may not.
///
/// The log has always recorded which window a word was lost at and why, and
/// that is the thing it was asked for — so the redaction here is not a switch
/// off of that, only of what rides along with it: a path through the writer's
/// account, and the name and the windows machine's themselves wherever they
/// appear. What leaves is what the writer read and was shown, so names, numbers
/// of their own, for the same reason.
/// </summary>
public static class LogClean {
    public const int MaxBytes = 48 * 1024;
    public const int LineMax = 2000;

    /// <summary>
    /// The timestamp is cut off first and put back untouched, so the digit pass never turns it into
    /// a number.
    /// </summary>
    static readonly Regex Stamp = new(@"^\d{4}-\d{2}-\d{2}[ T]\d{2}:\d{2}:\d{2}Z? ");
    /// <summary>
    /// Group one keeps the drive, share or start of the path up to the users folder; only the
    /// segment after it is replaced.
    /// </summary>
    static readonly Regex UserDir = new(
        @"(?i)((?:[a-z]:|\\\\[^\\/\s]{1,64}\\[^\\/\s]{1,64}|^|(?<=\s))[\\/]*(?:users|documents and settings|home)[\\/]+)"
        + @"[^\\/\r\n""'<>|]{1,128}");
    /// A Yiddish word or phrase: the block and the presentation forms, with the
    /// punctuation and the gershayim that ride inside a word.
    static readonly Regex Heb = new(@"[\u0590-\u05FF\uFB1D-\uFB4F]+(?:[\s'""״׳-]+[\u0590-\u05FF\uFB1D-\uFB4F]+)*");
    static readonly Regex MailTok = new(@"[^\s@<>""']{1,64}@[^\s@<>""']{1,255}\.[A-Za-z]{2,24}");
    /// A run of digits, with the spaces, dashes, dots and brackets inside it.
    static readonly Regex Digits = new(@"\+?\d[\d \-().]{6,}\d");
    static readonly Regex Token = new(@"\S+");

    static string MailFix(string t) =>
        !t.Contains('@') ? t : t.Length > 320 ? "<e-mail>" : MailTok.Replace(t, "<e-mail>");

    static string DigitFix(Match m, string s)
        // A string of nine digits and punctuation is a number however it is
        // spelled out; shorter, it is only a sentence's dates or a version joined
        // with its spaces.
        => m.Value.Count(char.IsDigit) < 9
            || m.Index > 0 && (s[m.Index - 1] is '.' or ':' || char.IsDigit(s[m.Index - 1]))
            || m.Index + m.Length < s.Length && s[m.Index + m.Length] is '.' or ':'
                ? m.Value : "<number>";

    static string Line(string s, string user, string machine) {
        var m = Stamp.Match(s);
        string stamp = m.Success ? m.Value : "";
        s = s[stamp.Length..];
        // Lines are capped before any regex runs, so one huge line cannot slow every pass.
        if (s.Length > LineMax) s = s[..LineMax] + "…";
        // The account's name inside a path, because a path is one token and the
        // later pass would see their words first and never reach it.
        s = UserDir.Replace(s, x => x.Groups[1].Value + "<user>");
        // Names shorter than two letters are skipped, and whole-word bounds keep "al" from being
        // cut out of "also".
        foreach (var (value, tag) in new[] { (user, "<user>"), (machine, "<pc>") })
            if (value is { Length: >= 2 }) // a one-letter windows account name
                s = Regex.Replace(s, @"(?<![\p{L}\p{N}])" + Regex.Escape(value) + @"(?![\p{L}\p{N}])",
                                  tag, RegexOptions.IgnoreCase);
        // Yiddish words go before the e-mail and digit passes, so none of them sees dictated text.
        s = Heb.Replace(s, "…");
        // Only tokens holding '@' are touched; one over 320 characters is replaced whole rather
        // than searched.
        s = Token.Replace(s, t => MailFix(t.Value));
        string line = s; // the digit pass reads the word before it too
        // DigitFix reads the characters around each match in the line as it was before this pass.
        s = Digits.Replace(s, d => DigitFix(d, line));
        // Control characters other than tab are dropped from the text, though the timestamp is
        // kept as it was.
        return stamp + new string(s.Where(ch => ch == '\t' || ch >= ' ').ToArray());
    }

    /// The log as it may leave the machine, bounded however heavy the logging has gone of late.
    public static string Clean(string log, string userName, string machine) {
        var lines = log.Replace("\r\n", "\n").Split('\n').Select(l => Line(l, userName, machine));
        string cleaned = string.Join("\n", lines).TrimEnd('\n');
        if (Encoding.UTF8.GetByteCount(cleaned) <= MaxBytes) return cleaned;
        // What is kept is the end, because that is where the writer was when it
        // went wrong, and a line cut in its middle would tell them nothing.
        string tail = cleaned[^Math.Min(cleaned.Length, 24 * 1024)..];
        while (Encoding.UTF8.GetByteCount(tail) > MaxBytes) tail = tail[(tail.Length / 10)..];
        int cut = tail.IndexOf('\n');
        // The first partial line is dropped unless there is no newline, or it is the last
        // character, which would leave nothing.
        return cut < 0 || cut >= tail.Length - 1 ? tail : tail[(cut + 1)..];
    }
}

/// <summary>
/// What may be sent to us on its own — never beyond what a person saw, and never
/// a word of the dictation: the codes the app writes for its own failures, and
/// nothing the server said.
/// </summary>
public static class AutoReport {
    /// Ours alone: the engine's own, a verdict, a crash, the reason the key stopped.
    public static bool Ours(string code) =>
        code is "engine_error" or "unauthorized" or "crash" or "listener_failed";

    /// One report per spell of trouble, not one per failed dictation.
    public static readonly TimeSpan Gap = TimeSpan.FromMinutes(10);

    public static bool Due(bool on, DateTime? lastUtc, DateTime nowUtc) =>
        on && (lastUtc is null || nowUtc - lastUtc.Value >= Gap || lastUtc.Value > nowUtc.AddMinutes(1));
}

/// <summary>
/// What the app tells a person once, when it comes back from an update they
/// actually used — a few sentences about what they will notice, per release.
/// </summary>
public static class WhatsNew {
    /// <summary>Every line any card could show.</summary>
    public static IEnumerable<string> AllLines => Notes.Values.SelectMany(x => x);

    /// The card for this start, if it is owed: the build the user stopped using
    /// to this one is not a new face, and neither is the very first start.
    public static Card? For(string seen, string current, bool usedBefore) {
        // An empty seen on a machine that was already in use still gets the card, since it had a
        // version before notes were recorded.
        if (seen == current || (seen == "" && !usedBefore)) return null;
        if (seen != "" && Version.TryParse(seen, out var was)
            && Version.TryParse(current, out var now) && was >= now) return null; // back to an older one
        // Only releases with notes get a card; any other version shows nothing.
        if (!Notes.TryGetValue(current, out var lines)) return null;
        return new(current, "New in Yiddish Desktop", lines, "Got it");
    }

    static readonly Dictionary<string, string[]> Notes = new() {
        ["0.13.4"] = [
            "You can now delete your recordings: Settings › Privacy.",
            "Words already on your list stay on your computer. After you agree to the new terms, fixes you make and words you add from then on help improve our Yiddish.",
        ],
        ["0.11.0"] = [
            "My words now also catch a word that sounds like one of yours.",
            "Words already on your list stay on your computer.",
        ],
        ["0.10.0"] = [
            "New: Win + Ctrl + Y types your last dictation again. Change it in Settings › Shortcuts.",
            "In chats your message has no full stop at the end; in Word and e-mail it ends with one.",
            "Soft first and last words are no longer cut off.",
        ],
        ["0.9.9"] = [
            "Home is calmer: how to use is a short list, and your numbers sit side by side.",
            "Shortcuts and Microphone are simpler, and you see your microphone's sound move.",
            "A new version now shows within the hour.",
        ],
        ["0.9.8"] = [
            "Your words appear while you talk again, and each sentence is checked once more when you pause.",
            "The program now has its own icon in Windows: on the desktop, in Start and in the taskbar.",
            "Make the window bigger: drag its edge, or maximize it. It opens again the same size.",
        ],
        ["0.9.7"] = [
            "After your words are typed, a small Fix shows beside them for a few seconds. Fix a word once, and it's remembered.",
            "A space now comes after your words, so the next sentence doesn't stick to them.",
            "Help can send us the app's log in one click — never your words.",
        ],
    };

    /// <param name="Button">The one action a card has.</param>
    public sealed record Card(string Version, string Title, string[] Lines, string Button);
}
