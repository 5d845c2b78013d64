using System.Text.Json.Nodes;

namespace YiddishDesktop.Core;

// What the app and the streaming transcription engine say to each other, and nothing else lives here.
public static class Protocol
{
    /// <summary>
    /// The audio sent after the start message must match this rate; BytesPerSecond is 16000 samples
    /// times 2 bytes.
    /// </summary>
    public const int SampleRate = 16000;

    // 16 kHz, 16-bit, mono, little-endian: 32 kB per second.
    public const int BytesPerSecond = 32000;

    public const string Path = "/v1/dictation/live";

    // RFC 6455: appended to the client's key before the SHA-1 of the handshake answer.
    public const string WebSocketGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

    public const int CloseUnauthorized = 4001;
    public const int CloseBadSettings = 4002;
    public const int CloseBusy = 4003;
    public const int CloseMinutesUsed = 4004;

    // First the settings, then the audio, then {"type":"stop"}.
    public static string StartMessage(string language = "yi") =>
        new JsonObject
        {
            ["type"] = "start",
            ["sample_rate"] = SampleRate,
            ["encoding"] = "pcm",
            ["language"] = language,
        }.ToJsonString();

    public static string StopMessage() => """{"type":"stop"}""";

    public static EngineEvent Parse(string json)
    {
        // JSON that is not an object yields an event whose Type is empty rather than throwing;
        // text that is not JSON still throws.
        var o = JsonNode.Parse(json) as JsonObject ?? new JsonObject();
        return new EngineEvent(
            (string?)o["type"] ?? "",
            (string?)o["text"],
            o["seconds"] is JsonValue v && v.TryGetValue<double>(out var seconds) ? seconds : null,
            (string?)o["code"],
            (string?)o["message"],
            o["quiet"] is JsonValue q && q.TryGetValue<bool>(out var quiet) && quiet,
            o["erase"] is JsonValue e && e.TryGetValue<int>(out var erase) ? erase : 0);
    }
}

public sealed record EngineEvent(string Type, string? Text, double? Seconds, string? Code, string? Message, bool Quiet, int Erase = 0);
