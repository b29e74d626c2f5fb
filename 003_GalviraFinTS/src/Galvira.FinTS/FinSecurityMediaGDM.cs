using System;
using System.Windows.Forms;
using Galvira.SmartCard;

namespace Galvira.FinTS
{
	/// <summary>
	/// Security Media Class for the identification cards of the German "Deutsche Kreditwirtschaft" (DK).
	/// </summary>
	/// <remarks>
	/// <para>Additional information is stored in the user's identification card,
	/// which is used to verify and encrypt communications with a bank.</para>
	/// <para>This class uses the Galvira.SmartCard component for communications with the
	/// smart card reader.</para>
	/// </remarks>
	[Xenocode.Client.Attributes.RenameSymbol(false)]
	public class FinSecurityMediaGDM : FinSecurityMediaSmartCard
	{
		/// <summary>
		/// The maximum number of users supported by the implementation.
		/// </summary>
		private const int MAXCONTACTCAPACITY = 5;

		// -------------------------------------------
		// The following section lists the identifiers
		// (file system ids (FIDs) and short elementary file ids (SFIs))
		// of known system files and elementary files (EFs).
		// -------------------------------------------

		// EF_GDO: Kernsystem-Nutzdaten
		private const int FID_EF_GDO = 0x2F02;
		/// <summary>
		/// Read by short file id in OnSelectCard before the DK application is selected.
		/// </summary>
		private const byte SFI_EF_GDO = 0x01;

		// EF_PROD: Kartendaten
		private const int FID_EF_PROD = 0x2F03;
		private const byte SFI_EF_PROD = 0x03;

		// EF_SEQ: 	Signatursequenznummern
		private const int FID_EF_SEQ 			= 0xA601;

		// EF_KEY_LOG: Absenderbezogenes Schlüsselprotokoll
		private const int FID_EF_KEY_LOG		= 0xA602;

		// EF_BNK: Datensatz mit Bankinformationen
		private const int FID_EF_BNK 			= 0xA603;

		// EF_KD_ID: Kundenidentifikation (beim jeweiligen Institut)
		private const int FID_EF_KD_ID			= 0xA604;

		// EF_ICC_INFO: SECCOS/GIS: ICC Information
		private const int FID_EF_ICC_INFO		= 0xA606;

		// EF_IPF: Schlüsselspeicher
		private const int FID_IPF				= 0xB300;

		// -------------------------------------------
		// layout of EF_BNK
		// -------------------------------------------

		// offset and length of country code, in bytes
		private const int BNK_COUNTRYCODE_OFFSET = 0;
		private const int BNK_COUNTRYCODE_LENGTH = 3;

		// offset and length of bank/institution code, in bytes
		private const int BNK_BANKCODE_OFFSET = 3;
		/// <summary>
		/// Fields are contiguous: 3 bytes of country code end at 3, 30 bytes of bank code end at
		/// 33, where the user id starts.
		/// </summary>
		private const int BNK_BANKCODE_LENGTH = 30;

		// offset and length of user id, in bytes
		private const int BNK_USERID_OFFSET = 33;
		private const int BNK_USERID_LENGTH = 30;

		// offset and length of communication service, in bytes
		private const int BNK_COMMSERVICE_OFFSET = 63;
		/// <summary>
		/// A single byte holding the CommService value as an ASCII digit, e.g. value 2 is stored as
		/// 0x32.
		/// </summary>
		private const int BNK_COMMSERVICE_LENGTH = 1;

		// offset and length of communication address, in bytes
		private const int BNK_COMMADDRESS_OFFSET = 64;
		private const int BNK_COMMADDRESS_LENGTH = 28;

		// offset and length of communication address suffix, in bytes
		private const int BNK_COMMSUFFIX_OFFSET = 92;
		private const int BNK_COMMSUFFIX_LENGTH = 2;

		// optional fields (not in every BNK record)
		// offset and length of user's bank user id, in bytes
		private const int BNK_BANKUSERID_OFFSET = 94;
		/// <summary>
		/// These two fields exist only in longer records; code checks vbBnk.Length &gt;= 124 before
		/// touching BankUserID at bytes 94 to 123.
		/// </summary>
		private const int BNK_BANKUSERID_LENGTH = 30;

		// offset and length of the user's customer system id, in bytes
		private const int BNK_CUSTSYSID_OFFSET = 124;
		/// <summary>
		/// With this last field a full record is 124 + 30 = 154 bytes.
		/// </summary>
		private const int BNK_CUSTSYSID_LENGTH = 30;

		// maximum length of a BNK record, in bytes
		private const int BNK_MAXLENGTH = BNK_CUSTSYSID_OFFSET + BNK_CUSTSYSID_LENGTH;

		// how many contacts the card can contain
		private int m_nContactCapacity;
		/// <summary>
		/// One cached EF_BNK record per contact, indexed by record number minus 1; emptied on
		/// release.
		/// </summary>
		private byte[][] m_vvbBnkCache;

		// contents of EF_KD_ID, as retrieved from the card
		private byte[] m_vbKdId;

		// key ids of the entries in the IPF, as retrieved from the card
		private byte[] m_vIPFMap;

		// number of keys on the card (max = 2 + 4 * contact capacity)
		private byte m_nKeyCount;

		// version of smart card application, as retrieved from the card
		private byte m_nSpkVersion;

		// has PIN_EG been verified successfully?
		private bool m_fPinEG;

		[Xenocode.Client.Attributes.EntryPoint]
		public FinSecurityMediaGDM()
		{
			// Capacity starts at the maximum of 5 and is narrowed in OnVerifyPinOK from the key
			// count on the card.
			m_nContactCapacity = MAXCONTACTCAPACITY;
			m_vvbBnkCache = new byte[MAXCONTACTCAPACITY][];
		}

		/// <summary>
		/// Maximum number of contacts the smart card can contain.
		/// </summary>
		/// <value>
		/// Between 0 and 5.
		/// </value>
		protected override int OnGetContactCapacity()
		{
			// Returns 5 until a PIN has been verified on the current card.
			return m_nContactCapacity;
		}

		/// <summary>
		/// Capabilities of smart card class.
		/// </summary>
		protected override FinSecurityMediaCaps OnGetCapabilities()
		{
			return FinSecurityMediaCaps.CanStoreContact
				| FinSecurityMediaCaps.CanStoreBankKeys
				| FinSecurityMediaCaps.CanGenerateUserKeys
				| FinSecurityMediaCaps.CanUpdateUserKeys
				| FinSecurityMediaCaps.CanVerifyEncrypt
				;
		}

		/// <summary>
		/// Maximum length of PIN.
		/// </summary>
		/// <value>
		/// 8
		/// </value>
		protected override int OnGetPassphraseMaxLength()
		{
			return 8;
		}

