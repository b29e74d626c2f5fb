using System;
using System.IO;
using System.Windows.Forms;
using Galvira.FinTS;

namespace Galvira.FinTS
{
    /** The FinSecurityMediaKeyFile class implements IFinSecurityMedia for FinTS key files.
     * @ingroup FinMobil
     */
    public abstract class FinSecurityMediaKeyFile : IFinSecurityMedia
    {
        //@cond PRIVATE, INTERNAL
        internal const int RDH1 = 1;
        internal const int RDH2 = 2;
        /// <summary>
        /// Flags are bit positions, and SecurityProcVersions reports bit n (counting from 1) as
        /// version n. RDH1 = 1 is bit 1, so version 1. RDH2 = 2 is bit 2, so version 2. RDH10 = 512
        /// = 1 &lt;&lt; 9 is bit 10, so version 10.
        /// </summary>
        internal const int RDH10 = 512;
        //@endcond

        FinSecurityMediaState m_nState;
        /// <summary>
        /// This holds the key file path after a successful Select or Create, and is null after
        /// Release.
        /// </summary>
        string m_sSecurityMediaID;
        System.Collections.ArrayList m_vContacts;
        System.Collections.ArrayList m_vKeys;
        FinSecurityMediaCaps m_nCapabilities;
        int m_nPassphraseMinLength;
        int m_nPassphraseMaxLength;
        FinSecurityMediaPassphraseFlags m_nPassphraseFlags;


        // SelectKeyFile
        //
        //  This method attempts to open the specified key file and determine how to
        //  read the contents.  When we locate the content type, we return the
        //  corresponding type, otherwise we return NULL.
        //
        /** Selects a key file for enciphering and deciphering,
         * then returns an IFinSecurityMedia object for the file.  If the
         * correct type of IFinSecurityMedia could not be instantiated then
         * <i>null</i> is returned.
         * @pre sFilename != null
         * @param sFilename string specifying the file to be processed.
         * @return IFinSecurityMedia object if successful, <i>null</i> otherwise.
         * @since Version 3.0
         */
        public static IFinSecurityMedia SelectKeyFile(string sFilename)
        {
            if (sFilename == null)
                throw new ArgumentNullException();
            // Null and empty names throw to the caller. Other bad names, such as ones with invalid
            // path characters, throw inside the try block and come back as null.
            if (sFilename == "")
                throw new ArgumentException();

            FinSecurityMediaRDH2 aMediaRDH2 = new FinSecurityMediaRDH2();
            FinSecurityMediaRDH aMediaRDH = new FinSecurityMediaRDH();
            FinSecurityMediaSIZ aMediaSIZ = new FinSecurityMediaSIZ();
            FinSecurityMediaFST aMediaFST = new FinSecurityMediaFST();
            FinSecurityMediaALF aMediaALF = new FinSecurityMediaALF();

            // Order matters: the first medium whose Select returns Success is returned, so RDH2 is
            // tried before RDH. Any exception ends the probing and yields null.
            try
            {
                FinAuthenticateResult nResult = aMediaRDH2.Select(sFilename);
                if (nResult == FinAuthenticateResult.Success)
                    return aMediaRDH2;

                nResult = aMediaRDH.Select(sFilename);
                if (nResult == FinAuthenticateResult.Success)
                    return aMediaRDH;

                nResult = aMediaSIZ.Select(sFilename);
                if (nResult == FinAuthenticateResult.Success)
                    return aMediaSIZ;

                nResult = aMediaFST.Select(sFilename);
                if (nResult == FinAuthenticateResult.Success)
                    return aMediaFST;

                nResult = aMediaALF.Select(sFilename);
                if (nResult == FinAuthenticateResult.Success)
                    return aMediaALF;
            }
            catch
            {
            }
            return (null);
        }

        /** Constructor for the FinSecurityMediaKeyFile class. */
        protected FinSecurityMediaKeyFile()
            : base()
        {
            // Both lists start empty and are filled only by subclasses while a file is loaded.
            m_vContacts = new System.Collections.ArrayList();
            m_vKeys = new System.Collections.ArrayList();
            // By default only verify and encrypt are allowed. Storing contacts or bank keys and
            // generating keys stay NotSupported until a subclass calls SetCapabilities.
            m_nCapabilities = FinSecurityMediaCaps.CanVerifyEncrypt;
            m_nPassphraseMinLength = 0;
            // These defaults bound passphrase length in ChangePassphrase, 0 to 256 characters
            // inclusive, unless a subclass changes them.
            m_nPassphraseMaxLength = 256;
            m_nPassphraseFlags = FinSecurityMediaPassphraseFlags.None;
        }

        //
        //  IFinSecurityMedia implementation
        //
        /** Gets the security medium type.
         * @return FinSecurityMediaType
         */
        public FinSecurityMediaType SecurityMediaType
        {
            get
            {
                return FinSecurityMediaType.KeyFile;
            }
        }

