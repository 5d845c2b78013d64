using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Channels;
using YiddishDesktop.Core;
using static YiddishDesktop.L;

namespace YiddishDesktop;

/// Dictation: the keys and the buttons start a take, the microphone feeds the engine on this
/// machine, and the words come back typed where the cursor is. Also the agreement the first take
/// asks for, the floating microphone above the taskbar and the Fix chip after a take.
internal sealed partial class App
{
    /// The engine on loopback takes only tokens signed with this run's secret, so no other program
    /// on the machine can use it.
    readonly byte[] _secret = RandomNumberGenerator.GetBytes(32);
    LocalEngine? _engine;
    ListenerSlot? _ears;
    KeyHook _hook = null!;
    readonly KeyGesture _gesture = new();
    /// Keys without a modifier, by virtual-key code: the hook's to catch, Windows' hotkeys cannot.
    /// Swapped whole, because the hook reads it on its own thread.
    Dictionary<int, string> _single = new();
    int _keyDown;
    readonly System.Windows.Forms.Timer _tick = new() { Interval = 100 };
    /// Set while a take runs: true finishes it, false throws it away.
    TaskCompletionSource<bool>? _stop;
    DictationClient? _talk;
    readonly SilenceStop _silence = new();
    SentenceJoiner _joiner = new();
    readonly StringBuilder _said = new();
    bool _onClipboard, _heardQuiet;
    readonly FixDesk _fixes = new();
    FixPump _pump = null!;
    Floating? _bar;
    MicButton? _barMic;
    Label? _barWords;
    Point _dragFrom, _barFrom;
    bool _barMoved;

    public bool Busy { get; private set; }
    public float LastRms { get; private set; }
    public event Action<string>? PartialSeen;
    public event Action<string>? TextTyped;
    public event Action? DictationEnded;
    public KeyHook Hook => _hook;
    public bool LiveWordsOn => LiveDefault.On(S.LiveChosenByHand, S.TypeAtEnd, S.ServerLiveWords);

    void StartDictation()
    {
        _listeners.AskAgreement = AskAgreement;
        _listeners.DefaultsHeard += d => _ui.Post(_ => DefaultsHeard(d), null);
        // A problem reported at start (a crash last time) waits for the listener the program starts
        // with: its client carries the report.
        Log.Problem = code => _ui.Post(async _ =>
        {
            if (_listeners.SplitOf(S.Listener).Task is { } starting) await starting;
            Report(code);
        }, null);
        // Corrections go under the pass of the moment: FixPump drops those of another device or generation.
        _pump = new FixPump(_fixes, () => _listeners.ClientForDoors(S.Listener, false)?.Pass is { } p ? (p.Device, p.G) : null,
            (body, ct) => _listeners.ClientForDoors(S.Listener, true) is { } c ? c.FixAsync(body, ct) : Task.FromResult((0, (JsonObject?)null, 0)),
            BuildInfo.Version) { Log = Log.Write };
        _hotkeys.Hotkey += id => Fire(ShortcutActions.All[id - 1]);
        _hook = new KeyHook();
        _hook.Key += OnKey;
        _tick.Tick += (_, _) => Tick();
        _tick.Start();
        RegisterKeys();
        // The listener starts at once only for someone who has agreed; anyone else is asked on the first press.
        if (FirstRun.StartListener(Agreed)) _ = _listeners.StartSplit(_listeners.SplitOf(S.Listener));
    }

    void StopDictation()
    {
        _stop?.TrySetResult(true);
        _tick.Stop();
        _hook.Dispose();
        for (int id = 1; id <= ShortcutActions.All.Length; id++) UnregisterHotKey(_hotkeys.Handle, id);
        _pump.Cancel();
        _bar?.Close();
        _ = _engine?.DisposeAsync();
    }

