namespace YiddishDesktop.Core;

/// <summary>
/// When and how a learned word was made — what sorts the newest to the top and what
/// the “New” tag on a row is read from.
/// </summary>
public sealed class WordOrigin
{
    public DateTime At { get; set; }

    /// <summary>Made after "learn my words" was switched on.</summary>
    public bool AfterTerms { get; set; }

    public string? Mark { get; set; }

    public DateTime? MarkAt { get; set; }

    /// <summary>The way the word was made — one of <see cref="WordWays"/>.</summary>
    public string How { get; set; } = WordWays.Typed;
}

/// <summary>The ways a word can be made.</summary>
public static class WordWays
{
    public const string Key = "key";
    public const string Remember = "remember";
    public const string History = "history";
    public const string Home = "home";
    public const string Typed = "typed";
    public const string Import = "import";
    public const string Fixed = "fixed";

    /// <summary>
    /// Known checks against this list; a way added above but not here reads back as typed.
    /// </summary>
    public static readonly string[] All = [Key, Remember, History, Home, Typed, Import, Fixed];

    /// <summary>Back to a known way — anything else counts as typed.</summary>
    public static string Known(string? how) => how is not null && All.Contains(how) ? how : Typed;
}
