using System;
using Utils = Galvira.FinTS.FinUtil;
using SwiftDate = Galvira.Swift.SwiftDate;

namespace Galvira.FinTS
{
	/// <summary>
	/// FinService encapsulates a sequence of FinTS dialogs with a bank.
	/// Usually, only one account is accessed in a FinService.
	/// </summary>
	public class FinService : IDisposable
	{
		private FinContact		m_aContact;		// the connected bank
		private string			m_sAcctBankCode;	
		private string			m_sAcctNo;		// our account no
		private string			m_sAcctCurrency;	// our default account currency
		private FinAcctInfo		m_aAcctInfo;		// additional account info in our account
		/// <summary>
		/// The capacity is only the starting size; both buffers grow until ClearDocket or
		/// ClearTrace is called.
		/// </summary>
		private System.Text.StringBuilder m_sbDocket = new	System.Text.StringBuilder(20000);
		private System.Text.StringBuilder m_sbTrace = new	System.Text.StringBuilder(20000);
		private FinDialog		m_aDialog = null;	// current dialog
		private string			m_sDialogID;	// current dialog ID
		/// <summary>
		/// Null means an anonymous dialog.
		/// </summary>
		private string			m_sCustID = null;	// optional dialog identifier; null=anonymous
		private bool			m_fNeedTan = false;	// if true, we are waiting for TAN entry
		private FinTanBuilder		m_aTanBuilder = null;	// builder for indexed TAN process
		private	FinTanInfo		m_aTanInfo;		// TAN process context
		private FinChallengeInfo	m_aChallengeInfo;	// TAN process challenge info after TAN request
		private FinOrder		m_aPendingOrder;	// order pending TAN entry
		private FinMessage		m_aLastMessage;		// last response message
		private FinMonitorTraceEventHandler m_aMonitorTraceEventHandler = null;
		
		/// <summary>
		/// Constructs a FinService connected via the specified contact.
		/// </summary>
		/// <param name="aContact">the connection details</param>
		/// <param name="sAcctBankCode">the account BLZ
		/// or null to use FinContact BLZ (if applicable)</param>
		/// <param name="sAcctNo">the account number or null</param>
		/// <param name="sAcctCurrency">the account currency or null</param>
		public FinService(FinContact aContact, string sAcctBankCode,
			string sAcctNo, string sAcctCurrency)
			: this(aContact, null, sAcctBankCode, sAcctNo, sAcctCurrency)
		{}

		/// <summary>
		/// Constructs a FinService receiving messages via an opened dialog.
		/// </summary>
		/// <param name="aDialog">the dialog in which to communicate</param>
		/// <param name="sAcctBankCode">the account BLZ
		/// or null to use FinContact BLZ (if applicable)</param>
		/// <param name="sAcctNo">the account number or null</param>
		/// <param name="sAcctCurrency">the account currency or null</param>
		public FinService(FinDialog aDialog, string sAcctBankCode,
			string sAcctNo, string sAcctCurrency)
			: this(aDialog.Contact, aDialog, sAcctBankCode, sAcctNo, sAcctCurrency)
		{}

		private FinService(FinContact aContact, FinDialog aDialog,
			string sAcctBankCode, string sAcctNo, string sAcctCurrency)
		{
			if (aContact == null)
				throw new ArgumentNullException("aContact", "FinService.ctor");

			// The bank code must be exactly 8 digits, the account number 1 to 30 characters, and
			// the currency 3 upper-case ASCII letters; null skips each check.
			if (sAcctBankCode != null)
				if (	sAcctBankCode.Length != 8
				||	!Utils.IsDigits(sAcctBankCode))
					throw new ArgumentException(
						"FinService.ctor", "sAcctBankCode");

			if (sAcctNo != null)
				if (	sAcctNo == ""
				||	sAcctNo.Length > 30)
					throw new ArgumentException(
						"FinService.ctor", "sAcctNo");

			if (sAcctCurrency != null)
				if (	sAcctCurrency.Length != 3
				||	!Utils.IsUpperAscii(sAcctCurrency))
					throw new ArgumentException(
						"FinService.ctor", "sAcctCurrency");

			m_aContact = aContact;
			m_sAcctBankCode = sAcctBankCode;
			m_sAcctNo = sAcctNo;
			m_sAcctCurrency = sAcctCurrency;
			m_aAcctInfo = _FindAcctInfo();

			m_aDialog = aDialog;
			if (aDialog != null)
			{
				m_sDialogID = m_aDialog.DialogID;
				m_sCustID = m_aDialog.CustID;
			}

			m_aMonitorTraceEventHandler = new FinMonitorTraceEventHandler(_OnTrace);
			// The singleton keeps this handler until Dispose removes it, so an undisposed service
			// stays reachable and keeps collecting trace text.
			FinMonitor.Singleton.MonitorTraceEvent += m_aMonitorTraceEventHandler;
		}

