/*
 * Keeps the user's preferences and the program's own state as public properties, stored as one
 * indented JSON file, settings.json, in roaming AppData. Load reads that file and falls back to
 * defaults when it is missing or unreadable, and Save rewrites the whole object. The methods that
 * change secrets or usage save at once; a plain property change is written only when a caller runs
 * Save. The account token and the V7b password are kept DPAPI-sealed to the current Windows user
 * as base64. Trial usage counters are rolled over by local month and day before every read or
 * addition.
 */
using System.Text.Json;
using Microsoft.Win32;

namespace YiddishDesktop;

/// <summary>The program's memory (ADR 0007). Small and local.</summary>
internal sealed class Settings
{
    public string MyWords { get; set; } = "";
    public Dictionary<string, Core.WordOrigin> WordOrigins { get; set; } = new();
    public List<string> WordTombs { get; set; } = new();
    public string Hears { get; set; } = "";
    /// <summary>yivo → id of the list we already gave it to. Nothing else: never the words.</summary>
    public Dictionary<string, string> WordsSent { get; set; } = new();
    public List<string> WordsRefused { get; set; } = new();

    /// <summary>"" unless you were told otherwise. Never a guess, never one person picked for all.</summary>
    public string Listener { get; set; } = BuildInfo.DefaultListener;
    /// <summary>Empty until you decide.</summary>
    public string SplitPass { get; set; } = "";
    public string SplitPass6 { get; set; } = "";
    public string SplitPassServer { get; set; } = "";
    public string SplitPassServer7 { get; set; } = "";
    public string ServerDefaultModel { get; set; } = "";

    /// <summary>
    /// Extra entropy passed to both Protect and Unprotect: a token sealed with these bytes unseals
    /// only with the same bytes, so changing the string makes every stored token unreadable, and
    /// AccountToken then returns null.
    /// </summary>
    private static readonly byte[] AccountEntropy = System.Text.Encoding.UTF8.GetBytes("YiddishDesktop/account/v1");
    /// <summary>Your account token, sealed to this Windows login (DPAPI) — never the signup email. ""  until you have one.</summary>
    public string AccountTokenSealed { get; set; } = "";
    /// <summary>
    /// Returns null when nothing is stored, and also when the base64 or the DPAPI unseal fails, as
    /// it does for a value sealed under another Windows login, so callers must treat null as "no
    /// token".
    /// </summary>
    public string AccountToken()
    {
        try { return AccountTokenSealed == "" ? null : System.Text.Encoding.UTF8.GetString(System.Security.Cryptography.ProtectedData.Unprotect(Convert.FromBase64String(AccountTokenSealed), AccountEntropy, 0)); }
        catch { return null; }
    }
    /// <summary>
    /// A null or empty token clears the sealed value instead of sealing an empty string. Either way
    /// the four SplitPass fields are cleared and the file is saved before returning.
    /// </summary>
    public void SetAccountToken(string token)
    {
        AccountTokenSealed = string.IsNullOrEmpty(token) ? "" : Convert.ToBase64String(System.Security.Cryptography.ProtectedData.Protect(System.Text.Encoding.UTF8.GetBytes(token), AccountEntropy, 0));
        SplitPass = ""; SplitPass6 = ""; SplitPassServer = ""; SplitPassServer7 = "";   // sealed passwords meant "this computer"; the account has its own x-api-key
        Save();
    }

    public bool? BetterWords { get; set; }
    public bool TestAccounts { get; set; } = false;
    public DateTime? SplitAgreedAtUtc { get; set; }
    public string SplitAgreedSha { get; set; } = "";
    public string SplitAgreedLang { get; set; } = "";

    public int WordsMarkGen { get; set; }
    public bool ServerHears { get; set; }
    public bool WordsSend { get; set; }
    public DateTime? WordsSendAt { get; set; }
    public int WordsRev { get; set; }
    public bool WordsResetDue { get; set; }

