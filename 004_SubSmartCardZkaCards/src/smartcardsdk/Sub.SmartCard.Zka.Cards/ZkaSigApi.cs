using System;
using System.Text;
using System.Windows.Forms;
using Galvira.SmartCard;

namespace Galvira.SmartCard.Zka
{
	/// <summary>
	/// Provides the operations defined by the ZKA SIG specification for asymmetric key cards.
	/// </summary>
	public class ZkaSigApi
	{
		// ZKA identifiers
		private static byte[] AID_DF_SIG = new byte[] { 0xD2, 0x76, 0x00, 0x00, 0x66, 0x01 };
		private static byte[] AID_DF_NOTEPAD = new byte[] { 0xD2, 0x76, 0x00, 0x00, 0x25, 0x4E, 0x50, 0x01, 0x00 };

		private const int FID_EF_ID =		0x0003;		// Card ID
		private const int FID_EF_PWDD =		0x0015;		// password file

		// asymmetric keys
		private const int FID_EF_PK_CH_DS =	0x0E04;		// Signature	
		private const int FID_EF_PK_CH_AUT = 0x0E02;	// Authentication
		private const int FID_EF_PK_CH_KE =	0x0E03;		// Decryption

		// X509 certificates
		private const int FID_EF_C_X509_CH_DS =		0xC000;		// Signature	
		private const int FID_EF_C_X509_CH_AUT =	0xC500;		// Authentication
		private const int FID_EF_C_X509_CH_KE =		0xC200;		// Decryption

		// more files
		private const int FID_EF_KEYD =		0x0013;		// key usage counter
		private const int FID_EF_SSD =		0x1F00;		// signing key system control structure
		private const int FID_EF_NOTEPAD =	0xA611;		// notepad

		private CardExpress m_aCard;
		private byte[]		m_vbEFID;
		private CardDataObjectList m_aEFSSD;
		private bool		m_fKeyFlag;
		private int			m_nSE;

		/// <summary>
		///		Returns the CardExpress object representing the card on which the
		///		API was initialized, or <c>null</c> if the API is not initialized.
		/// </summary>
		public CardExpress CardHandle
		{ 
			get { return m_aCard; }
		}

		/// <summary>
		///		Returns the contents of the ZKA_EF_ID file (Card ID) or <c>null</c>
		///		of the API is not initialized.
		/// </summary>
		public byte[] EFID
		{
			get { return m_vbEFID; }
		}

		/// <summary>
		///		Returns <c>true</c> if a key policy is in force for the administrative
		///		keys.
		/// </summary>
		public bool KeyFlag
		{
			get { return m_fKeyFlag; }
		}

		/// <summary>
		///		Initializes the ZKA Signature API object on a smart card with Card Operating
		///		System Version 1.4.
		/// </summary>
		/// <param name="aCard">The CardExpress object representing the smart card.</param>
		/// <returns>
		///		<c>true</c> if the API could be initiliazed on the card, else <c>false</c>.
		/// </returns>
		public bool ZkaInitSignatureApplication(CardExpress aCard)
		{
			if (aCard == null)
				throw new ArgumentNullException("aCard", "ZkaInitSignatureApplication");

			// A second init without ZkaFiniSignatureApplication in between is refused.
			if (m_aCard != null)
				throw new InvalidOperationException("ZkaInitSignatureApplication");

			CardResponseAPDU aResponse;
			byte[] vbEFID = null;

			// get card ID
			aResponse = aCard.SelectFile(FID_EF_ID);
			if (aResponse.IsError)
				return false;
			// Le 0 asks for the whole first record.
			aResponse = aCard.ReadRecord(1, 0);
			if (aResponse.IsError)
				return false;
			vbEFID = aResponse.GetData();

			// just select the SIG application
			aResponse = aCard.SelectApplication(AID_DF_SIG);
			if (aResponse.IsError)
				return false;

			// select EF_SSD and read its contents
			// (EF_SSD may be longer than 254 bytes, more than a simple read might retrieve)
			aResponse = aCard.SelectFile(FID_EF_SSD);
			if (aResponse.IsError)
				return false;
			byte[] vbData = _ReadBinaryFile(aCard);
			if (vbData == null)
				return false;

			// check EF_SSD contents
			CardDataObjectList aEFSSD = new CardDataObjectList();
			try
			{
				aEFSSD.Parse(vbData);
			}
			catch
			{
				return false;
			}
			CardDataObject aConfig = aEFSSD.Find(0xaa);
			if (aConfig == null)
				return false;

			CardDataObject aE = aConfig.Find(0x87);
			if (aE == null)
				return false;
			// The 0x87 value must be exactly 1C 20 or 1C 50, and any other length or value rejects
			// the card. 1C 50 turns on KeyFlag.
			if (aE.Length != 2
				|| aE.Value[0] != 0x1C
				|| (aE.Value[1] != 0x20 && aE.Value[1] != 0x50))
					return false;

			// All fine: keep state
			m_aCard		= aCard;
			m_vbEFID	= vbEFID;
			m_aEFSSD	= aEFSSD;
			m_fKeyFlag	= (aE.Value[1] == 0x50);

			return true;
		}

		/// <summary>
		///		Finalizes the API. After calling this method, any other call to the API
		///		or to the member of the underlying CardExpress object will fail.
		/// </summary>
		public void ZkaFiniSignatureApplication()
		{
			m_aCard	= null;
			m_vbEFID = null;
			m_aEFSSD = null;
			m_fKeyFlag = false;
			// Clearing m_nSE makes the next initialized use send MSE RESTORE again.
			m_nSE = 0;
		}

