using System.Linq;
using YiddishDesktop.Core;
using static YiddishDesktop.L;

namespace YiddishDesktop;

/// <summary>The tray: the blue י by the clock, its menu, and everything the window asks of the
/// program. Dictation and keys are in App.2.cs, updates in App.3.cs.</summary>
internal sealed partial class App : ApplicationContext, IAppHost
{
    public Settings S { get; }
    private AppWindow? _window;
    private readonly NotifyIcon _tray;
    private readonly ContextMenuStrip _menu = new();
    /// <summary>Work that comes in on another thread is posted here, to the tray's own.</summary>
    private readonly SynchronizationContext _ui;
    private readonly Listeners _listeners = new();
    private readonly HotkeyWindow _hotkeys = new();
    /// <summary>The actions whose key Windows refused; RegisterKeys fills it.</summary>
    private readonly HashSet<string> _keysTaken = new();
    private readonly HistoryBook _history;
    private readonly QuietStart _quiet;
    private List<string> _mics;
    private bool _accountsOpen;
    private Action? _noticeClick;

    private static readonly Lazy<string> Device = new(Listeners.DeviceIdHere);
    public static string DeviceId => Device.Value;

    /// <summary>The same server as the split client; the accounts live there too.</summary>
    public AccountClient Accounts { get; } = new(BuildInfo.SplitBase);

    public App(string[] args, bool showWindow)
    {
        SynchronizationContext.SetSynchronizationContext(_ui = new WindowsFormsSynchronizationContext());
        S = Settings.Load();
        // Start with Windows is on until switched off: a new install is in the Run list from its first start.
        S.ApplyStartWithWindows();
        L.Lang = S.Language != "" ? S.Language : L.Auto();
        _quiet = new QuietStart(QuietStart.ByWindows(args));
        _history = HistoryFile.Load();
        _history.Prune(DateTime.Now, S.HistoryDays);
        _listeners.Store = S;
        // The server ended the sign-in: this computer forgets the token, as after Sign out.
        _listeners.AccountSignedOut += () => _ui.Post(_ => { S.SetAccountToken(""); _listeners.RenewPasses(); }, null);
        _mics = Mic.Devices();
        _hotkeys.DevicesChanged += MicsChanged;
        SplitClient.Hears = Hearing.Effective(S.Hears, HearsOffered);

        _tray = new NotifyIcon { Icon = Ui.MakeIcon(false), Text = "Yiddish Desktop", ContextMenuStrip = _menu, Visible = true };
        _tray.MouseClick += (_, e) => { if (e.Button == MouseButtons.Left) ShowWindow(); };
        _tray.BalloonTipClicked += (_, _) => (_noticeClick ?? (() => ShowWindow()))();
        // Built again each time it opens, so the keys, the recent list and the ticks are today's.
        _menu.Opening += (_, _) => RebuildMenu();
        RebuildMenu();

        StartUpdates();
        StartDictation();
        _ = CheckAccounts();
        if (showWindow || FirstRun.WindowAtStart(Agreed, !_quiet.Quiet)) ShowWindow();
        else if (WindowsStart.Hint(_quiet.Quiet, Agreed))
            Notice("Yiddish Desktop", string.Format(T("It waits by the clock. Press {0} in any program, or click the blue י to open this window."), KeyName));
    }

    private bool Agreed => Legal.Accepted(S.SplitAgreedSha) != null;

    /// <summary>The window, made the first time it is asked for.</summary>
    private AppWindow Window
    {
        get
        {
            if (_window == null || _window.IsDisposed)
            {
                _window = new AppWindow(this);
                _window.Closed2 += WindowClosed;
            }
            return _window;
        }
    }

    public void ShowWindow(string page = "home")
    {
        var w = Window;
        // The window that was in front is where "Insert where I was" types.
        if (Native.GetForegroundWindow() is var front && front != w.Handle) w.PreviousWindow = front;
        w.Show();
        if (w.WindowState == FormWindowState.Minimized) w.WindowState = FormWindowState.Normal;
        w.Activate();
        w.ShowPage(page);
    }

    /// <summary>The first time the window is closed, say where the program went.</summary>
    private void WindowClosed()
    {
        if (S.WindowNoteShown) return;
        S.WindowNoteShown = true;
        S.Save();
        Notice(T("Yiddish Desktop is still on"), string.Format(T("It waits by the clock. Press {0} in any program, or click the blue י to open this window."), KeyName));
    }