		/// <summary>
		/// Capabilities regarding PIN.
		/// </summary>
		protected override FinSecurityMediaPassphraseFlags OnGetPassphraseFlags()
		{
			// PIN can be changed using ChangePIN
			return FinSecurityMediaPassphraseFlags.CanChange;
		}

		/// <summary>
		/// Select application and retrieve unique security media identifier.
		/// </summary>
		protected override byte[] OnSelectCard(CardExpress aCard)
		{
			// Read the serial number.
			CardResponseAPDU aResponse = null;
			byte[] vbID = null;

			// Read by short file id before the DK application is selected; if this fails the card
			// is rejected with null.
			aResponse = aCard.ReadBinary(SFI_EF_GDO, 0, 0);
			if (aResponse.IsError)
			{
				// failed to read the serial number
				return null;
			}
			// These bytes are returned as the security media identifier, which later code slices
			// as a string at positions 7 and 12.
			vbID = aResponse.GetData();

			// Select the DK application
			aResponse = aCard.SelectApplication(CardHex.ToByteArray("D27600007448420110"));
			if (aResponse.IsError)
			{
				// failed to select application
				return null;
			}

			// get SPK version
			m_nSpkVersion = _GetSpkVersion(aCard);

			return vbID;
		}

		/// <summary>
		/// Deselect application, etc.
		/// </summary>
		protected override void OnReleaseCard()
		{
			// invalidate cached values
			m_nContactCapacity = MAXCONTACTCAPACITY;
			// Cached card data is dropped so the next card is read afresh, and PIN_EG must be
			// verified again.
			Array.Clear(m_vvbBnkCache, 0, m_vvbBnkCache.Length);
			m_vbKdId = null;
			m_vIPFMap = null;
			m_nKeyCount = 0;
			m_fPinEG = false;
		}

		/// <summary>
		/// Authenticate a user by verifying the programmed PIN.
		/// </summary>
		/// <param name="sPin">The PIN to verify.</param>
		/// <returns>
		/// 	<list type="bullet">
		/// 		<item><see cref="FinAuthenticateResult.Failure"/></item>
		/// 		<item><see cref="FinAuthenticateResult.Success"/></item>
		/// 		<item><see cref="FinAuthenticateResult.Aborted"/></item>
		/// 		<item><see cref="FinAuthenticateResult.SecurityMediaBlocked"/></item>
		/// 	</list>
		/// </returns>
		protected override FinAuthenticateResult OnVerifyPin(string sPin)
		{
			// get ready to verify PIN
			CardPinControl aPinControl = _GetPinControl();

			return VerifyPin(aPinControl, sPin);
		}

		/// <summary>
		/// Authenticate a user by verifying the programmed PIN.
		/// </summary>
		/// <param name="aOwner">The form the dialog is modal to.</param>
		/// <param name="sHeader">A short descriptive string to query which device key should be authenticated. Can be null.</param>
		/// <param name="sPrompt">An uncapitalized string that describes the purpose of the pin authentication. May be combined with sHeader and cannot be null.</param>
		/// <returns>
		/// 	<list type="bullet">
		/// 		<item><see cref="FinAuthenticateResult.Failure"/></item>
		/// 		<item><see cref="FinAuthenticateResult.Success"/></item>
		/// 		<item><see cref="FinAuthenticateResult.Aborted"/></item>
		/// 		<item><see cref="FinAuthenticateResult.SecurityMediaBlocked"/></item>
		/// 	</list>
		/// </returns>
		protected override FinAuthenticateResult OnVerifyPinSecure(Form aOwner, string sHeader, string sPrompt)
		{
			// get ready to verify PIN
			CardPinControl aPinControl = _GetPinControl();

			return VerifyPinSecure(aPinControl, aOwner, sHeader, sPrompt);
		}

		/// <summary>
		/// Initialize new PIN. Intended for use by personalization software.
		/// </summary>
		/// <param name="sPin">The PIN string to initialize.</param>
		/// <returns>
		/// 	<list type="bullet">
		/// 		<item><see cref="FinAuthenticateResult.Success"/></item>
		/// 		<item><see cref="FinAuthenticateResult.InitPassphraseFailed"/></item>
		/// 	</list>
		/// </returns>
		protected override FinAuthenticateResult OnInitPin(string sPin)
		{
			// The INIT PIN command data consists of the serial number, 3 filler bytes
			// and the PIN padded to 8 bytes.

			string sSerial = this.SecurityMediaID.Substring(12, 10);
			// Code page 1252 gives one byte per character, so the PIN must be at most 8 characters
			// or the padding count below turns negative.
			byte[] vbPin = System.Text.Encoding.GetEncoding(1252).GetBytes(sPin);
			byte[] vbTrail = { 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20 };

			// Create a properly formatted INIT PIN APDU
			// CLA set to 0, INS is 0x24, P1:P2 are 0:0x90
			CardCommandAPDU aCmdAPDU = new CardCommandAPDU(0x00, 0x24, 0x00, 0x90);
			// 10 hex characters give 5 bytes; with 3 filler bytes and 8 PIN bytes the command data
			// is 16 bytes.
			aCmdAPDU.AppendData(CardHex.ToByteArray(sSerial));
			aCmdAPDU.AppendData(vbTrail, 0, 3);
			aCmdAPDU.AppendData(vbPin);
			// Pads with spaces up to 8 bytes, e.g. a 5-digit PIN gets 3 spaces.
			aCmdAPDU.AppendData(vbTrail, 0, 8 - vbPin.Length);

			// Initialize Card PIN using INIT PIN command.
			CardResponseAPDU aRspAPDU = SendCommand(aCmdAPDU);
			if (!aRspAPDU.IsSuccessful)
			{
				return FinAuthenticateResult.InitPassphraseFailed;
			}

			return FinAuthenticateResult.Success;
		}

