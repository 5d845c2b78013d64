using System.Globalization;
using System.Text;

namespace YiddishDesktop.Core;

/// <summary>
/// Sounds-alike matching of a typed or heard word against the user's own words:
/// a weighted edit distance in which letters a voice confuses with one another
/// cost only a fraction of a letter, and vowel letters are cheaper to insert or drop.
/// </summary>
public static class SoundsLike
{
    /// <summary>
    /// Common words that are real words of their own and are never replaced by a
    /// close neighbour. Stored letters-only.
    /// </summary>
    private static readonly HashSet<string> Common = new HashSet<string>(new[]
    {
        "נישט", "ניטא", "אויך", "אבער", "וואס", "ווען", "וויל", "ווייל", "וויפל", "וואו", "וועלן", "וועלכע",
        "וועט", "וועסט", "ווערט", "ווערן", "האבן", "האבט", "האסט", "זענען", "זייען", "געווען", "געזאגט", "געהאט",
        "געווארן", "געקומען", "געגאנגען", "געמאכט", "געזען", "געהערט", "אלעס", "אלע", "נאכאמאל", "דארפן", "דארף", "קענען", "קען",
        "זיינע", "זייער", "זיינען", "איינער", "איינע", "איינס", "אונז", "אונזער", "אונזערע", "אייער", "אייערע", "דארט", "יעצט", "היינט",
        "מארגן", "נעכטן", "גיין", "גייט", "קומען", "קומט", "שוין", "אזוי", "אזא", "ווייסט", "וויסן", "גוטע", "גוטן", "גרויס", "גרויסע", "קליין", "קליינע",
        "פארן", "פאר", "פון", "מיטן", "מיט", "אויפן", "אויף", "ארויס", "אריין", "אהער", "אהין", "צוריק", "נאכדעם",
        "דערנאך", "דאמאלס", "זאגן", "זאגט", "מאכן", "מאכט", "טאן", "טוט", "געבן", "גיבט", "נעמען", "נעמט", "האלטן", "האלט", "שטייט", "שטיין", "זיצט",
        "זיצן", "לעבן", "ליגט", "ליגן", "רעדן", "רעדט", "לערנען", "לערנט", "שרייבן", "שרייבט", "לייענען", "פרעגן", "פרעגט", "ענטפערן", "ווארטן", "ווארט",
        "ווערטער", "מענטש", "מענטשן", "קינדער", "קינד", "טאטע", "מאמע", "שטוב", "שטאט", "וועלט", "צייט", "יארן", "יאר", "טאג", "טעג", "נאכט",
        "וואך", "שבת", "יום", "טוב", "גאט", "השם", "ברוך", "הער", "פרוי", "מאן", "ברודער", "שוועסטער", "חתונה", "ישיבה", "חדר", "שול", "סידור",
        "ספר", "ספרים", "תורה", "גמרא", "אידן", "אידיש", "יידיש", "ייִדיש", "מערער", "ווייניגער", "אנדערע", "אנדערן", "אנדער", "זעלבע", "זעלבן", "יעדער", "יעדע",
        "קיינער", "עפעס", "גארנישט", "אפילו", "אודאי", "אלזא", "ממילא", "דאך", "נאך", "נאר", "שוין", "ביז", "זייט",
        "אנשטאט", "צווישן", "אונטער", "איבער", "הינטער", "פאראן", "ערשטע", "ערשטן", "לעצטע", "לעצטן", "צווייטע", "דריטע", "איינמאל",
        "צוויי", "דריי", "פיר", "פינף", "זעקס", "זיבן", "אכט", "ניין", "צען", "הונדערט", "טויזנט",
        "וועטער", "שיין", "שיינע", "גוט", "שלעכט", "אמת", "אמאל", "כמעט",
        "ממש", "בכלל", "דווקא",
    }.Select(Letters), StringComparer.Ordinal);