		/// <summary>
		/// Verifies a ZKA Signature API CSA password.
		/// </summary>
		/// <param name="sCsaPassword">The CSA password</param>
		/// <remarks>
		///		<para>
		///			This function performs the VERIFY operation with password reference 3 (CSA password).
		///		</para>
		/// </remarks>
		/// <returns>
		///		Response SW, where 0x6300 or 0x63Cn signals an error, e.g. wrong CSA password.
		///		0x9000 is OK.	
		///	</returns>
		public int ZkaVerifyCsaPassword(string sCsaPassword)
		{
			if (sCsaPassword == null)
				throw new ArgumentNullException("sCsaPassword", "ZkaVerifyCsaPassword");
            if (m_aCard == null)
				throw new InvalidOperationException("ZkaVerifyCsaPassword");

			// Only 6 to 8 characters are accepted here, although the PIN control itself allows 4.
			if (sCsaPassword.Length < 6 || sCsaPassword.Length > 8) 
				throw new ArgumentException("ZkaVerifyCsaPassword");

            CardPinControl aPinCtl = _GetCsaPasswordPinControl();
            CardResponseAPDU aResponse = m_aCard.VerifyPin(aPinCtl, sCsaPassword);
            if (aResponse == null)
				throw new ArgumentException("ZkaVerifyCsaPassword");

			return aResponse.SW;
		}

		/// <summary>
		/// Verifies a ZKA Signature API CSA password using the trusted input path.
		/// </summary>
		/// <param name="aOwner">Optional owner window for the dialog.</param>
		/// <param name="aCardForm">Optional <see cref="ICardDialogs"/> interface 
		/// on an object that provides navigation interface.
		/// </param>
		/// <param name="sHeading">Dialog heading</param>
		/// <param name="sPrompt">Dialog prompt</param>
		/// <remarks>
		///		<para>
		///			This function performs a VERIFY operation with password reference 3 (CSA password)
		///			using the trusted input path via the <see cref="CardExpress"/> object this API
		///			is based on.
		///		</para>
		///		<para>
		///			If <paramref name="aCardForm"/> is <c>null</c>, this function provides
		///			a <see cref="CardDialogsForm"/> object. This object is suitable for
		///			quick testing, but not recommended for professional use.
		///		</para>
		/// </remarks>
		/// <returns>
		///		Response SW, where 0x6300 or 0x63Cn signals an error, e.g. wrong password.
		///		0 is returned if the dialog was cancelled.
		///	</returns>
		public int ZkaVerifyCsaPasswordSecure(IWin32Window aOwner, ICardDialogs aCardForm, string sHeading, string sPrompt)
		{
			if (sHeading == null || sPrompt == null)
				throw new ArgumentNullException();
			if (m_aCard == null)
				throw new InvalidOperationException("ZkaVerifyCsaPasswordSecure");

			if (aCardForm == null)
			{
				CardDialogsForm aDialogs = new CardDialogsForm();
				aDialogs.EnterPinLabel		= CardTexts.Get("CsaPasswordLabel");
				aCardForm = aDialogs;			
			}

			CardPinControl aPinCtl = _GetCsaPasswordPinControl();
			CardResponseAPDU aResponse = m_aCard.VerifyPin(aOwner, aCardForm, aPinCtl, sHeading, sPrompt);
			// A null response means the dialog was cancelled. 0 is used for that because no ISO
			// 7816-4 status word is 0000.
			if (aResponse == null)
				return 0;					// cancel
			return aResponse.SW;
		}

		/// <summary>
		/// Changes a ZKA Signature API CSA password.
		/// </summary>
		/// <param name="sOldCsaPassword">The old CSA password</param>
		/// <param name="sNewCsaPassword">The new CSA password</param>
		/// <remarks>
		///		<para>
		///			This function performs the CHANGE REFERENCE DATA operation with password reference 3 (CSA password).
		///		</para>
		/// </remarks>
		/// <returns>
		///		Response SW, where 0x6300 or 0x63Cn signals an error, e.g. wrong CSA password.
		///		0x9000 is OK.
		///	</returns>
		public int ZkaChangeCsaPassword(string sOldCsaPassword, string sNewCsaPassword)
		{
			if (sOldCsaPassword == null)
				throw new ArgumentNullException("sOldCsaPassword", "ZkaChangeCsaPassword");
			if (sNewCsaPassword == null)
				throw new ArgumentNullException("sNewCsaPassword", "ZkaChangeCsaPassword");
			if (m_aCard == null)
				throw new InvalidOperationException("ZkaChangeCsaPassword");

			// The old password may have 4 or 5 characters while the new one needs 6. A short
			// password can thus be replaced but never set.
			if (sOldCsaPassword.Length < 4 || sOldCsaPassword.Length > 8 
				|| sNewCsaPassword.Length < 6 || sNewCsaPassword.Length > 8)
				throw new ArgumentException("ZkaChangeCsaPassword");

			CardPinControl aPinCtl = _GetModifyCsaPasswordPinControl();
			CardResponseAPDU aResponse = m_aCard.ChangePin(aPinCtl, sOldCsaPassword, sNewCsaPassword);
			if (aResponse == null)
				throw new ArgumentException("ZkaChangeCsaPassword");

			return aResponse.SW;
		}

