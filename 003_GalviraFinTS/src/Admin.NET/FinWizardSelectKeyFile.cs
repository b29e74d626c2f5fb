/*
 * Lets the user pick an existing key file, or name a new one, as the security media for a new bank
 * contact in the wizard. Activating the panel releases any security media the wizard already holds
 * and resets its contact state. Every edit of the text box decides whether Next is enabled, and
 * Enter in the box calls the wizard's Next. On Next the trimmed name is stored in the wizard; an
 * existing file is opened and checked as a key file, while a missing one gets a fresh RDH2 media
 * object.
 */
namespace Galvira.FinTS.Admin
{
	using System;
	using System.IO;
	using System.Drawing;
	using System.Data;
	using System.Windows.Forms;
	
	using Galvira.FinTS.Online;
	
	
	public class FinWizardSelectKeyFile: FinWizardPanel
	{
		private Label m_aKeyFileLabel;
		private TextBox m_aKeyFileTextBox;
		private Button m_aKeyFileBrowseButton;
		/// <summary>
		/// The picture box and the sub label both call CreateKeyFile_Click, just as the link label
		/// does, so the bullet, heading and text below it all act as one clickable command link.
		/// </summary>
		private PictureBox m_aCreateKeyFilePictureBox;
		private LinkLabel m_aCreateKeyFileLabel;
		private Label m_aCreateKeyFileSubLabel;
		
		/// <summary>
		/// Controls get fixed pixel bounds and are parented to the panel here, so no layout code
		/// runs later.
		/// </summary>
		public FinWizardSelectKeyFile(): base(
			/* Panel Caption */ "Schlüsseldatei auswählen", 
			/* Label */ "Wählen Sie eine vorhandene Schlüsseldatei aus, " 
			+ "oder legen Sie eine neue Schlüsseldatei an."
		)
		{
			m_aKeyFileLabel = new Label();
			m_aKeyFileTextBox = new TextBox();
			m_aKeyFileBrowseButton = new Button();
			m_aCreateKeyFilePictureBox = new PictureBox();
			m_aCreateKeyFileLabel = new LinkLabel();
			m_aCreateKeyFileSubLabel = new Label();
			
			m_aKeyFileLabel.Font = FinUI.HeadingTextFont;
			m_aKeyFileLabel.ForeColor = FinUI.HeadingTextColor;
			m_aKeyFileLabel.Bounds = new Rectangle(48, 80, 404, 24);
			m_aKeyFileLabel.Text = "Schlüsseldatei";

			m_aKeyFileTextBox.Font = FinUI.FormFont;
			m_aKeyFileTextBox.ForeColor = FinUI.ControlForeColor;
			m_aKeyFileTextBox.MaxLength = 256;
			m_aKeyFileTextBox.Bounds = new Rectangle(48, 104, 372, 21);
			m_aKeyFileTextBox.KeyPress += new KeyPressEventHandler(
				KeyFileTextBox_KeyPress);
			m_aKeyFileTextBox.TextChanged += new EventHandler(
				KeyFileTextBox_TextChanged);

			m_aKeyFileBrowseButton.Font = FinUI.FormFont;
			m_aKeyFileBrowseButton.ForeColor = FinUI.ControlForeColor;
			m_aKeyFileBrowseButton.FlatStyle = FlatStyle.System;
			m_aKeyFileBrowseButton.Bounds = new Rectangle(428, 104, 24, 21);
			m_aKeyFileBrowseButton.Text = "...";
			m_aKeyFileBrowseButton.Click += new EventHandler(KeyFileBrowseButton_Click);

			
			m_aCreateKeyFilePictureBox.Cursor = Cursors.Hand;
			m_aCreateKeyFilePictureBox.Image = FinUI.CommandLinkBullet;
			m_aCreateKeyFilePictureBox.Bounds = new Rectangle(16, 140, 32, 56);
			m_aCreateKeyFilePictureBox.Click += new EventHandler(
				CreateKeyFile_Click);

			m_aCreateKeyFileLabel.Font = FinUI.HeadingTextFont;
			m_aCreateKeyFileLabel.ForeColor = FinUI.MainInstructionColor;
			m_aCreateKeyFileLabel.LinkColor = FinUI.MainInstructionColor;
			m_aCreateKeyFileLabel.VisitedLinkColor = FinUI.MainInstructionColor;
			m_aCreateKeyFileLabel.ActiveLinkColor = FinUI.MainInstructionColor;
			m_aCreateKeyFileLabel.LinkBehavior = LinkBehavior.HoverUnderline;
			m_aCreateKeyFileLabel.Bounds = new Rectangle(45, 140, 404, 24);
			m_aCreateKeyFileLabel.Text = "Neue Schlüsseldatei anlegen";
			m_aCreateKeyFileLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(
				CreateKeyFileLabel_LinkClicked);

			m_aCreateKeyFileSubLabel.Cursor = Cursors.Hand;
			m_aCreateKeyFileSubLabel.Font = FinUI.FormFont;
			m_aCreateKeyFileSubLabel.ForeColor = FinUI.FormTextColor;
			m_aCreateKeyFileSubLabel.FlatStyle = FlatStyle.System;
			m_aCreateKeyFileSubLabel.Bounds = new Rectangle(48, 164, 404, 32);
			m_aCreateKeyFileSubLabel.Text = "Wenn Sie noch keine Schlüsseldatei haben,"
				+ " dann klicken Sie hier um eine neue Schlüsseldatei anzulegen.";
			m_aCreateKeyFileSubLabel.Click += new EventHandler(CreateKeyFile_Click);
			
			m_aKeyFileLabel.Parent = this;
			m_aKeyFileTextBox.Parent = this;
			m_aKeyFileBrowseButton.Parent = this;
			m_aCreateKeyFilePictureBox.Parent = this;
			m_aCreateKeyFileLabel.Parent = this;
			m_aCreateKeyFileSubLabel.Parent = this;
		}

