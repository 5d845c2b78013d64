using System.Linq;

namespace YiddishDesktop.Core;

/// Groups recorded dictations into days for the history card.
public static class HistoryDays
{
    public enum Kind
    {
        Today,
        Yesterday,
        Date,
    }

    public sealed record Day(Kind Kind, DateTime Date, IReadOnlyList<HistoryItem> Items);

    /// Every item, grouped by local day, earliest day last — the newest first.
    public static List<Day> Group(IEnumerable<HistoryItem> items, DateTime now)
    {
        var today = now.Date;
        // Kinds compare dates with now.Date, so now and At must use the same clock. GroupBy keeps
        // first-seen order, so days and items inside each day stay newest first.
        return items
            .OrderByDescending(i => i.At)
            .GroupBy(i => i.At.Date)
            .Select(g => new Day(
                g.Key == today ? Kind.Today
                : g.Key == today.AddDays(-1) ? Kind.Yesterday
                : Kind.Date,
                g.Key,
                g.ToList()))
            .ToList();
    }
}