		/// <summary>
		/// The Dispose method frees any dialog allocated for this service,
		/// even if its <see cref="LogOff"/> method was not called.
		/// </summary>
		public void Dispose()
		{
			_DisposeDialog();
			m_aContact = null;
			if (m_aMonitorTraceEventHandler != null)
			{
				FinMonitor.Singleton.MonitorTraceEvent -= m_aMonitorTraceEventHandler;
				m_aMonitorTraceEventHandler = null;
			}
		}

		/// <summary>
		/// The contact API object associated with this dialog.
		/// </summary>
		public FinContact Contact		{ get { return m_aContact; } }

		/// <summary>
		/// The dialog to which this service is subscribed or null.
		/// </summary>
		public FinDialog Dialog			{ get { return m_aDialog; } }

		/// <summary>
		/// The dialog ID.
		/// </summary>
		public string DialogID			{ get { return m_sDialogID; } }

		/// <summary>
		/// The customer ID.
		/// </summary>
		public string CustID			{ get { return m_sCustID; } }

		/// <summary>
		/// The bank code of the account of this FinService, or null.
		/// </summary>
		public string AcctBankCode		{ get { return m_sAcctBankCode; } }

		/// <summary>
		/// The account number of this FinService, or null.
		/// </summary>
		public string AcctNo			{ get { return m_sAcctNo; } }

		/// <summary>
		/// The currency of the account of this FinService, or null.
		/// </summary>
		public string AcctCurrency		{ get { return m_sAcctCurrency; } }

		/// <summary>
		/// Clears AcctNo, AcctCurrency and AcctInfo properties
		/// and changes them to the specified values.
		/// </summary>
		/// <param name="sAcctBankCode">the account BLZ
		/// or null to use FinContact BLZ (if applicable)</param>
		/// <param name="sAcctNo">the account number or null</param>
		/// <param name="sAcctCurrency">the account currency or null</param>
		public void ChangeAcct(string sAcctBankCode,
			string sAcctNo, string sAcctCurrency)
		{
			// The values are stored as given, and AcctInfo is looked up again for the new account.
			m_sAcctBankCode = sAcctBankCode;
			m_sAcctNo = sAcctNo;
			m_sAcctCurrency = sAcctCurrency;
			m_aAcctInfo = _FindAcctInfo();
		}

		/// <summary>
		/// Creates the FinTS account element of this service's account.
		/// </summary>
		/// <returns>the account info FinAcct object or null</returns>
		public FinAcct GetAcct()
		{
			FinAcct	aAcct = null;

			if (m_aAcctInfo == null)
			{
				string sAcctBankCode = (m_sAcctBankCode != null) ? m_sAcctBankCode : m_aContact.BankCode;
				// Without UPD account info, an account is built only when number, bank code and
				// currency are all known, with the bank code taken from the contact if needed;
				// otherwise null.
				if (	m_sAcctNo != null
					&& sAcctBankCode != null
					&& m_sAcctCurrency != null)
				{
					aAcct = new FinAcct(m_sAcctNo, 
						m_aContact.CountryCode, sAcctBankCode);
					aAcct.Currency = m_sAcctCurrency;
				}
			}
			else
			{
				aAcct = m_aAcctInfo.Acct;
			}

			return aAcct;
		}

		/// <summary>
		/// The last messages returned by the bank.
		/// </summary>
		public string Docket			{ get { return m_sbDocket.ToString(); } }

		/// <summary>
		/// Clears the Docket message buffer.
		/// </summary>
		public void ClearDocket()	{ m_sbDocket.Length = 0; }

		/// <summary>
		/// Messages describing the communication between the client and the bank.
		/// </summary>
		public string Trace				{ get { return m_sbTrace.ToString(); } }

		/// <summary>
		/// Clears the Trace message buffer.
		/// </summary>
		public void ClearTrace()	{ m_sbTrace.Length = 0; }

		/// <summary>
		/// Indicates if the client is synchronized to the bank.
		/// </summary>
		public bool IsSynchronized		{ get { return m_aContact.IsSynchronised; } }

		/// <summary>
		/// Synchronizes the customer system with the bank.
		/// </summary>
		/// <param name="sPIN">the customer PIN</param>
		/// <returns>true if successful</returns>
		public bool Synchronize(string sPIN)
		{
			// A null contact marks a disposed service; every public operation checks it first.
			if (m_aContact == null)
				throw new ObjectDisposedException("FinService");
			if (sPIN == null)
				throw new ArgumentNullException("sPIN", "FinService.Synchronize");
			if (m_aDialog != null)
				// already subscribed
				throw new InvalidOperationException("FinService.Synchronize");

			// create dialog and authenticate
			m_aDialog = _CreateDialog(sPIN);
			if (m_aDialog == null)
				return false;

			try
			{
				_Synchronize(sPIN);
			}
			catch (Exception exc)
			{
				_AppendDocket("IKSYN", 9000, exc.Message);
				_AppendTrace(exc.ToString());
			}
			finally
			{
				// The dialog is always disposed, even after a successful synchronization; the
				// result comes from the contact state, and exceptions are logged rather than
				// rethrown.
				_DisposeDialog();
			}

			return m_aContact.IsSynchronised;
		}
		