		/// <summary>
		/// Fills the box from the name the wizard stored on an earlier Next, so coming back to this
		/// panel shows the last name that was used.
		/// </summary>
		internal override void OnPanelEnter(FinWizardForm aWiz) 
		{
			FinWizardNewContactForm aWizNewCont = (FinWizardNewContactForm)aWiz;
			
			m_aKeyFileTextBox.Text = aWizNewCont.KeyFileName;
		}
		
		/// <summary>
		/// The casts require the hosting wizard to be a FinWizardNewContactForm, otherwise they
		/// throw InvalidCastException.
		/// </summary>
		internal override void OnPanelActivate(FinWizardForm aWiz) 
		{
			FinWizardNewContactForm aWizNewCont = (FinWizardNewContactForm)aWiz;
			
			//// Clear Wizard 
			// 
			if (aWiz.SecMedia != null) {
				// Releasing and clearing the media here means that going back and choosing another
				// file never keeps the media that was opened before.
				aWiz.SecMedia.Release();
				aWiz.SecMedia = null;
			}
			aWiz.Contact = null;
			aWizNewCont.ContactIndex = 0;
			aWizNewCont.ContactChanged = false;
			
			_UpdateNextButton();
			
			// Selecting all text before focusing means that typing replaces the whole name instead
			// of adding to it.
			m_aKeyFileTextBox.SelectAll();
			m_aKeyFileTextBox.Select();
		}

		internal override bool OnPanelNext(FinWizardForm aWiz) 
		{
			FinWizardNewContactForm aWizNewCont = (FinWizardNewContactForm)aWiz;
			
			// Trimming makes a name made only of blanks count as empty, the same test
			// _UpdateNextButton uses.
			string sKeyFilename = m_aKeyFileTextBox.Text.Trim();
			
			if (sKeyFilename == "") {
				MessageBox.Show("Bitte wählen Sie eine vorhandene Schlüsseldatei aus, oder"
					+ " geben Sie den Dateinamen einer neu anzulegenden Schlüsseldatei"
					+ " ein.", aWiz.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
				m_aKeyFileTextBox.Select();
				return false;
			}
			
			// The name is stored before the file is opened, so even when the open fails,
			// OnPanelEnter shows this name again later.
			aWizNewCont.KeyFileName = sKeyFilename;
			
			bool bRetVal;
			// Whether the file exists on disk picks the path: an existing file must pass
			// _SelectKeyFile, while a missing name gets a new FinSecurityMediaRDH2 and Next
			// succeeds without touching the disk.
			if (File.Exists(sKeyFilename)) {
				bRetVal = _SelectKeyFile(aWiz, sKeyFilename);
			} else {
				aWiz.SecMedia = new FinSecurityMediaRDH2();
				bRetVal = true;
			}
			
			return bRetVal;
		}
		
		/// Handle KeyPress event for test box.
		///
		/// This event is called every time when a key has been pressed inside the 
		/// timeout interval while the test box is focussed.
		private void KeyFileTextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Enter moves the wizard on as the Next button would, and marking the key handled
			// keeps the carriage return out of the text box.
			if (e.KeyChar == '\r') {
				FinWizardForm aWiz = (FinWizardForm)this.Parent;
				aWiz.Next();
				e.Handled = true;
			}
		}

