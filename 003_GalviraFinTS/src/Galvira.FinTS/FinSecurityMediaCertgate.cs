/*
 * Implements the security-media interface on a Certgate card, which is identified by its serial
 * number. The state moves from Null to Selected when Select opens the card, and to Authenticated
 * after a PIN is verified. A verified admin PIN also sets m_fAdmin, which every change to contacts
 * or keys requires. Contacts are stored as pipe-separated Windows-1252 text in slot-name objects 1
 * to 8. Each contact's keys are stored as concatenated INKEY segments in the application object of
 * the same slot; _ReadKeys caches them in four fields and _WriteKeys writes them back together.
 * Signing and decryption go to the card by the key's KeyID, while verification and encryption run
 * inside FinSecureKey.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Text;
using Galvira.Swift;
using TALVORIX.Certgate;
using Xenocode.Client.Attributes;

namespace Galvira.FinTS
{
	/// <summary>
    /// Administration of security media based on Certgate
	/// </summary>
	[RenameSymbol(false)]
	public class FinSecurityMediaCertgate: IFinSecurityMedia
	{
        /// <summary>
        /// The maximum number of FinContact objects that can be stored on a security medium.
        /// </summary>
        public const int MAXCONTACTCAPACITY = 8;

        /// <summary>
        /// The minimum length of user PINs.
        /// </summary>
        public const int USERPINMINLENGTH = 4;

        /// <summary>
        /// The maximum length of user PINs.
        /// </summary>
        public const int USERPINMAXLENGTH = 8;

        /// <summary>
        /// The minimum length of admin PINs.
        /// </summary>
        public const int ADMINPINMINLENGTH = 4;

        /// <summary>
        /// The maximum length of admin PINs.
        /// </summary>
        public const int ADMINPINMAXLENGTH = 8;


        /// <summary>
        /// Check whether Certgate.dll is available.
        /// </summary>
        public static bool CertgateAvailable
        {
            get { return Certgate.Available; }
        }

        /// <summary>
        /// The version number of the Certgate client library
        /// </summary>
        public static Version CertgateVersion
        {
            get
            {
                // A temporary library instance is created and disposed only to read the version;
                // m_aCertgate is not touched.
                using (Certgate aCertgate = new Certgate())
                    return aCertgate.LibraryVersion;
            }
        }

        /// <summary>
        /// The total number of Certgate cards connected and available.
        /// </summary>
        public static int CardsAvailable
        {
            get
            {
                using (Certgate aCertgate = new Certgate())
                {
                    int[] vCards = aCertgate.EnumerateCards();
                    // A null enumeration counts as zero cards.
                    return (vCards == null) ? 0 : vCards.Length;
                }
            }
        }

        [EntryPoint]
        public FinSecurityMediaCertgate()
		{
			// This instance holds the card opened by Select until Release closes it. Detect and
			// the static properties use their own temporary instances.
			m_aCertgate = new Certgate();
		}

        #region IFinSecurityMedia Members

        public FinSecurityMediaType SecurityMediaType
        {
            get { return FinSecurityMediaType.Certgate; }
        }

        public string SecurityProcCode
        {
            get { return "RDH"; }
        }

        public int[] SecurityProcVersions
        {
            get { return new int[2] {1, 2}; }
        }

        public FinSecurityMediaState State
        {
            get { return m_nState; }
        }

        public string SecurityMediaID
        {
            get { return m_sSecurityMediaID; }
        }

        public int ContactCapacity
        {
            get { return MAXCONTACTCAPACITY; }
        }

        public FinSecurityMediaCaps Capabilities
        {
            get { return FinSecurityMediaCaps.CanStoreContact | FinSecurityMediaCaps.CanStoreBankKeys | FinSecurityMediaCaps.CanGenerateUserKeys | FinSecurityMediaCaps.CanUpdateUserKeys | FinSecurityMediaCaps.CanVerifyEncrypt; }
        }

        public int PassphraseMinLength
        {
            get { return USERPINMINLENGTH; }
        }

        public int PassphraseMaxLength
        {
            get { return USERPINMAXLENGTH; }
        }

        public FinSecurityMediaPassphraseFlags PassphraseFlags
        {
            // AdminPinRequired matches the write methods, which do nothing or throw unless
            // AuthenticateAdmin has succeeded since the last _CancelSecureState.
            get { return FinSecurityMediaPassphraseFlags.CanChange | FinSecurityMediaPassphraseFlags.AdminPinRequired; }
        }
        
        /// <summary>
        /// Certgate can handle only 128 bytes = 1024 bits as a maximum key length.
        /// </summary>
        public int MaxKeyLength
        {
            get	{ return 128; }
        }

        public string[] Detect()
        {
            // Detection is allowed only before a card is selected. It reports at most one ID, for
            // card 0, or an empty array when that card cannot be opened. The temporary instance is
            // disposed at the end of the using block.
            if (m_nState != FinSecurityMediaState.Null)
                throw new InvalidOperationException();

            string[] vMediaIDs = null;
            using (Certgate aCertgate = new Certgate())
            {
                string sMediaID = _OpenCard(aCertgate);
                if (sMediaID == null)
                    vMediaIDs = new string[0];
                else
                {
                    vMediaIDs = new string[1];
                    vMediaIDs[0] = sMediaID;
                }
            }
            return vMediaIDs;
        }

        public void Create(string sSecurityMediaID, string sUserName, string sPassphrase)
        {
            // Cards cannot be initialised through this class; Detect and Select work only with
            // existing cards.
            throw new NotSupportedException();
        }

        public FinAuthenticateResult Select(string sSecurityMediaID)
        {
            if (sSecurityMediaID == null)
                throw new ArgumentNullException();
            if (m_nState != FinSecurityMediaState.Null)
                throw new InvalidOperationException();

            // Card 0 is opened on m_aCertgate and its serial-derived ID is compared with the
            // requested one. _OpenCard has already closed the card when it returns null. On a
            // mismatch the card is closed here, so the state stays Null in both cases.
            string sMediaID = _OpenCard(m_aCertgate);
            if (sMediaID == null)
                return FinAuthenticateResult.NoSecurityMedia;
            if (sMediaID != sSecurityMediaID)
            {
                m_aCertgate.Close();
                return FinAuthenticateResult.WrongSecurityMedia;
            }
            // The ID is recorded and the state becomes Selected only on a match. The PIN methods
            // require at least Selected.
            m_sSecurityMediaID = sSecurityMediaID;
            m_nState = FinSecurityMediaState.Selected;
            return FinAuthenticateResult.Success;
        }

        public FinAuthenticateResult Authenticate(string sUserName, string sPassphrase)
        {
            if (sPassphrase == null)
                throw new ArgumentNullException();
            if (m_nState != FinSecurityMediaState.Selected && m_nState != FinSecurityMediaState.Authenticated)
                throw new InvalidOperationException();

            // The admin flag and cached keys are dropped before the PIN is tried. A failed user
            // PIN after an admin login therefore still removes admin rights.
            _CancelSecureState();
            // A PIN whose length is outside 4 to 8 is rejected here, without calling Verify on the
            // card.
            if (!_CheckUserPin(sPassphrase))
                return FinAuthenticateResult.BadPassphrase;
            CertgateResult nCertRes = m_aCertgate.Verify(CertgateTag.CGT_CHV_USER, sPassphrase);
            // On failure the state is left as it was, so an object that was already Authenticated
            // stays Authenticated, although its admin flag and key cache have been cleared.
            FinAuthenticateResult nRes = _GetAuthRes(nCertRes);
            if (nRes == FinAuthenticateResult.Success)
                m_nState = FinSecurityMediaState.Authenticated;
            return nRes;
        }

        public FinAuthenticateResult AuthenticateAdmin(string sUserName, string sPassphrase)
        {
            if (sPassphrase == null)
                throw new ArgumentNullException();
            if (m_nState != FinSecurityMediaState.Selected && m_nState != FinSecurityMediaState.Authenticated)
                throw new InvalidOperationException();

            _CancelSecureState();
            if (!_CheckAdminPin(sPassphrase))
                return FinAuthenticateResult.BadPassphrase;
            CertgateResult nCertRes = m_aCertgate.Verify(CertgateTag.CGT_CHV_ADMIN, sPassphrase);
            FinAuthenticateResult nRes = _GetAuthRes(nCertRes);
            if (nRes == FinAuthenticateResult.Success)
            {
                m_nState = FinSecurityMediaState.Authenticated;
                // m_fAdmin stays set until the next _CancelSecureState, which runs on every
                // authentication, Cancel, Release and passphrase change.
                m_fAdmin = true;
            }
            return nRes;
        }

        public FinAuthenticateResult AuthenticateSecure(Form aOwner, string sUserName, string sHeading, string sPrompt)
        {
            // A missing secure PIN entry is reported as a result rather than as an exception.
            return FinAuthenticateResult.AuthenticateSecureNotSupported;
        }

        public FinAuthenticateResult InitPassphrase(string sUserName, string sPassphrase)
        {
            throw new NotSupportedException();
        }

        public FinAuthenticateResult ChangePassphrase(string sUserName, string sOldPassphrase, string sNewPassphrase)
        {
            if (sOldPassphrase == null || sNewPassphrase == null)
                throw new ArgumentNullException();
            if (m_nState != FinSecurityMediaState.Selected && m_nState != FinSecurityMediaState.Authenticated)
                throw new InvalidOperationException();

            _CancelSecureState();
            // Both the old and the new PIN must meet the user PIN length rules, and both are
            // checked before the card is called.
            if (!_CheckUserPin(sOldPassphrase) || !_CheckUserPin(sNewPassphrase))
                return FinAuthenticateResult.BadPassphrase;
            // The new PIN is written only if the old PIN verifies. A CertgateException from either
            // Verify or Write is mapped to an authentication result. The state is not changed,
            // even on success.
            byte[] vbNewPin = Certgate.EncodePin(sNewPassphrase);
            FinAuthenticateResult nRes = FinAuthenticateResult.Success;
            try
            {
                nRes = _GetAuthRes(m_aCertgate.Verify(CertgateTag.CGT_CHV_USER, sOldPassphrase));
                if (nRes == FinAuthenticateResult.Success)
                    m_aCertgate.Write(CertgateTag.CGT_CHV_USER, vbNewPin);
            }
            catch (CertgateException eCert)
            {
                nRes = _GetAuthRes(eCert.Result);
            }
            return nRes;
        }

        public void Cancel()
        {
            if (m_nState != FinSecurityMediaState.Selected && m_nState != FinSecurityMediaState.Authenticated)
                throw new InvalidOperationException();

            // Admin rights and cached keys are dropped, but the card stays open in the Selected
            // state.
            _CancelSecureState();
            m_nState = FinSecurityMediaState.Selected;
        }
        
        public void Release()
        {
            // Release can be called in any state. The card is closed only if Select left it open,
            // and the state then returns to Null.
            _CancelSecureState();
            if (m_nState == FinSecurityMediaState.Selected || m_nState == FinSecurityMediaState.Authenticated)
                m_aCertgate.Close();
            m_sSecurityMediaID = null;
            m_nState = FinSecurityMediaState.Null;
        }

        public FinContact CreateContact()
        {
            // The new contact has no ContactIndex. Key methods need one through _GetContactIndex,
            // and only StoreContact or ObtainContact sets it.
            FinContact aContact = new FinContact(this);
            return aContact;
        }

        public FinContact ObtainContact(int nContactIndex)
        {
            if (nContactIndex < 0 || nContactIndex >= MAXCONTACTCAPACITY)
                throw new ArgumentOutOfRangeException();
            if (m_nState != FinSecurityMediaState.Authenticated)
                throw new InvalidOperationException();

            FinContact aContact = new FinContact(this);
            _SetContactIndex(aContact, nContactIndex);
            // Contact index 0 to 7 maps to slot 1 to 8. The tag is the slot-name class plus the
            // slot number.
            byte[] vbContact = m_aCertgate.Read(CertgateTag.CGT_CLASS_SLOT_NAME + (1 + nContactIndex));
            if (vbContact != null)
            {
                string sContact = g_aEncoding.GetString(vbContact, 0, vbContact.Length);
                string[] vSubStr = sContact.Split('|');
                // A record with fewer than nine fields, or without the SubFinTS prefix, becomes a
                // placeholder: up to 30 characters of the raw text go into UserID, and the contact
                // is marked Unavailable. A slot holding a _MakeCryptName marker such as
                // "SubCrypt|1024" splits into only two fields and ends up here.
                if (vSubStr.Length < 9 || vSubStr[0] != "SubFinTS")
                {
                    aContact.UserID = (sContact.Length > 30) ? sContact.Substring(0, 30) : sContact;
                    aContact["Unavailable"] = "true";
                }
                else
                {
                    // The country code is fixed, because StoreContact does not store it. Fields 1
                    // to 8 are read in the order StoreContact writes them. int.Parse throws if
                    // field 3, 7 or 8 is not a number.
                    aContact.CountryCode = "280";
                    aContact.BankCode = vSubStr[1];
                    aContact.UserID = vSubStr[2];
                    FinCommService nCommService = (FinCommService)int.Parse(vSubStr[3]);
                    string sCommAddress = vSubStr[4];
                    aContact.SetCommService(nCommService, sCommAddress, null);
                    aContact["DefaultCustID"] = vSubStr[5];
                    aContact["BankUserID"] = vSubStr[6];
                    aContact.FinTSVersion = int.Parse(vSubStr[7]);
                    aContact.SecurityProcVersion = int.Parse(vSubStr[8]);
                }
            }
            return aContact;
        }

        public void StoreContact(int nContactIndex, FinContact aContact)
        {
            if (nContactIndex < 0 || nContactIndex >= MAXCONTACTCAPACITY)
                throw new ArgumentOutOfRangeException();
            if (aContact == null)
                throw new ArgumentNullException();
            if (m_nState != FinSecurityMediaState.Authenticated)
                throw new InvalidOperationException();
            // Without admin rights the call returns silently and the card is left unchanged.
            // EraseContact, StoreKey, EraseKey, ElevateKey and ResetKey behave the same way.
            if (!m_fAdmin)
                return;

            // ContactIndex is set on the passed contact, so later key calls on it find its slot.
            _SetContactIndex(aContact, nContactIndex);
            StringBuilder aMessage = new StringBuilder(256);
            // Layout: SubFinTS|bank code|user ID|comm service number|comm
            // address|DefaultCustID|BankUserID|FinTS version|security procedure version. It is
            // encoded in Windows-1252.
            aMessage.Append("SubFinTS|");
            aMessage.Append(aContact.BankCode);
            aMessage.Append('|');
            aMessage.Append(aContact.UserID);
            aMessage.Append('|');
            aMessage.Append(((int)aContact.CommService).ToString());
            aMessage.Append('|');
            aMessage.Append(aContact.CommAddress);
            aMessage.Append('|');
            aMessage.Append(aContact["DefaultCustID"]);
            aMessage.Append('|');
            aMessage.Append(aContact["BankUserID"]);
            aMessage.Append('|');
            aMessage.Append(aContact.FinTSVersion.ToString());
            aMessage.Append('|');
            aMessage.Append(aContact.SecurityProcVersion.ToString());
            m_aCertgate.Write(CertgateTag.CGT_CLASS_SLOT_NAME + (1 + nContactIndex), g_aEncoding.GetBytes(aMessage.ToString()));
        }

        public void EraseContact(int nContactIndex)
        {
            if (nContactIndex < 0 || nContactIndex >= MAXCONTACTCAPACITY)
                throw new ArgumentOutOfRangeException();
            if (m_nState != FinSecurityMediaState.Authenticated)
                throw new InvalidOperationException();
            if (!m_fAdmin)
                return;

            // The contact record and its key data are both deleted. If either delete throws, the
            // exception is swallowed; a failure on the first skips the second.
            int nSlot = 1 + nContactIndex;
            try
            {
                m_aCertgate.Delete(CertgateTag.CGT_CLASS_SLOT_NAME + nSlot);
                m_aCertgate.Delete(CertgateTag.CGT_CLASS_APPLICATION + nSlot);
            }
            catch
            {
            }
        }

        public FinSecureKey ObtainKey(FinContact aContact, FinSecureKeyType nKeyType, int nKeyNumber, int nKeyVersion)
        {
            if (aContact == null)
                throw new ArgumentNullException();
            if (nKeyNumber < 0 || nKeyNumber > 999 || nKeyVersion < 0 || nKeyVersion > 999)
                throw new ArgumentOutOfRangeException();
            if (m_nState != FinSecurityMediaState.Authenticated)
                throw new InvalidOperationException();

            // The slot comes from the contact's ContactIndex. The key length is 128 bytes for
            // security procedure version 2 or higher, and 96 bytes (768 bits) otherwise.
            int nSlot = 1 + _GetContactIndex(aContact);
            int nKeyLength = (aContact.SecurityProcVersion > 1) ? 128 : 96;
            _ReadKeys(nSlot);
            // If admin rights are held and the slot has no user ciphering key, a shared ciphering
            // key is looked up by its SubCrypt marker for that length. When one is found, a key
            // pair is generated on the card if its public-key object is empty. A Passive key
            // record is then placed in the cache only; it is not written back.
            if (m_aUserCipheringKey == null && m_fAdmin)
            {
                int nCryptNum = _FindCrypt(nKeyLength);
                if (nCryptNum > 0)
                {
                    byte[] vbKey = m_aCertgate.Read(CertgateTag.CGT_CLASS_PUBLIC_KEY + nCryptNum);
                    if (vbKey == null || vbKey.Length == 0)
                        m_aCertgate.Create(CertgateTag.CGT_CLASS_PRIVATE_KEY + nCryptNum, nKeyLength);
                    m_aUserCipheringKey = _CreateKey(nCryptNum, aContact, FinSecureKeyType.UserCipheringKey, nKeyLength, 1, 1);
                    m_aUserCipheringKey.KeyState = FinSecureKeyState.Passive;
                }
            }
            // UserAuthenticationKey and UserSignatureKey return the same key. nKeyNumber and
            // nKeyVersion are only range-checked.
            switch (nKeyType)
            {
                case FinSecureKeyType.UserCipheringKey:
                    return m_aUserCipheringKey;
                case FinSecureKeyType.UserAuthenticationKey:
                case FinSecureKeyType.UserSignatureKey:
                    return m_aUserAuthenticationKey;
                case FinSecureKeyType.BankCipheringKey:
                    return m_aBankCipheringKey;
                case FinSecureKeyType.BankAuthenticationKey:
                    return m_aBankAuthenticationKey;
                default:
                    return null;
            }
        }

        public void StoreKey(FinContact aContact, FinSecureKey aKey)
        {
            if (aContact == null || aKey == null)
                throw new ArgumentNullException();
            if (aKey.KeyType != FinSecureKeyType.BankAuthenticationKey && aKey.KeyType != FinSecureKeyType.BankCipheringKey)
                throw new ArgumentException();
            if (aKey.KeyState == FinSecureKeyState.Null || aKey.KeyState == FinSecureKeyState.New)
                throw new ArgumentException();
            if (m_nState != FinSecurityMediaState.Authenticated)
                throw new InvalidOperationException();
            if (!m_fAdmin)
                return;

            int nSlot = 1 + _GetContactIndex(aContact);
            // KeyID is set to the public-key tag of the contact's slot.
            aKey.KeyID = (int)CertgateTag.CGT_CLASS_PUBLIC_KEY + nSlot;
            // The slot's keys are loaded first, so the other cached keys are kept when _WriteKeys
            // rewrites the whole object.
            _ReadKeys(nSlot);
            switch (aKey.KeyType)
            {
                case FinSecureKeyType.BankAuthenticationKey:
                    m_aBankAuthenticationKey = aKey;
                    break;
                case FinSecureKeyType.BankCipheringKey:
                    m_aBankCipheringKey = aKey;
                    break;
            }
            _WriteKeys(nSlot);
        }

        public FinSecureKey GenerateKey(FinContact aContact, FinSecureKeyType nKeyType, int nKeyLength, int nKeyNumber, int nKeyVersion)
        {
            if (aContact == null)
                throw new ArgumentNullException();
            if (nKeyType != FinSecureKeyType.UserCipheringKey && nKeyType != FinSecureKeyType.UserAuthenticationKey)
                throw new ArgumentException();
            // Key length must be 32 to 512 bytes; key number and version must be 0 to 998.
            if (nKeyLength < 32 || nKeyLength > 512 || nKeyNumber < 0 || nKeyNumber > 998 || nKeyVersion < 0 || nKeyVersion > 998)
                throw new ArgumentOutOfRangeException();
            if (m_nState != FinSecurityMediaState.Authenticated || !m_fAdmin)
                throw new InvalidOperationException();

            int nContactNum = 0;
            int nKeyNum = 0;
            nContactNum = 1 + _GetContactIndex(aContact);
            _ReadKeys(nContactNum);
            switch (nKeyType)
            {
                case FinSecureKeyType.UserCipheringKey:
                    // Ciphering keys use a slot named by key length, which any contact can share.
                    // An existing SubCrypt slot is reused; otherwise _CreateCrypt claims the
                    // highest empty slot, and it returns 0 when none of the eight is empty.
                    // Authentication keys use the contact's own slot.
                    nKeyNum = _FindCrypt(nKeyLength);
                    if (nKeyNum == 0)
                        nKeyNum = _CreateCrypt(nKeyLength);
                    break;
                case FinSecureKeyType.UserAuthenticationKey:
                    nKeyNum = nContactNum;
                    break;
            }
            // The card generates the key pair in the chosen slot, and _CreateKey then reads back
            // its public part.
            m_aCertgate.Create(CertgateTag.CGT_CLASS_PRIVATE_KEY + nKeyNum, nKeyLength);
            FinSecureKey aKey = _CreateKey(nKeyNum, aContact, nKeyType, nKeyLength, nKeyNumber, nKeyVersion);
            switch (aKey.KeyType)
            {
                case FinSecureKeyType.UserAuthenticationKey:
                    m_aUserAuthenticationKey = aKey;
                    break;
                case FinSecureKeyType.UserCipheringKey:
                    m_aUserCipheringKey = aKey;
                    break;
            }
            // The key records are written to the contact's slot even when the key pair is in a
            // shared SubCrypt slot; the KeyID links the two.
            _WriteKeys(nContactNum);
            return aKey;
        }
        
        public void EraseKey(FinContact aContact, FinSecureKey aKey)
        {
            if (aKey == null)
                throw new ArgumentNullException();
            if (aKey.KeyState == FinSecureKeyState.Null)
                throw new ArgumentException();
            if (m_nState != FinSecurityMediaState.Authenticated)
                throw new InvalidOperationException();
            if (!m_fAdmin)
                return;

            int nSlot = 1 + _GetContactIndex(aContact);
            _ReadKeys(nSlot);
            // Only bank keys can be erased. Any user key type throws NotSupportedException after
            // the cache has been loaded.
            switch (aKey.KeyType)
            {
                case FinSecureKeyType.BankCipheringKey:
                    m_aBankCipheringKey = null;
                    break;
                case FinSecureKeyType.BankAuthenticationKey:
                    m_aBankAuthenticationKey = null;
                    break;
                default:
                    throw new NotSupportedException();
            }
            _WriteKeys(nSlot);
        }
        
        public void ElevateKey(FinContact aContact, FinSecureKey aKey, FinSecureKeyState nNewKeyState)
        {
            if (aKey == null)
                throw new ArgumentNullException();
            // The new state must be Active or later in enum order, and not earlier than the key's
            // current state. An equal state returns without writing.
            if (aKey.KeyState == FinSecureKeyState.Null || nNewKeyState < FinSecureKeyState.Active)
                throw new ArgumentException();
            if (nNewKeyState < aKey.KeyState || m_nState != FinSecurityMediaState.Authenticated)
                throw new InvalidOperationException();
            if (!m_fAdmin)
                return;

            int nSlot = 1 + _GetContactIndex(aContact);
            if (aKey.KeyState == nNewKeyState)
                return;
            aKey.KeyState = nNewKeyState;
            _WriteKeys(nSlot);
        }
        
        public void ResetKey(FinContact aContact, FinSecureKey aKey)
        {
            if (aKey == null)
                throw new ArgumentNullException();
            if (aKey.KeyState == FinSecureKeyState.Null)
                throw new ArgumentException();
            if (m_nState != FinSecurityMediaState.Authenticated)
                throw new InvalidOperationException();
            if (!m_fAdmin)
                return;

            int nSlot = 1 + _GetContactIndex(aContact);
            FinSecureKeyState nResetKeyState;
            // Bank keys reset to Passive and user keys to New. A key already in its reset state
            // returns without writing.
            if (aKey.KeyType == FinSecureKeyType.BankAuthenticationKey || aKey.KeyType == FinSecureKeyType.BankCipheringKey)
                nResetKeyState = FinSecureKeyState.Passive;
            else
                nResetKeyState = FinSecureKeyState.New;
            if (aKey.KeyState == nResetKeyState)
                return;
            aKey.KeyState = nResetKeyState;
            _WriteKeys(nSlot);
        }

        public byte[] SignHash(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, FinHash nHash, byte[] vbHash)
        {
            if (aKey == null || vbHash == null)
                throw new ArgumentNullException();
            if (m_nState != FinSecurityMediaState.Authenticated)
                throw new InvalidOperationException();

            // The key builds the padded hash block, the card runs its private-key operation on it
            // using KeyID, and EncodeSignature formats the result.
            byte[] vbSigned = aKey.EncodeHash(nOpMode, nHash, vbHash);
			byte[] vbSignature = m_aCertgate.Decrypt((CertgateTag)aKey.KeyID, vbSigned);
            return aKey.EncodeSignature(nOpMode, vbSignature);
        }

        public bool Verify(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, FinHash nHash, byte[] vbHash, byte[] vbSignature)
        {
            if (aKey == null || vbHash == null || vbSignature == null)
                throw new ArgumentNullException();
            if (m_nState != FinSecurityMediaState.Authenticated)
                throw new InvalidOperationException();

            // Verification runs in FinSecureKey without the card; only the Authenticated state is
            // required.
            return aKey.Verify(nOpMode, nHash, vbHash, vbSignature);
        }

        public byte[] Encrypt(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, byte[] vbData)
        {
            if (aKey == null || vbData == null)
                throw new ArgumentNullException();
            if (m_nState != FinSecurityMediaState.Authenticated)
                throw new InvalidOperationException();

            // Encryption uses FinSecureKey without the card.
            return aKey.Encrypt(nOpMode, vbData);
        }

        public byte[] Decrypt(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, byte[] vbCrypt)
        {
            if (aKey == null || vbCrypt == null)
                throw new ArgumentNullException();
            if (m_nState != FinSecurityMediaState.Authenticated)
                throw new InvalidOperationException();

            // The card's private key decrypts the data, and DecodeKey extracts the key from the
            // result.
            byte[] vbKey = m_aCertgate.Decrypt((CertgateTag)aKey.KeyID, vbCrypt);
            return aKey.DecodeKey(nOpMode, vbKey);
        }

        public int GetSecurityProcVersionSet(FinContact aContact)
        {
            // Returns 3, the OR of 1 and 2: the same two versions as SecurityProcVersions.
            return 1 | 2;
        }

        #endregion

        private static string _CardToSecurityMediaID(int nCardID)
        {
            // Eight upper-case hex digits, so 255 becomes "000000FF".
            return nCardID.ToString("X8");
        }

        private static int _SecurityMediaToCardID(string sSecurityMediaID)
        {
            return Int32.Parse(sSecurityMediaID);
        }

        private static string _OpenCard(Certgate aCertgate)
        {
            string sMediaID = null;
            try
            {
                // Card 0 is opened and its serial is written as hex, last byte first: bytes {0x12,
                // 0x34, 0x56, 0x78} give "78563412". Any exception closes the card and returns
                // null, so a missing card and a read error look the same to callers.
                aCertgate.Open(0);
                byte[] vbSerialNumber = aCertgate.Read(CertgateTag.CGT_CARDSERIAL);
                StringBuilder aSerialNumber = new StringBuilder(8);
                for (int i = vbSerialNumber.Length - 1; i >= 0; i--)
                    aSerialNumber.AppendFormat("{0:X2}", vbSerialNumber[i]);
                sMediaID = aSerialNumber.ToString();
            }
            catch
            {
                aCertgate.Close();
                sMediaID = null;
            }
            return sMediaID;
        }

        private void _CancelSecureState()
        {
            // Clearing m_fDidReadKeys forces the next _ReadKeys to reload, even for the same slot.
            m_fAdmin = false;
            m_fDidReadKeys = false;
            m_aUserCipheringKey = null;
            m_aUserAuthenticationKey = null;
            m_aBankCipheringKey = null;
            m_aBankAuthenticationKey = null;
        }

        private static bool _CheckUserPin(string sPIN)
        {
            // Lengths 4 to 8 pass, inclusive: "12345" passes and "123" fails. Callers check for
            // null first.
            return sPIN.Length >= USERPINMINLENGTH && sPIN.Length <= USERPINMAXLENGTH;
        }

        private static bool _CheckAdminPin(string sPIN)
        {
            return sPIN.Length >= ADMINPINMINLENGTH && sPIN.Length <= ADMINPINMAXLENGTH;
        }

        private static FinAuthenticateResult _GetAuthRes(CertgateResult nCertRes)
        {
            switch (nCertRes)
            {
                case CertgateResult.CERTGATE_OK:
                    return FinAuthenticateResult.Success;
                case CertgateResult.CERTGATE_CHV_1_ATTEMPT_LEFT:
                    return FinAuthenticateResult.WrongPassphraseOneTryLeft;
                case CertgateResult.CERTGATE_CHV_2_ATTEMPTS_LEFT:
                    return FinAuthenticateResult.WrongPassphraseTwoTriesLeft;
                case CertgateResult.CERTGATE_CHV_3_ATTEMPTS_LEFT:
                    return FinAuthenticateResult.WrongPassphraseThreeTriesLeft;
                case CertgateResult.CERTGATE_CARD_LOCKED:
                case CertgateResult.CERTGATE_CARD_PERMANENTLY_LOCKED:
                    return FinAuthenticateResult.MediaBlocked;
            }
            // Every other code, including unknown errors, is reported as WrongPassphrase.
            return FinAuthenticateResult.WrongPassphrase;
        }

        private static void _SetContactIndex(FinContact aContact, int nContactIndex)
        {
            // The index is stored as a decimal string property on the contact.
            aContact["ContactIndex"] = nContactIndex.ToString();
        }

        private static int _GetContactIndex(FinContact aContact)
        {
            // A missing or out-of-range index throws InvalidOperationException. A value that is
            // not numeric throws from Int32.Parse.
            string sContactIndex = aContact["ContactIndex"];
            if (sContactIndex == null)
                throw new InvalidOperationException();
            int nContactIndex = Int32.Parse(sContactIndex);
            if (nContactIndex < 0 || nContactIndex >= MAXCONTACTCAPACITY)
                throw new InvalidOperationException();
            return nContactIndex;
        }

        /// <summary>
        ///     Reads the keys of the slot into the cache, unless they are the cached ones.
        /// </summary>
        private void _ReadKeys(int nSlot)
        {
            if (m_fDidReadKeys && m_nKeysSlot == nSlot)
                return;
            // All four keys are cleared before reading, so keys cached for another slot never
            // remain.
            m_nKeysSlot = nSlot;
            m_aUserCipheringKey = null;
            m_aUserAuthenticationKey = null;
            m_aBankCipheringKey = null;
            m_aBankAuthenticationKey = null;
            // An absent object leaves all four keys null, but the cache still counts as read.
            byte[] vbKeyData = m_aCertgate.Read(CertgateTag.CGT_CLASS_APPLICATION + nSlot);
            if (vbKeyData != null)
            {
                MemoryStream aMS = new MemoryStream(vbKeyData);
                try
                {
                    for (;;)
                    {
                        // One segment is read per pass, and a null buffer ends the loop. Any parse
                        // exception also ends it; keys read before the error are kept. A later
                        // segment of the same type replaces an earlier one.
                        FinSegmentBuffer aSegBuf = FinSegmentBuffer.Read(aMS, vbKeyData.Length, false);
                        if (aSegBuf == null)
                            break;
                        FinSegment aSegKEY = new FinSegment();
                        aSegKEY.ParseBytes(aSegBuf);
                        FinSecureKey aKey = FinSecureKey.ParseINKEY(aSegKEY);
                        switch (aKey.KeyType)
                        {
                            case FinSecureKeyType.UserCipheringKey:
                                m_aUserCipheringKey = aKey;
                                break;
                            case FinSecureKeyType.UserAuthenticationKey:
                                m_aUserAuthenticationKey = aKey;
                                break;
                            case FinSecureKeyType.BankCipheringKey:
                                m_aBankCipheringKey = aKey;
                                break;
                            case FinSecureKeyType.BankAuthenticationKey:
                                m_aBankAuthenticationKey = aKey;
                                break;
                        }
                    }
                }
                catch
                {
                }
                aMS.Close();
            }
            m_fDidReadKeys = true;
        }

        private void _WriteKeys(int nSlot)
        {
            FinSegment aSegKEY;
            // Keys are written in a fixed order: user ciphering, user authentication, bank
            // ciphering, bank authentication. Null keys are left out, and the whole object is
            // overwritten, so a key set to null is removed from the card.
            FinByteBuffer aByteBuf = new FinByteBuffer(4096);
            if (m_aUserCipheringKey != null)
            {
                aSegKEY = m_aUserCipheringKey.GenerateINKEY(FinOperationMode.None);
                aByteBuf.AppendByteBuffer(aSegKEY.GenerateBytes());
            }
            if (m_aUserAuthenticationKey != null)
            {
                aSegKEY = m_aUserAuthenticationKey.GenerateINKEY(FinOperationMode.None);
                aByteBuf.AppendByteBuffer(aSegKEY.GenerateBytes());
            }
            if (m_aBankCipheringKey != null)
            {
                aSegKEY = m_aBankCipheringKey.GenerateINKEY(FinOperationMode.None);
                aByteBuf.AppendByteBuffer(aSegKEY.GenerateBytes());
            }
            if (m_aBankAuthenticationKey != null)
            {
                aSegKEY = m_aBankAuthenticationKey.GenerateINKEY(FinOperationMode.None);
                aByteBuf.AppendByteBuffer(aSegKEY.GenerateBytes());
            }
            m_aCertgate.Write(CertgateTag.CGT_CLASS_APPLICATION + nSlot, aByteBuf.ToArray());
        }

        private int _FindCrypt(int nKeyLength)
        {
            // Every slot-name object is scanned, and the slot number is the low byte of the tag.
            // The first slot whose text equals the name is returned, or 0 if none matches.
            int[] vSlots = m_aCertgate.Find(CertgateTag.CGT_CLASS_SLOT_NAME, CertgateFilter.CGF_NONE);
            if (vSlots == null)
                return 0;
            string sCryptName = _MakeCryptName(nKeyLength);
            for (int i = 0; i < vSlots.Length; i++)
            {
                int nTag = vSlots[i];
                int nSlot = nTag & 0xFF;
                byte[] vbCryptName = m_aCertgate.Read((CertgateTag)nTag);
                if (vbCryptName != null && vbCryptName.Length > 0 && g_aEncoding.GetString(vbCryptName, 0, vbCryptName.Length) == sCryptName)
                    return nSlot;
            }
            return 0;
        }

        private int _CreateCrypt(int nKeyLength)
        {
            // The search runs from slot 8 down to slot 1. Ciphering slots therefore fill from the
            // top, while contacts use index plus 1 from the bottom. It returns 0 and writes
            // nothing when no slot is empty.
            int nSlot = MAXCONTACTCAPACITY;
            for (; nSlot > 0; nSlot--)
            {
                if (_IsSlotEmpty(nSlot))
                    break;
            }
            if (nSlot > 0)
            {
				string sCryptName = _MakeCryptName(nKeyLength);
				m_aCertgate.Write(CertgateTag.CGT_CLASS_SLOT_NAME + nSlot, g_aEncoding.GetBytes(sCryptName));
            }
            return nSlot;
        }

        private static string _MakeCryptName(int nKeyLength)
        {
            // The byte length is converted to bits: 128 becomes "SubCrypt|1024".
            return "SubCrypt|" + (nKeyLength * 8).ToString();
        }

        private FinSecureKey _CreateKey(int nSlot, FinContact aContact, FinSecureKeyType nKeyType, int nKeyLength, int nKeyNumber, int nKeyVersion)
        {
			byte[] vbPublicKey = null;
            byte[] vbKey = m_aCertgate.Read(CertgateTag.CGT_CLASS_PUBLIC_KEY + nSlot);
			// The public-key object is cut to nKeyLength bytes. If it is shorter or absent, the
			// key has no public part.
			if (vbKey != null && vbKey.Length >= nKeyLength)
			{
				vbPublicKey = new byte[nKeyLength];
				Buffer.BlockCopy(vbKey, 0, vbPublicKey, 0, nKeyLength);
			}
			FinSecureKey aKey = new FinSecureKey(vbPublicKey, null);
            aKey.KeyType = nKeyType;
            aKey.KeyState = FinSecureKeyState.New;
            // KeyID combines the private-key class with the slot number. The state starts as New.
            aKey.KeyID = (int)CertgateTag.CGT_CLASS_PRIVATE_KEY | nSlot;
            aKey.KeyVersion = nKeyVersion;
            aKey.KeyNumber = nKeyNumber;
            aKey.CountryCode = aContact.CountryCode;
            aKey.BankCode = aContact.BankCode;
            aKey.UserID = aContact.UserID;
            return aKey;
        }

        private bool _IsSlotEmpty(int nSlot)
        {
            // A slot counts as empty only if its name, application and public-key objects are all
            // absent or zero-length.
            byte[] vbData = m_aCertgate.Read(CertgateTag.CGT_CLASS_SLOT_NAME + nSlot);
			if (vbData != null && vbData.Length > 0)
                return false;
            vbData = m_aCertgate.Read(CertgateTag.CGT_CLASS_APPLICATION + nSlot);
			if (vbData != null && vbData.Length > 0)
                return false;
            vbData = m_aCertgate.Read(CertgateTag.CGT_CLASS_PUBLIC_KEY + nSlot);
			if (vbData != null && vbData.Length > 0)
                return false;
            return true;
        }

        private Certgate m_aCertgate;

        /// <summary>
        /// This encoding is used both for contact records and for ciphering slot names.
        /// </summary>
        private static Encoding g_aEncoding = Encoding.GetEncoding(1252); /* Windows Latin1 */
        
        /// <summary>
        /// The state starts at its default value, which Detect and Select require to be Null.
        /// </summary>
        private FinSecurityMediaState m_nState;
        private string m_sSecurityMediaID;
        private bool m_fAdmin;
        private bool m_fDidReadKeys;
        /// <summary>
        /// The slot whose keys are held in the four key fields; it is valid only while
        /// m_fDidReadKeys is true.
        /// </summary>
        private int m_nKeysSlot;
        // keys
        private FinSecureKey m_aUserCipheringKey;
        private FinSecureKey m_aUserAuthenticationKey;
        private FinSecureKey m_aBankCipheringKey;
        private FinSecureKey m_aBankAuthenticationKey;
    }
}