    /// <summary>
    /// Short words — one to a few letters — that count as words of their own.
    /// Stored letters-only.
    /// </summary>
    private static readonly HashSet<string> Short = new HashSet<string>(new[]
    {
        "א", "אן", "די", "דער", "דאס", "דעם", "ער", "זי", "עס", "איך", "מיר", "איר", "זיי", "דו", "מיט", "פון", "צו", "אין",
        "אויף", "און", "אז", "ווי", "נאר", "נאך", "ביי", "פאר", "איז", "האט", "האב", "זיך", "זיין", "וועט", "מען", "דא", "יא", "ניט",
        "אלע", "אלץ", "אום", "אויס", "אפ", "אן", "צי", "ווער", "וואו", "ביז", "קיין", "קיינ", "מיין", "דיין", "זיינ", "גאר",
        "גוט", "דאן", "דען", "הער", "יעדער",
    }.Select(Letters), StringComparer.Ordinal);

    /// <summary>Letters only: marks dropped, final forms folded to their plain letters, ligatures split.</summary>
    public static string Letters(string w)
    {
        // Capacity is a hint only: each ligature adds one char, while dropped marks and
        // non-letters take none.
        var sb = new StringBuilder(w.Length);
        // FormD splits precomposed letters into base and marks, so the marks can be dropped one by
        // one below.
        foreach (var c in w.Normalize(NormalizationForm.FormD))
        {
            var u = CharUnicodeInfo.GetUnicodeCategory(c);
            if (u is UnicodeCategory.NonSpacingMark or UnicodeCategory.SpacingCombiningMark)
                continue;
            switch (c)
            {
                case 'ך': sb.Append('כ'); break;
                case 'ם': sb.Append('מ'); break;
                case 'ן': sb.Append('נ'); break;
                case 'ף': sb.Append('פ'); break;
                case 'ץ': sb.Append('צ'); break;
                // The ligatures count as the two letters they are made of.
                case 'װ': sb.Append("וו"); break;
                case 'ױ': sb.Append("וי"); break;
                case 'ײ': sb.Append("יי"); break;
                default:
                    // Digits, spaces and punctuation are never appended, so a token of only those
                    // yields an empty string.
                    if (char.IsLetter(c)) sb.Append(char.ToLowerInvariant(c));
                    break;
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Latin and Hebrew-script vowel letters both count, so a romanized word is weighed the same
    /// way.
    /// </summary>
    private static bool Vowel(char c) =>
        c is 'a' or 'e' or 'i' or 'o' or 'u' or 'y' or 'א' or 'ה' or 'ו' or 'י' or 'ע';

    /// <summary>Letters a voice confuses with one another share a group; 0 is no group.</summary>
    private static int Group(char c) => c switch
    {
        'ח' or 'כ' => 1,
        'ט' or 'ת' => 2,
        'ס' or 'ש' => 3,
        'ב' or 'ו' => 4,
        'ק' => 5,
        'א' or 'ע' => 6,
        'י' => 7,
        'ז' or 'צ' => 8,
        // The same groups for a Latin romanization: C≈K≈Q, S≈Z, F≈V≈W.
        'c' or 'k' or 'q' => 5,
        's' or 'z' => 3,
        'f' or 'v' or 'w' => 4,
        _ => 0
    };

    private static double Sub(char a, char b)
    {
        if (a == b) return 0;
        // ת and ס are heard alike too, like group-mates.
        if (a == 'ת' && b == 'ס' || a == 'ס' && b == 'ת') return .5;
        // Group 0 means no group, so two ungrouped letters never get the half cost.
        if (Group(a) != 0 && Group(a) == Group(b)) return .5;
        // Checked after groups, so the grouped vowels (א and ע, group 6) cost .5, not .6.
        if (Vowel(a) && Vowel(b)) return .6;   // one vowel letter for another is never a full letter
        return 1;
    }

    /// <summary>
    /// A dropped or added vowel letter costs half, so a missing vowel letter still counts as close.
    /// </summary>
    private static double InDel(char c) => Vowel(c) ? .5 : 1;

    public static double Distance(string a, string b)
    {
        // Row i, column j holds the cheapest cost from the first i letters of a to the first j of
        // b. With two empty strings the result is 0.
        var d = new double[a.Length + 1, b.Length + 1];
        // The first column and row are the cost of dropping every letter so far, e.g. "אב" to ""
        // is .5 + 1 = 1.5.
        for (int i = 1; i <= a.Length; i++) d[i, 0] = d[i - 1, 0] + InDel(a[i - 1]);
        for (int j = 1; j <= b.Length; j++) d[0, j] = d[0, j - 1] + InDel(b[j - 1]);
        for (int i = 1; i <= a.Length; i++)
            for (int j = 1; j <= b.Length; j++)
                d[i, j] = Math.Min(Math.Min(d[i - 1, j] + InDel(a[i - 1]),
                                            d[i, j - 1] + InDel(b[j - 1])),
                                   d[i - 1, j - 1] + Sub(a[i - 1], b[j - 1]));
        // For example "כהן" against "חהן" costs .5: one group-mate substitution.
        return d[a.Length, b.Length];
    }

    /// <summary>
    /// How close is close enough for a target of the given length: 4–5 letters 1.0,
    /// up to 8 letters 1.5, longer 2.0. Below 4 letters nothing is close enough.
    /// </summary>
    public static double Allowed(int len) => len >= 4 ? len <= 5 ? 1 : len <= 8 ? 1.5 : 2 : -1;

    /// <summary>Whether the word is a common word of its own, never swapped for a neighbour.</summary>
    public static bool IsCommon(string word) => Common.Contains(Letters(word));

    /// <summary>Whether the word is a word of its own even at only a few letters.</summary>
    public static bool IsShort(string word) { var l = Letters(word); return Short.Contains(l) || Common.Contains(l); }

    /// <summary>
    /// The user's word the typed word sounds like, or null. Each entry is tried by
    /// its value's spelling and by its key; the closest within Allowed wins, but
    /// only if it is strictly closer than the runner-up.
    /// </summary>
    public static string? Find(string typed, IReadOnlyDictionary<string, string> myWords, bool joined = false)
    {
        // Latin-script tokens are never matched against Hebrew-script words.
        if (Hearing.ScriptOf(typed) == Hearing.Script.Latin) return null;
        // Compared letters-only, so marks, final forms and ligatures never count as differences.
        var input = Letters(typed);
        // Too short to judge, or a common word of its own.
        if (input.Length < 4 || (!joined && Common.Contains(input))) return null;
        // Keyed by value, so an entry matched by both spelling and key keeps only its smaller
        // distance.
        var best = new Dictionary<string, double>(StringComparer.Ordinal);
        foreach (var (key, value) in myWords)
        {
            var words = Letters(value);
            // The word itself was spoken.
            if (words == input) return joined ? value : null;
            // The key is matched as a second spelling, but its cap is at most 1 below.
            foreach (var (target, shortLen) in new[] { (words, false), (Letters(key), true) })
            {
                if (target.Length < 4) continue;
                if (joined && target.Length < 6) continue;
                // First letters must share a group, or both be ungrouped, before any distance is
                // worked out.
                if (Group(target[0]) != Group(input[0])) continue;
                // A different first letter outside any group is a different word.
                if (Group(target[0]) == 0 && target[0] != input[0]) continue;
                // A prefix of a word is not the word.
                if (!joined && target.Length != input.Length
                    && (target.StartsWith(input, StringComparison.Ordinal) || input.StartsWith(target, StringComparison.Ordinal)))
                    continue;
                // Joined tokens get half a letter less, e.g. 6 letters: 1.5 - .5 = 1.0.
                var cap = Allowed(target.Length) - (joined ? .5 : 0);
                if (shortLen) cap = Math.Min(cap, 1);
                var d = Distance(input, target);
                // The second limit scales with length, e.g. 5 letters allows up to 1.11, so 1.0
                // still passes but 1.5 would not.
                if (d > cap || d > .22 * Math.Max(target.Length, input.Length) + .01) continue;
                if (!best.TryGetValue(value, out var p) || d < p) best[value] = d;
            }
        }
        if (best.Count == 0) return null;
        // Within .01 of each other counts as a tie, so a shared top distance yields null.
        var ranked = best.OrderBy(kv => kv.Value).ToList();
        // A tie is too close to call: only a strictly closest candidate replaces.
        if (ranked.Count > 1 && ranked[1].Value <= ranked[0].Value + .01) return null;
        return ranked[0].Key;
    }
}