    /// The shortcuts as the settings hold them: a key with a modifier is Windows' hotkey, a key on
    /// its own (Caps Lock, Right Ctrl, a mouse button, F9) is the hook's. The button follows the
    /// settings too.
    void RegisterKeys()
    {
        var single = new Dictionary<int, string>();
        _keysTaken.Clear();
        for (int id = 1; id <= ShortcutActions.All.Length; id++)
        {
            var action = ShortcutActions.All[id - 1];
            UnregisterHotKey(_hotkeys.Handle, id);
            if (ShortcutOf(action) is not { } spec) continue;
            if (spec.Mods == Mods.None) single[spec.Vk] = action;
            // MOD_NOREPEAT: a combination held down starts one take, not one per repeat.
            else if (!RegisterHotKey(_hotkeys.Handle, id, (uint)spec.Mods | 0x4000, (uint)spec.Vk)) _keysTaken.Add(action);
        }
        _single = single;
        _gesture.Style = Style;
        ShowBar();
    }

    /// On the hook's thread: says at once whether the key is ours (then no other program sees it),
    /// and does the work on the tray's.
    bool OnKey(int vk, bool down)
    {
        if (!_single.TryGetValue(vk, out var action)) return false;
        _ui.Post(_ => SingleKey(vk, action, down), null);
        return true;
    }

    void SingleKey(int vk, string action, bool down)
    {
        // Windows repeats a key held down; the gesture wants its first press and its release.
        if (down && _keyDown == vk) return;
        _keyDown = down ? vk : 0;
        if (TestingAction != null || action is not (ShortcutActions.Dictate or ShortcutActions.English))
        { if (down) Fire(action); return; }
        long now = Environment.TickCount64;
        Act(down ? _gesture.Pressed(now) : _gesture.Released(now), action == ShortcutActions.English);
    }

    void Act(KeyGesture.Act act, bool english)
    {
        if (act == KeyGesture.Act.Start) ToggleDictation(english);
        else if (act != KeyGesture.Act.None) _stop?.TrySetResult(act == KeyGesture.Act.Stop);
    }

    /// A shortcut came in: while one is being tried, it only says which it reached.
    void Fire(string action)
    {
        if (TestingAction != null) ShortcutTested?.Invoke(action);
        else if (action is ShortcutActions.Dictate or ShortcutActions.English) ToggleDictation(action == ShortcutActions.English);
        else if (action == ShortcutActions.Wordbook) AddWordFromSelection();
        else if (LastAgain.Pick(_history.Items.Select(i => i.Text)) is { } again) InsertAgain(again, IntPtr.Zero);
    }

    void Tick()
    {
        long now = Environment.TickCount64;
        if (_keyDown != 0) _gesture.StillDown(now);
        Act(_gesture.Tick(now), false);
        if (!Busy) return;
        _barMic?.Set(true, Math.Clamp(LastRms / 3000f, 0f, 1f), T("Finish"));
        // Never while the key is held: letting go is the stop then.
        if (_talk != null && _gesture.State != KeyGesture.Mode.Hold && _silence.Due(now) && _stop!.TrySetResult(true))
            Notice(T("Dictation stopped by itself"), string.Format(T("No talking for {0} seconds. Press {1} to go on."), _silence.Seconds, KeyName));
        if (Updater.Current?.StopsDictation == true) _stop!.TrySetResult(true);
    }

