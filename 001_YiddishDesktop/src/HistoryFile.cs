using System.Security.Cryptography;
using System.Text;
using YiddishDesktop.Core;

namespace YiddishDesktop;

/// <summary>
/// The corrections people make are kept on this computer, encrypted with something only this
/// person's sign-in can open, so nobody else can read them.
/// </summary>
internal static class HistoryFile
{
    /// <summary>
    /// Save and Load must use the same Entropy. Changing it makes every existing file fail to open,
    /// and Load then treats that as an empty book.
    /// </summary>
    private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("YiddishDesktop/history/v1");

    private static string Path => System.IO.Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "YiddishDesktop", "history.dat");

    /// <summary>Missing, or unreadable, is taken to mean nothing has been learned yet: the app is no worse for it.</summary>
    public static HistoryBook Load()
    {
        try
        {
            if (!File.Exists(Path)) return new HistoryBook();
            var raw = File.ReadAllBytes(Path);
            // With CurrentUser scope, only the same Windows account can unprotect the file. Any
            // other account throws here and gets an empty book.
            var json = Encoding.UTF8.GetString(ProtectedData.Unprotect(raw, Entropy, DataProtectionScope.CurrentUser));
            return HistoryBook.FromJson(json);
        }
        catch (Exception e) { Log.Write("history read: " + e.GetType().Name); return new HistoryBook(); }
    }

    public static void Save(HistoryBook b)
    {
        try
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path)!);
            // Writing a side file first and then moving it over keeps the previous file whole if
            // the write fails partway.
            var tmp = Path + ".new";
            File.WriteAllBytes(tmp, ProtectedData.Protect(Encoding.UTF8.GetBytes(b.ToJson()), Entropy, DataProtectionScope.CurrentUser));
            File.Move(tmp, Path, overwrite: true);
        }
        catch (Exception e)
        {
            // Rare: out of room, or a disk gone read-only. Logged rather than thrown.
            Log.Write("history write: " + e.GetType().Name);
        }
    }

    public static void Delete()
    {
        // File.Delete does not throw when the file is already gone.
        try { File.Delete(Path); }
        catch (Exception e) { Log.Write("history delete: " + e.GetType().Name); }
    }
}
