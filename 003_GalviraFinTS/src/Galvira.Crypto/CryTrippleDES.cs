using System;

namespace Galvira.Crypto
{
	/// <summary>
	///     Triple DES (EDE) in CBC mode with two (16-byte key) or three (24-byte key) DES keys.
	///     The initialisation vector is zero unless one is given, as FinTS prescribes for its
	///     2-key Triple DES. Keys with equal parts (single DES) and weak keys are accepted.
	/// </summary>
	public class CryTrippleDES : CryBlockCipher
	{
		/// <summary>
		///     Create a Triple DES cipher with a zero initialisation vector.
		/// </summary>
		/// <param name="nKeyLength">The key length in bytes: 16 or 24.</param>
		/// <exception cref="ArgumentOutOfRangeException">
		///     The key length was neither 16 nor 24.
		/// </exception>
		public CryTrippleDES(int nKeyLength)
			: this(nKeyLength, new byte[BLOCKSIZE])
		{
		}


		/// <summary>
		///     Create a Triple DES cipher with the given initialisation vector.
		/// </summary>
		/// <param name="nKeyLength">The key length in bytes: 16 or 24.</param>
		/// <param name="vbIV">The 8-byte initialisation vector.</param>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="vbIV"/> argument was null.
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		///     The key length was neither 16 nor 24, or the vector is not 8 bytes long.
		/// </exception>
		public CryTrippleDES(int nKeyLength, byte[] vbIV)
		{
			if (vbIV == null)
				throw new ArgumentNullException();
			if ((nKeyLength != 16 && nKeyLength != 24) || vbIV.Length != BLOCKSIZE)
				throw new ArgumentOutOfRangeException();
			m_nKeyLength = nKeyLength;
			m_nIV = CryDES.Load(vbIV, 0);
		}


		/// <summary>
		///     The block size: 8 bytes.
		/// </summary>
		public override int BlockSize
		{
			get { return BLOCKSIZE; }
		}


		/// <summary>
		///     Set the key and the direction, and restart the chaining at the initialisation vector.
		/// </summary>
		/// <param name="vbKey">The key, of the length given to the constructor.</param>
		/// <param name="fEncrypt">True to encrypt, false to decrypt.</param>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="vbKey"/> argument was null.
		/// </exception>
		/// <exception cref="ArgumentException">
		///     The key has the wrong length.
		/// </exception>
		public override void Initialize(byte[] vbKey, bool fEncrypt)
		{
			if (vbKey == null)
				throw new ArgumentNullException();
			if (vbKey.Length != m_nKeyLength)
				throw new ArgumentException("Wrong Triple DES key length.");
			m_aK1 = new CryDES(vbKey, 0);
			m_aK2 = new CryDES(vbKey, 8);
			m_aK3 = m_nKeyLength == 24 ? new CryDES(vbKey, 16) : m_aK1;
			m_fEncrypt = fEncrypt;
			m_nChain = m_nIV;
		}


		/// <summary>
		///     Encrypt or decrypt one 8-byte block, chained to the previous one (CBC).
		/// </summary>
		/// <param name="vbInput">The array holding the input block.</param>
		/// <param name="nInputOffset">The offset of the input block.</param>
		/// <param name="vbOutput">The array receiving the output block.</param>
		/// <param name="nOutputOffset">The offset of the output block.</param>
		/// <exception cref="InvalidOperationException">
		///     No key was set through <see cref="Initialize"/>.
		/// </exception>
		public override void CryptBlock(byte[] vbInput, int nInputOffset, byte[] vbOutput, int nOutputOffset)
		{
			if (m_aK1 == null)
				throw new InvalidOperationException();
			ulong nInput = CryDES.Load(vbInput, nInputOffset);
			ulong nOutput;
			if (m_fEncrypt)
			{
				nOutput = m_aK3.Crypt(m_aK2.Crypt(m_aK1.Crypt(nInput ^ m_nChain, true), false), true);
				m_nChain = nOutput;
			}
			else
			{
				nOutput = m_aK1.Crypt(m_aK2.Crypt(m_aK3.Crypt(nInput, false), true), false) ^ m_nChain;
				m_nChain = nInput;
			}
			CryDES.Store(nOutput, vbOutput, nOutputOffset);
		}


		/// <summary>
		///     Generate a random key of the configured length with odd parity.
		/// </summary>
		/// <returns>The new key.</returns>
		public override byte[] GenerateKey()
		{
			byte[] vbKey = CryRandom.GetRandomBytes(m_nKeyLength);
			MakeOddParity(vbKey);
			return vbKey;
		}


		/// <summary>
		///     Whether every byte of a DES key has odd parity.
		/// </summary>
		/// <param name="vbKey">The key.</param>
		/// <returns>True if all bytes have an odd number of one bits.</returns>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="vbKey"/> argument was null.
		/// </exception>
		public static bool IsOddParity(byte[] vbKey)
		{
			if (vbKey == null)
				throw new ArgumentNullException();
			foreach (byte b in vbKey)
			{
				if (!_HasOddParity(b))
					return false;
			}
			return true;
		}


		/// <summary>
		///     Set the lowest bit of every byte of a DES key so that the byte has odd parity.
		/// </summary>
		/// <param name="vbKey">The key, changed in place.</param>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="vbKey"/> argument was null.
		/// </exception>
		public static void MakeOddParity(byte[] vbKey)
		{
			if (vbKey == null)
				throw new ArgumentNullException();
			for (int i = 0; i < vbKey.Length; i++)
			{
				if (!_HasOddParity(vbKey[i]))
					vbKey[i] ^= 1;
			}
		}


		private static bool _HasOddParity(byte b)
		{
			int nBits = 0;
			for (int v = b; v != 0; v >>= 1)
				nBits += v & 1;
			return (nBits & 1) == 1;
		}


		private const int BLOCKSIZE = 8;

		private readonly int m_nKeyLength;
		private readonly ulong m_nIV;
		private CryDES m_aK1;
		private CryDES m_aK2;
		private CryDES m_aK3;
		private bool m_fEncrypt;
		private ulong m_nChain;
	}
}
