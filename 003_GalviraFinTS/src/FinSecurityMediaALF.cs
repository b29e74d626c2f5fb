/*
 * Reads an ALF key container file and turns it into one contact and up to four keys for the
 * key-file security medium. OnSelectKeyFile must run first: it accepts the file only when its
 * exact length is one of three layout sizes and its nine-character header names a known layout,
 * keeps all bytes in m_vbContent and records the layout version in m_nAlfVersion. OnLoadKeyFile
 * then hashes the passphrase into an intermediate key, decrypts the stored file key and checks its
 * RIPEMD-160 digest against the digest in the file. Only after that check does it extract user and
 * bank data, the file state and the key slots at version-dependent offsets. OnRelease wipes the
 * buffered content.
 */
using System;
using System.IO;
using System.Text;
using Galvira.Crypto;

using Xenocode.Client.Attributes;

namespace Galvira.FinTS
{
	/// <summary>
	/// Represents a security medium as an ALF file.
	/// <para/>
	/// An ALF file, typcially named "SIZBNKDT.ALF" is the
	/// local key container that stores the client's keys
	/// <see cref="FinSecureKeyType.UserCipheringKey"/> &amp; 
	/// <see cref="FinSecureKeyType.UserAuthenticationKey"/>
	/// and the server's public keys.
	/// <para/>
	/// HBCI/FinTSv1.0 demands support for key lengths
	/// greater than 96 octets (768 bit).
	/// In FinTSv3.0 the maximum key length is 256 octets (2048  bit).
	/// </summary>
	[RenameSymbol(false)]
	public class FinSecurityMediaALF : FinSecurityMediaKeyFile
	{
		[EntryPoint]
		public FinSecurityMediaALF()
		{
		}
		
		/// <summary>
		/// Response to a <see cref="FinSecurityMediaKeyFile.SelectKeyFile"/> call.
		/// <para/>
		/// For derived types <c>ALF</c> or <c>SKC</c> overrides.
		/// <para/>
		/// To be inherited by derived types.
		/// </summary>
		/// <param name="sFileName">File name.</param>
		/// <returns>Result code.</returns>
		protected override FinAuthenticateResult OnSelectKeyFile(string sFileName)
		{
			// The whole file is read into memory, and the using block closes the stream on every
			// return path, including the WrongSecurityMedia returns.
			using(FileStream aFile = File.OpenRead(sFileName))
			{
				// The length alone picks no version; it only has to equal 870, 1832 or 3368 bytes.
				// Any other size, an empty file included, is rejected before a single byte is
				// read.
				int nLength = (int)aFile.Length;
				
				switch(nLength)
				{
					case ALFHBCI01_LENGTH:
					case ALFHBCI02_LENGTH:
					case ALFHBCI10_LENGTH:
					m_vbContent = new Byte[nLength];
					// _Read keeps calling Stream.Read until all nLength bytes have arrived,
					// because one call may deliver fewer bytes.
					_Read(aFile, m_vbContent, 0, nLength);
					
					// All three headers are nine characters long, so the version-1 header length
					// works for each of them. Code page 1252 maps every byte to exactly one
					// character.
					String sAlfHeader = g_aEncoding.GetString(m_vbContent, 0, ALFHBCI01_HEADER.Length);
					
					// The version comes from the header text, not from which length matched. A
					// file of an accepted size with an unknown header is still rejected.
					switch(sAlfHeader)
					{
						case ALFHBCI01_HEADER:
						m_nAlfVersion = 1;
						break;
						case ALFHBCI02_HEADER:
						m_nAlfVersion = 2;
						break;
						case ALFHBCI10_HEADER:
						m_nAlfVersion = 10;
						break;
						default:
						return FinAuthenticateResult.WrongSecurityMedia;
					}
					break;
					default:
					return FinAuthenticateResult.WrongSecurityMedia;
				}
			}
			return FinAuthenticateResult.Success;
		}
		
