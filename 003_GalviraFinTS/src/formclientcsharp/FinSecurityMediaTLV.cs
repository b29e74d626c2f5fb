using System;
using System.IO;
using System.Text;

using Galvira.Crypto;

namespace Galvira.FinTS
{
	/// <summary>
	/// A tag-length-value record of an RDH-2 key file: a 2-character tag
	/// (code page 1252), a 2-byte length and the value, all numbers little-endian.
	/// The value is written with the Append methods and read back in the same
	/// order with the Extract methods.
	/// </summary>
	internal class FinSecurityMediaTLV
	{
		/// <summary>
		/// Creates an empty record to be filled with the Append methods.
		/// </summary>
		/// <param name="sTag">The 2-character tag.</param>
		/// <param name="nCapacity">Initial capacity of the value in bytes.</param>
		public FinSecurityMediaTLV(string sTag, int nCapacity)
		{
			if (sTag == null)
				throw new ArgumentNullException();
			if (sTag.Length != 2 || nCapacity < 0)
				throw new ArgumentOutOfRangeException();

			m_sTag = sTag;
			m_vbValue = new byte[Math.Max(nCapacity, 16)];
		}

		/// <summary>
		/// Creates a record over the given value bytes, to be read with the Extract methods.
		/// </summary>
		public FinSecurityMediaTLV(string sTag, byte[] vbValue, int nOffset, int nLength)
		{
			if (sTag == null || vbValue == null)
				throw new ArgumentNullException();
			if (sTag.Length != 2 || nOffset < 0 || nLength < 0 || nOffset + nLength > vbValue.Length)
				throw new ArgumentOutOfRangeException();

			m_sTag = sTag;
			m_vbValue = new byte[nLength];
			Buffer.BlockCopy(vbValue, nOffset, m_vbValue, 0, nLength);
			m_nLength = nLength;
		}

		/// <summary>
		/// The 2-character tag.
		/// </summary>
		public string Tag
		{
			get { return m_sTag; }
		}

		/// <summary>
		/// The length of the value in bytes.
		/// </summary>
		public int Length
		{
			get { return m_nLength; }
		}

		/// <summary>
		/// Reads the next record from a stream.
		/// </summary>
		/// <returns>The record, or null at the end of the stream.</returns>
		public static FinSecurityMediaTLV Read(Stream aStream)
		{
			byte[] vbHead = new byte[4];
			int nRead = _ReadFully(aStream, vbHead, 4);
			if (nRead == 0)
				return null;
			if (nRead < 4)
				throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "Truncated TLV header.");

			int nLength = vbHead[2] | (vbHead[3] << 8);
			byte[] vbValue = new byte[nLength];
			if (_ReadFully(aStream, vbValue, nLength) < nLength)
				throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "Truncated TLV value.");

