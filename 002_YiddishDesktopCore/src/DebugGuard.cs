using System.Runtime.InteropServices;

namespace YiddishDesktop.Core;

/// <summary>
/// notices when someone attaches a debugger and tells the caller
/// </summary>
/// <remarks>
/// it checks a few ways because every one of them can be patched out on its own &#8212;
/// the dotnet flag and the Win32 calls
/// </remarks>
public sealed class DebugGuard : IDisposable
{
    // kernel32 directly, not Debugger.IsAttached alone: .NET only wires that flag on the
    // managed debugging path, and a plain Win32 debugger never touches it
    [DllImport("kernel32.dll")]
    private static extern bool IsDebuggerPresent();

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool CheckRemoteDebuggerPresent(nint process, out bool present);

    private Timer? _timer;

    /// <summary>
    /// overridable so a test doesn't need a debugger attached to one
    /// </summary>
    public Func<bool> Probe { get; init; } = Windows;

    /// <summary>
    /// how often to check
    /// </summary>
    public TimeSpan Every { get; init; } = TimeSpan.FromSeconds(3);

    public bool Attached()
    {
        // A probe that throws counts as not attached.
        try { return Probe(); }
        catch (Exception) { return false; }
    }

    /// <summary>
    /// the callback runs once, on the timer thread &#8212; the caller has to marshal itself
    /// back to the UI thread before it touches anything
    /// </summary>
    public void Watch(Action onAttached)
    {
        // Calling Watch again replaces the earlier timer, so only the newest callback stays armed.
        _timer?.Dispose();
        // fired is per Watch call; the Exchange lets only the first positive tick call onAttached,
        // even if ticks overlap.
        int fired = 0;
        _timer = new Timer(_ =>
        {
            if (Attached() && Interlocked.Exchange(ref fired, 1) == 0) onAttached();
        }, null, Every, Every);
    }

    public void Dispose()
    {
        _timer?.Dispose();
        _timer = null;
    }

    private static bool Windows()
    {
        // The managed check comes first because it works off Windows too; the kernel32 calls are
        // reached only on Windows.
        if (System.Diagnostics.Debugger.IsAttached) return true;
        if (!OperatingSystem.IsWindows()) return false;
        if (IsDebuggerPresent()) return true;
        bool remote;
        // The call's result and the out flag must both be true; a failed call counts as no
        // debugger.
        return CheckRemoteDebuggerPresent(System.Diagnostics.Process.GetCurrentProcess().Handle,
            out remote) && remote;
    }
}
