using System;

namespace Galvira.SmartCard
{
	/// <summary>
	/// An ISO 7816-4 response APDU: response data followed by the status word SW1 SW2.
	/// </summary>
	public class CardResponseAPDU
	{
		private byte[] m_vbData;
		private int m_nSW;

		/// <summary>
		/// Creates a response from the bytes received from the card (at least SW1 SW2).
		/// </summary>
		internal CardResponseAPDU(byte[] vbResponse, int nLength)
		{
			if (nLength < 2)
				throw new ArgumentException("response without status word", "vbResponse");
			m_vbData = new byte[nLength - 2];
			Buffer.BlockCopy(vbResponse, 0, m_vbData, 0, nLength - 2);
			m_nSW = (vbResponse[nLength - 2] << 8) | vbResponse[nLength - 1];
		}

		/// <summary>
		/// Creates a response from data and status word (GET RESPONSE chains).
		/// </summary>
		internal CardResponseAPDU(byte[] vbData, int nSW, bool fCopy)
		{
			m_vbData = fCopy ? (byte[])vbData.Clone() : vbData;
			m_nSW = nSW;
		}

		/// <summary>The status word SW1 SW2.</summary>
		public int SW
		{
			get { return m_nSW; }
		}

		/// <summary>The first status byte.</summary>
		public byte SW1
		{
			get { return (byte)(m_nSW >> 8); }
		}

		/// <summary>The length of the response data.</summary>
		public int Lr
		{
			get { return m_vbData.Length; }
		}

		/// <summary><c>true</c> for the normal ending 9000.</summary>
		public bool IsSuccessful
		{
			get { return m_nSW == 0x9000; }
		}

		/// <summary>
		/// <c>true</c> for an execution or checking error (SW1 64-6F); 61xx, 62xx and 63xx are
		/// process completions or warnings.
		/// </summary>
		public bool IsError
		{
			get { return SW1 >= 0x64 && SW1 <= 0x6F; }
		}

		/// <summary>
		/// Returns a copy of the response data (an empty array if there are none).
		/// </summary>
		public byte[] GetData()
		{
			return (byte[])m_vbData.Clone();
		}
	}
}
