using System.IO;
using System.Collections;
using System.Windows.Forms;

namespace Galvira.FinTS
{
    /// <summary>
    /// FinTS generic cipher algorithm interface.
    /// <para>
    ///	A cipher algorithm transforms big amounts of data
    ///	(at least its own block size). It works on
    ///	byte arrays (for security message segments).
    /// </para>
    /// </summary>
    public interface IFinCipherAlgorithm
    {
        /// <summary>
        /// Return new session key.
        /// </summary>
        byte[] GenerateSessionKey();

        /// <summary>
        /// Return the length of the operand padded and ready for operation.
        /// </summary>
        int PaddedLength(int nLength);

        /// <summary>
        ///	Decrypt the data starting at nOffset and continuing for nLength.
        /// </summary>
        int Decrypt(byte[] vbSessionKey, byte[] vbData, int nOffset, int nLength);

        /// <summary>
        /// Encrypt the data starting at nOffset and continuing for nLength.
        /// </summary>
        int Encrypt(byte[] vbSessionKey, byte[] vbData, int nOffset, int nLength);
    } // interface IFinCipherAlgorithm



    /// <summary>
    /// Communication service.
    /// </summary>
    public interface IFinCommService
    {
        /// <summary>
        /// The service state of IFinCommService.
        /// </summary>
        FinCommServiceState State 
        {
            // Reports Disconnected, Connected or Error. Connect() throws FinCommServiceException
            // on failure instead of returning, and a second Disconnect() does nothing.
            get;
        }
        /// <summary>
        ///	The URL that was used for the connection (including http:// prefix).
        /// </summary>
        string CommAddress 
        {
            // Includes the scheme prefix. The full target is this value followed by
            // CommAddressSuffix, and Connect(null, null) reuses the last-used address.
            get;
        }
        /// <summary>
        ///	The URL suffix for the connection that is appended to CommAddress.
        /// </summary>
        string CommAddressSuffix 
        {
            // Passed to Connect() separately from CommAddress and appended to it.
            get;
        }

        /// <summary>
        ///	Connect() or throw FinCommServiceException.
        ///	Connect(null, null) selects last-used Url.
        /// </summary>
        void Connect(
            string       sCommAddress,
            string       sCommAddressSuffix,
            IFinFilter   aFilter
            );

        /// <summary>
        ///	Close connection and cleanup.
        ///	A second call to Disconnect() does nothing.
        /// </summary>
        void Disconnect();

        /// <summary>
        ///	Send message and receive the answer.
        ///	Uses our typical timeout strategy of two passes (Timeout, 2*Timeout);
        ///	third pass is an error. Each loop is terminated when enough bytes have been
        ///	received (i.e. Timeout = byte delay time).
        /// </summary>
        FinMessageBuffer SendReceive(
            FinMessageBuffer aReqBuf,
            int              nTimeout
            );
    } // interface IFinCommService



    /// <summary>
    /// Filter for message encoding/decoding.
    /// </summary>
    public interface IFinFilter
    {
        /// <summary>
        /// Name of filter function.
        /// </summary>
        string FilterFunction 
        {
            // Together with FilterFunctionVersion, this names the filter that OutputFilter() and
            // InputFilter() wrap around a stream.
            get;
        }
        /// <summary>
        /// Filter applied to message (filter version).
        /// </summary>
        int FilterFunctionVersion
        {
            // Version of the filter named by FilterFunction. The pair identifies which encoding a
            // message uses.
            get;
        }

        /// <summary>
        /// Return the filtered size of a message of size nMsgSize.
        /// Used fot message size limitation.
        /// </summary>
        int FilteredOutputSize(int nMsgSize);

        /// <summary>
        /// Create output filter using supplied stream
        /// (i.e. wrap filter around stream).
        /// </summary>
        Stream OutputFilter(Stream aStream);
        /// <summary>
        /// Create input filter using supplied input stream
        /// (i.e. wrap filter around stream).
        /// </summary>
        Stream InputFilter(Stream aStream);
    } // interface IFinFilter



    /// <summary>
    /// Hash algorithm interface (FinTS internal use).
    /// </summary>
    public interface IFinHashAlgorithm
    {
        /// <summary>
        /// Initialise the hash algorithm.
        /// </summary>
        void Initialise();

