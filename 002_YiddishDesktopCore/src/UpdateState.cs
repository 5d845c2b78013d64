namespace YiddishDesktop.Core;
using System.Text.Json;

/// <summary>
/// What the updater remembers between runs: when it last looked, whether a new version has been
/// refused, whether the new version has proven itself on this PC, and the undo if it hasn't.
/// Shared by all copies, so all copies share one truth. Plain JSON, written whole and small.
/// </summary>
public sealed class UpdateState
{
    /// <summary>Bumped each time someone asks about an update — forces a fresh check.</summary>
    public long Seq { get; set; }
    /// <summary>The Seq the last check corresponded to, so a caller can wait for its check to land.</summary>
    public long ServerSeq { get; set; }
    /// <summary>
    /// The version the last check ran from; meaning beyond that is set by callers.
    /// </summary>
    public string? Base { get; set; }
    public DateTime? CheckedUtc { get; set; }
    public string? Refused { get; set; }

    /// <summary>Present from the moment an update is applied until it is healthy or undone.</summary>
    public string? UpdatedFrom { get; set; }
    public string? UpdatedTo { get; set; }
    public DateTime? UpdatedUtc { get; set; }
    /// <summary>
    /// Defaults to true so a fresh or unreadable state never counts strikes against an update.
    /// </summary>
    public bool Healthy { get; set; } = true;
    public int Strikes { get; set; }
    /// <summary>Lifecycle singleton: the one copy currently running its lifetime loop.
    /// False = no copy running.</summary>
    public bool Running { get; set; }

    /// <summary>
    /// Null until an update is applied; without it OnStart never asks for an undo, however many
    /// strikes.
    /// </summary>
    public string? UndoPackage { get; set; }   // previous version's FULL .nupkg
    public string? UndoVersion { get; set; }

    /// <summary>When we moved the OLD version's folder aside, and whether we have removed it — the
    /// 7-day keep and the one-time removal.</summary>
    public DateTime? OldMovedUtc { get; set; }
    public bool OldRemoved { get; set; }
    /// <summary>True once a copy has dictated from the new version on this PC.</summary>
    public bool DictatedHere { get; set; }

    public int FailedDownloads { get; set; }
    public string? BadVersion { get; set; }
    public string? CardVersion { get; set; }
    public DateTime? CardShownUtc { get; set; }

    public static UpdateState Load(string path)
    {
        // A missing, empty, unreadable or malformed file all yield a fresh state, so a corrupt
        // file resets rather than blocks startup.
        try { return File.Exists(path) ? JsonSerializer.Deserialize<UpdateState>(File.ReadAllText(path)) ?? new() : new(); }
        catch { return new(); }
    }

    static readonly JsonSerializerOptions Opts = new() { WriteIndented = true };

    public void Save(string path)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            // Written beside the target and then moved over it, so a reader sees either the old
            // file or the whole new one, never half of each.
            var tmp = path + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(this, Opts));
            File.Move(tmp, path, overwrite: true);
        }
        catch { }                                   // state is an optimisation; losing a write is safe
    }
}

/// <summary>
/// When has a new version gone unhealthy? Strikes only count if they are real and recent:
/// a strike is a crash of a copy of the updated version while it is not yet healthy and the
/// update is younger than <see cref="Window"/>. Two such strikes restore the old version.
/// </summary>
public static class UndoRule
{
    public static readonly TimeSpan Window = TimeSpan.FromDays(3);
    public const int StrikesToUndo = 2;

    /// <summary>Called by a starting copy. Returns true if the old version should be restored.</summary>
    public static bool OnStart(UpdateState s, string me, bool crashed, DateTime nowUtc)
    {
        // A strike only counts for the version this copy is, while unhealthy, and within the
        // window; a missing UpdatedUtc means never recent.
        var recent = s.UpdatedTo == me && !s.Healthy && s.UpdatedUtc is DateTime u && nowUtc - u < Window;
        if (recent && crashed) s.Strikes++;
        // Marked running whether or not this start is a strike, so a later start without a clean
        // exit can be read as a crash.
        s.Running = true;
        // Example: update applied at day 0, crashes on day 1 and day 2 give Strikes 2 and this
        // returns true; a crash on day 4 adds nothing.
        return recent && s.Strikes >= StrikesToUndo && s.UndoPackage is not null;
    }

    public static void Healthy(UpdateState s) { s.Healthy = true; s.Strikes = 0; }

    /// <summary>The copy that was in charge has exited cleanly (someone else is taking over, or it
    /// is quitting for good). This is NOT a strike — only a crash is. Clearing the lock
    /// lets whichever copy starts next take over immediately.</summary>
    public static void CleanExit(UpdateState s) => s.Running = false;

    public static void Updating(UpdateState s, string from, string to, string undoPackage, DateTime nowUtc)
    {
        s.UpdatedFrom = from; s.UpdatedTo = to; s.UpdatedUtc = nowUtc;
        // Strikes restart at zero so crashes of an earlier update never count against this one.
        s.Healthy = false; s.Strikes = 0;
        s.UndoPackage = undoPackage; s.UndoVersion = from;
    }
}

/// <summary>
/// When may the OLD version's folder be deleted? Normally 7 days after it was moved aside, so
/// there is something to step back to if the update turns out bad. But once a copy has dictated
/// from the update on this PC, the old version may go right away.
/// One-time either way: <see cref="UpdateState.OldRemoved"/> makes it stick.
/// </summary>
public static class MoveRule
{
    public static readonly TimeSpan KeepOld = TimeSpan.FromDays(7);

    /// <summary>
    /// Nothing is removed unless a move time was recorded; once OldRemoved is set this stays false
    /// for good.
    /// </summary>
    public static bool RemoveOld(UpdateState s, DateTime nowUtc)
        => !s.OldRemoved && s.OldMovedUtc is DateTime m && (s.DictatedHere || nowUtc - m >= KeepOld);
}
