using System;
using System.Xml;
using System.Reflection;

using Galvira.Crypto;

namespace Galvira.FinTS
{
	/// <summary>
	/// Manages a dialog with a bank or other financial institution.
	/// </summary>
	public sealed class FinDialog : FinPersist, IDisposable
	{
	/// <summary>
	/// The dialog starts Null, becomes Idle after Init() or ReadXml(), becomes Online after
	/// InitDialog() (or ReadXml() with a DialogContext), and returns to Idle on TermDialog(),
	/// CancelDialog(), a security failure in a response, or a status 9800 from the server.
	/// </summary>
	private FinDialogState  m_nState;
	private String          m_sProductName;
	private String          m_sProductVersion;
	private FinContact		m_aContact;
	private IFinCommService m_aCommService;
	private IFinFilter		m_aFilter;

	private String				  m_sDialogID;
	private FinDialogType		  m_nDialogType;
	private String				  m_sCustID;
	private FinEncryption		  m_nEncryption;
	private FinTanProcessParameters m_aTanProc;

	/// <summary>
	/// This collection is reused for the dialog's lifetime and cleared only at InitDialog, so
	/// notices accumulate across messages.
	/// </summary>
	private FinSegments m_aBankNotices = new FinSegments();

	private int m_nFinTSVersion;
	private int m_nHkvvbVersion;
	private FinLanguage m_nLanguage;
	private int m_nResponseTimeout;
	private int m_nNextMsgNo;

	/// <summary>
	/// These are Environment.TickCount values in milliseconds. Zero means the step was not reached
	/// during the last call.
	/// </summary>
	private int m_nCalledTickCount;
	private int m_nSentTickCount;
	private int m_nReceivedTickCount;
	private int m_nReturnedTickCount;

	// authentication data during dialog initialization
	private FinSecureKey  m_aAuthKey;
	/// <summary>
	/// The key and PIN are cleared on TermDialog, CancelDialog and security failures.
	/// </summary>
	private String        m_sPin;

		/// <summary>
		/// Creates an FinDialog object. Params set with Init() or ReadXml(). 
		/// </summary>
		public FinDialog() : base("FinDialog")
		{
			_InitProductInfo();

			m_nState = FinDialogState.Null;
		}

		/// <summary>
		/// Creates an FinDialog object. 
		/// </summary>
		/// <param name="aContact">Conversation context.</param>
		public FinDialog(FinContact aContact) : base("FinDialog")
		{
			if(aContact == null) throw new ArgumentNullException();

			_InitProductInfo();
			Init(aContact, null, null);
		}

		/// <summary>
		/// Creates an FinDialog object.
		/// </summary>
		/// <param name="aContact">Context.</param>
		/// <param name="aCommService">Provides net communications.</param>
		/// <param name="aFilter">Can add network codec.</param>
		public FinDialog(FinContact aContact, 
						IFinCommService aCommService, 
						IFinFilter aFilter) : base("FinDialog")
		{
			if(aContact == null) throw new ArgumentNullException();

			_InitProductInfo();
			Init(aContact, aCommService, aFilter);
		}

		/// <summary>
		/// Initializes an FinDialog object.
		/// </summary>
		/// <param name="aContact">Conversation context.</param>
		/// <param name="aCommService">Provides communication services.</param>
		/// <param name="aFilter">Filter (e.g. codec). May be null.</param>
		public void Init(FinContact aContact, 
						 IFinCommService aCommService,
						 IFinFilter aFilter)
		{
			if(aContact == null) throw new ArgumentNullException();
			// Init runs only once, from the Null state.
			if(m_nState != FinDialogState.Null) throw new InvalidOperationException();

			m_aContact = aContact;

			if(aCommService == null)
			{
				m_aCommService = m_aContact.CreateCommService();
			}
			else
			{
				m_aCommService = aCommService;
			}

			if(aFilter == null)
			{
				m_aFilter = m_aContact.CreateFilter();
			}
			else
			{
				m_aFilter = aFilter;
			}

			// default values

			String sLanguage = m_aContact["DefaultLanguage"];
			// Missing or unparsable settings fall back to language 0 and a 120000 ms (two minute)
			// timeout.
			m_nLanguage = (FinLanguage) FinUtil.TryParseInt32(sLanguage, 0);

			String sResponseTimeout = m_aContact["DefaultResponseTimeout"];
			m_nResponseTimeout = FinUtil.TryParseInt32(sResponseTimeout, 120000);

			m_nFinTSVersion = m_aContact.FinTSVersion;

			String sHkvvbVersion = m_aContact["ProcPreparationVersion"];
			// The HKVVB version defaults to 3 for FinTS 300 and later and to 2 otherwise. For
			// example, FinTSVersion 220 gives 2.
			m_nHkvvbVersion = FinUtil.TryParseInt32(sHkvvbVersion, 
				(m_nFinTSVersion >= 300 ? 3 : 2));

			m_nState = FinDialogState.Idle;
		}

		/// <summary>
		/// Releases resources associated with the dialog.
		/// </summary>
		public void Dispose()
		{
			// This only drops the connection without sending HKEND. Call TermDialog first for an
			// orderly end.
			if(m_nState == FinDialogState.Online)
			{
				CancelDialog();
			}
		}

		/// <summary>
		/// Gets the Contact being used by this dialog.
		/// </summary>
		public FinContact Contact
			{ get { return m_aContact; } }

		/// <summary>
		/// Gets the CommService being used by this dialog.
		/// </summary>
		public IFinCommService CommService
			{ get { return m_aCommService; } }

		/// <summary>
		/// Gets the Filter, if any, being used by this dialog.
		/// </summary>
		public IFinFilter Filter
			{ get { return m_aFilter; } }

		/// <summary>
		/// Gets the server-generated dialog identifier.
		/// </summary>
		public String DialogID
			{ get { return m_sDialogID; } }

		/// <summary>
		/// Gets the type of the dialog (only valid when Online).
		/// </summary>
		public FinDialogType DialogType
			{ get { return m_nDialogType; } }

		/// <summary>
		/// Gets the current state of the dialog.
		/// </summary>
		public FinDialogState State
			{ get { return m_nState; } }

		/// <summary>
		/// Gets the customer ID for this dialog (only valid when Online).
		/// </summary>
		public String CustID
			{ get { return m_sCustID; } }

		/// <summary>
		/// Gets the encryption type for this dialog (only valid when Online).
		/// </summary>
		public FinEncryption Encryption
			{ get { return m_nEncryption; } }

		/// <summary>
		/// Gets the process parameters for PIN-TAN for this dialog (only valid when Online).
		/// </summary>
		public FinTanProcessParameters TanProcess
			{ get { return m_aTanProc; } }

		/// <summary>
		/// Gets or sets the language to be used for this dialog.
		/// </summary>
		public FinLanguage Language
		{
			get { return m_nLanguage; }
			set {
				// Language, HKVVB version and product data are sent in HKVVB at InitDialog, so
				// they are locked while Online.
				if(m_nState == FinDialogState.Online) 
					throw new InvalidOperationException("set_Language: Cannot set when Online.");

				m_nLanguage = value; 
			}
		}

		/// <summary>
		/// Gets or sets the response message timeout to be used for this dialog. 
		/// </summary>
		/// <remarks>
		/// The response timeout is the number of milliseconds that
		/// the dialog will wait for a response message to be
		/// received.
		/// </remarks>
		public int ResponseTimeout 
		{
			get { return m_nResponseTimeout; }
			set { 
				// Zero and negative values are rejected.
				if(value <= 0) 
					throw new ArgumentOutOfRangeException();

				m_nResponseTimeout = value; 
			}
		}

		/// <summary>
		/// Gets the next message number to be used for this dialog (only valid when Online).
		/// </summary>
		/// <remarks>
		/// This property is the sequence number of the next message
		/// to be sent.
		/// </remarks>
		public int NextMsgNo
			{ get { return m_nNextMsgNo; } }

		/// <summary>
		/// Gets bank notices from HIKIM segments (only valid when Online).
		/// </summary>
		/// <remarks>
		/// This property collects notices generated in the course of
		/// a dialog (i.e. not notices from UPD).
		/// </remarks>
		public FinSegments BankNotices
			{ get { return m_aBankNotices; } }

		/// <summary>
		/// Gets the FinTS version (normally the value Contact.FinTSVersion).
		/// </summary>
		public int FinTSVersion
		{
			get { return m_nFinTSVersion; }
		}

