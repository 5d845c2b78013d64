/*
 * Holds the program's on-screen language in the static field Lang and turns English interface text
 * into Yiddish or Hebrew through five static dictionaries that map each English sentence to a
 * (Yiddish, Hebrew) pair. T looks a sentence up by its exact wording in those dictionaries. If
 * that fails it tries every entry containing {0} as a pattern through Templates.Fill, and
 * otherwise returns the English. The two Translate overloads walk a control tree or a menu
 * collection and feed each text through T, and the control overload also flips a Form to
 * right-to-left while Rtl is true. Lang must be set first, for example from Auto(), which gives
 * "he" or "yi" only when the Windows UI culture is one of those and "en" otherwise.
 */
namespace YiddishDesktop;

using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using YiddishDesktop.Core;

/// <summary>The program's language (English, Yiddish or Hebrew). English is the text as written in the code;
/// Yiddish / Hebrew pick every sentence by its English wording. Only what you see on screen is translated.</summary>
internal static class L
{
    /// <summary>"en", "yi" or "he".</summary>
    public static string Lang = "en";

    /// <summary>True when the screen reads right to left (Hebrew, or Yiddish).</summary>
    public static bool Rtl => Lang is "yi" or "he";

    /// <summary>The best initial: Hebrew / Yiddish / English, whichever Windows is set to.</summary>
    public static string Auto() => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName switch
    {
        "he" => "he",
        "yi" => "yi",
        _ => "en"
    };

    /// <summary>The on-screen text for an English sentence: the exact sentence first, then a sentence
    /// with {placeholders} that fits it, else the English as it is.</summary>
    public static string T(string en)
    {
        // English mode and empty input skip all lookups, so a null argument comes back as null and
        // "" comes back as "". Any Lang value other than "en" reaches the lookups below, and
        // everything that is not "yi" gets the Hebrew column, so an unexpected value such as "fr"
        // shows Hebrew.
        if (Lang == "en" || string.IsNullOrEmpty(en)) return en;
        // Exact lookups go in a fixed order: Table, Window, EasyFixWords, LearnWords,
        // EnglishWords. If the same English key sat in two dictionaries, the first one in this
        // order would decide. Inside one dictionary a repeated key keeps its last value, because
        // the initializers assign through the indexer and do not throw. For example, "Sign in" in
        // Table ends as ("לאגט איין", "כניסה"). With Lang "yi", T("Save") misses Table, hits
        // Window and returns "אפהיטן".
        if (Table.TryGetValue(en, out var hit) || Window.TryGetValue(en, out hit) || EasyFixWords.TryGetValue(en, out hit)
            || LearnWords.TryGetValue(en, out hit) || EnglishWords.TryGetValue(en, out hit))
            return Lang == "yi" ? hit.Yiddish : hit.Hebrew;
        // Runs only when no exact key matched, and it walks every entry of all five dictionaries
        // in the same order as the exact lookup. Each KeyValuePair is deconstructed into the
        // English key and its two translations. Because the whole set is scanned, a sentence that
        // has no translation at all costs one pass over every entry on each call before it comes
        // back unchanged.
        foreach (var (english, (yiddish, hebrew)) in Table.Concat(Window).Concat(EasyFixWords).Concat(LearnWords).Concat(EnglishWords))
        {
            // Only entries with at least a {0} placeholder are treated as patterns. Plain
            // sentences were already tried by exact key above, so running them through
            // Templates.Fill again could not add a match.
            if (!english.Contains("{0}")) continue;
            // Templates.Fill gets the pattern, the actual sentence, and the pattern in the chosen
            // language, which per the table's own comment carries the same placeholders. For
            // example, T("Saved · 12 words") has no exact key, so the scan reaches "Saved · {0}
            // words" and asks Fill whether the sentence fits it. The Yiddish or Hebrew column is
            // picked on each pass by the same "yi"-else-Hebrew rule as the exact lookup.
            var filled = Templates.Fill(english, en, Lang == "yi" ? yiddish : hebrew);
            // A null from Fill means this pattern did not fit, and the scan moves on. The first
            // pattern, in scan order, that returns a string decides the result, so when two
            // patterns could both fit a sentence, the earlier dictionary and entry win.
            if (filled != null) return filled;
        }
        // With no exact key and no fitting pattern, the text stays as given. Untranslated
        // interface text therefore appears in English rather than blank. Text that is already
        // Yiddish or Hebrew also passes through unchanged, since it is not a key anywhere.
        return en;
    }

    /// <summary>Translates a control and everything inside it. The English text is kept in Tag, so the
    /// control can be translated again. Text boxes and links with more than one link keep their text.</summary>
    public static void Translate(Control root)
    {
        if (root is not TextBox && !(root is LinkLabel link && link.Links.Count > 1))
        {
            // The first call stores the current Text, assumed to be English, in Tag. Later calls
            // reuse it, so switching from Yiddish to Hebrew or back to English always starts from
            // the English source and not from translated text. If code later sets a new English
            // Text on an already-translated control without updating Tag, the next Translate
            // restores the old Tag text.
            root.Tag ??= root.Text;
            // Runs only when Tag holds a string. A control whose Tag was already set to some other
            // object keeps its Text untouched. A string Tag that is not English falls through T
            // unchanged unless it happens to match a key or pattern. With Lang "en", T returns the
            // Tag unchanged, which puts the original English back.
            if (root.Tag is string english) root.Text = T(english);
        }
        // Recurses depth first through every child control, so one call on a Form translates all
        // nested panels, labels and buttons. The Form's own title has already been handled above
        // before its children are visited.
        foreach (Control child in root.Controls) Translate(child);
        // Only a Form gets its reading direction set. Child controls keep their default inherited
        // RightToLeft and take it from the form, so one setting here flips the whole window.
        if (root is Form form)
        {
            // RightToLeft.No is set explicitly in English mode. Calling Translate again after
            // switching Lang back to "en" therefore returns the window to left-to-right instead of
            // leaving it mirrored.
            form.RightToLeft = Rtl ? RightToLeft.Yes : RightToLeft.No;
            // RightToLeftLayout mirrors the form's layout as well as its text direction, so
            // controls anchored to the left move to the right in Yiddish and Hebrew. It is reset
            // to false whenever Rtl is false.
            form.RightToLeftLayout = Rtl;
        }
    }

    /// <summary>Translates menu items, and the menus under them.</summary>
    public static void Translate(ToolStripItemCollection items)
    {
        // Unlike the control overload, menu items keep no English copy: each item's current Text
        // is replaced in place. The items must still hold English when this runs. Once translated,
        // their text is no longer a key, so a second call with another language leaves them as
        // they are.
        foreach (ToolStripItem item in items)
        {
            // A null Text is treated as an empty string, which T returns unchanged, so such an
            // item ends with Text "". Separators and other items with no English key keep their
            // text, through the fall-through at the end of T.
            item.Text = T(item.Text ?? "");
            // Descends only into ToolStripMenuItem drop-downs that actually have items, recursing
            // to any depth of submenu. Other item kinds that can open a drop-down are translated
            // themselves, but their drop-down lists are not walked here.
            if (item is ToolStripMenuItem menu && menu.HasDropDownItems) Translate(menu.DropDownItems);
        }
    }

