/*
 * Checks the rules the typed words pass through. TextPolish turns spoken commands, fillers,
 * punctuation, scratch words, my words and snippets into text. SentenceJoiner spaces the pieces,
 * and SpellingFix finds one changed word. WordMarks and WordsSync hash and plan the word list.
 * ShortcutRules refuses keys.
 */
using YiddishDesktop.Core;

namespace YiddishDesktop.Tests;

/// The rules the typed words pass through on their way to the cursor.
public class TextRulesTests
{
    [Fact]
    public void Spoken_commands_and_fillers_shape_the_text()
    {
        // Setting NewLineWords adds a phrase, while the built-in new-line phrase used on the next
        // line still works.
        var p = new TextPolish { NewLineWords = "שורה אראפ" };
        static string[] Lines(string t) => t.Split('\n').Select(l => l.Trim()).ToArray();
        Assert.Equal(new[] { "גוט מארגן", "ווי גייט עס" }, Lines(p.Apply("גוט מארגן נייע שורה ווי גייט עס")));
        // "new paragraph" leaves an empty line between the two parts.
        Assert.Equal(new[] { "a", "", "b" }, Lines(p.Apply("a new paragraph b")));
        Assert.Equal(new[] { "a", "b" }, Lines(p.Apply("a שורה אראפ b")));
        // The filler "um" is dropped, and the spaces before the comma and the period are closed
        // up.
        Assert.Equal("yes, sure.", p.Apply("um yes , sure ."));
        Assert.Equal("yes sure", new TextPolish { Punctuation = false }.Apply("yes, sure."));
        Assert.True(p.IsScratchPiece("Scratch that."));
        Assert.True(new TextPolish { ScratchWords = "אלץ אוועק" }.IsScratchPiece("אלץ אוועק"));
        Assert.False(p.IsScratchPiece(""));
    }

    [Fact]
    public void My_words_are_typed_my_way_and_snippets_replace_the_whole_phrase()
    {
        // Add builds the my-words text from empty, and ParseMyWords turns those lines into the
        // mapping Apply uses.
        var lines = MyWordsText.Add("", "העלא", "העלאָ");
        var p = new TextPolish { MyWords = TextPolish.ParseMyWords(lines), Snippets = new Dictionary<string, string> { ["my address"] = "1 Main St" } };
        Assert.Equal("העלאָ חבר", p.Apply("העלא חבר"));
        // The snippet matches regardless of case and the trailing period, and its value replaces
        // the whole piece.
        Assert.Equal("1 Main St", p.Apply("My address."));
        Assert.Equal("", MyWordsText.Remove(lines, "העלא").Trim());
    }

    [Fact]
    public void Sentences_join_with_one_space_after_the_first()
    {
        var j = new SentenceJoiner();
        // The first piece is kept as is. A later piece is trimmed and gets one leading space, and
        // a blank piece gives nothing. With continuing: true, even the first piece gets the space.
        Assert.Equal(("a.", " b.", ""), (j.Next("a."), j.Next(" b. "), j.Next("  ")));
        Assert.Equal(" c.", new SentenceJoiner(continuing: true).Next("c."));
    }

    [Fact]
    public void A_spelling_fix_is_one_changed_word()
    {
        // At counts words from zero, so the changed second word is at 1. Added punctuation is not
        // a spelling fix, and two changed words give null.
        Assert.Equal(("גיין", "גייען"), SpellingFix.Find("מיר גיין אהיים", "מיר גייען אהיים"));
        Assert.Equal(1, SpellingFix.At("מיר גיין אהיים", "מיר גייען אהיים"));
        Assert.Null(SpellingFix.Find("מיר גיין אהיים", "מיר גיין! אהיים"));
        Assert.Null(SpellingFix.Find("a b c", "x b y"));
    }

    [Fact]
    public void The_word_list_hash_is_the_sorted_pairs_in_any_order()
    {
        // The order of pairs does not change the hash. An empty list hashes to a fixed value that
        // the server must match.
        var a = WordMarks.Hash([("b", "B"), ("a", "A")]);
        Assert.Equal(a, WordMarks.Hash([("a", "A"), ("b", "B")]));
        Assert.Equal("e3b0c44298fc1c149afbf4c8996fb92427ae41e4649b934ca495991b7852b855", WordMarks.Hash([]));
        // The server holds x, which the local list lacks, so the plan removes before it adds.
        var ops = WordsSync.Plan(new Dictionary<string, string> { ["x"] = "X" },
            [new WordMarks.Pair("a", "A", "typed", 1)], addsOn: true, resetDue: false);
        Assert.Equal(new[] { "remove", "add" }, ops.Select(o => o.Kind));
    }

    [Fact]
    public void Shortcut_rules_refuse_keys_that_belong_to_others()
    {
        // Each key is checked as the dictate shortcut while Ctrl+Shift+E already belongs to
        // english.
        ShortcutVerdict Check(string key) => ShortcutRules.Check(ShortcutSpec.Parse(key)!, "dictate",
            new Dictionary<string, ShortcutSpec> { ["english"] = ShortcutSpec.Parse("Ctrl+Shift+E")! });
        Assert.Null(Check("Ctrl+Shift+K").Code);
        Assert.Equal("needs_modifier", Check("Shift+K").Code);
        Assert.Equal("windows", Check("Win+E").Code);
        // A key with no modifier, the Windows key, Ctrl+C, which every program uses, and english's
        // own key are each refused with a code. Caps Lock is not refused; it only asks.
        Assert.Equal("every_program", Check("Ctrl+C").Code);
        Assert.Equal(("same_as", "english"), (Check("Ctrl+Shift+E").Code, Check("Ctrl+Shift+E").Other));
        Assert.Equal("caps_lock", Check("CapsLock").Ask);
    }
}