		/// <summary>
		/// Gets or sets the version for the HKVVB initialization segment.
		/// </summary>
		public int ProcPreparationVersion
		{
			get { return m_nHkvvbVersion; }
			set { 
				if(value <= 0) 
					throw new ArgumentOutOfRangeException();

				if(m_nState == FinDialogState.Online) 
					throw new InvalidOperationException("set_ProcPreparationVersion: Cannot set when Online.");

				m_nHkvvbVersion = value; 
			}
		}

		/// <summary>
		/// Gets or sets the product name that will be sent during dialog initialization (HKVVB).
		/// </summary>
		public String ProductName
		{
			get { return m_sProductName; }
			set { 
				if(value == null) throw new ArgumentNullException();
				// At most 25 characters, the same limit _InitProductInfo truncates to.
				if(value.Length > 25) throw new ArgumentException();
				if(m_nState == FinDialogState.Online) 
					throw new InvalidOperationException("set_ProductName: Cannot set when Online.");

				m_sProductName = value;
			}
		}

		/// <summary>
		/// Gets or sets the product version that will be sent during dialog initialization (HKVVB).
		/// </summary>
		public String ProductVersion
		{
			get { return m_sProductVersion; }
			set { 
				if(value == null) throw new ArgumentNullException();
				// At most 5 characters.
				if(value.Length > 5) throw new ArgumentException();
				if(m_nState == FinDialogState.Online) 
					throw new InvalidOperationException("set_ProductVersion: Cannot set when Online.");

				m_sProductVersion = value;
			}
		}

		/// <summary>
		/// Gets performance info from the last operation.
		/// </summary>
		/// <param name="nSetup"></param>
		/// <param name="nResponse"></param>
		/// <param name="nProcess"></param>
		public void GetPerformanceInfo(out int nSetup,
									   out int nResponse, 
									   out int nProcess)
		{
			// Sent and received are overwritten on every round-trip, so in multi-step calls
			// nResponse covers only the last exchange. For example, called=1000, sent=1040,
			// received=1540, returned=1560 gives setup 40, response 500 and process 20 ms. After
			// an exception the unreached counts are still 0, which makes the results meaningless.
			// Integer subtraction still gives the right span across a TickCount wrap.
			nSetup    = m_nSentTickCount     - m_nCalledTickCount;
			nResponse = m_nReceivedTickCount - m_nSentTickCount;
			nProcess  = m_nReturnedTickCount - m_nReceivedTickCount;
		}

		/// <summary>
		/// Initializes an HBCI dialog on top of an open communication connection.
		/// </summary>
		/// <param name="nDialogType">Type of the dialog to init.</param>
		/// <param name="sCustID">The customer ID of the account holder. May be null to use the Contact.</param>
		/// <param name="sPin">PIN (plain text). May be null if using SecurityMedia.</param>
		/// <param name="sTan">TAN (plain text). May be null if not using dialog-based TAN.</param>
		/// <returns>The init message containing unprocessed respsonses from the server.</returns>
		/// <remarks>
		/// This routine is only used for the first dialog (no active
		/// dialog) -- when you are not already logged in.
		/// </remarks>
		public FinMessage InitDialog(FinDialogType nDialogType, 
									 String sCustID,
									 String sPin,
									 String sTan)
		{
			if(sCustID != null)
			{
				// Null means "take the ID from the Contact". An empty ID or one longer than 30
				// characters is rejected.
				if(sCustID.Length == 0 || sCustID.Length > 30) 
					throw new ArgumentOutOfRangeException();
			}

			if(m_nState == FinDialogState.Disposed)
				throw new ObjectDisposedException("FinDialog");
			if(m_nState != FinDialogState.Idle)
				throw new InvalidOperationException("Authenticate: FinDialog must be Idle!");

			IFinSecurityMedia aMedia = m_aContact.SecurityMedia;
			if(aMedia != null)
			{
				if(aMedia.State != FinSecurityMediaState.Authenticated)
					throw new InvalidOperationException
						("InitDialog: SecurityMedia not Authenticated!");
				if(sPin != null || sTan != null)
					throw new InvalidOperationException
						("InitDialog: No PIN or TAN with SecurityMedia.");

				// With a security media, key signing is used and the PIN is cleared. _Sign tells
				// the two modes apart only by whether m_aAuthKey is null.
				m_aAuthKey = aMedia.ObtainKey(m_aContact, FinSecureKeyType.UserAuthenticationKey, 999, 999);
				m_sPin     = null;
			}
			else  // no SecurityMedia
			{
				// Without a security media, a PIN is mandatory unless any anonymous flag is set in
				// the dialog type.
				if((nDialogType & FinDialogType.AnyAnonymous) == 0 &&
				   sPin == null)
					throw new InvalidOperationException("InitDialog: PIN required!");

				m_aAuthKey = null;
				m_sPin     = sPin;
			}

			m_nCalledTickCount   = Environment.TickCount;
			m_nSentTickCount     = 0;
			m_nReceivedTickCount = 0;
			m_nReturnedTickCount = 0;

			int nBPDVersion = m_aContact.BPDVersion;
			int nUPDVersion = m_aContact.UPDVersion;
			// The refresh flags are removed from the type so the exact-match switch below still
			// finds the plain dialog type. Their only effect is that HKVVB carries version 0
			// instead of the stored BPD/UPD version.
			if((nDialogType & FinDialogType.RefreshBPD) != 0)
			{
				nBPDVersion = 0;
				nDialogType &= ~FinDialogType.RefreshBPD;
			}
			if((nDialogType & FinDialogType.RefreshUPD) != 0)
			{
				nUPDVersion = 0;
				nDialogType &= ~FinDialogType.RefreshUPD;
			}

			m_nDialogType = nDialogType;
			m_nEncryption = _DetermineEncryption(m_aContact, nDialogType);
			m_aTanProc    = _DetermineTanProc(m_aContact, nDialogType);

			// The customer ID is chosen in this order: an explicit argument, the fixed anonymous
			// ID, the contact's DefaultCustID, then the contact's UserID. Empty arguments were
			// already rejected above.
			if(sCustID != null && sCustID.Length > 0)
			{
				m_sCustID = sCustID;
			}
			else if((m_nDialogType & FinDialogType.AnyAnonymous) != 0)
			{
				// This fixed customer ID is used for all anonymous dialogs.
				m_sCustID = "9999999999";
			}
			else
			{
				m_sCustID = m_aContact["DefaultCustID"];
				if(m_sCustID == null || m_sCustID.Length == 0)
				{
					m_sCustID = m_aContact.UserID;
				}
			}

			FinMessage aMessage = new FinMessage(m_nFinTSVersion);

			// This is an exact-value match. Any flag combination other than the stripped refresh
			// flags falls to default and throws.
			switch(m_nDialogType)
			{
			// normal PIN/TAN or RDH dialogs do require a TAN (PIN/TAN) or key signature (RDH)

			case FinDialogType.Standard:
			case FinDialogType.KeyChange:
			case FinDialogType.KeyBlock:
				aMessage.AddOrderSegment(_CreateHKIDN());
				aMessage.AddOrderSegment(_CreateHKVVB(nBPDVersion, nUPDVersion));
				_AddObligatoryHKISA(aMessage);
				_Sign(aMessage, FinSignerRole.SignerIsIssuer, sTan);
				break;

			// anonymous dialogs don't require any TAN or key signature

			case FinDialogType.Anonymous:
			case FinDialogType.RequestCommSettings:
			case FinDialogType.KeyBlockAnon:
				aMessage.AddOrderSegment(_CreateHKIDN());
				aMessage.AddOrderSegment(_CreateHKVVB(nBPDVersion, nUPDVersion));
				break;

			// other legal dialog types (all require a normal signature either with TAN or keys)

			case FinDialogType.SyncCustSysID:  // may be followed by a normal dialog
				// The stored customer system ID is reset before the request is built.
				// _ProcessHKSYN stores the new ID from the response.
				m_aContact.ResetCustSysID();
				aMessage.AddOrderSegment(_CreateHKIDN());
				aMessage.AddOrderSegment(_CreateHKVVB(nBPDVersion, nUPDVersion));
				_AddObligatoryHKISA(aMessage);
				aMessage.AddOrderSegment(_CreateHKSYN(FinSyncMode.SyncCustSysID));
				_Sign(aMessage, FinSignerRole.SignerSyncCustSysID, sTan);
				break;

			case FinDialogType.SyncMsgNo:
				aMessage.AddOrderSegment(_CreateHKIDN());
				aMessage.AddOrderSegment(_CreateHKVVB(nBPDVersion, nUPDVersion));
				_AddObligatoryHKISA(aMessage);
				aMessage.AddOrderSegment(_CreateHKSYN(FinSyncMode.SyncMsgNo));
				_Sign(aMessage, FinSignerRole.SignerIsIssuer, sTan);
				break;

			case FinDialogType.SyncSigID:
				aMessage.AddOrderSegment(_CreateHKIDN());
				aMessage.AddOrderSegment(_CreateHKVVB(nBPDVersion, nUPDVersion));
				_AddObligatoryHKISA(aMessage);
				aMessage.AddOrderSegment(_CreateHKSYN(FinSyncMode.SyncSigID));
				_Sign(aMessage, FinSignerRole.SignerSyncSigID, sTan);
				break;

			// most dirty -- we have to send our own keys

			case FinDialogType.InitBankKey:
				aMessage.AddOrderSegment(_CreateHKIDN());
				aMessage.AddOrderSegment(_CreateHKVVB(nBPDVersion, nUPDVersion));
				aMessage.AddOrderSegment(_CreateInitHKISA(FinSecureKeyType.BankAuthenticationKey));
				aMessage.AddOrderSegment(_CreateInitHKISA(FinSecureKeyType.BankCipheringKey));
				break;

			case FinDialogType.InitUserKey:
				// This case dereferences SecurityMedia directly, so InitUserKey needs a contact
				// with a security media. m_aAuthKey was obtained from that media above.
				FinSecureKey aOldCipheringKey = m_aContact.SecurityMedia.ObtainKey
					(m_aContact, FinSecureKeyType.UserCipheringKey, 999, 999);
				FinSecurityProfile aSecurityProfile = m_aContact.SecurityProfile;

				aMessage.AddOrderSegment(_CreateHKIDN());
				aMessage.AddOrderSegment(_CreateHKSAK(m_aAuthKey, aSecurityProfile));
				aMessage.AddOrderSegment(_CreateHKSAK(aOldCipheringKey, aSecurityProfile));
				_Sign(aMessage, FinSignerRole.SignerInitUserKey, sTan);
				break;

			default:
				throw new ArgumentException("Unknown FinDialogType!");
			}

			// "0" is the value _ProcessRespMsg checks for, so the server's dialog ID from the
			// first response replaces it. Message numbering restarts at 1 and notices from an
			// earlier dialog are dropped.
			m_sDialogID = "0";
			m_nNextMsgNo = 1;
			m_aBankNotices.Clear();

			m_nState = FinDialogState.Online;  // so that _InternalExecuteMessage will proceed

			// State is already Online here so a failed first exchange can be rolled back to Idle.
			// That leaves InitDialog callable again with the same object.
			try
			{
				_InternalExecuteMessage(aMessage);
			}
			catch
			{
				m_nState = FinDialogState.Idle;  // dialog failed to initialize
				throw;
			}

			m_nReturnedTickCount = Environment.TickCount;

			return aMessage;
		}