		/// <summary>
		/// Change PIN to new passphrase.
		/// </summary>
		/// <param name="sOldPin">The string with which the PIN is currently programmed.</param>
		/// <param name="sNewPin">The string with which the PIN is to be changed.</param>
		/// <returns>
		/// 	<list type="bullet">
		/// 		<item><see cref="FinAuthenticateResult.Failure"/></item>
		/// 		<item><see cref="FinAuthenticateResult.Success"/></item>
		/// 		<item><see cref="FinAuthenticateResult.Aborted"/></item>
		/// 		<item><see cref="FinAuthenticateResult.SecurityMediaBlocked"/></item>
		/// 	</list>
		/// </returns>
		protected override FinAuthenticateResult OnChangePin(string sOldPin, string sNewPin)
		{
			// Send a properly formatted CHANGE PIN APDU, holding the old PIN and
			// the new PIN with 8 characters each.

			// fill vbOldPinBlock with: all spaces
			byte[] vbOldPinBlock = new byte[16] {
				0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20,
				0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20
			};

			// CLA set to 0, INS is 0x24, P1:P2 are 0:0x90
			CardCommandAPDU aCurPinCmd = new CardCommandAPDU((byte)0x00, (byte)0x24, (byte)0x00, (byte)0x90, vbOldPinBlock);

			// construct a CardPinControl with the old PIN at offset 0 and the new PIN at offset 8
			CardPinControl aPinControl = new CardPinControl(
				aCurPinCmd,
				CardPinEncoding.Format1,
				0, 8);
			// 0 to 8 characters are accepted, matching each 8-byte slot of the 16-byte block.
			aPinControl.MinLength = 0;
			aPinControl.MaxLength = 8;

			return ChangePin(aPinControl, sOldPin, sNewPin);
		}

		/// <summary>
		/// Actions to perform after successful pin verification.
		/// </summary>
		protected override void OnVerifyPinOK()
		{
			// determine the number of keys on the smart card
			SelectFile(FID_IPF);
			// The first byte of EF_IPF holds the number of keys.
			m_nKeyCount = ReadByte(0x00);
			// 2 + 4 keys per contact: 22 keys give 5 contacts; integer division makes 0 or 1 keys
			// give 0.
			m_nContactCapacity = (m_nKeyCount - 2) / 4;
		}

		/// <summary>
		/// Loads a <see cref="FinContact"/> from the smart card.
		/// </summary>
		/// <param name="aContact">The <see cref="FinContact"/> to be filled with the information from the smart card.</param>
		/// <param name="nContactIndex">Index of the contact to read.</param>
		protected override void OnReadContact(FinContact aContact, int nContactIndex)
		{
			// read bank parameters
			byte[] vbBnk = _ReadBnk((byte)(nContactIndex + 1));
			// Record numbers are 1-based; a blank record means the slot holds no contact and
			// aContact is left unchanged.
			if (IsBlank(vbBnk))
			{
				// empty
				return;
			}

			string sCountryCode		= this.ExtractField(vbBnk, BNK_COUNTRYCODE_OFFSET,	BNK_COUNTRYCODE_LENGTH);
			string sBankCode		= this.ExtractField(vbBnk, BNK_BANKCODE_OFFSET,		BNK_BANKCODE_LENGTH);
			string sUserID			= this.ExtractField(vbBnk, BNK_USERID_OFFSET,		BNK_USERID_LENGTH);

			if (sCountryCode != null)
			{
				// A setter that rejects a value is ignored so the remaining fields still load.
				try
				{
					aContact.CountryCode = sCountryCode;
				}
				catch
				{
				}
			}

			if (sBankCode != null)
			{
				try
				{
					aContact.BankCode = sBankCode;
				}
				catch
				{
				}
			}

			if (sUserID != null)
			{
				try
				{
					aContact.UserID = sUserID;
				}
				catch
				{
				}
			}

			// the communication address is always used as a TCP/IP address
			string sCommAddress		= this.ExtractField(vbBnk, BNK_COMMADDRESS_OFFSET, BNK_COMMADDRESS_LENGTH);

			// parse the address string
			if (sCommAddress != null)
			{
				try
				{
					// The address is always set as TCP/IP, whatever service byte is stored at
					// offset 63; the suffix is not read.
					aContact.SetCommService(FinCommService.TcpIp, sCommAddress, null);
				}
				catch
				{
				}
			}

			// some fields are optional and not to be found in every BNK record.
			if (vbBnk.Length >= BNK_CUSTSYSID_OFFSET)
			{
				string sBankUserID	= this.ExtractField(vbBnk, BNK_BANKUSERID_OFFSET, BNK_BANKUSERID_LENGTH);

				// insert a "foreign" field "BankUserID" into the hashtable
				aContact["BankUserID"] = sBankUserID;
			}

			// read KdID (always stored separately)
			aContact["DefaultCustID"] = _ReadCustID(nContactIndex);
		}

		/// <summary>
		/// Stored a <see cref="FinContact"/> to the smart card.
		/// </summary>
		/// <param name="aContact">The <see cref="FinContact"/> to store on the smart card.</param>
		/// <param name="nContactIndex">Index of the contact to write.</param>
		protected override void OnWriteContact(FinContact aContact, int nContactIndex)
		{
			// Without PIN_EG the write is skipped silently, whereas key operations throw.
			if (!_EnsurePINEG(aContact))
			{
				return;
			}

			// retrieve current Bnk data (may include additional proprietary data fields)
			byte[] vbBnk = _ReadBnk((byte)(nContactIndex + 1));

			// save Bnk fields
			this.InsertField(vbBnk, BNK_COUNTRYCODE_OFFSET,	BNK_COUNTRYCODE_LENGTH, aContact.CountryCode);
			this.InsertField(vbBnk, BNK_BANKCODE_OFFSET,	BNK_BANKCODE_LENGTH,	aContact.BankCode);
			this.InsertField(vbBnk, BNK_USERID_OFFSET,		BNK_USERID_LENGTH,		aContact.UserID);

			// Stores the service value as an ASCII digit by adding 0x30.
			vbBnk[BNK_COMMSERVICE_OFFSET]	= (byte)((int)aContact.CommService + 0x30);
			this.InsertField(vbBnk, BNK_COMMADDRESS_OFFSET, BNK_COMMADDRESS_LENGTH, aContact.CommAddress);
			this.InsertField(vbBnk, BNK_COMMSUFFIX_OFFSET,  BNK_COMMSUFFIX_LENGTH,	aContact.CommAddressSuffix);

			// save "BankUserID" if it's been provided
			string sBankUserID = aContact["BankUserID"];
			// On a record shorter than 124 bytes the BankUserID is not stored.
			if ((sBankUserID != null) &&
				(vbBnk.Length >= BNK_CUSTSYSID_OFFSET)
				)
			{
				this.InsertField(vbBnk, BNK_BANKUSERID_OFFSET, BNK_BANKUSERID_LENGTH, sBankUserID);
			}

			// Updates both the cache and the card record.
			_WriteBnk((byte)(nContactIndex + 1), vbBnk);
		}

