namespace YiddishDesktop.Core;

/// <summary>
/// What the shortcut page tells someone who records an action's shortcut: the
/// reasons a shortcut will not work (an unknown key, a single key with modifiers,
/// a letter without a modifier, a chord Windows owns, one every program uses, one
/// another action already holds) or a note about it, else fine.
/// </summary>
public static class ShortcutRules
{
    /// <summary>
    /// Entries are stored as normalized ids, or as the raw text if Parse fails.
    /// </summary>
    public static IReadOnlyCollection<string> WindowsOwn => WindowsKeeps;

    /// <summary>Chords Windows itself acts on.</summary>
    private static readonly HashSet<string> WindowsKeeps = new(
        new[]
        {
            "Win+Space", "Win+Tab", "Win+Home", "Win+Pause", "Win+Shift+S", "Win+Shift+M",
            "Win+Alt+R", "Win+Alt+G", "Win+Alt+B", "Win+Alt+K",
            "Alt+Tab", "Alt+F4", "Alt+Space", "Ctrl+Alt+Tab",
            "Ctrl+Win+D", "Ctrl+Win+F4", "Ctrl+Win+O", "Ctrl+Win+Enter", "Ctrl+Win+C", "Ctrl+Win+N",
            "Ctrl+Win+S", "Ctrl+Win+F", "Ctrl+Win+Q", "Ctrl+Win+V", "Ctrl+Win+Space", "Ctrl+Win+Shift+B",
        }.Select(k => ShortcutSpec.Parse(k)?.Id ?? k), StringComparer.OrdinalIgnoreCase);

    /// <summary>Chords that ordinary programs use for their own commands.</summary>
    private static readonly HashSet<string> EveryProgram = new(StringComparer.OrdinalIgnoreCase)
    {
        "Ctrl+A", "Ctrl+B", "Ctrl+C", "Ctrl+F", "Ctrl+I", "Ctrl+N", "Ctrl+O",
        "Ctrl+P", "Ctrl+S", "Ctrl+T", "Ctrl+U", "Ctrl+V", "Ctrl+W", "Ctrl+X",
        "Ctrl+Z", "Ctrl+Shift+Z", "Ctrl+Shift+T", "Ctrl+Shift+N", "Ctrl+Shift+V", "F5",
        "Ctrl+Space", "Shift+Space", "Ctrl+Shift+Esc",
    };

    public static ShortcutVerdict Check(ShortcutSpec s, string action, IReadOnlyDictionary<string, ShortcutSpec> mine)
    {
        // Refusals come first, in this order, so only the first failing reason is reported.
        if (!s.Known) return new("unknown_key", null, null);
        if (s.IsSingleKey && s.Mods != Mods.None) return new("single_alone", null, null);
        if (s.IsLetterLike && (s.Mods & (Mods.Alt | Mods.Ctrl | Mods.Win)) == 0)
            return new("needs_modifier", null, null);
        // Win with any digit or letter but Y counts as owned. && binds tighter than ||, so the
        // letter range is tested on its own.
        var windows = WindowsKeeps.Contains(s.Id)
            || (s.Mods == Mods.Win && s.Vk != 0x59 && s.Vk is >= '0' and <= '9' or >= 'A' and <= 'Z');
        if (windows) return new("windows", null, null);
        if (EveryProgram.Contains(s.Id)) return new("every_program", null, null);
        // Same chord under another action; the action's own current chord never conflicts with
        // itself.
        foreach (var (otherAction, other) in mine)
            if (otherAction != action && other == s) return new("same_as", null, otherAction);
        // Notes rather than refusals: Ctrl+Y, Caps Lock, a mouse button, a single key.
        if (s.Id.Equals("Ctrl+Y", StringComparison.OrdinalIgnoreCase)) return new(null, "redo", null);
        if (s.Vk == 0x14) return new(null, "caps_lock", null);
        if (s.IsMouse) return new(null, "mouse", null);
        if (s.IsSingleKey) return new(null, "only_dictation", null);
        return ShortcutVerdict.Fine;
    }

    /// <summary>The same key with Ctrl+Alt.</summary>
    public static ShortcutSpec WithModifier(ShortcutSpec s) => new(Mods.Alt | Mods.Ctrl, s.Vk);
}