		/// Handle TextChanged event for test box.
		///
		/// This event is called every time when the content of the text box changes.
		private void KeyFileTextBox_TextChanged(object sender, EventArgs e)
		{
			_UpdateNextButton();
		}
		
		private void KeyFileBrowseButton_Click(object sender, EventArgs e)
		{
			// The browse dialog starts from the trimmed current text, and whatever it returns
			// replaces the box content; the false argument differs from the true that
			// CreateKeyFile_Click passes.
			m_aKeyFileTextBox.Text = FinAdmin.BrowseForKeyFile("Schlüsseldatei wählen...", 
				m_aKeyFileTextBox.Text.Trim(), false);
			m_aKeyFileTextBox.SelectAll();
			m_aKeyFileTextBox.Select();
		}

		/// <summary>
		/// Forwards the link click to the same handler the picture box and sub label use.
		/// </summary>
		private void CreateKeyFileLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			CreateKeyFile_Click(sender, e);
		}
		
		private void CreateKeyFile_Click(object sender, EventArgs e)
		{
			string sKeyFilename = FinAdmin.BrowseForKeyFile(
				"Schlüsseldatei anlegen...", 
				m_aKeyFileTextBox.Text.Trim(), true);
			// A null result leaves the current text as it was, while the text is still reselected
			// below.
			if (sKeyFilename != null) {
				m_aKeyFileTextBox.Text = sKeyFilename;
			}
			m_aKeyFileTextBox.SelectAll();
			m_aKeyFileTextBox.Select();
		}
		
		////
		/// Update next button
		///
		/// Update next button depending on selected key file.
		///  
		private void _UpdateNextButton() 
		{
			// Parent is null until the panel is added to a wizard, and TextChanged can fire before
			// that, so the early return avoids dereferencing null.
			FinWizardForm aWiz = (FinWizardForm)this.Parent;
			if (aWiz == null) {
				return;
			}
			aWiz.NextEnabled = (m_aKeyFileTextBox.Text.Trim() != "");
		}

		////
		/// Open and detect key file
		/// 
		/// Try to open and authenticate the specified key file, detect the
		/// supported HBCI media version. If succesful, the detected security
		/// media is assigned to the wizard.
		/// Errors will be handled inside this method by showing error message and 
		/// selecting the key file text box.
		///
		/// Returns true, if key file successfully selected, and false otherwise.
		///
		private bool _SelectKeyFile(FinWizardForm aWiz, string sKeyFilename)
		{
			// A null from SelectKeyFile means the file was read but is not a supported HBCI or RDH
			// key file, which is reported differently from an exception.
			IFinSecurityMedia aSecMedia = null;
			try {
				aSecMedia = FinSecurityMediaKeyFile.SelectKeyFile(sKeyFilename);
				if (aSecMedia == null) {
					MessageBox.Show("Die Datei \"" + sKeyFilename
						+ "\" ist keine unterstützte HBCI oder RDH Schlüsseldatei.", 
						aWiz.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					m_aKeyFileTextBox.SelectAll();
					m_aKeyFileTextBox.Select();
					return false;
				}
			} catch (Exception e) {
				string sMessage = "Die Schlüsseldatei \"" + sKeyFilename 
					+ "\" konnte nicht gelesen oder verarbeitet werden. Möglicherweise ist"
					+ " die Datei defekt, oder ihr Inhalt ist nicht kompatibel.";
				
				// Save exception details in an error log file next to the key file.
				//
				try {  
					// The log sits next to the key file with the extension replaced, for example
					// C:\keys\bank.rdh gives C:\keys\bank.err; if writing fails, the empty catch
					// drops the log note and the message is still shown.
					string sErrorLogFilename = Path.ChangeExtension(sKeyFilename, "err");
					File.WriteAllText(sErrorLogFilename, e.ToString());
					sMessage += " Ein Fehlerprotokoll wurde unter \"" + sErrorLogFilename 
						+ "\" gespeichert.";
				} catch {
				}
				
				MessageBox.Show(sMessage, aWiz.Text, 
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				m_aKeyFileTextBox.SelectAll();
				m_aKeyFileTextBox.Select();
				return false;
			}
				
			// The wizard gets the media only after a successful open; every failure path returns
			// false and leaves SecMedia unset.
			aWiz.SecMedia = aSecMedia;
			return true;
		}
	}
}
