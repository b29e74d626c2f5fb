using System;
using System.Numerics;

namespace Galvira.Crypto
{
	/// <summary>
	///     A big non-negative integer, as used for the RSA key values. The octet string
	///     form of a CryNN is always big-endian and unsigned.
	/// </summary>
	public sealed class CryNN
	{
		/// <summary>
		///     The Fermat number F4 = 65537, the usual RSA public exponent.
		/// </summary>
		public static readonly CryNN NNFERMAT4 = new CryNN(new BigInteger(65537));


		internal CryNN(BigInteger aValue)
		{
			if (aValue.Sign < 0)
				throw new ArgumentOutOfRangeException();
			m_aValue = aValue;
		}


		/// <summary>
		///     Decode a big-endian unsigned octet string.
		/// </summary>
		/// <param name="vbData">The octet string; leading zero bytes are allowed.</param>
		/// <returns>The decoded number.</returns>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="vbData"/> argument was null.
		/// </exception>
		public static CryNN Decode(byte[] vbData)
		{
			if (vbData == null)
				throw new ArgumentNullException();
			return Decode(vbData, 0, vbData.Length);
		}


		/// <summary>
		///     Decode a big-endian unsigned octet string from a part of a byte array.
		/// </summary>
		/// <param name="vbData">The byte array holding the octet string.</param>
		/// <param name="nOffset">The offset of the first (most significant) byte.</param>
		/// <param name="nLength">The number of bytes to decode.</param>
		/// <returns>The decoded number.</returns>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="vbData"/> argument was null.
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		///     The range lies outside the array.
		/// </exception>
		public static CryNN Decode(byte[] vbData, int nOffset, int nLength)
		{
			if (vbData == null)
				throw new ArgumentNullException();
			if (nOffset < 0 || nLength < 0 || nOffset + nLength > vbData.Length)
				throw new ArgumentOutOfRangeException();

			// BigInteger wants little-endian two's complement: reverse and add a zero sign byte.
			byte[] vbLittle = new byte[nLength + 1];
			for (int i = 0; i < nLength; i++)
				vbLittle[i] = vbData[nOffset + nLength - 1 - i];
			return new CryNN(new BigInteger(vbLittle));
		}


		/// <summary>
		///     Get the minimal big-endian octet string of this number (one zero byte for zero).
		/// </summary>
		/// <returns>A new byte array.</returns>
		public byte[] ToBytes()
		{
			byte[] vbLittle = m_aValue.ToByteArray();
			int nLength = vbLittle.Length;
			if (nLength > 1 && vbLittle[nLength - 1] == 0)
				nLength--;
			byte[] vbBig = new byte[nLength];
			for (int i = 0; i < nLength; i++)
				vbBig[i] = vbLittle[nLength - 1 - i];
			return vbBig;
		}


		/// <summary>
		///     Encode this number right-aligned and zero-padded into a part of a byte array.
		/// </summary>
		/// <param name="vbBuffer">The byte array to write to.</param>
		/// <param name="nOffset">The offset of the first byte of the field.</param>
		/// <param name="nLength">The length of the field.</param>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="vbBuffer"/> argument was null.
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		///     The field lies outside the array, or the number does not fit into it.
		/// </exception>
		public void Encode(byte[] vbBuffer, int nOffset, int nLength)
		{
			if (vbBuffer == null)
				throw new ArgumentNullException();
			if (nOffset < 0 || nLength < 0 || nOffset + nLength > vbBuffer.Length)
				throw new ArgumentOutOfRangeException();

			byte[] vbBytes = ToBytes();
			int nSkip = (vbBytes.Length == 1 && vbBytes[0] == 0) ? 1 : 0;
			int nCount = vbBytes.Length - nSkip;
			if (nCount > nLength)
				throw new ArgumentOutOfRangeException();
			Array.Clear(vbBuffer, nOffset, nLength - nCount);
			Buffer.BlockCopy(vbBytes, nSkip, vbBuffer, nOffset + nLength - nCount, nCount);
		}


		/// <summary>
		///     Whether this number is zero.
		/// </summary>
		/// <returns>True if the number is zero.</returns>
		public bool IsZero()
		{
			return m_aValue.IsZero;
		}


		/// <summary>
		///     The value as <see cref="BigInteger"/>, for the arithmetic inside this library.
		/// </summary>
		internal BigInteger Value
		{
			get { return m_aValue; }
		}


		/// <summary>
		///     Encode a value into a new big-endian array of the given length.
		/// </summary>
		internal static byte[] EncodeValue(BigInteger aValue, int nLength)
		{
			byte[] vbBuffer = new byte[nLength];
			new CryNN(aValue).Encode(vbBuffer, 0, nLength);
			return vbBuffer;
		}


		private readonly BigInteger m_aValue;
	}
}
