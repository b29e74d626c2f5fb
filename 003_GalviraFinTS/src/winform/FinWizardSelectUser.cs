/*
 * Wizard panel that asks for the user ID and an optional customer ID of the contact being set up.
 * On activation it loads both values from the wizard's contact, remembers them, and adjusts
 * labels, intro text and customer field visibility from the bank server entry. On Next it
 * validates the trimmed input, writes it back to the contact and marks the contact as changed when
 * either value differs from the loaded one. The Next button stays enabled only while the user ID
 * is not blank.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Galvira.FinTS.Banks;
using Galvira.FinTS.Online;

namespace Galvira.FinTS.Admin
{
	public class FinWizardSelectUser : FinWizardPanel
	{
		public FinWizardSelectUser()
			: base("Benutzeridentifizierung", 
			"Für die Anmeldung am Banksystem ist eine eindeutige Benutzeridentifizierung erforderlich. Die erforderlichen Daten erhalten Sie im Zweifelsfall bei Ihrer Bank.")
		{
			// intro body
			m_aIntroBodyText = new Label();
			m_aIntroBodyText.Font = FinUI.FormBoldFont;
			m_aIntroBodyText.ForeColor = FinUI.BodyTextColor;
			m_aIntroBodyText.Bounds = new Rectangle(48, 80, 404, 56);

			// label: UserID
			m_aUserLabel = new Label();
			m_aUserLabel.Font = FinUI.HeadingTextFont;
			m_aUserLabel.ForeColor = FinUI.HeadingTextColor;
			m_aUserLabel.Bounds = new Rectangle(48, 144, 404, 24);

			// user id input
			m_aUserTextBox = new TextBox();
			m_aUserTextBox.Font = FinUI.FormFont;
			m_aUserTextBox.ForeColor = FinUI.ControlForeColor;
			// Input is capped at 30 characters; OnPanelNext checks the same limit on the trimmed
			// text.
			m_aUserTextBox.MaxLength = 30;
			m_aUserTextBox.Bounds = new Rectangle(48, 168, 404, 20);
			m_aUserTextBox.TextChanged += new EventHandler(UserTextBox_TextChanged);
			m_aUserTextBox.KeyPress += new KeyPressEventHandler(UserTextBox_KeyPress);

			// label: CustomerID
			m_aCustomerLabel = new Label();
			m_aCustomerLabel.Font = FinUI.HeadingTextFont;
			m_aCustomerLabel.ForeColor = FinUI.HeadingTextColor;
			m_aCustomerLabel.Bounds = new Rectangle(48, 204, 404, 24);

			// customer id input
			m_aCustomerTextBox = new TextBox();
			m_aCustomerTextBox.Font = FinUI.FormFont;
			m_aCustomerTextBox.ForeColor = FinUI.ControlForeColor;
			m_aCustomerTextBox.MaxLength = 30;
			m_aCustomerTextBox.Bounds = new Rectangle(48, 228, 404, 20);
			m_aCustomerTextBox.KeyPress += new KeyPressEventHandler(CustomerTextBox_KeyPress);

			// add controls
			m_aIntroBodyText.Parent = this;
			m_aUserLabel.Parent = this;
			m_aUserTextBox.Parent = this;
			m_aCustomerLabel.Parent = this;
			m_aCustomerTextBox.Parent = this;
		}

		internal override void OnPanelActivate(FinWizardForm aWiz)
		{
			// The initial values are kept so OnPanelNext can tell whether the user edited
			// anything.
			m_sInitialUser = aWiz.Contact.UserID;
			m_sInitialCustomer = aWiz.Contact["DefaultCustID"];

			m_aUserTextBox.Text = m_sInitialUser;
			m_aCustomerTextBox.Text = m_sInitialCustomer;

			_UpdateUI(aWiz);
			_UpdateNextButton();
			// Puts focus in the user box with its text selected, so typing replaces the loaded
			// value.
			m_aUserTextBox.SelectAll();
			m_aUserTextBox.Select();
		}

		internal override bool OnPanelNext(FinWizardForm aWiz)
		{
			// Requires the new-contact wizard; any other wizard type makes this cast throw.
			FinWizardNewContactForm aWiz2 = (FinWizardNewContactForm)aWiz;

			string sUser = m_aUserTextBox.Text.Trim();
			string sCustomer = m_aCustomerTextBox.Text.Trim();
			if (sUser == "")
			{
				MessageBox.Show("Bitte geben Sie eine Benutzerkennung, bzw. Anmeldekontonummer für diesen Bankkontakt ein.", aWiz.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				m_aUserTextBox.Select();
				return false;
			}
			if (sUser.Length > 30)
			{
				MessageBox.Show("Die Benutzerkennung kann nicht länger als 30 Zeichen sein. Bitte geben Sie eine kürzere Benutzerkennung ein.", aWiz.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				m_aUserTextBox.SelectAll();
				m_aUserTextBox.Select();
				return false;
			}
			if (sCustomer.Length > 30)
			{
				MessageBox.Show("Die Kunden-ID kann nicht länger als 30 Zeichen sein. Bitte geben Sie eine kürzere Kunden-ID ein.", aWiz.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				m_aCustomerTextBox.SelectAll();
				m_aCustomerTextBox.Select();
				return false;
			}
			// An empty customer ID is stored as null, so a contact without one compares equal:
			// initial null and an empty box give null, and ContactChanged stays unset.
			if (sCustomer == "")
				sCustomer = null;
            
			aWiz.Contact.UserID = sUser;
			aWiz.Contact["DefaultCustID"] = sCustomer;
			if (m_sInitialUser != sUser || m_sInitialCustomer != sCustomer)
				aWiz2.ContactChanged = true; // contact changed

			return true;
		}

		private void UserTextBox_TextChanged(object sender, EventArgs e)
		{
			_UpdateNextButton();
		}

		private void UserTextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				// Enter moves on to the customer box when it is shown; when it is hidden Enter
				// advances the wizard directly.
				if (m_aCustomerTextBox.Visible)
				{
					m_aCustomerTextBox.Select();
				}
				else
				{
					FinWizardForm aWiz = (FinWizardForm)Parent;
					aWiz.Next();
				}
				// Marking the key handled keeps the text box from processing the Enter itself.
				e.Handled = true;
			}
		}

		private void CustomerTextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				FinWizardForm aWiz = (FinWizardForm)Parent;
				aWiz.Next();
				e.Handled = true;
			}
		}

		private void _UpdateUI(FinWizardForm aWiz) 
		{
			FinWizardNewContactForm aWiz2 = (FinWizardNewContactForm)aWiz;
			FinBanksFile aBanksFile = aWiz.Admin.BanksFile;
			FinBanksServer aServer = null; 
			// The banks file may be absent, and FindServer may not know the bank code; both leave
			// aServer null and select the generic texts.
			if (aBanksFile != null)
				aServer = aBanksFile.FindServer(aWiz.Contact.BankCode);

			// Server-specific texts apply only to PIN/TAN contacts whose bank is found in the
			// banks file.
			if (aServer != null && aWiz.Contact.IsPinTan)
			{
				string sAdvice = aServer.Advice;
				string sUserLabel = aServer.UserLabel;
				string sCustLabel = aServer.CustLabel;

				m_aIntroBodyText.Text = sAdvice;
				if (sUserLabel != null)
					m_aUserLabel.Text = sUserLabel;
				else
					m_aUserLabel.Text = "Benutzerkennung";

				if (sCustLabel != null)
				{
					m_aCustomerLabel.Text = sCustLabel;
					_ShowCustomer(true);
				}
				else
				{
					m_aCustomerLabel.Text = "Kunden-ID";
					// Without a server label the customer field is shown only in expert mode.
					_ShowCustomer(aWiz2.ExpertMode);
				}
			}
			else
			{
				// generic rules
				m_aIntroBodyText.Text = "Einige Banken benötigen eine zusätzliche Kunden-ID. Falls Sie von Ihrer Bank keine Kunden-ID erhalten haben, lassen Sie dieses Feld einfach leer.";

				m_aUserLabel.Text = "Benutzerkennung";
				m_aCustomerLabel.Text = "Kunden-ID";
				_ShowCustomer(true);
			}
		}

		private void _UpdateNextButton()
		{
			FinWizardForm aWiz = (FinWizardForm)Parent;
			// Parent is null while the panel is not yet placed in a wizard, and then the button is
			// left alone.
			if (aWiz == null)
				return;

			aWiz.NextEnabled = (m_aUserTextBox.Text.Trim() != "");
		}

		private void _ShowCustomer(bool fVisible)
		{
			m_aCustomerLabel.Visible = fVisible;
			m_aCustomerTextBox.Visible = fVisible;
		}

		private Label m_aIntroBodyText;
		private Label m_aUserLabel;
		private TextBox m_aUserTextBox;
		private Label m_aCustomerLabel;
		private TextBox m_aCustomerTextBox;
		private string m_sInitialUser;
		private string m_sInitialCustomer;
	}
}