    /// One take: the microphone opens at once, the listener the settings choose gets ready behind
    /// the engine, and what is said is typed until the key, a button, silence or a problem ends it.
    public async void ToggleDictation(bool english = false)
    {
        if (_stop != null) { _stop.TrySetResult(true); return; }
        // A version the maker has blocked takes no dictation until it is updated.
        if (Updater.Current?.StopsDictation == true) { Problem("update_required"); return; }
        var stop = _stop = new TaskCompletionSource<bool>();
        if (FirstRun.OnPress(Agreed) == FirstRun.Press.AskFirst && !await AskAgreement())
        { _stop = null; Problem("not_agreed"); return; }
        Busy = true; LastRms = 0;
        _said.Clear(); _joiner = new SentenceJoiner(); _onClipboard = _heardQuiet = false;
        _silence.Seconds = S.StopAfterSilence; _silence.Begin(Environment.TickCount64);
        Sound();
        ShowBar();
        string? code = null; double seconds = 0;
        var mic = new Mic(S.MicDevice);
        // What the microphone hears from the press on waits here until the engine has the take.
        var sound = Channel.CreateUnbounded<byte[]>();
        mic.Data += pcm => Heard(pcm, sound.Writer);
        try
        {
            if (mic.Start() is { Length: > 0 } why) throw new DictationFailed(why);
            var ears = new Waiting(Ears(english));
            // Made once, on the first take; later takes only change who listens behind it.
            if (_ears == null) { _ears = new ListenerSlot(ears); _engine = new LocalEngine(_secret, _ears).Start(); }
            _ears.Current = ears;
            PieceSession.TypeAtEnd = !LiveWordsOn;
            PieceSession.Style = ProgramStyle.For(Foreground(out _), S.ProgramStyle);
            PieceSession.Polish = new TextPolish
            {
                CleanUp = S.CleanUp, Punctuation = S.Punctuation, NewLineWords = S.CmdNewLine, ParagraphWords = S.CmdParagraph,
                ScratchWords = S.CmdScratch, MyWords = TextPolish.ParseMyWords(S.MyWords), Snippets = Snippet.Map(S.Snippets), Hears = Hearing.Effective(S.Hears, HearsOffered),
            };
            var talk = new DictationClient();
            talk.Partial += t => _ui.Post(_ => { PartialSeen?.Invoke(t); BarWords(t); }, null);
            talk.Words += (erase, t) => _ui.Post(_ => Type(t, erase), null);
            talk.Heard += t => _ui.Post(_ => Type(_joiner.Next(t), 0), null);
            talk.Quiet += q => _heardQuiet = q;
            // A take the key's gesture threw away ends quietly: its socket closing is no problem.
            talk.Problem += p => { if (stop.TrySetResult(true) || stop.Task.Result) code ??= p.Code; };
            try
            {
                int most = CountsMinutesHere ? S.SecondsLeft() : int.MaxValue;
                await talk.ConnectAsync(_engine!.Url, Tokens.Mint(_secret, "dictation", most), CancellationToken.None);
                Log.Write($"dictation: microphone open, engine on port {_engine.Port} took the take");
                _talk = talk;
                var sending = Task.Run(async () => { await foreach (var pcm in sound.Reader.ReadAllAsync()) await talk.SendAudioAsync(pcm); });
                // The microphone stops before the socket closes, so no audio is sent into a closing one.
                var finish = await stop.Task;
                mic.Stop();
                sound.Writer.TryComplete();
                await sending;
                if (finish) seconds = await talk.StopAsync() ?? 0;
            }
            finally
            {
                _talk = null;
                await talk.DisposeAsync();
            }
        }
        catch (DictationFailed f) { code ??= f.Code; }
        finally { mic.Dispose(); }
        // What the engine sent before it ended is already posted here: typing it goes first, the
        // space after and the rest of the end after it.
        _ui.Post(_ => Ended(seconds, code), null);
    }

    /// On the microphone's thread: its level for the buttons and the silence watch, and the sound
    /// to the engine, in order.
    void Heard(byte[] pcm, ChannelWriter<byte[]> engine)
    {
        LastRms = MicCheck.Rms(pcm);
        _silence.Feed(LastRms, Environment.TickCount64);
        engine.TryWrite(pcm);
    }

