using YiddishDesktop.Core;
using static YiddishDesktop.L;

namespace YiddishDesktop;

/// Updates: the tray is the Updater's host. It checks on the hour at this computer's minute, at
/// once when someone asks, and when a server says this version is behind; it tells what the
/// Updater reports on the tray and refreshes the window's update lines.
internal sealed partial class App : IUpdateHost
{
    /// The first tick is the check at start, once the message loop runs; after it, the next hour
    /// at this computer's minute.
    readonly System.Windows.Forms.Timer _updateTimer = new() { Interval = 1000 };
    /// The version last told as ready, so the hourly check of a copy the installer did not set up
    /// does not tell it again every hour.
    string? _toldReady;
    bool _asking, _saidWhileAsking, _serverSaidUpdate;
    (string?, (string, string), string) _updateShown;

    void StartUpdates()
    {
        Updater.Current = new Updater(this, S, DeviceId);
        // Servers answer on their own threads; the Updater and its timer live on the tray's.
        _listeners.AppHeard += n => _ui.Post(_ => Updater.Current?.Heard(n), null);
        // A refused register leaves its code on the slot.
        _listeners.Changed += () =>
        {
            if (new[] { _listeners.Split6, _listeners.Split7, _listeners.Server }.Any(s => s.FailCode == "update_required"))
                ServerSaidUpdate();
        };
        _updateTimer.Tick += (_, _) =>
        {
            _updateTimer.Interval = (int)UntilNextCheck(DateTime.UtcNow).TotalMilliseconds;
            Updater.Current?.SevenDaysCheck();
            if (S.AutoUpdates) _ = Updater.Current?.CheckAsync(false);
        };
        _updateTimer.Start();
        // Quit ends the thread; a later copy in the same process must not be asked by this timer.
        ThreadExit += (_, _) => _updateTimer.Dispose();
        WhatsNewCard();
    }

    /// Every computer asking at the same minute would be a spike at the feed, so each asks at its
    /// own minute past the hour.
    static TimeSpan UntilNextCheck(DateTime nowUtc)
    {
        var at = nowUtc.Date + UpdateTiming.Offset(Environment.MachineName);
        while (at <= nowUtc) at += UpdateTiming.Every;
        return at - nowUtc;
    }

    /// A server refused this version (update_required). Once a run: the Updater keeps it in mind.
    internal void ServerSaidUpdate() => _ui.Post(_ =>
    {
        if (_serverSaidUpdate) return;
        _serverSaidUpdate = true;
        Updater.Current?.ServerRefused();
    }, null);

    /// The card is owed once, on the first start of a version that has notes, and only to someone
    /// who used the program before.
    void WhatsNewCard()
    {
        if (S.SeenVersion == BuildInfo.Version) return;
        if (WhatsNew.For(S.SeenVersion, BuildInfo.Version, S.FirstUseUtc != null) is { } card)
            Notice(T(card.Title), string.Join("\n", card.Lines.Select(T)), () => { });   // clicked: "Got it"
        S.SeenVersion = BuildInfo.Version;
        S.Save();
    }

    // ---- what the window asks ----

    public string? UpdateReady => Updater.Current?.ReadyVersion;

    public (string Result, string Version) UpdateChecked => Updater.Current?.Checked() ?? ("", "");

    /// The refusal of the last feed rides along, so support reads why no update came.
    public string UpdateCode => Updater.Current is { } u
        ? u.ShortCode + (UpdateState.Load(Updater.StatePath).Refused is { } r ? " · " + r : "")
        : "";

    /// The Updates card, in Settings.
    public void ShowUpdate()
    {
        ShowWindow("settings");
        Window.ShowSettings("general");
    }

    public async void CheckForUpdates()
    {
        if (Updater.Current is not { } u || _asking) return;
        var started = DateTime.UtcNow;
        _asking = true; _saidWhileAsking = false;
        try { await u.CheckAsync(true); }
        finally { _asking = false; }
        if (_saidWhileAsking) return;
        // The tray's and Help's checks have no line of their own, so the answer comes as a notice.
        var st = UpdateState.Load(Updater.StatePath);
        if (st.CheckedUtc >= started && st.Refused == null)
        {
            if (u.Level == UpdateLevel.None && u.ReadyVersion == null)
                Notice(T("You have the newest version"), string.Format(T("You have version {0}."), BuildInfo.Version));
        }
        // A feed refused for what it holds is not the connection's fault: the code says which refusal.
        else Notice(T("Check for updates"), (st.Refused == null ? T("Check the internet connection, then try again.") + "\n" : "")
                    + string.Format(T("Code for support: {0}"), UpdateCode), ShowUpdate);
    }

    /// The footer's "Update ready": restart into it now, unless dictation is running.
    public void InstallNow()
    {
        if (Updater.Current is { ReadyVersion: not null } u) u.TryApply(true);
        else CheckForUpdates();
    }

    // ---- IUpdateHost ----

    bool IUpdateHost.Working => Busy;
    bool IUpdateHost.MicOpen => Busy;
    bool IUpdateHost.WindowShown => _window is { IsDisposed: false, Visible: true };
    string IUpdateHost.Lang => L.Lang;

    void IUpdateHost.Ready(string version, string size, string note, bool canRestart)
    {
        _saidWhileAsking = true;
        Refresh();
        if (version == _toldReady && !_asking) return;
        _toldReady = version;
        // Installed by the installer it is downloaded already; otherwise the size is what the
        // person would download.
        Notice(string.Format(T("Yiddish Desktop {0} is ready"), version),
            (note.Length > 0 ? note + "\n" : "")
            + (canRestart ? T("It also updates by itself the next time Yiddish Desktop starts.")
                          : T("Download it and open it. Your words and settings stay.") + " (" + size + ")"),
            canRestart ? InstallNow : ShowUpdate);
    }

    void IUpdateHost.Moving(string version)
    {
        _saidWhileAsking = true;
        // Before the download it is on its way; with the download in hand the restart is.
        if (Updater.Current?.ReadyVersion == null)
            Notice(string.Format(T("Downloading Yiddish Desktop {0}"), version), T("It opens by itself when it is ready."));
        else
            Notice(T("Updating Yiddish Desktop"), T("Back in about 20 seconds. Your words and settings stay."));
    }

    void IUpdateHost.Needed(bool canTry)
    {
        _saidWhileAsking = true;
        Notice(T("A new version of Yiddish Desktop is needed"), canTry
            ? T("Check the internet connection, then try again.")
            : T("Download it and open it. Your words and settings stay."),
            canTry ? CheckForUpdates : ShowUpdate);
    }

    void IUpdateHost.ReleaseForRestart() => Program.ReleaseOneCopyLock();

    void IUpdateHost.Report(string what) => Log.Write("update: " + what);

    void IUpdateHost.Changed() => Refresh();

    /// The window is rebuilt only when a line it shows about updates would read differently, so an
    /// hourly check does not redraw an open page under the reader.
    void Refresh()
    {
        var now = (UpdateReady, UpdateChecked, UpdateCode);
        if (now == _updateShown) return;
        _updateShown = now;
        if (_window is { IsDisposed: false } w) w.Rebuild();
    }
}
