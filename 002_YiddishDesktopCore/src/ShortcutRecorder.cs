namespace YiddishDesktop.Core;

/// <summary>
/// The shortcut recorder's chord machine: keys and mouse side buttons in, the
/// chord out. Result is set when the main key goes down; a lone Escape cancels.
/// Modifiers held on the way are accumulated. A right-hand Ctrl or Alt pressed
/// and released on its own is recorded as a shortcut by itself.
/// </summary>
public sealed class ShortcutRecorder
{
    /// <summary>
    /// Virtual-key code of Escape.
    /// </summary>
    public const int Esc = 0x1B;

    /// <summary>The lone modifier that may stand as the chord key when released; 0 once another key joins.</summary>
    private int _solo;
    /// <summary>
    /// Null until decided; once set, every further Down, Up or Mouse call just returns true.
    /// </summary>
    public ShortcutSpec? Result { get; private set; }
    public bool Cancelled { get; private set; }
    public bool Finished => Result != null || Cancelled;
    /// <summary>Modifiers held now, for the recorder's own display.</summary>
    public Mods Held { get; private set; }

    /// <summary>
    /// Left, right and generic virtual-key codes of each modifier map to one flag, so either hand
    /// counts the same.
    /// </summary>
    private static Mods ModOf(int vk) => vk switch
    {
        0x10 or 0xA0 or 0xA1 => Mods.Shift,
        0x11 or 0xA2 or 0xA3 => Mods.Ctrl,
        0x12 or 0xA4 or 0xA5 => Mods.Alt,
        0x5B or 0x5C => Mods.Win,
        _ => Mods.None,
    };

    /// <summary>A key going down; true once the chord is decided.</summary>
    public bool Down(int vk)
    {
        if (Finished) return true;
        var m = ModOf(vk);
        if (m != Mods.None)
        {
            // A modifier already held is auto-repeat and changes nothing.
            if ((Held & m) != 0) return false;  // key repeat
            // Only a right Ctrl or Alt pressed first, with nothing else held, may become a
            // lone-key chord.
            if (Held == Mods.None) _solo = vk is 0xA3 or 0xA5 ? vk : 0;   // right Ctrl or right Alt only
            else _solo = 0;
            Held |= m;
            return false;
        }
        // Any real key ends the chance of a lone modifier chord.
        _solo = 0;
        // Escape with a modifier held is recorded as a chord rather than cancelling.
        if (vk == Esc && Held == Mods.None) { Cancelled = true; return true; }
        Result = new ShortcutSpec(Held, vk);
        return true;
    }

    /// <summary>A key going up; a lone modifier released stands in as the chord key.</summary>
    public bool Up(int vk)
    {
        if (Finished) return true;
        var m = ModOf(vk);
        if (m == Mods.None) return false;
        // Only when the solo key is released while its modifier alone is held; then the chord has
        // no modifiers.
        if (_solo != 0 && vk == _solo && Held == m) { Result = new ShortcutSpec(Mods.None, _solo);  return true; }
        Held &= ~m;
        // With every key up, the next modifier pressed starts a fresh solo chance.
        if (Held == Mods.None) _solo = 0;
        return false;
    }

    /// <summary>A mouse side button going down, with the modifiers held: 2 is recorded as XButton2, anything else as XButton1.</summary>
    public bool Mouse(int xbutton)
    {
        if (Finished) return true;
        // 0x05 and 0x06 are the virtual-key codes of XButton1 and XButton2.
        Result = new ShortcutSpec(Held, xbutton == 2 ? 0x06 : 0x05);
        return true;
    }

    public void Cancel() { if (!Finished) Cancelled = true; }
}
