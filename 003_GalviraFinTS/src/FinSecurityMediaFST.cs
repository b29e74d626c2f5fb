/*
 * Opens a key file in two steps: OnSelectKeyFile reads it, checks a marker and a RIPEMD-160
 * digest, and splits it into selector-tagged data entries. OnLoadKeyFile then uses the user name
 * and passphrase to recover a cipher key from those entries and decrypts each RSA key entry into
 * FinSecureKey objects and contacts. The entries in m_vFstDataEntries point into the file's byte
 * array by offset and length and are shared by both steps, so selecting must come before loading.
 * All decryption goes through _DecryptWithT, which derives a CryTrippleDES key and IV from a
 * 20-byte digest, and OnRelease drops the entries and the user name.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using Galvira.Crypto;
using Xenocode.Client.Attributes;

namespace Galvira.FinTS
{
//--
//! A valid FinSecurityMediaFST must have an ArrayList containing individual FstDataEntries which contain the actual
//! data for the different keys and some info about the key user.
//-
[RenameSymbol(false)]
public class FinSecurityMediaFST : FinSecurityMediaKeyFile
{
	//--
	//! Constructor. No parameters required.
	//-
	[EntryPoint]
	public FinSecurityMediaFST ()
	{
		// create ArrayList containing individual FST data entries
		m_vFstDataEntries = new System.Collections.ArrayList();
		// tell the client software that a user name is required
        SetPassphraseFlags(FinSecurityMediaPassphraseFlags.UserNameRequired);
	}

	//--
	//! The user name that was given when the key file was loaded.
	//-
	public string UserName
	{
		get
		{
			return m_sUserName;
		}
	}

	//--
	//! Guess the name of the user from the file name.
	//-
	public static string GuessUserName ( string sFileName )
	{
		// A null name throws; any other name has its folder and extension removed, and the
		// comparisons below ignore case.
		if (sFileName == null)
		{
			throw new ArgumentNullException();
		}

		sFileName = Path.GetFileNameWithoutExtension(sFileName);
		// A name must be longer than four characters to yield a user, so 'HBCIabc.key' gives 'abc'
		// while 'HBCI.key' gives null.
		if (sFileName.Length > 4 && String.Compare(sFileName.Substring(0, 4), "HBCI", true) == 0)
		{
			return sFileName.Substring(4);
		}

		else if (String.Compare(sFileName, "dialog", true) == 0)
		{
			// 'Dialog.key' or 'DIALOG' also come here and return lower-case 'dialog'; every other
			// name gives null.
			return "dialog";
		}

		return null;
	}

	//------------------------------------------------------------------------------------------

	//--
	//! OnSelectKeyFile.
	//! Reads the key file with the given file name and parses its data entries.
	//-
	protected override FinAuthenticateResult OnSelectKeyFile ( string sFileName )
	{
        byte[] vbFileData = _ReadFile(sFileName);
        // At least 37 bytes are needed so that the marker test below can index bytes 32 to 36.
        if (vbFileData.Length < 37)
        {
            return FinAuthenticateResult.WrongSecurityMedia;
        }

        // bytes 32 to 36 must always read 'P','S','I','D','~'
        if ( vbFileData[32] != 'P' ||
             vbFileData[33] != 'S' ||
             vbFileData[34] != 'I' ||
             vbFileData[35] != 'D' ||
             vbFileData[36] != '~' )
        {
            return FinAuthenticateResult.WrongSecurityMedia;
        }

        // the first 20 bytes of the file contain a RIPEMD-160 hash over the rest of the file
        // we check this, to find out of the file contents has been modified.
        CryRipeMD160 aRipeMD160 = new CryRipeMD160();
        aRipeMD160.Initialize();
        // The first 20 bytes must equal the 20-byte RIPEMD-160 digest of everything after them,
        // and one differing byte rejects the file as the wrong medium.
        aRipeMD160.HashCore ( vbFileData, 20, vbFileData.Length - 20 );
        byte[] vbHashValue = aRipeMD160.HashFinal();

        for ( int i = 0; i < 20; i++ )
        {
            if ( vbHashValue[i] != vbFileData[i] )
            {
                return FinAuthenticateResult.WrongSecurityMedia;
            }
        }

        // now parse individual data entries
        int nDataOffset;
        // Entries start right after the digest. The first entry's 12-byte length field fills bytes
        // 20 to 31, so its selector begins at byte 32, where the 'PSID~' marker was checked.
        nDataOffset = 20;
        // Each parse moves nDataOffset past one entry, and a truncated or malformed entry throws
        // instead of returning a result.
        while ( nDataOffset < vbFileData.Length )
        {
            FstDataEntry aDataEntry = _ParseDataEntry(vbFileData, ref nDataOffset);
            m_vFstDataEntries.Add(aDataEntry);
        }

        return FinAuthenticateResult.Success;
	}

	//--
	//! OnLoadKeyFile.
	//! Requires a user name; returns UserNameRequired if none is given.
	//-
	protected override FinAuthenticateResult OnLoadKeyFile ( string sUserName, string sPassphrase )
	{

	    // Without a user name nothing is decrypted, because the name goes into both digests below.
	    if (sUserName == null)
	    {
	        return FinAuthenticateResult.UserNameRequired;
	    }

        m_sUserName = sUserName;

        CryRipeMD160 aRipeMD160 = new CryRipeMD160();

        // Entries are looked up by selector prefix, taking the first match in file order, and all
        // three of B~1, B~2 and B~3 are required.
        FstDataEntry aDataEntryB1 = _FindEntry("PSID~SSBD|B~1");
        if ( aDataEntryB1 == null )
        {
            throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "FinSecurityMediaFST: B~1 not found!");
        }

        FstDataEntry aDataEntryB2 = _FindEntry("PSID~SSBD|B~2");
        if ( aDataEntryB2 == null )
        {
            throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "FinSecurityMediaFST: B~2 not found!");
        }

        FstDataEntry aDataEntryB3 = _FindEntry("PSID~SSBD|B~3");
        if ( aDataEntryB3 == null )
        {
            throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "FinSecurityMediaFST: B~3 not found!");
        }

        // The passphrase and user name are hashed as code page 1252 bytes, so a non-ASCII
        // character gives the same digest only under that encoding.
        Encoding aLatin1 = Encoding.GetEncoding(1252);

        // The first digest covers the passphrase, the B~1 data and the user name in that order,
        // and its result decrypts B~3 into the server cipher key.
        aRipeMD160.Initialize();
        aRipeMD160.HashCore(aLatin1.GetBytes(sPassphrase));
        aRipeMD160.HashCore(aDataEntryB1.Data, aDataEntryB1.Offset, aDataEntryB1.Length);
        aRipeMD160.HashCore(aLatin1.GetBytes(m_sUserName));
        byte[] vbB2SC = aRipeMD160.HashFinal();

        byte[] vbServerCipherKey = _DecryptDataEntry ( aDataEntryB3, vbB2SC );

        // The second digest leaves out the passphrase. Decrypting B~2 with the recovered server
        // cipher key must reproduce it, and that only happens when the passphrase gave the right
        // key for B~3.
        aRipeMD160.Initialize();
        aRipeMD160.HashCore(aDataEntryB1.Data, aDataEntryB1.Offset, aDataEntryB1.Length);
        aRipeMD160.HashCore(aLatin1.GetBytes(m_sUserName));
        byte[] vbB3SC = aRipeMD160.HashFinal();
        byte[] vbDerivedPassphrase = _DecryptDataEntry(aDataEntryB2, vbServerCipherKey);

        // A mismatch returns WrongPassphrase before any key or contact is added.
        if ( ! FinUtil.CompareBytes(vbB3SC, vbDerivedPassphrase))
        {
            return FinAuthenticateResult.WrongPassphrase;
        }

        //--
        //!  Finally, we decode all RSA key entries
        //-
        foreach ( FstDataEntry aDataEntry in m_vFstDataEntries )
        {
            // Each entry whose selector starts with 'PSID~RSAKEY' is decrypted with the server
            // cipher key and parsed as a segment. It is then handed to _AddKey with its selector,
            // whose last character gives the key state.
            if ( aDataEntry.Selector.StartsWith("PSID~RSAKEY") )
            {
                byte[] vbEnvelope = _DecryptDataEntry(aDataEntry, vbServerCipherKey);
                FinSegment aXirsak = new FinSegment();
                aXirsak.ParseBytes(vbEnvelope, 0, vbEnvelope.Length);
                _AddKey(aDataEntry.Selector, aXirsak, vbServerCipherKey);
            }
        }

        // all keys have been read

        return FinAuthenticateResult.Success;
	}
	
	//--
	//! OnRelease
	//-
	protected override void OnRelease ()
	{
        // TrimToSize after Clear releases the list's capacity as well as its entries.
        m_vFstDataEntries.Clear();
        m_vFstDataEntries.TrimToSize();
        m_sUserName = null;
	}

    //--
    //! OnGetMaxKeyLength
    //-
    protected override int OnGetMaxKeyLength()
	{
		return RDH10;
	}

    //--
    //! OnGetSecurityProcVersionSet
    //-
    protected override int OnGetSecurityProcVersionSet(FinContact aContact)
    {
        return 515;
    }

    //==========================================================================================

    //--
    //! ReadFile
    //-
    private static byte[] _ReadFile ( string sFileName )
    {
        // The whole file goes into one array, and because Read may return fewer bytes than asked,
        // the loop repeats until nLength bytes are in.
        using ( FileStream aInStrm = File.OpenRead(sFileName) )
        {
            int nLength = (int) aInStrm.Length;
            byte[] vbFileData = new byte[nLength];
            int nOffset = 0;
            while ( nOffset < nLength )
            {
                nOffset += aInStrm.Read(vbFileData, nOffset, nLength - nOffset);
            }
            aInStrm.Close();
            return vbFileData;
        }
    }
    //--
    //! ParseDataEntry
    //-
    private FstDataEntry _ParseDataEntry ( byte[] vbData, ref int nOffset )
    {
        // One entry is laid out as a length-prefixed ASCII selector, a '+' byte, and then a
        // length-prefixed value.
        FstDataEntry aDataEntry = new FstDataEntry();

        // parse selector
        aDataEntry.Selector = _ParseSelector(vbData, ref nOffset);

        // A selector at the very end of the file with no value after it is rejected.
        if ( nOffset >= vbData.Length )
        {
            throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "FinSecurityMediaFST: No value part!");
        }

        if ( vbData[nOffset] != '+' )
        {
            throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "FinSecurityMediaFST: No plus delimiter!");
        }

        nOffset++;
        int nLength = _ParseLength(vbData, ref nOffset);
        // The entry keeps a reference to the whole file array plus an offset and length instead of
        // a copy, and _DecryptDataEntry copies the value before decrypting in place.
        aDataEntry.Data = vbData;
        aDataEntry.Offset = nOffset;
        aDataEntry.Length = nLength;
        // Afterwards nOffset points at the next entry's length field, which the loop in
        // OnSelectKeyFile relies on.
        nOffset += nLength;	// skip data
        return aDataEntry;
    }

    //--
    //! ParseSelector
    //-
    private static string _ParseSelector ( byte[] vbData, ref int nOffset )
    {
        int nLength = _ParseLength(vbData, ref nOffset);
        string sSelector = Encoding.ASCII.GetString(vbData, nOffset, nLength);
        nOffset += nLength;
        return sSelector;
    }

    //--
    //! ParseLength
    //-
    private static int _ParseLength ( byte[] vbData, ref int nOffset )
    {
        // A length field is 12 bytes: one leading byte, ten ASCII digits and one trailing byte,
        // and only the digits are read. For example, at offset 20 the digits are bytes 21 to 30
        // and the offset moves to 32.
        if (nOffset+12 > vbData.Length)
        {
            throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "FinSecurityMediaFST: Length truncated!");
        }

        string sLength = Encoding.ASCII.GetString(vbData, nOffset+1, 10);
        nOffset += 12;
        // Int32.Parse throws on text that is not a number, which also ends the parse.
        int nLength = Int32.Parse(sLength);

        // The parsed length must fit in what remains after the field, so callers can slice the
        // data without further checks.
        if (nOffset + nLength > vbData.Length)
        {
            throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "FinSecurityMediaFST: Data truncated!");
        }

        return nLength;
    }

    //--
    //! FindEntry
    //-
    private FstDataEntry _FindEntry ( string sSelectorStartsWith )
    {
        foreach ( FstDataEntry aDataEntry in m_vFstDataEntries )
        {
            // This is a prefix match, so a longer selector that begins with the given text also
            // matches.
            if ( aDataEntry.Selector.StartsWith(sSelectorStartsWith) )
            {
                return aDataEntry;
            }
        }
        return null;
    }

    //--
    //! AddKey
    //-
    private void _AddKey ( string          sSelector,
                           FinSegment      aXirsak,
                           byte[]          vbFileSC )
    {
        FinSecureKeyType aKeyType;
        // Element 3,1 names the key's owner ('S' server, 'U' user) and element 2,4 the key code.
        // The valid pairs are S/S, S/V, U/D, U/S and U/V, and anything else throws.
        string sKeyCode = aXirsak.GetStringElement(2,4);
        string sKeyLocation = aXirsak.GetStringElement(3,1);
        if ( sKeyLocation == "S" )
        {
            switch(sKeyCode)
            {
                case "S":
                    aKeyType = FinSecureKeyType.BankAuthenticationKey;
                    break;
                case "V":
                    aKeyType = FinSecureKeyType.BankCipheringKey;
                    break;
                default:
                    throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "FinSecurityMediaFST: Bad server key type!");
            }
        }
        else if ( sKeyLocation == "U" )
        {
            switch(sKeyCode)
            {
                case "D":
                    aKeyType = FinSecureKeyType.UserSignatureKey;
                    break;
                case "S":
                    aKeyType = FinSecureKeyType.UserAuthenticationKey;
                    break;
                case "V":
                    aKeyType = FinSecureKeyType.UserCipheringKey;
                    break;
                default:
                    throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "FinSecurityMediaFST: Bad user key type!");
            }
        }
        else
        {
            throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "FinSecurityMediaFST: Unknown key source!");
        }

        byte[] vbPublicKey = null;
        byte[] vbPrivateKey = null;

        CryRipeMD160 aRipeMD160 = new CryRipeMD160();
        FinByteBuffer aT1 = aXirsak.GetBinaryElement(4,1);
        // T1 is the RIPEMD-160 digest of the server cipher key passed from OnLoadKeyFile followed
        // by element 4,1, and it decrypts elements 4,2 and 4,3.
        aRipeMD160.Initialize();
        aRipeMD160.HashCore(vbFileSC, 0, vbFileSC.Length);
        aRipeMD160.HashCore(aT1.Bytes, aT1.Offset, aT1.Length);
        byte[] vbT1 = aRipeMD160.HashFinal();

        FinByteBuffer aW1 = aXirsak.GetBinaryElement(4,2);
        FinByteBuffer aE1 = aXirsak.GetBinaryElement(4,3);
        // If either encrypted element is missing, the entry is skipped without adding a key or
        // contact.
        if ( aW1 == null || aE1 == null)
        {
            return;
        }

        _DecryptWithT(aW1.Bytes, aW1.Offset, aW1.Length, vbT1);
        // The decrypted element 4,3 becomes the public key.
        vbPublicKey = _DecryptWithT(aE1.Bytes, aE1.Offset, aE1.Length, vbT1);

        // Only user keys have a private part, in element group 5. T2 hashes the same server cipher
        // key with element 5,1 and decrypts element 5,2, while server keys keep a null private
        // key.
        if ( sKeyLocation == "U" )
        {
            FinByteBuffer aT2 = aXirsak.GetBinaryElement(5,1);
            aRipeMD160.Initialize();
            aRipeMD160.HashCore(vbFileSC, 0, vbFileSC.Length);
            aRipeMD160.HashCore(aT2.Bytes, aT2.Offset, aT2.Length);
            byte[] vbT2 = aRipeMD160.HashFinal();

            FinByteBuffer aS1 = aXirsak.GetBinaryElement(5,2);
            // A user key without element 5,2 is skipped entirely, just like one with a missing
            // public key.
            if ( aS1 == null )
            {
                return;
            }
            vbPrivateKey = _DecryptWithT(aS1.Bytes, aS1.Offset, aS1.Length, vbT2);
        }

        FinSecureKey aSecureKey = new FinSecureKey(vbPublicKey, vbPrivateKey);
        // Country code, bank code, user ID, key number and key version come from data element 2 of
        // the segment, subfields 1, 2, 3, 5 and 6.
        aSecureKey.CountryCode = aXirsak.GetStringElement(2,1);
        aSecureKey.BankCode = aXirsak.GetStringElement(2,2);
        aSecureKey.UserID = aXirsak.GetStringElement(2,3);

        aSecureKey.KeyType = aKeyType;
        aSecureKey.KeyNumber = aXirsak.GetIntegerElement(2,5);
        aSecureKey.KeyVersion = aXirsak.GetIntegerElement(2,6);

        // The selector's last character sets the state: 'A' means active and 'T' passive. Any
        // other ending throws before the key is added.
        char cKeyState = sSelector[sSelector.Length-1];
        switch(cKeyState)
        {
            case 'A':
                aSecureKey.KeyState = FinSecureKeyState.Active;
                break;
            case 'T':
                aSecureKey.KeyState = FinSecureKeyState.Passive;
                break;
            default:
                throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "FinSecurityMediaFST: Unknown key status!");
        }

        AddKey(aSecureKey);

        // Create a contact matching the cipher key.

        if (aKeyType == FinSecureKeyType.UserCipheringKey)
        {
            // Only a user ciphering key creates a contact. It carries the key's country code, bank
            // code and user ID plus the user name from OnLoadKeyFile.
            FinContact aContact = CreateContact();
            aContact.CountryCode = aSecureKey.CountryCode;
            aContact.BankCode = aSecureKey.BankCode;
            aContact.UserID = aSecureKey.UserID;
            aContact["UserName"] = m_sUserName;
            AddContact (aContact);
        }

    }

    //--
    //! Decrypt a scrambled data entry
    //!
    //! @param aDataEntry     data entry
    //! @param vbSC           symmetric cipher key for decrypting the plain data
    //!
    //-
    private static byte[] _DecryptDataEntry ( FstDataEntry aDataEntry,
                                              byte[] vbSC )
    {
        // T is the 20-byte RIPEMD-160 digest of the given key, and _DecryptWithT indexes it up to
        // byte 19.
        CryRipeMD160 aRipeMD160 = new CryRipeMD160();
        aRipeMD160.Initialize();
        aRipeMD160.HashCore(vbSC);
        byte[] vbT = aRipeMD160.HashFinal();

        // Decrypting a copy leaves the file bytes behind the entry unchanged, so the same entry
        // can be decrypted again, as B~2, B~3 and the key entries are.
        byte[] vbDataCopy = new byte[aDataEntry.Length];
        Buffer.BlockCopy(aDataEntry.Data, aDataEntry.Offset, vbDataCopy, 0, aDataEntry.Length);
        byte[] vbDataPlain = _DecryptWithT(vbDataCopy, 0, vbDataCopy.Length, vbT);

        // The first 20 bytes of the plain data are dropped, so 48 bytes after unpadding leave a
        // 28-byte result. Fewer than 20 bytes counts as a broken file.
        if (vbDataPlain.Length < 20)
        {
            throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "FinSecurityMediaFST: Plain data too short!");
        }

        byte[] vbResult = new byte[vbDataPlain.Length - 20];
        Buffer.BlockCopy(vbDataPlain, 20, vbResult, 0, vbResult.Length);
        return vbResult;
    }

    //--
    //! Decrypt with secret T
    //!
    //! Decrypts the given data in place and returns a copy without padding.
    //-
    private static byte[] _DecryptWithT ( byte[] vbData,
                                          int    nOffset,
                                          int    nLength,
                                          byte[] vbT )
    {

        // The input must be a non-empty multiple of 8 bytes, so 24 passes while 0 or 20 throws.
        if ( nLength == 0 || (nLength & 7) != 0 )
        {
            throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "FinSecurityMediaFST: Bad encrypted length!");
        }

        //--
        //!  IV
        //-
        byte[] vbIV = new byte[16];
        // The 16-byte IV is T[2..9] followed by T[11..18].
        for ( int i = 0; i < 8; i += 1 )
        {
            vbIV[i]   = vbT[i+2];
            vbIV[i+8] = vbT[i+11];
        }

        //--
        //!  KEY
        //-
        byte[] vbKey = new byte[8];
        // The 8-byte key alternates the raw T bytes 19, 0, 10 and 1 with XORs of adjacent pairs.
        // For example, T[19]=0x0F and T[0]=0xF0 make key bytes 7, 6 and 5 equal to 0x0F, 0xFF and
        // 0xF0.
        vbKey[7] = vbT[19];
        vbKey[6] = (byte) (vbT[19] ^ vbT[0]);
        vbKey[5] = vbT[0];
        vbKey[4] = (byte) (vbT[0] ^ vbT[10]);
        vbKey[3] = vbT[10];
        vbKey[2] = (byte) (vbT[10] ^ vbT[1]);
        vbKey[1] = vbT[1];
        vbKey[0] = (byte) (vbT[1] ^ vbT[19]);

        CryTrippleDES aDES = new CryTrippleDES(16, vbKey);
        aDES.Initialize(vbIV, false);

        // Blocks are processed in place in vbData, so the caller's buffer ends up holding the
        // decrypted bytes.
        for ( int i = 0; i < nLength; i += 8 )
        {
            aDES.CryptBlock(vbData, nOffset+i, vbData, nOffset+i);
        }

        //algorithm to strip padding bytes
        byte nPadLength = vbData[nOffset+nLength-1];
        // The last plain byte is read as a pad count and removed only when it is 1 to 8. So 24
        // bytes ending in 05 return 19 bytes, while an ending of 00 or 0x20 returns all 24.
        if (nPadLength >= 1 && nPadLength <= 8 && nLength >= nPadLength)
        {
            nLength -= nPadLength;
        }

        // The result is a new array, separate from the buffer that was decrypted in place.
        byte[] vbData2 = new byte[nLength];
        Buffer.BlockCopy(vbData, nOffset, vbData2, 0, nLength);
        return vbData2;
    }

    //------------------------------------------------------------------------------------------
    //
    private ArrayList m_vFstDataEntries;
    /// <summary>
    /// OnLoadKeyFile sets this before any digest or contact uses it, and OnRelease clears it.
    /// </summary>
    private string m_sUserName;

    //==========================================================================================

    //--
    //! FstDataEntry
    //!
    //! A data entry is basically an array of bytes with a selector which identifies its contents.
    //! The '+' from the SFM file is stripped when parsing it.
    //-
    private class FstDataEntry
    {
        /// <summary>
        /// Data is the whole file array shared by all entries, and Offset and Length mark this
        /// entry's value within it.
        /// </summary>
        public string Selector;
        public byte[] Data;
        public int Offset;
        public int Length;

    };
}
}
