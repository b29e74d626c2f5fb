/*
 * Reads a binary key file into memory and registers from it bank contacts, the user's RSA key
 * pairs and the banks' public keys; two plain data holders for TAN details sit alongside. The file
 * body is a flat run of objects, each a tag byte, a big-endian two-byte length and that many
 * bytes, walked by _FindObject. OnSelectKeyFile must run first, since it fills m_vbFileContent and
 * checks the 0xF2 object. OnLoadKeyFile then imports every 0xF4 contact, each pulling in its
 * matching 0xF3 user key set decrypted with a passphrase-derived Triple-DES key, and afterwards
 * every 0xF5 bank key.
 */
using System;

namespace Galvira.FinTS
{
/// <summary>
/// Plain field holder for one TAN procedure. ToString returns Name, so controls that display
/// objects through ToString show the name.
/// </summary>
public class FinTanProcessParameters
{
public int      SecurityFunction;
public int      TanProcess;
public string   TechnicalIdentification;
public string   Name;
public int      MaxTanLength;
public int      TanFormat;
public string   ChallengeLabel;
public int      MaxChallengeLength;
public int      ActiveTanListCount;
public bool     MultiTanAllowed;
public bool     PostponedTanAllowed;
public bool     TanListNoReqd;
public bool     CancelOrderAllowed;
public bool     ChallengeClassReqd;
public bool     ChallengeAmountReqd;
public string   TanMediaInitMode;
public bool     TanMediaNameReqd;
public int      ActiveTanMediaCount;
public string   ZkaTanProc;
public string   ZkaTanProcVersion;
public bool     SmsChargingAcctReqd;
public bool     ChallengeStructd;

//-- Public.

public override string  ToString            ()
                        {return(Name);}
}
}

namespace Galvira.FinTS
{
public class FinTanInfo
{
public string   OrderRef;
public byte[]   OrderSegmentHash;
public string   TanListNumber;
public string   TanExtraInfo;
public string   BEN;
public string   TanMediaName;
public FinAcct  SmsChargingAcct;
}
}

