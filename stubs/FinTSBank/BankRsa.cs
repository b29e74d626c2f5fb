// Stands in for a FinTS bank server: the bank's RSA side of the RDH procedures, written apart from the SDK
// over System.Numerics.BigInteger: key pairs, signature check (ISO 9796-1, PKCS #1 v1.5, PSS), the message
// key transport (zero padding, PKCS #1 type 2) and 2-key Triple DES in CBC mode with a zero IV.
using System;
using System.Numerics;
using System.Security.Cryptography;

namespace FinTSBank
{
	/// <summary>
	/// An RSA key of the bank (with private exponent) or of a customer (public only).
	/// </summary>
	internal sealed class BankRsa
	{
		/// <summary>Modulus n.</summary>
		public BigInteger N;
		/// <summary>Public exponent e.</summary>
		public BigInteger E;
		/// <summary>Private exponent d (zero for a public key).</summary>
		public BigInteger D;

		/// <summary>Length of the modulus in bytes.</summary>
		public int Length { get { return (_BitLength(N) + 7) / 8; } }

		/// <summary>
		/// Generates a key pair with e = 65537.
		/// </summary>
		public static BankRsa Generate(int nBits)
		{
			using (RSACryptoServiceProvider aRsa = new RSACryptoServiceProvider(nBits))
			{
				RSAParameters aParams = aRsa.ExportParameters(true);
				return new BankRsa { N = FromBytes(aParams.Modulus), E = FromBytes(aParams.Exponent), D = FromBytes(aParams.D) };
			}
		}

		/// <summary>Big-endian unsigned bytes to a number.</summary>
		public static BigInteger FromBytes(byte[] vb)
		{
			byte[] vbLE = new byte[vb.Length + 1];
			for (int i = 0; i < vb.Length; i++)
				vbLE[i] = vb[vb.Length - 1 - i];
			return new BigInteger(vbLE);
		}

		/// <summary>A number to big-endian bytes of the given length (0: minimal length).</summary>
		public static byte[] ToBytes(BigInteger n, int nLength)
		{
			byte[] vbLE = n.ToByteArray();
			int nUsed = vbLE.Length;
			while (nUsed > 1 && vbLE[nUsed - 1] == 0)
				nUsed--;
			if (nLength == 0)
				nLength = nUsed;
			byte[] vb = new byte[nLength];
			for (int i = 0; i < nUsed && i < nLength; i++)
				vb[nLength - 1 - i] = vbLE[i];
			return vb;
		}

		/// <summary>
		/// Checks a signature over a hash value for an operation mode of FinTS
		/// (16 ISO 9796-1 for RDH-2, 18 PKCS #1 v1.5 over SHA-256 for RDH-8, 19 PSS for RDH-10); sHash names the digest of the hash value.
		/// </summary>
		public bool Verify(int nOpMode, string sHash, byte[] vbHash, byte[] vbSignature)
		{
			BigInteger aS = FromBytes(vbSignature);
			if (aS.IsZero || aS >= N)
				return false;
			BigInteger aJ = BigInteger.ModPow(aS, E, N);
			switch (nOpMode)
			{
			case 16:
				byte[] vbExpected = _EncodeIso9796(vbHash);
				return _Equal(ToBytes(aJ, Length), vbExpected) || _Equal(ToBytes(N - aJ, Length), vbExpected);
			case 18:
				return _Equal(ToBytes(aJ, Length), _EncodePkcs1(vbHash));
			case 19:
				return _CheckPss(sHash, vbHash, ToBytes(aJ, Length));
			}
			return false;
		}

		/// <summary>
		/// Recovers a message key sent to this key (2 zero padding, 18 PKCS #1 type 2).
		/// </summary>
		public byte[] DecryptKey(int nOpMode, byte[] vbCrypt)
		{
			byte[] vbBlock = ToBytes(BigInteger.ModPow(FromBytes(vbCrypt), D, N), Length);
			byte[] vbKey = new byte[16];
			if (nOpMode == 18)
			{
				int nSep = Array.IndexOf(vbBlock, (byte)0, 2);
				if (vbBlock[0] != 0 || vbBlock[1] != 2 || nSep < 10 || vbBlock.Length - nSep - 1 != 16)
					throw new CryptographicException("Message key block is not PKCS #1 type 2.");
			}
			Buffer.BlockCopy(vbBlock, vbBlock.Length - 16, vbKey, 0, 16);
			return vbKey;
		}

