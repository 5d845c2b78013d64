using System.Runtime.InteropServices;
using YiddishDesktop.Core;

namespace YiddishDesktop;

/// <summary>
/// The low-level keyboard and mouse hooks: they record a shortcut while one is asked for, and
/// otherwise hand every real key to <see cref="Key"/>. Windows calls them on the thread that
/// created this object, which must run a message loop.
/// </summary>
sealed class KeyHook : IDisposable
{
    const int WH_KEYBOARD_LL = 13, WH_MOUSE_LL = 14;
    const int WM_KEYDOWN = 0x0100, WM_SYSKEYDOWN = 0x0104, WM_XBUTTONDOWN = 0x020B, WM_XBUTTONUP = 0x020C;
    const uint LLKHF_INJECTED = 0x10, LLMHF_INJECTED = 0x01;

    /// <summary>
    /// Every key or side button (VK_XBUTTON1/2) that is not being recorded: its virtual-key code
    /// and whether it went down. True keeps the key from the other programs, as the dictation
    /// key must be.
    /// </summary>
    public event Func<int, bool, bool>? Key;

    // Held here for as long as the hooks are set, or the collector frees what Windows calls.
    readonly HookProc _onKey, _onMouse;
    readonly IntPtr _keys, _mouse;
    readonly object _gate = new();
    ShortcutRecorder? _rec;
    Action<ShortcutRecorder>? _done;
    /// <summary>Windows calls a low-level hook on the thread that set it; what a recording hands
    /// back is posted there, so the window is only touched from its own thread.</summary>
    readonly SynchronizationContext? _owner = SynchronizationContext.Current;

    public KeyHook()
    {
        _onKey = OnKey;
        _onMouse = OnMouse;
        var me = GetModuleHandle(null);
        _keys = SetWindowsHookEx(WH_KEYBOARD_LL, _onKey, me, 0);
        _mouse = SetWindowsHookEx(WH_MOUSE_LL, _onMouse, me, 0);
    }

    /// <summary>The next keys pressed go to a new recorder, and `done` gets it once it is finished.</summary>
    public void Record(Action<ShortcutRecorder> done)
    {
        lock (_gate) { _rec = new ShortcutRecorder(); _done = done; }
    }

    /// <summary>A recording still open is cancelled, and its `done` still runs, with no Result.</summary>
    public void StopRecording() => Feed(r => { r.Cancel(); return true; });

    /// <summary>True while recording: the key is the recorder's, and no other program sees it.</summary>
    bool Feed(Func<ShortcutRecorder, bool> step)
    {
        ShortcutRecorder rec;
        Action<ShortcutRecorder>? done;
        lock (_gate)
        {
            if (_rec == null) return false;
            rec = _rec;
            if (!step(rec)) return true;
            done = _done;
            _rec = null; _done = null;
        }
        // Outside the lock, so `done` may start the next recording.
        if (done != null)
        {
            if (_owner != null) _owner.Post(_ => done(rec), null);
            else done(rec);
        }
        return true;
    }

    IntPtr OnKey(int code, IntPtr msg, IntPtr l)
    {
        var k = Marshal.PtrToStructure<KBDLLHOOKSTRUCT>(l);
        bool down = (int)msg is WM_KEYDOWN or WM_SYSKEYDOWN;
        int vk = (int)k.vkCode;
        // Keys this program types itself are no one's shortcut.
        if (code >= 0 && (k.flags & LLKHF_INJECTED) == 0
            && (Feed(r => down ? r.Down(vk) : r.Up(vk)) || Key?.Invoke(vk, down) == true))
            return (IntPtr)1;
        return CallNextHookEx(IntPtr.Zero, code, msg, l);
    }

    IntPtr OnMouse(int code, IntPtr msg, IntPtr l)
    {
        var m = Marshal.PtrToStructure<MSLLHOOKSTRUCT>(l);
        bool down = (int)msg == WM_XBUTTONDOWN;
        int x = (int)(m.mouseData >> 16);
        if (code >= 0 && (m.flags & LLMHF_INJECTED) == 0 && (down || (int)msg == WM_XBUTTONUP)
            && (Feed(r => down && r.Mouse(x)) || Key?.Invoke(x == 2 ? 0x06 : 0x05, down) == true))
            return (IntPtr)1;
        return CallNextHookEx(IntPtr.Zero, code, msg, l);
    }

    public void Dispose()
    {
        UnhookWindowsHookEx(_keys);
        UnhookWindowsHookEx(_mouse);
    }

    delegate IntPtr HookProc(int code, IntPtr msg, IntPtr l);

    [StructLayout(LayoutKind.Sequential)]
    struct KBDLLHOOKSTRUCT { public uint vkCode, scanCode, flags, time; public UIntPtr dwExtraInfo; }

    [StructLayout(LayoutKind.Sequential)]
    struct MSLLHOOKSTRUCT { public int x, y; public uint mouseData, flags, time; public UIntPtr dwExtraInfo; }

    [DllImport("user32.dll", SetLastError = true)]
    static extern IntPtr SetWindowsHookEx(int id, HookProc proc, IntPtr module, uint thread);
    [DllImport("user32.dll")] static extern IntPtr CallNextHookEx(IntPtr hook, int code, IntPtr msg, IntPtr l);
    [DllImport("user32.dll")] static extern bool UnhookWindowsHookEx(IntPtr hook);
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)] static extern IntPtr GetModuleHandle(string? name);
}