    /// <summary>English (with any {placeholders}) -> the two Hebrew-script languages (same placeholders).</summary>
    static readonly Dictionary<string, (string Yiddish, string Hebrew)> Table = new()
    {
        // Home window
        ["Yiddish Desktop is ready"] = ("יידיש דעסקטאפ איז גרייט", "יידיש דסקטופ מוכן"),
        ["Click in any text box, then tap {0} or the microphone, and talk Yiddish."]
            = ("קליקט אין א טעקסט פלאץ, דריקט {0} אדער דעם מיקראפאן, און רעדט יידיש.", "לחצו בתיבת טקסט, הקישו {0} או על המיקרופון, ודברו ביידיש."),
        ["Pick your dictation key"] = ("קלייבט אייער שליסל", "בחרו את מקש ההכתבה"),
        ["Start again"] = ("אנהייבן נאכאמאל", "להתחיל מחדש"),
        ["Finishing…"] = ("ענדיגט…", "מסיים…"),
        ["Your words are on the clipboard"] = ("אייערע ווערטער זענען אויפן קליפבאורד", "המילים שלכם בלוח ההעתקה"),
        ["You moved to another window while talking, so we kept the words off it. Click where you want them and press Ctrl + V."]
            = ("איר זענט אריבער צו אן אנדער פענסטער בשעת'ן רעדן, האבן מיר דארט נישט געשריבן. קליקט וואו איר ווילט זיי און דריקט Ctrl + V.",
               "עברתם לחלון אחר בזמן הדיבור, לכן לא כתבנו שם. לחצו היכן שתרצו והקישו Ctrl + V."),
        ["This window runs as administrator, so Windows keeps typed text out of it. Click in it and press Ctrl + V."]
            = ("די פענסטער לויפט אלס אדמיניסטראטאר, לאזט ווינדאוס נישט שרייבן אין איר. קליקט דארט און דריקט Ctrl + V.",
               "החלון הזה פועל כמנהל, ולכן Windows לא מאפשר להקליד בו. לחצו בו והקישו Ctrl + V."),
        ["Copy again"] = ("קאפירן נאכאמאל", "להעתיק שוב"),
        ["We didn't hear you"] = ("מיר האבן אייך נישט געהערט", "לא שמענו אתכם"),
        ["The microphone sent only silence. It may be muted, or Windows may be using another one."]
            = ("דער מיקראפאן האט נאר געשיקט שטילקייט. ער איז אפשר אויסגעשטילט, אדער ווינדאוס ניצט אן אנדערן.",
               "המיקרופון שלח רק שקט. ייתכן שהוא מושתק, או ש-Windows משתמש במיקרופון אחר."),
        ["Microphone settings"] = ("מיקראפאן איינשטעלונגען", "הגדרות מיקרופון"),
        ["Plug in a microphone"] = ("שטעקט אריין א מיקראפאן", "חברו מיקרופון"),
        ["Or pick another one in Windows' sound settings."] = ("אדער קלייבט אן אנדערן אין ווינדאוס'ס סאונד איינשטעלונגען.", "או בחרו מיקרופון אחר בהגדרות הקול של Windows."),
        ["Choose microphone"] = ("קלייבט א מיקראפאן", "בחירת מיקרופון"),
        ["Windows is keeping the microphone private"] = ("ווינדאוס האלט דעם מיקראפאן פריוואט", "Windows חוסם את המיקרופון"),
        ["Let desktop apps use the microphone, then tap the key again."] = ("לאזט פראגראמען ניצן דעם מיקראפאן, און דריקט נאכאמאל דעם שליסל.", "אפשרו לאפליקציות להשתמש במיקרופון, ואז הקישו שוב על המקש."),
        ["Open microphone settings"] = ("עפנט מיקראפאן איינשטעלונגען", "פתיחת הגדרות מיקרופון"),
        ["You're offline"] = ("איר זענט נישט פארבונדן צום אינטערנעט", "אין חיבור לאינטרנט"),
        ["Dictation starts again as soon as you're back."] = ("עס הייבט זיך ווידער אן ווי נאר איר זענט צוריק פארבונדן.", "ההכתבה תחזור ברגע שהחיבור יחזור."),
        ["Try again"] = ("פרובירט נאכאמאל", "לנסות שוב"),
        ["Dictation is busy for a moment"] = ("די דיקטירונג איז פארנומען א מאמענט", "ההכתבה עסוקה לרגע"),
        ["Please try again in a few seconds."] = ("פרובירט נאכאמאל אין עטליכע סעקונדעס.", "נסו שוב בעוד כמה שניות."),
        ["Something went wrong on our side"] = ("עפעס איז נישט געגאנגען גוט ביי אונז", "משהו השתבש אצלנו"),
        ["Please try again. If it happens again, tell us and we will fix it."] = ("פרובירט נאכאמאל. אויב עס פאסירט ווידער, לאזט אונז וויסן און מיר וועלן עס פאררעכטן.", "נסו שוב. אם זה חוזר, ספרו לנו ונתקן."),
        ["Contact support"] = ("קאנטאקט מיט הילף", "פנייה לתמיכה"),
        ["This test build's pass has ended"] = ("די טעסט ווערסיע האט זיך געענדיגט", "גרסת הבדיקה הסתיימה"),
        ["Download the newest test build and carry on."] = ("לאדנט אראפ די נייעסטע ווערסיע און גייט ווייטער.", "הורידו את הגרסה החדשה והמשיכו."),
        ["Get the new build"] = ("נעמט די נייע ווערסיע", "להורדת הגרסה החדשה"),
        ["Listen on this PC"] = ("הערן אויף דעם קאמפיוטער", "האזנה במחשב הזה"),
        ["Sign in to keep talking"] = ("לאגט איין כדי ווייטער צו רעדן", "התחברו כדי להמשיך לדבר"),
        ["Sign in"] = ("איינלאגן", "התחברות"),
        ["Unlimited · $19.99/month"] = ("אן א שיעור · $19.99 א מאנאט", "ללא הגבלה · \u200E$19.99 לחודש"),
        ["Sign in or open your Yiddish Tools account, then pick Unlimited or minutes."]
            = ("לאגט איין אדער עפנט א יידיש טולס חשבון, און קלייבט אן א שיעור אדער מינוטן.", "התחברו או פתחו חשבון יידיש טולס, ובחרו ללא הגבלה או דקות."),
        ["Dictate  ({0})"] = ("דיקטירן  ({0})", "הכתבה  ({0})"),
        ["Finish dictating"] = ("ענדיגן", "סיום הכתבה"),
        ["Recent dictations"] = ("לעצטע דיקטירונגען", "הכתבות אחרונות"),
        ["Your last 10 dictations show here for an hour"] = ("אייערע לעצטע 10 דיקטירונגען ווייזן זיך דא א שעה", "10 ההכתבות האחרונות מופיעות כאן לשעה"),
        ["Copy  {0}  {1}"] = ("קאפירן  {0}  {1}", "העתקה  {0}  {1}"),
        ["My words… (a word you want typed your way)"] = ("מיינע ווערטער… (א ווארט וואס איר ווילט געשריבן אייער אופן)", "המילים שלי… (מילה שתיכתב בדרך שלכם)"),
        ["Type exactly as I said (no clean-up)"] = ("שרייבן פונקט ווי איך האב געזאגט (אן אויסרייניגן)", "לכתוב בדיוק כמו שאמרתי (בלי ניקוי)"),
        ["Listen on this PC (works offline)"] = ("הערן אויף דעם קאמפיוטער (אן אינטערנעט)", "האזנה במחשב הזה (בלי אינטרנט)"),
        ["Listen on this PC — downloading {0}%"] = ("הערן אויף דעם קאמפיוטער — לאדנט {0}%", "האזנה במחשב הזה — מוריד {0}%"),
        ["Listen on this PC (works offline · {0} MB download)"] = ("הערן אויף דעם קאמפיוטער (אן אינטערנעט · {0} MB)", "האזנה במחשב הזה (בלי אינטרנט · \u200E{0} MB)"),
        ["Test minutes left today: {0}"] = ("טעסט מינוטן געבליבן היינט: {0}", "דקות בדיקה שנותרו היום: {0}"),
        ["Show the pay window (test)"] = ("ווייזן דעם צאל פענסטער (טעסט)", "להציג את חלון התשלום (בדיקה)"),
        ["Reset test minutes"] = ("צוריקשטעלן טעסט מינוטן", "איפוס דקות בדיקה"),
        ["Check for updates"] = ("קוקן פאר א נייע ווערסיע", "בדיקת עדכונים"),
        ["Show the microphone above the taskbar"] = ("ווייזן דעם מיקראפאן איבער דער טאסקבאר", "להציג את המיקרופון מעל שורת המשימות"),
        ["Start with Windows"] = ("אנהייבן מיט ווינדאוס", "להפעיל עם Windows"),
        ["About this test build"] = ("וועגן די טעסט ווערסיע", "על גרסת הבדיקה"),
        ["Open the log"] = ("עפענען דעם לאג", "פתיחת היומן"),
        ["Quit"] = ("פארמאכן", "יציאה"),
        ["Language"] = ("שפראך", "שפה"),
        ["You have the newest version"] = ("איר האט די נייעסטע ווערסיע", "יש לכם את הגרסה החדשה ביותר"),
        ["Yiddish Desktop {0} is ready"] = ("יידיש דעסקטאפ {0} איז גרייט", "יידיש דסקטופ {0} מוכן"),
        ["Update now"] = ("דערהיינטיגן יעצט", "לעדכן עכשיו"),
        ["Later"] = ("שפעטער", "אחר כך"),
        ["It also updates by itself the next time Yiddish Desktop starts."] = ("עס דערהיינטיגט זיך אויך אליין ווען יידיש דעסקטאפ הייבט זיך ווידער אן.", "הוא גם יתעדכן לבד בפעם הבאה שיידיש דסקטופ ייפתח."),
        ["Download it and open it. Your words and settings stay."] = ("לאדנט עס אראפ און עפנט עס. אייערע ווערטער און איינשטעלונגען בלייבן.", "הורידו ופתחו אותו. המילים וההגדרות שלכם נשמרים."),
        ["Restart now"] = ("אנהייבן ווידער יעצט", "להפעיל מחדש עכשיו"),
        ["Updating Yiddish Desktop"] = ("יידיש דעסקטאפ דערהיינטיגט זיך", "יידיש דסקטופ מתעדכן"),
        ["Back in about 20 seconds. Your words and settings stay."] = ("צוריק אין בערך 20 סעקונדעס. אייערע ווערטער און איינשטעלונגען בלייבן.", "חוזר בעוד כ־20 שניות. המילים וההגדרות שלכם נשמרים."),
        ["A new version of Yiddish Desktop is needed"] = ("מען דארף א נייע ווערסיע פון יידיש דעסקטאפ", "נדרשת גרסה חדשה של יידיש דסקטופ"),
        ["It takes about a minute. Your words and settings stay."] = ("עס נעמט בערך א מינוט. אייערע ווערטער און איינשטעלונגען בלייבן.", "זה לוקח בערך דקה. המילים וההגדרות שלכם נשמרים."),
        ["Download it"] = ("אראפלאדנען", "להוריד"),
        ["Copy the request for your filter"] = ("קאפירן די בקשה פאר אייער פילטער", "להעתיק את הבקשה לסינון שלכם"),
        ["Yiddish Desktop is up to date"] = ("יידיש דעסקטאפ איז דערהיינטיגט", "יידיש דסקטופ מעודכן"),
        ["Version {0}. Everything is where you left it."] = ("ווערסיע {0}. אלעס איז ווי איר האט עס איבערגעלאזט.", "גרסה {0}. הכול נשאר כמו שהשארתם."),
        ["Downloading Yiddish Desktop {0}"] = ("לאדנט יידיש דעסקטאפ {0}", "מוריד את יידיש דסקטופ {0}"),
        ["It opens by itself when it is ready."] = ("עס עפנט זיך אליין ווען עס איז גרייט.", "הוא ייפתח לבד כשיהיה מוכן."),
        ["The update didn't download"] = ("די נייע ווערסיע האט זיך נישט אראפגעלאדנט", "העדכון לא הורד"),
        ["Check the internet connection, then try again."] = ("קוקט איבער די אינטערנעט פארבינדונג, און פרובירט נאכאמאל.", "בדקו את החיבור לאינטרנט ונסו שוב."),
        ["The microphone above the taskbar is hidden"] = ("דער מיקראפאן איבער דער טאסקבאר איז באהאלטן", "המיקרופון מעל שורת המשימות מוסתר"),
        ["The Yiddish listener is ready"] = ("דער יידישער הערער איז גרייט", "המאזין ליידיש מוכן"),
        ["The Yiddish listener is downloading — {0}%"] = ("דער יידישער הערער לאדנט — {0}%", "המאזין ליידיש בהורדה — {0}%"),
        ["Your internet filter may be stopping the Yiddish engine"] = ("אייער אינטערנעט פילטער שטעלט אפשר אפ דעם יידישן מאשין", "ייתכן שסינון האינטרנט חוסם את מנוע היידיש"),
        ["Ask your filter company to allow it — a ready request is on your clipboard. Meanwhile it can listen on this PC."]
            = ("בעט אייער פילטער פירמע עס צו ערלויבן — א גרייטע בקשה איז אויפן קליפבאורד. דערווייל קען עס הערן אויף דעם קאמפיוטער.",
               "בקשו מחברת הסינון לאשר — בקשה מוכנה נמצאת בלוח ההעתקה. בינתיים אפשר להאזין במחשב הזה."),
        ["Copy the request again"] = ("קאפירן די בקשה נאכאמאל", "להעתיק את הבקשה שוב"),
        ["Test tools"] = ("טעסט געצייג", "כלי בדיקה"),
        ["Put the microphone back above the taskbar"] = ("שטעלט צוריק דעם מיקראפאן איבער דער טאסקבאר", "להחזיר את המיקרופון מעל שורת המשימות"),
        ["Talk Yiddish, type English  ({0})"] = ("רעדט יידיש, שרייבט ענגליש  ({0})", "לדבר יידיש, לכתוב אנגלית  ({0})"),
        ["Add to my Yiddish wordbook…"] = ("צולייגן צו מיין יידיש ווערטערבוך…", "להוסיף למילון היידיש שלי…"),
        ["Add to my Yiddish wordbook…  (select a word, {0})"] = ("צולייגן צו מיין יידיש ווערטערבוך…  (צייכנט אן א ווארט, {0})", "להוסיף למילון היידיש שלי…  (סמנו מילה, {0})"),
        ["Select a word first"] = ("צייכנט קודם אן א ווארט", "סמנו קודם מילה"),
        ["Mark the word in any program, then press {0}."] = ("צייכנט אן דאס ווארט אין סיי וועלכן פראגראם, און דריקט {0}.", "סמנו את המילה בכל תוכנה, ואז הקישו {0}."),
        ["The most accurate listener"] = ("דער גענויסטער הערער", "המאזין המדויק ביותר"),
        ["Type the test password you were given."] = ("שרייבט דעם טעסט פאסווארט וואס איר האט באקומען.", "הקלידו את סיסמת הבדיקה שקיבלתם."),
        ["That password didn't open it. Please type it again."] = ("דאס פאסווארט האט עס נישט געעפנט. שרייבט עס נאכאמאל.", "הסיסמה לא פתחה אותו. הקלידו שוב."),
        ["Open it"] = ("עפענען", "לפתוח"),
        ["Not now"] = ("נישט יעצט", "לא עכשיו"),

        // Get a free month window
        ["1. Add 1 to 3 pictures: your message in the chat, and the group's info page where the number of members shows. Crop out other people's names and phone numbers."]
            = ("1. לייגט צו 1 ביז 3 בילדער: אייער מעסעדזש אין דעם טשאט, און די גרופע'ס אינפא זייט וואו מען זעט וויפיל מיטגלידער. שניידט אפ אנדערע מענטשנ'ס נעמען און טעלעפאן נומערן.",
               "1. צרפו 1 עד 3 תמונות: ההודעה שלכם בצ'אט, ודף פרטי הקבוצה שבו רואים את מספר החברים. חתכו שמות ומספרי טלפון של אחרים."),
        ["2. The group's name, as it shows in WhatsApp"] = ("2. די גרופע'ס נאמען, ווי עס שטייט אין וואטסעפ", "2. שם הקבוצה, כפי שהוא מופיע בוואטסאפ"),
        ["3. How many members"] = ("3. וויפיל מיטגלידער", "3. כמה חברים"),
        ["4. A link to the post, if you have one (not needed)"] = ("4. א לינק צו דעם פאסט, אויב איר האט (נישט נייטיג)", "4. קישור לפוסט, אם יש לכם (לא חובה)"),
        ["5 friends signed in"] = ("5 פריינט האבן זיך איינגעלאגט", "5 חברים נכנסו"),
        ["6 digits"] = ("6 ציפערן", "6 ספרות"),
        ["Add at least one picture first."] = ("לייגט צו ערשט כאטש איין בילד.", "צרפו קודם לפחות תמונה אחת."),
        ["Add pictures"] = ("לייגט צו בילדער", "הוספת תמונות"),
        ["Approved — your month is added."] = ("באשטעטיגט — אייער חודש איז צוגעלייגט.", "אושר — החודש שלכם נוסף."),
        ["Call me with the code"] = ("רופט מיך מיטן קאד", "התקשרו אליי עם הקוד"),
        ["Code or phone"] = ("קאד אדער טעלעפאן", "קוד או טלפון"),
        ["Codes go to US and Canada numbers."] = ("קאדס גייען צו אמעריקאנער און קאנאדער נומערן.", "הקודים נשלחים למספרים בארה\"ב ובקנדה."),
        ["Copy a ready message"] = ("קאפירט א גרייטע מעסעדזש", "העתקת הודעה מוכנה"),
        ["Earn a free month"] = ("פארדינט א פרייען חודש", "הרוויחו חודש חינם"),
        ["For example 845 555 0150"] = ("למשל 845 555 0150", "לדוגמה 845 555 0150"),
        ["Free month"] = ("פרייער חודש", "חודש חינם"),
        ["Get a free month"] = ("באקומט א פרייען חודש", "קבלו חודש חינם"),
        ["I posted it"] = ("איך האב עס ארויפגעשטעלט", "פרסמתי"),
        ["I talk Yiddish and it types, in any program. Try Yiddish Desktop free: {0}"]
            = ("איך רעד יידיש און עס שרייבט, אין יעדן פראגראם. פרובירט Yiddish Desktop אומזיסט: {0}", "אני מדבר יידיש וזה כותב, בכל תוכנה. נסו את Yiddish Desktop בחינם: {0}"),
        ["Invite friends or post in a group, and talk without counting minutes."]
            = ("לאדט איין פריינט אדער שטעלט ארויף אין א גרופע, און רעדט אן ציילן מינוט.", "הזמינו חברים או פרסמו בקבוצה, ודברו בלי לספור דקות."),
        ["Invite friends to earn your month."] = ("לאדט איין פריינט צו פארדינען אייער חודש.", "הזמינו חברים כדי להרוויח את החודש שלכם."),
        ["Invite friends, get a month"] = ("לאדט איין פריינט, באקומט א חודש", "הזמינו חברים, קבלו חודש"),
        ["Let's send you a new code."] = ("לאמיר אייך שיקן א נייעם קאד.", "בואו נשלח לכם קוד חדש."),
        ["Meanwhile you have {0} free minutes left."] = ("דערווייל האט איר נאך {0} פרייע מינוט.", "בינתיים נשארו לכם {0} דקות חינם."),
        ["Months you earned: {0} of {1}"] = ("חדשים וואס איר האט פארדינט: {0} פון {1}", "חודשים שהרווחתם: {0} מתוך {1}"),
        ["Not this time:"] = ("נישט דאס מאל:", "לא הפעם:"),
        ["Pictures"] = ("בילדער", "תמונות"),
        ["Please add 1 to 3 different pictures."] = ("ביטע לייגט צו 1 ביז 3 פארשידענע בילדער.", "נא לצרף 1 עד 3 תמונות שונות."),
        ["Please check the number: 10 digits, like 845 555 0150."] = ("ביטע קוקט איבער דעם נומער: 10 ציפערן, ווי 845 555 0150.", "בדקו את המספר: 10 ספרות, כמו 845 555 0150."),
        ["Please sign in again"] = ("ביטע לאגט זיך נאכאמאל איין", "נא להיכנס שוב"),
        ["Please sign in again. Your free month stays with your phone number."]
            = ("ביטע לאגט זיך נאכאמאל איין. אייער פרייער חודש בלייבט מיט אייער טעלעפאן נומער.", "נא להיכנס שוב. חודש החינם שלכם נשאר עם מספר הטלפון שלכם."),
        ["Please use a smaller picture (a phone screenshot works well)."] = ("ביטע נוצט א קלענערן בילד (א סקרינשאט פונעם טעלעפאן ארבעט גוט).", "נא להשתמש בתמונה קטנה יותר (צילום מסך מהטלפון עובד טוב)."),
        ["Please wait {0} minutes, then ask for a new code."] = ("ביטע ווארט {0} מינוט, דערנאך בעט א נייעם קאד.", "נא להמתין {0} דקות ואז לבקש קוד חדש."),
        ["Post about Yiddish Tools in a WhatsApp group of 100 people or more, then show us. We add your month once we see it."]
            = ("שטעלט ארויף וועגן Yiddish Tools אין א וואטסעפ גרופע פון 100 מענטשן אדער מער, דערנאך ווייזט אונז. מיר לייגן צו אייער חודש ווען מיר זעען עס.",
               "פרסמו על Yiddish Tools בקבוצת וואטסאפ של 100 אנשים או יותר, ואז הראו לנו. נוסיף את החודש שלכם כשנראה את זה."),
        ["Post in a group, get a month"] = ("שטעלט ארויף אין א גרופע, באקומט א חודש", "פרסמו בקבוצה, קבלו חודש"),
        ["Send"] = ("שיקט", "שליחה"),
        ["Send a new code"] = ("שיקט א נייעם קאד", "שליחת קוד חדש"),
        ["Send by e-mail"] = ("שיקט דורך אימעיל", "שליחה במייל"),
        ["Share on WhatsApp"] = ("טיילט אויף וואטסעפ", "שיתוף בוואטסאפ"),
        ["Sign in"] = ("לאגט איין", "כניסה"),
        ["Sign out"] = ("לאגט אויס", "יציאה"),
        ["Sign-in works with test numbers (555-01xx) for now."] = ("דאס איינלאגן ארבעט יעצט מיט טעסט נומערן (555-01xx).", "הכניסה עובדת כרגע עם מספרי בדיקה (555-01xx)."),
        ["Skip"] = ("איבערשפרינגען", "דילוג"),
        ["Something went wrong on our side. Please try again."] = ("עפעס איז נישט געגאנגען ביי אונז. ביטע פרובירט נאכאמאל.", "משהו השתבש אצלנו. נסו שוב בבקשה."),
        ["Talk Yiddish and it types, in any program. Try Yiddish Desktop free: {0}"]
            = ("רעדט יידיש און עס שרייבט, אין יעדן פראגראם. פרובירט Yiddish Desktop אומזיסט: {0}", "מדברים יידיש וזה כותב, בכל תוכנה. נסו את Yiddish Desktop בחינם: {0}"),
        ["Text me a code"] = ("שיקט מיר א קאד", "שלחו לי קוד"),
        ["Thank you — we noted who told you."] = ("א דאנק — מיר האבן פארשריבן ווער האט אייך דערציילט.", "תודה — רשמנו מי סיפר לכם."),
        ["Thank you! We'll look at it and add your month."] = ("א דאנק! מיר וועלן עס אנקוקן און צולייגן אייער חודש.", "תודה! נבדוק ונוסיף את החודש שלכם."),
        ["Thank you."] = ("א דאנק.", "תודה."),
        ["That code doesn't match. Please type it again."] = ("דער קאד שטימט נישט. ביטע שרייבט אים נאכאמאל.", "הקוד לא מתאים. נא להקליד שוב."),
        ["That link doesn't open. You can leave it empty."] = ("דער לינק עפנט זיך נישט. איר קענט עס לאזן ליידיג.", "הקישור לא נפתח. אפשר להשאיר ריק."),
        ["That picture was sent before. Please send a new one."] = ("דער בילד איז שוין געשיקט געווארן. ביטע שיקט א נייעם.", "התמונה הזו כבר נשלחה. נא לשלוח חדשה."),
        ["The code"] = ("דער קאד", "הקוד"),
        ["The link is copied."] = ("דער לינק איז קאפירט.", "הקישור הועתק."),
        ["The message is copied. Paste it in the group."] = ("די מעסעדזש איז קאפירט. לייגט עס אריין אין דער גרופע.", "ההודעה הועתקה. הדביקו אותה בקבוצה."),
        ["The text didn't go through. We can call you with the code instead."] = ("די מעסעדזש איז נישט דורכגעגאנגען. מיר קענען אייך אנרופן מיטן קאד.", "ההודעה לא עברה. אפשר להתקשר אליכם עם הקוד."),
        ["Their code, or their phone number. They get a month too when you pay, or when 5 friends sign in."]
            = ("זייער קאד, אדער זייער טעלעפאן נומער. זיי באקומען אויך א חודש ווען איר צאלט, אדער ווען 5 פריינט לאגן זיך איין.", "הקוד שלהם, או מספר הטלפון שלהם. גם הם יקבלו חודש כשתשלמו, או כש־5 חברים ייכנסו."),
        ["This number signs in another way. Please contact us and we'll help."]
            = ("דער נומער לאגט זיך איין אויף אן אנדער אופן. ביטע קאנטאקטירט אונז און מיר וועלן העלפן.", "המספר הזה נכנס בדרך אחרת. צרו קשר ונעזור."),
        ["Type how many members the group has."] = ("שרייבט וויפיל מיטגלידער די גרופע האט.", "הקלידו כמה חברים יש בקבוצה."),
        ["Type the code first."] = ("שרייבט ערשט דעם קאד.", "הקלידו קודם את הקוד."),
        ["Type the group's name first."] = ("שרייבט ערשט די גרופע'ס נאמען.", "הקלידו קודם את שם הקבוצה."),
        ["Unlimited until {0}"] = ("אן א שיעור ביז {0}", "ללא הגבלה עד {0}"),
        ["We can't connect — check the internet."] = ("מיר קענען זיך נישט פארבינדן — קוקט איבער די אינטערנעט.", "אין חיבור — בדקו את האינטרנט."),
        ["We use your number only to sign you in and to count your free months. The code message says: never give this code to anyone."]
            = ("מיר נוצן אייער נומער נאר צום איינלאגן און צו ציילן אייערע פרייע חדשים. די קאד מעסעדזש זאגט: גיט קיינמאל נישט דעם קאד פאר קיינעם.", "אנחנו משתמשים במספר רק לכניסה ולספירת חודשי החינם. הודעת הקוד אומרת: לעולם אל תמסרו את הקוד לאף אחד."),
        ["We're looking at your post. Your month is added once it is approved."]
            = ("מיר קוקן אייער פאסט. אייער חודש ווערט צוגעלייגט ווען עס ווערט באשטעטיגט.", "אנחנו בודקים את הפוסט. החודש יתווסף כשיאושר."),
        ["We're still looking at your last post."] = ("מיר קוקן נאך אייער לעצטן פאסט.", "אנחנו עוד בודקים את הפוסט האחרון שלכם."),
        ["When {0} friends sign in with their phone, you get a free month. So far: {1} of {0}."]
            = ("ווען {0} פריינט לאגן זיך איין מיט זייער טעלעפאן, באקומט איר א פרייען חודש. ביז יעצט: {1} פון {0}.", "כש־{0} חברים נכנסים עם הטלפון שלהם, אתם מקבלים חודש חינם. עד עכשיו: {1} מתוך {0}."),
        ["Who told you about Yiddish Tools?"] = ("ווער האט אייך דערציילט וועגן Yiddish Tools?", "מי סיפר לכם על Yiddish Tools?"),
        ["Who told you about Yiddish Tools? Their code or phone (not needed)"] = ("ווער האט אייך דערציילט וועגן Yiddish Tools? זייער קאד אדער טעלעפאן (נישט נייטיג)", "מי סיפר לכם על Yiddish Tools? הקוד או הטלפון שלהם (לא חובה)"),
        ["You already got your month for a post. Invite friends for more months."] = ("איר האט שוין באקומען אייער חודש פאר א פאסט. לאדט איין פריינט פאר מער חדשים.", "כבר קיבלתם את החודש שלכם על פוסט. הזמינו חברים לעוד חודשים."),
        ["You're signed in."] = ("איר זענט איינגעלאגט.", "נכנסתם."),
        ["Your code: {0}"] = ("אייער קאד: {0}", "הקוד שלכם: {0}"),
        ["Your free month"] = ("אייער פרייער חודש", "חודש החינם שלכם"),
        ["Your free month stays with your phone number."] = ("אייער פרייער חודש בלייבט מיט אייער טעלעפאן נומער.", "חודש החינם שלכם נשאר עם מספר הטלפון שלכם."),
        ["Your name (not needed)"] = ("אייער נאמען (נישט נייטיג)", "השם שלכם (לא חובה)"),
        ["Your phone number"] = ("אייער טעלעפאן נומער", "מספר הטלפון שלכם"),
        ["a friend joined"] = ("א פריינד האט זיך אנגעשלאסן", "חבר הצטרף"),
        ["a gift from us"] = ("א מתנה פון אונז", "מתנה מאיתנו"),
        ["code {0}"] = ("קאד {0}", "קוד {0}"),
        ["days"] = ("טעג", "ימים"),
        ["it wasn't a group post."] = ("עס איז נישט געווען א גרופע פאסט.", "זה לא היה פוסט בקבוצה."),
        ["please try another post."] = ("ביטע פרובירט אן אנדער פאסט.", "נסו פוסט אחר."),
        ["the group has fewer than 100 members."] = ("די גרופע האט ווייניגער ווי 100 מיטגלידער.", "בקבוצה פחות מ־100 חברים."),
        ["the post wasn't about Yiddish Tools."] = ("דער פאסט איז נישט געווען וועגן Yiddish Tools.", "הפוסט לא היה על Yiddish Tools."),
        ["until {0}"] = ("ביז {0}", "עד {0}"),
        ["we couldn't read the picture."] = ("מיר האבן נישט געקענט ליינען דעם בילד.", "לא הצלחנו לקרוא את התמונה."),
        ["we didn't see your link or code in it."] = ("מיר האבן נישט געזען אייער לינק אדער קאד דערין.", "לא ראינו בו את הקישור או הקוד שלכם."),
        ["your post"] = ("אייער פאסט", "הפוסט שלכם"),
        // Login window
        ["{0} days left. Talk as much as you like, up to 4 hours a day."] = ("נאך {0} טעג. רעדט וויפיל איר ווילט, ביז 4 שעה א טאג.", "נשארו {0} ימים. דברו כמה שתרצו, עד 4 שעות ביום."),
        ["{0} pictures — add more"] = ("{0} בילדער — לייגט צו מער", "{0} תמונות — הוספת עוד"),
        ["We're calling you now with the code."] = ("מיר רופן אייך יעצט אן מיטן קאד.", "אנחנו מתקשרים אליכם עכשיו עם הקוד."),
        ["We sent you a code by text."] = ("מיר האבן אייך געשיקט א קאד דורך טעקסט.", "שלחנו לכם קוד בהודעה."),
        ["Type the code you heard on the call."] = ("שרייבט דעם קאד וואס איר האט געהערט אינעם קאל.", "הקלידו את הקוד ששמעתם בשיחה."),
        ["Type the code from the text message."] = ("שרייבט דעם קאד פון דער טעקסט מעסעדזש.", "הקלידו את הקוד מההודעה."),
        ["Sign in with your phone number. No password, nothing to remember."] = ("לאגט איין מיט אייער טעלעפאן נומער. קיין פאסווארט, גארנישט צו געדענקען.", "היכנסו עם מספר הטלפון. בלי סיסמה, בלי מה לזכור."),
        ["The call didn't go through. We can text you the code instead."] = ("דער קאל איז נישט דורכגעגאנגען. מיר קענען אייך שיקן דעם קאד דורך טעקסט.", "השיחה לא עברה. אפשר לשלוח לכם את הקוד בהודעה."),
        ["Text me instead"] = ("שיקט מיר א טעקסט אנשטאט", "שלחו לי הודעה במקום"),
        ["Your friends type it when they sign in, under \"Who told you about Yiddish Tools?\" Your phone number works too."]
            = ("אייערע פריינט שרייבן עס ווען זיי לאגן זיך איין, אונטער \"ווער האט אייך דערציילט וועגן Yiddish Tools?\" אייער טעלעפאן נומער ארבעט אויך.", "החברים שלכם מקלידים אותו בכניסה, תחת \"מי סיפר לכם על Yiddish Tools?\" גם מספר הטלפון שלכם עובד."),
        ["Copy the code"] = ("קאפירט דעם קאד", "העתקת הקוד"),
        ["The code is copied."] = ("דער קאד איז קאפירט.", "הקוד הועתק."),
        ["Talk Yiddish and it types, in any program: Yiddish Desktop."] = ("רעדט יידיש און עס שרייבט, אין יעדן פראגראם: Yiddish Desktop.", "מדברים יידיש וזה כותב, בכל תוכנה: Yiddish Desktop."),
        ["Ask me for my code: {0}"] = ("פרעגט מיך פאר מיין קאד: {0}", "בקשו ממני את הקוד שלי: {0}"),

        // Status lines under the record button
        ["Free while in beta"] = ("אומזיסט בשעת בעטא", "חינם בתקופת הבטא"),
        ["Talk as much as you like, up to 4 hours a day."] = ("רעדט וויפיל איר ווילט, ביז 4 שעה א טאג.", "דברו כמה שתרצו, עד 4 שעות ביום."),
        ["Today's talking time on this computer is used"] = ("די היינטיגע רעד־צייט אויף דעם קאמפיוטער איז אויסגענוצט", "זמן הדיבור של היום במחשב הזה נוצל"),
        ["Today's free time on your network is used"] = ("די היינטיגע פרייע צייט אויף אייער נעץ איז אויסגענוצט", "הזמן החינמי של היום ברשת שלכם נוצל"),
        ["It continues in about {0} hours. Need more for your work? Write to us."]
            = ("עס גייט ווייטער אין בערך {0} שעה. דארפט איר מער פאר אייער ארבעט? שרייבט אונז.", "זה ממשיך בעוד כ־{0} שעות. צריכים יותר לעבודה? כתבו לנו."),
        ["Better words"] = ("בעסערע ווערטער", "מילים טובות יותר"),
        ["Better words, a little slower"] = ("בעסערע ווערטער, א ביסל פאמעלעכער", "מילים טובות יותר, קצת יותר לאט"),
        ["Needs {0} MB more free space on this computer."] = ("עס דארף נאך {0} MB פרייען פלאץ אויף דעם קאמפיוטער.", "צריך עוד {0} MB של מקום פנוי במחשב הזה."),
        ["Needs more free memory. Close a few programs, then try again."] = ("עס דארף מער פרייען זכרון. מאכט צו א פאר פראגראמען, דערנאך פרובירט נאכאמאל.", "צריך עוד זיכרון פנוי. סגרו כמה תוכנות ונסו שוב."),
        ["On"] = ("אן", "פועל"),
        ["It didn't start this time. Your words still come quickly meanwhile."]
            = ("עס האט דאס מאל נישט אנגעהויבן. אייערע ווערטער קומען דערווייל גיך ווייטער.", "זה לא התחיל הפעם. המילים שלכם ממשיכות להגיע מהר בינתיים."),
        ["Free up space"] = ("מאכט פלאץ", "לפנות מקום"),
        ["Ready to talk. Your words are typed where the cursor is."] = ("גרייט צו רעדן. אייערע ווערטער ווערן געשריבן וואו דער קורסאר שטייט.", "מוכן לדיבור. המילים שלכם נכתבות איפה שהסמן נמצא."),
        ["Counted for this computer, so a new install changes nothing."] = ("געציילט פאר דעם קאמפיוטער, איז א נייע אינסטאלאציע טוישט גארנישט.", "נספר עבור המחשב הזה, כך שהתקנה חדשה לא משנה כלום."),
        ["Your free minutes show here after your first dictation."] = ("אייערע פרייע מינוט ווייזן זיך דא נאך אייער ערשטן דיקטירן.", "דקות החינם שלכם יופיעו כאן אחרי ההכתבה הראשונה."),
        ["Checking…"] = ("מען קוקט…", "בודקים…"),
        ["Yiddish Desktop is ready"] = ("Yiddish Desktop איז גרייט", "Yiddish Desktop מוכן"),
        ["Tap {0} and talk."] = ("דריקט {0} און רעדט.", "הקישו {0} ודברו."),
        ["Yiddish Desktop needs your OK first"] = ("Yiddish Desktop דארף ערשט אייער הסכמה", "Yiddish Desktop צריך קודם את האישור שלכם"),
        ["Dictation starts as soon as you're back."] = ("דאס דיקטירן הייבט אן ווי נאר איר זענט צוריק.", "ההכתבה תתחיל ברגע שתחזרו."),
        ["Yiddish Desktop does not open while a debugging tool is attached. Close it, then try again."] = ("Yiddish Desktop עפנט זיך נישט בשעת א דיבאג־געצייג איז צוגעבונדן. מאכט עס צו, דערנאך פרובירט נאכאמאל.", "Yiddish Desktop לא נפתח כשכלי דיבאג מחובר. סגרו אותו ונסו שוב."),
        ["Yiddish Desktop could not start"] = ("Yiddish Desktop האט נישט געקענט אנהייבן", "Yiddish Desktop לא הצליח להתחיל"),
        ["Please try again in a minute."] = ("ביטע פרובירט נאכאמאל אין א מינוט.", "נסו שוב בעוד דקה."),
        ["Yiddish Desktop is getting ready"] = ("Yiddish Desktop ווערט גרייט", "Yiddish Desktop מתכונן"),
        ["Yiddish Desktop is getting ready — {0}%"] = ("Yiddish Desktop ווערט גרייט — {0}%", "Yiddish Desktop מתכונן — {0}%"),
        ["Dictation stopped"] = ("דאס דיקטירן האט זיך אפגעשטעלט", "ההכתבה נעצרה"),
        ["Please try again."] = ("ביטע פרובירט נאכאמאל.", "נסו שוב בבקשה."),
        ["Better words: on."] = ("בעסערע ווערטער: אן.", "מילים טובות יותר: פועל."),
        ["Ready to talk."] = ("גרייט צו רעדן.", "מוכן לדיבור."),
        ["Free minutes to start. No sign-in needed."] = ("פרייע מינוט צום אנהייבן. מען דארף זיך נישט איינלאגן.", "דקות חינם להתחלה. בלי צורך להתחבר."),
        ["Checking the connection…"] = ("מען קוקט די פארבינדונג…", "בודקים את החיבור…"),
        ["Connected"] = ("פארבונדן", "מחובר"),
        ["Click in any program, tap the key and talk. Your own words are typed where the cursor is."]
            = ("קליקט אין סיי וועלכן פראגראם, דריקט דעם שליסל און רעדט. אייערע אייגענע ווערטער ווערן געשריבן וואו דער קורסאר שטייט.", "לחצו בכל תוכנה, הקישו על המקש ודברו. המילים שלכם נכתבות איפה שהסמן נמצא."),
        ["Your internet filter may be stopping it. Ask your filter company to allow it."]
            = ("אייער אינטערנעט פילטער שטעלט עס אפשר אפ. בעט אייער פילטער פירמע עס צו ערלויבן.", "ייתכן שסינון האינטרנט שלכם חוסם אותו. בקשו מחברת הסינון לאשר אותו."),
        ["You're offline. It starts as soon as you're back."] = ("איר זענט נישט אויפן אינטערנעט. עס הייבט אן ווי נאר איר זענט צוריק.", "אין חיבור לאינטרנט. זה יתחיל ברגע שתחזרו."),
        ["Plug in a microphone, or pick one in Windows"] = ("שטעקט אריין א מיקראפאן, אדער קלייבט איינעם אין ווינדאוס", "חברו מיקרופון, או בחרו אחד ב־Windows"),
        ["You used the {0} free minutes of this computer."] = ("איר האט גענוצט די {0} פרייע מינוט פון דעם קאמפיוטער.", "השתמשתם ב־{0} דקות החינם של המחשב הזה."),
        ["You used the free minutes of this computer."] = ("איר האט גענוצט די פרייע מינוט פון דעם קאמפיוטער.", "השתמשתם בדקות החינם של המחשב הזה."),
        ["Ask your filter company to allow it — a ready request is on your clipboard."]
            = ("בעט אייער פילטער פירמע עס צו ערלויבן — א גרייטע בקשה איז אויפן קליפבאארד.", "בקשו מחברת הסינון לאשר אותו — בקשה מוכנה נמצאת בלוח ההעתקה."),
        ["Talking to {0}"] = ("רעדט מיט {0}", "מדבר עם {0}"),
        ["Close the debugging tool"] = ("מאכט צו דעם דיבאג געצייג", "סגרו את כלי הדיבאג"),
        ["The Yiddish listener does not open while a debugging tool is attached. Close it, then try again."]
            = ("דער יידישער הערער עפנט זיך נישט ווען א דיבאג געצייג איז צוגעבונדן. מאכט עס צו, און פרובירט נאכאמאל.", "המאזין ליידיש לא נפתח כשכלי דיבאג מחובר. סגרו אותו ונסו שוב."),
        ["I agree"] = ("איך בין מסכים", "אני מסכים/ה"),
        ["Most accurate — on this PC (a little slower)"] = ("גענויסטע — אויף דעם קאמפיוטער (א ביסל פאמעלעכער)", "הכי מדויק — במחשב הזה (קצת יותר איטי)"),
        ["Most accurate — downloading {0}%"] = ("גענויסטע — לאדנט {0}%", "הכי מדויק — מוריד {0}%"),

        // Tray popup
        ["Hide"] = ("באהאלטן", "הסתרה"),
        ["OK"] = ("גוט", "אישור"),
        ["Talk Yiddish. It types."] = ("רעדט יידיש. עס שרייבט.", "דברו יידיש. זה מקליד."),
        ["Microphone found"] = ("מיקראפאן געפונען", "נמצא מיקרופון"),
        ["Your key: {0}  (tap to start and stop, or hold while talking)"]
            = ("אייער שליסל: {0}  (דריקט אנצוהייבן און אויפצוהערן, אדער האלט בשעת'ן רעדן)", "המקש שלכם: {0}  (הקשה להתחלה ולסיום, או החזקה בזמן הדיבור)"),
        ["{0} free minutes a month, up to {1} a day, no sign-in needed (test minutes)"]
            = ("{0} פרייע מינוטן א מאנאט, ביז {1} א טאג, אן איינלאגן (טעסט מינוטן)", "{0} דקות חינם בחודש, עד {1} ביום, בלי התחברות (דקות בדיקה)"),
        ["Start dictating"] = ("אנהייבן דיקטירן", "להתחיל להכתיב"),
        ["The button wakes up once the box is ticked."] = ("דער קנעפל ווערט אקטיוו ווען מען צייכנט אפ דעם קעסטל.", "הכפתור יופעל לאחר סימון התיבה."),

        // My words window
        ["My words"] = ("מיינע ווערטער", "המילים שלי"),
        ["Save"] = ("אפהיטן", "שמירה"),
        ["Close"] = ("פארמאכן", "סגירה"),
        ["Write a word the way it comes out, then = and the way you want it.\nFrom now on it is typed your way. One per line, for example:  סאטמער = סאטמאר"]
            = ("שרייבט א ווארט ווי עס קומט ארויס, דערנאך = און ווי איר ווילט עס.\nפון יעצט וועט עס געשריבן ווערן אייער אופן. איינס אין א שורה, למשל:  סאטמער = סאטמאר",
               "כתבו מילה כפי שהיא יוצאת, אחר כך = ואיך שאתם רוצים אותה.\nמעכשיו היא תיכתב כך. אחת בכל שורה, למשל:  סאטמער = סאטמאר"),

    };

