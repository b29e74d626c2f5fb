using System;
using System.Windows.Forms;

namespace Galvira.FinTS
{
    /// <summary>
    /// Security media type.
    /// </summary>
    public enum FinSecurityMediaType
    {
        /// <summary>
        /// No security media. Used when FinTS communication is suspended.
        /// </summary>
        None = 0,
        /// <summary>
        /// Physical key file.
        /// </summary>
        KeyFile = 1,
        /// <summary>
        /// Smart card.
        /// </summary>
        SmartCard = 2,
        /// <summary>
        /// Certgate ID-NCard.
        /// </summary>
        Certgate = 3,
        /// <summary>
        /// A dummy "security media" without keys.
        /// Used for SecMechProc interaction (anonymous message, TAN in clear text).
        /// </summary>
        Void = 4
    } // enum FinSecurityMediaType



    /// <summary>
    /// Security media operation result.
    /// returned by <see cref="IFinSecurityMedia.Select(string)"/>
    /// and <see cref="IFinSecurityMedia.Authenticate(string,string)"/>.
    /// </summary>
    public enum FinAuthenticateResult
    {
        /// <summary>
        /// Security media operation successful.
        /// </summary>
        Success = 0,
        /// <summary>
        /// Bad security media identification (name).
        /// </summary>
        BadSecurityMediaID = -1,
        /// <summary>
        /// No security media found.
        /// </summary>
        NoSecurityMedia = -2,
        /// <summary>
        /// Wrong security media type (not a key file or smart card).
        /// </summary>
        WrongSecurityMedia = -3,
        /// <summary>
        /// Wrong passphrase / PIN (general reason, retry limit is not reached).
        /// </summary>
        WrongPassphrase = -4,
        /// <summary>
        /// Wrong passphrase / PIN and all allowed retries used up.
        /// Any further attempts to authenticate
        /// (and possibly all cryptogaphic services) are disabled.
        /// </summary>
        WrongPassphraseNoTriesLeft = -5,
        /// <summary>
        /// Wrong passphrase / PIN with one retry remaining.
        /// </summary>
        WrongPassphraseOneTryLeft = -6,
        /// <summary>
        /// Wrong passphrase / PIN with two retries remaining.
        /// </summary>
        WrongPassphraseTwoTriesLeft = -7,
        /// <summary>
        /// Wrong passphrase / PIN with three retries remaining.
        /// </summary>
        WrongPassphraseThreeTriesLeft = -8,
        /// <summary>
        /// Card is disabled. Further attempts to authenticate are impossible.
        /// </summary>
        MediaBlocked = -9,
        /// <summary>
        /// No passphrase (PIN) available.
        /// </summary>
        NoPassphrase = -10,
        /// <summary>
        /// The passphrase does not conform to length and character restrictions.
        /// Must supply a string of at least PassphraseMinLength characters and
        /// not more than PassphraseMaxLength characters. Numeric passphrases only
        /// support numeric characters [0-9].
        /// </summary>
        BadPassphrase = -11,
        /// <summary>
        /// Failed to initialise a passphrase (the PIN was blocked previously).
        /// </summary>
        InitPassphraseFailed = -12,
        /// <summary>
        /// The passphrase has reached its expiration date and must be changed.
        /// </summary>
        MustChangePassphrase = -13,
        /// <summary>
        /// UserName must not be NULL.
        /// </summary>
        UserNameRequired = -14,
        /// <summary>
        /// Attempt to call AuthenticateSecure() when the media does not support the capability.
        /// </summary>
        AuthenticateSecureNotSupported = -15,
        /// <summary>
        /// The operation was cancelled via Cancel().
        /// </summary>
        Cancelled = -16
    } // enum FinAuthenticateResult



    /// <summary>
    /// Key state, according to FinTS 3.0 Security - Decentralised Electronic Signature.
    /// </summary>
    public enum FinSecureKeyState
    {
        /// <summary>
        /// Not yet initialised.
        /// </summary>
        Null = 0,
        /// <summary>
        /// New key, not yet active. Becomes Active after two successful protocol iterations.
        /// </summary>
        New = 1,
        /// <summary>
        /// Not used currently. Formerly "new Key inactive".
        /// </summary>
        Passive = 2,
        /// <summary>
        /// Active key.
        /// </summary>
        Active = 3,
    } // enum FinSecureKeyState



