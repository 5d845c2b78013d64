using System.Reflection;
using System.Windows.Forms;
using YiddishDesktop.Core;

namespace YiddishDesktop.Tests;

/// The program as Main starts it (Program.Start, then the tray App and its window), one test per
/// job of issue 7. Each runs on the tests' WinForms thread, in a fresh profile. The split server is
/// not reached (no pass without the maker's key), so the calls behind the pass end as the window words it.
public class AppTests
{
    readonly List<App> _running = [];

    App Start(params string[] args)
    {
        var app = Program.Start(args)!;
        _running.Add(app);
        return app;
    }

    void Stop(App app)
    {
        app.Quit();
        Program.ReleaseOneCopyLock();
        _running.Remove(app);
    }

    App Restart(App app, params string[] args) { Stop(app); return Start(args); }

    /// On the tests' WinForms thread, in a profile of the test's own; what it started is quit at the end.
    void Run(Action test)
    {
        using var profile = new Profile();
        UiThread.Run(() =>
        {
            try { test(); }
            finally { foreach (var app in _running.ToList()) Stop(app); }
        });
    }

    static string Data => Environment.GetEnvironmentVariable("XDG_DATA_HOME")!;

    static AppWindow? Shown => Application.OpenForms.OfType<AppWindow>().FirstOrDefault(w => w.Visible);

    /// Every text the open window shows, once what the page posted to itself has run.
    static string Says() { Application.DoEvents(); return UiThread.Says(Shown!); }

    static void Click(string text)
    {
        Application.DoEvents();
        UiThread.All(Shown!).OfType<Pill>().First(p => p.Text == text).PerformClick();
        Application.DoEvents();
    }

    /// The tray's menu, as it is built when it opens.
    static ToolStripItemCollection Menu(App app)
    {
        app.RebuildMenu();
        return ((ContextMenuStrip)typeof(App).GetField("_menu", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(app)!).Items;
    }

    // Job 1
    [Fact]
    public void A_start_by_Windows_waits_by_the_clock_and_a_second_copy_leaves()
    {
        Run(() =>
        {
            Start("--background");
            Assert.Null(Shown);
            Assert.Null(Program.Start([]));
        });
    }

    // Job 2
    [Fact]
    public void Uninstall_removes_the_earlier_copy_and_starts_nothing()
    {
        Run(() =>
        {
            var old = Directory.CreateDirectory(Path.Combine(Data, "Programs", "Yiddish Desktop")).FullName;
            Assert.Null(Program.Start(["--uninstall"]));
            Assert.False(Directory.Exists(old));

            // Velopack's hook before the uninstall ends the program still running.
            var running = Path.Combine(Environment.GetEnvironmentVariable("HOME")!, "YiddishDesktop");
            File.Copy("/bin/sleep", running);
            using var copy = System.Diagnostics.Process.Start(running, "60")!;
            try
            {
                Installer.BeforeUninstall();
                Assert.True(copy.WaitForExit(5000));
            }
            finally { if (!copy.HasExited) copy.Kill(); }
        });
    }

    // Job 3
    [Fact]
    public void Until_the_terms_are_agreed_a_persons_start_only_waits_then_it_opens_the_window()
    {
        Run(() =>
        {
            var app = Start();
            Assert.Null(Shown);
            app.S.SplitAgreedSha = Legal.Shown("en").Sha;
            app.S.Save();
            Restart(app);
            Assert.NotNull(Shown);
        });
    }

    // Job 4
    [Fact]
    public void The_window_opens_moves_between_pages_and_closing_only_hides_it()
    {
        Run(() =>
        {
            var app = Start("--after-update");
            var w = Shown!;
            foreach (var (page, title) in new[] { ("words", "My words"), ("history", "History"), ("settings", "Shortcuts"),
                         ("help", "Learn the commands"), ("plan", "Minutes & plan"), ("home", "Try it here") })
            {
                w.ShowPage(page);
                Assert.Contains(title, Says());
            }
            w.Close();
            Assert.Null(Shown);
            Assert.False(w.IsDisposed);
            Assert.True(app.S.WindowNoteShown);
        });
    }

    // Job 5
    [Fact]
    public void The_first_start_of_a_new_version_says_what_is_new()
    {
        Run(() =>
        {
            var settings = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "YiddishDesktop");
            Directory.CreateDirectory(settings);
            File.WriteAllText(Path.Combine(settings, "settings.json"), "{\"SeenVersion\":\"0.13.3\",\"FirstUseUtc\":\"2026-01-01T00:00:00Z\",\"Language\":\"en\"}");
            var app = Start("--after-update");
            Application.DoEvents();
            Assert.Contains(Application.OpenForms.Cast<Form>(), f => f.GetType().Name == "BalloonWindow"
                && f.Text.StartsWith(WhatsNew.For("0.13.3", BuildInfo.Version, true)!.Lines[0]));
            Assert.Equal(BuildInfo.Version, app.S.SeenVersion);
        });
    }

