/*
 * Asks the user to pick one TAN procedure or one TAN medium for a bank contact in a small modal
 * list dialog. Both entry points skip the dialog for an empty or single-item list. Otherwise they
 * store the heading, prompt, contact and items in fields, run the dialog on the form's UI thread
 * and clear those fields again. The selection is set only when the dialog closes with OK, so
 * cancelling returns null.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvira.FinTS.Online
{
	/// <summary>
	/// Small message box TAN procedure selection dialog box or a TAN medium selection dialog box.
	/// </summary>
	public class FinTanProcForm : Form, IFinTanProcForm, IFinTanMediaForm
	{
		//
		// Construction and initialization...
		//

		public FinTanProcForm() 
			: this("HBCI/FinTS TAN-Verfahren")
		{
		}

		public FinTanProcForm(string sCaption)
		{
			_InitializeComponent(sCaption);
			// Reading Handle creates the window handle in the constructor, which lets
			// InvokeRequired later detect a call coming from another thread.
			IntPtr aHandle = this.Handle;
		}			

		//
		// IFinTanProcForm implementation...
		//

		public FinTanProcInfo GetTanProc(Form aOwnerWindow, 
			FinContact aContact, FinTanProcInfo[] vTanProcs)
		{
			if (aContact == null)
				throw new ArgumentNullException();
			// No choices gives null, and exactly one choice is returned without asking the user.
			if ((vTanProcs == null) ||
				(vTanProcs.Length == 0))
				return null;
			if (vTanProcs.Length == 1)
				return vTanProcs[0];

			// Show window...
			m_aOwnerWindow = aOwnerWindow;
			m_aContact = aContact;
			m_sHeading = "TAN Verfahren wählen";
			m_sPrompt = "Bitte wählen Sie aus der Liste das gewünschte" +
						" TAN-Verfahren für den angezeigten Bankkontakt aus.";
			m_vObjects = vTanProcs;
			m_aSelectedObject = null;

			// Invoke blocks until the modal dialog on the owning thread has returned, so the field
			// reset and the returned result below see its outcome.
			bool fInvoke = this.InvokeRequired;
			if (fInvoke)
				this.Invoke(new MethodInvoker(Delegate_GetSelection));
			else
				Delegate_GetSelection();

			m_aOwnerWindow = null;
			m_aContact = null;
			m_sHeading = null;
			m_sPrompt = null;
			m_vObjects = null;

			// Result is...
			return (FinTanProcInfo)m_aSelectedObject;
		}

		// 
		// IFinTanMediaForm implementation...
		//

		public FinTanMedia GetTanMedia(Form aOwnerWindow, 
			FinContact aContact, FinTanMedia[] vTanMedias)
		{
			if (aContact == null)
				throw new ArgumentNullException();
			if ((vTanMedias == null) ||
				(vTanMedias.Length == 0))
				return null;
			if (vTanMedias.Length == 1)
				return vTanMedias[0];

			// Show window...
			m_aOwnerWindow = aOwnerWindow;
			m_aContact = aContact;
			m_sHeading = "TAN Medium wählen";
			m_sPrompt = "Bitte wählen Sie aus der Liste das gewünschte" +
						" TAN-Medium für den angezeigten Bankkontakt aus.";
			m_vObjects = vTanMedias;
			m_aSelectedObject = null;

			bool fInvoke = this.InvokeRequired;
			if (fInvoke)
				this.Invoke(new MethodInvoker(Delegate_GetSelection));
			else
				Delegate_GetSelection();

			m_aOwnerWindow = null;
			m_aContact = null;
			m_sHeading = null;
			m_sPrompt = null;
			m_vObjects = null;

			// Result is...
			return (FinTanMedia)m_aSelectedObject;
		}

		//
		// Form generated code...
		//

		private PictureBox m_aPictureBox;
		private Label m_aHeadingLabel;
		private Label m_aPromptLabel;
		private Label m_aContactNameLabel;
		private TextBox m_aContactNameTextBox;
		private Label m_aBankCodeLabel;
		private TextBox m_aBankCodeTextBox;
		private Label m_aUserLabel;
		private TextBox m_aUserTextBox;
		private ListBox m_aListBox;
		private Panel m_aPanel;
		private Button m_aOKButton;
		private Button m_aCancelButton;

		private Form m_aOwnerWindow;
		private FinContact m_aContact;
		private string m_sHeading;
		private string m_sPrompt;
		/// <summary>
		/// These fields carry request data from the public calls to Delegate_GetSelection and are
		/// set only while one such call is running.
		/// </summary>
		private object[] m_vObjects;
		private object m_aSelectedObject;

		private void _InitializeComponent(string sCaption)
		{
			m_aPictureBox = new PictureBox();
			m_aHeadingLabel = new Label();
			m_aPromptLabel = new Label();
			m_aContactNameLabel = new Label();
			m_aContactNameTextBox = new TextBox();
			m_aBankCodeLabel = new Label();
			m_aBankCodeTextBox = new TextBox();
			m_aUserLabel = new Label();
			m_aUserTextBox = new TextBox();
			m_aListBox = new ListBox();
			m_aPanel = new Panel();
			m_aOKButton = new Button();
			m_aCancelButton = new Button();
			m_aPanel.SuspendLayout();
			SuspendLayout();

			// Form...
			this.Font = FinUI.FormFont;
			this.ForeColor = FinUI.FormTextColor;
			this.BackColor = FinUI.FormFillColor;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ControlBox = false;
			ShowInTaskbar = false;
			Text = sCaption;
			SizeGripStyle = SizeGripStyle.Hide;
			// Dimensions of a nice Windows Message Box dialog box...
			ClientSize = new Size(468, 388);
			MinimumSize = Size;
			MaximumSize = Size;
			StartPosition = FormStartPosition.CenterParent;
			AcceptButton = m_aOKButton;
			CancelButton = m_aCancelButton;

			// Picture...
			m_aPictureBox.Image = FinUI.CredentialImage;
			m_aPictureBox.Bounds = new Rectangle(16, 16, 64, 64);
			m_aPictureBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left);

			// Labels and TextBoxes...
			m_aHeadingLabel.Font = FinUI.HeadingTextFont;
			m_aHeadingLabel.ForeColor = FinUI.MainInstructionColor;
			m_aHeadingLabel.FlatStyle = FlatStyle.System;
			m_aHeadingLabel.Bounds = new Rectangle(96, 16, 356, 24);
			m_aHeadingLabel.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			m_aPromptLabel.Font = FinUI.FormFont;
			m_aPromptLabel.ForeColor = FinUI.FormTextColor;
			m_aPromptLabel.FlatStyle = FlatStyle.System;
			m_aPromptLabel.Bounds = new Rectangle(96, 48, 356, 56);
			m_aPromptLabel.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			
			m_aContactNameLabel.Font = FinUI.FormFont;
			m_aContactNameLabel.Text = "Bankkontakt:";
			m_aContactNameLabel.TextAlign = ContentAlignment.MiddleRight;
			m_aContactNameLabel.Bounds = new Rectangle(16, 120, 128, 21);
			m_aContactNameTextBox.Font = FinUI.FormFont;
			m_aContactNameTextBox.ReadOnly = true;
			m_aContactNameTextBox.Bounds = new Rectangle(160, 120, 292, 21);
			m_aContactNameTextBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			m_aBankCodeLabel.Font = FinUI.FormFont;
			m_aBankCodeLabel.Text = "Bankleitzahl:";
			m_aBankCodeLabel.TextAlign = ContentAlignment.MiddleRight;
			m_aBankCodeLabel.Bounds = new Rectangle(16, 152, 128, 21);
			m_aBankCodeTextBox.Font = FinUI.FormFont;
			m_aBankCodeTextBox.ReadOnly = true;
			m_aBankCodeTextBox.Bounds = new Rectangle(160, 152, 292, 21);
			m_aBankCodeTextBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			m_aUserLabel.Font = FinUI.FormFont;
			m_aUserLabel.Text = "Benutzerkennung:";
			m_aUserLabel.TextAlign = ContentAlignment.MiddleRight;
			m_aUserLabel.Bounds = new Rectangle(16, 184, 128, 21);
			m_aUserTextBox.Font = FinUI.FormFont;
			m_aUserTextBox.ReadOnly = true;
			m_aUserTextBox.Bounds = new Rectangle(160, 184, 292, 21);
			m_aUserTextBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			
			// TAN procedures...
			m_aListBox.Font = FinUI.FormFont;
			m_aListBox.Bounds = new Rectangle(160, 224, 292, 92);
			m_aListBox.Sorted = true;

			// Button panel...
			m_aPanel.BackColor = FinUI.CommandPanelColor;
			m_aPanel.Bounds = new Rectangle(0, 332, 468, 56);
			m_aPanel.Dock = DockStyle.Bottom;

			// Buttons...
			m_aOKButton.Font = FinUI.FormFont;
			m_aOKButton.FlatStyle = FlatStyle.System;
			m_aOKButton.DialogResult = DialogResult.OK;
			m_aOKButton.Text = "OK";
			m_aOKButton.Bounds = new Rectangle(260, 16, 88, 24);
			m_aOKButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			m_aCancelButton.Font = FinUI.FormFont;
			m_aCancelButton.FlatStyle = FlatStyle.System;
			m_aCancelButton.DialogResult = DialogResult.Cancel;
			m_aCancelButton.Text = "Abbrechen";
			m_aCancelButton.Bounds = new Rectangle(364, 16, 88, 24);
			m_aCancelButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);

			// Hosting...
			m_aPictureBox.Parent = this;
			m_aHeadingLabel.Parent = this;
			m_aPromptLabel.Parent = this;
			m_aContactNameLabel.Parent = this;
			m_aContactNameTextBox.Parent = this;
			m_aBankCodeLabel.Parent = this;
			m_aBankCodeTextBox.Parent = this;
			m_aUserLabel.Parent = this;
			m_aUserTextBox.Parent = this;
			m_aListBox.Parent = this;
			m_aPanel.Parent = this;
			m_aOKButton.Parent = m_aPanel;
			m_aCancelButton.Parent = m_aPanel;		
			m_aPanel.ResumeLayout(false);
			ResumeLayout(false);

			// Event handling...
			m_aListBox.SelectedIndexChanged += new EventHandler(ListBox_SelectedIndexChanged);
		}

		//
		// Event handling...
		//

		private void ListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			_AcceptAble();
		}

		//
		// Methods...
		//

		private void Delegate_GetSelection()
		{
			// Fill in prompt...
			m_aHeadingLabel.Text = m_sHeading;
			m_aPromptLabel.Text = m_sPrompt;
			
			// Fill in contact...
			m_aContactNameTextBox.Text = m_aContact.ContactName;
			m_aBankCodeTextBox.Text = m_aContact.BankCode;
			m_aUserTextBox.Text = m_aContact.UserID;

			// Fill in list...
			m_aListBox.Items.Clear();
			// The list is sorted, so its order may differ from the array, and each entry shows the
			// item's ToString text.
			m_aListBox.Items.AddRange(m_vObjects);

			_AcceptAble();
			ActiveControl = m_aListBox;

			// Show modal...
			DialogResult eResult;
			// With an owner, the dialog stays out of the taskbar and is centred on that owner;
			// without one, it gets its own taskbar button.
			if (m_aOwnerWindow != null)
			{
				ShowInTaskbar = false;
				eResult = ShowDialog(m_aOwnerWindow);
			}
			else
			{
				ShowInTaskbar = true;
				eResult = ShowDialog();
			}

			// Reading Handle again recreates the window handle if closing the dialog released it,
			// which keeps InvokeRequired reliable for the next request.
			IntPtr aHandle = this.Handle;

			if (eResult == DialogResult.OK)
			{
				m_aSelectedObject = m_aListBox.SelectedItem;
			}
		}

		private void _AcceptAble()
		{
			// OK is enabled only while an entry is selected, so a dialog accepted with OK always
			// yields an item.
			bool fEnabled = (m_aListBox.SelectedIndex >= 0);
			m_aOKButton.Enabled = fEnabled;
		}
	}
}
