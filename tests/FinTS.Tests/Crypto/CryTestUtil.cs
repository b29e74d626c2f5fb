/*
 * Converts the tests' hex vectors to bytes and back, in the uppercase unseparated form the
 * expected strings use.
 */
using System;

namespace Galvira.Crypto.Tests
{
	/// <summary>
	///     Hex conversion for the test vectors.
	/// </summary>
	internal static class CryTestUtil
	{
		internal static byte[] Hex(string sHex)
		{
			sHex = sHex.Replace(" ", "");
			// An odd trailing digit is dropped by the halving.
			byte[] vbData = new byte[sHex.Length / 2];
			for (int i = 0; i < vbData.Length; i++)
				vbData[i] = Convert.ToByte(sHex.Substring(2 * i, 2), 16);
			return vbData;
		}


		internal static string ToHex(byte[] vbData)
		{
			return BitConverter.ToString(vbData).Replace("-", "");
		}
	}
}
