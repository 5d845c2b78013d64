using System.Diagnostics;
using Microsoft.Win32;
using Velopack;
using Velopack.Locators;
using YiddishDesktop.Core;

namespace YiddishDesktop;

/// <summary>
/// The installed shape is owned by Velopack, so installing, updating and uninstalling are all its
/// business. What Velopack doesn't do is move someone over from the earlier installed copy, or
/// decide whether anything should appear on the desktop.
/// </summary>
internal static class Installer
{
    public const string Name = "Yiddish Desktop";
    // Where the earlier copy was put, and how its entry in Settings was made.
    private const string OldUninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\YiddishDesktop";
    private static string OldDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "Programs", Name);
    public static string OldExe => Path.Combine(OldDir, "Yiddish Desktop.exe");
    private static string StartMenuLink => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "Yiddish Desktop.lnk");
    private static string DesktopLink => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Yiddish Desktop.lnk");
    // Remembers that this has been put on the desktop once already, so taking it off is never undone.
    private static string DesktopMarker => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "YiddishDesktop", "desktop-icon-made");
    /// <summary>
    /// This is empty when the path is unknown. Both link routines then return without touching
    /// anything.
    /// </summary>
    private static string Me => Environment.ProcessPath ?? "";

    /// <summary>Installed properly, rather than run as a portable copy.</summary>
    public static bool ByInstaller
    {
        get
        {
            // Any exception from the locator counts as not installed, so the app runs in place.
            try { return VelopackLocator.IsCurrentSet && VelopackLocator.Current.CurrentlyInstalledVersion != null
                    && !VelopackLocator.Current.IsPortable; }
            catch (Exception) { return false; }
        }
    }

    /// <summary>
    /// "--uninstall" is the one that can't come back: the moment it finishes, installed-or-not
    /// is the wrong question to ask.
    /// </summary>
    public static bool Handle(string[] args, Action releaseOneCopyLock)
    {
        // This is checked before ByInstaller because after uninstall that answer is unreliable.
        // Returning true tells the caller this run was only for uninstall.
        if (args.Contains("--uninstall"))
        {
            RemoveOldEntries();
            RemoveOldCopy();
            return true;
        }
        // Portable copies skip both the migration and the desktop icon.
        if (!ByInstaller) { Log.Write("running in place (not installed by the installer)"); return false; }
        try { MoveFromOld(); DesktopIcon(); }
        catch (Exception e) { Log.Write("install: " + e.GetType().Name); }
        return false;
    }

    /// <summary>True once the earlier installed copy has been found.</summary>
    public static bool OldFound { get; private set; }

    /// <summary>
    /// The old copy's folder is left where it is here; only its entry goes and its links are repointed.
    /// </summary>
    private static void MoveFromOld()
    {
        // Either the old Settings entry or the old program file counts as the earlier copy being
        // present.
        using (var k = Registry.CurrentUser.OpenSubKey(OldUninstallKey))
            OldFound = k != null || File.Exists(OldExe);
        if (!OldFound) return;
        // The old entry is removed before the links are repointed, so a link failure never leaves
        // two entries behind.
        RemoveOldEntries();
        Repoint(StartMenuLink);
        Repoint(DesktopLink);
        Log.Write("moved from the earlier installed copy (its program file stays until this one has dictated once)");
    }

    /// <summary>Two entries for one program is twice the confusion for whoever goes looking.</summary>
    private static void RemoveOldEntries()
    {
        try { Registry.CurrentUser.DeleteSubKeyTree(OldUninstallKey, throwOnMissingSubKey: false); }
        catch (Exception e) { Log.Write("old entry: " + e.GetType().Name); }
    }

    /// <summary>Only where the link is still this program's own. Somebody else's is left alone.</summary>
    private static void Repoint(string lnk)
    {
        try
        {
            if (!File.Exists(lnk) || Me.Length == 0) return;
            var t = Type.GetTypeFromProgID("WScript.Shell");
            if (t == null) return;
            dynamic shell = Activator.CreateInstance(t)!;
            dynamic link = shell.CreateShortcut(lnk);
            // Only links that still target the old program file are changed. The comparison
            // ignores case, so a differently cased path still matches.
            if (!string.Equals((string)link.TargetPath, OldExe, StringComparison.OrdinalIgnoreCase)) return;
            link.TargetPath = Me;
            link.WorkingDirectory = Path.GetDirectoryName(Me)!;
            // ",0" selects the first icon in the program file.
            link.IconLocation = Me + ",0";
            link.Save();
        }
        catch (Exception e) { Log.Write("link: " + e.GetType().Name); }
    }

    /// <summary>
    /// The folder of the earlier installed copy. Kept only if something in it is still in the way.
    /// </summary>
    public static void RemoveOldCopy()
    {
        try { if (Directory.Exists(OldDir)) { Directory.Delete(OldDir, true); Log.Write("the earlier installed copy is removed"); } }
        catch (Exception e) { Log.Write("old copy: " + e.GetType().Name); }
    }

    // LNK via WScript.Shell: one shell-automation creation, once, for a file Windows then reads
    // normally. Not something the running app touches again.
    private static void DesktopIcon()
    {
        try
        {
            // The marker is checked first, so a desktop icon the user deleted is never recreated.
            // An existing link also stops here, so it is never overwritten.
            if (File.Exists(DesktopMarker) || File.Exists(DesktopLink) || Me.Length == 0) return;
            var t = Type.GetTypeFromProgID("WScript.Shell");
            if (t == null) return;
            dynamic shell = Activator.CreateInstance(t)!;
            dynamic link = shell.CreateShortcut(DesktopLink);
            link.TargetPath = Me;
            link.WorkingDirectory = Path.GetDirectoryName(Me)!;
            link.Description = "Talk Yiddish, it types";
            link.IconLocation = Me + ",0";
            link.Save();
            // The marker is written only after the link has saved. If the save fails, the next run
            // tries again.
            Directory.CreateDirectory(Path.GetDirectoryName(DesktopMarker)!);
            // Only the marker's existence is checked. The timestamp inside it is never read.
            File.WriteAllText(DesktopMarker, DateTime.UtcNow.ToString("o"));
        }
        catch (Exception e) { Log.Write("desktop icon: " + e.GetType().Name); }
    }

    /// <summary>Just before uninstall: the autostart entry, the desktop icon and any other running copy go.</summary>
    public static void BeforeUninstall()
    {
        try
        {
            using (var k = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true))
                k?.DeleteValue("YiddishDesktop", throwOnMissingValue: false);
        }
        catch (Exception) { }
        try { File.Delete(DesktopLink); }
        catch (Exception) { }
        // The current process is skipped so that uninstall does not end itself; the program and a
        // test build both go.
        foreach (var p in Process.GetProcesses())
        {
            if (p.Id == Environment.ProcessId) continue;
            if (!p.ProcessName.Equals("YiddishDesktop", StringComparison.OrdinalIgnoreCase)
                && !p.ProcessName.Equals("YiddishDesktop-Test", StringComparison.OrdinalIgnoreCase)) continue;
            // Each kill waits up to 3 seconds. Failures are ignored so one stubborn process cannot
            // stop the uninstall.
            try { p.Kill(); p.WaitForExit(3000); } catch (Exception) { }
        }
    }
}
