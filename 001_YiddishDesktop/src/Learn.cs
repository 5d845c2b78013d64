/*
 * Keeps a per-user random key and syncs the user's eligible words to a server, recording what the
 * server holds. Key loads or creates the key, which is stored encrypted for the current Windows
 * user; State combines it with settings to decide which words qualify. Deleted and Heard change
 * settings and then lead to a sync through SyncSoon, which starts at most one delayed background
 * run. Sync snapshots settings under lock(s), sends planned operations with no lock held, and
 * writes the outcome back under the same lock before saving.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json.Nodes;
using System.Collections.Generic;
using YiddishDesktop.Core;

namespace YiddishDesktop;

static class Learn
{
    /// <summary>
    /// Unprotect needs this same entropy value; if it differs, unprotecting the stored file fails
    /// and a new key is made.
    /// </summary>
    static readonly byte[] Entropy = "yd-words-mark-v1"u8.ToArray();
    static byte[] _k;
    static string KeyPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "YiddishDesktop", "words.k");

    /// <summary>
    /// The key is cached in _k after the first call. If the file is missing, unreadable or fails to
    /// decrypt, 32 fresh random bytes are used. If writing them also fails, that key lasts only for
    /// this process, and the next start makes another.
    /// </summary>
    static byte[] Key()
    {
        if (_k != null) return _k;
        try
        {
            if (File.Exists(KeyPath))
                return _k = ProtectedData.Unprotect(File.ReadAllBytes(KeyPath), Entropy,
                    DataProtectionScope.CurrentUser);
        }
        catch (Exception ex) when (ex is CryptographicException or IOException
            or UnauthorizedAccessException) { }
        var n = RandomNumberGenerator.GetBytes(32);
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(KeyPath)!);
            File.WriteAllBytes(KeyPath, ProtectedData.Protect(n, Entropy,
                DataProtectionScope.CurrentUser));
        }
        catch (Exception ex) when (ex is CryptographicException or IOException
            or UnauthorizedAccessException) { }
        return _k = n;
    }

    /// <summary>
    /// Mutates s: the agreement time is set once when agreement is first seen and cleared when it
    /// lapses, so agreeing again gives a new time. Sync calls this inside lock(s).
    /// </summary>
    internal static WordMarks.State State(Settings s, string computer)
    {
        bool agreed = Legal.Trains(s.SplitAgreedSha);
        if (agreed) s.SplitAgreedAtUtc ??= DateTime.UtcNow;
        else s.SplitAgreedAtUtc = null;
        return new WordMarks.State(Key(), computer, s.WordsMarkGen, s.SplitAgreedAtUtc, agreed);
    }

    internal static void Deleted(Settings s)
    {
        // Bumping the generation changes every mark; a reset is only due when something was ever
        // sent. Both under the lock Sync takes, so a sync under way keeps the reset (see Sync).
        lock (s)
        {
            s.WordsMarkGen++;
            if (s.WordsSent.Count > 0 || s.WordsRev > 0) s.WordsResetDue = true;
        }
        s.Save();
    }

    /// <summary>
    /// WordsSendAt records when the server's send flag was heard; Sync only sends while that is
    /// under 60 minutes old.
    /// </summary>
    internal static void Heard(Settings s, ServerDefaults d, string computer, Func<SplitClient?> client)
    {
        s.WordsSend = d.WordsSend;
        s.WordsSendAt = DateTime.UtcNow;
        SyncSoon(s, computer, client);
    }

    static readonly SemaphoreSlim One = new(1, 1);
    static DateTime _last = DateTime.MinValue;
    static int _queued;

    internal static void SyncSoon(Settings s, string computer, Func<SplitClient?> client)
    {
        // Only one run is pending at a time; calls made while one is queued return here. The run
        // waits until two minutes after the last start: if _last was one minute ago, it waits one
        // minute, and the initial MinValue gives no wait.
        if (Interlocked.Exchange(ref _queued, 1) == 1) return;
        var wait = _last + TimeSpan.FromMinutes(2) - DateTime.UtcNow;
        _ = Task.Run(async () =>
        {
            try
            {
                if (wait > TimeSpan.Zero) await Task.Delay(wait);
                // The flag is cleared before syncing, so a call that arrives during the sync can
                // queue the next run.
                Interlocked.Exchange(ref _queued, 0);
                _last = DateTime.UtcNow;
                await Sync(s, computer, client());
            }
            catch (Exception ex)
            {
                // The flag is also cleared on failure, so a thrown sync does not block later
                // calls.
                Interlocked.Exchange(ref _queued, 0);
                Log.Write("words sync: " + ex.GetType().Name);
            }
        });
    }

    internal static async Task Sync(Settings s, string computer, SplitClient? c, CancellationToken ct = default)
    {
        if (c == null) return;
        // One allows a single Sync at a time, whether it came from SyncSoon or a direct caller.
        await One.WaitAsync(ct);
        try
        {
            byte[] key = Key();
            List<WordMarks.Pair> want;
            bool send;
            Dictionary<string, string> sent;
            bool reset;
            int rev, gen;
            HashSet<string> refused;
            // All reads are copied here so that the network calls below run outside the lock.
            lock (s)
            {
                want = WordMarks.Eligible(s.MyWords, s.WordOrigins, State(s, computer));
                sent = new(s.WordsSent);
                reset = s.WordsResetDue;
                rev = s.WordsRev;
                gen = s.WordsMarkGen;
                send = s.WordsSend && s.WordsSendAt is { } a && DateTime.UtcNow - a < TimeSpan.FromMinutes(60);
                refused = new HashSet<string>(s.WordsRefused);
            }
            // Refusals are tracked by a key-bound mark of the word and R joined by a unit
            // separator, so they change when the key changes.
            string Tomb(WordMarks.Pair p) => WordMarks.Tomb(key, p.W + "\x1f" + p.R);
            var log = new List<string>();
            foreach (var op in WordsSync.Plan(sent, want, send, reset, p => refused.Contains(Tomb(p))))
            {
                // after is the map the server should hold once this op succeeds; a reset starts
                // from an empty map.
                var after = op.Kind == "reset"
                    ? new Dictionary<string, string>() : new Dictionary<string, string>(sent);
                foreach (string w in op.Removes) after.Remove(w);
                foreach (var p in op.Adds) after[p.W] = p.R;
                var (code, body, r) = await c.WordsAsync(
                    WordsSync.Body(op, op.Kind == "reset" ? 0 : rev + 1, "desktop", Hash(after)), ct);
                log.Add($"{op.Kind} {op.Adds.Count + op.Removes.Count} → {code}");
                if (code == 200 && body is not null)
                {
                    rev = (int?)body["rev"] ?? rev;
                    string h = (string?)body["hash"];
                    if (op.Kind == "reset") reset = false;
                    if (h == Hash(after)) { sent = after; continue; }
                    // An add whose result hash differs has its pairs marked refused and removed
                    // again; if the server then matches sent, the plan continues.
                    if (op.Kind == "add")
                    {
                        foreach (var p in op.Adds) refused.Add(Tomb(p));
                        var bk = new WordsSync.Op("remove", [], [.. op.Adds.Select(p => p.W)]);
                        var (bc, bb, _) = await c.WordsAsync(WordsSync.Body(bk, rev + 1, "desktop", null), ct);
                        log.Add($"take back {op.Adds.Count} → {bc}");
                        if (bc == 200 && bb is not null)
                        {
                            rev = (int?)bb["rev"] ?? rev;
                            if ((string?)bb["hash"] == Hash(sent)) continue;
                        }
                    }
                    reset = true; break; // re-read the record and reconcile from there
                }
                // On a conflict, the server's rev is adopted, and a reset is flagged only when its
                // hash no longer matches sent.
                if (code == 409 && body is not null)
                {
                    rev = (int?)body["rev"] ?? rev;
                    if ((string?)body["hash"] != Hash(sent)) reset = true;
                    break;
                }
                // Any other status ends the plan and keeps sent and rev as they were.
                break;
            }
            lock (s)
            {
                // A reset that Deleted asked for while this sync ran is kept for the next one.
                s.WordsSent = sent; s.WordsRev = rev; s.WordsResetDue = reset || s.WordsResetDue && s.WordsMarkGen != gen;
                // Refusals are stored in ordinal order, so the saved list does not depend on
                // HashSet order.
                s.WordsRefused = refused.Order(StringComparer.Ordinal).ToList();
            }
            s.Save();
            if (log.Count > 0) Log.Write("words: " + string.Join(", ", log));
        }
        finally { One.Release(); }
    }
    /// <summary>
    /// Produces the value compared with the server's "hash" field; Sync computes it for both the
    /// expected map and the last confirmed one.
    /// </summary>
    internal static string Hash(Dictionary<string, string> d) =>
        WordMarks.Hash(d.Select(kv => (kv.Key, kv.Value)));
}
