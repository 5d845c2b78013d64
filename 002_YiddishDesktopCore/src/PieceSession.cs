using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using System.Threading.Channels;

namespace YiddishDesktop.Core;

/// Anything that writes words.
public interface IPieceWriter
{
    Task Ready { get; }
    Task<string> TranscribeAsync(float[] samples, CancellationToken ct = default);

    /// True: Live piece reads go to PreviewAsync while a piece is spoken,
    /// and to FinalAsync once it is done.
    bool LiveWords { get; }

    /// A read of a piece still being spoken, in Live mode.
    Task<string> PreviewAsync(float[] samples, int piece, CancellationToken ct = default);

    /// The last read of a piece, in Live mode.
    Task<string> FinalAsync(float[] samples, int piece, CancellationToken ct = default);
}

/// Typed so the loop can report its own code instead of "listener_failed".
public sealed class ListenerProblem(string code, string message)
    : Exception(message) { public string Code { get; } = code; }

/// One listening session for the websocket path. Writes pieces and sends protocol messages.
public sealed class PieceSession(IPieceWriter writer) : IListenSession, IAsyncDisposable
{
    private IPieceWriter mr = writer;

    /// Time between preview reads of a piece still being spoken (Live mode).
    public static int PreviewEveryMs = 500;

    /// How many preview reads in a row must agree on a word before it is typed.
    public static int LiveAgree = 3;

    /// Words at the tail that stay back (they may still change).
    public static int LiveHoldTail = 1;

    public static TextPolish Polish { get; set; } = new TextPolish();

    /// Seconds from the start of a preview read until its agreed words were sent.
    public event Action<double>? WordsTyped;

    private readonly SpeechCutter _cut = new();
    /// <summary>
    /// Field initializers run once per construction, so Book.Begin runs once for every new session.
    /// </summary>
    private readonly bool _book = BeginBook();

    private static bool BeginBook()
    {
        EasyFix.Book.Begin();
        return true;
    }

    /// The typing preference at session start. Live runs only when the
    /// writer offers live words.
    private readonly bool _atEnd = TypeAtEnd;
    private bool Live => !_atEnd && mr.LiveWords;

    private readonly Channel<(float[] Audio, int Number)> _pieces
        = Channel.CreateUnbounded<(float[], int)>();
    private readonly SemaphoreSlim _typing = new(1, 1);
    private readonly Dictionary<int, List<string>> _typed = [];
    private Func<JsonObject, Task>? _send;
    private Task? _loop, _preview;
    private bool _anyHeard, _failed, _anyTyped;
    private int _queued;      // read-ahead: pieces waiting to be written (in-flight excluded)
    private long _lastPreviewAt;
    private string[] _lastHyp = [];
    private int _lastHypNumber = -1;
    private readonly List<string[]> _hist = [];

    /// How words are written as they are heard:
    /// true, once per piece when it is done;
    /// false = Live, word by word.
    public static bool TypeAtEnd = false;
    private readonly WriteStyle _style = Style;
    private bool _heldStop;
    private int _heldStopPiece = -1;
    private int _stopReleasedFor = -1;
    private int _lastPieceNumber = -1;
    private string _lastEnd = "";
    private List<string> _lastPieceWords = [];
    private bool _lastPieceFirst;
    private readonly HashSet<int> _piecesWithWords = [];

    /// How the text is written; read when a session starts.
    public static WriteStyle Style;

    public SpeechCutter Cutter => _cut;

