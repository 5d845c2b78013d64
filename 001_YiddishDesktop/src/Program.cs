using System.Diagnostics;
using System.Linq;
using Velopack;
using YiddishDesktop.Core;

namespace YiddishDesktop;

internal static class Program
{
    /// <summary>Held while this copy runs; a second start finds it taken and leaves.</summary>
    private static Mutex? _oneCopy;

    [STAThread]
    private static void Main(string[] args)
    {
        // Velopack first: UpdateManager needs it, and an uninstall tidies up before it goes.
        VelopackApp.Build().OnBeforeUninstallFastCallback(_ => Installer.BeforeUninstall()).Run();
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        // A crash leaves a flag, so the next start can count it against a fresh update.
        Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
        {
            Log.Write("crash: " + e.ExceptionObject);
            try { File.WriteAllText(Log.CrashFlag, DateTime.UtcNow.ToString("o")); } catch (Exception) { }
        };
        if (Start(args) is { } app) Application.Run(app);
    }

    /// <summary>Everything Main does before the message loop; null when this run ends here
    /// (an uninstall, another copy, or an undo that restarts the program).</summary>
    internal static App? Start(string[] args)
    {
        if (Installer.Handle(args, ReleaseOneCopyLock)) return null;
        var oneCopy = new Mutex(true, "YiddishDesktop-one-copy", out bool mine);
        if (!mine) { oneCopy.Dispose(); return null; }
        _oneCopy = oneCopy;
        bool crashed = File.Exists(Log.CrashFlag);
        if (crashed) File.Delete(Log.CrashFlag);
        Listeners.RemoveWholeModel();
        // Earlier copies under the other names give way to this one.
        foreach (var p in Process.GetProcesses())
            try { if (p.Id != Environment.ProcessId && OtherCopy.ShouldClose(p.ProcessName + ".exe")) p.Kill(); }
            catch (Exception) { }
        // After an update the window comes back as it was: open, unless it was hidden.
        var app = new App(args, args.Contains("--after-update") && !QuietStart.ByWindows(args));
        if (Updater.Current?.StartCheck(crashed) == true) { app.Quit(); return null; }
        // A crash last time goes to the maker as the program's own problems do, by AutoReport's rules.
        if (crashed) Log.Problem("crash");
        if (BuildInfo.TestCrash) throw new InvalidOperationException("test crash at start");
        return app;
    }

    /// <summary>The installer starts the new copy while this one still ends; it must not find the lock.</summary>
    internal static void ReleaseOneCopyLock()
    {
        try { _oneCopy?.ReleaseMutex(); } catch (Exception) { }
        _oneCopy?.Dispose();
        _oneCopy = null;
    }
}
