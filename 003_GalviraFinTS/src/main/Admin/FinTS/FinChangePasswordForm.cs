/*
 * Modal dialog that asks for an old password and a new password typed twice, optionally below
 * read-only contact name, bank code and user ID. The constructor builds every control and stacks
 * the rows downward from a running y offset, so the form height depends on whether contact details
 * are shown. Text changes in the three password boxes re-run _AcceptAble, which enables OK only
 * while the length rules hold. The OK handler then checks for empty fields, matching entries and
 * minimum length with message boxes, and sets DialogResult.OK only when all checks pass. Callers
 * read OldPassword and NewPassword afterwards.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Galvira.FinTS.Online;

namespace Galvira.FinTS.Admin
{
  /// <summary>
  /// Dialog for changing the password of a bank contact.
  /// </summary>
  public class FinChangePasswordForm : Form
  {
    /// <summary>
    /// Minimum length used by _AcceptAble and the OK handler; both length setters keep it at or
    /// below the text boxes' MaxLength.
    /// </summary>
    int m_nPasswordMinLength;
    bool m_fPasswordNumeric;

    Label m_aHeadingLabel;
    Label m_aPromptLabel;

    Label m_aContactNameLabel;
    TextBox m_aContactNameTextBox;
    Label m_aBankCodeLabel;
    TextBox m_aBankCodeTextBox;
    Label m_aUserLabel;
    TextBox m_aUserTextBox;

    Label m_aOldPasswordLabel;
    TextBox m_aOldPasswordTextBox;
    Label m_aNewPasswordLabel;
    TextBox m_aNewPasswordTextBox;
    Label m_aRepeatLabel;
    TextBox m_aRepeatTextBox;

    Panel m_aPanel;
    Button m_aOKButton;
    Button m_aCancelButton;


    /// <summary>
    /// Dialog constructor.
    /// </summary>
    /// <param name="sCaption">Dialog caption.</param>
    /// <param name="fContactDetails">True to display contact details.</param>
    public FinChangePasswordForm(string sCaption, bool fContactDetails)
    {
      // fContactDetails is fixed here: when it is false, the contact rows are neither placed nor
      // added, and the password rows start higher.
      _InitializeComponent(sCaption, fContactDetails);
    }


    /// <summary>
    /// Heading used within the dialog.
    /// </summary>
    public string Heading
    {
      get { return m_aHeadingLabel.Text; }
      set { m_aHeadingLabel.Text = value; }
    }


    /// <summary>
    /// Prompt text used within the dialog.
    /// </summary>
    public string Prompt
    {
      get { return m_aPromptLabel.Text; }
      set { m_aPromptLabel.Text = value; }
    }


    /// <summary>
    /// Minimum number of characters that passwords must have.
    /// </summary>
    public int PasswordMinLength
    {
      get { return m_nPasswordMinLength; }
      set
      {
        // If the minimum is raised above the current maximum, the maximum is pulled up with it,
        // e.g. max 8 with min 12 leaves all three boxes at 12; OK enabling is then re-evaluated.
        if (value < 0 || value > 256) {
          throw new ArgumentOutOfRangeException();
        }
        m_nPasswordMinLength = value;
        if (m_nPasswordMinLength > m_aOldPasswordTextBox.MaxLength) {
          m_aOldPasswordTextBox.MaxLength = m_nPasswordMinLength;
          m_aNewPasswordTextBox.MaxLength = m_nPasswordMinLength;
          m_aRepeatTextBox.MaxLength = m_nPasswordMinLength;
        }
        _AcceptAble();
      }
    }


    /// <summary>
    /// Maximum number of characters that passwords may have.
    /// </summary>
    public int PasswordMaxLength
    {
      // The old-password box's MaxLength stands for all three boxes, since both setters write the
      // same value to each one.
      get { return m_aOldPasswordTextBox.MaxLength; }
      set
      {
        // If the maximum is lowered below the minimum, the minimum is clamped down, e.g. min 6
        // then max 4 leaves min 4, so the rules never demand more characters than the boxes
        // accept.
        if (value < 0 || value > 256) {
          throw new ArgumentOutOfRangeException();
        }
        m_aOldPasswordTextBox.MaxLength = value;
        m_aNewPasswordTextBox.MaxLength = value;
        m_aRepeatTextBox.MaxLength = value;
        if (m_nPasswordMinLength > value) {
          m_nPasswordMinLength = value;
        }
        _AcceptAble();
      }
    }


    /// <summary>
    /// Gets or sets whether the password characters are numeric.
    /// </summary>
    public bool PasswordNumeric
    {
      get { return m_fPasswordNumeric; }
      set
      {
        m_fPasswordNumeric = value;
      }
    }


    /// <summary>
    /// Label used within the dialog.
    /// </summary>
    public string OldPasswordLabel
    {
      get { return m_aOldPasswordLabel.Text; }
      set { m_aOldPasswordLabel.Text = value; }
    }


    /// <summary>
    /// Label used within the dialog.
    /// </summary>
    public string NewPasswordLabel
    {
      get { return m_aNewPasswordLabel.Text; }
      set { m_aNewPasswordLabel.Text = value; }
    }


    /// <summary>
    /// Initial and final value of the dialog's old password.
    /// </summary>
    public string OldPassword
    {
      // Reads the live box text, so after the dialog closes with OK it holds what the user
      // entered; setting it fires TextChanged and re-runs _AcceptAble.
      get { return m_aOldPasswordTextBox.Text; }
      set { m_aOldPasswordTextBox.Text = value; }
    }


    /// <summary>
    /// Initial and final value of the dialog's new password.
    /// </summary>
    public string NewPassword
    {
      get { return m_aNewPasswordTextBox.Text; }
      set { m_aNewPasswordTextBox.Text = value; }
    }


    /// <summary>
    /// Shows the dialog displaying the details of the specified contact.
    /// </summary>
    /// <param name="aContact">Contact.</param>
    /// <returns>The dialog result.</returns>
    public DialogResult ShowDialog(FinContact aContact)
    {
      // The contact fields are filled even when the constructor left them off the form; a null
      // contact clears them.
      if (aContact != null) {
        m_aContactNameTextBox.Text = aContact.ContactName;
        m_aBankCodeTextBox.Text = aContact.BankCode;
        m_aUserTextBox.Text = aContact.UserID;
      }
      else {
        m_aContactNameTextBox.Text = null;
        m_aBankCodeTextBox.Text = null;
        m_aUserTextBox.Text = null;
      }
      // Brings the OK button's state in line with the current texts and length settings before the
      // dialog opens.
      _AcceptAble();
      return base.ShowDialog();
    }


    void _InitializeComponent(string sCaption, bool fContactDetails)
    {
      m_aHeadingLabel = new Label();
      m_aPromptLabel = new Label();

      m_aContactNameLabel = new Label();
      m_aContactNameTextBox = new TextBox();
      m_aBankCodeLabel = new Label();
      m_aBankCodeTextBox = new TextBox();
      m_aUserLabel = new Label();
      m_aUserTextBox = new TextBox();

      m_aOldPasswordLabel = new Label();
      m_aOldPasswordTextBox = new TextBox();
      m_aNewPasswordLabel = new Label();
      m_aNewPasswordTextBox = new TextBox();
      m_aRepeatLabel = new Label();
      m_aRepeatTextBox = new TextBox();

      m_aPanel = new Panel();
      m_aOKButton = new Button();
      m_aCancelButton = new Button();

      m_aPanel.SuspendLayout();
      this.SuspendLayout();

      // Form.
      this.Font = FinUI.FormFont;
      this.ForeColor = FinUI.FormTextColor;
      this.BackColor = FinUI.FormFillColor;
      this.FormBorderStyle = FormBorderStyle.Sizable;
      this.ControlBox = false;
      this.ShowInTaskbar = false;
      this.Text = sCaption;
      this.SizeGripStyle = SizeGripStyle.Hide;
      this.StartPosition = FormStartPosition.CenterParent;
      this.AcceptButton = m_aOKButton;
      this.CancelButton = m_aCancelButton;

      // Dialog heading label.
      m_aHeadingLabel.Font = FinUI.HeadingTextFont;
      m_aHeadingLabel.ForeColor = FinUI.MainInstructionColor;
      m_aHeadingLabel.Text = "Passwort ändern";
      m_aHeadingLabel.Bounds = new Rectangle( 16, 16, 400-16, 24 );
      m_aHeadingLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

      // Dialog prompt label.
      m_aPromptLabel.Font = FinUI.FormFont;
      m_aPromptLabel.ForeColor = FinUI.BodyTextColor;
      m_aPromptLabel.Text = "Bitte geben Sie das alte und zwei mal das gewünschte neue Passwort für den angezeigten Bankkontakt ein und klicken Sie auf [OK].";
      m_aPromptLabel.Bounds = new Rectangle( 16, 48, 400-16, 56 );
      m_aPromptLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

      int y = 120;

      // Contact details.
      if (fContactDetails) {

        // Contact name label.
        m_aContactNameLabel.Font = FinUI.FormFont;
        m_aContactNameLabel.ForeColor = FinUI.LabelColor;
        m_aContactNameLabel.Text = "Bankkontakt:";
        m_aContactNameLabel.TextAlign = ContentAlignment.MiddleRight;
        m_aContactNameLabel.Bounds = new Rectangle( 16, y, 128, 21 );

        // Contact name text box.
        m_aContactNameTextBox.Font = FinUI.FormFont;
        m_aContactNameTextBox.ForeColor = FinUI.ControlForeColor;
        m_aContactNameTextBox.ReadOnly = true;
        m_aContactNameTextBox.Bounds = new Rectangle( 160, y, 240, 21 );
        m_aContactNameTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        m_aContactNameTextBox.TabIndex = 5;

        y += 32;

        // Bank code label.
        m_aBankCodeLabel.Font = FinUI.FormFont;
        m_aBankCodeLabel.ForeColor = FinUI.LabelColor;
        m_aBankCodeLabel.Text = "Bankleitzahl:";
        m_aBankCodeLabel.TextAlign = ContentAlignment.MiddleRight;
        m_aBankCodeLabel.Bounds = new Rectangle( 16, y, 128, 21 );

        // Bank code text box.
        m_aBankCodeTextBox.Font = FinUI.FormFont;
        m_aBankCodeTextBox.ForeColor = FinUI.ControlForeColor;
        m_aBankCodeTextBox.ReadOnly = true;
        m_aBankCodeTextBox.Bounds = new Rectangle( 160, y, 240, 21 );
        m_aBankCodeTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        m_aBankCodeTextBox.TabIndex = 6;

        y += 32;

        // User label.
        m_aUserLabel.Font = FinUI.FormFont;
        m_aUserLabel.ForeColor = FinUI.LabelColor;
        m_aUserLabel.Text = "Benutzerkennung:";
        m_aUserLabel.TextAlign = ContentAlignment.MiddleRight;
        m_aUserLabel.Bounds = new Rectangle( 16, y, 128, 21 );

        // User text box.
        m_aUserTextBox.Font = FinUI.FormFont;
        m_aUserTextBox.ForeColor = FinUI.ControlForeColor;
        m_aUserTextBox.ReadOnly = true;
        m_aUserTextBox.Bounds = new Rectangle( 160, 184, 240, 21 );
        m_aUserTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        m_aUserTextBox.TabIndex = 7;

        y += 40;
      }

      // Old password label.
      m_aOldPasswordLabel.Font = FinUI.FormFont;
      m_aOldPasswordLabel.ForeColor = FinUI.LabelColor;
      m_aOldPasswordLabel.Text = "Altes Passwort:";
      m_aOldPasswordLabel.TextAlign = ContentAlignment.MiddleRight;
      m_aOldPasswordLabel.Bounds = new Rectangle( 16, y, 128, 21 );

      // Old password text box.
      m_aOldPasswordTextBox.Font = FinUI.FormFont;
      m_aOldPasswordTextBox.ForeColor = FinUI.ControlForeColor;
      m_aOldPasswordTextBox.PasswordChar = '\u25CF';
      m_aOldPasswordTextBox.Bounds = new Rectangle( 160, y, 240, 21 );
      m_aOldPasswordTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      m_aOldPasswordTextBox.TabIndex = 1;

      y += 32;

      // New password label.
      m_aNewPasswordLabel.Font = FinUI.FormFont;
      m_aNewPasswordLabel.ForeColor = FinUI.LabelColor;
      m_aNewPasswordLabel.Text = "Neues Passwort:";
      m_aNewPasswordLabel.TextAlign = ContentAlignment.MiddleRight;
      m_aNewPasswordLabel.Bounds = new Rectangle( 16, y, 128, 21 );

      // New password text box.
      m_aNewPasswordTextBox.Font = FinUI.FormFont;
      m_aNewPasswordTextBox.ForeColor = FinUI.ControlForeColor;
      m_aNewPasswordTextBox.PasswordChar = '\u25CF';
      m_aNewPasswordTextBox.Bounds = new Rectangle( 160, y, 240, 21 );
      m_aNewPasswordTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      m_aNewPasswordTextBox.TabIndex = 2;

      y += 32;

      // Repeat label.
      m_aRepeatLabel.Font = FinUI.FormFont;
      m_aRepeatLabel.ForeColor = FinUI.LabelColor;
      m_aRepeatLabel.Text = "Wiederholung:";
      m_aRepeatLabel.TextAlign = ContentAlignment.MiddleRight;
      m_aRepeatLabel.Bounds = new Rectangle( 16, y, 128, 21 );

      // Repeat text box.
      m_aRepeatTextBox.Font = FinUI.FormFont;
      m_aRepeatTextBox.ForeColor = FinUI.ControlForeColor;
      m_aRepeatTextBox.PasswordChar = '\u25CF';
      m_aRepeatTextBox.Bounds = new Rectangle( 160, y, 240, 21 );
      m_aRepeatTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      m_aRepeatTextBox.TabIndex = 3;

      y += 38;

      // Form size.
      ClientSize = new Size( 400+16, y+56 );
      this.MinimumSize = this.Size;

      // Panel.
      m_aPanel.BackColor = FinUI.CommandPanelColor;
      m_aPanel.Bounds = new Rectangle( 0, y, 416, 56 );
      m_aPanel.Dock = DockStyle.Bottom;
      m_aPanel.TabIndex = 4;

      // OK button.
      m_aOKButton.Font = FinUI.FormFont;
      m_aOKButton.ForeColor = FinUI.ControlForeColor;
      m_aOKButton.FlatStyle = FlatStyle.System;
      m_aOKButton.DialogResult = DialogResult.None;
      m_aOKButton.Text = "OK";
      m_aOKButton.Bounds = new Rectangle( 200, 16, 88, 24 );
      m_aOKButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

      // Cancel button.
      m_aCancelButton.Font = FinUI.FormFont;
      m_aCancelButton.ForeColor = FinUI.ControlForeColor;
      m_aCancelButton.FlatStyle = FlatStyle.System;
      m_aCancelButton.DialogResult = DialogResult.Cancel;
      m_aCancelButton.Text = "Abbrechen";
      m_aCancelButton.Bounds = new Rectangle( 200+88+16, 16, 88, 24 );
      m_aCancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right; 

      // Dialog heading label.
      m_aHeadingLabel.Parent = this;

      // Dialog prompt label.
      m_aPromptLabel.Parent = this;

      // Contact details.
      if (fContactDetails) {

        // Contact name label.
        m_aContactNameLabel.Parent = this;

        // Contact name text box.
        m_aContactNameTextBox.Parent = this;

        // Bank code label.
        m_aBankCodeLabel.Parent = this;

        // Bank code text box.
        m_aBankCodeTextBox.Parent = this;

        // User label.
        m_aUserLabel.Parent = this;

        // User text box.
        m_aUserTextBox.Parent = this;
      }

      // Old password label.
      m_aOldPasswordLabel.Parent = this;

      // Old password text box.
      m_aOldPasswordTextBox.Parent = this;

      // New password label.
      m_aNewPasswordLabel.Parent = this;

      // New password text box.
      m_aNewPasswordTextBox.Parent = this;

      // Repeat label.
      m_aRepeatLabel.Parent = this;

      // Repeat text box.
      m_aRepeatTextBox.Parent = this;

      // Panel.
      m_aPanel.Parent = this;

      // OK button.
      m_aOKButton.Parent = m_aPanel;

      // Cancel button.
      m_aCancelButton.Parent = m_aPanel;

      m_aPanel.ResumeLayout(false);
      this.ResumeLayout(false);


      // Listeners.
      m_aOldPasswordTextBox.TextChanged += new EventHandler(this.OldPasswordTextBox_TextChanged);
      m_aNewPasswordTextBox.TextChanged += new EventHandler(this.NewPasswordTextBox_TextChanged);
      m_aRepeatTextBox.TextChanged += new EventHandler(this.RepeatTextBox_TextChanged);
      m_aOKButton.Click += new EventHandler(this.OKButton_Click);

    }


    //---------------------------------EVENT LISTENERS-----------------------------------

    private void OldPasswordTextBox_TextChanged(object sender, EventArgs e)
    {
      _AcceptAble();
    }


    private void NewPasswordTextBox_TextChanged(object sender, EventArgs e)
    {
      _AcceptAble();
    }


    private void RepeatTextBox_TextChanged(object sender, EventArgs e)
    {
      _AcceptAble();
    }


    /// <summary>
    /// This handler runs because the OK button's DialogResult is None, so the dialog stays open
    /// until the handler sets DialogResult.OK. An empty old or new password only produces a
    /// warning, with Cancel as the default, and is accepted once the user confirms. A mismatch or a
    /// too-short new password clears both new fields, while a too-short old one is selected for
    /// retyping.
    /// </summary>
    private void OKButton_Click(object sender, EventArgs e)
    {
      if (m_aOldPasswordTextBox.TextLength == 0) {
        DialogResult nResult = MessageBox.Show(
          "Sie haben kein altes Passwort eingegeben!\r\n" +
          "\r\n" +
          "Klicken Sie auf [OK], wenn Sie mit einem leeren Passwort fortfahren wollen. " +
          "Klicken Sie auf [Abbrechen] um ein Passwort einzugeben.",
          this.Text,
          MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation,
          MessageBoxDefaultButton.Button2
        );
        if (nResult != DialogResult.OK) {
          m_aOldPasswordTextBox.Select();
          return;
        }
      }
      if (m_aNewPasswordTextBox.TextLength == 0) {
        DialogResult nResult = MessageBox.Show(
          "Sie haben kein neues Passwort eingegeben!\r\n" +
          "\r\n" +
          "Klicken Sie auf [OK], wenn Sie mit einem leeren Passwort fortfahren wollen. " +
          "Klicken Sie auf [Abbrechen] um ein Passwort einzugeben.",
          this.Text,
          MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation,
          MessageBoxDefaultButton.Button2
        );
        if (nResult != DialogResult.OK) {
          m_aNewPasswordTextBox.Select();
          return;
        }
      }
      if (m_aNewPasswordTextBox.Text != m_aRepeatTextBox.Text) {
        MessageBox.Show(
          "Das neue Passwort und die Wiederholung stimmen nicht überein!\r\n" +
          "\r\n" +
          "Bitte geben Sie das neue Passwort in beide Felder exakt gleich ein.",
          this.Text,
          MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        m_aNewPasswordTextBox.Text = null;
        m_aRepeatTextBox.Text = null;
        m_aNewPasswordTextBox.Select();
        return;
      }
      // With a minimum of 0 these checks never fire, which is how empty passwords confirmed above
      // get through.
      if (m_aOldPasswordTextBox.TextLength < m_nPasswordMinLength)
      {
        MessageBox.Show(
          "Das eingegebene alte Passwort ist zu kurz!\r\n" +
          "\r\n" +
          "Bitte geben Sie ein Passwort mit mindestens "+
          m_nPasswordMinLength.ToString() +
          " Stellen ein.",
          this.Text,
          MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        m_aOldPasswordTextBox.SelectAll();
        m_aOldPasswordTextBox.Select();
        return;
      }
      if (m_aNewPasswordTextBox.TextLength < m_nPasswordMinLength)
      {
        MessageBox.Show(
          "Das gewünschte neue Passwort ist zu kurz!\r\n" +
          "\r\n" +
          "Bitte wählen Sie ein Passwort mit mindestens " +
          m_nPasswordMinLength.ToString() +
          " Stellen ein.",
          this.Text,
          MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        m_aNewPasswordTextBox.Text = null;
        m_aRepeatTextBox.Text = null;
        m_aNewPasswordTextBox.Select();
        return;
      }

      this.DialogResult = DialogResult.OK;
    }


    //---------------------------------INTERNAL METHODS-----------------------------------

    void _AcceptAble()
    {
      // Only lengths are compared, so "abcd" against "abce" still enables OK; the exact text
      // comparison happens in OKButton_Click. Example with minimum 4: old "abcd", new "wxyz" and
      // repeat "wxy" keep OK disabled until the repeat reaches four characters.
      m_aOKButton.Enabled =
        (m_aOldPasswordTextBox.TextLength >= m_nPasswordMinLength)
        &&
        (m_aNewPasswordTextBox.TextLength >= m_nPasswordMinLength)
        &&
        (m_aNewPasswordTextBox.TextLength == m_aRepeatTextBox.TextLength)
      ;
    }

  } // FinChangePasswordForm
} // Galvira.FinTS.Admin
