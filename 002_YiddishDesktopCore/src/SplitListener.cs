namespace YiddishDesktop.Core;

using System.Security.Cryptography;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;

/// <summary>
/// Runs the front half of the model on this machine and sends its output, frame by frame,
/// to the server, which finishes the decode and answers with text. A machine with no local
/// model, or one too slow for the front half, sends its audio instead (the sound door).
/// </summary>
public sealed class SplitListener : IPieceWriter, IKeptParts, IListener, IAsyncDisposable
{
    public const int D = 1024, MaxFrames = 750, HoldBackFrames = 6, SampleRate = 16000, NMels = 128;
    public const double FrameSeconds = 0.08;

    private readonly SplitClient _client;
    private readonly string _modelPath;
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly TaskCompletionSource _ready = new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>Random per instance, so two instances' pieces cannot share ids.</summary>
    private readonly byte[] _sessionId = RandomNumberGenerator.GetBytes(8);
    /// <summary>What was already sent per live piece: frames, or samples through the sound door;
    /// -1 once a piece is past the live window. Cleared when a dictation opens.</summary>
    private readonly Dictionary<int, int> _sent = [];
    private readonly Dictionary<int, List<KeptPart>> _kept = []; // pieces the writer can correct (off for English)
    private int _dictation;
    private int _unnamed = int.MinValue; // unique final() ids, per instance
    private long _liveOffUntil; // Environment.TickCount64 until which live words stay off after the server refused them
    public const int MinLiveSamples = 4800; // 0.3 s
    private InferenceSession? _pc;
    private float[,]? _fb;
    private volatile bool _noLive, _dropped;

    public SplitListener(SplitClient client, string modelPath) { _client = client; _modelPath = modelPath; }
    /// <summary>No local model here: every piece goes to the server as audio.</summary>
    public bool ServerOnly { get; init; }
    /// <summary>English goes to the server's translation only, and keeps no parts.</summary>
    public bool English { get; init; }
    public bool LiveWords => !English && !_noLive;
    public static SplitListener Server(SplitClient client, bool english = false)
        => new(client, "") { ServerOnly = true, English = english };
    public SplitClient Client => _client;
    /// <summary>Audio goes to the server instead of through the local front half.</summary>
    public bool SoundDoor { get; private set; }
    /// <summary>Seconds the front half takes per second of audio on this machine.</summary>
    public double PcSecondsPerSecond { get; private set; }
    public long BytesSent { get; private set; }
    public double SecondsSent { get; private set; }
    /// <summary>Completes when loading has finished, or faults with its error.</summary>
    public Task Ready => _ready.Task;
    public event Action<PieceTiming>? Written;
    public event Action? Dropped;
    public int Threads { get; init; } = Math.Clamp(Environment.ProcessorCount / 2, 1, 4);
    /// <summary>Watches for a debugger; the listener is dropped when one attaches.</summary>
    public DebugGuard Guard { get; init; } = new();

