/*
 * Shows a modal dialog that asks for up to two values, a visible input and a masked secret,
 * configured from a FinCredential. GetCredential fills the controls from the credential, keeps it
 * in m_aCredential for OKButton_Click to validate against, and copies the entries back only when
 * the dialog ends with OK. Calls from a thread other than the owner's are re-run on the owner's
 * thread through Invoke. Both text boxes are emptied after each dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvira.FinTS.Online
{
	/// <summary>
	/// Default input form for PIN, TAN and passphrase entry; implements
	/// <see cref="IFinCredentialForm"/> for <see cref="FinOnlineBanking"/>.
	/// </summary>
	public class FinCredentialForm : Form, IFinCredentialForm
	{
		/// <summary>
		/// Creates the credential input form.
		/// </summary>
		public FinCredentialForm()
		{
			_InitializeComponent();
		}

		private void _InitializeComponent()
		{
			m_aHeadingLabel = new Label();
			m_aPromptLabel = new Label();
			m_aInputLabel = new Label();
			m_aInputTextBox = new TextBox();
			m_aSecretLabel = new Label();
			m_aSecretTextBox = new TextBox();
			m_aOKButton = new Button();
			m_aCancelButton = new Button();
			SuspendLayout();

			Font = FinUI.FormFont;
			ForeColor = FinUI.FormTextColor;
			BackColor = FinUI.FormFillColor;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(360, 232);
			AcceptButton = m_aOKButton;
			CancelButton = m_aCancelButton;

			m_aHeadingLabel.Font = FinUI.HeadingTextFont;
			m_aHeadingLabel.ForeColor = FinUI.MainInstructionColor;
			m_aHeadingLabel.Bounds = new Rectangle(16, 12, 328, 24);
			m_aPromptLabel.Bounds = new Rectangle(16, 40, 328, 56);
			m_aInputLabel.Bounds = new Rectangle(16, 104, 120, 20);
			m_aInputTextBox.Name = "Input";
			m_aInputTextBox.Bounds = new Rectangle(144, 102, 200, 20);
			m_aSecretLabel.Bounds = new Rectangle(16, 136, 120, 20);
			m_aSecretTextBox.Name = "Secret";
			m_aSecretTextBox.Bounds = new Rectangle(144, 134, 200, 20);
			m_aOKButton.Text = "OK";
			m_aOKButton.Bounds = new Rectangle(176, 192, 80, 24);
			m_aOKButton.Click += new EventHandler(OKButton_Click);
			m_aCancelButton.Text = "Abbrechen";
			m_aCancelButton.DialogResult = DialogResult.Cancel;
			m_aCancelButton.Bounds = new Rectangle(264, 192, 80, 24);

			Controls.AddRange(new Control[] { m_aHeadingLabel, m_aPromptLabel, m_aInputLabel, m_aInputTextBox,
				m_aSecretLabel, m_aSecretTextBox, m_aOKButton, m_aCancelButton });
			ResumeLayout(false);
		}

		/// <summary>
		/// Asks the user for the credential; the entered values are stored in <paramref name="aCredential"/>.
		/// </summary>
		public DialogResult GetCredential(Form aOwnerWindow, FinContact aContact, FinCredential aCredential)
		{
			if (aCredential == null)
				throw new ArgumentNullException();
			// The form must be shown on the owner's UI thread, so a call from another thread runs
			// this method again there and returns its result.
			if (aOwnerWindow != null && aOwnerWindow.InvokeRequired)
				return (DialogResult)aOwnerWindow.Invoke(new GetCredentialHandler(GetCredential), aOwnerWindow, aContact, aCredential);

			// OKButton_Click reads the minimum lengths and options from this field, so it must be
			// set before ShowDialog. It is cleared again after the dialog.
			m_aCredential = aCredential;
			FinCredentialFlags nOptions = aCredential.Options;
			// A field is shown when it has a label or its flag is set. For example, SecretLabel
			// "PIN:" with Options Secret shows only the secret box.
			bool fInput = aCredential.InputLabel != null || (nOptions & FinCredentialFlags.Input) != 0;
			bool fSecret = aCredential.SecretLabel != null || (nOptions & FinCredentialFlags.Secret) != 0;

			Text = (aContact != null && aContact.ContactName != null) ? aContact.ContactName : aCredential.Heading;
			m_aHeadingLabel.Text = aCredential.Heading;
			m_aPromptLabel.Text = aCredential.Prompt;
			m_aInputLabel.Text = aCredential.InputLabel;
			m_aInputLabel.Visible = m_aInputTextBox.Visible = fInput;
			m_aInputTextBox.Text = aCredential.InputValue;
			// A maximum of zero or less means no limit, so 32767 is used instead.
			m_aInputTextBox.MaxLength = aCredential.InputMaxLength > 0 ? aCredential.InputMaxLength : 32767;
			m_aInputTextBox.PasswordChar = (nOptions & FinCredentialFlags.InputMask) != 0 ? '*' : '\0';
			m_aSecretLabel.Text = aCredential.SecretLabel;
			m_aSecretLabel.Visible = m_aSecretTextBox.Visible = fSecret;
			// The secret box always starts empty, while the input box shows the previous
			// InputValue.
			m_aSecretTextBox.Text = null;
			m_aSecretTextBox.MaxLength = aCredential.SecretMaxLength > 0 ? aCredential.SecretMaxLength : 32767;
			m_aSecretTextBox.PasswordChar = '*';

			DialogResult nResult = ShowDialog(aOwnerWindow);
			if (nResult == DialogResult.OK)
			{
				// Values are copied only on OK. A hidden field gives null rather than leftover
				// text.
				aCredential.InputValue = fInput ? m_aInputTextBox.Text : null;
				aCredential.SecretValue = fSecret ? m_aSecretTextBox.Text : null;
			}
			// Emptying both boxes keeps the entered secret from staying in the form after it
			// closes.
			m_aSecretTextBox.Text = null;
			m_aInputTextBox.Text = null;
			m_aCredential = null;
			return nResult;
		}

		/// <summary>
		/// Authenticates the contact's security medium with the PIN pad of the card reader.
		/// </summary>
		public FinAuthenticateResult AuthenticateSecure(Form aOwnerWindow, FinContact aContact, string sHeading, string sPrompt)
		{
			if (aContact == null)
				throw new ArgumentNullException();
			return aContact.AuthenticateSecure(aOwnerWindow, sHeading, sPrompt);
		}

		/// <summary>
		/// Shows a message box.
		/// </summary>
		public DialogResult ShowMessageBox(Form aOwnerWindow, MessageBoxIcon nIcon, string sMessage)
		{
			if (aOwnerWindow != null && aOwnerWindow.InvokeRequired)
				return (DialogResult)aOwnerWindow.Invoke(new ShowMessageBoxHandler(ShowMessageBox), aOwnerWindow, nIcon, sMessage);
			// Without an owner, a fixed caption is used.
			string sCaption = aOwnerWindow != null ? aOwnerWindow.Text : "HBCI/FinTS";
			return MessageBox.Show(aOwnerWindow, sMessage, sCaption, MessageBoxButtons.OK, nIcon);
		}

		private void OKButton_Click(object sender, EventArgs e)
		{
			FinCredential aCredential = m_aCredential;
			string sError = null;
			// The checks stop at the first failure: minimum lengths of the visible boxes, then
			// input equals secret under RepeatInput, then digits only. For example, InputMinLength
			// 4 with "12" entered gives the first message.
			if (m_aInputTextBox.Visible && m_aInputTextBox.TextLength < aCredential.InputMinLength)
				sError = String.Format("Bitte geben Sie mindestens {0} Zeichen ein.", aCredential.InputMinLength);
			else if (m_aSecretTextBox.Visible && m_aSecretTextBox.TextLength < aCredential.SecretMinLength)
				sError = String.Format("Bitte geben Sie mindestens {0} Zeichen ein.", aCredential.SecretMinLength);
			else if ((aCredential.Options & FinCredentialFlags.RepeatInput) != 0 && m_aInputTextBox.Text != m_aSecretTextBox.Text)
				sError = "Die Eingabe und die Wiederholung stimmen nicht überein.";
			else if ((aCredential.Options & FinCredentialFlags.InputNumeric) != 0 && !FinUtil.IsDigits(m_aInputTextBox.Text))
				sError = "Bitte geben Sie nur Ziffern ein.";
			else if ((aCredential.Options & FinCredentialFlags.SecretNumeric) != 0 && !FinUtil.IsDigits(m_aSecretTextBox.Text))
				sError = "Bitte geben Sie nur Ziffern ein.";

			if (sError != null)
			{
				MessageBox.Show(this, sError, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				// Returning without setting DialogResult keeps the dialog open for correction.
				return;
			}
			// The OK button has no DialogResult of its own, so setting it here after validation is
			// what closes the dialog with OK.
			DialogResult = DialogResult.OK;
		}

		private delegate DialogResult GetCredentialHandler(Form aOwnerWindow, FinContact aContact, FinCredential aCredential);
		private delegate DialogResult ShowMessageBoxHandler(Form aOwnerWindow, MessageBoxIcon nIcon, string sMessage);

		private FinCredential m_aCredential;
		private Label m_aHeadingLabel;
		private Label m_aPromptLabel;
		private Label m_aInputLabel;
		private TextBox m_aInputTextBox;
		private Label m_aSecretLabel;
		private TextBox m_aSecretTextBox;
		private Button m_aOKButton;
		private Button m_aCancelButton;
	}
}
