/*
 * Exercises each SWIFT value type with theories of good and bad text. SwiftDate and SwiftTime
 * parse and format in several forms, and SwiftAmt reads comma or point decimals and formats with a
 * chosen separator. SwiftIBAN computes check digits while SepaIBAN and SwiftBIC validate,
 * SwiftCharset classifies strings, and SwiftTextLines cuts, wraps and packs text into fixed-width
 * lines. Good dates and times are formatted back to compare with the input; bad text must throw
 * FormatException or ArgumentException. Null and default values report IsNull, and the tests
 * expect empty strings when they are formatted.
 */
using System;
using Galvira.Sepa;
using Galvira.Swift;
using Xunit;

namespace FinTS.Tests.Swift
{
	/// <summary>
	/// Parsing and formatting rules of the SWIFT value types: dates, times, amounts, IBAN, BIC, text lines.
	/// </summary>
	public class SwiftValueTests
	{
		/// <summary>
		/// VD is six digits, yymmdd. The rows show years 00 to 79 read as 20xx and 80 to 99 as
		/// 19xx: 791231 gives 2079 and 800101 gives 1980.
		/// </summary>
		[Theory]
		[InlineData("20261210", SwiftDateFormat.Yyyymmdd, 2026, 12, 10)]
		[InlineData("2026-12-10", SwiftDateFormat.XML, 2026, 12, 10)]
		[InlineData("10122026", SwiftDateFormat.Dta, 2026, 12, 10)]
		[InlineData("261210", SwiftDateFormat.VD, 2026, 12, 10)]
		[InlineData("791231", SwiftDateFormat.VD, 2079, 12, 31)]
		[InlineData("800101", SwiftDateFormat.VD, 1980, 1, 1)]
		public void DateParsesAndFormatsBack(string sText, SwiftDateFormat nFormat, int nYear, int nMonth, int nDay)
		{
			SwiftDate tDate = SwiftDate.Parse(sText, nFormat);

			Assert.False(tDate.IsNull);
			Assert.Equal(new DateTime(nYear, nMonth, nDay), tDate.ToDateTime());
			Assert.Equal(sText, tDate.ToString(nFormat));
		}

		/// <summary>
		/// Rows: month 13, only seven digits, a dotted date for XML, a trailing letter, 30
		/// February, and day 32 in the ddmmyyyy Dta form.
		/// </summary>
		[Theory]
		[InlineData("20261301", SwiftDateFormat.Yyyymmdd)]
		[InlineData("2026121", SwiftDateFormat.Yyyymmdd)]
		[InlineData("10.12.2026", SwiftDateFormat.XML)]
		[InlineData("261231x", SwiftDateFormat.VD)]
		[InlineData("260230", SwiftDateFormat.VD)]
		[InlineData("32122026", SwiftDateFormat.Dta)]
		public void DateRejectsBadText(string sText, SwiftDateFormat nFormat)
		{
			Assert.Throws<FormatException>(() => SwiftDate.Parse(sText, nFormat));
		}

		[Theory]
		[InlineData(null)]
		[InlineData("")]
		public void DateOfNoTextIsNull(string sText)
		{
			SwiftDate tDate = SwiftDate.Parse(sText, SwiftDateFormat.Yyyymmdd);

			Assert.True(tDate.IsNull);
			Assert.True(default(SwiftDate).IsNull);
			Assert.Equal("", tDate.ToString(SwiftDateFormat.XML));
			Assert.Throws<InvalidOperationException>(() => tDate.ToDateTime());
			// A null date sorts before the earliest real date, 0001-01-01.
			Assert.True(tDate < new SwiftDate(new DateTime(1, 1, 1)));
		}

		[Fact]
		public void DatesCompare()
		{
			SwiftDate tFirst = new SwiftDate(new DateTime(2026, 12, 10, 23, 59, 0));
			SwiftDate tLast = SwiftDate.Parse("20261211", SwiftDateFormat.Yyyymmdd);

			Assert.True(tFirst < tLast);
			Assert.False(tLast < tFirst);
			// The 10th at 23:59 is before the 11th but not before the 10th parsed without a time.
			Assert.False(tFirst < SwiftDate.Parse("20261210", SwiftDateFormat.Yyyymmdd));
		}

