namespace YiddishDesktop.Core;

/// <summary>
/// A start by Windows is quiet: what would be shown is held until End, and
/// then done. Whoever starts the app says how — Windows passes the argument,
/// a person does not.
/// </summary>
public sealed class QuietStart {
    public const string Argument = "--background";

    /// <summary>
    /// Only an exact argument counts; the match is case-sensitive.
    /// </summary>
    public static bool ByWindows(IEnumerable<string> args) => args.Contains(Argument);

    public QuietStart(bool byWindows) { Quiet = byWindows; }
    readonly List<Action> _held = [];

    public bool Quiet { get; private set; }

    /// How many changes are waiting for End.
    public int HeldCount => _held.Count;
    /// Takes the change when the window is quiet, so the answer to every one of
    /// them is the same thing done later rather than now.
    public bool Hold(Action show) {
        // Once End has run, Hold refuses everything and the caller shows at once.
        if (!Quiet) return false;
        _held.Add(show);
        return true;
    }
    public void End() {
        if (!Quiet) return;
        Quiet = false;
        // A copy is run, so a shown change that calls Hold again finds Quiet false and is not lost
        // or run twice.
        var held = _held.ToArray();
        _held.Clear();
        foreach (var show in held) show();
    }
}