		/// <summary>
		/// Erases a <see cref="FinContact"/> on the smart card.
		/// </summary>
		/// <param name="nContactIndex">Index of the contact to erase.</param>
		protected override void OnEraseContact(int nContactIndex)
		{
			if (!_EnsurePINEG(null))
			{
				return;
			}

			// Bnk contents
			byte[] vbBnk = _ReadBnk((byte)(nContactIndex + 1));
			// Every byte of the existing record becomes 0xFF; the record length is unchanged.
			for (int i = 0; i < vbBnk.Length; i++)
			{
				vbBnk[i] = 0xFF; // 0xFF means "data field is empty"
			}
			_WriteBnk((byte)(nContactIndex + 1), vbBnk);

			// key logs & key status
			// note: we don't delete the public keys.
			_SetKeyStatus(_GetKID(nContactIndex, FinSecureKeyType.BankAuthenticationKey),	0x08) ; // Null
			// Only key log statuses change: bank keys to 0x08, which _ReadPublicKey maps to Null,
			// and user keys to 0x01, which it maps to New.
			_SetKeyStatus(_GetKID(nContactIndex, FinSecureKeyType.BankCipheringKey),       0x08); // Null
			_SetKeyStatus(_GetKID(nContactIndex, FinSecureKeyType.UserAuthenticationKey),  0x01); // Vorbereitet
			_SetKeyStatus(_GetKID(nContactIndex, FinSecureKeyType.UserCipheringKey),       0x01); // Vorbereitet
		}

		/// <summary>
		/// Reads a public key from the smart card.
		/// </summary>
		/// <returns>A public RSA key, or null if not present.</returns>
		protected override FinSecureKey OnReadKey(FinContact aContact, FinSecureKeyType nKeyType, int nKeyNumber, int nKeyVersion)
		{
			return _ReadPublicKey(aContact, nKeyType);
		}

		/// <summary>
		/// Writes a public key to the smart card.
		/// </summary>
		protected override void OnWriteKey(FinContact aContact, FinSecureKey aKey)
		{
			// PIN_EG must be verified before an IPF record or key log can be updated.
			if (!_EnsurePINEG(aContact))
			{
				// Unlike contact writes, key operations throw when PIN_EG cannot be verified.
				throw new NotSupportedException();
			}

			_WritePublicKey(aContact, aKey);
		}

		/// <summary>
		/// Generates a new key pair in the security media.
		/// </summary>
		/// <param name="aContact">The contact to generate keys for.</param>
		/// <param name="nKeyType">Type of key to be created.</param>
		/// <param name="nKeyLength">The length of the key to generate, in bytes.</param>
		/// <param name="nKeyNumber">The key number to use in new keys.</param>
		/// <param name="nKeyVersion">The key version to use in new keys.</param>
		/// <remarks>
		/// <para>The private key never leaves the smart card, only its public component is returned.</para>
		/// </remarks>
		protected override FinSecureKey OnGenerateKey(FinContact aContact, FinSecureKeyType nKeyType, int nKeyLength, int nKeyNumber, int nKeyVersion)
		{
			// only 768-bit RSA keys are supported
			if (nKeyLength != 96)
			{
				// 96 bytes are 768 bits.
				throw new NotSupportedException();
			}

			// PIN_EG must be verified before an IPF record or key log can be updated.
			if (!_EnsurePINEG(aContact))
			{
				throw new NotSupportedException();
			}

			// determine key id
			int iContactIndex = this.GetContactIndex(aContact);
			// The KID is the type base plus the contact index, e.g. contact 2's user ciphering key
			// is 0x86 + 2 = 0x88.
			byte nKID = this._GetKID(iContactIndex, nKeyType);

			// user keys are set to Null before being regenerated
			if (nKeyType == FinSecureKeyType.UserAuthenticationKey ||
				nKeyType == FinSecureKeyType.UserCipheringKey)
			{
				// Null
				_SetKeyStatus(nKID, 0x08);
			}

			byte[] vbCmdData = { 0x03, 0x00 };

			// generate a new key pair for the key id
			CardCommandAPDU aCmd_Gen768Key = new CardCommandAPDU(0x00, 0x46, 0x00, nKID, vbCmdData, 0x60);
			// 0x60 is 96, the same byte count as the only accepted key length.
			CardResponseAPDU aRsp_KeyInfo = SendCommand(aCmd_Gen768Key);

			// invalidate map of key ids on card
			m_vIPFMap = null;

			// construct FinSecureKey from response
			FinSecureKey aNewKey = new FinSecureKey(aRsp_KeyInfo.GetData(), null);
			aNewKey.KeyType = nKeyType;
			aNewKey.KeyID = nKID;
			aNewKey.KeyState = FinSecureKeyState.New;
			aNewKey.KeyVersion = nKeyVersion;
			aNewKey.KeyNumber = nKeyNumber;
			aNewKey.CountryCode = aContact.CountryCode;
			aNewKey.BankCode = aContact.BankCode;
			aNewKey.UserID = aContact.UserID;

			// User authentication keys get their counter from EF_SEQ; other types get -1.
			_UpdateSeqInKey(aNewKey);

			// The key log entry is written with status 0x01, the byte for New.
			_UpdateKeyLog(aNewKey);

			return aNewKey;
		}

		/// <summary>
		/// Deletes a key from the smart card.
		/// </summary>
		/// <param name="aKey">The FinSecureKey to be deleted.</param>
		protected override void OnEraseKey(FinContact aContact, FinSecureKey aKey)
		{
			if (!_EnsurePINEG(aContact))
			{
				throw new NotSupportedException();
			}

			// logical: set status to Null
			_SetKeyStatus((byte)aKey.KeyID, 0x08);
		}

		/// <summary>
		/// Updates a key's status.
		/// </summary>
		protected override void OnUpdateKeyState(FinContact aContact, FinSecureKey aKey)
		{
			if (!_EnsurePINEG(aContact))
			{
				throw new NotSupportedException();
			}

			byte nStatus = _GetKeyStatus(aKey.KeyState);
			_SetKeyStatus((byte)aKey.KeyID, nStatus);
		}

		/// <summary>
		/// Sign a hash value using the specified key.
		/// </summary>
		/// <param name="aKey">The key to be used to sign the hash block.</param>
		/// <param name="nOpMode">The OperationMode that indicates the hashing algorithm used.</param>
		/// <param name="nHash">A <see cref="FinHash"/> object for the hash value, that indicates the hashing algorithm used.</param>
		/// <param name="vbHash">The raw hash value to be signed.</param>
		/// <returns>
		/// A byte array containing the new digital signature.
		/// </returns>
		protected override byte[] OnSignHash(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, FinHash nHash, byte[] vbHash)
		{
			// The key reference must be set before the PSO commands that use it.
			_SelectKID((byte)aKey.KeyID);

			CardCommandAPDU aPsoHashCmd = new CardCommandAPDU(
				0x00, 0x2A, 0x90, 0x81, vbHash);
			SendCommand(aPsoHashCmd);

			// The hash is sent first; this second command returns the signature.
			CardCommandAPDU aPsoSignCmd = new CardCommandAPDU(
				0x00, 0x2A, 0x9E, 0x9A, 0x00);
			// Up to 10 attempts, and only an error on the last one surfaces through SendCommand.
			CardResponseAPDU aPsoSignResp=_SendCommandWithRetries(aPsoSignCmd, 10);

			// update the signature sequence number of the key
			_UpdateSeqInKey(aKey);

			// aKey.SignatureID has just been re-read from EF_SEQ, after the sign command.
			return aPsoSignResp.GetData();
		}

