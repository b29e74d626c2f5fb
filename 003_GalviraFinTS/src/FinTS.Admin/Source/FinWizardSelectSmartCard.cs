using System.Drawing;
using System.Windows.Forms;
using Galvira.FinTS;
using Galvira.FinTS.Online;
using Galvira.Swift;
using Galvira.SmartCard.PcSc;

namespace Galvira.FinTS.Admin
{
	/// <summary>
	/// Wizard panel for selecting and authenticating a chip card.
	/// </summary>
	public class FinWizardSelectSmartCard : FinWizardPanel
	{
	private Label						m_aPinLabel;
	private Label						m_aPinBodyTextLabel;
	private TextBox						m_aPinTextBox;
	private Label						m_aReaderLabel;
	private Label						m_aReaderBodyTextLabel;
	private ListBox						m_aReaderListBox;
	
		/// <summary>
		/// Create the FinWizardSelectSmartCard wizard panel.
		/// </summary>
		public FinWizardSelectSmartCard() : base("Chipkarte auswählen", "Legen Sie jetzt die HBCI- bzw. FinTS-Chipkarte ein, mit der Sie den neuen Bankkontakt einrichten wollen.")
		{
		m_aPinLabel = new Label();
		m_aPinBodyTextLabel = new Label();
		m_aPinTextBox = new TextBox();
		m_aReaderLabel = new Label();
		m_aReaderBodyTextLabel = new Label();
		m_aReaderListBox = new ListBox();

		m_aPinLabel.Font = FinUI.HeadingTextFont;
		m_aPinLabel.ForeColor = FinUI.HeadingTextColor;
		m_aPinLabel.Bounds = new Rectangle(48, 80, 404, 24);
		m_aPinLabel.Text = "Chipkarten-PIN";

		m_aPinBodyTextLabel.Font = FinUI.FormFont;
		m_aPinBodyTextLabel.ForeColor = FinUI.BodyTextColor;
		m_aPinBodyTextLabel.Bounds = new Rectangle(48, 104, 404, 32);
		m_aPinBodyTextLabel.Text = "Geben Sie die PIN der Chipkarte ein. Falls für Ihre Chipkarte noch keine PIN vergeben wurde, dann geben Sie die gewünschte PIN ein.";

		m_aPinTextBox.Font = FinUI.FormFont;
		m_aPinTextBox.ForeColor = FinUI.ControlForeColor;
		m_aPinTextBox.MaxLength = 256;
		m_aPinTextBox.PasswordChar = '●';
		m_aPinTextBox.Bounds = new Rectangle(48, 136, 404, 20);
		m_aPinTextBox.KeyPress += new KeyPressEventHandler(PinTextBox_KeyPress);

		m_aReaderLabel.Font = FinUI.HeadingTextFont;
		m_aReaderLabel.ForeColor = FinUI.HeadingTextColor;
		m_aReaderLabel.Bounds = new Rectangle(48, 168, 404, 24);
		m_aReaderLabel.Text = "Chipkartenleser";

		m_aReaderBodyTextLabel.Font = FinUI.FormFont;
		m_aReaderBodyTextLabel.ForeColor = FinUI.BodyTextColor;
		m_aReaderBodyTextLabel.Bounds = new Rectangle(48, 192, 404, 16);
		m_aReaderBodyTextLabel.Text = "Folgende PC/SC Chipkartenleser sind auf diesem System installiert:";

		m_aReaderListBox.Font = FinUI.FormFont;
		m_aReaderListBox.ForeColor = FinUI.ControlForeColor;
		m_aReaderListBox.BorderStyle = BorderStyle.None;
		m_aReaderListBox.IntegralHeight = true;
		// The list is for information only. The card is detected automatically in OnPanelNext, not
		// picked from this list.
		m_aReaderListBox.SelectionMode = SelectionMode.None;
		m_aReaderListBox.Sorted = true;
		m_aReaderListBox.Bounds = new Rectangle(48, 216, 404, 80);

		m_aPinLabel.Parent = this;
		m_aPinBodyTextLabel.Parent = this;
		m_aPinTextBox.Parent = this;
		m_aReaderLabel.Parent = this;
		m_aReaderBodyTextLabel.Parent = this;
		m_aReaderListBox.Parent = this;
		}

