using System;

namespace Galvira.Crypto
{
	/// <summary>
	///     Key transport with zero padding: the key right-aligned in a block of zero bytes
	///     (FinTS RDH with 2-key Triple DES).
	/// </summary>
	public class CryKeyExchangeZeroPad : CryKeyExchange
	{
		/// <summary>
		///     Create the scheme for a key.
		/// </summary>
		/// <param name="aRSA">The RSA key.</param>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="aRSA"/> argument was null.
		/// </exception>
		public CryKeyExchangeZeroPad(CryRSA aRSA)
			: base(aRSA)
		{
		}


		/// <summary>
		///     Place the key right-aligned in a modulus-long block of zeros.
		/// </summary>
		/// <param name="vbKey">The key to transport.</param>
		/// <returns>The encoded block.</returns>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="vbKey"/> argument was null.
		/// </exception>
		/// <exception cref="FormatException">The key is too long for the RSA key.</exception>
		public override byte[] EncodeKey(byte[] vbKey)
		{
			if (vbKey == null)
				throw new ArgumentNullException();
			int nLength = BlockLength;
			if (vbKey.Length >= nLength)
				throw new FormatException("The key is too long for the RSA key.");
			byte[] vbBlock = new byte[nLength];
			Buffer.BlockCopy(vbKey, 0, vbBlock, nLength - vbKey.Length, vbKey.Length);
			return vbBlock;
		}


		/// <summary>
		///     Remove the leading zero bytes of a block. A key that itself begins with zero bytes
		///     comes back shorter by these; its user right-aligns it to its known length.
		/// </summary>
		/// <param name="vbEncoded">The encoded block.</param>
		/// <returns>The key.</returns>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="vbEncoded"/> argument was null.
		/// </exception>
		public override byte[] DecodeKey(byte[] vbEncoded)
		{
			if (vbEncoded == null)
				throw new ArgumentNullException();
			int nStart = 0;
			while (nStart < vbEncoded.Length && vbEncoded[nStart] == 0)
				nStart++;
			byte[] vbKey = new byte[vbEncoded.Length - nStart];
			Buffer.BlockCopy(vbEncoded, nStart, vbKey, 0, vbKey.Length);
			return vbKey;
		}
	}
}