        /// <summary>
        /// Hash the data in aDataBuffer.
        /// </summary>
        void Hash(FinByteBuffer aDataBuffer);

        /// <summary>
        /// Return the computed hash.
        /// </summary>
        byte[] Finalise();
    } // interface IFinHashAlgorithm



    /// <summary>
    ///	Contact folder.
    /// </summary>
    ///
    public interface IFinContactFolder : IEnumerable
    {
        /// <summary>
        /// Add a new contact.
        /// <br>
        /// Notify OnContactFolderChanged event handler.
        /// </br>
        /// </summary>
        void Add(FinContact aContact);

        /// <summary>
        ///	Update a contact.
        ///	Contact is identified by its current setting of ContactFolderIndex.
        /// </summary>
        ///
        void Update(FinContact aContact);

        /// <summary>
        ///	Remove a contact.
        ///	Remove() throws an exception if the contact is in use by some object
        ///	without warning. It is the caller's responsibility to use the contact folder
        ///	carefully by first following refcount rules, and secondly, by
        ///	checking whether the contact is still in use by someone else.
        ///	Use the property FinContact.RefCount for this.
        /// </summary>
        ///
        void Remove(FinContact aContact);
    } // interface IFinContactFolder



    ///
    /// Security interfaces
    ///



    /// <summary>
    /// A security token offers raw cryptographic services.
    /// FinTS uses this interface for remote security services like
    /// FinSecurityMediaBankdaten and FinSecurityMediaCertgate.
    /// </summary>
    public interface IFinSecurityToken
    {
        /// <summary>Test whether the given key length supported.</summary>
        bool SupportsKeyLength(int nBitLength);

        /// <summary>Test whether the token is authenticated and operational.</summary>
        bool IsAuthenticated();

        /// <summary>
        /// Detect all known token.
        /// Probe for service availability and return a list of candidates.
        /// </summary>
        string Detect();

        /// <summary>
        /// Authenticate the token.
        /// </summary>
        int Authenticate(string sTokenID);

        /// <summary>
        /// Release the token (if applicable).
        /// </summary>
        void Release();

        /// <summary>
        /// Obtain an RSA signature key with at least the given length modulus. Returns a handle.
        /// </summary>
        int ObtainSignatureKey(int nBitLength);

        /// <summary>
        /// Obtain an RSA ciphering key with at least the given length modulus. Returns a handle.
        /// </summary>
        int ObtainCipheringKey(int nBitLength);

        /// <summary>
        /// Get binary modulus from key with given key handle.
        /// </summary>
        byte[] GetModulus(int nKeyID);

        /// <summary>
        /// Sign a hash value (with PKCS1 padding) using a private/signature key.
        /// </summary>
        byte[] SignHash(int nKeyID, byte[] vbHash);

        /// <summary>
        /// Decrypt a binary message using an RSA algorithm and private key.
        /// </summary>
        byte[] Decrypt(int nKeyID, byte[] vbCrypt);
    } // interface IFinSecurityToken



    /// <summary>
    /// FinTS security media. It may contain one or more cryptographic security keys
    /// as well as contact data used in a FinTS Api session.
    /// </summary>
    public interface IFinSecurityMedia
    {
        /// <summary>
        /// Get security media type.
        /// </summary>
        FinSecurityMediaType SecurityMediaType 
        {
            // Void is the one type without keys; it is used for anonymous messages and clear-text
            // TAN. None means FinTS communication is suspended.
            get;
        }

        /// <summary>
        /// Get security processing code.
        /// </summary>
        string SecurityProcCode 
        { 
            // Security procedure code of this media. SecurityProcVersions lists which of its
            // versions are supported.
            get; 
        }

        /// <summary>
        /// Get security processing versions supported.
        /// </summary>
        int[] SecurityProcVersions
        { 
            // Lists the supported versions as plain numbers, whereas GetSecurityProcVersionSet()
            // returns them as a bit set in bits 0..7.
            get; 
        }

        /// <summary>
        /// Get security media state.
        /// </summary>
        FinSecurityMediaState State 
        { 
            // State is Null before Select(), Selected after it, and Authenticated after
            // Authenticate(). Error is -1, so a numeric test such as State >= Selected excludes
            // it.
            get; 
        }

