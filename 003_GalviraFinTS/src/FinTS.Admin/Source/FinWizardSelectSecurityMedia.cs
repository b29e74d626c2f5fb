using System;
using System.Drawing;
using System.Windows.Forms;
using Galvira.FinTS;
using Galvira.FinTS.Online;

namespace Galvira.FinTS.Admin
{
	/// <summary>
	/// Wizard panel for choosing the security medium of a new contact.
	/// </summary>
	public class FinWizardSelectSecurityMedia : FinWizardPanel
	{
	private PictureBox					m_aPinTanPictureBox;
	private LinkLabel					m_aPinTanLinkLabel;
	private Label						m_aPinTanSubLabel;
	private PictureBox					m_aKeyFilePictureBox;
	private LinkLabel					m_aKeyFileLinkLabel;
	private Label						m_aKeyFileSubLabel;
	private PictureBox					m_aSmartCardPictureBox;
	private LinkLabel					m_aSmartCardLinkLabel;
	private Label						m_aSmartCardSubLabel;
	private PictureBox					m_aCertgatePictureBox;
	private LinkLabel					m_aCertgateLinkLabel;
	private Label						m_aCertgateSubLabel;
	
		/// <summary>
		/// Create the FinWizardSelectSecurityMedia wizard panel.
		/// </summary>
		public FinWizardSelectSecurityMedia() : base("Wählen Sie das Sicherheitsmedium", "Klicken Sie auf das gewünschte Sicherheitsmedium um die Einrichtung eines entsprechenden Bankkontakts zu beginnen.")
		{
		// Each option is a row of three controls: bullet image, heading link and description. All
		// three are wired to the same handler, so a click anywhere on the row selects the option.
		m_aPinTanPictureBox = new PictureBox();
		m_aPinTanLinkLabel = new LinkLabel();
		m_aPinTanSubLabel = new Label();
		m_aKeyFilePictureBox = new PictureBox();
		m_aKeyFileLinkLabel = new LinkLabel();
		m_aKeyFileSubLabel = new Label();
		m_aSmartCardPictureBox = new PictureBox();
		m_aSmartCardLinkLabel = new LinkLabel();
		m_aSmartCardSubLabel = new Label();
		m_aCertgatePictureBox = new PictureBox();
		m_aCertgateLinkLabel = new LinkLabel();
		m_aCertgateSubLabel = new Label();

		m_aPinTanPictureBox.Cursor = Cursors.Hand;
		m_aPinTanPictureBox.Image = FinUI.CommandLinkBullet;
		// Rows are 56 pixels apart (y = 80, 136, 192, 248). Each row is 48 high, which leaves an
		// 8-pixel gap. Within a row the heading sits at y and the description at y + 20.
		m_aPinTanPictureBox.Bounds = new Rectangle(16, 80, 32, 48);
		m_aPinTanPictureBox.Click += new EventHandler(PinTan_Click);

		m_aPinTanLinkLabel.Font = FinUI.HeadingTextFont;
		m_aPinTanLinkLabel.ForeColor = FinUI.MainInstructionColor;
		m_aPinTanLinkLabel.LinkColor = FinUI.MainInstructionColor;
		m_aPinTanLinkLabel.VisitedLinkColor = FinUI.MainInstructionColor;
		m_aPinTanLinkLabel.ActiveLinkColor = FinUI.MainInstructionColor;
		// Link, visited and active colours all equal MainInstructionColor, so the heading never
		// changes colour after a click. Only the hover underline marks it as a link.
		m_aPinTanLinkLabel.LinkBehavior = LinkBehavior.HoverUnderline;
		m_aPinTanLinkLabel.Bounds = new Rectangle(45, 80, 404, 20);
		m_aPinTanLinkLabel.Text = "PIN / TAN";
		m_aPinTanLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(PinTanLinkLabel_LinkClicked);

		// The picture box and description label are plain controls that would otherwise show the
		// arrow cursor. The hand cursor keeps the whole row looking clickable.
		m_aPinTanSubLabel.Cursor = Cursors.Hand;
		m_aPinTanSubLabel.Font = FinUI.FormFont;
		m_aPinTanSubLabel.ForeColor = FinUI.FormTextColor;
		m_aPinTanSubLabel.FlatStyle = FlatStyle.System;
		m_aPinTanSubLabel.Bounds = new Rectangle(48, 100, 404, 28);
		m_aPinTanSubLabel.Text = "Richtet einen neuen Bankkontakt für ein PIN/TAN-Sicherheitsverfahren ein. Auch Zweischritt-TAN-Verfahren (iTAN, mTAN, ...) sind möglich.";
		m_aPinTanSubLabel.Click += new EventHandler(PinTan_Click);

		m_aKeyFilePictureBox.Cursor = Cursors.Hand;
		m_aKeyFilePictureBox.Image = FinUI.CommandLinkBullet;
		m_aKeyFilePictureBox.Bounds = new Rectangle(16, 136, 32, 48);
		m_aKeyFilePictureBox.Click += new EventHandler(KeyFile_Click);

		m_aKeyFileLinkLabel.Font = FinUI.HeadingTextFont;
		m_aKeyFileLinkLabel.ForeColor = FinUI.MainInstructionColor;
		m_aKeyFileLinkLabel.LinkColor = FinUI.MainInstructionColor;
		m_aKeyFileLinkLabel.VisitedLinkColor = FinUI.MainInstructionColor;
		m_aKeyFileLinkLabel.ActiveLinkColor = FinUI.MainInstructionColor;
		m_aKeyFileLinkLabel.LinkBehavior = LinkBehavior.HoverUnderline;
		m_aKeyFileLinkLabel.Bounds = new Rectangle(45, 136, 404, 20);
		m_aKeyFileLinkLabel.Text = "Schlüsseldatei";
		m_aKeyFileLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(KeyFileLinkLabel_LinkClicked);

		m_aKeyFileSubLabel.Cursor = Cursors.Hand;
		m_aKeyFileSubLabel.Font = FinUI.FormFont;
		m_aKeyFileSubLabel.ForeColor = FinUI.FormTextColor;
		m_aKeyFileSubLabel.FlatStyle = FlatStyle.System;
		m_aKeyFileSubLabel.Bounds = new Rectangle(48, 156, 404, 28);
		m_aKeyFileSubLabel.Text = "Richtet einen neuen Bankkontakt für das RDH-Sicherheitsverfahren mit Schlüsseldatei ein.";
		m_aKeyFileSubLabel.Click += new EventHandler(KeyFile_Click);

		m_aSmartCardPictureBox.Cursor = Cursors.Hand;
		m_aSmartCardPictureBox.Image = FinUI.CommandLinkBullet;
		m_aSmartCardPictureBox.Bounds = new Rectangle(16, 192, 32, 48);
		m_aSmartCardPictureBox.Click += new EventHandler(SmartCard_Click);

		m_aSmartCardLinkLabel.Font = FinUI.HeadingTextFont;
		m_aSmartCardLinkLabel.ForeColor = FinUI.MainInstructionColor;
		m_aSmartCardLinkLabel.LinkColor = FinUI.MainInstructionColor;
		m_aSmartCardLinkLabel.VisitedLinkColor = FinUI.MainInstructionColor;
		m_aSmartCardLinkLabel.ActiveLinkColor = FinUI.MainInstructionColor;
		m_aSmartCardLinkLabel.LinkBehavior = LinkBehavior.HoverUnderline;
		m_aSmartCardLinkLabel.Bounds = new Rectangle(45, 192, 404, 20);
		m_aSmartCardLinkLabel.Text = "Chipkarte";
		m_aSmartCardLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(SmartCardLinkLabel_LinkClicked);

		m_aSmartCardSubLabel.Cursor = Cursors.Hand;
		m_aSmartCardSubLabel.Font = FinUI.FormFont;
		m_aSmartCardSubLabel.ForeColor = FinUI.FormTextColor;
		m_aSmartCardSubLabel.FlatStyle = FlatStyle.System;
		m_aSmartCardSubLabel.Bounds = new Rectangle(48, 212, 404, 28);
		m_aSmartCardSubLabel.Text = "Richtet einen neuen Bankkontakt für das DDV- oder RDH-Sicherheitsverfahren mit Chipkarte ein.";
		m_aSmartCardSubLabel.Click += new EventHandler(SmartCard_Click);

		m_aCertgatePictureBox.Cursor = Cursors.Hand;
		m_aCertgatePictureBox.Image = FinUI.CommandLinkBullet;
		m_aCertgatePictureBox.Bounds = new Rectangle(16, 248, 32, 48);
		m_aCertgatePictureBox.Click += new EventHandler(Certgate_Click);

		m_aCertgateLinkLabel.Font = FinUI.HeadingTextFont;
		m_aCertgateLinkLabel.ForeColor = FinUI.MainInstructionColor;
		m_aCertgateLinkLabel.LinkColor = FinUI.MainInstructionColor;
		m_aCertgateLinkLabel.VisitedLinkColor = FinUI.MainInstructionColor;
		m_aCertgateLinkLabel.ActiveLinkColor = FinUI.MainInstructionColor;
		m_aCertgateLinkLabel.LinkBehavior = LinkBehavior.HoverUnderline;
		m_aCertgateLinkLabel.Bounds = new Rectangle(45, 248, 404, 20);
		m_aCertgateLinkLabel.Text = "Certgate Smart Card microSD";
		m_aCertgateLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(CertgateLinkLabel_LinkClicked);

		m_aCertgateSubLabel.Cursor = Cursors.Hand;
		m_aCertgateSubLabel.Font = FinUI.FormFont;
		m_aCertgateSubLabel.ForeColor = FinUI.FormTextColor;
		m_aCertgateSubLabel.FlatStyle = FlatStyle.System;
		m_aCertgateSubLabel.Bounds = new Rectangle(48, 268, 404, 28);
		// No text is set here. OnPanelActivate fills it in according to Certgate availability.
		m_aCertgateSubLabel.Click += new EventHandler(Certgate_Click);

		m_aPinTanPictureBox.Parent = this;
		m_aPinTanLinkLabel.Parent = this;
		m_aPinTanSubLabel.Parent = this;
		m_aKeyFilePictureBox.Parent = this;
		m_aKeyFileLinkLabel.Parent = this;
		m_aKeyFileSubLabel.Parent = this;
		m_aSmartCardPictureBox.Parent = this;
		m_aSmartCardLinkLabel.Parent = this;
		m_aSmartCardSubLabel.Parent = this;
		m_aCertgatePictureBox.Parent = this;
		m_aCertgateLinkLabel.Parent = this;
		m_aCertgateSubLabel.Parent = this;
		}