    /// <summary>A balloon by the clock. A start by Windows holds it until the person comes.</summary>
    public void Notice(string title, string text, Action? click = null)
    {
        if (_quiet.Hold(() => Notice(title, text, click))) return;
        _noticeClick = click;
        _tray.ShowBalloonTip(10000, title, text, ToolTipIcon.None);
    }

    public void RebuildMenu()
    {
        _menu.Items.Clear();
        _menu.RightToLeft = L.Rtl ? RightToLeft.Yes : RightToLeft.No;
        Item(_menu.Items, T("Open Yiddish Desktop"), () => ShowWindow());
        Item(_menu.Items, Busy ? T("Finish dictating") : string.Format(T("Dictate  ({0})"), KeyName), () => ToggleDictation(false));
        if (EnglishKey != "") Item(_menu.Items, string.Format(T("Talk Yiddish, type English  ({0})"), EnglishKey), () => ToggleDictation(true));
        Item(_menu.Items, WordbookKey != "" ? string.Format(T("Add to my Yiddish wordbook…  (select a word, {0})"), WordbookKey) : T("Add to my Yiddish wordbook…"), AddWordFromSelection);
        var recent = Item(_menu.Items, T("Recent dictations"), null);
        foreach (var (at, text) in Recent)
            Item(recent.DropDownItems, string.Format(T("Copy  {0}  {1}"), at.ToString("H:mm"), text.Length > 40 ? text.Substring(0, 40) + "…" : text), () => InsertAgain(text, IntPtr.Zero));
        if (Recent.Count == 0) Item(recent.DropDownItems, T("Your last 10 dictations show here for an hour"), null).Enabled = false;
        Item(_menu.Items, T("My words… (a word you want typed your way)"), () => ShowWindow("words"));
        Item(_menu.Items, T("Settings…"), () => ShowWindow("settings"));
        var lang = Item(_menu.Items, T("Language"), null);
        foreach (var (code, name) in new[] { ("en", "English"), ("yi", "ייִדיש"), ("he", "עברית") })
            Item(lang.DropDownItems, name, () => SetLanguage(code)).Checked = L.Lang == code;
        Item(_menu.Items, T("Start with Windows"), () => { S.StartWithWindows = !S.StartWithWindows; SettingsChanged(); }).Checked = S.StartWithWindows;
        if (S.MicPanelX != null) Item(_menu.Items, T("Put the microphone back above the taskbar"), PutMicBack);
        Item(_menu.Items, T("Check for updates"), CheckForUpdates);
        Item(_menu.Items, T("Open the log"), OpenLog);
        Item(_menu.Items, T("Help"), () => ShowWindow("help"));
        // Only a test build carries a test password.
        if (BuildInfo.Password != null)
        {
            var test = Item(_menu.Items, T("Test tools"), null);
            Item(test.DropDownItems, string.Format(T("Test minutes left today: {0}"), MinutesLeftToday), null).Enabled = false;
            Item(test.DropDownItems, T("Reset test minutes"), S.ResetTestMinutes);
            Item(test.DropDownItems, T("Show the pay window (test)"), () => ShowWindow("plan"));
            Item(test.DropDownItems, T("About this test build"), () => Notice(T("About this test build"), "Yiddish Desktop " + BuildInfo.Version + "\n" + UpdateCode));
            Item(test.DropDownItems, T("Get the new build"), () => _ = GetNewBuild());
        }
        _menu.Items.Add(new ToolStripSeparator());
        Item(_menu.Items, T("Quit"), Quit);
    }

    private static ToolStripMenuItem Item(ToolStripItemCollection into, string text, Action? click)
    {
        var item = new ToolStripMenuItem(text);
        if (click != null) item.Click += (_, _) => click();
        into.Add(item);
        return item;
    }

