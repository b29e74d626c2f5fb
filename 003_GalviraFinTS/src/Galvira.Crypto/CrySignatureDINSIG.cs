using System;

namespace Galvira.Crypto
{
	/// <summary>
	///     Signature by ISO/IEC 9796-2 scheme 1 with a random number (DIN-SIG, as on ZKA
	///     signature cards): the representative is 6A || R || H(R || hash) || BC with R random,
	///     filling the modulus; the signature is the smaller of s and n - s. The modulus length
	///     must be a multiple of eight bits.
	/// </summary>
	public class CrySignatureDINSIG : CrySignature
	{
		/// <summary>
		///     Create the scheme for a key.
		/// </summary>
		/// <param name="aRSA">The RSA key.</param>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="aRSA"/> argument was null.
		/// </exception>
		public CrySignatureDINSIG(CryRSA aRSA)
			: base(aRSA, true)
		{
		}


		/// <summary>
		///     Encode a hash value into the ISO/IEC 9796-2 representative with a fresh random number.
		/// </summary>
		/// <param name="vbHash">The hash value.</param>
		/// <param name="nAlgorithm">The algorithm that computed the hash value, also used inside.</param>
		/// <returns>The representative, modulus-long.</returns>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="vbHash"/> argument was null.
		/// </exception>
		/// <exception cref="FormatException">
		///     The hash value does not fit the algorithm, or the key is too short.
		/// </exception>
		public override byte[] EncodeHash(byte[] vbHash, CryDigestAlgorithm nAlgorithm)
		{
			_CheckHash(vbHash, nAlgorithm);
			int nLength = RSA.ModulusBytes;
			int nRandom = nLength - vbHash.Length - 2;
			if (nRandom < 8)
				throw new FormatException("The key is too short for the hash value.");

			byte[] vbRandom = CryRandom.GetRandomBytes(nRandom);
			byte[] vbInner = CryDigest.Compute(nAlgorithm, vbRandom, vbHash);
			byte[] vbBlock = new byte[nLength];
			vbBlock[0] = 0x6A;
			Buffer.BlockCopy(vbRandom, 0, vbBlock, 1, nRandom);
			Buffer.BlockCopy(vbInner, 0, vbBlock, 1 + nRandom, vbInner.Length);
			vbBlock[nLength - 1] = 0xBC;
			return vbBlock;
		}


		private protected override bool _CheckEncoded(byte[] vbEncoded, byte[] vbHash, CryDigestAlgorithm nAlgorithm)
		{
			_CheckHash(vbHash, nAlgorithm);
			int nLength = vbEncoded.Length;
			int nRandom = nLength - vbHash.Length - 2;
			if (nRandom < 8 || vbEncoded[0] != 0x6A || vbEncoded[nLength - 1] != 0xBC)
				return false;

			byte[] vbRandom = new byte[nRandom];
			Buffer.BlockCopy(vbEncoded, 1, vbRandom, 0, nRandom);
			byte[] vbInner = new byte[vbHash.Length];
			Buffer.BlockCopy(vbEncoded, 1 + nRandom, vbInner, 0, vbInner.Length);
			return CryUtil.CompareBytes(vbInner, CryDigest.Compute(nAlgorithm, vbRandom, vbHash));
		}
	}
}
