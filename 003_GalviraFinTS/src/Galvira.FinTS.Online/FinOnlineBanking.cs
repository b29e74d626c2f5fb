/*
 * Runs FinTS online-banking operations for a contact and reports progress, bank responses and
 * errors to the docket. Most public operations follow one pattern: _CreateDialog authenticates the
 * contact's security medium and creates a FinDialog, a private worker opens one or more bank
 * dialogs through _BeginDialog, sends orders through SendOrder and logs off with _TermDialog, and
 * _DisposeDialog finally disposes the FinDialog. The fields m_aDialog, m_aCredentialManager,
 * m_aTan, m_vTanMedias and the two flags are shared by all these steps, and a non-null m_aDialog
 * makes every public entry point that checks it throw. BeginDialog, SendOrder and TermDialog let a
 * caller drive its own session in that order. Exceptions are caught and turned into
 * FinOnlineBankingResult values.
 */
using System;
using System.Net;
using System.Windows.Forms;
using Galvira.Swift;
using Galvira.FinTS;

namespace Galvira.FinTS.Online
{

	public class FinOnlineBanking
	{
		/// <summary>
		/// Runs once per process, before the first instance is built or any static member is used,
		/// so the setting applies to every instance and to any other user of FinCommServiceHttp.
		/// </summary>
		static FinOnlineBanking()
		{
			// Keep-alive not working yet, should be false for the time being.
			FinCommServiceHttp.KeepAlive = false;
		}

		/// <summary>
		/// Only the docket is checked for null; the three forms may be null. With a null TAN
		/// procedure form _ChooseTanProc takes the first allowed procedure, and with a null TAN
		/// media form _ChooseTanMedia returns null when there is more than one medium to pick from.
		/// </summary>
		public FinOnlineBanking(IFinDocket aDocket,
			IFinCredentialForm aCredentialForm,
			IFinTanProcForm aTanProcForm,
			IFinTanMediaForm aTanMediaForm)
		{
			if (aDocket == null)
				throw new ArgumentNullException();

			m_aDocket = aDocket;
			m_aCredentialForm = aCredentialForm;
			m_aTanProcForm = aTanProcForm;
			m_aTanMediaForm = aTanMediaForm;
		}
		
		/// <summary>
		/// One object serves as both the TAN procedure form and the TAN media form.
		/// </summary>
		public FinOnlineBanking(IFinDocket aDocket)
		{
			if (aDocket == null)
				throw new ArgumentNullException();

			m_aDocket = aDocket;

			// Strong coupling to FinCredentialForm and FinTanProcForm, but convenient.
			m_aCredentialForm = new FinCredentialForm();
			m_aTanProcForm = new FinTanProcForm();
			// The cast requires FinTanProcForm to implement IFinTanMediaForm; otherwise
			// construction throws InvalidCastException.
			m_aTanMediaForm = (IFinTanMediaForm)m_aTanProcForm;
		}
		
		public IFinDocket Docket
		{
			get { return m_aDocket; }
		}
		
		public IFinCredentialForm CredentialForm
		{
			get { return m_aCredentialForm; }
		}
		
		public IFinTanProcForm TanProcForm
		{
			get { return m_aTanProcForm; }
		}
		
		public IFinTanMediaForm TanMediaForm
		{
			get { return m_aTanMediaForm; }
		}

		/// <summary>
		/// Non-null only between a successful _CreateDialog and _DisposeDialog, for example after a
		/// successful BeginDialog and until TermDialog.
		/// </summary>
		public FinDialog Dialog
		{
			get { return m_aDialog; }
		}

		/// <summary>
		/// Set by _InitDialog when the bank answers the login with MustChangePin. It is cleared
		/// only by a successful PIN change in _ChangePin and is not reset by _DisposeDialog.
		/// </summary>
		public bool MustChangePin
		{
			get { return m_fMustChangePin; }
		}

		/// <summary>
		/// Authenticates, runs _SyncContact, and on success also fetches SEPA account information,
		/// all inside one FinDialog that is disposed before returning.
		/// </summary>
		public FinOnlineBankingResult SyncContact(FinContact aContact)
		{
			if (aContact == null)
				throw new ArgumentNullException();
			if (m_aDialog != null)
				throw new InvalidOperationException();

			FinOnlineBankingResult nRes;
			
			nRes = _CreateDialog(aContact);
			if (nRes != FinOnlineBankingResult.Success)
				return nRes;

			try
			{
				nRes = _SyncContact(aContact);
				// A Success from _SyncContact still counts as Failed if the contact did not end up
				// synchronised.
				if (nRes == FinOnlineBankingResult.Success && !aContact.IsSynchronised)
					nRes = FinOnlineBankingResult.Failed;
				// The result of _UpdateSepaAcctInfos is ignored, so an unsupported or failed SEPA
				// query does not change the result of the synchronisation.
				if (nRes == FinOnlineBankingResult.Success)
				{
					// get SEPA account information
					_UpdateSepaAcctInfos(aContact);
				}
			}
			catch (Exception x)
			{
				m_aDocket.TraceAppendLine(x.ToString());
				m_aDocket.Append(FinDocketIcon.Fatal, x.Message);
				
				nRes = FinOnlineBankingResult.Failed;
			}

			// Runs on success and on failure, so the contact is released here if _CreateDialog
			// authenticated it. When _CreateDialog failed, the method already returned and the
			// contact was released there.
			_DisposeDialog();
			return nRes;
		}
		
		/// <summary>
		/// Unlike the TAN operations below, a PIN change does not need the contact to be
		/// synchronised, only to be a PIN/TAN contact with no dialog open.
		/// </summary>
		public FinOnlineBankingResult ChangePin(FinContact aContact)
		{
			if (aContact == null)
				throw new ArgumentNullException();
			if (m_aDialog != null || !aContact.IsPinTan)
				throw new InvalidOperationException();

			FinOnlineBankingResult nRes;
			
			nRes = _CreateDialog(aContact);
			if (nRes != FinOnlineBankingResult.Success)
				return nRes;

			try
			{
				nRes = _ChangePin(aContact);
			}
			catch (Exception x)
			{
				m_aDocket.TraceAppendLine(x.ToString());
				m_aDocket.Append(FinDocketIcon.Fatal, x.Message);
				
				nRes = FinOnlineBankingResult.Failed;
			}

			_DisposeDialog();
			return nRes;
		}
		
		/// <summary>
		/// Activates a new TAN list. It needs a synchronised PIN/TAN contact and no open dialog;
		/// the work is in _TanListEnable.
		/// </summary>
		public FinOnlineBankingResult TanListEnable(FinContact aContact)
		{
			if (aContact == null)
				throw new ArgumentNullException();
			if (m_aDialog != null || !aContact.IsSynchronised || !aContact.IsPinTan)
				throw new InvalidOperationException();
				
			FinOnlineBankingResult nRes;
			
			nRes = _CreateDialog(aContact);
			if (nRes != FinOnlineBankingResult.Success)
				return nRes;

			try
			{
				nRes = _TanListEnable(aContact);
			}
			catch (Exception x)
			{
				m_aDocket.TraceAppendLine(x.ToString());
				m_aDocket.Append(FinDocketIcon.Fatal, x.Message);
				
				nRes = FinOnlineBankingResult.Failed;
			}

			_DisposeDialog();
			return nRes;
		}
		
		/// <summary>
		/// Needs a synchronised PIN/TAN contact and no open dialog; the order itself is built and
		/// sent by _RevokePinBlock.
		/// </summary>
		public FinOnlineBankingResult RevokePinBlock(FinContact aContact)
		{
			if (aContact == null)
				throw new ArgumentNullException();
			if (m_aDialog != null || !aContact.IsSynchronised || !aContact.IsPinTan)
				throw new InvalidOperationException();

			FinOnlineBankingResult nRes;
			
			nRes = _CreateDialog(aContact);
			if (nRes != FinOnlineBankingResult.Success)
				return nRes;

			try
			{
				nRes = _RevokePinBlock(aContact);
			}
			catch (Exception x)
			{
				m_aDocket.TraceAppendLine(x.ToString());
				m_aDocket.Append(FinDocketIcon.Fatal, x.Message);
				
				nRes = FinOnlineBankingResult.Failed;
			}

			_DisposeDialog();
			return nRes;
		}

		/// <summary>
		/// Needs a synchronised PIN/TAN contact and no open dialog. The ATC and TAN are asked for
		/// in _TanGeneratorSync before the bank is contacted.
		/// </summary>
		public FinOnlineBankingResult TanGeneratorSync(FinContact aContact)
		{
			if (aContact == null)
				throw new ArgumentNullException();
			if (m_aDialog != null || !aContact.IsSynchronised || !aContact.IsPinTan)
				throw new InvalidOperationException();

			FinOnlineBankingResult nRes;
			
			nRes = _CreateDialog(aContact);
			if (nRes != FinOnlineBankingResult.Success)
				return nRes;

			try
			{
				nRes = _TanGeneratorSync(aContact);
			}
			catch (Exception x)
			{
				m_aDocket.TraceAppendLine(x.ToString());
				m_aDocket.Append(FinDocketIcon.Fatal, x.Message);
				
				nRes = FinOnlineBankingResult.Failed;
			}

			_DisposeDialog();
			return nRes;
		}

		/// <summary>
		/// Rejected for DDV contacts; any other contact type may fetch bank keys.
		/// </summary>
		public FinOnlineBankingResult InitBankKeys(FinContact aContact)
		{
			if (aContact == null)
				throw new ArgumentNullException();
			if (aContact.IsDDV)
				throw new InvalidOperationException();
			if (m_aDialog != null)
				throw new InvalidOperationException();

			FinOnlineBankingResult nRes;
			
			nRes = _CreateDialog(aContact);
			if (nRes != FinOnlineBankingResult.Success)
				return nRes;

			try
			{
				nRes = _InitBankKeys(aContact);
			}
			catch (Exception x)
			{
				m_aDocket.TraceAppendLine(x.ToString());
				m_aDocket.Append(FinDocketIcon.Fatal, x.Message);
				
				nRes = FinOnlineBankingResult.Failed;
			}

			_DisposeDialog();
			
			return nRes;
		}

		/// <summary>
		/// Only RDH contacts may submit user keys.
		/// </summary>
		public FinOnlineBankingResult InitUserKeys(FinContact aContact)
		{
			if (aContact == null)
				throw new ArgumentNullException();
			if (!aContact.IsRDH || m_aDialog != null)
				throw new InvalidOperationException();

			FinOnlineBankingResult nRes;
			
			nRes = _CreateDialog(aContact);
			if (nRes != FinOnlineBankingResult.Success)
				return nRes;

			try
			{
				nRes = _InitUserKeys(aContact);
			}
			catch (Exception x)
			{
				m_aDocket.TraceAppendLine(x.ToString());
				m_aDocket.Append(FinDocketIcon.Fatal, x.Message);
				
				nRes = FinOnlineBankingResult.Failed;
			}

			_DisposeDialog();

			return nRes;
		}

