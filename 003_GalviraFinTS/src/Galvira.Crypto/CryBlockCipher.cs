namespace Galvira.Crypto
{
	/// <summary>
	///     A block cipher processing one block per call; the chaining mode is part of the
	///     concrete cipher.
	/// </summary>
	public abstract class CryBlockCipher
	{
		/// <summary>
		///     The block size in bytes.
		/// </summary>
		public abstract int BlockSize { get; }


		/// <summary>
		///     Set the key and the direction, and restart the chaining.
		/// </summary>
		/// <param name="vbKey">The key.</param>
		/// <param name="fEncrypt">True to encrypt, false to decrypt.</param>
		public abstract void Initialize(byte[] vbKey, bool fEncrypt);


		/// <summary>
		///     Encrypt or decrypt one block. Input and output may be the same place.
		/// </summary>
		/// <param name="vbInput">The array holding the input block.</param>
		/// <param name="nInputOffset">The offset of the input block.</param>
		/// <param name="vbOutput">The array receiving the output block.</param>
		/// <param name="nOutputOffset">The offset of the output block.</param>
		public abstract void CryptBlock(byte[] vbInput, int nInputOffset, byte[] vbOutput, int nOutputOffset);


		/// <summary>
		///     Generate a new random key suitable for this cipher.
		/// </summary>
		/// <returns>The new key.</returns>
		public abstract byte[] GenerateKey();
	}
}
