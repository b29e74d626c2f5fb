using System;
using System.Text;

namespace Galvira.SmartCard
{
	/// <summary>
	/// Conversion between byte arrays and hexadecimal strings (upper case digits).
	/// </summary>
	public static class CardHex
	{
		private const string HEX_DIGITS = "0123456789ABCDEF";

		/// <summary>
		/// Returns the bytes as hex string, two upper case digits per byte.
		/// </summary>
		public static string FromByteArray(byte[] vbData)
		{
			return FromByteArray(vbData, 0, vbData.Length);
		}

		/// <summary>
		/// Returns <paramref name="nLength"/> bytes from <paramref name="nOffset"/> as hex string.
		/// </summary>
		public static string FromByteArray(byte[] vbData, int nOffset, int nLength)
		{
			StringBuilder aText = new StringBuilder(nLength * 2);
			for (int n = nOffset; n < nOffset + nLength; n++)
			{
				aText.Append(HEX_DIGITS[vbData[n] >> 4]);
				aText.Append(HEX_DIGITS[vbData[n] & 0x0F]);
			}
			return aText.ToString();
		}

		/// <summary>
		/// Converts a hex string (even number of digits, either case) to bytes.
		/// </summary>
		public static byte[] ToByteArray(string sHex)
		{
			if (sHex == null || (sHex.Length & 1) != 0)
				throw new FormatException("hex string must have an even number of digits");
			byte[] vbData = new byte[sHex.Length / 2];
			ToByteArray(sHex, vbData, 0);
			return vbData;
		}

		/// <summary>
		/// Converts a hex string and stores the bytes into <paramref name="vbBuffer"/> at <paramref name="nOffset"/>.
		/// </summary>
		public static void ToByteArray(string sHex, byte[] vbBuffer, int nOffset)
		{
			if (sHex == null || (sHex.Length & 1) != 0)
				throw new FormatException("hex string must have an even number of digits");
			for (int n = 0; n < sHex.Length; n += 2)
				vbBuffer[nOffset + n / 2] = (byte)((_Digit(sHex[n]) << 4) | _Digit(sHex[n + 1]));
		}

		/// <summary>
		/// Returns <c>true</c> if the string is not empty and holds only hex digits.
		/// </summary>
		public static bool IsHex(string sText)
		{
			if (String.IsNullOrEmpty(sText))
				return false;
			foreach (char c in sText)
			{
				if (HEX_DIGITS.IndexOf(Char.ToUpperInvariant(c)) < 0)
					return false;
			}
			return true;
		}

		private static int _Digit(char c)
		{
			int n = HEX_DIGITS.IndexOf(Char.ToUpperInvariant(c));
			if (n < 0)
				throw new FormatException("not a hex digit: " + c);
			return n;
		}
	}
}
