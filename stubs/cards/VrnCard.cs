// Stand-in for an RDH banking card as Galvira.FinTS's FinSecurityMediaVRN drives it: card ID (SFI 10)
// and user key log (SFI 11) in the MF; application AID D27600006748420100 with the PIN (VERIFY 10,
// format 2 block, 3 tries), the user's RSA keys (KID 1 signing/authentication, KID 6 ciphering, 768 bits,
// read as IPF key blocks with 80 F0 9C 00), five 200-byte bank records (EF A603), the sequence counter
// (EF A601), the bank keys' IPF file (EF B300) and empty certificate files (EF C001, C301). PSO COMPUTE
// DIGITAL SIGNATURE signs the hash given by PSO HASH with ISO 9796-1 (signature = min(s, n - s));
// PSO DECIPHER is the raw private-key operation. All of it is kept in the state file.
using System;
using System.Linq;
using System.Numerics;
using System.Text;

namespace Stubs.Cards
{
	public class VrnCard : VpcdCard
	{
		private const int MAX_TRIES = 3;
		private const int BNK_RECORDS = 5;
		private const int BNK_LENGTH = 200;
		private const int KEY_BLOCK = 154;
		private static readonly byte[] AID_VRN = { 0xD2, 0x76, 0x00, 0x00, 0x67, 0x48, 0x42, 0x01, 0x00 };
		private static readonly byte[] SHADOW = { 0xE, 0x3, 0x5, 0x8, 0x9, 0x4, 0x2, 0xF, 0x0, 0xD, 0xB, 0x6, 0x7, 0xA, 0xC, 0x1 };

		private CardState m_aState;
		private CardRsa m_aSignKey;
		private CardRsa m_aCipherKey;

		// volatile state
		private bool m_fApplication;
		private int m_nEF;
		private bool m_fPinOK;
		private int m_nKID;
		private byte[] m_vbHash;

		public VrnCard(CardState aState)
		{
			m_aState = aState;
			if (!aState.Has("ID"))
			{
				byte[] vbID = new byte[10];
				new Random().NextBytes(vbID);
				aState.Set("ID", vbID);
				aState.Set("KEYLOG", Encoding.ASCII.GetBytes("\0  001001  001001"));
				aState.Set("PIN", "123456");
				aState.Set("PIN_TRIES", MAX_TRIES);
				aState.Set("SEQ", 0);
				aState.Set("IPF", new byte[1 + 308 * BNK_RECORDS]);
				aState.Set("BNK1", _BankRecord("280", "12345678", "1234567890", "127.0.0.1"));
			}
			m_aSignKey = new CardRsa(aState, "KEY_1", 768);
			m_aCipherKey = new CardRsa(aState, "KEY_6", 768);
			Reset();
		}

		protected internal override void Reset()
		{
			m_aState.Load();
			m_fApplication = m_fPinOK = false;
			m_nEF = -1;
			m_nKID = 0;
			m_vbHash = null;
		}

		protected internal override byte[] Process(byte[] vbAPDU)
		{
			int nLe;
			byte[] vbData = Data(vbAPDU, out nLe);
			byte bP1 = vbAPDU[2], bP2 = vbAPDU[3];
			switch (vbAPDU[1])
			{
				case 0xA4:
					return _Select(bP1, vbData);
				case 0xB0:
					return _ReadBinary(bP1, bP2, nLe);
				case 0xD6:
					return _UpdateBinary(((bP1 & 0x7F) << 8) | bP2, vbData);
				case 0xB2:
					return _ReadRecord(bP1);
				case 0xDC:
					return _UpdateRecord(bP1, vbData);
				case 0x20:
					return _Verify(bP2, vbData);
				case 0xF0:
					return _ReadPublicKey(vbData);
				case 0x22:
					m_nKID = vbData.Length == 6 && vbData[0] == 0x84 ? vbData[2] : 0;
					return Sw(m_nKID == 1 || m_nKID == 6 ? SW_OK : 0x6A88);
				case 0x2A:
					return _Pso(bP1, bP2, vbData);
			}
			return Sw(0x6D00);
		}

		private byte[] _Select(byte bP1, byte[] vbData)
		{
			if (bP1 == 0x04)
			{
				m_fApplication = vbData.SequenceEqual(AID_VRN);
				m_nEF = -1;
				return Sw(m_fApplication ? SW_OK : 0x6A82);
			}
			if (bP1 != 0x02 || vbData.Length != 2)
				return Sw(0x6A86);
			int nFID = (vbData[0] << 8) | vbData[1];
			if (!m_fApplication || nFID != 0xA601 && nFID != 0xA603 && nFID != 0xB300 && nFID != 0xC001 && nFID != 0xC301)
				return Sw(0x6A82);
			m_nEF = nFID;
			return Sw(SW_OK);
		}

		private byte[] _File(int nEF)
		{
			switch (nEF)
			{
				case 0x10: return m_aState.GetBytes("ID");
				case 0x11: return m_aState.GetBytes("KEYLOG");
				case 0xB300: return m_aState.GetBytes("IPF");
				case 0xC001:
				case 0xC301: return new byte[] { 0xFF, 0xFF, 0xFF, 0xFF };		// no certificate
			}
			return null;
		}