		/// <summary>
		/// Decipher an encrypted message using the specified key.
		/// </summary>
		/// <param name="aKey">The key to be used to decipher the cryptogram.</param>
		/// <param name="nOpMode">The OperationMode indicates the data packing mode used.</param>
		/// <param name="vbCrypt">The message to be deciphered.</param>
		/// <returns>
		/// A byte array containing the deciphered data.
		/// </returns>
		protected override byte[] OnDecrypt(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, byte[] vbCrypt)
		{
			_SelectKID((byte)aKey.KeyID);

			CardCommandAPDU aPsoHashCmd = new CardCommandAPDU(
				0x00, 0x2A, 0x80, 0x86, 0x00);

			// The command data is one 0x00 byte followed by the cryptogram, so it is
			// vbCrypt.Length + 1 bytes.
			aPsoHashCmd.AppendData(new byte[] { 0x00 });
			aPsoHashCmd.AppendData(vbCrypt);

			CardResponseAPDU aPsoDecryptResp = _SendCommandWithRetries(aPsoHashCmd, 10);
			return aPsoDecryptResp.GetData();
		}

		private CardPinControl _GetPinControl()
		{
			// Create a CardCommandAPDU for PIN verification command VERIFY PIN, with the PIN
			// using 8 characters padded with spaces.
			byte[] vbCurPinBlock = new byte[8] { 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20 };

			// CLA set to 0, INS is 0x20, P1:P2 are 0:0x90
			CardCommandAPDU aCurPinCmd = new CardCommandAPDU((byte)0x00, (byte)0x20, (byte)0x00, (byte)0x90, vbCurPinBlock);
			// The PIN goes at offset 0 of an 8-byte block filled with spaces.
			CardPinControl aPinControl = new CardPinControl(aCurPinCmd, CardPinEncoding.Format1, 0);
			aPinControl.MinLength = 0;
			aPinControl.MaxLength = 8;

			return aPinControl;
		}

		private byte[] _ReadBnk(byte nRecNo)
		{
			// serve from cache, or load if not present
			byte[] vbBnk = m_vvbBnkCache[nRecNo - 1];
			// nRecNo must be 1 to 5; a null slot is loaded from the card once and kept until
			// release or the next write.
			if (vbBnk == null)
			{
				SelectFile(FID_EF_BNK);
				vbBnk = this.ReadRecord(nRecNo, 0);
				m_vvbBnkCache[nRecNo - 1] = vbBnk;
			}

			return vbBnk;
		}

		private void _WriteBnk(byte nRecNo, byte[] vbBnk)
		{
			// write to cache and card
			m_vvbBnkCache[nRecNo - 1] = vbBnk;
			// Record numbers are 1-based, and the cache slot is nRecNo - 1.
			SelectFile(FID_EF_BNK);
			this.UpdateRecord(nRecNo, vbBnk);
		}

		private string _ReadCustID(int nContactIndex)
		{
			// load EF content if not cached already
			if (m_vbKdId == null)
			{
				// the KdID file starts with a header byte, followed by one count byte per contact.
				CardResponseAPDU aRsp_File_KdID = Card.SelectFile(FID_EF_KD_ID);
				if (aRsp_File_KdID.IsError)
				{
					return null;
				}

				try
				{
					// Reads a header byte plus one count byte per contact, e.g. 6 bytes for
					// capacity 5; before PIN verification capacity is still 5.
					m_vbKdId = this.ReadBinary(0x00, (1 + m_nContactCapacity));
				}
				catch
				{
					return null;
				}
			}

			// not enough entries in KdID
			if (m_vbKdId.Length < (nContactIndex + 2))
			{
				// Needs index + 2 bytes: the header plus counts for indices 0 to nContactIndex.
				return null;
			}

			// no customer id for the contact in question
			if ((m_vbKdId[nContactIndex + 1] & 0x0F) == 0x00)
			{
				return null;
			}

			// sum up the number of records of all preceding contacts
			int iLen = 0;
			while (nContactIndex > 0)
			{
				nContactIndex--;
				// The low nibble of each count byte is that contact's number of 30-byte entries.
				iLen += (m_vbKdId[nContactIndex + 1] & 0x0F);
			}
			// The skip is 1, plus the header's high nibble, plus 30 per preceding entry. Header
			// 0x50 with counts 2 and 1 before contact 2 gives 1 + 5 + 3 × 30 = 96.
			int iOffset = 1 + (int)(m_vbKdId[0] >> 4) + iLen * BNK_USERID_LENGTH;

			try
			{
				SelectFile(FID_EF_KD_ID);
				byte[] vbKdId = this.ReadBinary(iOffset, BNK_USERID_LENGTH);

				// Only the contact's first entry is read.
				return ExtractField(vbKdId, 0, BNK_USERID_LENGTH);
			}
			catch
			{
			}

			return null;
		}