		/// <summary>
		/// Performs synchronization of the client and server and opens an
		/// online dialog with the bank server.
		/// </summary>
		/// <param name="sPIN">the client PIN</param>
		/// <returns>true if the dialog with the bank was successfully opened or
		/// false if an error occurred</returns>
		public bool LogOn(string sPIN)
		{
			if (m_aContact == null)
				throw new ObjectDisposedException("FinService");
			if (sPIN == null)
				throw new ArgumentNullException("sPIN", "FinService.LogOn");
			if (m_aDialog != null)
				// already subscribed
				throw new InvalidOperationException("FinService.LogOn");

			// let client synchronize in first session
			// disallow anonymous dialog for synchronisation
			if (!m_aContact.IsSynchronised && !Synchronize(sPIN))
				return false;

			// create dialog and authenticate
			m_aDialog = _CreateDialog(sPIN);
			if (m_aDialog == null)
				return false;

			// initialize TAN
			m_aTanBuilder = null;

			// retrieve customer ID
			bool fSuccess = false;
			string	sCustID = _GetCustID();

			// try to open new dialog
			try
			{
				fSuccess = _BeginDialog(sPIN, sCustID, FinDialogType.Standard);
			}
			catch (Exception exc)
			{
				_AppendDocket("IKINI", 9000, exc.Message);
				_AppendTrace(exc.ToString());
				_DisposeDialog();
				fSuccess = false;
			}

			// A failed _BeginDialog that did not throw leaves the dialog open; the null check
			// stops a second dispose after the catch block, which would call Release on the
			// contact again.
			if (!fSuccess && m_aDialog != null)
				_DisposeDialog();

			return fSuccess;
		}
		
		/// <summary>
		/// Closes and disposes the online dialog with the bank.
		/// </summary>
		public void LogOff()
		{
			if (m_aContact == null)
				throw new ObjectDisposedException("FinService");
			if (m_aDialog == null)
				return;

			try
			{
				// terminate dialog on server
				_TermDialog();
			}
			catch (Exception exc)
			{
				// Errors while ending the dialog go only to the trace; the dialog is disposed
				// either way.
				_AppendTrace(exc.ToString());
			}

			_DisposeDialog();
		}	// LogOff()

		/// <summary>
		/// Indicates if the client has an online dialog with the bank.
		/// </summary>
		public bool Online { get {return( m_aDialog != null && m_aDialog.State ==FinDialogState.Online); }}

		/// <summary>
		/// The TAN process parameters for this FinService
		/// or null if PIN/TAN negotiation was not possible.
		/// To test DKPSA support, use <c>TanProcess.TanMedia</c>.
		/// </summary>
		public FinTanProcessParameters TanProcess
		{
			get	{ return( m_aDialog != null ? m_aDialog.TanProcess : null ); }
		}

		/// <summary>
		/// The challenge information of the last order.
		/// The challenge information of DKPSA processes must be parsed
		/// with <c>FinChallengeInfo.GetOptimalDataElements</c>.
		/// </summary>
		public FinChallengeInfo ChallengeInfo { get {return m_aChallengeInfo; }}

		/// <summary>The last ready message exchange.</summary>
		public FinMessage LastMessage	{ get { return m_aLastMessage; } }

		/// <summary>
		/// Queries the balance at the specified bank from the specified account.
		/// </summary>
		/// <param name="fAllAcct">flag that tells the bank to return
		/// all accounts that can be synchronized</param>
		/// <returns>the balance object or null if an error occurred</returns>
		public FinAcctBal GetBalance(bool fAllAcct)
		{
			if (m_aContact == null)
				throw new ObjectDisposedException("FinService");
			if (m_aDialog == null)
				throw new InvalidOperationException("FinService.GetBalance");

			FinAcctBal	aOrder = CreateBalance(fAllAcct);
			FinServiceResult nServiceResult = _SendOrder(aOrder);

			// Any result other than Success gives null; details are in Docket and LastMessage.
			return nServiceResult != FinServiceResult.Success ? null : aOrder;
		}

