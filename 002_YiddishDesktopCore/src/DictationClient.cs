/*
 * Streams microphone audio to a dictation engine over a WebSocket and turns the engine's text
 * messages into events. ConnectAsync opens the socket with the token in the query string, starts
 * the background receive loop, sends the start message and then waits for "ready". SendAudioAsync
 * and SendTextAsync share one semaphore, so only one send is ever in flight. The receive loop
 * rebuilds whole messages, passes them to Handle, maps the close code to a problem and completes
 * the ended signal that StopAsync waits on. Only the first problem raised by any path reaches
 * Problem.
 */
using System.Net.WebSockets;
using System.Text;

namespace YiddishDesktop.Core;

public sealed class DictationClient : IAsyncDisposable
{
    private readonly ClientWebSocket _ws = new();
    /// <summary>
    /// ClientWebSocket allows one outstanding send at a time, so audio and control text take turns
    /// through this gate.
    /// </summary>
    private readonly SemaphoreSlim _send = new(1, 1);
    /// <summary>
    /// Completed by Handle on "ready". Continuations run asynchronously so awaiting code never runs
    /// inside the receive loop.
    /// </summary>
    private readonly TaskCompletionSource _ready = new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// Completed by an "ended" message with its seconds, or with 0 when the receive loop exits
    /// without one; the first to complete wins.
    /// </summary>
    private readonly TaskCompletionSource<double> _ended = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private Task? _loop;
    /// <summary>
    /// 0 until a problem is raised, then 1. It is swapped atomically in RaiseProblem.
    /// </summary>
    private int _problemRaised;

    public event Action<string>? Partial;
    public event Action<string>? Heard;
    /// <summary>Whole-word corrections: erase this many trailing words, then write Text.</summary>
    public event Action<int, string>? Words;
    /// <summary>Silence, as the engine reports it.</summary>
    public event Action<bool>? Quiet;
    public event Action<DictationProblem>? Problem;
    /// <summary>
    /// Set only by an "ended" message, so it stays null if the engine closes without sending one.
    /// </summary>
    public double? EndedSeconds { get; private set; }

