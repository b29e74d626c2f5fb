/*
 * Card backend for one family of FinTS smart cards, holding up to five bank contacts. On card
 * selection it reads an ID and a user key log and opens the card application; after a successful
 * PIN check it loads the user's authentication and ciphering keys and their certificates. Each
 * contact lives in one record of a bank file whose fixed byte layout is given by the BNK_
 * constants; records are cached per contact and every write goes through the cache to the card.
 * Public bank keys are stored in a separate binary file in 154-byte slots, two slots per contact.
 * Signing keeps a signature counter on the card in step with the key object.
 */
using System;
using System.Windows.Forms;

using Galvira.Crypto;
using Galvira.SmartCard;

using Xenocode.Client.Attributes;

namespace Galvira.FinTS
{
  /// <summary>
  /// Implementation für Cards with VR-Networld Software Version 1.x.
  /// </summary>
  [RenameSymbol(false)]
  public class FinSecurityMediaVRN : FinSecurityMediaSmartCard
  {
    /// <summary>
    /// Also fixes the size of the record cache and therefore the valid record numbers 1 to 5.
    /// </summary>
    private const int MAXCONTACTCAPACITY = 5;
    private const int FID_EF_GDO = 12034;
    private const int FID_EF_KEY_LOG = 40962;
    private const int FID_EF_SEQ = 42497;
    private const int FID_EF_BNK = 42499;
    private const int FID_EF_ZERT_SIG = 49153;
    private const int FID_EF_ZERT_CHIF = 49921;
    private const int FID_IPF = 45824;
    /// <summary>
    /// Layout of one bank record: fixed-width text fields and single status bytes at the offsets
    /// below; shorter records lack the trailing fields, which is why BankUserID needs 124 bytes (94
    /// + 30) and CustID 200 bytes (170 + 30).
    /// </summary>
    private const int BNK_COUNTRYCODE_OFFSET = 0;
    private const int BNK_COUNTRYCODE_LENGTH = 3;
    private const int BNK_BANKCODE_OFFSET = 3;
    private const int BNK_BANKCODE_LENGTH = 30;
    private const int BNK_USERID_OFFSET = 33;
    private const int BNK_USERID_LENGTH = 30;
    private const int BNK_COMMSERVICE_OFFSET = 63;
    private const int BNK_COMMSERVICE_LENGTH = 1;
    private const int BNK_COMMADDRESS_OFFSET = 64;
    private const int BNK_COMMADDRESS_LENGTH = 28;
    private const int BNK_COMMSUFFIX_OFFSET = 92;
    private const int BNK_COMMSUFFIX_LENGTH = 2;
    private const int BNK_BANKUSERID_OFFSET = 94;
    private const int BNK_BANKUSERID_LENGTH = 30;
    private const int BNK_CUSTSYSID_OFFSET = 124;
    private const int BNK_CUSTSYSID_LENGTH = 30;
    private const int BNK_USERSIGKEYSTATUS_OFFSET = 154;
    private const int BNK_USERSIGKEYSTATUS_LENGTH = 1;
    private const int BNK_BANKSIGKEYSTATUS_OFFSET = 155;
    private const int BNK_BANKSIGKEYSTATUS_LENGTH = 1;
    private const int BNK_BANKSIGKEYNUM_OFFSET = 156;
    private const int BNK_BANKSIGKEYNUM_LENGTH = 3;
    private const int BNK_BANKSIGKEYVER_OFFSET = 159;
    private const int BNK_BANKSIGKEYVER_LENGTH = 3;
    private const int BNK_USERCIPKEYSTATUS_OFFSET = 162;
    private const int BNK_USERCIPKEYSTATUS_LENGTH = 1;
    private const int BNK_BANKCIPKEYSTATUS_OFFSET = 163;
    private const int BNK_BANKCIPKEYSTATUS_LENGTH = 1;
    private const int BNK_BANKCIPKEYNUM_OFFSET = 164;
    private const int BNK_BANKCIPKEYNUM_LENGTH = 3;
    private const int BNK_BANKCIPKEYVER_OFFSET = 167;
    private const int BNK_BANKCIPKEYVER_LENGTH = 3;
    private const int BNK_CUSTID_OFFSET = 170;
    private const int BNK_CUSTID_LENGTH = 30;
    private const int BNK_MAXLENGTH = 200;
    /// <summary>
    /// Bytes read from the card on selection; OnVerifyPinOK takes key numbers and versions from
    /// fixed positions in it.
    /// </summary>
    private byte[] m_vbUserKeyLog;
    /// <summary>
    /// Filled only by OnVerifyPinOK and cleared on release; _ReadPublicUserKey clones these, so the
    /// PIN must be verified before user keys are read.
    /// </summary>
    private FinSecureKey m_aUserAuthenticationKey;
    private FinSecureKey m_aUserCipheringKey;
    /// <summary>
    /// One slot per contact, indexed by record number minus one; a null slot means the record has
    /// not been read since the card was selected.
    /// </summary>
    private byte[][] m_vvbBnkCache;

