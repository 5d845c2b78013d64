/*
 * Keeps three listener slots for the whole process. When StartSplit runs it builds a SplitClient
 * for a slot, forwards that client's events through this object's events, and writes any new pass
 * back to Store. A server-only slot just loads a server listener. The local slot first checks free
 * memory, then loads the C++ runtime, then downloads and loads its model file, reporting through
 * Changed. Clients, ClientForDoors, RenewPasses, AgreedNow and EnglishFor only see slots that a
 * start has already given a client. Store and AskAgreement are read inside the start task, so they
 * should be set before it runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using YiddishDesktop.Core;

namespace YiddishDesktop;

/// One set of split listeners shared by every window of this process.
internal sealed class Listeners
{
    /// <summary>
    /// A local slot goes Downloading then Ready, and a server-only slot goes Loading then Ready.
    /// Any error sets Failed with FailCode, and a failed slot may be started again.
    /// </summary>
    public enum PcState { NotStarted, Downloading, Loading, Ready, Failed }

    /// One listener set in the registry.
    public sealed class SplitSlot
    {
        public SplitSlot(string model, string id, bool serverOnly = false)
        { Model = model; Id = id; ServerOnly = serverOnly; FailCode = ""; }

        public string Model { get; }
        public string Id { get; }
        /// This slot has no split listener on this PC: the server's trained listener serves it.
        public bool ServerOnly { get; }
        /// <summary>
        /// Replaced by every start and null until the first one, so callers must expect null.
        /// </summary>
        public SplitClient? Client { get; internal set; }

        public PcState State { get; internal set; }
        public SplitListener? Listener { get; internal set; }
        /// <summary>
        /// Holds "memory", "debugger", "load" or the code carried by ListenerProblem or
        /// ModelDownloadFailed, and is cleared to "" at each start.
        /// </summary>
        public string FailCode { get; internal set; }
        /// <summary>
        /// Last value reported by the local model load; a restart does not clear it.
        /// </summary>
        public DownloadProgress? Progress { get; internal set; }
        /// <summary>
        /// Built lazily by EnglishFor and reset by StartSplit, so it always belongs to the current
        /// client.
        /// </summary>
        internal SplitListener? English;
        /// <summary>
        /// StartSplit hands this back while it is incomplete; Dropped clears it so a new start can
        /// run.
        /// </summary>
        internal Task? Task;

        /// <summary>
        /// For example, model "v6" gives models\split\v6-L12.yde; only slots that are not
        /// server-only read it.
        /// </summary>
        internal string File => Path.Combine(ModelDir, "split", Model + "-L12.yde");
    }

    /// Models and runtime live under %LOCALAPPDATA%\YiddishDesktop.
    static string Root => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "YiddishDesktop");
    public static string ModelDir => Path.Combine(Root, "models");
    static string RuntimeDir => Path.Combine(Root, "engine", "vcrt-14");

    /// <summary>
    /// Split6 and Server share model "v6" but keep separate saved passes, because the pass field is
    /// picked by ServerOnly first.
    /// </summary>
    public SplitSlot Split7 { get; } = new("v7b", "split", serverOnly: true);
    public SplitSlot Split6 { get; } = new("v6", "split6", serverOnly: false);
    public SplitSlot Server { get; } = new("v6", "server", serverOnly: true);

    public Listeners()
    {
    }

    public Func<string>? Password { get; set; }
    public event Action? Changed;

    /// Every client drops its pass, so the next call asks for a fresh one.
    public void RenewPasses()
    {
        // Slots that have not been started have no client and are skipped.
        foreach (var slot in new[] { Split6, Split7, Server })
            slot.Client?.ForgetPass();
    }

    public event Action<SplitPass>? PassHeard;

    /// The user agreed: every client carries the agreement and drops its pass.
    public void AgreedNow(string sha, string lang)
    {
        foreach (var slot in new[] { Split6, Split7, Server })
        {
            var client = slot.Client;
            if (client != null)
            {
                // AgreedNow does not write Store; a slot started later gets the agreement only
                // from Store.SplitAgreedSha.
                client.Agreed = (sha, lang);
                client.ForgetPass();
            }
        }
    }

    public event Action? AccountSignedOut;
    public event Action<ServerDefaults>? DefaultsHeard;
    public event Action<ServerAppNews>? AppHeard;
    public event Action? PassGot;

    /// Every client that will answer for this PC, the current listener's first.
    public IEnumerable<SplitClient> Clients(string current)
        => new[] { SplitOf(current), Split6, Split7, Server }
           .Select(s => s.Client).OfType<SplitClient>().Distinct();

    /// The old whole-model (v7b) folder is deleted on every launch.
    public static void RemoveWholeModel()
    {
        string dir = Path.Combine(ModelDir, "v7b");
        try
        {
            if (!Directory.Exists(dir)) return;
            // Counts only top-level files; contents of subfolders are deleted but not counted.
            int n = Directory.GetFiles(dir).Length;
            Directory.Delete(dir, true);
            Log.Write($"deleted the old whole-model folder {dir} ({n} files)");
        }
        catch (Exception e) { Log.Write("could not delete the old whole-model folder: " + e.Message); }
    }

    /// <summary>
    /// Any other id, including "split" or an unknown one, maps to Split7.
    /// </summary>
    public SplitSlot SplitOf(string listenerId) => listenerId switch
    {
        "split6" => Split6, "server" => Server, _ => Split7
    };

    /// The client to hear doors with: the first that holds a pass; otherwise, when
    /// allowed to register, the first reusable one.
    public SplitClient? ClientForDoors(string current, bool mayRegister)
    {
        // Here Server comes before Split7, unlike Clients. Repeats of the current slot do no harm
        // because only the first match is used.
        var all = new[] { SplitOf(current), Split6, Server, Split7 }
                  .Select(s => s.Client).OfType<SplitClient>().ToList();
        // A client holding a pass wins even when it is not the current slot's; registration is
        // considered only when no client has one.
        var client = all.FirstOrDefault(c => c.Pass != null);
        if (client == null && mayRegister)
            client = all.FirstOrDefault(SplitReusable);
        return client;
    }

    /// A client can register for the doors without putting the agreement to anyone only when
    /// it already carries the accepted one.
    static bool SplitReusable(SplitClient c) => c.Agreed != null;

    /// <summary>
    /// Returns null until the slot has a client. Otherwise it starts the load without awaiting it
    /// and returns the listener while it may still be loading. A failed load logs only the
    /// exception type.
    /// </summary>
    public SplitListener? EnglishFor(SplitSlot slot)
    {
        var client = slot.Client;
        if (client == null) return null;
        if (slot.English == null)
        {
            slot.English = SplitListener.Server(client, true);
            slot.English.LoadAsync().ContinueWith(t =>
                Log.Write($"english: {t.Exception?.InnerException?.GetType().Name}"),
                TaskContinuationOptions.OnlyOnFaulted);
        }
        return slot.English;
    }

    /// Settings the agreement and the passes are written to.
    public Settings? Store { get; set; }
    public Func<Task<bool>>? AskAgreement { get; set; }

    /// Starts the listener of one slot; a slot that is loading or ready is left alone.
    public Task StartSplit(SplitSlot slot)
    {
        // A start in progress is shared instead of being run twice.
        if (slot.Task is { IsCompleted: false })
            return slot.Task;
        if (slot.State == PcState.Ready)
            return slot.Task ?? Task.CompletedTask;

        void SetState(PcState state)
        {
            slot.State = state;
            Changed?.Invoke();
        }
        void Fail(string code)
        {
            slot.FailCode = code;
            SetState(PcState.Failed);
        }

        // Only a slot that has not started or has failed gets this far.
        slot.FailCode = "";
        // slot.Task is set before this method returns, so a later call sees the running task.
        return slot.Task = Task.Run(async () =>
        {
            try
            {
                var s = Store;
                // Split7 uses SplitPassServer7, Server uses SplitPassServer and Split6 uses
                // SplitPass6. The handler below writes back to the same fields.
                string? sp = slot.ServerOnly
                    ? (slot.Model == "v6" ? s?.SplitPassServer : s?.SplitPassServer7)
                    : (slot.Model == "v6" ? s?.SplitPass6 : s?.SplitPass);
                SplitPass? pass = !string.IsNullOrEmpty(sp) ? SplitPass.Read(sp, SplitKeys.Public) : null;
                var client = new SplitClient(BuildInfo.SplitBase, DeviceIdHere(),
                    SplitKeys.Public, typeof(Listeners).Assembly.GetName().Version?.ToString(3) ?? "", null, pass,
                    model: slot.Model, kind: slot.ServerOnly ? "sound" : "pc");
                slot.English = null;                 // the new client forgets the English door
                slot.Client = client;
                if (s != null)
                {
                    // The client carries the agreement only when Legal.Accepted gives a language
                    // for the saved sha.
                    string? lang = Legal.Accepted(s.SplitAgreedSha);
                    if (lang != null) client.Agreed = (s.SplitAgreedSha, lang);
                }
                client.AskAgreement = async () =>
                {
                    // The sha of the text shown in the current language is taken first. A missing
                    // or declining AskAgreement yields null.
                    var (_, _, sha) = Legal.Shown(L.Lang);
                    if (AskAgreement == null || !await AskAgreement()) return null;
                    // Saving here lets later starts pick the agreement up from Store.
                    if (s != null) { s.SplitAgreedSha = sha; s.SplitAgreedLang = L.Lang; s.Save(); }
                    return (sha, L.Lang);
                };
                client.AccountToken = () => s?.AccountToken();
                client.AccountSignedOut += () => AccountSignedOut?.Invoke();
                client.DefaultsHeard += d => DefaultsHeard?.Invoke(d);
                client.PassChanged += p => PassHeard?.Invoke(p);
                client.AppHeard += a => AppHeard?.Invoke(a);
                // Each pass change raises both PassHeard and PassGot.
                client.PassChanged += _ => PassGot?.Invoke();
                client.PassChanged += p =>
                {
                    if (s == null) return;
                    if (slot.ServerOnly) { if (slot.Model == "v6") s.SplitPassServer = p.Token; else s.SplitPassServer7 = p.Token; }
                    else if (slot.Model == "v6") s.SplitPass6 = p.Token;
                    else s.SplitPass = p.Token;
                    s.Save();        // a reusable pass survives a restart
                };
                if (slot.ServerOnly)
                {
                    // Nothing to load on this PC: the server's trained listener serves the slot.
                    SetState(PcState.Loading);
                    var serverS = SplitListener.Server(client, false);
                    await serverS.LoadAsync();
                    slot.Listener = serverS;
                    Log.Write($"server {slot.Model} ready (nothing on this PC; sound door)");
                    SetState(PcState.Ready);
                    return;
                }
                // Downloading is set before the memory check, so a memory failure moves from
                // Downloading to Failed.
                SetState(PcState.Downloading);
                // The memory floor a local listener needs before it may start.
                if (Listeners.FreeMemoryMb() is { } freeMb && freeMb < 900)
                {
                    // FreeMemoryMb gives null when the query fails, and then the check is skipped.
                    // With 899 MB free the slot fails with code "memory".
                    Log.Write($"only {freeMb} MB free memory");
                    Fail("memory");
                    return;
                }
                // The runtime DLLs are loaded into the process before the local listener is built;
                // a load failure lands in the catch below as "load".
                LoadCppRuntime();
                var l = new SplitListener(client, slot.File);
                var loadStamp = Environment.TickCount64;
                // Progress captures the synchronization context present when it is made, and
                // inside Task.Run there is none. So this callback and Changed run on thread-pool
                // threads.
                var progress = new Progress<DownloadProgress>(p =>
                {
                    slot.Progress = p;
                    Changed?.Invoke();
                });
                await l.LoadAsync(progress);
                // The divisor never drops below 0.1 s. For example, 50,000 bytes sent in 0.05 s
                // logs 50000 / 0.1 / 1000 = 500.0 KB/s.
                l.Written += t => Log.Write($"piece {t.AudioSeconds:0.0}s written in {t.WriteSeconds:0.00}s (split {slot.Model}, {t.Letters} letters, {l.BytesSent / Math.Max(0.1, l.SecondsSent) / 1000:0.0} KB/s sent)");
                // Clearing Listener and Task and setting Failed lets both guards at the top of
                // StartSplit pass, so a later start rebuilds the slot.
                l.Dropped += () =>
                {
                    Log.Write($"split {slot.Model}: a debugger attached - the in-memory listener was dropped");
                    slot.Listener = null;
                    slot.Task = null;
                    Fail("debugger");
                };
                slot.Listener = l;
                Log.Write($"split {slot.Model} ready in {(Environment.TickCount64 - loadStamp) / 1000.0:0.0}s, PC half {l.PcSecondsPerSecond:0.000} s/s, {(l.SoundDoor ? "slow PC: sound door" : "signal")}, live words {(l.LiveWords ? "on" : "off")}");
                SetState(PcState.Ready);
            }
            catch (ListenerProblem p)
            {
                // A failed slot keeps its new client and its cleared English, so passes and
                // agreement still work through Clients.
                Log.Write($"split {slot.Model}: {p.Message}");
                Fail(p.Code);
            }
            catch (ModelDownloadFailed f)
            {
                Log.Write($"split {slot.Model} download: {f.Message}");
                Fail(f.Code);
            }
            catch (Exception e)
            {
                // Any other exception logs in full and maps to the generic code "load".
                Log.Write($"split {slot.Model} load: {e}");
                Fail("load");
            }
        });
    }

    internal static string DeviceIdHere()
    {
        // A missing value yields "", which is still passed on.
        string guid = Registry.GetValue(
            @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", "") as string ?? "";
        // Under Mono SystemDirectory is "", which GetPathRoot refuses.
        GetVolumeInformation(Environment.SystemDirectory is "" ? "C:\\" : Path.GetPathRoot(Environment.SystemDirectory) ?? "C:\\", null, 0,
                             out uint serial, out _, out _, null, 0);
        // The serial is written as eight hex digits, so 0x1A2B gives "00001A2B".
        return SplitClient.DeviceId(guid, serial.ToString("X8"), null);
    }
    static void LoadCppRuntime()
    {
        Directory.CreateDirectory(RuntimeDir);
        var asm = typeof(Listeners).Assembly;
        foreach (string dll in new[] { "vcruntime140.dll", "vcruntime140_1.dll", "msvcp140.dll" })
        {
            // Only DLLs that cannot be loaded by name are taken from the embedded resource
            // "native/<name>".
            if (!NativeLibrary.TryLoad(dll, out _))
            {
                string path = Path.Combine(RuntimeDir, dll);
                using (var stream = asm.GetManifestResourceStream("native/" + dll))
                {
                    // Without an embedded copy the DLL is skipped, and no load is tried for it.
                    if (stream == null) continue;
                    // The file is rewritten only when it is missing or its size differs. Writing
                    // to ".new" and then moving it over means the final name never holds a
                    // half-written file.
                    if (!File.Exists(path) || new FileInfo(path).Length != stream.Length)
                    {
                        string tmp = path + ".new";
                        using (var fs = File.Create(tmp)) stream.CopyTo(fs);
                        File.Move(tmp, path, true);
                    }
                }
                // Load throws when it fails, and the exception reaches StartSplit's general catch.
                NativeLibrary.Load(path);
            }
        }
    }

    internal static long? FreeDiskMb()
    {
        // Uses decimal megabytes, so 2,500,000,000 free bytes gives 2500. Any failure gives null.
        try { return new DriveInfo(Path.GetPathRoot(ModelDir) ?? "C:\\").AvailableFreeSpace / 1_000_000; }
        catch (Exception) { return null; }
    }
    internal static long? FreeMemoryMb()
    {
        // GlobalMemoryStatusEx needs dwLength set to the struct size before the call.
        var m = new MEMORYSTATUSEX { dwLength = (uint)Marshal.SizeOf<MEMORYSTATUSEX>() };
        return GlobalMemoryStatusEx(ref m) ? (long)(m.ullAvailPhys / 1_000_000) : null;
    }

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    static extern bool GetVolumeInformation(string root, StringBuilder? name, int nameSize,
        out uint serial, out uint maxLen, out uint flags, StringBuilder? fs, int fsSize);
    /// <summary>
    /// Sequential layout keeps the field order and types matching the Win32 MEMORYSTATUSEX the call
    /// fills in.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct MEMORYSTATUSEX
    {
        public uint dwLength, dwMemoryLoad;
        public ulong ullTotalPhys, ullAvailPhys, ullTotalPageFile, ullAvailPageFile,
            ullTotalVirtual, ullAvailVirtual, ullAvailExtendedVirtual;
    }
    [DllImport("kernel32.dll", SetLastError = true)]
    static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX m);
}
