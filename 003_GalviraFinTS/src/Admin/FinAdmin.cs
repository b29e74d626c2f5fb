using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using Galvira.FinTS;
using Galvira.FinTS.Online;
using Galvira.FinTS.Banks;

[assembly: InternalsVisibleTo("FinTS.Tests")]
[assembly: InternalsVisibleTo("SmartCard.Tests")]

namespace Galvira.FinTS.Admin
{
	/// <summary>
	/// Administration of HBCI/FinTS bank contacts: the jobs behind <see cref="FinAdminMainForm"/>
	/// and the wizards (new, edit, delete, import contacts, online administration jobs, key letters).
	/// </summary>
	public class FinAdmin
	{
		/// <summary>
		/// Creates the administration for a contact folder and a banks file.
		/// </summary>
		public FinAdmin(IFinContactFolder aContactFolder, FinBanksFile aBanksFile)
		{
			if (aContactFolder == null)
				throw new ArgumentNullException();
			m_aContactFolder = aContactFolder;
			m_aBanksFile = aBanksFile;
		}

		/// <summary>The folder holding the bank contacts.</summary>
		public IFinContactFolder ContactFolder
		{
			get { return m_aContactFolder; }
		}

		/// <summary>The banks file used for suggestions, may be null.</summary>
		public FinBanksFile BanksFile
		{
			get { return m_aBanksFile; }
		}

		/// <summary>Number of contacts in the contact folder.</summary>
		public int ContactCount
		{
			get
			{
				int nCount = 0;
				foreach (FinContact aContact in m_aContactFolder)
					nCount++;
				return nCount;
			}
		}

		/// <summary>Help provider of the administration windows.</summary>
		public HelpProvider HelpProvider
		{
			get { return m_aHelpProvider; }
			set { m_aHelpProvider = value; }
		}

		/// <summary>Default caption of the administration main window.</summary>
		public string DefaultCaption
		{
			get { return "HBCI/FinTS Bankkontakte"; }
		}

		/// <summary>
		/// Runs the new-contact wizard and adds the new contact to the folder.
		/// </summary>
		/// <returns>The new contact, null if the wizard was cancelled.</returns>
		public FinContact NewContact(Form aOwner, string sCaption)
		{
			using (FinWizardNewContactForm aWiz = new FinWizardNewContactForm(this))
			{
				if (aWiz.ShowDialog() != DialogResult.OK || aWiz.Contact == null)
					return null;
				FinContact aContact = aWiz.Contact;
				aWiz.Contact = null;
				m_aContactFolder.Add(aContact);
				return aContact;
			}
		}