		/// <summary>
		/// Response to an <see cref="FinPin.LoadKeyFile"/> call.
		/// The security media has already been selected
		/// by <see cref="OnSelectKeyFile"/>.
		/// <para/>
		/// For derived types <c>ALF</c> or <c>SKC</c> overrides.
		/// <para/>
		/// To be inherited by derived types.
		/// </summary>
		/// <param name="sUserName">User name.</param>
		/// <param name="sPassphrase">Passphrase.</param>
		/// <returns>Result code.</returns>
		protected override FinAuthenticateResult OnLoadKeyFile(string sUserName, string sPassphrase)
		{
			// calculate the intermediate key based on the passphrase
			Byte[] vbIntKey = _GetIntermediateKey(sPassphrase);
			
			// decrypt the file key with the intermediate key
			Byte[] vbFileKey = _GetFileKey(m_vbContent, vbIntKey);
			
			// compute a digest based on the file key (and check the result
			// against the value stored in the file)
			Byte[] vbFileKeyHash = _RipeMD160(vbFileKey);
			
			// The file key and its digest sit at offsets 42 and 58 in all three layouts, which is
			// why the version-1 constants serve every version here. RIPEMD-160 yields 20 bytes,
			// matching the 20-byte stored digest. A mismatch means the passphrase produced the
			// wrong file key.
			if(_Compare(vbFileKeyHash, 0, m_vbContent, ALFHBCI01_FILEKEYHASH_OFFSET, ALFHBCI01_FILEKEYHASH_LENGTH) == false)
			{
				// The return happens before any contact or key is added, so a wrong passphrase
				// leaves the medium with nothing registered.
				return FinAuthenticateResult.WrongPassphrase;
			}
			
			// A triple-DES key to decipher the file content itself.
			Byte[] vbContentKey = new Byte[]{
				0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
				0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
			};
			
			
			// extract the user and bank data
			
			Byte[] vbUserId;
			Byte[] vbBankCode;
			Byte[] vbCommAddr;
			
			String sBankUserId;
			
			// Version 1 keeps the bank code at 758, the address at 774 and the bank user ID at
			// 524, whereas version 2 uses 110, 126 and 238. Version 10 goes through the else
			// branch because its offsets for these fields equal the version-2 ones.
			if(m_nAlfVersion == 1)
			{
				vbUserId		= _Decrypt(vbContentKey, m_vbContent, ALFHBCI01_USERID_OFFSET, ALFHBCI01_USERID_LENGTH);
				vbBankCode		= _Decrypt(vbContentKey, m_vbContent, ALFHBCI01_BANKCODE_OFFSET, ALFHBCI01_BANKCODE_LENGTH);
				vbCommAddr		= _Decrypt(vbContentKey, m_vbContent, ALFHBCI01_COMMADDRESS_OFFSET, ALFHBCI01_COMMADDRESS_LENGTH);
				// The bank user ID is read as plain text, not decrypted. Its trailing NUL padding
				// is stripped, so "12345" followed by NULs becomes "12345".
				sBankUserId		= g_aEncoding.GetString(m_vbContent, ALFHBCI01_BANKUSERID_OFFSET, ALFHBCI01_BANKUSERID_LENGTH).TrimEnd(new Char[]{'\u0000'});
			}
			else // (m_nAlfVersion >= 2)
			{
				vbUserId		= _Decrypt(vbContentKey, m_vbContent, ALFHBCI02_USERID_OFFSET, ALFHBCI02_USERID_LENGTH);
				vbBankCode		= _Decrypt(vbContentKey, m_vbContent, ALFHBCI02_BANKCODE_OFFSET, ALFHBCI02_BANKCODE_LENGTH);
				vbCommAddr		= _Decrypt(vbContentKey, m_vbContent, ALFHBCI02_COMMADDRESS_OFFSET, ALFHBCI02_COMMADDRESS_LENGTH);
				sBankUserId		= g_aEncoding.GetString(m_vbContent, ALFHBCI02_BANKUSERID_OFFSET, ALFHBCI02_BANKUSERID_LENGTH).TrimEnd(new Char[]{'\u0000'});
			}
			
			// The decrypted fields are padded in front, so leading NULs are trimmed here, unlike
			// the bank user ID above.
			String sUserId		= g_aEncoding.GetString(vbUserId, 0, vbUserId.Length).TrimStart(new Char[]{'\u0000'});
			String sBankCode	= g_aEncoding.GetString(vbBankCode, 0, vbBankCode.Length).TrimStart(new Char[]{'\u0000'});
			String sCommAddr	= g_aEncoding.GetString(vbCommAddr, 0, vbCommAddr.Length).TrimStart(new Char[]{'\u0000'});
			
			// create a contact
			FinContact aContact = CreateContact();
			aContact.UserID = sUserId;
			aContact.CountryCode = "280";
			aContact.BankCode = sBankCode;
			aContact.SetCommService(FinCommService.TcpIp, sCommAddr, null);
			
			// The contact is added before the keys are examined, so it is registered even when
			// every key slot turns out empty.
			AddContact(aContact);
			
			// extract the file state
			int nFileState = _GetFileState(m_vbContent);
			
			FinSecureKeyState nUserKeyState;
			FinSecureKeyState nBankKeyState;
			
			// _GetFileState returns only 1, 2, 3 or 9 and throws for any other byte. For example,
			// state 3 gives both user keys Passive and both bank keys Active.
			switch(nFileState)
			{
				case 1:	// no user keys + no bank keys
				nUserKeyState = FinSecureKeyState.New;
				nBankKeyState = FinSecureKeyState.Null;
				break;
				
				case 2:	// user keys + no bank keys
				nUserKeyState = FinSecureKeyState.New;
				nBankKeyState = FinSecureKeyState.Active;
				break;
				
				case 3:	// user keys + bank keys
				nUserKeyState = FinSecureKeyState.Passive;
				nBankKeyState = FinSecureKeyState.Active;
				break;
				
				case 9:	// user keys + bank keys + user keys personalized at bank
				nUserKeyState = FinSecureKeyState.Active;
				nBankKeyState = FinSecureKeyState.Active;
				break;
				
				default:
				nUserKeyState = FinSecureKeyState.Null;
				nBankKeyState =	FinSecureKeyState.Null;
				break;
			}
			
			int nOffsetUserCipKey;
			int nOffsetUserSigKey;
			
			if(m_nAlfVersion == 1)
			{
				nOffsetUserCipKey = ALFHBCI01_USERCIPKEY_OFFSET;
				nOffsetUserSigKey = ALFHBCI01_USERSIGKEY_OFFSET;
			}
			else if(m_nAlfVersion == 2)
			{
				nOffsetUserCipKey = ALFHBCI02_USERCIPKEY_OFFSET;
				nOffsetUserSigKey = ALFHBCI02_USERSIGKEY_OFFSET;
			}
			else
			{
				nOffsetUserCipKey = ALFHBCI10_USERCIPKEY_OFFSET;
				nOffsetUserSigKey = ALFHBCI10_USERSIGKEY_OFFSET;
			}
			
			// extract the user ciphering key
			FinSecureKey aCipheringKey = _ExtractUserKey(m_vbContent, nOffsetUserCipKey, vbFileKey);
			
			// _ExtractUserKey returns null when the slot's number or version field reads 999, so
			// an empty slot adds no key.
			if(aCipheringKey != null)
			{
				aCipheringKey.KeyType	= FinSecureKeyType.UserCipheringKey;
				aCipheringKey.CountryCode	= "280";
				aCipheringKey.UserID = sUserId;
				aCipheringKey.BankCode = sBankCode;
				aCipheringKey.KeyState = nUserKeyState;
				
				AddKey(aCipheringKey);
			}
			
			// extract the user authentication key
			FinSecureKey aAuthKey = _ExtractUserKey(m_vbContent, nOffsetUserSigKey, vbFileKey);
			if(aAuthKey != null)
			{
				aAuthKey.KeyType	= FinSecureKeyType.UserAuthenticationKey;
				aAuthKey.CountryCode	= "280";
				aAuthKey.UserID = sUserId;
				aAuthKey.BankCode = sBankCode;
				aAuthKey.KeyState = nUserKeyState;
				
				AddKey(aAuthKey);
				// The authentication key's number becomes the contact's SecurityProcVersion. Only
				// a key longer than 96 octets sets FinTSVersion to 300; otherwise the contact
				// keeps the value it was created with.
				aContact.SecurityProcVersion = aAuthKey.KeyNumber;
				if(aAuthKey.KeyLength > 96)
				{
					aContact.FinTSVersion = 300;
				}
			}
			
			// extract the bank ciphering key
			int nOffsetBankCipKey;
			int nOffsetBankSigKey;
			
			if(m_nAlfVersion == 1)
			{
				nOffsetBankCipKey = ALFHBCI01_BANKCIPKEY_OFFSET;
				nOffsetBankSigKey = ALFHBCI01_BANKSIGKEY_OFFSET;
			}
			else if(m_nAlfVersion == 2)
			{
				nOffsetBankCipKey = ALFHBCI02_BANKCIPKEY_OFFSET;
				nOffsetBankSigKey = ALFHBCI02_BANKSIGKEY_OFFSET;
			}
			else
			{
				nOffsetBankCipKey = ALFHBCI10_BANKCIPKEY_OFFSET;
				nOffsetBankSigKey = ALFHBCI10_BANKSIGKEY_OFFSET;
			}
			
			// Bank slots hold only an unencrypted public modulus, which is why no file key is
			// passed in.
			FinSecureKey aBankCipKey = _ExtractBankKey(m_vbContent, nOffsetBankCipKey);
			
			if(aBankCipKey != null)
			{
				aBankCipKey.KeyType		= FinSecureKeyType.BankCipheringKey;
				aBankCipKey.CountryCode	= "280";
				// Bank keys are tagged with the bank user ID read from the file, while user keys
				// carry the decrypted user ID.
				aBankCipKey.UserID		= sBankUserId;
				aBankCipKey.BankCode	= sBankCode;
				aBankCipKey.KeyState	= nBankKeyState;
				
				AddKey(aBankCipKey);
			}
			
			// extract the bank authentication key
			FinSecureKey aBankAuthKey = _ExtractBankKey(m_vbContent, nOffsetBankSigKey);
			if(aBankAuthKey != null)
			{
				aBankAuthKey.KeyType	= FinSecureKeyType.BankAuthenticationKey;
				aBankAuthKey.CountryCode	= "280";
				aBankAuthKey.UserID		= sBankUserId;
				aBankAuthKey.BankCode	= sBankCode;
				aBankAuthKey.KeyState	= nBankKeyState;
				
				AddKey(aBankAuthKey);
			}
			
			return FinAuthenticateResult.Success;
		}
		
