using System.Security.Cryptography;

namespace Galvira.Crypto
{
	/// <summary>
	///     The SHA-256 (FIPS 180-4) message digest, fed incrementally.
	/// </summary>
	public sealed class CrySHA256
	{
		/// <summary>
		///     Create a SHA-256 (FIPS 180-4) digest, ready for data.
		/// </summary>
		public CrySHA256()
		{
			m_aDigest = new CryDigest(new SHA256Managed());
		}


		/// <summary>
		///     Start a new digest computation.
		/// </summary>
		public void Initialize()
		{
			m_aDigest.Initialize();
		}


		/// <summary>
		///     Add a byte array to the digest.
		/// </summary>
		/// <param name="vbData">The data.</param>
		public void HashCore(byte[] vbData)
		{
			m_aDigest.HashCore(vbData, 0, vbData == null ? 0 : vbData.Length);
		}


		/// <summary>
		///     Add a part of a byte array to the digest.
		/// </summary>
		/// <param name="vbData">The byte array.</param>
		/// <param name="nOffset">The offset of the first byte.</param>
		/// <param name="nLength">The number of bytes.</param>
		public void HashCore(byte[] vbData, int nOffset, int nLength)
		{
			m_aDigest.HashCore(vbData, nOffset, nLength);
		}


		/// <summary>
		///     Finish the computation and get the digest; the object is ready for new data.
		/// </summary>
		/// <returns>The digest value.</returns>
		public byte[] HashFinal()
		{
			return m_aDigest.HashFinal();
		}


		private readonly CryDigest m_aDigest;
	}
}