		/// <summary>
		/// Changes a ZKA Signature API CSA password using the trusted input path.
		/// </summary>
		/// <param name="aOwner">Optional owner window for the dialog.</param>
		/// <param name="aCardForm">Optional <see cref="ICardDialogs"/> interface 
		/// on an object that provides navigation interface.
		/// </param>
		/// <param name="sHeading">Dialog heading</param>
		/// <param name="sPrompt">Dialog prompt</param>
		/// <remarks>
		///		<para>
		///			This function performs the CHANGE REFERENCE DATA operation with password reference 3 (CSA password)
		///			using the trusted input path via the <see cref="CardExpress"/> object this API
		///			is based on.
		///		</para>
		///		<para>
		///			If <paramref name="aCardForm"/> is <c>null</c>, this function provides
		///			a <see cref="CardDialogsForm"/> object. This object is suitable for
		///			quick testing, but not recommended for professional use.
		///		</para>
		/// </remarks>
		/// <returns>
		///		Response SW, where 0x6300 or 0x63Cn signals an error, e.g. wrong password.
		///		0 is returned if the dialog was cancelled.
		///	</returns>
		public int ZkaChangeCsaPasswordSecure(IWin32Window aOwner, ICardDialogs aCardForm, string sHeading, string sPrompt)
		{
			if (sHeading == null || sPrompt == null)
				throw new ArgumentNullException();
			if (m_aCard == null)
				throw new InvalidOperationException("ZkaChangeSignaturePinSecure");

			if (aCardForm == null)
			{
				CardDialogsForm aDialogs = new CardDialogsForm();
				aDialogs.EnterOldPinLabel	= CardTexts.Get("OldCsaPasswordLabel");
				aDialogs.EnterNewPinLabel	= CardTexts.Get("NewCsaPasswordLabel");
				aDialogs.RepeatNewPinLabel	= CardTexts.Get("RepeatNewCsaPasswordLabel");
				aCardForm = aDialogs;			
			}

			CardPinControl aPinCtl = _GetModifyCsaPasswordPinControl();
			CardResponseAPDU aResponse = m_aCard.ChangePin(aOwner, aCardForm, aPinCtl, sHeading, sPrompt);
			if (aResponse == null)
				return 0;					// cancel
			return aResponse.SW;
		}

		/// <summary>
		/// Determines the CSA password state of an asymmetric key smart card.
		/// </summary>
		/// <returns>Response SW of the card. 0x9000 is OK.
		///	</returns>
		/// <remarks>
		///		This function performs a VERIFY operation without data for password reference 3.
		/// </remarks>
		public int ZkaGetCsaPasswordChangeState()
		{
			// VERIFY without a data field only asks for the state of reference 3. Under ISO 7816-4
			// it answers 9000 or 63Cn with n tries left, and it uses up no try.
			_EnsureSE1();
			CardCommandAPDU aCommand = new CardCommandAPDU(
				m_aCard.CLA, 0x20, 0x00, 0x03);
			CardResponseAPDU aResponse = m_aCard.SendCommand(aCommand);

			return aResponse.SW;
		}

		/// <summary>
		/// Verifies a ZKA Signature API signature password.
		/// </summary>
		/// <param name="sSignaturePin">The signature password (PIN), 4 - 12 characters</param>
		/// <remarks>
		///		<para>
		///			This function performs the VERIFY operation with password reference 0x81 (signature password / PIN).
		///		</para>
		/// </remarks>
		/// <returns>
		///		Response SW, where 0x6300 or 0x63Cn signals an error, e.g. wrong PIN.
		///		0x9000 is OK.	
		///	</returns>
		public int ZkaVerifySignaturePin(string sSignaturePin)
		{
			if (sSignaturePin == null)
				throw new ArgumentNullException("sSignaturePin", "ZkaVerifySignaturePin");
			if (m_aCard == null)
				throw new InvalidOperationException("ZkaVerifySignaturePin");

			// 4 to 12 characters, matching MinLength and MaxLength of the signature PIN control.
			if (sSignaturePin.Length < 4 || sSignaturePin.Length > 12) 
				throw new ArgumentException("ZkaVerifySignaturePin");

            // Building the control already sends MSE RESTORE and reselects DF_SIG, so it has to
            // run before VerifyPin.
            CardPinControl aPinCtl = _GetSignaturePinControl();
            CardResponseAPDU aResponse = m_aCard.VerifyPin(aPinCtl, sSignaturePin);
            if (aResponse == null)
				throw new ArgumentException("ZkaVerifySignaturePin");

			return aResponse.SW;
		}

		/// <summary>
		/// Verifies a ZKA Signature API signature password using the trusted input path.
		/// </summary>
		/// <param name="aOwner">Optional owner window for the dialog.</param>
		/// <param name="aCardForm">Optional <see cref="ICardDialogs"/> interface 
		/// on an object that provides navigation interface.
		/// </param>
		/// <param name="sHeading">Dialog heading</param>
		/// <param name="sPrompt">Dialog prompt</param>
		/// <remarks>
		///		<para>
		///			This function performs a VERIFY operation with password reference 0x81 (signature password / PIN)
		///			using the trusted input path via the <see cref="CardExpress"/> object this API
		///			is based on.
		///		</para>
		///		<para>
		///			If <paramref name="aCardForm"/> is <c>null</c>, this function provides
		///			a <see cref="CardDialogsForm"/> object. This object is suitable for
		///			quick testing, but not recommended for professional use.
		///		</para>
		/// </remarks>
		/// <returns>
		///		Response SW, where 0x6300 or 0x63Cn signals an error, e.g. wrong password.
		///		0 is returned if the dialog was cancelled.
		///	</returns>
		public int ZkaVerifySignaturePinSecure(IWin32Window aOwner, ICardDialogs aCardForm, string sHeading, string sPrompt)
		{
			if (sHeading == null || sPrompt == null)
				throw new ArgumentNullException();
			if (m_aCard == null)
				throw new InvalidOperationException("ZkaVerifySignaturePinSecure");

			if (aCardForm == null)
			{
				CardDialogsForm aDialogs = new CardDialogsForm();
				aDialogs.EnterPinLabel		= CardTexts.Get("SignaturePinLabel");
				aCardForm = aDialogs;			
			}

			CardPinControl aPinCtl = _GetSignaturePinControl();
			CardResponseAPDU aResponse = m_aCard.VerifyPin(aOwner, aCardForm, aPinCtl, sHeading, sPrompt);
			if (aResponse == null)
				return 0;					// cancel
			return aResponse.SW;
		}

