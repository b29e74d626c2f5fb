using System.Security.Cryptography;

namespace Galvira.Crypto
{
	/// <summary>
	///     The SHA-256 (FIPS 180-4) message digest, fed incrementally.
	/// </summary>
	public sealed class CrySHA256 : CryDigest
	{
		/// <summary>
		///     Create a SHA-256 (FIPS 180-4) digest, ready for data.
		/// </summary>
		public CrySHA256()
			: base(new SHA256Managed())
		{
		}
	}
}