		private byte[] _ReadBinary(byte bP1, byte bP2, int nLe)
		{
			// P1 8x: short file ID x, P2 offset; else 15-bit offset in the current EF
			bool fSFI = (bP1 & 0x80) != 0;
			int nOffset = fSFI ? bP2 : (bP1 << 8) | bP2;
			byte[] vbFile = _File(fSFI ? bP1 & 0x1F : m_nEF);
			if (vbFile == null)
				return Sw(0x6986);
			if (!fSFI && !m_fPinOK)
				return Sw(0x6982);
			if (nOffset >= vbFile.Length)
				return Sw(0x6B00);
			int nLength = Math.Min(nLe < 0 ? 256 : nLe, vbFile.Length - nOffset);
			byte[] vbPart = new byte[nLength];
			Buffer.BlockCopy(vbFile, nOffset, vbPart, 0, nLength);
			return Sw(nLength < nLe ? 0x6282 : SW_OK, vbPart);
		}

		private byte[] _UpdateBinary(int nOffset, byte[] vbData)
		{
			if (m_nEF != 0xB300)
				return Sw(0x6986);
			if (!m_fPinOK)
				return Sw(0x6982);
			byte[] vbIPF = m_aState.GetBytes("IPF");
			if (nOffset + vbData.Length > vbIPF.Length)
				return Sw(0x6B00);
			Buffer.BlockCopy(vbData, 0, vbIPF, nOffset, vbData.Length);
			m_aState.Set("IPF", vbIPF);
			return Sw(SW_OK);
		}

		private byte[] _ReadRecord(int nRecord)
		{
			if (!m_fPinOK)
				return Sw(0x6982);
			if (m_nEF == 0xA601 && nRecord == 1)
			{
				int nSeq = m_aState.GetInt("SEQ");
				return Sw(SW_OK, new byte[] { (byte)(nSeq >> 24), (byte)(nSeq >> 16), (byte)(nSeq >> 8), (byte)nSeq });
			}
			if (m_nEF == 0xA603 && nRecord >= 1 && nRecord <= BNK_RECORDS)
				return Sw(SW_OK, m_aState.GetBytes("BNK" + nRecord) ?? _Erased());
			return Sw(m_nEF < 0 ? 0x6986 : 0x6A83);
		}

		private byte[] _UpdateRecord(int nRecord, byte[] vbData)
		{
			if (!m_fPinOK)
				return Sw(0x6982);
			if (m_nEF == 0xA601 && nRecord == 1 && vbData.Length == 4)
				m_aState.Set("SEQ", (vbData[0] << 24) | (vbData[1] << 16) | (vbData[2] << 8) | vbData[3]);
			else if (m_nEF == 0xA603 && nRecord >= 1 && nRecord <= BNK_RECORDS && vbData.Length == BNK_LENGTH)
				m_aState.Set("BNK" + nRecord, vbData);
			else
				return Sw(0x6A83);
			return Sw(SW_OK);
		}

		private byte[] _Verify(int nRef, byte[] vbData)
		{
			if (!m_fApplication || nRef != 0x10)
				return Sw(0x6A88);
			int nTries = m_aState.GetInt("PIN_TRIES");
			if (nTries == 0)
				return Sw(0x6983);
			int nLength = vbData.Length == 8 && (vbData[0] & 0xF0) == 0x20 ? vbData[0] & 0x0F : -1;
			if (nLength < 4 || nLength > 12)
				return Sw(0x6A80);
			StringBuilder aPin = new StringBuilder();
			for (int n = 0; n < nLength; n++)
				aPin.Append((char)('0' + ((vbData[1 + n / 2] >> ((n & 1) == 0 ? 4 : 0)) & 0x0F)));
			int nSW = Compare(m_aState, "PIN", aPin.ToString(), MAX_TRIES);
			m_fPinOK = nSW == SW_OK;
			return Sw(nSW);
		}

		// 80 F0 9C 00 01 kid: the user's public key as IPF key block (modulus length at 14, modulus from 20)
		private byte[] _ReadPublicKey(byte[] vbData)
		{
			if (!m_fPinOK)
				return Sw(0x6982);
			CardRsa aKey = vbData.Length == 1 && vbData[0] == 1 ? m_aSignKey : vbData.Length == 1 && vbData[0] == 6 ? m_aCipherKey : null;
			if (aKey == null)
				return Sw(0x6A88);
			byte[] vbBlock = new byte[KEY_BLOCK];
			vbBlock[5] = 1;
			vbBlock[14] = (byte)aKey.Modulus.Length;
			vbBlock[18] = (byte)(128 - aKey.Modulus.Length);
			Buffer.BlockCopy(aKey.Modulus, 0, vbBlock, 20, aKey.Modulus.Length);
			return Sw(SW_OK, vbBlock);
		}