    /// <summary>
    /// Default constructor
    /// </summary>
    [EntryPoint]
    public FinSecurityMediaVRN()
    {
      m_vvbBnkCache = new byte[MAXCONTACTCAPACITY][];
    }

    protected override int OnGetContactCapacity() => MAXCONTACTCAPACITY;

    protected override FinSecurityMediaCaps OnGetCapabilities() => FinSecurityMediaCaps.CanStoreContact | FinSecurityMediaCaps.CanStoreBankKeys | FinSecurityMediaCaps.CanUpdateUserKeys | FinSecurityMediaCaps.CanVerifyEncrypt;

    protected override int OnGetPassphraseMaxLength() => 6;

    protected override FinSecurityMediaPassphraseFlags OnGetPassphraseFlags() => FinSecurityMediaPassphraseFlags.Numeric;

    /// <summary>
    /// Sends two commands, keeps the first answer as the card ID and the second (16 bytes) as the
    /// key log, then selects the card application. Any failing step returns null and leaves the
    /// previous key log untouched.
    /// </summary>
    protected override byte[] OnSelectCard(CardExpress aCard)
    {
      CardCommandAPDU aCmdAPDU1 = new CardCommandAPDU((byte) 0, (byte) 176, (byte) 144, (byte) 0, 0);
      CardResponseAPDU cardResponseApdu1 = ((CardPcScTerminalBase) aCard).SendCommand(aCmdAPDU1);
      if (cardResponseApdu1.IsError)
        return null;
      byte[] vbID = cardResponseApdu1.GetData();
      CardCommandAPDU aCmdAPDU2 = new CardCommandAPDU((byte) 0, (byte) 176, (byte) 145, (byte) 1, 16);
      CardResponseAPDU cardResponseApdu2 = ((CardPcScTerminalBase) aCard).SendCommand(aCmdAPDU2);
      if (cardResponseApdu2.IsError)
        return null;
      byte[] vbKeyLog = cardResponseApdu2.GetData();
      CardResponseAPDU cardResponseApdu3 = aCard.SelectApplication(CardHex.ToByteArray("D27600006748420100"));
      if (cardResponseApdu3.IsError)
        return null;
      // Stored only after all three steps succeeded.
      m_vbUserKeyLog = vbKeyLog;
      return vbID;
    }

    /// <summary>
    /// Drops everything tied to the card so that a different card never sees stale keys or cached
    /// records.
    /// </summary>
    protected override void OnReleaseCard()
    {
      m_vbUserKeyLog = null;
      m_aUserAuthenticationKey = null;
      m_aUserCipheringKey = null;
      Array.Clear(m_vvbBnkCache, 0, m_vvbBnkCache.Length);
    }

    protected override FinAuthenticateResult OnVerifyPin(string sPin) => VerifyPin(_GetPinControl(), sPin);

    protected override FinAuthenticateResult OnVerifyPinSecure(
      Form aOwner,
      string sHeader,
      string sPrompt)
    {
      return VerifyPinSecure(_GetPinControl(), aOwner, sHeader, sPrompt);
    }