		private FinSecureKey _ReadPublicKey(FinContact aContact, FinSecureKeyType nKeyType)
		{
			// key id
			int iContactIndex = GetContactIndex(aContact);
			byte nKID = _GetKID(iContactIndex, nKeyType);

			// read key log
			SelectFile(FID_EF_KEY_LOG);
			int iKeyLogOffset = _FindOffsetInKeyLog(nKID);
			// Each 8-byte key log entry holds the status byte, a type letter, a 3-byte key number
			// at 2 and a 3-byte version at 5, as _UpdateKeyLog writes it.
			byte[] vbKeyLog = ReadBinary(iKeyLogOffset, 8);

			int nKeyNumber  = ExtractInteger(vbKeyLog, 2, 3);
			int nKeyVersion = ExtractInteger(vbKeyLog, 5, 3);
			FinSecureKeyState nKeyState;
			// Statuses 0x01, 0x02 and 0x07 all read as New; any unlisted value, including 0x00,
			// reads as Passive.
			switch (vbKeyLog[0])
			{
                case 0x08: nKeyState = FinSecureKeyState.Null; break;
                case 0x01: case 0x02: case 0x07: nKeyState = FinSecureKeyState.New; break;
                case 0x10: nKeyState = FinSecureKeyState.Active; break;
                default: nKeyState = FinSecureKeyState.Passive; break;
			}

			// key not present?
			if (nKeyState == FinSecureKeyState.Null)
			{
				return null;
			}

			// look up the key's entry in the IPF
			SelectFile(FID_IPF);
			int iIPFOffset = _FindOffsetInIPF(nKID);

			// read the 120 bytes following the key id
			// modulus length: byte[13], modulus from byte[19]
			// byte[5] & 0x08: octets reversed
			byte[] vbIPF = ReadBinary(iIPFOffset + 1, 120);
			// The +1 skips the KID byte. The modulus length at 13 and the modulus from 19 match
			// the layout _WritePublicKey writes.
			byte nModulusLen = vbIPF[13];
			byte[] vbModulus = new byte[nModulusLen];
			Buffer.BlockCopy(vbIPF, 19, vbModulus, 0, nModulusLen);

			// octets reversed - reverse them for proper operation.
			if ((vbIPF[5] & 0x08) != 0)
			{
				// Bit 0x08 of byte 5 marks a reversed modulus; _WritePublicKey sets byte 5 to
				// 0x01, so keys it writes are not reversed.
				Array.Reverse(vbModulus, 0, vbModulus.Length);
			}

			// construct FinSecureKey
			FinSecureKey aPublicKey = new FinSecureKey(vbModulus, null);
			aPublicKey.KeyType = nKeyType;
			aPublicKey.KeyID = nKID;
			aPublicKey.KeyState = nKeyState;
			aPublicKey.KeyVersion = nKeyVersion;
			aPublicKey.KeyNumber = nKeyNumber;
			aPublicKey.CountryCode = aContact.CountryCode;
			aPublicKey.BankCode = aContact.BankCode;

			if (nKeyType == FinSecureKeyType.BankAuthenticationKey ||
				nKeyType == FinSecureKeyType.BankCipheringKey
				)
			{
				// Bank keys carry the bank's user id; user keys carry the contact's UserID and a
				// sequence number.
				aPublicKey.UserID = _GetBankUserID(aContact);
			}
			else
			{
				aPublicKey.UserID = aContact.UserID;
				_UpdateSeqInKey(aPublicKey);
			}

			return aPublicKey;
		}

		private void _WritePublicKey(FinContact aContact, FinSecureKey aKey)
		{
			int iContactIndex = GetContactIndex(aContact);
			byte nKID = _GetKID(iContactIndex, aKey.KeyType);

			// make sure key info has KID
			aKey.KeyID = nKID;

			// get modulus exponent
			byte[] vbPubModulus = aKey.GetPublicModulus();
			byte[] vbPubExponent = aKey.GetPublicExponent();

			// verify
			int iModLength = vbPubModulus.Length;
			int iExpLength = vbPubExponent.Length;
			// At most 96 modulus bytes and exactly 3 exponent bytes, so 19 + 96 + 3 = 118 fits the
			// 120-byte entry.
			if (iModLength > 96 || iExpLength != 3)
			{
				throw new InvalidOperationException();
			}

			bool fKeyInd = (aKey.KeyType == FinSecureKeyType.BankAuthenticationKey);

			// assemble the IPF entry following the key id
			byte[] vbScript = new byte[120];
			vbScript[0] = 0x00;
			vbScript[1] = 0x6D;
			vbScript[2] = 0x9A;
			vbScript[3] = 0x0F;
			vbScript[4] = 0x80;
			vbScript[5] = 0x01;
			// Besides the KID and lengths, this is the only byte that depends on the key type.
			vbScript[6] = fKeyInd ? (byte)0x08 : (byte)0x02;
			vbScript[7] = 0x80;
			vbScript[8] = 0x6D;
			vbScript[9] = 0x08;
			vbScript[10] = 0x01;
			vbScript[11] = 0x01;
			vbScript[12] = 0x10;
			vbScript[13] = (byte)iModLength;	// length of modulus
			vbScript[14] = 0x13;
			vbScript[15] = 0x03;
			vbScript[16] = 0x00;
			// 96 minus the modulus length, e.g. 0 for a full 96-byte modulus.
			vbScript[17] = (byte)(96 - iModLength);
			vbScript[18] = nKID;
			// modulus followed by exponent
			Buffer.BlockCopy(vbPubModulus, 0, vbScript, 19, iModLength);
			Buffer.BlockCopy(vbPubExponent, 0, vbScript, 19 + iModLength, iExpLength);

			SelectFile(FID_IPF);
			int iIPFOffset = _FindOffsetInIPF(nKID);
			// Writes after the KID byte, which stays in place.
			UpdateBinary(iIPFOffset + 1, vbScript);

			_UpdateKeyLog(aKey);

			// save bank user id in contact
			string sBankUserID = aKey.UserID;
			// The contact gets the key's UserID even when the record is too short to store it on
			// the card.
			aContact["BankUserID"] = sBankUserID;

			// save bank user id in EF_BNK
			byte[] vbBnk = _ReadBnk((byte)(iContactIndex + 1));
			if (vbBnk.Length >= BNK_CUSTSYSID_OFFSET)
			{
				InsertField(vbBnk, BNK_BANKUSERID_OFFSET, BNK_BANKUSERID_LENGTH, sBankUserID);
				_WriteBnk((byte)(iContactIndex + 1), vbBnk);
			}
		}

		private string _GetBankUserID(FinContact aContact)
		{
			// try and determine bank's user id
			string sBankUserID = aContact["BankUserID"];
			// The contact's value wins; the card is read only when it is missing, and the result
			// is kept in the contact.
			if (sBankUserID == null)
			{
				int iContactIndex = GetContactIndex(aContact);
				byte[] vbBnk = _ReadBnk((byte)(iContactIndex + 1));
				if (vbBnk.Length >= BNK_CUSTSYSID_OFFSET)
				{
					sBankUserID = ExtractField(vbBnk, BNK_BANKUSERID_OFFSET, BNK_BANKUSERID_LENGTH);
					aContact["BankUserID"] = sBankUserID;
				}
			}

			return sBankUserID;
		}

		private byte _GetKID(int nContactIndex, FinSecureKeyType nKeyType)
		{
			// For indices 0 to 4 each type gets five consecutive KIDs, e.g. user authentication
			// 0x81 to 0x85.
			byte nKID = (byte)nContactIndex;
			switch (nKeyType)
			{
				case FinSecureKeyType.UserCipheringKey:
                    nKID += 0x86;
					break;

				case FinSecureKeyType.UserAuthenticationKey:
				// Signature and authentication keys share one KID.
				case FinSecureKeyType.UserSignatureKey:
					nKID += 0x81;
					break;

				case FinSecureKeyType.BankCipheringKey:
					nKID += 0x96;
					break;

				case FinSecureKeyType.BankAuthenticationKey:
					nKID += 0x91;
					break;

				default:
					throw new InvalidProgramException();
			}
			return nKID;
		}