    public async Task AudioAsync(
        ReadOnlyMemory<byte> pcm16, Func<JsonObject, Task> send)
    {
        // The first send delegate is kept; any later one is ignored.
        _send ??= send;
        if (_loop == null)
        {
            var self = this;
            _loop = Task.Run(() => self.WriteLoop());
        }
        var done = _cut.Feed(pcm16.Span);
        for (int k = 0; k < done.Count; k++)
        {
            // The count rises before the piece is queued, so a preview sees pending work before
            // the loop can take it.
            Interlocked.Increment(ref _queued);
            _pieces.Writer.TryWrite((done[k], _cut.DoneNumbers[k]));
            if (!Live)
            {
                await send(new JsonObject { ["type"] = "partial", ["text"] = "…" });
            }
        }

        // Previews start only in Live mode, after no failure, with at least 600 ms of open speech
        // and no finished piece waiting. This keeps a preview from typing ahead of an earlier
        // piece's final read.
        if (!Live || _failed || _cut.OpenSpeechMs < 600
            || Volatile.Read(in _queued) > 0)
        {
            return;
        }
        // At most one preview runs at a time.
        if (_preview != null && !_preview.IsCompleted)
        {
            return;
        }
        long now = Environment.TickCount64;
        if (now - _lastPreviewAt < PreviewEveryMs)
        {
            return;
        }
        var open = _cut.OpenPiece();
        if (open == null)
        {
            return;
        }
        // Stamped when a preview starts, so PreviewEveryMs spaces starts, not completions.
        _lastPreviewAt = now;
        // Captured now, because PieceNumber moves on once the cutter closes this piece.
        int number = _cut.PieceNumber;
        _preview = Task.Run(() => this.Preview(open, number));
    }

    private static string[] Words(string t)
        => t.Split(' ', StringSplitOptions.RemoveEmptyEntries);

    private async Task Preview(float[] open, int number)
    {
        long sentAt = Environment.TickCount64;
        string raw;
        try
        {
            raw = await mr.PreviewAsync(open, number);
        }
        catch (Exception) { return; }
        if (Polish.IsScratchPiece(raw))
        {
            return;
        }
        string text = Polish.Apply(raw);
        var hyp = Words(text);
        await _typing.WaitAsync();
        try
        {
            // The read is stale if its piece has closed, no speech is open, or a final read is
            // pending. Nothing is typed from it then.
            if (number != _cut.PieceNumber || _cut.OpenSpeechMs == 0
                || Volatile.Read(in _queued) > 0)
            {
                return;
            }
            if (hyp.Length > 0)
            {
                await _send!(new JsonObject { ["type"] = "partial", ["text"] = text });
            }

            // Reads from an earlier piece are discarded, so agreement never mixes pieces.
            if (_lastHypNumber != number)
            {
                _hist.Clear();
            }
            _hist.Add(hyp);
            // Keeps the last max(2, LiveAgree) reads, e.g. 3 when LiveAgree is 3.
            while (_hist.Count > Math.Max(2, LiveAgree))
            {
                _hist.RemoveAt(0);
            }

            // Stability of the live pass: a word counts once at least LiveAgree
            // reads (never fewer than 2) agree on it; the last word(s) stay back
            // as the tail, which can still change.
            int agree = 0;
            if (_hist.Count >= Math.Max(2, LiveAgree))
            {
                // Example: the reads are "a b c d", "a b c d e", "a b c d", the latest is "a b c
                // d", and the tail is 1. The limit is 4 - 1 = 3, so "a b c" agree and "d" stays
                // back.
                while (agree < hyp.Length - Math.Max(1, LiveHoldTail)
                       && _hist.All(h => agree < h.Length && h[agree] == hyp[agree]))
                {
                    agree++;
                }
            }
            _lastHyp = hyp;
            _lastHypNumber = number;

            // Typing, per (number, k): only agreed words go into _typed, so an
            // erase later is always exact.
            var history = _typed.TryGetValue(number, out var h0) ? h0 : (_typed[number] = []);
            // Nothing agreed beyond what this piece already typed.
            if (agree <= history.Count)
            {
                return;
            }

            // Divergence check: do the already-typed words still agree with the
            // latest read?
            for (int k = 0; k < history.Count; k++)
            {
                if (history[k] != hyp[k])
                {
                    return;
                }
            }

            var add = hyp[history.Count..agree];
            await SendWords(number, 0, add);
            history.AddRange(add);

            WordsTyped?.Invoke((Environment.TickCount64 - sentAt) / 1000d);
        }
        finally
        {
            _typing.Release();
        }
    }

    private async Task SendWords(
        int number, int erase, IReadOnlyList<string> words)
    {
        if (words.Count == 0 && erase == 0)
        {
            return;
        }
        // A held full stop goes before the first words of a later piece.
        string text = string.Join(' ', words);
        // The leading space separates the words from earlier typed text; the session's first word
        // gets none.
        if (words.Count > 0 && _anyTyped)
        {
            text = " " + text;
        }
        // The stop goes before the space. A held stop with words "b c" sends ". b c".
        if (words.Count > 0 && _heldStop && number != _heldStopPiece)
        {
            text = "." + text;
            _heldStop = false;
            _stopReleasedFor = number;
        }
        if (words.Count > 0)
        {
            _anyTyped = true;
            _piecesWithWords.Add(number);
        }
        _anyHeard = true;
        await _send!(new JsonObject { ["type"] = "words", ["erase"] = erase, ["text"] = text });
    }

