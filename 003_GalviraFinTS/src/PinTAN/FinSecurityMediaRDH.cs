/*
 * Keeps one bank contact and several RSA keys in a fixed-layout key file of 2358 bytes. The file
 * is held in memory as a byte image (m_vbFileContent) and rewritten whole to disk after every
 * change. Select reads and checks the file and parses the plain-text contact fields. Authenticate
 * derives a 16-byte Triple DES key from the passphrase with RIPEMD-160, decrypts the private
 * exponents of the two user keys and keeps all keys in fields. The state goes Null, Selected,
 * Authenticated (Create goes from Null straight to Authenticated), Cancel drops back to Selected
 * and Release to Null, and the constants at the end give every field's offset and length.
 */
using System;
using System.Text;
using System.IO;

namespace Galvira.FinTS
{
  #region FinSecurityMediaRDH class

  [Xenocode.Client.Attributes.RenameSymbol(false)]
  public class FinSecurityMediaRDH: IFinSecurityMedia
  {
    #region Public properties

    /// <summary>
    /// The media is a file on disk, so the media ID used by Select and Create is its path.
    /// </summary>
    public FinSecurityMediaType SecurityMediaType
    {
      get { return FinSecurityMediaType.KeyFile; }
    }

    public string SecurityProcCode
    {
      get { return "RDH"; }
    }

    /// <summary>
    /// Built fresh on each call and holds one version, 1, which GetSecurityProcVersionSet also
    /// reports.
    /// </summary>
    public Int32[] SecurityProcVersions
    {
      get
      {
        int[] aVersions = new int[1];
        aVersions[0] = 1;
        return aVersions;
      }
    }

    public FinSecurityMediaState State
    {
      get { return m_nState; }
    }

    /// <summary>
    /// The path given to Select or Create; null after Release.
    /// </summary>
    public string SecurityMediaID
    {
      get { return m_sFileName; }
    }

    /// <summary>
    /// One contact per file; ObtainContact, StoreContact and EraseContact accept only index 0.
    /// </summary>
    public Int32 ContactCapacity
    {
      get { return 1; }
    }

    /// <summary>
    /// GenerateKey accepts only user keys and StoreKey only bank keys, which is how
    /// CanGenerateUserKeys and CanStoreBankKeys are kept.
    /// </summary>
    public FinSecurityMediaCaps Capabilities
    {
      get
      {
        return FinSecurityMediaCaps.CanCreate |
          FinSecurityMediaCaps.CanStoreContact |
          FinSecurityMediaCaps.CanStoreBankKeys |
          FinSecurityMediaCaps.CanGenerateUserKeys |
          FinSecurityMediaCaps.CanUpdateUserKeys |
          FinSecurityMediaCaps.CanVerifyEncrypt;
      }
    }

    /// <summary>
    /// A minimum of 0 means an empty passphrase is accepted; Create and Authenticate reject only
    /// null.
    /// </summary>
    public Int32 PassphraseMinLength
    {
      get { return 0; }
    }

    public Int32 PassphraseMaxLength
    {
      get { return 256; }
    }

    public FinSecurityMediaPassphraseFlags PassphraseFlags
    {
      get { return FinSecurityMediaPassphraseFlags.CanChange; }
    }

    /// <summary>
    /// 96 bytes, the modulus size of each key slot; GenerateKey rejects any other length.
    /// </summary>
    public Int32 MaxKeyLength
    {
      get { return FinSecurityMediaRDH.RDHFILE_KEYMODULUS_LENGTH; }
    }


    #endregion
    #region Public methods

    [Xenocode.Client.Attributes.EntryPoint()]
    public FinSecurityMediaRDH()
    {
    }

    /// <summary>
    /// Returns null rather than an empty array, so callers must check for null.
    /// </summary>
    public string[] Detect()
    {
      // No detection available
      return null;
    }