    // Job 6
    [Fact]
    public void Quit_from_the_tray_closes_the_window_and_marks_a_clean_exit()
    {
        Run(() =>
        {
            var app = Start("--after-update");
            var w = Shown!;
            Menu(app).OfType<ToolStripMenuItem>().Last().PerformClick();
            _running.Remove(app);
            Program.ReleaseOneCopyLock();
            Assert.True(w.IsDisposed);
            Assert.False(UpdateState.Load(Updater.StatePath).Running);
        });
    }

    // Job 10
    [Fact]
    public void The_tray_lists_the_dictations_of_the_last_hour()
    {
        Run(() =>
        {
            var app = Start();
            app.History.Add(DateTime.Now.AddHours(-2), "נעכטן");
            app.History.Add(DateTime.Now, "גוט מארגן");
            var recent = Menu(app).OfType<ToolStripMenuItem>().Single(i => i.Text == "Recent dictations").DropDownItems;
            Assert.Equal([string.Format("Copy  {0}  {1}", DateTime.Now.ToString("H:mm"), "גוט מארגן")], recent.Cast<ToolStripItem>().Select(i => i.Text));
        });
    }

    // Jobs 13, 14 and 18: what the Writing settings and the snippets card store, through SettingsChanged
    [Fact]
    public void Writing_settings_commands_and_snippets_outlast_a_restart()
    {
        Run(() =>
        {
            var app = Start();
            app.S.CleanUp = false;
            app.S.CmdNewLine = "נייע צייל";
            app.S.Snippets.Add(new Snippet { Say = "מיין אדרעס", Text = "1 Main St" });
            app.SettingsChanged();
            var s = Restart(app).S;
            Assert.False(s.CleanUp);
            Assert.Equal("נייע צייל", s.CmdNewLine);
            Assert.Equal("1 Main St", Assert.Single(s.Snippets).Text);
        });
    }

    // Job 16
    [Fact]
    public void What_it_hears_goes_to_the_server_calls_when_the_server_offers_it()
    {
        Run(() =>
        {
            var app = Start();
            app.S.ServerHears = true;
            app.SetHears("en");
            Assert.Equal("en", SplitClient.Hears);
            Assert.Equal("en", Restart(app).HearsPick);
            SplitClient.Hears = "";
        });
    }

    // Jobs 20 and 21 (an import ends in the same SaveMyWords)
    [Fact]
    public void My_words_are_kept_and_listed()
    {
        Run(() =>
        {
            var app = Start("--after-update");
            app.SaveMyWords("סאטמער = סאטמאר");
            app = Restart(app, "--after-update");
            Assert.Equal("סאטמער = סאטמאר", app.S.MyWords);
            Shown!.ShowPage("words");
            Assert.Contains("Your words (1)", Says());
            // A row clicked opens its word to be changed.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(UiThread.All(Shown!).OfType<WordRow>().Single(), [EventArgs.Empty]);
            Application.DoEvents();
            Assert.Equal(["סאטמער", "סאטמאר"], UiThread.All(Shown!).OfType<TextBox>().Take(2).Select(b => b.Text));
            Assert.Contains("Save", Says());
        });
    }

