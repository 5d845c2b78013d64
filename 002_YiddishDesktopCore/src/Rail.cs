namespace YiddishDesktop.Core;

/// <summary>
/// The navigation rail: the icon list on the left. Home / account / words / history
/// on top; settings and help at the bottom.
/// </summary>
public static class Rail
{
    public sealed record Item(string Id, string Label, char Glyph);

    /// <param name="accounts">Show the account item.</param>
    /// <param name="settings">Show the settings item.</param>
    public static List<Item> Items(bool accounts, bool settings)
    {
        // The list order here is the rail's top-to-bottom order.
        var all = new List<Item> { new("home", "Home", '\uE80F') };
        if (accounts) all.Add(new("account", "Free month", '\uE77B'));   // Contact
        all.Add(new("words", "My words", '\uE82D'));
        all.Add(new("history", "History", '\uE81C'));                    // history
        if (settings) all.Add(new("settings", "Settings", '\uE713'));
        all.Add(new("help", "Help", '\uE897'));                          // Help
        return all;
    }
}
