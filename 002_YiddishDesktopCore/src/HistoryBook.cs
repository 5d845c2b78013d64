using System.Text.Json;

namespace YiddishDesktop.Core;

/// <summary>One saved message: when it was sent, and what was said.</summary>
public sealed record HistoryItem(DateTime At, string Text);

/// <summary>
/// The message box's memory: what was sent, newest first, kept to 2000 messages.
/// </summary>
public sealed class HistoryBook
{
    public const int Max = 2000;

    private readonly List<HistoryItem> _items = new();
    public IReadOnlyList<HistoryItem> Items => _items;

    public void Add(DateTime at, string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return;
        // Inserting at the front keeps the newest first without any sorting.
        _items.Insert(0, new HistoryItem(at, text));
        // Only the oldest messages past Max are cut.
        if (_items.Count > Max) _items.RemoveRange(Max, _items.Count - Max);
    }

    /// <summary>Drops messages older than <paramref name="days"/> days back (an hour when it's 0 or less); returns how many went.</summary>
    public int Prune(DateTime now, int days)
        => _items.RemoveAll(i => i.At < (days <= 0 ? now.AddHours(-1) : now.AddDays(-days)));

    /// <summary>Messages in which <paramref name="q"/> shows (ignoring case), newest first.</summary>
    public IEnumerable<HistoryItem> Find(string q)
        => string.IsNullOrWhiteSpace(q)
            ? _items
            : _items.Where(i => i.Text.Contains(q.Trim(), StringComparison.OrdinalIgnoreCase));

    public void Clear() => _items.Clear();

    public string ToJson() => JsonSerializer.Serialize(_items);

    public static HistoryBook FromJson(string json)
    {
        var b = new HistoryBook();
        // A null document loads as an empty history.
        foreach (var i in JsonSerializer.Deserialize<List<HistoryItem>>(json) ?? [])
            if (!string.IsNullOrWhiteSpace(i.Text)) b._items.Add(i);
        b._items.Sort((x, y) => y.At.CompareTo(x.At));   // newest first, whatever the file said
        return b;
    }
}