    // Job 23
    [Fact]
    public void History_is_kept_as_long_as_chosen_shown_by_day_and_cleared()
    {
        Run(() =>
        {
            var app = Start("--after-update");
            app.History.Add(DateTime.Now, "א גוטן טאג");
            app.SetHistoryDays(30);
            app = Restart(app, "--after-update");
            Assert.Equal(30, app.S.HistoryDays);
            Shown!.ShowPage("history");
            Assert.Contains("א גוטן טאג", Says());
            Click("Clear history");
            Click("Yes, clear it all");
            Assert.DoesNotContain("א גוטן טאג", Says());     // gone from the page at once
            Assert.Contains("History cleared.", Says());
            Assert.Empty(Restart(app).History.Items);
            Assert.False(File.Exists(Path.Combine(Data, "YiddishDesktop", "history.dat")));
        });
    }

    // Job 24
    [Fact]
    public void A_shortcut_Windows_keeps_is_refused_and_a_free_one_is_saved_until_back_to_the_defaults()
    {
        Run(() =>
        {
            var app = Start();
            var mine = ShortcutSpec.Parse("Ctrl+Shift+Space")!;
            Assert.Equal("windows", app.TryShortcut(ShortcutActions.Dictate, ShortcutSpec.Parse("Win+D")!));
            Assert.Null(app.TryShortcut(ShortcutActions.Dictate, mine));
            Assert.True(app.SetShortcut(ShortcutActions.Dictate, mine));
            app = Restart(app);
            Assert.Equal(mine, app.ShortcutOf(ShortcutActions.Dictate));
            Assert.Equal("Ctrl + Shift + Space", app.KeyName);
            app.ResetShortcuts();
            Assert.Equal(ShortcutActions.Default(ShortcutActions.Dictate), app.ShortcutOf(ShortcutActions.Dictate));
        });
    }

    // Job 25
    [Fact]
    public void The_way_the_key_works_is_stored_and_explained()
    {
        Run(() =>
        {
            var app = Start("--after-update");
            app.Style = KeyStyle.Hold;
            Assert.Equal("hold", app.S.KeyStyle);
            Shown!.ShowSettings("shortcuts");
            Assert.Contains(KeyGesture.HowLine(KeyStyle.Hold), Says());
        });
    }

