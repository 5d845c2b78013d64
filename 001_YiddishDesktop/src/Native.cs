using System.Runtime.InteropServices;

namespace YiddishDesktop;

/// <summary>Win32 keyboard input: what Typer sends and the keys it waits on.</summary>
static class Native
{
    public const int VK_BACK = 0x08, VK_RETURN = 0x0D, VK_SHIFT = 0x10, VK_CONTROL = 0x11, VK_MENU = 0x12,
        VK_LWIN = 0x5B, VK_RWIN = 0x5C, VK_C = 0x43, VK_V = 0x56, VK_Y = 0x59;

    /// <summary>
    /// One keyboard INPUT. The two spare words make it as long as the union's mouse member on
    /// both 32 and 64 bits; SendInput refuses a cbSize that is not the whole INPUT.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct INPUT
    {
        public uint type;
        public KEYBDINPUT ki;
        uint _spare1, _spare2;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct KEYBDINPUT
    {
        public ushort wVk, wScan;
        public uint dwFlags, time;
        public IntPtr dwExtraInfo;
    }

    public static INPUT Key(int vk, int scan, uint flags) =>
        new INPUT { type = 1, ki = new KEYBDINPUT { wVk = (ushort)vk, wScan = (ushort)scan, dwFlags = flags } };

    public static bool IsDown(int vk) => (GetAsyncKeyState(vk) & 0x8000) != 0;

    /// <summary>
    /// Windows keeps injected keys out of a window that runs as administrator when this program
    /// does not, and says nothing. Such a process lets itself be opened from here, but its token
    /// does not.
    /// </summary>
    public static bool ForegroundBlocksTyping()
    {
        GetWindowThreadProcessId(GetForegroundWindow(), out uint pid);
        var p = OpenProcess(0x1000 /* PROCESS_QUERY_LIMITED_INFORMATION */, false, pid);
        if (p == IntPtr.Zero) return false;
        bool blocked = !OpenProcessToken(p, 0x0008 /* TOKEN_QUERY */, out var token);
        if (!blocked) CloseHandle(token);
        CloseHandle(p);
        return blocked;
    }

    [DllImport("user32.dll", SetLastError = true)]
    public static extern uint SendInput(uint n, INPUT[] inputs, int size);
    [DllImport("user32.dll")] static extern short GetAsyncKeyState(int vk);
    [DllImport("user32.dll")] internal static extern IntPtr GetForegroundWindow();
    [DllImport("user32.dll")] internal static extern uint GetWindowThreadProcessId(IntPtr hwnd, out uint pid);
    [DllImport("kernel32.dll")] static extern IntPtr OpenProcess(uint access, bool inherit, uint pid);
    [DllImport("kernel32.dll")] static extern bool CloseHandle(IntPtr h);
    [DllImport("advapi32.dll")] static extern bool OpenProcessToken(IntPtr process, uint access, out IntPtr token);
}