		/// <summary>
		/// Execute a message.
		/// </summary>
		/// <param name="aMessage">The client message to be executed.</param>
		public void ExecuteMessage(FinMessage aMessage)
		{
			if(aMessage == null) throw new ArgumentNullException();

			if(m_nState == FinDialogState.Disposed)
				throw new ObjectDisposedException("FinDialog");
			if(m_nState != FinDialogState.Online)
				throw new InvalidOperationException("ExecuteMessage: Must be Online.");

			m_nCalledTickCount   = Environment.TickCount;
			m_nSentTickCount     = 0;
			m_nReceivedTickCount = 0;
			m_nReturnedTickCount = 0;

			_InternalExecuteMessage(aMessage);

			m_nReturnedTickCount = Environment.TickCount;
		}

		/// <summary>
		/// Execute a single segment in a signed message.
		/// </summary>
		/// <param name="aSegment">The segment to be executed. Must not be HNVSK/HNVSD.</param>
		/// <param name="sTan">PIN-TAN only: a TAN. Null if not using dialog-based TAN.</param>
		/// <returns>A message with unprocessed responses from the server.</returns>
		/// <remarks>
		/// If you only need to send a single segment (e.g. HKSYN or HKEND),
		/// you may used this routine. All necessary encryption/signing segments
		/// will be added as necessary.
		/// </remarks>
		public FinMessage ExecuteSegment(FinSegment aSegment, 
										 String sTan)
		{
			if(aSegment == null) throw new ArgumentNullException();

			if(m_nState == FinDialogState.Disposed)
				throw new ObjectDisposedException("FinDialog");
			if(m_nState != FinDialogState.Online)
				throw new InvalidOperationException("ExecuteSegment: Must be Online.");
			// A TAN may only be supplied for PIN/TAN contacts.
			if(!m_aContact.IsPinTan && sTan != null)
				throw new InvalidOperationException
					("ExecuteSegment: Must only supply TAN when PIN/TAN security is used.");

			m_nCalledTickCount   = Environment.TickCount;
			m_nSentTickCount     = 0;
			m_nReceivedTickCount = 0;
			m_nReturnedTickCount = 0;

			FinMessage aMessage = new FinMessage(m_nFinTSVersion);
			aMessage.AddOrderSegment(aSegment);

			// Only Standard dialogs sign single segments and orders. Other dialog types send them
			// unsigned.
			if(m_nDialogType == FinDialogType.Standard)
			{
				_Sign(aMessage, FinSignerRole.SignerIsIssuer, sTan);
			}

			_InternalExecuteMessage(aMessage);

			m_nReturnedTickCount = Environment.TickCount;

			return aMessage;
		}

		/// <summary>
		/// Execute an HBCI order, possibly in multiple messages.
		/// </summary>
		/// <param name="aOrder">The order to be executed.</param>
		/// <param name="sTan">PIN-TAN only: a TAN. Null if not using dialog-based TAN.</param>
		/// <returns>A message with unprocessed responses from the server.</returns>
		/// <remarks>
		/// This method executes the order again as long as no TAN was
		/// given, the response was successful and the order asks to be
		/// executed again (e.g. to fetch further parts of a response).
		/// </remarks>
		public FinMessage ExecuteOrder(FinOrder aOrder, 
									   String sTan)
		{
			if(aOrder == null) throw new ArgumentNullException();

			if(m_nState == FinDialogState.Disposed)
				throw new ObjectDisposedException("FinDialog");
			if(m_nState != FinDialogState.Online)
				throw new InvalidOperationException("ExecuteOrder: Must be Online.");
			if(!m_aContact.IsPinTan && sTan != null)
				throw new InvalidOperationException
					("ExecuteOrder: Must only supply TAN when PIN/TAN security is used.");

			m_nCalledTickCount   = Environment.TickCount;
			m_nSentTickCount     = 0;
			m_nReceivedTickCount = 0;
			m_nReturnedTickCount = 0;

			FinMessage aMessage;
			
			do  // multistep loop
			{
				aMessage = new FinMessage(m_nFinTSVersion);
				aMessage.AddOrder(aOrder);

				if(m_nDialogType == FinDialogType.Standard)
				{
					_Sign(aMessage, FinSignerRole.SignerIsIssuer, sTan);
				}

				_InternalExecuteMessage(aMessage);

				// The order is resent only when no TAN was supplied and the step succeeded. A
				// fresh message is built each round, so each round consumes a message number.
				if(sTan == null && aMessage.StatusSegment.Success)
				{
					if(aOrder.ExecuteAgain()) continue;
				}

				break;
			}
			while(true);

			// This runs once after the loop, whether the last step succeeded or not.
			aOrder.SetExecuted();

			m_nReturnedTickCount = Environment.TickCount;

			return aMessage;
		}