    private async Task Fail(Exception e)
    {
        // Once failed, no further previews start, and no closing stop or empty "heard" message is
        // sent.
        _failed = true;
        var code = e is ListenerProblem pr ? pr.Code : "listener_failed";
        await _send!(new JsonObject { ["type"] = "error", ["code"] = code, ["message"] = e.Message });
    }

    private async Task WriteLoop()
    {
        try
        {
            await mr.Ready;
        }
        catch (Exception e) { await Fail(e); return; }

        await foreach (var item in _pieces.Reader.ReadAllAsync())
        {
            var (audio, number) = item;
            string raw;
            try
            {
                raw = await mr.FinalAsync(audio, number);
            }
            catch (Exception e)
            {
                // Decremented before failing so the count does not stay raised; the loop ends and
                // later pieces are not written.
                Interlocked.Decrement(ref _queued);
                await Fail(e);
                return;
            }

            var parts = (mr as IKeptParts)?.TakeParts(number);
            if (Polish.IsScratchPiece(raw))
            {
                EasyFix.Book.DropLast();
                // The scratch runs under the typing lock so it cannot interleave with live typing.
                await _typing.WaitAsync();
                try
                {
                    Interlocked.Decrement(ref _queued);
                    await ScratchLast();   // the scratch undoes the last piece, if any
                    continue;
                }
                finally
                {
                    _typing.Release();
                }
            }

            var cleaned = Polish.ApplyTracked(raw);
            if (_book && cleaned.Text.Length > 0)
            {
                EasyFix.Book.Add(EasyFix.Piece(parts, raw, cleaned));
            }
            string text = cleaned.Text;

            // In Chat style the trailing full stop is held back. It is released before the next
            // piece's words, or when the next piece arrives in at-end mode.
            bool hold = _style == WriteStyle.Chat && ProgramStyle.HoldsStop(text);
            if (hold)
            {
                text = text[..^1];
            }
            if (!Live)
            {
                // At-end mode sends each piece whole as "heard" and "partial". An earlier held
                // stop goes first, as its own "words" message.
                Interlocked.Decrement(ref _queued);
                if (text.Length > 0)
                {
                    // held-back period, surely the sentence is over.
                    if (_heldStop)
                    {
                        _heldStop = false;
                        _stopReleasedFor = number;
                        await _send!(new JsonObject { ["type"] = "words", ["erase"] = 0, ["text"] = "." });
                    }
                    _lastPieceFirst = !_anyTyped;
                    _lastPieceWords = Words(text).ToList();
                    _anyTyped = true;
                    _lastPieceNumber = number;
                    _anyHeard = true;
                    _heldStop = hold;
                    _heldStopPiece = number;
                    _lastEnd = text;
                    await _send!(new JsonObject { ["type"] = "heard", ["text"] = text });
                    await _send!(new JsonObject { ["type"] = "partial", ["text"] = text });
                }
                continue;
            }

            await _typing.WaitAsync();
            try
            {
                Interlocked.Decrement(ref _queued);
                var final = Words(text);

                // What this piece has already typed, live.
                var typed = _typed.TryGetValue(number, out var h) ? h : [];
                _typed.Remove(number); // consumed
                // k is the common prefix of live-typed and final words; only words after it are
                // erased and retyped.
                int k = 0;
                while (k < typed.Count && k < final.Length && typed[k] == final[k])
                {
                    k++;
                }
                int erase = 0;
                if (k < typed.Count)
                {
                    bool had = _anyTypedBefore(number);
                    for (int d = k; d < typed.Count; d++)
                    {
                        // Each erased word counts its leading space, except the session's first
                        // word. Example: live "ab cd", final "ab ce", nothing before it: k = 1,
                        // erase = 2 + 1 = 3.
                        erase += typed[d].Length + (d == 0 && !had ? 0 : 1);
                    }
                    // Recomputed so the retyped words get a leading space only if text remains
                    // before them.
                    _anyTyped = k > 0 || had;
                    if (k == 0)
                    {
                        _piecesWithWords.Remove(number);
                    }
                }

                // Read after the removal above, so a piece fully erased no longer counts as typed
                // before this one. An empty final leaves the last piece with words as the one a
                // scratch erases.
                if (final.Length > 0)
                {
                    _lastPieceFirst = !_anyTypedBefore(number);
                    // for the scratch: all of this piece's words
                    _lastPieceWords = final.ToList();
                    _lastPieceNumber = number;
                }
                await SendWords(number, erase, final[k..]);
                // An empty final keeps the previous piece's held stop and ending.
                if (final.Length > 0)
                {
                    _heldStop = hold;
                    _heldStopPiece = number;
                    _lastEnd = text;
                }
                if (final.Length != 0)
                {
                    await _send!(new JsonObject { ["type"] = "partial", ["text"] = text });
                }
            }
            finally
            {
                _typing.Release();
            }
        }
    }

