using System;
using System.Collections;
using System.Text;

namespace Galvira.Swift
{
	/// <summary>
	/// Text held as lines of limited length, as the name, address and purpose fields of payment orders take it.
	/// </summary>
	public class SwiftTextLines
	{
		private readonly ArrayList m_vLines = new ArrayList();

		/// <summary>
		/// Constructs an empty text.
		/// </summary>
		public SwiftTextLines()
		{
		}

		/// <summary>
		/// Constructs a text from its lines, as <see cref="AddText"/> adds them.
		/// </summary>
		public SwiftTextLines(string sText, string sSeparator, int nMaxLen, bool fWordWrap)
		{
			AddText(sText, sSeparator, nMaxLen, fWordWrap);
		}

		/// <summary>
		/// The number of lines.
		/// </summary>
		public int Count
		{
			get { return m_vLines.Count; }
		}

		/// <summary>
		/// The line at the given index; null past the last line.
		/// </summary>
		public string this[int nIndex]
		{
			get
			{
				if (nIndex < 0)
					throw new ArgumentOutOfRangeException();
				return (nIndex < m_vLines.Count) ? (string) m_vLines[nIndex] : null;
			}
		}

		/// <summary>
		/// Adds a line as it is.
		/// </summary>
		public void AddLine(string sLine)
		{
			m_vLines.Add(sLine);
		}

		/// <summary>
		/// Adds a text as lines of at most <paramref name="nMaxLen"/> characters, trailing blanks removed.
		/// Without word wrap the text is cut every <paramref name="nMaxLen"/> characters (which undoes
		/// <see cref="Pack"/>); with word wrap a line ends at its last blank where there is one.
		/// Null or an empty text adds nothing.
		/// </summary>
		public void AddLine(string sText, int nMaxLen, bool fWordWrap)
		{
			if (nMaxLen <= 0)
				throw new ArgumentOutOfRangeException();
			if (sText == null)
				return;
			int nPos = 0;
			while (nPos < sText.Length)
			{
				int nLen = Math.Min(nMaxLen, sText.Length - nPos);
				if (fWordWrap && nPos + nLen < sText.Length && sText[nPos + nLen] != ' ')
				{
					int nBlank = sText.LastIndexOf(' ', nPos + nLen - 1, nLen);
					if (nBlank > nPos)
						nLen = nBlank - nPos;
				}
				m_vLines.Add(sText.Substring(nPos, nLen).TrimEnd(' '));
				nPos += nLen;
				if (fWordWrap)
				{
					while (nPos < sText.Length && sText[nPos] == ' ')
						nPos++;
				}
			}
		}

		/// <summary>
		/// Adds a text whose lines are separated by <paramref name="sSeparator"/>, each line
		/// as <see cref="AddLine(string, int, bool)"/> adds it. Null adds nothing.
		/// </summary>
		public void AddText(string sText, string sSeparator, int nMaxLen, bool fWordWrap)
		{
			if (sText == null)
				return;
			foreach (string sLine in sText.Split(new string[] { sSeparator }, StringSplitOptions.None))
			{
				AddLine(sLine, nMaxLen, fWordWrap);
			}
		}

		/// <summary>
		/// Removes all lines.
		/// </summary>
		public void Clear()
		{
			m_vLines.Clear();
		}

		/// <summary>
		/// Joins the lines into one text of fixed-width lines: each line but the last cut or padded
		/// with blanks to <paramref name="nLineLen"/> characters.
		/// </summary>
		public string Pack(int nLineLen)
		{
			StringBuilder aText = new StringBuilder();
			for (int i = 0; i < m_vLines.Count; i++)
			{
				string sLine = (string) m_vLines[i];
				if (sLine.Length > nLineLen)
					sLine = sLine.Substring(0, nLineLen);
				aText.Append(i < m_vLines.Count - 1 ? sLine.PadRight(nLineLen) : sLine);
			}
			return aText.ToString();
		}

		/// <summary>
		/// Packs the lines into as few lines of at most <paramref name="nLineLen"/> characters as possible:
		/// a line is joined to the one before it, separated by a blank, where both fit; a longer line is cut.
		/// </summary>
		/// <returns>True when the text now has at most <paramref name="nMaxLines"/> lines.</returns>
		public bool PackLines(int nLineLen, int nMaxLines)
		{
			SwiftTextLines aPacked = new SwiftTextLines();
			string sCurrent = null;
			foreach (string sLine in m_vLines)
			{
				if (sCurrent != null && sCurrent.Length + 1 + sLine.Length <= nLineLen)
				{
					sCurrent += " " + sLine;
					continue;
				}
				if (sCurrent != null)
					aPacked.AddLine(sCurrent);
				sCurrent = null;
				if (sLine.Length > nLineLen)
				{
					aPacked.AddLine(sLine, nLineLen, false);
					continue;
				}
				sCurrent = sLine;
			}
			if (sCurrent != null)
				aPacked.AddLine(sCurrent);
			m_vLines.Clear();
			m_vLines.AddRange(aPacked.m_vLines);
			return m_vLines.Count <= nMaxLines;
		}
	}
}
