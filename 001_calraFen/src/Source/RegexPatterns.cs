/*
 * Holds shared, compiled regular expressions as static fields, built once when the type is first
 * used. DecimalPattern wraps the current culture's decimal separator between two fixed pattern
 * parts. Changing the culture later does not change the pattern.
 */
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Globalization;

/// <summary>
/// Shared regular expressions, the decimal pattern follows the current decimal separator
/// </summary>
internal sealed class RegexPatterns
{
    public RegexPatterns()
    {
    }
    internal static Regex DecimalPattern = new Regex(BuildDecimalPattern(), RegexOptions.Compiled);
    internal static Regex PatternTwo = new Regex(StringResolver.DecodeString(678246792), RegexOptions.Compiled);
    internal static Regex PatternThree = new Regex(StringResolver.DecodeString(678246807), RegexOptions.IgnoreCase | RegexOptions.Compiled);
    internal static Regex PatternFour = new Regex(StringResolver.DecodeString(678246816), RegexOptions.Compiled);
    internal static Regex PatternFive = new Regex(StringResolver.DecodeString(678246660), RegexOptions.Compiled);
    internal static Regex PatternSix = new Regex(StringResolver.DecodeString(678246769), RegexOptions.Compiled);
    internal static Regex PatternSeven = new Regex(StringResolver.DecodeString(678246538), RegexOptions.Compiled);
    internal static Regex PatternEight = new Regex(StringResolver.DecodeString(678246573), RegexOptions.IgnoreCase | RegexOptions.Compiled);
    internal static Regex PatternNine = new Regex(StringResolver.DecodeString(678246430), RegexOptions.Compiled);

    private static string BuildDecimalPattern()
    {
        // The separator is read during static initialization, from the culture of the thread that
        // first touches the type.
        return StringResolver.DecodeString(678246460) + CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + StringResolver.DecodeString(678246474);
    }
}
