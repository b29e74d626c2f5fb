// Stands in for a FinTS bank server: the RDH procedure (RSA-DES hybrid). The bank's RSA key pairs per profile
// version (generated on first use, kept in the data file) are handed out in HIISA; the user's keys arrive in
// HKSAK and are stored; requests are decrypted (session key RSA-encrypted for the bank, 2-key Triple DES CBC)
// and their signatures checked with the user's key. Replies go back unsigned and unencrypted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using System.Security.Cryptography;
using System.Xml;

namespace FinTSBank
{
	internal sealed partial class BankHost
	{
		/// <summary>
		/// The bank's key of a profile version and type (S signing, V ciphering):
		/// &lt;bankKey profile="10" type="S" number="1" version="1" modulus exponent d (base64)/&gt;.
		/// </summary>
		private XmlElement _BankKey(int nProfile, string sType)
		{
			foreach (XmlElement aKey in m_aData.Bank.SelectNodes("bankKey"))
				if (aKey.GetAttribute("profile") == nProfile.ToString() && aKey.GetAttribute("type") == sType)
					return aKey;
			using (RSACryptoServiceProvider aRSA = new RSACryptoServiceProvider(nProfile <= 1 ? 768 : 2048))
			{
				RSAParameters aParams = aRSA.ExportParameters(true);
				XmlElement aKey = m_aData.Add(m_aData.Bank, "bankKey", "profile", nProfile.ToString(), "type", sType,
					"number", "1", "version", "1", "modulus", Convert.ToBase64String(aParams.Modulus),
					"exponent", Convert.ToBase64String(aParams.Exponent), "d", Convert.ToBase64String(aParams.D));
				m_aData.Save();
				return aKey;
			}
		}

		private static int _SignatureOpMode(int nProfile)
		{
			// ISO 9796-1 (16), ISO 9796-2 (17), PKCS #1 (18), PSS (19)
			return nProfile <= 2 ? 16 : nProfile <= 5 ? 17 : nProfile == 8 ? 18 : 19;
		}

		private void _AnswerHKISA(BankRequest aReq, BankSegment aHKISA)
		{
			int nRef = aHKISA.SegNo;
			int nProfile = aHKISA.Version >= 3 ? aHKISA.GetInt(4, 2, 1) : 1;
			string sType = aHKISA.Get(aHKISA.Version >= 3 ? 5 : 4, 4);
			if (sType != "S" && sType != "V")
			{
				aReq.Status(nRef, 9210, "Schlüsselart unbekannt.", aHKISA.Version >= 3 ? "5,4" : "4,4");
				return;
			}
			XmlElement aKey = _BankKey(nProfile, sType);
			string sOpMode = sType == "S" ? _SignatureOpMode(nProfile).ToString() : (nProfile <= 5 ? "2" : "18");
			aReq.Data.Add(new BankSegment("HIISA", 3, nRef).Add("2").Add("224").Add("RDH", nProfile.ToString()).Add()
				.Add("280", m_aData.BankCode, m_aData.BankCode, sType, aKey.GetAttribute("number"), aKey.GetAttribute("version"))
				.Add(sType == "S" ? "6" : "5", sOpMode, "10", Convert.FromBase64String(aKey.GetAttribute("modulus")), "12",
					Convert.FromBase64String(aKey.GetAttribute("exponent")), "13"));
			aReq.Status(nRef, 20, "Auftrag ausgeführt.");
		}

		private void _AnswerHKSAK(BankRequest aReq, BankSegment aHKSAK)
		{
			// the user's key: <userKey type="S|V|D" number version profile modulus exponent/> in the customer
			int nRef = aHKSAK.SegNo;
			int nName = aHKSAK.Version >= 3 ? 5 : 4;
			byte[] vbModulus = aHKSAK.GetBinary(nName + 1, 4);
			string sType = aHKSAK.Get(nName, 4);
			if (vbModulus == null || (sType != "S" && sType != "V" && sType != "D"))
			{
				aReq.Status(nRef, 9210, "Schlüssel unvollständig.", (nName + 1).ToString());
				return;
			}
			XmlElement aKey = BankData.Child(aReq.Customer, "userKey", "type", sType) ?? m_aData.Add(aReq.Customer, "userKey", "type", sType);
			aKey.SetAttribute("number", aHKSAK.Get(nName, 5) ?? "1");
			aKey.SetAttribute("version", aHKSAK.Get(nName, 6) ?? "1");
			aKey.SetAttribute("profile", aHKSAK.Version >= 3 ? aHKSAK.Get(4, 2) : "1");
			aKey.SetAttribute("modulus", Convert.ToBase64String(vbModulus));
			aKey.SetAttribute("exponent", Convert.ToBase64String(aHKSAK.GetBinary(nName + 1, 6) ?? new byte[] { 1, 0, 1 }));
			m_aData.Save();
			aReq.Status(nRef, 20, "Schlüssel gespeichert.");
		}

