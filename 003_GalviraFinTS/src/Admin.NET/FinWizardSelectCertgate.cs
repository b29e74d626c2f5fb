namespace Galvira.FinTS.Admin
{
	using System;
	using System.Drawing;
	using System.Data;
	using System.Windows.Forms;
	
	using Galvira.FinTS.Online;


	/// <summary>
	/// Wizard panel that takes the user PIN and admin PIN, requires exactly one detected Certgate
	/// card, and selects and authenticates it. Only on success is the card handed to the wizard as
	/// SecMedia.
	/// </summary>
	public class FinWizardSelectCertgate: FinWizardPanel
	{
		private Label m_aPinLabel;
		private Label m_aPinBodyTextLabel;
		private TextBox m_aPinTextBox;
		private Label m_aAdminPinLabel;
		private Label m_aAdminPinBodyTextLabel;
		private TextBox m_aAdminPinTextBox;
		
		public FinWizardSelectCertgate(): base(
			/* Panel Caption */ "Certgate Smart Card microSD", 
			/* Label */ "Legen Sie jetzt die Certgate Smart Card microSD ein, mit der"
			+ " Sie den neuen Bankkontakt einrichten wollen."
		)
		{
			m_aPinLabel = new Label();
			m_aPinBodyTextLabel = new Label();
			m_aPinTextBox = new TextBox();
			m_aAdminPinLabel = new Label();
			m_aAdminPinBodyTextLabel = new Label();
			m_aAdminPinTextBox = new TextBox();
			
			m_aPinLabel.Font = FinUI.HeadingTextFont;
			m_aPinLabel.ForeColor = FinUI.HeadingTextColor;
			m_aPinLabel.Bounds = new Rectangle(48, 80, 404, 24);
			m_aPinLabel.Text = "User-PIN";

			m_aPinBodyTextLabel.Font = FinUI.FormFont;
			m_aPinBodyTextLabel.ForeColor = FinUI.BodyTextColor;
			m_aPinBodyTextLabel.Bounds = new Rectangle(48, 104, 404, 32);
			m_aPinBodyTextLabel.Text = "Geben Sie die Benutzer-PIN der Certgate Smart"
				+ " Card microSD ein.";

			m_aPinTextBox.Font = FinUI.FormFont;
			m_aPinTextBox.ForeColor = FinUI.ControlForeColor;
			// The limit of 8 matches the upper bound checked in _AcceptAble, so that bound can
			// only fail if this limit is raised.
			m_aPinTextBox.MaxLength = 8;
			m_aPinTextBox.PasswordChar = '\u25CF';
			m_aPinTextBox.Bounds = new Rectangle(48, 136, 404, 20);
			m_aPinTextBox.KeyPress += new KeyPressEventHandler(PinTextBox_KeyPress);
			m_aPinTextBox.TextChanged += new EventHandler(PinTextBox_TextChanged);

			m_aAdminPinLabel.Font = FinUI.HeadingTextFont;
			m_aAdminPinLabel.ForeColor = FinUI.HeadingTextColor;
			m_aAdminPinLabel.Bounds = new Rectangle(48, 164, 404, 24);
			m_aAdminPinLabel.Text = "Admin-PIN";

			m_aAdminPinBodyTextLabel.Font = FinUI.FormFont;
			m_aAdminPinBodyTextLabel.ForeColor = FinUI.BodyTextColor;
			m_aAdminPinBodyTextLabel.Bounds = new Rectangle(48, 188, 404, 32);
			m_aAdminPinBodyTextLabel.Text = "Geben Sie die Administrations-PIN der"
				+ " Certgate Smart Card microSD ein.";

			m_aAdminPinTextBox.Font = FinUI.FormFont;
			m_aAdminPinTextBox.ForeColor = FinUI.ControlForeColor;
			m_aAdminPinTextBox.MaxLength = 8;
			m_aAdminPinTextBox.PasswordChar = '\u25CF';
			m_aAdminPinTextBox.Bounds = new Rectangle(48, 220, 404, 20);
			m_aAdminPinTextBox.KeyPress += new KeyPressEventHandler(AdminPinTextBox_KeyPress);
			m_aAdminPinTextBox.TextChanged += new EventHandler(AdminPinTextBox_TextChanged);
			
			m_aPinLabel.Parent = this;
			m_aPinBodyTextLabel.Parent = this;
			m_aPinTextBox.Parent = this;
			m_aAdminPinLabel.Parent = this;
			m_aAdminPinBodyTextLabel.Parent = this;
			m_aAdminPinTextBox.Parent = this;
		}

		/// <summary>
		/// Entering this panel discards any security media and contact chosen earlier, so returning
		/// here always starts from scratch. The cast means the panel only works inside
		/// FinWizardNewContactForm.
		/// </summary>
		internal override void OnPanelActivate(FinWizardForm aWiz) 
		{
			FinWizardNewContactForm aWizNewCont = (FinWizardNewContactForm)aWiz;
			
			//// Clear Wizard 
			// 
			if (aWiz.SecMedia != null) {
				aWiz.SecMedia.Release();
				aWiz.SecMedia = null;
			}
			aWiz.Contact = null;
			aWizNewCont.ContactIndex = 0;
			aWizNewCont.ContactChanged = false;

			_AcceptAble();
			
			m_aPinTextBox.Select();
		}
		
		internal override bool OnPanelNext(FinWizardForm aWiz) 
		{
			if (!_AcceptAble()) {
				MessageBox.Show("Sie haben keine gültige User-PIN oder Admin-PIN eingegeben!", 
					aWiz.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				m_aPinTextBox.Select();
				return false;
			}

			// The PINs are copied before the boxes are cleared. Clearing here empties the boxes on
			// every exit path below, and the TextChanged it fires disables Next until both PINs
			// are typed again.
			string sUserPin = m_aPinTextBox.Text;
			string sAdminPin = m_aAdminPinTextBox.Text;

			// Clear Wizard PINs for security 
			// 
			m_aPinTextBox.Text = null;
			m_aAdminPinTextBox.Text = null;
			
			FinSecurityMediaCertgate aCertgate = new FinSecurityMediaCertgate();
		
			try {
				// Exactly one card must be present. With none or several, the user gets a warning
				// and nothing is selected.
				string[] sSecMediaIDs = aCertgate.Detect();
				if (sSecMediaIDs.Length == 0) {
					MessageBox.Show("Es wurde keine Certgate Smart Card microSD gefunden!" 
						+ " Bitte überprüfen Sie den korrekten Sitz der Karte und den Anschluss"
						+ " des SD-Kartenlesers.", aWiz.Text, 
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
					m_aPinTextBox.Select();
					// Until it is assigned to the wizard, the media object belongs to this method,
					// so each failure path releases it.
					aCertgate.Release();
					return false;
				} else if (sSecMediaIDs.Length > 1) {
					MessageBox.Show("Es wurden mehrere Certgate Smart Card microSD gefunden!" 
						+ " Bitte entfernen Sie alle Karten, bis auf die neu einzurichtende"
						+ " Karte.", aWiz.Text, 
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
					m_aPinTextBox.Select();
					aCertgate.Release();
					return false;
				}
				
				if (!_SelectCertgate(aWiz.Text, aCertgate, sSecMediaIDs[0], sUserPin, 
					sAdminPin)) {
					m_aPinTextBox.Select();
					aCertgate.Release();
					return false;
				}
			} catch {
				MessageBox.Show("Beim Zugriff auf die Certgate Smart Card microSD"
					+ " ist ein Fehler aufgetreten. Bitte prüfen Sie den korrekten Sitz der"
					+ " Karte und den Anschluss des SD-Kartenlesers.", aWiz.Text, 
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				m_aPinTextBox.Select();
				aCertgate.Release();
				return false;
			}

			// Ownership passes to the wizard. OnPanelActivate releases it when the panel is shown
			// again.
			aWiz.SecMedia = aCertgate;
			return true;
		}
		
		/// Handle KeyPress event form PIN box.
		///
		/// This event is called every time when a key has been pressed inside the 
		/// timeout interval while the PIN box is focussed.
		private void PinTextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Enter moves on to the admin PIN instead of advancing the wizard.
			if (e.KeyChar == '\r') {
				m_aAdminPinTextBox.Select();
			}
		}

		/// Handle TextChanged event for PIN box.
		///
		/// This event is called every time when the content of the PIN box changes.
		private void PinTextBox_TextChanged(object sender, EventArgs e)
		{
			_AcceptAble();
		}
		
		/// Handle KeyPress event form admin PIN box.
		///
		/// This event is called every time when a key has been pressed inside the 
		/// timeout interval while the admin PIN box is focussed.
		private void AdminPinTextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Enter here advances the wizard. Marking the key handled keeps the text box from
			// processing it further.
			if (e.KeyChar == '\r') {
				FinWizardForm aWiz = (FinWizardForm)this.Parent;
				aWiz.Next();
				e.Handled = true;
			}
		}

		/// Handle TextChanged event for PIN box.
		///
		/// This event is called every time when the content of the PIN box changes.
		private void AdminPinTextBox_TextChanged(object sender, EventArgs e)
		{
			_AcceptAble();
		}
		

		/// Determin next button status from pin boxes
		///
		/// Enable next button if minimal length for both control's texts satisfied.
		///
		private bool _AcceptAble()
		{
			int nPinLength = m_aPinTextBox.TextLength;
			int nAdminPinLength = m_aAdminPinTextBox.TextLength;
			bool bAcceptAble = (nPinLength >= 4 
				&& nPinLength <= 8 
				&& nAdminPinLength >= 4 
				&& nAdminPinLength <= 8);

			FinWizardForm aWiz = (FinWizardForm)this.Parent;
			if (aWiz != null) {
				aWiz.NextEnabled = bAcceptAble;
			}
			return bAcceptAble;
		}
		
		////
		/// Select and authenticate Certgate
		/// 
		/// Try to authenticate the specified Certgate with the specified PIN and 
		/// adminstration PIN. On success return true, else false.
		///
		/// Returns true, on success and false otherwise.
		///
		private bool _SelectCertgate(string sCaption, FinSecurityMediaCertgate aSecMediaCertgate, string sSecMediaID, string sUserPin, string sAdminPin)
		{
			// Select the just detected Certgate
			//
			FinAuthenticateResult nAuthRes = aSecMediaCertgate.Select(sSecMediaID);
			if (nAuthRes != FinAuthenticateResult.Success) {
				_ShowAuthRes(sCaption, nAuthRes);
				return false;
			}
		
			// Authenticate Certgate using specified PIN
			//
			nAuthRes = aSecMediaCertgate.Authenticate(null, sUserPin);
			if (nAuthRes != FinAuthenticateResult.Success) {
				_ShowAuthRes(sCaption, nAuthRes);
				return false;
			}
			
			// Authenticate adminstrator of the Certgate using specified admin PIN.
			//
			nAuthRes = aSecMediaCertgate.AuthenticateAdmin(null, sAdminPin);
			if (nAuthRes != FinAuthenticateResult.Success) {
				_ShowAuthRes(sCaption, nAuthRes);
				return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// The message text comes from FinOnlineBanking for the Certgate media type, so it matches
		/// what other Certgate dialogs report.
		/// </summary>
		private void _ShowAuthRes(string sCaption, FinAuthenticateResult nAuthRes)
		{
			string sMessage = FinOnlineBanking.GetAuthenticateResultMessage(nAuthRes, 
				FinSecurityMediaType.Certgate);
			MessageBox.Show(sMessage, sCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}
}
