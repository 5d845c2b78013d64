// ------------------------------------------------------------------
//  FirstRun — what the window and the widget do before, and after,
//  the user has agreed.
// ------------------------------------------------------------------
namespace YiddishDesktop.Core;

public static class FirstRun
{
    public enum Press
    {
        /// <summary>Start the recording.</summary>
        Dictate,
        /// <summary>Ask for agreement first.</summary>
        AskFirst,
    }

    // The window opens at start only when he has agreed and opened it himself.
    public static bool WindowAtStart(bool agreed, bool openedByHim) => agreed && openedByHim;

    /// <summary>
    /// The listener starts only after agreement.
    /// </summary>
    public static bool StartListener(bool agreed) => agreed;

    public static Press OnPress(bool agreed) => agreed ? Press.Dictate : Press.AskFirst;

    // ------------------------------------------------------------------
    //  Placement.
    //
    //  The card is centred on the button, kept inside the work area by
    //  the gap; it goes above the button when it fits there, else below,
    //  else as high as the work area allows.
    // ------------------------------------------------------------------
    public static (int X, int Y) CardPlace((int X, int Y, int W, int H) button, (int W, int H) card, (int X, int Y, int W, int H) work, int gap)
    {
        // The upper clamp bound is never below the lower one. This keeps Math.Clamp from throwing
        // when the card is wider than the work area; the card then sits at the left gap.
        int c = Math.Clamp(button.X + button.W / 2 - card.W / 2, work.X + gap, Math.Max(work.X + gap, work.X + work.W - card.W - gap));
        int above = button.Y - gap - card.H;
        int below = button.Y + button.H + gap;
        // For example, a button at (100,500,64,64), a 300x100 card, work (0,0,1920,1040) and a gap
        // of 8 give X = 8 and Y = 392, above the button.
        int y = above >= work.Y + gap ? above
              : below + card.H <= work.Y + work.H - gap ? below
              : Math.Max(work.Y + gap, above);
        return (X: c, Y: y);
    }

}
