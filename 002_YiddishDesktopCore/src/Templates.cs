using System.Text.RegularExpressions;

namespace YiddishDesktop.Core;

/// <summary>
/// Sentence templates: a sentence cached with {0}, {1}… standing for what's inside.
/// Fill matches your sentence back onto its template, pulls out what was in each
/// blank, and puts it into the same spot of the translated one.
/// </summary>
public static class Templates
{
    /// <summary>
    /// Says <paramref name="en"/> with what <paramref name="key"/>'s blanks {n} caught,
    /// laid by those numbers in the translation; null if <paramref name="en"/> isn't
    /// of that shape or the template has no blanks.
    /// </summary>
    public static string? Fill(string key, string en, string translated)
    {
        var order = new List<string>();
        // After Escape, "{0}" reads as "\{0}"; only single-digit blanks are matched.
        var pattern = "^" + Regex.Replace(Regex.Escape(key), @"\\\{(\d)}",
            m => { order.Add(m.Groups[1].Value); return "(.+?)"; }) + "$";
        var m = Regex.Match(en, pattern, RegexOptions.Singleline);
        if (!m.Success || order.Count == 0) return null;
        for (var i = 1; i < m.Groups.Count; i++)
            translated = translated.Replace("{" + order[i - 1] + "}", m.Groups[i].Value);
        return translated;
    }
}

/// <summary>A cached sentence: what to say to the app and what it types back.</summary>
public sealed class Snippet
{
    public string Say { get; set; } = "";
    public string Text { get; set; } = "";

    /// <summary>Say-phrase to text, first of each kind.</summary>
    public static Dictionary<string, string> Map(IEnumerable<Snippet> list)
    {
        var map = new Dictionary<string, string>();
        foreach (var s in list)
        {
            var k = TextPolish.SnippetKey(s.Say);
            // TryAdd keeps the first snippet for a key; later ones with the same key are skipped.
            if (k.Length >= 2 && s.Text.Trim().Length > 0) map.TryAdd(k, s.Text.Replace("\r\n", "\n"));
        }
        return map;
    }
}
