using System;
using System.Text;

using Galvira.Crypto;

namespace Galvira.FinTS
{
	/// <summary>
	///     A FinTS RSA Public Key. This class wraps the basic <see cref="CryRSA"/> class, which also supports
	///     the private key parameters. Therefore a FinSecureKey instance may contain a public key, or a key pair.
	/// </summary>
	public class FinSecureKey
	{
		// =============================================================================
		// 
		// CONSTANTS
		// 
		// =============================================================================

		/// <summary>
		///     The minimum modulus length for a RSA key.
		/// </summary>
		public const int MINKEYLENGTH = 32;
		/// <summary>
		///     The default modulus length for a RSA key.
		/// </summary>
		public const int DEFAULTKEYLENGTH = 96;
		/// <summary>
		///     The maximum modulus length for a RSA key.
		/// </summary>
		public const int MAXKEYLENGTH = 512;


		// =============================================================================
		// 
		// PRIVATE CONSTANTS
		// 
		// =============================================================================

		private const int KEYBLOB_SALT_OFFSET = 0;
		private const int KEYBLOB_SALT_LENGTH = 32;
		/// <summary>
		/// Each offset is the previous offset plus its length. Changing one length shifts every
		/// later header field and makes existing blobs unreadable.
		/// </summary>
		private const int KEYBLOB_KEYLENGTH_OFFSET = KEYBLOB_SALT_OFFSET + KEYBLOB_SALT_LENGTH;
		private const int KEYBLOB_KEYLENGTH_LENGTH = 4;
		private const int KEYBLOB_KEYTYPE_OFFSET = KEYBLOB_KEYLENGTH_OFFSET + KEYBLOB_KEYLENGTH_LENGTH;
		private const int KEYBLOB_KEYTYPE_LENGTH = 4;
		private const int KEYBLOB_KEYSTATE_OFFSET = KEYBLOB_KEYTYPE_OFFSET + KEYBLOB_KEYTYPE_LENGTH;
		private const int KEYBLOB_KEYSTATE_LENGTH = 4;
		private const int KEYBLOB_KEYID_OFFSET = KEYBLOB_KEYSTATE_OFFSET + KEYBLOB_KEYSTATE_LENGTH;
		private const int KEYBLOB_KEYID_LENGTH = 4;
		private const int KEYBLOB_KEYVERSION_OFFSET = KEYBLOB_KEYID_OFFSET + KEYBLOB_KEYID_LENGTH;
		private const int KEYBLOB_KEYVERSION_LENGTH = 4;
		private const int KEYBLOB_KEYNUMBER_OFFSET = KEYBLOB_KEYVERSION_OFFSET + KEYBLOB_KEYVERSION_LENGTH;
		private const int KEYBLOB_KEYNUMBER_LENGTH = 4;
		private const int KEYBLOB_COUNTRYCODE_OFFSET = KEYBLOB_KEYNUMBER_OFFSET + KEYBLOB_KEYNUMBER_LENGTH;
		private const int KEYBLOB_COUNTRYCODE_LENGTH = 4;
		private const int KEYBLOB_BANKCODE_OFFSET = KEYBLOB_COUNTRYCODE_OFFSET + KEYBLOB_COUNTRYCODE_LENGTH;
		private const int KEYBLOB_BANKCODE_LENGTH = 32;
		private const int KEYBLOB_USERID_OFFSET = KEYBLOB_BANKCODE_OFFSET + KEYBLOB_BANKCODE_LENGTH;
		private const int KEYBLOB_USERID_LENGTH = 32;
		private const int KEYBLOB_RESERVED_OFFSET = KEYBLOB_USERID_OFFSET + KEYBLOB_USERID_LENGTH;
		/// <summary>
		/// Pads the header to exactly 512 bytes. The user ID field ends at 124, so this is 388
		/// bytes. Adding a header field must shrink this so the modulus still starts at 512.
		/// </summary>
		private const int KEYBLOB_RESERVED_LENGTH = 512 - KEYBLOB_RESERVED_OFFSET;
		private const int KEYBLOB_KEYMODULUS_OFFSET = 512;
		private const int KEYBLOB_KEYMODULUS_LENGTH = 512;
		private const int KEYBLOB_KEYPUBLICEXPONENT_OFFSET = KEYBLOB_KEYMODULUS_OFFSET + KEYBLOB_KEYMODULUS_LENGTH;
		private const int KEYBLOB_KEYPUBLICEXPONENT_LENGTH = 512;
		private const int KEYBLOB_KEYPRIVATEEXPONENT_OFFSET = KEYBLOB_KEYPUBLICEXPONENT_OFFSET + KEYBLOB_KEYPUBLICEXPONENT_LENGTH;
		private const int KEYBLOB_KEYPRIVATEEXPONENT_LENGTH = 512;

		/// <summary>
		/// 2048 bytes: a 512-byte header plus three 512-byte fields for modulus, public exponent
		/// and private exponent. The CRT fields follow from here, so this boundary must not move.
		/// </summary>
		private const int KEYBLOB_OLDLENGTH = KEYBLOB_KEYPRIVATEEXPONENT_OFFSET + KEYBLOB_KEYPRIVATEEXPONENT_LENGTH;

		private const int KEYBLOB_KEYPRIMEP_OFFSET = KEYBLOB_OLDLENGTH;
		private const int KEYBLOB_KEYPRIMEP_LENGTH = 256;
		private const int KEYBLOB_KEYPRIMEQ_OFFSET = KEYBLOB_KEYPRIMEP_OFFSET + KEYBLOB_KEYPRIMEP_LENGTH;
		private const int KEYBLOB_KEYPRIMEQ_LENGTH = 256;
		private const int KEYBLOB_KEYDP_OFFSET = KEYBLOB_KEYPRIMEQ_OFFSET + KEYBLOB_KEYPRIMEQ_LENGTH;
		private const int KEYBLOB_KEYDP_LENGTH = 256;
		private const int KEYBLOB_KEYDQ_OFFSET = KEYBLOB_KEYDP_OFFSET + KEYBLOB_KEYDP_LENGTH;
		private const int KEYBLOB_KEYDQ_LENGTH = 256;
		private const int KEYBLOB_KEYAP_OFFSET = KEYBLOB_KEYDQ_OFFSET + KEYBLOB_KEYDQ_LENGTH;
		private const int KEYBLOB_KEYAP_LENGTH = 512;
		private const int KEYBLOB_KEYAQ_OFFSET = KEYBLOB_KEYAP_OFFSET + KEYBLOB_KEYAP_LENGTH;
		private const int KEYBLOB_KEYAQ_LENGTH = 512;

