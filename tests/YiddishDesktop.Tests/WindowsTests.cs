using System.Runtime.CompilerServices;
using System.Text;
using YiddishDesktop.Core;

namespace YiddishDesktop.Tests;

/// The program's own Windows classes (Typer through Native, Mic, KeyHook) against the Windows
/// stand-in, stubs/win, which the app's dllmaps load here. The stand-in reads its environment on
/// each call, but YD_KEYS only once, when the first hook of the process is set.
public class WindowsTests : IDisposable
{
    /// Before any test of this assembly: a keyboard file for the first hook, whichever test sets it.
    /// A test command that names its own keeps it.
    [ModuleInitializer]
    internal static void KeyboardFile()
    {
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("YD_KEYS")))
            Environment.SetEnvironmentVariable("YD_KEYS", Path.Combine(Path.GetTempPath(), "yd-keys-" + Guid.NewGuid().ToString("n")));
    }

    static readonly string[] Outside = { "YD_TYPED", "YD_MIC_DEVICES", "YD_MIC_WAV" };
    readonly Dictionary<string, string?> _was = Outside.ToDictionary(v => v, Environment.GetEnvironmentVariable);
    readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "yd-win-" + Guid.NewGuid().ToString("n"))).FullName;

    public void Dispose()
    {
        foreach (var v in _was) Environment.SetEnvironmentVariable(v.Key, v.Value);
        Directory.Delete(_dir, true);
    }

    [Fact]
    public void Typed_text_lands_in_the_focused_window_and_an_erase_backspaces_first()
    {
        var typed = Path.Combine(_dir, "typed.txt");
        Environment.SetEnvironmentVariable("YD_TYPED", typed);

        Assert.Equal(Typer.Result.Typed, Typer.Type("שלום 👋\r\nוועלט"));
        Assert.Equal(Typer.Result.Typed, Typer.Type("!", erase: 3));

        Assert.Equal("שלום 👋\nוועלט\b\b\b!", File.ReadAllText(typed, Encoding.UTF8));
    }

    [Fact]
    public void The_microphone_hears_the_WAV_it_was_given()
    {
        var samples = Enumerable.Range(0, 8000).Select(i => (short)(i * 37 - 20000)).ToArray();   // half a second
        var pcm = samples.SelectMany(BitConverter.GetBytes).ToArray();
        var wav = Path.Combine(_dir, "mic.wav");
        using (var w = new BinaryWriter(File.Create(wav)))
        {
            w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + pcm.Length); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(16000); w.Write(32000); w.Write((short)2); w.Write((short)16);
            w.Write(Encoding.ASCII.GetBytes("data")); w.Write(pcm.Length); w.Write(pcm);
        }
        Environment.SetEnvironmentVariable("YD_MIC_DEVICES", "");
        Assert.Equal("no_mic", new Mic("").Start());
        Environment.SetEnvironmentVariable("YD_MIC_DEVICES", "Desk mic;Headset");
        Environment.SetEnvironmentVariable("YD_MIC_WAV", wav);
        Assert.Equal(new[] { "Desk mic", "Headset" }, Mic.Devices());

        var heard = new List<byte>();
        using var enough = new ManualResetEventSlim();
        using (var mic = new Mic("Headset"))
        {
            mic.Data += chunk => { lock (heard) { heard.AddRange(chunk); if (heard.Count > pcm.Length) enough.Set(); } };
            Assert.Equal("", mic.Start());
            Assert.True(enough.Wait(TimeSpan.FromSeconds(10)));
        }

        lock (heard)
        {
            Assert.Equal(pcm, heard.Take(pcm.Length));
            Assert.All(heard.Skip(pcm.Length), b => Assert.Equal(0, b));   // the room is quiet after it
        }
    }

    [Fact]
    public void A_devices_file_is_read_again_so_writing_it_plugs_and_unplugs()
    {
        var mics = Path.Combine(_dir, "mics");
        File.WriteAllText(mics, "Desk mic\nHeadset\n");
        Environment.SetEnvironmentVariable("YD_MIC_DEVICES", mics);
        Assert.Equal(new[] { "Desk mic", "Headset" }, Mic.Devices());
        File.WriteAllText(mics, "Headset\n");
        Assert.Equal(new[] { "Headset" }, Mic.Devices());
        File.Delete(mics);
        Assert.Empty(Mic.Devices());
    }

    [Fact]
    public void The_hook_records_Ctrl_Shift_K_from_the_keyboard()
    {
        ShortcutRecorder? got = null;
        var ctrlHeld = false;
        using var done = new ManualResetEventSlim();
        using var hook = new KeyHook();
        hook.Record(r => { got = r; ctrlHeld = Native.IsDown(Native.VK_CONTROL); done.Set(); });

        // Left Ctrl, left Shift, K, and all up again once the recording has its answer: the answer
        // is posted to the test's context, so the keys are let go only after it ran.
        var keys = Environment.GetEnvironmentVariable("YD_KEYS")!;
        File.AppendAllText(keys, "down 0xA2\ndown 0xA0\ndown 0x4B\n");

        Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
        File.AppendAllText(keys, "up 0x4B\nup 0xA0\nup 0xA2\n");
        Assert.Equal(new ShortcutSpec(Mods.Ctrl | Mods.Shift, 0x4B), got!.Result);
        Assert.True(ctrlHeld);
    }
}
