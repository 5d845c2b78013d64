namespace YiddishDesktop.Core;

/// <summary>What the window says when a key we would register for him is already another program's —
/// an office suite or a password manager already has it, and a key that is taken by another program
/// is <i>taken</i>, not "in use". The caller says what his key was for; the names read the same
/// wherever we say it.</summary>
public static class KeyTaken
{
    /// <summary>
    /// A format string: {0} is the key's name, filled by the caller.
    /// </summary>
    public const string Title = "{0} is used by another program";

    /// <summary>
    /// An action with no line of its own, dictate included, gets the plain wording.
    /// </summary>
    public static string WhatFor(string action) => action switch
    {
        ShortcutActions.English => "Pick a free key for Yiddish → English, and carry on.",
        ShortcutActions.Wordbook => "Pick a free key for adding a word, and carry on.",
        ShortcutActions.Again => "Pick a free key for typing your last words again, and carry on.",
        _ => "Pick a free key and carry on.",
    };
}