    private async Task ScratchLast()
    {
        if (_lastPieceWords.Count == 0)
        {
            return;
        }
        int erase = 0;
        for (int k = 0; k < _lastPieceWords.Count; k++)
        {
            // Same counting as the live erase. Example: first piece "ab cd" erases 2 + 0 + 2 + 1 =
            // 5.
            erase += _lastPieceWords[k].Length + (k == 0 && _lastPieceFirst ? 0 : 1);
        }
        // In Chat style, if this piece released the previous piece's held stop, that "." was typed
        // with it. It is erased too and becomes held again.
        bool releasedStop = _style == WriteStyle.Chat && !_lastPieceFirst
            && _stopReleasedFor == _lastPieceNumber && _lastPieceNumber >= 0;
        if (releasedStop)
        {
            erase++;   // the full stop that was released with these words also goes
        }
        _anyTyped = !_lastPieceFirst;
        // Its words are gone, so later pieces no longer count it as typed before them.
        _piecesWithWords.Remove(_lastPieceNumber);
        // Emptied so a second scratch in a row erases nothing.
        _lastPieceWords = [];
        _heldStop = releasedStop;
        // -2 matches no piece number, so a re-held stop is released before the next piece's words.
        _heldStopPiece = -2;
        _stopReleasedFor = -1;
        _lastPieceNumber = -1;
        _lastEnd = "";
        await _send!(new JsonObject { ["type"] = "words", ["erase"] = erase, ["text"] = "" });
    }

    private bool _anyTypedBefore(int number)
        => _piecesWithWords.Any(n => n < number);

    public async Task FinishAsync(Func<JsonObject, Task> send)
    {
        _send ??= send;
        if (_loop == null)
        {
            var self = this;
            _loop = Task.Run(() => self.WriteLoop());
        }
        int finalNumber = _cut.PieceNumber;
        var final = _cut.Flush();
        if (final != null)
        {
            Interlocked.Increment(ref _queued);
            _pieces.Writer.TryWrite((final, finalNumber));
        }
        if (_preview != null)
        {
            // A running preview gets up to 3 s before the channel closes; it is not cancelled.
            await Task.WhenAny(_preview, Task.Delay(3000));
        }
        _pieces.Writer.TryComplete();
        // Awaiting the loop means every queued piece is written before the closing messages.
        await _loop;   // anything still queued is typed before finishing.
        // Formal style adds a closing "." once everything is typed, only if the last ending needs
        // one.
        if (_style == WriteStyle.Formal && Polish.Punctuation && _anyTyped && !_failed
            && ProgramStyle.NeedsStop(_lastEnd))
        {
            await send(new JsonObject { ["type"] = "words", ["erase"] = 0, ["text"] = "." });
        }
        // Nothing was typed or heard: an empty "heard" message is sent, marked quiet when the peak
        // stayed below the cutter's quiet level.
        if (!_anyHeard && !_failed)
        {
            await send(new JsonObject
            {
                ["type"] = "heard", ["text"] = "", ["quiet"] = _cut.Peak < _cut.QuietRms,
            });
        }
    }

    public async ValueTask DisposeAsync()
    {
        _pieces.Writer.TryComplete();
        if (_loop != null)
        {
            // Waits at most 100 ms for the loop and does not stop it.
            await Task.WhenAny(_loop, Task.Delay(100));
        }
    }
}
