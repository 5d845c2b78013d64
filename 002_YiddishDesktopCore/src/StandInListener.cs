using System.Text.Json.Nodes;

namespace YiddishDesktop.Core;

/// <summary>
/// The stand-in answers. The transport is real: PCM goes up, JSON comes back.
///
/// While speech is heard, the current sentence is shown word by word as partial text,
/// and after a few voiced seconds it is sent as heard; then the next sentence begins.
/// </summary>
public sealed class StandInListener : IListener
{
    public IListenSession Open() => new Session();

    sealed class Session : IListenSession
    {
        double _speech, _peak;      // voiced seconds, loudest 0.1 s RMS
        double _windowSq; int _windowN; // current window's sum of squares and sample count
        int _sentence, _wordsShown; // index of the sentence being said; words shown of it
        bool _anyHeard;

        static string[] S => StandInEngine.Sentences;
        /// <summary>
        /// The sentence index wraps around, so speaking past the last sentence starts the list
        /// over.
        /// </summary>
        string Words(int n) => string.Join(' ', S[_sentence % S.Length].Split(' ').Take(n));
        int WordCount() => S[_sentence % S.Length].Split(' ').Length;

        public async Task AudioAsync(ReadOnlyMemory<byte> pcm16, Func<JsonObject, Task> send)
        {
            var bytes = pcm16.ToArray();
            for (var i = 0; i + 1 < bytes.Length; i += 2)
            {
                // Each sample is read as little-endian signed 16-bit from two bytes; a trailing
                // odd byte is ignored.
                var s = (double)(short)(bytes[i] | (bytes[i + 1] << 8));
                _windowSq += s * s;
                // A window is 1600 samples, which is 0.1 s at 16 kHz; each voiced window adds 0.1
                // s of speech.
                if (++_windowN < 1600) continue;
                var rms = Math.Sqrt(_windowSq / _windowN);
                _peak = Math.Max(_peak, rms);
                _windowSq = 0; _windowN = 0;
                if (rms < StandInEngine.QuietRms) continue;
                _speech += 0.1;
                // One word is shown at the start of speech and one more every SecondsPerWord, but
                // never more than the sentence holds.
                var words = Math.Min(WordCount(), (int)Math.Floor(_speech / StandInEngine.SecondsPerWord) + 1);
                // Once a sentence is sent as heard, its counters reset so the next sentence starts
                // showing from one word.
                if (_speech >= StandInEngine.SecondsPerSentence)
                {
                    await send(new() { ["type"] = "heard", ["text"] = S[_sentence % S.Length] });
                    _anyHeard = true; _sentence++; _wordsShown = 0; _speech = 0;
                }
                else if (words > _wordsShown)
                {
                    _wordsShown = words;
                    await send(new() { ["type"] = "partial", ["text"] = Words(_wordsShown) });
                }
            }
        }

        public async Task FinishAsync(Func<JsonObject, Task> send)
        {
            // A sentence that is partly shown is finished as heard in full when recording stops.
            if (_wordsShown > 0)
            {
                await send(new() { ["type"] = "heard", ["text"] = S[_sentence % S.Length] });
                _anyHeard = true;
            }
            else if (!_anyHeard)
                await send(new() { ["type"] = "heard", ["text"] = "", ["quiet"] = _peak < StandInEngine.QuietRms });
        }

        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }
}

public sealed class StandInEngine : LocalEngine
{
    public static readonly string[] Sentences =
    [
        "[טעסט] גוט מארגן, דאס איז א פראבע פון יידיש דיקטירן.",
        "די ווערטער ווערן געשריבן וואו דער קורסאר שטייט.",
        "ווען מען ענדיגט, דריקט מען נאכאמאל דעם שליסל.",
        "א דאנק, און א גוטן טאג.",
    ];
    public const double SecondsPerSentence = 3, SecondsPerWord = 0.45, QuietRms = 100;

    public StandInEngine(byte[] secret) : base(secret, new StandInListener())
    { }

    public new StandInEngine Start() { base.Start(); return this; }
}
