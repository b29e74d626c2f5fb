/*
 * A dialog that lists the accounts whose IDs are in AppData.DirtyAccounts. Each of its three
 * buttons closes it with a different DialogResult. LoadAccounts should be called before showing
 * it, so the list and MatchedAccounts are filled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

public sealed class AccountPickerForm2 : Form
{
    private System.ComponentModel.IContainer components;
    private ListBox listBox_accounts;
    private Button button_next;
    private Button button_yes;
    private Button button_no;
    private Label label_info;

    /// <summary>
    /// Rows added by LoadAccounts, in the same order as the names added to the list box.
    /// </summary>
    public List<calraFen.Data.AccountsRow> MatchedAccounts = new List<calraFen.Data.AccountsRow>();

    public AccountPickerForm2()
    {
        InitializeComponent();
        this.Icon = ResourceStrings2.LocalizedIcon009();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AccountPickerForm2));
        this.listBox_accounts = new System.Windows.Forms.ListBox();
        this.button_next = new System.Windows.Forms.Button();
        this.button_yes = new System.Windows.Forms.Button();
        this.button_no = new System.Windows.Forms.Button();
        this.label_info = new System.Windows.Forms.Label();
        this.SuspendLayout();
        // 
        // listBox_accounts
        // 
        resources.ApplyResources(this.listBox_accounts, "listBox_accounts");
        this.listBox_accounts.FormattingEnabled = true;
        this.listBox_accounts.Name = "listBox_accounts";
        // 
        // button_next
        // 
        resources.ApplyResources(this.button_next, "button_next");
        this.button_next.Name = "button_next";
        this.button_next.UseVisualStyleBackColor = true;
        this.button_next.Click += new System.EventHandler(this.button_Click);
        // 
        // button_yes
        // 
        resources.ApplyResources(this.button_yes, "button_yes");
        this.button_yes.Name = "button_yes";
        this.button_yes.UseVisualStyleBackColor = true;
        this.button_yes.Click += new System.EventHandler(this.button_Click);
        // 
        // button_no
        // 
        resources.ApplyResources(this.button_no, "button_no");
        this.button_no.Name = "button_no";
        this.button_no.UseVisualStyleBackColor = true;
        this.button_no.Click += new System.EventHandler(this.button_Click);
        // 
        // label_info
        // 
        resources.ApplyResources(this.label_info, "label_info");
        this.label_info.Name = "label_info";
        // 
        // AccountPickerForm2
        // 
        resources.ApplyResources(this, "$this");
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.label_info);
        this.Controls.Add(this.button_no);
        this.Controls.Add(this.button_yes);
        this.Controls.Add(this.button_next);
        this.Controls.Add(this.listBox_accounts);
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "ShowMyAccountsDialog";
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ShowMyAccountsDialog_FormClosing);
        this.ResumeLayout(false);
    }

    public bool LoadAccounts()
    {
        // Only the list box is cleared here. MatchedAccounts keeps any rows from an earlier call.
        listBox_accounts.Items.Clear();

        foreach (Guid id in AppData.DirtyAccounts)
        {
            calraFen.Data.AccountsRow account = AppData.Database.GetAccountsTable().FindByID(id);

            // IDs with no matching account row are skipped silently.
            if (account != null)
            {
                MatchedAccounts.Add(account);
                listBox_accounts.Items.Add(account.Accountname);
            }
        }

        // True when at least one account is held, which the caller can use to decide whether to
        // show the dialog.
        return MatchedAccounts.Count > 0;
    }

    private void ShowMyAccountsDialog_FormClosing(object sender, FormClosingEventArgs e)
    {
        // do nothing
    }

    private void button_Click(object sender, EventArgs e)
    {
        // Yes and No map directly, and any other sender, such as button_next, yields Cancel.
        if (sender.Equals(button_yes))
        {
            this.DialogResult = DialogResult.Yes;
        }
        else if (sender.Equals(button_no))
        {
            this.DialogResult = DialogResult.No;
        }
        else
        {
            this.DialogResult = DialogResult.Cancel;
        }

        this.Close();
    }
}