		/// <summary>
		/// Must not be called in the process of SyncContact or ChangePin.
		/// </summary>
		public FinOnlineBankingResult KeyChange(FinContact aContact)
		{
			if (aContact == null)
				throw new ArgumentNullException();
			if (!aContact.IsRDH)
				throw new InvalidOperationException();
			if (aContact.SecurityMediaType != FinSecurityMediaType.KeyFile &&
				aContact.SecurityMediaType != FinSecurityMediaType.Void)
				throw new InvalidOperationException();
			if (m_aDialog != null)
				throw new InvalidOperationException();

			FinOnlineBankingResult nRes;
			
			nRes = _CreateDialog(aContact);
			if (nRes != FinOnlineBankingResult.Success)
				return nRes;

			try
			{
				nRes = _KeyChange(aContact, aContact,
					aContact.SecurityMedia, aContact.SecurityProfile);
			}
			catch (Exception x)
			{
				m_aDocket.TraceAppendLine(x.ToString());
				m_aDocket.Append(FinDocketIcon.Fatal, x.Message);
				
				nRes = FinOnlineBankingResult.Failed;
			}

			_DisposeDialog();
			
			return nRes;
		}

		/// <summary>
		/// Must not be called in the process of SyncContact or ChangePin.
		/// The new contact must have been synchronised successfully.
		/// </summary>
		public FinOnlineBankingResult ProfileChange(FinContact aOldContact, FinContact aNewContact)
		{
			if (aOldContact == null || aNewContact == null)
				throw new ArgumentNullException();
			if (!aOldContact.IsRDH || !aNewContact.IsRDH)
				throw new InvalidOperationException();
			if (aNewContact.SecurityMediaType != FinSecurityMediaType.KeyFile &&
				aNewContact.SecurityMediaType != FinSecurityMediaType.Void)
				throw new InvalidOperationException();
			if (m_aDialog != null)
				throw new InvalidOperationException();

			FinOnlineBankingResult nRes;
			
			nRes = _CreateDialog(aOldContact);
			if (nRes != FinOnlineBankingResult.Success)
				return nRes;

			try
			{
				nRes = _KeyChange(aOldContact, aNewContact,
					aNewContact.SecurityMedia, aNewContact.SecurityProfile);
			}
			catch (Exception x)
			{
				m_aDocket.TraceAppendLine(x.ToString());
				m_aDocket.Append(FinDocketIcon.Fatal, x.Message);
				
				nRes = FinOnlineBankingResult.Failed;
			}

			_DisposeDialog();
			
			// On success the new contact replaces the old one in the old contact's folder and
			// takes over its name. This happens only when the old contact has a folder and the new
			// one is not in a folder yet.
			if (nRes == FinOnlineBankingResult.Success)
			{
				IFinContactFolder aContactFolder = aOldContact.ContactFolder;
				if (aContactFolder != null && aNewContact.ContactFolder == null)
				{
					// The name is read before Remove and assigned to the new contact before Add.
					string sContactName = aOldContact.ContactName;
					aContactFolder.Remove(aOldContact);
					aNewContact.ContactName = sContactName;
					aContactFolder.Add(aNewContact);
				}
			}

			return nRes;
		}

		/// <summary>
		/// Builds a credential manager through the virtual hook and, when the contact needs a
		/// security medium that is missing or not authenticated, asks the user to authenticate it.
		/// Returns Success with m_aDialog set, or Cancelled/Failed with the contact released and no
		/// dialog.
		/// </summary>
		private FinOnlineBankingResult _CreateDialog(FinContact aContact)
		{
			try
			{
				m_aCredentialManager = OnCreateCredentialManager(aContact);
				if (aContact.SecurityMediaType != 0)
				{
					// Need a security medium
					if (aContact.SecurityMedia == null ||
						aContact.SecurityMedia.State != FinSecurityMediaState.Authenticated)
					{ 
						// Security medium needs to be authenticated
						FinAuthenticateResult nAuthRes;
						// The loop repeats only for results that leave another try: bad passphrase
						// or a wrong passphrase with one, two or three tries left. For example
						// WrongPassphraseNoTriesLeft or MediaBlocked shows its message once,
						// leaves the loop and ends in Failed.
						do
						{
							nAuthRes = m_aCredentialManager.AuthenticateContact(m_aDocket as Form);
							if (nAuthRes == FinAuthenticateResult.Success)
							{
								// The flag is set only when this method authenticated the medium,
								// so _DisposeDialog releases the contact only in that case; a
								// medium that was already authenticated is not released.
								m_fMustReleaseContact = true;
								break;
							}

							if (nAuthRes == FinAuthenticateResult.Cancelled)
							{
								aContact.Release(); // we didn't want to go online
								return FinOnlineBankingResult.Cancelled;
							}
							
							// The user sees the reason before the next try or before giving up.
							string sMessage = GetAuthenticateResultMessage(nAuthRes, aContact.SecurityMediaType);
							m_aCredentialManager.ShowMessageBox(m_aDocket as Form,
								MessageBoxIcon.Error, sMessage);
						}
						while (nAuthRes == FinAuthenticateResult.BadPassphrase ||
							nAuthRes == FinAuthenticateResult.WrongPassphrase ||
							nAuthRes == FinAuthenticateResult.WrongPassphraseOneTryLeft ||
							nAuthRes == FinAuthenticateResult.WrongPassphraseTwoTriesLeft ||
							nAuthRes == FinAuthenticateResult.WrongPassphraseThreeTriesLeft);

						if (nAuthRes != FinAuthenticateResult.Success)
						{
							aContact.Release(); // we didn't want to go online
							return FinOnlineBankingResult.Failed;
						}
					}
				}
	
				// The FinDialog is created last, so m_aDialog stays null whenever any earlier step
				// fails or throws.
				m_aDialog = new FinDialog(aContact);
				return FinOnlineBankingResult.Success;
			}
			catch (Exception x)
			{
				// On any exception the credential manager is dropped too, so no session state is
				// left behind.
				aContact.Release(); // we didn't want to go online
				m_aDocket.TraceAppendLine(x.ToString());
				m_aDocket.Append(FinDocketIcon.Fatal, x.Message);
				m_aCredentialManager = null;
				return FinOnlineBankingResult.Failed;
			}
		}

		/// <summary>
		/// Opens a standard dialog that stays online after Success, so the caller can send orders
		/// with SendOrder and must finish with TermDialog. On any other result the FinDialog is
		/// already disposed and TermDialog is not needed.
		/// </summary>
		public FinOnlineBankingResult BeginDialog(FinContact aContact, string sCustID)
		{
			if (aContact == null)
				throw new ArgumentNullException("aContact", "BeginDialog");
			if (m_aDialog != null)
				throw new InvalidOperationException();

			FinOnlineBankingResult nRes;
			
			nRes = _CreateDialog(aContact);
			if (nRes != FinOnlineBankingResult.Success)
				return nRes;
				
			try
			{
				// An unsynchronised contact is synchronised first, inside the same FinDialog.
				if (!aContact.IsSynchronised)
				{
					// We always need to sync, if not yet prepared
					nRes = _SyncContact(aContact);
					if (nRes != FinOnlineBankingResult.Success)
					{
						_DisposeDialog();
						return nRes;
					}
				}

				// Up to three login attempts. A retry happens only when a recovery step changed
				// something: after ErrorTanProcess the user must pick a different TAN procedure,
				// and after a signature-ID or customer-system-ID error the contact must be
				// resynchronised successfully. For example, if the user picks the same procedure
				// again, _ChooseTanProc returns false and the loop stops.
				for (int nTimes = 3; nTimes > 0; nTimes--)
				{
					m_aDocket.Append(FinDocketIcon.SendRecv, "Dialoginitialisierung...");
					FinMessageResult nInitMsgResult;
					nRes = _BeginDialog(sCustID, FinDialogType.Standard, out nInitMsgResult);
					if (nRes == FinOnlineBankingResult.Success)
						break;
						
					bool fRetry;	
					switch (nInitMsgResult)
					{
					case FinMessageResult.ErrorTanProcess:
						fRetry = _ChooseTanProc(aContact, aContact.SecurityFunction);
						break;

					case FinMessageResult.ErrorSignatureID:
					case FinMessageResult.ErrorCustSysID:
						// _BeginDialog has already reset the customer system ID for these errors,
						// so this resynchronisation obtains fresh values before the next attempt.
						nRes = _SyncContact(aContact);
						fRetry = (nRes == FinOnlineBankingResult.Success);
						break;

					default:
						fRetry = false;
						break;
					}
					
					if (!fRetry)
						break;
				}
			}
			catch (Exception x)
			{
				m_aDocket.TraceAppendLine(x.ToString());
				m_aDocket.Append(FinDocketIcon.Fatal, x.Message);
				
				nRes = FinOnlineBankingResult.Failed;
			}

			// Disposing on failure means a caller never has to clean up after an unsuccessful
			// BeginDialog.
			if (nRes != FinOnlineBankingResult.Success)
				_DisposeDialog();
			
			return nRes;
		}
		
		/// <summary>
		/// Does nothing when no dialog is open; otherwise it logs off and releases the contact if
		/// _CreateDialog authenticated it.
		/// </summary>
		public void TermDialog()
		{
			if (m_aDialog != null)
			{
				_TermDialog();
				_DisposeDialog();
			}
		}