		/// <summary>
		/// Downloads the electronic account statements from the specified account.
		/// </summary>
		/// <param name="tFromDate">the lower bound date for the statements
		/// or SwiftDate.NullDate to download statements from the
		/// earliest possible date</param>
		/// <returns>the downloaded statement or null if an error occurred</returns>
		public FinAcctMvmtsSpecifiedPeriod DownloadStatement(SwiftDate tFromDate)
		{
			if (m_aContact == null)
				throw new ObjectDisposedException("FinService");
			if (m_aDialog == null)
				throw new InvalidOperationException("FinService.DownloadStatement");

			FinAcctMvmtsSpecifiedPeriod	aOrder = CreateDownloadStatement(tFromDate);
			FinServiceResult nServiceResult = _SendOrder(aOrder);

			return nServiceResult != FinServiceResult.Success ? null : aOrder;
		}

		/// <summary>
		/// Constructs the account balance order.
		/// </summary>
		/// <param name="fAllAcct">flag that tells the bank to return
		/// all accounts that can be synchronized</param>
		/// <returns>the balance object or an exception if an error occurred</returns>
		public FinAcctBal CreateBalance(bool fAllAcct)
		{
			if (m_aContact == null)
				throw new ObjectDisposedException("FinService");
			if (m_aDialog == null)
				throw new InvalidOperationException("FinService.GetBalance");

			FinAcct aAcct = GetAcct();

			// create order from GUI values
			FinAcctBalBuilder	aBuilder = new FinAcctBalBuilder(m_aContact);
			FinAcctBal	aOrder = aBuilder.Build(aAcct, fAllAcct);

			return aOrder;
		}

		/// <summary>
		/// Constructs the electronic account statement download order.
		/// </summary>
		/// <param name="tFromDate">the lower bound date for the statements
		/// or SwiftDate.NullDate to download statements from the
		/// earliest possible date</param>
		/// <returns>the download statement object to be executed</returns>
		public FinAcctMvmtsSpecifiedPeriod CreateDownloadStatement(SwiftDate tFromDate)
		{
			if (m_aContact == null)
				throw new ObjectDisposedException("FinService");
			if (m_aDialog == null)
				throw new InvalidOperationException("FinService.DownloadStatement");

			FinAcct aAcct = GetAcct();

			FinAcctMvmtsSpecifiedPeriodBuilder aBuilder = new FinAcctMvmtsSpecifiedPeriodBuilder(m_aContact);
			FinAcctMvmtsSpecifiedPeriod aOrder = aBuilder.Build(aAcct, false, tFromDate, SwiftDate.NullDate, 0, null);

			return aOrder;
		}

		/// <summary>
		/// Constructs a FinRemitt upload order for the current dialog.
		/// </summary>
		/// <param name="aRemitt">the FNRI data element of the order</param>
		/// <returns>the created order or null if an error occurred</returns>
		public FinOrder CreateRemitt(FinRemitt aRemitt)
		{
			if (m_aContact == null)
				throw new ObjectDisposedException("FinService");
			if (aRemitt == null)
				throw new ArgumentNullException("aRemitt", "CreateRemitt");
			if (m_aDialog == null)
				throw new InvalidOperationException("FinService.CreateRemitt");

			// This sets the account on the caller's object, and it may be null if GetAcct finds no
			// account.
			aRemitt.OrderingCustAcct = GetAcct();

			FinSingRemittBuilder aBuilder = new FinSingRemittBuilder(m_aContact);
			FinOrder aOrder = aBuilder.Build(aRemitt);

			return aOrder;
		}

		/// <summary>
		/// Constructs a debit order for the current dialog.
		/// </summary>
		/// <param name="aRemitt">the FNRI data element of the order</param>
		/// <returns>the created order or null if an error occurred</returns>
		public FinOrder CreateDebit(FinRemitt aRemitt)
		{
			if (m_aContact == null)
				throw new ObjectDisposedException("FinService");
			if (aRemitt == null)
				throw new ArgumentNullException("aRemitt", "CreateDebit");
			if (m_aDialog == null)
				throw new InvalidOperationException("FinService.CreateDebit");

			aRemitt.OrderingCustAcct = GetAcct();

			FinDebitBuilder aBuilder = new FinDebitBuilder(m_aContact);
			FinOrder aOrder = aBuilder.Build(aRemitt);

			return aOrder;
		}

		/// <summary>
		/// Constructs a remittance order with the specified byte buffer
		/// for the current dialog.
		/// </summary>
		/// <param name="aDtausBuffer">the DTAUS dataset to upload</param>
		/// <returns>the created order or null if an error occurred</returns>
		public FinMultOrder CreateMultRemitt(FinByteBuffer aDtausBuffer)
		{
			if (m_aContact == null)
				throw new ObjectDisposedException("FinService");
			if (aDtausBuffer == null)
				throw new ArgumentNullException("aDtausBuffer", "CreateMultRemitt");
			if (m_aDialog == null)
				throw new InvalidOperationException("FinService.CreateMultRemitt");

			FinAcct aAcct = GetAcct();

			FinMultRemittBuilder aBuilder = new FinMultRemittBuilder(m_aContact);
			FinMultOrder aOrder = aBuilder.Build(aAcct, aDtausBuffer);

			return aOrder;
		}