    /// <summary>
    /// Kind of security key, according to FinTS 3.0 Security - Decentralised Electronic Signature.
    /// </summary>
    public enum FinSecureKeyType
    {
        /// <summary>
        /// No key type.
        /// </summary>
        None = 0,
        /// <summary>
        /// User own ciphering key. Only present when message encryption option selected.
        /// RSA, 768 bits.
        /// </summary>
        UserCipheringKey = 1,
        /// <summary>
        /// User own authentication key.
        /// RSA, at least 768 bits.
        /// </summary>
        UserAuthenticationKey = 2,
        /// <summary>
        /// User own signature key.
        /// RSA, at least 768 bits.
        /// </summary>
        UserSignatureKey = 3,
        /// <summary>
        /// Bank ciphering key.
        /// RSA, at most 1024 bits.
        /// </summary>
        BankCipheringKey = 6,
        /// <summary>
        /// Bank authentication key.
        /// RSA, at least 768 bits.
        /// </summary>
        BankAuthenticationKey = 7,
    } // enum FinSecureKeyType



    /// <summary>
    /// Security operation mode.
    /// </summary>
    public enum FinOperationMode
    {
        /// <summary>
        /// No padding. Operation on the caller-prepared, transfer-ready datagram.
        /// </summary>
        None = 0,
        /// <summary>
        /// Zero padding, RSA Security key type S (SignerIsIssuer only).
        /// </summary>
        ZeroPad = 2,
        /// <summary>
        /// ISO9796-1, RSA Security key type S (SignerIsIssuer only).
        /// </summary>
        ISO9796_1 = 16,
        /// <summary>
        /// ISO9796-2, RSA Security key type S (SignerIsIssuer only).
        /// </summary>
        ISO9796_2 = 17,
        /// <summary>
        /// PKCS-1 (padding according to RFC2313), RSA Security key type R.
        /// </summary>
        PKCS1 = 18,
        /// <summary>
        /// PSS (according to PKCS-1 V2.0), RSA Security key type R.
        /// </summary>
        PSS = 19,
        /// <summary>
        /// DDV.
        /// </summary>
        DDV = 999,
    } // enum FinOperationMode



    /// <summary>
    /// Security message encryption options.
    /// Note that the actual availability of encryption algorithms depends on the onsite BPD.
    /// </summary>
    ////
    /// FinTS 3.0 Security - Signatur- und Chiffrieralgorithmen 2.12
    ////
    public enum FinEncryption
    {
        /// <summary>
        /// No message encryption (default).
        /// </summary>
        None = 0,
        /// <summary>
        /// Triple-DES (two-keys).
        /// </summary>
        TrippleDES = 4,
        /// <summary>
        /// Dummy encryption algorithm: plaintext.
        /// </summary>
        PlainText = 998,
    } // enum FinEncryption



    /// <summary>
    /// Security and message compression options.
    /// </summary>
    ////
    /// FinTS 3.0 Security - Signatur- und Chiffrieralgorithmen 2.11
    ////
    public enum FinCompression
    {
        /// <summary>
        /// No message compression (default).
        /// Note that message compression is deprecated and banks or message domains may
        /// not support this option.
        /// </summary>
        None = 0,
    } // enum FinCompression



    /// <summary>
    /// Security cipher (confidentiality) algorithms.
    /// </summary>
    ////
    /// FinTS 3.0 Security - Signatur- und Chiffrieralgorithmen
    ////
    public enum FinCipher
    {
        /// <summary>
        /// No cipher algorithm (plaintext).
        /// </summary>
        None = 0,
        /// <summary>
        /// Triple-DES with two independent keys.
        /// </summary>
        TwoKeyTripleDES = 13,
    } // enum FinCipher



