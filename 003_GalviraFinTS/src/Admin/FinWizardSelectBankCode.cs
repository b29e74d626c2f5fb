/*
 * Wizard step that asks for the contact's eight-digit bank code and shows the bank's name from the
 * banks file while the user types. OnPanelActivate fills in the contact's code and remembers it.
 * Each text change runs _UpdateUI. OnPanelNext checks the code, stores the bank and server lookups
 * on the wizard and writes the code to the contact.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Galvira.FinTS.Banks;
using Galvira.FinTS.Online;

namespace Galvira.FinTS.Admin
{
	/// <summary>
	/// Wizard panel: bank code (BLZ) of the new contact; looks the bank up in the banks file.
	/// </summary>
	public class FinWizardSelectBankCode : FinWizardPanel
	{
		public FinWizardSelectBankCode()
			: base("Bankleitzahl",
			"Geben Sie die Bankleitzahl des Kreditinstituts ein, bei dem Sie Online-Banking nutzen möchten.")
		{
			m_aBankCodeLabel = new Label();
			m_aBankCodeLabel.Font = FinUI.HeadingTextFont;
			m_aBankCodeLabel.ForeColor = FinUI.HeadingTextColor;
			m_aBankCodeLabel.Bounds = new Rectangle(48, 96, 404, 24);
			m_aBankCodeLabel.Text = "Bankleitzahl";

			m_aBankCodeTextBox = new TextBox();
			m_aBankCodeTextBox.Font = FinUI.FormFont;
			m_aBankCodeTextBox.ForeColor = FinUI.ControlForeColor;
			// MaxLength stops typing at eight characters but doesn't block letters; OnPanelNext
			// checks for digits.
			m_aBankCodeTextBox.MaxLength = 8;
			m_aBankCodeTextBox.Bounds = new Rectangle(48, 120, 120, 20);
			m_aBankCodeTextBox.TextChanged += new EventHandler(BankCodeTextBox_TextChanged);
			m_aBankCodeTextBox.KeyPress += new KeyPressEventHandler(BankCodeTextBox_KeyPress);

			m_aBankNameLabel = new Label();
			m_aBankNameLabel.Font = FinUI.FormBoldFont;
			m_aBankNameLabel.ForeColor = FinUI.BodyTextColor;
			m_aBankNameLabel.Bounds = new Rectangle(48, 152, 404, 40);

			m_aBankCodeLabel.Parent = this;
			m_aBankCodeTextBox.Parent = this;
			m_aBankNameLabel.Parent = this;
		}

		internal override void OnPanelActivate(FinWizardForm aWiz)
		{
			// The starting code is kept so that OnPanelNext can tell whether the user changed it.
			m_sInitialBankCode = aWiz.Contact.BankCode;
			m_aBankCodeTextBox.Text = m_sInitialBankCode;
			_UpdateUI();
			m_aBankCodeTextBox.SelectAll();
			m_aBankCodeTextBox.Select();
		}

		internal override bool OnPanelNext(FinWizardForm aWiz)
		{
			string sBankCode = m_aBankCodeTextBox.Text.Trim();
			// Only exactly eight digits pass. For example, "12345678" passes, but "1234567A"
			// enables Next in _UpdateUI and is still rejected here.
			if (sBankCode.Length != 8 || !FinUtil.IsDigits(sBankCode))
			{
				MessageBox.Show("Bitte geben Sie eine achtstellige Bankleitzahl ein.", aWiz.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				m_aBankCodeTextBox.SelectAll();
				m_aBankCodeTextBox.Select();
				return false;
			}

			FinBanksFile aBanksFile = aWiz.Admin.BanksFile;
			// If there is no banks file or the code is unknown, BankInfo and ServerInfo become
			// null and the wizard still goes on.
			aWiz.BankInfo = aBanksFile != null ? aBanksFile.FindBank(sBankCode) : null;
			aWiz.ServerInfo = aBanksFile != null ? aBanksFile.FindServer(sBankCode) : null;
			aWiz.Contact.BankCode = sBankCode;
			// Only the new-contact wizard is told that the bank code changed; other wizards using
			// this panel just get the new code.
			if (sBankCode != m_sInitialBankCode && aWiz is FinWizardNewContactForm)
				((FinWizardNewContactForm)aWiz).ContactChanged = true;
			return true;
		}

		private void BankCodeTextBox_TextChanged(object sender, EventArgs e)
		{
			_UpdateUI();
		}

		private void BankCodeTextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Enter calls the wizard's Next. Handled keeps the key from reaching the text box.
			if (e.KeyChar == '\r')
			{
				((FinWizardForm)Parent).Next();
				e.Handled = true;
			}
		}

		private void _UpdateUI()
		{
			// Returns without doing anything while the panel has no parent wizard.
			FinWizardForm aWiz = (FinWizardForm)Parent;
			if (aWiz == null)
				return;

			string sBankCode = m_aBankCodeTextBox.Text.Trim();
			FinBanksFile aBanksFile = aWiz.Admin.BanksFile;
			// The bank is looked up only at full length, so the name label stays empty for the
			// first seven characters.
			FinBanksInfo aBank = (aBanksFile != null && sBankCode.Length == 8) ? aBanksFile.FindBank(sBankCode) : null;
			m_aBankNameLabel.Text = aBank != null ? aBank.BankName : null;
			aWiz.NextEnabled = sBankCode.Length == 8;
		}

		private Label m_aBankCodeLabel;
		private TextBox m_aBankCodeTextBox;
		private Label m_aBankNameLabel;
		private string m_sInitialBankCode;
	}
}