		/// <summary>
		/// 4096 bytes in total: the 2048-byte base, then P, Q, DP and DQ at 256 bytes each, then AP
		/// and AQ at 512 bytes each.
		/// </summary>
		private const int KEYBLOB_LENGTH = KEYBLOB_KEYAQ_OFFSET + KEYBLOB_KEYAQ_LENGTH;


		// =============================================================================
		// 
		// CONSTRUCTION
		// 
		// =============================================================================

		/// <summary>
		///     Create an empty FinTS public key.
		/// </summary>
		public FinSecureKey()
		{
			// -1 is the initial signature ID that every constructor and parse path sets.
			m_nSignatureID = -1;
		}


		/// <summary>
		///     Create a FinTS secure key with the given underlying RSA key.
		/// </summary>
		/// <param name="aRSA">The RSA key to be encapsulated by the FinTS key.</param>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="aRSA"/> argument was null.
		/// </exception>
		internal FinSecureKey(CryRSA aRSA)
		{
			if (aRSA == null)
				throw new ArgumentNullException();
			m_aRSA = aRSA;
			m_nSignatureID = -1;
		}


		/// <summary>
		///     Create a FinTS secure key from the given RSA key parameters.
		/// </summary>
		/// <param name="vbModulus">
		///     A byte array containing the big-endian encoded RSA modulus.
		/// </param>
		/// <param name="vbExponent">
		///		A byte array containing the RSA exponent, or null if the default exponent 
		///		(65537) shall be used.
		/// </param>
		/// <exception cref="ArgumentNullException">
		///     Either or both arguments were null.
		/// </exception>
		/// <exception cref="ArgumentException">
		///     Either the modulus or the exponent was too big.
		/// </exception>
		public FinSecureKey (byte[] vbModulus, byte[] vbExponent)
		{
			if (vbModulus == null)
				throw new ArgumentNullException();
			// Empty or longer than 512 bytes is rejected. A null exponent is allowed and skips
			// decoding.
			if (vbModulus.Length == 0 || vbModulus.Length > MAXKEYLENGTH)
				throw new ArgumentException();
			if (vbExponent != null)
			{
				if (vbExponent.Length == 0 || vbExponent.Length > MAXKEYLENGTH)
					throw new ArgumentException();
			}
	
			CryNN aModulus = null, aExponent = null;
			
			aModulus = CryNN.Decode(vbModulus, 0, vbModulus.Length);
			if (vbExponent != null)
				aExponent = CryNN.Decode(vbExponent, 0, vbExponent.Length);
			m_aRSA = new CryRSA(aModulus, CryNN.NNFERMAT4, aExponent);
			m_nSignatureID = -1;
		}


		/// <summary>
		///     Create a duplicate of this UserKey instance.
		/// </summary>
		/// <returns>
		///     The duplicate of this UserKey instance.
		/// </returns>
		public FinSecureKey Clone()
		{
			// MemberwiseClone is shallow. The RSA key and both byte arrays are copied so the clone
			// shares no mutable state. Strings are immutable and can stay shared.
			FinSecureKey aClone = (FinSecureKey) this.MemberwiseClone();
			if(m_aRSA!=null)
				aClone.m_aRSA = m_aRSA.Clone();
			if(m_vbCertificate!=null)
				aClone.m_vbCertificate = (byte[]) m_vbCertificate.Clone();
			if (m_vbCID != null)
				aClone.m_vbCID = (byte[])m_vbCID.Clone();
			return aClone;
		}


		/// <summary>
		///     Generate a random UserKey with the specified key length.
		/// </summary>
		/// <param name="nKeyLength">
		///     The required key length in octets (modulus length). Valid values are
		///     from 32 (minimum key length) to 512 (maximum key length).
		/// </param>
		/// <returns>
		///     The newly generated UserKey.
		/// </returns>
		/// <exception cref="ArgumentOutOfRangeException">
		///     The <paramref name="nKeyLength"/> was invalid.
		/// </exception>
		public static FinSecureKey Generate(int nKeyLength)
		{
			if (nKeyLength < MINKEYLENGTH || nKeyLength > MAXKEYLENGTH)
				throw new ArgumentOutOfRangeException();

			// nKeyLength is in octets and the generator takes bits. For example, 256 octets gives
			// a 2048-bit modulus, and the minimum of 32 gives 256 bits.
			CryRSA aRSA = CryRSA.Generate(nKeyLength*8, CryNN.NNFERMAT4);
			return new FinSecureKey(aRSA);
		}


		/// <summary>
		///     Parse a HIISA (Secure Public Key) segment to create a FinSecureKey.
		/// </summary>
		/// <param name="aHIISA">The segment that should be parsed.</param>
		/// <returns>
		///     The newly created FinSecureKey instance.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="aHIISA"/> argument was null.
		/// </exception>
		public static FinSecureKey ParseHIISA(FinSegment aHIISA)
		{
			if (aHIISA == null)
				throw new ArgumentNullException();
			FinSecureKey aKey = new FinSecureKey();
			aKey._ParseHIISA(aHIISA);
			return aKey;
		}


		/// <summary>
		///     Create a HIISA segment from this secure key.
		/// </summary>
		/// <param name="nSegmentVersion">
		///     The required segment version. Version 1 HIISA segments are
		///     formally not allowed (because they do not support INKEY), but made
		///     sense when the signature scheme was changed to depend upon the MAC
		///     and segment version.
		/// </param>
		/// <param name="nOpMode">
		///     The binary operation mode which must be used to sign hashes and
		///     encrypt data for this key.
		/// </param>
		/// <returns>
		///     The newly created segment.
		/// </returns>
		/// <exception cref="ArgumentOutOfRangeException">
		///     The <paramref name="nSegmentVersion"/> argument was < 2.
		/// </exception>
		/// <remarks>
		///     Because the segment numbering should be independent of the element
		///     numbering, the client must assign a segment number when the segment
		///     is inserted into a message.
		/// </remarks>
		public FinSegment GenerateHIISA(int nSegmentVersion, FinOperationMode nOpMode)
		{
			// Versions below 2 are rejected before any element is written.
			if (nSegmentVersion < 2)
				throw new ArgumentOutOfRangeException();

			// No segment number is set here. The caller assigns it when the segment is inserted
			// into a message.
			FinSegment aSEG = new FinSegment("HIISA", nSegmentVersion);
			aSEG.SetStringElement(2, 1, "1");		// Function: AddPublicKey
			aSEG.SetStringElement(3, 1, "0");		// Response Required: No
			aSEG.SetStringElement(4, 1, "1");		// Algorithm: RSA
			aSEG.SetStringElement(5, 1, "224");		// Key Length: 224
			// The key name goes into DEG 6, the public key into 7 and the certificate into 8.
			// _ParseHIISA reads the same positions, and the two must change together.
			_SetKeyName(6, aSEG);
			_SetPublicKey(7, aSEG, nOpMode);
			_SetCertificate(8, aSEG);
			return aSEG;
		}