    /// <summary>
    /// Security hash algorithms.
    /// </summary>
    ////
    /// FinTS 3.0 Security - Signatur- und Chiffrieralgorithmen
    ////
    public enum FinHash
    {
        /// <summary>
        /// No hash algorithm (plaintext).
        /// </summary>
        None = 0,
        /// <summary>
        /// SHA-1. IETF RFC3174.
        /// </summary>
        /// <remarks>
        /// OID: 1.3.14.3.2.26
        /// </remarks>
        Sha1 = 1,
        /// <summary>
        /// SHA-256
        /// </summary>
        /// <remarks>
        /// OID: 2.16.840.1.101.3.4.2.1
        /// </remarks>
        Sha256 = 3,
        /// <summary>
        /// SHA-384
        /// </summary>
        /// <remarks>
        /// OID: 2.16.840.1.101.3.4.2.2
        /// </remarks>
        Sha384 = 4,
        /// <summary>
        /// SHA-512
        /// </summary>
        /// <remarks>
        /// OID: 2.16.840.1.101.3.4.2.3
        /// </remarks>
        Sha512 = 5,
        /// <summary>
        /// SHA-256(SHA-256)
        /// </summary>
        Sha256Sha256 = 6,
        /// <summary>
        /// RIPE-MD160.
        /// </summary>
        RipeMD160 = 999,

    } // enum FinHash



    /// <summary>
    /// Security synchronization mode.
    /// </summary>
    ////
    /// FinTS 3.0 Security - Deckungsverfahren 5.4.2
    ////
    public enum FinSyncMode
    {
        /// <summary>
        /// Synchronize CustomerSystemID.
        /// </summary>
        SyncCustSysID = 0,
        /// <summary>
        /// Synchronize MessageNumber.
        /// </summary>
        SyncMsgNo = 1,
        /// <summary>
        /// Synchronize Security Reference.
        /// </summary>
        SyncSigID = 2
    } // enum FinSyncMode



    /// <summary>
    /// Security media capabilities.
    /// </summary>
    [Flags]
    public enum FinSecurityMediaCaps : int
    {
        /// <summary>
        /// No capabilities.
        /// </summary>
        None = 0,
        /// <summary>
        /// Each capability is one bit, from 0x0001 to 0x0040, and a media reports their OR. For
        /// example, CanCreate | CanStoreContact | CanStoreBankKeys is 0x0007.
        /// </summary>
        CanCreate = 0x0001,
        CanStoreContact = 0x0002,
        CanStoreBankKeys = 0x0004,
        CanGenerateUserKeys = 0x0008,
        CanUpdateUserKeys = 0x0010,
        CanChangeUserKeys = 0x0020,
        CanVerifyEncrypt = 0x0040,
    } // enum FinSecurityMediaCaps



    /// <summary>
    /// Security media passphrase flags.
    /// </summary>
    [Flags]
    public enum FinSecurityMediaPassphraseFlags : int
    {
        /// <summary>
        /// No flags.
        /// </summary>
        None = 0x0000,
        /// <summary>
        /// Passphrase is numeric (i.e. based on '0'..'9').
        /// </summary>
        Numeric = 0x0001,
        /// <summary>
        /// Passphrase can be changed (possesses lifecycle and retry count).
        /// </summary>
        CanChange = 0x0002,
        /// <summary>
        /// User name is required for passphrase.
        /// </summary>
        UserNameRequired = 0x0004,
        /// <summary>
        /// Administrator PIN is required for passphrase.
        /// </summary>
        AdminPinRequired = 0x0008,
    } // enum FinSecurityMediaPassphraseFlags



    /// <summary>
    /// Security media state.
    /// </summary>
    public enum FinSecurityMediaState
    {
        /// <summary>
        /// No security media selected.
        /// </summary>
        Null = 0,
        /// <summary>
        /// A security media is selected, but not authenticated.
        /// </summary>
        Selected = 1,
        /// <summary>
        /// The security media is authenticated and operational.
        /// </summary>
        Authenticated = 2,
        /// <summary>
        /// The security media is not operational.
        /// </summary>
        Error = -1,
    } // enum FinSecurityMediaState


    /// <summary>
    /// State of FinMessage in FinDialog.
    /// </summary>
    public enum FinMessageState
    {
        /// <summary>
        /// New message, is being initialised.
        /// </summary>
        Init = 0,
        /// <summary>
        /// Message has been signed and is ready to send.
        /// </summary>
        Signed = 1,
        /// <summary>
        /// Message has been sent to bank. May produce reply.
        /// </summary>
        Sent = 2,
        /// <summary>
        /// The message dialog has been completed.
        /// </summary>
        Done = 3,
    } // enum FinMessageState



