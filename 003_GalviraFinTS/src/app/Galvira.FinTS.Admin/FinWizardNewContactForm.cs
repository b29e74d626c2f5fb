using System;
using System.Windows.Forms;

using Galvira.FinTS;
using Galvira.FinTS.Banks;

namespace Galvira.FinTS.Admin
{
	/// <summary>
	/// Summary description for FinWizardNewContactForm.
	/// </summary>

	internal class FinWizardNewContactForm : FinWizardForm
	{
		/// <summary>
		/// The public key file name, if applicable
		/// </summary>
		internal string KeyFileName;

		/// <summary>
		/// The user name, if applicable
		/// </summary>

		internal string UserName;

		/// <summary>
		/// Set if secure PIN entry requested
		/// </summary>
		internal bool EnableSecurePinEntry;

		/// <summary>
		/// The contact index on the media, or -1
		/// </summary>
		internal int ContactIndex;

		/// <summary>
		/// Set if the contact has changed
		/// </summary>
		internal bool ContactChanged;

		/// <summary>
		/// Set if an initialization letter is required
		/// </summary>
		internal bool IniWait;

		/// <summary>
		/// Set if in "expert mode", i.e. skip most of
		/// the discovered information
		/// </summary>
		internal bool ExpertMode;

		internal
		FinWizardNewContactForm(FinAdmin aAdmin) : base(aAdmin, "Neuer Bankkontakt...")
		{
		}

		//------------------------------------------------------------------

		internal new DialogResult
		ShowDialog()
		{
			// Clear every result field so a reused form starts from scratch. ShowDialog is hidden
			// with new, not overridden, so this reset runs only when the call goes through a
			// FinWizardNewContactForm reference.
			KeyFileName = null;
			UserName = null;
			EnableSecurePinEntry = false;
			ContactIndex = -1;
			ContactChanged = false;
			IniWait = false;
			ExpertMode = false;
			return base.ShowDialog();
		}

		//------------------------------------------------------------------

		protected override FinWizardPanel
		OnCreateWizardPanel(int nState)
		{
			// States without a case, such as Null, yield a null panel.
			FinWizardPanel	aPanel = null;
			switch( (FinWizardState)nState ) {
				case FinWizardState.SelectSecurityMedia:
					aPanel = new FinWizardSelectSecurityMedia();
					break;
				case FinWizardState.SelectSmartCard:
					aPanel = new FinWizardSelectSmartCard();
					break;
				case FinWizardState.SelectCertgate:
					aPanel = new FinWizardSelectCertgate();
					break;
				case FinWizardState.SelectKeyFile:
					aPanel = new FinWizardSelectKeyFile();
					break;
				case FinWizardState.Passphrase:
					aPanel = new FinWizardPassphrase();
					break;
				case FinWizardState.SelectContactIndex:
					aPanel = new FinWizardSelectContactIndex();
					break;
				case FinWizardState.SelectBankCode:
					aPanel = new FinWizardSelectBankCode();
					break;
				case FinWizardState.SelectUser:
					aPanel = new FinWizardSelectUser();
					break;
				case FinWizardState.SelectCommAddress:
					aPanel = new FinWizardSelectCommAddress();
					break;
				case FinWizardState.SelectVersion:
					aPanel = new FinWizardSelectVersion();
					break;
				case FinWizardState.SelectTanProc:
					aPanel = new FinWizardSelectTanProc();
					break;
				case FinWizardState.InitBankKeys:
					aPanel = new FinWizardInitBankKeys();
					break;
				case FinWizardState.InitUserKeys:
					aPanel = new FinWizardInitUserKeys();
					break;
				case FinWizardState.Finish:
					aPanel = new FinWizardFinish();
					break;
			}
			return aPanel;
		}

		//------------------------------------------------------------------