		// =============================================================================
		// 
		// PUBLIC PROPERTIES
		// 
		// =============================================================================

		/// <summary>
		///     Whether this UserKey encapsulates an RSA key.
		/// </summary>
		public bool IsRSA
		{
			get { return m_aRSA != null; }
		}


		/// <summary>
		///     Whether this UserKey hold a private RSA key.
		/// </summary>
		public bool IsPrivateRSA
		{
			get { return m_aRSA != null && m_aRSA.HavePrivateKey; }
		}


		/// <summary>
		///     Get the length of the RSA modulus (= key length) in bytes.
		/// </summary>
		public int KeyLength
		{
			get
			{
				if (m_aRSA != null)
				{
					// Keys shorter than DEFAULTKEYLENGTH still report 96. A 64-byte modulus gives
					// 96, a 128-byte modulus gives 128. This value is what ExportKeyBlob stores.
					if (m_aRSA.ModulusBytes < DEFAULTKEYLENGTH)
						return DEFAULTKEYLENGTH;
					return m_aRSA.ModulusBytes;
				}
				return 0;
			}
		}

		
		internal CryRSA RSA
		{
			get { return m_aRSA; }
		}


		/// <summary>
		///     Get a byte array containing the public key modulus.
		/// </summary>
		/// <returns>
		///     The public key modulus, encoded as big-endian octet string.
		/// </returns>
		public byte[] GetPublicModulus()
		{
			if (m_aRSA == null)
				return null;

			return m_aRSA.Modulus.ToBytes();
		}


		/// <summary>
		///     Get the public modulus from a FinSecureKey and place it into a buffer with a
		///     given size.
		/// </summary>
		/// <param name="vbBuffer">
		///     Byte buffer where the modulus shall be stored.
		/// </param>
		/// <param name="nOffset">
		///     Offset from the start of the buffer where the modulus shall be stored.
		/// </param>
		/// <param name="nLength">
		///     Size of the buffer in which to save the modulus.
		/// </param>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="vbBuffer"/> argument was null.
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		///     One or more arguments to the method were illegal..
		/// </exception>
		public void GetPublicModulus(byte[] vbBuffer, int nOffset, int nLength)
		{
			if (vbBuffer == null)
				throw new ArgumentNullException();
			// When no RSA key is held, nLength is not compared with any key size and the whole
			// range is zeroed instead.
			if (nOffset < 0 || (m_aRSA != null && nLength < m_aRSA.ModulusBytes) || nOffset + nLength > vbBuffer.Length)
				throw new ArgumentOutOfRangeException();

			if (m_aRSA != null)
				m_aRSA.Modulus.Encode(vbBuffer, nOffset, nLength);
			else
				Array.Clear(vbBuffer, nOffset, nLength);
		}


		/// <summary>
		///     Get a byte array containing the public key exponent.
		/// </summary>
		/// <returns>
		///     The public key exponent, encoded as big-endian octet string.
		/// </returns>
		public byte[] GetPublicExponent()
		{
			if (m_aRSA == null)
				return null;

			return m_aRSA.PublicExponent.ToBytes();
		}


		/// <summary>
		///     Get the public exponent from a FinSecureKey and place it into a buffer with   
		///     a given size.
		/// </summary>
		/// <param name="vbBuffer">
		///     Byte buffer where the exponent shall be stored.
		/// </param>
		/// <param name="nOffset">
		///     Offset from the start of the buffer where the exponent shall be stored.
		/// </param>
		/// <param name="nLength">
		///     Size of the buffer in which to save the exponent.
		/// </param>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="vbBuffer"/> argument was null.
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		///     One or more arguments to the method were illegal..
		/// </exception>
		public void GetPublicExponent(byte[] vbBuffer, int nOffset, int nLength)
		{
			if (vbBuffer == null)
				throw new ArgumentNullException();
			// The buffer must be at least modulus-sized even for the exponent. All three buffer
			// getters share this rule, so callers size every slot by ModulusBytes.
			if (nOffset < 0 || (m_aRSA != null && nLength < m_aRSA.ModulusBytes) || nOffset + nLength > vbBuffer.Length)
				throw new ArgumentOutOfRangeException();

			if (m_aRSA != null)
				m_aRSA.PublicExponent.Encode(vbBuffer, nOffset, nLength);
			else
				Array.Clear(vbBuffer, nOffset, nLength);
		}


		/// <summary>
		///     Get the private exponent from a FinSecureKey and place it into a buffer 
		///     with a given size.
		/// </summary>
		/// <param name="vbBuffer">
		///     Byte buffer where the exponent shall be stored.
		/// </param>
		/// <param name="nOffset">
		///     Offset from the start of the bufferr where the exponent shall be stored.
		/// </param>
		/// <param name="nLength">
		///     Size of the buffer in which to save the exponent.
		/// </param>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="vbBuffer"/> argument was null.
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		///     One or more arguments to the method were illegal.
		/// </exception>
		internal void GetPrivateExponent(byte[] vbBuffer, int nOffset, int nLength)
		{
			if (vbBuffer == null)
				throw new ArgumentNullException();
			if (nOffset < 0 || (m_aRSA != null && nLength < m_aRSA.ModulusBytes) || nOffset + nLength > vbBuffer.Length)
				throw new ArgumentOutOfRangeException();

			// A public-only key yields a zeroed range rather than an exception.
			if (m_aRSA != null && m_aRSA.PrivateExponent != null)
				m_aRSA.PrivateExponent.Encode(vbBuffer, nOffset, nLength);
			else
				Array.Clear(vbBuffer, nOffset, nLength);
		}

		
		/// <summary>
		///     Get the key type.
		/// </summary>
		public FinSecureKeyType KeyType
		{
			get { return m_nKeyType; }
			set { m_nKeyType = value; }
		}


		/// <summary>
		///     Get the key state.
		/// </summary>
		public FinSecureKeyState KeyState
		{
			get { return m_nKeyState; }
			set {  m_nKeyState = value; }
		}


		/// <summary>
		///     Get the key type as laid down by HBCI.
		/// </summary>
		public string KeyTypeLetter
		{
			get
			{
				switch (m_nKeyType)
				{
					// Both authentication key types share "S" and both ciphering key types share
					// "V". Any other key type yields null.
					case FinSecureKeyType.UserSignatureKey:		return "D";
					case FinSecureKeyType.UserAuthenticationKey:
					case FinSecureKeyType.BankAuthenticationKey:	return "S";
					case FinSecureKeyType.UserCipheringKey:
					case FinSecureKeyType.BankCipheringKey:		return "V";
				}
				return null;
			}
		}


