/*
 * Wizard step that fetches the bank's public keys, shows their fingerprints and makes the user
 * confirm them before going on. Clicking the icon or the link runs FinScriptInitBankKeys on the
 * wizard's contact. _UpdateUI then reads the contact's bank keys and sets the hash text, whether
 * the checkbox shows, and the wizard's Next button. OnPanelNext lets the wizard advance only when
 * the ciphering key exists and is either already active or confirmed; a confirmed key is activated
 * at that point.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Galvira.FinTS.Online;

namespace Galvira.FinTS.Admin
{
	/// <summary>
	/// Wizard panel: fetches the bank's public keys and shows their hash, which the user
	/// compares with the bank's INI letter before the keys are activated.
	/// </summary>
	public class FinWizardInitBankKeys : FinWizardPanel
	{
		public FinWizardInitBankKeys()
			: base("RSA-Bankschlüssel", "Für eine sichere Kommunikation benötigen Sie die öffentlichen RSA-Schlüssel Ihrer Bank.")
		{
			m_aInitBankKeysPictureBox = new PictureBox();
			m_aInitBankKeysPictureBox.Cursor = Cursors.Hand;
			m_aInitBankKeysPictureBox.Bounds = new Rectangle(16, 80, 32, 32);
			// The picture box and the link label end in the same handler, so both start the same
			// key download.
			m_aInitBankKeysPictureBox.Click += InitBankKeys_Click;

			m_aInitBankKeysLabel = new LinkLabel();
			m_aInitBankKeysLabel.Font = FinUI.HeadingTextFont;
			m_aInitBankKeysLabel.LinkColor = FinUI.MainInstructionColor;
			m_aInitBankKeysLabel.LinkBehavior = LinkBehavior.HoverUnderline;
			m_aInitBankKeysLabel.Bounds = new Rectangle(45, 80, 404, 24);
			m_aInitBankKeysLabel.Text = "Bankschlüssel abrufen";
			m_aInitBankKeysLabel.LinkClicked += InitBankKeysLabel_LinkClicked;

			m_aHashTextBox = new TextBox();
			m_aHashTextBox.Font = new Font(FontFamily.GenericMonospace, 8.25f);
			m_aHashTextBox.Multiline = true;
			m_aHashTextBox.ReadOnly = true;
			m_aHashTextBox.Bounds = new Rectangle(48, 112, 404, 120);

			m_aConfirmCheckBox = new CheckBox();
			m_aConfirmCheckBox.Text = "Der Hashwert stimmt mit dem Ini-Brief der Bank überein.";
			m_aConfirmCheckBox.Bounds = new Rectangle(48, 240, 404, 24);
			m_aConfirmCheckBox.CheckedChanged += ConfirmCheckBox_CheckedChanged;

			m_aInitBankKeysPictureBox.Parent = this;
			m_aInitBankKeysLabel.Parent = this;
			m_aHashTextBox.Parent = this;
			m_aConfirmCheckBox.Parent = this;
		}

		internal override void OnPanelActivate(FinWizardForm aWiz)
		{
			_UpdateUI(aWiz);
		}

		internal override bool OnPanelNext(FinWizardForm aWiz)
		{
			// Without a ciphering key the step can't be left. An active key passes without the
			// checkbox; an inactive one passes only when confirmed, and only then does
			// ActivateBankKeys run.
			FinSecureKey aCipherKey = aWiz.Contact.GetBankKey(FinSecureKeyType.BankCipheringKey);
			if (aCipherKey == null)
				return false;
			if (aCipherKey.KeyState != FinSecureKeyState.Active)
			{
				if (!m_aConfirmCheckBox.Checked)
					return false;
				aWiz.Contact.ActivateBankKeys();
			}
			return true;
		}

		private void InitBankKeysLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			InitBankKeys_Click(sender, e);
		}

		private void InitBankKeys_Click(object sender, EventArgs e)
		{
			// Parent is the hosting wizard; while the panel has no parent, the click does nothing.
			FinWizardForm aWiz = (FinWizardForm)Parent;
			if (aWiz == null)
				return;

			FinScriptInitBankKeys.Execute(aWiz, aWiz.Contact);
			// A new download may bring new keys, so any earlier confirmation is cleared and the
			// user must tick the box again for the hash now shown.
			m_aConfirmCheckBox.Checked = false;
			_UpdateUI(aWiz);
		}

		private void ConfirmCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			FinWizardForm aWiz = (FinWizardForm)Parent;
			if (aWiz != null)
				_UpdateUI(aWiz);
		}

		private void _UpdateUI(FinWizardForm aWiz)
		{
			FinContact aContact = aWiz.Contact;
			FinSecureKey aCipherKey = aContact.GetBankKey(FinSecureKeyType.BankCipheringKey);
			FinSecureKey aAuthKey = aContact.GetBankKey(FinSecureKeyType.BankAuthenticationKey);
			if (aCipherKey == null)
			{
				m_aInitBankKeysPictureBox.Image = FinUI.CommandLinkBullet;
				m_aHashTextBox.Text = null;
				m_aConfirmCheckBox.Visible = false;
				aWiz.NextEnabled = false;
				return;
			}

			// The fingerprint hash follows the contact's profile: RIPEMD-160 (20 bytes) up to
			// RDH-5, and SHA-256 (32 bytes) from RDH-6 on.
			FinSecurityProfile aProfile = new FinSecurityProfile(aContact.SecurityProcCode, aContact.SecurityProcVersion);
			StringBuilder sb = new StringBuilder();
			foreach (FinSecureKey aKey in new FinSecureKey[] { aCipherKey, aAuthKey })
			{
				// Only the ciphering key is required; a missing authentication key is simply left
				// out of the text.
				if (aKey == null)
					continue;
				sb.Append(aKey == aCipherKey ? "Chiffrierschlüssel:" : "Signierschlüssel:").Append("\r\n");
				byte[] vbHash = aKey.ComputeFingerprint(aProfile.FingerprintHashAlgorithm);
				// Bytes print as hex pairs with a line break after every 16th byte. A 32-byte hash
				// gives two full rows plus a blank line; a 20-byte hash gives a row of 16 and a
				// row of 4 that the following break ends.
				for (int i = 0; i < vbHash.Length; i++)
					sb.Append(vbHash[i].ToString("X2")).Append((i % 16) == 15 ? "\r\n" : " ");
				sb.Append("\r\n");
			}
			m_aHashTextBox.Text = sb.ToString();
			m_aInitBankKeysPictureBox.Image = FinUI.CommandLinkCheck;
			bool fActive = aCipherKey.KeyState == FinSecureKeyState.Active;
			m_aConfirmCheckBox.Visible = !fActive;
			// Next is enabled when the key is active or the shown hash is confirmed. The checkbox
			// is hidden once the key is active.
			aWiz.NextEnabled = fActive || m_aConfirmCheckBox.Checked;
		}

		private PictureBox m_aInitBankKeysPictureBox;
		private LinkLabel m_aInitBankKeysLabel;
		private TextBox m_aHashTextBox;
		private CheckBox m_aConfirmCheckBox;
	}
}