    /// The server's defaults, from a register's answer or a usage one: live words, whether it
    /// offers to hear one language only, and whether My words are shared.
    void DefaultsHeard(ServerDefaults d)
    {
        S.ServerLiveWords = d.LiveWords;
        S.ServerHears = d.Hears;
        SplitClient.Hears = Hearing.Effective(S.Hears, HearsOffered);
        Learn.Heard(S, d, Computer, () => _listeners.ClientForDoors(S.Listener, false));
    }

    /// The listener the settings choose, once it is ready; the first time, that is once it has
    /// registered with the server.
    async Task<IListener> Ears(bool english)
    {
        var slot = _listeners.SplitOf(S.Listener);
        await _listeners.StartSplit(slot);
        if (slot.State != Listeners.PcState.Ready) throw new DictationFailed(slot.FailCode);
        return english ? _listeners.EnglishFor(slot)! : slot.Listener!;
    }

    /// What the engine opens at once for a take, while the listener behind it may still be getting
    /// ready; a listener that cannot start answers with its reason, as the listener itself would.
    sealed class Waiting(Task<IListener> ears) : IListener, IListenSession
    {
        IListenSession? _s;

        public IListenSession Open() => this;

        async Task<IListenSession?> Session(Func<JsonObject, Task> send)
        {
            try { return _s ??= (await ears).Open(); }
            catch (DictationFailed f)
            {
                await send(new JsonObject { ["type"] = "error", ["code"] = f.Code });
                return null;
            }
        }

        public async Task AudioAsync(ReadOnlyMemory<byte> pcm16, Func<JsonObject, Task> send)
        { if (await Session(send) is { } s) await s.AudioAsync(pcm16, send); }

        public async Task FinishAsync(Func<JsonObject, Task> send)
        { if (await Session(send) is { } s) await s.FinishAsync(send); }

        public async ValueTask DisposeAsync() { if (_s != null) await _s.DisposeAsync(); }
    }

    void Type(string text, int erase)
    {
        if (text.Length == 0 && erase == 0) return;
        if (Typer.Type(text, erase) == Typer.Result.OnClipboard) _onClipboard = true;
        _said.Length = Math.Max(0, _said.Length - erase);
        _said.Append(text);
        TextTyped?.Invoke(text);
    }

    void Ended(double seconds, string? code)
    {
        var said = _said.ToString().Trim();
        Foreground(out bool ours);
        // A space after, so the next sentence does not stick to this one; not after a line break.
        if (SpaceAfter.Wanted(S.SpaceAfter, _said.ToString(), _onClipboard)) Typer.Type(" ");
        if (_onClipboard)
        {
            Typer.SetClipboard(said);
            Notice(T("Your words are on the clipboard"), T("This window runs as administrator, so Windows keeps typed text out of it. Click in it and press Ctrl + V."));
        }
        _stop = null; Busy = false; LastRms = 0;
        _gesture.Reset();
        Sound();
        if (said.Length > 0)
        {
            _history.Add(DateTime.Now, said);
            SaveHistory();
            S.Usage.Add(UsageStats.CountWords(said), DateTime.Now);
            S.FirstUseUtc ??= DateTime.UtcNow;
            // Words came through: this version works here.
            Updater.Current?.Healthy(true);
        }
        S.AddUsed(seconds);
        if (code != null) Problem(code);
        else if (said.Length == 0 && _heardQuiet)
            Notice(T("We didn't hear you"), T("The microphone sent only silence. It may be muted, or Windows may be using another one."));
        if (FixOffer.Should(S.FixButton, said, ours, _onClipboard)) OfferFix(said);
        // The plan page's minutes, and the server's defaults with them, after each take.
        if (!CountsMinutesHere) _ = RefreshUsage();
        ShowBar();
        DictationEnded?.Invoke();
    }