		// lazily cache IPF key index information in m_vIPFMap, reading the KID from the card
		// and searching for a key, and returning the offset of the key's IPF entry.
		private int _FindOffsetInIPF(byte nKID)
		{
			// ensure m_vIPFMap is allocated
			if (m_vIPFMap == null)
			{
				// Sized from the key count; a 0 entry means the KID at that index has not been
				// read yet.
				m_vIPFMap = new byte[m_nKeyCount];
			}

			// for all keys
			int iIndex = 0;
			int iOffset = 1; // EF_IPF has 1 byte with the number of keys at the beginning
			while (iIndex < m_nKeyCount)
			{
				// read key id of current index if not present already
				byte nKIDAtIndex = m_vIPFMap[iIndex];
				if (nKIDAtIndex == 0)
				{
					nKIDAtIndex = ReadByte(iOffset);
					m_vIPFMap[iIndex] = nKIDAtIndex;
				}

				// found key?
				if (nKIDAtIndex == nKID)
				{
					return iOffset;
				}

				iIndex++;
				// Entry i starts at 1 + 121 × i, e.g. index 2 at 243.
				iOffset += 121; // each entry consists of the key id followed by 120 bytes
			}

			// Thrown after every key id up to the key count has been checked without a match.
			throw new FinSecurityException(FinSecurityExceptionCode.SmartCardFailure, "Requested KID not found in IPF!");
		}

		private int _FindOffsetInKeyLog(byte nKID)
		{
			int iIndex, iSubOffset;
			// Each contact owns 32 bytes: user ciphering at 1, user authentication at 9, bank
			// ciphering at 17 and bank authentication at 25.
			if (nKID >= 0x81 && nKID < 0x86)
			{
				// user authentication keys
				iIndex = nKID - 0x81;
				iSubOffset = 9;
			}
			else if (nKID >= 0x86 && nKID < 0x8B)
			{
				// user ciphering keys
				iIndex = nKID - 0x86;
				iSubOffset = 1;
			}
			else if (nKID >= 0x91 && nKID < 0x96)
			{
				// bank authentication keys
				iIndex = nKID - 0x91;
				iSubOffset = 25;
			}
			else if (nKID >= 0x96 && nKID < 0x9B)
			{
				// bank ciphering keys
				iIndex = nKID - 0x96;
				iSubOffset = 17;
			}
			else if (nKID == 0x8E)
			{
				// 0x8E and 0x8F use the block after the last contact.
				iIndex = m_nContactCapacity;
				iSubOffset = 1;
			}
			else if (nKID == 0x8F)
			{
				iIndex = m_nContactCapacity;
				iSubOffset = 9;
			}
			else
			{
				throw new InvalidProgramException();
			}

			// translate index and offset to absolute position (32 bytes per contact)
			return iSubOffset + iIndex * 32;
		}

		// sets the status byte in the key log entry of a key
		private void _SetKeyStatus(byte nKID, byte nStatusByte)
		{
			SelectFile(FID_EF_KEY_LOG);
			int iOffset = _FindOffsetInKeyLog(nKID);
			// Only the status byte at the start of the entry changes.
			UpdateByte(iOffset, nStatusByte);
		}

		// writes the key log entry of a key
		private void _UpdateKeyLog(FinSecureKey aKey)
		{
			byte[] vbKeyLog = new byte[8];

			// authentication and signature keys are marked 'S', ciphering keys 'V'
			bool fRemote = (aKey.KeyType == FinSecureKeyType.BankAuthenticationKey ||
				            aKey.KeyType == FinSecureKeyType.UserAuthenticationKey ||
				            aKey.KeyType == FinSecureKeyType.UserSignatureKey);

			// update log contents
			byte nStatus = _GetKeyStatus(aKey.KeyState);
			vbKeyLog[0x00] = nStatus;
			vbKeyLog[0x01] = fRemote ? (byte)0x53/*S*/: (byte)0x56/*V*/;
			// The key number and version are each stored in 3 bytes.
			InsertInteger(vbKeyLog, 0x02, 0x03, aKey.KeyNumber);
			InsertInteger(vbKeyLog, 0x05, 0x03, aKey.KeyVersion);

			// store updated log block
			SelectFile(FID_EF_KEY_LOG);
			int iOffset = _FindOffsetInKeyLog((byte)aKey.KeyID);
			UpdateBinary(iOffset, vbKeyLog);
		}

		private void _UpdateSeqInKey(FinSecureKey aKey)
		{
			long iSigID;
			if (aKey.KeyType == FinSecureKeyType.UserAuthenticationKey ||
				aKey.KeyType == FinSecureKeyType.UserSignatureKey)
			{
				// Sequence file record number is last 4 bits of KID (1-5)
				byte nKID = (byte)aKey.KeyID;
				SelectFile(FID_EF_SEQ);
				// KIDs 0x81 to 0x85 give records 1 to 5; 4 bytes are read.
				byte[] vbSigSeqNr = ReadRecord((byte)(nKID & 0x0F), 4);

				// sequence number is contained in first 4 bytes, 32-bit wide int
				iSigID = ((long)vbSigSeqNr[0] << 24) +
					((long)vbSigSeqNr[1] << 16) +
					((long)vbSigSeqNr[2] <<  8) +
					((long)vbSigSeqNr[3]      ) ;
			}
			else
			{
				iSigID = -1;
			}
			aKey.SignatureID = iSigID;
		}

		private void _SelectKID(byte nKID)
		{
			// KIDs below 0x86, the user authentication and signature keys, take reference 0xB6;
			// all others take 0xB8.
			byte nRef = (nKID < 0x86) ? (byte)0xB6 : (byte)0xB8;

			// MANAGE SECURITY ENVIRONMENT: set key reference
			byte[] vbRef = { 0x84, 0x01, 0x00, 0x83, 0x01, 0x00 };
			// The KID fills both one-byte value slots.
			vbRef[2] = nKID;
			vbRef[5] = nKID;
			CardCommandAPDU aRefAPDU = new CardCommandAPDU(0x00, 0x22, 0x41, nRef, vbRef);

			SendCommand(aRefAPDU);
		}

		private byte _GetSpkVersion(CardExpress aCard)
		{
			byte nSpkVersion = 0;

			// read version data: the SPK version is the third byte of the response
			CardCommandAPDU aGetDataAPDU = new CardCommandAPDU(0x80, 0xF6, 0x00, 0x01, 0x00);

			CardResponseAPDU aRspAPDU = aCard.SendCommandEx(aGetDataAPDU);
			if (!aRspAPDU.IsError)
			{
				byte[] vbSXV = aRspAPDU.GetData();
				// Missing or short data leaves the version at 0.
				if (vbSXV != null && vbSXV.Length >= 3)
				{
					nSpkVersion = vbSXV[2];
				}
			}

			return nSpkVersion;
		}

