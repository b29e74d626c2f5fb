using System;
using System.Security.Cryptography;

namespace Galvira.Crypto
{
	/// <summary>
	///     Password based key derivation PBKDF2 (PKCS #5 v2.0, RFC 2898) with an HMAC over
	///     SHA-1, SHA-256, SHA-384 or SHA-512. The password is taken as UTF-8.
	/// </summary>
	public class CryPasswordPKCS
	{
		/// <summary>
		///     Derive key material from a password.
		/// </summary>
		/// <param name="sPassword">The password.</param>
		/// <param name="vbSalt">The salt, at least 8 bytes.</param>
		/// <param name="nIterations">The iteration count, at least 1.</param>
		/// <param name="nAlgorithm">The digest of the HMAC.</param>
		/// <param name="nLength">The number of bytes to derive.</param>
		/// <returns>The derived bytes.</returns>
		/// <exception cref="ArgumentNullException">
		///     The password or the salt was null.
		/// </exception>
		/// <exception cref="ArgumentException">
		///     The salt is too short, the count or length is not positive, or the digest is
		///     not supported (RIPEMD-160).
		/// </exception>
		public byte[] DeriveKey(string sPassword, byte[] vbSalt, int nIterations, CryDigestAlgorithm nAlgorithm, int nLength)
		{
			if (sPassword == null || vbSalt == null)
				throw new ArgumentNullException();
			if (nLength <= 0)
				throw new ArgumentOutOfRangeException("nLength");

			HashAlgorithmName aName;
			switch (nAlgorithm)
			{
				case CryDigestAlgorithm.SHA1:	aName = HashAlgorithmName.SHA1; break;
				case CryDigestAlgorithm.SHA256:	aName = HashAlgorithmName.SHA256; break;
				case CryDigestAlgorithm.SHA384:	aName = HashAlgorithmName.SHA384; break;
				case CryDigestAlgorithm.SHA512:	aName = HashAlgorithmName.SHA512; break;
				default: throw new ArgumentException("PBKDF2 digest not supported: " + nAlgorithm);
			}

			using (Rfc2898DeriveBytes aDerive = new Rfc2898DeriveBytes(sPassword, vbSalt, nIterations, aName))
			{
				return aDerive.GetBytes(nLength);
			}
		}
	}
}
