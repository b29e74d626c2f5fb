namespace Galvira.FinTS
{
	using System;
	using Galvira.Crypto;
	
	#region Hash Algorithms

	///
	/// <c>FinHashSha256Sha256</c> is a function class that provides the FinHash-SHA256/SHA256 algorithm
	/// for computing cryptographic hash codes as used by FinTS.
	///
	public class FinHashSha256Sha256: IFinHashAlgorithm
	{
		/// The internally used hash algorithm
		private CrySHA256 m_aSha256;
		
		/// Constructs a new FinHash-SHA256/SHA256 algorithm object and initializes its internal data.
		public FinHashSha256Sha256()
		{
			// Initializing here lets Hash be called on a new object without a prior Initialise.
			m_aSha256 = new CrySHA256();
			m_aSha256.Initialize();
		}

		/// Initialises a FinHash-SHA256/SHA256 algorithm.
		///
		/// Call the <c>Initialise</c> method to begin a new hash algorithm.
		/// After calling the <c>Initialise</c> method you can continue with hash values
		/// of several data blocks using <c>Hash</c> and finalise the hash result using <c>Finalise</c>
		///
		public void Initialise()
		{
			m_aSha256.Initialize();
		}

		/// Adds a block of data to the internal hash values.
		///
		/// Call the <c>Hash</c> method to create the internal hash valuse from 
		/// the given bock of data.
		/// To compute the hash value that represents several data blocks
		/// you can call <c>Hash</c> more than once and use <c>Finalise</c> 
		/// to compute the final hash value.
		/// 
		///
		/// The <see cref="FinByteBuffer"/> that's data should be added to the 
		/// internal data hash values (being the concatenated block of data).
		///
		public void Hash(FinByteBuffer aDataBuffer)
		{
			// Only the Length bytes starting at Offset are hashed.
			if (aDataBuffer == null) {
				throw new ArgumentNullException();
			}
			m_aSha256.HashCore(aDataBuffer.Bytes, aDataBuffer.Offset, 
				aDataBuffer.Length);
		}
		
		/// Finalises the FinHash-SHA256/SHA256 algorithm and returns the resulting hash code.
		///
		/// Use this method to finalise a FinHash-SHA256/SHA256 algorithm that 
		/// was initiated using <see cref="Initialise"/> and filled with data using 
		/// <see cref="Hash"/>.
		///
		public byte[] Finalise()
		{
			// The result is SHA-256 applied twice: the 32-byte digest of all data is hashed again
			// on its own. That is why the state is reset in between.
			byte[] vbHashFinal1 = m_aSha256.HashFinal();
			m_aSha256.Initialize();
			m_aSha256.HashCore(vbHashFinal1);
			return m_aSha256.HashFinal(); 
		}
	}

	#endregion

}