		/// <summary>
		/// Constructs a FinMultOrder upload order with the specified byte buffer
		/// for the current dialog.
		/// </summary>
		/// <param name="aDtausBuffer">the DTAUS dataset to upload</param>
		/// <returns>the created order or null if an error occurred</returns>
		public FinMultOrder CreateMultDirDeb(FinByteBuffer aDtausBuffer)
		{
			if (m_aContact == null)
				throw new ObjectDisposedException("FinService");
			if (aDtausBuffer == null)
				throw new ArgumentNullException("aDtausBuffer", "CreateMultDirDeb");
			if (m_aDialog == null)
				throw new InvalidOperationException("FinService.CreateMultDirDeb");

			FinAcct aAcct = GetAcct();

			FinMultDirDebBuilder aBuilder = new FinMultDirDebBuilder(m_aContact);
			FinMultOrder aOrder = aBuilder.Build(aAcct, aDtausBuffer);

			return aOrder;
		}

		/// <summary>
		/// Constructs a FinIntRemitt upload order for the current dialog.
		/// </summary>
		/// <param name="aIntRemitt">the FNRI data element of the order</param>
		/// <returns>the created order or null if an error occurred</returns>
		public FinOrder CreateEuroPaymt(FinIntRemitt aIntRemitt)
		{
			if (m_aContact == null)
				throw new ObjectDisposedException("FinService");
			if (aIntRemitt == null)
				throw new ArgumentNullException("aIntRemitt", "CreateEuroPaymt");
			if (m_aDialog == null)
				throw new InvalidOperationException("FinService.CreateEuroPaymt");

			aIntRemitt.OrderingCustAcct = GetAcct();

			FinEuroPaymtBuilder aBuilder = new FinEuroPaymtBuilder(m_aContact);
			FinOrder aOrder = aBuilder.Build(aIntRemitt);

			return aOrder;
		}

		/// <summary>
		/// Posts the specified completed order to the bank.
		/// </summary>
		/// <param name="aOrder">the order to send</param>
		/// <returns>the dispatch result</returns>
		public FinServiceResult SendOrder(FinOrder aOrder)
		{
			if (m_aContact == null)
				throw new ObjectDisposedException("FinService");
			if (aOrder == null)
				throw new ArgumentNullException("aOrder", "SendOrder");
			if (m_aDialog == null)
				throw new InvalidOperationException("FinService.SendOrder");

			FinServiceResult	nDispatchResult = FinServiceResult.Error;
			bool				fIndexedTan = false;

			// Leftover TAN state is cleared on every send, so an earlier unfinished TAN exchange
			// cannot be resumed after a new order.
			m_fNeedTan = false;
			m_aTanInfo = null;
			m_aChallengeInfo = null;
			m_aPendingOrder = null;

			// find out if TAN is needed for this order
			if (m_aContact.IsPinTan)
			{
				// Negative means PIN/TAN is not offered for this order type, positive means an
				// indexed TAN is needed, and zero means a plain PIN.
				int		nTanResult = m_aContact.BPD.TanRequired(aOrder.OrderType);

				// This throw is outside the try block, so it reaches the caller instead of
				// becoming an Error result.
				if (nTanResult < 0)
					throw new NotSupportedException(
						"PIN/TAN-Verfahren für Auftragstyp nicht unterstützt!");
				fIndexedTan = nTanResult > 0;
			}

			try
			{
				if (fIndexedTan)
				{
					// Without TanProcess nothing is sent here; NeedTan stores the order, and
					// SendTan later sends it with the TAN in one step.
					if (m_aDialog.TanProcess != null)
						// indexed TAN
						nDispatchResult = _SendOrderForIndexedTan(aOrder);
					else
						// indexed TAN cannot be built for unsigned message
						nDispatchResult = FinServiceResult.NeedTan;
				}
				else
				{
					// regular PIN
					nDispatchResult = _SendOrder(aOrder);
				}
			}
			catch (Exception exc)
			{
				_AppendTrace(exc.ToString());
				nDispatchResult = FinServiceResult.Error;
			}

			if (nDispatchResult == FinServiceResult.NeedTan)
			{
				m_fNeedTan = true;
				m_aPendingOrder = aOrder; 
			}

			return nDispatchResult;
		}