		/// <summary>
		/// Changes a ZKA Signature API signature password.
		/// </summary>
		/// <param name="sOldSignaturePin">The old signature password (4 - 12 characters)</param>
		/// <param name="sNewSignaturePin">The new signature password (6 - 12 characters)</param>
		/// <remarks>
		///		<para>
		///			This function performs the CHANGE REFERENCE DATA operation with password reference 0x81 (signature password / PIN).
		///		</para>
		/// </remarks>
		/// <returns>
		///		Response SW, where 0x6300 or 0x63Cn signals an error, e.g. wrong PIN.
		///		0x9000 is OK.
		///	</returns>
		public int ZkaChangeSignaturePin(string sOldSignaturePin, string sNewSignaturePin)
		{
			if (sOldSignaturePin == null)
				throw new ArgumentNullException("sOldSignaturePin", "ZkaChangeSignaturePin");
			if (sNewSignaturePin == null)
				throw new ArgumentNullException("sNewSignaturePin", "ZkaChangeSignaturePin");
			if (m_aCard == null)
				throw new InvalidOperationException("ZkaChangeSignaturePin");

			// The old PIN may have 4 or 5 digits while the new one needs at least 6. Both are
			// capped at 12.
			if (sOldSignaturePin.Length < 4 || sOldSignaturePin.Length > 12 
				|| sNewSignaturePin.Length < 6 || sNewSignaturePin.Length > 12)
				throw new ArgumentException("ZkaChangeSignaturePin");

			CardPinControl aPinCtl = _GetModifySignaturePinControl();
			CardResponseAPDU aResponse = m_aCard.ChangePin(aPinCtl, sOldSignaturePin, sNewSignaturePin);
			if (aResponse == null)
				throw new ArgumentException("ZkaChangeSignaturePin");

			return aResponse.SW;
		}

		/// <summary>
		/// Changes a ZKA Signature API signature password using the trusted input path.
		/// </summary>
		/// <param name="aOwner">Optional owner window for the dialog.</param>
		/// <param name="aCardForm">Optional <see cref="ICardDialogs"/> interface 
		/// on an object that provides navigation interface.
		/// </param>
		/// <param name="sHeading">Dialog heading</param>
		/// <param name="sPrompt">Dialog prompt</param>
		/// <remarks>
		///		<para>
		///			This function performs the CHANGE REFERENCE DATA operation with password reference 0x81 (signature password / PIN)
		///			using the trusted input path via the <see cref="CardExpress"/> object this API
		///			is based on.
		///		</para>
		///		<para>
		///			If <paramref name="aCardForm"/> is <c>null</c>, this function provides
		///			a <see cref="CardDialogsForm"/> object. This object is suitable for
		///			quick testing, but not recommended for professional use.
		///		</para>
		/// </remarks>
		/// <returns>
		///		Response SW, where 0x6300 or 0x63Cn signals an error, e.g. wrong password.
		///		0 is returned if the dialog was cancelled.
		///	</returns>
		public int ZkaChangeSignaturePinSecure(IWin32Window aOwner, ICardDialogs aCardForm, string sHeading, string sPrompt)
		{
			if (sHeading == null || sPrompt == null)
				throw new ArgumentNullException();
			if (m_aCard == null)
				throw new InvalidOperationException("ZkaChangeSignaturePinSecure");

			if (aCardForm == null)
			{
				CardDialogsForm aDialogs = new CardDialogsForm();
				aDialogs.EnterOldPinLabel	= CardTexts.Get("OldSignaturePinLabel");
				aDialogs.EnterNewPinLabel	= CardTexts.Get("NewSignaturePinLabel");
				aDialogs.RepeatNewPinLabel	= CardTexts.Get("RepeatNewSignaturePinLabel");
				aCardForm = aDialogs;			
			}

			CardPinControl aPinCtl = _GetModifySignaturePinControl();
			CardResponseAPDU aResponse = m_aCard.ChangePin(aOwner, aCardForm, aPinCtl, sHeading, sPrompt);
			if (aResponse == null)
				return 0;					// cancel
			return aResponse.SW;
		}

		/// <summary>
		/// Determines the signature password state of an asymmetric key smart card.
		/// </summary>
		/// <returns>Response SW of the card. 0x9000 is OK.
		///	</returns>
		/// <remarks>
		///		This function performs a VERIFY operation without data for password reference 0x81.
		/// </remarks>
		public int ZkaGetSignaturePinChangeState()
		{
			_EnsureSE1();
			// Reference 0x81 is DF-specific, so DF_SIG is reselected before the empty VERIFY.
			_ReselectDFSIG();

			CardCommandAPDU aCommand = new CardCommandAPDU(
				m_aCard.CLA, 0x20, 0x00, 0x81);
			CardResponseAPDU aResponse = m_aCard.SendCommand(aCommand);

			return aResponse.SW;
		}

		/// <summary>
		/// Reads the notepad.
		/// </summary>
		/// <param name="nRecNo">The record number to read (1 - 255)</param>
		/// <returns>
		///		The record data, or <c>null</c> if the notepad application could not be selected.
		///		The notepad application is selected first, the record is read, and then the
		///		signature application is selected again.
		/// </returns>
		public byte[] ZkaReadNotepad(int nRecNo)
		{
			if (nRecNo < 1 || nRecNo > 255)
				throw new ArgumentOutOfRangeException("ZkaReadNotepad");
			if (m_aCard == null)
				throw new InvalidOperationException("ZkaReadNotepad");

			CardResponseAPDU aResponse;
			byte[] vbResult = null;

			aResponse = m_aCard.SelectApplication(AID_DF_NOTEPAD);
			if (aResponse.IsError)
				return null;

			// P2 0xD4 names the record file by its short identifier in bits 8 to 4, and the low
			// bits 100 make P1 the record number. Le 0 reads the whole record.
			CardCommandAPDU aCommand = new CardCommandAPDU(0x00, 0xB2, (byte)nRecNo, 0xD4, 0);
			aResponse = m_aCard.SendCommand(aCommand);
			if (aResponse.IsError && aResponse.SW != 0x6A83)	// ignore that Empty Record
				throw new ZkaSigException(aResponse.SW, "READ RECORD");			
			// SW 6A83, record not found, is read as an empty record and gives null instead of an
			// exception.
			vbResult = aResponse.SW == 0x6A83 ? null : aResponse.GetData();

			// DF_SIG is selected again in both cases, so later commands find the signature
			// application current.
			aResponse = m_aCard.SelectApplication(AID_DF_SIG);
			if (aResponse.IsError)
				throw new ZkaSigException(aResponse.SW, "SELECT");
			if (aResponse.SW == 0x6a83)
				return null;

			return vbResult;
		}

