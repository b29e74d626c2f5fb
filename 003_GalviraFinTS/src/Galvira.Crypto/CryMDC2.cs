using System;

namespace Galvira.Crypto
{
	/// <summary>
	///     The MDC-2 message digest (ISO/IEC 10118-2, modification detection code over DES),
	///     giving 16 bytes.
	/// </summary>
	public sealed class CryMDC2
	{
		/// <summary>
		///     Create an MDC-2 digest with the given padding.
		/// </summary>
		/// <param name="nPadType">The padding of the last block.</param>
		/// <exception cref="ArgumentOutOfRangeException">Unknown padding.</exception>
		public CryMDC2(CryHashPadType nPadType)
		{
			if (nPadType != CryHashPadType.MDC2)
				throw new ArgumentOutOfRangeException();
			m_vbBuffer = new byte[8];
			Initialize();
		}


		/// <summary>
		///     Start a new digest computation.
		/// </summary>
		public void Initialize()
		{
			m_nH = 0x5252525252525252UL;
			m_nHH = 0x2525252525252525UL;
			m_nBuffered = 0;
		}


		/// <summary>
		///     Add a byte array to the digest.
		/// </summary>
		/// <param name="vbData">The data.</param>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="vbData"/> argument was null.
		/// </exception>
		public void HashCore(byte[] vbData)
		{
			if (vbData == null)
				throw new ArgumentNullException();
			foreach (byte b in vbData)
			{
				m_vbBuffer[m_nBuffered++] = b;
				if (m_nBuffered == 8)
				{
					_Block(CryDES.Load(m_vbBuffer, 0));
					m_nBuffered = 0;
				}
			}
		}


		/// <summary>
		///     Finish the computation and get the digest; the object is ready for new data.
		/// </summary>
		/// <returns>The 16-byte digest.</returns>
		public byte[] HashFinal()
		{
			if (m_nBuffered > 0)
			{
				Array.Clear(m_vbBuffer, m_nBuffered, 8 - m_nBuffered);
				_Block(CryDES.Load(m_vbBuffer, 0));
			}
			byte[] vbResult = new byte[16];
			CryDES.Store(m_nH, vbResult, 0);
			CryDES.Store(m_nHH, vbResult, 8);
			Initialize();
			return vbResult;
		}


		private void _Block(ulong nBlock)
		{
			// the first key byte gets the bits '10' resp. '01' in positions 2-3 (from the left)
			ulong nKeyA = (m_nH & ~(0x60UL << 56)) | (0x40UL << 56);
			ulong nKeyB = (m_nHH & ~(0x60UL << 56)) | (0x20UL << 56);
			ulong nA = _Encrypt(nKeyA, nBlock) ^ nBlock;
			ulong nB = _Encrypt(nKeyB, nBlock) ^ nBlock;
			// swap the right halves
			m_nH = (nA & 0xFFFFFFFF00000000UL) | (nB & 0x00000000FFFFFFFFUL);
			m_nHH = (nB & 0xFFFFFFFF00000000UL) | (nA & 0x00000000FFFFFFFFUL);
		}


		private static ulong _Encrypt(ulong nKey, ulong nBlock)
		{
			byte[] vbKey = new byte[8];
			CryDES.Store(nKey, vbKey, 0);
			return new CryDES(vbKey, 0).Crypt(nBlock, true);
		}


		private readonly byte[] m_vbBuffer;
		private int m_nBuffered;
		private ulong m_nH;
		private ulong m_nHH;
	}
}
