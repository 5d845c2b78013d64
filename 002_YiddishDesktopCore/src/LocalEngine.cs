/*
 * Runs a loopback WebSocket server that turns each accepted TCP connection into one dictation
 * session. Serve does the HTTP upgrade by hand, then checks a query-string token and expects a
 * start message with 16 kHz pcm settings, which opens a listen session. Binary PCM frames then go
 * to that session, counted against the token's MaxSeconds, and a stop message finishes it. Start
 * must run before connections are accepted, and DisposeAsync ends the accept loop. Every send on
 * one connection, including those the session makes through the Write callback, passes through a
 * single semaphore.
 */
namespace YiddishDesktop.Core;

using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// The whole engine on THIS machine: a loopback WebSocket server for
/// dictation. The app connects to ws://127.0.0.1:port/v1/dictation/live
/// with a token signed by the app's own secret; the audio never leaves
/// the machine.
///
/// The engine verifies every token with that secret, so a loopback port
/// any other local process could guess is not enough to get at the
/// microphone.
/// </summary>
public class LocalEngine : IAsyncDisposable
{
    private readonly byte[] _secret;
    private readonly IListener _ears;
    /// <summary>
    /// Port 0 lets the OS pick a free port when Start binds, so Port and Url are meaningful only
    /// after Start.
    /// </summary>
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
    private readonly CancellationTokenSource _stop = new();
    private Task? _accept;

    /// <summary>
    /// Bounds how long a stop waits for the session to finish before ended is sent anyway.
    /// </summary>
    public TimeSpan FinishTimeout { get; init; } = TimeSpan.FromSeconds(45);
    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;
    public Uri Url => new($"ws://127.0.0.1:{Port}{Protocol.Path}");

    public LocalEngine(byte[] secret, IListener ears)
    {
        _secret = secret;
        _ears = ears;
    }

    public LocalEngine Start()
    {
        _listener.Start();
        _accept = Task.Run(AcceptLoop);
        return this;
    }

    /// <summary>
    /// The loop ends when accepting throws, which includes cancellation and the listener stopping
    /// in DisposeAsync. Each client is served on its own unawaited task, so one long session does
    /// not hold up others.
    /// </summary>
    private async Task AcceptLoop()
    {
        while (!_stop.IsCancellationRequested)
        {
            TcpClient client;
            try { client = await _listener.AcceptTcpClientAsync(_stop.Token); }
            catch (Exception) { break; }
            _ = Task.Run(() => Serve(client));
        }
    }

    /// <summary>
    /// Serve tasks run concurrently, so this is only changed with Interlocked. It counts every
    /// upgraded connection, including ones whose token is then rejected.
    /// </summary>
    public int SessionsServed;