		/// <summary>
		/// The wizard panel is about to be activated. Do panel initialization.
		/// </summary>
		/// <param name="aWiz">
		/// Reference to the hosting FinWizardForm.
		/// </param>
		internal override void OnPanelActivate(FinWizardForm aWiz)
		{
		FinWizardNewContactForm wnd = (FinWizardNewContactForm) aWiz;

		// Clean current settings from previous actions
		if(wnd.SecMedia != null) {
			// A medium kept from an earlier pass through this panel is released before a new card
			// is detected. Contact state is reset so the new card starts from nothing.
			wnd.SecMedia.Release();
			wnd.SecMedia = null;
		}
		wnd.Contact = null;
		wnd.ContactIndex = 0;
		wnd.ContactChanged = false;

		// Fill list with installed smart card readers
		int nReaderCount = _FillReaderList(wnd.Text);
		// Next is enabled only when at least one reader was listed. The count is also 0 when the
		// PC/SC context could not be obtained.
		wnd.NextEnabled = (nReaderCount > 0);
		
		// Set keyboard focus to PIN text box
		m_aPinTextBox.Select();
		}

		/// <summary>
		/// The wizard panel is about to be traversed forwards. Do panel finalization.
		/// </summary>
		/// <param name="aWiz">
		/// Reference to the hosting FinWizardForm.
		/// </param>
		/// <returns>
		/// <c>true</c> to navigate to the next panel; <c>false</c> to cancel
		/// navigation and stay on the current panel.
		/// </returns>
		internal override bool OnPanelNext(FinWizardForm aWiz)
		{
		// Get the PIN of the smart card
		string sPin = m_aPinTextBox.Text;
		// The box is cleared as soon as the PIN is read, so the PIN does not stay in the control
		// whether validation succeeds or fails. The failure paths below clear it again and return
		// focus to it.
		m_aPinTextBox.Text = null;
		// An empty PIN is accepted only after confirmation. The default button is Cancel
		// (Button2), so pressing Enter in the dialog returns to PIN entry.
		if (sPin == "") {
			// Warn if empty PIN was entered
			DialogResult Result = MessageBox.Show(
					"Sie haben keine PIN eingegeben! Klicken Sie auf [OK] um mit einer leeren PIN fortzufahren, klicken Sie auf [Abbrechen] um eine PIN einzugeben.", 
					aWiz.Text, 
					MessageBoxButtons.OKCancel,
					MessageBoxIcon.Warning,
					MessageBoxDefaultButton.Button2);
			if (Result != DialogResult.OK) {
				m_aPinTextBox.Select();
				return false;
			}
		}
		
		// Detect the smart card type installed into the smart card reader
		IFinSecurityMedia aCard = null;
		string sSecMediaID = null;
		try {
			// A null result means no supported card was found. sSecMediaID is filled here for use
			// by Select.
			aCard = FinSecurityMediaSmartCard.DetectSmartCard(out sSecMediaID);
			if (aCard == null) {
				// No supported smart card is inserted
				MessageBox.Show(
					"Es wurde keine unterstützte HBCI oder FinTS Chipkarte gefunden. Bitte stellen Sie sicher, dass die einzurichtende Chipkarte eingelegt ist und der Chipkartentyp unterstützt wird.", 
					aWiz.Text, 
					MessageBoxButtons.OK,
					MessageBoxIcon.Warning);
				m_aPinTextBox.Text = null;
				m_aPinTextBox.Select();
				return false;
			}

			// Select the security media on the smart card and authenticate
			if (!_SelectSmartCard(aWiz.Text, aCard, sSecMediaID, ref sPin)) {
				// On every failure path the card is released before returning false. On success it
				// is handed to SecMedia instead and released when this panel is activated again.
				aCard.Release();
				m_aPinTextBox.Text = null;
				m_aPinTextBox.Select();
				return false;
			}
		}
		catch {
			MessageBox.Show(
				"Beim Zugriff auf die Chipkarte ist ein Fehler aufgetreten. Bitte prüfen Sie den korrekten Sitz der Chipkarte. Lassen Sie die Chipkarte bis zum Abschluss der Bankkontakteinrichtung im Chipkartenleser. Möglicherweise wird die Chipkartenvariante von diesem Programm nicht unterstützt.", 
				aWiz.Text, 
				MessageBoxButtons.OK, 
				MessageBoxIcon.Error);
			if (aCard != null) {
				aCard.Release();
				m_aPinTextBox.Text = null;
				m_aPinTextBox.Select();
				aCard = null;
			}
			return false;
		}

		// PIN verified OK
		FinWizardNewContactForm wnd = (FinWizardNewContactForm) aWiz;

		// Enable secure PIN entry if the PIN is numeric
		wnd.EnableSecurePinEntry = SwiftCharset.IsNumeric(sPin);

		// Retain the smart card object for accessing later
		aWiz.SecMedia = aCard;
		
		return true;
		}