    /// <summary>The newest test build from the tester's hidden folder, fetched and started.</summary>
    private async Task GetNewBuild()
    {
        var pw = S.GetV7bPassword() ?? BuildInfo.Password!;
        using var http = new HttpClient();
        try
        {
            var info = UpdateInfo.Parse(await http.GetStringAsync(UpdateInfo.ManifestUrlFor(pw, BuildInfo.DownloadPage)), UpdateInfo.HiddenFolder(pw, BuildInfo.DownloadPage));
            if (info == null || !info.NewerThan(new Version(BuildInfo.Version)))
            { Notice("Yiddish Desktop", T("You have the newest version")); return; }
            var exe = await new ModelStore([info.AsFile()], http) { Folder = Listeners.ModelDir }.EnsureAsync(info.AsFile());
            System.Diagnostics.Process.Start(exe)?.Dispose();
        }
        catch (Exception e)
        {
            Log.Write("new test build: " + e.GetType().Name + " " + e.Message);
            Notice(T("The update didn't download"), T("Check the internet connection, then try again."));
        }
    }

    public void Quit()
    {
        if (_window is { IsDisposed: false } w) { w.AllowClose = true; w.Close(); }
        Updater.Current?.CleanExit();
        StopDictation();
        _tray.Visible = false;
        ExitThread();
    }

    // ----- settings and language -----

    public void SettingsChanged()
    {
        S.Save();
        S.ApplyStartWithWindows();
        RegisterKeys();
    }

    public void SetLanguage(string code)
    {
        L.Lang = S.Language = code;
        S.Save();
        _window?.Rebuild();
        RebuildMenu();
    }

    public void WindowOpened() => _quiet.End();

    // ----- history and my words -----

    public HistoryBook History => _history;

    public IReadOnlyList<(DateTime At, string Text)> Recent =>
        _history.Items.Where(i => i.At > DateTime.Now.AddHours(-1)).Take(10).Select(i => (i.At, i.Text)).ToList();

    /// <summary>Kept no longer than chosen; "don't keep" keeps nothing on disk.</summary>
    private void SaveHistory()
    {
        _history.Prune(DateTime.Now, S.HistoryDays);
        if (S.HistoryDays > 0) HistoryFile.Save(_history); else HistoryFile.Delete();
    }

    public void SetHistoryDays(int days)
    {
        S.HistoryDays = days;
        S.Save();
        SaveHistory();
    }

    public void ClearHistory()
    {
        _history.Clear();
        HistoryFile.Delete();
    }

    public void SaveMyWords(string lines)
    {
        S.MyWords = lines;
        S.Save();
        // A change is shared as soon as the syncs' spacing lets it, not only after the next take.
        Learn.SyncSoon(S, Computer, () => _listeners.ClientForDoors(S.Listener, false));
    }

    // ----- what it hears, and better words -----

    public bool HearsOffered => S.ServerHears;
    public string HearsPick => Hearing.Norm(S.Hears);

    public void SetHears(string id)
    {
        S.Hears = Hearing.Norm(id);
        SplitClient.Hears = Hearing.Effective(S.Hears, HearsOffered);
        SettingsChanged();
    }

    public bool HighIsDefault => ModelDefault.IsHigh(S.ServerDefaultModel);
    public bool BetterWords => ModelDefault.Better(S.ModelChosenByHand, S.BetterWords, S.ServerDefaultModel);
    public (string Action, long Bytes)? BetterNeed => ModelChoices.BetterBlocked(Listeners.FreeDiskMb(), Listeners.FreeMemoryMb());

    public string BetterState
    {
        get
        {
            if (!BetterWords) return "";
            if (BetterNeed is { } n) return n.Action + " " + n.Bytes;
            var slot = _listeners.SplitOf(S.Listener);
            return slot.State switch
            {
                Listeners.PcState.Downloading => "downloading " + (slot.Progress?.Percent ?? 0),
                Listeners.PcState.Loading => "getting",
                Listeners.PcState.Ready => "ready",
                Listeners.PcState.Failed => slot.FailCode == "memory" ? "memory " : "failed",
                _ => "",
            };
        }
    }

    public bool SetBetterWords(bool on)
    {
        S.BetterWords = on;
        S.ModelChosenByHand = true;
        S.Listener = ModelChoices.Auto(on, Listeners.FreeDiskMb(), Listeners.FreeMemoryMb());
        S.Save();
        // The listener starts only after agreement; the first press asks for it.
        if (FirstRun.StartListener(Agreed)) _ = _listeners.StartSplit(_listeners.SplitOf(S.Listener));
        return !on || BetterNeed == null;
    }

    // ----- shortcuts -----

    public string? TestingAction { get; set; }
    public event Action<string>? ShortcutTested;

    public bool ActionAvailable(string action) => true;
    public bool ShortcutWorking(string action) => !_keysTaken.Contains(action);

