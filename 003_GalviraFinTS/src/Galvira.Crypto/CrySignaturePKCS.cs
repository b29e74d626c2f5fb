using System;

namespace Galvira.Crypto
{
	/// <summary>
	///     Signature by PKCS #1 v1.5 (RFC 8017, EMSA-PKCS1-v1_5): 00 01 FF..FF 00 DigestInfo.
	/// </summary>
	public class CrySignaturePKCS : CrySignature
	{
		/// <summary>
		///     Create the scheme for a key.
		/// </summary>
		/// <param name="aRSA">The RSA key.</param>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="aRSA"/> argument was null.
		/// </exception>
		public CrySignaturePKCS(CryRSA aRSA)
			: base(aRSA, false)
		{
		}


		/// <summary>
		///     Encode a hash value with its DigestInfo into the PKCS #1 v1.5 block.
		/// </summary>
		/// <param name="vbHash">The hash value.</param>
		/// <param name="nAlgorithm">The algorithm that computed the hash value.</param>
		/// <returns>The encoded block, modulus-long.</returns>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="vbHash"/> argument was null.
		/// </exception>
		/// <exception cref="FormatException">
		///     The hash value does not fit the algorithm, or the key is too short.
		/// </exception>
		public override byte[] EncodeHash(byte[] vbHash, CryDigestAlgorithm nAlgorithm)
		{
			_CheckHash(vbHash, nAlgorithm);
			byte[] vbPrefix = DigestInfoPrefix(nAlgorithm);
			int nLength = RSA.ModulusBytes;
			int nInfo = vbPrefix.Length + vbHash.Length;
			if (nLength < nInfo + 11)
				throw new FormatException("The key is too short for the hash value.");

			byte[] vbBlock = new byte[nLength];
			vbBlock[1] = 0x01;
			for (int i = 2; i < nLength - nInfo - 1; i++)
				vbBlock[i] = 0xFF;
			Buffer.BlockCopy(vbPrefix, 0, vbBlock, nLength - nInfo, vbPrefix.Length);
			Buffer.BlockCopy(vbHash, 0, vbBlock, nLength - vbHash.Length, vbHash.Length);
			return vbBlock;
		}


		private protected override bool _CheckEncoded(byte[] vbEncoded, byte[] vbHash, CryDigestAlgorithm nAlgorithm)
		{
			return CryUtil.CompareBytes(vbEncoded, EncodeHash(vbHash, nAlgorithm));
		}


		/// <summary>
		///     The DER prefix of the DigestInfo (algorithm identifier and octet string header).
		/// </summary>
		internal static byte[] DigestInfoPrefix(CryDigestAlgorithm nAlgorithm)
		{
			switch (nAlgorithm)
			{
				case CryDigestAlgorithm.SHA1:
					return new byte[] { 0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2B, 0x0E, 0x03, 0x02, 0x1A, 0x05, 0x00, 0x04, 0x14 };
				case CryDigestAlgorithm.RIPEMD160:
					return new byte[] { 0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2B, 0x24, 0x03, 0x02, 0x01, 0x05, 0x00, 0x04, 0x14 };
				case CryDigestAlgorithm.SHA256:
					return new byte[] { 0x30, 0x31, 0x30, 0x0D, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x01, 0x05, 0x00, 0x04, 0x20 };
				case CryDigestAlgorithm.SHA384:
					return new byte[] { 0x30, 0x41, 0x30, 0x0D, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x02, 0x05, 0x00, 0x04, 0x30 };
				default:
					return new byte[] { 0x30, 0x51, 0x30, 0x0D, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x03, 0x05, 0x00, 0x04, 0x40 };
			}
		}
	}
}
