using System.Windows.Forms;

namespace YiddishDesktop;

/// <summary>A window that listens for global hotkeys (the registration has to
/// be on the same thread, in the same process, that reads the messages).</summary>
internal sealed class HotkeyWindow : NativeWindow
{
    public event Action<int>? Hotkey;
    public event Action? DevicesChanged;

    /// <summary>
    /// The handle must exist before hotkeys can be registered against it; it belongs to the
    /// creating thread.
    /// </summary>
    public HotkeyWindow() => CreateHandle(new CreateParams { Caption = "" });

    protected override void WndProc(ref Message m)
    {
        const int WM_HOTKEY = 0x0312;
        const int WM_DEVICECHANGE = 0x0219;
        // The WParam carries the id the hotkey was registered with.
        if (m.Msg == WM_HOTKEY) Hotkey?.Invoke((int)m.WParam);
        if (m.Msg == WM_DEVICECHANGE) DevicesChanged?.Invoke();
        // Every message still goes to the default handling, including these two.
        base.WndProc(ref m);
    }
}