		/// <summary>
		/// Writes the notepad.
		/// </summary>
		/// <param name="nRecNo">The record number to write (1 - 255)</param>
		/// <param name="vbRecData">The record data to write to the card.</param>
		/// <remarks>
		///		The notepad application is selected first, the record is updated, and then the
		///		signature application is selected again. Nothing is written if the notepad
		///		application could not be selected.
		///	</remarks>
		public void ZkaWriteNotepad(int nRecNo, byte[] vbRecData)
		{
			if (nRecNo < 1 || nRecNo > 255)
				throw new ArgumentOutOfRangeException("ZkaWriteNotepad");
			if (m_aCard == null)
				throw new InvalidOperationException("ZkaWriteNotepad");

			CardResponseAPDU aResponse;
			aResponse = m_aCard.SelectApplication(AID_DF_NOTEPAD);
			if (aResponse.IsError)
				return; 

			// This uses the same addressing as READ RECORD, and UPDATE RECORD replaces the whole
			// record with vbRecData.
			CardCommandAPDU aCommand = new CardCommandAPDU(0x00, 0xDC, (byte)nRecNo, 0xD4, vbRecData);
			aResponse = m_aCard.SendCommand(aCommand);
			if (aResponse.IsError)
				throw new ZkaSigException(aResponse.SW, "UPDATE RECORD");			

			// DF_SIG is selected again after a successful write, as after a read.
			aResponse = m_aCard.SelectApplication(AID_DF_SIG);
			if (aResponse.IsError)
				throw new ZkaSigException(aResponse.SW, "SELECT");
		}


		/// <summary>
		/// Reads the public asymmetric key with the specified ID from the card.
		/// </summary>
		/// <param name="nKeyID">The ID of the key to read. This must be one of <c>ZkaKeyID.PK_CH_DS</c>, <c>ZkaKeyID.PK_CH_AUT</c>, or <c>ZkaKeyID.PK_CH_KE</c>.</param>
		/// <returns>
		///		The contents of the EF holding the key, or <c>null</c> if the file could not
		///		be selected or is empty.
		///	</returns>
		public byte[] ZkaReadPublicKey(ZkaKeyID nKeyID)
		{
			if (m_aCard == null)
				throw new InvalidOperationException("ZkaReadPublicKey");

			// select EF_PK_CH_XX
			int nFID;
			switch (nKeyID)
			{
				case ZkaKeyID.PK_CH_DS:
					nFID = FID_EF_PK_CH_DS;
					break;
				case ZkaKeyID.PK_CH_AUT:
					nFID = FID_EF_PK_CH_AUT;
					break;
				case ZkaKeyID.PK_CH_KE:
					nFID = FID_EF_PK_CH_KE;
					break;
				default:
					throw new ArgumentException("ZkaReadPublicKey", "nKeyID");
			}
			CardResponseAPDU aResponse = m_aCard.SelectFile(nFID);
			if (aResponse.IsError)
				return null;

			// read binary file (key consists of one record with two data objects)
			return _ReadBinaryFile(m_aCard, 2);
		}

		/// <summary>
		/// Reads the certificate belonging to the asymmetric key with the specified ID from the card.
		/// </summary>
		/// <param name="nKeyID">The ID of the key. This must be one of <c>ZkaKeyID.PK_CH_DS</c>, <c>ZkaKeyID.PK_CH_AUT</c>, or <c>ZkaKeyID.PK_CH_KE</c>.</param>
		/// <returns>
		///		The contents of the EF holding the certificate, or <c>null</c> if the file could not
		///		be selected or is empty.
		///	</returns>
		public byte[] ZkaReadCertificate(ZkaKeyID nKeyID)
		{
			if (m_aCard == null)
				throw new InvalidOperationException("ZkaReadCertificate");

			// select EF_C_X509_CH_XX
			int nFID;
			switch (nKeyID)
			{
				case ZkaKeyID.PK_CH_KE:
					nFID = FID_EF_C_X509_CH_KE;
					break;
				case ZkaKeyID.PK_CH_AUT:
					nFID = FID_EF_C_X509_CH_AUT;
					break;
				case ZkaKeyID.PK_CH_DS:
					nFID = FID_EF_C_X509_CH_DS;					
					break;
				default:
					throw new ArgumentException("ZkaReadCertificate", "nKeyID");
			}
			CardResponseAPDU aResponse = m_aCard.SelectFile(nFID);
			if (aResponse.IsError)
				return null;

			// read binary file (certificate file consists of one record with one data object)
			return _ReadBinaryFile(m_aCard, 1);
		}