    /// <summary>
    /// Fetches the public parts of keys 1 (authentication) and 6 (ciphering) with the same command,
    /// changing only its data byte between the two calls. Numbers and versions come from the key
    /// log: three bytes at offset 10 and 13 for authentication, at offset 2 and 5 for ciphering.
    /// </summary>
    protected override void OnVerifyPinOK()
    {
      byte[] vbCmdData = new byte[1]{ (byte) 1 };
      CardCommandAPDU aCmdAPDU = new CardCommandAPDU((byte) 128, (byte) 240, (byte) 156, (byte) 0, vbCmdData, 0);
      CardResponseAPDU cardResponseApdu1 = SendCommand(aCmdAPDU);
      m_aUserAuthenticationKey = _CreateKey(cardResponseApdu1.GetData());
      m_aUserAuthenticationKey.KeyType = FinSecureKeyType.UserAuthenticationKey;
      m_aUserAuthenticationKey.KeyVersion = ExtractInteger(m_vbUserKeyLog, 13, 3);
      m_aUserAuthenticationKey.KeyNumber = ExtractInteger(m_vbUserKeyLog, 10, 3);
      vbCmdData[0] = (byte) 6;
      CardResponseAPDU cardResponseApdu2 = SendCommand(aCmdAPDU);
      m_aUserCipheringKey = _CreateKey(cardResponseApdu2.GetData());
      m_aUserCipheringKey.KeyType = FinSecureKeyType.UserCipheringKey;
      m_aUserCipheringKey.KeyVersion = ExtractInteger(m_vbUserKeyLog, 5, 3);
      m_aUserCipheringKey.KeyNumber = ExtractInteger(m_vbUserKeyLog, 2, 3);
      // A certificate is attached only when the file passes the header test in _ReadCert;
      // otherwise the key has none.
      byte[] vbCert1 = _ReadCert(FID_EF_ZERT_SIG);
      if (vbCert1 != null)
      {
        m_aUserAuthenticationKey.Certificate = vbCert1;
        m_aUserAuthenticationKey.CertificateType = (byte) 3;
      }
      byte[] vbCert2 = _ReadCert(FID_EF_ZERT_CHIF);
      if (vbCert2 == null)
        return;
      m_aUserCipheringKey.Certificate = vbCert2;
      m_aUserCipheringKey.CertificateType = (byte) 3;
    }

    /// <summary>
    /// Contacts map to records by index + 1, so contact 0 is record 1. An unreadable or blank
    /// record leaves the contact unchanged.
    /// </summary>
    protected override void OnReadContact(FinContact aContact, int nContactIndex)
    {
      byte[] vbBnk = _ReadBnk((byte) (nContactIndex + 1));
      if (vbBnk == null || this.IsBlank(vbBnk))
        return;
      string sCountryCode = this.ExtractField(vbBnk, BNK_COUNTRYCODE_OFFSET, BNK_COUNTRYCODE_LENGTH);
      string sBankCode = this.ExtractField(vbBnk, BNK_BANKCODE_OFFSET, BNK_BANKCODE_LENGTH);
      string sUserID = this.ExtractField(vbBnk, BNK_USERID_OFFSET, BNK_USERID_LENGTH);
      // Each assignment is guarded on its own, so a value the contact rejects is skipped and the
      // remaining fields are still applied.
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
      string sCommAddress = this.ExtractField(vbBnk, BNK_COMMADDRESS_OFFSET, BNK_COMMADDRESS_LENGTH);
      if (sCommAddress != null)
      {
        try
        {
          // The stored address is always registered as TCP/IP; the suffix field is not read here.
          aContact.SetCommService(FinCommService.TcpIp, sCommAddress, null);
        }
        catch
        {
        }
      }
      if (vbBnk.Length >= 124)
        aContact["BankUserID"] = this.ExtractField(vbBnk, BNK_BANKUSERID_OFFSET, BNK_BANKUSERID_LENGTH);
      if (vbBnk.Length < 200)
        return;
      aContact["DefaultCustID"] = this.ExtractField(vbBnk, BNK_CUSTID_OFFSET, BNK_CUSTID_LENGTH);
    }

    /// <summary>
    /// Edits the cached record in place and writes it back whole, so unknown bytes of the record
    /// are preserved. Optional fields are written only when the contact has a value and the record
    /// is long enough.
    /// </summary>
    protected override void OnWriteContact(FinContact aContact, int nContactIndex)
    {
      byte[] vbData = _ReadBnk((byte) (nContactIndex + 1));
      if (vbData == null)
        return;
      this.InsertField(vbData, BNK_COUNTRYCODE_OFFSET, BNK_COUNTRYCODE_LENGTH, aContact.CountryCode);
      this.InsertField(vbData, BNK_BANKCODE_OFFSET, BNK_BANKCODE_LENGTH, aContact.BankCode);
      this.InsertField(vbData, BNK_USERID_OFFSET, BNK_USERID_LENGTH, aContact.UserID);
      // The service is stored as an ASCII digit: enum value 2 becomes byte 50, the character '2'.
      vbData[BNK_COMMSERVICE_OFFSET] = (byte) (48 + (int) aContact.CommService);
      this.InsertField(vbData, BNK_COMMADDRESS_OFFSET, BNK_COMMADDRESS_LENGTH, aContact.CommAddress);
      this.InsertField(vbData, BNK_COMMSUFFIX_OFFSET, BNK_COMMSUFFIX_LENGTH, aContact.CommAddressSuffix);
      string sField = aContact["BankUserID"];
      if (sField != null && vbData.Length >= 124)
        this.InsertField(vbData, BNK_BANKUSERID_OFFSET, BNK_BANKUSERID_LENGTH, sField);
      string sField1 = aContact["DefaultCustID"];
      if (sField1 != null && vbData.Length >= 200)
        this.InsertField(vbData, BNK_CUSTID_OFFSET, BNK_CUSTID_LENGTH, sField1);
      _WriteBnk((byte) (nContactIndex + 1), vbData);
    }

