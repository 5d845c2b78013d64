// ------------------------------------------------------------------
//  MicButton — the little microphone that sits on your desktop.
//
//  This file is pure logic: the sizes and styles the button comes in,
//  the colours each style paints with, the contrast checks on those
//  colours, and the line shown when the button is hidden.
// ------------------------------------------------------------------
namespace YiddishDesktop.Core;

public static class MicButton
{
    // The answer to SizeOf and StyleOf.
    public const string Small = "small";
    public const string Medium = "medium";
    public const string Large = "large";
    public const string Blue = "blue";
    public const string Light = "light";
    public const string Dark = "dark";
    public const string Minimal = "minimal";
    public const string Shortcut = "shortcut";

    public static readonly string[] Sizes = [Small, Medium, Large];
    public static readonly string[] Styles = [Blue, Light, Dark, Minimal, Shortcut];

    public const string DefaultSize = Medium;
    public const string DefaultStyle = Blue;

    // WCAG 2.5.5 target size, AAA.
    public const int MinTarget = 44;

    const uint White = 0xFFFFFFFF, Brand = 0xFF2F5BEA, BrandDeep = 0xFF2348C4, Ink = 0xFF15181E;
    // The desktops the styles are checked against.
    public const uint LightDesktop = 0xFFF3F3F3, DarkDesktop = 0xFF202020;


    // ---------------------------------------------------------------
    //  Dims
    //
    //  Everything that has to line up is in dp: the ring, the disc,
    //  the glyph inside it, and the width of the live-window slot.
    //  The window's size is derived from them.
    // ---------------------------------------------------------------

    public readonly record struct Dims(int Ring, int Disc, int Glyph, int LiveWidth)
    {
        // half the difference between the ring and the disc
        public int RingEdge => (Ring - Disc) / 2;
        public int LiveHeight => Ring;
        public int WindowWidth => LiveWidth + 20;
        public int WindowHeight => Ring + 32;
    }

    /// <summary>
    /// Any unknown word falls to Medium through SizeOf. For Medium, RingEdge is (64 - 46) / 2 = 9
    /// and the window is 420 by 96.
    /// </summary>
    public static Dims For(string size) => SizeOf(size) switch
    {
        Small => new(Ring: 48, Disc: 34, Glyph: 12, LiveWidth: 360),
        Large => new(Ring: 80, Disc: 58, Glyph: 19, LiveWidth: 440),
        _ => new(Ring: 64, Disc: 46, Glyph: 15, LiveWidth: 400),
    };

    // ---------------------------------------------------------------
    //  Colors — what each style paints with.
    // ---------------------------------------------------------------

    public readonly record struct Paint(
        uint Ring, uint Disc, uint Glyph,
        uint DiscHover, uint GlyphHover,
        uint Edge,          // the outer ring / the thin outline on Minimal
        float EdgeWidth,
        bool Shadow,
        uint Text,          // the UI text next to it
        bool HasRing);      // false on Minimal

    /// <summary>
    /// An unknown or null style paints as Blue, and Shortcut currently paints the same as Blue. The
    /// fields are positional, so the order must follow Paint.
    /// </summary>
    public static Paint Colors(string? style) => StyleOf(style) switch
    {
        Light => new(White, 0xFFE8EEFD, Brand, 0xFFDCE5FC, BrandDeep, Brand, 1.5f, true, Ink, true),
        Dark => new(0xFF1E2128, Brand, White, BrandDeep, White, 0x99FFFFFF, 1f, true, White, true),
        Minimal => new(White, White, Brand, 0xFFEEF2FD, BrandDeep, Brand, 2f, false, Ink, false),
        Shortcut => new(White, Brand, White, BrandDeep, White, 0x22000000, 1f, true, Ink, true),
        _ => new(White, Brand, White, BrandDeep, White, 0x22000000, 1f, true, Ink, true),
    };

    // WCAG relative luminance, on linearized sRGB.
    public static double Luminance(uint argb)
    {
        // This is the sRGB transfer curve: channels at or below 0.03928 are linear, and above it a
        // 2.4 power is used. Alpha is ignored.
        static double Lin(double c) { c /= 255.0; return c <= 0.03928 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4); }
        return 0.2126 * Lin((argb >> 16) & 0xFF) + 0.7152 * Lin((argb >> 8) & 0xFF) + 0.0722 * Lin(argb & 0xFF);
    }

    // Alpha-straight "over".
    public static uint Over(uint top, uint bottom)
    {
        double a = ((top >> 24) & 0xFF) / 255.0;
        // Each channel is top*a + bottom*(1-a), rounded. For example, 0x22000000 over 0xFFF3F3F3
        // gives a of about 0.133, so each channel is 243*0.867, about 211.
        uint Mix(int shift) => (uint)Math.Round(((top >> shift) & 0xFF) * a + ((bottom >> shift) & 0xFF) * (1 - a));
        // The result is always opaque, so it can be passed to Luminance, which ignores alpha.
        return 0xFF000000u | Mix(16) << 16 | Mix(8) << 8 | Mix(0);
    }

    public static double Contrast(uint a, uint b)
    {
        double x = Luminance(a), y = Luminance(b);
        // The ratio always has the lighter colour on top, so it runs from 1 to 21 whatever order
        // the arguments come in.
        return (Math.Max(x, y) + 0.05) / (Math.Min(x, y) + 0.05);
    }

    // The highest of: the edge over the desktop against the desktop, the ring
    // against the desktop, and, where there is a ring, the ring against the disc.
    public static double ShapeContrast(string style, uint desktop)
    {
        var c = Colors(style);
        // The edge may be translucent, so it is flattened onto the desktop before it is compared.
        uint over = Over(c.Edge, desktop);
        double worst = Math.Max(Contrast(desktop, over), Contrast(desktop, c.Ring));
        // Minimal has no ring, so its ring-to-disc pair is never counted.
        if (c.HasRing) worst = Math.Max(worst, Contrast(c.Ring, c.Disc));
        return worst;
    }

    /// <summary>
    /// Unknown ids label as Medium, and For falls back to the same size.
    /// </summary>
    public static string SizeLabel(string? id) => id switch
    {
        Small => "Small",
        Large => "Large",
        _ => "Medium",
    };

    public static string StyleLabel(string? id) => id switch
    {
        Light => "Light",
        Dark => "Dark",
        Minimal => "Minimal",
        Shortcut => "With the shortcut",
        _ => "Blue",
    };

    /// <summary>What to say when the button is hidden.</summary>
    public const string HiddenTitle = "The button is hidden";
    public const string HiddenWithKey = "Press {0} in any program to start dictating. To bring the button back: right-click the י by the clock, or open Yiddish Desktop › Settings.";
    public const string HiddenNoKey = "Right-click the י by the clock, then Dictate. To bring the button back: right-click the י, or open Yiddish Desktop › Settings.";

    /// <summary>
    /// A blank or whitespace-only key name picks the text without a key, so the {0} placeholder is
    /// only ever formatted with a real name.
    /// </summary>
    public static string HiddenLine(string? keyName)
        => string.IsNullOrWhiteSpace(keyName) ? HiddenNoKey : string.Format(HiddenWithKey, keyName);

    /// <summary>The id a settings file's word stands for, and the default when the word
    /// is not one of them.</summary>
    public static string SizeOf(string? saved) => Sizes.Contains(saved) ? saved! : DefaultSize;
    /// <summary>
    /// The match is exact and case-sensitive, so "Blue" falls back to the default.
    /// </summary>
    public static string StyleOf(string? saved) => Styles.Contains(saved) ? saved! : DefaultStyle;
}
