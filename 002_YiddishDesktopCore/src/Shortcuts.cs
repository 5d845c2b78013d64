using System;
using System.Collections.Generic;
using System.Linq;

namespace YiddishDesktop.Core;

// One thing a key can be bound to: which keys with it, and which.
public sealed record ShortcutSpec(Mods Mods, int Vk)
{
    // VK codes. These are the codes Windows uses.
    public const int RightCtrl = 0xA3;     // VK_RCONTROL
    public const int RightAlt = 0xA5;      // VK_RMENU
    public const int CapsLock = 0x14;      // VK_CAPITAL
    public const int MouseBack = 0x05;     // VK_XBUTTON1 — side button, the "back" one
    public const int MouseForward = 0x06;  // VK_XBUTTON2 — the other one
    public const int Space = 0x20;

    // Every key he can be asked to press, and the two names it has: one for the button and the
    // id, and one for the words used in explanations and a list, where the space reads better.
    static Dictionary<int, (string Button, string Words)> BuildNames()
    {
        var m = new Dictionary<int, (string, string)>();
        // The VK codes for letters and digits equal their upper-case ASCII codes.
        for (int c = 'A'; c <= 'Z'; c++) m[c] = ("" + (char)c, "" + (char)c);
        for (int c = '0'; c <= '9'; c++) m[c] = ("" + (char)c, "" + (char)c);
        // F1 to F24 run from 0x70 to 0x87.
        for (int i = 1; i <= 24; i++) m[0x70 + i - 1] = ($"F{i}", $"F{i}");
        // The number pad's 0 to 9 run from 0x60 to 0x69.
        for (int i = 0; i <= 9; i++) m[0x60 + i] = ($"Num{i}", $"Num {i}");
        m[0x20] = ("Space", "Space");
        m[0x2D] = ("Insert", "Insert");
        m[0x24] = ("Home", "Home");
        m[0x23] = ("End", "End");
        m[0x21] = ("PageUp", "Page Up");
        m[0x22] = ("PageDown", "Page Down");
        m[0x13] = ("Pause", "Pause");
        m[0x91] = ("ScrollLock", "Scroll Lock");
        m[0xA3] = ("RightCtrl", "Right Ctrl");
        m[0xA5] = ("RightAlt", "Right Alt");
        m[0x14] = ("CapsLock", "Caps Lock");
        m[0x05] = ("MouseBack", "Mouse back button");
        m[0x06] = ("MouseForward", "Mouse forward button");
        return m;
    }

    static readonly Dictionary<int, (string Button, string Words)> Names = BuildNames();

    /// <summary>
    /// Codes outside the table still get an id, "VK" plus the number, but they are not known.
    /// </summary>
    public bool Known => Names.ContainsKey(Vk);

    // Keys that mean something without a modifier: a mouse button, Caps Lock, or the right Ctrl or Alt.
    public bool IsSingleKey => Vk is MouseBack or MouseForward or CapsLock or RightCtrl or RightAlt;
    public bool IsMouse => Vk is MouseBack or MouseForward;

    // Keys that type text or move the cursor — bare, one press of one of them does its work
    // wherever the cursor is.
    public bool IsLetterLike => Vk is (>= 'A' and <= 'Z') or (>= '0' and <= '9') or (>= 0x60 and <= 0x69)
        or (>= Space and <= 0x24) or 0x2D;
    public bool IsFKey => Vk is >= 0x70 and <= 0x87; // F1–F24 are contiguous VKs

    /// <summary>
    /// Win is listed here but skipped in ModNames, which puts it first.
    /// </summary>
    static IEnumerable<(Mods M, string Name)> ModOrder =>
        [(Mods.Ctrl, "Ctrl"), (Mods.Alt, "Alt"), (Mods.Shift, "Shift"), (Mods.Win, "Win")];

    IEnumerable<string> ModNames()
    {
        // Win comes first, then Ctrl, Alt and Shift.
        if (Mods.HasFlag(Mods.Win)) yield return "Win";
        foreach (var (m, name) in ModOrder)
            if (m != Mods.Win && Mods.HasFlag(m)) yield return name;
    }

    // The single identifier a shortcut has everywhere it is named: "Win+Ctrl+Y", "Alt+F4",
    // "MouseBack".
    public string Id => string.Join("+", ModNames().Append(Names.TryGetValue(Vk, out var n) ? n.Button : $"VK{Vk}"));
    public override string ToString() => string.Join(" + ", ModNames().Append(Names.TryGetValue(Vk, out var n) ? n.Words : $"key {Vk}"));