    /// <summary>
    /// Fills the record with 255. Read back, status bytes of 255 mean a new user key and no bank
    /// key.
    /// </summary>
    protected override void OnEraseContact(int nContactIndex)
    {
      byte[] vbData = _ReadBnk((byte) (nContactIndex + 1));
      if (vbData == null)
        return;
      for (int index = 0; index < vbData.Length; ++index)
        vbData[index] = byte.MaxValue;
      _WriteBnk((byte) (nContactIndex + 1), vbData);
    }

    /// <summary>
    /// Key number and version are not used for lookup: each contact has exactly one key of each
    /// type. User signature requests are served by the authentication key.
    /// </summary>
    protected override FinSecureKey OnReadKey(
      FinContact aContact,
      FinSecureKeyType nKeyType,
      int nKeyNumber,
      int nKeyVersion)
    {
      switch (nKeyType)
      {
        case FinSecureKeyType.UserAuthenticationKey:
        case FinSecureKeyType.UserCipheringKey:
        case FinSecureKeyType.UserSignatureKey:
          return _ReadPublicUserKey(aContact, nKeyType);
        case FinSecureKeyType.BankAuthenticationKey:
        case FinSecureKeyType.BankCipheringKey:
          return _ReadPublicBankKey(aContact, nKeyType);
        default:
          throw new InvalidOperationException();
      }
    }

    /// <summary>
    /// Only public bank keys are written; every call goes to _WritePublicBankKey.
    /// </summary>
    protected override void OnWriteKey(FinContact aContact, FinSecureKey aKey)
    {
      _WritePublicBankKey(aContact, aKey);
    }

    /// <summary>
    /// Status 8 marks the key as removed: a bank key then reads back as null, a user key as
    /// passive.
    /// </summary>
    protected override void OnEraseKey(FinContact aContact, FinSecureKey aKey)
    {
      _SetKeyStatus(aKey.KeyID, aKey.KeyType, (byte) 8);
    }

    /// <summary>
    /// Inverse of the status mapping used when reading keys: bank Passive 0 and Active 16; user New
    /// 6, Passive 8, Active 16. Other states throw and no byte is changed.
    /// </summary>
    protected override void OnUpdateKeyState(FinContact aContact, FinSecureKey aKey)
    {
      byte nKeyStatus;
      if (aKey.KeyType == FinSecureKeyType.BankAuthenticationKey || aKey.KeyType == FinSecureKeyType.BankCipheringKey)
      {
        switch (aKey.KeyState)
        {
          case FinSecureKeyState.Passive:
            nKeyStatus = 0;
            break;
          case FinSecureKeyState.Active:
            nKeyStatus = 16;
            break;
          default:
            throw new InvalidProgramException();
        }
      }
      else if (aKey.KeyType == FinSecureKeyType.UserAuthenticationKey || aKey.KeyType == FinSecureKeyType.UserCipheringKey || aKey.KeyType == FinSecureKeyType.UserSignatureKey)
      {
        switch (aKey.KeyState)
        {
          case FinSecureKeyState.New:
            nKeyStatus = 6;
            break;
          case FinSecureKeyState.Passive:
            nKeyStatus = 8;
            break;
          case FinSecureKeyState.Active:
            nKeyStatus = 16;
            break;
          default:
            throw new InvalidProgramException();
        }
      }
      else
        throw new NotSupportedException();
      _SetKeyStatus(aKey.KeyID, aKey.KeyType, nKeyStatus);
    }

    /// <summary>
    /// Selects key 1, sends the hash, then requests the signature. The counter is incremented on
    /// the key and written to the card before the signature is returned, so both stay in step.
    /// </summary>
    protected override byte[] OnSignHash(
      FinContact aContact,
      FinSecureKey aKey,
      FinOperationMode nOpMode,
      FinHash nHash,
      byte[] vbHash)
    {
      _SelectKID((byte) 1, (byte) 182);
      CardCommandAPDU aCmdAPDU1 = new CardCommandAPDU((byte) 0, (byte) 42, (byte) 144, (byte) 129, vbHash);
      SendCommand(aCmdAPDU1);
      CardCommandAPDU aCmd = new CardCommandAPDU((byte) 0, (byte) 42, (byte) 158, (byte) 154, 0);
      CardResponseAPDU cardResponseApdu = SendCommand(aCmd);
      ++aKey.SignatureID;
      _WriteSeq((int) aKey.SignatureID);
      return cardResponseApdu.GetData();
    }

