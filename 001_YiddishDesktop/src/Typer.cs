using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace YiddishDesktop;

static class Typer
{
    public enum Result { Typed, Pasted, OnClipboard }

    const uint KeyUp = 2, UnicodeKey = 4;

    /// Types the text into the focused window after erasing `erase`
    /// characters; pastes it, or leaves it on the clipboard, when typing
    /// is refused.
    public static Result Type(string text, int erase = 0)
    {
        // Some foreground windows drop injected text; there the clipboard
        // is what is left.
        if (Native.ForegroundBlocksTyping())
        {
            SetClipboard(text);
            return Result.OnClipboard;
        }
        // Each character becomes a key-down and key-up pair, and so does each backspace, so the
        // list is sized exactly. Empty text with no erase sends nothing, and SendInput then
        // returns zero, which equals the length.
        var inputs = new List<Native.INPUT>(text.Length * 2 + erase * 2);
        for (int i = 0; i < erase; i++)
        {
            // Backspaces go first so the erased characters are gone before the new text lands at
            // the caret.
            inputs.Add(Native.Key(Native.VK_BACK, 0, 0));
            inputs.Add(Native.Key(Native.VK_BACK, 0, KeyUp));
        }
        // CRLF is folded first so a Windows line break gives one Enter, not an Enter plus a stray
        // character for the \r.
        var t = text.Replace("\r\n", "\n");
        for (int i = 0; i < t.Length; i++)
        {
            if (t[i] == '\n')
            {
                inputs.Add(Native.Key(Native.VK_RETURN, 0, 0));
                inputs.Add(Native.Key(Native.VK_RETURN, 0, KeyUp));
            }
            else
            {
                // The key code is zero with the Unicode flag, so the character travels as the scan
                // value and does not depend on the keyboard layout. A character outside the BMP is
                // sent as its two UTF-16 halves in turn.
                inputs.Add(Native.Key(0, t[i], UnicodeKey));
                inputs.Add(Native.Key(0, t[i], UnicodeKey | KeyUp));
            }
        }
        var arr = inputs.ToArray();
        // A partial count also counts as refusal and falls through to the paste, with the original
        // text rather than the CRLF-folded copy.
        var n = Native.SendInput((uint)arr.Length, arr, Marshal.SizeOf<Native.INPUT>());
        if (n == arr.Length) return Result.Typed;

        // SendInput is all-or-nothing - if a modifier is stuck, every key is
        // refused and the transcription would otherwise be lost.
        Log.Write($"SendInput took {n} of {arr.Length}; pasting instead");
        return Paste(text) ? Result.Pasted : Result.OnClipboard;
    }

    /// <summary>
    /// Copies the selection out of the focused window and returns it.
    /// The clipboard is saved and restored around the copy.
    /// Waits for held keys to be released first, then checks the clipboard
    /// a few times until text arrives.
    /// </summary>
    public static async Task<string?> CopySelection()
    {
        // Waits up to 40 × 25 ms, about one second. A Win, Shift or Alt still down would turn the
        // injected Ctrl+C into another shortcut. After the second it goes ahead anyway.
        for (int i = 0; i < 40 && KeysHeld(); i++) await Task.Delay(25);

        IDataObject? old = null;
        try
        {
            old = Copy(Clipboard.GetDataObject());
            // The clipboard is cleared so that a text from before the copy cannot be mistaken for
            // the selection.
            Clipboard.Clear();
        }
        catch (Exception) { }

        var inputs = new[]
        {
            Native.Key(Native.VK_CONTROL, 0, 0),
            Native.Key(Native.VK_C, 0, 0),
            Native.Key(Native.VK_C, 0, KeyUp),
            Native.Key(Native.VK_CONTROL, 0, KeyUp),
        };
        Native.SendInput((uint)inputs.Length, inputs, Marshal.SizeOf<Native.INPUT>());

        string? got = null;
        // Polls up to 12 × 50 ms, about 600 ms. A window with nothing selected leaves the
        // clipboard empty, and the result is null.
        for (int i = 0; i < 12 && got == null; i++)
        {
            await Task.Delay(50);
            try { if (Clipboard.ContainsText()) got = Clipboard.GetText(); }
            catch (Exception) { }
        }

        // The restore only happens when the save succeeded. If the read failed, the copied
        // selection stays on the clipboard.
        try { if (old != null) Clipboard.SetDataObject(old, true); }
        catch (Exception e) { Log.Write("clipboard restore: " + e.GetType().Name); }

        return got?.Trim();
    }