    /// <summary>
    /// State of the message bank signature after verification.
    /// </summary>
    public enum FinMessageBankSignature
    {
        /// <summary>
        /// No state.
        /// </summary>
        Null = 0,
        /// <summary>
        /// Message does not have a bank signature header.
        /// </summary>
        None = 1,
        /// <summary>
        /// Bank signature has been verified.
        /// </summary>
        Verified = 2,
        /// <summary>
        /// Bank signature was produced with a tentative bank key.
        /// </summary>
        TentativelyVerified = 3,
        /// <summary>
        /// Bank key not found (security reference mismatch).
        /// </summary>
        BankKeyNotFound = 4,
        /// <summary>
        /// Bank signature verification failed.
        /// </summary>
        VerifyFailed = 5,
        /// <summary>
        /// Dummy (void) signature produced by CLIENT. Used for SECPROC=998 dialog steps.
        /// </summary>
        DummySignature = 6,
    } // enum FinMessageBankSignature



    /// <summary>
    /// Message result status.
    /// </summary>
    public enum FinMessageResult
    {
        /// <summary>
        /// Success is 0, so a default-initialised result reads as success. Error (7) is the general
        /// failure, listed after the specific causes 1 to 6.
        /// </summary>
        Success = 0,
        MustChangePin = 1,
        ErrorPin = 2,
        ErrorTanProcess = 3,
        ErrorProcPrepVersion = 4,
        ErrorSignatureID = 5,
        ErrorCustSysID = 6,
        Error = 7,
    } // enum FinMessageResult



    /// <summary>
    /// Service result code.
    /// </summary>
    public enum FinServiceResult
    {
        /// <summary>
        /// Success.
        /// </summary>
        Success = 0,
        /// <summary>
        /// Success, but the service requires TAN.
        /// </summary>
        NeedTan = 1,
        /// <summary>
        /// Operation failed.
        /// </summary>
        Error = 2
    } // enum FinServiceResult



    /// <summary>
    /// Security exception code.
    /// </summary>
    public enum FinSecurityExceptionCode
    {
        /// <summary>
        /// Only the first member has an explicit value, and the rest count up to SmartCardFailure =
        /// 5. New codes belong at the end so that stored numbers stay the same.
        /// </summary>
        BadSessionKey = 0,
        DecryptFailure,
        SignatureVerifyFailure,
        BrokenKeyFile,
        IncompleteSecurityMedia,
        SmartCardFailure
    } // enum FinSecurityExceptionCode



    /// <summary>
    /// DTA exception code.
    /// </summary>
    public enum FinDtaExceptionCode
    {
        /// <summary>
        /// These take the implicit values 0 to 4. FinDtaException.Message has one text per member
        /// and falls back to a bare "FinDtaException" for anything else, so a new member needs a
        /// case there.
        /// </summary>
        BadFormat = 0,
        BadChecksum,
        BadRecordLength,
        WrongRecord,
        Truncated
    } // enum FinDtaExceptionCode



    /// <summary>
    /// Language code in FinTS dialog syntax.
    /// </summary>
    public enum FinLanguage
    {
        /// <summary>
        /// Default.
        /// </summary>
        Default = 0,
        /// <summary>
        /// Language codes start at 1. Default (0) is also what an unset FinLanguage holds.
        /// </summary>
        German = 1,
        English = 2,
        French = 3,
    } // enum FinLanguage



    /// <summary>
    /// Role of message signer at the time of signature generation.
    /// </summary>
    public enum FinSignerRole
    {
        /// <summary>
        /// Bank and user key create protocol: user submits own public key.
        /// </summary>
        SignerIsIssuer = 1,
        /// <summary>
        /// Bank and user key create protocol: bank verifies user public key with
        /// a "user key" letter in print.
        /// </summary>
        SignerConfirms = 3,
        /// <summary>
        /// Bank and user key create protocol: second witness, bank verifies
        /// the initialisation.
        /// </summary>
        SignerWitness = 4,
        /// <summary>
        /// FinTS interval (>= 1000) for special non-standard signers.
        /// </summary>
        SignerSyncCustSysID = 1000,
        /// <summary>
        /// These continue the non-standard range that SignerSyncCustSysID starts at 1000. The
        /// protocol roles above are 1, 3 and 4, with no role 2.
        /// </summary>
        SignerSyncSigID = 1001,
        SignerInitUserKey = 1002,
        
    } // enum FinSignerRole



