using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Text;
using YiddishDesktop.Core;
using static YiddishDesktop.Tests.UiThread;

namespace YiddishDesktop.Tests;

/// Dictation as the program joins it (issue 8): the program started as Main starts it, the
/// keyboard, microphone and typing of the Windows stand-in, and the server stand-in behind a pass
/// the tests signed with their own key — the stand-in refuses every register, as it must.
[Collection("server")]
public class DictationTests(StandInServer server) : IDisposable
{
    readonly Profile _home = new("YD_TYPED", "YD_MIC_DEVICES", "YD_MIC_WAV", "YD_HOTKEYS", "YD_FOREGROUND_PID");
    readonly TestKey _key = new();
    App? _app;

    string Typed => Path.Combine(_home.Dir, "typed.txt");

    /// The program started in a home of this test's, with these settings on disk and the WAV as what
    /// the microphone hears.
    App Start(string settings, string? foregroundPid = null, string start = "--background")
    {
        Directory.CreateDirectory(Path.Combine(_home.Config, "YiddishDesktop"));
        File.WriteAllText(Path.Combine(_home.Config, "YiddishDesktop", "settings.json"), settings);
        Environment.SetEnvironmentVariable("YD_TYPED", Typed);
        Environment.SetEnvironmentVariable("YD_HOTKEYS", Path.Combine(_home.Dir, "hotkeys"));
        Environment.SetEnvironmentVariable("YD_MIC_DEVICES", "Stand-in microphone");
        Environment.SetEnvironmentVariable("YD_MIC_WAV", Wav(Path.Combine(_home.Dir, "mic.wav")));
        Environment.SetEnvironmentVariable("YD_FOREGROUND_PID", foregroundPid);
        _app = Program.Start([start])!;   // by default a start by Windows: no window over the button
        // The update check by itself, and the accounts' answer, rebuild an open window: the first is
        // not made, the second waited for, so no page is rebuilt under the test.
        _app.S.AutoUpdates = false;
        if (start != "--background") Until(() => _app.AccountsVisible);
        return _app;
    }

    /// On the tests' WinForms thread; the program is quit on it at the end.
    void Run(Action test) => UiThread.Run(() =>
    {
        try { test(); }
        finally { _app?.Quit(); Program.ReleaseOneCopyLock(); }
    });

    public void Dispose() => _home.Dispose();

