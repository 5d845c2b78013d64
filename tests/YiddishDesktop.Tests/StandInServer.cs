using System.Diagnostics;

namespace YiddishDesktop.Tests;

/// The tests that talk to the maker's servers share one stand-in for them (stubs/server), started by
/// its own run.sh once for the run: [Collection("server")] and a StandInServer in the constructor.
[CollectionDefinition("server")]
public sealed class ServerCollection : ICollectionFixture<StandInServer> { }

/// The server stand-in on https://127.0.0.1:8443/, the address the app is built for in the test
/// command (SplitBase), with a sign-in text file and a feed folder of this run; stopped at the end.
public sealed class StandInServer : IDisposable
{
    public const int Port = 8443;

    /// The split and accounts API's address; the feed is under Base + "desktop/updates/".
    public string Base => $"https://127.0.0.1:{Port}/";

    /// Where the stand-in "texts" sign-in codes: a line "phone code" each.
    public string SmsFile { get; }

    /// The folder the stand-in serves as the update feed (YD_FEED_DIR).
    public string FeedDir { get; }

    /// The tester password the stand-in serves a test build's folder for, and that folder (YD_TESTER_DIR).
    public const string TestPassword = "tester of this run";
    public string TesterDir { get; }

    /// The repository's root, with YiddishDesktop.sln.
    public string Root { get; }

    readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "yd-server-" + Guid.NewGuid().ToString("n"))).FullName;

    public StandInServer()
    {
        var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
        while (!File.Exists(Path.Combine(d.FullName, "YiddishDesktop.sln"))) d = d.Parent ?? throw new InvalidOperationException("no YiddishDesktop.sln above the tests");
        Root = d.FullName;
        SmsFile = Path.Combine(_dir, "sms.txt");
        FeedDir = Directory.CreateDirectory(Path.Combine(_dir, "feed")).FullName;
        TesterDir = Directory.CreateDirectory(Path.Combine(_dir, "tester")).FullName;
        // A server that answers already would take the calls but not this run's files.
        bool taken;
        try { new System.Net.Sockets.TcpClient("127.0.0.1", Port).Dispose(); taken = true; }
        catch (System.Net.Sockets.SocketException) { taken = false; }
        if (taken) throw new InvalidOperationException($"port {Port} is taken (a stand-in of another run? stubs/server/run/{Port}.pid): stop it first");
        // run.sh's output goes to a file: the server it leaves running must hold no pipe of ours.
        var log = Path.Combine(_dir, "run.log");
        var start = new ProcessStartInfo("bash", $"-c \"bash stubs/server/run.sh {Port} >'{log}' 2>&1\"")
            { WorkingDirectory = Root, UseShellExecute = false };
        start.EnvironmentVariables["YD_SMS_FILE"] = SmsFile;
        start.EnvironmentVariables["YD_FEED_DIR"] = FeedDir;
        start.EnvironmentVariables["YD_TEST_PASSWORD"] = TestPassword;
        start.EnvironmentVariables["YD_TESTER_DIR"] = TesterDir;
        using var run = Process.Start(start)!;
        run.WaitForExit();
        if (run.ExitCode != 0) throw new InvalidOperationException("stubs/server/run.sh failed:\n" + File.ReadAllText(log));
    }

    public void Dispose()
    {
        var pid = Path.Combine(Root, "stubs", "server", "run", Port + ".pid");
        try { Process.GetProcessById(int.Parse(File.ReadAllText(pid).Trim())).Kill(); }
        catch (ArgumentException) { }   // already gone
        Directory.Delete(_dir, true);
    }
}