    // Privacy and terms.
    static readonly Dictionary<string, (string Yiddish, string Hebrew)> EasyFixWords = new()
    {
        ["Privacy"] = ("פריוואטקייט", "פרטיות"),
        ["Your recordings"] = ("וואס איר האט דיקטירט", "ההקלטות שלכם"),
        ["What you dictate is kept (sound and text), with the fixes you make, to make our Yiddish better. You can delete it at any time."]
            = ("וואס איר דיקטירט ווערט געהאלטן ביי אונז (קול און טעקסט), צוזאמען מיט די פאררעכטונגען וואס איר מאכט, כדי צו מאכן אונזער יידיש בעסער. איר קענט עס אויסמעקן ווען איר ווילט.",
               "מה שאתם מכתיבים נשמר (קול וטקסט), יחד עם התיקונים שאתם עושים, כדי לשפר את היידיש שלנו. אפשר למחוק אותו בכל עת."),
        ["Delete my recordings"] = ("מעקט אויס וואס איך האב דיקטירט", "מחיקת ההקלטות שלי"),
        ["Delete everything you said before? This cannot be undone."]
            = ("אויסמעקן אלעס וואס איר האט פריער געזאגט? מען קען דאס נישט צוריקנעמען.", "למחוק את כל מה שאמרתם עד עכשיו? אי אפשר לבטל את זה."),
        ["Deleting…"] = ("מעקט אויס…", "מוחק…"),
        ["Deleted. Nothing you said on this computer before now is kept."]
            = ("אויסגעמעקט. גארנישט פון וואס איר האט ביז יעצט געזאגט אויף דעם קאמפיוטער ווערט געהאלטן.", "נמחק. שום דבר ממה שאמרתם במחשב הזה עד עכשיו לא נשמר."),
        ["Not everything was deleted yet."] = ("נאך נישט אלעס איז אויסגעמעקט.", "עדיין לא הכול נמחק."),
        ["No connection right now, so nothing was deleted yet."] = ("יעצט איז נישטא קיין פארבינדונג, איז נאך גארנישט אויסגעמעקט.", "אין חיבור כרגע, ולכן עדיין לא נמחק דבר."),
        ["Something went wrong on our side, so nothing was deleted yet."] = ("עפעס איז נישט גוט געגאנגען ביי אונז, דערפאר איז נאך גארנישט אויסגעמעקט געווארן.", "משהו השתבש אצלנו, ולכן עדיין לא נמחק דבר."),
        ["Not deleted yet. Try again at {0}."] = ("נאך נישט אויסגעמעקט. פרובירט ווידער אום {0}.", "עדיין לא נמחק. נסו שוב בשעה {0}."),
        ["Our terms"] = ("אונזערע באדינגונגען", "התנאים שלנו"),
        ["Our terms have one new sentence, about fixes and training."] = ("אונזערע באדינגונגען האבן איין נייעם זאץ, וועגן פאררעכטונגען און טריינירן.", "בתנאים שלנו יש משפט חדש אחד, על תיקונים ואימון."),
        ["Read it"] = ("לייענט עס", "לקריאה"),
        ["One sentence at the end is new. Until you agree, everything keeps working as before."]
            = ("איין זאץ ביים סוף איז ניי. ביז איר שטימט צו, ארבעט אלעס ווי פריער.", "משפט אחד בסוף הוא חדש. עד שתסכימו, הכול ממשיך לעבוד כמו קודם."),
        ["I agree to the above, the Terms of Service and the Privacy Policy."]
            = ("איך בין מסכים צום אויבנדערמאנטן, צו די סערוויס באדינגונגען און צו די פריוואטקייט פאליסי.", "אני מסכים/ה לאמור לעיל, לתנאי השימוש ולמדיניות הפרטיות."),
        ["Terms of Service"] = ("סערוויס באדינגונגען", "תנאי השימוש"),
        ["Privacy Policy"] = ("פריוואטקייט פאליסי", "מדיניות הפרטיות"),
        ["Read the new terms"] = ("לייענט די נייע באדינגונגען", "לקריאת התנאים החדשים"),
    };

