using System;
using System.Security.Cryptography;

namespace Galvira.Crypto
{
	/// <summary>
	///     Key transport by PKCS #1 v1.5 (RFC 8017, RSAES-PKCS1-v1_5):
	///     00 02 (at least 8 random non-zero bytes) 00 key.
	/// </summary>
	public class CryKeyExchangePKCS : CryKeyExchange
	{
		/// <summary>
		///     Create the scheme for a key.
		/// </summary>
		/// <param name="aRSA">The RSA key.</param>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="aRSA"/> argument was null.
		/// </exception>
		public CryKeyExchangePKCS(CryRSA aRSA)
			: base(aRSA)
		{
		}


		/// <summary>
		///     Encode the key into a block of type 2 with fresh random padding.
		/// </summary>
		/// <param name="vbKey">The key to transport.</param>
		/// <returns>The encoded block, modulus-long.</returns>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="vbKey"/> argument was null.
		/// </exception>
		/// <exception cref="FormatException">The key is too long for the RSA key.</exception>
		public override byte[] EncodeKey(byte[] vbKey)
		{
			if (vbKey == null)
				throw new ArgumentNullException();
			int nLength = BlockLength;
			if (vbKey.Length > nLength - 11)
				throw new FormatException("The key is too long for the RSA key.");

			byte[] vbBlock = new byte[nLength];
			vbBlock[1] = 0x02;
			int nPadEnd = nLength - vbKey.Length - 1;
			for (int i = 2; i < nPadEnd; i++)
			{
				byte[] vbRandom = CryRandom.GetRandomBytes(1);
				while (vbRandom[0] == 0)
					vbRandom = CryRandom.GetRandomBytes(1);
				vbBlock[i] = vbRandom[0];
			}
			Buffer.BlockCopy(vbKey, 0, vbBlock, nPadEnd + 1, vbKey.Length);
			return vbBlock;
		}


		/// <summary>
		///     Check the type 2 block and extract the key after the zero separator.
		/// </summary>
		/// <param name="vbEncoded">The encoded block, modulus-long.</param>
		/// <returns>The key.</returns>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="vbEncoded"/> argument was null.
		/// </exception>
		/// <exception cref="CryptographicException">The block is not validly encoded.</exception>
		public override byte[] DecodeKey(byte[] vbEncoded)
		{
			if (vbEncoded == null)
				throw new ArgumentNullException();
			if (vbEncoded.Length != BlockLength || vbEncoded.Length < 11 || vbEncoded[0] != 0 || vbEncoded[1] != 0x02)
				throw new CryptographicException("Bad PKCS #1 block.");
			int nSeparator = Array.IndexOf(vbEncoded, (byte) 0, 2);
			if (nSeparator < 10)
				throw new CryptographicException("Bad PKCS #1 block.");
			byte[] vbKey = new byte[vbEncoded.Length - nSeparator - 1];
			Buffer.BlockCopy(vbEncoded, nSeparator + 1, vbKey, 0, vbKey.Length);
			return vbKey;
		}
	}
}