		/// <summary>
		/// Reads the key usage counter belonging to the the specified asymmetric key.
		/// </summary>
		/// <param name="nKeyID">The ID of the key. This must be one of <c>ZkaKeyID.PK_CH_DS</c>, <c>ZkaKeyID.PK_CH_AUT</c>, <c>ZkaKeyID.PK_CH_KE</c>.</param>
		/// <returns>
		///		The key ID determines the record number within EF_KEYD. The file is selected
		///		and the record is read; if either fails, an exception is thrown. The counter is
		///		the value of the DO with the tag 0x91, interpreted as 16-bit unsigned integer.
		///	</returns>
		public int ZkaReadKeyUsageCounter(ZkaKeyID nKeyID)
		{
			if (m_aCard == null)
				throw new InvalidOperationException("ZkaReadKeyUsageCounter");

			// determine record number
			int nRecNo;
			switch (nKeyID)
			{
				case ZkaKeyID.PK_CH_DS:
					nRecNo = 1;
					break;
				case ZkaKeyID.PK_CH_AUT:
					nRecNo = 2;
					break;
				case ZkaKeyID.PK_CH_KE:
					nRecNo = 3;
					break;
				default:
					throw new ArgumentException("ZkaReadKeyUsageCounter", "nKeyID");
			}

			// select EF_KEYD
			CardResponseAPDU aResponse = m_aCard.SelectFile(FID_EF_KEYD);
			if (aResponse.IsError)
				throw new ZkaSigException(aResponse.SW, "SELECT FILE EF_KEYD");

			// read record
			aResponse = m_aCard.ReadRecord((byte)nRecNo, 0);
			if (aResponse.IsError)
				throw new ZkaSigException(aResponse.SW, "READ RECORD EF_KEYD");
			
			byte[] vbRec = aResponse.GetData();
			CardDataObjectList aDOs = new CardDataObjectList();
			aDOs.Parse(vbRec);
			CardDataObject aDO = aDOs.Find(0x91);
			// Exactly two value bytes are required. A missing 0x91 object, or one of any other
			// length, is rejected.
			if (aDO == null || aDO.Length != 2)
				throw new ApplicationException("EF_KEYD");
			byte[] vbVal = aDO.Value;

			// compose overflow counter
			return (vbVal[0] << 8) + vbVal[1];
		}

		/// <summary>
		/// Performs an internal asymmetric authentication with a ZKA Signature API card.
		/// </summary>
		/// <param name="nAlgRef">The algorthm reference</param>
		/// <param name="vbAuthInput">The authentication input</param>
		/// <returns>
		///		The processing of the method starts with a MSE SET command.
		///		If the result contains an error, a <c>ZkaSigException</c> is thrown.
		///		In case of success the data <paramref name="vbAuthInput"/> is sent to the
		///		smart card with INTERNAL AUTHENTICATE. If the processing succeeds, the data
		///		received in the response data field are returned.
		///	</returns>
		public byte[] ZkaCsAuthentication(ZkaAlgRef nAlgRef, byte[] vbAuthInput)
		{
			if (m_aCard == null)
				throw new InvalidOperationException("ZkaCsAuthentication");

			// MSE SET for authentication with key reference 0x82 and the given algorithm
			byte[] vbCT = new byte[] { 0x84, 0x01, 0x82, 0x80, 0x01, (byte)nAlgRef };
			CardCommandAPDU aCommand = new CardCommandAPDU(
				0x00, 0x22, 0x41, 0xA4, vbCT);
			CardResponseAPDU aResponse = m_aCard.SendCommand(aCommand);
			if (aResponse.IsError)
				throw new ZkaSigException(aResponse.SW, "MSE INTERNAL AUTHENTICATE");

			// INTERNAL AUTHENTICATE
			aCommand = new CardCommandAPDU(
				0x00, 0x88, 0x00, 0x00, vbAuthInput, 0);
			aResponse = m_aCard.SendCommand(aCommand);
			if (aResponse.IsError)
				throw new ZkaSigException(aResponse.SW, "INTERNAL AUTHENTICATE");

			return aResponse.GetData();
		}

		/// <summary>
		/// Performs a digital signature on the specified hash with a ZKA Signature API card.
		/// </summary>
		/// <param name="nAlgRef">The algorthm reference.</param>
		/// <param name="vbHash">The hash to be signed.</param>
		/// <returns>
		///		The signature returned by the card. The algorithm reference must be listed in a
		///		digital signature template of EF_SSD, else a <c>NotSupportedException</c> is thrown.
		///		The hash algorithm is set with MSE SET, the hash is passed with PSO HASH, the
		///		signature algorithm is set with MSE SET and the signature is computed with
		///		PSO COMPUTE DIGITAL SIGNATURE.
		///	</returns>
		public byte[] ZkaDigitalSignature(ZkaAlgRef nAlgRef, byte[] vbHash)
		{
			if (m_aCard == null)
				throw new InvalidOperationException("ZkaDigitalSignature");

			byte bDst = (byte)nAlgRef;

			// check what's in the SSD for that key
			CardDataObject aSE = _FindDigitalSignatureTemplate(bDst);
			if (aSE == null)
				throw new NotSupportedException("ZkaDigitalSignature");

			CardCommandAPDU aCommand;
			CardResponseAPDU aResponse;

			//-- MSE SET for the hash algorithm
			aCommand = new CardCommandAPDU(
				m_aCard.CLA, 0x22, 0x41, 0xAA, new byte[] { 0x80, 0x01, (byte)(bDst & 0xF0) });
			aResponse = m_aCard.SendCommand(aCommand);
			if (aResponse.IsError)
				throw new ZkaSigException(aResponse.SW, "MSE HASH");

			//-- PSO HASH with the hash value
			aCommand = new CardCommandAPDU(
				m_aCard.CLA, 0x2A, 0x90, 0xA0, new byte[] { 0x90 });
			// The hash goes in DO 0x90 with a single length byte, so it must stay below 128 bytes
			// to form a short BER length. SHA-1 and RIPEMD-160 both give 20.
			aCommand.AppendData((byte)vbHash.Length);
			aCommand.AppendData(vbHash);
			aResponse = m_aCard.SendCommand(aCommand);
			if (aResponse.IsError)
				throw new ZkaSigException(aResponse.SW, "PSO HASH");

			//-- MSE SET for the signature algorithm
			aCommand = new CardCommandAPDU(
				m_aCard.CLA, 0x22, 0x41, 0xb6, new byte[] { 0x80, 0x01, bDst });
			aResponse = m_aCard.SendCommand(aCommand);
			if (aResponse.IsError)
				throw new ZkaSigException(aResponse.SW, "MSE DIGSIG");

			//-- PSO COMPUTE DIGITAL SIGNATURE
			aCommand = new CardCommandAPDU(
				m_aCard.CLA, 0x2A, 0x9E, 0x9A, 0);
			aResponse = m_aCard.SendCommand(aCommand);
			if (aResponse.IsError)
				throw new ZkaSigException(aResponse.SW, "PSO DIGSIG");

			// return card response
			return aResponse.GetData();
		}