    // What it hears, and translating to English.
    static readonly Dictionary<string, (string Yiddish, string Hebrew)> EnglishWords = new()
    {
        ["What it hears"] = ("וואס עס הערט", "מה הוא שומע"),
        ["Auto types each language in its own letters. Pick one if you only speak that language."]
            = ("אויטאמאטיש שרייבט יעדע שפראך מיט אירע אייגענע אותיות. קלייבט איינע אויב איר רעדט נאר יענע שפראך.", "אוטומטי כותב כל שפה באותיות שלה. בחרו שפה אחת אם אתם מדברים רק בה."),
        ["Auto"] = ("אויטאמאטיש", "אוטומטי"),
        ["Yiddish"] = ("יידיש", "יידיש"),
        ["English"] = ("ענגליש", "אנגלית"),
        ["Translate to English"] = ("איבערזעצן אויף ענגליש", "תרגום לאנגלית"),
        ["Speak Yiddish, it types the English translation."]
            = ("רעדט יידיש, עס שרייבט די ענגלישע איבערזעצונג.", "מדברים יידיש, והוא כותב את התרגום לאנגלית."),
        ["Talk Yiddish or English; it types where your cursor is."]
            = ("רעדט יידיש אדער ענגליש; עס שרייבט וואו דער קורסאר שטייט.", "דברו יידיש או אנגלית; זה מקליד היכן שהסמן נמצא."),
        ["Translate to English  ({0})"] = ("איבערזעצן אויף ענגליש  ({0})", "תרגום לאנגלית  ({0})"),
    };

    // The add-to-my-words notice.
    static readonly Dictionary<string, (string Yiddish, string Hebrew)> LearnWords = new()
    {
        ["Add a word to My words from any program: select it and press"]
            = ("לייגט צו א ווארט צו מיינע ווערטער פון יעדן פראגראם: צייכנט עס אן און דריקט", "הוסיפו מילה ל״המילים שלי״ מכל תוכנה: סמנו אותה ולחצו"),
    };