		/// <summary>
		/// Decrypts the body of an RDH message: the session key from HNVSK (DEG 7: operation mode, key) with the
		/// bank's ciphering key, then the content of HNVSD with 2-key Triple DES CBC (zero IV, padding with
		/// zeros and a length byte).
		/// </summary>
		private byte[] _DecryptRdh(BankSegment aHNVSK, BankSegment aHNVSD)
		{
			XmlElement aKey = _BankKey(aHNVSK.GetInt(2, 2, 1), "V");
			BigInteger aN = _Number(Convert.FromBase64String(aKey.GetAttribute("modulus")));
			BigInteger aD = _Number(Convert.FromBase64String(aKey.GetAttribute("d")));
			byte[] vbBlock = _Bytes(BigInteger.ModPow(_Number(aHNVSK.GetBinary(7, 4)), aD, aN),
				Convert.FromBase64String(aKey.GetAttribute("modulus")).Length);
			byte[] vbSession = new byte[16];
			if (aHNVSK.GetInt(7, 2) == 18)
			{
				int nSeparator = Array.IndexOf(vbBlock, (byte)0, 2);
				if (vbBlock[0] != 0 || vbBlock[1] != 2 || nSeparator < 10 || vbBlock.Length - nSeparator - 1 != 16)
					throw new CryptographicException("Bad PKCS #1 session key block.");
				Buffer.BlockCopy(vbBlock, nSeparator + 1, vbSession, 0, 16);
			}
			else
				Buffer.BlockCopy(vbBlock, vbBlock.Length - 16, vbSession, 0, 16);

			byte[] vbCrypt = aHNVSD.GetBinary(2, 1);
			byte[] vbPlain;
			using (TripleDESCryptoServiceProvider aDES = new TripleDESCryptoServiceProvider())
			{
				aDES.Mode = CipherMode.CBC;
				aDES.Padding = PaddingMode.None;
				using (ICryptoTransform aDecryptor = aDES.CreateDecryptor(vbSession, new byte[8]))
					vbPlain = aDecryptor.TransformFinalBlock(vbCrypt, 0, vbCrypt.Length);
			}
			int nPad = vbPlain[vbPlain.Length - 1];
			if (nPad < 1 || nPad > 8)
				throw new CryptographicException("Bad padding.");
			Array.Resize(ref vbPlain, vbPlain.Length - nPad);
			return vbPlain;
		}

