using System;

namespace Galvira.SmartCard
{
	/// <summary>
	/// The library's texts for the PIN dialogs, by key.
	/// </summary>
	public static class CardTexts
	{
		private static readonly string[,] s_vsTexts =
		{
			{ "CsaPasswordLabel", "CSA-Passwort:" },
			{ "OldCsaPasswordLabel", "Altes CSA-Passwort:" },
			{ "NewCsaPasswordLabel", "Neues CSA-Passwort:" },
			{ "RepeatNewCsaPasswordLabel", "Neues CSA-Passwort wiederholen:" },
			{ "SignaturePinLabel", "Signatur-PIN:" },
			{ "OldSignaturePinLabel", "Alte Signatur-PIN:" },
			{ "NewSignaturePinLabel", "Neue Signatur-PIN:" },
			{ "RepeatNewSignaturePinLabel", "Neue Signatur-PIN wiederholen:" },
		};

		/// <summary>
		/// Returns the text with the key.
		/// </summary>
		/// <exception cref="ArgumentException">There is no text with this key.</exception>
		public static string Get(string sKey)
		{
			for (int n = 0; n < s_vsTexts.GetLength(0); n++)
			{
				if (s_vsTexts[n, 0] == sKey)
					return s_vsTexts[n, 1];
			}
			throw new ArgumentException("no text " + sKey, "sKey");
		}
	}
}
