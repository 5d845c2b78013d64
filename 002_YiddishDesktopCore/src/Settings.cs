/*
 * Holds the constant default for each user setting, the enums for key style, modifier keys and
 * writing style, and the interfaces through which a listener opens sessions. A session takes audio
 * bytes and is then finished, and both steps hand JSON objects to a callback that the caller
 * supplies.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace YiddishDesktop.Core;

// Default values for the user's settings.

public static class Defaults
{
    public const int StopAfterSilence = 30;
    public const int HistoryDays = 7;
    public const string KeyStyle = "both";
    public const string MicBarMode = "always";
    public const string MicDevice = "";
    public const bool StartWithWindows = true;
    public const bool CleanUp = true;
    public const bool Punctuation = true;
    public const bool AutoUpdates = true;
    public const bool Sounds = true;
    public const bool BetterWords = false;
    public const bool SpaceAfter = true;
    public const bool FixButton = true;
    public const bool AutoReports = true;
    public const bool ProgramStyle = true;
    public const bool SoundsLike = true;
}

public interface IKeptParts
{
    IReadOnlyList<KeptPart> TakeParts(int piece);
}

public interface IListenSession : IAsyncDisposable
{
    Task AudioAsync(ReadOnlyMemory<byte> pcm16, Func<JsonObject, Task> send);
    Task FinishAsync(Func<JsonObject, Task> send);
}

public interface IListener
{
    IListenSession Open();
}

public enum KeyStyle { Both, Tap, Hold, DoubleTap }

/// <summary>
/// Each modifier is a distinct power of two, so several can be combined with bitwise OR and tested
/// separately, for example Ctrl | Shift gives 6.
/// </summary>
[Flags]
public enum Mods
{
    None = 0,
    Alt = 1,
    Ctrl = 2,
    Shift = 4,
    Win = 8,
}

public enum WriteStyle { Plain, Chat, Formal }

public static class Release098
{
    public const bool BetterWordsOffered = true;
}