		/// <summary>
		/// Checks the RDH signature of a request: the user's key named in HNSHK (or, for the first submission of
		/// the user's keys, the key of the HKSAK in the same message) verifies the signature in HNSHA over the
		/// segments from HNSHK to the last order.
		/// </summary>
		private bool _CheckRdhSignature(BankRequest aReq, XmlElement aCust, BankSegment aHNSHK, BankSegment aHNSHA)
		{
			int nProfile = aHNSHK.GetInt(2, 2, 1);
			string sType = aHNSHK.Get(12, 4);
			XmlElement aKey = BankData.Child(aCust, "userKey", "type", sType == "D" ? "D" : "S");
			byte[] vbModulus = null, vbExponent = null;
			if (aKey != null && aKey.GetAttribute("number") == aHNSHK.Get(12, 5) && aKey.GetAttribute("version") == aHNSHK.Get(12, 6))
			{
				vbModulus = Convert.FromBase64String(aKey.GetAttribute("modulus"));
				vbExponent = Convert.FromBase64String(aKey.GetAttribute("exponent"));
			}
			else if (aKey == null)
			{
				BankSegment aHKSAK = aReq.Orders.Find(s => s.Type == "HKSAK" && s.Get(s.Version >= 3 ? 5 : 4, 4) == "S");
				if (aHKSAK != null)
				{
					vbModulus = aHKSAK.GetBinary(aHKSAK.Version >= 3 ? 6 : 5, 4);
					vbExponent = aHKSAK.GetBinary(aHKSAK.Version >= 3 ? 6 : 5, 6) ?? new byte[] { 1, 0, 1 };
				}
			}
			if (vbModulus == null)
			{
				aReq.Status(0, 9340, "Schlüssel des Benutzers unbekannt.");
				return false;
			}

			MemoryStream aSigned = new MemoryStream();
			aSigned.Write(aHNSHK.Raw, 0, aHNSHK.Raw.Length);
			foreach (BankSegment aOrder in aReq.Orders)
				aSigned.Write(aOrder.Raw, 0, aOrder.Raw.Length);
			byte[] vbHash;
			if (nProfile <= 5)
				vbHash = new RIPEMD160Managed().ComputeHash(aSigned.ToArray());
			else
			{
				vbHash = new SHA256Managed().ComputeHash(aSigned.ToArray());
				if (nProfile == 10)
					vbHash = new SHA256Managed().ComputeHash(vbHash);
			}

			BigInteger aN = _Number(vbModulus);
			byte[] vbSignature = aHNSHA.GetBinary(3, 1);
			BigInteger aS = vbSignature != null ? _Number(vbSignature) : BigInteger.Zero;
			bool fOk = false;
			if (!aS.IsZero && aS < aN)
			{
				BigInteger aJ = BigInteger.ModPow(aS, _Number(vbExponent), aN);
				fOk = _CheckEncoded(_Bytes(aJ, vbModulus.Length), vbHash, nProfile, aN) ||
					(nProfile <= 2 && _CheckEncoded(_Bytes(aN - aJ, vbModulus.Length), vbHash, nProfile, aN));
			}
			if (!fOk)
			{
				aReq.Status(0, 9340, "Signatur ungültig.");
				return false;
			}
			return true;
		}

		private static bool _CheckEncoded(byte[] vbEncoded, byte[] vbHash, int nProfile, BigInteger aN)
		{
			int nOpMode = _SignatureOpMode(nProfile);
			if (nOpMode == 16)
				return _Equal(vbEncoded, _EncodeIso9796(vbHash, aN, vbEncoded.Length));
			if (nOpMode == 18)
			{
				byte[] vbPrefix = { 0x30, 0x31, 0x30, 0x0D, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x01, 0x05, 0x00, 0x04, 0x20 };
				byte[] vbBlock = new byte[vbEncoded.Length];
				vbBlock[1] = 1;
				for (int i = 2; i < vbBlock.Length - vbPrefix.Length - vbHash.Length - 1; i++)
					vbBlock[i] = 0xFF;
				Buffer.BlockCopy(vbPrefix, 0, vbBlock, vbBlock.Length - vbPrefix.Length - vbHash.Length, vbPrefix.Length);
				Buffer.BlockCopy(vbHash, 0, vbBlock, vbBlock.Length - vbHash.Length, vbHash.Length);
				return _Equal(vbEncoded, vbBlock);
			}
			return nOpMode == 19 && _CheckPss(vbEncoded, vbHash, aN);
		}

		private static byte[] _EncodeIso9796(byte[] vbHash, BigInteger aN, int nModulusBytes)
		{
			// ISO/IEC 9796-1: the hash repeated and interleaved with its shadow nibbles, as the customer system signs
			byte[] vbShadow = { 0xE, 0x3, 0x5, 0x8, 0x9, 0x4, 0x2, 0xF, 0x0, 0xD, 0xB, 0x6, 0x7, 0xA, 0xC, 0x1 };
			int nBits = _BitLength(aN);
			byte[] vbBlock = new byte[(nBits + 7) / 8];
			int nZ = vbHash.Length, nT = (nBits + 13) / 16, nLen = vbBlock.Length;
			for (int i = 0; i < nT; i += nZ)
			{
				if (i > nT - nZ)
					Buffer.BlockCopy(vbHash, nZ - (nT - i), vbBlock, nLen - nT, nT - i);
				else
					Buffer.BlockCopy(vbHash, 0, vbBlock, nLen - (i + nZ), nZ);
			}
			for (int i = nLen - 2 * nT; i != nLen; i += 2)
			{
				byte b = vbBlock[nLen - nT + i / 2];
				vbBlock[i] = (byte)((vbShadow[b >> 4] << 4) | vbShadow[b & 0x0F]);
				vbBlock[i + 1] = b;
			}
			vbBlock[nLen - 2 * nZ] ^= 1;
			vbBlock[nLen - 1] = (byte)((vbBlock[nLen - 1] << 4) | 0x06);
			int nMaxBit = 8 - (nBits - 1) % 8;
			if (nMaxBit != 8)
			{
				vbBlock[0] &= (byte)(0xFF >> nMaxBit);
				vbBlock[0] |= (byte)(0x80 >> nMaxBit);
			}
			else
			{
				vbBlock[0] = 0;
				vbBlock[1] |= 0x80;
			}
			byte[] vbEncoded = new byte[nModulusBytes];
			Buffer.BlockCopy(vbBlock, 0, vbEncoded, nModulusBytes - nLen, nLen);
			return vbEncoded;
		}