    /// <summary>
    /// Zero turns the trigger-key check off, leaving only the modifiers.
    /// </summary>
    public static int HeldKey = Native.VK_Y;

    /// <summary>
    /// Whether any modifier, or the trigger key, is still down.
    /// </summary>
    public static bool KeysHeld() =>
        Native.IsDown(Native.VK_LWIN) || Native.IsDown(Native.VK_RWIN) ||
        Native.IsDown(Native.VK_CONTROL) || Native.IsDown(Native.VK_SHIFT) ||
        Native.IsDown(Native.VK_MENU) || (HeldKey != 0 && Native.IsDown(HeldKey));

    /// Saving and putting back what was there, because pasting a random
    /// clipboard once is an accident and doing it on every dictation is a bug.
    /// There is a visible gap while the paste happens, so the restore waits it out.
    static bool Paste(string text)
    {
        IDataObject? saved = null;
        try { saved = Copy(Clipboard.GetDataObject()); }
        catch (Exception e) { Log.Write("clipboard read: " + e.Message); }
        // If the text cannot be placed, nothing is pasted and the saved clipboard is not restored.
        if (!SetClipboard(text)) return false;

        var inputs = new[]
        {
            Native.Key(Native.VK_CONTROL, 0, 0),
            Native.Key(Native.VK_V, 0, 0),
            Native.Key(Native.VK_V, 0, KeyUp),
            Native.Key(Native.VK_CONTROL, 0, KeyUp),
        };
        bool sent = Native.SendInput((uint)inputs.Length, inputs, Marshal.SizeOf<Native.INPUT>()) == inputs.Length;
        if (sent)
        {
            // The restore has to come after the target window reads the clipboard on Ctrl+V.
            // Restoring at once would paste the old contents. The timer is a WinForms timer, so
            // the tick runs on the UI thread, where Clipboard needs STA.
            var timer = new System.Windows.Forms.Timer { Interval = 400 };
            timer.Tick += (_, _) =>
            {
                // The timer is disposed on its first tick, so it fires only once.
                timer.Dispose();
                try
                {
                    // A null save means the clipboard was empty or unreadable, and clearing it
                    // keeps the dictated text from lingering.
                    if (saved != null) Clipboard.SetDataObject(saved, true);
                    else Clipboard.Clear();
                }
                catch (Exception e) { Log.Write("clipboard restore: " + e.Message); }
            };
            timer.Start();
        }
        return sent;
    }

    public static bool SetClipboard(string text)
    {
        for (int i = 0; i < 5; i++)
        {
            // ExternalException is what Clipboard throws while another process holds it open. Five
            // tries 60 ms apart block the caller for up to about 300 ms.
            try { Clipboard.SetText(text, TextDataFormat.UnicodeText); return true; }
            catch (ExternalException) { Thread.Sleep(60); }
        }
        return false;
    }

    /// <summary>
    /// `Clipboard.GetDataObject()` comes back tied to the clipboard and is
    /// cleared on the next write, so saving it needs its own copy. Formats
    /// that cannot be read are left out rather than aborting the whole save.
    /// </summary>
    static IDataObject? Copy(IDataObject? src)
    {
        if (src == null) return null;
        var d = new DataObject();
        foreach (var f in src.GetFormats(false))
            try { if (src.GetData(f, false) is { } v) d.SetData(f, false, v); }
            catch (Exception) { }
        return d;
    }
}
