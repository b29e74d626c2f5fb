using System;
using Galvira.Crypto;

namespace Galvira.FinTS
{
	#region FinHashSha1

	/// <summary>
	/// Implements the SHA-1 hash interface required by FinTS.
	/// </summary>

	public class FinHashSha1 : IFinHashAlgorithm
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public
		FinHashSha1()
		{
			// Initialised here, so Hash can be called right after construction without calling
			// Initialise.
			m_aSha1 = new CrySHA1();		// We can always instantiate it
			m_aSha1.Initialize();				// Roll the sleeves up
		}

		/// <summary>
		/// Initialise for a new hash computation.
		/// </summary>

		public void
		Initialise()
		{
			m_aSha1.Initialize();
		}

		/// <summary>
		/// Pass the next block of bytes to the hash function.
		/// </summary>
		/// <param name="aDataBuffer">See <see cref="IFinHashAlgorithm"/>.</param>

		public void
		Hash(FinByteBuffer aDataBuffer)
		{
			if( aDataBuffer == null ) {
				throw new ArgumentNullException();
			}
			// Only Length bytes starting at Offset are hashed, not the whole backing array.
			m_aSha1.HashCore(aDataBuffer.Bytes, aDataBuffer.Offset, aDataBuffer.Length);

		}

		/// <summary>
		/// Compute the final hash value.
		/// </summary>
		/// <returns>See <see cref="IFinHashAlgorithm"/></returns>

		public byte[]
		Finalise()
		{
			return m_aSha1.HashFinal();
		}

		private CrySHA1		m_aSha1;
	}

	#endregion
}
