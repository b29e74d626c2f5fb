/*
 * Reads and writes a passphrase-protected key file made of tagged TLV objects that hold contacts,
 * user RSA key pairs and bank public keys. OnSelectKeyFile reads every object and parses the VN
 * header, which gives the format, salt and iteration count. OnLoadKeyFile then derives keys from
 * the passphrase, checks the MAC in the trailing DM object, and turns KV and ÖS objects into
 * contacts and keys. _Save rebuilds every object from the current contacts and keys, choosing the
 * old or new format from the highest security procedure version. Salt, iteration count, format
 * flag and derived keys are shared fields, so select must run before load, and key derivation must
 * come before any encryption or MAC.
 */
using System;
using System.Text;
using System.Collections;
using System.IO;

using Galvira.Crypto;

namespace Galvira.FinTS
{
	[Xenocode.Client.Attributes.RenameSymbol(false)]
	public class FinSecurityMediaRDH2 : FinSecurityMediaKeyFile
	{
		//
		//  Construction.
		//

		[Xenocode.Client.Attributes.EntryPoint]
		public FinSecurityMediaRDH2()
		{
			// The passphrase of this medium may be changed; OnChangePassphrase handles that by
			// drawing a new salt.
			SetPassphraseFlags(FinSecurityMediaPassphraseFlags.CanChange);

			SetCapabilities(
				FinSecurityMediaCaps.CanCreate |
				FinSecurityMediaCaps.CanStoreContact |
				FinSecurityMediaCaps.CanStoreBankKeys |
				FinSecurityMediaCaps.CanGenerateUserKeys |
				FinSecurityMediaCaps.CanUpdateUserKeys |
				FinSecurityMediaCaps.CanChangeUserKeys |
				FinSecurityMediaCaps.CanVerifyEncrypt
			);
		}


		//
		//  FinSecurityMedia overrides.
		//

		protected override int OnGetMaxKeyLength ()
		{
			return RDH10;
		}



		/// <summary>
		/// The contact is not consulted; every contact gets the same fixed value.
		/// </summary>
		protected override int OnGetSecurityProcVersionSet (FinContact aContact)
		{
			return 515;
		}



		//
		//  FinSecurityMediaKeyFile overrides.
		//

		protected override FinAuthenticateResult OnSelectKeyFile (string sFileName)
		{
			//  First, pull the whole file in to memory and parse the TLVs.
			//

			ArrayList aTLVs = new ArrayList();
			// The whole file is read into memory up front so that OnLoadKeyFile can work from
			// m_vTLVs without reopening it.
			using (FileStream aStream = File.OpenRead(sFileName))
			{
				while (true)
				{
					// A null result ends the loop; each object read before that point is kept in
					// file order.
					FinSecurityMediaTLV aTLV = FinSecurityMediaTLV.Read(aStream);
					if (aTLV == null)
					{
						break;
					}

					aTLVs.Add(aTLV);
				}
			}

			// A valid file needs at least the VN header and the DM MAC object, so fewer than two
			// objects means this is not a key file of this kind.
			if (aTLVs.Count < 2)
			{
				return FinAuthenticateResult.WrongSecurityMedia;
			}

			FinSecurityMediaTLV aVN = (FinSecurityMediaTLV)aTLVs[0];
			if (aVN.Tag != "VN")
			{
				return FinAuthenticateResult.WrongSecurityMedia;
			}

			int nRdhVersion;
			bool fNewFileFormat;

			// The first integer tells the formats apart. A value of 1 means the old format, which
			// is fixed at version 2. Any other value is the version itself and must be followed by
			// a 1. For example, 10 then 1 gives version 10 with the new format.
			int nChecker = aVN.ExtractInt();
			if (nChecker == 1)
			{
				nRdhVersion = 2;
				fNewFileFormat = false;
			}
			else
			{
				nRdhVersion = nChecker;
				fNewFileFormat = true;

				nChecker = aVN.ExtractInt();
				if (nChecker != 1)
				{
					return FinAuthenticateResult.WrongSecurityMedia;
				}
			}

			// The salt is always 20 bytes; together with the iteration count it feeds _DeriveKeys.
			byte[] vbSalt = aVN.ExtractBlock(20);
			int nInterationCount = aVN.ExtractLong();

			//  Save the parse results.
			//

			m_vTLVs = aTLVs;
			m_nRdhVersion = nRdhVersion;
			m_fNewFileFormat = fNewFileFormat;
			m_vbSalt = vbSalt;
			m_nInterationCount = nInterationCount;

			return FinAuthenticateResult.Success;
		}



		protected override FinAuthenticateResult OnLoadKeyFile (string sUserName, string sPassphrase)
		{
			foreach (FinSecurityMediaTLV aTLV in m_vTLVs)
			{
				// OnSelectKeyFile has already consumed fields of the VN object, so every object is
				// reread before this pass extracts from or hashes any of them.
				aTLV.ReRead();
			}
			// A null passphrase here would fall back to the passphrase remembered in m_sPassCrypt;
			// key derivation must come before the MAC check and before any private key part is
			// decrypted.
			_DeriveKeys(sPassphrase);

			// The DM object has to be the last one. A missing MAC is treated as a damaged file and
			// throws, rather than being reported as a wrong passphrase.
			FinSecurityMediaTLV aDM = (FinSecurityMediaTLV)m_vTLVs[m_vTLVs.Count - 1];
			if (aDM.Tag != "DM")
			{
				throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "No MAC object in file.");
			}

