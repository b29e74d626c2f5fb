using System;

namespace Galvira.Swift
{
	/// <summary>
	/// An international bank account number (ISO 13616) that may be null. The default value is the null IBAN.
	/// </summary>
	public struct SwiftIBAN
	{
		private readonly string m_sIBAN;

		/// <summary>
		/// Builds the IBAN of a national account: country code, the two mod-97 check digits,
		/// then the bank code and account number as the basic bank account number.
		/// </summary>
		/// <param name="sCountryCode">Two-letter country code, e.g. "DE".</param>
		/// <param name="sBankCode">National bank code, e.g. the 8-digit German BLZ.</param>
		/// <param name="sAcctNo">Account number in its national length, e.g. 10 digits in Germany.</param>
		/// <exception cref="ArgumentNullException">An argument is null.</exception>
		/// <exception cref="ArgumentException">The country code is no two capital letters, or the bank code
		/// and account number hold other characters than capital letters and digits.</exception>
		public SwiftIBAN(string sCountryCode, string sBankCode, string sAcctNo)
		{
			if (sCountryCode == null || sBankCode == null || sAcctNo == null)
				throw new ArgumentNullException();
			string sBBAN = sBankCode + sAcctNo;
			if (sCountryCode.Length != 2 || !SwiftCharset.IsAlpha(sCountryCode)
				|| !SwiftCharset.IsAlphaNumeric(sBBAN))
			{
				throw new ArgumentException();
			}
			int nCheck = 98 - Mod97(sBBAN + sCountryCode + "00");
			m_sIBAN = sCountryCode + nCheck.ToString("00") + sBBAN;
		}

		/// <summary>
		/// The IBAN in its electronic form (no spaces); null for the null IBAN.
		/// </summary>
		public string IBAN
		{
			get { return m_sIBAN; }
		}

		/// <summary>
		/// The two-letter country code; null for the null IBAN.
		/// </summary>
		public string CountryCode
		{
			get { return (m_sIBAN == null) ? null : m_sIBAN.Substring(0, 2); }
		}

		/// <summary>
		/// True for the null IBAN.
		/// </summary>
		public bool IsNull
		{
			get { return m_sIBAN == null; }
		}

		/// <summary>
		/// The remainder modulo 97 of a text of capital letters and digits, letters counting
		/// as the numbers 10 (A) to 35 (Z), as ISO 7064 MOD 97-10 takes it.
		/// </summary>
		internal static int Mod97(string sText)
		{
			int nRest = 0;
			foreach (char c in sText)
			{
				int nValue = (c >= 'A' && c <= 'Z') ? c - 'A' + 10 : c - '0';
				nRest = (nValue >= 10 ? nRest * 100 : nRest * 10) + nValue;
				nRest %= 97;
			}
			return nRest;
		}
	}
}