namespace Galvira.FinTS
{
using Galvira.Crypto;

using Xenocode.Client.Attributes;

[RenameSymbol(false)]
public class FinSecurityMediaSIZ : FinSecurityMediaKeyFile
{
//-- Constructor.

[EntryPoint]
public                  FinSecurityMediaSIZ             ()
                        {}

//-- Overrides FinSecurityMediaKeyFile.

protected override FinAuthenticateResult
                        OnSelectKeyFile                 (string
                                                            sFileName)
{
    // A null buffer means the file did not start with 0xF1 or was shorter than its header
    // promised. File.OpenRead still throws if the file cannot be opened.
    m_vbFileContent = _ReadFile(sFileName);
    if (m_vbFileContent==null)
        return(FinAuthenticateResult.WrongSecurityMedia);
    // The first 0xF2 object needs at least two value bytes, and they must be 0x01 and 0x02. Other
    // content is reported as the wrong medium, while a malformed object chain makes _FindObject
    // throw.
    int n4 = _FindObject(0xF2,0,2);
    if (n4<0 ||
        m_vbFileContent[n4+3]!=0x01 ||
        m_vbFileContent[n4+4]!=0x02)
            return(FinAuthenticateResult.WrongSecurityMedia);
    return(FinAuthenticateResult.Success);
}

protected override FinAuthenticateResult
                        OnLoadKeyFile                   (string
                                                            sUserName,
                                                        string
                                                            sPassphrase)
{
    // Import contact datas (Tag 0xF4).
    int n = 0;
    // A contact that fails, for example with WrongPassphrase, ends the load at once; contacts and
    // keys added before it stay added.
    for (;;)
    {
        n = _FindObject(0xF4,n,125);
        if (n<0)
            break;

        FinAuthenticateResult n2 = _AddContact(n,sPassphrase);

        if (n2!=FinAuthenticateResult.Success)
            return(n2);
        // Stepping past tag, length word and value sends the next search to the following object;
        // without it the same offset would be found again forever.
        int nFileOffsetLength = _ExtractWord(n+1);
        n = n+3+nFileOffsetLength;
    }

    // Import bank keys (Tag 0xF5).
    int k = 0;
    for (;;)
    {
        k = _FindObject(0xF5,k,300);
        if (k<0)
            break;
        _AddBankKey(k);
        int nFileOffsetLength = _ExtractWord(k+1);
        k = k+3+nFileOffsetLength;
    }

    return(FinAuthenticateResult.Success);
}

protected override void OnRelease                       ()
{
    m_vbFileContent = null;
}

//-- Private.

private byte[]          _ReadFile                       (string
                                                            sFilename)
{
    // The header is not kept, so offset 0 of m_vbFileContent is the first body byte. Example: a
    // header of F1 01 2C gives (1<<8)+44 = 300 body bytes, and bytes after those are ignored.
    byte[] vbFileContent = null;
    using (System.IO.FileStream aStream =
        System.IO.File.OpenRead(sFilename))
    {
        // check leading tag
        int nByte1 = aStream.ReadByte();
        if (nByte1!=0xF1)
            return(null);

        // check length
        int nByte2 = aStream.ReadByte();
        int nByte3 = aStream.ReadByte();
        if (nByte2<0 || nByte3<0)
            return(null);
        int nLength = (nByte2<<8)+nByte3;

        // Read whole file to internal buffer.
        vbFileContent = new byte[nLength];
        int nLength2 = aStream.Read(vbFileContent,0,nLength);
        if (nLength2!=nLength)
            return(null);
        aStream.Close();
    }
    return(vbFileContent);
}

private byte[]          _DeriveKey                      (string
                                                            sPassphrase,
                                                        string
                                                            sUsername)
{
    // The key is the MDC-2 digest of the passphrase bytes followed by the second argument's bytes,
    // both in code page 1252. Each byte is then set to odd parity as DES keys expect.
    CryMDC2 aHash = new CryMDC2(CryHashPadType.MDC2);
    byte[] vbPassphrase = g_aEncoding.GetBytes(sPassphrase);
    byte[] vbUsername = g_aEncoding.GetBytes(sUsername);
    aHash.Initialize();
    aHash.HashCore(vbPassphrase);
    aHash.HashCore(vbUsername);
    byte[] vbKey = aHash.HashFinal();
    CryTrippleDES.MakeOddParity(vbKey);
    return(vbKey);
}

private void            _Decrypt                        (byte[]
                                                            vbKey,
                                                        int
                                                            nFileOffset,
                                                        byte[]
                                                            vbBuffer,
                                                        int
                                                            nLength)
{
    // The cipher is set up once from the key, then CryptBlock is called for every 8 bytes from
    // m_vbFileContent at nFileOffset into vbBuffer at the same relative position.
    CryTrippleDES aTrippleDesKey = new CryTrippleDES(vbKey.Length);
    aTrippleDesKey.Initialize(vbKey,false);
    for (int i=0;i<nLength;i+=8)
        aTrippleDesKey.CryptBlock(m_vbFileContent,nFileOffset+i,
            vbBuffer,i);
}

private FinSecureKey    _CreateSecureKey                (int
                                                            nOffsetKeyData,
                                                        byte[]
                                                            vbFileKey)
{
    // n1 skips the 3-byte header and 12 more bytes. From there, the plain 128-byte modulus starts
    // at +8 and the public exponent at +136, the encrypted length word sits at +264, and the
    // encrypted data starts at +272.
    int n1 = nOffsetKeyData+3+12;
    CryNN mod = CryNN.Decode(m_vbFileContent,n1+8,128);
    CryNN exp = CryNN.Decode(m_vbFileContent,n1+136,128);

    int nOffsetData = n1+272;
    int nLength = _ExtractWord(n1+264)+16;
    byte[] vbBuffer = new byte[nLength];
    _Decrypt(vbFileKey,nOffsetData,vbBuffer,nLength);

    // A wrong passphrase yields a different key and, in practice, different bytes here. Null is
    // then returned, and _AddUserKeySet reports WrongPassphrase.
    if (vbBuffer[10]!=0x01 ||
        vbBuffer[11]!=0x03 ||
        vbBuffer[12]!=0x00 ||
        vbBuffer[13]!=40)
            return(null);

    // Positions and sizes of the private exponent and modulus come from big-endian words in the
    // decrypted data. Sizes are in bits and rounded up to bytes: 1024 or 1020 bits both give 128.
    int nOffsetPrivateExp = _ExtractWord(vbBuffer,16);
    int nLengthPrivateExp = (_ExtractWord(vbBuffer,18)+7)/8;
    int nOffsetPrivateMod = _ExtractWord(vbBuffer,20);
    int nLengthPrivateMod = (_ExtractWord(vbBuffer,22)+7)/8;

    CryNN privateExp = CryNN.Decode(
        vbBuffer,nOffsetPrivateExp,nLengthPrivateExp);
    CryNN privateMod = CryNN.Decode(
        vbBuffer,nOffsetPrivateMod,nLengthPrivateMod);

    CryRSA aRsa = new CryRSA(privateExp,privateMod,exp,mod,null);
    FinSecureKey aKey = new FinSecureKey(aRsa);
    aKey.KeyType = m_vbFileContent[nOffsetKeyData+14]==0
        ?FinSecureKeyType.UserAuthenticationKey
        :FinSecureKeyType.UserCipheringKey;
    return(aKey);
}

private int             _FindObject                     (byte
                                                            bObjectTag,
                                                        int
                                                            nStartOffset,
                                                        int
                                                            nMinObjectLength)
{
    // Searching only while more than three bytes remain guarantees a full header can be read; 1 to
    // 3 trailing bytes end the search.
    int nOffset = nStartOffset;
    int nRemaining = m_vbFileContent.Length-nStartOffset;
    while (nRemaining>3)
    {
        int nFileOffsetLength = _ExtractWord(nOffset+1);
        if (nFileOffsetLength+3>nRemaining)
            throw new FinSecurityException(
                FinSecurityExceptionCode.BrokenKeyFile,
                "Nested object length exceeds total length.");

        if (m_vbFileContent[nOffset]==bObjectTag)
        {
            if (nFileOffsetLength<nMinObjectLength)
                throw new FinSecurityException(
                    FinSecurityExceptionCode.BrokenKeyFile,
                    "Data object too short.");
            // We've found the object!
            return(nOffset);
        }
        else
        {
            // Example: with an 0xF2 object of length 2 at offset 0 followed by an 0xF4 object, a
            // search for 0xF4 skips 2+3 = 5 bytes and returns 5, the offset of the tag byte.
            nRemaining -= nFileOffsetLength+3;
            nOffset += nFileOffsetLength+3;
        }
    }
    // We've reached the end of the file.
    return(-1);
}

private string  _ExtractField(int nOffset,int nLength)
{
    // Fixed-width fields are padded with spaces or NULs. Trailing padding is cut and an
    // all-padding field gives null; for example, a 3-byte field of two letters and a space gives
    // the two letters.
    string str = g_aEncoding.GetString(m_vbFileContent,nOffset,nLength);
    str = str.TrimEnd(new char[]{' ','\0'});
    return(str.Length>0?str:null);
}

private int             _ExtractWord                    (int
                                                            nOffset)
{
    return((m_vbFileContent[nOffset]<<8)+m_vbFileContent[nOffset+1]);
}

private int             _ExtractWord                    (byte[]
                                                            vb,
                                                        int
                                                            nOffset)
{
    return((vb[nOffset]<<8)+vb[nOffset+1]);
}

private FinAuthenticateResult
                        _AddContact                     (int
                                                            nOffsetF4,
                                                        string
                                                            sPassphrase)
{
    // Offsets below are relative to the value. The 125-byte minimum from OnLoadKeyFile covers
    // every read up to the flags byte at 124.
    nOffsetF4 += 3;             // skip tag and length
    string sCountryCode = _ExtractField(nOffsetF4+0,3);
    string sBankCode = _ExtractField(nOffsetF4+3,8);
    string sBankName = _ExtractField(nOffsetF4+11,20);
    string sUserID = _ExtractField(nOffsetF4+31,30);
    string sCustomerID = _ExtractField(nOffsetF4+61,30);
    m_vbFileContent[nOffsetF4+93].ToString();
    string sCommAddress = _ExtractField(nOffsetF4+94,28);
    string sCommFilter = _ExtractField(nOffsetF4+122,2);
    byte bFlags = m_vbFileContent[nOffsetF4+124];

    // Create contact.
    FinContact aContact = CreateContact();
    // The contact is registered before its keys are sought, so it stays even when no key set
    // matches or the passphrase is wrong.
    aContact["BankName"] = sBankName;
    aContact.CountryCode = sCountryCode;
    aContact.BankCode = sBankCode;
    aContact.UserID = sUserID;
    aContact.SetCommService(FinCommService.TcpIp,sCommAddress,null);
    this.AddContact(aContact);

    // The word at value offset 91 is matched against the numeric text field of each 0xF3 object.
    // If nothing matches, the contact is left without keys and the result is still Success.
    int nOffsetUserKeySetObject = _ExtractWord(nOffsetF4+91);
    int nOffsetF3 = _FindUserKeySet(nOffsetUserKeySetObject);
    if (nOffsetF3<0)
        return(FinAuthenticateResult.Success);
    return(_AddUserKeySet(nOffsetF3,sPassphrase,aContact,bFlags));
}

private int             _FindUserKeySet                 (int
                                                            nUserKeySetID)
{
    int n4 = 0;
    for (;;)
    {
        // The 42-byte minimum covers the 12-byte text field at value offset 21. Text that is not a
        // number is skipped through the caught parse error. The result is the matching offset, or
        // -1 once _FindObject runs out.
        n4 = _FindObject(0xF3,n4,42);
        if (n4 < 0)
            break;
        string aFileName = _ExtractField(n4+3+21,12);
        if (aFileName!=null)
        {
            try
            {
                if (Int32.Parse(aFileName)==nUserKeySetID)
                    break;
            }
            catch {/* Doesn't matter. */}
        }
        int nFileOffsetLength = _ExtractWord(n4+1);
        n4 = n4+3+nFileOffsetLength;
    }
    return(n4);
}

private FinAuthenticateResult
                        _AddUserKeySet                  (int
                                                            nOffsetF3,
                                                        string
                                                            sPassphrase,
                                                        FinContact
                                                            aContact,
                                                        byte
                                                            bFlags)
{
    // Value layout: key number at 2, version bytes at 3 and 4, an 8-byte name at 13 that also
    // feeds _DeriveKey, the key count word at 33 and the first key object at 53.
    nOffsetF3 += 3;             // skip tag and length
    int nKeyCount = _ExtractWord(nOffsetF3+33);
    if (nKeyCount!=2)
        throw new FinSecurityException(
            FinSecurityExceptionCode.BrokenKeyFile,
            "FinSecurityMediaSIZ: User key count is not 2.");
    string sFilename = _ExtractField(nOffsetF3+13,8);
    if (sFilename==null)
        throw new FinSecurityException(
            FinSecurityExceptionCode.BrokenKeyFile,
            "FinSecurityMediaSIZ: Username is missing.");
    byte[] vbFileKey = _DeriveKey(sPassphrase,sFilename);

    int nFileFormat = _ExtractWord(nOffsetF3+0);
    int nKeyNumber = (int)m_vbFileContent[nOffsetF3+2];
    int nKeyVersion1 = (int)m_vbFileContent[nOffsetF3+3];
    int nKeyVersion2 = (int)m_vbFileContent[nOffsetF3+4];
    int nFileOffsetKeyData = nOffsetF3+53;

    while (nKeyCount>0)
    {
        FinSecureKey aKey = _CreateSecureKey(nFileOffsetKeyData,vbFileKey);
        if (aKey==null)
            return(FinAuthenticateResult.WrongPassphrase);

        aKey.CountryCode = aContact.CountryCode;
        aKey.BankCode = aContact.BankCode;
        aKey.UserID = aContact.UserID;
        aKey.KeyNumber = nKeyNumber;
        if (aKey.KeyType==FinSecureKeyType.UserAuthenticationKey)
            aKey.KeyVersion = nKeyVersion2;
        else
            aKey.KeyVersion = nKeyVersion1;
        // Bit 0x01 wins over 0x20: flags 0x21 give New, 0x20 alone gives Passive, and neither bit
        // gives Active.
        if ((bFlags&0x01)!=0)
            aKey.KeyState = FinSecureKeyState.New;
        else if ((bFlags&0x20)!=0)
            aKey.KeyState = FinSecureKeyState.Passive;
        else
            aKey.KeyState = FinSecureKeyState.Active;
        AddKey(aKey);

        nFileOffsetKeyData += 3+_ExtractWord(nFileOffsetKeyData+1);
        nKeyCount--;
    }

    return(FinAuthenticateResult.Success);
}

private void            _AddBankKey                     (int
                                                            nOffsetF5)
{
    // Value layout: country code 0–2, bank code 3–10, version 11, number 12, type 13, user ID
    // 14–43 and 128 public-key bytes from 44. The 300-byte minimum covers all of it.
    nOffsetF5 += 3;             // skip tag and length
    byte[] vbPublicKey = new byte[0x80];
    Buffer.BlockCopy(m_vbFileContent,nOffsetF5+44,vbPublicKey,0,0x80);
    FinSecureKey aKey = new FinSecureKey(vbPublicKey,null);
    aKey.CountryCode = _ExtractField(nOffsetF5,3);
    aKey.BankCode = _ExtractField(nOffsetF5+3,8);
    aKey.UserID = _ExtractField(nOffsetF5+14,30);
    aKey.KeyVersion = m_vbFileContent[nOffsetF5+11];
    aKey.KeyNumber = m_vbFileContent[nOffsetF5+12];
    if (m_vbFileContent[nOffsetF5+13]==0)
        aKey.KeyType = FinSecureKeyType.BankAuthenticationKey;
    else
        aKey.KeyType = FinSecureKeyType.BankCipheringKey;
    aKey.KeyState = FinSecureKeyState.Active;
    AddKey(aKey);
}

//-- Private.

private byte[] m_vbFileContent;

/// <summary>
/// Code page 1252 decodes every text field and encodes the passphrase and name for _DeriveKey, so
/// changing it changes the derived key.
/// </summary>
private static System.Text.Encoding g_aEncoding =
    System.Text.Encoding.GetEncoding(1252);
}
}
