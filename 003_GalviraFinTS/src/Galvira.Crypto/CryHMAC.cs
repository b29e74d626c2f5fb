using System;
using System.Security.Cryptography;

namespace Galvira.Crypto
{
	/// <summary>
	///     HMAC (RFC 2104) over one of the <see cref="CryDigestAlgorithm"/> digests.
	/// </summary>
	public sealed class CryHMAC
	{
		/// <summary>
		///     Create an HMAC over the given digest; a key must be set by <see cref="Initialize"/>.
		/// </summary>
		/// <param name="nAlgorithm">The digest algorithm.</param>
		/// <exception cref="ArgumentOutOfRangeException">Unknown digest algorithm.</exception>
		public CryHMAC(CryDigestAlgorithm nAlgorithm)
		{
			switch (nAlgorithm)
			{
				case CryDigestAlgorithm.SHA1:		m_aHMAC = new HMACSHA1(); break;
				case CryDigestAlgorithm.RIPEMD160:	m_aHMAC = new HMACRIPEMD160(); break;
				case CryDigestAlgorithm.SHA256:		m_aHMAC = new HMACSHA256(); break;
				case CryDigestAlgorithm.SHA384:		m_aHMAC = new HMACSHA384(); break;
				case CryDigestAlgorithm.SHA512:		m_aHMAC = new HMACSHA512(); break;
				default: throw new ArgumentOutOfRangeException("nAlgorithm");
			}
		}


		/// <summary>
		///     Set the key and start a new computation.
		/// </summary>
		/// <param name="vbKey">The HMAC key.</param>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="vbKey"/> argument was null.
		/// </exception>
		public void Initialize(byte[] vbKey)
		{
			if (vbKey == null)
				throw new ArgumentNullException();
			m_aHMAC.Initialize();
			m_aHMAC.Key = vbKey;
			m_aDigest = new CryDigest(m_aHMAC);
		}


		/// <summary>
		///     Add a part of a byte array to the HMAC.
		/// </summary>
		/// <param name="vbData">The byte array.</param>
		/// <param name="nOffset">The offset of the first byte.</param>
		/// <param name="nLength">The number of bytes.</param>
		/// <exception cref="InvalidOperationException">No key was set.</exception>
		public void HashCore(byte[] vbData, int nOffset, int nLength)
		{
			_Digest().HashCore(vbData, nOffset, nLength);
		}


		/// <summary>
		///     Finish the computation and get the HMAC value; a new computation with the same
		///     key may follow.
		/// </summary>
		/// <returns>The HMAC value.</returns>
		/// <exception cref="InvalidOperationException">No key was set.</exception>
		public byte[] HashFinal()
		{
			return _Digest().HashFinal();
		}


		private CryDigest _Digest()
		{
			if (m_aDigest == null)
				throw new InvalidOperationException("No HMAC key set.");
			return m_aDigest;
		}


		private readonly HMAC m_aHMAC;
		private CryDigest m_aDigest;
	}
}