		/// <summary>
		/// Only valid after SendOrder returned NeedTan; the TAN goes either with the pending order
		/// or, for process 2, with an HKTAN step-2 segment built from the stored TAN info.
		/// </summary>
		public FinServiceResult SendTan(string sTan)
		{
			FinMessage	aResponse = null;

			if (m_fNeedTan == false)
				throw new InvalidOperationException();

			if (m_aDialog.TanProcess != null)
			{
				if (m_aDialog.TanProcess.TanProcess == 1)
				{
					// FinTS 3.0
					// Two-step TAN procedure using Security_Function blank or 999
					aResponse = m_aDialog.ExecuteOrder(m_aPendingOrder, sTan);
				}
				else if (m_aDialog.TanProcess.TanProcess == 2)
				{
					// FinTS 3.0
					// HKTAN, two-step TAN procedure, next step (Security_Function <> blank or 999)
					FinTan	aTan = m_aTanBuilder.Build(m_aDialog.TanProcess, m_aPendingOrder, 2, m_aTanInfo, false);
					aResponse = m_aDialog.ExecuteOrder(aTan, sTan);
				}
				else
				{
					throw new NotSupportedException("TAN-Prozessvariante nicht unterstützt!");
				}
			}
			else
			{
				// FinTS 2.10
				// Two-step TAN procedure
				aResponse = m_aDialog.ExecuteOrder(m_aPendingOrder, sTan);
			}

			_AppendMessageResponse(aResponse);
			// The pending state is cleared before the result is checked, so a rejected TAN needs a
			// new SendOrder.
			m_fNeedTan = false;
			m_aPendingOrder = null;

			if (aResponse.Success == false)
				return FinServiceResult.Error;
			else
				return FinServiceResult.Success;
		}

		private FinAcctInfo _FindAcctInfo()
		{
			// Bank code and currency may be null here; only the UPD and an account number are
			// required.
			if (m_aContact.UPD != null && m_sAcctNo != null)
				return m_aContact.UPD.FindAccount(m_sAcctBankCode,
					m_sAcctNo, m_sAcctCurrency, false);
			else
				return null;
		}

		private FinDialog _CreateDialog(string sPIN)
		{
			FinDialog		aDialog = null;

			try
			{
				// Authentication runs only with security media that is missing or not yet
				// authenticated; a failure is logged as 9400 and gives no dialog.
				if (m_aContact.SecurityMediaType != FinSecurityMediaType.None)
				{
					// disallow anonymous dialog for synchronisation
					if (	m_aContact.SecurityMedia == null
						|| m_aContact.SecurityMedia.State != FinSecurityMediaState.Authenticated)
					// create security profile
					{
						FinAuthenticateResult	nAuthResult = m_aContact.Authenticate(sPIN);
						if (nAuthResult != FinAuthenticateResult.Success)
						{
							_AppendDocket("IKINI", 9400, nAuthResult.ToString());
							return null;
						}
					}
				}

				// create dialog
				aDialog = new FinDialog(m_aContact);
			}
			catch (Exception exc)
			{
				// Exceptions are logged as 9000 and yield null, never an exception.
				_AppendDocket("IKINI", 9000, exc.Message);
				_AppendTrace(exc.ToString());
			}

			return aDialog;
		}

		/// <summary>
		/// Synchronizes with the bank server.
		/// </summary>
		/// <param name="sPIN">the customer PIN</param>
		/// <returns>true if successful</returns>
		private	bool _Synchronize(string sPIN)
		{
			FinDialogType nDialogType = (m_aContact.CustSysStat != FinCustSysStat.Exists)
				? FinDialogType.Standard : FinDialogType.SyncCustSysID;

			// the initial dialog may permit anonymous access if not synchronized
			bool fSuccess = _BeginDialog(sPIN, null, nDialogType);
			// After synchronizing, the dialog is ended and the account info is read from the UPD
			// again.
			if (fSuccess && m_aContact.IsSynchronised)
			{
				// terminate after synchronisation
				_TermDialog();
				m_aAcctInfo = _FindAcctInfo();
			}

			return fSuccess;
		}

		private bool _BeginDialog(string sPIN,
			string sCustID, FinDialogType nDialogType)
		{
			bool fSmartCardMedia = m_aContact.SecurityMediaType != FinSecurityMediaType.None;
			// With security media the PIN is not passed to the dialog.
			if (fSmartCardMedia)
				sPIN = null;

			FinMessageResult	nMsgResult = FinMessageResult.Error;

			// try dialog creation
			int nOldSecFunc = m_aContact.SecurityFunction; 
			nMsgResult = _InitDialog(nDialogType, sCustID, sPIN);
			if (nMsgResult != FinMessageResult.Success
				&& nMsgResult != FinMessageResult.MustChangePin)
			{
				m_aDialog.CancelDialog();
				{
					// parameter error
					// adjust our guesses and retry
					bool fRetry = false;

					switch (nMsgResult)
					{
					case FinMessageResult.ErrorProcPrepVersion:
						{
							// guess new process preparation version
							int nVersion = 5 - m_aDialog.ProcPreparationVersion;
							m_aDialog.ProcPreparationVersion = nVersion;
							m_aContact["ProcPreparationVersion"] = nVersion.ToString();
							fRetry = true;
						}
						break;

					case FinMessageResult.ErrorTanProcess:
						// TAN process
						fRetry = _ChooseTanProcess(nOldSecFunc);
						break;

					case FinMessageResult.ErrorSignatureID:
					case FinMessageResult.ErrorCustSysID:
						// signature ID or customer system ID error
						// synchronize if needed
						if (nDialogType == FinDialogType.Standard)
							fRetry = _Synchronize(sPIN);
						break;

					case FinMessageResult.ErrorPin:
						break;

					case FinMessageResult.Error:
						break;
					}

					// There is at most one retry; a second failure ends the attempt below.
					if (fRetry)
						nMsgResult = _InitDialog(nDialogType, sCustID, sPIN);
				}
			}

			// MustChangePin still counts as an opened dialog.
			if (nMsgResult != FinMessageResult.Success
				&& nMsgResult != FinMessageResult.MustChangePin)
			{
				m_aDialog.CancelDialog();
				return false;
			}

			// log any notices
foreach (FinSegment aNotice in m_aDialog.BankNotices)
{
	string sLine1 = aNotice.GetStringElement(2, 1);
	string sLine2 = aNotice.GetStringElement(3, 1);
	if (sLine1 != null && sLine1.Length > 0)
		_AppendDocket("HIKIM", 1000, sLine1);
	if (sLine2 != null && sLine2.Length > 0)
		_AppendDocket("HIKIM", 1001, sLine2);
}
			return true;
		}

