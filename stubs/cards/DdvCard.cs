// Stand-in for a DDV banking card (HBCI "DES-DES-Verfahren", signature type, as Galvira.FinTS's
// FinSecurityMediaDDV drives it): application AID D27600002548420200 with the cardholder ID (SFI 19),
// five bank records of 88 bytes (SFI 1A: name, bank code BCD, comm service and address, country,
// user ID), the MAC record (SFI 1B), the sequence counter (SFI 1C), key versions (GET DATA B0 EE 80 02/03),
// the PIN (VERIFY 81, BCD digits, 3 tries). The card's two-key triple DES keys compute the MAC over the
// 20-byte hash (ISO 9797-1 MAC algorithm 3, zero padding; READ RECORD with secure messaging returns
// 81 0C <record> 8E 08 <MAC>) and encipher message keys (INTERNAL AUTHENTICATE 00 88 00 83). Like a T=0 card
// it answers case 4 commands with 61xx and gives their data with GET RESPONSE. PIN, tries,
// counter, bank records and keys are kept in the state file.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Stubs.Cards
{
	public class DdvCard : VpcdCard
	{
		private const int MAX_TRIES = 3;
		private const int BNK_RECORDS = 5;
		private const int BNK_LENGTH = 88;
		private static readonly byte[] AID_DDV1 = { 0xD2, 0x76, 0x00, 0x00, 0x25, 0x48, 0x42, 0x02, 0x00 };

		private CardState m_aState;
		private bool m_fSelected;
		private bool m_fPinOK;
		private byte[] m_vbPending;

		public DdvCard(CardState aState)
		{
			m_aState = aState;
			if (!aState.Has("CID"))
			{
				Random aRandom = new Random();
				byte[] vbCID = new byte[12];
				aRandom.NextBytes(vbCID);
				aState.Set("CID", vbCID);
				aState.Set("PIN", "12345");
				aState.Set("PIN_TRIES", MAX_TRIES);
				aState.Set("SEQ", 0);
				aState.Set("KEYD", 1);
				aState.Set("AUTD", 1);
				byte[] vbKey = new byte[16];
				aRandom.NextBytes(vbKey);
				aState.Set("KEY_SIG", vbKey);
				aRandom.NextBytes(vbKey);
				aState.Set("KEY_ENC", vbKey);
				aState.Set("BNK1", _BankRecord("Stand-in Bank", "12345678", 2, "127.0.0.1", "280", "1234567890"));
			}
			Reset();
		}

		protected internal override void Reset()
		{
			m_aState.Load();
			m_fSelected = m_fPinOK = false;
			m_vbPending = null;
		}

		protected internal override byte[] Process(byte[] vbAPDU)
		{
			int nLe;
			byte[] vbData = Data(vbAPDU, out nLe);
			if (vbAPDU[1] == 0xC0)
			{
				// GET RESPONSE: the data of the last case 4 command
				byte[] vbPending = m_vbPending;
				m_vbPending = null;
				return vbPending == null ? Sw(0x6985) : Sw(SW_OK, vbPending);
			}
			m_vbPending = null;
			byte[] vbResponse = _Process(vbAPDU, vbData, nLe);
			if (vbData.Length > 0 && nLe >= 0 && vbResponse.Length > 2 && vbResponse[vbResponse.Length - 2] == 0x90)
			{
				// T=0: a case 4 command answers 61xx, the data follow with GET RESPONSE
				m_vbPending = new byte[vbResponse.Length - 2];
				Buffer.BlockCopy(vbResponse, 0, m_vbPending, 0, m_vbPending.Length);
				return Sw(0x6100 | m_vbPending.Length);
			}
			return vbResponse;
		}

		private byte[] _Process(byte[] vbAPDU, byte[] vbData, int nLe)
		{
			byte bCLA = vbAPDU[0], bINS = vbAPDU[1], bP1 = vbAPDU[2], bP2 = vbAPDU[3];
			if (bINS == 0xA4)
			{
				if (bP1 != 0x04)
					return Sw(0x6A86);
				m_fSelected = vbData.SequenceEqual(AID_DDV1);
				return Sw(m_fSelected ? SW_OK : 0x6A82);
			}
			if (!m_fSelected)
				return Sw(0x6986);
			switch (bINS)
			{
				case 0x20:
					return _Verify(bP2, vbData);
				case 0xB2:
					return bCLA == 0x08 ? _ReadMac(vbData) : _ReadRecord(bP1, bP2 >> 3);
				case 0xDC:
					return _UpdateRecord(bP1, bP2 >> 3, vbData);
				case 0xEE:
					// GET DATA B0 EE 80 02|03: key version of the signature / ciphering key
					if (bP2 == 0x02 || bP2 == 0x03)
						return Sw(SW_OK, new byte[] { (byte)m_aState.GetInt(bP2 == 0x02 ? "KEYD" : "AUTD") });
					return Sw(0x6A88);
				case 0x88:
					return _Encipher(bP2, vbData);
			}
			return Sw(0x6D00);
		}

		private byte[] _Verify(int nRef, byte[] vbData)
		{
			if (nRef != 0x81 || vbData.Length != 8)
				return Sw(0x6A80);
			int nTries = m_aState.GetInt("PIN_TRIES");
			if (nTries == 0)
				return Sw(0x6983);
			// 2L, BCD digits, F filler
			StringBuilder aPin = new StringBuilder();
			int nLength = vbData[0] & 0x0F;
			for (int n = 0; n < nLength && n < 14; n++)
				aPin.Append((char)('0' + ((vbData[1 + n / 2] >> ((n & 1) == 0 ? 4 : 0)) & 0x0F)));
			int nSW = Compare(m_aState, "PIN", aPin.ToString(), MAX_TRIES);
			m_fPinOK = nSW == SW_OK;
			return Sw(nSW);
		}

		private byte[] _ReadRecord(int nRecord, int nSFI)
		{
			byte[] vbRecord = null;
			if (nSFI == 0x19 && nRecord == 1)
				vbRecord = m_aState.GetBytes("CID");
			else if (!m_fPinOK)
				return Sw(0x6982);
			else if (nSFI == 0x1A && nRecord >= 1 && nRecord <= BNK_RECORDS)
				vbRecord = m_aState.GetBytes("BNK" + nRecord) ?? new byte[BNK_LENGTH];
			else if (nSFI == 0x1C && nRecord == 1)
			{
				int nSeq = m_aState.GetInt("SEQ");
				vbRecord = new byte[] { (byte)(nSeq >> 8), (byte)nSeq };
			}
			else if (nSFI == 0x1B && nRecord == 1)
				vbRecord = m_aState.GetBytes("MACREC") ?? new byte[12];
			return vbRecord == null ? Sw(0x6A83) : Sw(SW_OK, vbRecord);
		}

		private byte[] _UpdateRecord(int nRecord, int nSFI, byte[] vbData)
		{
			if (!m_fPinOK)
				return Sw(0x6982);
			if (nSFI == 0x1A && nRecord >= 1 && nRecord <= BNK_RECORDS && vbData.Length == BNK_LENGTH)
				m_aState.Set("BNK" + nRecord, vbData);
			else if (nSFI == 0x1C && nRecord == 1 && vbData.Length == 2)
				m_aState.Set("SEQ", (vbData[0] << 8) | vbData[1]);
			else if (nSFI == 0x1B && nRecord == 1 && vbData.Length == 12)
				m_aState.Set("MACREC", vbData);
			else
				return Sw(0x6A83);
			return Sw(SW_OK);
		}

		// READ RECORD of the MAC record with secure messaging: BA 0C B4 0A 87 08 <first 8 hash bytes> 96 01 00
		private byte[] _ReadMac(byte[] vbData)
		{
			if (!m_fPinOK)
				return Sw(0x6982);
			if (vbData.Length != 17 || vbData[0] != 0xBA || vbData[4] != 0x87 || vbData[5] != 0x08)
				return Sw(0x6988);
			byte[] vbRecord = m_aState.GetBytes("MACREC") ?? new byte[12];
			byte[] vbHash = new byte[24];
			Buffer.BlockCopy(vbData, 6, vbHash, 0, 8);
			Buffer.BlockCopy(vbRecord, 0, vbHash, 8, 12);
			byte[] vbMac = RetailMac(m_aState.GetBytes("KEY_SIG"), vbHash);
			byte[] vbAnswer = new byte[24];
			vbAnswer[0] = 0x81;
			vbAnswer[1] = 0x0C;
			Buffer.BlockCopy(vbRecord, 0, vbAnswer, 2, 12);
			vbAnswer[14] = 0x8E;
			vbAnswer[15] = 0x08;
			Buffer.BlockCopy(vbMac, 0, vbAnswer, 16, 8);
			return Sw(SW_OK, vbAnswer);
		}

		private byte[] _Encipher(int nKey, byte[] vbData)
		{
			if (!m_fPinOK)
				return Sw(0x6982);
			if (nKey != 0x83 || vbData.Length != 8)
				return Sw(0x6A80);
			using (ICryptoTransform aDes = _Ecb(new TripleDESCryptoServiceProvider(), m_aState.GetBytes("KEY_ENC")).CreateEncryptor())
				return Sw(SW_OK, aDes.TransformFinalBlock(vbData, 0, 8));
		}

		/// <summary>
		/// ISO 9797-1 MAC algorithm 3 (retail MAC): single DES CBC with the key's first half, the last block
		/// deciphered with the second half and enciphered with the first; the data a multiple of 8 bytes.
		/// </summary>
		public static byte[] RetailMac(byte[] vbKey, byte[] vbData)
		{
			byte[] vbK1 = new byte[8], vbK2 = new byte[8];
			Buffer.BlockCopy(vbKey, 0, vbK1, 0, 8);
			Buffer.BlockCopy(vbKey, 8, vbK2, 0, 8);
			byte[] vbBlock = new byte[8];
			using (ICryptoTransform aDes = _Ecb(new DESCryptoServiceProvider(), vbK1).CreateEncryptor())
			{
				for (int n = 0; n < vbData.Length; n += 8)
				{
					for (int i = 0; i < 8; i++)
						vbBlock[i] ^= vbData[n + i];
					vbBlock = aDes.TransformFinalBlock(vbBlock, 0, 8);
				}
			}
			using (ICryptoTransform aDes = _Ecb(new DESCryptoServiceProvider(), vbK2).CreateDecryptor())
				vbBlock = aDes.TransformFinalBlock(vbBlock, 0, 8);
			using (ICryptoTransform aDes = _Ecb(new DESCryptoServiceProvider(), vbK1).CreateEncryptor())
				return aDes.TransformFinalBlock(vbBlock, 0, 8);
		}

		/// <summary>DES or triple DES in ECB mode without padding, with the key given.</summary>
		private static SymmetricAlgorithm _Ecb(SymmetricAlgorithm aDes, byte[] vbKey)
		{
			aDes.Mode = CipherMode.ECB;
			aDes.Padding = PaddingMode.None;
			aDes.Key = vbKey;
			return aDes;
		}

		private static byte[] _BankRecord(string sName, string sBankCode, int nService, string sAddress, string sCountry, string sUserID)
		{
			byte[] vbRecord = new byte[BNK_LENGTH];
			_Put(vbRecord, 0, 20, sName);
			for (int n = 0; n < 4; n++)
				vbRecord[20 + n] = Convert.ToByte(sBankCode.Substring(2 * n, 2), 16);
			vbRecord[24] = (byte)nService;
			_Put(vbRecord, 25, 28, sAddress);
			_Put(vbRecord, 55, 3, sCountry);
			_Put(vbRecord, 58, 30, sUserID);
			return vbRecord;
		}

		private static void _Put(byte[] vbRecord, int nOffset, int nLength, string sValue)
		{
			for (int n = 0; n < nLength; n++)
				vbRecord[nOffset + n] = n < sValue.Length ? (byte)sValue[n] : (byte)0x20;
		}
	}
}
