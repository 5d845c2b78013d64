using System.Collections.Generic;
using System.Linq;

namespace YiddishDesktop.Core;

/// What a change in the microphone list means for the one in use — nothing, a device listed, that
/// device itself gone, or that same device back again. Pure so the mattering diff is testable.
public static class MicWatch
{
    public enum Change { None, Listed, ChosenGone, ChosenBack }

    public static Change Diff(IReadOnlyList<string> before, IReadOnlyList<string> now, string chosen)
    {
        if (before.SequenceEqual(now)) return Change.None;
        // With nothing chosen, any difference is only a change to the list.
        if (chosen == "") return Change.Listed;
        bool wasThere = MicPick.IndexOf(chosen, before) >= 0, isThere = MicPick.IndexOf(chosen, now) >= 0;
        // A chosen device present in both lists, or in neither, still counts as a plain list
        // change.
        return wasThere && !isThere ? Change.ChosenGone : !wasThere && isThere ? Change.ChosenBack : Change.Listed;
    }
}
