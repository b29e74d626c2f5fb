using System;
using System.Text;

namespace Galvira.FinTS
{
	/// <summary>
	/// Conversion to and from the DTAUS character set (digits, capital letters,
	/// space, the special characters . , &amp; - / + * $ % and Ä Ö Ü ß).
	/// </summary>
	public sealed class FinConvert
	{
		private FinConvert()
		{
		}

		/// <summary>
		/// Converts a text to the DTAUS character set: letters become capitals,
		/// umlauts are kept (or written as AE, OE, UE, SS), other characters become spaces.
		/// </summary>
		/// <param name="s">The text.</param>
		/// <param name="fWithUmlaut">True to keep Ä, Ö, Ü and ß.</param>
		public static string ToDta(string s, bool fWithUmlaut)
		{
			if (s == null)
				throw new ArgumentNullException();

			StringBuilder aBuf = new StringBuilder(s.Length + 8);
			foreach (char ch in s)
			{
				char c = Char.ToUpperInvariant(ch);
				if ((c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || DtaSpecials.IndexOf(c) >= 0)
				{
					aBuf.Append(c);
				}
				else if (c == 'Ä' || c == 'Ö' || c == 'Ü' || c == 'ß')
				{
					if (fWithUmlaut)
						aBuf.Append(c);
					else if (c == 'ß')
						aBuf.Append("SS");
					else
						aBuf.Append(c == 'Ä' ? "AE" : (c == 'Ö' ? "OE" : "UE"));
				}
				else
				{
					aBuf.Append(' ');
				}
			}
			return aBuf.ToString();
		}

		/// <summary>
		/// Converts a text in the DTAUS character set for display: the DIN 66003
		/// codes [ \ ] ~ of a DTAUS file become Ä Ö Ü ß. Null stays null.
		/// </summary>
		public static string FromDta(string s)
		{
			if (s == null)
				return null;

			StringBuilder aBuf = new StringBuilder(s);
			aBuf.Replace('[', 'Ä');
			aBuf.Replace('\\', 'Ö');
			aBuf.Replace(']', 'Ü');
			aBuf.Replace('~', 'ß');
			return aBuf.ToString();
		}

		private const string DtaSpecials = " .,&-/+*$%";
	}
}