		/// <summary>
		/// Pressing [Enter] key in the PIN text box goes to the next page.
		/// </summary>
		private void PinTextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
		// Pressing [Enter] key goes to the next page
		if (e.KeyChar == '\r') {
			FinWizardForm
				aWiz = (FinWizardForm) Parent;

			aWiz.Next();
			e.Handled = true;
		}
		}

		/// <summary>
		/// Fill the card reader list with installed card readers.
		/// </summary>
		/// <returns>
		/// The number of smart card readers in the list.
		/// </returns>
		private int _FillReaderList(string sCaption)
		{
		m_aReaderListBox.Items.Clear();
		SCardResourceManager
			aResMgr = _GetCardResourceManager();
		if (aResMgr == null) {
			// Failed to get PC/SC smart card subsystem context -- warn user
			MessageBox.Show(
				"Das PC/SC Chipkartensubsystem auf diesem PC funktioniert nicht oder der PC/SC Dienst wurde nicht gestartet. Installieren Sie die Treibersoftware des Chipkartenlesers und stellen Sie sicher, dass der Chipkartenleser funktioniert bevor Sie mit der Einrichtung fortfahren.", 
				sCaption, 
				MessageBoxButtons.OK,
				MessageBoxIcon.Error);
			return 0;
		}
		
		// We now have a PC/SC smart card subsystem context
		int
			nReaderCount = 0;
		try {
			// A failure inside ListReaders is ignored. nReaderCount then stays 0, and the
			// no-reader warning below is shown.
			nReaderCount = aResMgr.ListReaders(m_aReaderListBox.Items);
		}
		catch {
			// Ignore error because will see no readers...
		}

		// Release the PC/SC smart card subsystem context
		aResMgr.ReleaseContext();
		aResMgr.Dispose();
		aResMgr = null;
		
		// If no smart card readers, warn the user
		if (nReaderCount == 0) {
			MessageBox.Show(
				"Es wurde kein PC/SC kompatibler Chipkartenleser gefunden. Bitte installieren Sie die neueste Treibersoftware des Chipkartenlesers. Diese finden Sie auf der Homepage des Herstellers.",
				sCaption, 
				MessageBoxButtons.OK,
				MessageBoxIcon.Error);
		}
		
		return nReaderCount;
		}

		/// <summary>
		/// Get the PC/SC smart card subsystem resource manager.
		/// </summary>
		/// <returns>
		/// The SCardResourceManager instance created; <c>null</c> if failed.
		/// </returns>
		private SCardResourceManager _GetCardResourceManager()
		{
		SCardResourceManager
			aResMgr = new SCardResourceManager();
		try {
			// Both a false return and an exception yield null. The instance is disposed in either
			// case, so the caller only disposes a non-null result.
			if (!aResMgr.EstablishContext(SCardContextScope.User)) {
				// Smart card subsystem context could not be established
				aResMgr.Dispose();
				aResMgr = null;
			}
		}
		catch {
			// Smart card subsystem operational error
			aResMgr.Dispose();
			aResMgr = null;
		}
		return aResMgr;
		}

