namespace YiddishDesktop.Core;

/// <summary>
/// How much saying out loud spared the keyboard — counted words, and what typing the
/// same words (~40 wpm) would have cost against speaking them (~130 wpm).
/// Pure: the app keeps the file, the clock is passed in.
/// </summary>
public sealed class UsageStats
{
    /// <summary>
    /// At these rates a word costs 1/40 minute typed and 1/130 minute spoken; 1300 words spare 32.5
    /// − 10 = 22.5 minutes.
    /// </summary>
    public const double TypeWpm = 40, TalkWpm = 130;

    public string Day { get; set; } = "";     // yyyy-MM-dd
    public string Week { get; set; } = "";    // yyyy-MM-dd of that week's Sunday
    public string MonthOf { get; set; } = ""; // yyyy-MM
    public int WordsDay { get; set; }
    public int WordsWeek { get; set; }
    public long WordsAll { get; set; }
    /// <summary>
    /// Always 31 slots whatever the month; reads cut it to the month's real length.
    /// </summary>
    public int[] MonthDays { get; set; } = new int[31]; // index = day - 1

    /// <summary>
    /// Tokens with no letter or digit, like a lone dash, don't count as words.
    /// </summary>
    public static int CountWords(string text)
        => text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries)
               .Count(w => w.Any(char.IsLetterOrDigit));

    private static string DayOf(DateTime t) => t.ToString("yyyy-MM-dd");

    // Sunday is the first day of the week.
    private static string WeekOf(DateTime t)
        => DayOf(t.Date.AddDays(-(int)t.DayOfWeek));

    private static string MonthKey(DateTime t) => t.ToString("yyyy-MM");

    // New day / week / month since last time — zero the part that's over.
    private void Roll(DateTime now)
    {
        if (Day != DayOf(now)) { Day = DayOf(now); WordsDay = 0; }
        if (Week != WeekOf(now)) { Week = WeekOf(now); WordsWeek = 0; }
        // A file with a missing or wrong-length array is reset too, so the day index can't
        // overrun.
        if (MonthOf != MonthKey(now) || MonthDays is not { Length: 31 }) { MonthOf = MonthKey(now); MonthDays = new int[31]; }
    }

    public void Add(int words, DateTime now)
    {
        // Roll happens even for zero words, so stale counts reset before any read.
        Roll(now);
        if (words <= 0) return;
        WordsDay += words; WordsWeek += words; WordsAll += words;
        MonthDays[now.Day - 1] += words;
    }

    public int Today(DateTime now) { Roll(now); return WordsDay; }
    public int ThisWeek(DateTime now) { Roll(now); return WordsWeek; }
    public int ThisMonth(DateTime now) { Roll(now); return MonthDays.Sum(); }

    /// <summary>Each day so far this month, oldest first (0 for days to come).</summary>
    public int[] DaysThisMonth(DateTime now)
    {
        Roll(now);
        return MonthDays.Take(DateTime.DaysInMonth(now.Year, now.Month)).ToArray();
    }

    /// <summary>Minutes of typing that words spoken instead of written spared.</summary>
    public static int MinutesSaved(long words)
        => (int)Math.Round(words / TypeWpm - words / TalkWpm);

    /// <summary>Minutes saved, in hours when that's how it reads better.</summary>
    public static (int value, bool hours) Saved(long words)
    {
        var m = MinutesSaved(words);
        // 90 minutes reads as 2 hours, since 1.5 rounds to even.
        return m >= 60 ? ((int)Math.Round(m / 60.0), true) : (m, false);
    }
}
