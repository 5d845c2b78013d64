namespace YiddishDesktop.Core;

/// <summary>Rule #3: (Fri 13:00) → (Sun 01:00) and (-11h → +25h) around each Yom Tov
/// listed in feed.json. No Hebrew-calendar math in the client — if the feed says so, so be it.</summary>
public static class QuietTime
{
    public static bool IsQuiet(DateTime local, IEnumerable<DateOnly> yomTov)
    {
        var dow = local.DayOfWeek;
        var tod = local.TimeOfDay;
        // Friday 13:00 through Sunday 01:00 is quiet in local time whatever the feed says.
        if (dow == DayOfWeek.Friday && tod >= TimeSpan.FromHours(13)) return true;   // Shabbos starts
        if (dow == DayOfWeek.Saturday || (dow == DayOfWeek.Sunday && tod < TimeSpan.FromHours(1))) return true;
        foreach (var d in yomTov)
        {
            // Midnight minus 11 hours is 13:00 on the eve; midnight plus 25 hours is 01:00 two
            // calendar days on, matching the weekly window.
            var from = d.ToDateTime(TimeOnly.MinValue).AddHours(-11);   // Erev at 13:00
            var to   = d.ToDateTime(TimeOnly.MinValue).AddHours(25);    // quiet until 01:00 the day after
            if (local >= from && local < to) return true;
        }
        return false;
    }
}
