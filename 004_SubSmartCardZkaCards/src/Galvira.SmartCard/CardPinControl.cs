using System;
using System.Text;

namespace Galvira.SmartCard
{
	/// <summary>
	/// How a PIN is coded into the data field of a VERIFY or CHANGE REFERENCE DATA command.
	/// </summary>
	public enum CardPinEncoding
	{
		/// <summary>The PIN characters as ASCII bytes, as long as the PIN.</summary>
		Ascii,
		/// <summary>The digits packed two per byte, the last byte padded with F.</summary>
		BCD,
		/// <summary>The PIN characters (code page 1252) over the template bytes, which hold the padding.</summary>
		Format1,
		/// <summary>ISO 9564 format 2 PIN block: 2L, the digits packed, padded with F to 8 bytes.</summary>
		Format2PinBlock,
		/// <summary>The format 2 PIN block under its other name (as RDH cards call it).</summary>
		Fpin2
	}

	/// <summary>
	/// Describes a PIN command: the command template, the PIN coding and where the PIN goes into
	/// the template's data field.
	/// </summary>
	public class CardPinControl
	{
		private CardCommandAPDU m_aTemplate;
		private CardPinEncoding m_nEncoding;
		private int m_nPinOffset;
		private int m_nNewPinOffset;
		private int m_nMinLength;
		private int m_nMaxLength = 12;
		private bool m_fMustConfirm;

		/// <summary>
		/// A VERIFY command: the PIN goes to <paramref name="nPinOffset"/> of the template's data.
		/// </summary>
		public CardPinControl(CardCommandAPDU aTemplate, CardPinEncoding nEncoding, int nPinOffset)
			: this(aTemplate, nEncoding, nPinOffset, -1)
		{
		}

		/// <summary>
		/// A CHANGE REFERENCE DATA command: the old PIN goes to <paramref name="nOldPinOffset"/>, the new one to
		/// <paramref name="nNewPinOffset"/>. With equal offsets (variable length ASCII) the new PIN follows the old one.
		/// </summary>
		public CardPinControl(CardCommandAPDU aTemplate, CardPinEncoding nEncoding, int nOldPinOffset, int nNewPinOffset)
		{
			if (aTemplate == null)
				throw new ArgumentNullException("aTemplate");
			m_aTemplate = aTemplate;
			m_nEncoding = nEncoding;
			m_nPinOffset = nOldPinOffset;
			m_nNewPinOffset = nNewPinOffset;
		}

		/// <summary>Shortest PIN accepted.</summary>
		public int MinLength
		{
			get { return m_nMinLength; }
			set { m_nMinLength = value; }
		}

		/// <summary>Longest PIN accepted.</summary>
		public int MaxLength
		{
			get { return m_nMaxLength; }
			set { m_nMaxLength = value; }
		}

		/// <summary>The PIN entry must be confirmed (OK key) before the command is sent.</summary>
		public bool MustConfirm
		{
			get { return m_fMustConfirm; }
			set { m_fMustConfirm = value; }
		}

		/// <summary>
		/// Builds the command with the PIN (and, for a change, the new PIN) coded into the template's data;
		/// <c>null</c> if a PIN does not fit the length limits or the coding.
		/// </summary>
		internal CardCommandAPDU BuildCommand(string sPin, string sNewPin)
		{
			if (!IsValidPin(sPin) || sNewPin != null && (m_nNewPinOffset < 0 || !IsValidPin(sNewPin)))
				return null;
			byte[] vbData = m_aTemplate.GetData() ?? new byte[0];
			byte[] vbPin = EncodePin(m_nEncoding, sPin);
			vbData = _Put(vbData, vbPin, m_nPinOffset);
			if (sNewPin != null)
			{
				int nOffset = m_nNewPinOffset == m_nPinOffset ? m_nPinOffset + vbPin.Length : m_nNewPinOffset;
				vbData = _Put(vbData, EncodePin(m_nEncoding, sNewPin), nOffset);
			}
			return new CardCommandAPDU(m_aTemplate.CLA, m_aTemplate.INS, m_aTemplate.P1, m_aTemplate.P2, vbData, m_aTemplate.Le);
		}

