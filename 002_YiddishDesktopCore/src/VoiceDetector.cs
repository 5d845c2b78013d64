using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;

namespace YiddishDesktop.Core;

/// <summary>
/// Silero VAD on ONNX Runtime: the embedded graph (<c>vad/silero_vad.onnx</c>), its 64-sample
/// context across calls, and its recurrent state. <c>input</c> is the 64 samples of context + 512
/// new ones, <c>state</c> is 2×1×128, and one run yields one probability in [0..1].
///
/// The session is built once per process and shared; a runtime that cannot load stays
/// unloaded (callers then cut without voice).
/// </summary>
public sealed class VoiceDetector
{
    public const int Frame = 512, Context = 64;          // fixed by the model

    /// <summary>
    /// ExecutionAndPublication runs Load once even under races; a failed load stays null for the
    /// process.
    /// </summary>
    static readonly Lazy<InferenceSession?> Shared = new(Load, LazyThreadSafetyMode.ExecutionAndPublication);

    /// <summary>Name of the exception that stopped the embedded model from loading, if any.</summary>
    public static string? LoadProblem { get; private set; }

    /// <summary>A new detector, or null if the runtime could not be loaded.</summary>
    public static VoiceDetector? TryCreate() => Shared.Value is not null ? new VoiceDetector() : null;

    static InferenceSession? Load()
    {
        try
        {
            // The resource name must match the embedded name exactly or loading fails.
            using var rs = typeof(VoiceDetector).Assembly.GetManifestResourceStream("vad/silero_vad.onnx")
                           ?? throw new InvalidOperationException("resource missing");
            using var ms = new MemoryStream();
            rs.CopyTo(ms);
            var opts = new SessionOptions
            {
                IntraOpNumThreads = 1, InterOpNumThreads = 1,
                GraphOptimizationLevel = GraphOptimizationLevel.ORT_ENABLE_ALL,
            };
            // Loaded from bytes, so the model needs no file on disk.
            return new InferenceSession(ms.ToArray(), opts);
        }
        catch (Exception e) { LoadProblem = e.GetType().Name; return null; }
    }

    readonly float[] _buf = new float[Context + Frame];
    /// <summary>
    /// Replaced by each run's stateN, so one detector must see one stream in order.
    /// </summary>
    float[] _state = new float[2 * 1 * 128];
    int _n;
    static readonly DenseTensor<long> Rate = new(new long[] { 16000 }, ReadOnlySpan<int>.Empty);

    /// <summary>Highest probability (0..1) of the frames completed by these samples, or -1 if none
    /// completed or the runtime failed.</summary>
    public float Feed(ReadOnlySpan<float> samples)
    {
        float p = -1;
        foreach (var s in samples)
        {
            // Samples fill after the 64 context slots; a partial frame waits in the buffer for the
            // next call.
            _buf[Context + _n++] = s;
            if (_n < Frame) continue;
            p = Math.Max(p, Run());
            Array.Copy(_buf, Frame, _buf, 0, Context);   // last 64 samples become next call's context
            _n = 0;
        }
        return p;
    }

    float Run()
    {
        try
        {
            // Copied so the tensor does not share the buffer that the next samples overwrite.
            var i = new DenseTensor<float>(_buf.ToArray(), new[] { 1, Context + Frame });
            var s = new DenseTensor<float>(_state, new[] { 2, 1, 128 });
            using var outs = Shared.Value!.Run(new[]
            {
                NamedOnnxValue.CreateFromTensor("input", i),
                NamedOnnxValue.CreateFromTensor("state", s),
                NamedOnnxValue.CreateFromTensor("sr",    Rate),
            });
            float prob = 0;
            // Output names must match the model's; an absent "output" reads as probability 0.
            foreach (var o in outs)
                if (o.Name == "output")  prob = o.AsEnumerable<float>().First();
                else if (o.Name == "stateN") _state = o.AsEnumerable<float>().ToArray();
            return prob;
        }
        catch { return -1; }
    }

    /// <summary>The model's embedded licence text, or "" if it is missing.</summary>
    public static string Licence()
    {
        using var rs = typeof(VoiceDetector).Assembly.GetManifestResourceStream("vad/LICENSE");
        return rs is null ? "" : new StreamReader(rs).ReadToEnd();
    }
}
