using System;

namespace Galvira.Swift
{
	/// <summary>
	/// Bank identifier codes (BIC, format 4!a2!a2!c[3!c]).
	/// </summary>
	public static class SwiftBIC
	{
		/// <summary>
		/// True when the text is a BIC of 8 or 11 characters: bank code, country code, location and optional branch.
		/// </summary>
		public static bool IsValid(string sBIC)
		{
			if (sBIC == null || (sBIC.Length != 8 && sBIC.Length != 11))
				return false;
			return SwiftCharset.IsAlpha(sBIC.Substring(0, 6))
				&& SwiftCharset.IsAlphaNumeric(sBIC.Substring(6));
		}

		/// <summary>
		/// Returns the two-letter country code of a BIC (its characters 5 and 6).
		/// </summary>
		/// <exception cref="ArgumentException">The text is no valid BIC.</exception>
		public static string GetCountryCode(string sBIC)
		{
			if (!IsValid(sBIC))
				throw new ArgumentException("BIC");
			return sBIC.Substring(4, 2);
		}
	}
}
