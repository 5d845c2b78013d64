using System.Reflection;

namespace YiddishDesktop.Tests;

/// A profile of its own for a test that starts the program: HOME and the XDG folders Mono maps
/// %APPDATA% and %LOCALAPPDATA% to, in a new temp folder. Those and the other variables named are put
/// back, and the folder deleted, at Dispose.
public sealed class Profile : IDisposable
{
    // Mono takes the user's trust store (where cert.sh put the stand-in's certificate) from HOME at its
    // first HTTPS call and keeps it for the run: taken now, before any HOME moves, it stays the user's.
    static Profile() => typeof(System.Net.WebRequest).Assembly.GetType("Mono.Btls.MonoBtlsX509StoreManager")?
        .GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Static)?.Invoke(null, null);

    readonly Dictionary<string, string?> _was;

    public string Dir { get; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "yd-home-" + Guid.NewGuid().ToString("n"))).FullName;

    /// %APPDATA%: the program's settings are in its YiddishDesktop folder.
    public string Config => Path.Combine(Dir, "config");

    public Profile(params string[] more)
    {
        _was = more.Concat(["HOME", "XDG_CONFIG_HOME", "XDG_DATA_HOME"]).ToDictionary(v => v, Environment.GetEnvironmentVariable);
        Environment.SetEnvironmentVariable("HOME", Dir);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Config);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Dir, "data"));
    }

    public void Dispose()
    {
        foreach (var v in _was) Environment.SetEnvironmentVariable(v.Key, v.Value);
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}
