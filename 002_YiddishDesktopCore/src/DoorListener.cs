/*
 * Turns a piece of speech into text by posting it to a cloud engine over HTTP. PreviewAsync and
 * FinalAsync both call TranscribeAsync. TranscribeAsync builds a multipart form by hand, with
 * three fixed fields and the audio packed by Wav, and sends it with a bearer key. It maps each
 * kind of failure to a ListenerProblem code, and each successful reply raises Written with timing.
 * Open wraps this object in a PieceSession.
 */
using System.Buffers;
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text.Json.Nodes;

namespace YiddishDesktop.Core;

/// <summary>
/// The cloud listener: each piece of speech goes to the engine as a wav file and the text comes
/// back as JSON.
/// </summary>
public sealed class DoorListener : IPieceWriter, IListener
{
    public const string DefaultBase = "https://ai.speech.example/yiddish/v1";
    private readonly HttpClient _http;
    private readonly string _base;
    private readonly string _key;

    public event Action<PieceTiming>? Written;
    public DoorListener(string key, string? baseUrl = null, HttpClient? http = null)
    {
        _key = key;
        // Trailing slashes are trimmed so the appended "/audio/..." path never produces "//".
        _base = (baseUrl ?? DefaultBase).TrimEnd('/');
        // The 40-second timeout applies only to a client made here; a passed-in client keeps its
        // own settings.
        _http = http ?? new HttpClient { Timeout = TimeSpan.FromSeconds(40) };
    }
    /// <summary>
    /// The cloud needs no local model, so it is ready the moment it is made.
    /// </summary>
    public Task Ready => Task.CompletedTask;

    public bool English { get; init; }

    public bool LiveWords => true;

    public IListenSession Open() => new PieceSession(this);

    // The cloud reads a piece the same way while it is spoken and once it is done.
    public Task<string> PreviewAsync(float[] samples, int piece, CancellationToken ct = default)
        => TranscribeAsync(samples, ct);

    public Task<string> FinalAsync(float[] samples, int piece, CancellationToken ct = default)
        => TranscribeAsync(samples, ct);

    /// <summary>
    /// Sends one piece of speech to the cloud as a wav and returns the cleaned text, or its
    /// English translation when <see cref="English"/> is set.
    /// </summary>
    public async Task<string> TranscribeAsync(float[] samples, CancellationToken ct = default)
    {
        var sw = Stopwatch.StartNew();
        // The random boundary keeps the delimiter from colliding with the wav bytes.
        var boundary = "yd" + Guid.NewGuid().ToString("N");
        var form = new MemoryStream();

        // Writes the UTF-8 bytes of a form fragment straight into the body.
        void Text(string text)
        {
            var b = System.Text.Encoding.UTF8.GetBytes(text);
            form.Write(b);
        }
        foreach (var (name, value) in new[] { ("model", "yiddish-stt"), ("language", "yi"), ("response_format", "json") })
        {
            Text($"--{boundary}\r\nContent-Disposition: form-data; name=\"{name}\"\r\n\r\n{value}\r\n");
        }
        Text($"--{boundary}\r\nContent-Disposition: form-data; name=\"file\"; filename=\"piece.wav\"\r\nContent-Type: audio/wav\r\n\r\n");
        form.Write(Wav(samples));
        // The closing delimiter ends with "--", after the CRLF that ends the file part.
        Text($"\r\n--{boundary}--\r\n");

        var content = new ByteArrayContent(form.ToArray());
        // Set without validation so the boundary parameter goes out exactly as written in the
        // body.
        content.Headers.TryAddWithoutValidation("Content-Type", "multipart/form-data; boundary=" + boundary);
        using var req = new HttpRequestMessage(HttpMethod.Post, _base + (English ? "/audio/translations" : "/audio/transcriptions"))
        {
            Content = content
        };
        req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _key);
        HttpResponseMessage resp;
        try
        {
            resp = await _http.SendAsync(req, ct);
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException && !ct.IsCancellationRequested)
        {
            throw new ListenerProblem("offline", e.Message);
        }
        using (resp)
        {
            var body = await resp.Content.ReadAsStringAsync(ct);
            // This runs before any status check, so an HTML reply counts as "blocked" whatever its
            // status code.
            if ((resp.Content.Headers.ContentType?.MediaType?.Contains("html") ?? false)
                    || body.TrimStart().StartsWith('<'))
            {
                throw new ListenerProblem("blocked",
                    $"{(int)resp.StatusCode} web page instead of the engine");
            }
            if (resp.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
            {
                throw new ListenerProblem("unauthorized", $"{(int)resp.StatusCode}");
            }
            if (resp.StatusCode is (HttpStatusCode)429 or HttpStatusCode.ServiceUnavailable)
            {
                throw new ListenerProblem("busy", $"{(int)resp.StatusCode}");
            }
            // Any other non-success status becomes "engine_error" carrying just the numeric code.
            if (!resp.IsSuccessStatusCode)
            {
                throw new ListenerProblem("engine_error", $"{(int)resp.StatusCode}");
            }
            string raw;
            try
            {
                // A missing "text" or a JSON null body gives ""; a body that fails to parse
                // becomes "engine_error".
                raw = (string?)JsonNode.Parse(body)?["text"] ?? "";
            }
            catch (Exception)
            {
                throw new ListenerProblem("engine_error", "answer was not JSON");
            }
            raw = PieceText.Clean(raw);
            // Audio length assumes 16 kHz, so 24000 samples report 1.5 seconds.
            Written?.Invoke(new PieceTiming(samples.Length / 16000.0, sw.Elapsed.TotalSeconds, 0, raw.Length));
            return raw;
        }
    }

    /// <summary>
    /// Packs samples as a 44-byte-header mono 16-bit PCM wav at 16 kHz. The byte rate is 32000 and
    /// the block align is 2. For 16000 samples the data is 32000 bytes, the RIFF size is 32036 and
    /// the file is 32044 bytes.
    /// </summary>
    public static byte[] Wav(float[] samples)
    {
        using var ms = new MemoryStream(44 + samples.Length * 2);
        using (var bw = new BinaryWriter(ms))
        {
            bw.Write("RIFF"u8);
            bw.Write(36 + samples.Length * 2);
            bw.Write("WAVE"u8);
            bw.Write("fmt "u8);
            bw.Write(16);
            bw.Write((short)1);
            bw.Write((short)1);
            bw.Write(16_000);
            bw.Write(32_000);
            bw.Write((short)2);
            bw.Write((short)16);
            bw.Write("data"u8);
            bw.Write(samples.Length * 2);
            foreach (var f in samples)
            {
                // Scales to 16 bits: 1.0 gives 32767, while -1.5 gives about -49150 and is clamped
                // to -32768.
                bw.Write((short)Math.Clamp(Math.Round(f * 32767f), -32768, 32767));
            }
        }
        return ms.ToArray();
    }
}