		/// <summary>
		/// Sends a message key to this (public) key: 2 zero padding, 18 PKCS #1 type 2.
		/// </summary>
		public byte[] EncryptKey(int nOpMode, byte[] vbKey)
		{
			byte[] vbBlock = new byte[Length];
			Buffer.BlockCopy(vbKey, 0, vbBlock, vbBlock.Length - vbKey.Length, vbKey.Length);
			if (nOpMode == 18)
			{
				vbBlock[1] = 2;
				byte[] vbRandom = new byte[1];
				using (RandomNumberGenerator aRandom = RandomNumberGenerator.Create())
					for (int i = 2; i < vbBlock.Length - vbKey.Length - 1; i++)
					{
						do
							aRandom.GetBytes(vbRandom);
						while (vbRandom[0] == 0);
						vbBlock[i] = vbRandom[0];
					}
			}
			return ToBytes(BigInteger.ModPow(FromBytes(vbBlock), E, N), Length);
		}

		/// <summary>
		/// Encrypts with a new 2-key Triple DES message key (CBC, zero IV) after the FinTS padding;
		/// returns the key and the encrypted data.
		/// </summary>
		public static byte[] EncryptData(byte[] vbData, out byte[] vbKey)
		{
			byte[] vbPadded = new byte[(vbData.Length + 8) & ~7];
			Buffer.BlockCopy(vbData, 0, vbPadded, 0, vbData.Length);
			vbPadded[vbPadded.Length - 1] = (byte)(vbPadded.Length - vbData.Length);
			vbKey = new byte[16];
			using (RandomNumberGenerator aRandom = RandomNumberGenerator.Create())
				do
					aRandom.GetBytes(vbKey);
				while (TripleDES.IsWeakKey(vbKey));
			using (TripleDES aDes = TripleDES.Create())
			{
				aDes.Mode = CipherMode.CBC;
				aDes.Padding = PaddingMode.None;
				using (ICryptoTransform aEncryptor = aDes.CreateEncryptor(vbKey, new byte[8]))
					return aEncryptor.TransformFinalBlock(vbPadded, 0, vbPadded.Length);
			}
		}

		/// <summary>
		/// Decrypts 2-key Triple DES (CBC, zero IV), then removes the FinTS padding
		/// (zero bytes, the last byte giving their count); returns the plain data.
		/// </summary>
		public static byte[] DecryptData(byte[] vbKey, byte[] vbData)
		{
			byte[] vbPlain;
			using (TripleDES aDes = TripleDES.Create())
			{
				aDes.Mode = CipherMode.CBC;
				aDes.Padding = PaddingMode.None;
				using (ICryptoTransform aDecryptor = aDes.CreateDecryptor(vbKey, new byte[8]))
					vbPlain = aDecryptor.TransformFinalBlock(vbData, 0, vbData.Length);
			}
			int nPad = vbPlain.Length > 0 ? vbPlain[vbPlain.Length - 1] : 0;
			if (nPad < 1 || nPad > 8)
				throw new CryptographicException("Bad padding of the encrypted data.");
			byte[] vbResult = new byte[vbPlain.Length - nPad];
			Buffer.BlockCopy(vbPlain, 0, vbResult, 0, vbResult.Length);
			return vbResult;
		}

		/// <summary>
		/// Computes a hash named by its FinTS code (999 RIPEMD-160, 3 SHA-256, 6 SHA-256 twice).
		/// </summary>
		public static byte[] Hash(int nFinHash, byte[] vbData, int nOffset, int nLength)
		{
			switch (nFinHash)
			{
			case 999:
				using (RIPEMD160 aHash = new RIPEMD160Managed())
					return aHash.ComputeHash(vbData, nOffset, nLength);
			case 3:
				using (SHA256 aHash = SHA256.Create())
					return aHash.ComputeHash(vbData, nOffset, nLength);
			case 6:
				using (SHA256 aHash = SHA256.Create())
					return aHash.ComputeHash(aHash.ComputeHash(vbData, nOffset, nLength));
			}
			throw new CryptographicException("Hash algorithm " + nFinHash + " not supported.");
		}

		private byte[] _EncodeIso9796(byte[] vbHash)
		{
			// ISO/IEC 9796-1: the hash repeated, interleaved with its shadow bytes, padding
			// indicator r = 1 in the last hash byte's shadow, 6 as the last nibble, top bit of k - 1 bits set
			int nBits = _BitLength(N);
			int nLen = (nBits + 7) / 8;
			byte[] vb = new byte[nLen];
			int nZ = vbHash.Length, nT = (nBits + 13) / 16;
			for (int i = 0; i < nT; i++)
				vb[nLen - 1 - i] = vbHash[nZ - 1 - i % nZ];
			for (int i = nLen - 2 * nT; i != nLen; i += 2)
			{
				byte b = vb[nLen - nT + i / 2];
				vb[i] = (byte)((s_vbShadow[b >> 4] << 4) | s_vbShadow[b & 0x0F]);
				vb[i + 1] = b;
			}
			vb[nLen - 2 * nZ] ^= 1;
			vb[nLen - 1] = (byte)((vb[nLen - 1] << 4) | 0x06);
			int nTop = 8 - (nBits - 1) % 8;
			if (nTop != 8)
			{
				vb[0] &= (byte)(0xFF >> nTop);
				vb[0] |= (byte)(0x80 >> nTop);
			}
			else
			{
				vb[0] = 0;
				vb[1] |= 0x80;
			}
			return vb;
		}