    protected override byte[] OnDecrypt(
      FinContact aContact,
      FinSecureKey aKey,
      FinOperationMode nOpMode,
      byte[] vbCrypt)
    {
      // Selects key 6 and sends the ciphertext preceded by one zero byte; the card's answer is the
      // plain data.
      _SelectKID((byte) 6, (byte) 184);
      CardCommandAPDU aCmdAPDU = new CardCommandAPDU((byte) 0, (byte) 42, (byte) 128, (byte) 134, 0);
      byte[] vbData = new byte[1];
      aCmdAPDU.AppendData(vbData);
      aCmdAPDU.AppendData(vbCrypt);
      CardResponseAPDU aRspAPDU = SendCommand(aCmdAPDU);
      return aRspAPDU.GetData();
    }

    /// <summary>
    /// One template serves both the plain and the secure PIN entry: eight bytes, the first 32 and
    /// the rest 255, with Fpin2 encoding.
    /// </summary>
    private CardPinControl _GetPinControl()
    {
      CardCommandAPDU base_cmd = new CardCommandAPDU((byte) 0, (byte) 32, (byte) 0, (byte) 16, new byte[8]
      {
        (byte) 32,
        byte.MaxValue,
        byte.MaxValue,
        byte.MaxValue,
        byte.MaxValue,
        byte.MaxValue,
        byte.MaxValue,
        byte.MaxValue
      });
      return new CardPinControl(base_cmd, CardPinEncoding.Fpin2, 0);
    }

    /// <summary>
    /// Reads the record from the card only on the first request after selection; later reads, and
    /// all edits made through the returned array, use the cached copy.
    /// </summary>
    private byte[] _ReadBnk(byte nRecNo)
    {
      byte[] vbCachedBnk = m_vvbBnkCache[nRecNo - 1];
      if (vbCachedBnk == null)
      {
        SelectFile(FID_EF_BNK);
        byte[] vbBnk = ReadRecord(nRecNo, 0);
        m_vvbBnkCache[nRecNo - 1] = vbBnk;
        vbCachedBnk = vbBnk;
      }
      return vbCachedBnk;
    }

    /// <summary>
    /// The cache is updated before the card write, so the cached record holds the new bytes even if
    /// the write fails.
    /// </summary>
    private void _WriteBnk(byte nRecNo, byte[] vbBnk)
    {
      m_vvbBnkCache[nRecNo - 1] = vbBnk;
      SelectFile(FID_EF_BNK);
      UpdateRecord(nRecNo, vbBnk);
    }

    /// <summary>
    /// Returns a copy of the key loaded at PIN verification, tagged with the contact's identity and
    /// its index as KeyID. Authentication and signature keys also get the card's signature counter;
    /// the ciphering key gets -1.
    /// </summary>
    private FinSecureKey _ReadPublicUserKey(
      FinContact aContact,
      FinSecureKeyType nKeyType)
    {
      FinSecureKey aKey;
      long nSignatureID = -1;
      switch (nKeyType)
      {
        case FinSecureKeyType.UserAuthenticationKey:
        case FinSecureKeyType.UserSignatureKey:
          aKey = m_aUserAuthenticationKey.Clone();
          nSignatureID = _ReadSeq();
          break;
        case FinSecureKeyType.UserCipheringKey:
          aKey = m_aUserCipheringKey.Clone();
          break;
        default:
          return null;
      }
      aKey.CountryCode = aContact.CountryCode;
      aKey.BankCode = aContact.BankCode;
      aKey.UserID = aContact.UserID;
      aKey.KeyID = GetContactIndex(aContact);
      aKey.SignatureID = nSignatureID;
      int contactIndex = GetContactIndex(aContact);
      byte[] vbBnk = _ReadBnk((byte) (contactIndex + 1));
      byte nKeyStatus = 0;
      switch (nKeyType)
      {
        case FinSecureKeyType.UserAuthenticationKey:
        case FinSecureKeyType.UserSignatureKey:
          nKeyStatus = vbBnk[BNK_USERSIGKEYSTATUS_OFFSET];
          break;
        case FinSecureKeyType.UserCipheringKey:
          nKeyStatus = vbBnk[BNK_USERCIPKEYSTATUS_OFFSET];
          break;
      }
      // 16 is active, 6 or an erased 255 is new, any other value passive.
      switch (nKeyStatus)
      {
        case 16:
          aKey.KeyState = FinSecureKeyState.Active;
          break;
        case 6:
        case byte.MaxValue:
          aKey.KeyState = FinSecureKeyState.New;
          break;
        default:
          aKey.KeyState = FinSecureKeyState.Passive;
          break;
      }
      return aKey;
    }

