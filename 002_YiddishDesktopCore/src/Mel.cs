namespace YiddishDesktop.Core;

using System;
using System.Numerics;

/// <summary>
/// The front end of the speech engine, written out explicitly: 16 kHz
/// log-mel features.
///
/// The geometry: a triangle filterbank over a 512-point FFT with a
/// 400-sample Hann window, a 25 ms window every 10 ms.
/// </summary>
public static class Mel
{
    /// <summary>
    /// At 16 kHz, 400 samples is 25 ms and a hop of 160 is 10 ms.
    /// </summary>
    const int SampleRate = 16000, NFft = 512, Win = 400, Hop = 160;

    /// <summary>
    /// Log-mel features, NeMo's way, channel-major: a flat array of
    /// channels*frames floats, with frames as the fastest axis.
    /// </summary>
    public static (float[] Features, int Frames) LogMel(float[] x, float[,] _fb)
    {
        int nMels = _fb.GetLength(0);
        const int pad = NFft / 2;
        int n = x.Length;
        // Centre padding gives one frame per hop plus one; 16000 samples make 101 frames.
        int frames = 1 + n / Hop;

        // Reflect-101 padding, as torch stft's centre=True uses.
        var padded = new float[n + 2 * pad];
        for (int i = 0; i < n; i++) padded[pad + i] = x[i];
        for (int i = 0; i < pad; i++)
        {
            // Mirrors without repeating the edge sample: padded[pad-1] = x[1]. Min and Max clamp
            // indices for very short inputs, and an empty input would fail here.
            padded[pad - 1 - i] = x[Math.Min(n - 1, i + 1)];
            padded[pad + n + i] = x[Math.Max(0, n - 2 - i)];
        }

        var window = new double[NFft];     // the 400-sample Hann, centred in 512
        // Offset 56 on each side centres the 400-point window in the 512-point frame.
        int off = (NFft - Win) / 2;
        for (int i = 0; i < Win; i++)
            window[off + i] = 0.5 - 0.5 * Math.Cos(2 * Math.PI * i / Win);

        var mel = new double[nMels, frames];
        var spec = new Complex[NFft];
        var power = new double[NFft / 2 + 1];
        for (int t = 0; t < frames; t++)
        {
            for (int i = 0; i < NFft; i++)
                spec[i] = new Complex(padded[t * Hop + i] * window[i], 0);
            Fft(spec);
            for (int k = 0; k <= NFft / 2; k++)
                power[k] = spec[k].Real * spec[k].Real + spec[k].Imaginary * spec[k].Imaginary;
            for (int m = 0; m < nMels; m++)
            {
                double acc = 0;
                for (int k = 0; k <= NFft / 2; k++) acc += _fb[m, k] * power[k];
                // The 2^-24 floor keeps Log finite on silent frames.
                mel[m, t] = Math.Log(acc + Math.Pow(2, -24));   // the log guard NeMo trained with
            }
        }

        // Per-channel mean and variance normalisation over time.
        var features = new float[nMels * frames];
        for (int m = 0; m < nMels; m++)
        {
            double mean = 0;
            for (int t = 0; t < frames; t++) mean += mel[m, t];
            mean /= frames;
            double v = 0;
            for (int t = 0; t < frames; t++) v += (mel[m, t] - mean) * (mel[m, t] - mean);
            // Sample standard deviation (n-1), with 1 as the divisor for a single frame; the 1e-5
            // keeps a constant channel from dividing by zero.
            double std = Math.Sqrt(v / Math.Max(1, frames - 1)) + 1e-5;
            for (int t = 0; t < frames; t++)
                features[m * frames + t] = (float)((mel[m, t] - mean) / std);
        }
        return (features, frames);
    }

    /// <summary>In-place radix-2 FFT; length is a power of two.</summary>
    private static void Fft(Complex[] a)
    {
        int n = a.Length;
        // Bit-reversal permutation: j holds the bit-reversed i, and each pair is swapped only
        // once.
        for (int i = 1, j = 0; i < n; i++)
        {
            int bit = n >> 1;
            for (; (j & bit) != 0; bit >>= 1) j ^= bit;
            j ^= bit;
            if (i < j) (a[i], a[j]) = (a[j], a[i]);
        }
        // Butterflies double in length, 2, 4 ... n, with twiddle factor exp(-2πi/len).
        for (int len = 2; len <= n; len <<= 1)
        {
            var w = Complex.FromPolarCoordinates(1, -2 * Math.PI / len);
            for (int start = 0; start < n; start += len)
            {
                var wk = Complex.One;
                for (int k = 0; k < len / 2; k++)
                {
                    var u = a[start + k];
                    var v = a[start + k + len / 2] * wk;
                    a[start + k] = u + v;
                    a[start + k + len / 2] = u - v;
                    wk *= w;
                }
            }
        }
    }

    /// <summary>The nMels x 257 triangle filterbank the front end uses.</summary>
    public static float[,] MelBank(int nMels)
    {
        // Slaney mel scale: linear below 1000 Hz (15 mel), logarithmic above it.
        static double HzToMel(double hz) => hz < 1000 ? hz / (200.0 / 3) : 15 + Math.Log(hz / 1000) / (Math.Log(6.4) / 27);
        static double MelToHz(double mel) => mel < 15 ? 200.0 / 3 * mel : 1000 * Math.Exp(Math.Log(6.4) / 27 * (mel - 15));

        int bins = NFft / 2 + 1;
        const double lo = 0, hi = 8000;
        var pts = new double[nMels + 2];
        double m0 = HzToMel(lo), m1 = HzToMel(hi);
        // nMels+2 points spaced evenly in mel from 0 to 8000 Hz give each filter its left, centre
        // and right edge.
        for (int i = 0; i < nMels + 2; i++) pts[i] = MelToHz(m0 + (m1 - m0) * i / (nMels + 1));

        var fb = new float[nMels, bins];
        for (int m = 0; m < nMels; m++)
        {
            double left = pts[m], center = pts[m + 1], right = pts[m + 2];
            // Scaling by 2/(right-left) gives each triangle the same area, so wide high-frequency
            // filters do not dominate.
            double scale = 2.0 / (right - left);      // area normalised: NeMo's "slaney"
            for (int k = 0; k < bins; k++)
            {
                // Bin k sits at k·31.25 Hz, so bin 256 is 8000 Hz.
                double hz = k * (SampleRate / 2.0) / (bins - 1);
                double up = (hz - left) / (center - left);
                double down = (right - hz) / (right - center);
                fb[m, k] = (float)(Math.Max(0, Math.Min(up, down)) * scale);
            }
        }
        return fb;
    }
}
