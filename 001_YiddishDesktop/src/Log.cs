namespace YiddishDesktop;

/// <summary>
/// Every exception must have somewhere to go. Free, and it never leaves the
/// machine. This is where a failure leaves evidence without keeping your
/// dictation. Small on disk.
/// </summary>
internal static class Log
{
    public static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "YiddishDesktop", "log.txt");
    public static string CrashFlag => Path.Combine(Path.GetDirectoryName(FilePath)!, "crash.flag");
    private static readonly object Gate = new();

    /// <summary>
    /// Log.Write never invokes this.
    /// </summary>
    public static Action<string> Problem;

    public static void Write(string line)
    {
        try
        {
            // Lock so lines from different threads are not interleaved, and the size check and
            // append stay together.
            lock (Gate)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
                // Past about 1 MB the whole log is deleted, not trimmed, so older lines are lost
                // at once.
                if (File.Exists(FilePath) && new FileInfo(FilePath).Length > 1_000_000) File.Delete(FilePath);
                File.AppendAllText(FilePath, $"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}Z {line}{Environment.NewLine}");
            }
        }
        catch { }
    }
}