    public bool ShowMicPanel { get; set; } = true;
    public bool FirstTryDone { get; set; }
    public string V7bPassword { get; set; } = "";
    /// <summary>
    /// Sealed with no extra entropy, unlike the account token, so the two values cannot be unsealed
    /// with each other's call; a failed unseal also yields null.
    /// </summary>
    public string GetV7bPassword()
    {
        try { return V7bPassword == "" ? null : System.Text.Encoding.UTF8.GetString(System.Security.Cryptography.ProtectedData.Unprotect(Convert.FromBase64String(V7bPassword), null, 0)); }
        catch { return null; }
    }
    public void SetV7bPassword(string pw)
    {
        V7bPassword = Convert.ToBase64String(System.Security.Cryptography.ProtectedData.Protect(System.Text.Encoding.UTF8.GetBytes(pw), null, 0));
        Save();
    }

    public string KeyDictate { get; set; } = "";
    public string KeyEnglish { get; set; } = "";
    public string KeyWordbook { get; set; } = "";
    public string KeyAgain { get; set; } = "";
    public string KeyStyle { get; set; } = "both";
    public string MicDevice { get; set; } = "";
    public bool Sounds { get; set; } = true;
    public string MicBarMode { get; set; } = "";
    public string MicButtonSize { get; set; } = "";
    public string MicButtonStyle { get; set; } = "";
    public bool AutoUpdates { get; set; } = true;
    public bool CleanUp { get; set; } = true;
    public bool Punctuation { get; set; } = true;
    public string CmdNewLine { get; set; } = "";
    public string CmdParagraph { get; set; } = "";
    public string CmdScratch { get; set; } = "";
    public List<Core.Snippet> Snippets { get; set; } = new();
    public int StopAfterSilence { get; set; } = 30;
    public string Language { get; set; } = "";
    public bool TypeAtEnd { get; set; }
    public int HistoryDays { get; set; } = 7;
    public Core.UsageStats Usage { get; set; } = new();
    public bool SpaceAfter { get; set; } = true;
    public bool FixButton { get; set; } = true;
    public bool ProgramStyle { get; set; } = true;
    public bool AutoReports { get; set; } = true;
    public DateTime? FirstUseUtc { get; set; }
    public bool ContactDismissed { get; set; }
    public string WindowBounds { get; set; } = "";
    public string SeenVersion { get; set; } = "";
    public int? MicPanelX { get; set; }
    public int? MicPanelY { get; set; }
    public string ContactMasked { get; set; } = "";

    /// <summary>The 15-minutes-a-day test's month; see <see cref="SecondsLeft"/>.</summary>
    public string Month { get; set; } = "";
    public string Day { get; set; } = "";
    /// <summary>
    /// Seconds used in the current Month and Day; Roll zeroes each when its period changes.
    /// </summary>
    public double UsedSecondsMonth { get; set; }
    public double UsedSecondsDay { get; set; }