		/// <summary>
		/// Performs an asymmetric decryption of the specified crypttext with a ZKA Signature API card.
		/// </summary>
		/// <param name="vbCrypt">The text to decrypt.</param>
		/// <returns>
		///		The decrypted data. The security environment is set with the MSE command stored
		///		in EF_SSD, then the crypttext, preceded by the padding indicator <c>0x81</c>,
		///		is sent with PSO DECIPHER.
		///	</returns>
		public byte[] ZkaDecrypt(byte[] vbCrypt)
		{
			CardCommandAPDU aCommand;
			CardResponseAPDU aResponse;

			//-- build the initial command APDU to select the environment
			// get configuration from EF_SSD
			CardDataObject aConfig = m_aEFSSD.Find(0xaa);
			CardDataObject aDO = aConfig.Find(0x80);
			
			// decode stored MSE command
			aCommand = CardCommandAPDU.ParseBytes(aDO.Value);

			// send SSD configuration to card
			aResponse = m_aCard.SendCommand(aCommand);
			if (aResponse.IsError)
				throw new ZkaSigException(aResponse.SW, "MSE DECIPHER");

			//-- PSO DECIPHER
			aCommand = new CardCommandAPDU(
				0x00, 0x2A, 0x80, 0x86, new byte[] { 0x81 }, 0);
			aCommand.AppendData(vbCrypt);
			aResponse = m_aCard.SendCommand(aCommand);
			if (aResponse.IsError)
				throw new ZkaSigException(aResponse.SW, "DECIPHER");

			// return card response
			return aResponse.GetData();
		}


		// make sure SE is pointing to SE1
		private void _EnsureSE1()
		{
			// m_nSE remembers that environment 1 was restored, so MSE RESTORE is sent once per
			// initialization. ZkaFiniSignatureApplication resets it to 0.
			if (m_nSE != 1)
			{
				// MSE with P1 0xF3 is RESTORE, and P2 names security environment 1.
				CardCommandAPDU aCommand = new CardCommandAPDU(
					0x00, 0x22, 0xf3, 0x01);
				CardResponseAPDU aResponse = m_aCard.SendCommand(aCommand);
				if (aResponse.IsError)
					throw new ZkaSigException(aResponse.SW, "MSE");
				m_nSE = 1;
			}
		}

		// reselect DF SIG
		private void _ReselectDFSIG()
		{
			CardResponseAPDU aResponse = m_aCard.SelectRoot();
			if (aResponse.IsError)
				throw new ZkaSigException(aResponse.SW, "SELECT MF");
			aResponse = m_aCard.SelectApplication(AID_DF_SIG);
			if (aResponse.IsError)
				throw new ZkaSigException(aResponse.SW, "SELECT DF_SIG");
		}

		// Read the currently selected binary file as long as data are available
		private static byte[] _ReadBinaryFile(CardExpress aCard)
		{
			// Binary files may be longer than 254 bytes, need to accumulate
			// until there is no more data
			byte[] vbData = null;
			int nOfs = 0;
			// READ BINARY with P1 bit 8 clear carries a 15-bit offset, so 0x7FFF is the largest
			// offset this loop can address.
			int nMaxLength = 0x7fff;
			while (nOfs < nMaxLength)
			{
				CardResponseAPDU aResponse;
				int nLe = Math.Min(nMaxLength - nOfs, 0xFE);
				aResponse = aCard.ReadBinary(nOfs, (byte)nLe);
				if (aResponse.IsError)
					break;
				byte[] vbBlock = aResponse.GetData();
				if (vbBlock == null)
					break;
				int nBlock = vbBlock.Length;
				vbData = _AppendByteArray(vbData, vbBlock);
				nOfs += nBlock;
				// A block shorter than requested marks the end of the file, so a 600-byte file is
				// read as 254, 254 and 92 bytes. A read error also ends the loop and keeps what
				// was read so far.
				if (nBlock < nLe)
					break;
			}
			// An empty file and a failing first read both give null, which
			// ZkaInitSignatureApplication turns into false.
			if (vbData == null || vbData.Length == 0)
				return null;
			return vbData;
		}