		/// <summary>
		/// The wizard panel is about to be activated. Do panel initialization.
		/// </summary>
		/// <param name="aWiz">
		/// Reference to the hosting FinWizardForm.
		/// </param>
		internal override void OnPanelActivate(FinWizardForm aWiz)
		{
		// Check if Certgate is supported (certgate.dll installed)
		bool
			bCertgateSupported = false;
		// Reading CertgateAvailable can throw when the Certgate subsystem is absent. Any exception
		// is swallowed and leaves bCertgateSupported false, so the Certgate row is hidden instead
		// of the panel failing to activate.
		try {
			bCertgateSupported = FinSecurityMediaCertgate.CertgateAvailable;
		}
		catch {
			// Certgate subsystem not installed
		}
		finally {
			// Setup the wizard panel according to Certgate availability
			if (bCertgateSupported == true) {
				// Visibility and description are set again on every activation, not in the
				// constructor. A change in Certgate availability therefore shows up the next time
				// this panel is entered.
				m_aCertgatePictureBox.Visible = true;
				m_aCertgateLinkLabel.Visible = true;
				m_aCertgateSubLabel.Visible = true;
				m_aCertgateSubLabel.Text = "Richtet einen neuen Bankkontakt für eine Certgate Smart Card microSD ein.";
			}
			else {
				m_aCertgatePictureBox.Visible = false;
				m_aCertgateLinkLabel.Visible = false;
				m_aCertgateSubLabel.Visible = false;
				m_aCertgateSubLabel.Text = "Um eine Certgate Smart Card microSD zu nutzen installieren Sie bitte zuerst die certgate.dll des Herstellers.";
			}
		}
		// There is nothing to do, must choose a security mechanism before proceeding
		aWiz.NextEnabled = false;
		}