		// PKCS #1 v1.5: 00 01 FF..FF 00, then the DigestInfo of the SHA-256 hash value
		private byte[] _EncodePkcs1(byte[] vbHash)
		{
			byte[] vbInfo = { 0x30, 0x31, 0x30, 0x0D, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x01, 0x05, 0x00, 0x04, 0x20 };
			byte[] vb = new byte[Length];
			vb[1] = 1;
			for (int i = 2; i < vb.Length - vbInfo.Length - vbHash.Length - 1; i++)
				vb[i] = 0xFF;
			Buffer.BlockCopy(vbInfo, 0, vb, vb.Length - vbInfo.Length - vbHash.Length, vbInfo.Length);
			Buffer.BlockCopy(vbHash, 0, vb, vb.Length - vbHash.Length, vbHash.Length);
			return vb;
		}

		private bool _CheckPss(string sHash, byte[] vbHash, byte[] vbEncoded)
		{
			int nHLen = vbHash.Length;
			int nEmBits = _BitLength(N) - 1, nEmLen = (nEmBits + 7) / 8;
			int nSkip = vbEncoded.Length - nEmLen;
			byte[] vbEM = new byte[nEmLen];
			Buffer.BlockCopy(vbEncoded, nSkip, vbEM, 0, nEmLen);
			byte bTop = (byte)(0xFF >> (8 * nEmLen - nEmBits));
			if ((nSkip > 0 && vbEncoded[0] != 0) || vbEM[nEmLen - 1] != 0xBC || (vbEM[0] & ~bTop) != 0)
				return false;
			int nDBLen = nEmLen - nHLen - 1;
			byte[] vbH = new byte[nHLen];
			Buffer.BlockCopy(vbEM, nDBLen, vbH, 0, nHLen);
			using (HashAlgorithm aHash = (HashAlgorithm)CryptoConfig.CreateFromName(sHash))
			{
				// MGF1 mask over the data block
				byte[] vbSeed = new byte[nHLen + 4];
				Buffer.BlockCopy(vbH, 0, vbSeed, 0, nHLen);
				for (int nDone = 0, nCounter = 0; nDone < nDBLen; nCounter++)
				{
					vbSeed[nHLen + 3] = (byte)nCounter;
					vbSeed[nHLen + 2] = (byte)(nCounter >> 8);
					foreach (byte b in aHash.ComputeHash(vbSeed))
						if (nDone < nDBLen)
							vbEM[nDone++] ^= b;
				}
				vbEM[0] &= bTop;
				int nSep = nDBLen - nHLen - 1;
				for (int i = 0; i < nSep; i++)
					if (vbEM[i] != 0)
						return false;
				if (vbEM[nSep] != 0x01)
					return false;
				byte[] vbM = new byte[8 + 2 * nHLen];
				Buffer.BlockCopy(vbHash, 0, vbM, 8, nHLen);
				Buffer.BlockCopy(vbEM, nSep + 1, vbM, 8 + nHLen, nHLen);
				return _Equal(aHash.ComputeHash(vbM), vbH);
			}
		}

		private static bool _Equal(byte[] vb1, byte[] vb2)
		{
			if (vb1.Length != vb2.Length)
				return false;
			int nDiff = 0;
			for (int i = 0; i < vb1.Length; i++)
				nDiff |= vb1[i] ^ vb2[i];
			return nDiff == 0;
		}

		private static int _BitLength(BigInteger n)
		{
			byte[] vb = n.ToByteArray();
			int nTop = vb.Length - 1;
			while (nTop > 0 && vb[nTop] == 0)
				nTop--;
			int nBits = 8 * nTop;
			for (int b = vb[nTop]; b != 0; b >>= 1)
				nBits++;
			return nBits;
		}

		private static readonly byte[] s_vbShadow = { 0xE, 0x3, 0x5, 0x8, 0x9, 0x4, 0x2, 0xF, 0x0, 0xD, 0xB, 0x6, 0x7, 0xA, 0xC, 0x1 };
	}
}
