using System;
using System.IO;
using System.Windows.Forms;
using Galvira.FinTS;
using Galvira.FinTS.Admin;
using Galvira.FinTS.Banks;
using Galvira.FinTS.Online;
using FinTS.Tests.Admin;
using FinTS.Tests.Online;
using Xunit;

namespace FinTS.Tests.Certgate
{
	/// <summary>
	/// The Certgate path of the new-contact wizard (FinAdmin.NewContact) on a card of the certgate.dll
	/// stand-in (its own card file), against the stand-in bank over RDH-2; then the admin window's sync
	/// and a balance (FinService) with the keys on the card.
	/// </summary>
	[Collection("FinAdmin windows")]
	public class CertgateWizardTests : IDisposable
	{
		private const string Data = "<bank code='12345678' name='Testbank'><customer id='cguser' name='C. Gate'/>"
			+ "<account number='1234567' customer='cguser' iban='DE02123456780001234567' currency='EUR' opening='250.00'/></bank>";

		/// <summary>
		/// xUnit makes a new instance per test, so each run gets its own folder for the contact
		/// files and the card file.
		/// </summary>
		private readonly string m_sFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cgwizard-" + Guid.NewGuid().ToString("N"))).FullName;

		public CertgateWizardTests()
		{
			// The card file path reaches the card library through a process-wide variable, so it
			// is set before any wizard step runs.
			Environment.SetEnvironmentVariable("CERTGATE_CARD_FILE", Path.Combine(m_sFolder, "card"));
		}

		public void Dispose()
		{
			// Recursive, so the card file and every contact file written during the test go with
			// the folder.
			Directory.Delete(m_sFolder, true);
		}

		/// <summary>Queues a step for the wizard in the given state: fill its visible text boxes, act, go on.</summary>
		private static FormDriver _At(FormDriver aDriver, FinWizardState nState, string[] vsTexts, Action<Form> aAct = null)
		{
			return aDriver.Then<FinWizardNewContactForm>(w => w.State == (int)nState, w =>
			{
				// Each text goes into the first visible, enabled, empty box; once filled, that box
				// no longer matches, so the texts land in the order Find walks the boxes. A null
				// array fills nothing.
				for (int i = 0; vsTexts != null && i < vsTexts.Length; i++)
					FormDriver.Find<TextBox>(w, t => t.Visible && t.Text == "" && t.Enabled).Text = vsTexts[i];
				if (aAct != null)
					aAct(w);
				// The last page shows "Fertig" where the others show "Weiter >".
				FormDriver.Find<Button>(w, b => b.Text == "Weiter >" || b.Text == "Fertig").PerformClick();
			});
		}

		/// <summary>The hash of a key in the bank's data file, as the wizard and the INI letter show it.</summary>
		private static string _Hash(BankFixture aBank, string sKey)
		{
			byte[] vbModulus = Convert.FromBase64String(aBank.Load().SelectSingleNode(sKey + "/@modulus").Value);
			// Fingerprint bytes as hex pairs split by spaces, e.g. "AB-CD-EF" becomes "AB CD EF".
			return BitConverter.ToString(new FinSecureKey(vbModulus, null).ComputeFingerprint(FinHash.RipeMD160)).Replace('-', ' ');
		}

		[Fact]
		public void NewContactOnTheCardThenSyncAndBalanceOverRdh()
		{
			using (BankFixture aBank = new BankFixture(Data))
			{
				FinAdmin aAdmin = new FinAdmin(new FinContactFolder(m_sFolder, null), new FinBanksFile());
				string sHashes = null;
				// Queued directly rather than through _At: choosing the medium is a link click,
				// with no text and no "Weiter >".
				FormDriver aDriver = new FormDriver().Then<FinWizardNewContactForm>(w => w.State == (int)FinWizardState.SelectSecurityMedia,
					w => FormDriver.Click(FormDriver.Find<LinkLabel>(w, l => l.Text == "Certgate Smart Card microSD" && l.Visible)));
				// The first text is the same PIN later given to Credential, Authenticate and
				// LogOn.
				_At(aDriver, FinWizardState.SelectCertgate, new[] { "123456", "12345678" });
				_At(aDriver, FinWizardState.SelectContactIndex, null, w => FormDriver.Find<ListView>(w).Items[2].Selected = true);
				_At(aDriver, FinWizardState.SelectBankCode, new[] { "12345678" });
				_At(aDriver, FinWizardState.SelectUser, new[] { "cguser" });
				_At(aDriver, FinWizardState.SelectCommAddress, new[] { aBank.Address.Substring(7).TrimEnd('/') });
				_At(aDriver, FinWizardState.SelectVersion, null, w =>
				{
					FormDriver.Find<ComboBox>(w, c => c.Visible).SelectedIndex = 3;   // FinTS 3.0
					// Once the version is chosen, the other visible combo box must show RDH-2.
					Assert.Equal("RDH-2", FormDriver.Find<ComboBox>(w, c => c.Visible && c.SelectedIndex != 3).Text);
				});
				_At(aDriver, FinWizardState.InitBankKeys, null, w =>
				{
					FormDriver.Click(FormDriver.Find<LinkLabel>(w, l => l.Text == "Bankschlüssel abrufen"));
					// Read here because the page is gone after the click below; the hashes are
					// checked after the wizard ends.
					sHashes = FormDriver.Find<TextBox>(w, t => t.ReadOnly).Text;
					FormDriver.Find<CheckBox>(w).Checked = true;
				});
				_At(aDriver, FinWizardState.InitUserKeys, null,
					w => FormDriver.Click(FormDriver.Find<LinkLabel>(w, l => l.Text == "Kundenschlüssel einreichen")));
				_At(aDriver, FinWizardState.Finish, null, w => FormDriver.Find<TextBox>(w, t => t.Visible).Text = "Certgate");
				aDriver.Credential(() => "123456");

				using (aDriver)
				{
					FinContact aContact = aAdmin.NewContact(null, "Neu");
					Assert.NotNull(aContact);
					aAdmin.SyncContact(null, aContact);
					// Left doubles as the failure message.
					Assert.True(aDriver.Left == null, aDriver.Left);

					// the hash shown is that of the bank's signature key; the INI letter of the card's keys names the hash
					// of the signature key the bank holds
					Assert.Contains(_Hash(aBank, "/bank/bankKey[@profile='2' and @type='S']"), sHashes.Replace("\r\n", " "));
					Assert.Equal(FinAuthenticateResult.Success, aContact.Authenticate("123456"));
					Assert.Contains(_Hash(aBank, "/bank/customer/userKey[@type='S']"), FinAdmin.IniLetterText(aContact, aContact.SecurityMedia).Replace("\r\n", " "));
					aContact.Release();
					Assert.True(aAdmin.FindContactName("Certgate").IsSynchronised);
				}

				// "Certgate" is the name typed on the Finish page.
				using (FinService aService = new FinService(aAdmin.FindContactName("Certgate"), null, "1234567", "EUR"))
				{
					Assert.True(aService.LogOn("123456"));
					// 250 is the opening balance of the account in Data.
					Assert.Equal(250m, aService.GetBalance(false).Balances[0].CurrentBal.Value);
					aService.LogOff();
				}
			}
		}
	}
}