			byte[] vbComputedMAC = aDM.ExtractBlock(aDM.Length);
			// The MAC is computed over every object except DM, in file order. A mismatch is the
			// only sign of a wrong passphrase, so the derived keys and the remembered passphrase
			// are discarded before returning.
			byte[] vbActualMAC = _ComputeMAC(m_vTLVs);
			if (!CryUtil.CompareBytes(vbComputedMAC, vbActualMAC))
			{
				m_sPassCrypt = null;
				m_vbCryptKey = null;
				m_vbMACKey = null;
				return FinAuthenticateResult.WrongPassphrase;
			}

			int nContacts = 0;
			foreach (FinSecurityMediaTLV aTLV in m_vTLVs)
			{
				// Only KV (contact with its user keys) and ÖS (bank public key) objects produce
				// data; VN, RD and any other tags are skipped here.
				switch (aTLV.Tag)
				{
					case "KV":
						FinContact aContact = _ParseBankContactTLV(aTLV);
						AddContact(aContact);
						++nContacts;
						break;

					case "ÖS":
						FinSecureKey aBankKey = _ParseBankKeysTLV(aTLV);
						AddKey(aBankKey);
						break;
				}
			}

			// This keeps at least one contact available after loading, even from a file that
			// stores only bank keys or nothing at all.
			if (nContacts == 0)
			{
				//  If the file has no KV object, automatically create a
				//  contact object and add it.
				//

				FinContact aContact = CreateContact();
				AddContact(aContact);
			}

			return FinAuthenticateResult.Success;
		}



		protected override void OnSaveKeyFile (string sFileName)
		{
			_Save(sFileName);
		}



		protected override void OnCreateKeyFile (string sFileName, string sUserName, string sPassphrase)
		{
			// A new file always gets a fresh 20-byte salt and the default iteration count. The
			// keys derived here use the format flag as it currently stands, and _Save may derive
			// them again when it settles the format.
			m_vbSalt = CryRandom.GetRandomBytes(20);
			m_nInterationCount = DEFAULT_ITERATION_COUNT;

			_DeriveKeys(sPassphrase);

			FinContact aContact = CreateContact();
			AddContact(aContact);

			// The new file holds one contact; _Save writes it only once its country code, bank
			// code and user ID are all set.
			_Save(sFileName);
		}



		protected override FinAuthenticateResult OnChangePassphrase (string sNewPassphrase)
		{
			// A fresh salt is drawn so the new passphrase never reuses the old key material.
			// Nothing is written here; the new salt and keys take effect at the next _Save.
			m_vbSalt = CryRandom.GetRandomBytes(20);
			m_nInterationCount = DEFAULT_ITERATION_COUNT;

			_DeriveKeys(sNewPassphrase);

			//  No changes needed to key list itself.
			//

			return FinAuthenticateResult.Success;
		}



		protected override void OnCancel ()
		{
			// Cancel and release both drop the parsed objects and every piece of
			// passphrase-derived material, so a later load must select and derive again.
			m_vTLVs = null;
			m_vbSalt = null;
			m_sPassCrypt = null;
			m_vbCryptKey = null;
			m_vbMACKey = null;
		}



		protected override void OnRelease ()
		{
			m_vTLVs = null;
			m_vbSalt = null;
			m_sPassCrypt = null;
			m_vbCryptKey = null;
			m_vbMACKey = null;
		}



		//
		//  Implementation.
		//

		private FinContact _ParseBankContactTLV (FinSecurityMediaTLV aTLV)
		{
			// A KV object must begin with an embedded KD user object; the SE objects that follow
			// hold the user keys.
			FinSecurityMediaTLV aUser = aTLV.ExtractTLV();
			if ((aUser == null) || (aUser.Tag != "KD"))
			{
				throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "Bad embedded user TLV.");
			}

