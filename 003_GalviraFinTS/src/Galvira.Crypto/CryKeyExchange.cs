using System;
using System.Numerics;
using System.Security.Cryptography;

namespace Galvira.Crypto
{
	/// <summary>
	///     An RSA key transport scheme: the encoding of a (symmetric) key into a modulus-long
	///     block, and the raw RSA operations on that block. The concrete schemes are
	///     <see cref="CryKeyExchangeZeroPad"/> and <see cref="CryKeyExchangePKCS"/>.
	/// </summary>
	public abstract class CryKeyExchange
	{
		/// <summary>
		///     Create the scheme for a key.
		/// </summary>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="aRSA"/> argument was null.
		/// </exception>
		private protected CryKeyExchange(CryRSA aRSA)
		{
			if (aRSA == null)
				throw new ArgumentNullException();
			m_aRSA = aRSA;
		}


		/// <summary>
		///     Encode a key into a block ready for <see cref="Encrypt"/>.
		/// </summary>
		/// <param name="vbKey">The key to transport.</param>
		/// <returns>The encoded block, modulus-long.</returns>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="vbKey"/> argument was null.
		/// </exception>
		/// <exception cref="FormatException">The key is too long for the RSA key.</exception>
		public abstract byte[] EncodeKey(byte[] vbKey);


		/// <summary>
		///     Extract the key from a block that <see cref="Decrypt"/> returned.
		/// </summary>
		/// <param name="vbEncoded">The encoded block.</param>
		/// <returns>The transported key.</returns>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="vbEncoded"/> argument was null.
		/// </exception>
		/// <exception cref="CryptographicException">The block is not validly encoded.</exception>
		public abstract byte[] DecodeKey(byte[] vbEncoded);


		/// <summary>
		///     The raw RSA public key operation on an encoded block.
		/// </summary>
		/// <param name="vbEncoded">The encoded block.</param>
		/// <returns>The cryptogram, modulus-long.</returns>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="vbEncoded"/> argument was null.
		/// </exception>
		/// <exception cref="CryptographicException">
		///     The block is not smaller than the modulus.
		/// </exception>
		public byte[] Encrypt(byte[] vbEncoded)
		{
			if (vbEncoded == null)
				throw new ArgumentNullException();
			BigInteger aC = m_aRSA.PublicOp(CryNN.Decode(vbEncoded).Value);
			return CryNN.EncodeValue(aC, m_aRSA.ModulusBytes);
		}


		/// <summary>
		///     The raw RSA private key operation on a cryptogram.
		/// </summary>
		/// <param name="vbCrypt">The cryptogram.</param>
		/// <returns>The encoded block, modulus-long.</returns>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="vbCrypt"/> argument was null.
		/// </exception>
		/// <exception cref="InvalidOperationException">The key has no private part.</exception>
		/// <exception cref="CryptographicException">
		///     The cryptogram is not smaller than the modulus.
		/// </exception>
		public byte[] Decrypt(byte[] vbCrypt)
		{
			if (vbCrypt == null)
				throw new ArgumentNullException();
			BigInteger aM = m_aRSA.PrivateOp(CryNN.Decode(vbCrypt).Value);
			return CryNN.EncodeValue(aM, m_aRSA.ModulusBytes);
		}


		/// <summary>
		///     The length of an encoded block: the modulus length in bytes.
		/// </summary>
		private protected int BlockLength
		{
			get { return m_aRSA.ModulusBytes; }
		}


		private readonly CryRSA m_aRSA;
	}
}
