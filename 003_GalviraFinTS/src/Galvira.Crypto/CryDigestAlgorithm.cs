namespace Galvira.Crypto
{
	/// <summary>
	///     The message digest algorithms known to the signature, HMAC and key derivation classes.
	/// </summary>
	public enum CryDigestAlgorithm
	{
		/// <summary>SHA-1 (20 bytes).</summary>
		SHA1 = 1,
		/// <summary>RIPEMD-160 (20 bytes).</summary>
		RIPEMD160 = 2,
		/// <summary>SHA-256 (32 bytes).</summary>
		SHA256 = 3,
		/// <summary>SHA-384 (48 bytes).</summary>
		SHA384 = 4,
		/// <summary>SHA-512 (64 bytes).</summary>
		SHA512 = 5,
	}
}