		[Theory]
		[InlineData("153045")]
		[InlineData("15:30:45")]
		public void TimeParsesBothForms(string sText)
		{
			SwiftTime tTime = SwiftTime.Parse(sText);

			Assert.Equal("153045", tTime.ToString());
			Assert.Equal("15:30:45", tTime.ToString(true));
			// Each part is padded to two digits, so 7:08:09 becomes 070809.
			Assert.Equal("070809", new SwiftTime(new DateTime(2026, 1, 1, 7, 8, 9)).ToString());
		}

		/// <summary>
		/// Rows: hour 24, minute 60, only four digits, dashes, and colons used only once.
		/// </summary>
		[Theory]
		[InlineData("240000")]
		[InlineData("156000")]
		[InlineData("1530")]
		[InlineData("15-30-45")]
		[InlineData("15:3045")]
		public void TimeRejectsBadText(string sText)
		{
			Assert.Throws<FormatException>(() => SwiftTime.Parse(sText));
		}

		[Fact]
		public void TimeOfNoTextIsNull()
		{
			Assert.True(SwiftTime.Parse(null).IsNull);
			Assert.True(SwiftTime.Parse("").IsNull);
			Assert.Equal("", default(SwiftTime).ToString(true));
		}

		/// <summary>
		/// A comma or a point is read as the decimal separator. Leading zeros and surrounding
		/// spaces around a minus sign are accepted, and 100, with no digits after the comma is 100.
		/// </summary>
		[Theory]
		[InlineData("1234,56", "1234.56")]
		[InlineData("100,", "100")]
		[InlineData("0,5", "0.5")]
		[InlineData("12.5", "12.5")]
		[InlineData("0000012345", "12345")]
		[InlineData(" -3,25 ", "-3.25")]
		public void AmountParses(string sText, string sExpected)
		{
			Assert.Equal(decimal.Parse(sExpected, System.Globalization.CultureInfo.InvariantCulture), SwiftAmt.Parse(sText));
		}

		/// <summary>
		/// Rows: empty text, no digit before the separator, both separators mixed, a letter after
		/// the digits, and a currency prefix.
		/// </summary>
		[Theory]
		[InlineData("")]
		[InlineData(",5")]
		[InlineData("1.234,56")]
		[InlineData("12a")]
		[InlineData("EUR12")]
		public void AmountRejectsBadText(string sText)
		{
			Assert.Throws<FormatException>(() => SwiftAmt.Parse(sText));
			// The constructor that takes text applies the same rules as Parse.
			Assert.Throws<FormatException>(() => new SwiftAmt(sText, "EUR"));
		}

		[Fact]
		public void AmountNullCases()
		{
			// null is refused with ArgumentNullException instead of giving a null amount; NullAmt
			// has value 0 and no currency.
			Assert.Throws<ArgumentNullException>(() => SwiftAmt.Parse(null));
			Assert.True(SwiftAmt.NullAmt.IsNull);
			Assert.True(new SwiftAmt().IsNull);
			Assert.Equal(0M, SwiftAmt.NullAmt.Value);
			Assert.Null(SwiftAmt.NullAmt.Currency);
			SwiftAmt tAmt = new SwiftAmt("12.50", "EUR");
			Assert.False(tAmt.IsNull);
			Assert.Equal(12.5M, tAmt.Value);
			Assert.Equal("EUR", tAmt.Currency);
		}

		/// <summary>
		/// nDecimals -1 keeps the decimals present and drops trailing zeros (12.50 → 12.5). With 2
		/// the value is rounded or padded to two places: 12.345 becomes 12,35, so this midpoint
		/// rounds up, and 7 becomes 7,00.
		/// </summary>
		[Theory]
		[InlineData("1234.56", ',', -1, "1234,56")]
		[InlineData("100", '.', -1, "100")]
		[InlineData("12.50", '.', -1, "12.5")]
		[InlineData("12.345", ',', 2, "12,35")]
		[InlineData("7", ',', 2, "7,00")]
		[InlineData("-0.125", '.', -1, "-0.125")]
		public void AmountFormats(string sValue, char cSeparator, int nDecimals, string sExpected)
		{
			decimal dValue = decimal.Parse(sValue, System.Globalization.CultureInfo.InvariantCulture);
			Assert.Equal(sExpected, SwiftAmt.Format(dValue, cSeparator, nDecimals));
		}

