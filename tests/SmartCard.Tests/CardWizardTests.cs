using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FinTS.Tests.Admin;
using Galvira.FinTS;
using Galvira.FinTS.Admin;
using Galvira.FinTS.Banks;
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
		private string m_sFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cardwizard-" + Guid.NewGuid().ToString("N"))).FullName;

		public CardWizardTests(CardFixture aFixture)
		{
			m_aFixture = aFixture;
		}

		public void Dispose()
		{
			Directory.Delete(m_sFolder, true);
		}

		/// <summary>Queues a step for the wizard in the given state: act, then go on.</summary>
		private static FormDriver _At(FormDriver aDriver, FinWizardState nState, Action<Form> aAct)
		{
			return aDriver.Then<FinWizardNewContactForm>(w => w.State == (int)nState, w =>
			{
				if (aAct != null)
					aAct(w);
				FormDriver.Find<Button>(w, b => b.Text == "Weiter >" || b.Text == "Fertig").PerformClick();
			});
		}

		private static string _Box(Form aWiz)
		{
			return FormDriver.Find<TextBox>(aWiz, t => t.Visible).Text;
		}

		[Fact]
		public void NewContactFromTheCard()
		{
			m_aFixture.FreshCard("ddv");
			FinAdmin aAdmin = new FinAdmin(new FinContactFolder(m_sFolder, null), new FinBanksFile());
			string[] vsReaders = null;
			string sBankCode = null, sUser = null;
			FormDriver aDriver = new FormDriver().Then<FinWizardNewContactForm>(w => w.State == (int)FinWizardState.SelectSecurityMedia,
				w => FormDriver.Click(FormDriver.Find<LinkLabel>(w, l => l.Text == "Chipkarte" && l.Visible)));
			_At(aDriver, FinWizardState.SelectSmartCard, w =>
			{
				vsReaders = FormDriver.Find<ListBox>(w).Items.Cast<string>().ToArray();
				FormDriver.Find<TextBox>(w, t => t.Visible).Text = "12345";
			});
			_At(aDriver, FinWizardState.SelectContactIndex, w => FormDriver.Find<ListView>(w).Items[0].Selected = true);
			_At(aDriver, FinWizardState.SelectBankCode, w => sBankCode = _Box(w));
			_At(aDriver, FinWizardState.SelectUser, w => sUser = _Box(w));
			_At(aDriver, FinWizardState.SelectCommAddress, w => FormDriver.Find<TextBox>(w, t => t.Visible).Text = "127.0.0.1:3000");
			_At(aDriver, FinWizardState.SelectVersion, w =>
			{
				FormDriver.Find<ComboBox>(w, c => c.Visible).SelectedIndex = 3;   // FinTS 3.0
				Assert.Equal("DDV-1", FormDriver.Find<ComboBox>(w, c => c.Visible && c.SelectedIndex != 3).Text);
			});
			_At(aDriver, FinWizardState.Finish, w => FormDriver.Find<TextBox>(w, t => t.Visible).Text = "Chipkarte");

			using (aDriver)
			{
				FinContact aContact = aAdmin.NewContact(null, "Neu");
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
			Assert.Equal(FinAuthenticateResult.Success, aStored.Authenticate("12345"));
			Assert.Equal("1234567890", aStored.SecurityMedia.ObtainContact(0).UserID);
			aStored.Release();
		}
	}
}