		/// <summary>
		///     Get the key ID.
		/// </summary>
		public int KeyID
		{
			get { return m_nKeyID; }
			set {  m_nKeyID = value; }
		}


		/// <summary>
		///     Get the key version.
		/// </summary>
		public int KeyVersion
		{
			get { return m_nKeyVersion; }
			set 
			{  
				// Range 0..998.
				if (value < 0 || value > 998)
					throw new ArgumentOutOfRangeException();
				m_nKeyVersion = value;
			}
		}


		/// <summary>
		///     Get the key number.
		/// </summary>
		public int KeyNumber
		{
			get { return m_nKeyNumber; }
			set 
			{  
				if (value < 0 || value > 998)
					throw new ArgumentOutOfRangeException();
				m_nKeyNumber = value;
			}
		}


		/// <summary>
		///     Get the country code associated with this key.
		/// </summary>
		public string CountryCode
		{
			get { return m_sCountryCode; }
			set 
			{  
				if (value == null)
					throw new ArgumentNullException();
				// Exactly three ASCII digits. Three characters also fit the 4-byte blob field.
				if (value.Length != 3 || value[0] < '0' || value[0] > '9' || value[1] < '0' || value[1] > '9' || value[2] < '0' || value[2] > '9')
					throw new ArgumentOutOfRangeException();
				m_sCountryCode = value;
			}
		}


		/// <summary>
		///     Get the bank code associated with this key.
		/// </summary>
		public string BankCode
		{
			get { return m_sBankCode; }
			set 
			{  
				if (value == null)
					throw new ArgumentNullException();
				// 1..30 characters, which fits the 32-byte blob field.
				if (value.Length == 0 || value.Length > 30)
					throw new ArgumentOutOfRangeException();
				m_sBankCode = value;
			}
		}


		/// <summary>
		///     Get the user ID associated with this key.
		/// </summary>
		public string UserID
		{
			get { return m_sUserID; }
			set 
			{  
				if (value == null)
					throw new ArgumentNullException();
				if (value.Length == 0 || value.Length > 30)
					throw new ArgumentOutOfRangeException();
				m_sUserID = value;
			}
		}


		/// <summary>
		///     Get the certificate type for this key.
		/// </summary>
		public int CertificateType
		{
			get { return m_nCertificateType; }
			set 
			{
				// Single digit 0..9.
				if (value < 0 || value > 9)
					throw new ArgumentOutOfRangeException();
				m_nCertificateType = value;
			}
		}


		/// <summary>
		///     Get the certificate associated with this key.
		/// </summary>
		public byte[] Certificate
		{
			get { return m_vbCertificate; }
			set 
			{
				// Up to 2048 bytes. The array is stored by reference, not copied.
				if (value != null && value.Length > 2048)
					throw new ArgumentOutOfRangeException();
				m_vbCertificate = value; 
			}
		}


		/// <summary>
		///     Get the Signature ID count associated with this key (banks only).
		/// </summary>
		public long SignatureID
		{
			get { return m_nSignatureID; }
			set { m_nSignatureID = value; }
		}


		/// <summary>
		///     Get the Client Identification associated with this user key.
		/// </summary>
		public byte[] CID
		{
			get { return m_vbCID; }
			set { m_vbCID = value; }
		}


		// =============================================================================
		// 
		// CRYPTOGRAPHY
		// 
		// =============================================================================

		/// <summary>
		///     Encode a hash value prior to signing or encryption.
		/// </summary>
		/// <param name="nOpMode">The operation mode for encoding the hash.</param>
		/// <param name="nHash">The hash algorithm used to calculate the hash value.</param>
		/// <param name="vbHash">The raw hash value to encode.</param>
		/// <returns>
		///     A byte array containing the encoded hash.
		/// </returns>
		/// <exception cref="FormatException">
		///     The operation mode is not a valid signature mode.
		/// </exception>
		/// <exception cref="FormatException">
		///     The hash algorithm id is unsuitable for the chosen signing mode.
		/// </exception>
		/// <remarks>
		///     This is useful when an external cryptographic service is used to generate
		///     a signature.
		/// </remarks>
		internal byte[] EncodeHash(FinOperationMode nOpMode, FinHash nHash, byte[] vbHash)
		{
			CrySignature aSig = _GetSignatureScheme(nOpMode);
			CryDigestAlgorithm nAlgorithm = _GetDigestAlgorithm(nHash);
			return aSig.EncodeHash(vbHash, nAlgorithm);
		}


		/// <summary>
		///     Encode a signature value prior to verification.
		/// </summary>
		/// <param name="nOpMode">The operation mode for encoding the hash.</param>
		/// <param name="vbSignature">The raw signature to encode.</param>
		/// <returns>
		///     The signature encoded according to the specified operation mode.
		/// </returns>
		/// <exception cref="FormatException">
		///     The operation mode is not a valid signature mode.
		/// </exception>
		/// <remarks>
		///     This is useful when an external cryptographic service is used to verify
		///     a signature.
		/// </remarks>
		internal byte[] EncodeSignature(FinOperationMode nOpMode, byte[] vbSignature)
		{
			CrySignature aSig = _GetSignatureScheme(nOpMode);
			CryNN nSig = CryNN.Decode(vbSignature);
			return aSig.EncodeSignature(nSig);
		}


		/// <summary>
		///     Sign a hash value using this UserKey.
		/// </summary>
		/// <param name="nOpMode">The operation mode for signing the hash.</param>
		/// <param name="nHash">The hash algorithm used to calculate the hash value.</param>
		/// <param name="vbHash">The hash value to sign.</param>
		/// <returns>
		///     A byte array containing the signature of the given hash value.
		/// </returns>
		/// <remarks>
		///     This method requires that the UserKey contains the private key components.
		/// </remarks>
		/// <exception cref="InvalidOperationException">
		///     This UserKey has no private key material, so it cannot be used to sign
		///     hashes. 
		/// </exception>
		/// <exception cref="FormatException">
		///     The operation mode is not a valid signature mode.
		/// </exception>
		/// <exception cref="FormatException">
		///     The hash algorithm id is unsuitable for the chosen signing mode.
		/// </exception>
		public byte[] SignHash(FinOperationMode nOpMode, FinHash nHash, byte[] vbHash)
		{
			// Signing needs the private exponent. Verify and Encrypt only need a key to be
			// present.
			if (!IsPrivateRSA)
				throw new InvalidOperationException();

			CrySignature aSig = _GetSignatureScheme(nOpMode);
			CryDigestAlgorithm nAlgorithm = _GetDigestAlgorithm(nHash);

			return aSig.SignHash(vbHash, nAlgorithm);
		}


