using System;
using System.Security.Cryptography;

namespace Galvira.Crypto
{
	/// <summary>
	///     Incremental hashing over a framework <see cref="HashAlgorithm"/>; the base of the
	///     public digest classes, and the digest factory of this library.
	/// </summary>
	public class CryDigest
	{
		internal CryDigest(HashAlgorithm aHash)
		{
			m_aHash = aHash;
		}


		/// <summary>
		///     Create the framework algorithm for a digest id.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">Unknown digest id.</exception>
		internal static HashAlgorithm CreateAlgorithm(CryDigestAlgorithm nAlgorithm)
		{
			switch (nAlgorithm)
			{
				case CryDigestAlgorithm.SHA1:		return new SHA1Managed();
				case CryDigestAlgorithm.RIPEMD160:	return new RIPEMD160Managed();
				case CryDigestAlgorithm.SHA256:		return new SHA256Managed();
				case CryDigestAlgorithm.SHA384:		return new SHA384Managed();
				case CryDigestAlgorithm.SHA512:		return new SHA512Managed();
			}
			throw new ArgumentOutOfRangeException("nAlgorithm");
		}


		/// <summary>
		///     Hash a sequence of byte arrays in one go.
		/// </summary>
		internal static byte[] Compute(CryDigestAlgorithm nAlgorithm, params byte[][] vvbParts)
		{
			CryDigest aDigest = new CryDigest(CreateAlgorithm(nAlgorithm));
			aDigest.Initialize();
			foreach (byte[] vbPart in vvbParts)
				aDigest.HashCore(vbPart, 0, vbPart.Length);
			return aDigest.HashFinal();
		}


		/// <summary>
		///     Start a new digest computation.
		/// </summary>
		public void Initialize()
		{
			m_aHash.Initialize();
		}


		/// <summary>
		///     Add a byte array to the digest.
		/// </summary>
		/// <param name="vbData">The data.</param>
		public void HashCore(byte[] vbData)
		{
			HashCore(vbData, 0, vbData == null ? 0 : vbData.Length);
		}


		/// <summary>
		///     Add a part of a byte array to the digest.
		/// </summary>
		/// <param name="vbData">The byte array.</param>
		/// <param name="nOffset">The offset of the first byte.</param>
		/// <param name="nLength">The number of bytes.</param>
		public void HashCore(byte[] vbData, int nOffset, int nLength)
		{
			if (vbData == null)
				throw new ArgumentNullException();
			if (nOffset < 0 || nLength < 0 || nOffset + nLength > vbData.Length)
				throw new ArgumentOutOfRangeException();
			m_aHash.TransformBlock(vbData, nOffset, nLength, null, 0);
		}


		/// <summary>
		///     Finish the computation and get the digest; the object is ready for new data.
		/// </summary>
		/// <returns>The digest value.</returns>
		public byte[] HashFinal()
		{
			m_aHash.TransformFinalBlock(new byte[0], 0, 0);
			byte[] vbResult = m_aHash.Hash;
			m_aHash.Initialize();
			return vbResult;
		}


		private readonly HashAlgorithm m_aHash;
	}
}
