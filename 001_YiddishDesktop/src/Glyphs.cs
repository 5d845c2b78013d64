using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace YiddishDesktop;

/// <summary>
/// Segoe Fluent Icons where installed, falling back to Segoe MDL2 Assets, and to no icons
/// at all when neither font is present. A codepoint the chosen font doesn't carry is a
/// blank cell, which is why the choice is checked rather than assumed.
/// </summary>
internal static class Glyphs
{
    private static string? _family;

    public const char Mic = '\uE720';
    public const char Copy = '\uE8C8';
    public const char Add = '\uE710';
    public const char Delete = '\uE74D';
    public const char Keyboard = '\uE765';
    public const char Check = '\uE73E';
    public const char Refresh = '\uE72C';
    public const char More = '\uE712';
    public const char Chat = '\uE8BD';
    public const char Shield = '\uEA18';
    public const char Edit = '\uE70F';
    public const char Info = '\uE946';
    public const char Insert = '\uE72A';
    public const char HelpCircle = '\uE897';
    public const char History = '\uE81C';
    public const char Words = '\uE82D';
    public const char Import = '\uE8B5';
    public const char Home = '\uE80F';
    public const char Return = '\uE751';
    public const char InsertRtl = '\uE72B';
    public const char Search = '\uE721';

    /// <summary>
    /// Chosen once and cached; the font check runs only on first use.
    /// </summary>
    public static string Family => _family ??= Pick();

    private static string Pick()
    {
        // If the installed fonts cannot be listed, the answer is no icons rather than a failure.
        try
        {
            using var installed = new InstalledFontCollection();
            var have = installed.Families.Select(f => f.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
            if (have.Contains("Segoe Fluent Icons")) return "Segoe Fluent Icons";
            return have.Contains("Segoe MDL2 Assets") ? "Segoe MDL2 Assets" : "";
        }
        catch (Exception)
        {
            return "";
        }
    }

    public static bool Have => Family != "";

    /// <summary>A new font of the icon family, sized in pixels (converted to points).</summary>
    public static Font F(float px) => new(Have ? Family : "Segoe UI", px * 0.75f);

    public static void Draw(Graphics g, char glyph, float px, Rectangle r, Color c)
    {
        // With no icon font or no glyph, nothing is drawn, so callers need no checks of their own.
        if (!Have || glyph == '\0') return;
        using var f = F(px);
        TextRenderer.DrawText(g, glyph.ToString(), f, r, c,
            TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
    }

    /// <summary>The mark for an option's way of working, from the one word already there.</summary>
    public static char Way(string how) => how switch
    {
        "key" => Keyboard,
        "remember" => Edit,
        "history" => History,
        "home" => Home,
        "import" => Import,
        _ => Add,
    };
}
