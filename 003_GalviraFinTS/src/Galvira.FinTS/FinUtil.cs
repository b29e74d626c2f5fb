using System;
using System.Globalization;

namespace Galvira.FinTS
{
	/// <summary>
	/// Small helpers for strings, numbers and byte arrays.
	/// </summary>
	public sealed class FinUtil
	{
		private FinUtil()
		{
		}

		/// <summary>
		/// Parses a decimal integer; returns the default value if the text is null or not a number.
		/// </summary>
		public static int TryParseInt32(string sValue, int nDefault)
		{
			int nValue;
			if (sValue != null && Int32.TryParse(sValue.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out nValue))
				return nValue;
			return nDefault;
		}

		/// <summary>
		/// True if the text is not empty and holds only the digits 0-9.
		/// </summary>
		public static bool IsDigits(string s)
		{
			if (s == null || s.Length == 0)
				return false;
			foreach (char c in s)
				if (c < '0' || c > '9')
					return false;
			return true;
		}

		/// <summary>
		/// True if the text is not empty and holds only the letters A-Z.
		/// </summary>
		public static bool IsUpperAscii(string s)
		{
			if (s == null || s.Length == 0)
				return false;
			foreach (char c in s)
				if (c < 'A' || c > 'Z')
					return false;
			return true;
		}

		/// <summary>
		/// Counts the digits 0-9 in a text (0 for null).
		/// </summary>
		public static int DigitCount(string s)
		{
			int nCount = 0;
			if (s != null)
				foreach (char c in s)
					if (c >= '0' && c <= '9')
						nCount++;
			return nCount;
		}

		/// <summary>
		/// Compares two account numbers, ignoring leading zeros.
		/// </summary>
		/// <returns>0 if equal, less than 0 or greater than 0 as <see cref="String.CompareOrdinal(string,string)"/>.</returns>
		public static int CompareAcctNo(string sAcctNo1, string sAcctNo2)
		{
			if (sAcctNo1 == null || sAcctNo2 == null)
				return String.CompareOrdinal(sAcctNo1, sAcctNo2);

			string s1 = sAcctNo1.Trim().TrimStart('0');
			string s2 = sAcctNo2.Trim().TrimStart('0');
			if (s1.Length != s2.Length)
				return s1.Length - s2.Length;
			return String.CompareOrdinal(s1, s2);
		}

		/// <summary>
		/// True if both arrays are null, or have the same length and bytes.
		/// </summary>
		public static bool CompareBytes(byte[] vb1, byte[] vb2)
		{
			if (vb1 == null || vb2 == null)
				return vb1 == vb2;
			if (vb1.Length != vb2.Length)
				return false;
			for (int i = 0; i < vb1.Length; i++)
				if (vb1[i] != vb2[i])
					return false;
			return true;
		}

		/// <summary>
		/// Trims white space; null stays null.
		/// </summary>
		public static string Trim(string s)
		{
			return (s == null) ? null : s.Trim();
		}
	}
}