		/// <summary>
		/// Builds the PC/SC part 10 PIN_VERIFY_STRUCTURE or PIN_MODIFY_STRUCTURE that lets a PIN pad reader
		/// code the PIN into the template as this control says.
		/// </summary>
		internal byte[] BuildPinPadStructure(bool fModify)
		{
			// bmFormatString: byte units, PIN position, left justified, coding 01 BCD or 10 ASCII
			bool fBlock2 = m_nEncoding == CardPinEncoding.Format2PinBlock || m_nEncoding == CardPinEncoding.Fpin2;
			int nPosition = (fModify ? 0 : m_nPinOffset) + (fBlock2 ? 1 : 0);
			int nCoding = m_nEncoding == CardPinEncoding.Ascii || m_nEncoding == CardPinEncoding.Format1 ? 2 : 1;
			byte bFormat = (byte)(0x80 | (nPosition << 3) | nCoding);
			// bmPINBlockString: PIN length field size in bits, block size in bytes from the PIN position
			int nBlockSize = fBlock2 ? 7 : m_nEncoding == CardPinEncoding.Format1 ? 8
				: m_nEncoding == CardPinEncoding.BCD ? (m_nMaxLength + 1) / 2 : 0;
			byte bBlock = (byte)((fBlock2 ? 0x40 : 0x00) | nBlockSize);
			// bmPINLengthFormat: bit position of the length field (format 2: the low nibble of the first byte)
			byte bLengthFormat = (byte)(fBlock2 ? (fModify ? 0 : m_nPinOffset * 8) + 4 : 0);

			byte[] vbAPDU = m_aTemplate.ToByteArray();
			byte[] vbHead = fModify
				? new byte[] { 0, 0, bFormat, bBlock, bLengthFormat, (byte)m_nPinOffset, (byte)m_nNewPinOffset,
					(byte)m_nMaxLength, (byte)m_nMinLength, 0x03, 0x02, 0x03, 0x09, 0x04, 0, 1, 2, 0, 0, 0 }
				: new byte[] { 0, 0, bFormat, bBlock, bLengthFormat,
					(byte)m_nMaxLength, (byte)m_nMinLength, 0x02, 0x01, 0x09, 0x04, 0, 0, 0, 0 };
			byte[] vbStructure = new byte[vbHead.Length + 4 + vbAPDU.Length];
			Buffer.BlockCopy(vbHead, 0, vbStructure, 0, vbHead.Length);
			vbStructure[vbHead.Length] = (byte)vbAPDU.Length;			// ulDataLength, little-endian
			Buffer.BlockCopy(vbAPDU, 0, vbStructure, vbHead.Length + 4, vbAPDU.Length);
			return vbStructure;
		}

		/// <summary>
		/// Codes a PIN in the given format.
		/// </summary>
		internal static byte[] EncodePin(CardPinEncoding nEncoding, string sPin)
		{
			switch (nEncoding)
			{
				case CardPinEncoding.Ascii:
					return System.Text.Encoding.ASCII.GetBytes(sPin);
				case CardPinEncoding.Format1:
					return System.Text.Encoding.GetEncoding(1252).GetBytes(sPin);
				case CardPinEncoding.BCD:
					return _PackDigits(sPin, (sPin.Length + 1) / 2, 0);
				default:
					// format 2: control nibble 2, length nibble, digits, F filler, 8 bytes
					byte[] vbBlock = _PackDigits(sPin, 8, 1);
					vbBlock[0] = (byte)(0x20 | sPin.Length);
					return vbBlock;
			}
		}

		private static byte[] _PackDigits(string sPin, int nLength, int nOffset)
		{
			byte[] vbBlock = new byte[nLength];
			for (int n = 0; n < nLength; n++)
				vbBlock[n] = 0xFF;
			for (int n = 0; n < sPin.Length; n++)
			{
				int nDigit = sPin[n] - '0';
				int nByte = nOffset + n / 2;
				vbBlock[nByte] = (n & 1) == 0
					? (byte)((nDigit << 4) | 0x0F)
					: (byte)((vbBlock[nByte] & 0xF0) | nDigit);
			}
			return vbBlock;
		}

		/// <summary>
		/// <c>true</c> if the PIN fits the length limits and the coding (digits only for BCD and format 2).
		/// </summary>
		internal bool IsValidPin(string sPin)
		{
			if (sPin == null || sPin.Length < m_nMinLength || sPin.Length > m_nMaxLength)
				return false;
			if (m_nEncoding == CardPinEncoding.Ascii || m_nEncoding == CardPinEncoding.Format1)
				return true;
			if (m_nEncoding != CardPinEncoding.BCD && (sPin.Length < 4 || sPin.Length > 12))
				return false;
			foreach (char c in sPin)
			{
				if (c < '0' || c > '9')
					return false;
			}
			return true;
		}

		private static byte[] _Put(byte[] vbData, byte[] vbPin, int nOffset)
		{
			if (nOffset + vbPin.Length > vbData.Length)
				Array.Resize(ref vbData, nOffset + vbPin.Length);
			Buffer.BlockCopy(vbPin, 0, vbData, nOffset, vbPin.Length);
			return vbData;
		}
	}
}