		private	FinMessageResult _InitDialog(FinDialogType nDialogType,
			string sCustID, string sPIN)
		{
			FinMessage	aResponse = m_aDialog.InitDialog(nDialogType, sCustID, sPIN, null);
			_AppendMessageResponse(aResponse);

			FinMessageResult	nResult = aResponse.EvaluateMessageResult();
			// Dialog and customer IDs are copied after every init, including failed ones.
			m_sDialogID = m_aDialog.DialogID;
			m_sCustID = m_aDialog.CustID;

			return nResult;
		}

		private FinServiceResult _SendOrder(FinOrder aOrder)
		{
			FinMessage	aResponse = m_aDialog.ExecuteOrder(aOrder, null);
			_AppendMessageResponse(aResponse);

			if (aResponse.Success == false)
				return FinServiceResult.Error;
			else
				return FinServiceResult.Success;
		}

		private FinServiceResult _SendOrderForIndexedTan(FinOrder aOrder)
		{
			FinMessage aResponse = null;
			// Each indexed-TAN order starts with fresh TAN info; SendTan reuses this object for
			// step 2.
			m_aTanInfo = new FinTanInfo();
			m_aChallengeInfo = null;

			// The builder is taken from the contact once and kept for SendTan.
			if (m_aTanBuilder == null)
				m_aTanBuilder = m_aContact.TanBuilder;

			// TAN step 1

			if (m_aDialog.TanProcess.TanProcess == 1)
			{
				FinTan aTan = m_aTanBuilder.Build(m_aDialog.TanProcess, aOrder, 1, m_aTanInfo, false);
				// FinTS 3.0
				// Two-step TAN procedure using Security_Function blank or 999
				aResponse = m_aDialog.ExecuteOrder(aTan, null);
				_AppendMessageResponse(aResponse);

				m_aChallengeInfo = aTan.ChallengeInfo;

				// NeedTan requires both a successful step 1 and a challenge; anything else ends as
				// Error.
				if (aTan.Success == true && m_aChallengeInfo != null)
					return FinServiceResult.NeedTan;
			}
			else if (m_aDialog.TanProcess.TanProcess == 2)
			{
				aResponse = m_aDialog.ExecuteOrderWithTanInfo(aOrder, ref m_aTanInfo, out m_aChallengeInfo);
				// HKTAN already sent
				_AppendMessageResponse(aResponse);

				if (aResponse.Success == true && m_aChallengeInfo != null)
					return FinServiceResult.NeedTan;
			}
			else
			{
				throw new NotSupportedException("TAN-Prozessvariante nicht unterstützt!");
			}

			return FinServiceResult.Error;
		}

		private void _TermDialog()
		{
			if (m_aDialog.State == FinDialogState.Online)
				m_aDialog.TermDialog();
		}

		private void _DisposeDialog()
		{
			if (m_aDialog != null)
			{
				m_aDialog.CancelDialog();
				m_aDialog.Dispose();
				m_aDialog = null;
			}

			// Release is called even when no dialog was open.
			if (m_aContact != null)
				m_aContact.Release();
		}

