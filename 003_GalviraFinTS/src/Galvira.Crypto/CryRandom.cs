using System;
using System.Security.Cryptography;

namespace Galvira.Crypto
{
	/// <summary>
	///     Cryptographically strong random bytes.
	/// </summary>
	public static class CryRandom
	{
		/// <summary>
		///     Get a new array of random bytes.
		/// </summary>
		/// <param name="nCount">The number of bytes.</param>
		/// <returns>The random bytes.</returns>
		public static byte[] GetRandomBytes(int nCount)
		{
			byte[] vbRandom = new byte[nCount];
			g_aRandom.GetBytes(vbRandom);
			return vbRandom;
		}


		/// <summary>
		///     Fill a part of an array with random bytes.
		/// </summary>
		/// <param name="vbBuffer">The array.</param>
		/// <param name="nOffset">The offset of the first byte to fill.</param>
		/// <param name="nCount">The number of bytes to fill.</param>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="vbBuffer"/> argument was null.
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		///     The range lies outside the array.
		/// </exception>
		public static void FillRandomBytes(byte[] vbBuffer, int nOffset, int nCount)
		{
			if (vbBuffer == null)
				throw new ArgumentNullException();
			if (nOffset < 0 || nCount < 0 || nOffset + nCount > vbBuffer.Length)
				throw new ArgumentOutOfRangeException();
			Buffer.BlockCopy(GetRandomBytes(nCount), 0, vbBuffer, nOffset, nCount);
		}


		private static readonly RandomNumberGenerator g_aRandom = new RNGCryptoServiceProvider();
	}
}