    private string KeyText(string action) => action switch
    {
        ShortcutActions.English => S.KeyEnglish,
        ShortcutActions.Wordbook => S.KeyWordbook,
        ShortcutActions.Again => S.KeyAgain,
        _ => S.KeyDictate,
    };

    private void SetKeyText(string action, string id)
    {
        switch (action)
        {
            case ShortcutActions.English: S.KeyEnglish = id; break;
            case ShortcutActions.Wordbook: S.KeyWordbook = id; break;
            case ShortcutActions.Again: S.KeyAgain = id; break;
            default: S.KeyDictate = id; break;
        }
    }

    /// <summary>An empty or unreadable setting means the shipped key.</summary>
    public ShortcutSpec? ShortcutOf(string action) => ShortcutSpec.Parse(KeyText(action)) ?? ShortcutActions.Default(action);

    public IReadOnlyDictionary<string, ShortcutSpec> Shortcuts() =>
        ShortcutActions.All.Where(ActionAvailable).ToDictionary(a => a, a => ShortcutOf(a)!);

    public string? TryShortcut(string action, ShortcutSpec spec) => ShortcutRules.Check(spec, action, Shortcuts()).Code;

    /// <summary>A key Windows refused one of ours counts as taken.</summary>
    public ShortcutSpec SuggestFree(string action) =>
        ShortcutActions.SuggestFree(action, Shortcuts(), s => !_keysTaken.Any(a => ShortcutOf(a) == s)) ?? ShortcutActions.Default(action);

    /// <summary>Saved only when Windows gives the key to us; otherwise the old key stays.</summary>
    public bool SetShortcut(string action, ShortcutSpec spec)
    {
        var was = KeyText(action);
        SetKeyText(action, spec.Id);
        RegisterKeys();
        if (_keysTaken.Contains(action)) { SetKeyText(action, was); RegisterKeys(); return false; }
        S.Save();
        return true;
    }

    public void ResetShortcuts()
    {
        foreach (var a in ShortcutActions.All) SetKeyText(a, "");
        S.KeyStyle = KeyGesture.StyleId(KeyStyle.Both);
        S.Save();
        RegisterKeys();
    }

    public KeyStyle Style
    {
        get => KeyGesture.ParseStyle(S.KeyStyle);
        set { S.KeyStyle = KeyGesture.StyleId(value); S.Save(); RegisterKeys(); }
    }

    /// <summary>A key's name for the window, "" when it does not work here.</summary>
    private string KeyOf(string action) => ActionAvailable(action) && ShortcutWorking(action) ? ShortcutOf(action)!.ToString() : "";
    public string KeyName => KeyOf(ShortcutActions.Dictate);
    public string EnglishKey => KeyOf(ShortcutActions.English);
    public string WordbookKey => KeyOf(ShortcutActions.Wordbook);
    public string KeyHow => KeyGesture.HowLine(Style);

    // ----- microphone -----

    /// <summary>A microphone came or went: the window looks again, and the chosen one is
    /// missed out loud.</summary>
    private void MicsChanged()
    {
        var now = Mic.Devices();
        var change = MicWatch.Diff(_mics, now, S.MicDevice);
        _mics = now;
        _window?.MicsMaybeChanged();
        if (change == MicWatch.Change.ChosenGone)
            Notice(string.Format(T("{0} is unplugged"), S.MicDevice), T("Windows' choice listens meanwhile. Click here to pick another."), () => { ShowWindow(); Window.ShowSettings("microphone"); });
        else if (change == MicWatch.Change.ChosenBack)
            Notice(string.Format(T("{0} is back"), S.MicDevice), T("It listens again from now on."));
    }

    // ----- the log and support -----

    public string LogPreview()
    {
        try { return LogClean.Clean(File.ReadAllText(Log.FilePath), Environment.UserName, Environment.MachineName); }
        catch (IOException) { return ""; }
    }

    /// <summary>"" when sent, else the reason; with the reference the server gave.</summary>
    public async Task<(string Message, string PageId)> SendLog(string cleaned)
    {
        if (_listeners.ClientForDoors(S.Listener, true) is not { } c) return ("offline", "");
        var err = await c.ReportAsync("log", cleaned);
        return (err, c.LastReportRef);
    }

