using System.Security.Cryptography;
using System.Text;

namespace YiddishDesktop.Core;

/// <summary>
/// The notice shown before the first dictation, by language, and the texts
/// shown before it; an acceptance is recorded as the SHA-256 of the title
/// and notice.
/// </summary>
public static class Legal
{
    /// <summary>The current notice, by language.</summary>
    public static readonly Dictionary<string, (string Title, string Notice)> Text = new()
    {
        ["en"] = ("Before you start",
            "The Yiddish listener is the property of Contoso Speech, protected by copyright and trade-secret "
            + "law. You agree not to copy, extract, decompile or share it, and not to use it or anything it "
            + "writes to train any AI. Breaking this can lead to legal action. "
            + "What you dictate is processed on Contoso Speech servers. We keep it (sound and text), with the fixes you make and the words you add, "
            + "and we may use it to train and improve our Yiddish."),
        ["yi"] = ("איידער איר הייבט אן",
            "דער יידישער הערער געהערט צו Contoso Speech, און איז באשיצט דורך קאפירעכט און געזעצן פון געשעפט־סודות. איר זענט מסכים נישט "
            + "צו קאפירן, ארויסנעמען, צונעמען (decompile) אדער טיילן אים, און נישט צו ניצן אים "
            + "אדער עפעס וואס ער שרייבט צו לערנען קיין שום AI. ווער עס ברעכט דאס קען געריכטליך פארפאלגט ווערן. "
            + "וואס איר דיקטירט ווערט פראצעסירט אויף Contoso Speech סערווערס. מיר האלטן עס אפ (קול און טעקסט), "
            + "מיט די פאררעכטונגען וואס איר מאכט און די ווערטער וואס איר לייגט צו, און מיר "
            + "מעגן עס ניצן צו טריינירן און פארבעסערן אונזער יידיש."),
        ["he"] = ("לפני שמתחילים",
            "המאזין ליידיש הוא רכושן של Contoso Speech, ומוגן בזכויות יוצרים ובדיני סודות מסחריים. אתם מסכימים לא "
            + "להעתיק, לחלץ, לפרק (decompile) או לשתף אותו, ולא להשתמש בו או במה שהוא כותב כדי לאמן בינה מלאכותית כלשהי. "
            + "הפרה עלולה להוביל להליכים משפטיים. מה שאתם מכתיבים מעובד בשרתי Contoso Speech. אנו שומרים אותו (קול וטקסט), יחד עם "
            + "התיקונים שאתם עושים והמילים שאתם מוסיפים, ואנו רשאים להשתמש בו כדי לאמן ולשפר את היידיש שלנו.")
    };

    /// <summary>The notices shown before the current ones, so that an
    /// acceptance recorded under them is still recognised.</summary>
    public static readonly Dictionary<string, (string Title, string Notice)> Earlier = new()
    {
        ["en"] = ("Before you start",
            "The Yiddish listener is the property of Contoso Speech, protected by copyright and trade-secret "
            + "law. You agree not to copy, extract, decompile or share it, and not to use it or anything it "
            + "writes to train any AI. Breaking this can lead to legal action. "
            + "What you dictate is processed on Contoso Speech servers, and we keep it (sound and text) "
            + "to make our Yiddish better."),
        ["yi"] = ("איידער איר הייבט אן",
            "דער יידישער הערער געהערט צו Contoso Speech, און איז באשיצט דורך קאפירעכט און געזעצן פון געשעפט־סודות. איר זענט מסכים נישט "
            + "צו קאפירן, ארויסנעמען, צונעמען (decompile) אדער טיילן אים, און נישט צו ניצן אים "
            + "אדער עפעס וואס ער שרייבט צו לערנען קיין שום AI. ווער עס ברעכט דאס קען געריכטליך פארפאלגט ווערן. "
            + "וואס איר דיקטירט ווערט פראצעסירט אויף Contoso Speech סערווערס, און מיר האלטן עס אפ (קול און טעקסט) "
            + "כדי צו מאכן אונזער יידיש בעסער."),
        ["he"] = ("לפני שמתחילים",
            "המאזין ליידיש הוא רכושן של Contoso Speech, ומוגן בזכויות יוצרים ובדיני סודות מסחריים. אתם מסכימים לא "
            + "להעתיק, לחלץ, לפרק (decompile) או לשתף אותו, ולא להשתמש בו או במה שהוא כותב כדי לאמן בינה מלאכותית כלשהי. "
            + "הפרה עלולה להוביל להליכים משפטיים. מה שאתם מכתיבים מעובד בשרתי Contoso Speech, ואנו שומרים אותו (קול וטקסט) כדי לשפר "
            + "את היידיש שלנו.")
    };

    /// <summary>The language of the text, current or earlier, whose hash is
    /// the recorded acceptance; null if none matches.</summary>
    public static string? Accepted(string? sha)
        => string.IsNullOrEmpty(sha)
            ? null
            : Text.Keys.FirstOrDefault(l => Shown(l).Sha == sha)
              ?? Earlier.Keys.FirstOrDefault(l => Hash(Earlier[l]) == sha);

    /// <summary>Whether the recorded acceptance is of a current text.</summary>
    public static bool Trains(string? sha)
        => !string.IsNullOrEmpty(sha) && Text.Keys.Any(l => Shown(l).Sha == sha);

    /// <summary>
    /// The newline between title and notice is part of the hash; changing it invalidates every
    /// recorded acceptance.
    /// </summary>
    static string Hash((string Title, string Notice) x)
        => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(x.Title + "\n" + x.Notice)));

    /// <summary>What to show for a language - English for any language
    /// without its own text - and the hash of that text.</summary>
    public static (string Title, string Notice, string Sha) Shown(string lang)
    {
        // Unknown languages show English, and so record the English hash.
        var (t, n) = Text.TryGetValue(lang, out var v) ? v : Text["en"];
        return (t, n, Hash((t, n)));
    }
}