		/// <summary>
		/// Lets the user edit the name, user, customer ID and communication address of a contact.
		/// </summary>
		public DialogResult EditContact(FinContact aContact, string sCaption)
		{
			if (aContact == null)
				throw new ArgumentNullException();

			using (FinContactEditForm aForm = new FinContactEditForm(aContact, sCaption))
			{
				while (aForm.ShowDialog() == DialogResult.OK)
				{
					string sName = aForm.ContactName;
					FinContact aOther = FindContactName(sName);
					if (sName == "" || (aOther != null && aOther.ContactGuid != aContact.ContactGuid))
					{
						MessageBox.Show("Bitte geben Sie einen anderen Namen für diesen Bankkontakt ein.", sCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
						continue;
					}
					FinCommService nService = ValidateCommAddress(aForm.CommAddress, sCaption, aContact.IsPinTan);
					if (nService == FinCommService.Null)
						continue;

					aContact.ContactName = sName;
					aContact.UserID = aForm.UserID;
					aContact["DefaultCustID"] = aForm.CustID == "" ? null : aForm.CustID;
					aContact.SetCommService(nService, aForm.CommAddress, null);
					aContact.SetFilterFunction(nService == FinCommService.Https ? "MIM" : null);
					if (aContact.ContactFolder != null)
						m_aContactFolder.Update(aContact);
					return DialogResult.OK;
				}
			}
			return DialogResult.Cancel;
		}

		/// <summary>
		/// Asks the user and deletes a contact from the folder.
		/// </summary>
		public DialogResult DeleteContact(FinContact aContact, string sCaption)
		{
			if (aContact == null)
				throw new ArgumentNullException();

			DialogResult nResult = MessageBox.Show(
				"Wollen Sie den Bankkontakt \"" + aContact.ContactName + "\" wirklich löschen?",
				sCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
			if (nResult != DialogResult.Yes)
				return DialogResult.Cancel;

			m_aContactFolder.Remove(aContact);
			return DialogResult.OK;
		}

		/// <summary>
		/// Imports a contact file into the folder under a free name.
		/// </summary>
		public FinContact ImportContact(string sFilename)
		{
			FinContact aContact = new FinContact();
			aContact.Load(sFilename);
			aContact["Filename"] = null;
			string sName = aContact.ContactName;
			if (sName == null)
				sName = Path.GetFileNameWithoutExtension(sFilename);
			aContact.ContactName = SuggestNewContactName(sName);
			m_aContactFolder.Add(aContact);
			return aContact;
		}

		/// <summary>Fetches BPD, UPD and the customer system ID of a contact.</summary>
		public void SyncContact(Form aOwner, FinContact aContact)
		{
			new FinScriptRun(FinScriptRun.Job.Sync).StartScript(aOwner, "Bankkontakt synchronisieren...", aContact);
			_Update(aContact);
		}

		/// <summary>Changes the online PIN of a PIN/TAN contact.</summary>
		public void ChangeOnlinePin(Form aOwner, FinContact aContact)
		{
			FinScriptChangePin.Execute(aOwner, aContact);
			_Update(aContact);
		}

		/// <summary>Changes the passphrase or PIN of the contact's security medium.</summary>
		public void ChangeMediaPin(FinContact aContact, string sCaption)
		{
			if (aContact == null)
				throw new ArgumentNullException();

			using (FinChangePasswordForm aForm = new FinChangePasswordForm(sCaption, true))
			{
				aForm.PasswordMinLength = aContact.PassphraseMinLength;
				aForm.PasswordMaxLength = aContact.PassphraseMaxLength;
				if (aForm.ShowDialog(aContact) != DialogResult.OK)
					return;

				FinAuthenticateResult nRes = aContact.SelectSecurityMedia();
				if (nRes == FinAuthenticateResult.Success)
					nRes = aContact.SecurityMedia.ChangePassphrase(aContact["UserName"], aForm.OldPassword, aForm.NewPassword);
				if (nRes == FinAuthenticateResult.Success)
					MessageBox.Show("Das Passwort wurde geändert.", sCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
				else
					MessageBox.Show(FinOnlineBanking.GetAuthenticateResultMessage(nRes, aContact.SecurityMediaType),
						sCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
				aContact.Release();
			}
		}

		/// <summary>Enables a TAN list of a PIN/TAN contact.</summary>
		public void TanListEnable(Form aOwner, FinContact aContact)
		{
			FinScriptTanListEnable.Execute(aOwner, aContact);
			_Update(aContact);
		}

		/// <summary>Revokes the PIN block of a PIN/TAN contact.</summary>
		public void RevokePinBlock(Form aOwner, FinContact aContact)
		{
			new FinScriptRun(FinScriptRun.Job.RevokePinBlock).StartScript(aOwner, "PIN-Sperre aufheben...", aContact);
			_Update(aContact);
		}

		/// <summary>Submits the user's public keys to the bank.</summary>
		public void SubmitUserKeys(Form aOwner, FinContact aContact)
		{
			FinScriptInitUserKeys.Execute(aOwner, aContact);
			_Update(aContact);
		}

		/// <summary>Changes the user's keys.</summary>
		public void KeyChange(Form aOwner, FinContact aContact)
		{
			FinScriptKeyChange.Execute(aOwner, aContact);
			_Update(aContact);
		}

		/// <summary>Fetches the bank's public keys.</summary>
		public void RequestBankKeys(Form aOwner, FinContact aContact)
		{
			FinScriptInitBankKeys.Execute(aOwner, aContact);
			_Update(aContact);
		}

		/// <summary>
		/// Moves an RDH contact to the best RDH profile the bank offers, with a new key file;
		/// the new contact takes the old one's place in the folder.
		/// </summary>
		/// <returns>The new contact, null if the wizard was cancelled.</returns>
		public FinContact ProfileChange(Form aOwner, FinContact aContact)
		{
			FinBanksServer aServer = m_aBanksFile != null ? m_aBanksFile.FindServer(aContact.BankCode) : null;
			int nVersion = FinAdminUtil.ChooseRdhVersion(null, 300, null, aServer);
			using (FinWizardProfileChangeForm aWiz = new FinWizardProfileChangeForm(this))
			{
				if (aWiz.ShowDialog(aContact, new FinSecurityProfile("RDH", nVersion)) != DialogResult.OK)
					return null;
				FinContact aNewContact = aWiz.Contact;
				if (aContact.ContactFolder != null)
				{
					m_aContactFolder.Remove(aContact);
					m_aContactFolder.Add(aNewContact);
				}
				return aNewContact;
			}
		}

		/// <summary>
		/// Writes the INI letter of an RDH contact after authenticating its security medium.
		/// </summary>
		public void GenerateIniLetter(FinContact aContact, IFinCredentialForm aCredentialForm, string sCaption)
		{
			FinAuthenticateResult nRes = new FinCredentialManager(aCredentialForm, aContact).AuthenticateContact(null);
			if (nRes == FinAuthenticateResult.Cancelled)
				return;
			if (nRes != FinAuthenticateResult.Success)
			{
				aCredentialForm.ShowMessageBox(null, MessageBoxIcon.Error,
					FinOnlineBanking.GetAuthenticateResultMessage(nRes, aContact.SecurityMediaType));
				return;
			}
			try
			{
				GenerateIniLetter(aContact, aContact.SecurityMedia, sCaption);
			}
			finally
			{
				aContact.Release();
			}
		}

		/// <summary>
		/// Writes the INI letter (the user's public keys and their fingerprints) of an RDH
		/// contact to a text file the user chooses.
		/// </summary>
		public void GenerateIniLetter(FinContact aContact, IFinSecurityMedia aSecMedia, string sCaption)
		{
			string sLetter = IniLetterText(aContact, aSecMedia);
			if (sLetter == null)
			{
				MessageBox.Show("Für diesen Bankkontakt liegen keine Kundenschlüssel vor.", sCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			using (SaveFileDialog aSaveDlg = new SaveFileDialog())
			{
				aSaveDlg.Title = sCaption;
				aSaveDlg.Filter = "Ini-Brief (*.txt)|*.txt";
				aSaveDlg.FileName = "IniBrief-" + aContact.BankCode + "-" + aContact.UserID + ".txt";
				if (aSaveDlg.ShowDialog() == DialogResult.OK)
					File.WriteAllText(aSaveDlg.FileName, sLetter, Encoding.UTF8);
			}
		}

		/// <summary>
		/// Text of the INI letter: bank, user, and for each public user key its exponent,
		/// modulus and hash, as the bank compares them with the keys it received.
		/// </summary>
		internal static string IniLetterText(FinContact aContact, IFinSecurityMedia aSecMedia)
		{
			FinSecureKey aSignKey = aSecMedia.ObtainKey(aContact, FinSecureKeyType.UserAuthenticationKey, 999, 999);
			FinSecureKey aCipherKey = aSecMedia.ObtainKey(aContact, FinSecureKeyType.UserCipheringKey, 999, 999);
			if (aSignKey == null || aCipherKey == null)
				return null;

			FinSecurityProfile aProfile = new FinSecurityProfile(aContact.SecurityProcCode, aContact.SecurityProcVersion);
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("INI-Brief");
			sb.AppendLine();
			sb.AppendLine("Datum:          " + DateTime.Now.ToString("dd.MM.yyyy HH:mm"));
			sb.AppendLine("Bankleitzahl:   " + aContact.BankCode);
			sb.AppendLine("Benutzerkennung: " + aContact.UserID);
			sb.AppendLine("Verfahren:      " + aContact.SecurityProcCode + "-" + aContact.SecurityProcVersion);
			foreach (FinSecureKey aKey in new FinSecureKey[] { aSignKey, aCipherKey })
			{
				sb.AppendLine();
				sb.AppendLine((aKey == aSignKey ? "Signierschlüssel" : "Chiffrierschlüssel") +
					" Nr. " + aKey.KeyNumber + ", Version " + aKey.KeyVersion);
				sb.AppendLine("Hashwert:");
				_AppendHex(sb, aKey.ComputeFingerprint(aProfile.FingerprintHashAlgorithm));
			}
			sb.AppendLine();
			sb.AppendLine("Ich bestätige hiermit, dass die obigen Schlüssel an meine Bank übermittelt wurden.");
			sb.AppendLine();
			sb.AppendLine("______________________________  ______________________________");
			sb.AppendLine("Ort/Datum                       Unterschrift");
			return sb.ToString();
		}

		/// <summary>
		/// Lets the user choose a key file.
		/// </summary>
		/// <returns>The file name, null if the user cancelled.</returns>
		public static string BrowseForKeyFile(string sTitle, string sFilename, bool fCreate)
		{
			FileDialog aDialog;
			if (fCreate)
			{
				aDialog = new SaveFileDialog();
				aDialog.Filter = FinAdminUtil.KEYFILE_SAFEDIALOGFILTER;
				aDialog.DefaultExt = FinAdminUtil.KEYFILE_DEFAULTEXT;
			}
			else
			{
				aDialog = new OpenFileDialog();
				aDialog.Filter = FinAdminUtil.KEYFILE_OPENDIALOGFILTER;
			}
			using (aDialog)
			{
				aDialog.Title = sTitle;
				aDialog.FileName = sFilename;
				return aDialog.ShowDialog() == DialogResult.OK ? aDialog.FileName : null;
			}
		}

		/// <summary>
		/// Checks a communication address: PIN/TAN needs an http(s) URL, the other procedures
		/// a TCP/IP host name with an optional port.
		/// </summary>
		/// <returns>The communication service, <c>FinCommService.Null</c> after telling the user what is wrong.</returns>
		public static FinCommService ValidateCommAddress(string sCommAddress, string sCaption, bool fPinTan)
		{
			Uri aUri;
			if (fPinTan)
			{
				if (Uri.TryCreate(sCommAddress, UriKind.Absolute, out aUri) &&
					(aUri.Scheme == Uri.UriSchemeHttps || aUri.Scheme == Uri.UriSchemeHttp))
					return FinCommService.Https;
				MessageBox.Show("Bitte geben Sie eine gültige Internetadresse ein (https://...).", sCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else
			{
				if (sCommAddress != "" && Uri.TryCreate("tcp://" + sCommAddress, UriKind.Absolute, out aUri) &&
					aUri.PathAndQuery == "/" && aUri.UserInfo == "")
					return FinCommService.TcpIp;
				MessageBox.Show("Bitte geben Sie einen gültigen Rechnernamen oder eine IP-Adresse ein.", sCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			return FinCommService.Null;
		}

		/// <summary>
		/// Suggests a contact name that is not used in the folder yet.
		/// </summary>
		public string SuggestNewContactName(string sName)
		{
			string sSuggest = sName;
			for (int i = 2; FindContactName(sSuggest) != null; i++)
				sSuggest = sName + " (" + i + ")";
			return sSuggest;
		}

		/// <summary>
		/// Finds a contact by its name, null if there is none.
		/// </summary>
		public FinContact FindContactName(string sName)
		{
			foreach (FinContact aContact in m_aContactFolder)
			{
				if (String.Compare(aContact.ContactName, sName, true) == 0)
					return aContact;
			}
			return null;
		}

		private void _Update(FinContact aContact)
		{
			if (aContact.ContactFolder != null)
				m_aContactFolder.Update(aContact);
		}

		private static void _AppendHex(StringBuilder sb, byte[] vb)
		{
			for (int i = 0; i < vb.Length; i++)
				sb.Append(vb[i].ToString("X2")).Append((i % 16) == 15 || i == vb.Length - 1 ? "\r\n" : " ");
		}

		/// <summary>
		/// The online jobs that have no script class of their own.
		/// </summary>
		private sealed class FinScriptRun : FinScript
		{
			internal enum Job { Sync, RevokePinBlock }

			internal FinScriptRun(Job nJob)
			{
				m_nJob = nJob;
			}

			protected override void OnRunScript(FinOnlineBanking aBanking, FinContact aContact)
			{
				if (m_nJob == Job.Sync)
					aBanking.SyncContact(aContact);
				else
					aBanking.RevokePinBlock(aContact);
			}

			private Job m_nJob;
		}

		private IFinContactFolder m_aContactFolder;
		private FinBanksFile m_aBanksFile;
		private HelpProvider m_aHelpProvider;
	}
}
