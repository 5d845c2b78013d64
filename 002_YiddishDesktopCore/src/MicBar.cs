// ------------------------------------------------------------------
//  MicBar — when the mic-only bar is on screen: always, only while
//  dictating, or never.
// ------------------------------------------------------------------
namespace YiddishDesktop.Core;

public static class MicBar
{
    // The choice names. Three strings because there are three
    // truths the setting can hold.
    public const string Always = "always";
    public const string Dictating = "dictating";
    public const string Hidden = "hidden";

    /// <summary>
    /// What a settings file's micbar holds, as one of the three, migrating a file
    /// that never held it from the old show-mic-panel toggle.
    /// </summary>
    public static string Of(string? saved, bool oldShowMicPanel)
        => saved is Always or Dictating or Hidden
            ? saved!
            : oldShowMicPanel ? Always : Dictating;

    public static bool ShowIdle(string? mode) => mode == Always;
    /// <summary>
    /// Null or unknown modes show the bar while talking.
    /// </summary>
    public static bool ShowWhileTalking(string? mode) => mode != Hidden;
}
