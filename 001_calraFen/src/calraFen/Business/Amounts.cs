/*
 * Computes the value of an amount formula by recursive descent. Evaluate starts ParseSum, which
 * adds and subtracts the results of ParseProduct, which multiplies and divides the factors from
 * ParseFactor, so * and / bind tighter than + and -. All these methods share one position index
 * passed by ref, and each leaves it just past what it read. ParseFactor handles signs and brackets
 * by recursing, and reads numbers in the current culture.
 */
using System;
using System.Globalization;

/// <summary>
/// Evaluates amount formulas (numbers with + - * / and brackets, e.g. "3*12,50+4")
/// </summary>
internal static class Amounts
{
    /// <summary>
    /// Returns the value of the formula <paramref name="text"/> as decimal; throws FormatException for text that is no formula
    /// </summary>
    internal static object Evaluate(string text)
    {
        int pos = 0;
        decimal result = ParseSum(text, ref pos);
        SkipBlanks(text, ref pos);
        // Text left over after a complete formula, such as the ")" of "3)", makes the whole input
        // invalid rather than being ignored.
        if (pos < text.Length)
            throw new FormatException(text);
        return result;
    }

    private static decimal ParseSum(string text, ref int pos)
    {
        decimal result = ParseProduct(text, ref pos);
        // The loop keeps the operators left-associative: "10-3-2" gives (10-3)-2 = 5.
        while (true)
        {
            SkipBlanks(text, ref pos);
            if (pos < text.Length && text[pos] == '+')
            {
                pos++;
                result += ParseProduct(text, ref pos);
            }
            else if (pos < text.Length && text[pos] == '-')
            {
                pos++;
                result -= ParseProduct(text, ref pos);
            }
            else
                return result;
        }
    }

    private static decimal ParseProduct(string text, ref int pos)
    {
        decimal result = ParseFactor(text, ref pos);
        while (true)
        {
            SkipBlanks(text, ref pos);
            if (pos < text.Length && text[pos] == '*')
            {
                pos++;
                result *= ParseFactor(text, ref pos);
            }
            else if (pos < text.Length && text[pos] == '/')
            {
                pos++;
                // A zero divisor makes the decimal division throw DivideByZeroException, not
                // FormatException.
                result /= ParseFactor(text, ref pos);
            }
            else
                return result;
        }
    }

    private static decimal ParseFactor(string text, ref int pos)
    {
        SkipBlanks(text, ref pos);
        if (pos >= text.Length)
            throw new FormatException(text);
        // A sign applies only to the following factor, so "-2*3" is (-2)*3 and "--4" is 4.
        if (text[pos] == '-')
        {
            pos++;
            return -ParseFactor(text, ref pos);
        }
        if (text[pos] == '+')
        {
            pos++;
            return ParseFactor(text, ref pos);
        }
        if (text[pos] == '(')
        {
            pos++;
            decimal inner = ParseSum(text, ref pos);
            SkipBlanks(text, ref pos);
            if (pos >= text.Length || text[pos] != ')')
                throw new FormatException(text);
            pos++;
            return inner;
        }
        NumberFormatInfo format = NumberFormatInfo.CurrentInfo;
        int start = pos;
        // Digits and the culture's decimal and group separators are taken. Under a culture with a
        // comma decimal separator, "12,50+4" stops at "+" and reads 12.50.
        while (pos < text.Length && (char.IsDigit(text[pos]) || text.Substring(pos).StartsWith(format.NumberDecimalSeparator) || text.Substring(pos).StartsWith(format.NumberGroupSeparator)))
            pos++;
        // If no number character was found, as in "3*x", the empty substring makes decimal.Parse
        // throw FormatException.
        return decimal.Parse(text.Substring(start, pos - start), NumberStyles.Number, format);
    }

    private static void SkipBlanks(string text, ref int pos)
    {
        while (pos < text.Length && char.IsWhiteSpace(text[pos]))
            pos++;
    }
}