    /// <summary>
    /// Special dialog types.
    /// </summary>
    public enum FinDialogType
    {
        /// <summary>
        /// No dialog type specified.
        /// </summary>
        None = 0,
        /// <summary>
        /// Normal dialog.
        /// </summary>
        Standard = 1,
        /// <summary>
        /// Anonymous (but encrypted) dialog.
        /// </summary>
        Anonymous = 2,
        /// <summary>
        /// Synchronize CustomerSystemID.
        /// </summary>
        SyncCustSysID = 4,
        /// <summary>
        /// Synchronize MessageNumber.
        /// </summary>
        SyncMsgNo = 8,
        /// <summary>
        /// Synchronize Security Reference.
        /// </summary>
        SyncSigID = 16,
        /// <summary>
        /// Request communication settings (internal use only).
        /// </summary>
        RequestCommSettings = 32,
        /// <summary>
        /// Bank key change.
        /// </summary>
        KeyChange = 64,
        /// <summary>
        /// Initialise bank keys (BIK and BAK) and key change.
        /// </summary>
        InitBankKey = 128,
        /// <summary>
        /// Initialise user keys (UIK and UAK) and key change.
        /// </summary>
        InitUserKey = 256,
        /// <summary>
        /// Block/lock own keys.
        /// </summary>
        KeyBlock = 512,
        /// <summary>
        /// Block/lock own keys when no private key available. FinTS 3.0 limited functionality.
        /// </summary>
        KeyBlockAnon = 1024,
        /// <summary>
        /// Reload User Parameter Data (UPD).
        /// </summary>
        RefreshUPD = 65536,
        /// <summary>
        /// Reload Banking Parameter Data (BPD).
        /// </summary>
        RefreshBPD = 131072,
        /// <summary>
        /// Composite to check any anonymous.
        /// </summary>
        AnyAnonymous = 1186,
        /// <summary>
        /// Composite to check any encrypted.
        /// </summary>
        AnyEncrypted = 861,
    } // enum FinDialogType



    /// <summary>
    /// Transit DTAUS charge bearer.
    /// </summary>
    public enum FinIntRemittCostBearer
    {
        /// <summary>
        /// NULL.
        /// </summary>
        Null = 0,
        /// <summary>
        /// OUR : all charges except receiving bank charges are borne by the ordering party.
        /// </summary>
        OUR = 1,
        /// <summary>
        /// SHA :
        /// </summary>
        SHA = 2,
        /// <summary>
        /// BEN :
        /// </summary>
        BEN = 3,
    } // enum FinIntRemittCostBearer



    /// <summary>
    /// Storing time unit for an account standing order. Used by FinSegment: (FinStoTime).
    /// </summary>
    public enum FinStoTimeUnit
    {
        /// <summary>
        /// NULL.
        /// </summary>
        Null = 0,
        /// <summary>
        /// Standing order is weekly.
        /// </summary>
        Week =  'W',
        /// <summary>
        /// Standing order is monthly.
        /// </summary>
        Month = 'M'
    } // enum FinStoTimeUnit



    /// <summary>
    /// TAN media status.
    /// </summary>
    public enum FinTanMediaStatus
    {
        /// <summary>
        /// The TAN media status is undefined.
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// The TAN media is in use.
        /// </summary>
        Active = 1,
        /// <summary>
        /// The TAN media is not in use currently.
        /// </summary>
        Available = 2,
        /// <summary>
        /// The TAN media is in use and a follow-up TAN media is prepared.
        /// </summary>
        ActiveFollowupCard = 3,
        /// <summary>
        /// The TAN media is not in use currently and a follow-up TAN media is prepared.
        /// </summary>
        AvailableFollowupCard = 4,
    } // enum FinTanMediaStatus



    /// <summary>
    /// TAN media selection type.
    /// </summary>
    public enum FinTanMediaType
    {
        /// <summary>
        /// Active and Available have the same numbers as in FinTanMediaStatus, but 0 differs: here
        /// it selects all media, while there it means Undefined. A cast between the two enums turns
        /// All into Undefined.
        /// </summary>
        All = 0,
        Active = 1,
        Available = 2,
    } // enum FinTanMediaType