		protected override int OnDetermineNextState(int nState, ref bool fNeverComeBack)
		{
			// Finish and any state not listed below map to Null.
			FinWizardState		nNextState = FinWizardState.Null;
			switch( (FinWizardState)nState ) {
				case FinWizardState.Null:
					nNextState = FinWizardState.SelectSecurityMedia;
					break;
				case FinWizardState.SelectKeyFile:
					nNextState = FinWizardState.Passphrase;
					break;
				case FinWizardState.SelectSmartCard:
				case FinWizardState.SelectCertgate:
				case FinWizardState.Passphrase:
				{
					// Media with several contact slots let the user pick one. A single slot is
					// loaded directly as index 0. A capacity of zero gets a fresh contact with
					// index -1 that carries the user name entered earlier.
					int		nCapacity = SecMedia.ContactCapacity;
					if( nCapacity > 1 ) {
						nNextState = FinWizardState.SelectContactIndex;
					} else if( nCapacity == 1 ) {
						ContactIndex = 0;
						Contact = SecMedia.ObtainContact(0);
						// A contact just read from the media counts as unchanged until a later
						// step alters it.
						ContactChanged = false;
						nNextState = FinWizardState.SelectBankCode;
					} else {
						ContactIndex = -1;
						Contact = SecMedia.CreateContact();
						Contact["UserName"] = UserName;
						ContactChanged = false;
						nNextState = FinWizardState.SelectBankCode;
					}
					break;
				}
				case FinWizardState.SelectContactIndex:
					nNextState = FinWizardState.SelectBankCode;
					break;
				case FinWizardState.SelectBankCode:
					nNextState = FinWizardState.SelectUser;
					break;
				case FinWizardState.SelectUser:
				{
					// When the address page is skipped, fall through to the version decision as if
					// that page had been completed. The next goto does the same for the version
					// page.
					if( _ShallDoCommAddress() ) {
						nNextState = FinWizardState.SelectCommAddress;
						break;
					}
					goto case FinWizardState.SelectCommAddress;
				}
				case FinWizardState.SelectCommAddress:
				{
					if( _ShallDoVersion() ) {
						nNextState = FinWizardState.SelectVersion;
						break;
					}
					goto case FinWizardState.SelectVersion;
				}
				case FinWizardState.SelectVersion:
				{
					// The _ShallDo checks above may have filled in address, filter or versions and
					// set ContactChanged. The contact is therefore stored here, before any key
					// page runs, and only on media that can store contacts.
					if( ContactChanged ) {
						if( SecMedia != null &&
						        (SecMedia.Capabilities & FinSecurityMediaCaps.CanStoreContact) != 0 ) {
							try {
								SecMedia.StoreContact(ContactIndex, Contact);
							} catch(FinSecurityException) {
								// We catch this in case the user is using a read-only
								// card to access a second bank, but we let all other
								// exceptions pass...
							}
							// Cleared even when the store was refused, so the write is not retried
							// on a later pass.
							ContactChanged = false;
						}
					}
					if( Contact.IsRDH ) {
						if( _ShallDoBankKeys() ) {
							nNextState = FinWizardState.InitBankKeys;
						} else if( _ShallDoUserKeys() ) {
							nNextState = FinWizardState.InitUserKeys;
							fNeverComeBack = true;
						} else {
							nNextState = FinWizardState.Finish;
						}
					} else if( Contact.IsPinTan ) {
						if( _ShallDoTanProc() ) {
							nNextState = FinWizardState.SelectTanProc;
						} else {
							nNextState = FinWizardState.Finish;
						}
					} else {
						nNextState = FinWizardState.Finish;
					}
					break;
				}
				case FinWizardState.SelectTanProc:
					// A TAN procedure with a bank signature also needs the bank keys page.
					if( Contact.TanBankSignature ) {
						nNextState = FinWizardState.InitBankKeys;
					} else {
						nNextState = FinWizardState.Finish;
					}
					break;
				case FinWizardState.InitBankKeys:
					// PIN/TAN contacts reach this state only through SelectTanProc and never go on
					// to user keys.
					if( Contact.IsPinTan ) {
						nNextState = FinWizardState.Finish;
					} else if( _ShallDoUserKeys() ) {
						nNextState = FinWizardState.InitUserKeys;
						fNeverComeBack = true;
					} else {
						nNextState = FinWizardState.Finish;
					}
					break;
				case FinWizardState.InitUserKeys:
					nNextState = FinWizardState.Finish;
					break;
				case FinWizardState.Finish:
					break;
			}
			return (int)nNextState;
		}

		//==================================================================
		// PRIVATE METHODS
		//==================================================================

		/// <summary>
		/// Answers if the client shall do the communication address selection
		/// phase, because the BPD has something interesting to tell us.
		/// </summary>

