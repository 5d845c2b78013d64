// ------------------------------------------------------------------
//  SilenceStop — stop talking, and the recording stops by itself.
//
//  Anything at or above VoiceRms counts as voice; once Seconds have
//  passed without it, the recording is due to stop. Zero seconds
//  means never.
// ------------------------------------------------------------------
namespace YiddishDesktop.Core;

public sealed class SilenceStop
{
    /// <summary>Keeps recording running over breaths.</summary>
    public const float VoiceRms = 450f;

    public static readonly int[] Choices = [0, 10, 30, 60];

    public int Seconds { get; set; }

    private long _lastVoice;

    /// <summary>
    /// Begin must be called before Due is polled. Otherwise _lastVoice is 0, and the recording is
    /// due at once.
    /// </summary>
    public void Begin(long nowMs) => Interlocked.Exchange(ref _lastVoice, nowMs);

    public void Feed(float rms, long nowMs)
    {
        // The Interlocked calls let Feed run on the audio thread while Due is polled elsewhere.
        if (rms >= VoiceRms) Interlocked.Exchange(ref _lastVoice, nowMs);
    }

    /// <summary>
    /// When Seconds is 0 or negative, the recording is never due. With 10, it is due 10000 ms after
    /// the last voice.
    /// </summary>
    public bool Due(long nowMs) => Seconds > 0 && nowMs - Interlocked.Read(ref _lastVoice) >= Seconds * 1000L;
}
