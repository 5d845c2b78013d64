namespace YiddishDesktop.Core;

/// Which way a typed line reads: a first Hebrew letter makes it right to
/// left, a first other letter left to right. Digits, spaces and punctuation
/// count for nothing; a line without letters follows the screen's direction.
public static class TypedDirection
{
    public static bool Rtl(string text, bool screenRtl)
    {
        string t = text ?? "";
        for (int k = 0; k < t.Length; k++)
        {
            char c = t[k];
            // 1424–1535 is U+0590–U+05FF; 64285–64335 is U+FB1D–U+FB4F.
            if ((c >= 1424 && c <= 1535)         // Hebrew block
                || (c >= 64285 && c <= 64335))   // Hebrew presentation forms
            {
                return true;
            }
            // Surrogate halves are not letters, so characters outside the BMP are skipped.
            if (char.IsLetter(c))
            {
                return false;
            }
        }
        return screenRtl;
    }
}
