using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using Velopack;
using Velopack.Locators;
using Velopack.Sources;
using C = YiddishDesktop.Core;

namespace YiddishDesktop;

sealed class Updater
{
    readonly IUpdateHost _host;
    readonly Settings _s;
    public string Tag { get; }
    readonly C.UpdateState _st;
    readonly C.FeedSource _src;
    readonly UpdateManager? _um;                 // null when not installed by Velopack
    /// <summary>
    /// Without a plan, a server minimum alone still raises the level to Required.
    /// </summary>
    public C.UpdateLevel Level => _src.Plan?.Level ?? (_serverRequired ? C.UpdateLevel.Required : C.UpdateLevel.None);
    /// <summary>
    /// The version is null until a download has completed and been checked.
    /// </summary>
    public string? ReadyVersion => _downloaded ? _src.Plan?.Target?.Version.ToString(3) : null;
    public bool Installed => _um?.IsInstalled == true;
    public bool StopsDictation => Level == C.UpdateLevel.Blocked;

    UpdateInfo? _info;
    readonly Version _me = typeof(Updater).Assembly.GetName().Version!;
    /// <summary>
    /// Once a download is ready, this retries every 30 s until the moment allows a restart.
    /// </summary>
    readonly System.Windows.Forms.Timer _applyTimer = new() { Interval = 30_000 };
    bool _downloaded, _asked, _checking, _serverRequired, _again;
    int _failed;
    public static string StatePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "YiddishDesktop", "update-state.json");
    static string UndoDir => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "YiddishDesktop", "undo");

    /// <summary>
    /// Loads the saved update state and sets up the feed and, when the app
    /// was installed by the installer, the update manager.
    /// </summary>
    public Updater(IUpdateHost host, Settings s, string deviceId)
    {
        _host = host; _s = s;
        Tag = C.UpdatePolicy.DeviceTag(deviceId);
        _st = C.UpdateState.Load(StatePath);
        _src = new C.FeedSource(() => _st.Base ?? BuildInfo.FeedBase,
            C.FeedKeys.For(BuildInfo.FeedKeySet), BuildInfo.FeedMinSeq,
            () => _st, () => Save(), _me, Tag)
        { Log = Log.Write, ServerSaysRequired = () => _serverRequired };

        // The constructor throws when the app was not set up by the installer. _um then stays null
        // and updates can only be reported.
        try { _um = new UpdateManager(_src, new() { MaximumDeltasBeforeFallback = 10 }); }
        catch (Exception e) { Log.Write("updates: not installed by the installer (" + e.GetType().Name + ")"); }

        _applyTimer.Tick += (_, _) => TryApply(false);
    }

    void Save() => _st.Save(StatePath);

    /// Call once, when the app is starting and before anything is running.
    public bool StartCheck(bool crashed)
    {
        // The state is saved even when nothing is undone, because OnStart records this start for
        // the next crash count.
        bool undone = C.UndoRule.OnStart(_st, _me.ToString(3), crashed, DateTime.UtcNow);
        Save();
        // Going back needs a decision to undo, an installed copy and the kept package still on
        // disk. Otherwise the app starts normally.
        if (!undone || _um == null || _st.UndoPackage is not { } udir || !File.Exists(udir)) return false;
        try
        {
            var locator = VelopackLocator.Current;
            // The package of the failing version must go: Velopack applies the
            // newest package it finds, and would walk right back to the broken
            // version on the next start.
            foreach (var f in Directory.GetFiles(locator.PackagesDir, "*.nupkg"))
                if (Path.GetFileName(f).Contains("-" + _me.ToString(3) + "-"))
                    try { File.Delete(f); } catch (Exception) { }
            var undi = Path.Combine(locator.PackagesDir, Path.GetFileName(udir));
            // The copy goes into the packages folder, where Apply looks for it.
            File.Copy(udir, undi, true);
            var pkg = VelopackAsset.FromNupkgNoChecksum(undi);
            Log.Write("auto-undo: " + _me.ToString(3) + " did not start well twice, back to " + _st.UndoVersion);
            _host.Report($"auto-undo {_me.ToString(3)} -> {_st.UndoVersion} after {_st.Strikes} bad starts");
            _st.UpdatedTo = _st.UndoVersion; _st.Healthy = true; _st.Strikes = 0; _st.Running = false;
            // BadVersion makes CheckAsync skip this version unless it is Blocked.
            _st.Refused = "undone " + _me.ToString(3); _st.BadVersion = _me.ToString(3);
            Save();
            // The mutex has to be gone before the installer starts this
            // one again, or the new copy sees its own predecessor and
            // does nothing.
            _host.ReleaseForRestart();
            // Returns true so the caller can stop starting up while the installer swaps versions.
            UpdateExe.Apply(locator, pkg, true, (uint)Environment.ProcessId, true, new[] { "--after-update" });
            return true;
        }
        catch (Exception e) { Log.Write("auto-undo: " + e.GetType().Name + " " + e.Message); return false; }
    }

    /// <summary>
    /// The version in hand works, so the kept copy of the previous version
    /// is no longer needed and goes.
    /// </summary>
    public void Healthy(bool dictated)
    {
        // The flag is read before UndoRule.Healthy sets it, so the undo package is deleted only on
        // the first healthy report.
        bool first = _st.Healthy;
        C.UndoRule.Healthy(_st);
        if (dictated && !_st.DictatedHere) _st.DictatedHere = true;
        if (!first && _st.UndoPackage is { } f)
        {
            try { File.Delete(f); } catch (Exception) { }
            _st.UndoPackage = null;
            Log.Write("update " + _me.ToString(3) + " works here");
        }
        Save();
        if (C.MoveRule.RemoveOld(_st, DateTime.UtcNow))
        { Installer.RemoveOldCopy(); _st.OldRemoved = true; Save(); }
    }

    public void CleanExit() { C.UndoRule.CleanExit(_st); Save(); }

    /// <summary>Records when the old copy was first seen moved, once.</summary>
    public void OldCopyMoved() { if (_st.OldMovedUtc == null) { _st.OldMovedUtc = DateTime.UtcNow; Save(); } }
    /// Removes the old copy once the move rule allows it.
    public void SevenDaysCheck()
    {
        if (C.MoveRule.RemoveOld(_st, DateTime.UtcNow))
        { Installer.RemoveOldCopy(); _st.OldRemoved = true; Save(); }
    }

    /// <summary>Called with what the server says about the app; starts a check
    /// when the feed moved on or this version is below the server's minimum.</summary>
    public void Heard(C.ServerAppNews n)
    {
        // Max keeps the highest sequence seen, so an older reply cannot lower it. A zero or
        // negative value is ignored.
        if (n.FeedSeq > 0) { _st.ServerSeq = Math.Max(_st.ServerSeq, n.FeedSeq); Save(); }
        // The current copy cannot meet the server's own minimum. A server we
        // cannot read, or one that sends nothing, says nothing about it.
        bool below = n.MinVersion is { } m && new Version(_me.Major, _me.Minor, Math.Max(0, _me.Build)) < m;
        if (below) _serverRequired = true;
        if (below || n.FeedSeq > _st.Seq) CheckAsync(false);
    }

    /// <summary>The server refused this start - this version is below its minimum.</summary>
    public void ServerRefused()
    {
        _serverRequired = true;
        CheckAsync(true);
    }

    public async Task CheckAsync(bool asked)
    {
        // A check already running absorbs this call. The retry is queued only when a user asked,
        // and it runs once in the finally block.
        if (_checking) { _again |= asked; return; }
        _checking = true; _asked |= asked;
        try
        {
            UpdateInfo? info = null;
            // Installed copies fetch the feed through the update manager, which uses _src.
            // Otherwise the feed is fetched directly, only to read the plan.
            if (_um is { IsInstalled: true }) info = await _um.CheckForUpdatesAsync();
            else await _src.FetchAsync();
            var plan = _src.Plan;
            _host.Changed();
            if (_src.Feed == null || plan == null)
            {
                if (_serverRequired && asked) _host.Needed(true);   // and we could not say so
                return;
            }
            if (_st.ServerSeq > _src.Feed.Seq)
                Log.Write($"update feed seq {_src.Feed.Seq} is behind our server's {_st.ServerSeq} (stale host?)");

            if (plan.Level == C.UpdateLevel.None || plan.Target == null)
            {
                if (plan.Level >= C.UpdateLevel.Required)
                {
                   Log.Write("update required, but the feed has nothing to move to: " + plan.Why);
                   _host.Needed(true);   // said out loud, or the human never learns the updates stopped
                }
                return;
            }
            // A version undone here would otherwise be downloaded again on the
            // next check, unprompted.
            if (plan.Target.Version.ToString(3) == _st.BadVersion && plan.Level != C.UpdateLevel.Blocked)
            { Log.Write("update " + _st.BadVersion + " was undone here; waiting for a newer one"); return; }
            if (plan.Level == C.UpdateLevel.Normal && !_s.AutoUpdates && !asked) return;

            if (_um is not { IsInstalled: true })
            {
                // Not installed by the installer: it can only say so.
                if (plan.Level >= C.UpdateLevel.Required) { _host.Needed(false); return; }
                _host.Ready(plan.Target.Version.ToString(3),
                    C.UpdateWords.Size(_src.Feed.Full(plan.Target.Version).Size),
                    plan.Target.Note(_host.Lang), false);
                return;
            }
            if (info == null) return;
            // Downloads again only if nothing is downloaded yet or the target changed since the
            // last download.
            if (!_downloaded || _info?.TargetFullRelease.Version.ToString() != info.TargetFullRelease.Version.ToString())
            {
                // Runs before the download, while the current version's package is still on hand.
                KeepUndoPackage();
                if (plan.Why == "server_required") _host.Moving(info.TargetFullRelease.Version.ToString());
                Log.Write($"update {info.TargetFullRelease.Version} ({plan.Level}): downloading {C.UpdateWords.Size(C.UpdateWords.DownloadBytes(_src.Feed, plan, _me))}");
                await _um.DownloadUpdatesAsync(info);
                var path = Path.Combine(VelopackLocator.Current.PackagesDir, info.TargetFullRelease.FileName);
                // The package Velopack rebuilt, possibly from deltas, is checked against the
                // signed feed before it can be applied. A mismatch counts as a failed download.
                if (!_src.VerifyRebuilt(path, plan.Target.Version)) throw new InvalidDataException("prepared package not as signed");
                _info = info; _downloaded = true; _failed = 0; _st.FailedDownloads = 0; Save();
                Log.Write($"update {info.TargetFullRelease.Version} ready");
                _host.Changed();
            }
            if (plan.Level == C.UpdateLevel.Normal && !asked)
            {
                // Once for this version, and not again for a while - a card that
                // says Ready once a day is the card people learn to dismiss,
                // and then miss the one that mattered.
                var ver = plan.Target!.Version.ToString(3);
                if (C.UpdateTiming.Show(ver, _st.CardVersion, _st.CardShownUtc?.ToLocalTime(), DateTime.Now, asked)
                    && C.ApplyRule.MayShowCard(Quiet, _host.Working))
                {
                    _st.CardVersion = ver; _st.CardShownUtc = DateTime.UtcNow; Save();
                    _host.Ready(ver, C.UpdateWords.Size(C.UpdateWords.DownloadBytes(_src.Feed, plan, _me)),
                                plan.Target.Note(_host.Lang), true);
                }
            }
            else if (asked && plan.Level == C.UpdateLevel.Normal)
                _host.Ready(plan.Target.Version.ToString(3), C.UpdateWords.Size(C.UpdateWords.DownloadBytes(_src.Feed, plan, _me)), plan.Target.Note(_host.Lang), true);
            // Waiting for a good moment to restart, even when someone asked.
            _applyTimer.Start();
            TryApply(false);
        }
        catch (Exception e)
        {
            _failed++; _st.FailedDownloads = _failed; Save();
            Log.Write(("update: " + e.GetType().Name + " " + e.Message).Trim());
            // Required needs the new one
            if (Level >= C.UpdateLevel.Required && _failed >= 3) _host.Needed(true);
        }
        finally
        {
            _checking = false;
            // The repeat check is started without await, so its exceptions are handled inside it.
            if (_again) { _again = false; CheckAsync(true); }
        }
    }

    void KeepUndoPackage()
    {
        // Done before the download, so an undo is one file copy, not a network
        // round-trip against a feed that may already have moved on.
        try
        {
            var me = _me.ToString(3);
            var prev = VelopackLocator.Current.GetLocalPackages().FirstOrDefault(p => p.Type == VelopackAssetType.Full && p.Version.ToString() == me);
            if (prev == null) return;
            var src = Path.Combine(VelopackLocator.Current.PackagesDir, prev.FileName);
            if (!File.Exists(src)) return;
            Directory.CreateDirectory(UndoDir);
            // Only one undo package is kept. Any other file in the folder is removed.
            foreach (var old in Directory.GetFiles(UndoDir)) if (!old.EndsWith(Path.GetFileName(src))) File.Delete(old);
            var dst = Path.Combine(UndoDir, Path.GetFileName(src));
            // An existing copy from an earlier attempt is reused rather than copied again.
            if (!File.Exists(dst)) File.Copy(src, dst);
            _st.UndoPackage = dst; _st.UndoVersion = me; Save();
        }
        catch (Exception e) { Log.Write("update: keeping the previous version failed (" + e.GetType().Name + ")"); }
    }

    public static bool Quiet =>
        C.QuietTime.IsQuiet(DateTime.Now, Current?._src.Feed?.QuietDates ?? Array.Empty<DateOnly>());

    /// Set by the host on creation.
    public static Updater? Current { get; set; }

    public void TryApply(bool asked)
    {
        if (!_downloaded || _um == null || _info == null) return;
        var plan = _src.Plan; if (plan == null) return;
        // A server demand is treated as Blocked, whatever the feed level.
        if (!C.ApplyRule.MayApply(plan.Why == "server_required"
                     ? C.UpdateLevel.Blocked : plan.Level,
                     asked, _host.Working, _host.MicOpen, Idle(), Quiet))
            return;
        _applyTimer.Stop();
        var target = _info.TargetFullRelease;
        try
        {
            if (plan.Level >= C.UpdateLevel.Required || asked) _host.Moving(target.Version.ToString());
            // Recorded before the handoff.
            C.UndoRule.Updating(_st, _me.ToString(3), target.Version.ToString(), _st.UndoPackage, DateTime.UtcNow);
            Save();
            Log.Write($"update: restarting into {target.Version} ({plan.Level}{(asked ? ", asked" : "")})");
            // The mutex is released before the installer starts the new copy. Otherwise the new
            // copy sees this one and does nothing.
            _host.ReleaseForRestart();
            var argv = new List<string> { "--after-update" };
            // Started hidden, it comes back hidden.
            if (!_host.WindowShown) argv.Add("--background");
            _um.WaitExitThenApplyUpdates(target, silent: true, restart: true, restartArgs: argv.ToArray());
            System.Windows.Forms.Application.Exit();
        }
        catch (Exception e) { Log.Write("update apply: " + e.GetType().Name + " " + e.Message); _applyTimer.Start(); }
    }

    /// <summary>The newer version when one is ready, otherwise the last check's answer.</summary>
    public (string Key, string Arg) Checked()
    {
        if (ReadyVersion is { } v) return ("Version {0} is ready — it starts with the next restart", v);
        return C.UpdateWords.Checked(_st.CheckedUtc, DateTime.UtcNow);
    }

    /// The version, feed sequence and device tag, as plain text.
    public string ShortCode => C.UpdateWords.ShortCode(_me.ToString(3), _st.Seq, Tag);

    static TimeSpan Idle()
    {
        var li = new LASTINPUTINFO { cbSize = (uint)Marshal.SizeOf<LASTINPUTINFO>() };
        // If the idle time cannot be read, the user is treated as a full day idle, so the idle
        // condition does not block a restart.
        if (!GetLastInputInfo(ref li)) return TimeSpan.FromDays(1);
        // Unsigned subtraction handles TickCount wrapping after about 49.7 days. For example, a
        // TickCount of 5000 and dwTime of 2000 give 3 s idle.
        return TimeSpan.FromMilliseconds(unchecked((uint)Environment.TickCount - li.dwTime));
    }
    [DllImport("user32.dll")] static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);
    struct LASTINPUTINFO { public uint cbSize, dwTime; }
}