		/// <summary>
		/// Releases the instances internal resources.
		/// To be inherited by derived types.
		/// </summary>
		protected override void OnRelease()
		{
			// Array.Clear overwrites the bytes, so the dropped buffer no longer holds the file
			// contents. The null check lets OnRelease run before any select, or twice.
			if(m_vbContent != null)
			{
				Array.Clear(m_vbContent, 0, m_vbContent.Length);
			}
			m_vbContent = null;
		}
		
		/// <summary>
		/// <c>ALF</c> and <c>SKC</c> are limited to <c>96</c> octets.
		/// <c>256</c> octets are used exclusinvely for <c>SKC 3.0</c>.
		/// <para/>
		/// To be inherited by derived types.
		/// </summary>
		/// <returns>The maximum length of a key in octets.</returns>
		protected override int OnGetMaxKeyLength()
		{
			// The results match the modulus lengths that the extract helpers use: 96 for version
			// 1, 256 for version 2 and RDH10 for version 10.
			if(m_nAlfVersion >= 10)
			{
				return RDH10;
			}
			else if(m_nAlfVersion >= 2)
			{
				return 256;
			}
			
			return 96;
		}
		
		/// <summary>
		/// SecurityProcVersionSet
		/// <para/>
		/// To be inherited by derived types.
		/// </summary>
		/// <param name="aContact">Peer.</param>
		/// <returns>The used algorithm set.</returns>
		protected override int OnGetSecurityProcVersionSet(FinContact aContact)
		{
			// Versions 2 and 10 both report 515, and version 1 reports 1.
			if(m_nAlfVersion > 1)
			{
				return 515;
			}
			return 1;
		}
		
