namespace YiddishDesktop.Core;

/// The first-try wizard's progress: sound heard, words transcribed,
/// words typed. Each later step implies the earlier ones.
public sealed class FirstTry
{
    /// Speech level (PCM16), at or above which a level counts as sound heard —
    /// a deliberate step above room hum.
    public const float HeardRms = 500f;

    public bool Heard { get; private set; }
    public bool Words { get; private set; }
    public bool Typed { get; private set; }
    /// <summary>
    /// Later steps set the earlier flags, so a single TypedText call is enough for Done.
    /// </summary>
    public bool Done => Heard && Words && Typed;

    /// A level meter reading.
    public void Level(float rms)
    {
        // The threshold is inclusive: exactly 500 counts as heard.
        if (rms >= HeardRms)
        {
            Heard = true;
        }
    }

    /// A transcribed partial.
    public void Partial(string text)
    {
        if (!string.IsNullOrWhiteSpace(text))
        {
            Words = true;
            Heard = true;
        }
    }

    /// Text typed into the user's field. Spaces alone are not words.
    public void TypedText(string text)
    {
        if (!string.IsNullOrWhiteSpace(text))
        {
            Typed = true;
            Words = true;
            Heard = true;
        }
    }

    public void Reset() => Heard = Words = Typed = false;

    /// The prompt key, by wizard state.
    public string Hint(bool listening)
    {
        // Once sound is heard, the listening flag no longer changes the hint.
        if (!listening && !Heard)
        {
            return "start";
        }
        if (!Heard)
        {
            return "speak_up";
        }
        if (!Words)
        {
            return "wait_words";
        }
        return Typed ? "done" : "wait_typing";
    }
}
