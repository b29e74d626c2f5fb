// Stands in for a FinTS bank server: the FinTS syntax of the stand-in bank (segments, data element
// groups, escapes ?+ ?: ?' ?? ?@ and binary @len@ data), written apart from the SDK.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace FinTSBank
{
	/// <summary>
	/// One FinTS segment: data element groups (DEG, 1-based) of data elements (GD, 1-based).
	/// A data element is a string or, for binary data, a byte array.
	/// </summary>
	internal sealed class BankSegment
	{
		/// <summary>The character set of FinTS text (ISO 8859-1).</summary>
		public static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

		private List<List<object>> m_vDEGs = new List<List<object>>();

		/// <summary>
		/// Creates an empty segment (for parsing).
		/// </summary>
		public BankSegment()
		{
		}

		/// <summary>
		/// Creates a reply segment with its header (type, version, referred segment number or 0).
		/// </summary>
		public BankSegment(string sType, int nVersion, int nRefSegNo)
		{
			Set(1, 1, sType);
			Set(1, 3, nVersion.ToString());
			if (nRefSegNo > 0)
				Set(1, 4, nRefSegNo.ToString());
		}

		/// <summary>Segment type, e.g. HKSAL.</summary>
		public string Type { get { return Get(1, 1); } }

		/// <summary>Segment number.</summary>
		public int SegNo
		{
			get { return GetInt(1, 2); }
			set { Set(1, 2, value.ToString()); }
		}

		/// <summary>Segment version.</summary>
		public int Version { get { return GetInt(1, 3); } }

		/// <summary>Number of data element groups.</summary>
		public int DEGCount { get { return m_vDEGs.Count; } }

		/// <summary>
		/// Number of data elements in a group (0 if the group is absent).
		/// </summary>
		public int GDCount(int nDEG)
		{
			return nDEG <= m_vDEGs.Count ? m_vDEGs[nDEG - 1].Count : 0;
		}

		/// <summary>
		/// Gets a data element as text (binary data as Latin-1), or null if empty or absent.
		/// </summary>
		public string Get(int nDEG, int nGD)
		{
			object aValue = _Get(nDEG, nGD);
			byte[] vbValue = aValue as byte[];
			string s = vbValue != null ? Latin1.GetString(vbValue) : (string)aValue;
			return s == null || s.Length == 0 ? null : s;
		}

		/// <summary>
		/// Gets a binary data element (text is returned as its Latin-1 bytes), or null.
		/// </summary>
		public byte[] GetBinary(int nDEG, int nGD)
		{
			object aValue = _Get(nDEG, nGD);
			if (aValue is string)
				return Latin1.GetBytes((string)aValue);
			return (byte[])aValue;
		}

		/// <summary>
		/// Gets a numeric data element, or nDefault if empty or not a number.
		/// </summary>
		public int GetInt(int nDEG, int nGD, int nDefault = 0)
		{
			int n;
			return Int32.TryParse(Get(nDEG, nGD), NumberStyles.None, CultureInfo.InvariantCulture, out n) ? n : nDefault;
		}

		/// <summary>
		/// Gets a FinTS date (JJJJMMTT), or null.
		/// </summary>
		public DateTime? GetDate(int nDEG, int nGD)
		{
			DateTime t;
			if (DateTime.TryParseExact(Get(nDEG, nGD), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out t))
				return t;
			return null;
		}

		/// <summary>
		/// Gets a FinTS amount (decimal comma), or 0.
		/// </summary>
		public decimal GetAmount(int nDEG, int nGD)
		{
			return ParseAmount(Get(nDEG, nGD));
		}

		/// <summary>
		/// Sets a data element (string, byte[], or null for empty) and returns the segment.
		/// </summary>
		public BankSegment Set(int nDEG, int nGD, object aValue)
		{
			while (m_vDEGs.Count < nDEG)
				m_vDEGs.Add(new List<object>());
			List<object> vDEG = m_vDEGs[nDEG - 1];
			while (vDEG.Count < nGD)
				vDEG.Add(null);
			vDEG[nGD - 1] = aValue;
			return this;
		}

		/// <summary>
		/// Appends a data element group made of the given elements.
		/// </summary>
		public BankSegment Add(params object[] vValues)
		{
			int nDEG = m_vDEGs.Count + 1;
			if (vValues.Length == 0)
				Set(nDEG, 1, null);
			for (int i = 0; i < vValues.Length; i++)
				Set(nDEG, i + 1, vValues[i]);
			return this;
		}

		/// <summary>
		/// Formats an amount with a decimal comma, as FinTS wants it (no sign).
		/// </summary>
		public static string FormatAmount(decimal nAmount)
		{
			return Math.Abs(nAmount).ToString("0.00", CultureInfo.InvariantCulture).Replace('.', ',');
		}

		/// <summary>
		/// Parses an amount with a decimal comma (or point); 0 if empty.
		/// </summary>
		public static decimal ParseAmount(string sAmount)
		{
			decimal n;
			if (sAmount == null)
				return 0m;
			if (sAmount.EndsWith(","))
				sAmount += "0";
			return Decimal.TryParse(sAmount.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out n) ? n : 0m;
		}

		/// <summary>
		/// Parses one segment starting at nPos; nPos is moved behind its closing apostrophe.
		/// </summary>
		public static BankSegment Parse(byte[] vb, ref int nPos)
		{
			BankSegment aSeg = new BankSegment();
			StringBuilder sb = new StringBuilder();
			int nDEG = 1, nGD = 1;
			bool fHasValue = false;
			while (true)
			{
				if (nPos >= vb.Length)
					throw new FormatException("End of data inside a segment.");
				byte b = vb[nPos++];
				if (b == '?')
				{
					if (nPos >= vb.Length)
						throw new FormatException("Escape at end of data.");
					sb.Append((char)vb[nPos++]);
					fHasValue = true;
				}
				else if (b == '@' && sb.Length == 0 && !fHasValue)
				{
					int nEnd = Array.IndexOf(vb, (byte)'@', nPos);
					if (nEnd < 0)
						throw new FormatException("Binary length not closed.");
					int nLen = Int32.Parse(Latin1.GetString(vb, nPos, nEnd - nPos), CultureInfo.InvariantCulture);
					if (nLen < 0 || nEnd + 1 + nLen > vb.Length)
						throw new FormatException("Binary data exceeds the message.");
					byte[] vbData = new byte[nLen];
					Buffer.BlockCopy(vb, nEnd + 1, vbData, 0, nLen);
					aSeg.Set(nDEG, nGD, vbData);
					nPos = nEnd + 1 + nLen;
					fHasValue = true;
				}
				else if (b == '+' || b == ':' || b == '\'')
				{
					if (sb.Length > 0)
						aSeg.Set(nDEG, nGD, sb.ToString());
					else if (!fHasValue)
						aSeg.Set(nDEG, nGD, null);
					sb.Length = 0;
					fHasValue = false;
					if (b == '\'')
						return aSeg;
					if (b == '+')
					{
						nDEG++;
						nGD = 1;
					}
					else
						nGD++;
				}
				else
				{
					sb.Append((char)b);
				}
			}
		}

		/// <summary>
		/// Parses all segments of a byte block (e.g. a whole message or the content of HNVSD).
		/// </summary>
		public static List<BankSegment> ParseAll(byte[] vb)
		{
			List<BankSegment> vSegs = new List<BankSegment>();
			int nPos = 0;
			while (nPos < vb.Length)
			{
				if (vb[nPos] == '\r' || vb[nPos] == '\n' || vb[nPos] == ' ')
				{
					nPos++;
					continue;
				}
				vSegs.Add(Parse(vb, ref nPos));
			}
			return vSegs;
		}

		/// <summary>
		/// Writes the segment in FinTS syntax, escaping text and framing binary data.
		/// </summary>
		public void Write(Stream aStream)
		{
			for (int nDEG = 0; nDEG < m_vDEGs.Count; nDEG++)
			{
				if (nDEG > 0)
					aStream.WriteByte((byte)'+');
				List<object> vDEG = m_vDEGs[nDEG];
				int nLast = vDEG.Count;
				while (nLast > 1 && vDEG[nLast - 1] == null)
					nLast--;
				for (int nGD = 0; nGD < nLast; nGD++)
				{
					if (nGD > 0)
						aStream.WriteByte((byte)':');
					byte[] vbValue = vDEG[nGD] as byte[];
					if (vbValue != null)
					{
						byte[] vbLen = Latin1.GetBytes("@" + vbValue.Length + "@");
						aStream.Write(vbLen, 0, vbLen.Length);
						aStream.Write(vbValue, 0, vbValue.Length);
					}
					else if (vDEG[nGD] != null)
					{
						foreach (byte b in Latin1.GetBytes((string)vDEG[nGD]))
						{
							if (b == '?' || b == '+' || b == ':' || b == '\'' || b == '@')
								aStream.WriteByte((byte)'?');
							aStream.WriteByte(b);
						}
					}
				}
			}
			aStream.WriteByte((byte)'\'');
		}

		/// <summary>
		/// Returns the segment's bytes.
		/// </summary>
		public byte[] ToBytes()
		{
			MemoryStream aStream = new MemoryStream();
			Write(aStream);
			return aStream.ToArray();
		}

		/// <summary>
		/// Returns the segment as text (for the server's log).
		/// </summary>
		public override string ToString()
		{
			return Latin1.GetString(ToBytes());
		}

		private object _Get(int nDEG, int nGD)
		{
			if (nDEG < 1 || nDEG > m_vDEGs.Count)
				return null;
			List<object> vDEG = m_vDEGs[nDEG - 1];
			return nGD >= 1 && nGD <= vDEG.Count ? vDEG[nGD - 1] : null;
		}
	}
}
