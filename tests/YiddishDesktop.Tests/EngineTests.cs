using System.Security.Cryptography;
using YiddishDesktop.Core;

namespace YiddishDesktop.Tests;

/// The dictation transport as the program joins it: the loopback engine and DictationClient, with a
/// token minted from the run's secret.
public class EngineTests
{
    static byte[] Secret()
    {
        var s = new byte[32];
        using var rng = RandomNumberGenerator.Create();
        rng.GetBytes(s);
        return s;
    }

    /// PCM of a steady tone, loud enough to count as voice.
    internal static byte[] Tone(double seconds, short amplitude = 4000)
    {
        var n = (int)(seconds * Protocol.SampleRate);
        var pcm = new byte[n * 2];
        for (var i = 0; i < n; i++)
        {
            var s = (short)(amplitude * Math.Sin(2 * Math.PI * 220 * i / Protocol.SampleRate));
            pcm[2 * i] = (byte)s;
            pcm[2 * i + 1] = (byte)(s >> 8);
        }
        return pcm;
    }

    [Fact]
    public async Task Speech_comes_back_as_partial_and_heard_words()
    {
        var secret = Secret();
        await using var engine = new StandInEngine(secret).Start();
        await using var client = new DictationClient();
        var partial = new List<string>();
        var heard = new List<string>();
        client.Partial += t => { lock (partial) partial.Add(t); };
        client.Heard += t => { lock (heard) heard.Add(t); };

        await client.ConnectAsync(engine.Url, Tokens.Mint(secret, "dictation", 60), CancellationToken.None);
        await client.SendAudioAsync(Tone(4));
        var seconds = await client.StopAsync();

        Assert.NotEmpty(partial);
        Assert.Contains(StandInEngine.Sentences[0], heard);
        Assert.Equal(4, seconds);
    }

    [Fact]
    public async Task A_token_of_another_secret_is_refused_with_4001()
    {
        await using var engine = new StandInEngine(Secret()).Start();
        await using var client = new DictationClient();
        DictationProblem? problem = null;
        client.Problem += p => problem = p;

        await Assert.ThrowsAsync<DictationFailed>(() =>
            client.ConnectAsync(engine.Url, Tokens.Mint(Secret(), "dictation", 60), CancellationToken.None));

        Assert.Equal("unauthorized", problem?.Code);
        Assert.Equal(Protocol.CloseUnauthorized, problem?.CloseCode);
    }

    /// A listener that opens only when the test lets it, so the engine's ready waits.
    sealed class HeldEars : IListener
    {
        public readonly TaskCompletionSource<bool> Asked = new(), Go = new();
        public IListenSession Open() { Asked.TrySetResult(true); Go.Task.Wait(); return new StandInListener().Open(); }
    }

    [Fact]
    public async Task Cancelling_while_the_engine_is_not_ready_yet_cancels_the_connect()
    {
        var secret = Secret();
        var ears = new HeldEars();
        await using var engine = new LocalEngine(secret, ears).Start();
        await using var client = new DictationClient();
        using var cts = new CancellationTokenSource();

        var connect = client.ConnectAsync(engine.Url, Tokens.Mint(secret, "dictation", 60), cts.Token);
        await ears.Asked.Task;   // connected and started: only the ready is waited for
        cts.Cancel();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => connect);
        ears.Go.SetResult(true);
    }

    /// A listener in live words whose previews hear nothing yet, and whose final reads are these, a
    /// piece each.
    sealed class Reads(params string[] finals) : IPieceWriter
    {
        int _next;
        public Task Ready => Task.CompletedTask;
        public bool LiveWords => true;
        public Task<string> TranscribeAsync(float[] samples, CancellationToken ct = default) => throw new NotSupportedException();
        public Task<string> PreviewAsync(float[] samples, int piece, CancellationToken ct = default) => Task.FromResult("");
        public Task<string> FinalAsync(float[] samples, int piece, CancellationToken ct = default) => Task.FromResult(finals[_next++]);
    }

    [Fact]
    public async Task In_live_words_a_scratch_erases_just_what_its_piece_typed()
    {
        (PieceSession.TypeAtEnd, PieceSession.Polish) = (false, new TextPolish());
        var session = new PieceSession(new Reads("ab cd", "scratch that", "ef gh", "scratch that"));
        var words = new List<(int, string)>();
        Task Send(System.Text.Json.Nodes.JsonObject m)
        {
            if ((string?)m["type"] == "words") words.Add(((int)m["erase"]!, (string)m["text"]!));
            return Task.CompletedTask;
        }
        // Four bursts, each a piece of its own.
        var pcm = Enumerable.Range(0, 4).SelectMany(_ => Tone(0.6).Concat(new byte[Protocol.SampleRate * 2])).ToArray();
        await session.AudioAsync(pcm, Send);
        await session.FinishAsync(Send);

        // The second piece after a scratch is the first text again: no space before it to erase.
        Assert.Equal([(0, "ab cd"), (5, ""), (0, "ef gh"), (5, "")], words);
    }

    [Fact]
    public void The_embedded_voice_model_loads_and_hears_no_voice_in_silence()
    {
        var vad = VoiceDetector.TryCreate();
        Assert.True(vad is not null, VoiceDetector.LoadProblem);
        Assert.InRange(vad!.Feed(new float[VoiceDetector.Frame * 4]), 0f, 0.3f);
    }
}
