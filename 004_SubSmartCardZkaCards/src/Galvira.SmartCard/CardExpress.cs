using System;
using System.Windows.Forms;
using Galvira.SmartCard.PcSc;

namespace Galvira.SmartCard
{
	/// <summary>
	/// A card connection with the ISO 7816-4 commands: select, read and update binary and record,
	/// verify and change a PIN (also at the reader's PIN pad), send with 61xx/6Cxx handling.
	/// </summary>
	public class CardExpress : CardPcScTerminalBase
	{
		private byte m_bCLA;

		/// <summary>
		/// Creates a card connection on the resource manager's context.
		/// </summary>
		public CardExpress(SCardResourceManager aResourceManager)
			: base(aResourceManager)
		{
		}

		/// <summary>The class byte of the commands this object builds.</summary>
		public byte CLA
		{
			get { return m_bCLA; }
			set { m_bCLA = value; }
		}

		/// <summary><c>true</c> if the reader has a PIN pad (PC/SC part 10 FEATURE_VERIFY_PIN_DIRECT).</summary>
		public bool CanVerifyPinSecure
		{
			get { return GetFeature(FEATURE_VERIFY_PIN_DIRECT) != 0; }
		}

		/// <summary>
		/// Sends the command; fetches the rest of the data with GET RESPONSE while the card answers 61xx,
		/// and sends again with the right Le when it answers 6Cxx.
		/// </summary>
		public CardResponseAPDU SendCommandEx(CardCommandAPDU aCommand)
		{
			CardResponseAPDU aResponse = SendCommand(aCommand);
			if (aResponse.SW1 == 0x6C)
			{
				aCommand = new CardCommandAPDU(aCommand.CLA, aCommand.INS, aCommand.P1, aCommand.P2, aCommand.GetData(), aResponse.SW & 0xFF);
				aResponse = SendCommand(aCommand);
			}
			if (aResponse.SW1 != 0x61)
				return aResponse;

			byte[] vbData = aResponse.GetData();
			while (aResponse.SW1 == 0x61)
			{
				aResponse = SendCommand(new CardCommandAPDU(aCommand.CLA, 0xC0, 0x00, 0x00, aResponse.SW & 0xFF));
				byte[] vbMore = aResponse.GetData();
				int nOld = vbData.Length;
				Array.Resize(ref vbData, nOld + vbMore.Length);
				Buffer.BlockCopy(vbMore, 0, vbData, nOld, vbMore.Length);
			}
			return new CardResponseAPDU(vbData, aResponse.SW, false);
		}

		/// <summary>SELECT FILE of the master file 3F00.</summary>
		public CardResponseAPDU SelectRoot()
		{
			return SendCommandEx(new CardCommandAPDU(m_bCLA, 0xA4, 0x00, 0x0C, new byte[] { 0x3F, 0x00 }));
		}

		/// <summary>SELECT FILE of an application by its AID (DF name).</summary>
		public CardResponseAPDU SelectApplication(byte[] vbAID)
		{
			return SendCommandEx(new CardCommandAPDU(m_bCLA, 0xA4, 0x04, 0x0C, vbAID));
		}

		/// <summary>SELECT FILE of an EF below the current DF by its file ID.</summary>
		public CardResponseAPDU SelectFile(int nFileID)
		{
			return SendCommandEx(new CardCommandAPDU(m_bCLA, 0xA4, 0x02, 0x0C, new byte[] { (byte)(nFileID >> 8), (byte)nFileID }));
		}

		/// <summary>READ BINARY of the current EF (offset up to 7FFF; Le 0 = all up to 256).</summary>
		public CardResponseAPDU ReadBinary(int nOffset, byte bLe)
		{
			return SendCommandEx(new CardCommandAPDU(m_bCLA, 0xB0, (byte)((nOffset >> 8) & 0x7F), (byte)nOffset, bLe));
		}

		/// <summary>READ BINARY of the EF with the short file ID (offset up to FF).</summary>
		public CardResponseAPDU ReadBinary(byte bSFI, int nOffset, byte bLe)
		{
			return SendCommandEx(new CardCommandAPDU(m_bCLA, 0xB0, (byte)(0x80 | bSFI), (byte)nOffset, bLe));
		}