    /// What a problem means to the person, in the words for it; the program's own are reported too.
    void Problem(string code)
    {
        var (title, text) = code switch
        {
            "mic_private" => ("Windows is keeping the microphone private", "Let desktop apps use the microphone, then tap the key again."),
            "no_mic" => ("Plug in a microphone", "Or pick another one in Windows' sound settings."),
            "offline" or "not_ready" or "dropped" => ("You're offline", "Dictation starts again as soon as you're back."),
            "blocked" => ("You're offline", "Your internet filter may be stopping it. Ask your filter company to allow it."),
            "busy" => ("Dictation is busy for a moment", "Please try again in a few seconds."),
            "minutes_used" or "day_cap" => ("Today's talking time on this computer is used", "Please try again in a minute."),
            "ip_day_cap" => ("Today's free time on your network is used", "Please try again in a minute."),
            "not_agreed" => ("Yiddish Desktop needs your OK first", "Please try again."),
            "debugger" => ("Close the debugging tool", "The Yiddish listener does not open while a debugging tool is attached. Close it, then try again."),
            "memory" => ("Yiddish Desktop could not start", "Needs more free memory. Close a few programs, then try again."),
            "update_required" => ("A new version of Yiddish Desktop is needed", "It also updates by itself the next time Yiddish Desktop starts."),
            _ => ("Something went wrong on our side", "Please try again. If it happens again, tell us and we will fix it."),
        };
        Log.Write("dictation problem: " + code);
        // A take that never started leaves the key's gesture waiting for a stop; the next press starts anew.
        _gesture.Reset();
        Notice(T(title), T(text));
        if (code == "update_required") ServerSaidUpdate();
        Report(code);
    }

    /// The program's own problems go to the maker by themselves, once per spell of trouble, the log
    /// cleaned of names first; never a word of the dictation.
    void Report(string code)
    {
        if (!AutoReport.Ours(code) || !AutoReport.Due(S.AutoReports, S.LastAutoReportUtc, DateTime.UtcNow)
            || _listeners.ClientForDoors(S.Listener, false) is not { } client) return;
        S.LastAutoReportUtc = DateTime.UtcNow;
        S.Save();
        _ = client.ReportAsync(code, LogPreview());
    }

    /// The agreement, in a window of its own. An OK is kept, and every client carries it from then on.
    Task<bool> AskAgreement()
    {
        var done = new TaskCompletionSource<bool>();
        _ui.Post(_ =>
        {
            var form = new AgreementForm(changed: S.SplitAgreedSha != "");
            form.FormClosed += (_, _) =>
            {
                if (form.Agreed)
                {
                    var (_, _, sha) = Legal.Shown(L.Lang);
                    S.SplitAgreedSha = sha; S.SplitAgreedLang = L.Lang;
                    S.TermsAccepted = Settings.TermsVersion; S.TermsAcceptedAtUtc = DateTime.UtcNow;
                    S.Save();
                    _listeners.AgreedNow(sha, L.Lang);
                }
                done.TrySetResult(form.Agreed);
            };
            form.Show();
        }, null);
        return done.Task;
    }

    /// The selected word, copied out of the program in front, opens My words with what was heard
    /// for it lately beside it.
    public async void AddWordFromSelection()
    {
        Typer.HeldKey = ShortcutOf(ShortcutActions.Wordbook)?.Vk ?? 0;
        if (WordPick.Clean(await Typer.CopySelection() ?? "") is not { } picked)
        {
            Notice(T("Select a word first"), string.Format(T("Mark the word in any program, then press {0}."), WordbookKey));
            return;
        }
        var (heard, right) = WordPick.Prefill(picked, _history.Items.Select(i => i.Text));
        ShowWindow("words");
        Window.AddWordFrom(heard, right, "key");
    }

    public void InsertAgain(string text, IntPtr where)
    {
        // Back to the window the words were meant for, when it is known.
        if (where != IntPtr.Zero) SetForegroundWindow(where);
        if (Typer.Type(text) == Typer.Result.OnClipboard)
            Notice(T("Your words are on the clipboard"), T("This window runs as administrator, so Windows keeps typed text out of it. Click in it and press Ctrl + V."));
    }