        /** Gets the security procedure code.
         * @return string the security procedure code
         */
        public string SecurityProcCode
        {
            get
            {
                // The procedure code is the same for every key file subclass. The individual
                // versions come from SecurityProcVersions.
                return "RDH";
            }
        }

        /** Gets an array containing the supported security procedure versions.
         * @return array of numeric version numbers
         */
        public int[] SecurityProcVersions
        {
            get
            {
                // A null contact skips the key-length filtering, so this lists every version the
                // subclass offers.
                int nVersionSet = GetSecurityProcVersionSet(null);
                System.Collections.ArrayList vVersions = new System.Collections.ArrayList();
                // nBit is the 1-based version number and nFlag is its mask; they advance together.
                // Example: a set of RDH1 | RDH10 = 513 gives [1, 10].
                int nBit = 1;
                int nFlag = 1;

                // Only masks 1 through 1 << 30 (versions 1 to 31) are tested, so the sign bit is
                // never reported as a version.
                while (nBit < 32)
                {
                    if ((nFlag & nVersionSet) != 0)
                        vVersions.Add(nBit);

                    ++nBit;
                    nFlag <<= 1;
                }
                return ((int[])vVersions.ToArray(typeof(int)));
            }
        }

        /** Gets the state of the security medium.
         * @return FinSecurityMediaState
         */
        public FinSecurityMediaState State
        {
            get
            {
                return (m_nState);
            }
        }

        /** Gets the security medium ID.
         * @return string the security medium ID
         */
        public string SecurityMediaID
        {
            get
            {
                return (m_sSecurityMediaID);
            }
        }

        /** Gets the maximum number of FinContact objects that the security medium can hold.
         * @return integer the contact capacity of the security medium
         */
        public int ContactCapacity
        {
            get
            {
                // Capacity equals the number of loaded contacts. Slots are added only by
                // AddContact, and StoreContact can only overwrite existing indices.
                return (m_vContacts.Count);
            }
        }

        /** Gets the FinSecurityMediaCaps bit set that describes the security 
         * medium's capabilities.
         * @return FinSecurityMediaCaps the capability flags
         */
        public FinSecurityMediaCaps Capabilities
        {
            get
            {
                return (m_nCapabilities);
            }
        }

        /** Gets the minimum length required for the security medium's authorization passphrase.
         * @return integer the minimum length
         */
        public int PassphraseMinLength
        {
            get
            {
                return (m_nPassphraseMinLength);
            }
        }

        /** Gets the maximum length allowed for the security medium's authorization passphrase.
         * @return integer the maximum length
         */
        public int PassphraseMaxLength
        {
            get
            {
                return (m_nPassphraseMaxLength);                
            }
        }

        /** Gets the FinSecurityMediaPassphraseFlags bit set describing the 
         * characteristics of the security medium's authorization passphrase.
         * @return FinSecurityMediaPassphraseFlags the passphrase flags
         */
        public FinSecurityMediaPassphraseFlags PassphraseFlags
        {
            get
            {
                return (m_nPassphraseFlags);
            }
        }

        /** Gets the maximum key length, in bytes.
         * @return integer the maximum key length in bytes
         */
        public int MaxKeyLength
        {
            get
            {
                return OnGetMaxKeyLength();
            }
        }

        /** Detects security media present in the system.
         * @return array of tokens of the found security media, can be <i>null</i>
         */
        public string[] Detect()
        {
            // Key files are not enumerated, so there is never a list of detected media.
            return (null);
        }

