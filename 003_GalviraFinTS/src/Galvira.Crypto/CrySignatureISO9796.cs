using System;

namespace Galvira.Crypto
{
	/// <summary>
	///     Signature with message recovery by ISO/IEC 9796-1 (1991): the hash value is
	///     expanded over the whole representative with the nibble shadow function, padding
	///     indicator 1 and the trailer nibble 6; the signature is the smaller of s and n - s.
	/// </summary>
	public class CrySignatureISO9796 : CrySignature
	{
		/// <summary>
		///     Create the scheme for a key.
		/// </summary>
		/// <param name="aRSA">The RSA key.</param>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="aRSA"/> argument was null.
		/// </exception>
		public CrySignatureISO9796(CryRSA aRSA)
			: base(aRSA, true)
		{
		}


		/// <summary>
		///     Encode a hash value into the ISO/IEC 9796-1 representative IR.
		/// </summary>
		/// <param name="vbHash">The hash value (the message to be recovered).</param>
		/// <param name="nAlgorithm">The algorithm that computed the hash value.</param>
		/// <returns>The representative, modulus-long.</returns>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="vbHash"/> argument was null.
		/// </exception>
		/// <exception cref="FormatException">
		///     The hash value does not fit the algorithm, or is longer than half the modulus.
		/// </exception>
		public override byte[] EncodeHash(byte[] vbHash, CryDigestAlgorithm nAlgorithm)
		{
			_CheckHash(vbHash, nAlgorithm);
			int nBits = CryRSA.BitLength(RSA.Modulus.Value);
			byte[] vbBlock = new byte[(nBits + 7) / 8];
			int nZ = vbHash.Length;
			int nT = (nBits + 13) / 16;		// smallest t with 16t >= (k - 1) - 1
			if (nZ > nT)
				throw new FormatException("The hash value is too long for the key.");
			int nLen = vbBlock.Length;

			// the message, repeated to fill the last t bytes (the leftmost copy cut at its left)
			for (int i = 0; i < nT; i += nZ)
			{
				if (i > nT - nZ)
					Buffer.BlockCopy(vbHash, nZ - (nT - i), vbBlock, nLen - nT, nT - i);
				else
					Buffer.BlockCopy(vbHash, 0, vbBlock, nLen - (i + nZ), nZ);
			}

			// interleave shadow bytes and message bytes
			for (int i = nLen - 2 * nT; i != nLen; i += 2)
			{
				byte bValue = vbBlock[nLen - nT + i / 2];
				vbBlock[i] = (byte) ((g_vbShadow[bValue >> 4] << 4) | g_vbShadow[bValue & 0x0F]);
				vbBlock[i + 1] = bValue;
			}

			vbBlock[nLen - 2 * nZ] ^= 1;		// padding indicator r = 1 (no pad bits)
			vbBlock[nLen - 1] = (byte) ((vbBlock[nLen - 1] << 4) | 0x06);

			// the representative has k - 1 bits, its top bit set
			int nMaxBit = 8 - (nBits - 1) % 8;
			if (nMaxBit != 8)
			{
				vbBlock[0] &= (byte) (0xFF >> nMaxBit);
				vbBlock[0] |= (byte) (0x80 >> nMaxBit);
			}
			else
			{
				vbBlock[0] = 0;
				vbBlock[1] |= 0x80;
			}

			byte[] vbEncoded = new byte[RSA.ModulusBytes];
			Buffer.BlockCopy(vbBlock, 0, vbEncoded, vbEncoded.Length - nLen, nLen);
			return vbEncoded;
		}


		private protected override bool _CheckEncoded(byte[] vbEncoded, byte[] vbHash, CryDigestAlgorithm nAlgorithm)
		{
			return CryUtil.CompareBytes(vbEncoded, EncodeHash(vbHash, nAlgorithm));
		}


		private static readonly byte[] g_vbShadow = {
			0xE, 0x3, 0x5, 0x8, 0x9, 0x4, 0x2, 0xF, 0x0, 0xD, 0xB, 0x6, 0x7, 0xA, 0xC, 0x1 };
	}
}
