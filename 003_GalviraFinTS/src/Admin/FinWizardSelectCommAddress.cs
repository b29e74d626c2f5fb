/*
 * Wizard panel that asks for the network address of the bank's HBCI/FinTS server and stores it on
 * the wizard's contact. On activation it shows the contact's current address, or one suggested
 * from the wizard's server information. The wizard's Next button stays enabled only while the box
 * holds non-blank text. Pressing Enter in the box calls the wizard's Next method. OnPanelNext
 * validates the trimmed address and writes it to the contact with its service type and filter. It
 * also flags a changed address on the new-contact wizard.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Galvira.FinTS.Banks;
using Galvira.FinTS.Online;

namespace Galvira.FinTS.Admin
{
	/*========================================================================
	 * FinWizardSelectCommAddress
	 *========================================================================
	 * This panel asks for the web address, host name or IP address.
	 *========================================================================
	 */
	public class FinWizardSelectCommAddress: FinWizardPanel
	{
		/*-----------------------------------------------------------------------
		 * constructor
		 *-----------------------------------------------------------------------
		 */
		public FinWizardSelectCommAddress()
			:base("HBCI/FinTS Banksystem", "Für den Verbindungsaufbau wird die Internetadresse " + 
			                              "des Banksystems benötigt.")
		{
			m_aCommAddressLabel = new Label();
			m_aCommAddressSubLabel = new Label();
			m_aCommAddressTextBox = new TextBox();

			m_aCommAddressLabel.Font = FinUI.HeadingTextFont;
			m_aCommAddressLabel.ForeColor = FinUI.HeadingTextColor;
			m_aCommAddressLabel.Bounds = new Rectangle(48, 80, 404, 24);
			m_aCommAddressLabel.Text = "Internetadresse des Banksystems";

			m_aCommAddressSubLabel.Font = FinUI.FormFont;
			m_aCommAddressSubLabel.ForeColor = FinUI.BodyTextColor;
			m_aCommAddressSubLabel.Bounds = new Rectangle(48, 104, 404, 32);
			m_aCommAddressSubLabel.Text =
				"Bitte beachten Sie, dass die Internetadresse des Banksystems nicht " +
				"die Internetadresse des Webauftritts der Bank ist!";

			m_aCommAddressTextBox.Font = FinUI.FormFont;
			m_aCommAddressTextBox.ForeColor = FinUI.ControlForeColor;
			m_aCommAddressTextBox.MaxLength = 256;
			m_aCommAddressTextBox.Bounds = new Rectangle(48, 136, 404, 20);
			// Both handlers are wired before the box gets any text; the TextChanged handler copes
			// with this because _UpdateNextButton returns early while the panel has no wizard
			// parent.
			m_aCommAddressTextBox.TextChanged += new EventHandler(CommAddressTextBox_TextChanged);
			m_aCommAddressTextBox.KeyPress += new KeyPressEventHandler(CommAddressTextBox_KeyPress);

			m_aCommAddressLabel.Parent = this;
			m_aCommAddressSubLabel.Parent = this;
			m_aCommAddressTextBox.Parent = this;
		}


		/*-----------------------------------------------------------------------
		 * OnPanelActivate
		 *-----------------------------------------------------------------------
		 */
		internal override void OnPanelActivate(FinWizardForm aWiz)
		{
			// Remembered so OnPanelNext can tell whether the user changed the address; it may be
			// null for a contact that has none yet.
			m_sInitialCommAddress = aWiz.Contact.CommAddress;

			string sCommAddress = m_sInitialCommAddress;
			if (sCommAddress == null)
				sCommAddress = _SuggestCommAddress(aWiz, aWiz.Contact.IsPinTan);

			m_aCommAddressTextBox.Text = sCommAddress;
			// Selecting the whole text and focusing the box lets typing replace a suggested value
			// such as the bare scheme prefix.
			m_aCommAddressTextBox.SelectAll();
			m_aCommAddressTextBox.Select();

			// Called explicitly because assigning text equal to the current text raises no
			// TextChanged, so the button state would otherwise not be refreshed.
			_UpdateNextButton();
		}


		/*-----------------------------------------------------------------------
		 * OnPanelNext
		 *-----------------------------------------------------------------------
		 */
		internal override bool OnPanelNext(FinWizardForm aWiz)
		{
			string sCommAddress = m_aCommAddressTextBox.Text.Trim();
			FinCommService nService = FinAdmin.ValidateCommAddress(
				sCommAddress, aWiz.Text, aWiz.Contact.IsPinTan); 

			// A Null service from the validator means rejection: the text is reselected and false
			// is returned before anything is written to the contact.
			if (nService == FinCommService.Null)
				{
				m_aCommAddressTextBox.SelectAll();
				m_aCommAddressTextBox.Select();
				return false;
				}

			aWiz.Contact.SetCommService(nService, sCommAddress, null);

			// Only an HTTPS service gets the filter function set; every other service clears it,
			// so switching away from HTTPS leaves no old filter on the contact.
			if (nService == FinCommService.Https)
				aWiz.Contact.SetFilterFunction("MIM");
			else
				aWiz.Contact.SetFilterFunction(null);

			// Compares the trimmed entry with the address seen at activation; a contact that
			// started with null counts as changed as soon as any address passes validation. The
			// cast requires the hosting wizard to be a FinWizardNewContactForm.
			if (m_sInitialCommAddress != sCommAddress)
				{
				FinWizardNewContactForm aNewWiz = (FinWizardNewContactForm) aWiz;
				aNewWiz.ContactChanged = true;
				}

			return true;
		}


		/*-----------------------------------------------------------------------
		 * CommAddressTextBox_TextChanged
		 *-----------------------------------------------------------------------
		 */
		private void CommAddressTextBox_TextChanged(object sender, EventArgs e)
		{
			_UpdateNextButton();
		}


		/*-----------------------------------------------------------------------
		 * CommAddressTextBox_KeyPress
		 *-----------------------------------------------------------------------
		 */
		private void CommAddressTextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
				{
				// Enter triggers the wizard's Next, and setting Handled keeps the carriage return
				// from reaching the text box.
				FinWizardForm aWiz = (FinWizardForm) Parent;
				aWiz.Next();
				e.Handled = true;
				}
		}


		/*-----------------------------------------------------------------------
		 * _UpdateNextButton
		 *-----------------------------------------------------------------------
		 */
		private void _UpdateNextButton()
		{
			FinWizardForm aWiz = (FinWizardForm) Parent;
			if (aWiz == null)
				return;

			// Whitespace-only input counts as empty, matching the Trim in OnPanelNext.
			aWiz.NextEnabled = (m_aCommAddressTextBox.Text.Trim() != "");
		}


		/*-----------------------------------------------------------------------
		 * _SuggestCommAddress
		 *-----------------------------------------------------------------------
		 */
		private string _SuggestCommAddress(FinWizardForm aWiz, bool fPinTan)
		{
			FinBanksFile aBanksFile = aWiz.Admin.BanksFile;

			FinBanksServer aServer = aWiz.ServerInfo;
			string sCommAddress = null;

			if (aServer != null)
				{
				if (fPinTan)
					sCommAddress = aServer.HttpCommAddress;
				else
					sCommAddress = aServer.TcpCommAddress;
				}

			// With no server entry, or none for the chosen protocol, PIN/TAN contacts get just the
			// scheme prefix to complete, while other contacts get null, which leaves the box
			// empty.
			if (sCommAddress == null)
				{
				if (fPinTan)
					sCommAddress = "https://";
				else
					sCommAddress = null;
				}

			return sCommAddress;
		}


		private Label m_aCommAddressLabel;
		private Label m_aCommAddressSubLabel;
		private TextBox m_aCommAddressTextBox;

		private string m_sInitialCommAddress;
	}
}
