using System;
using System.Globalization;

namespace Galvira.Swift
{
	/// <summary>
	/// An amount of money with its currency code that may be null. The default value is the null amount.
	/// </summary>
	public struct SwiftAmt
	{
		/// <summary>
		/// The null amount.
		/// </summary>
		public static readonly SwiftAmt NullAmt = new SwiftAmt();

		private readonly decimal m_dValue;
		private readonly string m_sCurrency;
		private readonly bool m_fSet;

		/// <summary>
		/// Constructs an amount.
		/// </summary>
		public SwiftAmt(decimal dValue, string sCurrency)
		{
			m_dValue = dValue;
			m_sCurrency = sCurrency;
			m_fSet = true;
		}

		/// <summary>
		/// Constructs an amount from its text, parsed as by <see cref="Parse"/>.
		/// </summary>
		/// <exception cref="FormatException">The text is no amount.</exception>
		public SwiftAmt(string sValue, string sCurrency)
			: this(Parse(sValue), sCurrency)
		{
		}

		/// <summary>
		/// True for the null amount.
		/// </summary>
		public bool IsNull
		{
			get { return !m_fSet; }
		}

		/// <summary>
		/// The value; 0 for the null amount.
		/// </summary>
		public decimal Value
		{
			get { return m_dValue; }
		}

		/// <summary>
		/// The currency code; null for the null amount.
		/// </summary>
		public string Currency
		{
			get { return m_sCurrency; }
		}

		/// <summary>
		/// Parses an amount: an optional minus sign, digits and at most one decimal separator,
		/// which may be a comma (FinTS, SWIFT: "1234,56", "100,") or a point ("1234.56").
		/// </summary>
		/// <exception cref="ArgumentNullException">The text is null.</exception>
		/// <exception cref="FormatException">The text is no amount.</exception>
		public static decimal Parse(string sValue)
		{
			if (sValue == null)
				throw new ArgumentNullException();
			string s = sValue.Trim();
			bool fNegative = s.StartsWith("-");
			if (fNegative)
				s = s.Substring(1);
			int nSep = s.IndexOfAny(new char[] { ',', '.' });
			string sInt = (nSep < 0) ? s : s.Substring(0, nSep);
			string sFrac = (nSep < 0) ? "" : s.Substring(nSep + 1);
			if (sInt.Length == 0 || !SwiftCharset.IsNumeric(sInt)
				|| (sFrac.Length > 0 && !SwiftCharset.IsNumeric(sFrac)))
			{
				throw new FormatException();
			}
			decimal dValue = decimal.Parse(sInt + (sFrac.Length > 0 ? "." + sFrac : ""),
				NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
			return fNegative ? -dValue : dValue;
		}

		/// <summary>
		/// Formats an amount in the FinTS form: decimal comma, always present ("1234,56", "100,").
		/// </summary>
		public static string Format(decimal dValue)
		{
			string s = Format(dValue, ',', -1);
			return (s.IndexOf(',') < 0) ? s + "," : s;
		}

		/// <summary>
		/// Formats an amount with the given decimal separator and number of decimals;
		/// -1 decimals give as many as the value needs (none for whole values).
		/// </summary>
		public static string Format(decimal dValue, char cSeparator, int nDecimals)
		{
			string s;
			if (nDecimals < 0)
			{
				s = dValue.ToString("0.############################", CultureInfo.InvariantCulture);
			}
			else
			{
				s = Math.Round(dValue, nDecimals, MidpointRounding.AwayFromZero)
					.ToString("F" + nDecimals, CultureInfo.InvariantCulture);
			}
			return s.Replace('.', cSeparator);
		}
	}
}