    /// <summary>Connects and waits for the engine to say it is ready.</summary>
    public async Task ConnectAsync(Uri url, string token, CancellationToken ct, TimeSpan? readyTimeout = null)
    {
        // The builder's Query replaces any query already on url. The token is escaped, so "a b"
        // becomes "token=a%20b".
        var withToken = new UriBuilder(url)
        {
            Query = "token=" + Uri.EscapeDataString(token)
        }.Uri;
        if (withToken.IsLoopback)
        {
            _ws.Options.Proxy = null;
        }
        try
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // Connecting gets its own 10-second cap, separate from readyTimeout, and a caller
            // cancellation also ends it.
            cts.CancelAfter(TimeSpan.FromSeconds(10));
            await _ws.ConnectAsync(withToken, cts.Token);
        }
        catch (Exception e) when (e is WebSocketException or OperationCanceledException or HttpRequestException)
        {
            // A timeout, refusal or caller cancel is reported as "offline" first and then thrown.
            RaiseProblem(new DictationProblem("offline", 0, e.Message));
            throw new DictationFailed("offline");
        }
        // The loop must run before the start message goes out so that the "ready" reply, or a
        // close that explains a refusal, is read.
        _loop = Task.Run(ReceiveLoop);
        try
        {
            await SendTextAsync(Protocol.StartMessage("yi"), ct);
        }
        catch (WebSocketException)
        {
            // the engine may close the socket first; the receive loop says why
        }
        // An engine that ends the session before saying ready, or says nothing in time, counts as
        // not ready; a cancelled ct ends the wait with OperationCanceledException.
        var winner = await Task.WhenAny(_ready.Task, _ended.Task, Task.Delay(readyTimeout ?? TimeSpan.FromSeconds(10), ct));
        if (winner != _ready.Task)
        {
            // If ct was cancelled, its Delay task wins and this throws OperationCanceledException
            // instead of reporting not_ready.
            ct.ThrowIfCancellationRequested();
            // When the loop has already reported a close code such as busy, that first problem
            // stands and this one is dropped.
            RaiseProblem(new DictationProblem("not_ready", 0, null));
            throw new DictationFailed("not_ready");
        }
    }

    public async Task SendAudioAsync(ReadOnlyMemory<byte> pcm, CancellationToken ct = default)
    {
        // A socket that is not Open silently takes nothing, so callers need no state check of
        // their own.
        if (_ws.State != WebSocketState.Open)
        {
            // Late audio after the socket closed is dropped.
            return;
        }
        await _send.WaitAsync(ct);
        try
        {
            await _ws.SendAsync(pcm, WebSocketMessageType.Binary, true, ct);
        }
        catch (Exception e) when (e is WebSocketException or ObjectDisposedException)
        {
            // if the socket died mid-send the receive loop reports it; don't crash the mic thread
        }
        finally
        {
            _send.Release();
        }
    }

    public async Task<double?> StopAsync(TimeSpan? wait = null)
    {
        // The stop message is only attempted on an open socket; a send failure is ignored because
        // the wait below still applies.
        if (_ws.State == WebSocketState.Open)
        {
            try
            {
                await SendTextAsync(Protocol.StopMessage(), CancellationToken.None);
            }
            catch (WebSocketException)
            {
            }
        }
        // The close code may be the whole explanation (busy / minutes_used), so give the
        // engine a few seconds to close.
        await Task.WhenAny(_ended.Task, Task.Delay(wait ?? TimeSpan.FromSeconds(8)));
        // This is null when no "ended" message arrived within the wait, even if the socket has
        // already closed.
        return EndedSeconds;
    }

    /// <summary>
    /// Unlike audio sends, failures here reach the caller.
    /// </summary>
    private async Task SendTextAsync(string text, CancellationToken ct)
    {
        await _send.WaitAsync(ct);
        try
        {
            await _ws.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, ct);
        }
        finally
        {
            _send.Release();
        }
    }

    private async Task ReceiveLoop()
    {
        // Each read takes up to 16 KiB; longer messages pile up in msg until EndOfMessage.
        var buf = new byte[16 * 1024];
        var msg = new MemoryStream();
        try
        {
            while (_ws.State == WebSocketState.Open)
            {
                var r = await _ws.ReceiveAsync(buf, CancellationToken.None);
                if (r.MessageType == WebSocketMessageType.Close)
                {
                    break;
                }
                msg.Write(buf, 0, r.Count);
                if (!r.EndOfMessage)
                {
                    continue;
                }
                var raw = msg.ToArray();
                // Resets the length but keeps the stream's capacity for the next message.
                msg.SetLength(0);
                // Binary messages are still assembled, then discarded.
                if (r.MessageType == WebSocketMessageType.Text)
                {
                    Handle(Protocol.Parse(Encoding.UTF8.GetString(raw)));
                }
            }
        }
        catch (Exception e) when (e is WebSocketException or ObjectDisposedException)
        {
            // A drop after the session has already ended is not a problem.
            if (!_ended.Task.IsCompleted)
            {
                RaiseProblem(new DictationProblem("dropped", 0, e.Message));
            }
        }
        // Only application close codes (4000 and up) raise a problem: 4003 gives "busy", 4010
        // gives "engine_error", and 1000 raises nothing.
        var code = (int)(_ws.CloseStatus ?? 0);
        if (code >= 4000)
        {
            var kind = code switch
            {
                4001 => "unauthorized",
                4002 => "bad_settings",
                4003 => "busy",
                4004 => "minutes_used",
                _ => "engine_error"
            };
            RaiseProblem(new DictationProblem(kind, code, _ws.CloseStatusDescription));
        }
        // This is a no-op if an "ended" message already completed the task.
        _ended.TrySetResult(EndedSeconds ?? 0);
    }

    private void Handle(EngineEvent ev)
    {
        switch (ev.Type)
        {
            case "ready":
                _ready.TrySetResult();
                break;
            case "partial" when !string.IsNullOrEmpty(ev.Text):
                Partial?.Invoke(ev.Text!);
                break;
            case "heard":
                // The quiet flag and the text are independent, so one message may fire both
                // events.
                if (ev.Quiet)
                {
                    Quiet?.Invoke(true);
                }
                // A line break alone is text too: what was said was "new line".
                if (!string.IsNullOrEmpty(ev.Text))
                {
                    Heard?.Invoke(ev.Text!);
                }
                break;
            // A message with nothing to erase and no text is skipped; a missing text with an erase
            // count is passed as "".
            case "words" when ev.Erase > 0 || !string.IsNullOrEmpty(ev.Text):
                Words?.Invoke(ev.Erase, ev.Text ?? "");
                break;
            case "error":
                RaiseProblem(new DictationProblem(ev.Code ?? "engine_error", 0, ev.Message));
                break;
            case "ended":
                EndedSeconds = ev.Seconds ?? 0;
                _ended.TrySetResult(EndedSeconds.Value);
                break;
        }
    }

    /// <summary>
    /// Handlers run on whichever thread raised the problem, either the receive loop or the caller.
    /// </summary>
    private void RaiseProblem(DictationProblem p)
    {
        // A protocol error and the socket's close may both report; keep the first.
        if (Interlocked.Exchange(ref _problemRaised, 1) == 0)
        {
            Problem?.Invoke(p);
        }
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            if (_ws.State == WebSocketState.Open)
            {
                // This sends the close without waiting for the reply; the receive loop sees the
                // engine's close and exits.
                await _ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "bye", CancellationToken.None);
            }
        }
        catch (Exception)
        {
        }
        if (_loop is not null)
        {
            // The loop gets at most 2 seconds to finish before the socket is disposed under it.
            await Task.WhenAny(_loop, Task.Delay(2000));
        }
        _ws.Dispose();
    }
}

/// <summary>
/// Carries the same problem code that was raised, both as Message and as Code.
/// </summary>
public sealed class DictationFailed : Exception
{
    public DictationFailed(string code) : base(code) => Code = code;
    public string Code { get; }
}