		[Theory]
		[InlineData("1234.56", "1234,56")]
		[InlineData("100.00", "100,")]
		[InlineData("0.5", "0,5")]
		public void AmountFormatsForFinTS(string sValue, string sExpected)
		{
			decimal dValue = decimal.Parse(sValue, System.Globalization.CultureInfo.InvariantCulture);
			// The default form uses a comma and keeps a bare trailing comma for whole numbers
			// (100.00 → 100,), and Parse reads each result back to the same value.
			Assert.Equal(sExpected, SwiftAmt.Format(dValue));
			Assert.Equal(dValue, SwiftAmt.Parse(sExpected));
		}

		[Fact]
		public void IbanGetsItsCheckDigits()
		{
			// The check digits follow from country, bank code and account: DE with 37040044 and
			// 0532013000 gives 89, and the GB row gives 82.
			SwiftIBAN tIBAN = new SwiftIBAN("DE", "37040044", "0532013000");

			Assert.Equal("DE89370400440532013000", tIBAN.IBAN);
			Assert.Equal("DE", tIBAN.CountryCode);
			Assert.False(tIBAN.IsNull);
			Assert.True(default(SwiftIBAN).IsNull);
			Assert.Equal("GB82WEST12345698765432", new SwiftIBAN("GB", "WEST123456", "98765432").IBAN);
			// A lower-case country code is rejected.
			Assert.Throws<ArgumentException>(() => new SwiftIBAN("de", "37040044", "0532013000"));
		}

		/// <summary>
		/// Spaces are removed before checking. A changed check digit or a changed account digit
		/// breaks the mod-97 check, and D8 is no valid country.
		/// </summary>
		[Theory]
		[InlineData("DE89370400440532013000", true)]
		[InlineData("DE89 3704 0044 0532 0130 00", true)]
		[InlineData("DE88370400440532013000", false)]
		[InlineData("DE89370400440532013001", false)]
		[InlineData("D889370400440532013000", false)]
		public void SepaIbanChecksDigits(string sIBAN, bool fValid)
		{
			if (fValid)
				Assert.Equal("DE89370400440532013000", new SepaIBAN(sIBAN).IBAN);
			else
				Assert.Throws<ArgumentException>(() => new SepaIBAN(sIBAN));
		}

		/// <summary>
		/// A valid BIC has 8 or 11 characters, so 7 or 10 fail. Lower case fails, and a digit among
		/// characters five and six, the country code that GetCountryCode returns, fails too.
		/// </summary>
		[Theory]
		[InlineData("COBADEFFXXX", true)]
		[InlineData("COBADEFF", true)]
		[InlineData("MARKDEF1100", true)]
		[InlineData("COBADEF", false)]
		[InlineData("cobadeff", false)]
		[InlineData("COBA1EFF", false)]
		[InlineData("COBADEFFXX", false)]
		[InlineData(null, false)]
		public void BicIsChecked(string sBIC, bool fValid)
		{
			Assert.Equal(fValid, SwiftBIC.IsValid(sBIC));
			if (fValid)
				Assert.Equal("DE", SwiftBIC.GetCountryCode(sBIC));
			else
				Assert.Throws<ArgumentException>(() => SwiftBIC.GetCountryCode(sBIC));
		}

		/// <summary>
		/// Numeric means digits only, alpha means upper-case letters only, and alphanumeric allows
		/// both; lower case, spaces, empty text and null fall into no class.
		/// </summary>
		[Theory]
		[InlineData("0123456789", true, false, true)]
		[InlineData("ABZ", false, true, true)]
		[InlineData("A1", false, false, true)]
		[InlineData("Ab", false, false, false)]
		[InlineData("1 2", false, false, false)]
		[InlineData("", false, false, false)]
		[InlineData(null, false, false, false)]
		public void CharsetClasses(string sText, bool fNumeric, bool fAlpha, bool fAlphaNumeric)
		{
			Assert.Equal(fNumeric, SwiftCharset.IsNumeric(sText));
			Assert.Equal(fAlpha, SwiftCharset.IsAlpha(sText));
			Assert.Equal(fAlphaNumeric, SwiftCharset.IsAlphaNumeric(sText));
		}