		/// <summary>
		/// Execute an HBCI order that uses multi-step TAN anyway.
		/// </summary>
		/// <param name="aOrder">The order to be executed.</param>
		/// <param name="aTanInfo">IN: A TAN info object; OUT: one from the bank.</param>
		/// <param name="aChallengeInfo">Info on the challenge that the bank has provided.</param>
		/// <returns>A message with unprocessed responses from the server.</returns>
		/// <remarks>
		/// Certain TAN methods do not use the HBCI TAN sub-protocol for
		/// doing TAN entry. This method allows the API client to manage the
		/// entry and collection of TAN independently of the HBCI
		/// dialog. It applies only to dialogs where the client uses PIN/TAN
		/// security, but where the bank requests TAN handling from outside
		/// the scope of HBCI (in the channel where PIN and TAN may
		/// be transmitted transparently).
		/// </remarks>
		public FinMessage ExecuteOrderWithTanInfo(FinOrder aOrder,
												  ref FinTanInfo aTanInfo,
												  out FinChallengeInfo aChallengeInfo)
		{
			if(aOrder == null || aTanInfo == null) throw new ArgumentNullException();

			if(m_nState == FinDialogState.Disposed)
				throw new ObjectDisposedException("FinDialog");
			if(m_nState != FinDialogState.Online)
				throw new InvalidOperationException("ExecuteOrderWithTanInfo: Must be Online.");
			if(!m_aContact.IsPinTan)
				throw new InvalidOperationException
				    ("ExecuteOrderWithTanInfo: Contact must use PIN/TAN security!");
			// Only security functions 900 to 997 inclusive are accepted here.
			if(m_aContact.SecurityFunction < 900 ||
			   m_aContact.SecurityFunction > 997)
				throw new InvalidOperationException
					("ExecuteOrderWithTanInfo: SecurityFunction in Contact does not indicate iTAN!");
			if(m_aContact.TanBuilder == null || !m_aContact.TanBuilder.IsSupported)
				throw new InvalidOperationException
					("ExecuteOrderWithTanInfo: No HITANS available!");

			m_nCalledTickCount   = Environment.TickCount;
			m_nSentTickCount     = 0;
			m_nReceivedTickCount = 0;
			m_nReturnedTickCount = 0;

			FinMessage aMessage = new FinMessage(m_nFinTSVersion);

			FinTan aTan = m_aContact.TanBuilder.Build(m_aTanProc,
													  aOrder, 
													  4, 
													  aTanInfo, 
													  false);

			aMessage.AddOrder(aOrder);
			aMessage.AddOrder(aTan);

			// The TAN itself travels in the TAN order built above, so the signature is made with a
			// null TAN.
			_Sign(aMessage, FinSignerRole.SignerIsIssuer, null);
			_InternalExecuteMessage(aMessage);

			aTan.SetExecuted();

			aTanInfo       = aTan.TanInfo;
			aChallengeInfo = aTan.ChallengeInfo;

			m_nReturnedTickCount = Environment.TickCount;

			return aMessage;
		}

		/// <summary>
		/// Terminates this dialog (if server connection is still viable),
		/// and closes the underlying FinCommService.
		/// </summary>
		/// <returns>The termination message.</returns>
		public FinMessage TermDialog()
		{
			if(m_nState == FinDialogState.Disposed)
				throw new ObjectDisposedException("FinDialog");
			if(m_nState != FinDialogState.Online)
				throw new InvalidOperationException("TermDialog: Must be Online.");

			FinMessage aMessage = null;

			m_nCalledTickCount   = Environment.TickCount;
			m_nSentTickCount     = 0;
			m_nReceivedTickCount = 0;
			m_nReturnedTickCount = 0;

			if(m_nState == FinDialogState.Online)  // should always be true
			{
				try
				{
					aMessage = new FinMessage(m_nFinTSVersion);
					aMessage.AddOrderSegment(_CreateHKEND());

					// This is a bitmask test. Anonymous, bank-key and user-key initialization
					// dialogs send HKEND unsigned.
					if((m_nDialogType & (FinDialogType.Standard|
										 FinDialogType.KeyChange|
										 FinDialogType.KeyBlock|
										 FinDialogType.SyncCustSysID|
										 FinDialogType.SyncMsgNo|
										 FinDialogType.SyncSigID)) != 0)
					{
						_Sign(aMessage, FinSignerRole.SignerIsIssuer, null);
					}

					_InternalExecuteMessage(aMessage);

					if(m_aCommService.State == FinCommServiceState.Connected)
					{
						m_aCommService.Disconnect();
					}
				}
				catch
				{
					// ignore any exceptions here
				}

				// Errors from HKEND or Disconnect are swallowed, so the dialog always ends Idle
				// with its credentials cleared. The returned message may be incomplete.
				m_nState = FinDialogState.Idle;

				m_aAuthKey = null;
				m_sPin     = null;
			}

			m_nReturnedTickCount = Environment.TickCount;

			return aMessage;
		}

		/// <summary>
		/// Terminates this dialog, drops server connection immediately 
		/// (per Sechste Sicherheitsmassnahme), closes the underlying
		/// FinCommService.
		/// </summary>
		public void CancelDialog()
		{
			if(m_nState == FinDialogState.Disposed)
				throw new ObjectDisposedException("FinDialog");

			if(m_nState == FinDialogState.Online)
			{
				if(m_aCommService.State == FinCommServiceState.Connected)
				{
					try
					{
						m_aCommService.Disconnect();
					}
					catch
					{
						// ignore any exceptions here
					}
				}

				m_nState = FinDialogState.Idle;

				m_aAuthKey = null;
				m_sPin     = null;
			}
		}

		/// <summary>
		/// Changes an existing key pair in an OpenPEP/RDH client.
		/// </summary>
		/// <param name="aNewUserAuthenticationKey">The new private authentication key generated by the client.</param>
		/// <param name="aNewUserCipheringKey">The new private ciphering key generated by the client.</param>
		/// <param name="aNewSecurityProfile">The security profile to be used to sign these keys (for OpenPEP/RDH only).</param>
		/// <returns>The key change message (in case you need to examine it).</returns>
		/// <remarks>
		/// This method is only meaningful in the case where there is
		/// an existing key pair.
		///
		/// Note that prior to sending the key change message, you
		/// must be prepared to "unregister" the old keys and
		/// "register" the new keys since you will no longer be
		/// able to perform client signing operations with the
		/// old keys.
		/// </remarks>
		public FinMessage KeyChange(FinSecureKey aNewUserAuthenticationKey,
									FinSecureKey aNewUserCipheringKey,
									FinSecurityProfile aNewSecurityProfile)
		{
			if(aNewUserAuthenticationKey == null ||
			   aNewUserCipheringKey      == null ||
			   aNewSecurityProfile       == null)
				throw new ArgumentNullException();
			if(!aNewUserAuthenticationKey.IsPrivateRSA ||
			   !aNewUserCipheringKey.IsPrivateRSA)
				throw new ArgumentException();

			if(m_nState == FinDialogState.Disposed)
				throw new ObjectDisposedException("FinDialog");
			if(m_nState != FinDialogState.Online)
				throw new InvalidOperationException("KeyChange: Must be Online.");
			if(m_nDialogType != FinDialogType.KeyChange)
				throw new InvalidOperationException("KeyChange: Wrong dialog type.");
			if(!m_aContact.IsRDH)
				throw new InvalidOperationException("KeyChange: Only for RDH.");
			if(m_aContact.SecurityProcCode != aNewSecurityProfile.SecurityProcCode)
				throw new InvalidOperationException("KeyChange: Security procedure mismatch.");

			m_nCalledTickCount   = Environment.TickCount;
			m_nSentTickCount     = 0;
			m_nReceivedTickCount = 0;
			m_nReturnedTickCount = 0;

			FinMessage aMessage = new FinMessage(m_nFinTSVersion);
			aMessage.AddOrderSegment(_CreateHKSAK(aNewUserAuthenticationKey, aNewSecurityProfile));
			aMessage.AddOrderSegment(_CreateHKSAK(aNewUserCipheringKey, aNewSecurityProfile));
			_Sign(aMessage, FinSignerRole.SignerIsIssuer, null);

			_InternalExecuteMessage(aMessage);

			m_nReturnedTickCount = Environment.TickCount;

			return aMessage;
		}

		/// <summary>
		/// Changes the PIN value in a PIN/TAN dialog.  
		/// </summary>
		/// <param name="sNewPin">The new PIN value.</param>
		public void ChangePin(String sNewPin)
		{
			if(m_nState == FinDialogState.Disposed)
				throw new ObjectDisposedException("FinDialog");

			// This works in any state except Disposed. The new PIN is used by _Sign for later
			// messages and is written by WriteXml.
			m_sPin = sNewPin;
		}

		#region FinPersist

