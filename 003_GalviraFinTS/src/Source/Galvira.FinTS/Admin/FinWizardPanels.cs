/*
 * Holds the first two panels of the security profile change wizard, which share state through the
 * FinWizardProfileChangeForm hosting them. The first panel checks the password against the old
 * contact and stores it as the form's passphrase. The second panel must run after it, because it
 * uses that passphrase to create a new RDH2 key file. It then builds a new contact from the old
 * contact's settings and the chosen profile, stores the contact in the file, and hands the file
 * name, media and contact back to the form. Returning false from OnPanelNext keeps the wizard on
 * the current panel.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Galvira.FinTS;
using Galvira.FinTS.Online;

namespace Galvira.FinTS.Admin
{
/////////////////////////////////////////////////////////////////////////////
///
/// class FinWizardWelcomeProfileChange
/// Profilwechsel Panel 1
///
/////////////////////////////////////////////////////////////////////////////

    internal class FinWizardWelcomeProfileChange : FinWizardPanel
    {
        public FinWizardWelcomeProfileChange()
            : base("Wechsel des Sicherheitsprofils",
                   "Mit dem Wechsel des Sicherheitsprofils werden eine neue Schlüsseldatei erstellt " +
                   "und neue Kundenschlüssel übermittelt. Ihre bisherigen Kundenschlüssel werden gesperrt.")
        {
            m_aPasswordLabel = new Label();
            m_aPasswordBodyText = new Label();
            m_aPasswordTextBox = new TextBox();

            m_aPasswordLabel.Font = FinUI.HeadingTextFont;
            m_aPasswordLabel.ForeColor = FinUI.HeadingTextColor;
            // Bounds are fixed pixel rectangles and all share the left edge of 48 and the width of
            // 404.
            m_aPasswordLabel.Bounds = new Rectangle(48, 80, 404, 24);
            m_aPasswordLabel.Text = "Passwort";

            m_aPasswordBodyText.Font = FinUI.FormFont;
            m_aPasswordBodyText.ForeColor = FinUI.BodyTextColor;
            m_aPasswordBodyText.Bounds = new Rectangle(48, 104, 404, 48);
            m_aPasswordBodyText.Text = "Geben Sie das Passwort für Ihr bisheriges Sicherheitsmedium " +
                                       " ein. Dieses Passwort wird auch für die neue Schlüsseldatei verwendet werden.";

            m_aPasswordTextBox.Font = FinUI.FormFont;
            m_aPasswordTextBox.ForeColor = FinUI.ControlForeColor;
            m_aPasswordTextBox.MaxLength = 256;
            // The password is masked, and MaxLength caps the input at 256 characters.
            m_aPasswordTextBox.PasswordChar = '●';
            m_aPasswordTextBox.Bounds = new Rectangle(48, 160, 404, 21);
            // Enter in the password box advances the wizard, the same as pressing Next.
            m_aPasswordTextBox.KeyPress += new KeyPressEventHandler(this.PasswordTextBox_KeyPress);

            // Setting Parent adds each control to this panel's Controls collection, which makes it
            // visible on the panel.
            m_aPasswordLabel.Parent = this;
            m_aPasswordBodyText.Parent = this;
            m_aPasswordTextBox.Parent = this;
        }

        internal override void OnPanelActivate(FinWizardForm aWiz)
        {
            m_aPasswordTextBox.Select();
        }

        internal override bool OnPanelNext(FinWizardForm aWiz)
        {
            // The cast throws InvalidCastException if the panel is used in any wizard other than
            // the profile change form.
            FinWizardProfileChangeForm frm = (FinWizardProfileChangeForm) aWiz;

            string sPWD = m_aPasswordTextBox.Text;

            // The password is checked against the old contact before anything is stored. On
            // failure the result code is turned into a message for the old media type, and the
            // panel stays open.
            FinAuthenticateResult nAuthRes = frm.OldContact.Authenticate(sPWD);
            if (nAuthRes != FinAuthenticateResult.Success) {
                string sMessage = FinOnlineBanking.GetAuthenticateResultMessage(nAuthRes, frm.OldContact.SecurityMediaType);
                MessageBox.Show(sMessage, aWiz.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Selecting all the text lets the user overwrite the wrong password directly.
                m_aPasswordTextBox.SelectAll();
                m_aPasswordTextBox.Select();
                return false;
            }

            // The second panel reads this passphrase to protect the new key file.
            frm.Passphrase = sPWD;

            return true;
        }

        private void PasswordTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r') {
                // This assumes the panel sits directly inside the wizard form. Marking the key
                // handled stops the text box from processing Enter any further.
                FinWizardForm wiz = (FinWizardForm) this.Parent;
                wiz.Next();
                e.Handled = true;
            }
        }

        private Label m_aPasswordLabel;
        private Label m_aPasswordBodyText;
        private TextBox m_aPasswordTextBox;
    }

/////////////////////////////////////////////////////////////////////////////
///
/// class FinWizardSelectNewKeyFile
/// Profilwechsel Panel 2
///
/////////////////////////////////////////////////////////////////////////////

    internal class FinWizardSelectNewKeyFile : FinWizardPanel
    {
        public FinWizardSelectNewKeyFile()
            : base("Neue Schlüsseldatei erstellen",
                   "Für den Sicherheitsprofilwechsel wird eine neue Schlüsseldatei erstellt. Wählen Sie " +
                   "hier den Namen und Speicherort der neuen Datei.")
        {
            m_aKeyFileLabel = new Label();
            m_aKeyFileTextBox = new TextBox();
            m_aKeyFileBrowseButton = new Button();
            
            m_aKeyFileLabel.Font = FinUI.HeadingTextFont;
            m_aKeyFileLabel.ForeColor = FinUI.HeadingTextColor;
            m_aKeyFileLabel.Bounds = new Rectangle(48, 80, 404, 24);
            m_aKeyFileLabel.Text = "Schlüsseldatei";

            m_aKeyFileTextBox.Font = FinUI.FormFont;
            m_aKeyFileTextBox.ForeColor = FinUI.ControlForeColor;
            m_aKeyFileTextBox.MaxLength = 256;
            m_aKeyFileTextBox.Bounds = new Rectangle(48, 104, 372, 21);
            m_aKeyFileTextBox.KeyPress += new KeyPressEventHandler(this.KeyFileTextBox_KeyPress);
            m_aKeyFileTextBox.TextChanged += new EventHandler(this.KeyFileTextBox_TextChanged);

            m_aKeyFileBrowseButton.Font = FinUI.FormFont;
            m_aKeyFileBrowseButton.ForeColor = FinUI.ControlForeColor;
            m_aKeyFileBrowseButton.FlatStyle = FlatStyle.System;
            m_aKeyFileBrowseButton.Bounds = new Rectangle(428, 104, 24, 21);
            m_aKeyFileBrowseButton.Text = "...";
            m_aKeyFileBrowseButton.Click += new EventHandler(this.KeyFileBrowseButton_Click);

            m_aKeyFileLabel.Parent = this;
            m_aKeyFileTextBox.Parent = this;
            m_aKeyFileBrowseButton.Parent = this;
        }

        /// <summary>
        /// A file name is proposed only when the old contact uses a key file. For other media types
        /// the text box keeps whatever it already holds.
        /// </summary>
        internal override void OnPanelEnter(FinWizardForm aWiz)
        {
            FinWizardProfileChangeForm frm = (FinWizardProfileChangeForm) aWiz;
            FinContact aOldContact = frm.OldContact;

            string sDefaultNewFileName;
            if (aOldContact.SecurityMediaType == FinSecurityMediaType.KeyFile) {
                // Propose default file name
                string sOldKeyFile = aOldContact.SecurityMediaID;
                // For example, bank.rdh2 becomes bank-neu.rdh2, and a name without an extension,
                // such as bank, becomes bank-neu.
                sDefaultNewFileName = Path.ChangeExtension(sOldKeyFile, null) + "-neu" + Path.GetExtension(sOldKeyFile);
                m_aKeyFileTextBox.Text = sDefaultNewFileName;
            }
        }

        internal override void OnPanelActivate(FinWizardForm aWiz)
        {
            // Next is enabled only while the box holds non-blank text, and the selected text can
            // be replaced by typing.
            _UpdateNextButton();
            m_aKeyFileTextBox.SelectAll();
            m_aKeyFileTextBox.Select();
        }

        internal override bool OnPanelNext(FinWizardForm aWiz)
        {
            FinWizardProfileChangeForm frm = (FinWizardProfileChangeForm) aWiz;

            // Surrounding spaces are trimmed, so input made only of spaces counts as empty, just
            // as in _UpdateNextButton.
            string sKeyFile = m_aKeyFileTextBox.Text.Trim();
            if (sKeyFile == "") {
                MessageBox.Show("Bitte geben Sie den Dateinamen für die neue Schlüsseldatei ein.", aWiz.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                m_aKeyFileTextBox.Select();
                return false;
            }

            IFinSecurityMedia aSecMedia = null;
            try {
                // An existing file is refused, so the old key file or any other file is never
                // overwritten.
                if (File.Exists(sKeyFile)) {
                    MessageBox.Show("Eine Datei mit dem gewählten Dateinamen existiert bereits. Bitte " +
                        "wählen Sie einen neuen Dateinamen.", aWiz.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    m_aKeyFileTextBox.SelectAll();
                    m_aKeyFileTextBox.Select();
                    return false;
                }

                // The new media is always RDH2 and uses the passphrase checked on the first panel.
                aSecMedia = new FinSecurityMediaRDH2();
                aSecMedia.Create(sKeyFile, null, frm.Passphrase);
            }
            catch {
                string sMessage = "Die Schlüsseldatei \"" + sKeyFile + "\" konnte nicht angelegt werden. Stellen Sie sicher, " +
                                  "dass das Speichermedium nicht schreibgeschützt ist und Sie die erforderlichen " +
                                  "Systemrechte zum Anlegen einer Datei besitzen.";
                MessageBox.Show(sMessage, aWiz.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                m_aKeyFileTextBox.SelectAll();
                m_aKeyFileTextBox.Select();
                return false;
            }

            frm.KeyFileName = sKeyFile;
            frm.SecMedia = aSecMedia;

            // Create new contact
            FinContact aOldContact = frm.OldContact;
            // The contact comes from the new media. Name, bank, user, communication and filter
            // settings and four named values are copied from the old contact, while the FinTS
            // version is fixed at 300.
            FinContact aContact = aSecMedia.CreateContact();
            aContact.ContactName = aOldContact.ContactName;
            aContact.CountryCode = aOldContact.CountryCode;
            aContact.BankCode = aOldContact.BankCode;
            aContact.UserID = aOldContact.UserID;
            aContact["DefaultCustID"] = aOldContact["DefaultCustID"];
            aContact["DefaultLanguage"] = aOldContact["DefaultLanguage"];
            aContact["DefaultResponseTimeout"] = aOldContact["DefaultResponseTimeout"];
            aContact["ProcPreparationVersion"] = aOldContact["ProcPreparationVersion"];
            aContact.SetCommService(aOldContact.CommService, aOldContact.CommAddress, aOldContact.CommAddressSuffix);
            aContact.SetFilterFunction(aOldContact.FilterFunction);
            aContact.FinTSVersion = 300;

            // Set security procedure parameters of the new profile
            aContact.SecurityProcCode = frm.NewSecurityProfile.SecurityProcCode;
            aContact.SecurityProcVersion = frm.NewSecurityProfile.SecurityProcVersion;

            // The contact is stored in slot 0 of the new key file before the form receives it.
            aSecMedia.StoreContact(0, aContact);
            frm.Contact = aContact;
            return true;
        }

        private void KeyFileTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r') {
                FinWizardForm wiz = (FinWizardForm) this.Parent;
                wiz.Next();
                e.Handled = true;
            }
        }

        private void KeyFileTextBox_TextChanged(object sender, EventArgs e)
        {
            _UpdateNextButton();
        }

        private void KeyFileBrowseButton_Click(object sender, EventArgs e)
        {
            // A null result means the dialog was cancelled, and the current text is kept.
            string sKeyFile = FinAdmin.BrowseForKeyFile("Schlüsseldatei anlegen...", m_aKeyFileTextBox.Text.Trim(), true);
            if (sKeyFile != null) {
                m_aKeyFileTextBox.Text = sKeyFile;
            }
            m_aKeyFileTextBox.SelectAll();
            m_aKeyFileTextBox.Select();
        }

        /// <summary>
        /// Runs on activation and on every text change, so Next tracks the box contents.
        /// </summary>
        private void _UpdateNextButton()
        {
            FinWizardForm wiz = (FinWizardForm) this.Parent;
            wiz.NextEnabled = (m_aKeyFileTextBox.Text.Trim() != "");
        }

        private Label m_aKeyFileLabel;
        private TextBox m_aKeyFileTextBox;
        private Button m_aKeyFileBrowseButton;
    }
}