		private static bool _CheckPss(byte[] vbEncoded, byte[] vbHash, BigInteger aN)
		{
			// EMSA-PSS with SHA-256, MGF1 with SHA-256, salt as long as the hash
			int nHLen = vbHash.Length, nEmBits = _BitLength(aN) - 1, nEmLen = (nEmBits + 7) / 8;
			for (int i = 0; i < vbEncoded.Length - nEmLen; i++)
				if (vbEncoded[i] != 0)
					return false;
			byte[] vbEM = new byte[nEmLen];
			Buffer.BlockCopy(vbEncoded, vbEncoded.Length - nEmLen, vbEM, 0, nEmLen);
			byte bTopMask = (byte)(0xFF >> (8 * nEmLen - nEmBits));
			if (nEmLen < 2 * nHLen + 2 || vbEM[nEmLen - 1] != 0xBC || (vbEM[0] & ~bTopMask) != 0)
				return false;
			int nDBLen = nEmLen - nHLen - 1;
			byte[] vbH = new byte[nHLen];
			Buffer.BlockCopy(vbEM, nDBLen, vbH, 0, nHLen);
			SHA256 aSha = new SHA256Managed();
			int nDone = 0;
			for (int nCounter = 0; nDone < nDBLen; nCounter++)
			{
				byte[] vbSeed = new byte[nHLen + 4];
				Buffer.BlockCopy(vbH, 0, vbSeed, 0, nHLen);
				vbSeed[nHLen] = (byte)(nCounter >> 24);
				vbSeed[nHLen + 1] = (byte)(nCounter >> 16);
				vbSeed[nHLen + 2] = (byte)(nCounter >> 8);
				vbSeed[nHLen + 3] = (byte)nCounter;
				foreach (byte b in aSha.ComputeHash(vbSeed))
					if (nDone < nDBLen)
						vbEM[nDone++] ^= b;
			}
			vbEM[0] &= bTopMask;
			for (int i = 0; i < nDBLen - nHLen - 1; i++)
				if (vbEM[i] != 0)
					return false;
			if (vbEM[nDBLen - nHLen - 1] != 1)
				return false;
			byte[] vbInput = new byte[8 + 2 * nHLen];
			Buffer.BlockCopy(vbHash, 0, vbInput, 8, nHLen);
			Buffer.BlockCopy(vbEM, nDBLen - nHLen, vbInput, 8 + nHLen, nHLen);
			return _Equal(vbH, aSha.ComputeHash(vbInput));
		}

		private static BigInteger _Number(byte[] vbBigEndian)
		{
			byte[] vb = new byte[vbBigEndian.Length + 1];
			for (int i = 0; i < vbBigEndian.Length; i++)
				vb[i] = vbBigEndian[vbBigEndian.Length - 1 - i];
			return new BigInteger(vb);
		}

		private static byte[] _Bytes(BigInteger aValue, int nLength)
		{
			byte[] vbLittle = aValue.ToByteArray();
			byte[] vb = new byte[nLength];
			for (int i = 0; i < nLength && i < vbLittle.Length; i++)
				vb[nLength - 1 - i] = vbLittle[i];
			return vb;
		}

		private static int _BitLength(BigInteger aValue)
		{
			int nBits = 0;
			for (; !aValue.IsZero; aValue >>= 1)
				nBits++;
			return nBits;
		}

		private static bool _Equal(byte[] vbA, byte[] vbB)
		{
			if (vbA.Length != vbB.Length)
				return false;
			for (int i = 0; i < vbA.Length; i++)
				if (vbA[i] != vbB[i])
					return false;
			return true;
		}
	}
}