		//////////////////////////////////////////////////////////////////////
		//// resource management
		
		private FinSecureKey _ExtractUserKey(Byte[] vbContent, int nOffset, Byte[] vbKeys)
		{
			// version infos are stored at the first offset
			int nKeyNumber = _ExtractNumber(vbContent, nOffset, 3);
			// Each slot starts with a three-digit ASCII key number followed by a three-digit
			// version. For example, "001002" gives number 1 and version 2.
			int nKeyVersion = _ExtractNumber(vbContent, nOffset + 3, 3);
			
			if(nKeyNumber == 999 || nKeyVersion == 999)
			{
				return null;
			}
			
			// the key data is stored at the second offset
			nOffset += (3 + 3);
			
			int nKeyLength;
			
			Byte[] vbModulus;
			Byte[] vbExponent;
			
			// In version 1 the modulus is stored in clear and only the exponent is encrypted. 6
			// header bytes plus 96 plus 96 gives 198, the user slot length; for version 2, 6 + 256
			// + 256 gives 518.
			if(m_nAlfVersion == 1)
			{
				nKeyLength = 96;
				vbModulus = new Byte[nKeyLength];
				Buffer.BlockCopy(vbContent, nOffset, vbModulus, 0, nKeyLength); // copy unencrypted modulus
				
				// User key material is decrypted with the 16-byte file key recovered from the
				// passphrase.
				vbExponent = _Decrypt(vbKeys, vbContent, nOffset + nKeyLength, nKeyLength);
			}
			else if(m_nAlfVersion == 2)
			{
				nKeyLength = 256;
				vbModulus = _Decrypt(vbKeys, vbContent, nOffset, nKeyLength);
				
				vbExponent = _Decrypt(vbKeys, vbContent, nOffset + nKeyLength, nKeyLength);
			}
			else // if(m_nAlfVersion == 10)
			{
				// Version 10 uses the RDH10 length for both the modulus and the exponent.
				nKeyLength = RDH10;
				vbModulus = _Decrypt(vbKeys, vbContent, nOffset, nKeyLength);
				
				vbExponent = _Decrypt(vbKeys, vbContent, nOffset + nKeyLength, nKeyLength);
			}
			
			FinSecureKey aKey = new FinSecureKey(vbModulus, vbExponent);
			
			aKey.KeyNumber = nKeyNumber;
			aKey.KeyVersion = nKeyVersion;
			
			return aKey;
		}
		
