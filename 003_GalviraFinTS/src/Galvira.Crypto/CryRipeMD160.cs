using System.Security.Cryptography;

namespace Galvira.Crypto
{
	/// <summary>
	///     The RIPEMD-160 message digest, fed incrementally.
	/// </summary>
	public sealed class CryRipeMD160
	{
		/// <summary>
		///     Create a RIPEMD-160 digest, ready for data.
		/// </summary>
		public CryRipeMD160()
		{
			m_aDigest = new CryDigest(new RIPEMD160Managed());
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