		private byte[] _Pso(byte bP1, byte bP2, byte[] vbData)
		{
			if (!m_fPinOK)
				return Sw(0x6982);
			if (bP1 == 0x90 && bP2 == 0x81)
			{
				m_vbHash = vbData;
				return Sw(SW_OK);
			}
			if (bP1 == 0x9E && bP2 == 0x9A)
			{
				if (m_nKID != 1 || m_vbHash == null)
					return Sw(0x6985);
				byte[] vbSignature = _SignIso9796(m_aSignKey, m_vbHash);
				m_vbHash = null;
				return Sw(SW_OK, vbSignature);
			}
			if (bP1 == 0x80 && bP2 == 0x86)
			{
				// padding indicator 00, then the crypttext
				if (m_nKID != 6)
					return Sw(0x6985);
				if (vbData.Length != 1 + m_aCipherKey.Modulus.Length || vbData[0] != 0x00)
					return Sw(0x6A80);
				byte[] vbCrypt = new byte[vbData.Length - 1];
				Buffer.BlockCopy(vbData, 1, vbCrypt, 0, vbCrypt.Length);
				return Sw(SW_OK, m_aCipherKey.Private(vbCrypt));
			}
			return Sw(0x6A86);
		}

		/// <summary>
		/// ISO/IEC 9796-1: the message repeated over t bytes (16t >= k - 2), each byte preceded by its shadow,
		/// the padding indicator in the byte of the first copy, the last byte = low nibble of the last
		/// message byte and 6, a representative of k - 1 bits with its top bit set; signature min(s, n - s).
		/// </summary>
		private static byte[] _SignIso9796(CardRsa aKey, byte[] vbMessage)
		{
			int nLen = aKey.Modulus.Length;
			int nBits = nLen * 8;
			for (int b = aKey.Modulus[0]; (b & 0x80) == 0; b <<= 1)
				nBits--;
			int nT = (nBits + 13) / 16;
			int nZ = vbMessage.Length;
			byte[] vbIR = new byte[nLen];
			for (int i = 0; i < nT; i++)
			{
				// i-th byte from the right of the extended message: message bytes cyclically from its end
				byte bValue = vbMessage[nZ - 1 - i % nZ];
				vbIR[nLen - 1 - 2 * i] = bValue;
				vbIR[nLen - 2 - 2 * i] = (byte)((SHADOW[bValue >> 4] << 4) | SHADOW[bValue & 0x0F]);
			}
			vbIR[nLen - 2 * nZ] ^= 1;
			vbIR[nLen - 1] = (byte)((vbIR[nLen - 1] << 4) | 0x06);
			// k - 1 bits: clear everything above bit k - 2, set bit k - 2
			int nTop = nBits - 2;
			for (int n = 0; n < nLen * 8; n++)
			{
				if (n > nTop)
					vbIR[nLen - 1 - n / 8] &= (byte)~(1 << (n % 8));
			}
			vbIR[nLen - 1 - nTop / 8] |= (byte)(1 << (nTop % 8));

			byte[] vbS = aKey.Private(vbIR);
			BigInteger nS = _Number(vbS), nN = _Number(aKey.Modulus);
			return nN - nS < nS ? _Bytes(nN - nS, nLen) : vbS;
		}

		private static BigInteger _Number(byte[] vbBigEndian)
		{
			byte[] vbLE = new byte[vbBigEndian.Length + 1];
			for (int n = 0; n < vbBigEndian.Length; n++)
				vbLE[n] = vbBigEndian[vbBigEndian.Length - 1 - n];
			return new BigInteger(vbLE);
		}

		private static byte[] _Bytes(BigInteger nValue, int nLength)
		{
			byte[] vbLE = nValue.ToByteArray();
			byte[] vb = new byte[nLength];
			for (int n = 0; n < nLength && n < vbLE.Length; n++)
				vb[nLength - 1 - n] = vbLE[n];
			return vb;
		}

		private static byte[] _Erased()
		{
			byte[] vb = new byte[BNK_LENGTH];
			for (int n = 0; n < vb.Length; n++)
				vb[n] = 0xFF;
			return vb;
		}

		// country 0, bank code 3, user ID 33, comm service '2' (TCP/IP) 63, address 64, key states 154/155/162/163
		private static byte[] _BankRecord(string sCountry, string sBankCode, string sUserID, string sAddress)
		{
			byte[] vbRecord = new byte[BNK_LENGTH];
			for (int n = 0; n < vbRecord.Length; n++)
				vbRecord[n] = 0x20;
			Encoding.ASCII.GetBytes(sCountry, 0, sCountry.Length, vbRecord, 0);
			Encoding.ASCII.GetBytes(sBankCode, 0, sBankCode.Length, vbRecord, 3);
			Encoding.ASCII.GetBytes(sUserID, 0, sUserID.Length, vbRecord, 33);
			vbRecord[63] = (byte)'2';
			Encoding.ASCII.GetBytes(sAddress, 0, sAddress.Length, vbRecord, 64);
			vbRecord[154] = vbRecord[162] = 0x10;			// user keys active
			vbRecord[155] = vbRecord[163] = 0xFF;			// no bank keys yet
			return vbRecord;
		}
	}
}
