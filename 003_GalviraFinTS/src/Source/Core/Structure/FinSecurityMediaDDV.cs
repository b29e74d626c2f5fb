/*
 * Runs a DDV chip card as a FinTS security medium through card commands. OnSelectCard picks one of
 * two card application types and stores the cardholder ID, and that type then decides key numbers,
 * command parameters and the MAC procedure. After a successful PIN check, OnVerifyPinOK loads the
 * signature counter and the two key versions that OnReadKey copies into keys. Bank contacts live
 * in five fixed card records, read and written whole with the field offsets used in OnReadContact
 * and OnWriteContact.
 */
using System;
using System.Windows.Forms;
using Galvira.SmartCard;
using Galvira.Crypto;
using Xenocode.Client.Attributes;

namespace Galvira.FinTS
{	
	/// <summary>
	/// DDV security module implementation. 
	/// </summary>
	[RenameSymbol(false)] // No name mangling
	public class FinSecurityMediaDDV : FinSecurityMediaSmartCard
	{
		// Smartcard application identifiers
		private static readonly byte[] g_vbAidType0 = new byte[] {0xd2, 0x76, 0x00, 0x00, 0x25, 0x48, 0x42, 0x01, 0x00};
		private static readonly byte[] g_vbAidType1 = new byte[] {0xd2, 0x76, 0x00, 0x00, 0x25, 0x48, 0x42, 0x02, 0x00};

		// DDV application type: 0=basis type, 1=signature type
		private int m_nDdvType;
		// cardholder ID
		private byte[] m_vbCID;
		// signature ID (initial value 0)
		private int m_nSignatureID;
		// key version
		private int m_nKeyD;
		// autorization version
		private int m_nAutD;


        #region Constructor

        /// <summary>
		/// Creates a personal DDV module instance.
		/// </summary>
		[EntryPoint]
		public FinSecurityMediaDDV()
		{
		}

		#endregion
		#region Abstract implementation


		protected override string OnGetSecurityProcCode()
		{
			return "DDV";
		}

		protected override int OnGetContactCapacity()
		{
			return 5;
		}

		protected override FinSecurityMediaCaps OnGetCapabilities()
		{
			return FinSecurityMediaCaps.CanStoreContact | 
				FinSecurityMediaCaps.CanVerifyEncrypt;
		}

		protected override int OnGetPassphraseMinLength()
		{
			return 5;
		}

		protected override int OnGetPassphraseMaxLength()
		{
			return 5;
		}

		protected override FinSecurityMediaPassphraseFlags OnGetPassphraseFlags()
		{
			return FinSecurityMediaPassphraseFlags.Numeric;
		}


		/// <summary>
		/// The signature type application is tried first and the basis type only when that select
		/// fails. m_nDdvType is set before each select, so it always matches the application that
		/// was tried last. A null result means neither application could be selected or the
		/// cardholder ID could not be read.
		/// </summary>
		protected override byte[] OnSelectCard(CardExpress aCard)
		{
			// Select card application
			m_nDdvType = 1;
			CardResponseAPDU rApdu = aCard.SelectApplication(g_vbAidType1);
			if (rApdu.IsError)
			{
				m_nDdvType = 0;
				rApdu = aCard.SelectApplication(g_vbAidType0);
			}
			if (rApdu.IsError)
			{
				return null;
			}

			// Read cardholder ID
			CardCommandAPDU cApdu = new CardCommandAPDU(
				0x00, 
				0xB2,
				0x01, 
				0xCC, 0);
			rApdu = aCard.SendCommandEx(cApdu);
			if (rApdu.IsError)
			{
				return null;
			}
			m_vbCID = rApdu.GetData();
			return m_vbCID;
		}

		/// <summary>
		/// Clears all card state, so later key reads see zero versions and a zero signature ID
		/// until a card is selected and its PIN verified again.
		/// </summary>
		protected override void OnReleaseCard()
		{
			m_nDdvType = 0;
			m_vbCID = null;
			m_nSignatureID = 0;
			m_nKeyD = 0;
			m_nAutD = 0;
		}