		/// <summary>
		/// Sends one order on the dialog that is already online, with or without a TAN. The result
		/// comes from aOrder.Success after the responses are logged, not from the message; a null
		/// message from a TAN path means the user cancelled or no TAN could be asked for.
		/// </summary>
		public FinOnlineBankingResult SendOrder(FinOrder aOrder, bool fTanRequired)
		{
			FinMessage aMessage = null;
			// Cleared on every call so m_aTan only ever holds the TAN segment built for this order
			// by the indexed-TAN path.
			m_aTan = null;
			try
			{
				if (fTanRequired)
				{
					FinContact aContact = m_aDialog.Contact;
					int nSecFunc = aContact.SecurityFunction;
					// Security functions from 900 to 997 inclusive take the indexed path; every
					// other value, for example 999, takes the classic path.
					if (nSecFunc >= 900 && nSecFunc <= 997)
					{
						// Indexed-TANs
						aMessage = _ExecuteOrderWithIndexedTan(aContact, aOrder, nSecFunc);
					}
					else
					{
						// Classic TANs
						aMessage = _ExecuteOrderWithClassicTan(aContact, aOrder);
					}
					
					// Returns before _AppendMessageResponse, so a cancelled TAN prompt logs no
					// bank response.
					if (aMessage == null)
						return FinOnlineBankingResult.Cancelled;
				}
				else
				{
					// No TAN required
					m_aDocket.Append(FinDocketIcon.SendRecv, "Nachricht senden...");
					aMessage = m_aDialog.ExecuteOrder(aOrder, null);
				}
			}
			catch (FinCommServiceException x)
			{
				// Communication failure
				m_aDocket.TraceAppendLine(x.ToString());
				m_aDocket.Append(FinDocketIcon.Fatal, GetCommErrorMessage(x));
				return FinOnlineBankingResult.Failed;
			}
			catch (FinSecurityException x)
			{
				// Security failure
				m_aDocket.TraceAppendLine(x.ToString());
				m_aDocket.Append(FinDocketIcon.Fatal, GetSecurityErrorMessage(x));
				return FinOnlineBankingResult.Failed;
			}
			catch (Exception x)
			{
				// Unexpected failure
				m_aDocket.TraceAppendLine(x.ToString());
				m_aDocket.Append(FinDocketIcon.Fatal, x.Message);
				return FinOnlineBankingResult.Failed;
			}

			// Runs only when no exception was thrown, so each failure logs either the exception or
			// the bank's statuses, never both.
			_AppendMessageResponse(aMessage);

			if (!aOrder.Success)
				return FinOnlineBankingResult.Failed;
			return FinOnlineBankingResult.Success;
		}

		/// <summary>
		/// Sends the login for the open FinDialog and returns Success only when the bank accepted
		/// it and the dialog is Online. Every other path logs off, so callers never have to
		/// terminate after a failure. nInitMsgResult tells callers why the login failed.
		/// </summary>
		private FinOnlineBankingResult _BeginDialog(string sCustID,
			FinDialogType nDialogType, out FinMessageResult nInitMsgResult)
		{
			// Starts as Error so a cancelled PIN prompt or an exception before the login reports
			// Error to the caller.
			nInitMsgResult = FinMessageResult.Error;
			FinContact aContact = m_aDialog.Contact;

			// Anonymous dialogs need no PIN
			string sPin = null;
			// The PIN is asked for only for non-anonymous dialogs of PIN/TAN contacts; a null PIN
			// means the user cancelled, and the bank is not contacted.
			if (aContact.IsPinTan && (nDialogType & FinDialogType.AnyAnonymous) == 0)
			{
				sPin = m_aCredentialManager.GetPin(m_aDocket as Form);
				if (sPin == null)
					return FinOnlineBankingResult.Cancelled;
			}

			try
			{
				// The security function is compared before and after the login because the login
				// can change it on the contact.
				int nOldSecFunc = aContact.SecurityFunction;
				nInitMsgResult = _InitDialog(nDialogType, sCustID, sPin);
				int nNewSecFunc = aContact.SecurityFunction;

				if ((nDialogType & FinDialogType.AnyAnonymous) == 0 && aContact.IsPinTan)
				{
					if (nInitMsgResult == FinMessageResult.Success ||
						nInitMsgResult == FinMessageResult.Error ||
						nInitMsgResult == FinMessageResult.ErrorTanProcess)
					{
						// When the function changed, the dialog is logged off and the login is
						// sent once more with the new function; nOldSecFunc then holds the
						// function in effect for the check below.
						if (nNewSecFunc != nOldSecFunc)
						{
							// The security function was changed during the init, try again with it
							_TermDialog();
							nOldSecFunc = nNewSecFunc;
							nInitMsgResult = _InitDialog(nDialogType, sCustID, sPin);
						}
						// A function the contact does not allow is reported as ErrorTanProcess,
						// which makes BeginDialog and _SyncContact let the user choose a TAN
						// procedure.
						if (!aContact.IsAllowedSecurityFunction(nOldSecFunc))
						{
							_TermDialog();
							nInitMsgResult = FinMessageResult.ErrorTanProcess;
						}
					}
				}

				if (nInitMsgResult == FinMessageResult.Success)
				{
					// The stored PIN is approved only after a successful non-anonymous login, and
					// not while the bank demands a PIN change.
					if ((nDialogType & FinDialogType.AnyAnonymous) == 0 && !m_fMustChangePin)
						m_aCredentialManager.ApproveStoredPin();
				}
				else
				{
					// Each failure logs off first and then adjusts stored state. TAN-process and
					// procedure-preparation-version errors leave the PIN alone for the caller's
					// retry; signature-ID and customer-system-ID errors reset the customer system
					// ID; a PIN error clears the stored PIN; any other error disputes it.
					_TermDialog();
					switch (nInitMsgResult)
					{
					case FinMessageResult.ErrorTanProcess:
					case FinMessageResult.ErrorProcPrepVersion:
						break;

					case FinMessageResult.ErrorSignatureID:
					case FinMessageResult.ErrorCustSysID:
						aContact.ResetCustSysID();
						break;

					case FinMessageResult.ErrorPin:
						m_aCredentialManager.ClearStoredPin();
						break;

					default:
						m_aCredentialManager.DisputeStoredPin();
						break;
					}
				}
			}
			catch (FinCommServiceException x)
			{
				// Communication failure
				m_aDocket.TraceAppendLine(x.ToString());
				m_aDocket.Append(FinDocketIcon.Fatal, GetCommErrorMessage(x));
			}
			catch (FinSecurityException x)
			{
				// Security failure
				m_aDocket.TraceAppendLine(x.ToString());
				m_aDocket.Append(FinDocketIcon.Fatal, GetSecurityErrorMessage(x));
			}
			catch (Exception x)
			{
				// Unexpected failure
				m_aDocket.TraceAppendLine(x.ToString());
				m_aDocket.Append(FinDocketIcon.Fatal, x.Message);
			}

			// An exception after a successful login still ends here, so only Success together with
			// an Online dialog counts.
			if (nInitMsgResult == FinMessageResult.Success &&
				m_aDialog.State == FinDialogState.Online)
				return FinOnlineBankingResult.Success;

			// _TermDialog acts only on an Online dialog, so calling it again after an earlier
			// termination does nothing.
			_TermDialog();
			return FinOnlineBankingResult.Failed;
		}
		
		/// <summary>
		/// Sends the login and logs the response and bank notices before the result is evaluated,
		/// so the user sees the bank's statuses even when the login fails.
		/// </summary>
		private FinMessageResult _InitDialog(
			FinDialogType nDialogType, string sCustID, string sPin)
		{
			m_aDocket.Append(FinDocketIcon.SendRecv, "Anmeldung senden...");
			FinMessage aMessage = m_aDialog.InitDialog(nDialogType, sCustID, sPin, null);
			_AppendMessageResponse(aMessage);
			_AppendBankNotices();
			FinMessageResult nInitMsgResult = aMessage.EvaluateMessageResult();
			// MustChangePin counts as Success with the flag set, so the dialog stays usable and
			// _SyncContact can run _ChangePin afterwards.
			if (nInitMsgResult == FinMessageResult.MustChangePin)
			{
				// The bank wants the PIN to be changed
				m_fMustChangePin = true;
				nInitMsgResult = FinMessageResult.Success;
			}
			return nInitMsgResult;
		}

		/// <summary>
		/// Logs off only an Online dialog. The logoff message is sent only when CustSysStat is 0 or
		/// a customer system ID exists, and CancelDialog is called whether the logoff was sent,
		/// skipped or threw.
		/// </summary>
		private void _TermDialog()
		{
			if (m_aDialog.State == FinDialogState.Online)
			{
				try
				{
					if (m_aDialog.Contact.CustSysStat == 0 ||
						m_aDialog.Contact.CustSysID != null)
					{
						m_aDocket.Append(FinDocketIcon.SendRecv, "Abmeldung senden...");
						m_aDialog.TermDialog();
					}
				}
				catch
				{
					// Continue as off-line
				}
				m_aDialog.CancelDialog();
			}
		}

		/// <summary>
		/// Ends a session: releases the contact only if _CreateDialog authenticated it, disposes
		/// the FinDialog and drops the credential manager and the cached TAN media list, so each
		/// new session fetches the list again. m_aTan and m_fMustChangePin are not touched.
		/// </summary>
		private void _DisposeDialog()
		{
			if (m_aDialog != null)
			{
				if (m_fMustReleaseContact)
				{
					m_fMustReleaseContact = false;
					m_aDialog.Contact.Release();
				}
				
				m_aDialog.Dispose();
				m_aDialog = null;
			}
			m_aCredentialManager = null;
			m_vTanMedias = null;
		}

		/// <summary>
		/// Returns null, which SendOrder reports as Cancelled, when the bank parameter data is
		/// missing, its maximum TAN length is 0, or the user cancels the TAN prompt.
		/// </summary>
		private FinMessage _ExecuteOrderWithClassicTan(FinContact aContact, FinOrder aOrder)
		{
			if (aContact.BPD == null || aContact.BPD.MaxLenTan == 0)
				return null;

			string sTan = m_aCredentialManager.GetTan(m_aDocket as Form, null, null);
			if (sTan == null)
				return null;

			m_aDocket.Append(FinDocketIcon.SendRecv, "Nachricht senden...");
			FinMessage aMessage = m_aDialog.ExecuteOrder(aOrder, sTan);
			return aMessage;
		}

