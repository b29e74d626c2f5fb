using System.Security.Cryptography;

namespace Galvira.Crypto
{
	/// <summary>
	///     The RIPEMD-160 message digest, fed incrementally.
	/// </summary>
	public sealed class CryRipeMD160 : CryDigest
	{
		/// <summary>
		///     Create a RIPEMD-160 digest, ready for data.
		/// </summary>
		public CryRipeMD160()
			: base(new RIPEMD160Managed())
		{
		}
	}
}