		public override void WriteXml(XmlWriter aXmlWriter)
		{
			if(aXmlWriter == null) throw new ArgumentNullException();
			if(m_nState == FinDialogState.Disposed)
				throw new ObjectDisposedException("FinDialog");
			if(m_nState == FinDialogState.Null)
				throw new InvalidOperationException();
			// Only PIN/TAN dialogs can be persisted, since a key obtained from a security media is
			// not written out.
			if(!m_aContact.IsPinTan) throw new InvalidOperationException();

			// ReadXml reads these elements strictly in sequence, so their order here must match it
			// exactly.
			aXmlWriter.WriteElementString("ProductName", m_sProductName);
			aXmlWriter.WriteElementString("ProductVersion", m_sProductVersion);

			aXmlWriter.WriteStartElement("FinContact");
			m_aContact.WriteXml(aXmlWriter);
			aXmlWriter.WriteEndElement();

			// we need to persist the actual comm service class to be used

			aXmlWriter.WriteStartElement("CommService");
			Type aCommServiceType = m_aCommService.GetType();
			aXmlWriter.WriteElementString("ClassName", aCommServiceType.FullName);
			aXmlWriter.WriteElementString("AssemblyName", aCommServiceType.Assembly.FullName);
			aXmlWriter.WriteEndElement();

			// we need to persist the actual filter class to be used, if any

			if(m_aFilter != null)
			{
				aXmlWriter.WriteStartElement("Filter");
				Type aFilterType = m_aFilter.GetType();
				aXmlWriter.WriteElementString("ClassName", aFilterType.FullName);
				aXmlWriter.WriteElementString("AssemblyName", aFilterType.Assembly.FullName);
				aXmlWriter.WriteEndElement();
			}

			aXmlWriter.WriteElementString("FinTSVersion", m_nFinTSVersion.ToString());
			aXmlWriter.WriteElementString("ProcPreparationVersion", m_nHkvvbVersion.ToString());
			aXmlWriter.WriteElementString("Language", ((int) m_nLanguage).ToString());
			aXmlWriter.WriteElementString("ResponseTimeout", m_nResponseTimeout.ToString());

			if(m_nState == FinDialogState.Online)
			{
				aXmlWriter.WriteStartElement("DialogContext");
				aXmlWriter.WriteElementString("DialogID", m_sDialogID);
				aXmlWriter.WriteElementString("DialogType", ((int) m_nDialogType).ToString());
				aXmlWriter.WriteElementString("CustID", m_sCustID);
				aXmlWriter.WriteElementString("NextMsgNo", m_nNextMsgNo.ToString());

				aXmlWriter.WriteElementString("Pin", _Encrypt(m_sDialogID, m_sPin));

				aXmlWriter.WriteEndElement();
			}
		}

		public override void ReadXml(XmlReader aXmlReader)
		{
			if(aXmlReader == null) throw new ArgumentNullException();
			if(m_nState == FinDialogState.Disposed)
				throw new ObjectDisposedException("FinDialog");
			// This only works on an object created with the parameterless constructor.
			if(m_nState != FinDialogState.Null)
				throw new InvalidOperationException();

			m_sProductName = aXmlReader.ReadElementString("ProductName");
			m_sProductVersion = aXmlReader.ReadElementString("ProductVersion");

			aXmlReader.ReadStartElement("FinContact");
			m_aContact = new FinContact();
			m_aContact.ReadXml(aXmlReader);
			aXmlReader.ReadEndElement();

			aXmlReader.ReadStartElement("CommService");
			String sClassName = aXmlReader.ReadElementString("ClassName");
			String sAssemblyName = aXmlReader.ReadElementString("AssemblyName");
			// The service type is recreated by name through its parameterless constructor.
			// Assembly.CreateInstance returns null when the type is not found.
			Assembly aAssembly = Assembly.Load(sAssemblyName);
			Object aObject = aAssembly.CreateInstance(sClassName);
			m_aCommService = (IFinCommService) aObject;
			aXmlReader.ReadEndElement();

			if(aXmlReader.IsStartElement("Filter"))
			{
				aXmlReader.ReadStartElement();
				sClassName = aXmlReader.ReadElementString("ClassName");
				sAssemblyName = aXmlReader.ReadElementString("AssemblyName");
				aAssembly = Assembly.Load(sAssemblyName);
				aObject = aAssembly.CreateInstance(sClassName);
				m_aFilter = (IFinFilter) aObject;
				aXmlReader.ReadEndElement();
			}

			m_nFinTSVersion = XmlConvert.ToInt32(aXmlReader.ReadElementString("FinTSVersion"));
			m_nHkvvbVersion = XmlConvert.ToInt32(aXmlReader.ReadElementString("ProcPreparationVersion"));
			m_nLanguage = (FinLanguage)XmlConvert.ToInt32(aXmlReader.ReadElementString("Language"));
			m_nResponseTimeout = XmlConvert.ToInt32(aXmlReader.ReadElementString("ResponseTimeout"));

			if(aXmlReader.IsStartElement("DialogContext"))
			{
				// A stored DialogContext resumes the dialog Online without InitDialog. Encryption
				// and TAN process are recomputed because they are not persisted.
				aXmlReader.ReadStartElement();
				m_sDialogID = aXmlReader.ReadElementString("DialogID");
				m_nDialogType = (FinDialogType) XmlConvert.ToInt32(aXmlReader.ReadElementString("DialogType"));
				m_sCustID = aXmlReader.ReadElementString("CustID");
				m_nNextMsgNo = XmlConvert.ToInt32(aXmlReader.ReadElementString("NextMsgNo"));

				// The DialogID read just above is the decryption password, matching _Encrypt in
				// WriteXml, so DialogID must precede Pin.
				m_sPin = _Decrypt(m_sDialogID, aXmlReader.ReadElementString("Pin"));

				aXmlReader.ReadEndElement();

				m_nState = FinDialogState.Online;
				m_nEncryption = _DetermineEncryption(m_aContact, m_nDialogType);
				m_aTanProc    = _DetermineTanProc(m_aContact, m_nDialogType);
			}
			else
			{
				m_nState = FinDialogState.Idle;
			}
		}

		// internal helpers

		private void _InitProductInfo()
		{
			// make a default identifier from the application domain name and the version number

			Assembly aCurrentAssembly = Assembly.GetExecutingAssembly();
			AssemblyName aCanonicalName = aCurrentAssembly.GetName();
			Version aVersion = aCanonicalName.Version;

			AppDomain aCurrentDomain = AppDomain.CurrentDomain;
			// A FriendlyName of "Bank.exe" gives "SubFinTS/Bank.exe". Longer names are cut to 25
			// characters, the ProductName limit.
			m_sProductName = "SubFinTS/" + aCurrentDomain.FriendlyName;
			if(m_sProductName.Length > 25)
			{
				m_sProductName = m_sProductName.Substring(0, 25);
			}
			m_sProductVersion = aVersion.Major + "." + aVersion.Minor;  // omit build, revision since < 6 chars limit
		}

		private static String _Encrypt(String sPassword, String sData)
		{
			CrySimpleCrypt aCrypt = new CrySimpleCrypt();
			aCrypt.SetPassword(sPassword);

			return aCrypt.Encrypt(sData);
		}

		private static String _Decrypt(String sPassword, String sCrypt)
		{
			CrySimpleCrypt aCrypt = new CrySimpleCrypt();
			aCrypt.SetPassword(sPassword);

			return aCrypt.Decrypt(sCrypt);
		}

		private static FinEncryption _DetermineEncryption(FinContact aContact, FinDialogType nDialogType)
		{
			FinEncryption nEncryption = FinEncryption.None;
			// Without an AnyEncrypted flag there is no encryption. RDH and DDV contacts get
			// TripleDES, and all others get PlainText.
			if((nDialogType & FinDialogType.AnyEncrypted) != 0)
			{
				if(aContact.IsRDH || aContact.IsDDV)
				{
					nEncryption = FinEncryption.TrippleDES;
				}
				else
				{
					nEncryption = FinEncryption.PlainText;
				}
			}

			return nEncryption;
		}