        /// <summary>
        /// Get security media unique ID.
        /// </summary>
        string SecurityMediaID 
        { 
            // The ID passed to Create() and Select(). Detect() returns the candidate IDs.
            get; 
        }

        /// <summary>
        /// Get contact capacity.
        /// </summary>
        int ContactCapacity 
        { 
            // Number of contacts the media can hold. ObtainContact() and StoreContact() throw
            // FinException for an invalid index.
            get; 
        }

        /// <summary>
        /// Get capabilites.
        /// </summary>
        FinSecurityMediaCaps Capabilities
        { 
            // Test single bits with &. For example, (Capabilities & CanChangeUserKeys) != 0 checks
            // bit 0x0020.
            get; 
        }

        /// <summary>
        /// Get minimum passphrase length.
        /// </summary>
        int PassphraseMinLength 
        { 
            // The bounds are inclusive. With a minimum of 5 and a maximum of 8, passphrases of 5
            // to 8 characters pass the length check, and any other length gives BadPassphrase.
            get; 
        }

        /// <summary>
        /// Get maximum passphrase length.
        /// </summary>
        int PassphraseMaxLength 
        { 
            // Upper bound on passphrase length; see PassphraseMinLength for the inclusive range.
            get; 
        }

        /// <summary>
        /// Get security media passphrase flags.
        /// </summary>
        FinSecurityMediaPassphraseFlags PassphraseFlags 
        { 
            // With Numeric set, only '0'..'9' are allowed. With UserNameRequired set, a null user
            // name yields FinAuthenticateResult.UserNameRequired.
            get; 
        }

        /// <summary>
        /// Max key length supported (term in bits).
        /// </summary>
        int MaxKeyLength 
        { 
            // Largest key modulus in bits. User keys and the bank authentication key need at least
            // 768 bits, and a bank ciphering key may have at most 1024.
            get; 
        }

        /////
        ///// cryptographic services
        /////

        /// <summary>
        ///	Detect security media.
        /// </summary>
        string[] Detect();

        /// <summary>
        ///	Create security media.
        /// </summary>
        void Create(
            string sSecurityMediaID,
            string sUserName,
            string sPassphrase
            );
        /// <summary>
        ///	Select media.
        /// </summary>
        FinAuthenticateResult Select(
            string   sSecurityMediaID
            );

        /// <summary>
        ///	Authenticate media.
        /// </summary>
        FinAuthenticateResult Authenticate(
            string   sUserName,
            string   sPassphrase
            );

        /// <summary>
        ///	Authenticate media with admin.
        /// </summary>
        FinAuthenticateResult AuthenticateAdmin(
            string   sUserName,
            string   sAdminPassphrase
            );
        /// <summary>
        /// Authenticate media using secure message reader (eg. SmartCard reader keyboard).
        /// </summary>
        FinAuthenticateResult AuthenticateSecure(
            Form    aOwner,
            string  sUserName,
            string  sHeading,
            string  sPrompt);
        /// <summary>
        ///	Initialise passphrase.
        /// </summary>
        FinAuthenticateResult InitPassphrase(
            string   sUserName,
            string   sPassphrase
            );

        /// <summary>
        ///	Change passphrase.
        /// </summary>
        FinAuthenticateResult ChangePassphrase(
            string   sUserName,
            string   sOldPassphrase,
            string   sNewPassphrase
            );

        /// <summary>
        ///	Cancel the current dialog, if possible.
        /// </summary>
        void Cancel();

        /// <summary>
        ///	Release the media.
        /// </summary>
        void Release();

        /// <summary>
        ///	Create a new contact on the media and return it.
        /// </summary>
        FinContact CreateContact();

        /// <summary>
        ///	Return the nIndex-th contact from the media.
        /// Throws FinException when index is invalid.
        /// </summary>
        FinContact ObtainContact(
            int      nContactIndex
            );

        /// <summary>
        ///	Store a contact at index.
        /// Throws FinException when index is invalid.
        /// </summary>
        void StoreContact(
            int      nContactIndex,
            FinContact  aContact
            );

        /// <summary>
        ///	Erase the contact record from the media.
        /// </summary>
        void EraseContact(
            int         nContactIndex
            );

