/*
 * Drives the admin window's new-contact wizard end to end, on a card that CardFixture resets for
 * each test. The test first builds a FormDriver queue of page steps. Each step waits for a wizard
 * state, acts on that page's controls and presses the forward button. Only then is
 * FinAdmin.NewContact called inside the driver's using block, so the queued steps act while it
 * runs. Each test owns a temporary contact folder, deleted in Dispose, and checks the result by
 * opening that folder again. The second test also runs a BankFixture so that the stored contact
 * can sync and fetch a balance.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FinTS.Tests.Admin;
using FinTS.Tests.Online;
using Galvira.FinTS;
using Galvira.FinTS.Admin;
using Galvira.FinTS.Banks;
using Galvira.FinTS.Online;
using Xunit;

namespace SmartCard.Tests
{
	/// <summary>
	/// The smart-card path of the admin window's new-contact wizard (FinAdmin.NewContact) on the stand-in DDV card,
	/// played by a FormDriver: reader list and PIN, the card's contact slot, bank code, user, address, version, name.
	/// </summary>
	[Collection("cards")]
	public class CardWizardTests : IDisposable
	{
		private CardFixture m_aFixture;
		/// <summary>
		/// xUnit makes a new instance for every test, so each test gets its own unique folder. The
		/// Single() calls below rely on the folder holding only this test's contact.
		/// </summary>
		private string m_sFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cardwizard-" + Guid.NewGuid().ToString("N"))).FullName;

		public CardWizardTests(CardFixture aFixture)
		{
			// Shared through the "cards" collection, whose tests xUnit runs one after another, so
			// the one reader is never used by two tests at once.
			m_aFixture = aFixture;
		}

		public void Dispose()
		{
			// Recursive, so it also removes the contact files the wizard wrote. xUnit calls
			// Dispose even after a failed test.
			Directory.Delete(m_sFolder, true);
		}

		/// <summary>Queues a step for the wizard in the given state (once it is ready to go on): act, then go on.</summary>
		private static FormDriver _At(FormDriver aDriver, FinWizardState nState, Action<Form> aAct, Func<FinWizardForm, bool> fReady = null)
		{
			// The step fires only when the form shows the given state and the optional extra
			// condition holds, so slow pages are not advanced early. After the action it clicks
			// whichever button reads "Weiter >" or "Fertig".
			return aDriver.Then<FinWizardNewContactForm>(w => w.State == (int)nState && (fReady == null || fReady(w)), w =>
			{
				if (aAct != null)
					aAct(w);
				FormDriver.Find<Button>(w, b => b.Text == "Weiter >" || b.Text == "Fertig").PerformClick();
			});
		}

		private static string _Box(Form aWiz)
		{
			// Returns the text of the first visible text box. On the bank code and user pages the
			// test types nothing, so this is the value the wizard filled in from the card.
			return FormDriver.Find<TextBox>(aWiz, t => t.Visible).Text;
		}

		[Fact]
		public void NewContactFromTheCard()
		{
			// The DDV card carries a bank record, and the wizard reads bank code and user from it;
			// the asserts after NewContact check those filled-in values.
			m_aFixture.FreshCard("ddv");
			FinAdmin aAdmin = new FinAdmin(new FinContactFolder(m_sFolder, null), new FinBanksFile());
			string[] vsReaders = null;
			string sBankCode = null, sUser = null;
			// Uses Then rather than _At because choosing the link alone leads to the smart-card
			// page; no forward button is pressed here.
			FormDriver aDriver = new FormDriver().Then<FinWizardNewContactForm>(w => w.State == (int)FinWizardState.SelectSecurityMedia,
				w => FormDriver.Click(FormDriver.Find<LinkLabel>(w, l => l.Text == "Chipkarte" && l.Visible)));
			_At(aDriver, FinWizardState.SelectSmartCard, w =>
			{
				// The reader list is kept for an assert after the wizard has closed; 12345 is the
				// DDV card's PIN.
				vsReaders = FormDriver.Find<ListBox>(w).Items.Cast<string>().ToArray();
				FormDriver.Find<TextBox>(w, t => t.Visible).Text = "12345";
			});
			// Slot 0 is the card slot that holds the bank record.
			_At(aDriver, FinWizardState.SelectContactIndex, w => FormDriver.Find<ListView>(w).Items[0].Selected = true);
			_At(aDriver, FinWizardState.SelectBankCode, w => sBankCode = _Box(w));
			_At(aDriver, FinWizardState.SelectUser, w => sUser = _Box(w));
			_At(aDriver, FinWizardState.SelectCommAddress, w => FormDriver.Find<TextBox>(w, t => t.Visible).Text = "127.0.0.1:3000");
			_At(aDriver, FinWizardState.SelectVersion, w =>
			{
				// The version box is told apart from the procedure box only by its index being 3.
				// The other visible combo box must then show the procedure the wizard chose for
				// this card.
				FormDriver.Find<ComboBox>(w, c => c.Visible).SelectedIndex = 3;   // FinTS 3.0
				Assert.Equal("DDV-1", FormDriver.Find<ComboBox>(w, c => c.Visible && c.SelectedIndex != 3).Text);
			});
			// Last page: the contact's name, checked later as ContactName.
			_At(aDriver, FinWizardState.Finish, w => FormDriver.Find<TextBox>(w, t => t.Visible).Text = "Chipkarte");

			using (aDriver)
			{
				FinContact aContact = aAdmin.NewContact(null, "Neu");
				// Left is null only when no queued step is left over; otherwise its text becomes
				// the failure message.
				Assert.True(aDriver.Left == null, aDriver.Left);
				Assert.NotNull(aContact);
			}
			Assert.Contains(CardFixture.READER, vsReaders);
			Assert.Equal("12345678", sBankCode);
			Assert.Equal("1234567890", sUser);
			// the contact as the folder keeps it, on the card it came from
			FinContact aStored = new FinContactFolder(m_sFolder, null).Cast<FinContact>().Single();
			Assert.Equal("Chipkarte", aStored.ContactName);
			Assert.Equal("DDV", aStored.SecurityProcCode);
			Assert.Equal("127.0.0.1:3000", aStored.CommAddress);
			// The stored contact opens the card again with its PIN. Only after that is its
			// SecurityMedia read for slot 0.
			Assert.Equal(FinAuthenticateResult.Success, aStored.Authenticate("12345"));
			Assert.Equal("1234567890", aStored.SecurityMedia.ObtainContact(0).UserID);
			// Hands back the card medium that Authenticate opened.
			aStored.Release();
		}

		[Fact]
		public void NewZkaContactSyncsAndGetsTheBalance()
		{
			// The ZKA card brings no bank record, so bank code and user are typed in. The bank
			// serves that code and customer, with one account opened at 1000.00, the figure
			// checked at the end.
			m_aFixture.FreshCard("zka");
			using (BankFixture aBank = new BankFixture("<bank code='12345678'><customer id='1234567890'/>"
				+ "<account number='1234567' customer='1234567890' currency='EUR' opening='1000.00'/></bank>"))
			{
				FinAdmin aAdmin = new FinAdmin(new FinContactFolder(m_sFolder, null), new FinBanksFile());
				FormDriver aDriver = new FormDriver().Then<FinWizardNewContactForm>(w => w.State == (int)FinWizardState.SelectSecurityMedia,
					w => FormDriver.Click(FormDriver.Find<LinkLabel>(w, l => l.Text == "Chipkarte" && l.Visible)));
				_At(aDriver, FinWizardState.SelectSmartCard, w => FormDriver.Find<TextBox>(w, t => t.Visible).Text = "123456");
				_At(aDriver, FinWizardState.SelectContactIndex, w => FormDriver.Find<ListView>(w).Items[0].Selected = true);
				_At(aDriver, FinWizardState.SelectBankCode, w => FormDriver.Find<TextBox>(w, t => t.Visible).Text = "12345678");
				_At(aDriver, FinWizardState.SelectUser, w => FormDriver.Find<TextBox>(w, t => t.Visible).Text = "1234567890");
				_At(aDriver, FinWizardState.SelectCommAddress, w => FormDriver.Find<TextBox>(w, t => t.Visible).Text = aBank.Address.Substring(7).TrimEnd('/'));
				_At(aDriver, FinWizardState.SelectVersion, w =>
				{
					FormDriver.Find<ComboBox>(w, c => c.Visible).SelectedIndex = 3;   // FinTS 3.0
					// For this card the wizard chooses RDH-8.
					Assert.Equal("RDH-8", FormDriver.Find<ComboBox>(w, c => c.Visible && c.SelectedIndex != 3).Text);
				});
				// the bank's keys fetched and confirmed, the card's keys submitted: by the links of the pages (the wizard is
				// disabled until the fetch script has returned and reset the confirmation, so a click before that is lost)
				aDriver.Then<FinWizardNewContactForm>(w => w.State == (int)FinWizardState.InitBankKeys,
					w => FormDriver.Click(FormDriver.Find<LinkLabel>(w, l => l.Visible && l.Text.StartsWith("Bankschlüssel abrufen"))));
				// The box is ticked only once the form is enabled again, the bank's ciphering key
				// is on the contact, and no FinDocketForm is still visible.
				_At(aDriver, FinWizardState.InitBankKeys, w => FormDriver.Find<CheckBox>(w).Checked = true,
					w => w.Enabled && w.Contact.GetBankKey(FinSecureKeyType.BankCipheringKey) != null && !Application.OpenForms.OfType<FinDocketForm>().Any(f => f.Visible));
				// The same page state is matched twice. This step clicks the submit link first,
				// then the next step waits for NextEnabled.
				aDriver.Then<FinWizardNewContactForm>(w => w.State == (int)FinWizardState.InitUserKeys,
					w => FormDriver.Click(FormDriver.Find<LinkLabel>(w, l => l.Visible && l.Text.StartsWith("Kundenschlüssel einreichen"))));
				// Null action: nothing to set, only wait and press forward.
				_At(aDriver, FinWizardState.InitUserKeys, null, w => w.NextEnabled);
				_At(aDriver, FinWizardState.Finish, w => FormDriver.Find<TextBox>(w, t => t.Visible).Text = "ZKA-Karte");
				using (aDriver)
				{
					FinContact aNew = aAdmin.NewContact(null, "Neu");
					// On failure the message also joins the driver's Docket lines with " / ", to
					// show what the wizard reported.
					Assert.True(aDriver.Left == null, aDriver.Left + " | " + string.Join(" / ", aDriver.Docket));
					Assert.NotNull(aNew);
				}

				// the contact as the folder keeps it: sync and balance with the card's PIN
				FinContact aStored = new FinContactFolder(m_sFolder, null).Cast<FinContact>().Single();
				// The credentials supply the card PIN 123456. The balance must be the opening 1000
				// for the new contact to count as working with the bank.
				FinOnlineBanking aBanking = new FinOnlineBanking(new CardBankTests.Docket(), new CardBankTests.Credentials { Pin = "123456" }, null, null);
				Assert.Equal(1000m, CardBankTests._SyncAndBalance(aBanking, aStored));
			}
		}
	}
}