    // Parses "Win+Ctrl+Y", "Alt+F4", and the lower-cased spelling settings files use.
    // Null if a part isn't recognised — the shortcut page says so rather than guessing.
    public static ShortcutSpec? Parse(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        var mods = Mods.None;
        int? vk = null;
        foreach (var part in text.Split('+').Select(p => p.Trim()).Where(p => p.Length > 0))
        {
            // Spaces are removed so "Page Up" and "PageUp" both match.
            var p = part.Replace(" ", "").ToLowerInvariant();
            switch (p)
            {
                case "win" or "windows": mods |= Mods.Win; continue;
                case "ctrl" or "control": mods |= Mods.Ctrl; continue;
                case "alt": mods |= Mods.Alt; continue;
                case "shift": mods |= Mods.Shift; continue;
            }
            // A second key part makes the whole text unreadable.
            if (vk != null) return null;
            // "vk" followed by a number takes any raw code, including ones not in the table.
            if (p.StartsWith("vk") && int.TryParse(p[2..], out var raw)) { vk = raw; continue; }
            // A part matches by button name or by the spoken words. Both are compared in lower
            // case.
            var hit = Names.FirstOrDefault(kv => kv.Value.Button.ToLowerInvariant() == p
                || kv.Value.Words.Replace(" ", "").ToLowerInvariant() == p);
            // A default entry has a null name, which means no key matched.
            if (hit.Value.Button == null) return null;
            vk = hit.Key;
        }
        // Modifiers alone, such as "Ctrl+Alt", give null.
        return vk is { } v ? new ShortcutSpec(mods, v) : null;
    }
}

// The actions a shortcut can be bound to, by id.
public static class ShortcutActions
{
    public const string Dictate = "dictate";
    public const string English = "english";
    public const string Wordbook = "wordbook";
    public const string Again = "again";

    /// <summary>
    /// The spec records compare by value, so == here means the same modifiers and key.
    /// </summary>
    public static readonly string[] All = [Dictate, English, Wordbook, Again];

    // What each action ships with.
    public static ShortcutSpec Default(string action) => action switch
    {
        English => ShortcutSpec.Parse("Win+Shift+Y")!,
        Wordbook => ShortcutSpec.Parse("Win+Alt+Y")!,
        Again => ShortcutSpec.Parse("Win+Ctrl+Y")!,
        _ => ShortcutSpec.Parse("Win+Y")!,
    };

    // The keys offered to pick from for each action, in the order he is meant to meet them.
    public static string[] Picks(string action) => action switch
    {
        English => ["Win+Shift+Y", "Ctrl+Shift+Y", "F10", "RightAlt"],
        Wordbook => ["Win+Alt+Y", "Ctrl+Alt+Y", "F8"],
        Again => ["Win+Ctrl+Y", "Ctrl+Alt+R", "Ctrl+Shift+F8"],
        _ => ["Win+Y", "Ctrl+Y", "Ctrl+Shift+Space", "F9", "RightCtrl", "CapsLock", "MouseBack"],
    };

    // What the suggestion runs down, in order, looking for a key that is free on this computer.
    static string[] Fallbacks(string action) => action switch
    {
        English => ["Win+Shift+Y", "Ctrl+Shift+Y", "F10", "Ctrl+Alt+E", "F11", "Ctrl+Shift+F10"],
        Wordbook => ["Win+Alt+Y", "Ctrl+Alt+Y", "F8", "Ctrl+Alt+W", "F7"],
        Again => ["Win+Ctrl+Y", "Ctrl+Alt+R", "Ctrl+Shift+F8", "Ctrl+Alt+F8", "Ctrl+Shift+F7"],
        _ => ["Win+Y", "Ctrl+Shift+Space", "F9", "Ctrl+Shift+Y", "Ctrl+Alt+Space", "F8", "F7", "Ctrl+Alt+Y"],
    };

    // The first fallback, other than the one the action already has, that the rules allow
    // without asking and the caller's probe says is free — the probe decides, because a key
    // another program holds must read as taken while it does.
    public static ShortcutSpec? SuggestFree(string action,
        System.Collections.Generic.IReadOnlyDictionary<string, ShortcutSpec> mine,
        System.Func<ShortcutSpec, bool> freeOnThisPc)
    {
        foreach (var name in Fallbacks(action))
        {
            var spec = ShortcutSpec.Parse(name)!;
            // The key the action already holds is skipped, since suggesting it again offers
            // nothing new.
            if (mine.TryGetValue(action, out var cur) && cur == spec) continue;
            var v = ShortcutRules.Check(spec, action, mine);
            // A key that needs asking is passed over. The probe is called last, and only for keys
            // the rules already allow.
            if (!v.Blocked && v.Ask == null && freeOnThisPc(spec)) return spec;
        }
        // Null when every fallback is taken, blocked or would need asking.
        return null;
    }
}

public sealed record ShortcutVerdict(string? Code, string? Ask = null, string? Other = null)
{
    /// <summary>
    /// Any code at all means blocked. Ask and Other on their own do not block.
    /// </summary>
    public bool Blocked => Code != null;
    public static readonly ShortcutVerdict Fine = new((string?)null);
}