		private bool _EnsurePINEG(FinContact aContact)
		{
			// Get ready to update an IPF record or key log.
			// early-exit if PIN_EG has already been verified
			if (m_fPinEG)
			{
				// Remains valid for this card until OnReleaseCard.
				return true;
			}

			// see if the PIN_EG property has been set in the contact
			string sPinEG = null;
			if (aContact != null)
			{
				sPinEG = aContact["PIN_EG"];
				// Set after a 0x63C1 reply so later calls do not spend another attempt.
				if (sPinEG == "UNKNOWN")
				{
					// PIN_EG has been declared as unknown on a previous call. Leave early.
					return false;
				}
			}

			// otherwise guess the PIN_EG
			if (sPinEG == null)
			{
				// The first guess allows the issuer special cases; the retry guess does not.
				sPinEG = _GuessPINEG(true);
			}
			if (sPinEG == null)
			{
				return false;
			}

			bool fOperationPending;
			do
			{
				fOperationPending = false;

				int iSW = _VerifyPINEG(sPinEG);
				switch (iSW)
				{
					case 0x6985: // 27013
						// PIN_EG not initialized yet
						m_fPinEG = _InitPINEG(sPinEG);
						break;

					case 0x63C2: // 25538
						// wrong PIN_EG: try another guess
						string sNewPinEG = _GuessPINEG(false);
						// The retry guess is deterministic, so there are at most two verify
						// attempts on this path.
						if (sPinEG != sNewPinEG)
						{
							sPinEG = sNewPinEG;
							fOperationPending = true;
						}
						else
						{
							m_fPinEG = false;
						}
						break;

					case 0x63C1: // 25537
						// wrong PIN_EG: do not try again with this contact
						m_fPinEG = false;
						if (aContact != null)
						{
							aContact["PIN_EG"] = "UNKNOWN";
						}
						break;

					case 0x9000: // 36864
						m_fPinEG = true;
						break;

					default:
						// something else has gone wrong
						m_fPinEG = false;
						break;
				}
			}
			while (fOperationPending);

			// if we've managed to verify PIN_EG, save it in the contact
			if (m_fPinEG && aContact != null)
			{
				// Stored in the contact so later sessions skip guessing.
				aContact["PIN_EG"] = sPinEG;
			}

			return m_fPinEG;
		}

		// PIN_EG derived from the card's serial number
		private string _SerialPINEG()
		{
			// 10 serial characters plus "202020" give 16 hex characters, i.e. 8 bytes;
			// SecurityMediaID must be at least 22 characters long.
			return this.SecurityMediaID.Substring(12, 10) + "202020";
		}

		private string _GuessPINEG(bool fDDBAC)
		{
			// default is derived from the serial number
			string sSerialPINEG = _SerialPINEG();

			// special cases depending on the card issuer
			if (fDDBAC)
			{
				string sOLB = this.SecurityMediaID.Substring(7, 5);
				// A substring search of the colon-separated list, using the 5 characters from
				// position 7.
				if ("25825:28500:29230:28903:99999".IndexOf(sOLB) >= 0)
				{
					sSerialPINEG = "3131313131313131";
				}
			}

			// Then for Issuer-Specific card cases
			CardResponseAPDU aRsp_File_IccInfo = Card.SelectFile(FID_EF_ICC_INFO);
			if (!aRsp_File_IccInfo.IsError)
			{
				byte[] vbICC = this.ReadBinary(0, 0);
				// ICC Info length
				if (vbICC != null && vbICC.Length >= 13)
				{
					// Needs 13 bytes, because value 0x02 takes 8 bytes from offset 5. 0x01 means
					// no guess, so _EnsurePINEG fails; other values keep the earlier guess.
					switch (vbICC[4])
					{
						case 0x01:
							sSerialPINEG = null;
							break;

						case 0x02:
							sSerialPINEG = CardHex.FromByteArray(vbICC, 5, 8);
							break;
					}
				}
			}

			return sSerialPINEG;
		}

		private int _VerifyPINEG(string sPINEG)
		{
			CardCommandAPDU aCmdAPDU = new CardCommandAPDU(0x00, 0x20, 0x00, 0x91, CardHex.ToByteArray(sPINEG));
			CardResponseAPDU aRspAPDU = ((CardPcScTerminalBase)Card).SendCommand(aCmdAPDU);
			// The raw status word is returned, and _EnsurePINEG interprets it.
			return aRspAPDU.SW;
		}

		private bool _InitPINEG(string sPINEG)
		{
			// The serial-derived value followed by the new PIN_EG: 32 hex characters, i.e. 16
			// bytes.
			string sData = this._SerialPINEG() + sPINEG;
			CardCommandAPDU aCmdAPDU = new CardCommandAPDU(0x00, 0x24, 0x00, 0x91, CardHex.ToByteArray(sData));
			CardResponseAPDU aRspAPDU = ((CardPcScTerminalBase)Card).SendCommand(aCmdAPDU);
			return aRspAPDU.IsSuccessful;
		}

		// maps a key state to a key log status
		private static byte _GetKeyStatus(FinSecureKeyState nKeyState)
		{
			// Any state not listed maps to 0x00, the same as Passive.
			byte nStatus = 0;
			switch (nKeyState)
			{
				case FinSecureKeyState.Null:
					nStatus = 0x08;
					break;

				case FinSecureKeyState.New:
					nStatus = 0x01;
					break;

				case FinSecureKeyState.Passive:
					nStatus = 0x00;
					break;

				case FinSecureKeyState.Active:
					nStatus = 0x10;
					break;
			}
			return nStatus;
		}

		// retries the command the given number of times as long as the card returns an error.
		private CardResponseAPDU _SendCommandWithRetries(CardCommandAPDU aCmdAPDU, int nTries)
		{
			CardResponseAPDU aRspAPDU = null;

			// With 10 tries, 9 attempts ignore errors and the 10th goes through SendCommand;
			// nTries of 0 returns null.
			for (int i = 0; i < nTries; ++i)
			{
				// all but the last time retry on an error
				if (i < (nTries - 1))
				{
					aRspAPDU = Card.SendCommandEx(aCmdAPDU);
					if (aRspAPDU.IsError)
					{
						continue;
					}
					break;
				}

				// last time an error leads to an exception
				aRspAPDU = SendCommand(aCmdAPDU);
			}

			return aRspAPDU;
		}
	}
}
