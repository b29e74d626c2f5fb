namespace Galvira.Crypto
{
	/// <summary>
	///     The padding of the last block of a block-cipher based hash.
	/// </summary>
	public enum CryHashPadType
	{
		/// <summary>
		///     Classic MDC-2 padding: a partial last block is filled with zero bytes; no length
		///     block (the IBM/OpenSSL MDC-2 default).
		/// </summary>
		MDC2 = 1,
	}
}