    /// <summary>
    /// Key metadata comes from the contact's bank record, the modulus from the key file slot.
    /// Status 8 or 255 means no key and returns null without touching the key file; 16 is active,
    /// anything else passive.
    /// </summary>
    private FinSecureKey _ReadPublicBankKey(FinContact aContact, FinSecureKeyType nKeyType)
    {
      int contactIndex = GetContactIndex(aContact);
      byte[] vbBnk = _ReadBnk((byte) (contactIndex + 1));
      byte nKeyStatus;
      int nKeyNumber;
      int nKeyVersion;
      switch (nKeyType)
      {
        case FinSecureKeyType.BankAuthenticationKey:
          nKeyStatus = vbBnk[BNK_BANKSIGKEYSTATUS_OFFSET];
          nKeyNumber = this.ExtractInteger(vbBnk, BNK_BANKSIGKEYNUM_OFFSET, BNK_BANKSIGKEYNUM_LENGTH);
          nKeyVersion = this.ExtractInteger(vbBnk, BNK_BANKSIGKEYVER_OFFSET, BNK_BANKSIGKEYVER_LENGTH);
          break;
        case FinSecureKeyType.BankCipheringKey:
          nKeyStatus = vbBnk[BNK_BANKCIPKEYSTATUS_OFFSET];
          nKeyNumber = this.ExtractInteger(vbBnk, BNK_BANKCIPKEYNUM_OFFSET, BNK_BANKCIPKEYNUM_LENGTH);
          nKeyVersion = this.ExtractInteger(vbBnk, BNK_BANKCIPKEYVER_OFFSET, BNK_BANKCIPKEYVER_LENGTH);
          break;
        default:
          throw new InvalidProgramException();
      }
      FinSecureKeyState nKeyState;
      switch (nKeyStatus)
      {
        case 16:
          nKeyState = FinSecureKeyState.Active;
          break;
        case 8:
        case byte.MaxValue:
          nKeyState = FinSecureKeyState.Null;
          break;
        default:
          nKeyState = FinSecureKeyState.Passive;
          break;
      }
      if (nKeyState == FinSecureKeyState.Null)
        return null;
      int offsetInIpf = _FindOffsetInIPF(contactIndex, nKeyType);
      byte[] vbIpfData = _ReadKeyIPF(offsetInIpf);
      FinSecureKey aKey = _CreateKey(vbIpfData);
      aKey.KeyType = nKeyType;
      aKey.KeyID = contactIndex;
      aKey.KeyState = nKeyState;
      aKey.KeyVersion = nKeyVersion;
      aKey.KeyNumber = nKeyNumber;
      aKey.CountryCode = aContact.CountryCode;
      aKey.BankCode = aContact.BankCode;
      aKey.UserID = _GetBankUserID(aContact);
      return aKey;
    }

    /// <summary>
    /// Prefers the value already on the contact; otherwise reads it from the record when long
    /// enough and stores it on the contact for later calls. Short records yield null.
    /// </summary>
    private string _GetBankUserID(FinContact aContact)
    {
      string bankUserId = aContact["BankUserID"];
      if (bankUserId == null)
      {
        int contactIndex = GetContactIndex(aContact);
        byte[] vbBnk = _ReadBnk((byte) (contactIndex + 1));
        if (vbBnk.Length >= 124)
        {
          bankUserId = this.ExtractField(vbBnk, BNK_BANKUSERID_OFFSET, BNK_BANKUSERID_LENGTH);
          aContact["BankUserID"] = bankUserId;
        }
      }
      return bankUserId;
    }

