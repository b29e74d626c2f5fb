// Stand-in for a ZKA signature card (a German banking signature card, as Galvira.SmartCard.Zka.ZkaSigApi
// drives it): MF with EF_ID 0003; DF_SIG (AID D27600006601) with EF_SSD 1F00, the public keys
// EF 0E04/0E02/0E03, the key usage counters EF_KEYD 0013 (records 1-3, DO 91), the CSA password
// (reference 03, ASCII) and the signature PIN (reference 81, format 2 PIN block) with retry counters,
// usable once SE 1 is restored after reset (MSE RESTORE 00 22 F3 01);
// DF_NOTEPAD (AID D2760000254E500100) with 10 records under SFI 1A. Signatures (PSO HASH + PSO COMPUTE
// DIGITAL SIGNATURE, PKCS #1 v1.5 over SHA-1 or RIPEMD-160), INTERNAL AUTHENTICATE and PSO DECIPHER are
// computed with the card's RSA keys. READ BINARY beyond the end answers 6Cxx (the exact Le). PINs, counters,
// keys and notepad are kept in the state file.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Stubs.Cards
{
	public class ZkaCard : VpcdCard
	{
		private const int MAX_TRIES = 3;
		private const int NOTEPAD_RECORDS = 10;
		private static readonly byte[] AID_SIG = { 0xD2, 0x76, 0x00, 0x00, 0x66, 0x01 };
		private static readonly byte[] AID_NOTEPAD = { 0xD2, 0x76, 0x00, 0x00, 0x25, 0x4E, 0x50, 0x01, 0x00 };
		private static readonly byte[] DIGEST_SHA1 = { 0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2B, 0x0E, 0x03, 0x02, 0x1A, 0x05, 0x00, 0x04, 0x14 };
		private static readonly byte[] DIGEST_RIPEMD160 = { 0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2B, 0x24, 0x03, 0x02, 0x01, 0x05, 0x00, 0x04, 0x14 };

		// EF_SSD: config AA (87 = 1C 20, 80 = MSE SET for decipher with key 83), one SE template A4 per signature algorithm
		private static readonly byte[] SSD = {
			0xAA, 0x11, 0x87, 0x02, 0x1C, 0x20, 0x80, 0x0B, 0x00, 0x22, 0x41, 0xB8, 0x06, 0x84, 0x01, 0x83, 0x80, 0x01, 0x02,
			0xA4, 0x06, 0x84, 0x01, 0x81, 0x81, 0x01, 0x12,
			0xA4, 0x06, 0x84, 0x01, 0x81, 0x81, 0x01, 0x22 };

		private CardState m_aState;
		private CardRsa[] m_vaKeys;			// DS, AUT, KE

		// volatile state
		private string m_sDF;
		private int m_nEF;
		private int m_nSE;
		private bool m_fPinOK;
		private bool m_fCsaOK;
		private int m_nHashAlg;
		private int m_nSigAlg;
		private int m_nKey;
		private byte[] m_vbHash;

		public ZkaCard(CardState aState)
		{
			m_aState = aState;
			if (!aState.Has("ID"))
			{
				byte[] vbID = new byte[10];
				new Random().NextBytes(vbID);
				vbID[0] = 0x67;
				vbID[1] = 0x28;
				aState.Set("ID", vbID);
				aState.Set("PIN", "123456");
				aState.Set("PIN_TRIES", MAX_TRIES);
				aState.Set("CSA", "12345678");
				aState.Set("CSA_TRIES", MAX_TRIES);
				for (int n = 1; n <= 3; n++)
					aState.Set("COUNTER" + n, 0);
			}
			m_vaKeys = new CardRsa[] {
				new CardRsa(aState, "KEY_DS", 2048), new CardRsa(aState, "KEY_AUT", 2048), new CardRsa(aState, "KEY_KE", 2048) };
			Reset();
		}

		protected internal override void Reset()
		{
			m_aState.Load();
			m_sDF = "MF";
			m_nEF = -1;
			m_nSE = 0;
			m_fPinOK = m_fCsaOK = false;
			m_nHashAlg = m_nSigAlg = m_nKey = 0;
			m_vbHash = null;
		}

		protected internal override byte[] Process(byte[] vbAPDU)
		{
			int nLe;
			byte[] vbData = Data(vbAPDU, out nLe);
			// The CLA byte vbAPDU[0] is never read, so the secure messaging and command chaining
			// bits that ISO 7816-4 defines in CLA have no effect in this stub, and an unsupported
			// class is never answered with 6E00.
			byte bP1 = vbAPDU[2], bP2 = vbAPDU[3];
			switch (vbAPDU[1])
			{
				// P2 is not passed on, so SELECT here returns a status word and no data, whereas
				// under ISO 7816-4 a P2 asking for FCI or FCP makes the card return that template.
				case 0xA4: return _Select(bP1, vbData);
				// Under ISO 7816-4 a set bit 8 of P1 makes bits 5 to 1 a short EF identifier and
				// P2 the offset. This stub masks bit 8 off instead, reads the rest of P1 as the
				// high byte of a 15-bit offset, and always reads the currently selected EF.
				case 0xB0: return _ReadBinary(((bP1 & 0x7F) << 8) | bP2, nLe);
				case 0xB2: return _ReadRecord(bP1, bP2);
				case 0xDC: return _UpdateRecord(bP1, bP2, vbData);
				case 0x20: return _Verify(bP2, vbData, null);
				case 0x24: return _Verify(bP2, vbData, vbData);
				case 0x22: return _Mse(bP1, bP2, vbData);
				case 0x2A: return _Pso(bP1, bP2, vbData);
				case 0x88: return _InternalAuthenticate(vbData);
			}
			return Sw(0x6D00);
		}

		private byte[] _Select(byte bP1, byte[] vbData)
		{
			if (bP1 == 0x00 && (vbData.Length == 0 || vbData.Length == 2 && vbData[0] == 0x3F && vbData[1] == 0x00))
			{
				m_sDF = "MF";
				m_nEF = -1;
				return Sw(SW_OK);
			}
			if (bP1 == 0x04)
			{
				string sDF = vbData.SequenceEqual(AID_SIG) ? "SIG" : vbData.SequenceEqual(AID_NOTEPAD) ? "NP" : null;
				if (sDF == null)
					return Sw(0x6A82);
				m_sDF = sDF;
				m_nEF = -1;
				return Sw(SW_OK);
			}
			if (bP1 == 0x02 && vbData.Length == 2)
			{
				int nFID = (vbData[0] << 8) | vbData[1];
				bool fFound = m_sDF == "MF" ? nFID == 0x0003
					: m_sDF == "SIG" && (nFID == 0x1F00 || nFID == 0x0013 || _KeyOfFile(nFID) >= 0);
				if (!fFound)
					return Sw(0x6A82);
				m_nEF = nFID;
				return Sw(SW_OK);
			}
			return Sw(0x6A86);
		}

		private byte[] _ReadBinary(int nOffset, int nLe)
		{
			byte[] vbFile;
			if (m_sDF == "SIG" && m_nEF == 0x1F00)
				vbFile = SSD;
			else if (m_sDF == "SIG" && _KeyOfFile(m_nEF) >= 0)
				vbFile = _PublicKeyFile(m_vaKeys[_KeyOfFile(m_nEF)]);
			else
				return Sw(m_nEF < 0 ? 0x6986 : 0x6981);
			if (nOffset >= vbFile.Length)
				return Sw(0x6B00);
			int nLength = Math.Min(nLe < 0 ? 256 : nLe, vbFile.Length - nOffset);
			if (nLength < nLe)
				return Sw(0x6C00 | nLength);			// wrong Le: this many bytes are there
			byte[] vbPart = new byte[nLength];
			Buffer.BlockCopy(vbFile, nOffset, vbPart, 0, nLength);
			return Sw(SW_OK, vbPart);
		}

		private byte[] _ReadRecord(int nRecord, int nP2)
		{
			byte[] vbRecord = null;
			if (nP2 == 0x04 && m_sDF == "MF" && m_nEF == 0x0003 && nRecord == 1)
				vbRecord = m_aState.GetBytes("ID");
			else if (nP2 == 0x04 && m_sDF == "SIG" && m_nEF == 0x0013 && nRecord >= 1 && nRecord <= 3)
			{
				int nCount = m_aState.GetInt("COUNTER" + nRecord);
				vbRecord = new byte[] { 0x91, 0x02, (byte)(nCount >> 8), (byte)nCount };
			}
			else if (nP2 == 0xD4 && m_sDF == "NP" && nRecord >= 1 && nRecord <= NOTEPAD_RECORDS)
			{
				vbRecord = m_aState.GetBytes("NOTEPAD" + nRecord);
				if (vbRecord == null)
					return Sw(0x6A83);
			}
			else if (nP2 != 0x04 && nP2 != 0xD4)
				return Sw(0x6A86);
			if (vbRecord == null)
				return Sw(m_nEF < 0 && nP2 == 0x04 ? 0x6986 : 0x6A83);
			return Sw(SW_OK, vbRecord);
		}

		private byte[] _UpdateRecord(int nRecord, int nP2, byte[] vbData)
		{
			if (nP2 != 0xD4 || m_sDF != "NP")
				return Sw(0x6982);
			if (nRecord < 1 || nRecord > NOTEPAD_RECORDS)
				return Sw(0x6A83);
			m_aState.Set("NOTEPAD" + nRecord, vbData);
			return Sw(SW_OK);
		}

		// VERIFY (vbChange null) or CHANGE REFERENCE DATA of the CSA password (03) or the signature PIN (81)
		private byte[] _Verify(int nRef, byte[] vbData, byte[] vbChange)
		{
			string sName = nRef == 0x03 ? "CSA" : nRef == 0x81 ? "PIN" : null;
			if (sName == null || nRef == 0x81 && m_sDF != "SIG")
				return Sw(0x6A88);
			if (m_nSE != 1)
				return Sw(0x6985);				// the password access rules are those of SE 1
			int nTries = m_aState.GetInt(sName + "_TRIES");
			string sStored = m_aState.Get(sName);
			if (vbChange == null && vbData.Length == 0)
			{
				bool fOK = nRef == 0x03 ? m_fCsaOK : m_fPinOK;
				return Sw(nTries == 0 ? 0x6983 : fOK ? SW_OK : 0x63C0 | nTries);
			}
			if (nTries == 0)
				return Sw(0x6983);

			string sOld, sNew = null;
			if (nRef == 0x81)
			{
				if (vbData.Length != (vbChange == null ? 8 : 16))
					return Sw(0x6700);
				sOld = _Format2(vbData, 0);
				if (vbChange != null)
					sNew = _Format2(vbData, 8);
				if (sOld == null || vbChange != null && sNew == null)
					return Sw(0x6A80);
			}
			else
			{
				int nOld = vbChange == null ? vbData.Length : Math.Min(sStored.Length, vbData.Length);
				sOld = Encoding.ASCII.GetString(vbData, 0, nOld);
				if (vbChange != null)
				{
					sNew = Encoding.ASCII.GetString(vbData, nOld, vbData.Length - nOld);
					if (sNew.Length < 6 || sNew.Length > 8)
						return Sw(0x6A80);
				}
			}

			int nSW = Compare(m_aState, sName, sOld, MAX_TRIES);
			if (nSW == SW_OK && sNew != null)
				m_aState.Set(sName, sNew);
			_SetVerified(nRef, nSW == SW_OK);
			return Sw(nSW);
		}

		private byte[] _Mse(int nP1, int nP2, byte[] vbData)
		{
			if (nP1 == 0xF3)
			{
				if (nP2 != 0x01)
					return Sw(0x6A88);
				m_nSE = nP2;
				m_nHashAlg = m_nSigAlg = m_nKey = 0;
				return Sw(SW_OK);
			}
			if (nP1 != 0x41)
				return Sw(0x6A86);
			// CRT: 80 01 algorithm, 84 01 key reference
			int nAlg = -1, nKeyRef = -1;
			for (int n = 0; n + 1 < vbData.Length; n += 2 + vbData[n + 1])
			{
				if (vbData[n + 1] == 1 && n + 2 < vbData.Length)
				{
					if (vbData[n] == 0x80) nAlg = vbData[n + 2];
					if (vbData[n] == 0x84) nKeyRef = vbData[n + 2];
				}
			}
			switch (nP2)
			{
				case 0xAA:
					if (nAlg != 0x10 && nAlg != 0x20)
						return Sw(0x6A80);
					m_nHashAlg = nAlg;
					m_vbHash = null;
					return Sw(SW_OK);
				case 0xB6:
					if (nAlg != 0x12 && nAlg != 0x22)
						return Sw(0x6A80);
					m_nSigAlg = nAlg;
					return Sw(SW_OK);
				case 0xA4:
					if (nKeyRef != 0x82)
						return Sw(0x6A88);
					m_nKey = 1;
					return Sw(SW_OK);
				case 0xB8:
					if (nKeyRef != 0x83)
						return Sw(0x6A88);
					m_nKey = 2;
					return Sw(SW_OK);
			}
			return Sw(0x6A86);
		}

		private byte[] _Pso(int nP1, int nP2, byte[] vbData)
		{
			if (nP1 == 0x90 && nP2 == 0xA0)
			{
				// PSO HASH: 90 L hash
				if (m_nHashAlg == 0)
					return Sw(0x6985);
				if (vbData.Length != 22 || vbData[0] != 0x90 || vbData[1] != 20)
					return Sw(0x6A80);
				m_vbHash = new byte[20];
				Buffer.BlockCopy(vbData, 2, m_vbHash, 0, 20);
				return Sw(SW_OK);
			}
			if (nP1 == 0x9E && nP2 == 0x9A)
			{
				// PSO COMPUTE DIGITAL SIGNATURE over the hash, with the signature PIN verified
				if (!m_fPinOK)
					return Sw(0x6982);
				if (m_vbHash == null || m_nSigAlg == 0 || (m_nSigAlg & 0xF0) != m_nHashAlg)
					return Sw(0x6985);
				byte[] vbPrefix = m_nHashAlg == 0x10 ? DIGEST_SHA1 : DIGEST_RIPEMD160;
				byte[] vbDigestInfo = new byte[vbPrefix.Length + 20];
				Buffer.BlockCopy(vbPrefix, 0, vbDigestInfo, 0, vbPrefix.Length);
				Buffer.BlockCopy(m_vbHash, 0, vbDigestInfo, vbPrefix.Length, 20);
				m_vbHash = null;
				byte[] vbSignature = m_vaKeys[0].SignPkcs1(vbDigestInfo);
				_Count(1);
				return Sw(SW_OK, vbSignature);
			}
			if (nP1 == 0x80 && nP2 == 0x86)
			{
				// PSO DECIPHER: padding indicator 81, then the crypttext
				if (!m_fPinOK)
					return Sw(0x6982);
				if (m_nKey != 2)
					return Sw(0x6985);
				if (vbData.Length < 2 || vbData[0] != 0x81)
					return Sw(0x6A80);
				byte[] vbCrypt = new byte[vbData.Length - 1];
				Buffer.BlockCopy(vbData, 1, vbCrypt, 0, vbCrypt.Length);
				byte[] vbPlain;
				try
				{
					vbPlain = m_vaKeys[2].DecryptPkcs1(vbCrypt);
				}
				catch (CryptographicException)
				{
					return Sw(0x6A80);
				}
				_Count(3);
				return Sw(SW_OK, vbPlain);
			}
			return Sw(0x6A86);
		}

		private byte[] _InternalAuthenticate(byte[] vbData)
		{
			if (m_nKey != 1)
				return Sw(0x6985);
			if (vbData.Length == 0 || vbData.Length > m_vaKeys[1].Modulus.Length - 11)
				return Sw(0x6700);
			byte[] vbSignature = m_vaKeys[1].SignPkcs1(vbData);
			_Count(2);
			return Sw(SW_OK, vbSignature);
		}

		private void _Count(int nRecord)
		{
			m_aState.Set("COUNTER" + nRecord, m_aState.GetInt("COUNTER" + nRecord) + 1);
		}

		private void _SetVerified(int nRef, bool fOK)
		{
			if (nRef == 0x03)
				m_fCsaOK = fOK;
			else
				m_fPinOK = fOK;
		}

		private static int _KeyOfFile(int nFID)
		{
			return nFID == 0x0E04 ? 0 : nFID == 0x0E02 ? 1 : nFID == 0x0E03 ? 2 : -1;
		}

		// public key EF: 81 82 LL LL modulus, 82 82 LL LL exponent
		private static byte[] _PublicKeyFile(CardRsa aKey)
		{
			byte[] vbN = aKey.Modulus, vbE = aKey.Exponent;
			byte[] vbFile = new byte[8 + vbN.Length + vbE.Length];
			vbFile[0] = 0x81;
			vbFile[1] = 0x82;
			vbFile[2] = (byte)(vbN.Length >> 8);
			vbFile[3] = (byte)vbN.Length;
			Buffer.BlockCopy(vbN, 0, vbFile, 4, vbN.Length);
			int n = 4 + vbN.Length;
			vbFile[n] = 0x82;
			vbFile[n + 1] = 0x82;
			vbFile[n + 2] = (byte)(vbE.Length >> 8);
			vbFile[n + 3] = (byte)vbE.Length;
			Buffer.BlockCopy(vbE, 0, vbFile, n + 4, vbE.Length);
			return vbFile;
		}

		// format 2 PIN block 2L digits F..F -> the digits, null if malformed
		private static string _Format2(byte[] vbData, int nOffset)
		{
			int nLength = vbData[nOffset] & 0x0F;
			if ((vbData[nOffset] & 0xF0) != 0x20 || nLength < 4 || nLength > 12)
				return null;
			StringBuilder aPin = new StringBuilder();
			for (int n = 0; n < 14; n++)
			{
				int nNibble = (vbData[nOffset + 1 + n / 2] >> ((n & 1) == 0 ? 4 : 0)) & 0x0F;
				if (n < nLength ? nNibble > 9 : nNibble != 0x0F)
					return null;
				if (n < nLength)
					aPin.Append((char)('0' + nNibble));
			}
			return aPin.ToString();
		}
	}
}