    /// <summary>
    /// The folder is named by the RunName constant and lives in roaming AppData, while the log goes
    /// to local AppData.
    /// </summary>
    private static string Dir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), RunName);
    private static string FilePath => Path.Combine(Dir, "settings.json");

    /// <summary>
    /// A missing file, or JSON that reads as null, gives a fresh default object; a malformed file
    /// is logged and also gives defaults. Properties absent from the JSON keep their initializer
    /// values, because the deserializer starts from new Settings().
    /// </summary>
    public static Settings Load()
    {
        try
        {
            if (File.Exists(FilePath))
                return JsonSerializer.Deserialize<Settings>(File.ReadAllText(FilePath)) ?? new Settings();
        }
        catch (Exception e)
        {
            Log.Write("settings read: " + e.Message);
        }
        return new Settings();
    }

    /// <summary>
    /// Overwrites the whole file each time; a failure is only logged, so the caller cannot tell
    /// that nothing was written.
    /// </summary>
    public void Save()
    {
        try
        {
            Directory.CreateDirectory(Dir);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
        }
        catch (Exception e)
        {
            Log.Write("settings write: " + e.Message);
        }
    }

    public const string TermsVersion = "2026-11-09";

    // The trial: fifteen minutes a day, sixty minutes for the month.
    public const int FreeMinutesDay = 15;
    public const int FreeMinutesMonth = 60;

    /// <summary>Go on or stop. A stranger's dictation is private; see the terms.
    /// "" until it is chosen; the version accepted, and when: that is the
    /// proof the bill is built on.</summary>
    public string TermsAccepted { get; set; } = "";
    public DateTime? TermsAcceptedAtUtc { get; set; }

    public bool ModelChosenByHand { get; set; }
    public bool ModelChoiceMigrated { get; set; }

    public bool? ServerLiveWords { get; set; }

    public bool LiveChosenByHand { get; set; }
    public bool LiveChoiceMigrated { get; set; }

    public bool WindowNoteShown { get; set; }
    public DateTime? LastAutoReportUtc { get; set; }

    /// <summary>
    /// When on, writes StartCommand under RunName in the current user's Run key, then reads it back
    /// through RunValue and logs if Windows did not keep it. When off, deletes the value, and a
    /// missing key or value is ignored. It does not save settings.
    /// </summary>
    public void ApplyStartWithWindows()
    {
        try
        {
            if (StartWithWindows)
            {
                using (var key = Registry.CurrentUser.CreateSubKey(RunKey, true)!)
                    key.SetValue(RunName, StartCommand);
                if (RunValue() != StartCommand)
                    Log.Write("start with windows: Windows did not keep the entry");
            }
            else
            {
                using var key = Registry.CurrentUser.OpenSubKey(RunKey, true);
                key?.DeleteValue(RunName, false);
            }
        }
        catch (Exception e)
        {
            Log.Write("start with windows: " + e.Message);
        }
    }
    public bool StartWithWindows { get; set; } = true;

    /// <summary>
    /// The quotes keep a path with spaces whole; for C:\Program Files\Y.exe the value is
    /// "C:\Program Files\Y.exe" --background, quotes included.
    /// </summary>
    private static string StartCommand => "\"" + Environment.ProcessPath + "\" --background";
    public static string? RunValue()
    {
        try { using var key = Registry.CurrentUser.OpenSubKey(RunKey); return key?.GetValue(RunName) as string; }
        catch { return null; }
    }

    public bool AskWhoTold { get; set; }

    public const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
    public const string RunName = "YiddishDesktop";

    /// <summary>
    /// Compares the stored strings with local time, not UTC, so counters reset at local midnight.
    /// Month and day are checked separately, so on the first of a month both reset. It changes
    /// fields but does not save.
    /// </summary>
    private void Roll()
    {
        var now = DateTime.Now;
        if (Month != now.ToString("yyyy-MM"))
        {
            Month = now.ToString("yyyy-MM");
            UsedSecondsMonth = 0;
        }
        if (Day != now.ToString("yyyy-MM-dd"))
        {
            Day = now.ToString("yyyy-MM-dd");
            UsedSecondsDay = 0;
        }
    }

    /// <returns>Seconds. Zero or less: the month or the day is used up.</returns>
    public int SecondsLeft()
    {
        Roll();
        return (int)Math.Max(0, Math.Min(3600 - UsedSecondsMonth, 900 - UsedSecondsDay));
    }

    /// <summary>
    /// Checks only the monthly limit: the result is true at 3600 seconds even when today's 900 are
    /// not used up.
    /// </summary>
    public bool MonthUsed() { Roll(); return UsedSecondsMonth >= 3600; }

    public void AddUsed(double seconds)
    {
        // Rolling first makes sure the seconds count against today and this month, not against a
        // period that has already ended.
        Roll();
        UsedSecondsMonth += seconds;
        UsedSecondsDay += seconds;
        Save();
    }

    /// <summary>
    /// Leaves Month and Day as they are, so the next Roll does not reset again until the date
    /// actually changes.
    /// </summary>
    public void ResetTestMinutes()
    {
        UsedSecondsMonth = 0;
        UsedSecondsDay = 0;
        Save();
    }
}
