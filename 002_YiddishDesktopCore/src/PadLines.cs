namespace YiddishDesktop.Core;

/// The room a piece of text gets, measured in whole lines, so the
/// height is always a multiple of the line height and text never hangs
/// below its pad.
public static class PadLines
{
    public const int Max = 6;

    /// The lines that fit in the given space, at their height. The most
    /// lines: six. With no room for a full line, nothing fits, the room is kept.
    public static (int Lines, int Height) Fit(int room, int lineH, int max = Max)
    {
        if (lineH <= 0 || room <= 0)
        {
            return (0, Math.Max(0, room));
        }
        // A max below 1 counts as 1. Example: room 50, lineH 18 gives 2 lines, height 36.
        var lines = Math.Min(Math.Max(1, max), room / lineH);
        // Room under one line gives (0, room).
        return lines > 0 ? (lines, lines * lineH) : (0, room);
    }

    /// How much of the given margin the room may borrow to reach the next
    /// line's boundary: only when a line more is possible and the need does
    /// not exceed what is given; otherwise zero.
    public static int Borrow(int room, int lineH, int give, int max = Max)
    {
        if (lineH <= 0 || room < lineH)
        {
            return 0;
        }
        int lines = room / lineH;
        if (lines >= max)
        {
            return 0;
        }
        // Example: room 50, lineH 18, 2 lines: need = 54 - 50 = 4, borrowed only if give is at
        // least 4.
        int need = (lines + 1) * lineH - room;
        return need <= give ? need : 0;
    }
}