		private static FinTanProcessParameters _DetermineTanProc(FinContact aContact, FinDialogType nDialogType)
		{
			FinTanProcessParameters      aTanProc   = null;

			// HINWEIS: Nicht jede Bank unterstuetzt HITANS fuer offline-Auftragsdialoge.

			if(aContact.SecurityMedia == null && nDialogType == FinDialogType.Standard)  // i.e. PIN/TAN
			{
				// A TAN process is chosen only for Standard dialogs without a security media. In
				// every other case it stays null.
				int nSecurityFunction = aContact.SecurityFunction;

				FinTanBuilder aTanBuilder = aContact.TanBuilder;
				if(aTanBuilder != null && aTanBuilder.IsSupported)
				{
					aTanProc = aTanBuilder.FindTanProcessParameters(nSecurityFunction);
				}
			}

			return aTanProc;
		}

		private FinSegment _CreateHKIDN()
		{
			FinSegment aSegment = new FinSegment("HKIDN", 2);

			aSegment.SetStringElement(2, 1, m_aContact.CountryCode);
			aSegment.SetStringElement(2, 2, m_aContact.BankCode);
			aSegment.SetStringElement(3, 1, m_sCustID);

			String sCustSysID;
			int nCustSysStat;
			if(m_nDialogType == FinDialogType.InitUserKey)
			{
				// must use 0/1 per HBCI specification FinTS SI 3.0
				sCustSysID = "0";
				nCustSysStat = 1;  // make bank skip _SYN segment
			}
			else if((m_nDialogType & FinDialogType.AnyAnonymous) != 0)
			{
				sCustSysID = "0";
				nCustSysStat = 0;
			}
			else
			{
				nCustSysStat = m_aContact.CustSysStat;
				sCustSysID = m_aContact.CustSysID;

				// A status of 0, or a sync request, sends ID "0" but keeps the stored status. A
				// missing ID forces both the ID and the status to 0.
				if(nCustSysStat == 0 || 
				   m_nDialogType == FinDialogType.SyncCustSysID)
				{
					sCustSysID = "0";
				}
				if(sCustSysID == null)
				{
					sCustSysID = "0";
					nCustSysStat = 0;
				}
			}
			aSegment.SetStringElement(4, 1, sCustSysID);
			aSegment.SetIntegerElement(5, 1, nCustSysStat);

			return aSegment;
		}

		private FinSegment _CreateHKVVB(int nBPDVersion,
										int nUPDVersion)
		{
			FinSegment aSegment = new FinSegment("HKVVB", m_nHkvvbVersion);

			aSegment.SetIntegerElement(2, 1, nBPDVersion);
			aSegment.SetIntegerElement(3, 1, nUPDVersion);
			aSegment.SetIntegerElement(4, 1, (int) m_nLanguage);
			aSegment.SetStringElement(5, 1, m_sProductName);
			aSegment.SetStringElement(6, 1, m_sProductVersion);

			return aSegment;
		}

		private void _AddObligatoryHKISA(FinMessage aMessage)
		{
			if(m_aContact.IsRDH)
			{
				FinSecureKey aBankKey = m_aContact.GetBankKey
						(FinSecureKeyType.BankCipheringKey);
				if(aBankKey != null)
				{
					aMessage.AddOrderSegment(_CreateHKISA(aBankKey));
				}

				aBankKey = m_aContact.GetBankKey
						(FinSecureKeyType.BankAuthenticationKey);
				if(aBankKey != null)
				{
					aMessage.AddOrderSegment(_CreateHKISA(aBankKey));
				}
			}
		}

		private FinSegment _CreateHKISA(FinSecureKey aBankKey)
		{
			// FinTS 300 and later use HKISA version 3, which inserts a security procedure element.
			// For example, with version 3 the key name moves from element 4 to element 5.
			int     nVersion = m_nFinTSVersion >= 300 ? 3 : 2;
			int     nridx    = 2;
			FinSegment aSegment = new FinSegment("HKISA", nVersion);

			aSegment.SetStringElement(nridx++, 1, "2");
			aSegment.SetStringElement(nridx++, 1, "124");
			if(nVersion >= 3)
			{
				aSegment.SetStringElement(nridx, 1, m_aContact.SecurityProcCode);
				aSegment.SetIntegerElement(nridx, 2, m_aContact.SecurityProcVersion);
				nridx++;
			}
			// nridx is 4 here for version 2 and 5 for version 3.
			aSegment.SetStringElement(nridx, 1, aBankKey.CountryCode);
			aSegment.SetStringElement(nridx, 2, aBankKey.BankCode);
			aSegment.SetStringElement(nridx, 3, aBankKey.UserID);
			aSegment.SetStringElement(nridx, 4, aBankKey.KeyTypeLetter);
			aSegment.SetIntegerElement(nridx, 5, aBankKey.KeyNumber);
			aSegment.SetIntegerElement(nridx, 6, aBankKey.KeyVersion);

			return aSegment;
		}

		private FinSegment _CreateInitHKISA(FinSecureKeyType nKeyType)
		{
			int     nVersion = m_nFinTSVersion >= 300 ? 3 : 2;
			int     nridx    = 2;
			FinSegment aSegment = new FinSegment("HKISA", nVersion);

			aSegment.SetStringElement(nridx++, 1, "2");
			aSegment.SetStringElement(nridx++, 1, "124");

			if(nVersion >= 3)
			{
				// the standard requires "security procedure, version" here even for init,
				// squeezed between "key function" and "country code";
				// special values for PIN/TAN: RDH,2

				if(m_aContact.IsPinTan)
				{
					aSegment.SetStringElement(nridx, 1, "RDH");
					aSegment.SetIntegerElement(nridx, 2, 2);
				}
				else
				{
					aSegment.SetStringElement(nridx, 1, m_aContact.SecurityProcCode);
					aSegment.SetIntegerElement(nridx, 2, m_aContact.SecurityProcVersion);
				}
				nridx++;
			}
			aSegment.SetStringElement(nridx, 1, m_aContact.CountryCode);
			aSegment.SetStringElement(nridx, 2, m_aContact.BankCode);
			aSegment.SetStringElement(nridx, 3, "999");
			// The letters "S" and "V" are the same ones _ProcessHKSAK maps back to key types.
			aSegment.SetStringElement(nridx, 4, 
				(nKeyType == FinSecureKeyType.BankAuthenticationKey ? "S" : "V"));
			aSegment.SetStringElement(nridx, 5, "999");
			aSegment.SetStringElement(nridx, 6, "999");

			return aSegment;
		}

		private FinSegment _CreateHKSYN(FinSyncMode nSyncMode)
		{
			FinSegment aSegment = new FinSegment("HKSYN", 
				(m_nFinTSVersion < 300) ? 2 : 3);
			aSegment.SetIntegerElement(2, 1, (int) nSyncMode);

			return aSegment;
		}

		private FinSegment _CreateHKSAK(FinSecureKey aUserKey, FinSecurityProfile aSecProf)
		{
			int     nVersion = m_nFinTSVersion >= 300 ? 3 : 2;
			int     nridx    = 2;
			int     nIter;
			FinSegment aSegment = new FinSegment("HKSAK", nVersion);

			aSegment.SetStringElement(nridx++, 1, "2");
			aSegment.SetStringElement(nridx++, 1, "112");

			if(nVersion >= 3)
			{
				aSegment.SetStringElement(nridx, 1, aSecProf.SecurityProcCode);
				aSegment.SetIntegerElement(nridx, 2, aSecProf.SecurityProcVersion);
				nridx++;
			}
			aSegment.SetStringElement(nridx, 1, aUserKey.CountryCode);
			aSegment.SetStringElement(nridx, 2, aUserKey.BankCode);
			aSegment.SetStringElement(nridx, 3, aUserKey.UserID);
			aSegment.SetStringElement(nridx, 4, aUserKey.KeyTypeLetter);
			aSegment.SetIntegerElement(nridx, 5, aUserKey.KeyNumber);
			aSegment.SetIntegerElement(nridx, 6, aUserKey.KeyVersion);
			nridx++;

			// derect key usage corresponding to OpenPEP profile

			if(aUserKey.KeyType == FinSecureKeyType.UserCipheringKey)
			{
				// Below version 3 the value is fixed at 16. In version 3 it comes from the
				// profile: the cipher mode for ciphering keys, the digital signature mode for
				// signature keys, and the signature mode for all others.
				nIter = nVersion >= 3 ? (int) aSecProf.CipherOperationMode : 16;
				aSegment.SetStringElement(nridx, 1, "5");
			}
			else
			{
				nIter = nVersion >= 3 ? 
					((aUserKey.KeyType == FinSecureKeyType.UserSignatureKey) ? 
					    (int) aSecProf.DigitalSignatureOperationMode :
					    (int) aSecProf.SignatureOperationMode) :
						16;
				aSegment.SetStringElement(nridx, 1, "6");
			}
			aSegment.SetIntegerElement(nridx, 2, nIter);
			aSegment.SetStringElement(nridx, 3, "10");
			aSegment.SetBinaryElement(nridx, 4, aUserKey.GetPublicModulus());
			aSegment.SetStringElement(nridx, 5, "12");
			aSegment.SetBinaryElement(nridx, 6, aUserKey.GetPublicExponent());
			aSegment.SetStringElement(nridx, 7, "13");
			nridx++;

			// add the key certificate, if any

			int nCertType = aUserKey.CertificateType;
			byte[] aCertBin = aUserKey.Certificate;
			// The certificate element is written only when both a positive type and certificate
			// bytes exist. Otherwise it stays unset.
			if(nCertType > 0 && aCertBin != null)
			{
				aSegment.SetIntegerElement(nridx, 1, nCertType);
				aSegment.SetBinaryElement(nridx, 2, aCertBin);
			}

			return aSegment;
		}