		// Read a file containing a fixed number of CDOs.
		// Done because it may be longer than 254 bytes.
		private static byte[] _ReadBinaryFile(CardExpress aCard, int nObjectCount)
		{
			byte[] vbData = null;
			int nOfs = 0;
			// Objects lie back to back, so each header is read at the offset where the previous
			// value ended.
			for (; nObjectCount > 0; nObjectCount--)
			{
				// Each data object is read in two steps: a 4-byte header first, then its value in
				// chunks.
				CardResponseAPDU aResponse = aCard.ReadBinary(nOfs, 4);
				if (aResponse.IsError)
					throw new ZkaSigException(aResponse.SW, "READ BINARY");

				byte[] vbTL = aResponse.GetData();
				// A header of only 0x00 or 0xFF bytes counts as an empty key or certificate file
				// and yields null. A failing READ BINARY throws instead.
				if (vbTL.Length < 4 || _IsEmpty(vbTL))
					return null;
				// Only the long length form with exactly two length bytes is accepted. Any other
				// second byte makes the read return null instead of guessing the size.
				if (vbTL[1] != 0x82)
					return null;

				// accumulate
				vbData = _AppendByteArray(vbData, vbTL);
				nOfs += 4;

				// have to read more bytes?
				int nRest = (vbTL[2] << 8) + vbTL[3];
				while (nRest > 0)
				{
					// Chunks here are up to 255 bytes, and the offset advances by the amount
					// requested.
					int nLe = Math.Min(0xff, nRest);
					aResponse = aCard.ReadBinary(nOfs, (byte)nLe);
					if (aResponse.IsError)
						throw new ZkaSigException(aResponse.SW, "READ BINARY");
					vbData = _AppendByteArray(vbData, aResponse.GetData());
					nOfs += nLe;
					nRest -= nLe;
				}
			}
			return vbData;
		}

		// Returns true if the buffer contains only empty bytes, else false.
		private static bool _IsEmpty(byte[] vbData)
		{
			for (int n = 0; n < vbData.Length; n++)
			{
				if (vbData[n] != 0x00 && vbData[n] != 0xff)
					return false;
			}
			return true;
		}

		// Helper function to append arrays
		private static byte[] _AppendByteArray(byte[] vbOldArray, byte[] vbAppendArray)
		{
			// base case
			if (vbOldArray == null)
				return vbAppendArray;

			// This is reached only when there is earlier data. On the first call the appended
			// array itself is returned, not a copy.
			byte[] vbNewArray  = new byte [vbOldArray.Length + vbAppendArray.Length];
			System.Buffer.BlockCopy(vbOldArray, 0, vbNewArray, 0, vbOldArray.Length);
			System.Buffer.BlockCopy(vbAppendArray, 0, vbNewArray, vbOldArray.Length, vbAppendArray.Length);

			return vbNewArray;
		}

		// Create CSA password PIN control structure
		private CardPinControl _GetCsaPasswordPinControl()
		{
			_EnsureSE1();

			CardCommandAPDU aCommand = new CardCommandAPDU(
				m_aCard.CLA, 0x20, 0x00, 0x03);
			// The CSA password travels as plain ASCII bytes in the data field of VERIFY with
			// reference 3.
			CardPinControl aControl = new CardPinControl(
				aCommand, CardPinEncoding.Ascii, 0);
			aControl.MinLength = 4;
			aControl.MaxLength = 8;
			aControl.MustConfirm = true;

			return aControl;
		}

		// Create wrapped verify command for signature password verification
		private CardPinControl _GetSignaturePinControl()
		{
			_EnsureSE1();
			// Reference 0x81 has bit 8 set, which ISO 7816-4 makes specific to the current DF.
			// DF_SIG must therefore be current when the VERIFY runs. The CSA controls use the
			// global reference 3 and skip the reselect.
			_ReselectDFSIG();

			// The data field is an empty format 2 PIN block of 8 bytes: control nibble 2, length
			// nibble 0, then filler 0xFF.
			CardCommandAPDU aCommand = new CardCommandAPDU(
				m_aCard.CLA, 0x20, 0x00, 0x81,
				new byte[] { 0x20, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF});
			CardPinControl aControl = new CardPinControl(
				aCommand, CardPinEncoding.Format2PinBlock, 0);
			aControl.MinLength = 4;
			aControl.MaxLength = 12;
			aControl.MustConfirm = true;

			return aControl;
		}

		// Create CSA password modify PIN control structure
		private CardPinControl _GetModifyCsaPasswordPinControl()
		{
			_EnsureSE1();

			CardCommandAPDU aCommand = new CardCommandAPDU(
				m_aCard.CLA, 0x24, 0x00, 0x03);
			CardPinControl aControl = new CardPinControl(
				aCommand, CardPinEncoding.Ascii, 0, 0);
			aControl.MinLength = 4;
			aControl.MaxLength = 8;
			aControl.MustConfirm = true;

			return aControl;
		}

		// Create wrapped modify command for signature password change
		private CardPinControl _GetModifySignaturePinControl()
		{
			_EnsureSE1();
			_ReselectDFSIG();

			// old and new PIN as format 2 PIN blocks
			CardCommandAPDU aCommand = new CardCommandAPDU(
				m_aCard.CLA, 0x24, 0x00, 0x81,
				new byte[] { 0x20, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF,
							 0x20, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF});
			CardPinControl aControl = new CardPinControl(
				aCommand, CardPinEncoding.Format2PinBlock, 0, 8);
			aControl.MinLength = 4;
			aControl.MaxLength = 12;
			aControl.MustConfirm = true;

			return aControl;
		}

		// Find the SE template which contains a digital signature template
		// with the specified algorithm reference
		private CardDataObject _FindDigitalSignatureTemplate(byte nAlgoRef)
		{
			CardDataObject aSE = null;
			// Only the top-level objects of EF_SSD are searched. The first 0xA4 template whose
			// 0x81 object is exactly one byte equal to the reference wins.
			foreach (CardDataObject aTemplate in m_aEFSSD)
			{
				// find SE D template
				if (aTemplate.Tag == 0xa4)
				{
					// find algorithm reference specifier
					CardDataObject aDST = aTemplate.Find(0x81);
					// Only a one-byte 0x81 value can match, because algorithm references are
					// single bytes.
					if (aDST != null && aDST.Length == 1 && aDST.Value[0] == nAlgoRef)
					{
						aSE = aTemplate;
						break;
					}
				}
			}
			return aSE;
		}
	}
}
