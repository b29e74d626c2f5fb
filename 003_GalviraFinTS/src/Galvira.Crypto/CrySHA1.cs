using System.Security.Cryptography;

namespace Galvira.Crypto
{
	/// <summary>
	///     The SHA-1 (FIPS 180-4) message digest, fed incrementally.
	/// </summary>
	public sealed class CrySHA1 : CryDigest
	{
		/// <summary>
		///     Create a SHA-1 (FIPS 180-4) digest, ready for data.
		/// </summary>
		public CrySHA1()
			: base(new SHA1Managed())
		{
		}
	}
}