		private FinSegment _CreateHKEND()
		{
			FinSegment aSegment = new FinSegment("HKEND", 1);

			// HKEND carries the dialog ID the server assigned.
			aSegment.SetStringElement(2, 1, m_sDialogID);

			return aSegment;
		}

		private void _InternalExecuteMessage(FinMessage aMessage)
		{
			// check filter and connect, if needed

			if(m_aCommService.State != FinCommServiceState.Connected)
			{
				// The connection is opened lazily, which also reconnects after CancelDialog or a
				// server-side drop.
				m_aCommService.Connect(m_aContact.CommAddress,
									   m_aContact.CommAddressSuffix,
									   m_aFilter);
			}

			FinMessageBuffer aReqMsgBuf = aMessage.GenerateReqMsgBuf(this);
			FinMonitor.Singleton.TraceMsgBuf(this, "Client message to be sent", aReqMsgBuf);
			// The sent stamp is taken after the request buffer was generated, so "setup" includes
			// building and signing the message.
			m_nSentTickCount = Environment.TickCount;

			FinMessageBuffer aRespMsgBuf = m_aCommService.SendReceive(aReqMsgBuf, m_nResponseTimeout);
			m_nReceivedTickCount = Environment.TickCount;
			FinMonitor.Singleton.TraceMsgBuf(this, "Server message received", aRespMsgBuf);

			try
			{
				// Only FinSecurityException tears the dialog down. Any other exception thrown
				// while parsing or processing leaves the dialog Online and propagates to the
				// caller.
				aMessage.ParseRespMsgBuf(this, aRespMsgBuf);			
				_ProcessRespMsg(aMessage);
			}
			catch(FinSecurityException e)
			{
				FinMonitor.Singleton.Trace(this, "Response message raised security exception!");
				FinMonitor.Singleton.Trace(this, e.ToString());

				// Dropping the connection, going Idle and forgetting the key and PIN all happen
				// before the rethrow. After this, every Execute* call fails with
				// InvalidOperationException until InitDialog runs again.
				m_aCommService.Disconnect();  // force server to drop connection

				m_nState = FinDialogState.Idle;

				m_aAuthKey = null;
				m_sPin     = null;

				throw e;
			}

			// The message number advances only after the response was parsed and processed. If
			// SendReceive, parsing or processing throws, the counter stays where it was.
			m_nNextMsgNo++;

			// if server indicated it's gonna cut the line, 
			// do the difficult part for him

			if(aMessage.StatusSegment.ContainsCode(9800))
			{
				// CancelDialog switches the dialog to Idle, so any further Execute* call on this
				// dialog throws until a new InitDialog.
				CancelDialog();
			}
		} 

		private void _Sign(FinMessage aMessage, FinSignerRole nRole, String sTan)
		{
			if(m_aAuthKey != null)  // dirty way to tell we're using key-based security
			{
				// Key-based signing ignores the TAN.
				aMessage.Sign(m_aContact, nRole, m_aAuthKey);
			}
			else
			{
				aMessage.Sign(m_aContact, nRole, m_sPin, sTan);
			}
		}

		private void _ProcessRespMsg(FinMessage aMessage)
		{
			// first response segment is the dialog id

			if(m_sDialogID == "0")
			{
				// Only the first response of a dialog sets the ID. Later responses never overwrite
				// it until InitDialog resets it to "0".
				m_sDialogID = aMessage.DialogID;
			}

			// gather bank notices

			foreach(FinSegment aNoticeSegment in aMessage.OrphanResponseSegments)
			{
				// HIKIM segments that belong to no order are collected here. Those inside the
				// HKVVB response are collected by _ProcessHKVVB.
				if(aNoticeSegment.Type == "HIKIM")
				{
					m_aBankNotices.Add(aNoticeSegment);
				}
			}

			// handle interesting types of orders

			foreach(FinOrder aResponse in aMessage.Orders)
			{
				switch(aResponse.OrderType)
				{	
				case "HKVVB":
					_ProcessHKVVB(aResponse);
					break;

				case "HKISA":
					_ProcessHKISA(aResponse, aMessage.BankSignature);
					break;

				case "HKSAK":
					_ProcessHKSAK(aResponse);
					break;

				case "HKSYN":
					_ProcessHKSYN(aResponse);
					break;

				case "HKTAN":
					_ProcessHKTAN(aResponse, aMessage.BankSignature);
					break;
				}
			}
		}

		private void _ProcessHKVVB(FinOrder aOrder)
		{
			FinBankParamData	aBPD        = null;
			FinUserParamData	aUPD        = null;

			FinSegments			aSegments   = aOrder.ResponseSegments;
			FinSegment			aSegment;

			// gather up and strip any HIKIM notice segments add to session notices

			while(null != (aSegment = aSegments.FindSegment("HIKIM", 0)))
			{
				// HIKIM segments are removed before the loop below. Otherwise they would reach the
				// default branch and be added to the BPD.
				m_aBankNotices.Add(aSegment);
				aSegments.Remove(aSegment);
			}

			FinStatusSegment	aStatus     = aOrder.StatusSegment;
			if(aStatus != null)
			{
				// The parameters of status code 3920 replace the contact's allowed security
				// functions.
				int nStatusIndex = aStatus.FindCode(3920);
				if(nStatusIndex >= 0)
				{
					FinStatus aStatusItem = aStatus.GetStatus(nStatusIndex);
					m_aContact.AllowedSecurityFunctions = aStatusItem.Parameters;
				}
			}

			foreach(FinSegment aCurrSegment in aSegments)
			{
				// Ordering rules for the response: HIBPA must come before any segment that is not
				// UPD-related, and HIUPA must come before HIUPD. A second HIBPA or HIUPA throws.
				// These exceptions are not security exceptions, so the dialog stays Online.
				switch(aCurrSegment.Type)
				{
				case "HIBPA":
					if(aBPD != null)
					{
						throw new InvalidOperationException("_ProcessHKVVB: Multiple HIBPA segments in response.");
					}
					aBPD = new FinBankParamData(aCurrSegment);
					break;

				case "HIUPA":
					if(aUPD != null)
					{
						throw new InvalidOperationException("_ProcessHKVVB: Multiple HIUPA segments in response.");
					}
					aUPD = new FinUserParamData(aCurrSegment);
					break;

				case "HIUPD":
					if(aUPD == null)
					{
						throw new InvalidOperationException("_ProcessHKVVB: HIUPD without HIUPA segment in response.");
					}
					aUPD.Add(aCurrSegment);
					break;

				default:
					// The default branch is reached by every segment except HIBPA, HIUPA and
					// HIUPD.
					if(aBPD == null)
					{
						throw new InvalidOperationException("_ProcessHKVVB: Required HIBPA segment is missing in response.");
					}
					aBPD.Add(aCurrSegment);
					break;
				}
			}

			if(aBPD != null)
			{
				m_aContact.BPD = aBPD;
			}

			if(aUPD != null)
			{
				// merge in SEPA account information with regular UPD
	
				FinUserParamData aOldUPD = m_aContact.UPD;

				if(aOldUPD != null)
				{
					// SEPA account information (HISPA) from the previous UPD is carried into the
					// new UPD, because the new one replaces it wholesale.
					foreach(FinSepaAcctInfoResp aSepaCurr in aOldUPD.SepaInfos)
					{
						aUPD.Add(aSepaCurr.HISPA);
					}
				}

				m_aContact.UPD = aUPD;
			}
		}

