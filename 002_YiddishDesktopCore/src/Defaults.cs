using System.Text.Json;
using System.Text.Json.Nodes;

namespace YiddishDesktop.Core;

/// <summary>
/// What a server's /config says it wants you to start with: the model, whether words are typed
/// as you go, and whether it hears and is sent the words.
/// </summary>
public sealed record ServerDefaults(string? Model, bool? LiveWords)
{
    public bool Hears { get; init; }
    public bool WordsSend { get; init; }

    /// <summary>
    /// The defaults out of a server's /config answer. Null for something that isn't an object at
    /// all; a missing or non-bool flag reads as not set.
    /// </summary>
    public static ServerDefaults? From(JsonNode? n)
    {
        if (n is not JsonObject o) return null;
        // A flag that is missing or not a bool stays null, and the caller then uses its own
        // default.
        bool? live = o["live_words"] is JsonValue lv && lv.TryGetValue<bool>(out var l) ? l : null;
        // A missing or non-string model reads as null. A model of a different JSON type would
        // throw here.
        return new ServerDefaults((string?)o["model"], live)
        {
            WordsSend = o["words_send"] is JsonValue ws && ws.TryGetValue<bool>(out var w) && w,
            Hears = o["hears"] is JsonValue h && h.TryGetValue<bool>(out var b) && b,
        };
    }
}

public static class LiveDefault
{
    /// <summary>
    /// Whether words are typed as you go. Once he has chosen by hand, it is the opposite of typing
    /// at the end; until then it is what the server says.
    /// </summary>
    public static bool On(bool chosenByHand, bool typeAtEnd, bool? serverLive) =>
        chosenByHand ? !typeAtEnd : serverLive == true;

    /// <summary>
    /// Only typing at the end counts as a choice by hand. Otherwise the server decides.
    /// </summary>
    public static bool ChosenByHandFrom(bool typeAtEnd) => typeAtEnd;
}