    public void StartVoicePractice() => ShowWindow("help");

    /// A word fixed on Home goes to the maker for training, when the server wrote it and the fix
    /// keeps within the limits.
    public void FixSaved(IReadOnlyList<KeptPiece> book, string said, int at, string wrong, string right)
    {
        var (word, why) = EasyFix.WordAt(book, said, at);
        var to = word == null ? null : EasyFix.CleanTo(word.From, right);
        if (word == null || to == null || _listeners.ClientForDoors(S.Listener, false)?.Pass is not { } pass)
        { Log.Write("fix kept here: " + (why != "" ? why : "not sendable")); return; }
        if (_fixes.Add(word, to, pass.Device, pass.G, DateTime.UtcNow)) _ = _pump.RunAsync();
    }

    /// For a few seconds after words land in another program: Fix brings them to Home to correct.
    void OfferFix(string said)
    {
        var book = EasyFix.Book.Snapshot();
        var chip = new Floating();
        var way = new WayChip(new Look(1f), (char)0xE70F, T("Fix"), "", () => { chip.Close(); ShowWindow(); Window.FixFrom(said, book); })
        { AccessibleDescription = T("Fix a word in what you just said"), Margin = Padding.Empty };
        chip.ClientSize = way.Size;
        chip.Controls.Add(way);
        chip.Location = FixOffer.Place(null, _bar is { Visible: true } b ? b.Bounds : null, Screen.PrimaryScreen.WorkingArea, chip.Size, 8);
        chip.Show();
        var timer = new System.Windows.Forms.Timer { Interval = FixOffer.Seconds * 1000 };
        timer.Tick += (_, _) => { timer.Dispose(); chip.Close(); };
        timer.Start();
    }

    public void PutMicBack()
    {
        S.MicPanelX = S.MicPanelY = null;
        S.Save();
        ShowBar();
    }

