namespace YiddishDesktop.Core;

/// <summary>
/// What the program talks to, and what it falls back to, once, when that is refused.
/// </summary>
public static class ServerAddress
{
    /// <summary>The rightful address.</summary>
    public const string Home = "https://dictate.example/";

    /// <summary>The older address, the only thing it may fall back to.</summary>
    public const string Before = "https://legacy-dictate.example/reviews/yiddish-desktop/split/";

    /// <summary>
    /// Volatile so a move made on one thread is seen by callers on every other thread.
    /// </summary>
    private static volatile string _now = Home;

    /// <summary>What this instance sends, for every place that asks. Starts as Home.</summary>
    public static string Now => _now;

    /// <summary>The host refused <paramref name="failed"/>: move to Before, once. True only the
    /// once, so every caller can tell whether it should retry.</summary>
    public static bool Fallback(string failed)
    {
        // Only a refusal of Home, while still on Home, moves the address. Anything later returns
        // false, so no caller retries twice; the move is one exchange, so two refusals at once
        // get true only once.
        if (failed != Home || Interlocked.CompareExchange(ref _now, Before, Home) != Home) return false;
        return true;
    }

    /// <summary>
    /// Puts the address back to Home, and Fallback can then fire once more.
    /// </summary>
    public static void Reset() => _now = Home;
}
