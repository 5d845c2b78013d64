using System.Collections.Frozen;

namespace YiddishDesktop.Core;

/// <summary>
/// How the dictation is typed in the program it lands in — by what it is
/// called: a chat, a letter, or plain.
/// </summary>
public static class ProgramStyle {
    /// Off, or with no program named, the text is plain.
    public static WriteStyle For(string program, bool on = true) {
        if (!on || string.IsNullOrWhiteSpace(program)) return WriteStyle.Plain;
        string name = program.Trim();
        // "WhatsApp.exe" and "whatsapp" both look up the same entry, because the sets ignore case.
        if (name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)) name = name[..^4];
        // Chats are checked first, so a name in both lists would be typed as a chat.
        if (Chats.Contains(name)) return WriteStyle.Chat;
        if (Letters.Contains(name)) return WriteStyle.Formal;
        return WriteStyle.Plain;
    }

    /// Whether the text ends in a single full stop right after a word.
    public static bool HoldsStop(string text) =>
        text.Length > 1 && text.EndsWith('.') && !text.EndsWith("..")
        && !char.IsWhiteSpace(text[^2]);

    /// Whether the text ends in a letter or digit, so a stop could follow it.
    public static bool NeedsStop(string text) =>
        text.Length > 0 && char.IsLetterOrDigit(text[^1]);

    static readonly FrozenSet<string> Chats = new[] {
        "whatsapp", "whatsapp.root", "telegram", "signal", "slack", "ms-teams",
        "teams", "discord", "messenger", "skype", "viber", "element", "zoom",
        "wechat", "line",
    }.ToFrozenSet(StringComparer.OrdinalIgnoreCase);

    static readonly FrozenSet<string> Letters = new[] {
        "winword", "outlook", "olk", "hxoutlook", "thunderbird",
        "wordpad", "soffice.bin", "swriter", "mailclient", "mailbird",
    }.ToFrozenSet(StringComparer.OrdinalIgnoreCase);
}

/// <summary>
/// What a start by Windows changes before the terms are agreed to.
/// </summary>
public static class WindowsStart {
    /// Whether the button shows before agreement: as the bar's mode says.
    public static bool ButtonShows(bool startedByWindows, string mode) =>
        MicBar.ShowIdle(mode);

    public static bool QuitBeforeAgreement(bool startedByWindows) => false;
    /// <summary>
    /// Only a person's own start shows the hint; a start by Windows never does.
    /// </summary>
    public static bool Hint(bool startedByWindows, bool agreed) => !agreed && !startedByWindows;
}