		/// <summary>
		/// A bank slot is the six header digits followed by the clear modulus only. For version 1,
		/// 6 + 96 gives 102, and for version 2, 6 + 256 gives 262, the bank slot lengths. The key
		/// is built with a null exponent.
		/// </summary>
		private FinSecureKey _ExtractBankKey(Byte[] vbContent, int nOffset)
		{
			// version infos are stored at the first offset
			int nKeyNumber = _ExtractNumber(vbContent, nOffset, 3);
			int nKeyVersion = _ExtractNumber(vbContent, nOffset + 3, 3);
			
			if(nKeyNumber == 999 || nKeyVersion == 999)
			{
				return null;
			}
			
			// the key data is stored at the second offset
			nOffset += (3 + 3);
			
			int nKeyLength;
			
			if(m_nAlfVersion == 1)
			{
				nKeyLength = 96;
			}
			else if(m_nAlfVersion == 2)
			{
				nKeyLength = 256;
			}
			else
			{
				nKeyLength = RDH10;
			}
			Byte[] vbModulus = new Byte[nKeyLength];
			Buffer.BlockCopy(vbContent, nOffset, vbModulus, 0, nKeyLength); // copy unencrypted modulus
			
			FinSecureKey aKey = new FinSecureKey(vbModulus, null);
			
			aKey.KeyNumber = nKeyNumber;
			aKey.KeyVersion = nKeyVersion;
			
			return aKey;
		}
		
		private static int _ExtractNumber(Byte[] vbContent, int nOffset, int nLength)
		{
			int nNumber = 0;
			
			// Parsing stops at the first non-digit. For example, "12x" gives 12, a field that
			// starts with a non-digit gives 0, and "999" gives the empty-slot marker.
			for(int nIndex = 0; nIndex != nLength; ++nIndex)
			{
				Byte bc = vbContent[nOffset + nIndex];
				// digits only
				if(bc<(byte)Convert.ToChar('0') || bc>(byte)Convert.ToChar('9'))
				{
					break;
				}
				nNumber *= 10;
				// Subtracting 0x30 turns an ASCII digit byte into its value, so '7' (0x37) becomes
				// 7.
				nNumber += bc - 0x30;
			}
			
			return nNumber;
		}
		
		private static int _GetFileState(Byte[] vbContent)
		{
			// The state is a single ASCII digit at offset 9, directly after the header. A byte '3'
			// returns 3.
			Byte b9 = vbContent[9];
			switch(b9)
			{
				case (byte)'1':	// no user keys + no bank keys
				case (byte)'2':	// user keys + no bank keys
				case (byte)'3':	// user keys + bank keys
				case (byte)'9':	// user keys + bank keys + user keys personalized at bank
				return (int)b9-(int)'0';
			}
			// Any undefined state ends OnLoadKeyFile with this exception rather than with a result
			// code, after the contact has already been added.
			throw new FinSecurityException(FinSecurityExceptionCode.BrokenKeyFile, "Undefined file state.");
		}
		