    // Job 26
    [Fact]
    public void A_microphone_unplugged_leaves_the_microphone_page()
    {
        var was = Environment.GetEnvironmentVariable("YD_MIC_DEVICES");
        Run(() =>
        {
            try
            {
                // The stand-in's devices file: writing it plugs and unplugs.
                var mics = Path.Combine(Environment.GetEnvironmentVariable("HOME")!, "mics");
                File.WriteAllText(mics, "Desk mic\nHeadset\n");
                Environment.SetEnvironmentVariable("YD_MIC_DEVICES", mics);
                var app = Start("--after-update");
                Shown!.ShowSettings("microphone");
                // Windows' choice and one row a microphone.
                int Rows() { Application.DoEvents(); return UiThread.All(Shown!).OfType<Option>().Count(); }
                Assert.Equal(3, Rows());

                // Windows' WM_DEVICECHANGE, as the tray's hidden window receives it (the page also
                // looks by itself every two seconds).
                var hidden = (HotkeyWindow)typeof(App).GetField("_hotkeys", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(app)!;
                var told = 0;
                hidden.DevicesChanged += () => told++;
                Thread.Sleep(1000);   // the stand-in looks at the file four times a second: it has seen it
                File.WriteAllText(mics, "Desk mic\n");
                for (var end = DateTime.Now.AddSeconds(10); (Rows() != 2 || told == 0) && DateTime.Now < end;) Thread.Sleep(20);
                Assert.NotEqual(0, told);
                Assert.Equal(2, Rows());
            }
            finally { Environment.SetEnvironmentVariable("YD_MIC_DEVICES", was); }
        });
    }

    // Job 29
    [Fact]
    public void Start_with_Windows_writes_and_removes_the_Run_entry()
    {
        Run(() =>
        {
            var app = Start();
            Assert.True(app.S.StartWithWindows);
            Assert.EndsWith("\" --background", Settings.RunValue());   // on from the first start, not the first click
            app.S.StartWithWindows = false;
            app.SettingsChanged();
            Assert.Null(Settings.RunValue());
        });
    }

    // Job 30
    [Fact]
    public void Yiddish_rebuilds_the_window_and_the_tray_and_stays_after_a_restart()
    {
        Run(() =>
        {
            var app = Start("--after-update");
            app.SetLanguage("yi");
            Shown!.ShowPage("history");
            Assert.Contains("היסטאריע", Says());
            Assert.Equal("פארמאכן", Menu(app).OfType<ToolStripMenuItem>().Last().Text);
            Restart(app);
            Assert.Equal("yi", L.Lang);
            L.Lang = "en";
        });
    }

    // Job 33
    [Fact]
    public void Delete_my_recordings_without_a_pass_says_nothing_was_deleted_yet()
    {
        Run(() =>
        {
            Start("--after-update");
            Shown!.ShowSettings("privacy");
            Click("Delete my recordings");
            Click("Delete");
            Assert.Contains("No connection right now, so nothing was deleted yet.", Says());
        });
    }

    // Job 34
    [Fact]
    public void The_log_is_shown_without_the_user_name_refused_by_the_server_and_saved_instead()
    {
        Run(() =>
        {
            Log.Write("settings read: " + Path.Combine(Environment.GetEnvironmentVariable("HOME")!, Environment.UserName, "x.json"));
            var app = Start("--after-update");
            Assert.DoesNotContain(Environment.UserName, app.LogPreview());
            Shown!.ShowPage("help");
            Click("Send the log");
            Click("Send");
            Assert.Contains("We couldn't send it right now.", Says());
            Click("Save a copy");
            var copy = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Yiddish Desktop log.txt");
            Assert.Contains("settings read", File.ReadAllText(copy));
            File.Delete(copy);
        });
    }

    // Job 35
    [Fact]
    public void Contact_support_opens_the_help_page_on_the_log_to_send()
    {
        Run(() =>
        {
            Start().ContactSupport();
            Assert.Contains("This is exactly what we'll send", Says());
        });
    }

    // Job 36
    [Fact]
    public void The_request_for_the_filter_names_the_servers()
    {
        Run(() =>
        {
            Start().CopyFilterRequest();
            Assert.Contains(new Uri(BuildInfo.SplitBase).Host, Clipboard.GetText());
        });
    }

    // Job 37
    [Fact]
    public void Stay_in_touch_refuses_what_is_no_address_and_keeps_nothing_unsent()
    {
        Run(() =>
        {
            var app = Start();
            Assert.Equal("bad_contact", app.SaveContact("not an address", StayInTouch.Shown).Result.Message);
            Assert.Equal("offline", app.SaveContact("me@example.com", StayInTouch.Shown).Result.Message);
            Assert.Equal("", app.S.ContactMasked);
        });
    }

    // Job 38
    [Fact]
    public void A_sign_in_outlasts_a_restart_and_signing_out_forgets_it()
    {
        Run(() =>
        {
            var app = Start();
            app.SignedInNow(new SignedIn("ydt_test", "1", true, false), askWho: true);
            app = Restart(app);
            Assert.Equal("ydt_test", app.AccountToken);
            Assert.True(app.S.AskWhoTold);
            _ = app.SignOutNow();
            Assert.Null(app.AccountToken);
        });
    }

    // Job 39
    [Fact]
    public void Test_accounts_show_the_free_month_and_its_sign_in()
    {
        Run(() =>
        {
            var app = Start("--after-update");
            app.S.TestAccounts = true;
            app.S.Save();
            Restart(app, "--after-update");
            Shown!.ShowPage("account");
            Assert.Contains("Free month", Says());
            Assert.Contains("Get a free month", Says());
        });
    }

    // Job 40
    [Fact]
    public void Minutes_left_today_count_down_and_the_plan_page_waits_for_the_server()
    {
        Run(() =>
        {
            var app = Start("--after-update");
            Assert.Equal(15, app.MinutesLeftToday);
            app.S.AddUsed(120);
            Assert.Equal(13, app.MinutesLeftToday);
            app.RefreshUsage().Wait();
            Assert.Null(app.Usage);
            Shown!.ShowPage("plan");
            Assert.Contains("Minutes & plan", Says());
        });
    }

    // Job 41
    [Fact]
    public void A_build_without_a_test_password_has_no_test_tools()
    {
        Run(() =>
        {
            var app = Start();
            Assert.False(app.CountsMinutesHere);
            Assert.DoesNotContain(Menu(app).OfType<ToolStripMenuItem>(), i => i.Text == "Test tools");
        });
    }
}
