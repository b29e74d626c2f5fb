using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Galvira.Swift
{
	/// <summary>
	/// How a <see cref="SwiftReader"/> finds the fields of a message.
	/// </summary>
	[Flags]
	public enum SwiftOptions
	{
		/// <summary>
		/// A field tag (":20:", ":60F:") starts a field only at the start of a line.
		/// </summary>
		Default = 0,
		/// <summary>
		/// A field tag starts a field wherever it stands, for messages whose line breaks were lost;
		/// a "-" just before a tag or at the end of the data then ends a message.
		/// </summary>
		AllColons = 1,
		/// <summary>
		/// All options.
		/// </summary>
		All = AllColons
	}

	/// <summary>
	/// Reads the fields of SWIFT MT messages (ISO 8859-1 text, lines separated by CR LF, LF or "@@",
	/// fields starting with their tag ":nn:" or ":nna:", each message ended by a line "-").
	/// </summary>
	public class SwiftReader
	{
		/// <summary>The tag <see cref="ReadField"/> returns at the end of a message.</summary>
		internal const string EndOfMessage = "-";

		private static readonly Regex s_aTag = new Regex(@"^:(\d\d[A-Z]?):");
		private static readonly Regex s_aTagInLine = new Regex(@"(?<=.)(?=:\d\d[A-Z]?:)");

		private readonly string[] m_vsLines;
		private int m_nLine;

		/// <summary>
		/// Constructs a reader of the messages in a stream, read to its end.
		/// </summary>
		/// <param name="aStream">The stream holding the messages.</param>
		/// <param name="nOptions">How fields are found.</param>
		public SwiftReader(Stream aStream, SwiftOptions nOptions)
		{
			if (aStream == null)
				throw new ArgumentNullException();
			string sText;
			using (StreamReader aReader = new StreamReader(aStream, Encoding.GetEncoding(28591)))
			{
				sText = aReader.ReadToEnd();
			}
			sText = sText.Replace("@@", "\n").Replace("\r\n", "\n").Replace('\r', '\n');
			if ((nOptions & SwiftOptions.AllColons) != 0)
			{
				sText = s_aTagInLine.Replace(sText, "\n");
				sText = Regex.Replace(sText, @"-[ ]*(?=\n:20:|\n*$)", "\n-");
			}
			m_vsLines = sText.Split('\n');
		}

		/// <summary>
		/// Reads the next field.
		/// </summary>
		/// <param name="sValue">The field's text, its lines separated by CR LF; empty at the end of a message.</param>
		/// <returns>The field's tag ("20", "60F"), <see cref="EndOfMessage"/> at the end of a message,
		/// or null at the end of the data.</returns>
		internal string ReadField(out string sValue)
		{
			sValue = "";
			while (m_nLine < m_vsLines.Length)
			{
				string sLine = m_vsLines[m_nLine++];
				if (sLine.Trim() == EndOfMessage)
					return EndOfMessage;
				Match aMatch = s_aTag.Match(sLine);
				if (!aMatch.Success)
					continue; // blank line or text outside a field
				StringBuilder aValue = new StringBuilder(sLine.Substring(aMatch.Length));
				while (m_nLine < m_vsLines.Length && !s_aTag.IsMatch(m_vsLines[m_nLine])
					&& m_vsLines[m_nLine].Trim() != EndOfMessage && m_vsLines[m_nLine].Length > 0)
				{
					aValue.Append("\r\n").Append(m_vsLines[m_nLine++]);
				}
				sValue = aValue.ToString();
				return aMatch.Groups[1].Value;
			}
			return null;
		}
	}
}