		private static Byte[] _GetFileKey(Byte[] vbContent, Byte[] vbIntermediateKey)
		{
			// The file key is 16 encrypted bytes at offset 42, decrypted with the
			// passphrase-derived key.
			return _Decrypt(vbIntermediateKey, vbContent, ALFHBCI01_FILEKEY_OFFSET, ALFHBCI01_FILEKEY_LENGTH);
		}
		
		private Byte[] _GetIntermediateKey(String sPassphrase)
		{
			// Version 1 uses one prefix, and versions 2 and 10 share the other. The passphrase is
			// appended to it, encoded with code page 1252 and hashed, so the same passphrase
			// yields different keys for different versions.
			String sPrefix = m_nAlfVersion == 1 ? "ALF-AG_RALFN" : "ALFAG_BANCO";
			
			String sSeed = sPrefix + sPassphrase;
			Byte[] vbSeed = g_aEncoding.GetBytes(sSeed);
			
			Byte[] vbHash = _RipeMD160(vbSeed);
			
			Byte[] vbKey = _IntermediateKeyFromHash(vbHash);
			
			return vbKey;
		}
		
		private static Byte[] _IntermediateKeyFromHash(Byte[] vbHash)
		{
			// The 16-byte key takes digest bytes 2 to 9 and then 11 to 18. Bytes 0, 1, 10 and 19
			// of the 20-byte digest are never used.
			Byte[] vbKey = new Byte[16];
			vbKey[0] = vbHash[2];
			vbKey[1] = vbHash[3];
			vbKey[2] = vbHash[4];
			vbKey[3] = vbHash[5];
			vbKey[4] = vbHash[6];
			vbKey[5] = vbHash[7];
			vbKey[6] = vbHash[8];
			vbKey[7] = vbHash[9];
			//
			vbKey[8] = vbHash[11];
			vbKey[9] = vbHash[12];
			vbKey[10] = vbHash[13];
			vbKey[11] = vbHash[14];
			vbKey[12] = vbHash[15];
			vbKey[13] = vbHash[16];
			vbKey[14] = vbHash[17];
			vbKey[15] = vbHash[18];
			return vbKey;
		}
		
		private static Byte[] _RipeMD160(Byte[] vbContent)
		{
			return _RipeMD160(vbContent, 0, vbContent.Length);
		}
		
		private static Byte[] _RipeMD160(Byte[] vbContent, int nOffset, int nLength)
		{
			// A new hasher is created for every call, so no hashing state carries over between
			// calls.
			CryRipeMD160 aRipeMD = new CryRipeMD160();
			aRipeMD.Initialize();
			aRipeMD.HashCore(vbContent, nOffset, nLength);
			Byte[] vbHash = aRipeMD.HashFinal();
			
			return vbHash;
		}
		
		private static Byte[] _Decrypt(Byte[] vbKeys, Byte[] vbContent, int nOffset, int nLength)
		{
			// Every caller passes a 16-byte key: the intermediate key, the content key or the file
			// key.
			CryBlockCipher xDes = new CryTrippleDES(vbKeys.Length);
			xDes.Initialize(vbKeys, false);
			
			Byte[] vbClear = new Byte[nLength];
			
			// The content is processed in 8-byte blocks. Every fixed length passed in, namely 16,
			// 32, 96 and 256, is a multiple of 8.
			for(int nIndex = 0; nIndex < nLength; nIndex += 8)
			{
				xDes.CryptBlock(vbContent, nOffset + nIndex, vbClear, nIndex);
			}
			
			return vbClear;
		}
		
		private static void _Read(Stream aStream, Byte[] vbContent, int nOffset, int nLength)
		{
			for(;;)
			{
				// After a short read the offset moves past the bytes received and the remaining
				// count shrinks, until nothing is left.
				int nRead = aStream.Read(vbContent, nOffset, nLength);
				nLength -= nRead;
				
				if(nLength == 0)
				{
					return;
				}
				nOffset += nRead;
			}
		}
		
		private static bool _Compare(Byte[] vb1, int nOffset1, Byte[] vb2, int nOffset2, int nLength)
		{
			// The comparison returns false at the first differing byte. A zero length returns
			// true.
			for(int nIndex = 0; nIndex != nLength; ++nIndex)
			{
				if(vb1[nOffset1 + nIndex] != vb2[nOffset2 + nIndex])
				{
					return false;
				}
			}
			
			return true;
		}
		
		//////////////////////////////////////////////////////////////////////
		
