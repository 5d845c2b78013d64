using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace YiddishDesktop.Core;

/// <summary>
/// Corrections the user makes to a dictated word: what may be sent, and which word it
/// belongs to.
/// </summary>
public static class EasyFix
{
    public const string Source = "fix_chip";

    /// <summary>Revisions per item; no change is accepted past it.</summary>
    public const int MaxRev = 20;

    public const int MaxToWords = 3, MaxToChars = 40;

    static readonly char[] Edge = ".,?!:;\"'()״׳-–—".ToCharArray();
    public static string CoreOf(string token) => token.Trim(Edge);
    public static string[] Tokens(string s) => s.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);

    static readonly Regex ItemShape = new(@"^\d{4}-\d{2}-\d{2}\.[0-9a-f]{32}$", RegexOptions.ECMAScript);
    public static bool IsItem(string? item) => item != null && ItemShape.IsMatch(item);

    static int Cp(string s) => s.EnumerateRunes().Count();
    static string Nfc(string s) => s.Normalize(NormalizationForm.FormC);

    /// <summary>
    /// What the comparison ignores: bidi controls, the Yiddish ligatures spelled out as their
    /// letters, and the ASCII stand-ins for Yiddish punctuation.
    /// </summary>
    public static string Norm(string s)
    {
        var sb = new StringBuilder();
        foreach (var c in Nfc(s))
        {
            if (c is '\u200E' or '\u200F' or (>= '\u202A' and <= '\u202E') or (>= '\u2066' and <= '\u2069')) continue;
            switch (c)
            {
                case 'װ': sb.Append("וו"); break;
                case 'ױ': sb.Append("וי"); break;
                case 'ײ': sb.Append("יי"); break;
                case '\uFB1F': sb.Append("ייַ"); break;
                case '\'' or '’': sb.Append('׳'); break;
                case '"' or '”': sb.Append('״'); break;
                case '-': sb.Append('־'); break;
                default: sb.Append(c); break;
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// The correction as it may be sent, or null where it breaks the limits: empty, padded,
    /// too long, too many words, a character other than a letter, a mark or Yiddish
    /// punctuation, or no real change.
    /// </summary>
    public static string? CleanTo(string from, string to)
    {
        to = Nfc(to);
        if (to.Length == 0 || to != to.Trim() || to.Contains("  ")
            || Cp(to) > MaxToChars || to.Split(' ').Length > MaxToWords) return null;
        foreach (var r in to.EnumerateRunes())
        {
            if (r.Value == ' ') continue;
            var cat = Rune.GetUnicodeCategory(r);
            bool ok = cat is UnicodeCategory.UppercaseLetter or UnicodeCategory.LowercaseLetter
                or UnicodeCategory.TitlecaseLetter or UnicodeCategory.ModifierLetter
                or UnicodeCategory.OtherLetter or UnicodeCategory.NonSpacingMark
                or UnicodeCategory.SpacingCombiningMark or UnicodeCategory.EnclosingMark
                || (r.IsBmp && "'’׳״־-\"".Contains((char)r.Value));
            if (!ok) return null;
        }
        if (Cp(to) > Cp(from) * 2 + 8) return null;
        if (Norm(to) == Norm(from)) return null;
        return to;
    }

    /// <summary>
    /// Map one tracked caption onto its tokens, and keep the result only where the server's
    /// own words for this very caption agree -- same tokens, same order. Anything it may have
    /// changed arrived unfixable and is dropped here.
    /// </summary>
    public static KeptPiece Piece(IReadOnlyList<KeptPart> parts, string apiText, TextPolish.Tracked t)
    {
        var tokens = Tokens(t.Text);
        var words = new KeptWord?[tokens.Length];
        if (parts is null || parts.Count == 0 || t.Origin.Length != tokens.Length)
            return new KeptPiece(tokens, words);
        var pieces = new List<(string T, KeptWord? W)>();
        foreach (var part in parts)
        {
            if (part.Raw.Length == 0) continue;
            string raw = Nfc(part.Raw);
            int start = 0;
            while (start < raw.Length)
            {
                if (raw[start] == ' ') { start++; continue; }
                int end0 = raw.IndexOf(' ', start);
                if (end0 < 0) end0 = raw.Length;
                int cs = start, ce = end0;
                while (cs < ce && Array.IndexOf(Edge, raw[cs]) >= 0) cs++;
                while (ce > cs && Array.IndexOf(Edge, raw[ce - 1]) >= 0) ce--;
                // Start and end count code points, not UTF-16 units, so a word after a surrogate
                // pair still lines up. A word that is all edge punctuation gets no KeptWord.
                pieces.Add((raw[start..end0], part.Item != null && IsItem(part.Item) && ce > cs
                    ? new KeptWord(part.Item, Cp(raw[..cs]), Cp(raw[..ce]), raw[cs..ce])
                    : null));
                start = end0;
            }
        }
        var final = apiText.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // The server's final text must split into exactly the tokens gathered from the parts. One
        // extra or missing token means the parts no longer describe this caption, so every word
        // stays unfixable.
        if (final.Length != pieces.Count) return new KeptPiece(tokens, words);
        for (int i = 0; i < final.Length; i++) if (Nfc(final[i]) != pieces[i].T) return new KeptPiece(tokens, words);
        for (int i = 0; i < tokens.Length; i++)
        {
            // Origin maps each caption token to the index of the server token it came from. A
            // negative or out-of-range index leaves that token without a word.
            int o = t.Origin[i];
            var w = o >= 0 && o < pieces.Count ? pieces[o].W : null;
            // The bond only holds when the token's core still equals the server's core. A token
            // the caption rewrote is left unfixable.
            if (w != null && Nfc(CoreOf(tokens[i])) == w.From) words[i] = w;
        }
        return new KeptPiece(tokens, words);
    }

    /// <summary>
    /// A caption correction's target: the word at a position of what was said, matched token
    /// for token against the words the pieces show. Pure and explainable, so a log line can
    /// say why it did nothing.
    /// </summary>
    public static (KeptWord? Word, string Reason) WordAt(IReadOnlyList<KeptPiece> book, string said, int at)
    {
        if (book is null || book.Count == 0 || !book.Any(p => p.Words.Any(w => w != null)))
            return (null, "no_item");
        var saidTokens = Tokens(said);
        var flat = book.SelectMany(p => p.Shown.Select((s, k) => (T: s, W: p.Words[k]))).ToList();
        // The said text has to have as many tokens as all pieces together, so that position at
        // means the same word in both.
        if (saidTokens.Length != flat.Count || at < 0 || at >= saidTokens.Length) return (null, "not_aligned");
        for (int i = 0; i < saidTokens.Length; i++)
            if (Nfc(CoreOf(saidTokens[i])) != Nfc(CoreOf(flat[i].T))) return (null, "not_aligned");
        if (flat[at].W is not KeptWord kept) return (null, "not_server_words");
        return (kept, "");
    }

    /// <summary>The dictations this run has done, in order. Process-local only: a token or a
    /// word is what the user spoke, and must not be written where a crash report would find
    /// it.</summary>
    public static readonly Dictations Book = new();

    public sealed class Dictations
    {
        readonly object _lock = new();
        List<KeptPiece> _now = new();
        public void Begin() { lock (_lock) _now = new(); }
        public void Add(KeptPiece p) { lock (_lock) _now.Add(p); }
        public void DropLast() { lock (_lock) { if (_now.Count > 0) _now.RemoveAt(_now.Count - 1); } }
        public void Clear() => Begin();
        public IReadOnlyList<KeptPiece> Snapshot() { lock (_lock) return _now.ToArray(); }
    }
}

/// <summary>
/// The book of corrections this install has made, kept until the server has them. Save and
/// Load give it a byte form; the network side is FixPump.
/// </summary>
public sealed class FixDesk
{
    public sealed class Entry
    {
        public string Item { get; set; } = "";
        public int Rev { get; set; }
        public List<FixSpan> Spans { get; set; } = new();
        public string Device { get; set; } = "";
        public long G { get; set; }
        public DateTime At { get; set; }
        public DateTime Next { get; set; }
        public int Tries { get; set; }
        public int Conflicts { get; set; }
        public bool Sent { get; set; }
    }

    readonly object _lock = new();
    readonly Dictionary<string, Entry> _e = new();
    public int Waiting { get { lock (_lock) return _e.Values.Count(e => !e.Sent); } }

    /// <summary>The correction a card is showing, for opening it again: null where this
    /// install holds no mark around the word, so the card opens on a blank.</summary>
    public string? FixedTo(KeptWord w)
    {
        lock (_lock) return _e.TryGetValue(w.Item, out var e)
            ? e.Spans.FirstOrDefault(s => s.Start == w.Start && s.End == w.End)?.To : null;
    }

    /// <summary>One spoken correction: another spoken one over the same words replaces it, so
    /// the list answers "what do you hear me say" rather than keeping every attempt.</summary>
    /// <remarks>An entry from another device or generation is replaced by a fresh one.</remarks>
    public bool Add(KeptWord w, string to, string device, long g, DateTime nowUtc)
    {
        lock (_lock)
        {
            // A row from another device or generation starts over at revision 0 and keeps none of
            // the old spans.
            if (!_e.TryGetValue(w.Item, out var e) || e.Device != device || e.G != g)
                _e[w.Item] = e = new Entry { Item = w.Item, Device = device, G = g };
            if (e.Rev >= EasyFix.MaxRev) return false;
            // The same span saved again replaces its earlier correction. It does not count as an
            // overlap against itself.
            e.Spans.RemoveAll(s => s.Start == w.Start && s.End == w.End);
            // A span overlapping another one is refused.
            if (e.Spans.Any(s => s.Start < w.End && w.Start < s.End)) return false;
            e.Spans.Add(new FixSpan(w.Start, w.End, w.From, to));
            e.Spans.Sort((a, b) => a.Start.CompareTo(b.Start));
            // Each accepted change raises Rev by one. At MaxRev (20) this item takes no more
            // changes until it is dropped or replaced.
            e.Rev++;
            e.Sent = false;
            // A new revision resets tries and conflicts and is due at once, so its back-off does
            // not carry over from the last attempt.
            e.Tries = 0;
            e.Conflicts = 0;
            e.At = e.Next = nowUtc;
            Prune(nowUtc);
        }
        Changed?.Invoke();
        return true;
    }

    /// <summary>Due rows as snapshots, oldest first: the pump works without the lock held
    /// and answers by item and revision, so a newer save is left alone.</summary>
    public List<Entry> Due(DateTime nowUtc)
    {
        // These are copies, so the pump can read them outside the lock while Add keeps changing
        // the live rows.
        lock (_lock) return _e.Values.Where(e => !e.Sent && e.Next <= nowUtc).OrderBy(e => e.At).Select(Copy).ToList();
    }

    static Entry Copy(Entry e) => new()
    {
        Item = e.Item, Rev = e.Rev, Spans = e.Spans.ToList(), Device = e.Device, G = e.G,
        At = e.At, Next = e.Next, Tries = e.Tries, Conflicts = e.Conflicts, Sent = e.Sent,
    };

    public static System.Text.Json.Nodes.JsonObject Body(Entry e, string appVersion) => new()
    {
        ["item"] = e.Item, ["rev"] = e.Rev, ["source"] = EasyFix.Source,
        ["spans"] = new System.Text.Json.Nodes.JsonArray(e.Spans.Select(s => (System.Text.Json.Nodes.JsonNode)new System.Text.Json.Nodes.JsonObject
        {
            ["start"] = s.Start, ["end"] = s.End, ["from"] = s.From, ["to"] = s.To,
        }).ToArray()),
        ["app"] = appVersion,
    };

    /// <summary>One attempt's outcome: success marks the row sent (and takes the revision the
    /// answer names), 409 bumps and resends, 429/503 wait out the hint, connection failures
    /// and 500/502/504 ride the ladder 1, 5, 30, 120 minutes, and everything else is
    /// permanent.</summary>
    public void Answer(string item, int rev, int status, int answeredRev, int retryAfter, DateTime nowUtc)
    {
        lock (_lock)
        {
            // An answer for an older revision is ignored. This keeps a slow reply from marking a
            // newer correction as sent.
            if (!_e.TryGetValue(item, out var e) || e.Rev != rev) return; // corrected since: answers nothing
            switch (status)
            {
                case 200:
                    e.Sent = true;
                    // The server's revision is taken only when it is higher, so Rev never goes
                    // backwards.
                    if (answeredRev > e.Rev) { e.Rev = answeredRev; break; }
                    break;
                case 409:
                    e.Rev++; e.Conflicts++;
                    // A 409 resends with the next revision. The third conflict, or passing MaxRev,
                    // drops the row.
                    if (e.Conflicts > 2 || e.Rev > EasyFix.MaxRev) { _e.Remove(item); break; }
                    e.Next = nowUtc;
                    break;
                case 429 or 503:
                    // The retry hint is capped at 86400 s, one day. With no hint the wait is 3600
                    // s.
                    e.Next = nowUtc + TimeSpan.FromSeconds(retryAfter > 0 ? Math.Min(retryAfter, 86400) : 3600);
                    break;
                case 0 or 500 or 502 or 504:
                    e.Tries++;
                    // Tries 1 to 4 wait 1, 5, 30 and 120 minutes, and tries 5 to 12 keep waiting
                    // 120 minutes. The 13th failure drops the row.
                    if (e.Tries > 12) { _e.Remove(item); break; }
                    e.Next = nowUtc + Ladder[Math.Min(e.Tries - 1, Ladder.Length - 1)];
                    break;
                default:
                    _e.Remove(item);
                    break;
            }
        }
        Changed?.Invoke();
    }

    /// <summary>Remove without a word: the card came back around, so the correction is gone.</summary>
    public void Drop(string item)
    {
        lock (_lock) _e.Remove(item);
        Changed?.Invoke();
    }

    public void Clear()
    {
        lock (_lock) _e.Clear();
        Changed?.Invoke();
    }

    /// <summary>Forget everything from another stream than now.</summary>
    public void KeepOnly(string device, long g)
    {
        lock (_lock)
        {
            foreach (var k in _e.Where(x => x.Value.Device != device || x.Value.G != g).Select(x => x.Key).ToList()) _e.Remove(k);
        }
        Changed?.Invoke();
    }

    /// <summary>Age, then depth -- oldest first. Runs under the lock.</summary>
    public static readonly TimeSpan MaxAge = TimeSpan.FromDays(7);
    public const int MaxEntries = 200;

    void Prune(DateTime nowUtc)
    {
        foreach (var k in _e.Where(x => nowUtc - x.Value.At > MaxAge).Select(x => x.Key).ToList()) _e.Remove(k);
        // After the age cut, only the oldest beyond 200 go. With 203 rows, the 3 with the earliest
        // At are removed.
        foreach (var k in _e.Values.OrderBy(e => e.At).Select(e => e.Item).Take(Math.Max(0, _e.Count - MaxEntries)).ToList()) _e.Remove(k);
    }

    public byte[]? Save()
    {
        lock (_lock)
        {
            // Sent rows are left out, and an empty queue saves as null rather than as an empty
            // list.
            var live = _e.Values.Where(e => !e.Sent).ToList();
            return live.Count == 0 ? null : System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(live);
        }
    }

    /// <summary>Malformed rows are skipped: only a valid item with a revision in range and at
    /// least one span reaches the queue.</summary>
    public void Load(byte[]? bytes, DateTime nowUtc)
    {
        if (bytes == null) return;
        List<Entry>? loaded = null;
        try { loaded = System.Text.Json.JsonSerializer.Deserialize<List<Entry>>(bytes); }
        catch (Exception) { /* a broken file is all or nothing */ }
        lock (_lock)
        {
            foreach (var e in loaded ?? new())
            {
                if (!EasyFix.IsItem(e.Item)) continue;
                int rev = e.Rev;
                if (rev < 1 || rev > EasyFix.MaxRev || e.Spans.Count == 0) continue;
                e.Sent = false;   // a book that exists is unsent by definition
                // A loaded row replaces any in-memory row with the same item.
                _e[e.Item] = e;
            }
            // Age is measured from the saved At, so rows older than seven days are pruned as they
            // load.
            Prune(nowUtc);
        }
    }

    public event Action? Changed;

    // The ladder is a per-row delay: 1, 5, 30, 120 minutes, then the tries count ends it.
    static readonly TimeSpan[] Ladder =
    {
        TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(30), TimeSpan.FromMinutes(120),
    };
}

/// <summary>
/// The network side of the desk: one body per due entry, sent and answered through the
/// desk. Cancellable and reentrant-proof.
/// </summary>
public sealed class FixPump
{
    private System.Threading.CancellationTokenSource _cts = new();
    private int _running;
    private FixDesk _desk;
    private Func<(string Device, long G)?> _who;
    private Func<System.Text.Json.Nodes.JsonObject, CancellationToken, Task<(int Status, System.Text.Json.Nodes.JsonObject? Body, int RetryAfter)>> _send;
    private string _appVersion;

    /// <summary>Each due entry sends its body; rounds repeat until nothing is due, no stream
    /// is current, or three rounds passed.</summary>
    public FixPump(FixDesk desk, Func<(string Device, long G)?> who,
        Func<System.Text.Json.Nodes.JsonObject, CancellationToken, Task<(int Status, System.Text.Json.Nodes.JsonObject? Body, int RetryAfter)>> send,
        string appVersion)
    { _desk = desk; _who = who; _send = send; _appVersion = appVersion; }

    public Action<string>? Log { get; set; }

    public async Task RunAsync()
    {
        // Only one run at a time. A second call while one is running returns at once.
        if (Interlocked.Exchange(ref _running, 1) == 1) return;
        var ct = _cts.Token;
        int sent = 0, kept = 0, dropped = 0;
        try
        {
            // There are at most three rounds, so a row that a 409 makes due again cannot loop
            // forever.
            for (int round = 0; round < 3; round++)
            {
                var due = _desk.Due(DateTime.UtcNow);
                if (due.Count == 0) break;
                foreach (var e in due)
                {
                    if (ct.IsCancellationRequested) return;
                    // With no current stream the run stops and leaves the rows queued. It does not
                    // drop them.
                    if (_who() is not { } now) return;
                    // A row from another device or generation is dropped without being sent.
                    if (now.Device != e.Device || now.G != e.G) { _desk.Drop(e.Item); dropped++; continue; }
                    int status; System.Text.Json.Nodes.JsonObject? body; int hint;
                    try { (status, body, hint) = await _send(FixDesk.Body(e, _appVersion), ct); }
                    catch (OperationCanceledException) { return; }
                    catch (Exception) { (status, body, hint) = (0, null, 0); }
                    // Once cancelled, the answer is not recorded. The row stays due and is sent
                    // again on the next run.
                    if (ct.IsCancellationRequested) return;
                    int answered = 0;
                    // A missing or non-integer rev in the reply reads as 0, which Answer never
                    // takes over Rev.
                    try { answered = ((int?)body?["rev"]) ?? 0; } catch (Exception) { }
                    // The snapshot's Rev is passed back, so Answer can ignore a reply for a row
                    // that changed meanwhile.
                    _desk.Answer(e.Item, e.Rev, status, answered, hint, DateTime.UtcNow);
                    if (status == 200) sent++;
                    else if (status is 0 or 409 or 429 or 500 or 502 or 503 or 504) kept++;
                    else dropped++;
                }
            }
        }
        finally
        {
            Interlocked.Exchange(ref _running, 0);
            if (sent + kept + dropped > 0) Log?.Invoke($"fix sent {sent}, waiting {kept}, dropped {dropped}");
        }
    }

    public void Cancel()
    {
        // The source is swapped before cancelling, so a run started after Cancel gets a fresh
        // token. The running loop still holds the old token and stops.
        var old = Interlocked.Exchange(ref _cts, new System.Threading.CancellationTokenSource());
        old.Cancel();
        old.Dispose();
    }
}