    /// <summary>
    /// Writes the modulus into the key's slot in the key file, then updates the user ID, status,
    /// number and version in the contact's record and writes that back.
    /// </summary>
    private void _WritePublicBankKey(FinContact aContact, FinSecureKey aKey)
    {
      int contactIndex = GetContactIndex(aContact);
      aKey.KeyID = contactIndex;
      byte[] publicModulus = aKey.GetPublicModulus();
      int length = publicModulus.Length;
      // Modulus length is limited to 128 so that the 20-byte prefix, the modulus and the four
      // trailing bytes fit the 154-byte slot: 20 + 128 + 4 = 152.
      if (length > 128 /*0x80*/)
        throw new InvalidOperationException();
      int ipfOffset = _FindOffsetInIPF(contactIndex, aKey.KeyType);
      byte[] vbIpfData = _ReadKeyIPF(ipfOffset);
      // Byte 14 holds the modulus length and byte 18 the unused rest of 128; the modulus starts at
      // byte 20 and is followed by the bytes 0, 1, 0, 1. A 100-byte modulus gives 14 = 100, 18 =
      // 28, and trailing bytes at 120 to 123.
      vbIpfData[5] = (byte) 1;
      vbIpfData[14] = (byte) length;
      vbIpfData[18] = (byte) (128 /*0x80*/ - length);
      int destinationIndex1 = 20;
      Buffer.BlockCopy(publicModulus, 0, vbIpfData, destinationIndex1, length);
      int destinationIndex2 = destinationIndex1 + length;
      int destinationIndex3 = destinationIndex2 + 1;
      vbIpfData[destinationIndex2] = (byte) 0;
      int num1 = destinationIndex3 + 1;
      vbIpfData[destinationIndex3] = (byte) 1;
      int num2 = num1 + 1;
      vbIpfData[num1] = (byte) 0;
      vbIpfData[num2] = (byte) 1;
      _UpdateKeyIPF(ipfOffset, vbIpfData);
      string bankUserId = aKey.UserID;
      aContact["BankUserID"] = bankUserId;
      byte nRecNo = (byte) (contactIndex + 1);
      byte[] bnk = _ReadBnk(nRecNo);
      if (bnk.Length >= 124)
        this.InsertField(bnk, BNK_BANKUSERID_OFFSET, BNK_BANKUSERID_LENGTH, bankUserId);
      // Only Active is stored as 16; every other state is stored as 0, which reads back as
      // passive.
      byte nKeyStatus = aKey.KeyState == FinSecureKeyState.Active ? (byte) 16 /*0x10*/ : (byte) 0;
      switch (aKey.KeyType)
      {
        case FinSecureKeyType.BankAuthenticationKey:
          bnk[BNK_BANKSIGKEYSTATUS_OFFSET] = nKeyStatus;
          this.InsertInteger(bnk, BNK_BANKSIGKEYNUM_OFFSET, BNK_BANKSIGKEYNUM_LENGTH, aKey.KeyNumber);
          this.InsertInteger(bnk, BNK_BANKSIGKEYVER_OFFSET, BNK_BANKSIGKEYVER_LENGTH, aKey.KeyVersion);
          break;
        case FinSecureKeyType.BankCipheringKey:
          bnk[BNK_BANKCIPKEYSTATUS_OFFSET] = nKeyStatus;
          this.InsertInteger(bnk, BNK_BANKCIPKEYNUM_OFFSET, BNK_BANKCIPKEYNUM_LENGTH, aKey.KeyNumber);
          this.InsertInteger(bnk, BNK_BANKCIPKEYVER_OFFSET, BNK_BANKCIPKEYVER_LENGTH, aKey.KeyVersion);
          break;
        default:
          throw new InvalidProgramException();
      }
      _WriteBnk(nRecNo, bnk);
    }

    /// <summary>
    /// Each contact owns 308 bytes (two 154-byte slots) after one leading byte; contact 2 has its
    /// authentication key at 617 and its ciphering key at 771.
    /// </summary>
    private int _FindOffsetInIPF(int nContactIndex, FinSecureKeyType nKeyType)
    {
      switch (nKeyType)
      {
        case FinSecureKeyType.BankAuthenticationKey:
          return 1 + 308 * nContactIndex;
        case FinSecureKeyType.BankCipheringKey:
          return 155 + 308 * nContactIndex;
        default:
          throw new InvalidProgramException();
      }
    }

    private byte[] _ReadKeyIPF(int nOffset)
    {
      SelectFile(FID_IPF);
      return ReadBinary(nOffset, 154);
    }

    private void _UpdateKeyIPF(int nOffset, byte[] vbKeyData)
    {
      SelectFile(FID_IPF);
      UpdateBinary(nOffset, vbKeyData);
    }

