using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvira.SmartCard
{
	/// <summary>
	/// The dialogs of a PIN entry: asking for the PIN(s) when the reader has no PIN pad, or showing
	/// a note while the PIN is entered at the reader's PIN pad.
	/// </summary>
	public interface ICardDialogs
	{
		/// <summary>
		/// Asks for the PIN (<paramref name="fChange"/>: the old PIN and the new one twice); <c>false</c> if cancelled.
		/// </summary>
		bool EnterPin(IWin32Window aOwner, string sHeading, string sPrompt, CardPinControl aControl, bool fChange, out string sPin, out string sNewPin);

		/// <summary>
		/// Shows the note to enter the PIN at the reader until <see cref="ClosePinPadNote"/>.
		/// </summary>
		void ShowPinPadNote(IWin32Window aOwner, string sHeading, string sPrompt);

		/// <summary>
		/// Closes the note shown by <see cref="ShowPinPadNote"/>.
		/// </summary>
		void ClosePinPadNote();
	}

	/// <summary>
	/// A plain PIN dialog implementing <see cref="ICardDialogs"/>.
	/// </summary>
	public class CardDialogsForm : Form, ICardDialogs
	{
		private Label m_aHeadingLabel = new Label();
		private Label m_aPromptLabel = new Label();
		private Label[] m_vaLabels = { new Label(), new Label(), new Label() };
		private TextBox[] m_vaTextBoxes = { new TextBox(), new TextBox(), new TextBox() };
		private Button m_aOKButton = new Button();
		private Button m_aCancelButton = new Button();
		private CardPinControl m_aControl;
		private bool m_fChange;

		private string m_sEnterPinLabel = "PIN:";
		private string m_sEnterOldPinLabel = "Alte PIN:";
		private string m_sEnterNewPinLabel = "Neue PIN:";
		private string m_sRepeatNewPinLabel = "Neue PIN wiederholen:";

		/// <summary>
		/// Creates the dialog.
		/// </summary>
		public CardDialogsForm()
		{
			Text = "Chipkarte";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(360, 200);

			m_aHeadingLabel.SetBounds(12, 10, 336, 20);
			m_aHeadingLabel.Font = new Font(Font, FontStyle.Bold);
			m_aPromptLabel.SetBounds(12, 32, 336, 36);
			Controls.Add(m_aHeadingLabel);
			Controls.Add(m_aPromptLabel);
			for (int n = 0; n < 3; n++)
			{
				m_vaLabels[n].SetBounds(12, 74 + n * 28, 170, 20);
				m_vaTextBoxes[n].SetBounds(188, 72 + n * 28, 160, 20);
				m_vaTextBoxes[n].UseSystemPasswordChar = true;
				Controls.Add(m_vaLabels[n]);
				Controls.Add(m_vaTextBoxes[n]);
			}
			m_aOKButton.Text = "OK";
			m_aOKButton.SetBounds(192, 164, 75, 24);
			m_aOKButton.Click += new EventHandler(_OnOK);
			m_aCancelButton.Text = "Abbrechen";
			m_aCancelButton.SetBounds(273, 164, 75, 24);
			m_aCancelButton.DialogResult = DialogResult.Cancel;
			Controls.Add(m_aOKButton);
			Controls.Add(m_aCancelButton);
			AcceptButton = m_aOKButton;
			CancelButton = m_aCancelButton;
		}

		/// <summary>Label of the PIN field.</summary>
		public string EnterPinLabel
		{
			get { return m_sEnterPinLabel; }
			set { m_sEnterPinLabel = value; }
		}

		/// <summary>Label of the old PIN field.</summary>
		public string EnterOldPinLabel
		{
			get { return m_sEnterOldPinLabel; }
			set { m_sEnterOldPinLabel = value; }
		}

		/// <summary>Label of the new PIN field.</summary>
		public string EnterNewPinLabel
		{
			get { return m_sEnterNewPinLabel; }
			set { m_sEnterNewPinLabel = value; }
		}

		/// <summary>Label of the field repeating the new PIN.</summary>
		public string RepeatNewPinLabel
		{
			get { return m_sRepeatNewPinLabel; }
			set { m_sRepeatNewPinLabel = value; }
		}

		/// <summary>Text of the OK button.</summary>
		public string OKLabel
		{
			get { return m_aOKButton.Text; }
			set { m_aOKButton.Text = value; }
		}

		/// <summary>Text of the cancel button.</summary>
		public string CancelLabel
		{
			get { return m_aCancelButton.Text; }
			set { m_aCancelButton.Text = value; }
		}

		/// <summary>
		/// Asks for the PIN(s) in a modal dialog; <c>false</c> if cancelled.
		/// </summary>
		public bool EnterPin(IWin32Window aOwner, string sHeading, string sPrompt, CardPinControl aControl, bool fChange, out string sPin, out string sNewPin)
		{
			m_aControl = aControl;
			m_fChange = fChange;
			_Layout(sHeading, sPrompt, fChange ? 3 : 1);
			m_vaLabels[0].Text = fChange ? m_sEnterOldPinLabel : m_sEnterPinLabel;
			m_vaLabels[1].Text = m_sEnterNewPinLabel;
			m_vaLabels[2].Text = m_sRepeatNewPinLabel;
			foreach (TextBox aBox in m_vaTextBoxes)
			{
				aBox.Text = "";
				aBox.MaxLength = aControl.MaxLength;
			}
			bool fOK = ShowDialog(aOwner) == DialogResult.OK;
			sPin = fOK ? m_vaTextBoxes[0].Text : null;
			sNewPin = fOK && fChange ? m_vaTextBoxes[1].Text : null;
			return fOK;
		}

		/// <summary>
		/// Shows the heading and prompt without input fields while the PIN pad is used.
		/// </summary>
		public void ShowPinPadNote(IWin32Window aOwner, string sHeading, string sPrompt)
		{
			_Layout(sHeading, sPrompt, 0);
			m_aOKButton.Visible = false;
			m_aCancelButton.Visible = false;
			Show(aOwner);
			Refresh();
		}

		/// <summary>
		/// Hides the PIN pad note.
		/// </summary>
		public void ClosePinPadNote()
		{
			Hide();
			m_aOKButton.Visible = true;
			m_aCancelButton.Visible = true;
		}

		private void _Layout(string sHeading, string sPrompt, int nFields)
		{
			m_aHeadingLabel.Text = sHeading;
			m_aPromptLabel.Text = sPrompt;
			for (int n = 0; n < 3; n++)
			{
				m_vaLabels[n].Visible = n < nFields;
				m_vaTextBoxes[n].Visible = n < nFields;
			}
		}

		// closes only when the PINs fit the control and the new PIN was repeated alike
		private void _OnOK(object aSender, EventArgs aArgs)
		{
			int nFields = m_fChange ? 3 : 1;
			for (int n = 0; n < nFields; n++)
			{
				if (!m_aControl.IsValidPin(m_vaTextBoxes[n].Text))
				{
					MessageBox.Show(this, "Die PIN muss " + m_aControl.MinLength + " bis " + m_aControl.MaxLength + " Zeichen lang sein.", Text);
					m_vaTextBoxes[n].Focus();
					return;
				}
			}
			if (m_fChange && m_vaTextBoxes[1].Text != m_vaTextBoxes[2].Text)
			{
				MessageBox.Show(this, "Die neue PIN und ihre Wiederholung stimmen nicht überein.", Text);
				m_vaTextBoxes[2].Focus();
				return;
			}
			DialogResult = DialogResult.OK;
		}
	}
}