		/// <summary>
		/// Sends an order under the indexed TAN procedure for nSecFunc. The process parameters
		/// decide between the one-step flow (TanProcess 1) and the two-step flow (TanProcess 2);
		/// any other value throws NotSupportedException, which SendOrder turns into Failed. Returns
		/// null when a TAN medium or the TAN itself cannot be obtained.
		/// </summary>
		private FinMessage _ExecuteOrderWithIndexedTan(
			FinContact aContact, FinOrder aOrder, int nSecFunc)
		{
			FinMessage aMessage = null;
			
			FinTanInfo aTanInfo = new FinTanInfo(); // client tan-info to be returned by GVTAN
			FinTanBuilder aTanBuilder = aContact.TanBuilder;
			FinTanProcessParameters aTanProcParams = aTanBuilder.FindTanProcessParameters(nSecFunc);

			// A medium name is needed only when more than one TAN medium is active and the bank
			// asks for the name. The contact's stored "TanMediaName" is used first, and the user
			// is asked only when it is empty.
			if (aTanProcParams.ActiveTanMediaCount > 1 && aTanProcParams.TanMediaNameReqd)
			{
				// We need a TAN-medium
				string sTanMediaName = aContact["TanMediaName"];
				if (sTanMediaName == null || sTanMediaName == String.Empty)
				{
					// Have the user choose a TAN medium
					FinTanMedia aTanMedia = _ChooseTanMedia(aContact);
					if (aTanMedia != null)
						sTanMediaName = aTanMedia.TanMediaName;
				}
				
				if (sTanMediaName == null || sTanMediaName == String.Empty)
					// Still no medium, give up
					return null;

				aTanInfo.TanMediaName = sTanMediaName;
			}

			FinChallengeInfo aChallengeInfo;

			// Determine how to request the TAN
			
			if (aTanProcParams.TanProcess == 1)
			{
				// With a two-step TAN process, we first hand the order with a fake-TAN
				m_aTan = aTanBuilder.Build(aTanProcParams, aOrder, 1, aTanInfo, false);
				m_aDocket.Append(FinDocketIcon.SendRecv, "Nachricht senden...");
				// The TAN segment goes out first without a TAN. Only when the bank accepts it and
				// returns a challenge is the challenge shown, the TAN asked for and the real order
				// sent with it; otherwise the message from this first send is returned as is.
				aMessage = m_aDialog.ExecuteOrder(m_aTan, null);
				
				aChallengeInfo = m_aTan.ChallengeInfo;
				if (m_aTan.Success && aChallengeInfo != null)
				{
					// TAN was requested
					_AppendMessageResponse(aMessage);

					// Display challenge text and ask for TAN
					m_aDocket.Append(FinDocketIcon.Info,
						aTanProcParams.ChallengeLabel + ": " + aChallengeInfo.Challenge);
					string sTan = m_aCredentialManager.GetTan(m_aDocket as Form, 
						aTanProcParams, m_aTan.ChallengeInfo);
					if (sTan == null)
						return null;
				
					// Hand the order with the given TAN
					m_aDocket.Append(FinDocketIcon.SendRecv, "TAN senden...");
					aMessage = m_aDialog.ExecuteOrder(aOrder, sTan);
				}
			}
			else if (aTanProcParams.TanProcess == 2)
			{
				m_aDocket.Append(FinDocketIcon.SendRecv, "Nachricht senden...");
				// The order is sent with the TAN info; a challenge in the reply means a TAN is
				// wanted. The step-2 TAN segment is then built from the same aTanInfo so both
				// steps refer to the same medium.
				aMessage = m_aDialog.ExecuteOrderWithTanInfo(
					aOrder, ref aTanInfo, out aChallengeInfo);
				if (aMessage.Success && aChallengeInfo != null)
				{
					// TAN was requested obviously.
					_AppendMessageResponse(aMessage);
					
					// Display challenge text and ask for TAN
					m_aDocket.Append(FinDocketIcon.Info,
						aTanProcParams.ChallengeLabel + ": " + aChallengeInfo.Challenge);
					string sTan = m_aCredentialManager.GetTan(m_aDocket as Form,
						aTanProcParams, aChallengeInfo);
					if (sTan == null)
						return null;

					// Create the TAN-Attachment with the same TAN info as the GVTAN had
					m_aTan = aTanBuilder.Build(aTanProcParams, aOrder, 2, aTanInfo, false);

					// Hand the order with the given TAN
					m_aDocket.Append(FinDocketIcon.SendRecv, "TAN senden...");
					aMessage = m_aDialog.ExecuteOrder(m_aTan, sTan);
				}
			}
			else
				throw new NotSupportedException("TAN-Prozessvariante nicht unterstützt!");

			return aMessage;
		}

		/// <summary>
		/// Fetches bank keys when the contact needs them, then logs in with BPD and UPD refresh and
		/// logs off again, repeating while a recovery step makes a retry worthwhile. Runs inside
		/// the FinDialog created by the caller and returns the last result.
		/// </summary>
		private FinOnlineBankingResult _SyncContact(FinContact aContact)
		{
			FinOnlineBankingResult nRes;
			
			if (aContact.IsRDH ||
				(aContact.IsPinTan && aContact.TanBankSignature))
			{
				// Get bank keys. If already obtained, this does nothing.
				nRes = _InitBankKeys(aContact);
				if (nRes != FinOnlineBankingResult.Success)
					return nRes;
			}

			// A contact whose CustSysStat equals FinSynchronisationMode.New logs in as
			// SyncCustSysID; every other contact uses a standard login. Both add the BPD and UPD
			// refresh flags.
			FinDialogType nDialogType =
				(aContact.CustSysStat == (int)FinSynchronisationMode.New)
				? FinDialogType.SyncCustSysID
				: FinDialogType.Standard;

			FinMessageResult nInitMsgResult;
			
			int nSaveProcPrepVer = 0;
			int nRetries = 0;

			bool fRetry;
			// Retries happen after a successful PIN change that the bank demanded, once after a
			// procedure-preparation-version error, and each time the user picks a different TAN
			// procedure.
			do
			{
				fRetry = false;
				m_aDocket.Append(FinDocketIcon.SendRecv, "Synchronisierung...");
				nRes = _BeginDialog(null,
					nDialogType | FinDialogType.RefreshBPD | FinDialogType.RefreshUPD,
					out nInitMsgResult);
				if (nRes == FinOnlineBankingResult.Success)
				{
					nSaveProcPrepVer = m_aDialog.ProcPreparationVersion;
					_TermDialog();
				}
				
				switch (nInitMsgResult)
				{
				case FinMessageResult.Success:
					// After the bank demands a new PIN, the contact is synchronised again only if
					// the change succeeded.
					if (m_fMustChangePin)
					{
						nRes = _ChangePin(aContact);
						fRetry = (nRes == FinOnlineBankingResult.Success);
					}
					break;

				case FinMessageResult.ErrorProcPrepVersion:
					// nRetries allows just one version switch. The new version is 5 minus the
					// current one, for example 3 becomes 2 and 2 becomes 3. It is also stored in
					// the contact's "ProcPreparationVersion" entry.
					if (nRetries == 0)
					{
						// Try again with complementary ProcPreparation version
						int nProcPrepVer = 5 - m_aDialog.ProcPreparationVersion;
						m_aDialog.ProcPreparationVersion = nProcPrepVer;
						aContact["ProcPreparationVersion"] = nProcPrepVer.ToString();
						m_aDocket.Append(FinDocketIcon.Info,
							"Anmeldeversion von Bank nicht unterstützt.");
						m_aDocket.Append(FinDocketIcon.Info,
							"Wiederholung mit alternativer Anmeldeversion...");
						nRetries++;
						fRetry = true;
					}
					break;

				case FinMessageResult.ErrorTanProcess:
					fRetry = _ChooseTanProc(aContact, aContact.SecurityFunction);
					break;
				}
			}
			while (fRetry);
			
			return nRes;
		}
		
		/// <summary>
		/// Opens its own standard dialog, asks for the new PIN twice, sends the change order and
		/// logs off. The result depends only on aOrder.Success, so a cancelled TAN prompt inside
		/// SendOrder ends as Failed here.
		/// </summary>
		private FinOnlineBankingResult _ChangePin(FinContact aContact)
		{
			FinChangePinBuilder aChangePinBuilder = new FinChangePinBuilder(aContact);
			// An unsupported PIN change fails without contacting the bank.
			if (!aChangePinBuilder.IsSupported)
				return FinOnlineBankingResult.Failed;

			m_aDocket.Append(FinDocketIcon.SendRecv, "PIN-Änderung...");

			FinMessageResult nInitMsgResult;
			FinOnlineBankingResult nRes = _BeginDialog(null, FinDialogType.Standard, out nInitMsgResult);
			if (nRes != FinOnlineBankingResult.Success)
				return nRes;
			
			// Ask for new PIN
			FinCredential aCredential = new FinCredential();
			aCredential.Heading = "PIN-Änderung";
			aCredential.Prompt =
				"Ihre Online-Banking-PIN wird geändert. Geben Sie bitte eine neue PIN " +
				" für den angezeigten Bankkontakt ein und klicken Sie auf [OK].";
			aCredential.InputLabel = "Neue PIN:";
			// The new PIN and its repetition are limited to the contact's passphrase length range,
			// and both fields are masked.
			aCredential.InputMinLength = aContact.PassphraseMinLength;
			aCredential.InputMaxLength = aContact.PassphraseMaxLength;
			aCredential.SecretLabel = "PIN wiederholen:";
			aCredential.SecretMinLength = aContact.PassphraseMinLength;
			aCredential.SecretMaxLength = aContact.PassphraseMaxLength;
			aCredential.Options =
				FinCredentialFlags.RepeatInput | FinCredentialFlags.Input | FinCredentialFlags.InputMask |
				FinCredentialFlags.Secret | FinCredentialFlags.SecretMask;
			DialogResult nDialogRes = m_aCredentialManager.GetCredential(m_aDocket as Form, aCredential);
			if (nDialogRes != DialogResult.OK)
			{
				_TermDialog();
				return FinOnlineBankingResult.Cancelled;
			}
			// The PIN is copied out and both credential fields are cleared right away.
			string sNewPin = aCredential.SecretValue;
			aCredential.SecretValue = null;
			aCredential.InputValue = null;
			
			// Build the PIN-change-order
			FinOrder aOrder = aChangePinBuilder.Build(sNewPin);
			
			// Send the order with a TAN
			nRes = SendOrder(aOrder, aChangePinBuilder.TanRequired);
			
			// Update contact depending on order result
			if (aOrder.Success)
			{
				// PIN has been changed!
				m_aDialog.ChangePin(sNewPin);
				m_fMustChangePin = false;
				nRes = FinOnlineBankingResult.Success;
			}
			else
			{
				// PIN has not been changed.
				m_aDocket.Append(FinDocketIcon.Fatal, "PIN-Änderung fehlgeschlagen!");
				m_aDocket.Append(FinDocketIcon.Fatal, "Alte PIN ist weiterhin gültig!");
				nRes = FinOnlineBankingResult.Failed;
			}

			// The stored PIN is cleared whether or not the change worked, so the next login asks
			// for the PIN again.
			m_aCredentialManager.ClearStoredPin();
			_TermDialog();

			return nRes;
		}

