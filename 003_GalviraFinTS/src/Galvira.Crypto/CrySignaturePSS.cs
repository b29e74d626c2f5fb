using System;

namespace Galvira.Crypto
{
	/// <summary>
	///     Signature by RSASSA-PSS (PKCS #1 v2.1, RFC 8017 EMSA-PSS) with MGF1 over the same
	///     digest and a random salt as long as the hash value.
	/// </summary>
	public class CrySignaturePSS : CrySignature
	{
		/// <summary>
		///     Create the scheme for a key.
		/// </summary>
		/// <param name="aRSA">The RSA key.</param>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="aRSA"/> argument was null.
		/// </exception>
		public CrySignaturePSS(CryRSA aRSA)
			: base(aRSA, false)
		{
		}


		/// <summary>
		///     Encode a hash value by EMSA-PSS with a fresh salt.
		/// </summary>
		/// <param name="vbHash">The hash value (mHash).</param>
		/// <param name="nAlgorithm">The algorithm that computed the hash value, also used inside.</param>
		/// <returns>The encoded message EM, modulus-long.</returns>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="vbHash"/> argument was null.
		/// </exception>
		/// <exception cref="FormatException">
		///     The hash value does not fit the algorithm, or the key is too short.
		/// </exception>
		public override byte[] EncodeHash(byte[] vbHash, CryDigestAlgorithm nAlgorithm)
		{
			_CheckHash(vbHash, nAlgorithm);
			int nHLen = vbHash.Length;
			int nEmBits = CryRSA.BitLength(RSA.Modulus.Value) - 1;
			int nEmLen = (nEmBits + 7) / 8;
			if (nEmLen < 2 * nHLen + 2)
				throw new FormatException("The key is too short for the hash value.");

			byte[] vbSalt = CryRandom.GetRandomBytes(nHLen);
			byte[] vbH = CryDigest.Compute(nAlgorithm, new byte[8], vbHash, vbSalt);

			// DB = PS || 01 || salt, masked
			int nDBLen = nEmLen - nHLen - 1;
			byte[] vbEM = new byte[nEmLen];
			vbEM[nDBLen - nHLen - 1] = 0x01;
			Buffer.BlockCopy(vbSalt, 0, vbEM, nDBLen - nHLen, nHLen);
			_Mask(vbEM, nDBLen, vbH, nAlgorithm);
			vbEM[0] &= (byte) (0xFF >> (8 * nEmLen - nEmBits));
			Buffer.BlockCopy(vbH, 0, vbEM, nDBLen, nHLen);
			vbEM[nEmLen - 1] = 0xBC;

			byte[] vbEncoded = new byte[RSA.ModulusBytes];
			Buffer.BlockCopy(vbEM, 0, vbEncoded, vbEncoded.Length - nEmLen, nEmLen);
			return vbEncoded;
		}


		private protected override bool _CheckEncoded(byte[] vbEncoded, byte[] vbHash, CryDigestAlgorithm nAlgorithm)
		{
			_CheckHash(vbHash, nAlgorithm);
			int nHLen = vbHash.Length;
			int nEmBits = CryRSA.BitLength(RSA.Modulus.Value) - 1;
			int nEmLen = (nEmBits + 7) / 8;
			int nSkip = vbEncoded.Length - nEmLen;
			for (int i = 0; i < nSkip; i++)
			{
				if (vbEncoded[i] != 0)
					return false;
			}
			byte[] vbEM = new byte[nEmLen];
			Buffer.BlockCopy(vbEncoded, nSkip, vbEM, 0, nEmLen);
			byte bTopMask = (byte) (0xFF >> (8 * nEmLen - nEmBits));
			if (nEmLen < 2 * nHLen + 2 || vbEM[nEmLen - 1] != 0xBC || (vbEM[0] & ~bTopMask) != 0)
				return false;

			int nDBLen = nEmLen - nHLen - 1;
			byte[] vbH = new byte[nHLen];
			Buffer.BlockCopy(vbEM, nDBLen, vbH, 0, nHLen);
			_Mask(vbEM, nDBLen, vbH, nAlgorithm);
			vbEM[0] &= bTopMask;
			for (int i = 0; i < nDBLen - nHLen - 1; i++)
			{
				if (vbEM[i] != 0)
					return false;
			}
			if (vbEM[nDBLen - nHLen - 1] != 0x01)
				return false;
			byte[] vbSalt = new byte[nHLen];
			Buffer.BlockCopy(vbEM, nDBLen - nHLen, vbSalt, 0, nHLen);
			return CryUtil.CompareBytes(vbH, CryDigest.Compute(nAlgorithm, new byte[8], vbHash, vbSalt));
		}


		/// <summary>
		///     XOR the first nLength bytes of vbData with MGF1(vbSeed).
		/// </summary>
		private static void _Mask(byte[] vbData, int nLength, byte[] vbSeed, CryDigestAlgorithm nAlgorithm)
		{
			byte[] vbCounter = new byte[4];
			int nDone = 0;
			for (uint nCounter = 0; nDone < nLength; nCounter++)
			{
				vbCounter[0] = (byte) (nCounter >> 24);
				vbCounter[1] = (byte) (nCounter >> 16);
				vbCounter[2] = (byte) (nCounter >> 8);
				vbCounter[3] = (byte) nCounter;
				byte[] vbMask = CryDigest.Compute(nAlgorithm, vbSeed, vbCounter);
				for (int i = 0; i < vbMask.Length && nDone < nLength; i++)
					vbData[nDone++] ^= vbMask[i];
			}
		}
	}
}
