namespace YiddishDesktop.Core;

/// <summary>
/// What one key does: tap to talk and tap to stop, hold to talk, double-tap to
/// talk on — any of them, one of them, or Both. Pure, no Windows, no clock of
/// its own: the window feeds time in and says what the press means.
/// </summary>
public sealed class KeyGesture {
    /// How long a press is a hold rather than a tap — and, because every tap is
    /// an instant away from one, how long the recording takes to start.
    public const int HoldMs = 300;
    /// How long a double tap is given.
    public const int DoubleTapMs = 400;
    /// A keypress shorter than this is none at all, never a recording.
    public const int TooShortMs = 180;

    public enum Mode { Idle, Deciding, Toggle, Hold, WaitSecond }
    public enum Act { None, Start, Stop, Cancel }

    public KeyStyle Style { get; set; }
    public Mode State { get; private set; } = Mode.Idle;

    long _downAt, _upAt;

    /// The key going down, at the system's own repeat rate while it stays down.
    public Act Pressed(long nowMs) {
        // Pressed also arrives with every system key repeat, so Deciding and Hold must ignore it
        // or a held key would restart the recording.
        switch (State) {
            case Mode.Idle:
                // Every style but Tap starts at once and only later learns whether the press was a
                // hold, a tap or the first of two.
                State = Style == KeyStyle.Tap ? Mode.Toggle : Mode.Deciding;
                _downAt = nowMs;
                return Act.Start;
            case Mode.Toggle:
                State = Mode.Idle;
                return Act.Stop;
            // The second tap arrives as a press and turns the waiting take into one that keeps
            // going; its own release is then ignored in Toggle.
            case Mode.WaitSecond:
                State = Mode.Toggle;
                return Act.None;
            default:
                return Act.None;
        }
    }

    /// No key-up arrives while a key is held down, so its length is judged by
    /// calling in: the moment it crosses into a hold is as good a moment to
    /// start as the next press would have been, and quicker.
    public void StillDown(long nowMs) {
        if (State == Mode.Deciding && nowMs - _downAt >= HoldMs)
            State = Mode.Hold;
    }

    public Act Released(long nowMs) {
        if (State == Mode.Deciding) {
            long len = nowMs - _downAt;
            // At or past HoldMs the press is a hold in every style, Tap included, and the release
            // ends the take.
            if (len >= HoldMs) {            // held — a hold hears nothing else
                State = Mode.Idle;
                return Act.Stop;
            }
            switch (Style) {
                case KeyStyle.Hold:
                    State = Mode.Idle;
                    // In Hold style a press between 180 and 299 ms keeps what was said; a shorter
                    // one throws it away.
                    return len >= TooShortMs ? Act.Stop : Act.Cancel;
                case KeyStyle.DoubleTap:
                    State = Mode.WaitSecond;
                    _upAt = nowMs;
                    return Act.None;
                // Tap and Both both fall here: a short release leaves the take running until the
                // next press stops it.
                default:
                    State = Mode.Toggle;
                    return Act.None;
            }
        }
        if (State == Mode.Hold) {
            State = Mode.Idle;
            return Act.Stop;
        }
        return Act.None;
    }

    public Act Tick(long nowMs) {
        // Waiting ends strictly after DoubleTapMs: a release at 1000 cancels at 1401, not at 1400.
        if (State == Mode.WaitSecond && nowMs - _upAt > DoubleTapMs) {
            State = Mode.Idle;
            return Act.Cancel;
        }
        return Act.None;
    }

    /// The mic button starts a take too, and a take from it stops on its own
    /// second push — there is nothing of it for a key to hold or time.
    public void StartedByClick() => State = Mode.Toggle;

    /// Whether the next key-up is theirs: while deciding, holding, or waiting
    /// for a second tap.
    public bool WatchingRelease => State is Mode.Deciding or Mode.Hold or Mode.WaitSecond;

    /// What is being undone is the recording itself, which has already stopped
    /// by the time they may; there is nothing of the key left to settle.
    public void Reset() => State = Mode.Idle;

    /// <summary>
    /// Any unknown or empty id falls back to Both, so ParseStyle(StyleId(k)) gives back k for every
    /// style.
    /// </summary>
    public static KeyStyle ParseStyle(string s) => s switch {
        "tap" => KeyStyle.Tap,
        "hold" => KeyStyle.Hold,
        "double" => KeyStyle.DoubleTap,
        _ => KeyStyle.Both,
    };
    public static string StyleId(KeyStyle k) => k switch {
        KeyStyle.Tap => "tap",
        KeyStyle.Hold => "hold",
        KeyStyle.DoubleTap => "double",
        _ => "both",
    };

    /// What the way is called on the window, one per style: Both says both.
    public static string HowLine(KeyStyle k) => k switch {
        KeyStyle.Tap => "Tap to start, tap again to finish.",
        KeyStyle.Hold => "Hold the key while you talk; let go to finish.",
        KeyStyle.DoubleTap => "Hold while you talk, or double-tap to keep listening.",
        _ => "Tap to start and stop, or hold while you talk.",
    };
}