    /// Three spoken-like bursts between silences (as stubs/start.sh makes), about four seconds; with
    /// longer silences, each burst is a piece of its own.
    static string Wav(string path, int silence = 8000)
    {
        var s = new List<short>();
        for (int burst = 0; burst < 3; burst++)
        {
            s.AddRange(new short[silence]);
            int n = (int)(16000 * (0.4 + 0.2 * burst));
            for (int i = 0; i < n; i++)
                s.Add((short)(6000 * Math.Sin(Math.PI * i / n) * Math.Sin(2 * Math.PI * (180 + 40 * burst) * i / 16000)));
        }
        s.AddRange(new short[16000]);
        var pcm = s.SelectMany(BitConverter.GetBytes).ToArray();
        using var w = new BinaryWriter(File.Create(path));
        w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + pcm.Length); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(16000); w.Write(32000); w.Write((short)2); w.Write((short)16);
        w.Write(Encoding.ASCII.GetBytes("data")); w.Write(pcm.Length); w.Write(pcm);
        return path;
    }

    /// The tray's thread is this one: its posted work runs while the test waits.
    static void Until(Func<bool> done, int seconds = 30)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!done())
        {
            // The program's log says how far it got.
            if (DateTime.UtcNow > end) throw new TimeoutException("waited " + seconds + " s; log:\n" + (File.Exists(Log.FilePath) ? File.ReadAllText(Log.FilePath) : ""));
            Application.DoEvents();
            Thread.Sleep(20);
        }
    }

    static void Pump(int ms)
    {
        var end = DateTime.UtcNow.AddMilliseconds(ms);
        Until(() => DateTime.UtcNow > end);
    }

    static void Click(Control c, EventArgs? e = null) =>
        typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(c, [e ?? EventArgs.Empty]);

    static T Field<T>(App app, string name) =>
        (T)typeof(App).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(app)!;

    static void Keys(string lines) => File.AppendAllText(Environment.GetEnvironmentVariable("YD_KEYS")!, lines);

    /// The slot the settings choose, served by a split client that holds a pass the test signed for
    /// this device: the product's key stays the maker's, the client checks against the test's.
    SplitClient Behind(App app)
    {
        var slot = Slot(app);
        var started = slot.Task;
        if (started != null) Until(() => started.IsCompleted);
        var client = Client(slot);
        var listener = SplitListener.Server(client);
        var load = Task.Run(() => listener.LoadAsync());
        Until(() => load.IsCompleted);
        load.GetAwaiter().GetResult();
        slot.Client = client;
        slot.Listener = listener;
        slot.State = Listeners.PcState.Ready;
        return client;
    }

    static Listeners.SplitSlot Slot(App app) => Field<Listeners>(app, "_listeners").SplitOf(app.S.Listener);

    SplitClient Client(Listeners.SplitSlot slot, string? at = null)
    {
        var device = "test-" + Guid.NewGuid().ToString("n");
        var kind = slot.ServerOnly ? "sound" : "pc";
        return new SplitClient(at ?? server.Base, device, _key.Public, BuildInfo.Version, null,
            SplitPass.Read(_key.Pass(device, slot.Model, kind), _key.Public), slot.Model, kind);
    }

    static string Agreed => $"\"SplitAgreedSha\":\"{Legal.Shown("en").Sha}\",\"Language\":\"en\"";

    [Fact]
    public void A_tap_on_the_key_dictates_until_the_next_and_types_what_the_server_heard()
    {
        Run(() =>
        {
            var app = Start("{" + Agreed + ",\"Listener\":\"server\",\"KeyDictate\":\"RightCtrl\",\"Sounds\":false}");
            Behind(app);
            var partial = new List<string>();
            var typed = new List<string>();
            int ended = 0;
            app.PartialSeen += partial.Add;
            app.TextTyped += typed.Add;
            app.DictationEnded += () => ended++;

            Keys("down 0xA3\nup 0xA3\n");
            Until(() => app.Busy);
            Until(() => typed.Count >= 1);            // the WAV's words, heard and typed
            Keys("down 0xA3\nup 0xA3\n");
            Until(() => ended == 1);

            var said = app.History.Items[0].Text;
            Assert.Matches("[א-ת]", said);
            Assert.Equal(string.Join("", typed).Trim(), said);
            Assert.Equal(said + " ", File.ReadAllText(Typed, Encoding.UTF8));   // and a space after it
            Assert.NotEmpty(partial);
            Assert.False(app.Busy);
            Assert.InRange(app.S.UsedSecondsDay, 1, 30);
            Assert.Equal(UsageStats.CountWords(said), app.S.Usage.Today(DateTime.Now));
        });
    }

    [Fact]
    public void The_first_press_asks_for_the_agreement_and_only_an_OK_is_kept_and_carried()
    {
        Run(() =>
        {
            var app = Start("{\"Listener\":\"server\",\"KeyDictate\":\"RightCtrl\",\"Language\":\"en\",\"Sounds\":false}");
            var client = Behind(app);
            void Answer(string button)
            {
                Until(() => Application.OpenForms.OfType<AgreementForm>().Any());
                var form = Application.OpenForms.OfType<AgreementForm>().Single();
                All(form).OfType<Button>().Single(b => b.Text == button).PerformClick();
            }

            Keys("down 0xA3\nup 0xA3\n");
            Answer("Not now");
            Pump(500);
            Assert.False(app.Busy);
            Assert.Equal("", app.S.SplitAgreedSha);
            Assert.Null(client.Agreed);
            Assert.Contains("dictation problem: not_agreed", File.ReadAllText(Log.FilePath));

            Keys("down 0xA3\nup 0xA3\n");
            Answer("I agree");
            Until(() => app.Busy);
            var sha = Legal.Shown("en").Sha;
            Assert.Equal((sha, "en"), (app.S.SplitAgreedSha, app.S.SplitAgreedLang));
            Assert.Equal(Settings.TermsVersion, app.S.TermsAccepted);
            Assert.Equal((sha, "en"), client.Agreed);
            Assert.Contains(sha, File.ReadAllText(Path.Combine(_home.Config, "YiddishDesktop", "settings.json")));
            app.ToggleDictation();
            Until(() => !app.Busy);
        });
    }

    [Fact]
    public void Combinations_are_Windows_hotkeys_single_keys_go_by_the_gesture_and_the_again_key_types_the_last_words()
    {
        Run(() =>
        {
            var app = Start("{" + Agreed + ",\"Listener\":\"server\",\"KeyDictate\":\"RightCtrl\",\"KeyAgain\":\"F8\",\"KeyStyle\":\"hold\",\"Sounds\":false}");
            Behind(app);
            // Win+Shift+Y and Win+Alt+Y, with MOD_NOREPEAT; the single keys are not Windows'.
            var hotkeys = File.ReadAllLines(Path.Combine(_home.Dir, "hotkeys"));
            Assert.Equal(new[] { "2 0x400C 0x59", "3 0x4009 0x59" }, hotkeys.OrderBy(l => l));

            // Hold: talking while the key is down, finished when it comes up.
            Keys("down 0xA3\n");
            Until(() => app.Busy);
            Pump(600);
            Assert.True(app.Busy);
            Keys("up 0xA3\n");
            Until(() => !app.Busy);

            // Trying a shortcut only says which action it reached.
            var reached = new List<string>();
            app.ShortcutTested += reached.Add;
            app.TestingAction = ShortcutActions.Dictate;
            Keys("down 0xA3\nup 0xA3\n");
            Until(() => reached.Count == 1);
            Assert.Equal(ShortcutActions.Dictate, reached[0]);
            Pump(300);
            Assert.False(app.Busy);
            app.TestingAction = null;

            // The again key: the newest dictation with words, typed where the cursor is.
            app.History.Add(DateTime.Now.AddMinutes(-5), "ערשטע");
            app.History.Add(DateTime.Now, "לעצטע ווערטער");
            File.WriteAllText(Typed, "");
            Keys("down 0x77\nup 0x77\n");
            Until(() => File.ReadAllText(Typed, Encoding.UTF8) != "");
            Assert.Equal("לעצטע ווערטער", File.ReadAllText(Typed, Encoding.UTF8));
        });
    }

    [Fact]
    public void Words_typed_into_another_program_offer_Fix_and_a_fixed_word_goes_to_the_server()
    {
        using var other = System.Diagnostics.Process.Start("sleep", "60")!;   // the program in front
        try
        {
            Run(() =>
            {
                var app = Start("{" + Agreed + ",\"Listener\":\"server\",\"Sounds\":false}", other.Id.ToString());
                Behind(app);
                app.ToggleDictation();
                Until(() => app.History.Items.Count == 0 && app.Busy);
                Pump(4500);                                 // the WAV, said
                app.ToggleDictation();
                Until(() => !app.Busy);
                var said = app.History.Items[0].Text;

                var chip = Application.OpenForms.Cast<Form>().Single(f => All(f).OfType<WayChip>().Any());
                Click(All(chip).OfType<WayChip>().Single());
                Until(() => Application.OpenForms.OfType<AppWindow>().Any(w => w.Visible));
                Until(() => All(Application.OpenForms.OfType<AppWindow>().Single()).OfType<TextBox>().Any(t => t.Text == said));

                // Remembered on Home, the fix of the first word goes to the server under the test's pass.
                app.FixSaved(EasyFix.Book.Snapshot(), said, 0, said.Split(' ')[0], "פאררעכט");
                Until(() => File.ReadAllText(Log.FilePath).Contains("fix sent 1"));
            });
        }
        finally { other.Kill(); }
    }

    [Fact]
    public void The_mic_above_the_taskbar_shows_as_set_widens_while_talking_is_dragged_and_goes_back_in_place()
    {
        Run(() =>
        {
            var app = Start("{" + Agreed + ",\"Listener\":\"server\",\"MicBarMode\":\"always\",\"MicButtonSize\":\"large\",\"MicButtonStyle\":\"dark\",\"MicPanelX\":40,\"MicPanelY\":50,\"Sounds\":false}");
            Behind(app);
            var bar = Field<Form>(app, "_bar");
            var large = Core.MicButton.For(Core.MicButton.Large);
            Assert.True(bar.Visible);
            Assert.Equal(new Rectangle(40, 50, large.Ring, large.Ring), bar.Bounds);

            // Painted in its style: the Dark ring, not Blue's white one.
            Color Ring()
            {
                var mic = All(bar).OfType<MicButton>().Single();
                using var art = new Bitmap(mic.Width, mic.Height);
                using (var g = Graphics.FromImage(art))
                    typeof(Control).GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(mic, [new PaintEventArgs(g, mic.ClientRectangle)]);
                return art.GetPixel(mic.Width / 2, large.RingEdge / 2 + 1);
            }
            Assert.Equal(Color.FromArgb(unchecked((int)Core.MicButton.Colors(Core.MicButton.Dark).Ring)), Ring());
            // With the shortcut, the key's name beside it.
            app.S.MicButtonStyle = Core.MicButton.Shortcut;
            app.SettingsChanged();
            Assert.Equal(app.KeyName, All(bar).OfType<Label>().Single().Text);
            Assert.True(bar.Width > large.Ring);
            app.S.MicButtonStyle = Core.MicButton.Dark;
            app.SettingsChanged();

            // Dragged by its button, it stays where it is let go and does not dictate.
            var button = All(bar).OfType<MicButton>().Single();
            void Mouse(string what, int x, int y) => typeof(Control).GetMethod("OnMouse" + what, BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(button, [new MouseEventArgs(MouseButtons.Left, what == "Move" ? 0 : 1, x, y, 0)]);
            Mouse("Down", 10, 10);
            Mouse("Move", 40, 25);
            Mouse("Up", 40, 25);
            Click(button);
            // A right-click is for its menu only.
            Click(button, new MouseEventArgs(MouseButtons.Right, 1, 10, 10, 0));
            Pump(300);
            Assert.False(app.Busy);
            Assert.Equal((70, 65), (app.S.MicPanelX!.Value, app.S.MicPanelY!.Value));
            Assert.Equal(new Point(70, 65), bar.Location);

            // Its button starts a take and the next click on it finishes it.
            Click(All(bar).OfType<MicButton>().Single());
            Until(() => app.Busy);
            Assert.Equal(new Size(large.LiveWidth, large.LiveHeight), bar.Size);
            Until(() => All(bar).OfType<Label>().Single().Text != "");
            Click(All(bar).OfType<MicButton>().Single());
            Until(() => !app.Busy);
            Assert.Equal(new Size(large.Ring, large.Ring), bar.Size);

            var work = Screen.PrimaryScreen.WorkingArea;
            app.PutMicBack();
            Assert.Null(app.S.MicPanelX);
            Assert.Equal(new Point(work.Right - large.Ring - 24, work.Bottom - large.Ring - 8), bar.Location);

            app.S.MicBarMode = MicBar.Hidden;
            app.SettingsChanged();
            Assert.False(bar.Visible);
        });
    }

    static AppWindow Window => Application.OpenForms.OfType<AppWindow>().Single(w => w.Visible);

    static void ClickPill(string text)
    {
        Application.DoEvents();
        All(Window).OfType<Pill>().First(p => p.Text == text).PerformClick();
        Application.DoEvents();
    }

    static string Says() { Application.DoEvents(); return UiThread.Says(Window); }

    // Jobs 24 and 7: a key saved in Settings is tried once, then it dictates again.
    [Fact]
    public void A_shortcut_saved_and_tried_works_again_as_the_dictation_key()
    {
        Run(() =>
        {
            var app = Start("{" + Agreed + ",\"Listener\":\"server\",\"Sounds\":false}", start: "--after-update");
            Behind(app);
            Window.ShowSettings("shortcuts");
            ClickPill("Change");
            ClickPill("F9");
            if (Says().Contains("Use F9")) ClickPill("Use F9");
            Assert.Contains("Press F9 now to try it.", Says());
            Keys("down 0x78\nup 0x78\n");
            Until(() => Says().Contains("It works."));
            Assert.Null(app.TestingAction);

            Keys("down 0x78\nup 0x78\n");
            Until(() => app.Busy);
            app.ToggleDictation();
            Until(() => !app.Busy);
        });
    }

    // Jobs 7, 13 and 18: what a take types at its end, in Word (a letter: a full stop at the end).
    [Fact]
    public void A_take_types_all_it_heard_from_the_press_on_then_the_stop_and_the_space_and_no_space_after_a_line_break_which_a_scratch_keeps()
    {
        var word = Path.Combine(_home.Dir, "winword");
        File.Copy("/bin/sleep", word);
        using var other = System.Diagnostics.Process.Start(word, "60")!;   // Word in front
        try
        {
            Run(() =>
            {
                var app = Start("{" + Agreed + ",\"Listener\":\"server\",\"Sounds\":false,\"FixButton\":false}", other.Id.ToString());
                Behind(app);
                string Take()
                {
                    File.WriteAllText(Typed, "");
                    app.ToggleDictation();
                    // A busy machine: the tray's thread is held while the engine takes the take.
                    Thread.Sleep(1500);
                    Pump(3500);
                    app.ToggleDictation();
                    Until(() => !app.Busy);
                    Pump(300);
                    return File.ReadAllText(Typed, Encoding.UTF8);
                }

                var words = Take();
                var said = app.History.Items[0].Text;
                Assert.Equal(3, said.TrimEnd('.').Split(' ').Length);        // every burst, the first too
                Assert.Equal(said.TrimEnd('.') + ". ", words);

                app.S.CmdNewLine = said.TrimEnd('.').Split(' ')[2];
                var broken = Take();
                Assert.Equal(string.Join(" ", said.Split(' ').Take(2)) + "\n", broken);

                // Three pieces: a line break, words, and the scratch word that erases them; the line
                // break stays.
                Wav(Environment.GetEnvironmentVariable("YD_MIC_WAV")!, silence: 12800);
                app.S.CmdNewLine = app.S.CmdScratch = "x";
                var pieces = System.Text.RegularExpressions.Regex.Matches(Take(), "[א-ת]+");
                Assert.Equal(3, pieces.Count);
                (app.S.CmdNewLine, app.S.CmdScratch) = (pieces[0].Value, pieces[2].Value);
                var scratched = Take();
                Assert.Equal("\n", scratched.Aggregate("", (t, c) => c == '\b' ? t[..^1] : t + c));
            });
        }
        finally { other.Kill(); }
    }

    /// One take of the WAV, started and finished as the mic button does.
    static void Take(App app)
    {
        app.ToggleDictation();
        Pump(4500);
        app.ToggleDictation();
        Until(() => !app.Busy);
    }

    // Jobs 40, 16 and 22: the usage asked for after a take: the minutes under the rail, kept when
    // the server is out of reach, and the server's defaults that come with it.
    [Fact]
    public void After_a_take_the_rail_shows_the_minutes_and_the_servers_defaults_offer_what_it_hears_and_share_my_words()
    {
        Run(() =>
        {
            var app = Start("{" + Agreed + ",\"Listener\":\"server\",\"Sounds\":false}", start: "--after-update");
            var reached = Behind(app);
            void AddWord(string heard, string written)
            {
                Window.ShowPage("words");
                var boxes = All(Window).OfType<TextBox>().ToList();
                (boxes[0].Text, boxes[1].Text) = (heard, written);
                ClickPill("Add");
            }
            // Learn spaces its syncs two minutes apart in the process: an earlier sync is not this one's.
            void SyncsFree()
            {
                typeof(Learn).GetField("_last", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, DateTime.MinValue);
                typeof(Learn).GetField("_queued", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, 0);
            }
            AddWord("סאטמער", "סאטמאר");
            Window.ShowSettings("writing");
            Assert.DoesNotContain("What it hears", Says());

            SyncsFree();
            Take(app);
            Until(() => app.HearsOffered && app.S.WordsRev > 0);   // the word went to v1/split/words
            // Once the server lets words be shared, one added with no take after it goes too.
            var rev = app.S.WordsRev;
            SyncsFree();
            AddWord("קיגל", "קוגל");
            Until(() => app.S.WordsRev > rev);
            Until(() => All(Window).OfType<Label>().Any(l => l.Text.EndsWith(" free minutes left")));
            Click(All(Window).OfType<Label>().First(l => l.Text.EndsWith(" free minutes left")));
            Assert.Contains("free minutes left on this computer", Says());
            // Refresh with the server out of reach keeps what it last said.
            Slot(app).Client = Client(Slot(app), "https://127.0.0.1:1/");
            ClickPill("Refresh");
            Until(() => !Says().Contains("Checking…"));
            Assert.Contains("free minutes left on this computer", Says());
            Slot(app).Client = reached;
            Window.ShowSettings("writing");
            Assert.Contains("What it hears", Says());
            ClickPill("English");
            try
            {
                File.WriteAllText(Typed, "");
                Take(app);
                Assert.Matches("^[a-z]+( [a-z]+)*[.]? $", File.ReadAllText(Typed, Encoding.UTF8));
            }
            finally { SplitClient.Hears = ""; }
        });
    }

    // Jobs 26 and 27: each microphone's level moves its bar, so a working one is never taken for a
    // silent one, and three seconds of it are judged and played back as a WAV.
    [Fact]
    public void The_microphone_page_shows_the_level_and_its_test_plays_back_what_it_heard()
    {
        Run(() =>
        {
            Start("{" + Agreed + ",\"Sounds\":false}", start: "--after-update");
            Window.ShowSettings("microphone");
            Until(() => All(Window).OfType<LevelBar>().Any(b => b.Value > 0));
            Pump(5500);
            Assert.DoesNotContain("We don't hear anything", Says());
            ClickPill("Test: record 3 seconds");
            Until(() => Says().Contains("We hear you clearly."));
            var wav = (byte[])typeof(AppWindow).GetField("_lastTestWav", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(Window)!;
            Assert.Equal("RIFF", Encoding.ASCII.GetString(wav, 0, 4));
        });
    }

    // Job 22: recordings deleted while a sync waits on the server still reset the words sent.
    [Fact]
    public async Task A_reset_asked_for_while_a_sync_is_under_way_is_kept()
    {
        var held = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        held.Start();
        var device = "test-" + Guid.NewGuid().ToString("n");
        var client = new SplitClient($"https://127.0.0.1:{((System.Net.IPEndPoint)held.LocalEndpoint).Port}/", device, _key.Public,
            BuildInfo.Version, saved: SplitPass.Read(_key.Pass(device, "v7b"), _key.Public));
        var s = new Settings { WordsSent = new() { ["סאטמער"] = "סאטמאר" } };
        var sync = Learn.Sync(s, "pc", client);   // sends the word's remove
        using (await held.AcceptTcpClientAsync())
            Learn.Deleted(s);
        await sync;   // the server hung up: nothing was answered
        held.Stop();
        Assert.True(s.WordsResetDue);
    }

    // Job 31: a crash is reported at the next start, once the listener it starts with is up.
    [Fact]
    public void A_crash_is_reported_by_itself_at_the_next_start()
    {
        Run(() =>
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Log.CrashFlag)!);
            File.WriteAllText(Log.CrashFlag, DateTime.UtcNow.ToString("o"));
            var app = Start("{" + Agreed + ",\"Listener\":\"server\",\"Sounds\":false}");
            Assert.False(File.Exists(Log.CrashFlag));
            // The listener at start registers and is refused; the tray's thread waits, as if it
            // had got its pass, here one of the tests' own.
            var slot = Slot(app);
            slot.Task!.Wait();
            var client = slot.Client = Client(slot);
            Until(() => client.LastReportRef != "");
            Assert.NotNull(app.S.LastAutoReportUtc);
        });
    }

    // Job 37, behind the pass: once saved, the card says where we'll write, and no wait is left under it.
    [Fact]
    public void Stay_in_touch_saved_says_where_we_write_and_nothing_more()
    {
        Run(() =>
        {
            var app = Start("{" + Agreed + ",\"Listener\":\"server\",\"Sounds\":false}", start: "--after-update");
            Behind(app);
            Window.ShowPage("help");
            All(Window).OfType<TextBox>().Single(t => t.Controls.OfType<Label>().Any(l => l.Text == "Phone or e-mail")).Text = "me@example.com";
            ClickPill("Keep me posted");
            Until(() => Says().Contains("We'll write to m***@example.com."));
            Assert.DoesNotContain("One moment…", Says());
        });
    }

    // Job 25: a double tap listens until the next double tap; a tap the gesture throws away ends quietly.
    [Fact]
    public void A_double_tap_dictates_until_the_next_and_a_take_the_gesture_throws_away_ends_quietly()
    {
        Run(() =>
        {
            var app = Start("{" + Agreed + ",\"Listener\":\"server\",\"KeyDictate\":\"RightCtrl\",\"KeyStyle\":\"double\",\"Sounds\":false}");
            Behind(app);
            int ended = 0;
            app.DictationEnded += () => ended++;

            Keys("down 0xA3\nup 0xA3\n");                 // one tap: waits for a second, then is thrown away
            Until(() => ended == 1);
            Assert.Null(app.S.FirstUseUtc);                 // first used at the first take that types words
            foreach (var k in new[] { "down", "up", "down", "up" }) { Keys(k + " 0xA3\n"); Pump(k == "down" ? 80 : 150); }
            Until(() => app.Busy);
            Pump(4500);
            Assert.True(app.Busy);
            Keys("down 0xA3\nup 0xA3\ndown 0xA3\nup 0xA3\n");
            Until(() => ended >= 2 && !app.Busy);
            Pump(1000);
            Assert.Matches("[א-ת]", app.History.Items[0].Text);
            Assert.NotNull(app.S.FirstUseUtc);
            Assert.DoesNotContain("dictation problem", File.ReadAllText(Log.FilePath));
        });
    }
}
