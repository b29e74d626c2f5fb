using System;
using System.Numerics;
using System.Security.Cryptography;

namespace Galvira.Crypto
{
	/// <summary>
	///     An RSA signature scheme: the encoding of a hash value into the number that is
	///     signed, and the check of a signature. The concrete schemes are
	///     <see cref="CrySignatureISO9796"/>, <see cref="CrySignatureDINSIG"/>,
	///     <see cref="CrySignaturePKCS"/> and <see cref="CrySignaturePSS"/>.
	/// </summary>
	public abstract class CrySignature
	{
		/// <summary>
		///     Create the scheme for a key.
		/// </summary>
		/// <param name="aRSA">The RSA key.</param>
		/// <param name="fMinimal">
		///     Whether the signature is the smaller of s and n - s (ISO/IEC 9796).
		/// </param>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="aRSA"/> argument was null.
		/// </exception>
		private protected CrySignature(CryRSA aRSA, bool fMinimal)
		{
			if (aRSA == null)
				throw new ArgumentNullException();
			m_aRSA = aRSA;
			m_fMinimal = fMinimal;
		}


		/// <summary>
		///     Encode a hash value into the representative that the private key operation
		///     turns into the signature (as the modulus-long big-endian octet string).
		/// </summary>
		/// <param name="vbHash">The hash value.</param>
		/// <param name="nAlgorithm">The algorithm that computed the hash value.</param>
		/// <returns>The encoded representative.</returns>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="vbHash"/> argument was null.
		/// </exception>
		/// <exception cref="FormatException">
		///     The hash value does not fit the algorithm, or the key is too short for it.
		/// </exception>
		public abstract byte[] EncodeHash(byte[] vbHash, CryDigestAlgorithm nAlgorithm);


		/// <summary>
		///     Turn the result of the private key operation on the representative into the
		///     signature as it is transmitted (modulus-long).
		/// </summary>
		/// <param name="nSignature">The raw result of the private key operation.</param>
		/// <returns>The signature.</returns>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="nSignature"/> argument was null.
		/// </exception>
		/// <exception cref="CryptographicException">
		///     The value is not smaller than the modulus.
		/// </exception>
		public byte[] EncodeSignature(CryNN nSignature)
		{
			if (nSignature == null)
				throw new ArgumentNullException();
			BigInteger aN = m_aRSA.Modulus.Value;
			BigInteger aS = nSignature.Value;
			if (aS >= aN)
				throw new CryptographicException("Signature out of range.");
			if (m_fMinimal && aN - aS < aS)
				aS = aN - aS;
			return CryNN.EncodeValue(aS, m_aRSA.ModulusBytes);
		}


		/// <summary>
		///     Sign a hash value with the private key.
		/// </summary>
		/// <param name="vbHash">The hash value.</param>
		/// <param name="nAlgorithm">The algorithm that computed the hash value.</param>
		/// <returns>The signature (modulus-long).</returns>
		/// <exception cref="InvalidOperationException">The key has no private part.</exception>
		/// <exception cref="FormatException">
		///     The hash value does not fit the algorithm, or the key is too short for it.
		/// </exception>
		public byte[] SignHash(byte[] vbHash, CryDigestAlgorithm nAlgorithm)
		{
			byte[] vbEncoded = EncodeHash(vbHash, nAlgorithm);
			BigInteger aS = m_aRSA.PrivateOp(CryNN.Decode(vbEncoded).Value);
			return EncodeSignature(new CryNN(aS));
		}


		/// <summary>
		///     Check a signature of a hash value with the public key.
		/// </summary>
		/// <param name="vbHash">The hash value.</param>
		/// <param name="nAlgorithm">The algorithm that computed the hash value.</param>
		/// <param name="vbSignature">The signature.</param>
		/// <returns>True if the signature is valid for the hash value and key.</returns>
		/// <exception cref="ArgumentNullException">An argument was null.</exception>
		public bool VerifyHash(byte[] vbHash, CryDigestAlgorithm nAlgorithm, byte[] vbSignature)
		{
			if (vbHash == null || vbSignature == null)
				throw new ArgumentNullException();
			BigInteger aN = m_aRSA.Modulus.Value;
			BigInteger aS = CryNN.Decode(vbSignature).Value;
			if (aS.IsZero || aS >= aN)
				return false;
			BigInteger aJ = m_aRSA.PublicOp(aS);
			int nLength = m_aRSA.ModulusBytes;
			if (_CheckEncoded(CryNN.EncodeValue(aJ, nLength), vbHash, nAlgorithm))
				return true;
			return m_fMinimal && _CheckEncoded(CryNN.EncodeValue(aN - aJ, nLength), vbHash, nAlgorithm);
		}


		/// <summary>
		///     Whether a representative (modulus-long) recovered from a signature encodes the
		///     hash value.
		/// </summary>
		private protected abstract bool _CheckEncoded(byte[] vbEncoded, byte[] vbHash, CryDigestAlgorithm nAlgorithm);


		/// <summary>
		///     The key of this scheme.
		/// </summary>
		private protected CryRSA RSA
		{
			get { return m_aRSA; }
		}


		/// <summary>
		///     Check that a hash value has the length of its algorithm's output.
		/// </summary>
		/// <exception cref="ArgumentNullException">The hash value was null.</exception>
		/// <exception cref="FormatException">The length does not fit.</exception>
		internal static void _CheckHash(byte[] vbHash, CryDigestAlgorithm nAlgorithm)
		{
			if (vbHash == null)
				throw new ArgumentNullException();
			if (vbHash.Length != _HashLength(nAlgorithm))
				throw new FormatException("The hash value does not fit the hash algorithm.");
		}


		/// <summary>
		///     The output length of a digest algorithm in bytes.
		/// </summary>
		internal static int _HashLength(CryDigestAlgorithm nAlgorithm)
		{
			return CryDigest.CreateAlgorithm(nAlgorithm).HashSize / 8;
		}


		private readonly CryRSA m_aRSA;
		private readonly bool m_fMinimal;
	}
}