    // The main window, its pages and popups.
    static readonly Dictionary<string, (string Yiddish, string Hebrew)> Window = new()
    {
        // Home window
        ["Home"] = ("היים", "בית"),
        ["History"] = ("היסטאריע", "היסטוריה"),
        ["Settings"] = ("איינשטעלונגען", "הגדרות"),
        ["Help"] = ("הילף", "עזרה"),
        ["Free test minutes"] = ("פרייע טעסט מינוטן", "דקות בדיקה חינם"),
        ["Open Yiddish Desktop"] = ("עפענען יידיש דעסקטאפ", "פתיחת יידיש דסקטופ"),
        ["Yiddish Desktop is still on"] = ("יידיש דעסקטאפ לויפט נאך", "יידיש דסקטופ עדיין פועל"),
        ["It waits by the clock. Press {0} in any program, or click the blue י to open this window."]
            = ("עס ווארט ביים זייגער. דריקט {0} אין סיי וועלכן פראגראם, אדער קליקט דעם בלויען י צו עפענען די פענסטער.", "הוא ממתין ליד השעון. הקישו {0} בכל תוכנה, או לחצו על ה-י הכחולה כדי לפתוח את החלון."),
        ["Your shortcut"] = ("אייער שליסל", "קיצור המקשים שלכם"),
        ["Tap to start and stop, or hold while you talk."] = ("דריקט אנצוהייבן און אויפצוהערן, אדער האלט בשעת'ן רעדן.", "הקשה להתחלה ולסיום, או החזקה בזמן הדיבור."),
        ["Yiddish → English: {0}"] = ("יידיש ← ענגליש: {0}", "יידיש ← אנגלית: {0}"),
        ["Add a word: {0}"] = ("צולייגן א ווארט: {0}", "הוספת מילה: {0}"),
        ["Try it now"] = ("פרובירט עס יעצט", "נסו עכשיו"),
        ["Press the button and read this sentence out loud:"] = ("דריקט דעם קנעפל און לייענט הויך דעם זאץ:", "לחצו על הכפתור וקראו בקול את המשפט:"),
        ["Finish"] = ("ענדיגן", "סיום"),
        ["The microphone hears you"] = ("דער מיקראפאן הערט אייך", "המיקרופון שומע אתכם"),
        ["Your words come in"] = ("די ווערטער קומען אן", "המילים מגיעות"),
        ["They are typed below"] = ("זיי ווערן געשריבן אונטן", "הן מוקלדות למטה"),
        ["Copy"] = ("קאפירן", "העתקה"),
        ["Insert where I was"] = ("אריינלייגן וואו איך בין געווען", "להכניס איפה שהייתי"),
        ["Today {0} words · this week {1} · about {2} minutes saved"]
            = ("היינט {0} ווערטער · די וואך {1} · בערך {2} מינוט געשפארט", "היום {0} מילים · השבוע {1} · נחסכו כ-{2} דקות"),
        ["Or press {0} — in any program."] = ("אדער דריקט {0} — אין סיי וועלכן פראגראם.", "או הקישו {0} — בכל תוכנה."),
        ["Talk a little louder, or closer to the microphone."] = ("רעדט א ביסל העכער, אדער נענטער צום מיקראפאן.", "דברו קצת יותר חזק, או קרוב יותר למיקרופון."),
        ["Listening…"] = ("הערט…", "מאזין…"),
        ["Your words are on the way…"] = ("די ווערטער קומען…", "המילים בדרך…"),
        ["It works. Now press {0} in any program."] = ("עס ארבעט. יעצט דריקט {0} אין סיי וועלכן פראגראם.", "זה עובד. עכשיו הקישו {0} בכל תוכנה."),
        ["Remember this spelling?  {0} → {1}"] = ("געדענקען דעם אויסלייג?  {0} → {1}", "לזכור את הכתיב?  {0} → {1}"),
        ["Remember"] = ("געדענקען", "לזכור"),
        ["Remembered. From now on: {0}"] = ("געדענקט. פון יעצט אן: {0}", "נשמר. מעכשיו: {0}"),
        ["Undo"] = ("צוריק", "ביטול"),
        ["A word that comes out wrong once is typed your way from then on."] = ("א ווארט וואס קומט ארויס פאלש, ווערט פון דעמאלט אן געשריבן אייער אופן.", "מילה שיוצאת שגויה פעם אחת תיכתב מאז בדרך שלכם."),
        ["Saved · {0} words"] = ("אפגעהיט · {0} ווערטער", "נשמר · {0} מילים"),
        ["Tip: select a word in any program and press {0} to add it here."] = ("עצה: צייכנט אן א ווארט אין סיי וועלכן פראגראם און דריקט {0} עס צוצולייגן דא.", "טיפ: סמנו מילה בכל תוכנה והקישו {0} כדי להוסיף אותה כאן."),
        ["Your last 10 dictations stay here for an hour, only on this computer."]
            = ("אייערע לעצטע 10 דיקטירונגען בלייבן דא א שעה, נאר אויף דעם קאמפיוטער.", "10 ההכתבות האחרונות נשארות כאן לשעה, רק במחשב הזה."),
        ["Nothing here yet"] = ("נאך גארנישט דא", "עדיין אין כאן כלום"),
        ["Press {0} in any program and talk. What you say shows here too."] = ("דריקט {0} אין סיי וועלכן פראגראם און רעדט. וואס איר זאגט ווייזט זיך אויך דא.", "הקישו {0} בכל תוכנה ודברו. מה שתגידו יופיע גם כאן."),
        ["Copied"] = ("קאפירט", "הועתק"),
        ["Insert again"] = ("אריינלייגן נאכאמאל", "להכניס שוב"),
        ["How it works"] = ("ווי עס ארבעט", "איך זה עובד"),
        ["1.  Click where you want the words — WhatsApp, Word, an e-mail, anywhere."]
            = ("1.  קליקט וואו איר ווילט די ווערטער — וואטסאפ, Word, אן אימעיל, ערגעץ וואו.", "1.  לחצו היכן שתרצו את המילים — וואטסאפ, Word, מייל, בכל מקום."),
        ["2.  Press {0} (or click the blue microphone above the taskbar) and talk Yiddish."]
            = ("2.  דריקט {0} (אדער קליקט דעם בלויען מיקראפאן איבער דער טאסקבאר) און רעדט יידיש.", "2.  הקישו {0} (או לחצו על המיקרופון הכחול מעל שורת המשימות) ודברו יידיש."),
        ["3.  The words are typed as you talk. Press {0} again to finish."]
            = ("3.  די ווערטער ווערן געשריבן בשעת איר רעדט. דריקט נאכאמאל {0} צו ענדיגן.", "3.  המילים מוקלדות תוך כדי דיבור. הקישו שוב {0} לסיום."),
        ["Say it to do it"] = ("זאגט עס, און עס טוט זיך", "אומרים, וזה קורה"),
        ["a new line"] = ("א נייע שורה", "שורה חדשה"),
        ["a new paragraph"] = ("א נייער פאראגראף", "פסקה חדשה"),
        ["takes back what was just typed"] = ("מעקט אויס וואס איז יעצט געשריבן געווארן", "מוחק את מה שהוקלד זה עתה"),
        ["In English too: \"new line\", \"new paragraph\", \"scratch that\"."] = ("אויך אויף ענגליש: \"new line\", \"new paragraph\", \"scratch that\".", "גם באנגלית: \"new line\", \"new paragraph\", \"scratch that\"."),
        ["Using an internet filter?"] = ("ניצט איר אן אינטערנעט פילטער?", "משתמשים בסינון אינטרנט?"),
        ["Your filter company can allow Yiddish Desktop in a minute. We wrote the request for you."]
            = ("אייער פילטער פירמע קען ערלויבן יידיש דעסקטאפ אין א מינוט. מיר האבן געשריבן די בקשה פאר אייך.", "חברת הסינון יכולה לאשר את יידיש דסקטופ בדקה. כתבנו לכם את הבקשה."),
        ["Copy the request"] = ("קאפירן די בקשה", "העתקת הבקשה"),
        ["Copied — paste it in an e-mail to your filter"] = ("קאפירט — לייגט עס אריין אין אן אימעיל צו אייער פילטער", "הועתק — הדביקו במייל לחברת הסינון"),
        ["We're here to help"] = ("מיר זענען דא צו העלפן", "אנחנו כאן לעזור"),
        ["We keep what you dictate to make our Yiddish better."]
            = ("מיר האלטן וואס איר דיקטירט כדי צו פארבעסערן אונזער יידיש.", "אנחנו שומרים את מה שאתם מכתיבים כדי לשפר את היידיש שלנו."),
        ["Your words go to our Yiddish engine to be written, and we keep them to make our Yiddish better."]
            = ("אייערע ווערטער גייען צו אונזער יידיש מאשין צו ווערן געשריבן, און מיר האלטן זיי כדי צו פארבעסערן אונזער יידיש.", "המילים שלכם עוברות למנוע היידיש שלנו כדי להיכתב, ואנחנו שומרים אותן כדי לשפר את היידיש שלנו."),

        // Settings window
        ["Change the shortcut"] = ("טוישן דעם שליסל", "שינוי קיצור המקשים"),
        ["Shortcuts"] = ("שליסלען", "קיצורי מקשים"),
        ["Dictate"] = ("דיקטירן", "הכתבה"),
        ["Talk Yiddish, type English"] = ("רעדט יידיש, שרייבט ענגליש", "לדבר יידיש, לכתוב אנגלית"),
        ["Add a word to My words"] = ("צולייגן א ווארט צו מיינע ווערטער", "הוספת מילה למילים שלי"),
        ["You talk Yiddish, it types English."] = ("איר רעדט יידיש, עס שרייבט ענגליש.", "אתם מדברים יידיש, וזה מקליד אנגלית."),
        ["Select a word in any program, press the key, and write it your way."]
            = ("צייכנט אן א ווארט אין סיי וועלכן פראגראם, דריקט דעם שליסל, און שרייבט עס אייער אופן.", "סמנו מילה בכל תוכנה, הקישו על המקש, וכתבו אותה בדרך שלכם."),
        ["Talk Yiddish; it types where your cursor is."] = ("רעדט יידיש; עס שרייבט וואו דער קורסאר שטייט.", "דברו יידיש; זה מקליד היכן שהסמן נמצא."),
        ["Change"] = ("טוישן", "שינוי"),
        ["Test this shortcut"] = ("פרובירן דעם שליסל", "לבדוק את הקיצור"),
        ["Ready picks:"] = ("גרייטע ברירות:", "בחירות מוכנות:"),
        ["Right Ctrl"] = ("רעכטער Ctrl", "Ctrl ימני"),
        ["Right Alt"] = ("רעכטער Alt", "Alt ימני"),
        ["Mouse back button"] = ("מויז צוריק-קנעפל", "כפתור 'אחורה' בעכבר"),
        ["Mouse forward button"] = ("מויז פאראויס-קנעפל", "כפתור 'קדימה' בעכבר"),
        ["How the dictation key works"] = ("ווי דער דיקטיר-שליסל ארבעט", "איך מקש ההכתבה עובד"),
        ["Tap or hold (best)"] = ("דריקן אדער האלטן (בעסטע)", "הקשה או החזקה (הכי טוב)"),
        ["Tap to start, tap to finish"] = ("דריקן אנצוהייבן, דריקן צו ענדיגן", "הקשה להתחלה, הקשה לסיום"),
        ["Hold while talking"] = ("האלטן בשעת'ן רעדן", "החזקה בזמן הדיבור"),
        ["Hold, or double-tap to keep it on"] = ("האלטן, אדער צוויי מאל דריקן עס צו לאזן אן", "החזקה, או הקשה כפולה כדי להשאיר פועל"),
        ["Tap to start, tap again to finish."] = ("דריקט אנצוהייבן, דריקט נאכאמאל צו ענדיגן.", "הקישו להתחלה, הקישו שוב לסיום."),
        ["Hold the key while you talk; let go to finish."] = ("האלט דעם שליסל בשעת'ן רעדן; לאזט אפ צו ענדיגן.", "החזיקו את המקש בזמן הדיבור; עזבו לסיום."),
        ["Hold while you talk, or double-tap to keep listening."] = ("האלט בשעת'ן רעדן, אדער דריקט צוויי מאל עס זאל ווייטער הערן.", "החזיקו בזמן הדיבור, או הקישו פעמיים כדי להמשיך להאזין."),
        ["Back to the defaults ({0})"] = ("צוריק צום אנהייב ({0})", "חזרה לברירת המחדל ({0})"),
        ["Press the keys you want…"] = ("דריקט די שליסלען וואס איר ווילט…", "הקישו על המקשים הרצויים…"),
        ["Stop"] = ("אפשטעלן", "עצירה"),
        ["For example Ctrl + Y, or F9. Esc stops."] = ("למשל Ctrl + Y, אדער F9. Esc שטעלט אפ.", "למשל Ctrl + Y, או F9. \u200FEsc עוצר."),
        ["{0} alone would stop you typing it. Add Ctrl, Alt or Win."] = ("{0} אליין וואלט אייך אפגעשטעלט עס צו שרייבן. לייגט צו Ctrl, Alt אדער Win.", "{0} לבד ימנע מכם להקליד אותו. הוסיפו Ctrl, \u200FAlt או Win."),
        ["Windows keeps {0} for itself."] = ("ווינדאוס האלט {0} פאר זיך.", "\u200FWindows שומר את {0} לעצמו."),
        ["Every program uses {0} already."] = ("יעדער פראגראם ניצט שוין {0}.", "כל תוכנה כבר משתמשת ב-{0}."),
        ["{0} works alone — press it without other keys."] = ("{0} ארבעט אליין — דריקט עס אן אנדערע שליסלען.", "{0} עובד לבד — הקישו עליו בלי מקשים אחרים."),
        ["{0} is already your key for \"{1}\"."] = ("{0} איז שוין אייער שליסל פאר \"{1}\".", "{0} כבר משמש אתכם ל\"{1}\"."),
        ["Another program on this computer uses {0} right now."] = ("אן אנדער פראגראם אויף דעם קאמפיוטער ניצט יעצט {0}.", "תוכנה אחרת במחשב משתמשת כרגע ב-{0}."),
        ["That key can't be a shortcut. Pick a letter, a number or an F-key, with Ctrl, Alt or Win."]
            = ("דער שליסל קען נישט ווערן קיין קיצור. קלייבט אן אות, א נומער אדער אן F-שליסל, מיט Ctrl, Alt אדער Win.", "המקש הזה לא יכול להיות קיצור. בחרו אות, ספרה או מקש F, עם Ctrl, \u200FAlt או Win."),
        ["Use {0}"] = ("ניצט {0}", "שימוש ב-{0}"),
        ["Try another key"] = ("פרובירט אן אנדערן שליסל", "לנסות מקש אחר"),
        ["In Word and many programs, Ctrl + Y means Redo. While Yiddish Desktop runs, Ctrl + Y starts dictating instead."]
            = ("אין Word און אסאך פראגראמען מיינט Ctrl + Y \"נאכאמאל טון\". ווען יידיש דעסקטאפ לויפט, הייבט Ctrl + Y אן דיקטירן אנשטאט דעם.", "ב-Word ובתוכנות רבות, Ctrl + Y פירושו \"בצע שוב\". כשיידיש דסקטופ פועל, Ctrl + Y מתחיל הכתבה במקום זה."),
        ["Caps Lock becomes your dictation key: hold it while you talk, or tap it to start and stop. For capital letters, use Shift."]
            = ("Caps Lock ווערט אייער דיקטיר-שליסל: האלט עס בשעת'ן רעדן, אדער דריקט אנצוהייבן און אויפצוהערן. פאר גרויסע אותיות, ניצט Shift.", "\u200FCaps Lock הופך למקש ההכתבה: החזיקו אותו בזמן הדיבור, או הקישו להתחלה ולסיום. לאותיות גדולות, השתמשו ב-Shift."),
        ["The side button of your mouse starts dictating. While Yiddish Desktop runs, it no longer goes back in the browser."]
            = ("די זייט-קנעפל פון אייער מויז הייבט אן דיקטירן. ווען יידיש דעסקטאפ לויפט, גייט עס מער נישט צוריק אינעם בראוזער.", "הכפתור הצדדי של העכבר מתחיל הכתבה. כשיידיש דסקטופ פועל, הוא כבר לא חוזר אחורה בדפדפן."),
        ["While Yiddish Desktop runs, {0} is only for dictating."] = ("ווען יידיש דעסקטאפ לויפט, איז {0} נאר פאר דיקטירן.", "כשיידיש דסקטופ פועל, {0} משמש רק להכתבה."),
        ["Keep {0}"] = ("בלייבן ביי {0}", "להשאיר את {0}"),
        ["Saved."] = ("אפגעהיט.", "נשמר."),
        ["Press {0} now to try it."] = ("דריקט יעצט {0} עס צו פרובירן.", "הקישו עכשיו {0} כדי לנסות."),
        ["It works — {0} is your key."] = ("עס ארבעט — {0} איז אייער שליסל.", "זה עובד — {0} הוא המקש שלכם."),
        ["{0} is in use by another program"] = ("{0} ווערט גענוצט פון אן אנדער פראגראם", "{0} בשימוש של תוכנה אחרת"),
        ["Pick a free key and carry on."] = ("קלייבט א פרייען שליסל און גייט ווייטער.", "בחרו מקש פנוי והמשיכו."),
        ["Choose a key"] = ("קלייבט א שליסל", "בחירת מקש"),
        ["Your key is ready"] = ("אייער שליסל איז גרייט", "המקש שלכם מוכן"),
        ["Press {0} in any program and talk."] = ("דריקט {0} אין סיי וועלכן פראגראם און רעדט.", "הקישו {0} בכל תוכנה ודברו."),
        ["Microphone"] = ("מיקראפאן", "מיקרופון"),
        ["Which microphone"] = ("וועלכער מיקראפאן", "איזה מיקרופון"),
        ["Windows' choice is usually right. Pick another one if you use a headset."]
            = ("ווינדאוס'ס ברירה איז געווענליך גוט. קלייבט אן אנדערן אויב איר ניצט א העדסעט.", "הבחירה של Windows בדרך כלל נכונה. בחרו אחר אם אתם משתמשים באוזניות."),
        ["Windows' choice"] = ("ווינדאוס'ס ברירה", "הבחירה של Windows"),
        ["{0} isn't plugged in right now, so Windows' choice listens meanwhile."]
            = ("{0} איז יעצט נישט איינגעשטעקט, הערט דערווייל ווינדאוס'ס ברירה.", "{0} לא מחובר כרגע, ולכן בינתיים מאזינה הבחירה של Windows."),
        ["Windows sound settings"] = ("ווינדאוס סאונד איינשטעלונגען", "הגדרות הקול של Windows"),
        ["Test my microphone"] = ("פרובירן מיין מיקראפאן", "בדיקת המיקרופון שלי"),
        ["Say a few words for 3 seconds, then you hear them back. It stays on this computer."]
            = ("זאגט עטליכע ווערטער פאר 3 סעקונדעס, דערנאך הערט איר זיי צוריק. עס בלייבט אויף דעם קאמפיוטער.", "אמרו כמה מילים במשך 3 שניות, ואז תשמעו אותן בחזרה. זה נשאר במחשב הזה."),
        ["Sounds"] = ("קלאנגען", "צלילים"),
        ["A soft sound when dictation starts and stops"] = ("א ווייכער קלאנג ווען דיקטירן הייבט זיך אן און הערט אויף", "צליל רך כשההכתבה מתחילה ומסתיימת"),
        ["Finish the dictation first, then test."] = ("ענדיגט קודם דאס דיקטירן, דערנאך פרובירט.", "סיימו קודם את ההכתבה, ואז בדקו."),
        ["Test again"] = ("פרובירן נאכאמאל", "לבדוק שוב"),
        ["We hear you clearly."] = ("מיר הערן אייך קלאר.", "אנחנו שומעים אתכם בבירור."),
        ["We hear you, but softly. Come a little closer, or pick another microphone above."]
            = ("מיר הערן אייך, אבער שטיל. קומט א ביסל נענטער, אדער קלייבט אויבן אן אנדערן מיקראפאן.", "אנחנו שומעים אתכם, אבל חלש. התקרבו מעט, או בחרו מיקרופון אחר למעלה."),
        ["That's very loud. Move the microphone a little further away."] = ("דאס איז זייער הויך. רוקט דעם מיקראפאן א ביסל ווייטער אוועק.", "זה חזק מאוד. הרחיקו מעט את המיקרופון."),
        ["We heard only silence. The microphone may be muted — or pick another one above."]
            = ("מיר האבן נאר געהערט שטילקייט. דער מיקראפאן איז אפשר אויסגעשטילט — אדער קלייבט אויבן אן אנדערן.", "שמענו רק שקט. ייתכן שהמיקרופון מושתק — או בחרו אחר למעלה."),
        ["Play it again"] = ("שפילן נאכאמאל", "להשמיע שוב"),
        ["General"] = ("אלגעמיין", "כללי"),
        ["When Windows starts"] = ("ווען ווינדאוס הייבט זיך אן", "כש-Windows עולה"),
        ["Start Yiddish Desktop with Windows"] = ("אנהייבן יידיש דעסקטאפ מיט ווינדאוס", "להפעיל את יידיש דסקטופ עם Windows"),
        ["It waits quietly by the clock until you press your key."] = ("עס ווארט שטיל ביים זייגער ביז איר דריקט אייער שליסל.", "הוא ממתין בשקט ליד השעון עד שתקישו על המקש."),
        ["The microphone bar"] = ("דער מיקראפאן-באר", "סרגל המיקרופון"),
        ["Always"] = ("שטענדיג", "תמיד"),
        ["Only while dictating"] = ("נאר בשעת'ן דיקטירן", "רק בזמן הכתבה"),
        ["Hidden"] = ("באהאלטן", "מוסתר"),
        ["It shows only while you talk, with your words as they come."] = ("עס ווייזט זיך נאר בשעת איר רעדט, מיט אייערע ווערטער ווי זיי קומען.", "הוא מופיע רק בזמן הדיבור, עם המילים כשהן מגיעות."),
        ["Never shown. {0} still works; the words just appear where you type."] = ("קיינמאל נישט געוויזן. {0} ארבעט נאך אלץ; די ווערטער ווערן פשוט געשריבן וואו איר שרייבט.", "אף פעם לא מוצג. {0} עדיין עובד; המילים פשוט מופיעות היכן שאתם כותבים."),
        ["Put it back above the taskbar"] = ("שטעלט עס צוריק איבער דער טאסקבאר", "להחזיר מעל שורת המשימות"),
        ["Screen language"] = ("שפראך פון די פענסטער", "שפת התצוגה"),
        ["Light and dark follow Windows."] = ("ליכטיג און טונקל גייען נאך ווינדאוס.", "בהיר וכהה לפי Windows."),
        ["Writing"] = ("שרייבן", "כתיבה"),
        ["Tidy up as I talk: drop אה and אמ, fix the spaces"] = ("אויסרייניגן בשעת'ן רעדן: אוועקנעמען אה און אמ, פאררעכטן די אפשטאנדן", "לסדר תוך כדי דיבור: להוריד אה ואמ, לתקן רווחים"),
        ["Off = typed exactly as you said it."] = ("אויסגעלאשן = געשריבן פונקט ווי איר האט געזאגט.", "כבוי = מוקלד בדיוק כמו שאמרתם."),
        ["Updates"] = ("נייע ווערסיעס", "עדכונים"),
        ["Look for a new version by itself"] = ("אליין זוכן א נייע ווערסיע", "לחפש גרסה חדשה לבד"),
        ["You have version {0}."] = ("איר האט ווערסיע {0}.", "יש לכם את גרסה {0}."),
        ["Check now"] = ("קוקן יעצט", "לבדוק עכשיו"),

        // Add-a-word popup
        ["Add a word"] = ("צולייגן א ווארט", "הוספת מילה"),
        ["As it comes out"] = ("ווי עס קומט ארויס", "כפי שזה יוצא"),
        ["As you want it"] = ("ווי איר ווילט עס", "כפי שאתם רוצים"),
        ["Add"] = ("צולייגן", "הוספה"),
        ["Saved: {0} → {1}"] = ("אפגעהיט: {0} → {1}", "נשמר: {0} → {1}"),
        ["Added to your words: {0} → {1}"] = ("צוגעלייגט צו אייערע ווערטער: {0} → {1}", "נוסף למילים שלכם: {0} → {1}"),
        ["Write it on the right the way you want it typed."] = ("שרייבט עס ווי איר ווילט אז עס זאל געשריבן ווערן, און דריקט צולייגן.", "כתבו את זה כמו שאתם רוצים שיוקלד, ואז לחצו הוספה."),
        ["Add \"{0}\" to my words"] = ("צולייגן \"{0}\" צו מיינע ווערטער", "להוסיף \"{0}\" למילים שלי"),

        // Right-click menu
        ["Cut"] = ("אויסשניידן", "גזירה"),
        ["Paste"] = ("אריינלייגן", "הדבקה"),
        ["Select all"] = ("אלעס אויסקלייבן", "בחירת הכול"),

        // Help window
        ["(recommended)"] = ("(רעקאמענדירט)", "(מומלץ)"),
        ["Yiddish Desktop — help"] = ("יידיש דעסקטאפ — הילף", "Yiddish Desktop — עזרה"),
        ["Add a word your way: select it in any program and press {0}, or right-click it in History."]
            = ("לייגט צו א ווארט אייער וועג: צייכנט עס אן אין סיי וועלכן פראגראם און דריקט {0}, אדער דריקט דערויף מיטן רעכטן קנעפל אין היסטאריע.",
               "הוסיפו מילה בדרך שלכם: סמנו אותה בכל תוכנה והקישו {0}, או לחצו עליה בלחצן הימני בהיסטוריה."),
        ["Tap or hold"] = ("דריקן אדער האלטן", "הקשה או החזקה"),
        ["Pick another"] = ("קלייבט אן אנדערן", "בחירת מיקרופון אחר"),
        ["2.  Press {0} and talk Yiddish."] = ("2.  דריקט {0} און רעדט יידיש.", "2.  הקישו {0} ודברו יידיש."),
        ["{0} is unplugged"] = ("{0} איז ארויסגעצויגן", "{0} נותק"),
        ["Windows' choice listens meanwhile. Click here to pick another."] = ("ווינדאוס'ס ברירה הערט אינדערצווישן. קליקט דא צו קלייבן אן אנדערן.", "בינתיים מאזינה הבחירה של Windows. לחצו כאן לבחירת מיקרופון אחר."),
        ["{0} is back"] = ("{0} איז צוריק", "{0} חזר"),
        ["It listens again from now on."] = ("עס הערט ווידער פון יעצט אן.", "מעכשיו הוא מאזין שוב."),
        ["Your words show here"] = ("אייערע ווערטער ווייזן זיך דא", "המילים שלכם יופיעו כאן"),
        ["Your words ({0})"] = ("אייערע ווערטער ({0})", "המילים שלכם ({0})"),
        ["Delete"] = ("אויסמעקן", "מחיקה"),
        ["Deleted: {0}"] = ("אויסגעמעקט: {0}", "נמחק: {0}"),
        ["Import a list…"] = ("אריינברענגען א ליסטע…", "ייבוא רשימה…"),
        ["Save a copy…"] = ("אפהיטן א קאפיע…", "שמירת עותק…"),
        ["Snippets"] = ("גרייטע טעקסטן", "קטעים מוכנים"),
        ["Say a short phrase, and a text you saved is typed: your address, a signature, a greeting."]
            = ("זאגט א קורצע פראזע, און א טעקסט וואס איר האט אפגעהיט ווערט געשריבן: אייער אדרעס, א חתימה, א גרוס.",
               "אמרו ביטוי קצר, וטקסט ששמרתם מוקלד: הכתובת שלכם, חתימה, ברכה."),
        ["When I say (2 words or more), for example: מיין אדרעס"] = ("ווען איך זאג (2 ווערטער אדער מער), למשל: מיין אדרעס", "כשאני אומר (2 מילים או יותר), למשל: מיין אדרעס"),
        ["It types"] = ("עס שרייבט", "זה מקליד"),
        ["Add snippet"] = ("צולייגן", "הוספת קטע"),
        ["Saved. Say \"{0}\" and it is typed."] = ("אפגעהיט. זאגט \"{0}\" און עס ווערט געשריבן.", "נשמר. אמרו \"{0}\" וזה יוקלד."),

        // Importing a word list, and saving a copy
        ["Text files"] = ("טעקסט פיילס", "קובצי טקסט"),
        ["Added {0} words."] = ("צוגעלייגט {0} ווערטער.", "נוספו {0} מילים."),
        ["That file could not be read. Pick a text file with one \"wrong = right\" per line."]
            = ("דער פייל האט זיך נישט געלאזט לייענען. קלייבט א טעקסט פייל מיט איין \"פאלש = ריכטיג\" אין א שורה.",
               "לא הצלחנו לקרוא את הקובץ. בחרו קובץ טקסט עם \"שגוי = נכון\" אחד בכל שורה."),
        ["Saved a copy."] = ("א קאפיע איז אפגעהיט.", "עותק נשמר."),
        ["That place could not be written. Pick another folder."] = ("דארט האט זיך נישט געלאזט שרייבן. קלייבט אן אנדער פאלדער.", "לא ניתן לכתוב שם. בחרו תיקייה אחרת."),

        // Clean-up options
        ["Clean-up"] = ("אויסרייניגן", "ניקוי"),
        ["Full stops, commas and question marks"] = ("פונקטן, קאמעס און פראגע-צייכנס", "נקודות, פסיקים וסימני שאלה"),
        ["Off = only the words, for chats that don't need them."] = ("אויסגעלאשן = נאר די ווערטער, פאר טשאטס וואס דארפן זיי נישט.", "כבוי = רק המילים, לצ'אטים שלא צריכים אותם."),
        ["These words always work. Add your own words for each, if you like."] = ("די ווערטער ארבעטן שטענדיג. לייגט צו אייערע אייגענע ווערטער, אויב איר ווילט.", "המילים האלה תמיד עובדות. אפשר להוסיף מילים משלכם לכל אחת."),
        ["Your own words (optional)"] = ("אייערע אייגענע ווערטער (ווען איר ווילט)", "מילים משלכם (לא חובה)"),

        // What is kept
        ["Kept for {0} days, only on this computer, locked to your Windows account."] = ("געהאלטן {0} טעג, נאר אויף דעם קאמפיוטער, פארשלאסן צו אייער ווינדאוס חשבון.", "נשמר {0} ימים, רק במחשב הזה, נעול לחשבון ה-Windows שלכם."),
        ["Not kept on this computer: your dictations show here for an hour, while the app is open."]
            = ("נישט געהאלטן אויף דעם קאמפיוטער: אייערע דיקטירונגען ווייזן זיך דא א שעה, ווען די אפליקאציע איז אפן.",
               "לא נשמר במחשב: ההכתבות מופיעות כאן לשעה, כל עוד האפליקציה פתוחה."),
        ["Keep:"] = ("האלטן:", "לשמור:"),
        ["7 days"] = ("7 טעג", "7 ימים"),
        ["30 days"] = ("30 טעג", "30 ימים"),
        ["Don't keep on this computer"] = ("נישט האלטן אויף דעם קאמפיוטער", "לא לשמור במחשב"),
        ["Search"] = ("זוכן", "חיפוש"),
        ["Clear history"] = ("אויסמעקן די היסטאריע", "ניקוי ההיסטוריה"),
        ["Clear all? Click again"] = ("אלעס אויסמעקן? קליקט נאכאמאל", "למחוק הכל? לחצו שוב"),
        ["Nothing found."] = ("גארנישט געפונען.", "לא נמצא דבר."),

        // The button's tooltip while it is busy
        ["Listening now"] = ("הערט יעצט", "מאזין עכשיו"),
        ["Getting ready…"] = ("גרייט זיך…", "מתכונן…"),
        ["Getting ready — {0}%"] = ("גרייט זיך — {0}%", "מתכונן — {0}%"),
        ["It didn't start this time."] = ("עס האט זיך דאס מאל נישט אנגעהויבן.", "זה לא התחיל הפעם."),

        // Engine choice, shown both in Home and in Settings
        ["You can switch any time; your words, shortcuts and settings stay."] = ("איר קענט טוישן ווען איר ווילט; אייערע ווערטער, שליסלען און איינשטעלונגען בלייבן.", "אפשר להחליף בכל עת; המילים, הקיצורים וההגדרות נשארים."),

        // Plan and minutes
        ["Minutes & plan"] = ("מינוטן און פלאן", "דקות ותוכנית"),
        ["{0} free minutes left"] = ("{0} פרייע מינוטן געבליבן", "נותרו {0} דקות חינם"),
        ["Your free minutes"] = ("אייערע פרייע מינוטן", "הדקות החינמיות שלכם"),
        ["Today: {0} of {1} test minutes left"] = ("היינט: {0} פון {1} טעסט מינוטן געבליבן", "היום: נותרו {0} מתוך {1} דקות בדיקה"),
        ["This month: {0} of {1}"] = ("דעם חודש: {0} פון {1}", "החודש: {0} מתוך {1}"),
        ["{0} of {1} free minutes left on this computer"] = ("{0} פון {1} פרייע מינוטן געבליבן אויף דעם קאמפיוטער", "נותרו {0} מתוך {1} דקות חינם במחשב הזה"),
        ["Refresh"] = ("דערפרישן", "רענון"),
        ["No monthly stop. Pay on the Yiddish Tools website, then sign in."] = ("קיין חודש'ליכער שטאפ. צאלט אויפן יידיש טולס וועבסייט, דערנאך לאגט איין.", "בלי עצירה חודשית. משלמים באתר יידיש טולס, ואז מתחברים."),
        ["Get Unlimited"] = ("נעמט אן א שיעור", "לקבל ללא הגבלה"),
        ["I already have a plan · Sign in"] = ("איך האב שוין א פלאן · איינלאגן", "כבר יש לי תוכנית · התחברות"),

        // Stop by itself (general settings)
        ["Stop by itself"] = ("אויפהערן פון זיך אליין", "עצירה אוטומטית"),
        ["When you forget to finish, it stops after this much quiet. Never while you hold the key."]
            = ("ווען איר פארגעסט צו ענדיגן, הערט עס אויף נאך אזויפיל שטילקייט. קיינמאל נישט ווען איר האלט דעם שליסל.", "כששוכחים לסיים, זה נעצר אחרי שקט כזה. אף פעם לא בזמן שמחזיקים את המקש."),
        ["Never"] = ("קיינמאל", "אף פעם"),
        ["After {0} seconds"] = ("נאך {0} סעקונדעס", "אחרי {0} שניות"),
        ["Dictation stopped by itself"] = ("דאס דיקטירן האט אליין אויפגעהערט", "ההכתבה נעצרה מעצמה"),
        ["No talking for {0} seconds. Press {1} to go on."] = ("קיין רעדן פאר {0} סעקונדעס. דריקט {1} ווייטער צו גיין.", "לא היה דיבור {0} שניות. הקישו {1} כדי להמשיך."),

        // Writing settings and what was learned
        ["Your own words:"] = ("אייערע אייגענע ווערטער:", "המילים שלכם:"),
        ["Add your own words"] = ("צולייגן אייגענע ווערטער", "הוספת מילים משלכם"),
        ["Yiddish → English"] = ("יידיש ← ענגליש", "יידיש ← אנגלית"),
        ["Clear"] = ("אויסמעקן", "ניקוי"),
        ["Listening… press {0} or click to finish"] = ("הערט… דריקט {0} אדער קליקט צו ענדיגן", "מקשיבים… לחצו {0} או הקליקו לסיום"),
        ["{0} word"] = ("{0} ווארט", "מילה {0}"),
        ["{0} words"] = ("{0} ווערטער", "{0} מילים"),
        ["Teach it a word, wherever you are:"] = ("לערנט עס א ווארט, וואו איר זענט:", "למדו אותו מילה, מכל מקום:"),
        ["Right-click a word in History"] = ("רעכטס־קליק אויף א ווארט אין היסטאריע", "קליק ימני על מילה בהיסטוריה"),
        ["Remember this spelling?"] = ("געדענקען דעם אויסלייג?", "לזכור את הכתיב הזה?"),
        ["Add one above, or right-click a word in History."] = ("לייגט צו איינס אויבן, אדער רעכטס־קליק אויף א ווארט אין היסטאריע.", "הוסיפו אחת למעלה, או קליק ימני על מילה בהיסטוריה."),
        ["Added before"] = ("פריער צוגעלייגט", "נוספה קודם"),
        ["Selected, then the shortcut"] = ("אויסגעקליבן, דערנאך דער קיצור", "סימון ואז קיצור המקשים"),
        ["from History"] = ("פון היסטאריע", "מההיסטוריה"),
        ["from Home"] = ("פון דער היים", "מדף הבית"),
        ["from a list"] = ("פון א ליסטע", "מרשימה"),
        ["Typed here"] = ("דא געשריבן", "הוקלד כאן"),
        ["just now"] = ("יעצט", "עכשיו"),
        ["today"] = ("היינט", "היום"),
        ["yesterday"] = ("נעכטן", "אתמול"),

        // Days of the week
        ["Sunday"] = ("זונטאג", "יום ראשון"),
        ["Monday"] = ("מאנטאג", "יום שני"),
        ["Tuesday"] = ("דינסטאג", "יום שלישי"),
        ["Wednesday"] = ("מיטוואך", "יום רביעי"),
        ["Thursday"] = ("דאנערשטאג", "יום חמישי"),
        ["Friday"] = ("פרייטאג", "יום שישי"),
        ["Saturday"] = ("שבת", "שבת"),

        // Help window
        ["Click to change it"] = ("קליקט עס צו טוישן", "הקליקו כדי לשנות"),
        ["New"] = ("ניי", "חדש"),
        ["Learn the commands"] = ("לערנט זיך די באפעלן", "לומדים את הפקודות"),
        ["Say it, and it happens. Try each one here."] = ("זאגט עס, און עס טוט זיך. פרובירט יעדעס איינס דא.", "אומרים, וזה קורה. נסו כל אחת כאן."),
        ["or in English:"] = ("אדער אויף ענגליש:", "או באנגלית:"),
        ["Try it"] = ("פרובירט", "נסו"),
        ["Practice pad"] = ("א פלאץ צו פרובירן", "משטח תרגול"),
        ["What you say here stays in this box."] = ("וואס איר זאגט דא בלייבט אין דעם קעסטל.", "מה שתאמרו כאן נשאר בתיבה הזאת."),
        ["More"] = ("מער", "עוד"),
        ["Ready to talk"] = ("גרייט צו רעדן", "מוכן לדיבור"),
        ["How to use"] = ("ווי אזוי צו ניצן", "איך משתמשים"),
        ["Select a word, press the key, write it your way."] = ("צייכנט אן א ווארט, דריקט דעם שליסל, שרייבט עס אייער אופן.", "סמנו מילה, לחצו על המקש, וכתבו אותה בדרך שלכם."),
        ["Open this window"] = ("עפענען דעם פענסטער", "פתיחת החלון הזה"),
        ["Click the blue י by the clock."] = ("קליקט דעם בלויען י ביים זייגער.", "הקליקו על ה־י הכחולה ליד השעון."),

        // Short unit words used after a number, so they agree in Yiddish (singular "מינוט", "שעה")
        ["by the clock"] = ("ביים זייגער", "ליד השעון"),
        ["{0} min"] = ("{0} מינוט", "{0} דק׳"),
        ["{0} h"] = ("{0} שעה", "{0} שע׳"),
        ["{0} h {1} min"] = ("{0} שעה {1} מינוט", "{0} שע׳ {1} דק׳"),

        // Stat labels under the Home window's numbers
        ["Words today"] = ("ווערטער היינט", "מילים היום"),
        ["Saved this week"] = ("געשפארט די וואך", "נחסך השבוע"),
        ["Words you taught"] = ("ווערטער וואס איר האט געלערנט", "מילים שלימדתם"),
        ["Counts only — never your words."] = ("נאר צאלן — קיינמאל אייערע ווערטער.", "רק מספרים — אף פעם לא המילים שלכם."),
        ["What you say helps make our Yiddish better"] = ("וואס איר זאגט העלפט פארבעסערן אונזער יידיש", "מה שאתם אומרים עוזר לשפר את היידיש שלנו"),

        // Trying it out
        ["Try it here"] = ("פרובירט עס דא", "נסו כאן"),
        ["Press {0} or the microphone, and watch the words appear."] = ("דריקט {0} אדער דעם מיקראפאן, און זעט ווי די ווערטער קומען.", "לחצו {0} או על המיקרופון, וראו את המילים מופיעות."),
        ["Press {0} or the microphone, and read the sentence."] = ("דריקט {0} אדער דעם מיקראפאן, און לייענט דעם זאץ.", "לחצו {0} או על המיקרופון, וקראו את המשפט."),
        ["Read the sentence above out loud"] = ("לייענט הויך דעם זאץ אויבן", "קראו בקול את המשפט שלמעלה"),

        // The microphone list
        ["Usually the right one."] = ("געווענליך דער ריכטיגער.", "בדרך כלל הנכון."),
        ["Plugged in just now"] = ("יעצט אריינגעשטעקט", "חובר עכשיו"),
        ["The list updates by itself when you plug a microphone in."] = ("די ליסטע דערהיינטיקט זיך אליין ווען איר שטעקט אריין א מיקראפאן.", "הרשימה מתעדכנת לבד כשמחברים מיקרופון."),
        ["Where your words show"] = ("וואו אייערע ווערטער ווייזן זיך", "איפה המילים שלכם מופיעות"),
        ["Quick, or better words"] = ("שנעל, אדער בעסערע ווערטער", "מהיר, או מילים טובות יותר"),
        ["Quick"] = ("שנעל", "מהיר"),

        // The two engines by how they are named, not by their technical names
        ["Words come in right away. Best for most people."] = ("די ווערטער קומען גלייך. דאס בעסטע פאר רוב מענטשן.", "המילים מגיעות מיד. הכי טוב לרוב האנשים."),
        ["Gets more words right."] = ("טרעפט מער ווערטער ריכטיג.", "מזהה נכון יותר מילים."),
        ["Takes a moment longer and gets more words right."] = ("נעמט א רגע לענגער און טרעפט מער ווערטער ריכטיג.", "לוקח רגע יותר, ויותר מילים יוצאות נכון."),
        ["Always there, ready to click; it widens to show your words while you talk."] = ("שטענדיג דא, גרייט צום קליקן; עס ווערט ברייטער און ווייזט אייערע ווערטער בשעת איר רעדט.", "תמיד שם, מוכן ללחיצה; הוא מתרחב ומראה את המילים שלכם בזמן שאתם מדברים."),
        ["Our blue microphone above the taskbar. Click it to start, right-click it for the menu. Drag it anywhere."] = ("אונזער בלויער מיקראפאן איבערן טאסקבאר. קליקט אים צו אנהייבן, רעכטס-קליקט פארן מעניו. שלעפט אים וואו איר ווילט.", "המיקרופון הכחול שלנו מעל שורת המשימות. לחצו עליו כדי להתחיל, לחיצה ימנית לתפריט. גררו אותו לכל מקום."),
        ["The microphone button above the taskbar. Click it to start, right-click it for the menu. Drag it anywhere."] = ("דער מיקראפאן קנעפל איבערן טאסקבאר. קליקט אים צו אנהייבן, רעכטס-קליקט פארן מעניו. שלעפט אים וואו איר ווילט.", "כפתור המיקרופון מעל שורת המשימות. לחצו עליו כדי להתחיל, לחיצה ימנית לתפריט. גררו אותו לכל מקום."),

        // Showing it, hiding it, and the button itself
        ["Size of the button"] = ("די גרייס פונעם קנעפל", "גודל הכפתור"),
        ["Style of the button"] = ("דער סטייל פונעם קנעפל", "סגנון הכפתור"),
        ["Size"] = ("גרייס", "גודל"),
        ["Style"] = ("סטייל", "סגנון"),
        ["Small"] = ("קליין", "קטן"),
        ["Medium"] = ("מיטל", "בינוני"),
        ["Large"] = ("גרויס", "גדול"),
        ["Blue"] = ("בלוי", "כחול"),
        ["Light"] = ("ליכטיג", "בהיר"),
        ["Dark"] = ("טונקל", "כהה"),
        ["Minimal"] = ("פשוט", "פשוט"),
        ["With the shortcut"] = ("מיטן שליסל", "עם קיצור המקשים"),
        ["Chosen"] = ("אויסגעקליבן", "נבחר"),
        ["The button"] = ("דער קנעפל", "הכפתור"),
        ["Hide the button"] = ("באהאלטן דעם קנעפל", "להסתיר את הכפתור"),
        ["Show the button"] = ("ווייזן דעם קנעפל", "להציג את הכפתור"),
        ["Settings…"] = ("איינשטעלונגען…", "הגדרות…"),
        ["The button is hidden"] = ("דער קנעפל איז באהאלטן", "הכפתור מוסתר"),
        ["Press {0} in any program to start dictating. To bring the button back: right-click the י by the clock, or open Yiddish Desktop › Settings."]
            = ("דריקט {0} אין סיי וועלכן פראגראם צו אנהייבן דיקטירן. צו צוריקברענגען דעם קנעפל: רעכטס-קליקט דעם י ביים זייגער, אדער עפנט יידיש דעסקטאפ › איינשטעלונגען.",
               "הקישו {0} בכל תוכנה כדי להתחיל להכתיב. כדי להחזיר את הכפתור: לחיצה ימנית על ה־י ליד השעון, או פתחו את יידיש דסקטופ › הגדרות."),
        ["Right-click the י by the clock, then Dictate. To bring the button back: right-click the י, or open Yiddish Desktop › Settings."]
            = ("רעכטס-קליקט דעם י ביים זייגער, דערנאך דיקטירן. צו צוריקברענגען דעם קנעפל: רעכטס-קליקט דעם י, אדער עפנט יידיש דעסקטאפ › איינשטעלונגען.",
               "לחיצה ימנית על ה־י ליד השעון, ואז הכתבה. כדי להחזיר את הכפתור: לחיצה ימנית על ה־י, או פתחו את יידיש דסקטופ › הגדרות."),
        ["Show it again"] = ("ווייזן נאכאמאל", "להציג שוב"),

        // The words on the button
        ["Start"] = ("אנהייבן", "להתחיל"),
        ["Click here or press {0} to dictate"] = ("קליקט דא אדער דריקט {0} צו דיקטירן", "לחצו כאן או הקישו {0} כדי להכתיב"),
        ["Click here to dictate"] = ("קליקט דא צו דיקטירן", "לחצו כאן כדי להכתיב"),

        // Giving up when two programs fight over a shortcut
        ["{0} is used by another program"] = ("{0} ווערט גענוצט פון אן אנדער פראגראם", "{0} בשימוש של תוכנה אחרת"),
        ["Pick a free key for Yiddish → English, and carry on."] = ("קלייבט א פרייען שליסל פאר יידיש ← ענגליש, און גייט ווייטער.", "בחרו מקש פנוי ליידיש ← אנגלית, והמשיכו."),
        ["Pick a free key for adding a word, and carry on."] = ("קלייבט א פרייען שליסל צוצולייגן א ווארט, און גייט ווייטער.", "בחרו מקש פנוי להוספת מילה, והמשיכו."),
        ["Press {0} in any program."] = ("דריקט {0} אין סיי וועלכע פראגראם.", "לחצו {0} בכל תוכנה."),
        ["New in Yiddish Desktop"] = ("נייעס אין יידיש דעסקטאפ", "חדש ביידיש דסקטופ"),
        ["After your words are typed, a small Fix shows beside them for a few seconds. Fix a word once, and it's remembered."]
            = ("נאכדעם וואס אייערע ווערטער ווערן געשריבן, ווייזט זיך א קליינער „פאררעכטן“ דערביי פאר עטליכע סעקונדעס. פאררעכט א ווארט איינמאל, און עס ווערט געדענקט.",
               "אחרי שהמילים שלכם נכתבות, מופיע לידן „תיקון“ קטן לכמה שניות. תקנו מילה פעם אחת, והיא נזכרת."),
        ["A space now comes after your words, so the next sentence doesn't stick to them."] = ("יעצט קומט א שפאציע נאך אייערע ווערטער, אז דער קומענדיגער זאץ זאל זיך נישט צוקלעפן.", "עכשיו בא רווח אחרי המילים שלכם, כדי שהמשפט הבא לא יידבק אליהן."),
        ["Help can send us the app's log in one click — never your words."] = ("אין „הילף“ קען מען אונז שיקן דעם לאג מיט איין קליק — קיינמאל נישט אייערע ווערטער.", "מ„עזרה“ אפשר לשלוח לנו את יומן האפליקציה בלחיצה אחת — אף פעם לא את המילים שלכם."),

        // Fix, remember, and sending the log
        ["Got it"] = ("פארשטאנען", "הבנתי"),
        ["Fix"] = ("פאררעכטן", "תיקון"),
        ["Fix a word in what you just said"] = ("פאררעכט א ווארט אין וואס איר האט יעצט געזאגט", "תקנו מילה במה שאמרתם עכשיו"),
        ["Change the word that came out wrong — we'll remember your spelling."] = ("טוישט דאס ווארט וואס איז אויסגעקומען אומריכטיג — מיר וועלן געדענקען אייער אויסלייג.", "שנו את המילה שיצאה לא נכון — נזכור את הכתיב שלכם."),
        ["Fixed after typing"] = ("פאררעכט נאכן שרייבן", "תוקן אחרי ההקלדה"),
        ["Stay in touch"] = ("בלייבט אין קאנטאקט", "נשארים בקשר"),
        ["We'll send news about updates and Yiddish Tools offers."] = ("מיר וועלן שיקן נייעס וועגן דערהיינטיגונגען און אנבאטן פון יידיש טולס.", "נשלח חדשות על עדכונים והצעות של יידיש טולס."),
        ["Only if you like — leave a phone number or an e-mail."] = ("נאר אויב איר ווילט — לאזט א טעלעפאן נומער אדער אן אימעיל.", "רק אם תרצו — השאירו מספר טלפון או אימייל."),
        ["Phone or e-mail"] = ("טעלעפאן אדער אימעיל", "טלפון או אימייל"),
        ["Keep me posted"] = ("האלט מיך אויפן לויפנדן", "עדכנו אותי"),
        ["We'll write to {0}."] = ("מיר וועלן שרייבן צו {0}.", "נכתוב אל {0}."),
        ["Remove me"] = ("נעמט מיך ארויס", "הסירו אותי"),
        ["Removed. We won't write to you."] = ("ארויסגענומען. מיר וועלן אייך נישט שרייבן.", "הוסר. לא נכתוב אליכם."),
        ["Thank you — we'll write to {0}."] = ("א דאנק — מיר וועלן שרייבן צו {0}.", "תודה — נכתוב אל {0}."),
        ["That doesn't look like a phone number or an e-mail. Check it and try again."] = ("דאס זעט נישט אויס ווי א טעלעפאן נומער אדער אן אימעיל. קוקט עס איבער און פרובירט נאכאמאל.", "זה לא נראה כמו מספר טלפון או אימייל. בדקו ונסו שוב."),
        ["We couldn't save it right now. Please try again in a moment."] = ("מיר האבן עס יעצט נישט געקענט אפהיטן. פרובירט נאכאמאל אין א רגע.", "לא הצלחנו לשמור כרגע. נסו שוב בעוד רגע."),
        ["One moment…"] = ("איין רגע…", "רגע אחד…"),
        ["We never share it. Remove it here any time."] = ("מיר געבן עס קיינמאל נישט ווייטער. נעמט עס ארויס דא ווען איר ווילט.", "לעולם לא נשתף אותו. אפשר להסיר אותו כאן בכל עת."),
        ["Send the log"] = ("שיקט דעם לאג", "שליחת היומן"),
        ["This is exactly what we'll send"] = ("דאס איז פונקט וואס מיר וועלן שיקן", "זה בדיוק מה שנשלח"),
        ["The app's own log — no words you dictated, no Windows user name."] = ("דעם פראגראם'ס אייגענער לאג — קיין ווערטער וואס איר האט דיקטירט, קיין ווינדאוס באניצער נאמען.", "היומן של האפליקציה בלבד — בלי מילים שהכתבתם, בלי שם המשתמש של Windows."),
        ["The log is empty — nothing to send yet."] = ("דער לאג איז ליידיג — נאך גארנישט צו שיקן.", "היומן ריק — עוד אין מה לשלוח."),
        ["Sending…"] = ("שיקט…", "שולח…"),
        ["Sent — thank you. We'll look at it."] = ("געשיקט — א דאנק. מיר וועלן עס אנקוקן.", "נשלח — תודה. נבדוק את זה."),
        ["Done"] = ("פארטיג", "סיום"),
        ["Saved on your desktop as \"Yiddish Desktop log.txt\". Attach it to an e-mail to us."] = ("אפגעהיט אויפן דעסקטאפ אלס \"Yiddish Desktop log.txt\". צוטשעפעט עס צו אן אימעיל צו אונז.", "נשמר בשולחן העבודה בשם \"Yiddish Desktop log.txt\". צרפו אותו לאימייל אלינו."),
        ["We couldn't send it right now."] = ("מיר האבן עס יעצט נישט געקענט שיקן.", "לא הצלחנו לשלוח כרגע."),
        ["Reference {0}"] = ("נומער {0}", "מספר פנייה {0}"),
        ["Save a copy"] = ("היט אפ א קאפיע", "שמירת עותק"),
        ["Cancel"] = ("צוריק", "ביטול"),

        // The pause after each dictation
        ["After your words"] = ("נאך אייערע ווערטער", "אחרי המילים שלכם"),
        ["Words come in right away."] = ("די ווערטער קומען גלייך.", "המילים מגיעות מיד."),

        // The greeting, by the time of day
        ["Good morning"] = ("גוט מארגן", "בוקר טוב"),
        ["Good afternoon"] = ("א גוטן טאג", "צהריים טובים"),
        ["Good evening"] = ("א גוטן אוונט", "ערב טוב"),
        ["Good night"] = ("א גוטע נאכט", "לילה טוב"),

        // The weekly history
        ["Words this week"] = ("ווערטער די וואך", "מילים השבוע"),

        // Trying and naming the microphone
        ["Or pick one:"] = ("אדער קלויבט איינס:", "או בחרו אחד:"),
        ["Record again"] = ("רעקארדירט נאכאמאל", "הקלטה מחדש"),
        ["Only the level is shown; nothing is recorded."] = ("מען ווייזט נאר ווי הויך; גארנישט ווערט רעקארדירט.", "מוצגת רק עוצמת הקול; שום דבר לא מוקלט."),
        ["We don't hear anything from this microphone"] = ("מיר הערן גארנישט פון דעם מיקראפאן", "לא שומעים כלום מהמיקרופון הזה"),
        ["Test: record 3 seconds"] = ("פרובירט: רעקארדירט 3 סעקונדעס", "בדיקה: הקלטה של 3 שניות"),
        ["You hear it back. It stays on this computer."] = ("איר הערט עס צוריק. עס בלייבט אויף דעם קאמפיוטער.", "תשמעו את זה בחזרה. זה נשאר במחשב הזה."),
        ["Listening… {0}"] = ("הערט זיך צו… {0}", "מקשיב… {0}"),

        // Updates, Settings
        ["Update ready"] = ("א נייע ווערסיע איז גרייט", "עדכון מוכן"),
        ["Looks for updates by itself"] = ("קוקט אליין פאר נייע ווערסיעס", "בודק עדכונים לבד"),
        ["Up to date ✓, checked just now"] = ("דערהיינטיגט ✓, יעצט נאכגעקוקט", "מעודכן ✓, נבדק עכשיו"),
        ["Up to date ✓, checked {0} min ago"] = ("דערהיינטיגט ✓, נאכגעקוקט פאר {0} מינוט", "מעודכן ✓, נבדק לפני {0} דקות"),
        ["Up to date ✓, checked {0} hours ago"] = ("דערהיינטיגט ✓, נאכגעקוקט פאר {0} שעה", "מעודכן ✓, נבדק לפני {0} שעות"),
        ["Version {0} is ready — it starts with the next restart"] = ("ווערסיע {0} איז גרייט — זי הייבט זיך אן ביים קומענדיגן אנהייב", "גרסה {0} מוכנה — היא תיפתח בהפעלה הבאה"),
        ["Checking by itself is off — required updates still come."] = ("אליין נאכקוקן איז אויסגעלאשן — נויטיגע דערהיינטיגונגען קומען פונדעסטוועגן.", "הבדיקה האוטומטית כבויה — עדכונים נחוצים עדיין מגיעים."),
        ["Code for support: {0}"] = ("קאד פאר הילף: {0}", "קוד לתמיכה: {0}"),

        // What's new: a calmer Home, simpler Shortcuts and Microphone, quicker update notices
        ["Home is calmer: how to use is a short list, and your numbers sit side by side."] = ("די היים־זייט איז רואיגער: ווי אזוי צו נוצן איז א קורצע ליסטע, און אייערע צאלן שטייען זייט ביי זייט.", "דף הבית רגוע יותר: ההוראות הן רשימה קצרה, והמספרים שלכם זה לצד זה."),
        ["Shortcuts and Microphone are simpler, and you see your microphone's sound move."] = ("שליסלען און מיקראפאן זענען פשוטער, און איר זעט ווי דער קול פון אייער מיקראפאן רירט זיך.", "קיצורי המקשים והמיקרופון פשוטים יותר, ורואים את הקול של המיקרופון זז."),
        ["A new version now shows within the hour."] = ("א נייע ווערסיע ווייזט זיך יעצט אין א שעה ארום.", "גרסה חדשה מופיעה עכשיו תוך שעה."),

        // Typing while you talk, or all at the end
        ["While you talk"] = ("בשעת איר רעדט", "בזמן הדיבור"),
        ["Type it all when I finish"] = ("שרייבט אלץ ווען איך ענדיק", "להקליד הכול כשאסיים"),
        ["Off = your words appear while you talk, and each sentence is checked once more when you pause."] = ("אויס = די ווערטער קומען ארויס בשעת איר רעדט, און יעדער זאץ ווערט נאכאמאל איבערגעקוקט ווען איר שטעלט זיך אפ.", "כבוי = המילים מופיעות בזמן שאתם מדברים, וכל משפט נבדק שוב כשאתם עוצרים."),
        ["Your words appear while you talk again, and each sentence is checked once more when you pause."] = ("די ווערטער קומען ווידער ארויס בשעת איר רעדט, און יעדער זאץ ווערט נאכאמאל איבערגעקוקט ווען איר שטעלט זיך אפ.", "המילים שוב מופיעות בזמן שאתם מדברים, וכל משפט נבדק שוב כשאתם עוצרים."),

        // Looks
        ["The program now has its own icon in Windows: on the desktop, in Start and in the taskbar."] = ("די פראגראם האט יעצט איר אייגענעם בילדל אין Windows: אויפן דעסקטאפ, אין Start און אין דער טאסקבאר.", "לתוכנה יש עכשיו סמל משלה ב-Windows: בשולחן העבודה, בתפריט התחל ובשורת המשימות."),
        ["Make the window bigger: drag its edge, or maximize it. It opens again the same size."] = ("מאכט דאס פענצטער גרעסער: ציט זיין ראנד, אדער מאכט עס פול. עס עפנט זיך ווידער אין דער זעלבער גרייס.", "אפשר להגדיל את החלון: לגרור את הקצה או להגדיל למסך מלא. הוא ייפתח שוב באותו גודל."),

        // A space after the text, so two dictations in a row read as two sentences
        ["Add a space after the text"] = ("לייגט צו א שפאציע נאכן טעקסט", "הוספת רווח אחרי הטקסט"),
        ["So the next sentence doesn't stick to this one."] = ("אז דער קומענדיגער זאץ זאל זיך נישט צוקלעפן צו דעם.", "כדי שהמשפט הבא לא יידבק לזה."),

        // Fixing a word that came out wrong
        ["Show Fix beside the words for a few seconds"] = ("ווייזט „פאררעכטן“ לעבן די ווערטער פאר עטליכע סעקונדעס", "הצגת „תיקון“ ליד המילים לכמה שניות"),
        ["Click Fix to correct a word in our window; your spelling is remembered."] = ("קליקט „פאררעכטן“ צו פאררעכטן א ווארט אין אונזער פענסטער; אייער אויסלייג ווערט געדענקט.", "לחצו „תיקון“ כדי לתקן מילה בחלון שלנו; הכתיב שלכם נזכר."),
        ["When something goes wrong"] = ("ווען עפעס גייט נישט ווי עס דארף", "כשמשהו לא עובד"),

        // Sending a short problem report by itself
        ["Send us a short problem report by itself"] = ("שיקט אונז אליין א קורצן באריכט פון א פראבלעם", "שליחת דוח תקלה קצר מעצמו"),
        ["Only the app's own log — never your words, never your name. At most once in 10 minutes."] = ("נאר דעם פראגראם'ס אייגענער לאג — קיינמאל נישט אייערע ווערטער, קיינמאל נישט אייער נאמען. מאקסימום איינמאל אין 10 מינוט.", "רק היומן של האפליקציה — אף פעם לא המילים שלכם, אף פעם לא השם שלכם. לכל היותר פעם ב-10 דקות."),

        // Typing the last dictation again, and punctuation that matches the program
        ["Type my last dictation again"] = ("שרייבן נאכאמאל מיין לעצטע דיקטירונג", "להקליד שוב את ההכתבה האחרונה"),
        ["Your last words, typed once more where your cursor is."] = ("אייערע לעצטע ווערטער, נאכאמאל געשריבן וואו דער קורסאר שטייט.", "המילים האחרונות שלכם, מוקלדות שוב היכן שהסמן נמצא."),
        ["Pick a free key for typing your last words again, and carry on."] = ("קלייבט א פרייען שליסל צו שרייבן נאכאמאל אייערע לעצטע ווערטער, און גייט ווייטער.", "בחרו מקש פנוי להקלדה חוזרת של המילים האחרונות, והמשיכו."),
        ["Nothing to type again yet"] = ("נאך גארנישט צו שרייבן נאכאמאל", "עדיין אין מה להקליד שוב"),
        ["Dictate once; then {0} types your last words again."] = ("דיקטירט איינמאל; דערנאך שרייבט {0} נאכאמאל אייערע לעצטע ווערטער.", "הכתיבו פעם אחת; אחר כך {0} מקליד שוב את המילים האחרונות."),
        ["Fit the writing to the program"] = ("צופאסן דאס שרייבן צום פראגראם", "התאמת הכתיבה לתוכנה"),
        ["Chats: no full stop at the end. Word and e-mail: a full stop at the end."] = ("שמועסן: קיין פונקט נישט אין סוף. Word און אימעיל: א פונקט אין סוף.", "צ׳אטים: בלי נקודה בסוף. Word ודוא״ל: נקודה בסוף."),
        ["New: Win + Ctrl + Y types your last dictation again. Change it in Settings › Shortcuts."] = ("נייע: Win + Ctrl + Y שרייבט נאכאמאל אייער לעצטע דיקטירונג. טוישט עס אין איינשטעלונגען › שליסלען.", "חדש: Win + Ctrl + Y מקליד שוב את ההכתבה האחרונה. אפשר לשנות בהגדרות › קיצורי מקשים."),
        ["In chats your message has no full stop at the end; in Word and e-mail it ends with one."] = ("אין שמועסן האט אייער מעסעדזש קיין פונקט נישט אין סוף; אין Word און אימעיל ענדיגט עס זיך מיט א פונקט.", "בצ׳אטים ההודעה בלי נקודה בסוף; ב־Word ובדוא״ל היא מסתיימת בנקודה."),
        ["Soft first and last words are no longer cut off."] = ("שטילע ערשטע און לעצטע ווערטער ווערן מער נישט אפגעשניטן.", "מילים שקטות בהתחלה ובסוף כבר לא נחתכות."),
        ["Stop"] = ("אפשטעלן", "עצירה"),

        // My words also catch a word that sounds like one of yours
        ["My words now also catch a word that sounds like one of yours."] = ("מיינע ווערטער כאפן יעצט אויך א ווארט וואס הערט זיך ווי איינס פון אייערע.", "המילים שלי תופסות עכשיו גם מילה שנשמעת כמו אחת משלכם."),
        ["Words already on your list stay on your computer."] = ("ווערטער וואס זענען שוין אויף אייער ליסטע בלייבן אויף אייער קאמפיוטער.", "מילים שכבר ברשימה שלכם נשארות במחשב שלכם."),

        // Privacy in Settings
        ["You can now delete your recordings: Settings › Privacy."] = ("איר קענט יעצט אויסמעקן וואס איר האט דיקטירט: איינשטעלונגען › פריוואטקייט.", "עכשיו אפשר למחוק את ההקלטות שלכם: הגדרות › פרטיות."),
        ["Words already on your list stay on your computer. After you agree to the new terms, fixes you make and words you add from then on help improve our Yiddish."] = ("ווערטער וואס זענען שוין אויף אייער ליסטע בלייבן אויף אייער קאמפיוטער. נאכדעם וואס איר שטימט צו צו די נייע באדינגונגען, וועלן פאררעכטונגען וואס איר מאכט און ווערטער וואס איר לייגט צו פון דעמאלט און ווייטער העלפן פארבעסערן אונזער יידיש.", "מילים שכבר ברשימה שלכם נשארות במחשב שלכם. אחרי שתסכימו לתנאים החדשים, תיקונים שתעשו ומילים שתוסיפו מאותו רגע ואילך יעזרו לשפר את היידיש שלנו."),
        ["See what's sent"] = ("זעט וואס ווערט געשיקט", "מה נשלח"),
    };
}