		/// <summary>
		/// Logs in with the InitBankKey dialog type to fetch the bank's keys. If that fails and the
		/// bank does not support the contact's current RDH version, every version that both the
		/// medium and the bank support is tried in ascending order until one succeeds.
		/// </summary>
		private FinOnlineBankingResult _InitBankKeys(FinContact aContact)
		{
			m_aDocket.Append(FinDocketIcon.SendRecv, "Bankschlüssel abholen...");

			// Get the bank's keys
			FinOnlineBankingResult nRes;
			FinMessageResult nInitMsgResult;
			nRes = _BeginDialog(null, FinDialogType.InitBankKey, out nInitMsgResult);

			if (nRes == FinOnlineBankingResult.Failed && aContact.SecurityMedia != null && aContact.BPD != null)
			{	// try an alternative security procedure version if available
				FinSecurityMethodParam aParam = aContact.BPD.SecurityMethodParam;
				if (aParam != null && !aParam.IsSupported("RDH", aContact.SecurityProcVersion))
				{	// try any supported version
					int nSecProcVersionSet = aContact.SecurityMedia.GetSecurityProcVersionSet(aContact);
					// Bit x of the medium's set stands for version x+1; for example the set 6
					// (bits 1 and 2) tries versions 2 and 3. The contact's SecurityProcVersion
					// keeps the last version tried, even when none succeeded.
					for (int x=0; x<32; x++)
					{
						int nProcVersionMask = (1 << x);
						int nProcVersion = x + 1;
						if ((nSecProcVersionSet & nProcVersionMask) != 0 && aParam.IsSupported("RDH", nProcVersion))
						{
							aContact.SecurityProcVersion = nProcVersion;
							nRes = _BeginDialog(null, FinDialogType.InitBankKey, out nInitMsgResult);
							if (nRes == FinOnlineBankingResult.Success)
								break;
						}
					}
				}
			}

			// Only a successful login still needs a logoff, since _BeginDialog has already logged
			// off after a failure.
			if (nRes == FinOnlineBankingResult.Success)
				_TermDialog();
			
			return nRes;
		}

		/// <summary>
		/// Reuses the user keys already on the medium, generates any that are missing, and then
		/// logs in with the InitUserKey dialog type.
		/// </summary>
		private FinOnlineBankingResult _InitUserKeys(FinContact aContact)
		{
			IFinSecurityMedia aSecurityMedia = aContact.SecurityMedia;
			FinSecurityProfile aSecurityProfile = aContact.SecurityProfile;

			// Find key length
			int nKeyLength = Math.Min(
				aSecurityProfile.MaxKeyLength,
				aSecurityMedia.MaxKeyLength);
			FinSecureKey aBankKey =
				aSecurityMedia.ObtainKey(aContact,
					FinSecureKeyType.BankCipheringKey, 999, 999);
			if (aBankKey != null)
				nKeyLength = Math.Min(nKeyLength, aBankKey.KeyLength);
				
			// Find or generate own keys
			FinSecureKey aKey;
			
			aKey = aSecurityMedia.ObtainKey(aContact,
				FinSecureKeyType.UserAuthenticationKey, 999, 999);
			if (aKey == null)
			{
				m_aDocket.Append(FinDocketIcon.Info, "Signaturschlüssel wird erzeugt...");

				// Newly generated keys get key version 1 and the profile's security procedure
				// version.
				aKey = aSecurityMedia.GenerateKey(aContact,
					FinSecureKeyType.UserAuthenticationKey,
					nKeyLength, aSecurityProfile.SecurityProcVersion, 1);
			}
			
			FinSecureKey aKey2;
			
			aKey2 = aSecurityMedia.ObtainKey(aContact,
				FinSecureKeyType.UserCipheringKey, 999, 999);
			if (aKey2 == null)
			{
				m_aDocket.Append(FinDocketIcon.Info, "Chiffrierschlüssel wird erzeugt...");

				aKey2 = aSecurityMedia.GenerateKey(aContact,
					FinSecureKeyType.UserCipheringKey,
					nKeyLength, aSecurityProfile.SecurityProcVersion, 1);
			}
			
			// Submit the new keys
			m_aDocket.Append(FinDocketIcon.SendRecv, "Kundenschlüssel übermitteln...");
			FinMessageResult nInitMsgResult;
			FinOnlineBankingResult nRes = _BeginDialog(null, FinDialogType.InitUserKey, out nInitMsgResult);
			if (nRes == FinOnlineBankingResult.Success)
				_TermDialog();

			return nRes;
		}

		/// <summary>
		/// Generates new user keys on the new medium, sends a key-change message in a KeyChange
		/// dialog and activates the new keys only when the bank accepts it. Both old user keys must
		/// exist on the old medium, otherwise Failed is returned before anything is generated.
		/// </summary>
		private FinOnlineBankingResult _KeyChange(FinContact aOldContact, FinContact aNewContact, IFinSecurityMedia aNewSecMedia, FinSecurityProfile aNewSecProf)
		{
			IFinSecurityMedia aOldSecMedia = aOldContact.SecurityMedia;
			FinSecurityProfile aOldSecProf = aOldContact.SecurityProfile;
				
			// The old keys are only locked
			FinSecureKey aOldKey;
			aOldKey = aOldSecMedia.ObtainKey(aOldContact,
				FinSecureKeyType.UserAuthenticationKey, 999, 999);
			if (aOldKey == null)
				return FinOnlineBankingResult.Failed;
			FinSecureKey aOldKey2 = aOldSecMedia.ObtainKey(aOldContact,
				FinSecureKeyType.UserCipheringKey, 999, 999);
			if (aOldKey2 == null)
				return FinOnlineBankingResult.Failed;
		
			// Find key length (new values)
			int nKeyLength = Math.Min(
				aNewSecProf.MaxKeyLength,
				aNewSecMedia.MaxKeyLength);
			// The bank key is looked up on the new medium with the old contact, and when found it
			// further caps the key length.
			FinSecureKey aBankKey =
				aNewSecMedia.ObtainKey(aOldContact,
					FinSecureKeyType.BankCipheringKey, 999, 999);
			if (aBankKey != null)
				nKeyLength = Math.Min(nKeyLength, aBankKey.KeyLength);
			
			// Set the key version
			int nAuthVersion = 1;
			int nCipherVersion = 1;
			// Key versions continue from the old keys only when the security procedure version
			// stays the same; for example old versions 2 and 4 give 3 and 5. A change of procedure
			// version starts both at 1.
			if (aOldSecProf.SecurityProcVersion == aNewSecProf.SecurityProcVersion)
			{
				nAuthVersion = aOldKey.KeyVersion + 1;
				nCipherVersion = aOldKey2.KeyVersion + 1;
			}
			
			// Generate new keys
			m_aDocket.Append(FinDocketIcon.Info, "Neuer Signaturschlüssel wird erzeugt...");

			// The new keys are generated before the bank is contacted, so they exist on the medium
			// even when the login or the key change fails.
			FinSecureKey aNewKey = aNewSecMedia.GenerateKey(aNewContact,
				FinSecureKeyType.UserAuthenticationKey,
				nKeyLength, aNewSecProf.SecurityProcVersion, nAuthVersion);

			m_aDocket.Append(FinDocketIcon.Info, "Neuer Chiffrierschlüssel wird erzeugt...");
			
			FinSecureKey aNewKey2 = aNewSecMedia.GenerateKey(aNewContact,
				FinSecureKeyType.UserCipheringKey,
				nKeyLength, aNewSecProf.SecurityProcVersion, nCipherVersion);
			
			// Submit the key-change-request
			m_aDocket.Append(FinDocketIcon.SendRecv, "Schlüsseländerung senden...");
			FinMessageResult nInitMsgResult;
			FinOnlineBankingResult nRes = _BeginDialog(null, FinDialogType.KeyChange, out nInitMsgResult);
			if (nRes != FinOnlineBankingResult.Success)
				return nRes;

			FinMessage aMessage = m_aDialog.KeyChange(aNewKey, aNewKey2, aNewSecProf);
			_AppendMessageResponse(aMessage);

			// The dialog is logged off before the result is checked, so both outcomes leave it
			// offline.
			_TermDialog();

			// Update security media only if the key-change was accepted
			if (aMessage.Success)
			{
				aNewSecMedia.ElevateKey(aNewContact, aNewKey, FinSecureKeyState.Active);
				aNewSecMedia.ElevateKey(aNewContact, aNewKey2, FinSecureKeyState.Active);
			}

			if (!aMessage.Success)
				return FinOnlineBankingResult.Failed;

			return FinOnlineBankingResult.Success;
		}

		/// <summary>
		/// Fetches SEPA account information in its own standard dialog without a TAN. An
		/// unsupported query returns Failed without contacting the bank.
		/// </summary>
		private FinOnlineBankingResult _UpdateSepaAcctInfos(FinContact aContact)
		{
			FinSepaAcctInfoBuilder aSepaAcctInfoBuilder = new FinSepaAcctInfoBuilder(aContact);
			if (!aSepaAcctInfoBuilder.IsSupported)
				return FinOnlineBankingResult.Failed;

			m_aDocket.Append(FinDocketIcon.SendRecv, "SEPA-Informationen abholen...");

			FinMessageResult nInitMsgResult;
			FinOnlineBankingResult nRes = _BeginDialog(null, FinDialogType.Standard, out nInitMsgResult);
			if (nRes != FinOnlineBankingResult.Success)
				return nRes;
			
			FinSepaAcctInfo aOrder = aSepaAcctInfoBuilder.Build(null, 0, null);
			nRes = SendOrder(aOrder, false);

			_TermDialog();
			return nRes;
		}

