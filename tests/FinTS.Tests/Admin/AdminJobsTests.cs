/*
 * Runs the admin window's jobs against a bank fixture whose state is an XML data file. Each test
 * gets its own temporary contact folder, which Dispose deletes. A FormDriver is built before each
 * job with the dialog answers queued (PINs, TANs, list choices), because the job blocks in modal
 * dialogs. Afterwards the test asserts that every queued step was taken and reads the bank's XML
 * to see the effect. Helpers add a contact, find one by name, and read the customer element and
 * the last TAN issued.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Galvira.FinTS;
using Galvira.FinTS.Admin;
using Galvira.FinTS.Banks;
using Galvira.FinTS.Online;
using Galvira.Swift;
using FinTS.Tests.Online;
using Xunit;

namespace FinTS.Tests.Admin
{
	/// <summary>
	/// The jobs of the admin window (FinAdminMainForm) as it calls them: FinAdmin and the scripts, with a
	/// contact folder in a temporary folder, against the stand-in bank; dialogs are filled by a FormDriver.
	/// </summary>
	[Collection("FinAdmin windows")]
	public class AdminJobsTests : IDisposable
	{
		/// <summary>
		/// Format template: {0} adds attributes to the customer element and {1} adds them to the
		/// bank element, so String.Format(Data, "tanList='1'", "") marks list 1 on the customer. It
		/// holds two TANs (lists 1 and 2), two TAN media and one account.
		/// </summary>
		private const string Data =
			"<bank code='12345678' name='Testbank' bic='TESTDEFFXXX' {1}>" +
			"<customer id='user1' pin='12345' name='Erika Muster' {0}><tan value='111111' list='1'/><tan value='222222' list='2'/>" +
			"<medium class='M' name='Handy' phone='0171 1234567'/><medium class='M' name='Tablet' phone='0172 7654321'/></customer>" +
			"<account number='1234567' customer='user1' iban='DE02123456780001234567' currency='EUR' name='Girokonto' type='1' opening='100.00'/>" +
			"</bank>";

		/// <summary>
		/// A new GUID per test-class instance, and xUnit creates an instance per test, so no two
		/// tests share a folder.
		/// </summary>
		private readonly string m_sFolder = Path.Combine(Path.GetTempPath(), "finadmin-" + Guid.NewGuid().ToString("N"));
		private readonly FinContactFolder m_aContacts;
		private readonly FinAdmin m_aAdmin;

		public AdminJobsTests()
		{
			Directory.CreateDirectory(m_sFolder);
			m_aContacts = new FinContactFolder(m_sFolder, null);
			m_aAdmin = new FinAdmin(m_aContacts, new FinBanksFile());
		}

		public void Dispose()
		{
			// Recursive, so saved contacts and exported files go with the folder.
			Directory.Delete(m_sFolder, true);
		}

		/// <summary>Adds a PIN/TAN contact for user1 at the bank and returns it as the window lists it.</summary>
		private FinContact _Contact(string sAddress, string sName = "Testbank")
		{
			// Bank code and user ID match the customer in Data.
			FinContact aContact = new FinContact(sAddress, 300, null, "12345678", "user1");
			aContact.ContactName = sName;
			m_aContacts.Add(aContact);
			// Looks the contact up again by name, so the test works on the entry the folder lists.
			return _Find(sName);
		}

		private FinContact _Find(string sName)
		{
			// Linear search for the first match; returns null when the name is absent, which the
			// deletion and edit tests rely on.
			foreach (FinContact aContact in m_aContacts)
				if (aContact.ContactName == sName)
					return aContact;
			return null;
		}

		private static XmlElement _Customer(BankFixture aBank)
		{
			return (XmlElement)aBank.Load().SelectSingleNode("/bank/customer[@id='user1']");
		}

		/// <summary>The last TAN the bank issued for a two-step order (what the SMS would bring).</summary>
		private static string _IssuedTan(BankFixture aBank)
		{
			// Only TANs with a ref attribute count. The TANs written in Data have none, so these
			// are the ones the bank issued; the last one in document order is the newest.
			XmlNodeList vTans = _Customer(aBank).SelectNodes("tan[@ref]");
			return ((XmlElement)vTans[vTans.Count - 1]).GetAttribute("value");
		}

		[Fact]
		public void WindowOnAnEmptyFolderListsTheImportedContactStore()
		{
			// The old value is saved, null included, so finally can restore it even when the
			// variable was unset.
			string sConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_sFolder);
			try
			{
				// The path is read only after the variable points into the test folder, so the
				// imported store is created there.
				string sStore = FinAdminImporter.DDBACContactsPath;
				Directory.CreateDirectory(sStore);
				FinContact aContact = new FinContact("http://127.0.0.1:1/", 300, null, "12345678", "user1");
				aContact.ContactName = "Alte Bank";
				aContact.SaveAs(Path.Combine(sStore, "alt.xml"));

				using (FinAdminMainForm aForm = new FinAdminMainForm(m_aAdmin))
				{
					aForm.Show();
					ListView aList = FormDriver.Find<ListView>(aForm);
					// The folder itself is empty, so the one listed item can only come from the
					// imported store.
					Assert.Equal(1, aList.Items.Count);
					Assert.Equal("Alte Bank", aList.Items[0].Text);
					Assert.Equal(m_aAdmin.DefaultCaption, aForm.Text);
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", sConfig);
			}
		}

		[Fact]
		public void SyncFetchesParametersAndShowsTheStepsInTheDocket()
		{
			// No extra attributes: a plain PIN/TAN customer.
			using (BankFixture aBank = new BankFixture(String.Format(Data, "", "")))
			using (FormDriver aDriver = new FormDriver().Credential(() => "12345"))
			{
				FinContact aContact = _Contact(aBank.Address);
				m_aAdmin.SyncContact(null, aContact);

				// Left is null only when every queued step ran; otherwise it is the failure
				// message, for example "1 steps left" or the Stuck text with the open forms.
				Assert.True(aDriver.Left == null, aDriver.Left);
				Assert.True(aContact.IsSynchronised);
				Assert.NotNull(aContact.UPD);
				Assert.True(_Find("Testbank").IsSynchronised);   // saved in the folder
				Assert.Contains(aDriver.Docket, s => s.StartsWith("Synchronisierung"));
			}
		}

		[Fact]
		public void WrongPinIsReportedInTheDocket()
		{
			using (BankFixture aBank = new BankFixture(String.Format(Data, "", "")))
			using (FormDriver aDriver = new FormDriver().Credential(() => "99999"))
			{
				FinContact aContact = _Contact(aBank.Address);
				m_aAdmin.SyncContact(null, aContact);

				Assert.True(aDriver.Left == null, aDriver.Left);
				Assert.False(aContact.IsSynchronised);
				// Matches the German message the job writes to the docket.
				Assert.Contains(aDriver.Docket, s => s.Contains("PIN falsch"));
			}
		}

		[Fact]
		public void CancelledPinEntryEndsTheJob()
		{
			using (BankFixture aBank = new BankFixture(String.Format(Data, "", "")))
			using (FormDriver aDriver = new FormDriver().Then<FinCredentialForm>(f => f.CancelButton.PerformClick()))
			{
				FinContact aContact = _Contact(aBank.Address);
				m_aAdmin.SyncContact(null, aContact);

				Assert.True(aDriver.Left == null, aDriver.Left);
				Assert.False(aContact.IsSynchronised);
				// The customer element gained no system child, so the cancelled job left that part
				// of the bank's data unchanged.
				Assert.Equal(0, _Customer(aBank).SelectNodes("system").Count);
			}
		}

		[Fact]
		public void ChangePinSetsTheNewPinAtTheBank()
		{
			using (BankFixture aBank = new BankFixture(String.Format(Data, "", "")))
			using (FormDriver aDriver = new FormDriver().Credential(() => "12345"))
			{
				FinContact aContact = _Contact(aBank.Address);
				m_aAdmin.SyncContact(null, aContact);
				// Sync used up its step. The change job needs two dialogs: the current PIN, then
				// one with both its Input and Secret boxes set to the new PIN.
				aDriver.Credential(() => "12345").Credential(() => "86420", "86420");
				m_aAdmin.ChangeOnlinePin(null, aContact);

				Assert.True(aDriver.Left == null, aDriver.Left);
				// The bank's data file now holds the new PIN.
				Assert.Equal("86420", _Customer(aBank).GetAttribute("pin"));
			}
		}

		[Fact]
		public void TanListEnableSwitchesTheBankToTheNewList()
		{
			using (BankFixture aBank = new BankFixture(String.Format(Data, "tanList='1'", "")))
			using (FormDriver aDriver = new FormDriver().Credential(() => "12345"))
			{
				FinContact aContact = _Contact(aBank.Address);
				m_aAdmin.SyncContact(null, aContact);
				// PIN first. Then TAN 222222 with its list number 2 in Input, both from list 2 in
				// Data. Then TAN 111111 from list 1, the list tanList='1' marks as current.
				aDriver.Credential(() => "12345").Credential(() => "222222", "2").Credential(() => "111111");
				m_aAdmin.TanListEnable(null, aContact);

				Assert.True(aDriver.Left == null, aDriver.Left);
				Assert.Equal("2", _Customer(aBank).GetAttribute("tanList"));
			}
		}

		[Fact]
		public void RevokePinBlockLiftsTheBlock()
		{
			using (BankFixture aBank = new BankFixture(String.Format(Data, "", "")))
			using (FormDriver aDriver = new FormDriver().Credential(() => "12345"))
			{
				FinContact aContact = _Contact(aBank.Address);
				m_aAdmin.SyncContact(null, aContact);
				// The block is written into the data file after the sync, so the sync itself is
				// not blocked.
				XmlDocument aDoc = aBank.Load();
				((XmlElement)aDoc.SelectSingleNode("/bank/customer")).SetAttribute("blocked", "J");
				aDoc.Save(aBank.DataFile);
				// PIN, then TAN 111111 from the current list.
				aDriver.Credential(() => "12345").Credential(() => "111111");
				m_aAdmin.RevokePinBlock(null, aContact);

				Assert.True(aDriver.Left == null, aDriver.Left);
				// Checked as not "J" rather than a set value, since GetAttribute returns an empty
				// string once the attribute is removed.
				Assert.NotEqual("J", _Customer(aBank).GetAttribute("blocked"));
			}
		}

		[Fact]
		public void OrderWithTanAsksProcedureAndTanAndShowsTheFlickerCode()
		{
			// Both attributes go on the customer element through {0}.
			using (BankFixture aBank = new BankFixture(String.Format(Data, "tanProc='942' hhduc='J'", "")))
			using (FormDriver aDriver = new FormDriver().Credential(() => "12345"))
			{
				FinContact aContact = _Contact(aBank.Address);
				m_aAdmin.SyncContact(null, aContact);
				aContact.SecurityFunction = 920;   // a procedure the bank does not allow (any more)

				// Set by the beamer-form step and asserted once the order has run.
				FinChallengeHHDUC aFlicker = null;
				// Queue: PIN, pick the procedure, capture the flicker challenge, then the TAN. The
				// TAN is a Func evaluated when its dialog opens, after the bank has issued it.
				aDriver.Credential(() => "12345")
					.Then<FinTanProcForm>(f =>
					{
						ListBox aList = FormDriver.Find<ListBox>(f);
						// FindString matches by prefix. If nothing starts with the text it returns
						// -1, and no item ends up selected.
						aList.SelectedIndex = aList.FindString("SMS-TAN");
						f.AcceptButton.PerformClick();
					})
					.Then<FinTanBeamerForm>(f => aFlicker = f.ChallengeHHDUC)
					.Credential(() => _IssuedTan(aBank));

				FinScriptSendOrder.Execute(null, aContact, _Transfer(aContact), null);

				Assert.True(aDriver.Left == null, aDriver.Left);
				// The contact stores the procedure's name, not the text of the list entry that was
				// picked.
				Assert.Equal("smsTAN", aContact.TanProcedure);
				Assert.NotNull(aFlicker);
				Assert.StartsWith("87", aFlicker.StartCode);
				// Exactly one booking of the transfer's amount, so the order was carried out once.
				Assert.Equal(1, aBank.Load().SelectNodes("//account[@number='1234567']/booking[@amount='-25.00']").Count);
			}
		}

		private static FinOrder _Transfer(FinContact aContact)
		{
			// A single transfer of 25.00 EUR from the account 1234567 in Data to an account at
			// another bank code.
			FinRemitt aRemitt = new FinRemitt();
			aRemitt.OrderingCustAcct = new FinAcct("1234567", "12345678");
			aRemitt.PayeePayerAcct = new FinAcct("9876543", "10020030");
			aRemitt.PayeePayerName1 = "MAX MUSTER";
			aRemitt.Amount = new SwiftAmt(25.00m, "EUR");
			aRemitt.TextKey = "51";
			aRemitt.PaymtPurpose = new string[] { "MIETE" };
			return new FinSingRemittBuilder(aContact).Build(aRemitt);
		}

		[Fact]
		public void OrderWithTanAsksTheTanMediumWhereTheBankWantsOne()
		{
			// mediumReqd lands on the bank element through {1}.
			using (BankFixture aBank = new BankFixture(String.Format(Data, "tanProc='942'", "mediumReqd='J'")))
			using (FormDriver aDriver = new FormDriver().Credential(() => "12345"))
			{
				FinContact aContact = _Contact(aBank.Address);
				m_aAdmin.SyncContact(null, aContact);
				// The procedure is set beforehand. The FinTanProcForm step therefore picks the TAN
				// medium "Tablet", one of the two media in Data.
				aContact.TanProcedure = "smsTAN";

				aDriver.Credential(() => "12345")
					.Then<FinTanProcForm>(f =>
					{
						ListBox aList = FormDriver.Find<ListBox>(f);
						aList.SelectedIndex = aList.FindString("Tablet");
						f.AcceptButton.PerformClick();
					})
					.Credential(() => _IssuedTan(aBank));
				FinScriptSendOrder.Execute(null, aContact, _Transfer(aContact), null);

				Assert.True(aDriver.Left == null, aDriver.Left);
				// The bank recorded which medium the issued TAN went to.
				Assert.Equal("Tablet", ((XmlElement)_Customer(aBank).SelectSingleNode("tan[@ref]")).GetAttribute("medium"));
				Assert.Equal(1, aBank.Load().SelectNodes("//account[@number='1234567']/booking[@amount='-25.00']").Count);
			}
		}

		[Fact]
		public void EditSavesTheNewValues()
		{
			// No bank is contacted here; the address only has to be a valid value to edit.
			FinContact aContact = _Contact("http://127.0.0.1:1/");
			// Matched by type name, so the test needs no direct reference to the edit form's type.
			using (FormDriver aDriver = new FormDriver().Then<Form>(f => f.GetType().Name == "FinContactEditForm", f =>
			{
				FormDriver.Find<TextBox>(f, t => t.Name == "Name").Text = "Meine Bank";
				FormDriver.Find<TextBox>(f, t => t.Name == "Adresse").Text = "http://127.0.0.1:2/";
				f.AcceptButton.PerformClick();
			}))
			{
				Assert.Equal(DialogResult.OK, m_aAdmin.EditContact(aContact, "Bearbeiten"));
				Assert.True(aDriver.Left == null, aDriver.Left);
				// Finding the contact under the new name with the new address shows the edit was
				// saved to the folder.
				Assert.Equal("http://127.0.0.1:2/", _Find("Meine Bank").CommAddress);
			}
		}

		[Fact]
		public void EditRefusesTheNameOfAnotherContact()
		{
			// The name "Andere Bank" is taken first, so the rename below collides with it.
			_Contact("http://127.0.0.1:1/", "Andere Bank");
			FinContact aContact = _Contact("http://127.0.0.1:1/");
			// Steps: rename to the taken name, confirm the message box, and cancel when the edit
			// form comes back.
			using (FormDriver aDriver = new FormDriver()
				.Then<Form>(f => f.GetType().Name == "FinContactEditForm", f =>
				{
					FormDriver.Find<TextBox>(f, t => t.Name == "Name").Text = "Andere Bank";
					f.AcceptButton.PerformClick();
				})
				.Answer(DialogResult.OK)
				.Then<Form>(f => f.GetType().Name == "FinContactEditForm", f => f.CancelButton.PerformClick()))
			{
				Assert.Equal(DialogResult.Cancel, m_aAdmin.EditContact(aContact, "Bearbeiten"));
				Assert.True(aDriver.Left == null, aDriver.Left);
				// Testbank is still listed, so the refused rename was not kept.
				Assert.NotNull(_Find("Testbank"));
			}
		}

		[Theory]
		[InlineData(DialogResult.Yes, false)]
		[InlineData(DialogResult.No, true)]
		public void DeleteRemovesTheContactWhenTheUserAgrees(DialogResult nAnswer, bool fKept)
		{
			// The answer to the confirmation box decides the outcome: Yes deletes, No keeps.
			FinContact aContact = _Contact("http://127.0.0.1:1/");
			using (FormDriver aDriver = new FormDriver().Answer(nAnswer))
			{
				m_aAdmin.DeleteContact(aContact, "Löschen");
				Assert.True(aDriver.Left == null, aDriver.Left);
				Assert.Equal(fKept, _Find("Testbank") != null);
			}
		}

		[Fact]
		public void ExportedContactIsImportedUnderAFreeName()
		{
			FinContact aContact = _Contact("http://127.0.0.1:1/");
			string sFile = Path.Combine(m_sFolder, "export.bak");
			// Exports the contact that is already in the folder, so the import meets its name.
			aContact.SaveAs(sFile);

			FinContact aImported = m_aAdmin.ImportContact(sFile);

			// The name is taken, so the import gets the next free suffix " (2)".
			Assert.Equal("Testbank (2)", aImported.ContactName);
			Assert.Equal(2, m_aAdmin.ContactCount);
			Assert.Equal("user1", _Find("Testbank (2)").UserID);
		}

		[Fact]
		public void ChangePasswordFormKeepsAskingWhenTheRepeatDiffers()
		{
			// The form is shown directly, outside any admin job.
			using (FinChangePasswordForm aForm = new FinChangePasswordForm("Passwort", false))
			using (FormDriver aDriver = new FormDriver()
				.Then<FinChangePasswordForm>(f => _EnterPasswords(f, "123456", "654321", "654322"))
				.Answer(DialogResult.OK)
				.Then<FinChangePasswordForm>(f => _EnterPasswords(f, "123456", "654321", "654321")))
			{
				// Set before ShowDialog; every password entered has six digits, so the length rule
				// passes.
				aForm.PasswordMinLength = 6;
				// The cast picks the ShowDialog overload that takes a FinContact.
				Assert.Equal(DialogResult.OK, aForm.ShowDialog((FinContact)null));
				Assert.True(aDriver.Left == null, aDriver.Left);
				Assert.Equal("654321", aForm.NewPassword);
			}
		}

		private static void _EnterPasswords(FinChangePasswordForm aForm, string sOld, string sNew, string sRepeat)
		{
			// Reached by reflection on private field names. If a field is renamed, GetField
			// returns null and the cast line throws.
			string[] vsFields = { "m_aOldPasswordTextBox", "m_aNewPasswordTextBox", "m_aRepeatTextBox" };
			string[] vsValues = { sOld, sNew, sRepeat };
			for (int i = 0; i < 3; i++)
				((TextBox)typeof(FinChangePasswordForm).GetField(vsFields[i],
					System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(aForm)).Text = vsValues[i];
			aForm.AcceptButton.PerformClick();
		}
	}
}
