/*
 * Runs the RDH key-file jobs against an RdhBank whose folder also holds the key files, the contact
 * folder and the INI letters. Key-file contacts are made directly through the RDH-2 medium.
 * _Initialised chains bank keys, their activation, user-key submission and an optional sync, each
 * through _Run, which queues the passphrase prompts. Wizard tests queue one step per state;
 * several steps wait for an extra condition, because the wizard stays in one state while a job
 * runs. Fingerprints shown or written are compared with hashes computed from the bank's moduli.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Galvira.FinTS;
using Galvira.FinTS.Admin;
using Galvira.FinTS.Banks;
using Galvira.FinTS.Online;
using Galvira.FinTS.Tests.Rdh;
using Xunit;

namespace FinTS.Tests.Admin
{
	/// <summary>
	/// The RDH jobs of the admin window as it calls them, against the stand-in bank: the key-file path of the
	/// new-contact wizard, and from the context menu bank keys, user keys, INI letter, key change and the
	/// profile-change wizard; dialogs and file dialogs are filled by a FormDriver.
	/// </summary>
	[Collection("FinAdmin windows")]
	public class RdhWindowTests : IDisposable
	{
		/// <summary>
		/// Used both to create key files and to answer every passphrase prompt.
		/// </summary>
		private const string Passphrase = "geheim12";

		/// <summary>
		/// Field initialisers run before the constructor, so the bank's folder is there when the
		/// constructor builds paths from it.
		/// </summary>
		private readonly RdhBank m_aBank = new RdhBank();
		private readonly FinContactFolder m_aContacts;
		private readonly FinAdmin m_aAdmin;

		public RdhWindowTests()
		{
			// The contact folder lives inside the bank's folder; Dispose only disposes m_aBank.
			Directory.CreateDirectory(_File("contacts"));
			m_aContacts = new FinContactFolder(_File("contacts"), null);
			m_aAdmin = new FinAdmin(m_aContacts, new FinBanksFile());
		}

		public void Dispose()
		{
			m_aBank.Dispose();
		}

		private string _File(string sName)
		{
			return Path.Combine(m_aBank.Folder, sName);
		}

		/// <summary>Hex of a key's fingerprint as the window writes it, without blanks and line breaks.</summary>
		private static string _Hash(byte[] vbModulus, int nProfile)
		{
			// The hash algorithm is the one of RDH profile nProfile. BitConverter writes bytes as
			// "AB-01"; removing the dashes gives "AB01", the form compared against the window and
			// the letter.
			return BitConverter.ToString(new FinSecureKey(vbModulus, null)
				.ComputeFingerprint(new FinSecurityProfile("RDH", nProfile).FingerprintHashAlgorithm)).Replace("-", "");
		}

		private static string _Plain(string sText)
		{
			// Spaces and line breaks are removed, so Contains matches across the way the window or
			// letter wraps the hex.
			return sText.Replace(" ", "").Replace("\r", "").Replace("\n", "");
		}

		/// <summary>The modulus of the bank's own key of a profile and type.</summary>
		private byte[] _BankKey(int nProfile, string sType)
		{
			// For example, profile 10 and type "S" select the base64 modulus of
			// bankKey[@profile='10' and @type='S'].
			return Convert.FromBase64String(m_aBank.Data().SelectSingleNode(
				"bankKey[@profile='" + nProfile + "' and @type='" + sType + "']/@modulus").Value);
		}

		/// <summary>Queues a step for a wizard in a state that fits: fill its visible text boxes in order, act, go on.</summary>
		private static FormDriver _At<T>(FormDriver aDriver, Func<T, bool> fFits, Action<T> aAct, params string[] vsTexts) where T : FinWizardForm
		{
			return aDriver.Then<T>(fFits, w =>
			{
				int i = 0;
				// Each box filled is tagged, so the next search skips it and texts land in the
				// boxes in order. The loop stops when the texts run out or no untagged visible box
				// is left. Tags are never cleared, so a box filled once is skipped in later steps.
				for (TextBox aBox; i < vsTexts.Length && (aBox = FormDriver.Find<TextBox>(w, t => t.Visible && t.Tag == null)) != null; i++)
				{
					aBox.Text = vsTexts[i];
					aBox.Tag = "filled";
				}
				if (aAct != null)
					aAct(w);
				FormDriver.Find<Button>(w, b => b.Text == "Weiter >" || b.Text == "Fertig").PerformClick();
			});
		}

		/// <summary>True when the bank keys are there, the docket window of the job is closed and the job has returned.</summary>
		private static bool _Fetched(FinWizardForm aWiz)
		{
			// A visible docket window means the job is still showing.
			foreach (Form aForm in Application.OpenForms)
				if (aForm is FinDocketForm && aForm.Visible)
					return false;
			// Enabled and a bank ciphering key together mean the fetch has returned its result.
			return aWiz.Enabled && aWiz.Contact.GetBankKey(FinSecureKeyType.BankCipheringKey) != null;
		}

		private static LinkLabel _Link(Control aParent, string sStart)
		{
			return FormDriver.Find<LinkLabel>(aParent, l => l.Visible && l.Text.StartsWith(sStart));
		}

		/// <summary>Queues the answer to the next file dialog: the file name, then Save.</summary>
		private static FormDriver _SaveAs(FormDriver aDriver, string sFile)
		{
			// The file dialog is matched by type name. Its file-name combo box is found by its
			// proposed name starting with "IniBrief", and Save by its caption without the
			// ampersand.
			return aDriver.Then<Form>(f => f.GetType().Name == "DialogForm", f =>
			{
				FormDriver.Find<ComboBox>(f, c => c.Text.StartsWith("IniBrief")).Text = sFile;
				FormDriver.Find<Button>(f, b => b.Text.Replace("&", "") == "Save").PerformClick();
			});
		}

		/// <summary>A key-file contact (in the folder) as the wizard stores it before the bank keys (RDH-2, TCP).</summary>
		private FinContact _KeyFileContact(bool fListed = true)
		{
			FinSecurityMediaRDH2 aMedia = new FinSecurityMediaRDH2();
			// Creates a new key file; the contact goes into slot 0 and the medium is released
			// before the contact is used.
			aMedia.Create(_File("keys.rdh2"), null, Passphrase);
			FinContact aContact = aMedia.CreateContact();
			aContact.ContactName = "RDH";
			aContact.BankCode = RdhBank.BankCode;
			aContact.UserID = RdhBank.UserID;
			aContact.FinTSVersion = 300;
			aContact.SecurityProcVersion = 2;
			// TCP to the bank's port on the loopback address.
			aContact.SetCommService(FinCommService.TcpIp, "127.0.0.1:" + m_aBank.Port, null);
			aMedia.StoreContact(0, aContact);
			aMedia.Release();
			// With fListed false the file exists but the folder does not list the contact, as the
			// wizard test that opens the file needs.
			if (fListed)
				m_aContacts.Add(aContact);
			return aContact;
		}

		private void _Run(Action aJob, int nCredentials = 1)
		{
			FormDriver aDriver = new FormDriver();
			// One queued passphrase entry per expected prompt; jobs that ask more often pass a
			// larger count.
			for (int i = 0; i < nCredentials; i++)
				aDriver.Credential(() => Passphrase);
			using (aDriver)
			{
				aJob();
				Assert.True(aDriver.Left == null, aDriver.Left);
			}
		}

		/// <summary>Bank keys fetched and confirmed, user keys submitted, synchronised: all from the menu.</summary>
		private FinContact _Initialised(bool fSync)
		{
			FinContact aContact = _KeyFileContact();
			_Run(() => m_aAdmin.RequestBankKeys(null, aContact));
			// Activation is called directly between request and submission, since fetched bank
			// keys arrive passive (see RequestBankKeysFromTheMenu).
			aContact.ActivateBankKeys();
			_Run(() => m_aAdmin.SubmitUserKeys(null, aContact));
			if (fSync)
				_Run(() => m_aAdmin.SyncContact(null, aContact));
			return aContact;
		}

		[Fact]
		public void NewContactWizardKeyFilePath()
		{
			string sBankHash = null;
			FormDriver aDriver = new FormDriver().Then<FinWizardNewContactForm>(w => w.State == (int)FinWizardState.SelectSecurityMedia,
				w => FormDriver.Click(_Link(w, "Schlüsseldatei")));
			// Each state step fills that state's visible boxes from the texts given.
			_At<FinWizardNewContactForm>(aDriver, w => w.State == (int)FinWizardState.SelectKeyFile, null, _File("neu.rdh2"));
			// The passphrase is given twice, one text per visible box in this state.
			_At<FinWizardNewContactForm>(aDriver, w => w.State == (int)FinWizardState.Passphrase, null, Passphrase, Passphrase);
			_At<FinWizardNewContactForm>(aDriver, w => w.State == (int)FinWizardState.SelectBankCode, null, RdhBank.BankCode);
			_At<FinWizardNewContactForm>(aDriver, w => w.State == (int)FinWizardState.SelectUser, null, RdhBank.UserID);
			_At<FinWizardNewContactForm>(aDriver, w => w.State == (int)FinWizardState.SelectCommAddress, null, "127.0.0.1:" + m_aBank.Port);
			_At<FinWizardNewContactForm>(aDriver, w => w.State == (int)FinWizardState.SelectVersion, w =>
			{
				FormDriver.Find<ComboBox>(w, c => c.Items.Contains("FinTS 3.0")).SelectedItem = "FinTS 3.0";
				FormDriver.Find<ComboBox>(w, c => c.Items.Contains("RDH-2")).SelectedItem = "RDH-2";
			});
			// The link starts the fetch. The next step waits in the same state until _Fetched
			// holds; otherwise it would fire while the job runs.
			aDriver.Then<FinWizardNewContactForm>(w => w.State == (int)FinWizardState.InitBankKeys,
				w => FormDriver.Click(_Link(w, "Bankschlüssel abrufen")));
			_At<FinWizardNewContactForm>(aDriver, w => w.State == (int)FinWizardState.InitBankKeys && _Fetched(w), w =>
			{
				// Keeps the shown fingerprint and ticks the confirmation box before going on.
				sBankHash = _Plain(FormDriver.Find<TextBox>(w, t => t.Multiline).Text);
				FormDriver.Find<CheckBox>(w).Checked = true;
			});
			aDriver.Then<FinWizardNewContactForm>(w => w.State == (int)FinWizardState.InitUserKeys,
				w => FormDriver.Click(_Link(w, "Kundenschlüssel einreichen")));
			// The letter link appears only after the submission, so the step waits for it.
			aDriver.Then<FinWizardNewContactForm>(w => w.State == (int)FinWizardState.InitUserKeys && _Link(w, "Ini-Brief") != null,
				w => FormDriver.Click(_Link(w, "Ini-Brief")));
			_SaveAs(aDriver, _File("ini.txt"));
			// Waits until Next is enabled, which happens only after the letter step.
			_At<FinWizardNewContactForm>(aDriver, w => w.State == (int)FinWizardState.InitUserKeys && w.NextEnabled, null);
			_At<FinWizardNewContactForm>(aDriver, w => w.State == (int)FinWizardState.Finish, null, "RDH Testbank");

			using (aDriver)
			{
				FinContact aContact = m_aAdmin.NewContact(null, "Neu");
				Assert.True(aDriver.Left == null, aDriver.Left);
				Assert.Equal("RDH Testbank", aContact.ContactName);
				Assert.Equal(_File("neu.rdh2"), aContact.SecurityMediaID);
				Assert.Equal(FinCommService.TcpIp, aContact.CommService);
				Assert.Equal(1, m_aAdmin.ContactCount);
			}
			// the contact as the folder keeps it works with the bank
			foreach (FinContact aListed in m_aContacts)
			{
				// The folder is expected to hold the one contact the wizard stored.
				_Run(() => m_aAdmin.SyncContact(null, aListed));
				Assert.True(aListed.IsSynchronised);
			}
			// The bank key's fingerprint for profile 2 appeared in the wizard.
			Assert.Contains(_Hash(m_aBank.BankSignatureModulus, 2), sBankHash);
			string sLetter = _Plain(File.ReadAllText(_File("ini.txt")));
			// The letter names the fingerprints of both user keys the bank received.
			Assert.Contains(_Hash(m_aBank.UserKeyModulus("S"), 2), sLetter);
			Assert.Contains(_Hash(m_aBank.UserKeyModulus("V"), 2), sLetter);
		}

		[Fact]
		public void NewContactWizardRefusesAWrongPassphraseForAnExistingKeyFile()
		{
			// Creates keys.rdh2 without listing it, so the wizard opens an existing file.
			_KeyFileContact(false);
			FormDriver aDriver = new FormDriver().Then<FinWizardNewContactForm>(w => w.State == (int)FinWizardState.SelectSecurityMedia,
				w => FormDriver.Click(_Link(w, "Schlüsseldatei")));
			// An existing file asks for the passphrase once, so a single text is given.
			_At<FinWizardNewContactForm>(aDriver, w => w.State == (int)FinWizardState.SelectKeyFile, null, _File("keys.rdh2"));
			_At<FinWizardNewContactForm>(aDriver, w => w.State == (int)FinWizardState.Passphrase, null, "falsch12");
			// Confirms the wrong-passphrase message; the wizard then stays in the Passphrase
			// state.
			aDriver.Answer(DialogResult.OK);
			// Fills the box directly, because _At would skip the box tagged by the first attempt.
			_At<FinWizardNewContactForm>(aDriver, w => w.State == (int)FinWizardState.Passphrase, w =>
				FormDriver.Find<TextBox>(w, t => t.Visible).Text = Passphrase);
			string sUser = null;
			aDriver.Then<FinWizardNewContactForm>(w => w.State == (int)FinWizardState.SelectBankCode, w =>
			{
				sUser = w.Contact.UserID;   // the contact stored in the file's only slot
				w.CancelButton.PerformClick();
			});

			using (aDriver)
			{
				// Cancelling after the file was opened still returns null and lists nothing.
				Assert.Null(m_aAdmin.NewContact(null, "Neu"));
				Assert.True(aDriver.Left == null, aDriver.Left);
			}
			Assert.Equal(RdhBank.UserID, sUser);
			Assert.Equal(0, m_aAdmin.ContactCount);
		}

		[Fact]
		public void RequestBankKeysFromTheMenu()
		{
			FinContact aContact = _KeyFileContact();

			_Run(() => m_aAdmin.RequestBankKeys(null, aContact));

			// The bank's authentication key as fetched carries the bank's signature modulus.
			Assert.Equal(m_aBank.BankSignatureModulus, aContact.GetBankKey(FinSecureKeyType.BankAuthenticationKey).GetPublicModulus());
			// Fetched keys stay passive until they are activated.
			Assert.Equal(FinSecureKeyState.Passive, aContact.GetBankKey(FinSecureKeyType.BankCipheringKey).KeyState);
		}

		[Fact]
		public void SubmitUserKeysFromTheMenu()
		{
			FinContact aContact = _Initialised(false);

			// The contact's medium is logged into before the key is read, and released after.
			Assert.Equal(FinAuthenticateResult.Success, aContact.Authenticate(Passphrase));
			FinSecureKey aKey = aContact.SecurityMedia.ObtainKey(aContact, FinSecureKeyType.UserAuthenticationKey, 999, 999);
			aContact.Release();
			Assert.Equal(aKey.GetPublicModulus(), m_aBank.UserKeyModulus("S"));
		}

		[Fact]
		public void IniLetterFromTheMenu()
		{
			FinContact aContact = _Initialised(false);
			// The passphrase prompt comes before the file dialog.
			FormDriver aDriver = _SaveAs(new FormDriver().Credential(() => Passphrase), _File("ini.txt"));

			using (aDriver)
			{
				m_aAdmin.GenerateIniLetter(aContact, new FinCredentialForm(), "Ini-Brief erstellen");
				Assert.True(aDriver.Left == null, aDriver.Left);
			}
			string sLetter = _Plain(File.ReadAllText(_File("ini.txt")));
			Assert.Contains(_Hash(m_aBank.UserKeyModulus("S"), 2), sLetter);
			Assert.Contains(_Hash(m_aBank.UserKeyModulus("V"), 2), sLetter);
		}

		[Fact]
		public void IniLetterWithAWrongPassphraseWritesNothing()
		{
			FinContact aContact = _Initialised(false);
			// The wrong passphrase brings a message box, confirmed here, and the job ends before
			// any file dialog.
			FormDriver aDriver = new FormDriver().Credential(() => "falsch12").Answer(DialogResult.OK);

			using (aDriver)
			{
				m_aAdmin.GenerateIniLetter(aContact, new FinCredentialForm(), "Ini-Brief erstellen");
				Assert.True(aDriver.Left == null, aDriver.Left);
			}
			// No letter was written.
			Assert.False(File.Exists(_File("ini.txt")));
		}

		[Fact]
		public void KeyFilePassphraseChangeFromTheMenu()
		{
			FinContact aContact = _KeyFileContact();
			FormDriver aDriver = new FormDriver().Then<FinChangePasswordForm>(f =>
			{
				// Same reflection on the form's private text boxes as in AdminJobsTests.
				string[] vsFields = { "m_aOldPasswordTextBox", "m_aNewPasswordTextBox", "m_aRepeatTextBox" };
				string[] vsValues = { Passphrase, "anders34", "anders34" };
				for (int i = 0; i < 3; i++)
					((TextBox)typeof(FinChangePasswordForm).GetField(vsFields[i],
						System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(f)).Text = vsValues[i];
				f.AcceptButton.PerformClick();
			}).Answer(DialogResult.OK);

			using (aDriver)
			{
				m_aAdmin.ChangeMediaPin(aContact, "PIN/Passwort ändern...");
				Assert.True(aDriver.Left == null, aDriver.Left);
			}
			// Each Authenticate is followed by Release before the next attempt.
			Assert.Equal(FinAuthenticateResult.WrongPassphrase, aContact.Authenticate(Passphrase));
			aContact.Release();
			Assert.Equal(FinAuthenticateResult.Success, aContact.Authenticate("anders34"));
			aContact.Release();
		}

		[Fact]
		public void KeyChangeFromTheMenu()
		{
			FinContact aContact = _Initialised(true);
			// Read before the change, so the bank's new modulus can be compared with it.
			byte[] vbOldModulus = m_aBank.UserKeyModulus("S");

			_Run(() => m_aAdmin.KeyChange(null, aContact));

			Assert.NotEqual(vbOldModulus, m_aBank.UserKeyModulus("S"));
			// The bank now holds the user signature key as version 2.
			Assert.Equal("2", m_aBank.Data().SelectSingleNode("customer/userKey[@type='S']/@version").Value);
			// the next dialog is signed with the new key
			_Run(() => m_aAdmin.SyncContact(null, aContact));
			Assert.True(aContact.IsSynchronised);
		}

		[Fact]
		public void ProfileChangeWizardFromTheMenu()
		{
			FinContact aContact = _Initialised(true);
			string sBankHash = null;
			FormDriver aDriver = new FormDriver();
			// The profile-change wizard's states are compared as plain ints 1 to 5; state 1 takes
			// the passphrase.
			_At<FinWizardProfileChangeForm>(aDriver, w => w.State == 1, null, Passphrase);
			_At<FinWizardProfileChangeForm>(aDriver, w => w.State == 2, null);
			aDriver.Then<FinWizardProfileChangeForm>(w => w.State == 3, w => FormDriver.Click(_Link(w, "Bankschlüssel abrufen")));
			_At<FinWizardProfileChangeForm>(aDriver, w => w.State == 3 && _Fetched(w), w =>
			{
				sBankHash = _Plain(FormDriver.Find<TextBox>(w, t => t.Multiline).Text);
				FormDriver.Find<CheckBox>(w).Checked = true;
			});
			// Starts true, so the assertion below also fails if this step never ran.
			bool fCaptured = true;
			aDriver.Then<FinWizardProfileChangeForm>(w => w.State == 4, w =>
			{
				// a mouse click on the bullet as Mono raises it: the bullet holds the mouse capture while its Click runs the job
				PictureBox aBullet = FormDriver.Find<PictureBox>(w, p => p.Visible && p.Cursor == Cursors.Hand);
				// Capture is taken first, so it can be read after OnClick has run the job.
				aBullet.Capture = true;
				typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(aBullet, new object[] { EventArgs.Empty });
				fCaptured = aBullet.Capture;
			});
			// Waits in state 4 until Next is enabled, which happens once the job has finished.
			_At<FinWizardProfileChangeForm>(aDriver, w => w.State == 4 && w.NextEnabled, null);
			_At<FinWizardProfileChangeForm>(aDriver, w => w.State == 5, null);

			using (aDriver)
			{
				FinContact aNewContact = m_aAdmin.ProfileChange(null, aContact);
				Assert.True(aDriver.Left == null, aDriver.Left);
				// The wizard returns the contact moved to profile version 10.
				Assert.Equal(10, aNewContact.SecurityProcVersion);
			}
			Assert.False(fCaptured);   // released while the job ran, so a click on [Schließen] reaches the docket window
			// The bank's profile-10 signature key, hashed with profile 10's algorithm, must appear
			// in the wizard's text.
			Assert.Contains(_Hash(_BankKey(10, "S"), 10), sBankHash);
			// The bank records the user signature key under profile 10.
			Assert.Equal("10", m_aBank.Data().SelectSingleNode("customer/userKey[@type='S']/@profile").Value);
			// the folder holds the new contact in the old one's place, and it works
			FinContact aListed = null;
			// The loop keeps the last contact listed; with the count at 1 it is the only one.
			foreach (FinContact aEach in m_aContacts)
				aListed = aEach;
			Assert.Equal(1, m_aAdmin.ContactCount);
			// The new contact uses a new key file next to the old one.
			Assert.Equal(_File("keys-neu.rdh2"), aListed.SecurityMediaID);
			_Run(() => m_aAdmin.SyncContact(null, aListed));
			Assert.True(aListed.IsSynchronised);
		}
	}
}