		/// <summary>
		/// Activates a new TAN list in its own standard dialog. Depending on the builder and the
		/// TAN process, the list number and a TAN from the new list are asked for before the order,
		/// or the TAN is asked for afterwards as the answer to the bank's challenge.
		/// </summary>
		private FinOnlineBankingResult _TanListEnable(FinContact aContact)
		{
			FinTanListEnableBuilder aTanListEnableBuilder = new FinTanListEnableBuilder(aContact);
			if (!aTanListEnableBuilder.IsSupported)
				return FinOnlineBankingResult.Failed;

			m_aDocket.Append(FinDocketIcon.SendRecv, "TAN-Liste aktivieren...");

			FinMessageResult nInitMsgResult;
			FinOnlineBankingResult nRes = _BeginDialog(null, FinDialogType.Standard, out nInitMsgResult);
			if (nRes != FinOnlineBankingResult.Success)
				return nRes;

			FinTanBuilder aTanBuilder = null;
			FinTanProcessParameters aTanProcParams = null;
			int nSecFunc = aContact.SecurityFunction;
			// TAN process parameters are looked up only for security functions from 900 to 997
			// whose TAN builder is supported; otherwise aTanProcParams stays null.
			if (nSecFunc >= 900 && nSecFunc <= 997)
			{
				aTanBuilder = aContact.TanBuilder;
				if (aTanBuilder != null && aTanBuilder.IsSupported)
				{
					aTanProcParams = aTanBuilder.FindTanProcessParameters(nSecFunc);
				}
			}

			bool fTanReqd = aTanListEnableBuilder.TanListTanReqd;
			bool fUseTan = fTanReqd;
			// The new TAN goes into the first prompt only when no process parameters were found or
			// the process is 1. With other processes it is asked for after the order, using the
			// bank's challenge.
			if (fTanReqd && aTanProcParams != null && aTanProcParams.TanProcess != 1)
				fUseTan = false; // no second TAN required with this TAN process
			
			string sTanListNo = null;
			string sNewTan = null;
			
			if (aTanListEnableBuilder.TanListNoReqd || fUseTan)
			{
				// Ask user for the required login information
				FinCredential aCredential = new FinCredential();
				FinCredentialFlags nCreFlags = FinCredentialFlags.None;
				aCredential.Heading = "TAN-Liste aktivieren";
				aCredential.Prompt =
					"Ihre neue TAN-Liste wird jetzt aktiviert. Geben Sie dazu bitte die erforderlichen Informationen aus Ihrer neuen TAN-Liste ein und klicken Sie [OK].";
				
				if (aTanListEnableBuilder.TanListNoReqd)
				{
					aCredential.InputLabel = "TAN-Listennummer:";
					nCreFlags |= FinCredentialFlags.Input;
				}
				if (fUseTan)
				{
					aCredential.SecretLabel = "Neue TAN:";
					nCreFlags |= FinCredentialFlags.Secret;

					// Length and numeric-only input come from the TAN process parameters when
					// known, otherwise the BPD maximum TAN length limits the field.
					if (aTanProcParams != null)
					{
						aCredential.SecretMaxLength = aTanProcParams.MaxTanLength;
						if (aTanProcParams.TanFormat == 1)
							nCreFlags |= FinCredentialFlags.SecretNumeric;
					}
					else if (aContact.BPD != null)
					{
						aCredential.SecretMaxLength = aContact.BPD.MaxLenTan;
					}
				}
				aCredential.Options = nCreFlags;

				DialogResult nDialogRes = m_aCredentialManager.GetCredential(m_aDocket as Form, aCredential);
				if (nDialogRes != DialogResult.OK)
				{
					_TermDialog();
					return FinOnlineBankingResult.Cancelled;						
				}
				
				if (aTanListEnableBuilder.TanListNoReqd)
					sTanListNo = aCredential.InputValue;
				if (fUseTan)
					sNewTan = aCredential.SecretValue;
			}

			// Build the order
			FinOrder aOrder = null;
			aOrder = aTanListEnableBuilder.Build(sTanListNo, sNewTan);

			// Send the order
			nRes = SendOrder(aOrder, aTanListEnableBuilder.TanRequired);
			
			// Check if the bank accepted it
			if (nRes == FinOnlineBankingResult.Success)
			{
				if (!aOrder.Success)
				{
					nRes = FinOnlineBankingResult.Failed;
				}
				else
				{
					// The second step runs only when a TAN is required but was not asked for up
					// front, and it uses m_aTan as left by SendOrder's indexed path.
					if (fTanReqd && !fUseTan)
					{
						// Ask user to enter TAN x from the new TAN list
						FinCredential aCredential = new FinCredential();
						aCredential.Heading = aTanProcParams.Name;
						aCredential.SecretLabel = "Neue TAN:";
						aCredential.Options = FinCredentialFlags.Secret;
						string sChallenge = m_aTan.ChallengeInfo.Challenge;
						// A challenge longer than 4 characters is shown as the prompt itself; a
						// shorter one is put into a standard sentence, for example "12" asks for
						// TAN "12" from the new list.
						if (sChallenge.Length > 4)
							aCredential.Prompt = sChallenge;
						else
							aCredential.Prompt = String.Format(
								"Bitte geben Sie die TAN \"{0}\" aus der neuen TAN-Liste ein.",
								sChallenge);
						aCredential.SecretMaxLength = aTanProcParams.MaxTanLength;
						if (aTanProcParams.TanFormat == 1)
							aCredential.Options |= FinCredentialFlags.SecretNumeric;
								
						DialogResult nDialogRes = m_aCredentialManager.GetCredential(m_aDocket as Form, aCredential);
						if (nDialogRes != DialogResult.OK)
						{
							_TermDialog();
							return FinOnlineBankingResult.Cancelled;
						}

						string sTanOfNewList = aCredential.SecretValue;
						
						// Send a TAN order to confirm with the new TAN
						FinTan aTan = aTanBuilder.Build(aTanProcParams, aOrder, 2, m_aTan.TanInfo, false);
						
						m_aDocket.Append(FinDocketIcon.SendRecv, "Neue TAN wird gesendet...");
						FinMessage aMessage = m_aDialog.ExecuteOrder(aTan, sTanOfNewList);
						_AppendMessageResponse(aMessage);
					}

					// Success is read again from aOrder after the second step, since that step can
					// change it.
					nRes = aOrder.Success ? FinOnlineBankingResult.Success : FinOnlineBankingResult.Failed;
				}
			}

			_TermDialog();

			return nRes;
		}

		/// <summary>
		/// Lifts a PIN block in its own standard dialog. An unsupported order returns Failed
		/// without contacting the bank, and SendOrder decides whether a TAN is asked for.
		/// </summary>
		private FinOnlineBankingResult _RevokePinBlock(FinContact aContact)
		{
			FinRevokePinBlockBuilder aRevokePinBlockBuilder = new FinRevokePinBlockBuilder(aContact);
			if (!aRevokePinBlockBuilder.IsSupported)
				return FinOnlineBankingResult.Failed;

			m_aDocket.Append(FinDocketIcon.SendRecv, "PIN-Sperre aufheben...");

			FinMessageResult nInitMsgResult;
			FinOnlineBankingResult nRes = _BeginDialog(null, FinDialogType.Standard, out nInitMsgResult);
			if (nRes != FinOnlineBankingResult.Success)
				return nRes;

			// Build the order
			FinOrder aOrder = aRevokePinBlockBuilder.Build();

			// Send the order
			nRes = SendOrder(aOrder, aRevokePinBlockBuilder.TanRequired);

			// cleanup
			_TermDialog();

			return nRes;
		}

		/// <summary>
		/// Asks for the ATC and TAN first, so cancelling costs no bank traffic, then opens a
		/// standard dialog and sends the sync order. Card number and card sequence number are added
		/// only when the builder requires them.
		/// </summary>
		private FinOnlineBankingResult _TanGeneratorSync(FinContact aContact)
		{
			FinTanGeneratorSyncBuilder aTanGenSyncBuilder = new FinTanGeneratorSyncBuilder(aContact);
			if (!aTanGenSyncBuilder.IsSupported)
				return FinOnlineBankingResult.Failed;

			int nAtc;
			string sTan;

			FinCredential aCredential = new FinCredential();
			aCredential.Heading = "TAN-Generator synchronisieren";
			aCredential.Prompt =
				"Für die Synchronisierung werden der ATC (Application Transaction Counter) und die zugehörige TAN benötigt. Halten Sie dazu die TAN-Taste am Gerät für min. 3 Sekunden gedrückt. Drücken Sie dann die TAN-Taste erneut.";
			aCredential.InputLabel = "ATC:";
			aCredential.SecretLabel = "TAN:";
			aCredential.Options =
				FinCredentialFlags.Input | FinCredentialFlags.InputNumeric |
				FinCredentialFlags.Secret;
			DialogResult nDialogRes = m_aCredentialManager.GetCredential(m_aDocket as Form, aCredential);
			if (nDialogRes != DialogResult.OK)
				return FinOnlineBankingResult.Cancelled;
			
			// Text that is not a number becomes -1, so such an ATC ends in Failed before any
			// dialog is opened.
			nAtc = FinUtil.TryParseInt32(aCredential.InputValue, -1);
			sTan = aCredential.SecretValue;
			
			if (nAtc < 0)
				return FinOnlineBankingResult.Failed;

			m_aDocket.Append(FinDocketIcon.SendRecv, "TAN-Generator synchronisieren...");
			FinMessageResult nInitMsgResult;
			FinOnlineBankingResult nRes = _BeginDialog(null, FinDialogType.Standard, out nInitMsgResult);
			if (nRes != FinOnlineBankingResult.Success)
				return nRes;

			string sCardNumber = null;
			string sCardSequenceNumber = null;
			
			if (aTanGenSyncBuilder.CardNumberReqd || aTanGenSyncBuilder.CardSequenceNumberReqd)
			{
				// The TAN media list is fetched inside this dialog if it is not cached, and the
				// first active medium of class "G" supplies the card data.
				if (m_vTanMedias == null)
					_TanMediaList(aContact);
				if (m_vTanMedias == null)
					return FinOnlineBankingResult.Failed;
				
				// "G" is the TAN generator media class
				FinTanMedia aTanMedia = _FindFirstTanMedia(
					"G",
					FinTanMediaStatus.Active);
					
				if (aTanMedia == null)
					return FinOnlineBankingResult.Failed; // should never happen
					
				if (aTanGenSyncBuilder.CardNumberReqd)
					sCardNumber = aTanMedia.CardNumber;
				if (aTanGenSyncBuilder.CardSequenceNumberReqd)
					sCardSequenceNumber = aTanMedia.CardSequenceNumber;

				if ((aTanGenSyncBuilder.CardNumberReqd && sCardNumber == null) ||
					(aTanGenSyncBuilder.CardSequenceNumberReqd && sCardSequenceNumber == null))
					return FinOnlineBankingResult.Failed; // should never happen
			}
			
			FinOrder aOrder = aTanGenSyncBuilder.Build(nAtc, sTan, sCardNumber, sCardSequenceNumber);
			nRes = SendOrder(aOrder, aTanGenSyncBuilder.TanRequired);

			_TermDialog();

			return nRes;
		}

		/// <summary>
		/// Logs a message's statuses. Message-level statuses are logged except the three codes
		/// below; orphan status segments only from code 3000 up; and each order's segment from that
		/// order's own threshold up.
		/// </summary>
		private void _AppendMessageResponse(FinMessage aMessage)
		{
			FinStatusSegment aStatusSegment = aMessage.StatusSegment;
			if (aStatusSegment != null)
			{
				foreach (FinStatus aStatus in aStatusSegment)
				{
					int nStatusCode = aStatus.Code;
					switch (nStatusCode)
					{
					case 1060: // Max. number of TANs reached.
					case 3060: // Bank sent back a warning as result of the message
					case 9050: // Bank sent back an error as result of the message
						// Are handled all along
						break;
					default:
						// Also see _AppendStatusSegment
						m_aDocket.Append(_GetIconForStatusCode(nStatusCode), aStatus.ToString());
						break;
					}
				}
			}

			// With a threshold of 3000 an orphan status 20 is skipped, while 3920 is shown with
			// the Info icon.
			foreach (FinStatusSegment aOrphanStatSeg in aMessage.OrphanStatusSegments)
				_AppendStatusSegment(aOrphanStatSeg, null, 3000);
				
			foreach (FinOrder aOrder in aMessage.Orders)
			{
				if (aOrder.StatusSegment != null)
					_AppendStatusSegment(aOrder.StatusSegment, aOrder.OrderType, aOrder.StatusThreshold);
			}
		}
		
