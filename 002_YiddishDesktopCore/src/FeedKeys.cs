namespace YiddishDesktop.Core;

/// <summary>
/// The public keys that verify the signed update feed: one set for production and one for
/// test, each with a spare.
/// </summary>
public static class FeedKeys
{
    /// <summary>
    /// Prefix of the signed text, so a signature made for something else is not taken as one for
    /// the feed.
    /// </summary>
    public const string Prefix = "yd-feed-v1\n";

    public const string CurrentHex = "f78e96e92968a179bc6fbc648051673d797a2aac4b2ff87a3d84c608f63fe926";
    public const string SpareHex = "3d4e3b5a84773397aca81cef3cc1d7f026c546256276af64e136fee95dabbe72";
    public const string TestHex = "4caf67071c47562a71ac5a3ed0495489730dce8dd123fdff5f01faa8312a51ef";
    public const string TestSpareHex = "13c31f7d51bcd1840ebbec1109f3838864e13091524c7fb2fb2c748e900d125d";

    /// <summary>The production keys, the current one first, then the spare.</summary>
    public static byte[][] Production => new[] { Convert.FromHexString(CurrentHex), Convert.FromHexString(SpareHex) };
    public static byte[][] Test => new[] { Convert.FromHexString(TestHex), Convert.FromHexString(TestSpareHex) };
    public static byte[][] For(string set)
    {
        // Any set name other than "test", an empty or unknown name included, gives the production
        // keys.
        return set == "test" ? Test : Production;
    }
}