		/// <summary>
		///     Verify that a given asymmetric signature corresponds to a given
		///     hash value.
		/// </summary>
		/// <param name="nOpMode">
		///     The operation mode that was used to perform the signing.
		/// </param>
		/// <param name="nHash">
		///     The hash algorithm that was used to calculate the hash value.
		/// </param>
		/// <param name="vbHash">The hash value to be verified.</param>
		/// <param name="vbSignature">The signature as a byte array.</param>
		/// <returns>
		///     True if the signature is valid for the given hash and public key,
		///     false otherwise.
		/// </returns>
		/// <exception cref="InvalidOperationException">
		///     The UserKey instance does not contain any RSA keys.
		/// </exception>
		public bool Verify(FinOperationMode nOpMode, FinHash nHash, byte[] vbHash, byte[] vbSignature)
		{
			if (m_aRSA == null)
				throw new InvalidOperationException();

			CrySignature aSig = _GetSignatureScheme(nOpMode);
			CryDigestAlgorithm nAlgorithm = _GetDigestAlgorithm(nHash);

			return aSig.VerifyHash(vbHash, nAlgorithm, vbSignature);
		}


		/// <summary>
		///     Encrypt a byte array.
		/// </summary>
		/// <param name="nOpMode">The operation mode to use for encryption.</param>
		/// <param name="vbData">The data to be encrypted.</param>
		/// <returns>
		///     The encrypted data.
		/// </returns>
		/// <exception cref="InvalidOperationException">
		///     The UserKey instance does not contain any RSA keys.
		/// </exception>
		public byte[] Encrypt(FinOperationMode nOpMode, byte[] vbData)
		{
			if (m_aRSA == null)
				throw new InvalidOperationException();
			
			CryKeyExchange aKey = _GetKeyExchange(nOpMode);
			// The data is encoded first and the encoded block is then encrypted. Decrypt applies
			// the steps in reverse.
			byte[] vbEncoded = aKey.EncodeKey(vbData);
			return aKey.Encrypt(vbEncoded);
		}


		/// <summary>
		///     Encode a key prior to encrypting or decrypting a message.
		/// </summary>
		/// <param name="nOpMode">The operation mode for encoding the key.</param>
		/// <param name="vbEncodedKey">A byte array containing the encoded key.</param>
		/// <returns>
		///     The raw key value.
		/// </returns>
		/// <exception cref="FormatException">
		///     The operation mode specified is not one of the valid encrypt/decrypt modes.
		/// </exception>
		/// <remarks>
		///     This method is useful when an external cipher service is used to decrypt
		///     a message.
		/// </remarks>
		internal byte[] DecodeKey(FinOperationMode nOpMode, byte[] vbEncodedKey)
		{
			CryKeyExchange aKey = _GetKeyExchange(nOpMode);
			return aKey.DecodeKey(vbEncodedKey);
		}


		/// <summary>
		///     Decrypt a byte array.
		/// </summary>
		/// <param name="nOpMode">The operation mode to use for decryption.</param>
		/// <param name="vbCrypt">The data to be decrypted.</param>
		/// <returns>
		///     The decrypted data.
		/// </returns>
		/// <exception cref="InvalidOperationException">
		///     This UserKey instance has no private key components, so it is not possible
		///     to decrypt a message.
		/// </exception>
		public byte[] Decrypt(FinOperationMode nOpMode, byte[] vbCrypt)
		{
			if (!IsPrivateRSA)
				throw new InvalidOperationException();

			CryKeyExchange aKey = _GetKeyExchange(nOpMode);
			// The raw decryption result is still encoded and must pass through DecodeKey before
			// use.
			byte[] vbEncoded = aKey.Decrypt(vbCrypt);
			return aKey.DecodeKey(vbEncoded);
		}


		/// <summary>
		///     Compute the SEPA fingerprint of the public key.
		/// </summary>
		/// <param name="nHash">The hash algorithm to use to compute the fingerprint.</param>
		/// <returns>
		///     The SEPA public key fingerprint.
		/// </returns>
		/// <exception cref="InvalidOperationException">
		///     This UserKey has no RSA key components.
		/// </exception>
		public byte[] ComputeFingerprint(FinHash nHash)
		{
			if (m_aRSA == null)
				throw new InvalidOperationException();

			// Exponent and modulus are each left in a slot of the same width, at least 128 bytes.
			// A 96-byte modulus gives a 256-byte buffer with the exponent in bytes 0–127 and the
			// modulus in 128–255. A 256-byte modulus gives 512 bytes. The slot order and width
			// determine the fingerprint.
			int nModLen = Math.Max(m_aRSA.ModulusBytes, 128);
			byte[] vbExpMod = new byte[2*nModLen];

			m_aRSA.PublicExponent.Encode(vbExpMod, 0, nModLen);
			m_aRSA.Modulus.Encode(vbExpMod, nModLen, nModLen);

			IFinHashAlgorithm aAlg = FinHashAlgorithmFactory.CreateHashAlgorithm(nHash);
			aAlg.Initialise();
			aAlg.Hash(new FinByteBuffer(vbExpMod));

			return aAlg.Finalise();
		}


		// =============================================================================
		// 
		// EXPORT AND IMPORT IN OWN KEY BLOB FORMAT
		// 
		// =============================================================================