		/// <summary>
		/// Logs the statuses at or above nThreshold after filters per order type: "HKVVB" drops
		/// codes below 100, 3050 and 3920, "HKIDN" drops codes below 100 and 3920, and "HKISA"
		/// drops codes below 100. Other order types, including null, are not filtered. For example,
		/// under "HKIDN" with threshold 0, code 20 is dropped and 3010 is shown as Info.
		/// </summary>
		private void _AppendStatusSegment(FinStatusSegment aStatusSegment, string sOrderType, int nThreshold)
		{
			foreach (FinStatus aStatus in aStatusSegment)
			{
				int nStatusCode = aStatus.Code;
				if (sOrderType == "HKVVB")
				{
					if (aStatus.Code < 100 || aStatus.Code == 3050)
						continue;
					if (aStatus.Code == 3920) // The response given is only partial
						continue;
				}
				else
				if (sOrderType == "HKIDN")
				{
					if (aStatus.Code < 100)
						continue;
					if (aStatus.Code == 3920) // The response given is only partial
						continue;
				}
				else
				if (sOrderType == "HKISA")
				{
					if (aStatus.Code < 100)
						continue;
				}
				if (nStatusCode >= nThreshold)
					m_aDocket.Append(_GetIconForStatusCode(nStatusCode), aStatus.ToString());
			}
		}

		/// <summary>
		/// For each bank notice, element (2,1) is logged as it is and element (3,1) is wrapped by
		/// SwiftTextLines into lines of 80 columns before logging.
		/// </summary>
		private void _AppendBankNotices()
		{
			foreach (FinSegment aBankNotice in m_aDialog.BankNotices)
			{
				string sBankNotice = aBankNotice.GetStringElement(2, 1);
				_AppendBankNoticeString(sBankNotice);
				
				SwiftTextLines aTextLines = new SwiftTextLines(aBankNotice.GetStringElement(3, 1),
					Environment.NewLine, 80, true);
				for (int i=0; i<aTextLines.Count; i++)
				{
					_AppendBankNoticeString(aTextLines[i]);
				}
			}
		}
		
		/// <summary>
		/// Splitting on both CR and LF and skipping empty pieces keeps a CRLF pair from producing
		/// blank docket lines; null or empty input logs nothing.
		/// </summary>
		private void _AppendBankNoticeString(string sBankNotice)
		{
			if (sBankNotice != null && sBankNotice != "")
			{
				string[] vLines = sBankNotice.Split('\r', '\n');
				foreach (string sLine in vLines)
				{
					if (sLine != null && sLine != "")
						m_aDocket.Append(FinDocketIcon.Info, sLine);
				}
			}
		}

		/// <summary>
		/// Codes from 9000 up get Error, codes from 1000 to 8999 get Info and lower codes get
		/// Success; for example 3920 gives Info and 20 gives Success.
		/// </summary>
		private static FinDocketIcon _GetIconForStatusCode(int nStatusCode)
		{
			FinDocketIcon nIcon;
			if (nStatusCode >= 9000)
				nIcon = FinDocketIcon.Error;
			else
			if (nStatusCode >= 1000)
				nIcon = FinDocketIcon.Info;
			else
				nIcon = FinDocketIcon.Success;
			return nIcon;
		}

		/// <summary>
		/// Fetches the TAN media list on first use in the session. No media logs an error and
		/// returns null, a single medium is returned without asking, and several media go to the
		/// TAN media form; a null form returns null.
		/// </summary>
		private FinTanMedia _ChooseTanMedia(FinContact aContact)
		{
			if (m_vTanMedias == null)
				_TanMediaList(aContact);
			
			if (m_vTanMedias == null || m_vTanMedias.Length == 0)
			{
				m_aDocket.Append(FinDocketIcon.Error, "Kein TAN-Medium gefunden!");
				return null;
			}
			else if (m_vTanMedias.Length == 1)
			{
				// Found exactly one
				return m_vTanMedias[0];
			}
			else
			{
				if (m_aTanMediaForm == null)
					return null; // cancelled

				return m_aTanMediaForm.GetTanMedia(
					m_aDocket as Form, aContact, m_vTanMedias);
			}
		}

		/// <summary>
		/// Clears the cache first, so a failed or unsupported query leaves m_vTanMedias null and
		/// later callers see no media. The query runs on the current dialog without a TAN.
		/// </summary>
		private FinOnlineBankingResult _TanMediaList(FinContact aContact)
		{
			m_vTanMedias = null;
			FinTanMediaListBuilder aTanMediaListBuilder = new FinTanMediaListBuilder(aContact);
			if (!aTanMediaListBuilder.IsSupported)
				return FinOnlineBankingResult.Failed;

			FinTanMediaList aOrder = aTanMediaListBuilder.Build(FinTanMediaType.All);
			FinOnlineBankingResult nRes = SendOrder(aOrder, false);
			if (nRes == FinOnlineBankingResult.Success)
				m_vTanMedias = aOrder.TanMedias;
			return nRes;
		}
		
