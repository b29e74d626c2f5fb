namespace Galvira.Swift
{
	/// <summary>
	/// Character classes of the SWIFT formats: n (digits), a (capital letters), c (capital letters and digits).
	/// </summary>
	public static class SwiftCharset
	{
		/// <summary>
		/// True when the text is not empty and holds only the digits 0-9.
		/// </summary>
		public static bool IsNumeric(string sText)
		{
			return _All(sText, false, true);
		}

		/// <summary>
		/// True when the text is not empty and holds only the capital letters A-Z.
		/// </summary>
		public static bool IsAlpha(string sText)
		{
			return _All(sText, true, false);
		}

		/// <summary>
		/// True when the text is not empty and holds only the capital letters A-Z and the digits 0-9.
		/// </summary>
		public static bool IsAlphaNumeric(string sText)
		{
			return _All(sText, true, true);
		}

		private static bool _All(string sText, bool fLetters, bool fDigits)
		{
			if (sText == null || sText.Length == 0)
				return false;
			foreach (char c in sText)
			{
				bool fOk = (fLetters && c >= 'A' && c <= 'Z') || (fDigits && c >= '0' && c <= '9');
				if (!fOk)
					return false;
			}
			return true;
		}
	}
}