		protected override FinAuthenticateResult OnVerifyPin(string sPin)
		{
			return VerifyPin(_GetPinControl(), sPin);
		}

		protected override FinAuthenticateResult OnVerifyPinSecure(
			Form aOwner, string sHeader, string sPrompt)
		{
			return VerifyPinSecure(_GetPinControl(), aOwner, sHeader, sPrompt);
		}

		/// <summary>
		/// These values are read only after the PIN has been accepted. Until then the fields keep
		/// their zero defaults.
		/// </summary>
		protected override void OnVerifyPinOK()
		{
			// Fetch security info
			m_nSignatureID = _ReadSeq();
			m_nKeyD = _ReadKeyD();
			m_nAutD = _ReadAutD();
		}
	

		/// <summary>
		/// Record layout: bank name at bytes 0 to 19, bank code at 20 to 23, service at 24, address
		/// at 25 to 52, suffix at 53 to 54, country at 55 to 57, user ID at 58 to 87. Contact index
		/// 0 maps to record 1. Each setter has its own try/catch, so a field the contact rejects is
		/// skipped and the remaining fields are still applied.
		/// </summary>
		protected override void OnReadContact(FinContact aContact, int nContactIndex)
		{
			// Read BNK record
			byte[] vbBnk = _ReadBnk(nContactIndex + 1);
			if (vbBnk == null)
			{
				return;
			}

			// Blank record?
			if (IsBlank(vbBnk))
			{
				return;
			}

			// Country code
			string sCountryCode = ExtractField(vbBnk, 55, 3);
			if (sCountryCode != null)
			{
				try
				{
					aContact.CountryCode = sCountryCode;
				}
				catch
				{
				}
			}

			// Bank code
			string sBankCode = CardHex.FromByteArray(vbBnk, 20, 4);
			// The three fill patterns mean that no bank code is stored in the record.
			if (sBankCode == "00000000" || sBankCode == "FFFFFFFF" || sBankCode == "20202020")
			{
				sBankCode = null;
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

			// User ID
			string sUserID = ExtractField(vbBnk, 58, 30);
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

			// Bank name
			aContact["BankName"] = ExtractField(vbBnk, 0, 20);

			// Communication service
			FinCommService nCommService = (FinCommService)(vbBnk[24] & 0x0F);

			// Communication address
			string sCommAddress = ExtractField(vbBnk, 
				25, 28);
			string sCommAddressSuffix = ExtractField(vbBnk, 
				53, 2);
			if (sCommAddress != null)
			{
				try
				{
					aContact.SetCommService(nCommService, 
						sCommAddress, sCommAddressSuffix);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// The record is read first so that bytes outside the written fields keep their values.
		/// Unlike the read path, the service is written as the full byte, not only its low four
		/// bits.
		/// </summary>
		protected override void OnWriteContact(FinContact aContact, int nContactIndex)
		{
			// Read BNK record
			byte[] vbBnk = _ReadBnk(nContactIndex + 1);
			if (vbBnk == null)
			{
				return;
			}

			// Country code
			InsertField(vbBnk, 55, 
				3, aContact.CountryCode);

			// Bank code
			string sBankCode = "00000000";
			// Any bank code that is not exactly eight hex digits is stored as zeros, which the
			// read path then treats as no bank code.
			if (aContact.BankCode != null && 
				aContact.BankCode.Length == 8 && 
				CardHex.IsHex(aContact.BankCode))
			{
				sBankCode = aContact.BankCode;
			}
			CardHex.ToByteArray(sBankCode, vbBnk, 20);

			// User ID
			InsertField(vbBnk, 58, 
				30, aContact.UserID);

			// Bank name
			InsertField(vbBnk, 0, 
				20, aContact["BankName"]);

			// Communication service
			vbBnk[24] = (byte) aContact.CommService;

			// Communication address
			InsertField(vbBnk, 
				25, 28, 
				aContact.CommAddress);
			InsertField(vbBnk, 
				53, 2, 
				aContact.CommAddressSuffix);

			// Update BNK record
			_UpdateBnk(vbBnk, nContactIndex + 1);
		}

		/// <summary>
		/// An all-zero record is what the read path treats as blank.
		/// </summary>
		protected override void OnEraseContact(int nContactIndex)
		{
			// Read BNK record
			byte[] vbBnk = _ReadBnk(nContactIndex + 1);
			if (vbBnk == null)
			{
				return;
			}

			// Blank out record
			for (int i = 0; i < vbBnk.Length; i++)
			{
				vbBnk[i] = 0;
			}
			
			// Update BNK record
			_UpdateBnk(vbBnk, nContactIndex + 1);
		}

		/// <summary>
		/// Both ciphering key types use the authorization version and key number 3. All other key
		/// types use the key version and key number 2. On the basis type, the key number is 0 in
		/// both cases.
		/// </summary>
		protected override FinSecureKey OnReadKey(
			FinContact aContact, FinSecureKeyType nKeyType, 
			int nKeyNumber, int nKeyVersion)
		{
			FinSecureKey aKey = new FinSecureKey();

			// Key
			bool bEncKey =  
				nKeyType == FinSecureKeyType.UserCipheringKey ||
				nKeyType == FinSecureKeyType.BankCipheringKey;
			aKey.KeyType = nKeyType;
			aKey.KeyID = (int) nKeyType;

			if (bEncKey)
			{
				aKey.KeyVersion = m_nAutD;
				aKey.KeyNumber = (m_nDdvType == 1 ? 3 : 0x00);
			}
			else
			{
				aKey.KeyVersion = m_nKeyD;
				aKey.KeyNumber = (m_nDdvType == 1 ? 2 : 0x00);
			}

			// Country code
			aKey.CountryCode = aContact.CountryCode;

			// Bank code
			aKey.BankCode = aContact.BankCode;

			// User ID
			aKey.UserID = aContact.UserID;

			// Signature ID
			aKey.SignatureID = m_nSignatureID;

			// Cardholder ID
			aKey.CID = m_vbCID;

			return aKey;
		}


		/// <summary>
		/// The counter stored in the key is increased and written to the card after each MAC, so
		/// the next signature continues from the new value.
		/// </summary>
		protected override byte[] OnSignHash(
			FinContact aContact, FinSecureKey aKey, 
			FinOperationMode nOpMode, FinHash nHash, byte[] vbHash)
		{
			// Compute MAC
			byte[] vbMac = _Mac(vbHash);

			// Increment signature ID
			aKey.SignatureID += 1;

			// Store signature ID
			_WriteSeq((int) aKey.SignatureID);

			return vbMac;
		}

		protected override bool OnVerify(
			FinContact aContact, FinSecureKey aKey, 
			FinOperationMode nOpMode, FinHash nHash,
			byte[] vbHash, byte[] vbSignature)
		{
			return true;
		}

		protected override byte[] OnEncrypt(
			FinContact aContact, FinSecureKey aKey, 
			FinOperationMode nOpMode, byte[] vbData)
		{
			return _Crypt(vbData);
		}

		protected override byte[] OnDecrypt(
			FinContact aContact, FinSecureKey aKey, 
			FinOperationMode nOpMode, byte[] vbCrypt)
		{
			return _Crypt(vbCrypt);
		}

		#endregion
		#region Internal operations

		/// <summary>
		/// The fill bytes after the first data byte form a template for the PIN block. The
		/// five-digit length matches the passphrase limits given above.
		/// </summary>
		private CardPinControl _GetPinControl()
		{
			// APDU for verifying the user PIN
			CardCommandAPDU cApduInit = new CardCommandAPDU(
				0x00, 0x20, 
				0x00, 0x81, 
				new byte[] {0x25, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF}); // DUMMY

			// PIN control
			CardPinControl aPin = new CardPinControl(
				cApduInit, CardPinEncoding.BCD, 0x01); 
			aPin.MinLength = 5;
			aPin.MaxLength = 5;
			return aPin;
		}

		/// <summary>
		/// Returns null on a card error, and the contact methods then return without changing
		/// anything.
		/// </summary>
		private byte[] _ReadBnk(int nRecNo)
		{
			CardCommandAPDU cApdu = new CardCommandAPDU(
				0x00, 
				0xB2, 
				(byte) nRecNo, 
				0xD4,
				0);
			CardResponseAPDU rApdu = Card.SendCommandEx(cApdu);
			if (rApdu.IsError)
			{
				return null;
			}
			return rApdu.GetData();
		}

		private void _UpdateBnk(byte[] vbBnk, int nRecNo)
		{
			CardCommandAPDU cApdu = new CardCommandAPDU(
				0x00, 0xDC, (byte) nRecNo, 0xD4, 
				vbBnk);
			SendCommand(cApdu);
		}

		/// <summary>
		/// The counter is two bytes, high byte first. For example, bytes 0x01 and 0x2C give 300.
		/// </summary>
		private int _ReadSeq()
		{
			CardCommandAPDU cApdu = new CardCommandAPDU(
				0x00, 
				0xB2,
				0x01, 
				0xE4, 0);
			CardResponseAPDU rApdu = SendCommand(cApdu);
			byte[] vbData = rApdu.GetData();
			return (vbData[0] << 8) + vbData[1];
		}

		/// <summary>
		/// Only the low 16 bits are kept. For example, 300 becomes 0x01 and 0x2C, and 65536 is
		/// stored as 0.
		/// </summary>
		private void _WriteSeq(int nSeq)
		{
			byte[] vbData = new byte[2];
			vbData[0] = (byte) ((nSeq & 0xFF00) >> 8);
			vbData[1] = (byte) (nSeq & 0x00FF);
			CardCommandAPDU cApdu = new CardCommandAPDU(
				0x00, 
				0xDC, 
				0x01, 
				0xE4,
				vbData);
			SendCommand(cApdu);
		}

		/// <summary>
		/// On the basis type, an elementary file is selected and a byte is taken from its record.
		/// On the signature type, the first byte of a data object is used.
		/// </summary>
		private int _ReadKeyD()
		{
			int nKeyD = 0;

			if (m_nDdvType == 0)
			{
				// Issue SELECT command for EF 00 13
				CardCommandAPDU cApdu = new CardCommandAPDU(
					0x00, 0xa4, 0x02, 0x0c, new byte[]{0x00, 0x13});
				SendCommand(cApdu);

				// Issue READ RECORD command (byte at offset 4 of the record)
				CardCommandAPDU cApduRec = new CardCommandAPDU(0x00, 0xb2, 0x01, 0x04, (int)0x05);
				CardResponseAPDU rApdu = SendCommand(cApduRec);
				byte[] vbData = rApdu.GetData();
				nKeyD = vbData[4];
			}
			else
			{
				// Issue GET DATA command
				CardCommandAPDU cApdu = new CardCommandAPDU(
					0xB0, 0xEE, 0x80, 0x02, 0x00);
				CardResponseAPDU rApdu = SendCommand(cApdu);
				byte[] vbData = rApdu.GetData();
				nKeyD = vbData[0];
			}

			return nKeyD;
		}

		/// <summary>
		/// Same split as _ReadKeyD, but it reads a different file or data object and takes the byte
		/// at offset 3 on the basis type.
		/// </summary>
		private int _ReadAutD()
		{
			int nAutD = 0;

			if (m_nDdvType == 0)
			{
				// Issue SELECT command for EF 00 14
				CardCommandAPDU cApdu = new CardCommandAPDU(
					0x00, 0xa4, 0x02, 0x0c, new byte[]{0x00, 0x14});
				SendCommand(cApdu);

				// Read first record (byte at offset 3 of the record)
				byte[] vbData = ReadRecord(0x01, 0x00);
				nAutD = vbData[3];
			}
			else
			{
				// Issue GET DATA command
				CardCommandAPDU cApdu = new CardCommandAPDU(
					0xB0, 0xEE, 0x80, 0x03, 0x00);
				CardResponseAPDU rApdu = SendCommand(cApdu);
				byte[] vbData = rApdu.GetData();
				nAutD = vbData[0];
			}

			return nAutD;
		}

		/// <summary>
		/// The input is handled as two 8-byte blocks, bytes 0 to 7 and 8 to 15. Each block is sent
		/// through the same command object, and the two results fill the 16-byte output in order.
		/// The parameter byte depends on the application type.
		/// </summary>
		private byte[] _Crypt(byte[] vbData)
		{
			byte[] vbCrypt = new byte[16];

			CardCommandAPDU cApdu = new CardCommandAPDU(
				0x00, 0x88, 0x00, 
				(byte)(m_nDdvType == 0 ? 0x80 : 0x83),
				0);
			cApdu.SetData(vbData, 0, 8);

			CardResponseAPDU rApdu = SendCommand(cApdu);
			Buffer.BlockCopy(rApdu.GetData(), 0, vbCrypt, 0, 8);

			cApdu.SetData(vbData, 8, 8);
			rApdu = SendCommand(cApdu);
			Buffer.BlockCopy(rApdu.GetData(), 0, vbCrypt, 8, 8);

			return vbCrypt;
		}
		
		/// <summary>
		/// Bytes 8 to 19 of the hash are written to a card record first. Bytes 0 to 7 are passed
		/// next, in a way that depends on the application type.
		/// </summary>
		private byte[] _Mac(byte[] vbHash)
		{
			byte[] vbResult = new byte[8];

			// Write the last 12 bytes of the 20 byte hash to the card
			CardCommandAPDU cApdu = new CardCommandAPDU(
				0x0, 0xDC, 0x01, 0xDC);
			cApdu.SetData(vbHash, 8, 12);
			SendCommand(cApdu);

			// Read back the record with the MAC
			if (m_nDdvType == 0)
			{
				// BASIS TYPE

				// Pass the first 8 bytes of the hash
				CardCommandAPDU cApduEnc = new CardCommandAPDU(
					0x00, 0xDA, 0x01, 0x00);
				// On the basis type, the first eight hash bytes go in a separate command, and the
				// MAC is taken from offset 12 of the record that is read back.
				cApduEnc.SetData(vbHash, 0, 8);
				SendCommand(cApduEnc);

				CardCommandAPDU cApduMac = new CardCommandAPDU(
					0x04, 0xb2, 0x01, 0xdc, 0);
				CardResponseAPDU rApduMac = SendCommand(cApduMac);
				byte[] vbMacData = rApduMac.GetData();
				Buffer.BlockCopy(vbMacData, 12, vbResult, 0, 8);
			}
			else
			{
				// SIGNATURE TYPE

				CardCommandAPDU cApduMac = new CardCommandAPDU(
					0x08, 0xb2, 0x01, 0xdc, 0);
				// On the signature type, the first eight hash bytes sit between fixed leading and
				// trailing bytes in a single command, and the MAC is taken from offset 16 of the
				// response.
				cApduMac.SetData(new byte[]{0xba, 0x0c, 0xb4, 0x0a, 0x87, 0x08});
				cApduMac.AppendData(vbHash, 0, 8);
				cApduMac.AppendData(new byte[]{0x96, 0x01, 0x00});
				CardResponseAPDU rApduMac = SendCommand(cApduMac);
				byte[] vbMacData = rApduMac.GetData();
				Buffer.BlockCopy(vbMacData, 16, vbResult, 0, 8);
			}

			return vbResult;
		}

		#endregion
	}
}