		/// <summary>
		/// A null class or a zero status matches any medium; the first match in list order is
		/// returned, or null when the list is not loaded.
		/// </summary>
		private FinTanMedia _FindFirstTanMedia(string sTanMediaClass, FinTanMediaStatus nStatus)
		{
			if (m_vTanMedias == null)
				return null;
				
			foreach (FinTanMedia aTanMedium in m_vTanMedias)
			{
				if (sTanMediaClass == null || aTanMedium.TanMediaClass == sTanMediaClass)
				{
					if (nStatus == 0 || aTanMedium.TanMediaStatus == nStatus)
					{
						return aTanMedium;
					}
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Lets the user choose one of the allowed TAN procedures and switches
		/// the contact to it if it differs from the old one.
		/// </summary>
		/// <returns>
		/// true if a different TAN procedure was chosen and set.
		/// false if no TAN procedures are available, if the user cancelled the
		///  selection, or if the chosen TAN procedure is the old one.
		/// </returns>
		private bool _ChooseTanProc(FinContact aContact, int nOldSecFunc)
		{
			FinTanProcInfo[] vTanProcInfo = FinTanProcInfo.GetAllowedTanProcs(aContact);
			if (vTanProcInfo == null || vTanProcInfo.Length == 0)
				return false; // No TAN procedures available
			
			FinTanProcInfo aTanProcInfo = null;
			if (vTanProcInfo.Length == 1)
				aTanProcInfo = vTanProcInfo[0]; // no choice
			else if (m_aTanProcForm == null)
				aTanProcInfo = vTanProcInfo[0];
			else
				aTanProcInfo = m_aTanProcForm.GetTanProc(m_aDocket as Form, aContact, vTanProcInfo);
				
			if (aTanProcInfo == null)
				return false; // cancelled
			
			// Choosing the procedure already in use counts as no change, which stops the caller's
			// retry loops.
			if (aTanProcInfo.SecurityFunction != nOldSecFunc)
			{
				_ChangeTanProc(aContact, aTanProcInfo.SecurityFunction);
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Sets the new security function on the contact and logs its name. For any function other
		/// than 999 the TanProcedure is also set from the matching process parameters; when the
		/// builder or parameters are not available, TanProcedure stays unchanged and an unknown
		/// procedure is logged.
		/// </summary>
		private void _ChangeTanProc(FinContact aContact, int nNewSecFunc)
		{
			m_aDocket.Append(FinDocketIcon.Info, "Das TAN-Verfahren wird umgestellt:");
			aContact.SecurityFunction = nNewSecFunc;

			if (nNewSecFunc == 999)
			{
				// Simple TAN-List
				m_aDocket.Append(FinDocketIcon.Info, "Einfache TAN-Liste");
			}
			else
			{
				FinTanBuilder aTanBuilder = aContact.TanBuilder;
				if (aTanBuilder != null && aTanBuilder.IsSupported)
				{
					FinTanProcessParameters aTanProcParams =
						aTanBuilder.FindTanProcessParameters(nNewSecFunc);
					if (aTanProcParams != null)
					{
						aContact.TanProcedure = aTanProcParams.TechnicalIdentification;
						m_aDocket.Append(FinDocketIcon.Info, aTanProcParams.Name);
						return;
					}
				}
				
				// No TAN-Builder available or right TAN-process not found
				m_aDocket.Append(FinDocketIcon.Info, "Unbekanntes TAN-Verfahren");
			}
		}
		
		#region String Resources

		/// <summary>
		/// Returns the user-facing text for an authentication result, worded per medium type.
		/// Success always gives null. The Void type distinguishes only bad and wrong passphrases,
		/// and any other media type gets one generic text.
		/// </summary>
		public static string GetAuthenticateResultMessage(
			FinAuthenticateResult nAuthRes, FinSecurityMediaType nMediaType)
		{
			string sMessage;
			if (nMediaType == FinSecurityMediaType.KeyFile)
			{
				switch (nAuthRes)
				{
				case FinAuthenticateResult.Success:
					sMessage = null;
					break;

				case FinAuthenticateResult.BadSecurityMediaID:
					sMessage = "Der angegebene Dateiname " +
						"der Schlüsseldatei ist ungültig!";
					break;
					
				case FinAuthenticateResult.NoSecurityMedia:
					sMessage = "Die Schlüsseldatei wurde nicht gefunden! " +
						"Bitte stellen Sie sicher, dass der Datenträger auf dem die "+
						"Schlüsseldatei gespeichert ist, korrekt eingelegt ist.";
					break;
					
				case FinAuthenticateResult.WrongSecurityMedia:
					sMessage = "Falsche Schlüsseldatei!";
					break;
					
				case FinAuthenticateResult.WrongPassphrase:
				case FinAuthenticateResult.WrongPassphraseOneTryLeft:
				case FinAuthenticateResult.WrongPassphraseTwoTriesLeft:
				case FinAuthenticateResult.WrongPassphraseThreeTriesLeft:
				case FinAuthenticateResult.WrongPassphraseNoTriesLeft:
					sMessage = "Das eingegebene Passwort " +
						"der Schlüsseldatei ist falsch!";
					break;

				case FinAuthenticateResult.MediaBlocked:
					sMessage = "Die Schlüsseldatei ist gesperrt!";
					break;
					
				case FinAuthenticateResult.NoPassphrase:
					sMessage = "Für die Schlüsseldatei wurde noch kein Passwort vergeben!";
					break;

				case FinAuthenticateResult.BadPassphrase:
					sMessage = "Das eingegebene Passwort ist ungültig!";
					break;

				default:
					sMessage = "Fehler bei der Authentifizierung " +
						"der Schlüsseldatei!";
					break;
				}
			}
			else
			if (nMediaType == FinSecurityMediaType.SmartCard)
			{
				switch (nAuthRes)
				{
				case FinAuthenticateResult.Success:
					sMessage = null;
					break;

				case FinAuthenticateResult.BadSecurityMediaID:
					sMessage = "Die Angaben für die Chipkarte sind ungültig!";
					break;
					
				case FinAuthenticateResult.NoSecurityMedia:
					sMessage = "Die erforderliche Chipkarte wurde nicht gefunden! " +
						"Bitte stellen Sie sicher, dass die Chipkarte korrekt eingelegt ist, "+
						"und der Chipkartenleser ordnungsgemäß funktioniert.";
					break;
					
				case FinAuthenticateResult.WrongSecurityMedia:
					sMessage = "Die eingelegte Chipkarte ist nicht die angeforderte Chipkarte!";
					break;
					
				case FinAuthenticateResult.WrongPassphrase:
					sMessage = "Die eingegebene Chipkarten-PIN ist falsch!";
					break;
					
				case FinAuthenticateResult.WrongPassphraseNoTriesLeft:
					sMessage = "Die eingegebene Chipkarten-PIN ist falsch! " +
						"Die Chipkarte wurde wegen zu vieler Fehlversuche gesperrt. "+
						"Bitte wenden Sie sich an das kartenherausgebende Kreditinstitut.";
					break;

				case FinAuthenticateResult.WrongPassphraseOneTryLeft:
					sMessage = "Die eingegebene Chipkarten-PIN ist falsch! " +
						"Sie haben nur noch einen Versuch bevor die Chipkarte gesperrt wird.";
					break;
					
				case FinAuthenticateResult.WrongPassphraseTwoTriesLeft:
					sMessage = "Die eingegebene Chipkarten-PIN ist falsch! " +
						"Sie haben noch zwei Versuche bevor die Chipkarte gesperrt wird.";
					break;
					
				case FinAuthenticateResult.WrongPassphraseThreeTriesLeft:
					sMessage = "Die eingegebene Chipkarten-PIN ist falsch! " +
						"Sie haben noch drei Versuche bevor die Chipkarte gesperrt wird.";
					break;

				case FinAuthenticateResult.MediaBlocked:
					sMessage = "Die Chipkarte ist gesperrt! " +
						"Bitte wenden Sie sich an das kartenherausgebende Kreditinstitut.";
					break;
					
				case FinAuthenticateResult.NoPassphrase:
					sMessage = "Für die Chipkarte wurde noch keine PIN vergeben! " +
						"Bitte initialisieren Sie zuerst die Chipkarte mit einer PIN.";
					break;

				case FinAuthenticateResult.BadPassphrase:
					sMessage = "Die eingebene Chipkarten-PIN ist ungültig!";
					break;

				case FinAuthenticateResult.InitPassphraseFailed:
					sMessage = "Die Chipkarten-PIN konnte nicht gesetzt werden!";
					break;
					
				case FinAuthenticateResult.Cancelled:
					sMessage = "Die PIN-Eingabe wurde abgebrochen!";
					break;
					
				default:
					sMessage = "Fehler bei der Authentifizierung der Chipkarte!";
					break;
				}
			}
			else
			if (nMediaType == FinSecurityMediaType.Certgate)
			{
				switch (nAuthRes)
				{
				case FinAuthenticateResult.Success:
					sMessage = null;
					break;

				case FinAuthenticateResult.NoSecurityMedia:
					sMessage = "Die erforderliche Certgate Smart Card microSD wurde nicht gefunden! " +
						"Bitte stellen Sie sicher, dass die Karte korrekt eingelegt ist, "+
						"und der Kartenleser ordnungsgemäß funktioniert.";
					break;
					
				case FinAuthenticateResult.WrongSecurityMedia:
					sMessage = "Die eingelegte Certgate Smart Card microSD ist nicht die angeforderte Karte!";
					break;
					
				case FinAuthenticateResult.WrongPassphrase:
					sMessage = "Die eingegebene PIN ist falsch!";
					break;
					
				case FinAuthenticateResult.WrongPassphraseNoTriesLeft:
					sMessage = "Die eingegebene PIN ist falsch! " +
						"Die Karte wurde wegen zu vieler Fehlversuche gesperrt.";
					break;

				case FinAuthenticateResult.WrongPassphraseOneTryLeft:
					sMessage = "Die eingegebene PIN ist falsch! " +
						"Sie haben nur noch einen Versuch bevor die Karte gesperrt wird.";
					break;
					
				case FinAuthenticateResult.WrongPassphraseTwoTriesLeft:
					sMessage = "Die eingegebene PIN ist falsch! " +
						"Sie haben noch zwei Versuche bevor die Karte gesperrt wird.";
					break;
					
				case FinAuthenticateResult.WrongPassphraseThreeTriesLeft:
					sMessage = "Die eingegebene PIN ist falsch! " +
						"Sie haben noch drei Versuche bevor die Karte gesperrt wird.";
					break;

				case FinAuthenticateResult.MediaBlocked:
					sMessage = "Die Certgate Smart Card microSD ist gesperrt!";
					break;
					
				case FinAuthenticateResult.BadPassphrase:
					sMessage = "Die eingebene PIN ist ungültig!";
					break;
					
				case FinAuthenticateResult.Cancelled:
					sMessage = "Die PIN-Eingabe wurde abgebrochen!";
					break;
					
				default:
					sMessage = "Fehler bei der Authentifizierung der Certgate Smart Card microSD!";
					break;
				}
			}
			else
			if (nMediaType == FinSecurityMediaType.Void)
			{
				switch (nAuthRes)
				{
				case FinAuthenticateResult.BadPassphrase:
					sMessage = "Das eingegebene Schlüsselpasswort ist ungültig!";
					break;

				case FinAuthenticateResult.WrongPassphrase:
					sMessage = "Das eingegebene Schlüsselpasswort ist falsch!";
					break;

				case FinAuthenticateResult.Success:
					sMessage = null;
					break;
					
				default:
					sMessage = "Fehler bei der Authentifizierung des Schlüsselpassworts!";
					break;
				}
			}
			else
			{
				switch (nAuthRes)
				{
				default:
					sMessage = "Fehler bei der Authentifizierung!";
					break;
				}
			}
			return sMessage;
		}

		/// <summary>
		/// Maps a communication failure code to a user message; for ProtocolError the status of an
		/// inner WebException is added when there is one.
		/// </summary>
		public static string GetCommErrorMessage(FinCommServiceException xCommService)
		{
			string sMessage;
			switch (xCommService.Code)
			{
			case FinCommServiceExceptionCode.BadCommAddress:
			case FinCommServiceExceptionCode.BadCommAddressSuffix:
				sMessage = "Ungültige Kommunikationsadressangabe.";
				break;
			case FinCommServiceExceptionCode.ConnectFailure:
				sMessage = "Verbindung zur Bank nicht möglich.";
				break;
			case FinCommServiceExceptionCode.ConnectionClosed:
				sMessage = "Verbindung durch Bank getrennt.";
				break;
			case FinCommServiceExceptionCode.ProtocolError:
				WebException ex = null;
				if (xCommService.InnerException != null)
					ex = xCommService.InnerException as WebException;
				if (ex != null)
					sMessage = String.Format("Datenübertragungsfehler {0}!", 
						ex.Status.ToString());
				else
					sMessage = "Datenübertragungsfehler!";
				break;
			case FinCommServiceExceptionCode.Timeout:
				sMessage = "Bank antwortet nicht!";
				break;
			default:
				sMessage = "Unbekannter Datenübertragungsfehler.";
				break;
			}
			return sMessage;
		}

		/// <summary>
		/// Maps a security failure code to a user message, with a generic text for any code not
		/// listed.
		/// </summary>
		public static string GetSecurityErrorMessage(FinSecurityException xSecurity)
		{
			string sMessage;
			switch (xSecurity.Code)
			{
			case FinSecurityExceptionCode.BadSessionKey:
			case FinSecurityExceptionCode.DecryptFailure:
				sMessage = "Banknachricht kann nicht entschlüsselt werden.";
				break;
			case FinSecurityExceptionCode.SignatureVerifyFailure:
				sMessage = "Banksignatur ungültig.";
				break;
			case FinSecurityExceptionCode.BrokenKeyFile:
				sMessage = "Fehlerhafte Schlüsseldatei.";
				break;
			case FinSecurityExceptionCode.IncompleteSecurityMedia:
				sMessage = "Sicherheitsmedium unvollständig.";
				break;
			case FinSecurityExceptionCode.SmartCardFailure:
				sMessage = "Chipkartenfehler.";
				break;
			default:
				sMessage = "Unbekannter Sicherheitsfehler.";
				break;
			}
			return sMessage;
		}

		#endregion

		#region User Interface

		/// <summary>
		/// Called once by each _CreateDialog, so every session gets a fresh credential manager
		/// built on m_aCredentialForm; a subclass can override it to supply its own.
		/// </summary>
		protected virtual FinCredentialManager OnCreateCredentialManager(FinContact aContact)
		{
			return new FinCredentialManager(m_aCredentialForm, aContact);
		}

		#endregion
		
		/// <summary>
		/// Required sink for all progress and error lines. It is also passed as the owner window
		/// via "as Form", which gives null when the docket is not a Form.
		/// </summary>
		private IFinDocket m_aDocket;
		// optional: uses FinCredentialForm as the default UI, if none is specified
		private IFinCredentialForm m_aCredentialForm;
		// optional: uses FinTanProcForm as the default UI, if none is specified
		private IFinTanProcForm m_aTanProcForm;
		/// <summary>
		/// Used only when several TAN media need a choice; null makes that choice return null.
		/// </summary>
		private IFinTanMediaForm m_aTanMediaForm;
		/// <summary>
		/// Exists only during a session: set by _CreateDialog and cleared by _DisposeDialog or a
		/// failed _CreateDialog.
		/// </summary>
		private FinCredentialManager m_aCredentialManager;
		/// <summary>
		/// The open FinDialog; while it is non-null every public entry point that checks it throws.
		/// </summary>
		private FinDialog m_aDialog;
		/// <summary>
		/// Last TAN segment built by the indexed-TAN path; reset at the start of each SendOrder and
		/// read by _TanListEnable.
		/// </summary>
		private FinTan m_aTan;
		/// <summary>
		/// Set by _InitDialog and cleared only after a successful PIN change.
		/// </summary>
		private bool m_fMustChangePin;
		/// <summary>
		/// True only when _CreateDialog authenticated the medium, so that _DisposeDialog releases
		/// the contact exactly once.
		/// </summary>
		private bool m_fMustReleaseContact;
		/// <summary>
		/// TAN media list cached for the current session; cleared by _DisposeDialog and by each new
		/// fetch.
		/// </summary>
		private FinTanMedia[] m_vTanMedias;
	}
}