    /// <summary>
    /// Reads the length from byte 14 and copies that many bytes from byte 20; when bit 8 of byte 6
    /// is set the bytes are reversed before the key is built.
    /// </summary>
    private FinSecureKey _CreateKey(byte[] vbKeyInIPF)
    {
      byte nKeyLength = vbKeyInIPF[14];
      byte[] vbKeyData = new byte[nKeyLength];
      Buffer.BlockCopy(vbKeyInIPF, 20, vbKeyData, 0, nKeyLength);
      if ((vbKeyInIPF[6] & 8) != 0)
        Array.Reverse(vbKeyData, 0, vbKeyData.Length);
      return new FinSecureKey(vbKeyData, null);
    }

    /// <summary>
    /// The counter is four bytes, big-endian: 0, 0, 1, 2 gives 258.
    /// </summary>
    private int _ReadSeq()
    {
      SelectFile(FID_EF_SEQ);
      byte[] vbSeq = ReadRecord((byte) 1, 4);
      return (vbSeq[0] << 24) + (vbSeq[1] << 16) + (vbSeq[2] << 8) + vbSeq[3];
    }

    /// <summary>
    /// Big-endian inverse of _ReadSeq.
    /// </summary>
    private void _WriteSeq(int nSeq)
    {
      byte[] vbData = new byte[4]
      {
        (byte) (nSeq >> 24 & byte.MaxValue),
        (byte) (nSeq >> 16 & byte.MaxValue),
        (byte) (nSeq >> 8 & byte.MaxValue),
        (byte) (nSeq & byte.MaxValue)
      };
      SelectFile(FID_EF_SEQ);
      UpdateRecord((byte) 1, vbData);
    }

    /// <summary>
    /// The key number is placed in both value bytes of the six-byte data; nP2 tells the card which
    /// operation the key is selected for.
    /// </summary>
    private void _SelectKID(byte nKID, byte nP2)
    {
      byte[] vbData = new byte[6]
      {
        (byte) 132,
        (byte) 1,
        (byte) 0,
        (byte) 131,
        (byte) 1,
        (byte) 0
      };
      vbData[2] = nKID;
      vbData[5] = nKID;
      CardCommandAPDU aCmdAPDU = new CardCommandAPDU((byte) 0, (byte) 34, (byte) 65, nP2, vbData);
      SendCommand(aCmdAPDU);
    }

    /// <summary>
    /// Returns null unless the file starts with 48, 130; bytes 2 and 3 then give the big-endian
    /// length of the rest. The result holds the four header bytes plus that many bytes read from
    /// the card.
    /// </summary>
    private byte[] _ReadCert(int nFID)
    {
      SelectFile(nFID);
      byte[] vbHeader = ReadBinary(0, 4);
      if (vbHeader[0] != 48 /*0x30*/ || vbHeader[1] != 130)
        return null;
      int nOffset = 4;
      int length = (vbHeader[2] << 8) + vbHeader[3];
      byte[] vbCert = new byte[length + 4];
      Buffer.BlockCopy(vbHeader, 0, vbCert, 0, 4);
      // Reads at most 255 bytes per call; a length of 784 is read as 255, 255, 255 and 19, each
      // copied to the same offset in the result.
      while (length > 0)
      {
        int nChunkLength = Math.Min(byte.MaxValue, length);
        byte[] vbChunk = ReadBinary(nOffset, nChunkLength);
        Buffer.BlockCopy(vbChunk, 0, vbCert, nOffset, nChunkLength);
        nOffset += nChunkLength;
        length -= nChunkLength;
      }
      return vbCert;
    }

    /// <summary>
    /// KeyID is used as the contact index. The status byte is changed in the cached record and the
    /// whole record is written back; unknown key types rewrite the record unchanged.
    /// </summary>
    private void _SetKeyStatus(int nContactIndex, FinSecureKeyType nKeyType, byte nKeyStatus)
    {
      byte nRecNo = (byte) (nContactIndex + 1);
      byte[] bnk = _ReadBnk(nRecNo);
      switch (nKeyType)
      {
        case FinSecureKeyType.UserAuthenticationKey:
        case FinSecureKeyType.UserSignatureKey:
          bnk[BNK_USERSIGKEYSTATUS_OFFSET] = nKeyStatus;
          break;
        case FinSecureKeyType.UserCipheringKey:
          bnk[BNK_USERCIPKEYSTATUS_OFFSET] = nKeyStatus;
          break;
        case FinSecureKeyType.BankAuthenticationKey:
          bnk[BNK_BANKSIGKEYSTATUS_OFFSET] = nKeyStatus;
          break;
        case FinSecureKeyType.BankCipheringKey:
          bnk[BNK_BANKCIPKEYSTATUS_OFFSET] = nKeyStatus;
          break;
      }
      _WriteBnk(nRecNo, bnk);
    }
  }
}
