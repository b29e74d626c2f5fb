using System;
using Galvira.SmartCard.PcSc;

namespace Galvira.SmartCard
{
	/// <summary>
	/// A connection to the card in a PC/SC reader: connect, reconnect, disconnect and transmit APDUs.
	/// </summary>
	public abstract class CardPcScTerminalBase : IDisposable
	{
		// PC/SC part 10: CM_IOCTL_GET_FEATURE_REQUEST and the feature tags used here
		private const int IOCTL_GET_FEATURE_REQUEST = 3400;
		internal const byte FEATURE_VERIFY_PIN_DIRECT = 0x06;
		internal const byte FEATURE_MODIFY_PIN_DIRECT = 0x07;

		private SCardResourceManager m_aResourceManager;
		private IntPtr m_hCard;
		private int m_nProtocol;
		private bool m_fConnected;
		private byte[] m_vbFeatures;

		/// <summary>
		/// Creates a terminal on the resource manager's context.
		/// </summary>
		protected CardPcScTerminalBase(SCardResourceManager aResourceManager)
		{
			if (aResourceManager == null)
				throw new ArgumentNullException("aResourceManager");
			m_aResourceManager = aResourceManager;
		}

		/// <summary>
		/// Connects to the card in the reader; <c>false</c> if there is no card or it can't be had.
		/// </summary>
		public bool Connect(string sReader, SCardAccessMode nMode, SCardProtocolIdentifiers nProtocols)
		{
			if (m_fConnected)
				throw new InvalidOperationException("already connected");
			IntPtr hCard;
			int nProtocol;
			if (SCardNative.Connect(m_aResourceManager.Context, sReader, (int)nMode, (int)nProtocols, out hCard, out nProtocol) != SCardNative.SCARD_S_SUCCESS)
				return false;
			m_hCard = hCard;
			m_nProtocol = nProtocol;
			m_fConnected = true;
			m_vbFeatures = null;
			return true;
		}

		/// <summary>
		/// Connects again to the same card, resetting or powering it as <paramref name="nInit"/> says.
		/// </summary>
		public bool Reconnect(SCardAccessMode nMode, SCardProtocolIdentifiers nProtocols, SCardDisposition nInit)
		{
			if (!m_fConnected)
				return false;
			int nProtocol;
			if (SCardNative.Reconnect(m_hCard, (int)nMode, (int)nProtocols, (int)nInit, out nProtocol) != SCardNative.SCARD_S_SUCCESS)
				return false;
			m_nProtocol = nProtocol;
			return true;
		}

		/// <summary>
		/// Ends the connection, leaving the card as <paramref name="nDisposition"/> says.
		/// </summary>
		public void Disconnect(SCardDisposition nDisposition)
		{
			_Disconnect((int)nDisposition);
		}

		/// <summary>
		/// Transmits the command as it is and returns the card's answer.
		/// </summary>
		/// <exception cref="SCardException">The reader or card failed (e.g. the card was removed).</exception>
		public CardResponseAPDU SendCommand(CardCommandAPDU aCommand)
		{
			if (!m_fConnected)
				throw new InvalidOperationException("not connected");
			byte[] vbSend = aCommand.ToByteArray();
			byte[] vbReceive = new byte[vbSend.Length > 261 ? 65538 : 258];
			int nReceived;
			int nResult = SCardNative.Transmit(m_hCard, m_nProtocol, vbSend, vbReceive, out nReceived);
			if (nResult != SCardNative.SCARD_S_SUCCESS)
				throw new SCardException(nResult, "SCardTransmit");
			return new CardResponseAPDU(vbReceive, nReceived);
		}

		/// <summary>
		/// Ends the connection and resets the card, so that no selection or PIN status outlives it.
		/// </summary>
		public void Dispose()
		{
			_Disconnect((int)SCardDisposition.Reset);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The control code of a reader feature (PC/SC part 10), 0 if the reader has no such feature.
		/// </summary>
		internal int GetFeature(byte bFeature)
		{
			if (!m_fConnected)
				return 0;
			if (m_vbFeatures == null)
			{
				// answer: TLV list, tag = feature, length 4, value = control code big-endian
				byte[] vbAnswer = new byte[256];
				int nReceived;
				if (SCardNative.Control(m_hCard, SCardNative.CtlCode(IOCTL_GET_FEATURE_REQUEST), null, vbAnswer, out nReceived) != SCardNative.SCARD_S_SUCCESS)
					nReceived = 0;
				m_vbFeatures = new byte[nReceived];
				Buffer.BlockCopy(vbAnswer, 0, m_vbFeatures, 0, nReceived);
			}
			for (int n = 0; n + 6 <= m_vbFeatures.Length; n += 6)
			{
				if (m_vbFeatures[n] == bFeature && m_vbFeatures[n + 1] == 4)
					return (m_vbFeatures[n + 2] << 24) | (m_vbFeatures[n + 3] << 16) | (m_vbFeatures[n + 4] << 8) | m_vbFeatures[n + 5];
			}
			return 0;
		}

		/// <summary>
		/// Sends a reader control command; the answer of a PIN pad command is the card's response APDU.
		/// </summary>
		internal CardResponseAPDU SendControl(int nCode, byte[] vbSend)
		{
			byte[] vbReceive = new byte[258];
			int nReceived;
			int nResult = SCardNative.Control(m_hCard, nCode, vbSend, vbReceive, out nReceived);
			if (nResult != SCardNative.SCARD_S_SUCCESS)
				throw new SCardException(nResult, "SCardControl");
			return new CardResponseAPDU(vbReceive, nReceived);
		}

		private void _Disconnect(int nDisposition)
		{
			if (!m_fConnected)
				return;
			SCardNative.Disconnect(m_hCard, nDisposition);
			m_hCard = IntPtr.Zero;
			m_fConnected = false;
		}
	}
}