    /// <summary>
    /// Exchange rate quality.
    /// </summary>
    public enum FinExchRateQuality
    {
        /// <summary>
        /// Unknown is 0, so an unset quality reads as Unknown rather than as Delayed or Realtime.
        /// </summary>
        Unknown = 0,
        Delayed = 1,
        Realtime = 2,
    } // enum FinExchRateQuality



    /// <summary>
    /// Account type class.
    /// </summary>
    public enum FinAcctTypeClass
    {
        /// <summary>
        /// Giro is 0, so an unset account class reads as Giro, not as Other (9).
        /// </summary>
        Giro = 0,
        Savings = 1,
        FixedtermDeposit = 2,
        Portfolio = 3,
        Loan = 4,
        CreditCard = 5,
        FondsPortfolio = 6,
        BuildingSaving = 7,
        Insurance = 8,
        Other = 9,
    } // enum FinAcctTypeClass



    /// <summary>
    /// Communication service kind.
    /// </summary>
    public enum FinCommService
    {
        /// <summary>
        /// Null (0) means no service kind, so an unset value never reads as a real transport.
        /// </summary>
        Null = 0,
        BtxFif = 1,
        TcpIp = 2,
        Https = 3,
    } // enum FinCommService



    /// <summary>
    /// Communication service exception code.
    /// </summary>
    public enum FinCommServiceExceptionCode
    {
        /// <summary>
        /// BadCommAddress is 0, so a default-initialised code reads as an address error.
        /// BadCommAddressSuffix concerns the part appended to the communication address.
        /// </summary>
        BadCommAddress = 0,
        BadCommAddressSuffix = 1,
        ConnectFailure = 2,
        ConnectionClosed = 3,
        ProtocolError = 4,
        Timeout = 5,
    } // enum FinCommServiceExceptionCode



    /// <summary>
    /// Communication service state.
    /// </summary>
    public enum FinCommServiceState
    {
        /// <summary>
        /// Disconnected is 0, the value an unset state holds. IFinCommService.State reports these
        /// values.
        /// </summary>
        Disconnected = 0,
        Connected = 1,
        Error = 2,
    } // enum FinCommServiceState



    /// <summary>
    /// Dialog state.
    /// </summary>
    public enum FinDialogState
    {
        /// <summary>
        /// Null (0) is the unset value and is distinct from Idle (1). Disposed is 3.
        /// </summary>
        Null = 0,
        Idle = 1,
        Online = 2,
        Disposed = 3,
    } // enum FinDialogState



    /// <summary>
    /// Parse exception code.
    /// </summary>
    public enum FinParseExceptionCode
    {
        /// <summary>
        /// The values are explicit, 0 to 8. ScannerException is 0, so it is also the value of an
        /// unset code.
        /// </summary>
        ScannerException = 0,
        IncompleteSegment = 1,
        TooBig = 2,
        NoData = 3,
        NoHNHBK = 4,
        NoHNHBS = 5,
        WrongHNHBS = 6,
        WrongMsgLen = 7,
        BadHNVSD = 8,
    } // enum FinParseExceptionCode



    /// <summary>
    /// Segment scanner state.
    /// </summary>
    public enum FinSegmentScannerState
    {
        /// <summary>
        /// Each state is a single bit from 0x01 to 0x20, and ParseError is 0x8000. There is no zero
        /// member, so a default-initialised value matches no named state.
        /// </summary>
        ParseError = 32768,
        StartElement = 1,
        Vanilla = 2,
        Quote = 4,
        BinLength = 8,
        AfterBinLength = 16,
        EndOfSegment = 32,
    } // enum FinSegmentScannerState



    /// <summary>
    /// Transmogrifier exception code.
    /// </summary>
    public enum FinTransmogrifierExceptionCode
    {
        /// <summary>
        /// The values are explicit, 0 to 7. ElementTooShort is 0, so it is also the value of an
        /// unset code.
        /// </summary>
        ElementTooShort = 0,
        ElementTooLong = 1,
        ElementFormat = 2,
        SyntaxElementFormatUnknown = 3,
        BadSyntax = 4,
        SegmentMismatch = 5,
        TooFewElements = 6,
        TooManyElements = 7,
    } // enum FinTransmogrifierExceptionCode



    /// <summary>
    /// Handler for monitor trace events.
    /// </summary>
    public delegate void FinMonitorTraceEventHandler(object aSender, FinMonitorTraceEventArgs aEventArgs);
} // namespace Galvira.FinTS
