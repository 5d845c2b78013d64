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

    [Fact]
    public void The_embedded_voice_model_loads_and_hears_no_voice_in_silence()
    {
        var vad = VoiceDetector.TryCreate();
        Assert.True(vad is not null, VoiceDetector.LoadProblem);
        Assert.InRange(vad!.Feed(new float[VoiceDetector.Frame * 4]), 0f, 0.3f);
    }
}
