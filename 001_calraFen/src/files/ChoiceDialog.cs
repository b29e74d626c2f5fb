/*
 * A fixed-size modal dialog offering two exclusive radio choices and a "remember" checkbox. The
 * caller shows it, then reads IsOptionOneSelected and ShouldRemember. The OK and Cancel buttons
 * set DialogResult and close. The FormClosing handler turns every close that is not OK, such as
 * the title-bar button, into Cancel.
 */
using System;
using System.Windows.Forms;

    public sealed class ChoiceDialog : System.Windows.Forms.Form
    {
        #region The Form


        #region Construction and Termination
        public ChoiceDialog()
        {
            //
            // Erforderlich für die Windows Form-Designerunterstützung
            //
            InitializeComponent();
            this.Icon = ResourceStrings2.LocalizedIcon009();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Methods
        public Boolean ShouldRemember()
        {
            // Reports the checkbox state regardless of which button closed the dialog.
            return this.chkRemember.Checked;
        }
        public Boolean IsOptionOneSelected()
        {
            // The first radio button starts checked, and the two radios share one container, so
            // false means the second one was chosen.
            return this.chkOldPassword.Checked;
        }
        #endregion
        #endregion

        private System.ComponentModel.IContainer components;
        #region Designergenerierte Methode

        //Erforderliche Methode für die Designerunterstützung
        //Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        private void InitializeComponent()
        {
            this.lblConfirm = new System.Windows.Forms.Label();
            this.chkOldPassword = new System.Windows.Forms.RadioButton();
            this.chkActPassword = new System.Windows.Forms.RadioButton();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.cmdOk = new System.Windows.Forms.Button();
            this.formpainter = new CollapsiblePanel2();
            this.chkRemember = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // lblConfirm
            // 
            this.lblConfirm.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblConfirm.Location = new System.Drawing.Point(12, 9);
            this.lblConfirm.Name = "lblConfirm";
            this.lblConfirm.Size = new System.Drawing.Size(263, 36);
            this.lblConfirm.TabIndex = 0;
            this.lblConfirm.Text = "label1";
            // 
            // chkOldPassword
            // 
            this.chkOldPassword.AutoSize = true;
            this.chkOldPassword.Checked = true;
            this.chkOldPassword.Location = new System.Drawing.Point(15, 48);
            this.chkOldPassword.Name = "chkOldPassword";
            this.chkOldPassword.Size = new System.Drawing.Size(120, 17);
            this.chkOldPassword.TabIndex = 1;
            this.chkOldPassword.TabStop = true;
            this.chkOldPassword.Text = "radioButton1";
            this.chkOldPassword.UseVisualStyleBackColor = true;
            // 
            // chkActPassword
            // 
            this.chkActPassword.AutoSize = true;
            this.chkActPassword.Location = new System.Drawing.Point(15, 71);
            this.chkActPassword.Name = "chkActPassword";
            this.chkActPassword.Size = new System.Drawing.Size(129, 17);
            this.chkActPassword.TabIndex = 2;
            this.chkActPassword.Text = "radioButton2";
            this.chkActPassword.UseVisualStyleBackColor = true;
            // 
            // cmdCancel
            // 
            this.cmdCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Location = new System.Drawing.Point(200, 164);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(75, 23);
            this.cmdCancel.TabIndex = 4;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new EventHandler((object sender, EventArgs e) =>
            {
                this.DialogResult = DialogResult.Cancel;
                Close();
            });
            // 
            // cmdOk
            // 
            this.cmdOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdOk.Location = new System.Drawing.Point(119, 164);
            this.cmdOk.Name = "cmdOk";
            this.cmdOk.Size = new System.Drawing.Size(75, 23);
            this.cmdOk.TabIndex = 3;
            this.cmdOk.Text = "oK";
            this.cmdOk.UseVisualStyleBackColor = true;
            this.cmdOk.Click += new EventHandler((object sender, EventArgs e) =>
            {
                this.DialogResult = DialogResult.OK;
                Close();
            });
            // 
            // formpainter
            // 
            this.formpainter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.formpainter.SetExpandable(false);
            this.formpainter.Location = new System.Drawing.Point(12, 145);
            this.formpainter.Name = "formpainter";
            this.formpainter.Size = new System.Drawing.Size(263, 13);
            this.formpainter.TabIndex = 6;
            this.formpainter.Text = null;
            // 
            // chkRemember
            // 
            this.chkRemember.Location = new System.Drawing.Point(15, 108);
            this.chkRemember.Name = StringResolver.DecodeString(678264416);
            this.chkRemember.Size = new System.Drawing.Size(260, 31);
            this.chkRemember.TabIndex = 7;
            this.chkRemember.Text = StringResolver.DecodeString(678264432);
            this.chkRemember.UseVisualStyleBackColor = true;
            // 
            // ChoiceDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(287, 199);
            this.Controls.Add(this.chkRemember);
            this.Controls.Add(this.formpainter);
            this.Controls.Add(this.cmdOk);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.chkActPassword);
            this.Controls.Add(this.chkOldPassword);
            this.Controls.Add(this.lblConfirm);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PasswdConfirm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Confirm of password change";
            this.FormClosing += new FormClosingEventHandler((object sender, FormClosingEventArgs e) =>
            {
                if (this.DialogResult != DialogResult.OK)
                {
                    this.DialogResult = DialogResult.Cancel;
                }
            });
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblConfirm;
        private System.Windows.Forms.RadioButton chkOldPassword;
        private System.Windows.Forms.RadioButton chkActPassword;
        private System.Windows.Forms.Button cmdCancel;
        private System.Windows.Forms.Button cmdOk;
        private CollapsiblePanel2 formpainter;
        private System.Windows.Forms.CheckBox chkRemember;

    }