		private const string	ALFHBCI01_HEADER				= "ALFHBCI01";
		/// <summary>
		/// The version-1 layout ends with the communication address at 774 plus 96, which gives the
		/// total of 870 bytes.
		/// </summary>
		private const int		ALFHBCI01_STATUS_OFFSET			= 9;
		private const int		ALFHBCI01_RESERVED01_OFFSET		= 10;
		private const int		ALFHBCI01_RESERVED01_LENGTH		= 32;
		private const int		ALFHBCI01_FILEKEY_OFFSET		= 42;
		private const int		ALFHBCI01_FILEKEY_LENGTH		= 16;
		private const int		ALFHBCI01_FILEKEYHASH_OFFSET	= 58;
		private const int		ALFHBCI01_FILEKEYHASH_LENGTH	= 20;
		private const int		ALFHBCI01_USERID_OFFSET			= 78;
		private const int		ALFHBCI01_USERID_LENGTH			= 32;
		private const int		ALFHBCI01_RESERVED02_OFFSET		= 110;
		private const int		ALFHBCI01_RESERVED02_LENGTH		= 2;
		private const int		ALFHBCI01_SIGNATUREID_OFFSET	= 112;
		private const int		ALFHBCI01_SIGNATUREID_LENGTH	= 16;
		private const int		ALFHBCI01_USERCIPKEY_OFFSET		= 128;
		private const int		ALFHBCI01_USERCIPKEY_LENGTH		= 198;
		private const int		ALFHBCI01_USERSIGKEY_OFFSET		= 326;
		private const int		ALFHBCI01_USERSIGKEY_LENGTH		= 198;
		private const int		ALFHBCI01_BANKUSERID_OFFSET		= 524;
		private const int		ALFHBCI01_BANKUSERID_LENGTH		= 30;
		private const int		ALFHBCI01_BANKCIPKEY_OFFSET		= 554;
		private const int		ALFHBCI01_BANKCIPKEY_LENGTH		= 102;
		private const int		ALFHBCI01_BANKSIGKEY_OFFSET		= 656;
		private const int		ALFHBCI01_BANKSIGKEY_LENGTH		= 102;
		private const int		ALFHBCI01_BANKCODE_OFFSET		= 758;
		private const int		ALFHBCI01_BANKCODE_LENGTH		= 16;
		private const int		ALFHBCI01_COMMADDRESS_OFFSET	= 774;
		private const int		ALFHBCI01_COMMADDRESS_LENGTH	= 96;
		private const int		ALFHBCI01_LENGTH				= 870;
		
		/// <summary>
		/// The version-2 layout reorders the user data and widens the key slots. The bank signature
		/// slot at 1570 plus 262 ends exactly at 1832.
		/// </summary>
		private const string	ALFHBCI02_HEADER				= "ALFHBCI02";
		private const int		ALFHBCI02_STATUS_OFFSET			= 9;
		private const int		ALFHBCI02_RESERVED01_OFFSET		= 10;
		private const int		ALFHBCI02_RESERVED01_LENGTH		= 32;
		private const int		ALFHBCI02_FILEKEY_OFFSET		= 42;
		private const int		ALFHBCI02_FILEKEY_LENGTH		= 16;
		private const int		ALFHBCI02_FILEKEYHASH_OFFSET	= 58;
		private const int		ALFHBCI02_FILEKEYHASH_LENGTH	= 20;
		private const int		ALFHBCI02_USERID_OFFSET			= 78;
		private const int		ALFHBCI02_USERID_LENGTH			= 32;
		private const int		ALFHBCI02_BANKCODE_OFFSET		= 110;
		private const int		ALFHBCI02_BANKCODE_LENGTH		= 16;
		private const int		ALFHBCI02_COMMADDRESS_OFFSET	= 126;
		private const int		ALFHBCI02_COMMADDRESS_LENGTH	= 96;
		private const int		ALFHBCI02_SIGNATUREID_OFFSET	= 222;
		private const int		ALFHBCI02_SIGNATUREID_LENGTH	= 16;
		private const int		ALFHBCI02_BANKUSERID_OFFSET		= 238;
		private const int		ALFHBCI02_BANKUSERID_LENGTH		= 30;
		private const int		ALFHBCI02_UNKNOWN01_OFFSET		= 268;
		private const int		ALFHBCI02_UNKNOWN01_LENGTH		= 2;
		private const int		ALFHBCI02_UNKNOWN02_OFFSET		= 270;
		private const int		ALFHBCI02_UNKNOWN02_LENGTH		= 2;
		/// <summary>
		/// The user slots grow to 518 bytes each because both the modulus and the exponent take 256
		/// bytes.
		/// </summary>
		private const int		ALFHBCI02_USERCIPKEY_OFFSET		= 272;
		private const int		ALFHBCI02_USERCIPKEY_LENGTH		= 518;
		private const int		ALFHBCI02_USERSIGKEY_OFFSET		= 790;
		private const int		ALFHBCI02_USERSIGKEY_LENGTH		= 518;
		private const int		ALFHBCI02_BANKCIPKEY_OFFSET		= 1308;
		private const int		ALFHBCI02_BANKCIPKEY_LENGTH		= 262;
		private const int		ALFHBCI02_BANKSIGKEY_OFFSET		= 1570;
		private const int		ALFHBCI02_BANKSIGKEY_LENGTH		= 262;
		private const int		ALFHBCI02_LENGTH				= 1832;
		