		private void _ProcessHKISA(FinOrder aOrder, FinMessageBankSignature nBankSignature)
		{
			// Anything other than exactly one response segment, or a segment that does not parse
			// to a key, leaves the stored bank keys untouched.
			if(aOrder.ResponseSegments.Count != 1)
				return;

			FinSegment aResponseSegment = aOrder.ResponseSegments[0];
			FinSecureKey aBankKey = FinSecureKey.ParseHIISA(aResponseSegment);
			if(aBankKey == null)
				return;

			// check for key verification

			switch(nBankSignature)
			{
				case FinMessageBankSignature.Verified:
					aBankKey.KeyState = FinSecureKeyState.Active;
					break;
			    case FinMessageBankSignature.TentativelyVerified:
					aBankKey.KeyState = 
						((aBankKey.KeyType == FinSecureKeyType.BankCipheringKey) ? 
						FinSecureKeyState.Passive :   // HBCI 2.01
						FinSecureKeyState.Passive);  // HBCI 2.2
					break;
				case FinMessageBankSignature.None:
					aBankKey.KeyState = FinSecureKeyState.Passive;
					break;
			}

			// see if this matches any known fingerprint
			if(aBankKey.KeyState == FinSecureKeyState.Passive)
			{
				// A passive key is promoted to Active only if the contact holds a fingerprint and
				// it matches one computed with the contact's hash algorithm.
				byte[] aFingerprint = m_aContact.BankKeyFingerprint;
				if(aFingerprint != null)
				{
					byte[] aBankKeyFingerprint = aBankKey.ComputeFingerprint(m_aContact.FingerprintHashAlgorithm);
					if(FinUtil.CompareBytes(aFingerprint, aBankKeyFingerprint))
					{
						aBankKey.KeyState = FinSecureKeyState.Active;
					}
				}
			}

			// compare new bank key against stored key

			if(m_nDialogType != FinDialogType.InitBankKey)  // banks like to change their keys...
			{
				// Outside InitBankKey, a key with the same number and version as the stored one is
				// not stored again, so the stored key keeps its state. During InitBankKey the key
				// is always stored.
				FinSecureKey aStoredKey = m_aContact.GetBankKey(aBankKey.KeyType);
				if(aStoredKey != null)
				{
					if(aStoredKey.KeyNumber  == aBankKey.KeyNumber &&
					   aStoredKey.KeyVersion == aBankKey.KeyVersion)
					{
						return;  // no change
					}
				}
			}

			m_aContact.PutBankKey(aBankKey);
		}

		private void _ProcessHKSAK(FinOrder aOrder)
		{
			FinSegment aKeySegment = aOrder.OrderSegment;
			FinStatusSegment aStatusSegment = aOrder.StatusSegment;
			// Nothing happens without a status segment or without a media that can update user
			// keys.
			if(aStatusSegment == null) return;

			IFinSecurityMedia aMedia = m_aContact.SecurityMedia;
			if(aMedia == null || (aMedia.Capabilities & FinSecurityMediaCaps.CanUpdateUserKeys) == 0)
			{
				return;
			}

			// determine new key state

			FinSecureKeyState nNewKeyState = FinSecureKeyState.Null;
			// Status 20 or 3330 makes the key Active. Any other success makes it Passive. A
			// failure changes no key state.
			if(aStatusSegment.ContainsCode(20) ||
			   aStatusSegment.ContainsCode(3330))
			{
				nNewKeyState = FinSecureKeyState.Active;
			}
			else if(aStatusSegment.Success)
			{
				nNewKeyState = FinSecureKeyState.Passive;
			}
			if(nNewKeyState == FinSecureKeyState.Null)
			{
				return;
			}

			int      nVersion = aKeySegment.Version;
			// This index must match _CreateHKSAK. The key name sits at element 4, or at 5 in
			// version 3 where the security procedure element is inserted before it.
			int      nridx    = nVersion >= 3 ? 5 : 4;
			String   sKeyTypeLetter = aKeySegment.GetStringElement(nridx, 4);
			int      nKeyNumber     = aKeySegment.GetIntegerElement(nridx, 5);
			int      nKeyVersion    = aKeySegment.GetIntegerElement(nridx, 6);
			FinSecureKeyType nKeyType;

			switch(sKeyTypeLetter)
			{
			case "D":
				nKeyType = FinSecureKeyType.UserSignatureKey;
				break;
			case "S":
				nKeyType = FinSecureKeyType.UserAuthenticationKey;
				break;
			case "V":
				nKeyType = FinSecureKeyType.UserCipheringKey;
				break;
			default:
				return;
			}

			FinSecureKey aCurrKey = aMedia.ObtainKey(m_aContact, nKeyType, 999, 999);
			FinSecureKey aGivenKey = aMedia.ObtainKey(m_aContact, nKeyType, nKeyNumber, nKeyVersion);

			// iterations
			int nSecProfIteration = 1;
			if(aKeySegment.Version >= 3)
			{
				// In version 3 this reads the security procedure version written by _CreateHKSAK
				// at element 4, component 2. For version 2 it is taken as 1.
				nSecProfIteration = aKeySegment.GetIntegerElement(4, 2);
			}

			// update state of key acknowledge by bank
			if(aGivenKey != null &&
			   aGivenKey.KeyNumber  == nKeyNumber &&
			   aGivenKey.KeyVersion == nKeyVersion &&
			   (int) aGivenKey.KeyState < (int) nNewKeyState)
			{
				// The cast comparison means a key state is only ever raised here, never lowered.
				aMedia.ElevateKey(m_aContact, aGivenKey, nNewKeyState);
			}

			// if replacing the user authentication key, replace internal reference if new key was accepted
			if(m_nDialogType == FinDialogType.KeyChange)
			{
				// Processing continues after the cancel, so the key replacement below still
				// happens.
				if(aStatusSegment.ContainsCode(3250))
				{
					CancelDialog();
				}

				// The old key is released only if the new one was accepted without status 3260 and
				// actually is a different key.
				if(aStatusSegment.Success && 
				   !aStatusSegment.ContainsCode(3260) &&
				   aCurrKey != null && aCurrKey != aGivenKey)
				{
					aMedia.ResetKey(m_aContact, aCurrKey);  // remove old key references

					// Switching m_aAuthKey lets later messages in this dialog be signed with the
					// new key. It happens only if the old key was the one in use and the procedure
					// versions match.
					if(aCurrKey == m_aAuthKey && 
					   m_aContact.SecurityProcVersion == nSecProfIteration)
					{
						m_aAuthKey = aGivenKey;  // so we can continue the HBCI session :-)
					}
				}
			}
		}

		private void _ProcessHKSYN(FinOrder aOrder)
		{
			// Only the customer system ID is taken from the response. An empty response or a null
			// ID keeps the stored value.
			if(aOrder.ResponseSegments.Count > 0)
			{
				FinSegment aResponseSegment = aOrder.ResponseSegments[0];
				String sCustSysID    = aResponseSegment.GetStringElement(2, 1);
				String sSyncResult2  = aResponseSegment.GetStringElement(3, 1);
				String sSyncResult3  = aResponseSegment.GetStringElement(4, 1);
				String sSigStartMark = aResponseSegment.GetStringElement(5, 1);

				if(sCustSysID != null)
				{
					m_aContact.CustSysID = sCustSysID;
				}
			}
		}

		private void _ProcessHKTAN(FinOrder aOrder, 
								   FinMessageBankSignature nBankSignature)
		{
			if(m_aContact.TanBankSignature)
			{
				FinTan aTan = aOrder as FinTan;
				// When the contact demands bank-signed TAN responses, a challenge from any TAN
				// process other than 2 must arrive in a verified message. The FinSecurityException
				// makes _InternalExecuteMessage disconnect and reset the dialog.
				if(aTan != null &&
				   aTan.ChallengeInfo != null &&
				   aTan.ChallengeInfo.Challenge != null &&
				   aTan.TanProcess != 2 &&
				   nBankSignature != FinMessageBankSignature.Verified)
				{
					throw new FinSecurityException(FinSecurityExceptionCode.SignatureVerifyFailure,
						"Failed to verify HITAN bank signature!");
				}
			}
		}

		#endregion
	} // FinDialog
} // namespace Galvira.FinTS