		internal byte[] ExportKeyBlob()
		{
			// The new array is zero-filled. Every field skipped below stays zero, which import
			// reads back as null or absent.
			byte[] vbBlob = new byte[KEYBLOB_LENGTH];
			Encoding aCodePage = Encoding.GetEncoding(1252);

			// A fresh random salt is written on every export, so two exports of the same key never
			// compare equal byte for byte. Import does not read the salt.
			CryRandom.FillRandomBytes(vbBlob, KEYBLOB_SALT_OFFSET, KEYBLOB_SALT_LENGTH);

			// BitConverter writes in the platform's byte order. A blob reads back with the same
			// values only on a machine with the same endianness. Each int is 4 bytes, matching the
			// 4-byte header fields.
			Buffer.BlockCopy(BitConverter.GetBytes(this.KeyLength), 0, vbBlob, KEYBLOB_KEYLENGTH_OFFSET, KEYBLOB_KEYLENGTH_LENGTH);
			Buffer.BlockCopy(BitConverter.GetBytes((int) m_nKeyType), 0, vbBlob, KEYBLOB_KEYTYPE_OFFSET, KEYBLOB_KEYTYPE_LENGTH);
			Buffer.BlockCopy(BitConverter.GetBytes((int) m_nKeyState), 0, vbBlob, KEYBLOB_KEYSTATE_OFFSET, KEYBLOB_KEYSTATE_LENGTH);
			Buffer.BlockCopy(BitConverter.GetBytes(m_nKeyID), 0, vbBlob, KEYBLOB_KEYID_OFFSET, KEYBLOB_KEYID_LENGTH);
			Buffer.BlockCopy(BitConverter.GetBytes(m_nKeyVersion), 0, vbBlob, KEYBLOB_KEYVERSION_OFFSET, KEYBLOB_KEYVERSION_LENGTH);
			Buffer.BlockCopy(BitConverter.GetBytes(m_nKeyNumber), 0, vbBlob, KEYBLOB_KEYNUMBER_OFFSET, KEYBLOB_KEYNUMBER_LENGTH);
			
			// Code page 1252 writes one byte per character. With the setters' limits, the
			// 3-character country code fits its 4-byte field and 30-character bank code or user ID
			// fit their 32-byte fields, with zero padding left over.
			if (m_sCountryCode != null)
				aCodePage.GetBytes(m_sCountryCode, 0, m_sCountryCode.Length, vbBlob, KEYBLOB_COUNTRYCODE_OFFSET);
			if (m_sBankCode != null)
				aCodePage.GetBytes(m_sBankCode, 0, m_sBankCode.Length, vbBlob, KEYBLOB_BANKCODE_OFFSET);
			if (m_sUserID != null)
				aCodePage.GetBytes(m_sUserID, 0, m_sUserID.Length, vbBlob, KEYBLOB_USERID_OFFSET);

			if (m_aRSA != null)
			{
				m_aRSA.Modulus.Encode(vbBlob, KEYBLOB_KEYMODULUS_OFFSET, KEYBLOB_KEYMODULUS_LENGTH);
				m_aRSA.PublicExponent.Encode(vbBlob, KEYBLOB_KEYPUBLICEXPONENT_OFFSET, KEYBLOB_KEYPUBLICEXPONENT_LENGTH);
				if (m_aRSA.PrivateExponent != null)
					m_aRSA.PrivateExponent.Encode(vbBlob, KEYBLOB_KEYPRIVATEEXPONENT_OFFSET, KEYBLOB_KEYPRIVATEEXPONENT_LENGTH);
				if (m_aRSA.P != null)
					m_aRSA.P.Encode(vbBlob, KEYBLOB_KEYPRIMEP_OFFSET, KEYBLOB_KEYPRIMEP_LENGTH);
				if (m_aRSA.Q != null)
					m_aRSA.Q.Encode(vbBlob, KEYBLOB_KEYPRIMEQ_OFFSET, KEYBLOB_KEYPRIMEQ_LENGTH);
				if(m_aRSA.DP != null)
					m_aRSA.DP.Encode(vbBlob, KEYBLOB_KEYDP_OFFSET, KEYBLOB_KEYDP_LENGTH);
				if(m_aRSA.DQ != null)
					m_aRSA.DQ.Encode(vbBlob, KEYBLOB_KEYDQ_OFFSET, KEYBLOB_KEYDQ_LENGTH);
				if(m_aRSA.AP != null)
					m_aRSA.AP.Encode(vbBlob, KEYBLOB_KEYAP_OFFSET, KEYBLOB_KEYAP_LENGTH);
				if(m_aRSA.AQ != null)
					m_aRSA.AQ.Encode(vbBlob, KEYBLOB_KEYAQ_OFFSET, KEYBLOB_KEYAQ_LENGTH);
			}

			return vbBlob;
		}


		internal static FinSecureKey ImportKeyBlob(byte[] vbKeyBlob)
		{
			if (vbKeyBlob == null)
				throw new ArgumentNullException();
			// Blobs of only KEYBLOB_OLDLENGTH (2048) bytes are accepted. They carry the header,
			// modulus and both exponents but no CRT fields, which are read only when the blob
			// reaches KEYBLOB_LENGTH.
			if (vbKeyBlob.Length < KEYBLOB_OLDLENGTH)
				throw new ArgumentException();

			FinSecureKey aKey = new FinSecureKey();
			aKey._ImportKeyBlob(vbKeyBlob);
			return aKey;
		}

		
		private static int _NominalKeyLength(int nActualKeyLength)
		{
			// Same floor as KeyLength: 64 gives 96, 200 gives 200.
			if (nActualKeyLength < DEFAULTKEYLENGTH)
				return DEFAULTKEYLENGTH;
			return nActualKeyLength;
		}


