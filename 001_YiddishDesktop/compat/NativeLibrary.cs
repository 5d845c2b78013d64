// net48 has no NativeLibrary. Listeners only loads a DLL by name or by full path, which is
// what LoadLibrary does.
namespace System.Runtime.InteropServices;

internal static class NativeLibrary
{
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern IntPtr LoadLibrary(string name);

    public static bool TryLoad(string name, out IntPtr handle) => (handle = LoadLibrary(name)) != IntPtr.Zero;

    public static IntPtr Load(string path)
    {
        var h = LoadLibrary(path);
        return h != IntPtr.Zero ? h : throw new DllNotFoundException(path);
    }
}
