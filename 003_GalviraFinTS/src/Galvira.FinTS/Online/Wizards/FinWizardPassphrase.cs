/*
 * A wizard page that asks for the key file password. It adds a repeat field when a new key file is
 * to be created, and a user name field when the security media requires one. OnPanelActivate
 * chooses between creating and opening a file from the media state, shows the matching fields and
 * may prefill the user name. The text handlers enable the wizard's Next button only while the
 * visible fields are consistent. OnPanelNext checks the input, creates or authenticates the key
 * file through the wizard's SecMedia, and stores the user name on the wizard only on success.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using Galvira.FinTS;
using Galvira.FinTS.Online;

namespace Galvira.FinTS.Admin {
public class FinWizardPassphrase : FinWizardPanel {

    private Label m_aPasswordLabel;
    private TextBox m_aPasswordTextBox;
    private Label m_aRepeatBodyTextLabel;
    private TextBox m_aRepeatTextBox;

    private Label m_aUserNameLabel;
    private Label m_aUserNameBodyTextLabel;
    private TextBox m_aUserNameTextBox;

    /// <summary>
    /// True when this page creates a new key file instead of opening the selected one. It is set on
    /// each activation and decides both whether the repeat field is shown and whether
    /// _CreateKeyFile or _OpenKeyFile runs.
    /// </summary>
    private bool m_fCreate;


    public FinWizardPassphrase() : 
        base("Passwort für Schlüsseldatei", 
          "Geben Sie hier das Passwort für die gewählte Schlüsseldatei ein.") {

        // controls
        m_aPasswordLabel = new Label();
        m_aPasswordTextBox = new TextBox();
        m_aRepeatBodyTextLabel = new Label();
        m_aRepeatTextBox = new TextBox();

        m_aUserNameLabel = new Label();
        m_aUserNameBodyTextLabel = new Label();
        m_aUserNameTextBox = new TextBox();

        // designer
        m_aPasswordLabel.Font = FinUI.HeadingTextFont;
        m_aPasswordLabel.ForeColor = FinUI.HeadingTextColor;
        m_aPasswordLabel.Bounds = new Rectangle(48, 80, 404, 24);
        m_aPasswordLabel.Text = "Passwort";

        m_aPasswordTextBox.Font = FinUI.FormFont;
        m_aPasswordTextBox.ForeColor = FinUI.ControlForeColor;
        m_aPasswordTextBox.MaxLength = 256;
        m_aPasswordTextBox.PasswordChar = '\u25CF';  // smallblackcircle
        m_aPasswordTextBox.Bounds = new Rectangle(48, 104, 404, 21);
        m_aPasswordTextBox.KeyPress += new KeyPressEventHandler(PasswordTextBox_KeyPress);
        m_aPasswordTextBox.TextChanged += new EventHandler(PasswordTextBox_TextChanged);

        m_aRepeatBodyTextLabel.Font = FinUI.FormFont;
        m_aRepeatBodyTextLabel.ForeColor = FinUI.BodyTextColor;
        m_aRepeatBodyTextLabel.Bounds = new Rectangle(48, 128, 404, 32);
        m_aRepeatBodyTextLabel.Text = 
            "Die Schlüsseldatei wird neu angelegt. " +
            "Wiederholen Sie hier das oben gewählte Passwort mit dem die neue Schlüsseldatei geschützt werden soll.";

        m_aRepeatTextBox.Font = FinUI.FormFont;
        m_aRepeatTextBox.ForeColor = FinUI.ControlForeColor;
        m_aRepeatTextBox.MaxLength = 256;
        m_aRepeatTextBox.PasswordChar = '\u25CF';  // smallblackcircle
        m_aRepeatTextBox.Bounds = new Rectangle(48, 160, 404, 20);
        m_aRepeatTextBox.KeyPress += new KeyPressEventHandler(RepeatTextBox_KeyPress);
        m_aRepeatTextBox.TextChanged += new EventHandler(RepeatTextBox_TextChanged);

        m_aUserNameLabel.Font = FinUI.HeadingTextFont;
        m_aUserNameLabel.ForeColor = FinUI.HeadingTextColor;
        m_aUserNameLabel.Bounds = new Rectangle(48, 192, 404, 24);

        m_aUserNameBodyTextLabel.Font = FinUI.FormFont;
        m_aUserNameBodyTextLabel.ForeColor = FinUI.BodyTextColor;
        m_aUserNameBodyTextLabel.Bounds = new Rectangle(48, 216, 404, 32);
        m_aUserNameBodyTextLabel.Text = "Geben Sie hier den Benutzernamen für die gewählte Schlüsseldatei an.";

        m_aUserNameTextBox.Font = FinUI.FormFont;
        m_aUserNameTextBox.ForeColor = FinUI.ControlForeColor;
        m_aUserNameTextBox.MaxLength = 256;
        m_aUserNameTextBox.Bounds = new Rectangle(48, 248, 404, 20);
        m_aUserNameTextBox.TextChanged += new EventHandler(UserNameTextBox_TextChanged);
        m_aUserNameTextBox.KeyPress += new KeyPressEventHandler(UserNameTextBox_KeyPress);

        // add controls
        m_aPasswordLabel.Parent = this;
        m_aPasswordTextBox.Parent = this;
        m_aRepeatBodyTextLabel.Parent = this;
        m_aRepeatTextBox.Parent = this;
        m_aUserNameLabel.Parent = this;
        m_aUserNameBodyTextLabel.Parent = this;
        m_aUserNameTextBox.Parent = this;
    }


    internal override void OnPanelActivate(FinWizardForm aWiz) {
        // The page works only inside a FinWizardNewContactForm; any other wizard makes this cast
        // throw.
        FinWizardNewContactForm aWiz1 = (FinWizardNewContactForm)aWiz;

        // If current media is not selected, 
        // then ask user to create new keyfile.

        switch (aWiz.SecMedia.State) {
            // A Null state means no key file exists yet, so a new one is created. An Authenticated
            // media is cancelled so the password is checked again. Any other state leaves
            // m_fCreate as it was.
            case FinSecurityMediaState.Null:
                m_fCreate = true;
                break;
            case FinSecurityMediaState.Selected:
                m_fCreate = false;
                break;
            case FinSecurityMediaState.Authenticated:
                aWiz.SecMedia.Cancel();  // keyfile is open; close it first
                m_fCreate = false;
                break;
        }

        _UpdateRepeat();
        _UpdateUserName(aWiz);
        // The user name is prefilled only when the box is visible and empty, so text already in it
        // is kept across activations.
        if (m_aUserNameTextBox.Visible && m_aUserNameTextBox.TextLength==0) {
            m_aUserNameTextBox.Text = FinSecurityMediaFST.GuessUserName(aWiz1.KeyFileName);
        }
        _UpdateNextButton();
        m_aPasswordTextBox.Select();
    }
    

    internal override bool OnPanelNext(FinWizardForm aWiz) {
        FinWizardNewContactForm aWiz1 = (FinWizardNewContactForm)aWiz;
        
        // Ensure passphrase matches repeated verification.
        string sPassword = m_aPasswordTextBox.Text;
        string sComparePassword = m_aRepeatTextBox.Text;
        // Both boxes are cleared before any check, so after every failed attempt below the
        // password must be typed again, as the mismatch message asks. The repeat is compared only
        // when its box is shown, which is in create mode.
        m_aPasswordTextBox.Text = null;
        m_aRepeatTextBox.Text = null;
        if (m_aRepeatTextBox.Visible && sPassword!=sComparePassword) {
            MessageBox.Show(
                "Die Passwortwiederholung stimmt nicht mit dem Passwort überein. Bitte geben Sie das Passwort und die Passwortwiederholung erneut ein.",
                aWiz.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            m_aPasswordTextBox.Select();
            return false;
        }

        // Confirm whether no password should be used.
        if (sPassword=="") {
            // Button2 makes Cancel the default, so pressing Enter in this dialog returns to
            // password entry.
            DialogResult aChoice = MessageBox.Show(
                "Sie haben kein Passwort eingegeben! " +
                "Klicken Sie auf [OK] um mit einem leeren Passwort fortzufahren, " +
                "klicken Sie auf [Abbrechen] um ein Passwort einzugeben.", 
                aWiz.Text, 
                MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
            if (aChoice!=DialogResult.OK) {
                m_aPasswordTextBox.Select();
                return false;
            }
        }

        // validate username
        string sUserName = m_aUserNameTextBox.Text;
        if (m_aUserNameTextBox.Visible) {
            if (sUserName=="") {
                MessageBox.Show("Bitte geben Sie einen Benutzernamen ein.", aWiz.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                m_aUserNameTextBox.Select();
                return false;
            }
            // MaxLength limits only typed input, so a longer name can still come from the guessed
            // value set in OnPanelActivate.
            if (sUserName.Length>256) {
                MessageBox.Show("Der Benutzername kann nicht länger als 256 Zeichen sein.", 
                    aWiz.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                m_aUserNameTextBox.SelectAll();
                m_aUserNameTextBox.Select();
                return false;
            }
        }

        // Create or open keyfile.
        bool fOk;
        if (m_fCreate)  fOk = _CreateKeyFile(aWiz1, sPassword, sUserName);
        else            fOk = _OpenKeyFile(aWiz1, sPassword, sUserName);
        
        if (fOk)  aWiz1.UserName = sUserName;
        return fOk;
    }


    private void PasswordTextBox_KeyPress(object sender, KeyPressEventArgs e) {
        // Enter moves to the next visible field, or calls Next when there is none. Handled is set
        // so the TextBox does not process the character itself.
        if (e.KeyChar=='\r') {  // skip controls that don't apply
            if (m_aRepeatTextBox.Visible)  {
                m_aRepeatTextBox.Select();
                e.Handled = true;
            } else if (m_aUserNameTextBox.Visible) {
                m_aUserNameTextBox.Select();
                e.Handled = true;
            } else {
                // When neither extra field is shown, _UpdateNextButton always enables Next, so
                // calling Next here needs no further check.
                FinWizardForm wiz = (FinWizardForm)this.Parent;
                wiz.Next();
                e.Handled = true;
            }
        }
    }


    private void PasswordTextBox_TextChanged(object sender, EventArgs e) {
        _UpdateNextButton();
    }
    
    
    private void RepeatTextBox_KeyPress(object sender, KeyPressEventArgs e) {
        if (e.KeyChar=='\r') {  // skip controls that don't apply
            if (m_aUserNameTextBox.Visible) {
                m_aUserNameTextBox.Select();
                e.Handled = true;
            } else if (m_aPasswordTextBox.TextLength==m_aRepeatTextBox.TextLength) {
                FinWizardForm wiz = (FinWizardForm)this.Parent;
                wiz.Next();
                e.Handled = true;
            }
        }
    }


    private void RepeatTextBox_TextChanged(object sender, EventArgs e) {
        _UpdateNextButton();
    }


    private void UserNameTextBox_TextChanged(object sender, EventArgs e) {
        _UpdateNextButton();
    }


    private void UserNameTextBox_KeyPress(object sender, KeyPressEventArgs e) {
        if (e.KeyChar=='\r') {
            FinWizardForm wiz = (FinWizardForm)this.Parent;
            wiz.Next();
            e.Handled = true;
        }
    }


    /// <summary>
    /// Only the lengths of the two passwords are compared. For example, "abc" and "abd" enable
    /// Next, and OnPanelNext then reports the mismatch. The method returns early while the panel
    /// has no parent wizard.
    /// </summary>
    private void _UpdateNextButton() {
        FinWizardForm wiz = (FinWizardForm)this.Parent;
        if (wiz==null)  return;
        if (m_aRepeatTextBox.Visible && m_aPasswordTextBox.TextLength!=m_aRepeatTextBox.TextLength) {
            wiz.NextEnabled = false;
        } else if (m_aUserNameTextBox.Visible && m_aUserNameTextBox.TextLength==0) {
            wiz.NextEnabled = false;
        } else {
            wiz.NextEnabled = true;
        }
    }


    private void _UpdateRepeat() {
        // Enable/disable repeat textbox.
        // Also clear TextBox text.
        if (m_fCreate) {
            m_aRepeatBodyTextLabel.Visible = true;
            m_aRepeatTextBox.Visible = true;
        } else {
            m_aRepeatBodyTextLabel.Visible = false;
            m_aRepeatTextBox.Visible = false;
            // Hidden repeat text is cleared, so nothing from an earlier create attempt remains
            // once the page switches to opening a file.
            m_aRepeatTextBox.Text = null;
        }
    }


    private void _UpdateUserName(FinWizardForm aWiz) {
        // Enable/disable username textbox.
        bool bVisible = ((aWiz.SecMedia.PassphraseFlags & FinSecurityMediaPassphraseFlags.UserNameRequired)!=0);
        m_aUserNameLabel.Visible = bVisible;
        m_aUserNameBodyTextLabel.Visible = bVisible;
        m_aUserNameTextBox.Visible = bVisible;
    }


    private bool _OpenKeyFile(FinWizardNewContactForm aWiz, string sPassword, string sUserName) {
        // Authenticate the selected keyfile.

        IFinSecurityMedia aSecMedia = aWiz.SecMedia;
        try {
            FinAuthenticateResult eAuth = aSecMedia.Authenticate(sUserName, sPassword);
            // A result other than Success is turned into a message by FinOnlineBanking for the key
            // file media type. Exceptions go to the catch below instead.
            if (eAuth!=FinAuthenticateResult.Success) {
                string sAuthError = FinOnlineBanking.GetAuthenticateResultMessage(eAuth, FinSecurityMediaType.KeyFile);
                MessageBox.Show(sAuthError, aWiz.Text, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                m_aPasswordTextBox.Select();
                return false;
            }
        } catch (Exception aAuthEx) {
            string sMessage = "Die Schlüsseldatei \"" + aWiz.KeyFileName  + "\" konnte nicht gelesen oder verarbeitet werden. " +
                "Möglicherweise ist die Datei defekt, oder ihr Inhalt ist nicht kompatibel.";
            try {
                 // The exception text is written next to the key file with the extension changed
                 // to "err", so bank.key becomes bank.err. If that write fails, the error is
                 // ignored and the message leaves out the log path.
                 string sErrorPath = Path.ChangeExtension(aWiz.KeyFileName, "err");
                 File.WriteAllText(sErrorPath, aAuthEx.ToString());
                 sMessage += " Ein Fehlerprotokoll wurde unter \"" + sErrorPath + "\" gespeichert.";
            } catch {  // ignore
            }
            MessageBox.Show(sMessage, aWiz.Text, MessageBoxButtons.OK, MessageBoxIcon.Stop);
            m_aPasswordTextBox.Select();
            return false;
        }

        return true;
    }


    private bool _CreateKeyFile(FinWizardNewContactForm aWiz, string sPassword, string sUserName) {
        // Create the new keyfile.

        IFinSecurityMedia aSecMedia = aWiz.SecMedia;
        try {
            // Any exception from Create is reported with the same message about write protection
            // and file rights. The exception itself is not shown.
            aSecMedia.Create(aWiz.KeyFileName, sUserName, sPassword);
        } catch (Exception) {
            MessageBox.Show("Die Schlüsseldatei \"" + aWiz.KeyFileName  + "\" konnte nicht angelegt werden. " +
                "Stellen Sie sicher, dass das Speichermedium nicht schreibgeschützt ist und Sie " +
                "die erforderlichen Systemrechte zum Anlegen einer Datei besitzen.", aWiz.Text, 
                    MessageBoxButtons.OK, MessageBoxIcon.Stop);
            m_aPasswordTextBox.SelectAll();
            m_aPasswordTextBox.Select();
            return false;
        }
        
        return true;
    }


}  // class

}  // namespace
