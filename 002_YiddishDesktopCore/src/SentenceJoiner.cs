namespace YiddishDesktop.Core;

public sealed class SentenceJoiner {
    /// The first sentence spoken stands on its own; every one after it steps
    /// off the one before with a space.
    public string Next(string sentence) {
        // Only spaces go: a line break said at the end of a sentence is what was asked for.
        sentence = sentence.Trim(' ');
        if (sentence.Length == 0) return "";
        // Only a sentence with text sets continuing, so blank input never adds a space before the
        // next one.
        string joined = continuing ? " " + sentence : sentence;
        continuing = true;
        return joined;
    }
    /// When continuing what is already there, even the first sentence steps off it.
    public SentenceJoiner(bool continuing = false) { this.continuing = continuing; }
    bool continuing;
}