		private void _ImportKeyBlob(byte[] vbKeyBlob)
		{
			Encoding aCodePage = Encoding.GetEncoding(1252);

			// The key length field at offset 32 is not read. The length comes from the decoded
			// modulus.
			m_nKeyType = (FinSecureKeyType) BitConverter.ToInt32(vbKeyBlob, KEYBLOB_KEYTYPE_OFFSET);
			m_nKeyState = (FinSecureKeyState) BitConverter.ToInt32(vbKeyBlob, KEYBLOB_KEYSTATE_OFFSET);
			// Fields are assigned directly and bypass the range checks in the property setters.
			// Imported or parsed values may lie outside those ranges.
			m_nKeyID = BitConverter.ToInt32(vbKeyBlob, KEYBLOB_KEYID_OFFSET);
			m_nKeyVersion = BitConverter.ToInt32(vbKeyBlob, KEYBLOB_KEYVERSION_OFFSET);
			m_nKeyNumber = BitConverter.ToInt32(vbKeyBlob, KEYBLOB_KEYNUMBER_OFFSET);
			
			// Trailing NULs are the padding left by export. A field that was never written comes
			// back as an empty string and is turned into null, so absent values survive the round
			// trip.
			m_sCountryCode = aCodePage.GetString(vbKeyBlob, KEYBLOB_COUNTRYCODE_OFFSET, KEYBLOB_COUNTRYCODE_LENGTH).TrimEnd('\0');
			if (m_sCountryCode == "")
				m_sCountryCode = null;
			m_sBankCode = aCodePage.GetString(vbKeyBlob, KEYBLOB_BANKCODE_OFFSET, KEYBLOB_BANKCODE_LENGTH).TrimEnd('\0');
			if (m_sBankCode == "")
				m_sBankCode = null;
			m_sUserID = aCodePage.GetString(vbKeyBlob, KEYBLOB_USERID_OFFSET, KEYBLOB_USERID_LENGTH).TrimEnd('\0');
			if (m_sUserID == "")
				m_sUserID = null;

			CryNN aModulus = null, aPubExp=null, aPrvExp=null;
			CryNN aP = null, aQ = null, aDP = null, aDQ = null, aAP = null, aAQ = null;

			aModulus = _DecodeNN(vbKeyBlob, KEYBLOB_KEYMODULUS_OFFSET, KEYBLOB_KEYMODULUS_LENGTH);
			aPubExp = _DecodeNN(vbKeyBlob, KEYBLOB_KEYPUBLICEXPONENT_OFFSET,KEYBLOB_KEYPUBLICEXPONENT_LENGTH);
			aPrvExp = _DecodeNN(vbKeyBlob, KEYBLOB_KEYPRIVATEEXPONENT_OFFSET,KEYBLOB_KEYPRIVATEEXPONENT_LENGTH);
			if (vbKeyBlob.Length >= KEYBLOB_LENGTH)
			{
				aP = _DecodeNN(vbKeyBlob, KEYBLOB_KEYPRIMEP_OFFSET, KEYBLOB_KEYPRIMEP_LENGTH);
				aQ = _DecodeNN(vbKeyBlob, KEYBLOB_KEYPRIMEQ_OFFSET, KEYBLOB_KEYPRIMEQ_LENGTH);
				aDP = _DecodeNN(vbKeyBlob, KEYBLOB_KEYDP_OFFSET, KEYBLOB_KEYDP_LENGTH);
				aDQ = _DecodeNN(vbKeyBlob, KEYBLOB_KEYDQ_OFFSET, KEYBLOB_KEYDQ_LENGTH);
				aAP = _DecodeNN(vbKeyBlob, KEYBLOB_KEYAP_OFFSET, KEYBLOB_KEYAP_LENGTH);
				aAQ = _DecodeNN(vbKeyBlob, KEYBLOB_KEYAQ_OFFSET, KEYBLOB_KEYAQ_LENGTH);
			}
			
			// A zero modulus or public exponent means no RSA key at all, even if other components
			// are present. An exported blob of a key-less instance imports back as key-less.
			if (aModulus == null || aPubExp == null)
			{
				m_aRSA = null;
			}
			else
			if (aP!=null && aQ!=null)
			{
				// A blob whose P and Q fields are both non-zero builds the key with its CRT
				// components. Otherwise only modulus and exponents are used, and any DP, DQ, AP or
				// AQ present are dropped.
				m_aRSA = new CryRSA(aP, aQ, aModulus, aPubExp, aPrvExp, aDP, aDQ, aAP, aAQ);
			}
			else
			{
				m_aRSA = new CryRSA(aModulus, aPubExp, aPrvExp);
			}
		}


		private static CryNN _DecodeNN(byte[] vbKeyBlob, int nOffset, int nLength)
		{
			CryNN nNN = CryNN.Decode(vbKeyBlob, nOffset, nLength);
			// An all-zero field means "absent". Export leaves unused fields zeroed, so this is
			// what turns missing components back into null on import.
			if (!nNN.IsZero())
				return nNN;
			else
				return null;
		}


		// =============================================================================
		// 
		// EXPORT AND IMPORT FROM INKEY
		// 
		// =============================================================================

		internal FinSegment GenerateINKEY(FinOperationMode nOpMode)
		{
			// Element positions here must match _ParseINKEY: 2 type, 3 state, 4 ID, 5 name, 6
			// public key, 7 certificate.
			FinSegment aSEG = new FinSegment("INKEY", 1);
			aSEG.SetIntegerElement(2, 1, (int) m_nKeyType);
			aSEG.SetIntegerElement(3, 1, (int) m_nKeyState);
			aSEG.SetIntegerElement(4, 1, m_nKeyID);
			_SetKeyName(5, aSEG);
			_SetPublicKey(6, aSEG, nOpMode);
			_SetCertificate(7, aSEG);
			return aSEG;
		}


		internal static FinSecureKey ParseINKEY(FinSegment aINKEY)
		{
			if (aINKEY == null)
				throw new ArgumentNullException();

			FinSecureKey aKey = new FinSecureKey();
			aKey._ParseINKEY(aINKEY);
			return aKey;
		}


		private void _ParseINKEY(FinSegment aINKEY)
		{
			m_nKeyType = (FinSecureKeyType) aINKEY.GetIntegerElement(2, 1);
			m_nKeyState = (FinSecureKeyState) aINKEY.GetIntegerElement(3, 1);
			m_nKeyID = aINKEY.GetIntegerElement(4, 1);
			_GetKeyName(5, aINKEY);
			_GetPublicKey(6, aINKEY);
			_GetCertificate(7, aINKEY);
			// The signature ID and CID are not carried in INKEY and are reset to their initial
			// values.
			m_nSignatureID = -1;
			m_vbCID = null;
		}


		private void _ParseHIISA(FinSegment aHIISA)
		{
			// Only "S" and "V" set the key type. Any other letter leaves m_nKeyType at its default
			// value.
			switch (aHIISA.GetStringElement(6, 4))
			{
				case "S":	m_nKeyType = FinSecureKeyType.BankAuthenticationKey; break;
				case "V":	m_nKeyType = FinSecureKeyType.BankCipheringKey; break;
			}
			// Key state, ID, signature ID and CID are always reset, because HIISA carries none of
			// them.
			m_nKeyState = FinSecureKeyState.New;
			m_nKeyID = 0;
			_GetKeyName(6, aHIISA);
			_GetPublicKey(7, aHIISA);
			_GetCertificate(8, aHIISA);
			m_nSignatureID = -1;
			m_vbCID = null;
		}


		// =============================================================================
		// 
		// KEY NAME ACCESS
		// 
		// =============================================================================

		private void _SetKeyName(int nDEG, FinSegment aSeg)
		{
			aSeg.SetStringElement(nDEG, 1, m_sCountryCode); // Country Code
			aSeg.SetStringElement(nDEG, 2, m_sBankCode);    // Bank Code
			aSeg.SetStringElement(nDEG, 3, m_sUserID);      // User ID
			// The letter is derived from m_nKeyType, and _GetKeyName does not read it back. The
			// key type is restored by each caller instead.
			aSeg.SetStringElement(nDEG, 4, KeyTypeLetter);  // Key Type
			aSeg.SetIntegerElement(nDEG, 5, m_nKeyNumber);    // Key Number
			aSeg.SetIntegerElement(nDEG, 6, m_nKeyVersion);   // Key Version
		}


		private void _GetKeyName(int nDEG, FinSegment aSeg)
		{
			m_sCountryCode = aSeg.GetStringElement(nDEG, 1);
			m_sBankCode = aSeg.GetStringElement(nDEG, 2);
			m_sUserID = aSeg.GetStringElement(nDEG, 3);
			m_nKeyNumber = aSeg.GetIntegerElement(nDEG, 5);
			m_nKeyVersion = aSeg.GetIntegerElement(nDEG, 6);
		}


