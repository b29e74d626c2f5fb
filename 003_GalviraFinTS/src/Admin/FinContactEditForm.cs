/*
 * Builds the edit dialog in code: four labelled text boxes filled from the contact, plus OK and
 * Cancel buttons. FinAdmin.EditContact reads the trimmed properties and shows the dialog again
 * until the name and address pass its checks or the user cancels.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Galvira.FinTS.Online;

namespace Galvira.FinTS.Admin
{
	/// <summary>
	/// Dialog of <see cref="FinAdmin.EditContact"/>: name, user ID, customer ID and
	/// communication address of a bank contact.
	/// </summary>
	internal class FinContactEditForm : Form
	{
		internal FinContactEditForm(FinContact aContact, string sCaption)
		{
			Font = FinUI.FormFont;
			ForeColor = FinUI.FormTextColor;
			BackColor = FinUI.FormFillColor;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(420, 200);
			Text = sCaption;

			// Rows sit 32 pixels apart, starting 16 pixels from the top.
			m_aNameTextBox = _AddField("Name:", 16, aContact.ContactName);
			m_aUserTextBox = _AddField("Benutzerkennung:", 48, aContact.UserID);
			m_aCustTextBox = _AddField("Kunden-ID:", 80, aContact["DefaultCustID"]);
			m_aCommAddressTextBox = _AddField("Adresse:", 112, aContact.CommAddress);

			Button aOKButton = new Button();
			aOKButton.Text = "OK";
			// A button's DialogResult closes the modal dialog with that result. AcceptButton and
			// CancelButton tie Enter and Escape to these buttons.
			aOKButton.DialogResult = DialogResult.OK;
			aOKButton.Bounds = new Rectangle(236, 160, 80, 24);
			Button aCancelButton = new Button();
			aCancelButton.Text = "Abbrechen";
			aCancelButton.DialogResult = DialogResult.Cancel;
			aCancelButton.Bounds = new Rectangle(324, 160, 80, 24);
			Controls.Add(aOKButton);
			Controls.Add(aCancelButton);
			AcceptButton = aOKButton;
			CancelButton = aCancelButton;
		}

		/// <summary>
		/// Values are trimmed, so a blank name reaches EditContact as "". EditContact stores an
		/// empty customer ID as null.
		/// </summary>
		internal string ContactName { get { return m_aNameTextBox.Text.Trim(); } }
		internal string UserID { get { return m_aUserTextBox.Text.Trim(); } }
		internal string CustID { get { return m_aCustTextBox.Text.Trim(); } }
		internal string CommAddress { get { return m_aCommAddressTextBox.Text.Trim(); } }

		private TextBox _AddField(string sLabel, int nTop, string sValue)
		{
			Label aLabel = new Label();
			aLabel.Text = sLabel;
			aLabel.Bounds = new Rectangle(16, nTop + 2, 120, 20);
			TextBox aTextBox = new TextBox();
			// The control name is the label without its colon: "Kunden-ID:" becomes "Kunden-ID".
			// The label sits 2 pixels lower than the box so its text lines up with the box text.
			aTextBox.Name = sLabel.TrimEnd(':');
			aTextBox.Text = sValue;
			aTextBox.Bounds = new Rectangle(144, nTop, 260, 20);
			Controls.Add(aLabel);
			Controls.Add(aTextBox);
			return aTextBox;
		}

		private TextBox m_aNameTextBox;
		private TextBox m_aUserTextBox;
		private TextBox m_aCustTextBox;
		private TextBox m_aCommAddressTextBox;
	}
}
