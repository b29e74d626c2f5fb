/*
 * Final page of the bank-contact wizard: it proposes a name for the new contact, lets the user
 * edit it and, when the wizard moves on, checks the name and writes it to the wizard's contact. On
 * entry a suggestion is built and shown in the text box. On activation the text is selected and
 * the Next button state is synced, and every text change keeps Next enabled only while the box is
 * non-empty. Pressing Enter in the box triggers the wizard's Next, which leads to OnPanelNext, and
 * only a name passing all its checks is stored and lets the wizard continue.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Galvira.FinTS.Online;

namespace Galvira.FinTS.Admin
{
	public class FinWizardFinish : FinWizardPanel
	{
		private Label m_aContactNameLabel;
		private Label m_aContactNameSubLabel;
		private TextBox m_aContactNameTextBox;
		private Label m_aGoodByeLabel;
		
		public FinWizardFinish()
			: base("Bankkontakt speichern", "Der Bankkontakt und das Sicherheitsmedium sind vollständig eingerichtet. Der Bankkontakt kann jetzt gespeichert werden.")
		{
			m_aContactNameLabel = new Label();
			m_aContactNameSubLabel = new Label();
			m_aContactNameTextBox = new TextBox();
			m_aGoodByeLabel = new Label();
			
			m_aContactNameLabel.Font = FinUI.HeadingTextFont;
			m_aContactNameLabel.ForeColor = FinUI.HeadingTextColor;
			m_aContactNameLabel.Bounds = new Rectangle(48, 80, 404, 24);
			m_aContactNameLabel.Text = "Name des Bankkontakts";
			
			m_aContactNameSubLabel.Font = FinUI.FormFont;
			m_aContactNameSubLabel.ForeColor = FinUI.BodyTextColor;
			m_aContactNameSubLabel.Bounds = new Rectangle(48, 104, 404, 32);
			m_aContactNameSubLabel.Text = "Geben Sie einen beliebigen Namen an unter dem der Bankkontakt gespeichert werden soll.";
			
			m_aContactNameTextBox.Font = FinUI.FormFont;
			m_aContactNameTextBox.ForeColor = FinUI.ControlForeColor;
			// Typing is capped at 30 characters to match the length check in OnPanelNext; text set
			// from code, such as the suggested name, is not limited by MaxLength, so OnPanelNext
			// checks the length again.
			m_aContactNameTextBox.MaxLength = 30;
			m_aContactNameTextBox.Bounds = new Rectangle(48, 136, 404, 20);
			m_aContactNameTextBox.TextChanged += new EventHandler(ContactNameTextBox_TextChanged);
			m_aContactNameTextBox.KeyPress += new KeyPressEventHandler(ContactNameTextBox_KeyPress);

			m_aGoodByeLabel.Font = FinUI.FormBoldFont;
			m_aGoodByeLabel.ForeColor = FinUI.BodyTextColor;
			m_aGoodByeLabel.Bounds = new Rectangle(48, 264, 404, 32);
			m_aGoodByeLabel.Text = "Klicken Sie auf Fertig um den Bankkontakt zu speichern und diesen Wizard zu beenden.";
			
			m_aContactNameLabel.Parent = this;
			m_aContactNameSubLabel.Parent = this;
			m_aContactNameTextBox.Parent = this;
			m_aGoodByeLabel.Parent = this;

			this.PanelFinish = true;
		}

		internal override void OnPanelEnter(FinWizardForm aWiz)
		{
			// The suggestion falls back in order: the contact's stored BankName, the bank info's
			// name, the key file's name without its directory when the medium is a key file, then
			// a fixed default; the first non-null value wins.
			string sNameSuggest = aWiz.Contact["BankName"];

			if (sNameSuggest == null && aWiz.BankInfo != null)
				sNameSuggest = aWiz.BankInfo.BankName;

			if (sNameSuggest == null && aWiz.Contact.SecurityMediaType == FinSecurityMediaType.KeyFile)
				sNameSuggest = System.IO.Path.GetFileName(aWiz.Contact.SecurityMediaID);

			if (sNameSuggest == null)
				sNameSuggest = "Neuer Bankkontakt";

			// The chosen base goes through the admin object before it fills the box; setting Text
			// raises TextChanged, which updates the Next button.
			m_aContactNameTextBox.Text = aWiz.Admin.SuggestNewContactName(sNameSuggest);
		}

		internal override void OnPanelActivate(FinWizardForm aWiz)
		{
			m_aContactNameTextBox.SelectAll();
			m_aContactNameTextBox.Select();
			this._UpdateNextButton();
		}

		internal override bool OnPanelNext(FinWizardForm aWiz)
		{
			string sName = m_aContactNameTextBox.Text;

			// Checks run in order and stop at the first failure, each showing a message,
			// refocusing the box and returning false so the wizard stays on this page.
			if (sName == "")
			{
				MessageBox.Show("Bitte geben Sie einen Namen für diesen Bankkontakt ein.", aWiz.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
				m_aContactNameTextBox.Select();
				return false;
			}
			if (sName.Length > 30)
			{
				MessageBox.Show("Bitte wählen Sie einen Namen mit maximal 30 Zeichen Länge.", aWiz.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
				m_aContactNameTextBox.Select();
				return false;
			}
			if (sName.IndexOfAny(g_vchInvalidChars) >= 0)
			{
				MessageBox.Show("Der eingegebene Name enthält nicht erlaubte Sonderzeichen. Bitte geben Sie einen Namen möglichst ohne Sonderzeichen ein.", aWiz.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
				m_aContactNameTextBox.SelectAll();
				m_aContactNameTextBox.Select();
				return false;
			}
			// A name is rejected as a duplicate when the admin object finds an existing contact
			// under it.
			if (aWiz.Admin.FindContactName(sName) != null)
			{
				MessageBox.Show("Ein Bankkontakt mit dem eingegebenen Namen existiert bereits. Bitte wählen Sie einen anderen Namen für diesen Bankkontakt.", aWiz.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
				m_aContactNameTextBox.SelectAll();
				m_aContactNameTextBox.Select();
				return false;
			}

			// Only a name passing all four checks is written to the contact.
			aWiz.Contact.ContactName = sName;
			return true;
		}

		private void ContactNameTextBox_TextChanged(object sender, EventArgs e)
		{
			this._UpdateNextButton();
		}

		private void ContactNameTextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				// Enter acts like the wizard's Next button; marking the key handled keeps the text
				// box from processing it further.
				FinWizardForm wiz = (FinWizardForm)this.Parent;
				wiz.Next();
				e.Handled = true;
			}
		}

		private void _UpdateNextButton()
		{
			FinWizardForm wiz = (FinWizardForm)this.Parent;
			// The null check covers calls made before the panel has a parent.
			if (wiz == null)
				return;

			wiz.NextEnabled = m_aContactNameTextBox.TextLength > 0;
		}

		/// <summary>
		/// Characters that make OnPanelNext reject a name wherever they appear in it.
		/// </summary>
		static readonly char[] g_vchInvalidChars = new char[] { '"', '<', '>', '|', '\\', '/', ';', ':', '*', '?' };
	}
}
