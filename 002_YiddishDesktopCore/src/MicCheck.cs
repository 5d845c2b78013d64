// ------------------------------------------------------------------
//  Microphone check — what "check the microphone" does.
//
//  The RMS of int16 PCM pieces, and a verdict from them: silent
//  (≤60) / quiet (below 600) / good / loud (>18000 in over a quarter
//  of all pieces), by the average of the loudest fifth.
// ------------------------------------------------------------------
namespace YiddishDesktop.Core;

public static class MicCheck
{
    // The buckets.
    public const float SilentRms = 60, QuietRms = 600, LoudRms = 18000;
    public const int Seconds = 3;

    /// <summary>Root-mean-square of int16 little-endian PCM.</summary>
    public static float Rms(ReadOnlySpan<byte> pcm16)
    {
        // A trailing odd byte is not counted in n and never read by the loop.
        double sum = 0; int n = pcm16.Length / 2;
        for (int i = 0; i + 1 < pcm16.Length; i += 2)
        {
            // The two bytes are combined little-endian and the cast to short gives the sign.
            double v = (short)(pcm16[i] | pcm16[i + 1] << 8);
            sum += v * v;
        }
        return n == 0 ? 0 : (float)Math.Sqrt(sum / n);
    }

    /// <summary>The verdict from the pieces' own values.</summary>
    public static string Judge(IReadOnlyList<float> pieces)
    {
        static float Average(IEnumerable<float> xs) { var a = xs.ToArray(); return a.Length == 0 ? 0 : (float)a.Average(x => x); }
        if (pieces.Count == 0) return "silent";
        // At least one piece is averaged. With 10 pieces, the loudest 2 are averaged.
        float loudestFifth = Average(pieces.OrderByDescending(x => x).Take(Math.Max(1, pieces.Count / 5)));
        if (loudestFifth < SilentRms) return "silent";
        if (loudestFifth < QuietRms) return "quiet";
        // Loud needs strictly more than a quarter: with 10 pieces, that is 3 above 18000.
        if (pieces.Count(x => x > LoudRms) * 4 > pieces.Count) return "loud";
        return "good";
    }

    /// <summary>int16 LE PCM → floats in [-1, 1].</summary>
    public static float[] Samples(ReadOnlySpan<byte> pcm16)
    {
        var floats = new float[pcm16.Length / 2];
        // Dividing by 32768 maps -32768 to exactly -1. The top value is just under 1.
        for (int i = 0; i < floats.Length; i++) floats[i] = (short)(pcm16[2 * i] | pcm16[2 * i + 1] << 8) / 32768f;
        return floats;
    }
}
