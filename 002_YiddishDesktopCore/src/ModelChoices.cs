// ------------------------------------------------------------------
//  Which speech model gets downloaded, from the free disk and memory
//  the machine reports. Pure.
// ------------------------------------------------------------------
namespace YiddishDesktop.Core;

public static class ModelChoices
{
    public static readonly string[] Ids = ["split6", "split", "server"];

    // Download sizes, the margin kept over them, and the memory floor.
    public const long V6Mb = 252;
    public const long V7bMb = 361;
    /// <summary>The margin kept over what a download adds.</summary>
    public const long MarginMb = 200;
    public const long MemoryMb = 900;

    /// <summary>
    /// The model to use. Null counts are taken as room for everything.
    /// </summary>
    /// <param name="have6">The smaller model is already on disk.</param>
    /// <param name="have7">The better model is already on disk.</param>
    public static string Auto(bool better, long? freeDiskMb, long? freeMemoryMb, bool have6 = false, bool have7 = false)
    {
        // A model already on disk needs no room. The smaller model needs 452 MB free, the better
        // one 561 MB.
        bool Room(bool have, long need) => have || freeDiskMb is null || freeDiskMb >= need + MarginMb;
        // Low memory overrides everything, even a model that is already downloaded.
        if (freeMemoryMb is long m && m < MemoryMb) return "server";
        if (better && Room(have7, V7bMb)) return "split";
        return Room(have6, V6Mb) ? "split6" : "server";
    }

    /// <summary>
    /// Why the better model can't be downloaded yet, and how many MB are missing —
    /// null when it can, or when there is no count to say anything from.
    /// </summary>
    public static (string Reason, long Mb)? BetterBlocked(long? freeDiskMb, long? freeMemoryMb, bool have7 = false)
    {
        if (freeMemoryMb is long m && m < MemoryMb) return ("memory", MemoryMb - m);
        // For example, with 500 MB free the result is ("space", 61). Memory is reported before
        // disk.
        if (!have7 && freeDiskMb is long f && f < V7bMb + MarginMb) return ("space", V7bMb + MarginMb - f);
        return null;
    }
}