		// =============================================================================
		// 
		// PUBLIC KEY ACCESS
		// 
		// =============================================================================

		private void _SetPublicKey(int nDEG, FinSegment aSeg, FinOperationMode nOpMode)
		{
			// Authentication and signature keys are marked "6". Every other type, including the
			// ciphering keys, is marked "5".
			if (m_nKeyType == FinSecureKeyType.BankAuthenticationKey || m_nKeyType == FinSecureKeyType.UserAuthenticationKey || m_nKeyType == FinSecureKeyType.UserSignatureKey)
				aSeg.SetStringElement(nDEG, 1, "6");		// Public Authentication/Signing Key
			else
				aSeg.SetStringElement(nDEG, 1, "5");		// Public Encryption Key
			aSeg.SetIntegerElement(nDEG, 2, (int) nOpMode);	// Operational Semantics
			aSeg.SetStringElement(nDEG, 3, "10");		// Algorithm: RSA
			// This parameter value is written for every operation mode passed in.
			aSeg.SetStringElement(nDEG, 5, "12");		// Parameter: ISO/IEC 9796-2, PKCS#1 v1.5
			aSeg.SetStringElement(nDEG, 7, "13");		// Key Type: Plain Binary Key

			byte[] vbModulus = this.GetPublicModulus();
			if (vbModulus != null)
				aSeg.SetBinaryElement(nDEG, 4, vbModulus);

			byte[] vbExponent = this.GetPublicExponent();
			if (vbExponent != null)
				aSeg.SetBinaryElement(nDEG, 6, vbExponent);
		}


		private void _GetPublicKey(int nDEG, FinSegment aSeg)
		{
			// Cleared first so that a segment without a modulus leaves no key behind from earlier
			// state.
			m_aRSA = null;
			FinByteBuffer aModulus = aSeg.GetBinaryElement(nDEG, 4);
			FinByteBuffer aExponent = aSeg.GetBinaryElement(nDEG, 6);
			if (aModulus != null)
			{
				CryNN nModulus = null;
				CryNN nExponent = null;

				nModulus = CryNN.Decode(aModulus.Bytes, aModulus.Offset, aModulus.Length);

				if (aExponent != null)
					nExponent = CryNN.Decode(aExponent.Bytes, aExponent.Offset, aExponent.Length);
				else
					nExponent = CryNN.NNFERMAT4;
				m_aRSA = new CryRSA(nModulus, nExponent, (CryNN) null);
			}
		}

		
		// =============================================================================
		// 
		// CERTIFICATE ACCESS
		// 
		// =============================================================================

		private void _SetCertificate(int nDEG, FinSegment aSeg)
		{
			// Nothing is written when there is no certificate, so the type is not sent on its own.
			if (m_vbCertificate != null)
			{
				aSeg.SetIntegerElement(nDEG, 1, m_nCertificateType);
				aSeg.SetBinaryElement(nDEG, 2, m_vbCertificate);
			}
		}


		private void _GetCertificate(int nDEG, FinSegment aSeg)
		{
			FinByteBuffer aCert = aSeg.GetBinaryElement(nDEG, 2);
			if (aCert != null)
			{
				// The type is read only when certificate bytes are present. Otherwise both are
				// reset, so a parsed key never keeps a stale certificate.
				m_nCertificateType = aSeg.GetIntegerElement(nDEG, 1);
				m_vbCertificate = aCert.ToArray();
			}
			else
			{
				m_nCertificateType = 0;
				m_vbCertificate = null;
			}
		}


		// =============================================================================
		// 
		// CRYPTO ALGORITHM FACTORIES
		// 
		// =============================================================================

		private static CryDigestAlgorithm _GetDigestAlgorithm(FinHash nHash)
		{
			CryDigestAlgorithm nDigest = 0;

			switch (nHash)
			{
				case FinHash.RipeMD160:		nDigest = CryDigestAlgorithm.RIPEMD160; break;
				case FinHash.Sha1:			nDigest = CryDigestAlgorithm.SHA1; break;
				case FinHash.Sha256:		nDigest = CryDigestAlgorithm.SHA256; break;
				// Maps to the same digest identifier as Sha256, so the signature encoding treats
				// the two alike.
				case FinHash.Sha256Sha256:	nDigest = CryDigestAlgorithm.SHA256; break;
				case FinHash.Sha512:		nDigest = CryDigestAlgorithm.SHA512; break;
				case FinHash.Sha384:		nDigest = CryDigestAlgorithm.SHA384; break;
				default: throw new ApplicationException("Unknown Hash Algorithm!");
			}

			return nDigest;
		}


		private CrySignature _GetSignatureScheme(FinOperationMode nOpMode)
		{
			CrySignature aSig = null;
			
			switch (nOpMode)
			{
				// An unknown mode throws before any RSA work is done. Only these four modes can
				// sign or verify.
				case FinOperationMode.ISO9796_1:	aSig = new CrySignatureISO9796(m_aRSA); break;
				case FinOperationMode.ISO9796_2:	aSig = new CrySignatureDINSIG(m_aRSA); break;
				case FinOperationMode.PKCS1:		aSig = new CrySignaturePKCS(m_aRSA); break;
				case FinOperationMode.PSS:			aSig = new CrySignaturePSS(m_aRSA); break;
				default: throw new ApplicationException("Unknown Signature Algorithm!");
			}

			return aSig;
		}
		

		private CryKeyExchange _GetKeyExchange(FinOperationMode nOpMode)
		{
			CryKeyExchange aKey = null;

			switch (nOpMode)
			{
				// Only ZeroPad and PKCS1 are valid for encryption. PKCS1 is also accepted as a
				// signature mode.
				case FinOperationMode.ZeroPad:	aKey = new CryKeyExchangeZeroPad(m_aRSA); break;
				case FinOperationMode.PKCS1:	aKey = new CryKeyExchangePKCS(m_aRSA); break;
				default: throw new ApplicationException("Unknown Key Exchange Algorithm!");
			}

			return aKey;
		}


		// =============================================================================
		// 
		// INSTANCE VARIABLES
		// 
		// =============================================================================

		private CryRSA				m_aRSA;
		private FinSecureKeyType	m_nKeyType;
		private FinSecureKeyState	m_nKeyState;
		private int					m_nKeyID;
		private int					m_nKeyVersion;
		private int					m_nKeyNumber;
		private string				m_sCountryCode;
		private string				m_sBankCode;
		private string				m_sUserID;
		private int					m_nCertificateType;
		private byte[]				m_vbCertificate;
		private long				m_nSignatureID;
		private byte[]				m_vbCID;
	}
}
