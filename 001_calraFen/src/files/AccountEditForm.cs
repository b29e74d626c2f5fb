/*
 * A dialog that edits one row of the accounts table, either a new row it creates and adds itself
 * or an existing row looked up by ID. The constructors copy the row into the text boxes through
 * showData. On closing, EditAccount_Closing validates the input, applies password changes to
 * AppData.Keys, writes the fields back to the row, marks it dirty and accepts all changes. Any
 * other close rejects all changes instead. The default constructor accepts all changes before any
 * row is touched, so the accept call and the reject call bracket the edits made in this form.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

	public sealed class AccountEditForm : System.Windows.Forms.Form
    {
		private System.Windows.Forms.Button cmdOk;
        private System.Windows.Forms.Button cmdCancel;
        private System.Windows.Forms.Label lblAccountno;
        private System.Windows.Forms.Label lblHolder;
        private System.Windows.Forms.Label lblBank;
        private System.Windows.Forms.Label lblAccountname;
        private System.Windows.Forms.Label lblBankCode;
        private System.Windows.Forms.Label lblAccountType;
        private System.Windows.Forms.Label lblCurrency;
        private System.Windows.Forms.Label lblPosition;
        private System.Windows.Forms.TextBox txtFile;
        private CollapsiblePanel2 coloraccount;
        private CollapsiblePanel2 coloranalyse;
        private CollapsiblePanel2 colormoneyledger;
        private System.Windows.Forms.CheckBox chkPassword;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.TextBox txtRepeat;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox txtInitValue;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.TextBox txtAccountname;
        private System.Windows.Forms.TextBox txtAccountType;
        private System.Windows.Forms.TextBox txtBank;
        private System.Windows.Forms.TextBox txtBankcode;
        private System.Windows.Forms.TextBox txtOwner;
        private System.Windows.Forms.TextBox txtAccountno;
        private System.Windows.Forms.TextBox txtCurrency;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown nudPosition;
        /// <summary>
        /// The row being edited. Only the two parameterised constructors set it, and each of them
        /// calls showData after setting it.
        /// </summary>
        private calraFen.Data.AccountsRow myActRow = null;

        /// <summary>
        /// Holds the edited row's ID after a saving close and stays Guid.Empty otherwise.
        /// </summary>
        public Guid SavedId = System.Guid.Empty;

        public AccountEditForm()
		{
			//
			// Erforderlich für die Windows Form-Designerunterstützung
			//
			InitializeComponent();
            AppData.AcceptAllChanges();

            // Both password boxes start with the same decoded string. The closing handler compares
            // txtPassword with it to tell whether a new password was typed.
            this.txtPassword.Text = StringResolver.DecodeString(678262842);
            this.txtRepeat.Text = StringResolver.DecodeString(678262842);
		}


        public AccountEditForm(Boolean NewEntry) : this()
        {
            this.myActRow = AppData.Database.GetAccountsTable().NewAccountsRow();
            this.myActRow.Accountname = ResourceStrings2.LocalizedText109();
            // The new account is placed after all others; for example, if the highest position is
            // 4, it gets 5.
            this.myActRow.Position = AppData.Database.GetAccountsTable().GetMaxPosition() + 1;
            // The row is added to the table at once. A close that does not save calls
            // RejectAllChanges.
            AppData.Database.GetAccountsTable().AddAccountsRow(this.myActRow);
            // For a new entry Cancel is disabled, and the closing handler treats a disabled Cancel
            // like OK, so any way of closing runs the save path.
            this.cmdCancel.Enabled = !NewEntry;
            this.showData();
        }

        public AccountEditForm(Guid ID) : this()
        {
            this.myActRow = AppData.Database.GetAccountsTable().GetAccountsRowByID(ID);
            this.showData();
        }
		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
                if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AccountEditForm));
            this.cmdCancel = new System.Windows.Forms.Button();
            this.cmdOk = new System.Windows.Forms.Button();
            this.lblBankCode = new System.Windows.Forms.Label();
            this.lblBank = new System.Windows.Forms.Label();
            this.lblHolder = new System.Windows.Forms.Label();
            this.txtAccountname = new System.Windows.Forms.TextBox();
            this.txtAccountno = new System.Windows.Forms.TextBox();
            this.txtBank = new System.Windows.Forms.TextBox();
            this.lblCurrency = new System.Windows.Forms.Label();
            this.txtBankcode = new System.Windows.Forms.TextBox();
            this.txtOwner = new System.Windows.Forms.TextBox();
            this.txtAccountType = new System.Windows.Forms.TextBox();
            this.txtCurrency = new System.Windows.Forms.TextBox();
            this.lblAccountType = new System.Windows.Forms.Label();
            this.lblAccountname = new System.Windows.Forms.Label();
            this.lblAccountno = new System.Windows.Forms.Label();
            this.lblPosition = new System.Windows.Forms.Label();
            this.txtFile = new System.Windows.Forms.TextBox();
            this.chkPassword = new System.Windows.Forms.CheckBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.txtRepeat = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.txtInitValue = new System.Windows.Forms.TextBox();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.nudPosition = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.colormoneyledger = new CollapsiblePanel2();
            this.coloranalyse = new CollapsiblePanel2();
            this.coloraccount = new CollapsiblePanel2();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPosition)).BeginInit();
            this.SuspendLayout();
            // 
            // cmdCancel
            // 
            resources.ApplyResources(this.cmdCancel, "cmdCancel");
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Name = "cmdCancel";
            // 
            // cmdOk
            // 
            resources.ApplyResources(this.cmdOk, "cmdOk");
            this.cmdOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.cmdOk.Name = "cmdOk";
            // 
            // lblBankCode
            // 
            resources.ApplyResources(this.lblBankCode, "lblBankCode");
            this.lblBankCode.Name = "lblBankCode";
            // 
            // lblBank
            // 
            resources.ApplyResources(this.lblBank, "lblBank");
            this.lblBank.Name = "lblBank";
            // 
            // lblHolder
            // 
            resources.ApplyResources(this.lblHolder, "lblHolder");
            this.lblHolder.Name = "lblHolder";
            // 
            // txtAccountname
            // 
            resources.ApplyResources(this.txtAccountname, "txtAccountname");
            this.txtAccountname.Name = "txtAccountname";
            // 
            // txtAccountno
            // 
            resources.ApplyResources(this.txtAccountno, "txtAccountno");
            this.txtAccountno.Name = "txtAccountno";
            // 
            // txtBank
            // 
            resources.ApplyResources(this.txtBank, "txtBank");
            this.txtBank.Name = "txtBank";
            // 
            // lblCurrency
            // 
            resources.ApplyResources(this.lblCurrency, "lblCurrency");
            this.lblCurrency.Name = "lblCurrency";
            // 
            // txtBankcode
            // 
            resources.ApplyResources(this.txtBankcode, "txtBankcode");
            this.txtBankcode.Name = "txtBankcode";
            // 
            // txtOwner
            // 
            resources.ApplyResources(this.txtOwner, "txtOwner");
            this.txtOwner.Name = "txtOwner";
            // 
            // txtAccountType
            // 
            resources.ApplyResources(this.txtAccountType, "txtAccountType");
            this.txtAccountType.Name = "txtAccountType";
            // 
            // txtCurrency
            // 
            resources.ApplyResources(this.txtCurrency, "txtCurrency");
            this.txtCurrency.Name = "txtCurrency";
            // 
            // lblAccountType
            // 
            resources.ApplyResources(this.lblAccountType, "lblAccountType");
            this.lblAccountType.Name = "lblAccountType";
            // 
            // lblAccountname
            // 
            resources.ApplyResources(this.lblAccountname, "lblAccountname");
            this.lblAccountname.Name = "lblAccountname";
            // 
            // lblAccountno
            // 
            resources.ApplyResources(this.lblAccountno, "lblAccountno");
            this.lblAccountno.Name = "lblAccountno";
            // 
            // lblPosition
            // 
            resources.ApplyResources(this.lblPosition, "lblPosition");
            this.lblPosition.Name = "lblPosition";
            // 
            // txtFile
            // 
            resources.ApplyResources(this.txtFile, "txtFile");
            this.txtFile.Name = "txtFile";
            this.txtFile.ReadOnly = true;
            // 
            // chkPassword
            // 
            resources.ApplyResources(this.chkPassword, "chkPassword");
            this.chkPassword.Name = "chkPassword";
            this.chkPassword.UseVisualStyleBackColor = true;
            this.chkPassword.CheckedChanged += new System.EventHandler(this.chkPassword_CheckedChanged);
            // 
            // txtPassword
            // 
            resources.ApplyResources(this.txtPassword, "txtPassword");
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.UseSystemPasswordChar = true;
            // 
            // txtRepeat
            // 
            resources.ApplyResources(this.txtRepeat, "txtRepeat");
            this.txtRepeat.Name = "txtRepeat";
            this.txtRepeat.UseSystemPasswordChar = true;
            // 
            // lblPassword
            // 
            resources.ApplyResources(this.lblPassword, "lblPassword");
            this.lblPassword.Name = "lblPassword";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // txtInitValue
            // 
            this.errorProvider.SetIconPadding(this.txtInitValue, ((int)(resources.GetObject("txtInitValue.IconPadding"))));
            resources.ApplyResources(this.txtInitValue, "txtInitValue");
            this.txtInitValue.Name = "txtInitValue";
            this.txtInitValue.Leave += new System.EventHandler(this.txtInitValue_Leave);
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // nudPosition
            // 
            resources.ApplyResources(this.nudPosition, "nudPosition");
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            // 
            // colormoneyledger
            // 
            resources.ApplyResources(this.colormoneyledger, "colormoneyledger");
            // 
            // coloranalyse
            // 
            resources.ApplyResources(this.coloranalyse, "coloranalyse");
            this.coloranalyse.Text = null;
            // 
            // coloraccount
            // 
            resources.ApplyResources(this.coloraccount, "coloraccount");
            // 
            // AccountEditForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.label3);
            this.Controls.Add(this.nudPosition);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.txtInitValue);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtRepeat);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.chkPassword);
            this.Controls.Add(this.colormoneyledger);
            this.Controls.Add(this.coloranalyse);
            this.Controls.Add(this.coloraccount);
            this.Controls.Add(this.txtFile);
            this.Controls.Add(this.lblPosition);
            this.Controls.Add(this.lblAccountno);
            this.Controls.Add(this.lblAccountname);
            this.Controls.Add(this.lblAccountType);
            this.Controls.Add(this.txtCurrency);
            this.Controls.Add(this.txtAccountType);
            this.Controls.Add(this.txtOwner);
            this.Controls.Add(this.txtBankcode);
            this.Controls.Add(this.txtBank);
            this.Controls.Add(this.txtAccountno);
            this.Controls.Add(this.txtAccountname);
            this.Controls.Add(this.lblCurrency);
            this.Controls.Add(this.lblHolder);
            this.Controls.Add(this.lblBank);
            this.Controls.Add(this.lblBankCode);
            this.Controls.Add(this.cmdOk);
            this.Controls.Add(this.cmdCancel);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.EditAccount_Closing);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPosition)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

        private void showData()
        {
            this.txtAccountname.Text = this.myActRow.Accountname;
            // Columns that can be null are shown as empty text; Accountname is read without a null
            // check.
            this.txtAccountType.Text = this.myActRow.IsAccountTypeNull() ? string.Empty : this.myActRow.AccountType;
            this.txtBank.Text = this.myActRow.IsBankNull() ? string.Empty : this.myActRow.Bank;
            this.txtBankcode.Text = this.myActRow.IsBankCodeNull() ? string.Empty : this.myActRow.BankCode;
            this.txtOwner.Text = this.myActRow.IsOwnerNull() ? string.Empty : this.myActRow.Owner;
            this.txtAccountno.Text = this.myActRow.IsAccountnumberNull() ? string.Empty : this.myActRow.Accountnumber;
            this.txtCurrency.Text = this.myActRow.IsCurrencyNull() ? string.Empty : this.myActRow.Currency;
            // A row without a filename shows a default built from a decoded prefix, a localized
            // text and ".mn3". The box is read-only, and the closing handler never writes Filename
            // back.
            this.txtFile.Text = (this.myActRow.IsFilenameNull() ? (StringResolver.DecodeString(678247408) + ResourceStrings2.LocalizedText054() + @".mn3") : this.myActRow.Filename);
            // The value is formatted with the string from AppData.GetFolderSuffix as its decimal
            // format.
            this.txtInitValue.Text = this.myActRow.IsInitialValueNull() ? string.Empty : this.myActRow.InitialValue.ToString(AppData.GetFolderSuffix());

            // NumericUpDown throws ArgumentOutOfRangeException if the position lies outside its
            // Minimum..Maximum range.
            this.nudPosition.Value = this.myActRow.Position;
            // If this turns the box on, CheckedChanged fires during construction and its warning
            // message box appears.
            this.chkPassword.Checked = AppData.Keys.ContainsId(this.myActRow.ID);
        }

        ///// <summary>
        ///// Schreibt die Daten in das Dataset 
        ///// </summary>
        private void EditAccount_Closing(object sender, CancelEventArgs e)
        {
            // A disabled Cancel marks new-entry mode, so closing through the title bar also saves.
            if (this.DialogResult == DialogResult.OK || cmdCancel.Enabled == false)
            {
                // The error set by txtInitValue_Leave keeps the form open until the value parses.
                if (!string.IsNullOrEmpty(errorProvider.GetError(this.txtInitValue)))
                {
                    e.Cancel = true;
                    return;
                }
                // Sets OK explicitly, so a caller still sees OK when a new entry was closed some
                // other way.
                this.DialogResult = DialogResult.OK;

                // Turning protection off: if a key is stored, the user must first re-enter it, and
                // a mismatch keeps the form open.
                if (this.chkPassword.Checked == false)
                {
                    // Kennwort wird von der Instanz verwaltet!
                    if (AppData.Keys.ContainsId(this.myActRow.ID))
                    {
                        PasswordDialog PWCheck = new PasswordDialog(PasswordDialog.PromptMode.Import, this.myActRow.Accountname);
                        PWCheck.ShowDialog();
                        if (PWCheck.GetPassword() != AppData.Keys[this.myActRow.ID])
                        {
                            System.Windows.Forms.MessageBox.Show(ResourceStrings2.LocalizedText134(), ResourceStrings2.LocalizedText244(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            e.Cancel = true;
                            return;
                        }
                    }
                    AppData.Keys.Remove(this.myActRow.ID);
                }
                else if (this.txtPassword.Text != StringResolver.DecodeString(678262842))
                {
                    // Both boxes must match before anything else is checked.
                    if (this.txtPassword.Text != this.txtRepeat.Text)
                    {
                        System.Windows.Forms.MessageBox.Show(ResourceStrings2.LocalizedText135(), ResourceStrings2.LocalizedText244(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        e.Cancel = true;
                        return;
                    }
                    // Replacing an existing key also requires the current password to be entered
                    // first.
                    if (AppData.Keys.ContainsId(this.myActRow.ID))
                    {
                        PasswordDialog PWCheck = new PasswordDialog(PasswordDialog.PromptMode.CryptoDictionary, this.myActRow.Accountname);
                        PWCheck.ShowDialog();
                        if (PWCheck.GetPassword() != AppData.Keys[this.myActRow.ID])
                        {
                            System.Windows.Forms.MessageBox.Show(ResourceStrings2.LocalizedText134(), ResourceStrings2.LocalizedText244(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            e.Cancel = true;
                            return;
                        }
                    }
                    AppData.Keys.SetValue(this.myActRow.ID, this.txtPassword.Text);
                }
                this.myActRow.Accountname = this.txtAccountname.Text;
                this.myActRow.AccountType = this.txtAccountType.Text;
                this.myActRow.Bank = this.txtBank.Text;
                this.myActRow.BankCode = this.txtBankcode.Text;
                this.myActRow.Owner = this.txtOwner.Text;
                this.myActRow.Accountnumber = this.txtAccountno.Text;
                this.myActRow.Currency = this.txtCurrency.Text;
                // Empty text is stored as 0. Other text is parsed with the current culture.
                this.myActRow.InitialValue = (this.txtInitValue.Text.Length == 0 ? 0 : Convert.ToDecimal(this.txtInitValue.Text));
                this.myActRow.Position = Convert.ToInt32(this.nudPosition.Value);
                this.SavedId = this.myActRow.ID;
                // The row ID is marked dirty before the changes are accepted.
                AppData.MarkDirty(this.myActRow.ID);
                AppData.AcceptAllChanges();

                return;
            }
            // Cancel and every other non-saving close undo pending changes, including a row added
            // for a new entry.
            AppData.RejectAllChanges();
        }

        private void chkPassword_CheckedChanged(object sender, EventArgs e)
        {
            if (this.chkPassword.Checked)
            {
                System.Windows.Forms.MessageBox.Show(ResourceStrings2.LocalizedText136(), ResourceStrings2.LocalizedText212(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            // The password boxes are enabled only while protection is checked.
            this.setPasswordEnabled();
        }

        private void setPasswordEnabled()
        {
            this.txtPassword.Enabled = this.chkPassword.Checked;
            this.txtRepeat.Enabled = this.chkPassword.Checked;
        }

        private void txtInitValue_Leave(object sender, EventArgs e)
        {
            try
            {
                // The parse is only a check; empty or non-numeric text throws FormatException and
                // too-large values throw OverflowException. Leaving the box empty therefore also
                // sets an error, even though saving maps empty text to 0.
                Convert.ToDecimal(txtInitValue.Text);
                // Passing null clears the error, so GetError returns an empty string and closing
                // may proceed.
                errorProvider.SetError(txtInitValue, null);
            }
            catch
            {
                errorProvider.SetError(txtInitValue, ResourceStrings2.LocalizedText060());
            }
        }
    }
