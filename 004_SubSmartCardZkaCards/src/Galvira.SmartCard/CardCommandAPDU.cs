using System;

namespace Galvira.SmartCard
{
	/// <summary>
	/// An ISO 7816-4 command APDU: header, optional data field and optional expected length.
	/// </summary>
	public class CardCommandAPDU
	{
		private byte m_bCLA;
		private byte m_bINS;
		private byte m_bP1;
		private byte m_bP2;
		private byte[] m_vbData;
		private int m_nLe;

		/// <summary>
		/// Case 1: header only, no data, no response data expected.
		/// </summary>
		public CardCommandAPDU(byte bCLA, byte bINS, byte bP1, byte bP2)
			: this(bCLA, bINS, bP1, bP2, null, -1)
		{
		}

		/// <summary>
		/// Case 2: no data, <paramref name="nLe"/> bytes expected (0 = up to 256).
		/// </summary>
		public CardCommandAPDU(byte bCLA, byte bINS, byte bP1, byte bP2, int nLe)
			: this(bCLA, bINS, bP1, bP2, null, nLe)
		{
		}

		/// <summary>
		/// Case 3: data, no response data expected.
		/// </summary>
		public CardCommandAPDU(byte bCLA, byte bINS, byte bP1, byte bP2, byte[] vbData)
			: this(bCLA, bINS, bP1, bP2, vbData, -1)
		{
		}

		/// <summary>
		/// Case 4: data and <paramref name="nLe"/> bytes expected (0 = up to 256).
		/// </summary>
		public CardCommandAPDU(byte bCLA, byte bINS, byte bP1, byte bP2, byte[] vbData, int nLe)
		{
			if (nLe < -1 || nLe > 256)
				throw new ArgumentOutOfRangeException("nLe");
			m_bCLA = bCLA;
			m_bINS = bINS;
			m_bP1 = bP1;
			m_bP2 = bP2;
			m_nLe = nLe;
			SetData(vbData);
		}

		internal byte CLA
		{
			get { return m_bCLA; }
		}

		internal byte INS
		{
			get { return m_bINS; }
		}

		internal byte P1
		{
			get { return m_bP1; }
		}

		internal byte P2
		{
			get { return m_bP2; }
		}

		/// <summary>Expected response length: -1 none, 0 all available, else the number of bytes.</summary>
		internal int Le
		{
			get { return m_nLe; }
		}

		/// <summary>
		/// Decodes an encoded short command APDU (cases 1-4).
		/// </summary>
		public static CardCommandAPDU ParseBytes(byte[] vbAPDU)
		{
			if (vbAPDU == null || vbAPDU.Length < 4)
				throw new ArgumentException("APDU too short", "vbAPDU");

			int nRest = vbAPDU.Length - 4;
			byte[] vbData = null;
			int nLe = -1;
			if (nRest == 1)
			{
				nLe = vbAPDU[4];							// case 2: Le (00 = 256)
			}
			else if (nRest > 1)
			{
				int nLc = vbAPDU[4];
				if (nLc == 0 || nRest != 1 + nLc && nRest != 2 + nLc)
					throw new ArgumentException("bad Lc", "vbAPDU");
				vbData = new byte[nLc];
				Buffer.BlockCopy(vbAPDU, 5, vbData, 0, nLc);
				if (nRest == 2 + nLc)
					nLe = vbAPDU[5 + nLc];					// case 4
			}
			return new CardCommandAPDU(vbAPDU[0], vbAPDU[1], vbAPDU[2], vbAPDU[3], vbData, nLe);
		}

		/// <summary>
		/// Replaces the data field; the command keeps the array, so later changes to it are sent
		/// (FinSecurityMediaVRN reads both keys with one command, changing its key ID byte in between).
		/// </summary>
		public void SetData(byte[] vbData)
		{
			m_vbData = vbData == null || vbData.Length == 0 ? null : vbData;
		}

		/// <summary>
		/// Replaces the data field with <paramref name="nLength"/> bytes of <paramref name="vbData"/>.
		/// </summary>
		public void SetData(byte[] vbData, int nOffset, int nLength)
		{
			m_vbData = null;
			AppendData(vbData, nOffset, nLength);
		}

		/// <summary>
		/// Appends one byte to the data field.
		/// </summary>
		public void AppendData(byte bData)
		{
			AppendData(new byte[] { bData }, 0, 1);
		}

		/// <summary>
		/// Appends bytes to the data field.
		/// </summary>
		public void AppendData(byte[] vbData)
		{
			AppendData(vbData, 0, vbData.Length);
		}

		/// <summary>
		/// Appends <paramref name="nLength"/> bytes of <paramref name="vbData"/> to the data field.
		/// </summary>
		public void AppendData(byte[] vbData, int nOffset, int nLength)
		{
			if (nLength == 0)
				return;
			int nOld = m_vbData == null ? 0 : m_vbData.Length;
			byte[] vbNew = new byte[nOld + nLength];
			if (nOld > 0)
				Buffer.BlockCopy(m_vbData, 0, vbNew, 0, nOld);
			Buffer.BlockCopy(vbData, nOffset, vbNew, nOld, nLength);
			m_vbData = vbNew;
		}

		/// <summary>
		/// Returns a copy of the data field, or <c>null</c> if there is none.
		/// </summary>
		internal byte[] GetData()
		{
			return m_vbData == null ? null : (byte[])m_vbData.Clone();
		}

		/// <summary>
		/// Encodes the APDU: short form if the data fit (Lc 1-255), else extended length (Lc 00 hh ll, Le hh ll).
		/// </summary>
		internal byte[] ToByteArray()
		{
			int nLc = m_vbData == null ? 0 : m_vbData.Length;
			bool fExtended = nLc > 255;
			int nLen = 4 + (nLc > 0 ? (fExtended ? 3 : 1) + nLc : 0)
				+ (m_nLe >= 0 ? (fExtended ? 2 : 1) : 0);
			byte[] vbAPDU = new byte[nLen];
			vbAPDU[0] = m_bCLA;
			vbAPDU[1] = m_bINS;
			vbAPDU[2] = m_bP1;
			vbAPDU[3] = m_bP2;
			int nPos = 4;
			if (nLc > 0)
			{
				if (fExtended)
				{
					vbAPDU[nPos++] = 0;
					vbAPDU[nPos++] = (byte)(nLc >> 8);
				}
				vbAPDU[nPos++] = (byte)nLc;
				Buffer.BlockCopy(m_vbData, 0, vbAPDU, nPos, nLc);
				nPos += nLc;
			}
			if (m_nLe >= 0)
			{
				// short: 00 means 256; extended: 00 00 means 65536
				if (fExtended)
					vbAPDU[nPos++] = (byte)(m_nLe >> 8);
				vbAPDU[nPos] = (byte)m_nLe;
			}
			return vbAPDU;
		}
	}
}