		/// <summary>UPDATE BINARY of the current EF.</summary>
		public CardResponseAPDU UpdateBinary(int nOffset, byte[] vbData)
		{
			return SendCommandEx(new CardCommandAPDU(m_bCLA, 0xD6, (byte)((nOffset >> 8) & 0x7F), (byte)nOffset, vbData));
		}

		/// <summary>READ RECORD by number from the current EF.</summary>
		public CardResponseAPDU ReadRecord(byte bRecord, byte bLe)
		{
			return SendCommandEx(new CardCommandAPDU(m_bCLA, 0xB2, bRecord, 0x04, bLe));
		}

		/// <summary>UPDATE RECORD by number in the current EF.</summary>
		public CardResponseAPDU UpdateRecord(byte bRecord, byte[] vbData)
		{
			return SendCommandEx(new CardCommandAPDU(m_bCLA, 0xDC, bRecord, 0x04, vbData));
		}

		/// <summary>
		/// VERIFY with the PIN coded as the control says; <c>null</c> if the PIN does not fit it.
		/// </summary>
		public CardResponseAPDU VerifyPin(CardPinControl aControl, string sPin)
		{
			CardCommandAPDU aCommand = aControl.BuildCommand(sPin, null);
			return aCommand == null ? null : SendCommandEx(aCommand);
		}

		/// <summary>
		/// VERIFY with the PIN entered at the reader's PIN pad (the dialogs show a note meanwhile), or, for a
		/// reader without one, entered in the dialogs. <c>null</c> if the entry was cancelled.
		/// </summary>
		public CardResponseAPDU VerifyPin(IWin32Window aOwner, ICardDialogs aDialogs, CardPinControl aControl, string sHeading, string sPrompt)
		{
			int nFeature = GetFeature(FEATURE_VERIFY_PIN_DIRECT);
			if (nFeature == 0)
			{
				string sPin, sNewPin;
				if (!aDialogs.EnterPin(aOwner, sHeading, sPrompt, aControl, false, out sPin, out sNewPin))
					return null;
				return VerifyPin(aControl, sPin);
			}
			return _PinPad(aOwner, aDialogs, sHeading, sPrompt, nFeature, aControl.BuildPinPadStructure(false));
		}

		/// <summary>
		/// CHANGE REFERENCE DATA with old and new PIN coded as the control says; <c>null</c> if a PIN does not fit it.
		/// </summary>
		public CardResponseAPDU ChangePin(CardPinControl aControl, string sOldPin, string sNewPin)
		{
			CardCommandAPDU aCommand = aControl.BuildCommand(sOldPin, sNewPin);
			return aCommand == null ? null : SendCommandEx(aCommand);
		}

		/// <summary>
		/// CHANGE REFERENCE DATA with the PINs entered at the reader's PIN pad, or, for a reader without one,
		/// entered in the dialogs. <c>null</c> if the entry was cancelled.
		/// </summary>
		public CardResponseAPDU ChangePin(IWin32Window aOwner, ICardDialogs aDialogs, CardPinControl aControl, string sHeading, string sPrompt)
		{
			int nFeature = GetFeature(FEATURE_MODIFY_PIN_DIRECT);
			if (nFeature == 0)
			{
				string sPin, sNewPin;
				if (!aDialogs.EnterPin(aOwner, sHeading, sPrompt, aControl, true, out sPin, out sNewPin))
					return null;
				return ChangePin(aControl, sPin, sNewPin);
			}
			return _PinPad(aOwner, aDialogs, sHeading, sPrompt, nFeature, aControl.BuildPinPadStructure(true));
		}

		private CardResponseAPDU _PinPad(IWin32Window aOwner, ICardDialogs aDialogs, string sHeading, string sPrompt, int nFeature, byte[] vbStructure)
		{
			aDialogs.ShowPinPadNote(aOwner, sHeading, sPrompt);
			try
			{
				CardResponseAPDU aResponse = SendControl(nFeature, vbStructure);
				// 6400 timeout, 6401 cancel key at the reader
				if (aResponse.SW == 0x6400 || aResponse.SW == 0x6401)
					return null;
				return aResponse;
			}
			finally
			{
				aDialogs.ClosePinPadNote();
			}
		}
	}
}