		private bool
		_ShallDoCommAddress()
		{
			// Expert mode or missing server information always shows the page. Otherwise the
			// method returns false when a suggestion was applied automatically or nothing differs,
			// and true when the saved address conflicts with the server's.
			if( ExpertMode || ServerInfo == null ) {
				return true;
			}
			FinCommService	nCurrCommService = Contact.CommService;
			string			sCurrCommAddress = Contact.CommAddress;
			string			sCurrCommFilterFunc = Contact.FilterFunction;

			FinCommService	nSuggCommService;
			string			sSuggCommAddress;
			string			sSuggCommFilterFunc;
			// PIN/TAN uses HTTPS with the MIM filter, the name FinFilterBase64 registers. Other
			// methods use TCP/IP with no filter.
			if( Contact.IsPinTan ) {
				nSuggCommService = FinCommService.Https;
				sSuggCommAddress = ServerInfo.HttpCommAddress;
				sSuggCommFilterFunc = "MIM";
			} else {
				nSuggCommService = FinCommService.TcpIp;
				sSuggCommAddress = ServerInfo.TcpCommAddress;
				sSuggCommFilterFunc = null;
			}

			// With no saved address, adopt the server's suggestion silently if there is one, else
			// ask the user.
			if( nCurrCommService == FinCommService.Null ||
			        sCurrCommAddress == null ||
			        sCurrCommAddress == string.Empty ) {
				if( sSuggCommAddress == null || sSuggCommAddress == string.Empty ) {
					// Nothing noteworthy
					return true;
				} else {
					// Make a suggestion for this banking method
					Contact.SetCommService(nSuggCommService, sSuggCommAddress, null);
					Contact.SetFilterFunction(sSuggCommFilterFunc);
					ContactChanged = true;
					return false;
				}
			} else {
				// A saved address is kept when the server suggests none. The page is shown only
				// when service, address or filter differ from the suggestion.
				if( sSuggCommAddress == null || sSuggCommAddress == string.Empty ) {
					// Nothing noteworthy
					return false;
				}
				if( nCurrCommService == nSuggCommService &&
				        sCurrCommAddress == sSuggCommAddress &&
				        sCurrCommFilterFunc == sSuggCommFilterFunc ) {
					// Nothing noteworthy
					return false;
				}
				return true;
			}
		}

		//------------------------------------------------------------------

		/// <summary>
		/// Answers if the client shall do the FinTS version and "security algorithm"
		/// version selection phase, because the BPD has something interesting to
		/// tell us.
		/// </summary>

		private bool
		_ShallDoVersion()
		{
			// Outside expert mode this fills missing versions from the server data and never shows
			// the page. Any fill-in marks the contact changed, so SelectVersion stores it.
			if( ExpertMode || ServerInfo == null ) {
				return true;
			}
			if( !Contact.HaveFinTSVersion ) {
				Contact.FinTSVersion = ServerInfo.Version;
				ContactChanged = true;
			}
			if( !Contact.HaveSecurityProcVersion ) {
				if( Contact.IsRDH ) {
					// Try to avoid the selection screen by seeing if the chosen
					// or suggested version is possible and uninteresting
					Contact.SecurityProcVersion = FinAdminUtil.ChooseRdhVersion(Contact, Contact.FinTSVersion, SecMedia, ServerInfo);
				} else if( Contact.IsDDV ) {
					Contact.SecurityProcVersion = 1;
				}
				ContactChanged = true;
			}
			return false;
		}

		//------------------------------------------------------------------

		/// <summary>
		/// Answers if the client shall do the two-step TAN procedure selection,
		/// because the BPD has some TAN procedures. Will chose the only procedure
		/// if there is only one.
		/// </summary>

