using System;

namespace Galvira.Crypto
{
	/// <summary>
	///     Small helpers around identifiers and byte arrays.
	/// </summary>
	public static class CryUtil
	{
		/// <summary>
		///     Generate a new random (version 4) GUID.
		/// </summary>
		/// <returns>The new GUID.</returns>
		public static Guid GenerateGuid()
		{
			return Guid.NewGuid();
		}


		/// <summary>
		///     Compare two byte arrays for equal length and content, in time independent of
		///     where they differ (for MAC and hash checks).
		/// </summary>
		/// <param name="vbA">The first array, or null.</param>
		/// <param name="vbB">The second array, or null.</param>
		/// <returns>True if both are null, or both have the same bytes.</returns>
		public static bool CompareBytes(byte[] vbA, byte[] vbB)
		{
			if (vbA == null || vbB == null)
				return vbA == vbB;
			if (vbA.Length != vbB.Length)
				return false;
			int nDiff = 0;
			for (int i = 0; i < vbA.Length; i++)
				nDiff |= vbA[i] ^ vbB[i];
			return nDiff == 0;
		}
	}
}