    public async Task LoadAsync(IProgress<DownloadProgress>? progress = null, CancellationToken ct = default)
    {
        try
        {
            if (ServerOnly)
            {
                await _client.EnsurePassAsync(ct);
                SoundDoor = true;
                _ready.TrySetResult();
                return;
            }
            if (Guard.Attached())
                throw new ListenerProblem("debugger", "a debugger is attached");
            await _client.EnsurePassAsync(ct);
            // A file that fails to decrypt or to match the fingerprint is deleted and
            // fetched once more; a second failure is an error.
            for (int attempt = 0; ; attempt++)
            {
                if (!File.Exists(_modelPath))
                    await _client.DownloadModelAsync(_modelPath, progress, ct);
                var (key, fingerprint) = await _client.KeyAsync(ct);
                // The check is repeated after the key arrives, because a debugger may have
                // attached during the download.
                if (Guard.Attached()) // never feed the key to a loader under a debugger
                {
                    CryptographicOperations.ZeroMemory(key);
                    throw new ListenerProblem("debugger", "a debugger is attached");
                }
                byte[] model;
                try { model = ModelCrypto.DecryptWithKey(_modelPath, key, out _); }
                catch (CryptographicException) when (attempt == 0) { File.Delete(_modelPath); continue; }
                finally { CryptographicOperations.ZeroMemory(key); }
                if (Convert.ToHexStringLower(SHA256.HashData(model)) != fingerprint)
                {
                    CryptographicOperations.ZeroMemory(model);
                    if (attempt == 0) { File.Delete(_modelPath); continue; }
                    throw new ListenerProblem("bad_file", "the listener file did not match");
                }
                await Task.Run(() =>
                {
                    var options = new SessionOptions { IntraOpNumThreads = Threads, GraphOptimizationLevel = GraphOptimizationLevel.ORT_ENABLE_ALL };
                    _pc = new InferenceSession(model, options);
                }, ct);
                // The decrypted bytes are wiped as soon as the session has been built from them.
                CryptographicOperations.ZeroMemory(model); // session owns its copy now
                GC.Collect();
                break;
            }
            _fb = Mel.MelBank(NMels);
            // The first call warms, the second is timed.
            var warm = new float[SampleRate * 3];
            await RunPcHalf(warm, ct);
            var sw = System.Diagnostics.Stopwatch.StartNew();
            await RunPcHalf(warm, ct);
            // The timed run covers 3 s of silence, so dividing by 3 gives seconds per second of
            // audio.
            PcSecondsPerSecond = sw.Elapsed.TotalSeconds / 3;
            // If the front half is slower than SlowPcLimit, this machine sends audio instead of
            // frames.
            SoundDoor = PcSecondsPerSecond > SlowPcLimit;
            Guard.Watch(Drop);
            _ready.TrySetResult();
        }
        catch (Exception e) { _ready.TrySetException(e); throw; }
    }

    /// <summary>Closes the local session once a debugger is seen.</summary>
    public void Drop()
    {
        _dropped = true;
        // The gate is waited on so that a running inference finishes before the session is
        // disposed under it.
        _gate.Wait();
        try
        {
            _pc?.Dispose();
            _pc = null;
        }
        finally { _gate.Release(); }
        GC.Collect();
        Dropped?.Invoke();
    }

    public IListenSession Open()
    {
        lock (_sent)
        {
            // A new dictation number changes every PieceId, so piece numbers reused across
            // dictations give distinct ids.
            _dictation++;
            _sent.Clear();
        }
        return new PieceSession(this);
    }

    /// <summary>Above this many seconds per second of audio, audio goes to the server instead.</summary>
    public static double SlowPcLimit = 0.5;
    /// <summary>Live words for a piece still being spoken.</summary>
    public async Task<string> PreviewAsync(float[] samples, int piece, CancellationToken ct = default)
    {
        if (SoundDoor)
        {
            if (!LiveWords || Environment.TickCount64 < Interlocked.Read(ref _liveOffUntil))
                throw new ListenerProblem("busy", "no live words here now");
            int had;
            lock (_sent) had = _sent.GetValueOrDefault(piece);
            // A piece past the live window (-1) or one with less than 0.3 s of new audio since the
            // last send gets no request.
            if (had < 0 || samples.Length - had < MinLiveSamples)
                throw new ListenerProblem("busy", "nothing new yet");
            var add = Pcm16(samples.AsSpan(had));
            string text;
            try { text = await _client.AudioLiveAsync(add, Convert.ToHexStringLower(PieceId(piece)), had, ct); }
            catch (ListenerProblem e) when (e.Code == "no_live") { _noLive = true; throw; } // stop asking
            catch (ListenerProblem e) when (e.Message.Contains("live_out_of_order"))
            {
                var m = System.Text.RegularExpressions.Regex.Match(e.Message, @"held=(\d+)");
                var server = m.Success && int.TryParse(m.Groups[1].Value, out var held) ? held : 0;
                // The server's held count is used only if it lies within the samples we have;
                // anything else falls back to 0, and the whole piece is resent next time.
                lock (_sent) _sent[piece] = server > 0 && server <= samples.Length ? server : 0; // 0 = resend all
                throw;
            }
            catch (ListenerProblem e) when (e.Message.Contains("live_off"))
            {
                // Live words stay off for one minute after the server turns them off, and the gate
                // on entry checks this time.
                Interlocked.Exchange(ref _liveOffUntil, Environment.TickCount64 + 60_000);
                throw;
            }
            catch (ListenerProblem e) when (e.Message.Contains("live_long"))
            {
                lock (_sent) _sent[piece] = -1; // past one window, forever
                throw;
            }
            lock (_sent) _sent[piece] = samples.Length;
            Count(add.Length, (samples.Length - had) / (double)SampleRate);
            return PieceText.Clean(text);
        }
        var (q, s, frames) = await RunPcHalf(samples, ct);
        int have;
        lock (_sent) have = _sent.GetValueOrDefault(piece);
        // The last HoldBackFrames frames are not sent yet, since they may still change as more
        // audio arrives; no more than MaxFrames are sent for one piece.
        var upto = Math.Min(frames - HoldBackFrames, MaxFrames);
        if (upto <= have)
            throw new ListenerProblem("busy", "nothing new yet");
        // Only the frames from have up to upto go up, and the from field tells the server where
        // they fit in the piece.
        var body = Signal(1, PieceId(piece), have, q, s, have, upto - have);
        var reply = await _client.WriteAsync(body, ct);
        lock (_sent) _sent[piece] = upto;
        Count(body.Length, (upto - have) * FrameSeconds);
        return PieceText.Clean(reply);
    }