		/// <summary>
		/// Hyperlink label clicked, setup creation of an account that uses PIN/TAN.
		/// </summary>
		private void PinTanLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
		// Forwards to the Click handler so that all three controls of a row share one code path.
		// The same pattern is used for the other link labels.
		PinTan_Click(sender, e);
		}

		/// <summary>
		/// PIN/TAN selected, setup creation of an account that uses PIN/TAN.
		/// </summary>
		private void PinTan_Click(object sender, EventArgs e)
		{
		// The cast requires this panel to be hosted directly by a FinWizardNewContactForm; any
		// other parent throws InvalidCastException. The same holds for the other three handlers.
		FinWizardNewContactForm
			aWiz = (FinWizardNewContactForm) Parent;

		// Activate creation of new (not-yet-inserted) contact
		aWiz.Contact = new FinContact();
		aWiz.NavigateTo((int)FinWizardState.SelectBankCode, true);
		}
		
		/// <summary>
		/// Hyperlink label clicked, setup creation of an account that uses key file.
		/// </summary>
		private void KeyFileLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
		KeyFile_Click(sender, e);
		}

		/// <summary>
		/// Key file selected, setup creation of an account that uses key file.
		/// </summary>
		private void KeyFile_Click(object sender, EventArgs e)
		{
		FinWizardNewContactForm
			aWiz = (FinWizardNewContactForm) Parent;

		// Navigate to key file selection
		aWiz.NavigateTo((int)FinWizardState.SelectKeyFile, true);
		}

		/// <summary>
		/// Hyperlink label clicked, setup creation of an account that uses smart card.
		/// </summary>
		private void SmartCardLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
		SmartCard_Click(sender, e);
		}

		/// <summary>
		/// Smart card selected, setup creation of an account that uses smart card.
		/// </summary>
		private void SmartCard_Click(object sender, EventArgs e)
		{
		FinWizardNewContactForm
			aWiz = (FinWizardNewContactForm) Parent;

		// Navigate to smart card selection
		aWiz.NavigateTo((int)FinWizardState.SelectSmartCard, true);
		}

		/// <summary>
		/// Hyperlink label clicked, setup creation of an account that uses a Certgate card.
		/// </summary>
		private void CertgateLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
		Certgate_Click(sender, e);
		}

		/// <summary>
		/// Certgate card selected, setup creation of an account that uses a Certgate card.
		/// </summary>
		private void Certgate_Click(object sender, EventArgs e)
		{
		FinWizardNewContactForm
			aWiz = (FinWizardNewContactForm) Parent;

		// Navigate to Certgate card selection
		aWiz.NavigateTo((int)FinWizardState.SelectCertgate, true);
		}
	}
}