    /// <summary>The path of the copy on the desktop; "" when it could not be written.</summary>
    public string SaveLogCopy(string cleaned)
    {
        var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Yiddish Desktop log.txt");
        try { Directory.CreateDirectory(Path.GetDirectoryName(path)!); File.WriteAllText(path, cleaned); return path; }
        catch (Exception e) { Log.Write("log copy: " + e.GetType().Name); return ""; }
    }

    public void OpenLog() => Ui.Open(Log.FilePath);

    /// <summary>The way to us is the log with a note: the Help page opens on it.</summary>
    public void ContactSupport() { ShowWindow("help"); Window.OpenLogPreview(); }

    /// <summary>The addresses the filter company has to let through, ready to paste.</summary>
    public void CopyFilterRequest() => Typer.SetClipboard(
        "Hello,\r\nPlease allow Yiddish Desktop, a program for typing Yiddish by voice. It needs these addresses:\r\n"
        + new Uri(BuildInfo.SplitBase).Host + "\r\n" + new Uri(BuildInfo.FeedBase).Host + "\r\nThank you.");

    public async Task<(string Message, string Closed)> SaveContact(string contact, string shown)
    {
        if (StayInTouch.Norm(contact) is not { } norm) return ("bad_contact", "");
        if (_listeners.ClientForDoors(S.Listener, true) is not { } c) return ("offline", "");
        var (err, masked) = await c.ContactSaveAsync(norm.Item2, L.Lang, shown);
        if (err == "") { S.ContactMasked = masked ?? norm.Item2; S.Save(); }
        return (err, "");
    }

    public async Task<string> RemoveContact()
    {
        if (_listeners.ClientForDoors(S.Listener, true) is not { } c) return "offline";
        var err = await c.ContactRemoveAsync();
        if (err == "") { S.ContactMasked = ""; S.Save(); }
        return err;
    }

    /// <summary>done, offline, server, or cap with the time to try again.</summary>
    public async Task<(string Action, int Count, DateTime? Deleted)> DeleteRecordings()
    {
        if (_listeners.ClientForDoors(S.Listener, true) is not { } c) return ("offline", 0, null);
        var (status, _, retry) = await c.ForgetAsync("computer", Guid.NewGuid().ToString("N"));
        return status switch
        {
            200 => ("done", 0, null),
            0 => ("offline", 0, null),
            429 => ("cap", 0, DateTime.Now.AddSeconds(retry > 0 ? retry : 3600)),
            _ => ("server", 0, null),
        };
    }

    // ----- terms -----

    public bool TermsTrain => Legal.Trains(S.SplitAgreedSha);

    /// <summary>The same agreement window as the first press (App.2.cs), noting the new sentence.</summary>
    public Task ReadNewTerms() => AskAgreement();

    // ----- account and plan -----

    public bool AccountsVisible => _accountsOpen || S.TestAccounts;
    public string? AccountToken => S.AccountToken();
    public string Computer => Environment.MachineName;

    /// <summary>The server says whether accounts are open; the rail shows them from then on.</summary>
    private async Task CheckAccounts()
    {
        _accountsOpen = await Accounts.AccountsOpenAsync();
        if (_accountsOpen && _window is { IsDisposed: false, Visible: true }) _window.Rebuild();
    }

    public void SignedInNow(SignedIn si, bool askWho)
    {
        S.AskWhoTold = askWho;
        // Saves too, and drops the passes of this computer: the next register carries the account.
        S.SetAccountToken(si.Token);
        _listeners.RenewPasses();
    }

    public async Task SignOutNow()
    {
        var token = S.AccountToken();
        S.SetAccountToken("");
        _listeners.RenewPasses();
        if (token != null) await Accounts.SignOutAsync(token);
    }

    /// <summary>The test minutes count on this computer in a test build.</summary>
    public bool CountsMinutesHere => BuildInfo.Password != null;
    public int MinutesLeftToday => S.SecondsLeft() / 60;
    public SplitUsage? Usage { get; private set; }

    public async Task RefreshUsage()
    {
        // Out of reach there is no answer: the last known usage stays, and no defaults are heard.
        if (_listeners.ClientForDoors(S.Listener, true) is not { } c || await c.UsageAsync() is not { } usage) return;
        Usage = usage;
        // The usage answer carries the server's defaults too, as a register's answer does.
        if (usage.Defaults is { } d) DefaultsHeard(d);
    }

    public void OpenPlans() => Ui.Open("https://account.example/login");
}