    byte[] PieceId(int piece) { // instance id, piece number, dictation number
        var id = new byte[16]; _sessionId.CopyTo(id.AsSpan());
        BitConverter.TryWriteBytes(id.AsSpan(8), piece);
        // Bytes 0–7 are the instance id, 8–11 the piece number, and 12–15 the dictation number,
        // all little-endian.
        BitConverter.TryWriteBytes(id.AsSpan(12), Volatile.Read(ref _dictation));
        return id;
    }

    /// <summary>The kept parts of a finished piece, once.</summary>
    public IReadOnlyList<KeptPart>? TakeParts(int piece)
    {
        lock (_kept) return _kept.Remove(piece, out var parts) ? parts : null;
    }

    public Task<string> TranscribeAsync(float[] samples, CancellationToken ct = default)
        => FinalAsync(samples, Interlocked.Increment(ref _unnamed), ct);
    public async Task<string> FinalAsync(float[] samples, int piece, CancellationToken ct = default)
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        var parts = new List<string>();
        var kept = new List<KeptPart>();
        // Audio longer than this many samples (952000, 59.5 s at 16 kHz) is split into parts, and
        // each part gets its own id and its own request.
        const int chunk = 952000;
        var at = 0;
        for (var k = 0; at < samples.Length; k++)
        {
            var part = samples.AsSpan(at, Math.Min(chunk, samples.Length - at)).ToArray();
            // Only the first part carries the caller's piece number, so the server can link it to
            // that piece's live audio; later parts take fresh ids.
            var id = k == 0 ? piece : Interlocked.Increment(ref _unnamed);
            if (SoundDoor)
            {
                var pcm = Pcm16(part);
                int had;
                lock (_sent) had = _sent.GetValueOrDefault(piece);
                var named = k == 0 && !English;
                if (English)
                    parts.Add(await _client.TranslateAsync(pcm, ct));
                else
                {
                    var (text, kept2) = await _client.AudioItemAsync(pcm, named ? Convert.ToHexStringLower(PieceId(id)) : null, ct);
                    parts.Add(text);
                    kept.Add(new KeptPart(text, kept2));
                }
                // Audio already counted through live previews is taken off the seconds, so a named
                // piece is not counted twice; -1 (past the window) counts as 0.
                Count(pcm.Length, (part.Length - (named ? Math.Max(0, had) : 0)) / (double)SampleRate); // named: live audio was already counted
                at += chunk;
                continue;
            }
            var (q, s, frames) = await RunPcHalf(part, ct);
            var body = Signal(0, PieceId(id), 0, q, s, 0, frames);
            var (txt, likely) = await _client.WriteItemAsync(body, ct);
            parts.Add(txt);
            kept.Add(new KeptPart(txt, likely));
            Count(body.Length, frames * FrameSeconds);
            at += chunk;
        }
        // The piece is finished, so its live send state is dropped and a reused number starts
        // again from nothing.
        lock (_sent) _sent.Remove(piece);
        if (!English)
            lock (_kept) _kept[piece] = kept;
        var result = PieceText.Clean(string.Join(" ", parts.Where(p => p.Length > 0)));
        Written?.Invoke(new(samples.Length / (double)SampleRate, sw.Elapsed.TotalSeconds, 0, result.Length));
        return result;
    }

    static byte[] Pcm16(ReadOnlySpan<float> part) // shared by the live and final paths
    {
        var pcm = new byte[part.Length * 2];
        // Samples are scaled to 16-bit and clamped, so a value of 1.0 becomes 32767 rather than
        // wrapping around.
        for (var i = 0; i < part.Length; i++) BitConverter.TryWriteBytes(pcm.AsSpan(2 * i), (short)Math.Clamp(part[i] * 32768f, short.MinValue, short.MaxValue));
        return pcm;
    }

    void Count(long bytes, double seconds)
    {
        // The totals share the _sent lock, so concurrent preview and final calls do not lose
        // updates.
        lock (_sent) { BytesSent += bytes; SecondsSent += seconds; }
    }
    /// <summary>The local front half: int8 codes (D per frame), one scale per frame, and the frame count.</summary>
    public async Task<(sbyte[] q, float[] s, int frames)> RunPcHalf(float[] samples, CancellationToken ct = default)
    {
        // One front half at a time, on every path including preview. The checks below are made
        // inside it, so a Drop cannot come between them and the run.
        await _gate.WaitAsync(ct);
        try
        {
            // check on every call, not just at load
            if (_dropped) throw new ListenerProblem("debugger", "the listener was closed because a debugger is attached");
            // _pc is null before loading, after Drop and after DisposeAsync.
            if (_pc is null || _fb is null) throw new InvalidOperationException("split listener not loaded");
            return await Task.Run(() => // blocking inference off the caller
            {
                var (features, w) = Mel.LogMel(samples, _fb!);
                using var run = _pc.Run(new[]
                {
                    NamedOnnxValue.CreateFromTensor("x", new DenseTensor<float>(features, [1, NMels, w])),
                    NamedOnnxValue.CreateFromTensor("xl", new DenseTensor<long>(new long[] { w }, [1]))
                });
                var q = run.First(r => r.Name == "q").AsTensor<sbyte>();
                var s = run.First(r => r.Name == "s").AsTensor<float>();
                // Dimension 1 of q is the frame count, and q holds D codes per frame.
                return (q.ToArray(), s.ToArray(), q.Dimensions[1]);
            }, ct);
        }
        finally { _gate.Release(); }
    }

    /// <summary>"YDS1" || kind || 3 zeros || piece id[16] || from u32le || count u32le ||
    /// codes int8[count*1024] || scales float32le[count*4].</summary>
    public static byte[] Signal(byte kind, byte[] pieceId, int fromFrame, sbyte[] q, float[] s, int start, int count)
    {
        // There is a 32-byte header, then per frame 1024 code bytes and a 4-byte scale; 10 frames
        // make 32 + 10·1028 = 10312 bytes.
        var body = new byte[32 + count * (D + 4)];
        "YDS1"u8.CopyTo(body);
        body[4] = kind;
        pieceId.CopyTo(body, 8);
        BitConverter.TryWriteBytes(body.AsSpan(24), (uint)fromFrame);
        BitConverter.TryWriteBytes(body.AsSpan(28), (uint)count);
        Buffer.BlockCopy(q, start * D, body, 32, count * D);
        Buffer.BlockCopy(s, start * 4, body, 32 + count * D, count * 4);
        return body;
    }

    public ValueTask DisposeAsync()
    {
        Guard.Dispose();
        // As in Drop, a running inference finishes before the session is disposed under it.
        _gate.Wait();
        try
        {
            _pc?.Dispose();
            _pc = null;
        }
        finally { _gate.Release(); }
        return ValueTask.CompletedTask;
    }
}
