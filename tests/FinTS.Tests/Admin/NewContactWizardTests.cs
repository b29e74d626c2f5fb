/*
 * Walks the new-contact wizard by queueing one FormDriver step per wizard state before NewContact
 * is called. Each step fits the wizard only in its expected state, fills its visible text box and
 * presses the next or finish button. Which states come up depends on the banks file: a bank listed
 * there leads from the user to its TAN procedures, while an unknown bank asks for address and
 * version. Each test has its own temporary contact folder.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Galvira.FinTS;
using Galvira.FinTS.Admin;
using Galvira.FinTS.Banks;
using Xunit;

namespace FinTS.Tests.Admin
{
	/// <summary>
	/// The PIN/TAN path of the new-contact wizard (FinAdmin.NewContact): its states, as the banks file
	/// decides them, filled in as a user does, up to the contact in the folder.
	/// </summary>
	[Collection("FinAdmin windows")]
	public class NewContactWizardTests : IDisposable
	{
		private readonly string m_sFolder = Path.Combine(Path.GetTempPath(), "finwizard-" + Guid.NewGuid().ToString("N"));

		public NewContactWizardTests()
		{
			Directory.CreateDirectory(m_sFolder);
		}

		public void Dispose()
		{
			Directory.Delete(m_sFolder, true);
		}

		/// <summary>The banks file of the stand-in bank (stubs/FinTSBank/FinBanks.dat).</summary>
		private static FinBanksFile _StandInBanks()
		{
			// Walks up from the test's base directory, so the file is found from any output depth.
			// FileNotFoundException is thrown when no ancestor holds it.
			for (DirectoryInfo aDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); aDir != null; aDir = aDir.Parent)
			{
				string sFile = Path.Combine(aDir.FullName, "stubs", "FinTSBank", "FinBanks.dat");
				if (File.Exists(sFile))
				{
					FinBanksFile aBanks = new FinBanksFile();
					aBanks.Load(sFile);
					return aBanks;
				}
			}
			throw new FileNotFoundException("FinBanks.dat");
		}

		/// <summary>Queues a step for the wizard in the given state: fill its text box (if a text is given), go on.</summary>
		private static FormDriver _At(FormDriver aDriver, FinWizardState nState, string sText = null, Action<Form> aAct = null)
		{
			// State is an int, so the enum is cast. The step fits only while the wizard shows that
			// state.
			return aDriver.Then<FinWizardNewContactForm>(w => w.State == (int)nState, w =>
			{
				if (sText != null)
					FormDriver.Find<TextBox>(w, t => t.Visible).Text = sText;
				if (aAct != null)
					aAct(w);
				// Found by the German button caption, so a changed caption leaves the step unable
				// to go on.
				FormDriver.Find<Button>(w, b => b.Text == "Weiter >" || b.Text == "Fertig").PerformClick();
			});
		}

		[Fact]
		public void BankInTheBanksFileLeadsToItsTanProcedures()
		{
			FinAdmin aAdmin = new FinAdmin(new FinContactFolder(m_sFolder, null), _StandInBanks());
			// The first step picks the PIN/TAN medium by clicking its link through
			// FormDriver.Click.
			FormDriver aDriver = new FormDriver().Then<FinWizardNewContactForm>(w => w.State == (int)FinWizardState.SelectSecurityMedia,
				w => FormDriver.Click(FormDriver.Find<LinkLabel>(w, l => l.Text == "PIN / TAN")));
			_At(aDriver, FinWizardState.SelectBankCode, "12345678");
			_At(aDriver, FinWizardState.SelectUser, "user1");
			_At(aDriver, FinWizardState.SelectTanProc, null, w =>
			{
				ComboBox aProcs = FormDriver.Find<ComboBox>(w, c => c.Visible);
				Assert.Equal(2, aProcs.Items.Count);   // one-step and the bank's smsTAN
				// Selected by prefix, as ListBox.FindString does for combo boxes too.
				aProcs.SelectedIndex = aProcs.FindString("Mobile TAN");
			});
			_At(aDriver, FinWizardState.Finish);

			using (aDriver)
			{
				FinContact aContact = aAdmin.NewContact(null, "Neu");
				Assert.True(aDriver.Left == null, aDriver.Left);
				// Name and address come from the banks file, not from anything typed.
				Assert.Equal("Stand-in Bank", aContact.ContactName);
				Assert.Equal("http://127.0.0.1:3000/", aContact.CommAddress);
				Assert.Equal("smsTAN", aContact.TanProcedure);
				Assert.Equal(1, aAdmin.ContactCount);
			}
		}

		[Fact]
		public void UnknownBankAsksAddressAndVersion()
		{
			// An empty banks file makes the bank unknown, so the wizard asks for address and
			// version.
			FinAdmin aAdmin = new FinAdmin(new FinContactFolder(m_sFolder, null), new FinBanksFile());
			FormDriver aDriver = new FormDriver().Then<FinWizardNewContactForm>(w => w.State == (int)FinWizardState.SelectSecurityMedia,
				w => FormDriver.Click(FormDriver.Find<LinkLabel>(w, l => l.Text == "PIN / TAN")));
			_At(aDriver, FinWizardState.SelectBankCode, "12345678");
			_At(aDriver, FinWizardState.SelectUser, "user1");
			_At(aDriver, FinWizardState.SelectCommAddress, "http://127.0.0.1:3000/");
			// Only pressed on, so the preset version is kept.
			_At(aDriver, FinWizardState.SelectVersion);
			// At Finish the text box takes the contact's name.
			_At(aDriver, FinWizardState.Finish, "Meine Bank");

			using (aDriver)
			{
				FinContact aContact = aAdmin.NewContact(null, "Neu");
				Assert.True(aDriver.Left == null, aDriver.Left);
				Assert.Equal("Meine Bank", aContact.ContactName);
				Assert.Equal("user1", aContact.UserID);
				Assert.Equal(FinCommService.Https, aContact.CommService);
				// No TAN procedure is chosen along this path.
				Assert.Null(aContact.TanProcedure);
				Assert.Equal(1, aAdmin.ContactCount);
			}
		}

		[Fact]
		public void InvalidBankCodeKeepsTheWizardThere()
		{
			FinAdmin aAdmin = new FinAdmin(new FinContactFolder(m_sFolder, null), new FinBanksFile());
			FormDriver aDriver = new FormDriver().Then<FinWizardNewContactForm>(w => w.State == (int)FinWizardState.SelectSecurityMedia,
				w => FormDriver.Click(FormDriver.Find<LinkLabel>(w, l => l.Text == "PIN / TAN")));
			// The code contains a letter. The message box that follows is confirmed, and the
			// wizard is expected still at SelectBankCode, where it is cancelled.
			_At(aDriver, FinWizardState.SelectBankCode, "1234567x");
			aDriver.Answer(DialogResult.OK)
				.Then<FinWizardNewContactForm>(w => w.State == (int)FinWizardState.SelectBankCode, w => w.CancelButton.PerformClick());

			using (aDriver)
			{
				// A cancelled wizard returns null and adds nothing to the folder.
				Assert.Null(aAdmin.NewContact(null, "Neu"));
				Assert.True(aDriver.Left == null, aDriver.Left);
				Assert.Equal(0, aAdmin.ContactCount);
			}
		}
	}
}