		private bool
		_ShallDoTanProc() {
			if( SecMedia != null ) {
				// Two-step TAN is never for cards
				return false;
			}
			if( ServerInfo == null ) {
				// Unspecified banking service, let user select
				return false;
			}
			if( (ServerInfo.Flags & FinBanksServerFlags.PIN2) == 0 ) {
				// Legacy TAN service, no relevance
				return false;
			}
			// One-step PIN/TAN (PIN1 flag) counts as one procedure beside the two-step ones.
			// Example: PIN1 plus one two-step procedure gives 2 and shows the page. PIN1 alone
			// gives 1 and selects one-step.
			int		nPinTanProcs = ((ServerInfo.Flags & FinBanksServerFlags.PIN1) == 0) ? 0 : 1;
			nPinTanProcs += ServerInfo.TanProcCount;
			if( nPinTanProcs > 1 ) {
				// There is a choice among TAN procedures
				return true;
			}
			if( nPinTanProcs == 0 ||
			        (ServerInfo.Flags & FinBanksServerFlags.PIN1) != 0 ) {
				// One-step TAN procedure
				Contact.TanProcedure = null;
				return false;
			}
			// There is only one TAN procedure
			FinTanProcInfo		aProc = ServerInfo.TanProcInfos[0];
			Contact.TanProcedure = aProc.TechnicalIdentification;
			return aProc.TanMediaNameReqd;
		}

		//------------------------------------------------------------------

		/// <summary>
		/// Answers if the client shall do the bank key initialization phase
		/// </summary>

		private bool
		_ShallDoBankKeys()
		{
			FinSecureKey	aCipherKey = Contact.GetBankKey(FinSecureKeyType.BankCipheringKey);
			FinSecureKey	aAuthKey = Contact.GetBankKey(FinSecureKeyType.BankAuthenticationKey);
			// Bank keys need setup unless the ciphering key exists, is active and its key number
			// equals the security procedure version. An authentication key may be absent, but if
			// present it must be active.
			if( aCipherKey == null ||
			        aCipherKey.KeyState != FinSecureKeyState.Active ||
			        aCipherKey.KeyNumber != Contact.SecurityProcVersion ||
			        (aAuthKey != null && aAuthKey.KeyState != FinSecureKeyState.Active) ) {
				return true;
			}
			return false;
		}

		//------------------------------------------------------------------

		/// <summary>
		/// Answers if the client shall do the user key initialization phase
		/// </summary>

		private bool
		_ShallDoUserKeys()
		{
			if( SecMedia == null ) {
				// Only cards have keys
				return false;
			}
			if( (SecMedia.Capabilities & FinSecurityMediaCaps.CanUpdateUserKeys) == 0 ) {
				// Can't do keys in this medium
				return false;
			}
			FinSecureKey	aCipherKey = SecMedia.ObtainKey(Contact, FinSecureKeyType.UserCipheringKey, 999, 999);
			FinSecureKey	aAuthKey = SecMedia.ObtainKey(Contact, FinSecureKeyType.UserAuthenticationKey, 999, 999);
			// Both user keys must be present and active to skip the page.
			if( aCipherKey == null || aCipherKey.KeyState != FinSecureKeyState.Active ||
			        aAuthKey == null || aAuthKey.KeyState != FinSecureKeyState.Active ) {
				return true;
			}
			return false;
		}

		//==================================================================
		// INTERNAL METHODS
		//==================================================================

		/// <summary>
		/// Intelligently suggest a FinTS version
		/// </summary>

		internal int
		SuggestFinTSVersion()
		{
			// Checks run in priority order: the user key length on the media, a fixed
			// communication address, the server's version, then a default of 220.
			if( SecMedia != null ) {
				FinSecureKey aKey = SecMedia.ObtainKey(Contact, FinSecureKeyType.UserCipheringKey, 999, 999);
				if( aKey != null && aKey.KeyLength >= 128 ) {
					// Key is really big, so it must be PKCS-1.5
					return 300;
				}
			}
			if( Contact.CommAddress == "203.0.113.124" ) {
				// A certgate address
				return 201;
			}
			if( ServerInfo != null ) {
				// We can still get it handed over on a silver platter
				return ServerInfo.Version;
			}
			return 220;
		}

		//------------------------------------------------------------------

		/// <summary>
		/// Intelligently suggest a security algorithm version.
		/// </summary>

		internal int
		SuggestSecProcVersion(int nFinTSVersion)
		{
			// Only RDH needs a computed choice. Other methods get fixed values, and a contact
			// matching no method gets 0.
			if( Contact.IsPinTan ) {
				return 0;
			}
			if( Contact.IsDDV ) {
				return 1;
			}
			if( Contact.IsRDH ) {
				return FinAdminUtil.ChooseRdhVersion(Contact, nFinTSVersion, SecMedia, ServerInfo);
			}
			return 0;
		}
	}
}
