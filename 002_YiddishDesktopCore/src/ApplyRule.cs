namespace YiddishDesktop.Core;

/// <summary>Rule #11. "idle" is real inactivity: keyboard/mouse/dictation, NOT a fullscreen app.</summary>
public static class ApplyRule
{
    // Rule #17: pending normal update = auto-applies after this much real inactivity.
    public static readonly TimeSpan NormalIdle   = TimeSpan.FromMinutes(20);
    public static readonly TimeSpan RequiredIdle = TimeSpan.FromMinutes(1);
    public static readonly TimeSpan MicLeftOpen  = TimeSpan.FromMinutes(10);

    /// <param name="level">what the feed says</param>
    /// <param name="asked">the user clicked Update now</param>
    /// <param name="quiet">Rule #3 quiet time</param>
    /// <param name="working">the dictation engine is recording or transcribing — UNCONDITIONAL:
    /// a single utterance can run longer than the 10-minute open-mic idle wait, and a stopped
    /// mic is not evidence that work is over</param>
    public static bool MayApply(UpdateLevel level, bool asked, bool working, bool micOpen, TimeSpan idle, bool quiet)
    {
        // Quiet time blocks only unasked updates; a user clicking Update now still goes through,
        // unless work is running.
        if (level == UpdateLevel.None || quiet && !asked) return false;
        if (working) return false;
        // An open mic defers install only for its first 10 idle minutes, so a mic left open does
        // not block updates forever.
        if (micOpen && idle < MicLeftOpen) return false;    // rule #14: open mic is brief, not perpetual
        if (asked) return true;
        return level switch
        {
            UpdateLevel.Required => idle >= RequiredIdle,                        // rule #7, after 1 idle minute
            UpdateLevel.Blocked  => true,                                        // rule #17: nothing runnable to protect
            _                    => idle >= NormalIdle,                          // rule #17: auto-apply after 20 idle minutes (overnight)
        };
    }

    /// <summary>Rule #7: no card during quiet time or while the engine is working.</summary>
    public static bool MayShowCard(bool quiet, bool working) => !quiet && !working;
}