		/// <summary>
		/// Select the smart card object and perform required authentication.
		/// </summary>
		/// <param name="aCard">
		/// The smart card object.
		/// </param>
		/// <param name="sSecMediaID">
		/// The smart card identifier.
		/// </param>
		/// <param name="sPin">
		/// The smart card PIN entered by the user.
		/// </param>
		private bool _SelectSmartCard(string sCaption, IFinSecurityMedia aCard, string sSecMediaID, ref string sPin)
		{
		// Select must succeed before Authenticate is attempted. A selection failure is reported
		// with the same message lookup as an authentication failure.
		FinAuthenticateResult
			aResult = aCard.Select(sSecMediaID);
		if (aResult != FinAuthenticateResult.Success) {
			// Unable to select the smart card object
			string sMessage =
				FinOnlineBanking.GetAuthenticateResultMessage(aResult, FinSecurityMediaType.SmartCard);
			MessageBox.Show(sMessage, sCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
			return false;
		}

		// Authenticate the smart card by entering PIN
		aResult = aCard.Authenticate(null, sPin);
		if (aResult == FinAuthenticateResult.Success) {
			// PIN correct, no additional processing needed
			return true;
		}

		// Handle special authentication results
		DialogResult
			oResult;
		// The card has no PIN yet. The typed PIN becomes the card's PIN; it may be empty if the
		// user confirmed that earlier. The dialog shows the PIN in plain text before committing
		// it.
		if (aResult == FinAuthenticateResult.NoPassphrase) {
			// Unactivated smart card
			oResult = MessageBox.Show(
					"Für Ihre Chipkarte wurde noch keine PIN vergeben. Klicken Sie auf [OK] um die Chipkarte jetzt mit der PIN \"" + sPin + "\" zu initialisieren.", 
					sCaption, 
					MessageBoxButtons.OKCancel,
					MessageBoxIcon.Warning);
			if (oResult != DialogResult.OK) {
				return false;
			}
			
			// Activate the smart card with the entered PIN
			aResult = aCard.InitPassphrase(null, sPin);
		}
		else if (aResult == FinAuthenticateResult.MustChangePassphrase) {
			// Force PIN change after reset
			oResult = MessageBox.Show(
					"Die PIN muss vor der ersten Verwendung geändert werden. Klicken Sie auf [OK] um die PIN jetzt zu ändern.", 
					sCaption, 
					MessageBoxButtons.OKCancel, 
					MessageBoxIcon.Warning);
			if (oResult != DialogResult.OK) {
				return false;
			}
			
			// Use Change Password wizard to force PIN change
			FinChangePasswordForm
				aForm = new FinChangePasswordForm(sCaption, false);
			aForm.Heading = "Initiale PIN-Änderung";
			aForm.Prompt = "Ändern Sie jetzt die von Ihrem Kreditinstitut vorgegebene Transport-PIN in eine persönliche PIN.";
			// The change dialog is constrained by the card's own length limits and numeric flag,
			// so the new PIN meets the card's rules before ChangePassphrase is called.
			aForm.PasswordMinLength = aCard.PassphraseMinLength;
			aForm.PasswordMaxLength = aCard.PassphraseMaxLength;
			aForm.PasswordNumeric = (aCard.PassphraseFlags & FinSecurityMediaPassphraseFlags.Numeric) != 0;
			aForm.OldPasswordLabel = "Transport-PIN:";
			aForm.NewPasswordLabel = "Neue PIN:";
			aForm.OldPassword = sPin;
			
			oResult = aForm.ShowDialog();
			if (oResult != DialogResult.OK) {
				return false;
			}
			
			// Change the smart card PIN with the entered passwords
			aResult = aCard.ChangePassphrase(null, aForm.OldPassword, aForm.NewPassword);
			if (aResult == FinAuthenticateResult.Success) {
				// sPin is updated only after the card accepted the change. On failure the caller
				// keeps the old value, and the error check below returns false.
				sPin = aForm.NewPassword;
			}
		}
		
		// Check for errors during authentication
		if (aResult != FinAuthenticateResult.Success) {
			string sMessage =
				FinOnlineBanking.GetAuthenticateResultMessage(aResult, FinSecurityMediaType.SmartCard);
			MessageBox.Show(sMessage, sCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
			return false;
		}
		return true;
		}
	}
}