    /// The microphone above the taskbar: idle as the settings say, and while talking unless
    /// hidden; wide with the live words while dictating.
    void ShowBar()
    {
        if (!(Busy ? MicBar.ShowWhileTalking(S.MicBarMode) : MicBar.ShowIdle(MicBar.Of(S.MicBarMode, S.ShowMicPanel))))
        { _bar?.Hide(); return; }
        var d = Core.MicButton.For(S.MicButtonSize);
        if (_bar == null || _bar.IsDisposed)
        {
            _bar = new Floating { ContextMenuStrip = new ContextMenuStrip() };
            _barWords = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, AutoEllipsis = true, Font = Ui.F(11) };
            _bar.ContextMenuStrip.Items.Add(T("Hide the button"), null, (_, _) =>
            {
                S.MicBarMode = MicBar.Hidden;
                S.Save();
                ShowBar();
                Notice(T(Core.MicButton.HiddenTitle), KeyName != "" ? string.Format(T(Core.MicButton.HiddenWithKey), KeyName) : T(Core.MicButton.HiddenNoKey));
            });
            _bar.ContextMenuStrip.Items.Add(T("Settings…"), null, (_, _) => ShowWindow("settings"));
            _bar.ContextMenuStrip.Items.Add(T("Put the microphone back above the taskbar"), null, (_, _) => PutMicBack());
            DragBy(_barWords);
            _bar.Controls.Add(_barWords);
        }
        // The small button at this size's ring: 90 units across at scale 1. A press that dragged
        // it is no click.
        _barMic?.Dispose();
        var look = new Look(d.Ring / 90f);
        _barMic = new MicButton(look, () => { if (!_barMoved) ToggleDictation(); _barMoved = false; }, small: true)
            { Dock = L.Rtl ? DockStyle.Right : DockStyle.Left, Style = S.MicButtonStyle, Dims = d };
        DragBy(_barMic);
        _bar.Controls.Add(_barMic);
        var paint = Core.MicButton.Colors(S.MicButtonStyle);
        // Idle it sits on the desktop as the style's tile shows it, the key's name beside it in the
        // Shortcut style; while talking the bar is the style's ring with the live words.
        _bar.BackColor = _barWords!.BackColor = Busy ? Color.FromArgb((int)paint.Ring) : ButtonPick.Desktop(look);
        _barWords.ForeColor = Color.FromArgb((int)paint.Text);
        var key = Core.MicButton.StyleOf(S.MicButtonStyle) == Core.MicButton.Shortcut ? KeyName : "";
        if (!Busy) _barWords.Text = key;
        var size = Busy ? new Size(d.LiveWidth, d.LiveHeight)
            : new Size(d.Ring + (key != "" ? TextRenderer.MeasureText(key, _barWords.Font).Width + 8 : 0), d.Ring);
        var work = Screen.PrimaryScreen.WorkingArea;
        var at = new Point(Math.Min(S.MicPanelX ?? work.Right - size.Width - 24, work.Right - size.Width),
                           Math.Min(S.MicPanelY ?? work.Bottom - size.Height - 8, work.Bottom - size.Height));
        // Out of the way of this program's own window when it is open over the spot.
        _bar.Bounds = new Rectangle(Dodge.Place(new Rectangle(at, size), _window is { Visible: true } w ? w.Bounds : null, work, 8), size);
        _barMic.Set(Busy, 0, T(Busy ? "Finish" : "Start dictating"));
        _bar.Show();
    }

    /// Pressed, moved and let go, any part of the button drags it; where it is let go is where it stays.
    void DragBy(Control c)
    {
        c.MouseDown += (_, e) => { _dragFrom = e.Location; _barFrom = _bar!.Location; _barMoved = false; };
        c.MouseMove += (_, e) =>
        {
            if (e.Button != MouseButtons.Left || e.Location == _dragFrom) return;
            _bar!.Location = new Point(_bar.Left + e.X - _dragFrom.X, _bar.Top + e.Y - _dragFrom.Y);
            _barMoved = true;
        };
        // A click that did not move it leaves it following the taskbar.
        c.MouseUp += (_, _) => { if (_bar!.Location != _barFrom) { S.MicPanelX = _bar.Left; S.MicPanelY = _bar.Top; S.Save(); } };
    }

    void BarWords(string text)
    {
        if (_barWords is not { IsDisposed: false } words) return;
        words.Text = text;
        words.RightToLeft = TypedDirection.Rtl(text, L.Rtl) ? RightToLeft.Yes : RightToLeft.No;
    }

    /// Windows' own short sounds at the start and the end of a take, for those who keep them on.
    void Sound()
    {
        if (S.Sounds) (Busy ? System.Media.SystemSounds.Asterisk : System.Media.SystemSounds.Exclamation).Play();
    }

    /// The program in front, by name, and whether it is this one.
    static string Foreground(out bool ours)
    {
        Native.GetWindowThreadProcessId(Native.GetForegroundWindow(), out uint pid);
        ours = pid == (uint)Environment.ProcessId;
        try { return Process.GetProcessById((int)pid).ProcessName; }
        catch (Exception) { return ""; }
    }

    /// A window that never takes the focus: the words must still go where the cursor was.
    sealed class Floating : Form
    {
        public Floating()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
        }

        protected override bool ShowWithoutActivation => true;

        protected override CreateParams CreateParams
        {
            get
            {
                var p = base.CreateParams;
                p.ExStyle |= 0x08000000;   // WS_EX_NOACTIVATE
                return p;
            }
        }
    }

    [DllImport("user32.dll", SetLastError = true)] static extern bool RegisterHotKey(IntPtr hwnd, int id, uint mods, uint vk);
    [DllImport("user32.dll")] static extern bool UnregisterHotKey(IntPtr hwnd, int id);
    [DllImport("user32.dll")] static extern bool SetForegroundWindow(IntPtr hwnd);
}