        /// <summary>
        ///	Obtain a key from the security media.
        ///	Throw FinException when doesn't exist.
        ///	The Key KeyType and KeyNumber are set to match
        ///	the requested key properties.
        /// </summary>
        FinSecureKey ObtainKey(
            FinContact      aContact,
            FinSecureKeyType    nKeyType,
            int                 nKeyNumber,
            int                 nKeyVersion
            );

        /// <summary>
        ///	Store a key on the security media.
        ///	The method uses the key's KeyType and KeyNumber properties to identify
        ///	the actual store location (so they must be properly initialised with
        ///	valid values, of course).
        ///	Throw FinException when cannot store (key exists already?).
        ///	Use ResetKey to update.
        /// </summary>
        void StoreKey(
            FinContact      aContact,
            FinSecureKey    aKey
            );

        /// <summary>
        ///	Generate a new key and store it on the security media.
        ///	The key is given KeyType and KeyNumber properties as supplied (which must
        ///	denote a valid route when setting a state property later on).
        /// </summary>
        FinSecureKey GenerateKey(
            FinContact      aContact,
            FinSecureKeyType    nKeyType,
            int                 nKeyLength,
            int                 nKeyNumber,
            int                 nKeyVersion
            );

        /// <summary>
        ///	Erase a key from media.
        ///	The KeyState, KeyType and KeyNumber properties must be set to match
        ///	a key on the media, specifically the one to be deleted.
        ///	A successful call will ensure that aKey.KeyState=FinSecureKeyState.Null.
        /// </summary>
        void EraseKey(
            FinContact      aContact,
            FinSecureKey    aKey
            );

        /// <summary>
        ///	Elevate key state on media.
        ///	The key identified by the KeyType and KeyNumber properties are updated on
        ///	media to the state given by nKeyState.
        ///	Note that nKeyState may not be FinSecureKeyState.Null and that the
        ///	allowed state transitions are +1 and -1  (using state as index).
        ///	A successful call will update aKey's KeyState property with nKeyState.
        ///	This has the side-effect that aKey is invalid for any non-state related
        ///	cryptographic services. <see cref="IFinSecurityMedia.ResetKey(FinContact,FinSecureKey)"/>
        /// </summary>
        void ElevateKey(
            FinContact      aContact,
            FinSecureKey    aKey,
            FinSecureKeyState nNewKeyState
            );

        /// <summary>
        ///	Reset key properties for media key from aKey.
        ///	Synonym for Erase();GenerateKey();Elevate[FinSecureKeyState.New]();
        ///	A successful call will ensure that aKey.KeyState+1=FinSecureKeyState.New and that aKey.KeyID is valid.
        /// </summary>
        void ResetKey(
            FinContact      aContact,
            FinSecureKey    aKey
            );

        /// <summary>
        ///	Signe le message 
        /// </summary>
        byte[] SignHash(
            FinContact      aContact,
            FinSecureKey    aKey,
            FinOperationMode nOpMode,
            FinHash         nHash,
            byte[]          vbHash
            );
        /// <summary>
        /// Verifie la signature du message
        /// La cle est identifiee par KeyType et KeyNumber.
        /// </summary>
        bool Verify(
            FinContact      aContact,
            FinSecureKey    aKey,
            FinOperationMode nOpMode,
            FinHash         nHash,
            byte[]          vbHash,
            byte[]          vbSignature
            );

        /// <summary>
        /// Encrypt data using the given key.
        /// </summary>
        byte[] Encrypt(
            FinContact      aContact,
            FinSecureKey    aKey,
            FinOperationMode nOpMode,
            byte[]          vbData
            );

        /// <summary>
        /// Decrypt data using the given key.
        /// </summary>
        byte[] Decrypt(
            FinContact      aContact,
            FinSecureKey    aKey,
            FinOperationMode nOpMode,
            byte[]          vbCrypt
            );

        /// <summary>
        ///	Retrieve the supported SecurityProcVersion binary coded in bits 0..7.
        /// </summary>
        int GetSecurityProcVersionSet(
            FinContact          aContact
            );
    } // interface IFinSecurityMedia
} // namespace Galvira.FinTS