        /** Creates a new security medium and enables authentication with the specified passphrase.
         * @param sSecurityMediaID the identifier for the security medium
         * @param sUserName the user name, or <i>null</i>
         * @param sPassphrase the passphrase for authentication, or <i>null</i>
         * @pre sSecurityMediaID != null and sPassphrase != null
         */
        public void Create(string sSecurityMediaID, string sUserName, string sPassphrase)
        {
            if (sSecurityMediaID == null || sPassphrase == null)
                throw new ArgumentNullException();

            if (sSecurityMediaID.Length == 0
                || sSecurityMediaID.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                throw new ArgumentException();

            // A medium can be created only from the Null state. Call Release() first to reuse an
            // instance that is selected or authenticated.
            if (m_nState != FinSecurityMediaState.Null)
                throw new InvalidOperationException();          // Already created

            if ((m_nPassphraseFlags & FinSecurityMediaPassphraseFlags.UserNameRequired) != 0 
                && sUserName == null)
                throw new InvalidOperationException();          // UserName required

            // State and ID are set before the hook, so any _Save during creation writes to
            // sSecurityMediaID.
            m_nState = FinSecurityMediaState.Authenticated;
            m_sSecurityMediaID = sSecurityMediaID;
            OnCreateKeyFile(sSecurityMediaID, sUserName, sPassphrase);
        }

        /** Selects a security medium by its identifier.
         * @param sSecurityMediaID the identifier for the security medium
         * @return FinAuthenticateResult
         * @pre sSecurityMediaID != null
         */
        public FinAuthenticateResult Select(string sSecurityMediaID)
        {
            if (sSecurityMediaID == null)
                throw new ArgumentNullException();

            if (sSecurityMediaID.Length == 0
                || sSecurityMediaID.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                throw new ArgumentException();

            // The previous selection is dropped before anything else. After a failed Select the
            // state is Null and SecurityMediaID is null.
            Release();
            if (!File.Exists(sSecurityMediaID))
                return FinAuthenticateResult.NoSecurityMedia;

            // An exception from OnSelectKeyFile is reported as WrongSecurityMedia rather than
            // propagated.
            FinAuthenticateResult nResult = FinAuthenticateResult.WrongSecurityMedia;
            try
            {
                nResult = OnSelectKeyFile(sSecurityMediaID);
            }
            catch
            {
            }

            // State and ID change only on Success, so a wrong file leaves the medium released.
            if (nResult == FinAuthenticateResult.Success)
            {
                m_nState = FinSecurityMediaState.Selected;
                m_sSecurityMediaID = sSecurityMediaID;
            }
            return (nResult);
        }

        //@cond PRIVATE, INTERNAL
        protected abstract FinAuthenticateResult OnSelectKeyFile(string sFileName);
        //@endcond

        /** Authenticates access to the security medium with a passphrase.
         * @param sUserName the user name, or <i>null</i>
         * @param sPassphrase the authorization passphrase
         * @return FinAuthenticateResult
         */
        public FinAuthenticateResult Authenticate(string sUserName, string sPassphrase)
        {
            if (sPassphrase == null)
                throw new NotSupportedException();

            if (m_nState != FinSecurityMediaState.Selected 
                && m_nState != FinSecurityMediaState.Authenticated)
                throw new InvalidOperationException();

            // Only the FST medium derives a missing user name, and it does so from the selected
            // file path.
            if (sUserName == null && this is FinSecurityMediaFST)
            {
                // Derive the user name from the key file name.
                sUserName = FinSecurityMediaFST.GuessUserName(m_sSecurityMediaID);
            }

            FinAuthenticateResult nResult = OnLoadKeyFile(sUserName, sPassphrase);
            // The result of the second attempt replaces the first, so its failure code is what is
            // returned.
            if (nResult != FinAuthenticateResult.Success)
            {
                // Handle files created by incorrectly masked passphrase.
                nResult = OnLoadKeyFile(sUserName, "&&" + sPassphrase + "**");
            }

            if (nResult == FinAuthenticateResult.Success)
            {
                m_nState = FinSecurityMediaState.Authenticated;
            }
            else
            {
                // On failure any partly loaded contacts and keys are discarded, while the state is
                // left as it was.
                m_vContacts.Clear();
                m_vKeys.Clear();
            }
            return (nResult);
        }

        /** Authenticates access to the security medium with an administrative passphrase.
         * @param sUserName the user name, or <i>null</i>
         * @param sAdminPassphrase the administrative authorization passphrase
         * @return FinAuthenticateResult
         * @pre sAdminPassphrase != null
         * @throws NotSupportedException not supported for key files
         */
        public FinAuthenticateResult AuthenticateAdmin(string sUserName, string sAdminPassphrase)
        {
            throw new NotSupportedException();
        }

        /** Authenticates using a secure Cherry key pad device.
         * @param aOwner the form owner for the dialog
         * @param sUserName the user name to be displayed and/or stored, or <i>null</i>
         * @param sHeader the dialog header text
         * @param sPrompt the dialog prompt text
         * @return FinAuthenticateResult
         */
        public FinAuthenticateResult AuthenticateSecure(Form aOwner, string sUserName, 
            string sHeader, string sPrompt)
        {
            return (FinAuthenticateResult.AuthenticateSecureNotSupported);
        }

        /** Initializes a new authorization passphrase for the security medium. 
         * @param sUserName the user name, or <i>null</i>
         * @param sPassphrase the authorization passphrase
         * @return FinAuthenticateResult
         * @pre sPassphrase != null
         * @throws NotSupportedException not supported for key files
         */
        public FinAuthenticateResult InitPassphrase(string sUserName, string sPassphrase)
        {
            throw new NotSupportedException();
        }

        /** Changes the existing authorization passphrase for the security medium. 
         * @param sUserName the user name, or <i>null</i>
         * @param sOldPassphrase the old authorization passphrase
         * @param sNewPassphrase the new authorization passphrase
         * @return FinAuthenticateResult
         * @pre sNewPassphrase != null
         */
        public FinAuthenticateResult ChangePassphrase(string sUserName, string sOldPassphrase,
            string sNewPassphrase)
        {
            if (sOldPassphrase == null || sNewPassphrase == null)
                throw new ArgumentNullException();

            // Lengths are checked against the inclusive limits before the state check, so a bad
            // length returns BadPassphrase in any state. With the defaults, 0 to 256 characters
            // pass.
            if (sOldPassphrase.Length < m_nPassphraseMinLength
                || sOldPassphrase.Length > m_nPassphraseMaxLength
                || sNewPassphrase.Length < m_nPassphraseMinLength
                || sNewPassphrase.Length > m_nPassphraseMaxLength)
                return (FinAuthenticateResult.BadPassphrase);
            
            // Only Selected is accepted. Authenticate below moves the state to Authenticated
            // before the new passphrase is applied.
            if (m_nState != FinSecurityMediaState.Selected)
                throw new InvalidOperationException();          // Must be selected

            if ((m_nPassphraseFlags 
                & FinSecurityMediaPassphraseFlags.CanChange) == 0)
                throw new NotSupportedException();

            if ((m_nPassphraseFlags & FinSecurityMediaPassphraseFlags.UserNameRequired) != 0 
                && sUserName == null)
                return (FinAuthenticateResult.UserNameRequired);

            // The old passphrase is verified by loading the file with it. Nothing is changed if
            // that fails.
            FinAuthenticateResult nResult = Authenticate(sUserName, sOldPassphrase);
            if (nResult == FinAuthenticateResult.Success)
            {
                nResult = OnChangePassphrase(sNewPassphrase);
                // The file is written only after the subclass accepts the new passphrase.
                if (nResult == FinAuthenticateResult.Success)
                    _Save();
            }
            return (nResult);
        }

        /** Cancel an authenticated session discarding all changes made to the security medium. */
        public void Cancel()
        {
            if (m_nState != FinSecurityMediaState.Selected 
                && m_nState != FinSecurityMediaState.Authenticated)
                throw new InvalidOperationException();          // Must be selected or authenticated

            OnCancel();

            // Cancel ends up Selected from either state and keeps SecurityMediaID. Contacts and
            // keys must be reloaded through Authenticate.
            m_nState = FinSecurityMediaState.Selected;
            m_vContacts.Clear();
            m_vKeys.Clear();
        }

        /** Releases all FinContact and FinSecureKey objects obtained from the security
         * medium and sets the security medium's state to FinSecurityMediaState::Null.
         * The ability to call Release() provides certain security medium types
         * with a way to ensure a known, clean state.
         * @sa <sp> IFinSecurityMedia::State
         */
        public void Release()
        {
            // The hook runs before the fields are reset, so it can still see the current ID and
            // lists. Release is allowed in any state.
            OnRelease();

            m_nState = FinSecurityMediaState.Null;
            m_sSecurityMediaID = null;
            m_vContacts.Clear();
            m_vKeys.Clear();
        }

        /** Creates a FinContact object representing a data record on the security medium
         * that is not associated with any particular institution or user. Use the FinContact::SetUserName(),
         * FinContact::SetBankCode(), and FinContact::SetUserID() functions to assign the
         * available contact's information.
         * @return FinContact
         * @sa <sp> IFinSecurityMedia::StoreContact  </sp>
         */
        public FinContact CreateContact()
        {
            return new FinContact(this);
        }

        /** Obtains a contact from the security medium.
         * If this contact has not been initialized with the user's information is not already associated with an institution,
         * the FinContact::SetUserName, FinContact::SetBankCode, and FinContact::SetUserID
         * functions must be called before using it in the FinMessageBuilder::Create call.
         * @param nContactIndex the zero-based index of the contact
         * @return FinContact the object containing the contact's information
         * @pre nContactIndex >= 0 and nContactIndex < ContactCapacity
         */
        public FinContact ObtainContact(int nContactIndex)
        {
            if (nContactIndex < 0 || nContactIndex >= m_vContacts.Count)
                throw new ArgumentOutOfRangeException();

            return ((FinContact)m_vContacts[nContactIndex]);
        }

        /** Stores a contact on the security medium. If this contact has not been initialized with the user's information or is not associated with an institution,
         * the FinContact::SetUserName, FinContact::SetBankCode, and FinContact::SetUserID
         * functions must be called before using it in the FinMessageBuilder::Create call.
         * @param nContactIndex zero-based index of the contact
         * @param aContact FinContact object containing the contact's information
         * @pre nContactIndex >= 0 and nContactIndex < ContactCapacity
         *   and aContact != null
         *   <hrbr>
         * @throw InvalidOperationException security medium is not currently
         *  authenticated
         * @throw NotSupportedException storing of contacts is not supported
         */
        public void StoreContact(int nContactIndex, FinContact aContact)
        {
            if (nContactIndex < 0 || nContactIndex >= m_vContacts.Count)
                throw new ArgumentOutOfRangeException();

            if (aContact == null)
                throw new ArgumentNullException();

            if (m_nState != FinSecurityMediaState.Authenticated)
                throw new InvalidOperationException();      // Must be authenticated

            if ((m_nCapabilities & FinSecurityMediaCaps.CanStoreContact) == 0)
                throw new NotSupportedException();

            // The index must already exist; this call replaces a slot but cannot append one.
            m_vContacts[nContactIndex] = aContact;
            _Save();
        }

        /** Erases the specified contact from the security medium.
         * @param  nContactIndex zero-based index of the contact
         * @pre nContactIndex >= 0 and nContactIndex < ContactCapacity
         * @throws InvalidOperationException called when the security medium is not in the correct state
         * @throws NotSupportedException erase contact is not supported
         */
        public void EraseContact(int nContactIndex)
        {
            if (nContactIndex < 0 || nContactIndex >= m_vContacts.Count)
                throw new ArgumentOutOfRangeException();

            if (m_nState != FinSecurityMediaState.Authenticated)
                throw new InvalidOperationException();      // Must be authenticated

            if ((m_nCapabilities & FinSecurityMediaCaps.CanStoreContact) == 0)
                throw new NotSupportedException();

            // The slot is refilled with a blank contact rather than removed, so the other indices
            // and ContactCapacity stay the same.
            m_vContacts[nContactIndex] = CreateContact();
            _Save();
        }

        /** Obtains a FinSecureKey object from the security medium.
         * @param aContact the requesting user
         * @param nKeyType the key type to register
         *   (<i>KEY_TYPE_UA_SIG</i> = user authentication key,
         *   <i>KEY_TYPE_UA_CRYPT</i> = user ciphering key,
         *   <i>KEY_TYPE_BA_SIG</i> = bank authentication key,
         *   <i>KEY_TYPE_BA_CRYPT</i> = bank ciphering key)
         * @param nKeyNumber the key number value to register, 
         *    <i>KEY_NUM_LATEST</i> for the latest number
         * @param nKeyVersion the key version value to register, 
         *    <i>KEY_VER_LATEST</i> for the latest version
         * @return FinSecureKey
         * @pre aContact != null
         */
        public virtual FinSecureKey ObtainKey(FinContact aContact,
            FinSecureKeyType nKeyType, int nKeyNumber, int nKeyVersion)
        {
            // Passing 999 for number or version matches any value, and the match with the highest
            // KeyState is returned. The result may be null, and a null aContact throws
            // NullReferenceException when its fields are read. The medium state is not checked.
            return _FindKey(nKeyType, aContact.CountryCode, aContact.BankCode, 
                aContact.UserID, nKeyNumber, nKeyVersion);
        }

        /**  Stores a bank key on the security medium.
         * @param aContact requesting user
         * @param aKey key to store
         * @pre aContact != null and aKey != null
         *   <hrbr>
         * @throws ArgumentException if storing non-bank key
         * @throws InvalidOperationException security medium is not currently
         *   authenticated
         * @throws NotSupportedException storing of bank keys is not supported
         */
        public void StoreKey(FinContact aContact, FinSecureKey aKey)
        {
            if (aContact == null || aKey == null)
                throw new ArgumentNullException();

            // Only bank keys can be stored here. User keys come from GenerateKey or from loading
            // the file.
            if (aKey.KeyType != FinSecureKeyType.BankAuthenticationKey
                && aKey.KeyType != FinSecureKeyType.BankCipheringKey)
                throw new ArgumentException();

            if (m_nState != FinSecurityMediaState.Authenticated)
                throw new InvalidOperationException();      // Must be authenticated

            if ((m_nCapabilities & FinSecurityMediaCaps.CanStoreBankKeys) == 0)
                throw new NotSupportedException();

            AddKey(aKey);
            _Save();
        }

        /** Generates a user key. This function is used to create a new user key 
         * that can then be registered with the institution using the FinMessageBuilder#CreateKeyChangeOrders function.
         * @param aContact recipient of the new key
         * @param nKeyType new key type (user authentication key or user ciphering key)
         * @param nKeyLength new key length (number of bytes)
         * @param nKeyNumber new key number
         * @param nKeyVersion new key version
         * @return FinSecureKey the generated key
         * @pre aContact != null and nKeyNumber >= 0 and nKeyNumber <= 998
         *   and nKeyVersion >= 0 and nKeyVersion <= 998
         *   <hrbr>
         * @throws ArgumentException if generating bank key
         * @throws InvalidOperationException security medium is not currently
         *   authenticated
         * @throws NotSupportedException generation of user keys is not supported
         * @sa <sp> FinMessageBuilder::CreateKeyChangeOrders, FinSecurityMediaKeyFile::OnGetMaxKeyLength </sp>
         */
        public FinSecureKey GenerateKey(FinContact aContact, FinSecureKeyType nKeyType,
            int nKeyLength, int nKeyNumber, int nKeyVersion)
        {
            if (aContact == null)
                throw new ArgumentNullException();

            // The bounds stop at 998, so a generated key can never carry 999, which _FindKey
            // treats as "any".
            if (nKeyNumber < 0 || nKeyNumber > 998
                || nKeyVersion < 0 || nKeyVersion > 998)
                throw new ArgumentOutOfRangeException();

            // Only user keys can be generated here. Bank keys arrive through StoreKey.
            if (nKeyType != FinSecureKeyType.UserCipheringKey
                && nKeyType != FinSecureKeyType.UserAuthenticationKey)
                throw new ArgumentException();

            if (m_nState != FinSecurityMediaState.Authenticated)
                throw new InvalidOperationException();      // Must be authenticated

            if ((m_nCapabilities & FinSecurityMediaCaps.CanGenerateUserKeys) == 0)
                throw new NotSupportedException();

            // nKeyLength is passed through without comparing it to MaxKeyLength.
            FinSecureKey aKey = FinSecureKey.Generate(nKeyLength);
            aKey.KeyType = nKeyType;
            aKey.KeyState = FinSecureKeyState.New;
            aKey.KeyVersion = nKeyVersion;
            aKey.KeyNumber = nKeyNumber;
            aKey.CountryCode = aContact.CountryCode;
            aKey.BankCode = aContact.BankCode;
            aKey.UserID = aContact.UserID;

            // AddKey drops any existing key for this contact with the same type, number and
            // version before the new one is saved.
            AddKey(aKey);
            _Save();
            return (aKey);
        }

        /**  Erases the specified key from the security medium.
         * @param aContact recipient of the key
         * @param aKey the key to erase
         * @pre aKey != null
         *   <hrbr>
         * @throws InvalidOperationException if the security medium is not in the correct state
         *   or the specified key is not found
         */
        public void EraseKey(FinContact aContact, FinSecureKey aKey)
        {
            if (aKey == null)
                throw new ArgumentNullException();

            if (m_nState != FinSecurityMediaState.Authenticated)
                throw new InvalidOperationException();      // Must be authenticated

            // Contains and Remove use the key's Equals, so only a key held in m_vKeys can be
            // erased.
            if (!m_vKeys.Contains(aKey))
                throw new InvalidOperationException();      // Not found

            m_vKeys.Remove(aKey);
            _Save();
        }

        /** Raises the specified key to a higher key state.
         * @param aContact user of the key
         * @param aKey the key to elevate
         * @param nNewKeyState the new key state to elevate to
         * @pre aKey != null and nNewKeyState >= FinSecureKeyState::Syncing
         *   and nNewKeyState >= aKey.KeyState
         *   <hrbr>
         * @throws InvalidOperationException if the security medium is not in the correct state
         *   or the specified key is not found
         */
        public void ElevateKey(FinContact aContact, FinSecureKey aKey,
            FinSecureKeyState nNewKeyState)
        {
            if (aKey == null)
                throw new ArgumentNullException();

            // A key in the Null state cannot be elevated, and the target must be at least Passive.
            if (aKey.KeyState == FinSecureKeyState.Null 
                || nNewKeyState < FinSecureKeyState.Passive)
                throw new ArgumentException();

            // The state never moves down here. Going lower is done with ResetKey.
            if (nNewKeyState < aKey.KeyState 
                || m_nState != FinSecurityMediaState.Authenticated)
                throw new InvalidOperationException();      // Must be authenticated

            // Already done ?
            if (aKey.KeyState == nNewKeyState)
                return;

            aKey.KeyState = nNewKeyState;
            _Save();
        }

        /** Sets the specified key's state to a default or lower key state.
         * @param aContact user associated with key
         * @param aKey the key to reset
         * @pre aKey != null and aKey.KeyState > FinSecureKeyState::Null
         *   <hrbr>
         * @throws InvalidOperationException if the security medium is not in the correct state
         *   or the specified key is not found
         * @sa <sp> FinTANMethod::ResetKeys  </sp>
         */
        public void ResetKey(FinContact aContact, FinSecureKey aKey)
        {
            if (aKey == null)
                throw new ArgumentNullException();

            if (aKey.KeyState == FinSecureKeyState.Null)
                throw new ArgumentException();

            if (m_nState != FinSecurityMediaState.Authenticated)
                throw new InvalidOperationException();      // Must be authenticated

            FinSecureKeyState nNewKeyState;
            // Bank keys fall back to Passive and user keys to New. No save happens when the key is
            // already there.
            if (aKey.KeyType == FinSecureKeyType.BankAuthenticationKey
                || aKey.KeyType == FinSecureKeyType.BankCipheringKey)
                nNewKeyState = FinSecureKeyState.Passive;
            else
                nNewKeyState = FinSecureKeyState.New;

            // Already done?
            if (aKey.KeyState == nNewKeyState)
                return;

            aKey.KeyState = nNewKeyState;
            _Save();
        }

        /** Signs a hash using the specified key.
         * @param aContact the recipient
         * @param aKey the key to use for the operation
         * @param nOpMode the operation mode code
         * @param nHash the hash algorithm to use
         * @param vbHash the hash to sign
         * @return byte[] the signature
         * @pre aContact != null and aKey != null and vbHash != null
         *   <hrbr>
         * @throws InvalidOperationException invalid state of the security medium or the key
         */
        public byte[] SignHash(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, 
            FinHash nHash, byte[] vbHash)
        {
            // No medium state is checked before using the key; the key object does the work.
            return (aKey.SignHash(nOpMode, nHash, vbHash));
        }

        /** Verifies a message using the specified key.
         * @param aContact sender
         * @param aKey the key to use for the operation
         * @param nOpMode the operation mode code
         * @param nHash the type of the hash object
         * @param vbHash the hash of the message to verify
         * @param vbSignature the signature of the message
         * @return true if the message was verified, false otherwise
         * @pre aContact != null and aKey != null and vbHash != null and vbSignature != null
         *   <hrbr>
         * @throws InvalidOperationException invalid state of the security medium or the key
         */
        public bool Verify(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, 
            FinHash nHash, byte[] vbHash, byte[] vbSignature)
        {
            return (aKey.Verify(nOpMode, nHash, vbHash, vbSignature));
        }

        /** Encrypts a message using the specified key.
         * @param aContact the recipient
         * @param aKey the key to use for the operation
         * @param nOpMode the operation mode code
         * @param vbData the data to be encrypted
         * @return byte[] the encrypted message
         * @pre aContact != null and aKey != null and vbData != null
         *   <hrbr>
         * @throws InvalidOperationException invalid state of the security medium or the key
         */
        public byte[] Encrypt(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode,
            byte[] vbData)
        {
            return (aKey.Encrypt(nOpMode, vbData));
        }

        /** Decrypts a message using the specified key.
         * @param aContact the sender
         * @param aKey the key to use for the operation
         * @param nOpMode the operation mode code
         * @param vbCrypt the encrypted data
         * @return byte[] the decrypted message
         * @pre aContact != null and aKey != null and vbCrypt != null
         *   <hrbr>
         * @throws InvalidOperationException invalid state of the security medium
         * or the key
         */
        public byte[] Decrypt(FinContact aContact, FinSecureKey aKey, 
            FinOperationMode nOpMode, byte[] vbCrypt)
        {
            return (aKey.Decrypt(nOpMode, vbCrypt));
        }

        /** Gets the security procedure version bit set, based on the supported security procedures and
         * the key or certificate length.
         * @param aContact recipient (<i>null</i> for information about the security media capabilities)
         * @return security procedure version bit set
         * @pre aContact != null
         */
        public int GetSecurityProcVersionSet(FinContact aContact)
        {
            int nResult = OnGetSecurityProcVersionSet(aContact);

            // With a contact, the set is narrowed by the length of its user authentication key.
            // Without one, the subclass set is returned unchanged.
            if (aContact != null)
            {
                // Validate RDH10 key length
                FinSecureKey aKey = _FindKey(FinSecureKeyType.UserAuthenticationKey, 
                    aContact.CountryCode, aContact.BankCode, aContact.UserID, 999, 999);
                if (aKey != null)
                {
                    // Each band keeps only the versions allowed for that length. Below 128 only
                    // RDH1 survives, below 192 only RDH2, up to 256 RDH2 or RDH10, above that only
                    // RDH10. Example: length 200 on a subclass set of RDH1 | RDH2 = 3 gives 2. The
                    // result can be 0 when the subclass offers none of the allowed bits.
                    if (aKey.KeyLength < 128)
                        nResult &= RDH1;
                    else if (aKey.KeyLength < 192)
                        nResult &= RDH2;
                    else if (aKey.KeyLength <= 256)
                        nResult &= RDH2 | RDH10;
                    else
                        nResult &= RDH10;
                }
            }
            return (nResult);
        }

        //@cond PRIVATE, INTERNAL

        // SetCapabilities
        //
        //
        // This function set the capabilities for the security media KeyFile object.
        //
        /** Sets the capabilities for the security media KeyFile object.*/
        protected void SetCapabilities(FinSecurityMediaCaps nCapabilities)
        {
            m_nCapabilities = nCapabilities;
        }

        // SetPassphraseMinLength
        //
        //   This function sets the minimum passphrase length.
        //
        /** Sets the minimum passphrase length.
        */
        protected void SetPassphraseMinLength(int nPassphraseMinLength)
        {
            m_nPassphraseMinLength = nPassphraseMinLength;
        }

        // SetPassphraseMaxLength
        //
        //   This function sets the maximum passphrase length.
        //
        /** Sets the maximum passphrase length.
        */
        protected void SetPassphraseMaxLength(int nPassphraseMaxLength)
        {
            m_nPassphraseMaxLength = nPassphraseMaxLength;
        }

        // SetPassphraseFlags
        //
        //   This function sets the passphrase flags.
        //
        /** Sets the passphrase flags.
        */
        protected void SetPassphraseFlags(FinSecurityMediaPassphraseFlags nPassphraseFlags)
        {
            m_nPassphraseFlags = nPassphraseFlags;
        }
            
        // AddContact
        //
        //   This function adds a new contact into the key file.
        //
        /** Adds a new contact into the key file.  */
        protected void AddContact(FinContact aContact)
        {
            m_vContacts.Add(aContact);
        }

        // AddKey
        //
        //   This function adds a new key into the key file.
        //
        /** Adds a new key into the key file.  */
        protected void AddKey(FinSecureKey aKey)
        {
            // Remove any existing match. Can only have one key with
            // given key type, version and (user) ID.
            FinSecureKey aMatchingKey = _FindKey(aKey.KeyType, aKey.CountryCode, aKey.BankCode, 
                aKey.UserID, aKey.KeyNumber, aKey.KeyVersion);
            // _FindKey returns only the best match, so at most one existing key is removed per
            // call. Because bank keys ignore UserID, a bank key replaces any bank key with the
            // same type, country, bank, number and version.
            if (aMatchingKey != null)
                m_vKeys.Remove(aMatchingKey);

            // The new key is always appended, even when it replaced an older one.
            m_vKeys.Add(aKey);
        }

        /// <summary>
        /// The base rejects creation. Subclasses that can write new files override this.
        /// </summary>
        protected virtual void OnCreateKeyFile(string sFileName, string sUserName,
            string sPassphrase)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Called with both the given passphrase and the wrapped form from Authenticate, so it must
        /// return a failure code for a wrong passphrase rather than throw.
        /// </summary>
        protected abstract FinAuthenticateResult OnLoadKeyFile(string sUserName, 
            string sPassphrase);

        protected virtual FinAuthenticateResult OnChangePassphrase(string sNewPassphrase)
        {
            throw new NotSupportedException();
        }

        protected virtual void OnCancel()
        {
            // Nothing to do by default.
        }

        protected virtual void OnRelease()
        {
            // Nothing to do by default.
        }

        protected virtual void OnSaveKeyFile(string sFileName)
        {
            throw new NotSupportedException();
        }

        protected virtual int OnGetSecurityProcVersionSet(FinContact aContact)
        {
            // By default only version 1 is offered. Subclasses widen the set.
            return RDH1;
        }

        /** Gets the maximum key length, in bytes.
         * @return integer the maximum key length in bytes*/
        protected virtual int OnGetMaxKeyLength()
        {
            // Most key managers support no more key length than 768 bits
            return 96;
        }

        private void _Save()
        {
            // Every mutating call changes memory first and then calls this. With the default
            // OnSaveKeyFile the save throws NotSupportedException after the in-memory change has
            // been made.
            OnSaveKeyFile(m_sSecurityMediaID);
        }

        private FinSecureKey _FindKey(FinSecureKeyType nKeyType, string sCountryCode,
            string sBankCode, string sUserID, int nKeyNumber, int nKeyVersion)
        {
            // Among several matches the key with the highest KeyState wins. On a tie the one found
            // first in m_vKeys is kept, because the comparison is strict. Returns null when
            // nothing matches.
            FinSecureKey aBestKey = null;
            foreach (FinSecureKey aKey in m_vKeys)
            {
                // A value of 999 for key number or version acts as "any". Bank keys match whatever
                // their UserID is. String fields are compared by value, and a null only matches a
                // null.
                if (aKey.KeyType == nKeyType
                    && aKey.CountryCode == sCountryCode
                    && aKey.BankCode == sBankCode
                    // Bank keys do not have a user id.
                    && (nKeyType == FinSecureKeyType.BankAuthenticationKey
                    || nKeyType == FinSecureKeyType.BankCipheringKey
                    || aKey.UserID == sUserID)
                    && (nKeyNumber == 999 || nKeyNumber == aKey.KeyNumber)
                    && (nKeyVersion == 999 
                    || nKeyVersion == aKey.KeyVersion))
                {
                    // This is a match, replace best.
                    if (aBestKey == null || aKey.KeyState > aBestKey.KeyState)
                        aBestKey = aKey;
                }
            }
            return (aBestKey);
        }
        //@endcond
    }
}