		[Fact]
		public void TextLinesIndexerGivesNullPastTheEnd()
		{
			SwiftTextLines aLines = new SwiftTextLines();
			aLines.AddLine("Hans Muster");

			Assert.Equal(1, aLines.Count);
			Assert.Equal("Hans Muster", aLines[0]);
			// Reading past the end gives null rather than an exception, here also after Clear.
			Assert.Null(aLines[1]);
			Assert.Null(aLines[3]);
			aLines.Clear();
			Assert.Null(aLines[0]);
		}

		/// <summary>
		/// With width 35, cutting splits the first line at character 35 in mid-word, while wrapping
		/// breaks at the last space and drops it. The empty line between the two line breaks is not
		/// kept, which leaves three lines.
		/// </summary>
		[Theory]
		[InlineData(false, new string[] { "Rechnung 4711 vom 01.12.2026 und Re", "chnung 4712" })]
		[InlineData(true, new string[] { "Rechnung 4711 vom 01.12.2026 und", "Rechnung 4712" })]
		public void TextLinesCutOrWrapLongLines(bool fWordWrap, string[] vsExpected)
		{
			SwiftTextLines aLines = new SwiftTextLines("Rechnung 4711 vom 01.12.2026 und Rechnung 4712\r\n\r\nDanke",
				"\r\n", 35, fWordWrap);

			Assert.Equal(3, aLines.Count);
			Assert.Equal(vsExpected[0], aLines[0]);
			Assert.Equal(vsExpected[1], aLines[1]);
			Assert.Equal("Danke", aLines[2]);
		}

		[Fact]
		public void TextLinesPackAndSplitBack()
		{
			SwiftTextLines aLines = new SwiftTextLines();
			aLines.AddText("Hans Muster\r\nBahnhofstr. 1", "\r\n", 35, false);
			// Null text adds no line.
			aLines.AddText(null, "\r\n", 35, false);

			// Pack pads every line but the last to the width and joins them. AddLine with the same
			// width splits the result back, and the expected first line has its padding trimmed.
			string sPacked = aLines.Pack(35);
			Assert.Equal("Hans Muster".PadRight(35) + "Bahnhofstr. 1", sPacked);

			SwiftTextLines aRead = new SwiftTextLines();
			aRead.AddLine(sPacked, 35, false);
			Assert.Equal(2, aRead.Count);
			Assert.Equal("Hans Muster", aRead[0]);
			Assert.Equal("Bahnhofstr. 1", aRead[1]);
			// With width 6, each line, the last one included, is cut to six characters: Hans M and
			// Bahnho.
			Assert.Equal("Hans MBahnho", aLines.Pack(6));
		}

		/// <summary>
		/// The expected outcomes match joining lines with single spaces up to 35 characters. Three
		/// short lines become one line of 25 characters. In the second row the first line is
		/// already 35 long, so only Nebenkosten and Garage join (18 characters). In the third row
		/// no pair fits, three lines stay and PackLines returns false.
		/// </summary>
		[Theory]
		[InlineData(new string[] { "Miete", "Dezember 2026", "Whg 3" }, 2, true, 1)]
		[InlineData(new string[] { "Miete Dezember 2026 Wohnung 3 links", "Nebenkosten", "Garage" }, 2, true, 2)]
		[InlineData(new string[] { "Miete Dezember 2026 Wohnung 3 links", "Nebenkosten Abrechnung 2025 Nachz.", "Garage" }, 2, false, 3)]
		public void TextLinesPackIntoFewerLines(string[] vsLines, int nMaxLines, bool fFits, int nCount)
		{
			SwiftTextLines aLines = new SwiftTextLines();
			foreach (string sLine in vsLines)
				aLines.AddLine(sLine);

			Assert.Equal(fFits, aLines.PackLines(35, nMaxLines));
			Assert.Equal(nCount, aLines.Count);
			if (nCount == 1)
				Assert.Equal("Miete Dezember 2026 Whg 3", aLines[0]);
		}
	}
}
