// Matching a line's saved microphone NAME against what is attached.
//
// Pure logic, no WPF.
namespace YiddishDesktop.Core;

public static class MicPick
{
    // Exact first, then either name starting with the other. -1 when
    // nothing was saved or nothing attached matches.
    public static int IndexOf(string? saved, IReadOnlyList<string> devices)
    {
        if (string.IsNullOrEmpty(saved)) return -1;
        for (int i = 0; i < devices.Count; i++)
            if (devices[i] == saved) return i;
        for (int i = 0; i < devices.Count; i++)
            if (devices[i].StartsWith(saved, StringComparison.Ordinal) || saved.StartsWith(devices[i], StringComparison.Ordinal))
                return i;
        return -1;
    }
}
