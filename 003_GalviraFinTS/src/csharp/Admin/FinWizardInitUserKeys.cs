/*
 * Runs the wizard step that gets the contact's two RSA user keys, the ciphering key and the
 * authentication key, from submitted to usable, and enables Next only when that is done. Every
 * view decision reads the current state of both keys from the wizard's security media; no panel
 * field remembers progress. The first action runs the online submission script. The second creates
 * the Ini letter and, while a key is still Passive, raises both keys to Active and marks the
 * wizard as waiting for the letter. After each action, and on each activation, _UpdateNextButton
 * redraws the panel from the key states, and OnPanelNext repeats the same check before it lets the
 * wizard advance.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace Galvira.FinTS.Admin
{
	/// <summary>
	/// Lays out two command-link rows, each with a bullet image, a heading link and a clickable
	/// sub-label, plus an info line beneath them.
	/// </summary>
	public class FinWizardInitUserKeys : FinWizardPanel
	{

		/// <summary>
		/// Stays empty until both keys are past New and Passive, then holds the completion message.
		/// </summary>
		private Label m_aInfoLabel;
		private PictureBox m_aInitUserKeysPictureBox;
		private LinkLabel m_aInitUserKeysLabel;
		private Label m_aInitUserKeysSubLabel;
		/// <summary>
		/// This picture box and the two labels below it form the Ini-letter row, which stays hidden
		/// while either key is missing or New.
		/// </summary>
		private PictureBox m_aIniLetterPictureBox;
		private LinkLabel m_aIniLetterLabel;
		private Label m_aIniLetterSubLabel;

		/// <summary>
		/// The base class receives the step title and description; the constructor only builds
		/// controls, and every text that depends on state is set later by _UpdateNextButton.
		/// </summary>
		public FinWizardInitUserKeys() : base("RSA-Kundenschlüssel", "Um eine sichere Kommunikation mit dem Banksystem zu ermöglichen muss dieses über Ihre öffentlichen RSA-Schlüssel verfügen.")
		{
			m_aInitUserKeysPictureBox = new PictureBox();
			m_aInitUserKeysPictureBox.Cursor = Cursors.Hand;
			// Each row uses the same offsets: image at x 16, heading at the row's y, sub-label 24
			// pixels lower; the first row starts at y 80 and the second at 144.
			m_aInitUserKeysPictureBox.Bounds = new Rectangle(16, 80, 32, 56);
			m_aInitUserKeysPictureBox.Click += InitUserKeys_Click;

			m_aInitUserKeysLabel = new LinkLabel();
			m_aInitUserKeysLabel.Font = Galvira.FinTS.Online.FinUI.HeadingTextFont;
			m_aInitUserKeysLabel.ForeColor = Galvira.FinTS.Online.FinUI.MainInstructionColor;
			m_aInitUserKeysLabel.LinkColor = Galvira.FinTS.Online.FinUI.MainInstructionColor;
			m_aInitUserKeysLabel.VisitedLinkColor = Galvira.FinTS.Online.FinUI.MainInstructionColor;
			m_aInitUserKeysLabel.ActiveLinkColor = Galvira.FinTS.Online.FinUI.MainInstructionColor;
			m_aInitUserKeysLabel.LinkBehavior = LinkBehavior.HoverUnderline;
			m_aInitUserKeysLabel.Bounds = new Rectangle(45, 80, 404, 24);
			m_aInitUserKeysLabel.Text = "Kundenschlüssel einreichen";
			// The link forwards to InitUserKeys_Click, so the image, heading and sub-label all
			// start the same action.
			m_aInitUserKeysLabel.LinkClicked += InitUserKeysLabel_LinkClicked;

			m_aInitUserKeysSubLabel = new Label();
			m_aInitUserKeysSubLabel.Cursor = Cursors.Hand;
			m_aInitUserKeysSubLabel.Font = Galvira.FinTS.Online.FinUI.FormFont;
			m_aInitUserKeysSubLabel.ForeColor = Galvira.FinTS.Online.FinUI.FormTextColor;
			m_aInitUserKeysSubLabel.FlatStyle = FlatStyle.System;
			m_aInitUserKeysSubLabel.Bounds = new Rectangle(48, 104, 404, 32);
			m_aInitUserKeysSubLabel.Click += InitUserKeys_Click;

			m_aIniLetterPictureBox = new PictureBox();
			m_aIniLetterPictureBox.Cursor = Cursors.Hand;
			m_aIniLetterPictureBox.Bounds = new Rectangle(16, 144, 32, 56);
			m_aIniLetterPictureBox.Click += IniLetter_Click;

			m_aIniLetterLabel = new LinkLabel();
			m_aIniLetterLabel.Font = Galvira.FinTS.Online.FinUI.HeadingTextFont;
			m_aIniLetterLabel.ForeColor = Galvira.FinTS.Online.FinUI.MainInstructionColor;
			m_aIniLetterLabel.LinkColor = Galvira.FinTS.Online.FinUI.MainInstructionColor;
			m_aIniLetterLabel.VisitedLinkColor = Galvira.FinTS.Online.FinUI.MainInstructionColor;
			m_aIniLetterLabel.ActiveLinkColor = Galvira.FinTS.Online.FinUI.MainInstructionColor;
			m_aIniLetterLabel.LinkBehavior = LinkBehavior.HoverUnderline;
			m_aIniLetterLabel.Bounds = new Rectangle(45, 144, 404, 24);
			// This heading gets no text here because its wording changes between "erstellen" and
			// "erstellt" with the key state.
			m_aIniLetterLabel.LinkClicked += IniLetterLabel_LinkClicked;

			m_aIniLetterSubLabel = new Label();
			m_aIniLetterSubLabel.Cursor = Cursors.Hand;
			m_aIniLetterSubLabel.Font = Galvira.FinTS.Online.FinUI.FormFont;
			m_aIniLetterSubLabel.ForeColor = Galvira.FinTS.Online.FinUI.FormTextColor;
			m_aIniLetterSubLabel.FlatStyle = FlatStyle.System;
			m_aIniLetterSubLabel.Bounds = new Rectangle(48, 168, 404, 32);
			m_aIniLetterSubLabel.Click += IniLetter_Click;

			m_aInfoLabel = new Label();
			m_aInfoLabel.Font = Galvira.FinTS.Online.FinUI.FormBoldFont;
			m_aInfoLabel.ForeColor = Galvira.FinTS.Online.FinUI.BodyTextColor;
			m_aInfoLabel.Bounds = new Rectangle(48, 264, 404, 32);

			// Setting Parent adds each control to this panel's Controls collection, so all of them
			// are drawn and receive clicks.
			m_aInitUserKeysPictureBox.Parent = this;
			m_aInitUserKeysLabel.Parent = this;
			m_aInitUserKeysSubLabel.Parent = this;
			m_aIniLetterPictureBox.Parent = this;
			m_aIniLetterLabel.Parent = this;
			m_aIniLetterSubLabel.Parent = this;
			m_aInfoLabel.Parent = this;
		}

		/// <summary>
		/// Refreshes on every activation because the keys may have changed while another step was
		/// shown.
		/// </summary>
		internal override void OnPanelActivate(FinWizardForm aWiz)
		{
			_UpdateNextButton();
		}

		internal override bool OnPanelNext(FinWizardForm aWiz)
		{
			// The cast requires the hosting wizard to be the new-contact wizard, because only that
			// type carries IniWait.
			FinWizardNewContactForm wNewUserWiz = (FinWizardNewContactForm)aWiz;

			// These calls pass the same arguments as the ones in the click handler and
			// _UpdateNextButton, so all three judge the same pair of keys.
			FinSecureKey wSecureKey1 = aWiz.SecMedia.ObtainKey(aWiz.Contact, FinSecureKeyType.UserCipheringKey, 999, 999);
			FinSecureKey wSecureKey2 = aWiz.SecMedia.ObtainKey(aWiz.Contact, FinSecureKeyType.UserAuthenticationKey, 999, 999);

			// Advancing requires both keys to be exactly Active; otherwise the wizard stays on
			// this step.
			if (wSecureKey1 == null || wSecureKey1.KeyState != FinSecureKeyState.Active || 
			    wSecureKey2 == null || wSecureKey2.KeyState != FinSecureKeyState.Active)
			{
				return false;
			}
			// Stored on the contact as the string "true" or "false"; it reads "true" only if the
			// Ini-letter action raised Passive keys during this wizard.
			aWiz.Contact["IniWait"] = wNewUserWiz.IniWait ? "true" : "false";

			return true;
		}

		private void InitUserKeysLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			InitUserKeys_Click(sender, e);
		}

		private void InitUserKeys_Click(object sender, EventArgs e)
		{
			// Parent is null until the panel is hosted, and clicks are then ignored.
			FinWizardForm wWiz = (FinWizardForm)this.Parent;
			if (wWiz == null)
			{
				return;
			}

			// The script decides the new key states, and the refresh that follows shows the
			// matching row.
			Online.FinScriptInitUserKeys.Execute(wWiz, wWiz.Contact);

			_UpdateNextButton();
		}

		private void IniLetterLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			IniLetter_Click(sender, e);
		}

		private void IniLetter_Click(object sender, EventArgs e)
		{
			// The letter is generated on every click, including after completion, which is how the
			// "erneut erstellen" text lets the user produce it again.
			FinWizardNewContactForm wWiz = (FinWizardNewContactForm)this.Parent;
			wWiz.Admin.GenerateIniLetter(wWiz.Contact, wWiz.SecMedia, wWiz.Text);

			FinSecureKey wSecureKey1 = wWiz.SecMedia.ObtainKey(wWiz.Contact, FinSecureKeyType.UserCipheringKey, 999, 999);
			FinSecureKey wSecureKey2 = wWiz.SecMedia.ObtainKey(wWiz.Contact, FinSecureKeyType.UserAuthenticationKey, 999, 999);

			// If a key is missing or New, the handler returns before the refresh.
			if (wSecureKey1 == null || wSecureKey1.KeyState == FinSecureKeyState.New ||
				wSecureKey2 == null || wSecureKey2.KeyState == FinSecureKeyState.New)
			{
				return;
			}
			// Example: ciphering key Passive and authentication key Active sets IniWait and calls
			// ElevateKey on both keys, so both end up requested as Active.
			if (wSecureKey1.KeyState == FinSecureKeyState.Passive ||
				wSecureKey2.KeyState == FinSecureKeyState.Passive)
			{
				wWiz.IniWait = true;
				wWiz.SecMedia.ElevateKey(wWiz.Contact, wSecureKey1, FinSecureKeyState.Active);
				wWiz.SecMedia.ElevateKey(wWiz.Contact, wSecureKey2, FinSecureKeyState.Active);
			}
			// After elevation this usually lands in the completed branch and enables Next.
			_UpdateNextButton();
		}

		/// <summary>
		/// Maps the key states onto the controls and Next; its branches match those in
		/// IniLetter_Click, so the two methods must change together.
		/// </summary>
		private void _UpdateNextButton()
		{
			FinWizardForm wWiz = (FinWizardForm)this.Parent;
			if (wWiz == null)
			{
				return;
			}

			FinSecureKey wSecureKey1 = wWiz.SecMedia.ObtainKey(wWiz.Contact, FinSecureKeyType.UserCipheringKey, 999, 999);
			FinSecureKey wSecureKey2 = wWiz.SecMedia.ObtainKey(wWiz.Contact, FinSecureKeyType.UserAuthenticationKey, 999, 999);

			// First state: submission has not happened yet, so only the submit row is active and
			// the letter row is hidden.
			if (wSecureKey1 == null || wSecureKey1.KeyState == FinSecureKeyState.New ||
			    wSecureKey2 == null || wSecureKey2.KeyState == FinSecureKeyState.New)
			{
				m_aInitUserKeysPictureBox.Image = Online.FinUI.CommandLinkBullet;
				m_aInitUserKeysPictureBox.Enabled = true;
				m_aInitUserKeysLabel.Enabled = true;
				m_aInitUserKeysSubLabel.Enabled = true;
				m_aInitUserKeysSubLabel.Text = "Klicken Sie hier um Ihre öffentlichen RSA-Schlüssel online beim Banksystem einzureichen.";

				m_aIniLetterPictureBox.Visible = false;
				m_aIniLetterLabel.Visible = false;
				m_aIniLetterSubLabel.Visible = false;

				m_aInfoLabel.Text = null;

				wWiz.NextEnabled = false;
			}
			else if (wSecureKey1.KeyState == FinSecureKeyState.Passive ||
			         wSecureKey2.KeyState == FinSecureKeyState.Passive)
			{
				// Second state: the keys have been submitted but are not yet activated, so the
				// submit row shows a check mark and the letter row is offered.
				m_aInitUserKeysPictureBox.Image = Online.FinUI.CommandLinkCheck;
				m_aInitUserKeysPictureBox.Enabled = false;
				m_aInitUserKeysLabel.Enabled = false;
				m_aInitUserKeysSubLabel.Enabled = false;
				m_aInitUserKeysSubLabel.Text = "Ihre öffentlichen RSA-Schlüssel liegen im Banksystem vor.";

				m_aIniLetterPictureBox.Visible = true;
				m_aIniLetterPictureBox.Enabled = true;
				m_aIniLetterLabel.Visible = true;
				m_aIniLetterLabel.Enabled = true;
				m_aIniLetterSubLabel.Visible = true;
				m_aIniLetterSubLabel.Enabled = true;

				m_aIniLetterPictureBox.Image = Online.FinUI.CommandLinkBullet;
				m_aIniLetterLabel.ForeColor = Online.FinUI.MainInstructionColor;
				m_aIniLetterLabel.Text = "Ini-Brief erstellen";
				m_aIniLetterSubLabel.Text = "Klicken Sie hier um einen Ini-Brief für Ihre öffentlichen RSA-Schlüssel zu erstellen. Schicken Sie diesen unterschriebenen an Ihre Bank.";

				m_aInfoLabel.Text = null;
				
				// Next stays disabled until the letter action raises the keys out of Passive.
				wWiz.NextEnabled = false;
			}
			else
			{
				// Reached when both keys exist and neither is New or Passive.
				m_aInitUserKeysPictureBox.Image = Online.FinUI.CommandLinkCheck;
				m_aInitUserKeysPictureBox.Enabled = false;
				m_aInitUserKeysLabel.Enabled = false;
				m_aInitUserKeysSubLabel.Enabled = false;
				m_aInitUserKeysSubLabel.Text = "Ihre öffentlichen RSA-Schlüssel liegen im Banksystem vor.";

				m_aIniLetterPictureBox.Visible = true;
				m_aIniLetterPictureBox.Enabled = true;
				m_aIniLetterLabel.Visible = true;
				m_aIniLetterLabel.Enabled = true;
				m_aIniLetterSubLabel.Visible = true;
				m_aIniLetterSubLabel.Enabled = true;

				m_aIniLetterPictureBox.Image = Online.FinUI.CommandLinkCheck;
				m_aIniLetterLabel.ForeColor = Online.FinUI.FormTextColor;
				m_aIniLetterLabel.Text = "Ini-Brief erstellt";
				m_aIniLetterSubLabel.Text = "Der Ini-Brief wurde erstellt oder ist nicht erforderlich. Klicken Sie hier um den Ini-Brief erneut zu erstellen.";

				m_aInfoLabel.Text = "Die Übermittlung Ihrer RSA-Kundenschlüssel ist abgeschlossen. Klicken Sie jetzt auf [Weiter].";

				// This is the only branch that enables Next.
				wWiz.NextEnabled = true;
			}
		}
	}

}
