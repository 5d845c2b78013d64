namespace YiddishDesktop;

/// <summary>How a shortcut reads on the keyboard in front of someone who types Hebrew letters.</summary>
internal static class LearnTip
{
    // The standard Hebrew layout. Q and W carry punctuation there, not letters, so they stay Latin.
    private const string Latin = "ERTYUIOPASDFGHJKLZXCVBNM";
    private const string Hebrew = "קראטוןםפשדגכעיחלךזסבהנמצ";

    /// <summary>"Ctrl+Win+Y" becomes "Ctrl+Win+ט": each one-letter key as its Hebrew letter.</summary>
    public static string HebrewCaps(string keys) => string.Join("+", keys.Split('+').Select(k =>
        k.Trim().Length == 1 && Latin.IndexOf(char.ToUpperInvariant(k.Trim()[0])) is var i and >= 0
            ? Hebrew[i].ToString() : k));
}
