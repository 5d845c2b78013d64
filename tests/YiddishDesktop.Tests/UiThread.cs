using System.Reflection;
using System.Windows.Forms;

namespace YiddishDesktop.Tests;

/// One thread for every test that drives WinForms: Mono's WindowsFormsSynchronizationContext posts
/// through one control, made on the first thread that asked for it, so work posted from a later
/// thread's program would never run.
internal static class UiThread
{
    static readonly System.Collections.Concurrent.BlockingCollection<Action> Work = new();

    static UiThread()
    {
        var t = new Thread(() => { foreach (var a in Work.GetConsumingEnumerable()) a(); }) { IsBackground = true, Name = "tests' WinForms" };
        t.SetApartmentState(ApartmentState.STA);
        t.Start();
    }

    public static void Run(Action test)
    {
        System.Runtime.ExceptionServices.ExceptionDispatchInfo? failed = null;
        using var done = new ManualResetEventSlim();
        Work.Add(() =>
        {
            // Something that ran first on a thread of its own made Mono's control there; for the
            // while of this test the posts come here, and go back after.
            var post = typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static);
            var was = post?.GetValue(null) as Control;
            if (was is { InvokeRequired: true }) { var here = new Control(); here.CreateControl(); post!.SetValue(null, here); }
            try { test(); }
            catch (Exception e) { failed = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e); }
            finally { post?.SetValue(null, was ?? post.GetValue(null)); done.Set(); }
        });
        done.Wait();
        failed?.Throw();
    }

    /// A control and everything in it, the control first.
    public static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(All).Prepend(c);

    /// Every text a control and what is in it show.
    public static string Says(Control c) => string.Join("\n", All(c).Select(x => x.Text));
}