		private bool _ChooseTanProcess(int nOldSecFunc)
		{
			FinTanBuilder	aTanBuilder = m_aContact.TanBuilder;

			if (aTanBuilder == null || !aTanBuilder.IsSupported)
				return false;

			// If the rejected function is already allowed, changing the TAN procedure cannot help.
			if (m_aContact.IsAllowedSecurityFunction(nOldSecFunc))
				// bank tells us wrong TAN negotiation failed, but we are in allowed mode
				return false;

			string[] vAllowedFuncs = m_aContact.AllowedSecurityFunctions;
			if (vAllowedFuncs == null || vAllowedFuncs.Length == 0)
				return false;

			string sAllowedFunc = vAllowedFuncs[0];
			if (sAllowedFunc == null || sAllowedFunc == "")
				return false;

			// An entry that does not parse becomes 999.
			int		nFunc = Utils.TryParseInt32(sAllowedFunc, 999);

			FinTanProcessParameters aTanProcess = aTanBuilder.FindTanProcessParameters(nFunc);
			if (aTanProcess == null)
				return false;

			// Choosing the same function again would repeat the same failure, so no retry.
			if (nOldSecFunc == nFunc)
				return false;

			m_aContact.TanProcedure = aTanProcess.TechnicalIdentification;
			return true;
		}

		private void _AppendMessageResponse(FinMessage aMessage)
		{
			m_aLastMessage = aMessage;

			FinStatusSegment aHIRMG = aMessage.StatusSegment;
			if (aHIRMG != null)
			{
				foreach (FinStatus aStatus in aHIRMG)
				{
					switch (aStatus.Code)
					{
					// These codes are never written to the docket from the message-level status.
					case 1060:
					case 3060:
					case 9050:
						// don't append to docket
						break;
					default:
						_AppendDocket("HIRMG", aStatus);
						break;
					}
				}
			}

			foreach (FinStatusSegment aIRMG in aMessage.OrphanStatusSegments)
			{
				// Status segments that belong to no order are logged with the source "IIRMG".
				_AppendStatusSegment(aIRMG, "IIRMG", 0);
			}

			foreach (FinOrder aOrder in aMessage.Orders)
			{
				if (aOrder.StatusSegment != null)
				{
					_AppendStatusSegment(aOrder.StatusSegment,
						aOrder.OrderType, 0);
				}
			}
		}

		private void _AppendStatusSegment(FinStatusSegment aStatusSegment,
			string sOrderType, int nThreshold)
		{
			int		nCode;

			foreach (FinStatus aStatus in aStatusSegment)
			{
				nCode = aStatus.Code;
				// suppress code 3050 for HKVVB
				if (sOrderType == "HKVVB" && nCode == 3050)
					continue;

				// With threshold 0 every code is logged.
				if (nCode >= nThreshold)
					_AppendDocket(sOrderType, aStatus);
			}
		}

		/// <summary>
		/// Returns the customer ID of the client at the bank
		/// or null for anonymous dialog.
		/// </summary>
		private string _GetCustID()
		{
			string	sCustID = null;

			// An empty ID or "0" counts as no customer ID, which makes the dialog anonymous.
			if (	m_aAcctInfo != null
				&& m_aAcctInfo.CustID != null
				&& m_aAcctInfo.CustID != ""
				&& m_aAcctInfo.CustID != "0")
				sCustID = m_aAcctInfo.CustID;

			return sCustID;
		}

		/// <summary>
		/// Handler for the Monitor.Trace event
		/// </summary>
		private void _OnTrace(object aSender, FinMonitorTraceEventArgs aEventArgs)
		{
			_AppendTrace(aEventArgs.TraceText);
		}
		
		private void _AppendTrace(string sMessage)
		{
			m_sbTrace.Append(sMessage);
			m_sbTrace.Append(Environment.NewLine);
		}

		private void _AppendDocket(string sSource, FinStatus aStatus)
		{
			// format message for further processing

			System.Text.StringBuilder	aMsg = new System.Text.StringBuilder(aStatus.Text);
			string	sRef = aStatus.Ref;
			string[]	vParams = aStatus.Parameters;
			// Reference and parameters are added in parentheses: reference "1" with parameters "a"
			// and "b" gives "text (1; a; b)", and only the parameters give "text (a; b)".
			if (sRef != null || vParams != null)
			{
				bool	fFirst = true;
				aMsg.Append(" (");
				if (sRef != null)
				{
					aMsg.Append(sRef);
					fFirst = false;
				}
				if (vParams != null)
				{
					foreach (string sParam in vParams)
					{
						if (!fFirst)
							aMsg.Append("; ");
						aMsg.Append(sParam);
						fFirst = false;
					}
				}
				aMsg.Append(")");
			}
		
			_AppendDocket(sSource, aStatus.Code, aMsg.ToString());
		}

		private void _AppendDocket(string sSource,
			int nCode, string sMessage)
		{
			// The code is padded to four digits, for example source "IKINI", code 9000 and message
			// "x" give IKINI;9000;"x". Every docket line is also written to the trace.
			string sText = string.Format("{0};{1:D4};\"{2}\"", sSource, nCode, sMessage);

			m_sbDocket.Append(sText);
			m_sbDocket.Append(Environment.NewLine);

			_AppendTrace(sText);
		}

	}	// FinService
}	// namespace Galvira.FinTS