    /// <summary>
    /// Writes a new file that holds only the cookie, with all contact and key bytes zero, and opens
    /// it at once in the Authenticated state. The derived passphrase key is kept so that later
    /// GenerateKey calls can encrypt user private exponents with it.
    /// </summary>
    public void Create(string sSecurityMediaID, string sUserName,
      string sPassphrase)
    {
      if(sSecurityMediaID == null || sPassphrase == null)
        throw new ArgumentNullException();
      // An empty path, or one with characters from Path.GetInvalidPathChars, is rejected before
      // any file is touched.
      if(sSecurityMediaID.Length == 0 ||
        sSecurityMediaID.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
        throw new ArgumentException();

      // Requires a fresh or released instance, so an open file must be released first.
      if(this.State != FinSecurityMediaState.Null)
        throw new InvalidOperationException();

      // Create a new RDH file
      byte[] vbFileContent = new byte[FinSecurityMediaRDH.RDHFILE_LENGTH];
      g_aEncoding.GetBytes(FinSecurityMediaRDH.RDHFILE_COOKIE, 0, FinSecurityMediaRDH.RDHFILE_COOKIE_LENGTH, vbFileContent, 0);

      // File.Create in _WriteFile overwrites an existing file of that name.
      _WriteFile(sSecurityMediaID, vbFileContent);

      // Derive the content crypto key
      byte[] vbPassKey = _DeriveKey(sPassphrase);

      // Store everything for internal use
      m_sFileName = sSecurityMediaID;
      m_vbFileContent = vbFileContent;
      m_vbPassKey = vbPassKey;

      // The contact fields stay null and no keys exist until StoreContact, GenerateKey and
      // StoreKey fill them.
      m_nState = FinSecurityMediaState.Authenticated;
    }


    /// <summary>
    /// Opens an existing file without a passphrase: only the unencrypted contact data is parsed,
    /// and the keys are left for Authenticate. A bad path, a missing file and a wrong size or
    /// cookie are reported as results, not exceptions; only a null ID throws.
    /// </summary>
    public FinAuthenticateResult Select(string sSecurityMediaID)
    {
      if(sSecurityMediaID == null)
        throw new ArgumentNullException();

      // Release runs first, so even a failed Select leaves the instance in the Null state with
      // nothing kept from the previous file.
      Release();

      if(sSecurityMediaID.Length == 0 ||
        sSecurityMediaID.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
        return FinAuthenticateResult.BadSecurityMediaID;

      if(File.Exists(sSecurityMediaID) == false)
        return FinAuthenticateResult.NoSecurityMedia;

      m_vbFileContent = _ReadFile(sSecurityMediaID);
      // _ReadFile returns null when fewer than 2358 bytes are read or when the cookie differs.
      if(m_vbFileContent == null)
        return FinAuthenticateResult.WrongSecurityMedia;

      // Extract the contact data and store as plain text

      m_sCountryCode = _ExtractField(RDHFILE_COUNTRYCODE_OFFSET,
        RDHFILE_COUNTRYCODE_LENGTH);
      m_sBankCode = _ExtractField(RDHFILE_BANKCODE_OFFSET,
        RDHFILE_BANKCODE_LENGTH);
      m_sUserID = _ExtractField(RDHFILE_USERID_OFFSET,
        RDHFILE_USERID_LENGTH);
      m_sCustomerID = _ExtractField(RDHFILE_CUSTOMERID_OFFSET,
        RDHFILE_CUSTOMERID_LENGTH);
      m_sBankUserID = _ExtractField(RDHFILE_BANKUSERID_OFFSET,
        RDHFILE_BANKUSERID_LENGTH);

      // The service is stored as up to two decimal digits. An empty field makes _ExtractField
      // return null, Int32.Parse(null) throws, and the catch keeps the TcpIp default. For example,
      // "2" becomes (FinCommService)2, while "x" or an empty field gives TcpIp.
      string sCommService = _ExtractField(RDHFILE_COMMSERVICE_OFFSET,
        RDHFILE_COMMSERVICE_LENGTH);
      m_nCommService = FinCommService.TcpIp;
      try
      {
        m_nCommService = (FinCommService) Int32.Parse(sCommService);
      }
      catch
      {
        // ignore
      }

      m_sCommAddress = _ExtractField(RDHFILE_COMMADDRESS_OFFSET,
        RDHFILE_COMMADDRESS_LENGTH);
      m_sCommAddressSuffix = _ExtractField(RDHFILE_COMMSUFFIX_OFFSET,
        RDHFILE_COMMSUFFIX_LENGTH);

      m_sFileName = sSecurityMediaID;
      m_nState = FinSecurityMediaState.Selected;

      return FinAuthenticateResult.Success;
    }


    /// <summary>
    /// Works from Selected or Authenticated, so it can be repeated with another passphrase. On
    /// WrongPassphrase the stored keys, the pass key and the state are left as they were.
    /// </summary>
    public FinAuthenticateResult Authenticate(string sUserName,
      string sPassphrase)
    {
      if(sPassphrase == null)
        throw new NotSupportedException();
      
      if(this.State != FinSecurityMediaState.Selected &&
        this.State != FinSecurityMediaState.Authenticated)
        throw new InvalidOperationException();


      // Derive the content crypto key
      byte[] vbPassKey = _DeriveKey(sPassphrase);

      // Read and decrypt the keys
      FinSecureKey aUserSignatureKey = _ExtractKey(
        RDHFILE_USERSIGKEY_OFFSET, vbPassKey);

      FinSecureKey aUserCipheringKey = _ExtractKey(
        RDHFILE_USERCIPKEY_OFFSET, vbPassKey);

      // Bank keys are read with a null pass key, so only their modulus is loaded and their
      // exponent stays null; the file holds no encrypted part for them.
      FinSecureKey aBankSignatureKey = _ExtractKey(
        RDHFILE_BANKSIGKEY_OFFSET, null);

      FinSecureKey aBankCipheringKey = _ExtractKey(
        RDHFILE_BANKCIPKEY_OFFSET, null);

      // _ExtractKey leaves KeyType unset, so the type, the fixed key IDs and the owner are
      // assigned here. User keys belong to the contact's user ID, and bank keys to the bank user
      // ID from the contact block.
      if(aUserSignatureKey != null)
      {
        aUserSignatureKey.KeyType = FinSecureKeyType.UserAuthenticationKey;
        aUserSignatureKey.KeyID = 2;
        aUserSignatureKey.UserID = m_sUserID;
      }

      if(aUserCipheringKey != null)
      {
        aUserCipheringKey.KeyType = FinSecureKeyType.UserCipheringKey;
        aUserCipheringKey.KeyID = 1;
        aUserCipheringKey.UserID = m_sUserID;
      }

      if(aBankSignatureKey != null)
      {
        aBankSignatureKey.KeyType = FinSecureKeyType.BankAuthenticationKey;
        aBankSignatureKey.KeyID = 7;
        aBankSignatureKey.UserID = m_sBankUserID;
      }

      if(aBankCipheringKey != null)
      {
        aBankCipheringKey.KeyType = FinSecureKeyType.BankCipheringKey;
        aBankCipheringKey.KeyID = 6;
        aBankCipheringKey.UserID = m_sBankUserID;
      }

      // Verify the key decryption
      if(aUserCipheringKey != null)
      {
        // A wrong passphrase yields a wrong Triple DES key and so a garbled private exponent,
        // which makes this round trip through the user ciphering key come back different. When the
        // file has no user ciphering key, this check does not run and the passphrase is accepted.
        byte[] vbCheckData = new byte[] { 0x12, 0x34, 0x56, 0x78, 0x90 };
        byte[] vbEncrypted = aUserCipheringKey.Encrypt(
          FinOperationMode.ZeroPad, vbCheckData);
        byte[] vbDecrypted = aUserCipheringKey.Decrypt(
          FinOperationMode.ZeroPad, vbEncrypted);

        // Length is checked first so that the byte loop cannot read past the decrypted array.
        if(vbCheckData.Length != vbDecrypted.Length)
          return FinAuthenticateResult.WrongPassphrase;

        for(int i = 0; i < vbCheckData.Length; i++)
          if(vbCheckData[i] != vbDecrypted[i])
            return FinAuthenticateResult.WrongPassphrase;
      }

      // Store internally
      m_aUserSignatureKey = aUserSignatureKey;
      m_aUserCipheringKey = aUserCipheringKey;
      m_aBankSignatureKey = aBankSignatureKey;
      m_aBankCipheringKey = aBankCipheringKey;
      m_vbPassKey = vbPassKey;

      m_nState = FinSecurityMediaState.Authenticated;

      return FinAuthenticateResult.Success;
    }

    public FinAuthenticateResult AuthenticateAdmin(string sUserName,
      string sAdminPassphrase)
    {
      // Not supported: file has no separate admin passphrases
      throw new NotSupportedException();
    }


    /// <summary>
    /// Reports the lack of support with a result code, whereas AuthenticateAdmin and InitPassphrase
    /// throw NotSupportedException.
    /// </summary>
    public FinAuthenticateResult AuthenticateSecure(
      System.Windows.Forms.Form aOwner, string sUserName,
      string sHeader, string sPrompt)
    {
      return FinAuthenticateResult.AuthenticateSecureNotSupported;
    }


    public FinAuthenticateResult InitPassphrase(string sUserName,
      string sPassphrase)
    {
      // Not supported: file has no separate admin passphrases
      throw new NotSupportedException();
    }


    /// <summary>
    /// Checks the old passphrase through Authenticate, then re-encrypts both user private exponents
    /// under the key derived from the new one and writes the file. Bank keys need no change because
    /// their slots hold no encrypted part.
    /// </summary>
    public FinAuthenticateResult ChangePassphrase(string sUserName,
      string sOldPassphrase, string sNewPassphrase)
    {
      if(sOldPassphrase == null || sNewPassphrase == null)
        throw new ArgumentNullException();

      // Only the Selected state is accepted. A successful Authenticate leaves the instance
      // Authenticated, so Cancel must run before the passphrase can be changed again.
      if(this.State != FinSecurityMediaState.Selected)
        throw new InvalidOperationException();

      FinAuthenticateResult nResult = Authenticate(sUserName, sOldPassphrase);
      if(nResult == FinAuthenticateResult.Success)
      {
        m_vbPassKey = _DeriveKey(sNewPassphrase);

        // _InsertKey with a null key just clears the slot, so a missing user key stays empty.
        _InsertKey(m_aUserCipheringKey, RDHFILE_USERCIPKEY_OFFSET, m_vbPassKey);
        _InsertKey(m_aUserSignatureKey, RDHFILE_USERSIGKEY_OFFSET, m_vbPassKey);

        _WriteFile(m_sFileName, m_vbFileContent);
      }

      return nResult;
    }


    /// <summary>
    /// Drops the pass key and the decrypted keys but keeps the file image and the contact fields.
    /// It returns to Selected, so Authenticate or ChangePassphrase can follow without reading the
    /// file again.
    /// </summary>
    public void Cancel()
    {
      if(this.State != FinSecurityMediaState.Selected &&
        this.State != FinSecurityMediaState.Authenticated)
        throw new InvalidOperationException();

      // Forget internal key secrets
      m_vbPassKey = null;

      m_aUserSignatureKey = null;
      m_aUserCipheringKey = null;
      m_aBankSignatureKey = null;
      m_aBankCipheringKey = null;

      m_nState = FinSecurityMediaState.Selected;
    }


    /// <summary>
    /// Resets every field to its initial value and returns to the Null state; Select calls it
    /// first, and Create needs it before an instance is reused.
    /// </summary>
    public void Release()
    {
      m_vbPassKey = null;

      m_sFileName = null;
      m_vbFileContent = null;

      m_sCountryCode = null;
      m_sBankCode = null;
      m_sUserID = null;
      m_sCustomerID = null;
      m_sBankUserID = null;
      m_nCommService = FinCommService.Null;
      m_sCommAddress = null;
      m_sCommAddressSuffix = null;

      m_aUserSignatureKey = null;
      m_aUserCipheringKey = null;
      m_aBankSignatureKey = null;
      m_aBankCipheringKey = null;

      m_nState = FinSecurityMediaState.Null;
    }


    public FinContact CreateContact()
    {
      return new FinContact(this);
    }

    /// <summary>
    /// Needs only Selected, since Select already parsed the contact fields. The customer ID goes
    /// into the contact's DefaultCustID entry, the same key StoreContact reads back.
    /// </summary>
    public FinContact ObtainContact(Int32 nContactIndex)
    {
      if(nContactIndex != 0)
        throw new ArgumentOutOfRangeException();

      if(this.State == FinSecurityMediaState.Null)
        throw new InvalidOperationException();

      FinContact aContact = this.CreateContact();

      aContact.CountryCode = m_sCountryCode;
      aContact.BankCode = m_sBankCode;
      aContact.UserID = m_sUserID;
      aContact["DefaultCustID"] = m_sCustomerID;
      aContact.SetCommService(m_nCommService,
        m_sCommAddress, m_sCommAddressSuffix);

      return aContact;
    }

    /// <summary>
    /// Updates the in-memory fields and the contact block, then writes the whole file. The bank
    /// user ID is not touched here; StoreKey writes it.
    /// </summary>
    public void StoreContact(Int32 nContactIndex, FinContact aContact)
    {
      if(nContactIndex != 0)
        throw new ArgumentOutOfRangeException();

      if(aContact == null)
        throw new ArgumentNullException();

      if(this.State != FinSecurityMediaState.Authenticated)
        throw new InvalidOperationException();

      // Store internally
      m_sCountryCode = aContact.CountryCode;
      m_sBankCode = aContact.BankCode;
      m_sUserID = aContact.UserID;
      m_sCustomerID = aContact["DefaultCustID"];
      m_nCommService = aContact.CommService;
      m_sCommAddress = aContact.CommAddress;
      m_sCommAddressSuffix = aContact.CommAddressSuffix;

      // Write to file
      _InsertField(RDHFILE_COUNTRYCODE_OFFSET, RDHFILE_COUNTRYCODE_LENGTH,
        m_sCountryCode);
      _InsertField(RDHFILE_BANKCODE_OFFSET, RDHFILE_BANKCODE_LENGTH,
        m_sBankCode);
      _InsertField(RDHFILE_USERID_OFFSET, RDHFILE_USERID_LENGTH,
        m_sUserID);
      _InsertField(RDHFILE_CUSTOMERID_OFFSET, RDHFILE_CUSTOMERID_LENGTH,
        m_sCustomerID);
      // The enum is written as its decimal number; for example 2 becomes "2" followed by a zero
      // byte, which Select parses back with Int32.Parse.
      _InsertField(RDHFILE_COMMSERVICE_OFFSET, RDHFILE_COMMSERVICE_LENGTH,
        ((Int32) m_nCommService).ToString());
      _InsertField(RDHFILE_COMMADDRESS_OFFSET, RDHFILE_COMMADDRESS_LENGTH,
        m_sCommAddress);
      _InsertField(RDHFILE_COMMSUFFIX_OFFSET, RDHFILE_COMMSUFFIX_LENGTH,
        m_sCommAddressSuffix);

      m_vbFileContent[RDHFILE_STATUS_OFFSET] = 0x02;

      _WriteFile(m_sFileName, m_vbFileContent);
    }

    /// <summary>
    /// Zeroes the whole 1150-byte contact block from offset 8, which also clears the status byte
    /// and the bank user ID field, then writes the file. The key slots are left in place.
    /// </summary>
    public void EraseContact(Int32 nContactIndex)
    {
      if(nContactIndex != 0)
        throw new ArgumentOutOfRangeException();

      if(this.State != FinSecurityMediaState.Authenticated)
        throw new InvalidOperationException();

      // Delete from internals
      m_sCountryCode = null;
      m_sBankCode = null;
      m_sUserID = null;
      m_sCustomerID = null;
      m_nCommService = FinCommService.Null;
      m_sCommAddress = null;
      m_sCommAddressSuffix = null;

      // Delete from file content
      Array.Clear(m_vbFileContent, RDHFILE_CONTACT_OFFSET, RDHFILE_CONTACT_LENGTH);

      _WriteFile(m_sFileName, m_vbFileContent);
    }


    /// <summary>
    /// Only the key type picks the result; the contact, number and version are ignored. The result
    /// is null when that slot was empty in the file or has been erased. The authentication and
    /// signature types share the one user signature slot.
    /// </summary>
    public FinSecureKey ObtainKey(FinContact aContact,
      FinSecureKeyType nKeyType, Int32 nKeyNumber, Int32 nKeyVersion)
    {
      if(this.State != FinSecurityMediaState.Authenticated)
        throw new InvalidOperationException();

      switch(nKeyType)
      {
        case FinSecureKeyType.UserAuthenticationKey:
        case FinSecureKeyType.UserSignatureKey:
          return m_aUserSignatureKey;
        case FinSecureKeyType.UserCipheringKey:
          return m_aUserCipheringKey;
        case FinSecureKeyType.BankAuthenticationKey:
          return m_aBankSignatureKey;
        case FinSecureKeyType.BankCipheringKey:
          return m_aBankCipheringKey;
      }

      throw new ArgumentOutOfRangeException();
    }

    /// <summary>
    /// Accepts only bank keys, which are stored with a null pass key and so without a private
    /// exponent. The key's UserID replaces the bank user ID in the contact block, so storing the
    /// second bank key overwrites the ID written for the first.
    /// </summary>
    public void StoreKey(FinContact aContact, FinSecureKey aKey)
    {
      if(aContact == null || aKey == null)
        throw new ArgumentNullException();
      if(aKey.KeyType != FinSecureKeyType.BankAuthenticationKey &&
        aKey.KeyType != FinSecureKeyType.BankCipheringKey)
        throw new ArgumentException();
      
      if(this.State != FinSecurityMediaState.Authenticated)
        throw new InvalidOperationException();

      // Store the bank user ID
      m_sBankUserID = aKey.UserID;
      _InsertField(RDHFILE_BANKUSERID_OFFSET, RDHFILE_BANKUSERID_LENGTH,
        m_sBankUserID);

      // Store the key
      switch(aKey.KeyType)
      {
        case FinSecureKeyType.BankAuthenticationKey:
          m_aBankSignatureKey = aKey;
          _InsertKey(aKey, RDHFILE_BANKSIGKEY_OFFSET, null);
          break;
        case FinSecureKeyType.BankCipheringKey:
          m_aBankCipheringKey = aKey;
          _InsertKey(aKey, RDHFILE_BANKCIPKEY_OFFSET, null);
          break;
      }

      _WriteFile(m_sFileName, m_vbFileContent);
    }


    /// <summary>
    /// Only user keys are generated here. Number and version range from 0 to 998, which keeps their
    /// decimal text within the 3-character slot fields. The new key is marked New, which the file
    /// stores with the same status byte as Passive, and its private exponent is encrypted with the
    /// pass key derived in Create or Authenticate.
    /// </summary>
    public FinSecureKey GenerateKey(FinContact aContact,
      FinSecureKeyType nKeyType, Int32 nKeyLength,
      Int32 nKeyNumber, Int32 nKeyVersion)
    {
      if(aContact == null)
        throw new ArgumentNullException();
      if(nKeyLength != FinSecurityMediaRDH.RDHFILE_KEYMODULUS_LENGTH ||
        nKeyNumber < 0 || nKeyNumber > 998 ||
        nKeyVersion < 0 || nKeyVersion > 998)
        throw new ArgumentOutOfRangeException();
      if(nKeyType != FinSecureKeyType.UserCipheringKey &&
        nKeyType != FinSecureKeyType.UserAuthenticationKey)
        throw new ArgumentException();
      
      if(this.State != FinSecurityMediaState.Authenticated)
        throw new InvalidOperationException();

      // Create a new key
      FinSecureKey aKey = FinSecureKey.Generate(nKeyLength);
      aKey.KeyType = nKeyType;
      aKey.KeyState = FinSecureKeyState.New;
      aKey.KeyID = (Int32) nKeyType;
      aKey.KeyVersion = nKeyVersion;
      aKey.KeyNumber = nKeyNumber;
      aKey.CountryCode = aContact.CountryCode;
      aKey.BankCode = aContact.BankCode;
      aKey.UserID = aContact.UserID;

      // Write key into file content
      switch(nKeyType)
      {
        case FinSecureKeyType.UserCipheringKey:
          m_aUserCipheringKey = aKey;
          _InsertKey(aKey, RDHFILE_USERCIPKEY_OFFSET, m_vbPassKey);
          break;
        case FinSecureKeyType.UserAuthenticationKey:
          m_aUserSignatureKey = aKey;
          _InsertKey(aKey, RDHFILE_USERSIGKEY_OFFSET, m_vbPassKey);
          break;
      }

      _WriteFile(m_sFileName, m_vbFileContent);

      return aKey;
    }


    /// <summary>
    /// Clears the key's whole 200-byte slot through _SetKeyStatus with Null, so the zero status
    /// byte makes _ExtractKey report no key on the next Authenticate. The contact argument is not
    /// used.
    /// </summary>
    public void EraseKey(FinContact aContact, FinSecureKey aKey)
    {
      if(aKey == null)
        throw new ArgumentNullException();
      
      if(this.State != FinSecurityMediaState.Authenticated)
        throw new InvalidOperationException();

      switch(aKey.KeyType)
      {
        case FinSecureKeyType.UserAuthenticationKey:
        case FinSecureKeyType.UserSignatureKey:
          m_aUserSignatureKey = null;
          _SetKeyStatus(RDHFILE_USERSIGKEY_OFFSET, FinSecureKeyState.Null);
          break;
        case FinSecureKeyType.UserCipheringKey:
          m_aUserCipheringKey = null;
          _SetKeyStatus(RDHFILE_USERCIPKEY_OFFSET, FinSecureKeyState.Null);
          break;
        case FinSecureKeyType.BankAuthenticationKey:
          m_aBankSignatureKey = null;
          _SetKeyStatus(RDHFILE_BANKSIGKEY_OFFSET, FinSecureKeyState.Null);
          break;
        case FinSecureKeyType.BankCipheringKey:
          m_aBankCipheringKey = null;
          _SetKeyStatus(RDHFILE_BANKCIPKEY_OFFSET, FinSecureKeyState.Null);
          break;
        default:
          throw new ArgumentException();
      }

      _WriteFile(m_sFileName, m_vbFileContent);
    }


    /// <summary>
    /// Moves a key only forward in FinSecureKeyState order and never below Passive. A target lower
    /// than the current state throws InvalidOperationException, and an equal one returns without
    /// writing.
    /// </summary>
    public void ElevateKey(FinContact aContact, FinSecureKey aKey,
      FinSecureKeyState nNewKeyState)
    {
      if(aKey == null)
        throw new ArgumentNullException();
      if(aKey.KeyState == FinSecureKeyState.Null ||
        nNewKeyState < FinSecureKeyState.Passive)
        throw new ArgumentException();
      
      if(nNewKeyState < aKey.KeyState ||
        this.State != FinSecurityMediaState.Authenticated)
        throw new InvalidOperationException();

      // Nothing to do?
      if(aKey.KeyState == nNewKeyState)
        return;

      _SetKeyStatus(aKey, nNewKeyState);

      _WriteFile(m_sFileName, m_vbFileContent);
    }


    /// <summary>
    /// Sends bank keys back to Passive and user keys back to New. The file stores both as the
    /// passive status byte, so only the in-memory KeyState differs.
    /// </summary>
    public void ResetKey(FinContact aContact, FinSecureKey aKey)
    {
      if(aKey == null)
        throw new ArgumentNullException();
      if(aKey.KeyState == FinSecureKeyState.Null)
        throw new ArgumentException();
      
      if(this.State != FinSecurityMediaState.Authenticated)
        throw new InvalidOperationException();

      FinSecureKeyState nNewKeyState;
      if(aKey.KeyType == FinSecureKeyType.BankAuthenticationKey ||
        aKey.KeyType == FinSecureKeyType.BankCipheringKey)
        nNewKeyState = FinSecureKeyState.Passive;
      else
        nNewKeyState = FinSecureKeyState.New;

      // Nothing to do?
      if(aKey.KeyState == nNewKeyState)
        return;

      _SetKeyStatus(aKey, nNewKeyState);

      _WriteFile(m_sFileName, m_vbFileContent);
    }


    /// <summary>
    /// Signing and the three methods below use only the passed key; they ignore the contact and do
    /// not check the media state.
    /// </summary>
    public byte[] SignHash(FinContact aContact, FinSecureKey aKey,
      FinOperationMode nOpMode, FinHash nHash, byte[] vbHash)
    {
      // Use the given RSA key
      return aKey.SignHash(nOpMode, nHash, vbHash);
    }

    public bool Verify(FinContact aContact, FinSecureKey aKey,
      FinOperationMode nOpMode, FinHash nHash, byte[] vbHash,
      byte[] vbSignature)
    {
      // Use the given RSA key
      return aKey.Verify(nOpMode, nHash, vbHash, vbSignature);
    }


    public byte[] Encrypt(FinContact aContact, FinSecureKey aKey,
      FinOperationMode nOpMode, byte[] vbData)
    {
      // Use the given RSA key
      return aKey.Encrypt(nOpMode, vbData);
    }

    public byte[] Decrypt(FinContact aContact, FinSecureKey aKey,
      FinOperationMode nOpMode, byte[] vbCrypt)
    {
      // Use the given RSA key
      return aKey.Decrypt(nOpMode, vbCrypt);
    }


    /// <summary>
    /// Matches the single version 1 listed in SecurityProcVersions.
    /// </summary>
    public Int32 GetSecurityProcVersionSet(FinContact aContact)
    {
      return 0x01;
    }

    #endregion
    #region Private methods

    /// <summary>
    /// Reads at most 2358 bytes, so any bytes past the layout are not read. A shorter file or a
    /// cookie that differs gives null. Exceptions from opening the file reach the caller.
    /// </summary>
    private byte[] _ReadFile(string sFilename)
    {
      int cbRead;

      // Read the file into memory
      byte[] vbFileContent = new byte[FinSecurityMediaRDH.RDHFILE_LENGTH];
      using(FileStream aFile = File.OpenRead(sFilename))
      {
        cbRead = aFile.Read(vbFileContent, 0, FinSecurityMediaRDH.RDHFILE_LENGTH);
        aFile.Close();
      }

      if(cbRead != FinSecurityMediaRDH.RDHFILE_LENGTH)
        return null;

      // Check the cookie
      string sCookie = g_aEncoding.GetString(vbFileContent, 0, FinSecurityMediaRDH.RDHFILE_COOKIE_LENGTH);
      if(sCookie != FinSecurityMediaRDH.RDHFILE_COOKIE)
        return null;

      return vbFileContent;
    }

    /// <summary>
    /// File.Create truncates or creates the file, and exactly RDHFILE_LENGTH bytes are written, so
    /// the buffer must be a full image.
    /// </summary>
    private void _WriteFile(string sFileName, byte[] vbFileContent)
    {
      // Save the info in the file
      using(FileStream sFile = File.Create(sFileName))
      {
        sFile.Write(vbFileContent, 0, FinSecurityMediaRDH.RDHFILE_LENGTH);
        sFile.Close();
      }
    }

    /// <summary>
    /// Hashes the code page 1252 bytes of the passphrase with RIPEMD-160, giving 20 bytes, and
    /// builds a 16-byte key from hash bytes 2..9 and 11..18; bytes 0, 1, 10 and 19 are not used.
    /// The result goes through MakeOddParity before use. The same passphrase always gives the same
    /// key, which lets Authenticate decrypt what Create, GenerateKey or ChangePassphrase encrypted.
    /// </summary>
    private byte[] _DeriveKey(string sPassphrase)
    {
      Galvira.Crypto.CryRipeMD160 aPassHash =
        new Galvira.Crypto.CryRipeMD160();
      byte[] vbPassphrase = g_aEncoding.GetBytes(sPassphrase);
      aPassHash.Initialize();
      aPassHash.HashCore(vbPassphrase);
      byte[] vbHash = aPassHash.HashFinal();

      byte[] vbPassKey = new byte[16];
      // Example: at i = 0, hash[2] goes to key[0] and hash[11] to key[8]; at i = 7, hash[9] goes
      // to key[7] and hash[18] to key[15].
      for(int i = 0; i < 8; i++)
      {
        vbPassKey[i + 0] = vbHash[i + 2];
        vbPassKey[i + 8] = vbHash[i + 11];
      }
      Galvira.Crypto.CryTrippleDES.MakeOddParity(vbPassKey);
      return vbPassKey;
    }

    /// <summary>
    /// Transforms the buffer in place in 8-byte blocks. The loop bound is the modulus length, which
    /// equals the exponent length, so 96 bytes give 12 blocks. fEncrypt selects the direction
    /// passed to Initialize.
    /// </summary>
    private static void _EncryptDecrypt(byte[] vbPassKey, byte[] vbData,
      bool fEncrypt)
    {
      Galvira.Crypto.CryTrippleDES aDes =
        new Galvira.Crypto.CryTrippleDES(vbPassKey.Length);
      aDes.Initialize(vbPassKey, fEncrypt);
      for(int i = 0; i < FinSecurityMediaRDH.RDHFILE_KEYMODULUS_LENGTH; i += 8)
        aDes.CryptBlock(vbData, i, vbData, i);
    }

    /// <summary>
    /// Reads one 200-byte key slot. A zero status byte means no key; otherwise the modulus is
    /// copied, the exponent is copied and decrypted only when a pass key is given, and number and
    /// version come from their 3-character text fields. A missing or non-numeric number or version
    /// drops the whole key. Status 0x10 gives Active and any other nonzero byte gives Passive, so a
    /// key saved as New reads back as Passive.
    /// </summary>
    private FinSecureKey _ExtractKey(int nKeyOffset, byte[] vbPassKey)
    {
      byte[] vbModulus = null;
      byte[] vbExponent = null;

      int nKeyNumber = 0;
      int nKeyVersion = 0;

      // Check the key status field
      byte nKeyStatus = m_vbFileContent[nKeyOffset];
      if(nKeyStatus == 0x00) // nicht vorhanden / not existent
        return null;

      // Extract key modulus
      vbModulus = new byte[FinSecurityMediaRDH.RDHFILE_KEYMODULUS_LENGTH];
      Buffer.BlockCopy(m_vbFileContent, nKeyOffset + FinSecurityMediaRDH.RDHFILE_KEYMODULUS_OFFSET,
        vbModulus, 0, FinSecurityMediaRDH.RDHFILE_KEYMODULUS_LENGTH);

      // Decrypt and extract key exponent
      if(vbPassKey != null)
      {
        vbExponent = new byte[FinSecurityMediaRDH.RDHFILE_KEYEXPONENT_LENGTH];
        Buffer.BlockCopy(m_vbFileContent, nKeyOffset + FinSecurityMediaRDH.RDHFILE_KEYEXPONENT_OFFSET,
          vbExponent, 0, FinSecurityMediaRDH.RDHFILE_KEYEXPONENT_LENGTH);

        _EncryptDecrypt(vbPassKey, vbExponent, false);
      }

      // Extract key number and version
      string sKeyNumber = _ExtractField(nKeyOffset + FinSecurityMediaRDH.RDHFILE_KEYNUMBER_OFFSET, FinSecurityMediaRDH.RDHFILE_KEYNUMBER_LENGTH);
      string sKeyVersion = _ExtractField(nKeyOffset + FinSecurityMediaRDH.RDHFILE_KEYVERSION_OFFSET, FinSecurityMediaRDH.RDHFILE_KEYVERSION_LENGTH);
      if(sKeyNumber == null || sKeyVersion == null)
        return null;
      // Only FormatException is caught; three characters cannot hold a number that overflows
      // Int32.
      try
      {
        nKeyNumber = Int32.Parse(sKeyNumber);
        nKeyVersion = Int32.Parse(sKeyVersion);
      }
      catch(FormatException)
      {
        return null;
      }

      // Create a secure key
      FinSecureKey aKey = new FinSecureKey(vbModulus, vbExponent);
      aKey.KeyState = (nKeyStatus == 0x10) ? FinSecureKeyState.Active : FinSecureKeyState.Passive;
      aKey.KeyNumber = nKeyNumber;
      aKey.KeyVersion = nKeyVersion;
      aKey.CountryCode = m_sCountryCode;
      aKey.BankCode = m_sBankCode;
      
      return aKey;
    }

    /// <summary>
    /// Clears the slot first, so a null key leaves it empty and no bytes of an earlier key survive.
    /// The type byte is the first character of KeyTypeLetter, number and version are written as
    /// decimal text, and the modulus is copied from the key. The private exponent is stored,
    /// encrypted, only when a pass key is given; bank keys get null and keep zero bytes there.
    /// </summary>
    private void _InsertKey(FinSecureKey aKey, int nKeyOffset, byte[] vbPassKey)
    {
      Array.Clear(m_vbFileContent, nKeyOffset, FinSecurityMediaRDH.RDHFILE_KEY_LENGTH);

      if(aKey != null)
      {
        _SetKeyStatus(nKeyOffset, aKey.KeyState);
        
        m_vbFileContent[nKeyOffset + FinSecurityMediaRDH.RDHFILE_KEYTYPE_OFFSET] = (byte) aKey.KeyTypeLetter[0];
        _InsertField(nKeyOffset + FinSecurityMediaRDH.RDHFILE_KEYNUMBER_OFFSET, FinSecurityMediaRDH.RDHFILE_KEYNUMBER_LENGTH, aKey.KeyNumber.ToString());
        _InsertField(nKeyOffset + FinSecurityMediaRDH.RDHFILE_KEYVERSION_OFFSET, FinSecurityMediaRDH.RDHFILE_KEYVERSION_LENGTH, aKey.KeyVersion.ToString());

        aKey.GetPublicModulus(m_vbFileContent, nKeyOffset + FinSecurityMediaRDH.RDHFILE_KEYMODULUS_OFFSET, FinSecurityMediaRDH.RDHFILE_KEYMODULUS_LENGTH);

        if(vbPassKey != null)
        {
          byte[] vbExponent = new byte[FinSecurityMediaRDH.RDHFILE_KEYEXPONENT_LENGTH];
          aKey.GetPrivateExponent(vbExponent, 0, FinSecurityMediaRDH.RDHFILE_KEYEXPONENT_LENGTH);
          _EncryptDecrypt(vbPassKey, vbExponent, true);
          Buffer.BlockCopy(vbExponent, 0, m_vbFileContent, nKeyOffset + FinSecurityMediaRDH.RDHFILE_KEYEXPONENT_OFFSET, FinSecurityMediaRDH.RDHFILE_KEYEXPONENT_LENGTH);
          _EncryptDecrypt(vbPassKey, vbExponent, false);
        }
      }
    }

    /// <summary>
    /// Null erases the entire slot rather than just the status byte. New and Passive share status
    /// 0x07 and Active uses 0x10, the two nonzero values _ExtractKey tells apart. Other states
    /// leave the byte as it is.
    /// </summary>
    private void _SetKeyStatus(int nKeyOffset, FinSecureKeyState nKeyState)
    {
      switch(nKeyState)
      {
        case FinSecureKeyState.Null:
          // Erase the key from the file
          Array.Clear(m_vbFileContent, nKeyOffset, FinSecurityMediaRDH.RDHFILE_KEY_LENGTH);
          break;
        case FinSecureKeyState.New:
        case FinSecureKeyState.Passive:
          m_vbFileContent[nKeyOffset + FinSecurityMediaRDH.RDHFILE_KEYSTATUS_OFFSET] = 0x07; // passiv
          break;
        case FinSecureKeyState.Active:
          m_vbFileContent[nKeyOffset + FinSecurityMediaRDH.RDHFILE_KEYSTATUS_OFFSET] = 0x10; // aktiv
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Updates the key object and then the matching slot in the image; the caller writes the file.
    /// A key type not in the switch changes only the object.
    /// </summary>
    private void _SetKeyStatus(FinSecureKey aKey, FinSecureKeyState nNewKeyState)
    {
      aKey.KeyState = nNewKeyState;

      switch(aKey.KeyType)
      {
        case FinSecureKeyType.UserAuthenticationKey:
        case FinSecureKeyType.UserSignatureKey:
          _SetKeyStatus(RDHFILE_USERSIGKEY_OFFSET, nNewKeyState);
          break;
        case FinSecureKeyType.UserCipheringKey:
          _SetKeyStatus(RDHFILE_USERCIPKEY_OFFSET, nNewKeyState);
          break;
        case FinSecureKeyType.BankAuthenticationKey:
          _SetKeyStatus(RDHFILE_BANKSIGKEY_OFFSET, nNewKeyState);
          break;
        case FinSecureKeyType.BankCipheringKey:
          _SetKeyStatus(RDHFILE_BANKCIPKEY_OFFSET, nNewKeyState);
          break;
      }
    }

    /// <summary>
    /// Decodes the range with code page 1252 and trims trailing spaces and zero bytes, so an
    /// all-zero or blank field yields null. For example, "123" followed by zeros gives "123".
    /// </summary>
    private string _ExtractField(int nOffset, int nLength)
    {
      string sValue = g_aEncoding.GetString(m_vbFileContent, nOffset, nLength);
      sValue = sValue.TrimEnd(' ', '\0');
      return (sValue.Length > 0) ? sValue : null;
    }

    /// <summary>
    /// Zero-fills the field, then writes the value's code page 1252 bytes from its start; a null
    /// value leaves the field all zeros. One byte per character is written without truncation, so a
    /// value must not be longer than nLength.
    /// </summary>
    private void _InsertField(int nOffset, int nLength, string sValue)
    {
      Array.Clear(m_vbFileContent, nOffset, nLength);
      if(sValue != null)
        g_aEncoding.GetBytes(sValue, 0, sValue.Length, m_vbFileContent, nOffset);
    }


    #endregion
    #region Private fields

#region RDH file constants

    // Overall file layout
    //   Offset 0x0000: File cookie
    //   Offset 0x0008: Contact data
    //   Offset 0x0486: User keys
    //   Offset 0x07A6: Bank keys
    //   Total: 0x0936

    // File cookie
    private const int RDHFILE_COOKIE_OFFSET = 0x0000;
    /// <summary>
    /// The cookie fills bytes 0..7; Create writes it and _ReadFile compares it.
    /// </summary>
    private const int RDHFILE_COOKIE_LENGTH = 8;
    private const string RDHFILE_COOKIE = "DDRDH210";

    // Contact data (store as plain text)
    private const int RDHFILE_CONTACT_OFFSET = RDHFILE_COOKIE_OFFSET + RDHFILE_COOKIE_LENGTH;
    /// <summary>
    /// The blocks follow one another. Contact data takes bytes 8..1157 and the user signature key
    /// starts at 1158, the user ciphering key at 1358, and two further slots at 1558 and 1758. The
    /// bank signature key starts at 1958 and the bank ciphering key at 2158, which gives 2358 bytes
    /// in all.
    /// </summary>
    private const int RDHFILE_CONTACT_LENGTH = 1150;
    private const int RDHFILE_USERSIGKEY_OFFSET = RDHFILE_CONTACT_OFFSET + RDHFILE_CONTACT_LENGTH;
    private const int RDHFILE_USERSIGKEY_LENGTH = 200;
    private const int RDHFILE_USERCIPKEY_OFFSET = RDHFILE_USERSIGKEY_OFFSET + RDHFILE_USERSIGKEY_LENGTH;
    private const int RDHFILE_USERCIPKEY_LENGTH = 200;
    private const int RDHFILE_TEMPSIGKEY_OFFSET = RDHFILE_USERCIPKEY_OFFSET + RDHFILE_USERCIPKEY_LENGTH;
    private const int RDHFILE_TEMPSIGKEY_LENGTH = 200;
    private const int RDHFILE_TEMPCIPKEY_OFFSET = RDHFILE_TEMPSIGKEY_OFFSET + RDHFILE_TEMPSIGKEY_LENGTH;
    private const int RDHFILE_TEMPCIPKEY_LENGTH = 200;
    private const int RDHFILE_BANKSIGKEY_OFFSET = RDHFILE_TEMPCIPKEY_OFFSET + RDHFILE_TEMPCIPKEY_LENGTH;
    private const int RDHFILE_BANKSIGKEY_LENGTH = 200;
    private const int RDHFILE_BANKCIPKEY_OFFSET = RDHFILE_BANKSIGKEY_OFFSET + RDHFILE_BANKSIGKEY_LENGTH;
    private const int RDHFILE_BANKCIPKEY_LENGTH = 200;
    private const int RDHFILE_LENGTH = RDHFILE_BANKCIPKEY_OFFSET + RDHFILE_BANKCIPKEY_LENGTH;

    // Offsets of contact fields
    private const int RDHFILE_STATUS_OFFSET = RDHFILE_CONTACT_OFFSET + 0x0000;
    /// <summary>
    /// Contact field offsets are relative to the block start at 8 and packed end to end. Status
    /// takes 1 byte and the country code 3, then come bank code 30 at 0x04, user ID 30 at 0x22,
    /// customer ID 30 at 0x40 and bank user ID 30 at 0x5E. Service 2 at 0x7C, address 512 at 0x7E
    /// and suffix 512 at 0x27E end the block exactly at 1150.
    /// </summary>
    private const int RDHFILE_STATUS_LENGTH = 1;
    private const int RDHFILE_COUNTRYCODE_OFFSET = RDHFILE_CONTACT_OFFSET + 0x0001;
    private const int RDHFILE_COUNTRYCODE_LENGTH = 3;
    private const int RDHFILE_BANKCODE_OFFSET = RDHFILE_CONTACT_OFFSET + 0x0004;
    private const int RDHFILE_BANKCODE_LENGTH = 30;
    private const int RDHFILE_USERID_OFFSET = RDHFILE_CONTACT_OFFSET + 0x0022;
    private const int RDHFILE_USERID_LENGTH = 30;
    private const int RDHFILE_CUSTOMERID_OFFSET = RDHFILE_CONTACT_OFFSET + 0x0040;
    private const int RDHFILE_CUSTOMERID_LENGTH = 30;
    private const int RDHFILE_BANKUSERID_OFFSET = RDHFILE_CONTACT_OFFSET + 0x005e;
    private const int RDHFILE_BANKUSERID_LENGTH = 30;
    private const int RDHFILE_COMMSERVICE_OFFSET = RDHFILE_CONTACT_OFFSET + 0x007C;
    private const int RDHFILE_COMMSERVICE_LENGTH = 2;
    private const int RDHFILE_COMMADDRESS_OFFSET = RDHFILE_CONTACT_OFFSET + 0x007E;
    private const int RDHFILE_COMMADDRESS_LENGTH = 512;
    private const int RDHFILE_COMMSUFFIX_OFFSET = RDHFILE_CONTACT_OFFSET + 0x027E;
    private const int RDHFILE_COMMSUFFIX_LENGTH = 512;

    // Offsets of key fields
    private const int RDHFILE_KEYSTATUS_OFFSET = 0;
    /// <summary>
    /// Key field offsets are relative to a slot start. Status and type letter come first, then a
    /// 3-character number and a 3-character version. The 96-byte modulus sits at 8 and the 96-byte
    /// exponent at 104, which makes 200 bytes, the size of each slot.
    /// </summary>
    private const int RDHFILE_KEYSTATUS_LENGTH = 1;
    private const int RDHFILE_KEYTYPE_OFFSET = 1;
    private const int RDHFILE_KEYTYPE_LENGTH = 1;
    private const int RDHFILE_KEYNUMBER_OFFSET = 2;
    private const int RDHFILE_KEYNUMBER_LENGTH = 3;
    private const int RDHFILE_KEYVERSION_OFFSET = 5;
    private const int RDHFILE_KEYVERSION_LENGTH = 3;
    private const int RDHFILE_KEYMODULUS_OFFSET = 8;
    private const int RDHFILE_KEYMODULUS_LENGTH = 96;
    private const int RDHFILE_KEYEXPONENT_OFFSET = RDHFILE_KEYMODULUS_OFFSET + RDHFILE_KEYMODULUS_LENGTH;
    private const int RDHFILE_KEYEXPONENT_LENGTH = 96;
    private const int RDHFILE_KEY_LENGTH = RDHFILE_KEYEXPONENT_OFFSET + RDHFILE_KEYEXPONENT_LENGTH;

#endregion

    /// <summary>
    /// Set only by Create, Select, Authenticate, Cancel and Release; the methods that write the
    /// file check it first.
    /// </summary>
    private FinSecurityMediaState m_nState;
    private string m_sFileName;
    /// <summary>
    /// The whole file image, which the helpers edit in place and _WriteFile saves as a unit; null
    /// while the state is Null.
    /// </summary>
    private byte[] m_vbFileContent;

    private string m_sCountryCode;
    private string m_sBankCode;
    private string m_sUserID;
    private string m_sCustomerID;
    private string m_sBankUserID;
    private FinCommService m_nCommService;
    private string m_sCommAddress;
    private string m_sCommAddressSuffix;

    private FinSecureKey m_aUserSignatureKey;
    private FinSecureKey m_aUserCipheringKey;
    private FinSecureKey m_aBankSignatureKey;
    private FinSecureKey m_aBankCipheringKey;

    /// <summary>
    /// The 16-byte key derived from the passphrase, which encrypts and decrypts the user private
    /// exponents; Cancel and Release clear it.
    /// </summary>
    private byte[] m_vbPassKey;
    /// <summary>
    /// Code page 1252 maps each character to one byte, so a string's length equals its byte count
    /// in the fixed-width fields.
    /// </summary>
    private static System.Text.Encoding g_aEncoding =
      System.Text.Encoding.GetEncoding(1252);

    #endregion
  }

  #endregion
}