		/// <summary>
		/// The version-10 layout shares the version-2 offsets up to 272. The bank signature slot at
		/// 2850 plus 518 ends at 3368.
		/// </summary>
		private const string	ALFHBCI10_HEADER				= "ALFHBCI10";
		private const int		ALFHBCI10_STATUS_OFFSET			= 9;
		private const int		ALFHBCI10_RESERVED01_OFFSET		= 10;
		private const int		ALFHBCI10_RESERVED01_LENGTH		= 32;
		private const int		ALFHBCI10_FILEKEY_OFFSET		= 42;
		private const int		ALFHBCI10_FILEKEY_LENGTH		= 16;
		private const int		ALFHBCI10_FILEKEYHASH_OFFSET	= 58;
		private const int		ALFHBCI10_FILEKEYHASH_LENGTH	= 20;
		private const int		ALFHBCI10_USERID_OFFSET			= 78;
		private const int		ALFHBCI10_USERID_LENGTH			= 32;
		private const int		ALFHBCI10_BANKCODE_OFFSET		= 110;
		private const int		ALFHBCI10_BANKCODE_LENGTH		= 16;
		private const int		ALFHBCI10_COMMADDRESS_OFFSET	= 126;
		private const int		ALFHBCI10_COMMADDRESS_LENGTH	= 96;
		private const int		ALFHBCI10_SIGNATUREID_OFFSET	= 222;
		private const int		ALFHBCI10_SIGNATUREID_LENGTH	= 16;
		private const int		ALFHBCI10_BANKUSERID_OFFSET		= 238;
		private const int		ALFHBCI10_BANKUSERID_LENGTH		= 30;
		private const int		ALFHBCI10_UNKNOWN01_OFFSET		= 268;
		private const int		ALFHBCI10_UNKNOWN01_LENGTH		= 2;
		private const int		ALFHBCI10_UNKNOWN02_OFFSET		= 270;
		private const int		ALFHBCI10_UNKNOWN02_LENGTH		= 2;
		private const int		ALFHBCI10_USERCIPKEY_OFFSET		= 272;
		private const int		ALFHBCI10_USERCIPKEY_LENGTH		= 1030;
		private const int		ALFHBCI10_USERSIGKEY_OFFSET		= 1302;
		private const int		ALFHBCI10_USERSIGKEY_LENGTH		= 1030;
		private const int		ALFHBCI10_BANKCIPKEY_OFFSET		= 2332;
		private const int		ALFHBCI10_BANKCIPKEY_LENGTH		= 518;
		private const int		ALFHBCI10_BANKSIGKEY_OFFSET		= 2850;
		private const int		ALFHBCI10_BANKSIGKEY_LENGTH		= 518;
		private const int		ALFHBCI10_LENGTH				= 3368;
		
		/// <summary>
		/// Holds the raw file bytes. OnSelectKeyFile sets it, OnLoadKeyFile reads it, and OnRelease
		/// clears it.
		/// </summary>
		private Byte[]	m_vbContent;
		/// <summary>
		/// Holds 1, 2 or 10, taken from the header. It stays 0 until a header has been recognised.
		/// </summary>
		private int		m_nAlfVersion;
		
		/// <summary>
		/// Code page 1252 is a single-byte encoding. It decodes the header, the user fields and the
		/// bank user ID, and encodes the passphrase seed.
		/// </summary>
		private static Encoding g_aEncoding = Encoding.GetEncoding(1252);
	}
}