			return new FinSecurityMediaTLV(g_aEncoding.GetString(vbHead, 0, 2), vbValue, 0, nLength);
		}

		/// <summary>
		/// Starts reading the value from its beginning again.
		/// </summary>
		public void ReRead()
		{
			m_nPos = 0;
		}

		/// <summary>Reads a 2-byte number.</summary>
		public int ExtractInt()
		{
			_CheckAvailable(2);
			int n = m_vbValue[m_nPos] | (m_vbValue[m_nPos + 1] << 8);
			m_nPos += 2;
			return n;
		}

		/// <summary>Reads a 4-byte number.</summary>
		public int ExtractLong()
		{
			_CheckAvailable(4);
			int n = m_vbValue[m_nPos] | (m_vbValue[m_nPos + 1] << 8) | (m_vbValue[m_nPos + 2] << 16) | (m_vbValue[m_nPos + 3] << 24);
			m_nPos += 4;
			return n;
		}

		/// <summary>Reads one byte.</summary>
		public byte ExtractByte()
		{
			_CheckAvailable(1);
			return m_vbValue[m_nPos++];
		}

		/// <summary>Reads a block of bytes.</summary>
		public byte[] ExtractBlock(int nLength)
		{
			_CheckAvailable(nLength);
			byte[] vb = new byte[nLength];
			Buffer.BlockCopy(m_vbValue, m_nPos, vb, 0, nLength);
			m_nPos += nLength;
			return vb;
		}

		/// <summary>Reads a text field of fixed length; padding is removed, an empty field gives null.</summary>
		public string ExtractString(int nLength)
		{
			_CheckAvailable(nLength);
			string s = g_aEncoding.GetString(m_vbValue, m_nPos, nLength).TrimEnd('\0', ' ');
			m_nPos += nLength;
			return (s.Length == 0) ? null : s;
		}

		/// <summary>Reads an embedded record.</summary>
		/// <returns>The embedded record, or null when the value is used up.</returns>
		public FinSecurityMediaTLV ExtractTLV()
		{
			if (m_nLength - m_nPos < 4)
				return null;

			string sTag = g_aEncoding.GetString(m_vbValue, m_nPos, 2);
			int nLength = m_vbValue[m_nPos + 2] | (m_vbValue[m_nPos + 3] << 8);
			m_nPos += 4;
			_CheckAvailable(nLength);
			FinSecurityMediaTLV aTLV = new FinSecurityMediaTLV(sTag, m_vbValue, m_nPos, nLength);
			m_nPos += nLength;
			return aTLV;
		}

		/// <summary>Appends a 2-byte number.</summary>
		public void AppendInt(int n)
		{
			_Reserve(2);
			m_vbValue[m_nLength++] = (byte)n;
			m_vbValue[m_nLength++] = (byte)(n >> 8);
		}

		/// <summary>Appends a 4-byte number.</summary>
		public void AppendLong(int n)
		{
			_Reserve(4);
			for (int i = 0; i < 4; i++)
				m_vbValue[m_nLength++] = (byte)(n >> (8 * i));
		}

		/// <summary>Appends one byte.</summary>
		public void AppendByte(byte b)
		{
			_Reserve(1);
			m_vbValue[m_nLength++] = b;
		}

		/// <summary>Appends a block of bytes.</summary>
		public void AppendBlock(byte[] vb)
		{
			if (vb == null)
				throw new ArgumentNullException();

			_Reserve(vb.Length);
			Buffer.BlockCopy(vb, 0, m_vbValue, m_nLength, vb.Length);
			m_nLength += vb.Length;
		}

		/// <summary>Appends a text field of fixed length, cut or padded with zero bytes; null gives an empty field.</summary>
		public void AppendString(string s, int nLength)
		{
			_Reserve(nLength);
			if (s != null)
			{
				byte[] vb = g_aEncoding.GetBytes(s);
				Buffer.BlockCopy(vb, 0, m_vbValue, m_nLength, Math.Min(vb.Length, nLength));
			}
			m_nLength += nLength;
		}

		/// <summary>Appends an embedded record.</summary>
		public void AppendTLV(FinSecurityMediaTLV aTLV)
		{
			if (aTLV == null)
				throw new ArgumentNullException();

			AppendBlock(aTLV._Encode());
		}

		/// <summary>Writes the record to a stream.</summary>
		public void Write(Stream aStream)
		{
			byte[] vb = _Encode();
			aStream.Write(vb, 0, vb.Length);
		}

		/// <summary>Feeds the encoded record (tag, length and value) into a MAC.</summary>
		public void Hash(CryHMAC aHMAC)
		{
			byte[] vb = _Encode();
			aHMAC.HashCore(vb, 0, vb.Length);
		}

		private byte[] _Encode()
		{
			if (m_nLength > 0xFFFF)
				throw new InvalidOperationException("TLV value too long.");

			byte[] vb = new byte[4 + m_nLength];
			Buffer.BlockCopy(g_aEncoding.GetBytes(m_sTag), 0, vb, 0, 2);
			vb[2] = (byte)m_nLength;
			vb[3] = (byte)(m_nLength >> 8);
			Buffer.BlockCopy(m_vbValue, 0, vb, 4, m_nLength);
			return vb;
		}

		private void _Reserve(int nBytes)
		{
			if (m_nLength + nBytes > m_vbValue.Length)
			{
				byte[] vbNew = new byte[Math.Max(2 * m_vbValue.Length, m_nLength + nBytes)];
				Buffer.BlockCopy(m_vbValue, 0, vbNew, 0, m_nLength);
				m_vbValue = vbNew;
			}
		}

		private void _CheckAvailable(int nBytes)
		{
			if (nBytes < 0 || m_nPos + nBytes > m_nLength)
				throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "TLV " + m_sTag + " is too short.");
		}

		private static int _ReadFully(Stream aStream, byte[] vb, int nCount)
		{
			int nTotal = 0;
			while (nTotal < nCount)
			{
				int n = aStream.Read(vb, nTotal, nCount - nTotal);
				if (n <= 0)
					break;
				nTotal += n;
			}
			return nTotal;
		}

		private static readonly Encoding g_aEncoding = Encoding.GetEncoding(1252);

		private string m_sTag;
		private byte[] m_vbValue;
		private int m_nLength;
		private int m_nPos;
	}
}