    /// <summary>
    /// One connection is one recording: a start message with the audio
    /// settings, raw PCM, then a stop message, each connection carrying
    /// its own token.
    /// </summary>
    private async Task Serve(TcpClient client)
    {
        using (client)
        {
            var stream = client.GetStream();
            var head = await ReadHead(stream);
            if (head is null) return;
            // The request line looks like "GET /v1/dictation/live?token=abc HTTP/1.1", so target
            // is its second word, or "" when it has none.
            var lines = head.Split("\r\n");
            var target = lines[0].Split(' ').ElementAtOrDefault(1) ?? "";
            var key = lines.FirstOrDefault(l => l.StartsWith("Sec-WebSocket-Key:",
                StringComparison.OrdinalIgnoreCase))?.Split(':', 2)[1].Trim();

            // StartsWith is used so that a query string may follow the path.
            if (key is null || !target.StartsWith(Protocol.Path))
            {
                await stream.WriteAsync("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n"u8.ToArray());
                return;
            }

            // RFC 6455 handshake: the accept value is the base64 SHA-1 of the client key joined to
            // the fixed WebSocket GUID.
            var accept = Convert.ToBase64String(
                SHA1.HashData(Encoding.ASCII.GetBytes(key + Protocol.WebSocketGuid)));
            await stream.WriteAsync(Encoding.ASCII.GetBytes(
                "HTTP/1.1 101 Switching Protocols\r\n" +
                "Upgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " +
                accept + "\r\n\r\n"));

            WebSocket? ws = null;
            try
            {
                ws = WebSocket.CreateFromStream(stream,
                    new WebSocketCreationOptions
                    {
                        IsServer = true,
                        KeepAliveInterval = TimeSpan.FromSeconds(30),
                    });

                Interlocked.Increment(ref SessionsServed);

                // The token rides in the query string.
                var q = target.Contains("token=")
                    ? target[(target.IndexOf("token=") + 6)..].Split('&')[0] : "";
                var token = Uri.UnescapeDataString(q);
                var claims = Tokens.Verify(_secret, token, "dictation", out var err);
                if (claims is null) { await Close(ws, 4001, err!); return; }

                // A WebSocket allows one send at a time, and the session may call Write while this
                // loop also writes, so every send and the final close take this gate.
                var gate = new SemaphoreSlim(1, 1);
                // Drops the message if the socket is no longer open or the send fails, so a client
                // that has gone away does not abort the session.
                async Task Write(JsonObject o)
                {
                    await gate.WaitAsync();
                    try
                    {
                        if (ws!.State == WebSocketState.Open)
                            await ws.SendAsync(Encoding.UTF8.GetBytes(o.ToJsonString()),
                                WebSocketMessageType.Text, true, CancellationToken.None);
                    }
                    catch (Exception ex) when (ex is WebSocketException or IOException or ObjectDisposedException) { }
                    finally { gate.Release(); }
                }

                // Fragments collect in msg until EndOfMessage. payload is then the whole message,
                // and msg is emptied for the next one.
                var buf = new byte[65536];
                var msg = new MemoryStream();
                var started = false;
                long totalBytes = 0;  // raw PCM so far in this session
                IListenSession? session = null;
                try
                {
                    while (ws.State == WebSocketState.Open)
                    {
                        var r = await ws.ReceiveAsync(buf, CancellationToken.None);
                        if (r.MessageType == WebSocketMessageType.Close) break;
                        msg.Write(buf, 0, r.Count);
                        if (!r.EndOfMessage) continue;

                        var payload = msg.ToArray();
                        msg.SetLength(0);

                        if (r.MessageType == WebSocketMessageType.Text)
                        {
                            var e = Protocol.Parse(Encoding.UTF8.GetString(payload));
                            var obj = JsonNode.Parse(payload) as JsonObject;
                            // The first message must be a start with sample_rate 16000 and
                            // encoding "pcm", or the connection closes with 4002. After start,
                            // text messages other than stop are ignored.
                            if (!started)
                            {
                                if (e.Type != "start"
                                    || obj?["sample_rate"]?.GetValue<int>() != 16000
                                    || (string?)obj?["encoding"] != "pcm")
                                { await Close(ws, 4002, "settings"); break; }
                                started = true;
                                session = _ears.Open();
                                await Write(new JsonObject { ["type"] = "ready" });
                            }
                            else if (e.Type == "stop")
                            {
                                // If FinishTimeout elapses first, stop proceeds without waiting
                                // further for the finish task. The seconds value assumes 16-bit
                                // mono at 16 kHz, which is 32000 bytes per second, so 80000 bytes
                                // reports 2.5.
                                await Task.WhenAny(session!.FinishAsync(Write), Task.Delay(FinishTimeout));
                                await Write(new JsonObject
                                {
                                    ["type"] = "ended",
                                    ["seconds"] = Math.Round(totalBytes / (16000 * 2.0), 2),
                                });
                                // The close also takes the gate, so it cannot overlap a send that
                                // the session started.
                                await gate.WaitAsync();
                                try { await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "done", CancellationToken.None); }
                                finally { gate.Release(); }
                                break;
                            }
                        }
                        else
                        {
                            if (!started) { await Close(ws, 4002, "audio before start"); break; }
                            totalBytes += payload.Length;
                            // The limit is checked before forwarding, so the chunk that crosses it
                            // never reaches the session. With MaxSeconds 60, up to 1920000 bytes
                            // pass, and anything more ends the session, reporting exactly 60
                            // seconds.
                            if (totalBytes / (16000 * 2.0) > claims.MaxSeconds)
                            {
                                await Write(new JsonObject { ["type"] = "error", ["code"] = "minutes_used" });
                                await Write(new JsonObject
                                {
                                    ["type"] = "ended",
                                    ["seconds"] = (double)claims.MaxSeconds,
                                });
                                await Close(ws, 4004, "minutes used");
                                break;
                            }
                            await session!.AudioAsync(payload, Write);
                        }
                    }
                }
                catch (Exception ex) when (ex is WebSocketException or IOException) { }
                finally { if (session is not null) await session.DisposeAsync(); }
            }
            finally { ws?.Dispose(); }
        }
    }

    /// <summary>
    /// Casts the custom 4000-range codes to WebSocketCloseStatus. Failures are ignored because the
    /// peer may already be gone.
    /// </summary>
    private static async Task Close(WebSocket ws, int code, string why)
    {
        try { await ws.CloseAsync((WebSocketCloseStatus)code, why, CancellationToken.None); }
        catch (Exception) { }
    }

    /// <summary>
    /// Reads one byte at a time so nothing past the blank line is consumed, which leaves the stream
    /// at the first WebSocket frame. It returns null on end of stream or after 16384 characters
    /// without a header end.
    /// </summary>
    private static async Task<string?> ReadHead(NetworkStream s)
    {
        var sb = new StringBuilder();
        var one = new byte[1];
        while (sb.Length < 16384)
        {
            if (await s.ReadAsync(one) == 0) return null;
            sb.Append((char)one[0]);
            if (sb.Length >= 4 && sb[^1] == '\n' && sb[^2] == '\r' && sb[^3] == '\n' && sb[^4] == '\r')
                return sb.ToString();
        }
        return null;
    }

    /// <summary>
    /// Waits at most one second for the accept loop and does not wait for Serve tasks still
    /// running.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        _stop.Cancel();
        _listener.Stop();
        if (_accept is not null) await Task.WhenAny(_accept, Task.Delay(1000));
        GC.SuppressFinalize(this);
    }
}