			byte bUserKeyStatus;
			FinContact aContact = _ParseUserTLV(aUser, out bUserKeyStatus);
			// Embedded objects are read until none remain, and tags other than SE are ignored.
			for (;;)
			{
				FinSecurityMediaTLV aUserKey = aTLV.ExtractTLV();
				if (aUserKey == null)
				{
					break;
				}

				if (aUserKey.Tag == "SE")
				{
					FinSecureKey aKey = _ParseUserKeyTLV(aContact, bUserKeyStatus, aUserKey);

					if (aKey.KeyType == FinSecureKeyType.UserAuthenticationKey)
					{
						// The authentication key number becomes the contact's security procedure
						// version. A key number above 1, or a key length above 96, also raises the
						// FinTS version to 300.
						aContact.SecurityProcVersion = aKey.KeyNumber;
						if ((aKey.KeyNumber > 1) || (aKey.KeyLength > 96))
						{
							aContact.FinTSVersion = 300;
						}
					}
					else if (aKey.KeyType != FinSecureKeyType.UserCipheringKey)
					{
						throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "Impossible user key type.");
					}

					// Only authentication and ciphering keys reach this point; any other type has
					// already thrown.
					AddKey(aKey);
				}
			}

			return aContact;
		}



		private FinContact _ParseUserTLV (FinSecurityMediaTLV aTLV, out byte nUserKeyStatus)
		{
			// Each string field has a fixed width taken from the USER_ constants, so the
			// extraction order must match the write order in _CreateUserTLV.
			string sCountryCode = aTLV.ExtractString(USER_COUNTRYCODE_LENGTH);
			string sBankCode = aTLV.ExtractString(USER_BANKCODE_LENGTH);
			string sBankName = aTLV.ExtractString(USER_BANKNAME_LENGTH);
			string sUserID = aTLV.ExtractString(USER_USERID_LENGTH);
			string sDefaultCustID = aTLV.ExtractString(USER_CUSTID_LENGTH);
			string sCustomerSysID = aTLV.ExtractString(USER_CUSTSYSID_LENGTH);
			byte bCommService = aTLV.ExtractByte();
			string sCommAddress = aTLV.ExtractString(USER_COMMADDRESS_LENGTH);
			int nSigningID = aTLV.ExtractInt();
			// The key status byte is passed back to the caller, which applies it to every user key
			// of this contact; bit 1 marks the keys as new.
			nUserKeyStatus = aTLV.ExtractByte();

			FinContact aContact = CreateContact();
			aContact.CountryCode = sCountryCode;
			aContact.BankCode = sBankCode;
			aContact["BankName"] = sBankName;
			aContact.UserID = sUserID;
			aContact["DefaultCustID"] = sDefaultCustID;
			// Only the low four bits of the stored byte select the communication service.
			aContact.SetCommService((FinCommService)(bCommService & 0x0F), sCommAddress, null);
			return aContact;
		}



		private FinSecureKey _ParseUserKeyTLV (FinContact aContact, byte bUserKeyStatus, FinSecurityMediaTLV aTLV)
		{
			// The first byte is skipped on read; _CreateUserKeyTLV writes 2 there.
			aTLV.ExtractByte();	//  rfu
			byte bKeyType = aTLV.ExtractByte();
			int nKeyNumber = aTLV.ExtractInt();
			int nKeyVersion = aTLV.ExtractInt();
			int nEByteLength = aTLV.ExtractInt();
			byte[] vbPublicExponent = aTLV.ExtractBlock(nEByteLength);
			// The file stores numbers least significant byte first, while the key objects work
			// with the reversed (big-endian) order.
			Array.Reverse(vbPublicExponent, 0, vbPublicExponent.Length);	//  incoming is little-endian

			int nNByteLength = aTLV.ExtractInt();
			byte[] vbPublicModulus = aTLV.ExtractBlock(nNByteLength);
			Array.Reverse(vbPublicModulus, 0, vbPublicModulus.Length);	//  incoming is little-endian
			int nDataLength = aTLV.ExtractInt();
			byte[] vbEncData = aTLV.ExtractBlock(nDataLength);
			// The encrypted private part is stored reversed as a whole, so it is turned back
			// before decryption, just as _CreateUserKeyTLV reversed it after encryption.
			Array.Reverse(vbEncData, 0, vbEncData.Length);	//  incoming is little-endian

			byte[] vbDecData = _Decrypt(vbEncData, 0, vbEncData.Length);
			// The decrypted bytes are wrapped in a throwaway TLV so that the same length-prefixed
			// extraction helpers can read them.
			FinSecurityMediaTLV aDummyTLV = new FinSecurityMediaTLV("XX", vbDecData, 0, vbDecData.Length);
			FinSecureKey aKey = _ParsePrivateKeyTLV(vbPublicModulus, vbPublicExponent, aDummyTLV);
			aKey.CountryCode = aContact.CountryCode;
			aKey.BankCode = aContact.BankCode;
			aKey.UserID = aContact.UserID;
			aKey.KeyNumber = nKeyNumber;
			aKey.KeyVersion = nKeyVersion;
			// Key type byte 0 means authentication and any other value means ciphering;
			// _GetKeyTypeByte writes the matching 0 or 1.
			if (bKeyType == 0)
			{
				aKey.KeyType = FinSecureKeyType.UserAuthenticationKey;
			}
			else
			{
				aKey.KeyType = FinSecureKeyType.UserCipheringKey;
			}

			if ((bUserKeyStatus & 1) != 0)
			{
				aKey.KeyState = FinSecureKeyState.New;
			}
			else
			{
				aKey.KeyState = FinSecureKeyState.Active;
			}

			return aKey;
		}



		private FinSecureKey _ParsePrivateKeyTLV (
			byte[] vbPublicModulus,
			byte[] vbPublicExponent,
			FinSecurityMediaTLV aDummyTLV
		)
		{
			// The fields come in a fixed order: modulus, P, Q, DP, DQ, AP, AQ. Each is
			// length-prefixed and little-endian, as written by the EES part of _CreateUserKeyTLV.
			int nNByteLength = aDummyTLV.ExtractInt();
			byte[] vbModulus = aDummyTLV.ExtractBlock(nNByteLength);
			Array.Reverse(vbModulus, 0, vbModulus.Length);	//  incoming is little-endian

			int nPByteLength = aDummyTLV.ExtractInt();
			byte[] vbPrimeP = aDummyTLV.ExtractBlock(nPByteLength);
			Array.Reverse(vbPrimeP, 0, vbPrimeP.Length);	//  incoming is little-endian

			int nQByteLength = aDummyTLV.ExtractInt();
			byte[] vbPrimeQ = aDummyTLV.ExtractBlock(nQByteLength);
			Array.Reverse(vbPrimeQ, 0, vbPrimeQ.Length);	//  incoming is little-endian

			int nDpByteLength = aDummyTLV.ExtractInt();
			byte[] vbDP = aDummyTLV.ExtractBlock(nDpByteLength);
			Array.Reverse(vbDP, 0, vbDP.Length);	//  incoming is little-endian

			int nDqByteLength = aDummyTLV.ExtractInt();
			byte[] vbDQ = aDummyTLV.ExtractBlock(nDqByteLength);
			Array.Reverse(vbDQ, 0, vbDQ.Length);	//  incoming is little-endian

			int nAPByteLength = aDummyTLV.ExtractInt();
			byte[] vbAP = aDummyTLV.ExtractBlock(nAPByteLength);
			Array.Reverse(vbAP, 0, vbAP.Length);	//  incoming is little-endian

			int nAQByteLength = aDummyTLV.ExtractInt();
			byte[] vbAQ = aDummyTLV.ExtractBlock(nAQByteLength);
			Array.Reverse(vbAQ, 0, vbAQ.Length);	//  incoming is little-endian

			CryNN nnP = CryNN.Decode(vbPrimeP);
			CryNN nnQ = CryNN.Decode(vbPrimeQ);
			CryNN nnN = CryNN.Decode(vbModulus);
			CryNN nnE = CryNN.Decode(vbPublicExponent);
			CryNN nnDP = CryNN.Decode(vbDP);
			CryNN nnDQ = CryNN.Decode(vbDQ);
			CryNN nnAP = CryNN.Decode(vbAP);
			CryNN nnAQ = CryNN.Decode(vbAQ);

			// No private exponent is passed (null); the key is built from the primes and the CRT
			// values together with the public exponent taken from the outer SE object.
			CryRSA aRSA = new CryRSA(nnP, nnQ, nnN, nnE, null, nnDP, nnDQ, nnAP, nnAQ);
			FinSecureKey aKey = new FinSecureKey(aRSA);
			return aKey;
		}



		private FinSecureKey _ParseBankKeysTLV (FinSecurityMediaTLV aTLV)
		{
			// Field widths come from the BANKKEY_ constants, and the order matches
			// _CreateBankKeyTLV up to the modulus.
			string sCountryCode = aTLV.ExtractString(BANKKEY_COUNTRYCODE_LENGTH);
			string sBankCode = aTLV.ExtractString(BANKKEY_BANKCODE_LENGTH);
			aTLV.ExtractByte();	//  rfu
			byte bKeyType = aTLV.ExtractByte();
			int nKeyVersion = aTLV.ExtractInt();
			int nKeyNumber = aTLV.ExtractInt();
			string sKeyName = aTLV.ExtractString(BANKKEY_KEYNAME_LENGTH);

			int nNByteLength = aTLV.ExtractInt();
			byte[] vbPublicModulus = aTLV.ExtractBlock(nNByteLength);
			Array.Reverse(vbPublicModulus, 0, nNByteLength);

			FinSecureKey aKey = new FinSecureKey(vbPublicModulus, null);
			aKey.KeyState = FinSecureKeyState.Active;
			aKey.CountryCode = sCountryCode;
			aKey.BankCode = sBankCode;
			// The stored key name is kept in the key's UserID, and _CreateBankKeyTLV writes it
			// back from there.
			aKey.UserID = sKeyName;
			aKey.KeyVersion = nKeyVersion;
			aKey.KeyNumber = nKeyNumber;
			switch (bKeyType)
			{
				// Only types 0 and 1 are valid; any other byte throws, so a single bad ÖS object
				// fails the whole load.
				case 0:	aKey.KeyType = FinSecureKeyType.BankAuthenticationKey; break;
				case 1:	aKey.KeyType = FinSecureKeyType.BankCipheringKey; break;
				default:	throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "Unknown bank key type!");
			}
			return aKey;
		}



		private void _Save (string sFilename)
		{
			ArrayList aTLVs = new ArrayList();

			// The VN object is added first so that it keeps its place at the head of the file. Its
			// contents are appended only after the format has been settled below.
			FinSecurityMediaTLV aVN = new FinSecurityMediaTLV("VN", 28);
			aTLVs.Add(aVN);

			//  The bank keys of all contacts are collected while the
			//  contact TLVs are created.
			//

			ArrayList vBankKeys = new ArrayList();
			int nMaxSecurityProcVersion = 0;
			// The contact slots are walked twice. The first pass only finds the highest security
			// procedure version, because changing the format derives new keys, and that has to
			// happen before any private key part is encrypted in the second pass.
			int nContacts = ContactCapacity;
			for (int i = 0; i < nContacts; ++i)
			{
				FinContact aContact = ObtainContact(i);
				// Contacts lacking a country code, bank code or user ID are skipped in both passes
				// and are not written.
				if ((aContact == null) || (aContact.CountryCode == null) || (aContact.BankCode == null) || (aContact.UserID == null))
				{
					continue;
				}

				int nSecurityProcVersion = aContact.SecurityProcVersion;
				if (nSecurityProcVersion > nMaxSecurityProcVersion)
				{
					nMaxSecurityProcVersion = nSecurityProcVersion;
				}
			}

			//  Security procedure versions above 2 require the new file format.
			//

			if (nMaxSecurityProcVersion > 2)
			{
				_ChangeFileFormat(true, 10);
			}
			else
			{
				_ChangeFileFormat(false, 2);
			}

			for (int i = 0; i < nContacts; ++i)
			{
				FinContact aContact = ObtainContact(i);
				if ((aContact == null) || (aContact.CountryCode == null) || (aContact.BankCode == null) || (aContact.UserID == null))
				{
					continue;
				}

				// Writing each contact also collects its bank keys into vBankKeys; they become ÖS
				// objects after all KV objects.
				FinSecurityMediaTLV aKV = _CreateBankContactTLV(aContact, vBankKeys);
				aTLVs.Add(aKV);
			}

			foreach (FinSecureKey aBankKey in vBankKeys)
			{
				FinSecurityMediaTLV aOS = _CreateBankKeyTLV(aBankKey);
				aTLVs.Add(aOS);
			}

			// This mirrors OnSelectKeyFile. The new format writes the version followed by 1, while
			// the old format writes only 1, which the reader takes to mean version 2.
			if (m_fNewFileFormat)
			{
				aVN.AppendInt(m_nRdhVersion);
			}
			aVN.AppendInt(1);

			aVN.AppendBlock(m_vbSalt);
			aVN.AppendLong(m_nInterationCount);


			//  Time stamp.
			//

			FinSecurityMediaTLV aRD = new FinSecurityMediaTLV("RD", 14);
			// The time stamp is fourteen characters of local time and sits before the DM object,
			// so it is covered by the MAC.
			aRD.AppendString(DateTime.Now.ToString("yyyyMMddHHmmss", null), 14);
			aTLVs.Add(aRD);

			FinSecurityMediaTLV aDM = new FinSecurityMediaTLV ("DM", 14);
			// The MAC covers VN, KV, ÖS and RD in list order; DM is added only afterwards, and
			// _ComputeMAC would skip it anyway.
			aDM.AppendBlock(_ComputeMAC(aTLVs));
			aTLVs.Add(aDM);

			// File.Create truncates an existing file, so the previous contents are lost once
			// writing starts.
			using (FileStream aKeyStream = File.Create(sFilename))
			{
				foreach (FinSecurityMediaTLV aTLV in aTLVs)
				{
					aTLV.Write(aKeyStream);
				}
			}
		}



		private FinSecurityMediaTLV _CreateBankContactTLV (FinContact aContact, ArrayList vBankKeys)
		{
			FinSecureKey aUserAuthKey = ObtainKey(aContact, FinSecureKeyType.UserAuthenticationKey, 999, 999);
			FinSecureKey aUserCipherKey = ObtainKey(aContact, FinSecureKeyType.UserCipheringKey, 999, 999);
			FinSecureKey aBankAuthKey = ObtainKey(aContact, FinSecureKeyType.BankAuthenticationKey, 999, 999);
			FinSecureKey aBankCipherKey = ObtainKey(aContact, FinSecureKeyType.BankCipheringKey, 999, 999);

			byte bChangedFlags;
			// Flag 1 is set when either user key is missing or still in the New state;
			// _ParseUserKeyTLV reads this bit back as New on load.
			if ((aUserAuthKey == null) ||
				(aUserAuthKey.KeyState == FinSecureKeyState.New) ||
				(aUserCipherKey == null) ||
				(aUserCipherKey.KeyState == FinSecureKeyState.New))
			{
				bChangedFlags = 1;
			}
			else
			{
				bChangedFlags = 0;
			}

			// Flag 4 is set only when the bank ciphering key is active and the bank authentication
			// key is either absent or active.
			if ((aBankCipherKey != null) && (aBankCipherKey.KeyState == FinSecureKeyState.Active))
			{
				if ((aBankAuthKey == null) ||(aBankAuthKey.KeyState == FinSecureKeyState.Active))
				{
					bChangedFlags |= 4;
				}
			}

			if (aBankAuthKey != null)
			{
				vBankKeys.Add(aBankAuthKey);
			}

			if (aBankCipherKey != null)
			{
				vBankKeys.Add(aBankCipherKey);
			}

			FinSecurityMediaTLV aKV = new FinSecurityMediaTLV("KV", 10000);

			// The KD object comes first inside KV, because _ParseBankContactTLV requires it as the
			// first embedded object.
			FinSecurityMediaTLV aKD = _CreateUserTLV(aContact, bChangedFlags);
			aKV.AppendTLV(aKD);

			if (aUserAuthKey != null)
			{
				FinSecurityMediaTLV aSE = _CreateUserKeyTLV(aContact, aUserAuthKey);
				aKV.AppendTLV(aSE);
			}

			if (aUserCipherKey != null)
			{
				FinSecurityMediaTLV aSE = _CreateUserKeyTLV(aContact, aUserCipherKey);
				aKV.AppendTLV(aSE);
			}

			return aKV;
		}



		private FinSecurityMediaTLV _CreateUserTLV (FinContact aContact, byte bKeyState)
		{
			FinSecurityMediaTLV aKD = new FinSecurityMediaTLV("KD", USER_MINLENGTH);
			aKD.AppendString(aContact.CountryCode, USER_COUNTRYCODE_LENGTH);
			aKD.AppendString(aContact.BankCode, USER_BANKCODE_LENGTH);
			aKD.AppendString(aContact["BankName"], USER_BANKNAME_LENGTH);
			aKD.AppendString(aContact.UserID, USER_USERID_LENGTH);
			aKD.AppendString(aContact["DefaultCustID"], USER_CUSTID_LENGTH);
			// No customer system ID is stored, and the signing ID field is always written as 0.
			aKD.AppendString(null, USER_CUSTSYSID_LENGTH);
			aKD.AppendByte(unchecked((byte)aContact.CommService));
			aKD.AppendString(aContact.CommAddress, USER_COMMADDRESS_LENGTH);
			aKD.AppendInt(0);
			aKD.AppendByte(bKeyState);
			return aKD;
		}



		private FinSecurityMediaTLV _CreateUserKeyTLV (FinContact aContact, FinSecureKey aUserKey)
		{
			FinSecurityMediaTLV aSE = new FinSecurityMediaTLV("SE", 2000);
			// The first byte is written as 2; the parser skips it.
			aSE.AppendByte(2);
			aSE.AppendByte(_GetKeyTypeByte(aUserKey));

			aSE.AppendInt(aUserKey.KeyNumber);
			aSE.AppendInt(aUserKey.KeyVersion);
			byte[] vbPublicExponent = aUserKey.GetPublicExponent();
			Array.Reverse(vbPublicExponent, 0, vbPublicExponent.Length);
			aSE.AppendInt(vbPublicExponent.Length);
			aSE.AppendBlock(vbPublicExponent);

			byte[] vbPublicModulus = aUserKey.GetPublicModulus();
			Array.Reverse(vbPublicModulus, 0, vbPublicModulus.Length);
			aSE.AppendInt(vbPublicModulus.Length);
			aSE.AppendBlock(vbPublicModulus);

			//  Now the EES.
			//

			FinByteBuffer aEES = new FinByteBuffer(2000);
			CryRSA aRSA = aUserKey.RSA;

			// The EES block holds the private key parts with 2-byte length prefixes, each
			// byte-reversed to little-endian. The modulus here is the already reversed public
			// modulus.
			aEES.AppendInteger(vbPublicModulus.Length, 2);
			aEES.AppendByteArray(vbPublicModulus);
			byte[] vbArray = aRSA.P.ToBytes();
			Array.Reverse(vbArray, 0, vbArray.Length);
			aEES.AppendInteger(vbArray.Length, 2);
			aEES.AppendByteArray(vbArray);
			vbArray = aRSA.Q.ToBytes();
			Array.Reverse(vbArray, 0, vbArray.Length);
			aEES.AppendInteger(vbArray.Length, 2);
			aEES.AppendByteArray(vbArray);
			vbArray = aRSA.DP.ToBytes();
			Array.Reverse(vbArray, 0, vbArray.Length);
			aEES.AppendInteger(vbArray.Length, 2);
			aEES.AppendByteArray(vbArray);
			vbArray = aRSA.DQ.ToBytes();
			Array.Reverse(vbArray, 0, vbArray.Length);
			aEES.AppendInteger(vbArray.Length, 2);
			aEES.AppendByteArray(vbArray);
			vbArray = aRSA.AP.ToBytes();
			Array.Reverse(vbArray, 0, vbArray.Length);
			aEES.AppendInteger(vbArray.Length, 2);
			aEES.AppendByteArray(vbArray);
			vbArray = aRSA.AQ.ToBytes();
			Array.Reverse(vbArray, 0, vbArray.Length);
			aEES.AppendInteger(vbArray.Length, 2);
			aEES.AppendByteArray(vbArray);

			// The block is encrypted with the derived triple-DES key, so _DeriveKeys must already
			// have run for the current format.
			byte[] vbEncData = _Encrypt(aEES.Bytes, aEES.Offset, aEES.Length);
			Array.Reverse(vbEncData, 0, vbEncData.Length);
			aSE.AppendInt(vbEncData.Length);
			aSE.AppendBlock(vbEncData);

			return aSE;
		}



		private FinSecurityMediaTLV _CreateBankKeyTLV (FinSecureKey aBankKey)
		{
			FinSecurityMediaTLV aOS = new FinSecurityMediaTLV("ÖS", 1000);
			aOS.AppendString(aBankKey.CountryCode, BANKKEY_COUNTRYCODE_LENGTH);
			aOS.AppendString(aBankKey.BankCode, BANKKEY_BANKCODE_LENGTH);
			// The first byte is written as 2; _ParseBankKeysTLV skips it.
			aOS.AppendByte(2);		//  rfu bytes
			aOS.AppendByte(_GetKeyTypeByte(aBankKey));
			aOS.AppendInt(aBankKey.KeyVersion);
			aOS.AppendInt(aBankKey.KeyNumber);
			aOS.AppendString(aBankKey.UserID, BANKKEY_KEYNAME_LENGTH);

			byte[] vbPublicModulus = aBankKey.GetPublicModulus();
			Array.Reverse(vbPublicModulus, 0, vbPublicModulus.Length);
			aOS.AppendInt(vbPublicModulus.Length);
			aOS.AppendBlock(vbPublicModulus);

			// The exponent follows the modulus here; _ParseBankKeysTLV reads only up to the
			// modulus.
			byte[] vbPublicExponent = aBankKey.GetPublicExponent();
			Array.Reverse(vbPublicExponent, 0, vbPublicExponent.Length);
			aOS.AppendInt(vbPublicExponent.Length);
			aOS.AppendBlock(vbPublicExponent);

			return aOS;
		}



		private static byte _GetKeyTypeByte (FinSecureKey aKey)
		{
			// Ciphering keys map to 1 and every other key type to 0, matching the type bytes the
			// parsers expect.
			if ((aKey.KeyType == FinSecureKeyType.UserCipheringKey) || (aKey.KeyType == FinSecureKeyType.BankCipheringKey))
			{
				return 1;
			}
			else
			{
				return 0;
			}
		}



		private void _DeriveKeys (string sPassphrase)
		{
			CrySimpleCrypt aPassCrypter = new CrySimpleCrypt();
			aPassCrypter.SetPassword("scheiß drauf");
			// A null passphrase re-derives from the copy held in m_sPassCrypt, which is what lets
			// _ChangeFileFormat switch formats without asking the user again. A non-null
			// passphrase replaces that copy.
			if (sPassphrase == null)
			{
				sPassphrase = aPassCrypter.Decrypt(m_sPassCrypt);
			}
			else
			{
				m_sPassCrypt = aPassCrypter.Encrypt(sPassphrase);
			}

			int nKeyLength = 32;		//  magic constant
			CryDigestAlgorithm eDigestAlgorithm = m_fNewFileFormat ? CryDigestAlgorithm.SHA256 : CryDigestAlgorithm.SHA1;
			CryPasswordPKCS aKeyDeriver = new CryPasswordPKCS();
			// Thirty-two bytes are derived from the passphrase, salt and iteration count, with
			// SHA-256 for the new format and SHA-1 for the old one.
			byte [] vbDerivedKeys = aKeyDeriver.DeriveKey(sPassphrase, m_vbSalt, m_nInterationCount, eDigestAlgorithm, nKeyLength);

			m_vbCryptKey = new byte[24];
			// The first 24 bytes form the triple-DES key used by _Encrypt and _Decrypt.
			Buffer.BlockCopy(vbDerivedKeys, 0, m_vbCryptKey, 0, 24);

			// The MAC key is the first 32 bytes in the new format and the first 20 in the old,
			// matching the digest size used for the HMAC.
			nKeyLength = m_fNewFileFormat ? 32 : 20;
			m_vbMACKey = new byte[nKeyLength];
			Buffer.BlockCopy(vbDerivedKeys, 0, m_vbMACKey, 0, nKeyLength);
		}



		private byte[] _ComputeMAC (IEnumerable vTLVs)
		{
			// The digest must follow the same format flag as _DeriveKeys, otherwise every stored
			// MAC would fail to match.
			CryDigestAlgorithm eDigestAlgorithm = m_fNewFileFormat ? CryDigestAlgorithm.SHA256 : CryDigestAlgorithm.SHA1;
			CryHMAC aHMAC = new CryHMAC(eDigestAlgorithm);
			aHMAC.Initialize(m_vbMACKey);

			foreach (FinSecurityMediaTLV aTLV in vTLVs)
			{
				if (aTLV.Tag != "DM")
				{
					// Every non-DM object is fed into the HMAC in turn, so reordering objects
					// changes the result.
					aTLV.Hash(aHMAC);
				}
			}
			return aHMAC.HashFinal();
		}



		private byte[] _Encrypt (byte[] vbInput, int nOffset, int nLength)
		{
			// Padding always adds between 1 and 8 bytes. For example, 13 bytes pad to 16 with byte
			// value 3, and 16 bytes pad to 24 with byte value 8, so _Decrypt can always read the
			// count from the last byte.
			int nPaddedLength = (nLength + 0x8) & ~0x7;
			byte[] vbPadded = new byte[nPaddedLength];
			Buffer.BlockCopy(vbInput, nOffset, vbPadded, 0, nLength);

			byte bPadByte = (byte)(nPaddedLength - nLength);
			for (int i = nLength; i < nPaddedLength; ++i)
			{
				vbPadded[i] = bPadByte;
			}

			byte[] vbEncrypted = new byte[nPaddedLength];
			CryBlockCipher aCipher = new CryTrippleDES(24);
			aCipher.Initialize(m_vbCryptKey, true);

			int nBlockOffset = 0;
			while (nBlockOffset < nPaddedLength)
			{
				// Each 8-byte block is encrypted on its own, with no chaining between blocks.
				aCipher.CryptBlock(vbPadded, nBlockOffset, vbEncrypted, nBlockOffset); // always ECB mode.
				nBlockOffset += 8;
			}

			return vbEncrypted;
		}



		private byte[] _Decrypt (byte[] vbInput, int nOffset, int nLength)
		{
			CryBlockCipher aCipher = new CryTrippleDES(24);
			aCipher.Initialize(m_vbCryptKey, false);

			// nLength is expected to be a multiple of 8, as _Encrypt always produces.
			byte[] vbPadded = new byte[nLength];
			int nBlockOffset = 0;
			while (nBlockOffset < nLength)
			{
				aCipher.CryptBlock(vbInput, nBlockOffset, vbPadded, nBlockOffset); // always ECB mode.
				nBlockOffset += 8;
			}

			// The last decrypted byte gives the padding count. For example, with 16 bytes and a
			// final value of 3, 13 bytes are returned.
			int nRealLength = nLength - vbPadded[nLength - 1];
			byte[] vbRaw = new byte[nRealLength];
			Buffer.BlockCopy(vbPadded, 0, vbRaw, 0, nRealLength);

			return vbRaw;
		}



		private void _ChangeFileFormat (bool fNewFileFormat, int nRdhVersion)
		{
			// When neither the format nor the version changes, the existing keys are kept and no
			// new derivation takes place.
			if ((fNewFileFormat == m_fNewFileFormat) && (nRdhVersion == m_nRdhVersion))
			{
				return;
			}

			m_fNewFileFormat = fNewFileFormat;
			m_nRdhVersion = nRdhVersion;
			// The digest and MAC key length depend on the format, so the keys are derived again
			// from the remembered passphrase with the same salt.
			_DeriveKeys(null);
		}



		//
		//  Constants.
		//

		private const int DEFAULT_ITERATION_COUNT = 100000;

		/// <summary>
		/// These offsets lay out the KD user object field by field; each offset is the previous
		/// offset plus its length.
		/// </summary>
		private const int USER_COUNTRYCODE_OFFSET = 0x0;	//  format A3
		private const int USER_COUNTRYCODE_LENGTH = 3;
		private const int USER_BANKCODE_OFFSET = USER_COUNTRYCODE_OFFSET + USER_COUNTRYCODE_LENGTH;		//  format A30
		private const int USER_BANKCODE_LENGTH = 30;

		private const int USER_BANKNAME_OFFSET = USER_BANKCODE_OFFSET + USER_BANKCODE_LENGTH;		//  format A60
		private const int USER_BANKNAME_LENGTH = 60;

		private const int USER_USERID_OFFSET = USER_BANKNAME_OFFSET + USER_BANKNAME_LENGTH;		//  format A30
		private const int USER_USERID_LENGTH = 30;

		private const int USER_CUSTID_OFFSET = USER_USERID_OFFSET + USER_USERID_LENGTH;		//  format A30
		private const int USER_CUSTID_LENGTH = 30;

		private const int USER_CUSTSYSID_OFFSET = USER_CUSTID_OFFSET + USER_CUSTID_LENGTH;		//  format A30
		private const int USER_CUSTSYSID_LENGTH = 30;

		private const int USER_COMMSERVICE_OFFSET = USER_CUSTSYSID_OFFSET + USER_CUSTSYSID_LENGTH;
		private const int USER_COMMSERVICE_LENGTH = 1;

		private const int USER_COMMADDRESS_OFFSET = USER_COMMSERVICE_OFFSET + USER_COMMSERVICE_LENGTH;
		private const int USER_COMMADDRESS_LENGTH = 50;

		private const int USER_SIGID_OFFSET = USER_COMMADDRESS_OFFSET + USER_COMMADDRESS_LENGTH;
		private const int USER_SIGID_LENGTH = 2;

		private const int USER_KEYSTATUS_OFFSET = USER_SIGID_OFFSET + USER_SIGID_LENGTH;
		private const int USER_KEYSTATUS_LENGTH = 1;

		/// <summary>
		/// The offsets add up to 237 bytes (3+30+60+30+30+30+1+50+2+1), which _CreateUserTLV uses
		/// as the starting size of a KD object.
		/// </summary>
		private const int USER_MINLENGTH = USER_KEYSTATUS_OFFSET + USER_KEYSTATUS_LENGTH;

		private const int USERKEY_RFU_OFFSET = 0x0;
		private const int USERKEY_RFU_LENGTH = 1;

		private const int USERKEY_KEYTYPE_OFFSET = USERKEY_RFU_OFFSET + USERKEY_RFU_LENGTH;		//  format byte
		private const int USERKEY_KEYTYPE_LENGTH = 1;

		private const int USERKEY_KEYNUMBER_OFFSET = USERKEY_KEYTYPE_OFFSET + USERKEY_KEYTYPE_LENGTH;		//  format N2
		private const int USERKEY_KEYNUMBER_LENGTH = 2;

		private const int USERKEY_KEYVERSION_OFFSET = USERKEY_KEYNUMBER_OFFSET + USERKEY_KEYNUMBER_LENGTH;	//  format N2
		private const int USERKEY_KEYVERSION_LENGTH = 2;

		private const int USERKEY_KEYDATA_OFFSET = USERKEY_KEYVERSION_OFFSET + USERKEY_KEYVERSION_LENGTH;
		private const int USERKEY_MINLENGTH = 12;

		/// <summary>
		/// These describe the fixed part of an ÖS object. BANKKEY_MINLENGTH comes to 71 bytes, the
		/// point where the modulus begins.
		/// </summary>
		private const int BANKKEY_COUNTRYCODE_OFFSET = 0x0;
		private const int BANKKEY_COUNTRYCODE_LENGTH = 3;
		private const int BANKKEY_BANKCODE_OFFSET = BANKKEY_COUNTRYCODE_OFFSET + BANKKEY_COUNTRYCODE_LENGTH;
		private const int BANKKEY_BANKCODE_LENGTH = 30;
		private const int BANKKEY_RFU_OFFSET = BANKKEY_BANKCODE_OFFSET + BANKKEY_BANKCODE_LENGTH;
		private const int BANKKEY_RFU_LENGTH = 1;
		private const int BANKKEY_KEYTYPE_OFFSET = BANKKEY_RFU_OFFSET + BANKKEY_RFU_LENGTH;
		private const int BANKKEY_KEYTYPE_LENGTH = 1;
		private const int BANKKEY_KEYVERSION_OFFSET = BANKKEY_KEYTYPE_OFFSET + BANKKEY_KEYTYPE_LENGTH;
		private const int BANKKEY_KEYVERSION_LENGTH = 2;
		private const int BANKKEY_KEYNUMBER_OFFSET = BANKKEY_KEYVERSION_OFFSET + BANKKEY_KEYVERSION_LENGTH;
		private const int BANKKEY_KEYNUMBER_LENGTH = 2;
		private const int BANKKEY_KEYNAME_OFFSET = BANKKEY_KEYNUMBER_OFFSET + BANKKEY_KEYNUMBER_LENGTH;
		private const int BANKKEY_KEYNAME_LENGTH = 30;
		private const int BANKKEY_MODULUSLENGTH_OFFSET = BANKKEY_KEYNAME_OFFSET + BANKKEY_KEYNAME_LENGTH;
		private const int BANKKEY_MODULUSLENGTH_LENGTH = 2;
		private const int BANKKEY_MODULUS_OFFSET = BANKKEY_MODULUSLENGTH_OFFSET + BANKKEY_MODULUSLENGTH_LENGTH;
		private const int BANKKEY_MINLENGTH = BANKKEY_MODULUS_OFFSET;



		private static Encoding g_aEncoding = Encoding.GetEncoding(1252);




		//
		//  State
		//

		private ArrayList m_vTLVs;		//  TLVs as loaded from disk
		/// <summary>
		/// Set from the VN header on select, or by _ChangeFileFormat on save; in the new format it
		/// is written into VN.
		/// </summary>
		private int m_nRdhVersion;
		/// <summary>
		/// Chooses SHA-256 over SHA-1 for both key derivation and the MAC, and also decides the VN
		/// layout.
		/// </summary>
		private bool m_fNewFileFormat;

		/// <summary>
		/// Always 20 bytes when set here; together with m_nInterationCount it is written into VN on
		/// every save.
		/// </summary>
		private byte[] m_vbSalt;
		private int m_nInterationCount;

		/// <summary>
		/// Holds the passphrase so that _DeriveKeys can be called with null; it is cleared on a MAC
		/// mismatch, on cancel and on release.
		/// </summary>
		private string m_sPassCrypt;		//  simple crypted passphrase

		private byte[] m_vbCryptKey;		//  explicit key data
		/// <summary>
		/// Either 20 or 32 bytes depending on the format; it is used only by _ComputeMAC.
		/// </summary>
		private byte[] m_vbMACKey;
	}
}
