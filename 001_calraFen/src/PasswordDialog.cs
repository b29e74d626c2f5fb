/*
 * A modal prompt that asks for a password in a masked text box and reports OK or Cancel through
 * DialogResult. Callers read the typed text with GetPassword after the dialog closes. The public
 * constructor picks the message by prompt mode and inserts the notice into it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public sealed class PasswordDialog : Form {
    private IContainer components;

    private Button cancelButton;

    private Button okButton;

    private Label messageLabel;

    private Label passwordLabel;

    private TextBox passwordTextBox;

    private CollapsiblePanel2 iconPanel;

    public enum PromptMode {
        Dictionary,
        Import,
        CryptoDictionary
    }

    protected override void Dispose(bool disposing) {
        if (disposing && this.components != null) {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form-Designer generierter Code

    private PasswordDialog() {
        InitializeComponent ();
        Icon = ResourceStrings2.LocalizedIcon009 ();
    }

    /// <summary>
    /// Dictionary mode keeps the message and taskbar setting loaded from resources. Import and
    /// CryptoDictionary both swap in the same localized text and hide the taskbar button. The
    /// notice is then passed to String.Format, so a message with stray braces throws
    /// FormatException.
    /// </summary>
    public PasswordDialog(PasswordDialog.PromptMode dialogType, string notice) :
        this() {
        switch (dialogType) {
            case PromptMode.Import:
                messageLabel.Text = ResourceStrings2.LocalizedText058();
                ShowInTaskbar = false;
                break;
            case PromptMode.CryptoDictionary:
                messageLabel.Text = ResourceStrings2.LocalizedText058();
                ShowInTaskbar = false;
                break;
        }
        messageLabel.Text = String.Format(messageLabel.Text, notice);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager (typeof (PasswordDialog));
        this.cancelButton = new System.Windows.Forms.Button ();
        this.okButton = new System.Windows.Forms.Button ();
        this.messageLabel = new System.Windows.Forms.Label ();
        this.passwordLabel = new System.Windows.Forms.Label ();
        this.passwordTextBox = new System.Windows.Forms.TextBox ();
        this.iconPanel = new CollapsiblePanel2 ();
        this.SuspendLayout();
        // 
        // buttonCancel
        // 
        resources.ApplyResources(this.cancelButton, "buttonCancel");
        this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.cancelButton.Name = "buttonCancel";
        this.cancelButton.UseVisualStyleBackColor = true;
        this.cancelButton.Click += new System.EventHandler((_1, _2) => {
            this.DialogResult = DialogResult.Cancel;
        });
        // 
        // buttonOk
        // 
        resources.ApplyResources(this.okButton, "buttonOk");
        this.okButton.Name = "buttonOk";
        this.okButton.UseVisualStyleBackColor = true;
        this.okButton.Click += new System.EventHandler(this.OkButtonClick);
        // 
        // labelMessage
        // 
        resources.ApplyResources(this.messageLabel, "lbPinCodeMessage");
        this.messageLabel.Name = "lbPinCodeMessage";
        resources.ApplyResources(this.passwordLabel, StringResolver.DecodeString(678239188));
        this.passwordLabel.Name = StringResolver.DecodeString(678239188);
        // 
        // textBox
        // 
        resources.ApplyResources(this.passwordTextBox, "tbPinCode");
        this.passwordTextBox.Name = "tbPinCode";
        this.passwordTextBox.UseSystemPasswordChar = true;
        // 
        // label2
        // 
        resources.ApplyResources(this.iconPanel, "label2");
        this.iconPanel.SetExpandable (false);
        this.iconPanel.Name = "label2";
        this.iconPanel.Text = null;
        // 
        // PinCode
        // 
        this.AcceptButton = this.okButton;
        resources.ApplyResources(this, "$this");
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.cancelButton;
        this.Controls.Add(this.iconPanel);
        this.Controls.Add(this.passwordTextBox);
        this.Controls.Add(this.passwordLabel);
        this.Controls.Add(this.messageLabel);
        this.Controls.Add(this.okButton);
        this.Controls.Add(this.cancelButton);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "PinCode";
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    #endregion

    internal string GetPassword() {
        return passwordTextBox.Text;
    }

    private void OkButtonClick(object sender, EventArgs e) {
        this.DialogResult = DialogResult.OK;
    }
}
