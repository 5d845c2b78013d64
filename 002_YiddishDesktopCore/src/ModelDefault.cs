namespace YiddishDesktop.Core;

/// <summary>Which model we start him on. Until he picks one by hand, he gets what the server says
/// is the default; once he has, he gets the one he chose.</summary>
public static class ModelDefault
{
    /// <summary>
    /// The one server default that counts as the large model. The match is exact and
    /// case-sensitive.
    /// </summary>
    public const string High = "v7b";

    /// <summary>Whether the server's default is the large model. Tested by name, so that anything
    /// else is not taken for it.</summary>
    public static bool IsHigh(string? serverDefault) => serverDefault == High;

    /// <summary>The model he chose whenever he has chosen one, and the server's default otherwise.</summary>
    public static bool Better(bool chosenByHand, bool? saved, string? serverDefault) =>
        chosenByHand ? saved == true : IsHigh(serverDefault);

    /// <summary>
    /// A saved value, true or false, marks a choice by hand; only none falls back to the server's
    /// default.
    /// </summary>
    public static bool ChosenByHandFrom(bool? saved) => saved is not null;
}
