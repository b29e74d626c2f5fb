/*
 * A dialog that shows one entry and lets the user step through nearby transactions, then returns
 * the chosen one. The constructor queries the transactions table once into candidates. The
 * previous and next links move candidateIndex, and UpdateCandidateDisplay redraws the label and
 * link visibility from that index. The OK button copies the current candidate into SelectedEntry.
 */
using System;
using System.Data;
using System.Globalization;
using System.Windows.Forms;
using calraFen;

public sealed class NearbyEntriesForm : Form {
    private global::System.ComponentModel.IContainer components;
    private LinkLabel previousLink;

    private LinkLabel nextLink;

    private Button cancelButton;
    private Button okButton;
    private CollapsiblePanel2 iconPanel;

    private Label candidateLabel;

    private Label entryLabel;

    /// <summary>
    /// Rows matched in the constructor, sorted by the booking column; the array stays the same for
    /// the dialog's lifetime.
    /// </summary>
    private Data.EntriesRow[] candidates;
    /// <summary>
    /// Index into candidates. The value -1 means nothing is selected, which is the starting state
    /// and makes OK report null.
    /// </summary>
    private int candidateIndex = -1;

    public Data.EntriesRow SelectedEntry;

    public NearbyEntriesForm(Data.EntriesRow entry) {
        InitializeComponent ();
        this.entryLabel.Text = entry.ToShortString();
        // DataTable.Select takes a filter built from a decoded format string. It is filled with
        // the booking column name, the dates ten days before and after the entry, the entry value,
        // and the transfer account ID. The second argument sorts the results by the booking
        // column. Invariant formatting keeps the filter text independent of the user's culture.
        candidates = (Data.EntriesRow[]) AppData.Database.GetTransactionsTable().Select(String.Format(StringResolver.DecodeString(678239592),
            AppData.Database.GetTransactionsTable().BookingColumn().ColumnName,
            entry.Date.AddDays(-10).Date.ToString(DateTimeFormatInfo.InvariantInfo.ShortDatePattern, DateTimeFormatInfo.InvariantInfo),
            entry.Date.AddDays(10).ToString(DateTimeFormatInfo.InvariantInfo.ShortDatePattern, DateTimeFormatInfo.InvariantInfo),
            AppData.Database.GetTransactionsTable().ValueColumn().ColumnName,
            entry.Value.ToString(NumberFormatInfo.InvariantInfo),
            AppData.Database.GetTransactionsTable().TransferAccountColumn().ColumnName,
            entry.TransferAccountID), AppData.Database.GetTransactionsTable().BookingColumn().ColumnName);
        UpdateCandidateDisplay ();
    }

    protected override void Dispose(bool disposing) {
        if (disposing && this.components != null) {
            this.components.Dispose();                
        }
        base.Dispose(disposing);
    }

    #region Windows Form-Designer generierter Code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager (typeof (NearbyEntriesForm));
        this.cancelButton = new System.Windows.Forms.Button ();
        this.okButton = new System.Windows.Forms.Button ();
        this.previousLink = new System.Windows.Forms.LinkLabel ();
        this.nextLink = new System.Windows.Forms.LinkLabel ();
        this.iconPanel = new CollapsiblePanel2 ();
        this.candidateLabel = new System.Windows.Forms.Label ();
        this.entryLabel = new System.Windows.Forms.Label ();
        System.Windows.Forms.Label infoLabel = new System.Windows.Forms.Label ();
        System.Windows.Forms.Label entryCaptionLabel = new System.Windows.Forms.Label ();
        System.Windows.Forms.Label candidateCaptionLabel = new System.Windows.Forms.Label ();
        this.SuspendLayout();
        resources.ApplyResources(infoLabel, StringResolver.DecodeString(678238249));
        infoLabel.Name = StringResolver.DecodeString(678238249);
        resources.ApplyResources(entryCaptionLabel, StringResolver.DecodeString(678239188));
        entryCaptionLabel.Name = StringResolver.DecodeString(678239188);
        resources.ApplyResources(candidateCaptionLabel, StringResolver.DecodeString(678238992));
        candidateCaptionLabel.Name = StringResolver.DecodeString(678238992);
        // 
        // buttonCancel
        // 
        resources.ApplyResources(this.cancelButton, "buttonCancel");
        this.cancelButton.Name = "buttonCancel";
        this.cancelButton.UseVisualStyleBackColor = true;
        this.cancelButton.Click += new System.EventHandler (this.CancelButtonClick);
        // 
        // buttonOk
        // 
        resources.ApplyResources(this.okButton, "buttonOk");
        this.okButton.Name = "buttonOk";
        this.okButton.UseVisualStyleBackColor = true;
        this.okButton.Click += new System.EventHandler (this.OkButtonClick);
        // 
        // linkLabel1
        // 
        resources.ApplyResources(this.previousLink, "linkLabel1");
        this.previousLink.Name = "linkLabel1";
        this.previousLink.TabStop = true;
        this.previousLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler (this.PreviousLinkClicked);
        // 
        // linkLabel2
        // 
        resources.ApplyResources(this.nextLink, "linkLabel2");
        this.nextLink.Name = "linkLabel2";
        this.nextLink.TabStop = true;
        this.nextLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler (this.NextLinkClicked);
        // 
        // label2
        // 
        resources.ApplyResources(this.iconPanel, "label2");
        this.iconPanel.SetExpandable (false);
        this.iconPanel.Name = "label2";
        this.iconPanel.Text = null;
        // 
        // label4
        // 
        resources.ApplyResources(this.candidateLabel, "label4");
        this.candidateLabel.Name = "label4";
        // 
        // label3
        // 
        resources.ApplyResources(this.entryLabel, "label3");
        this.entryLabel.Name = "label3";
        // 
        // TransferWizardEntryDialog
        // 
        resources.ApplyResources(this, "$this");
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.entryLabel);
        this.Controls.Add(this.candidateLabel);
        this.Controls.Add(candidateCaptionLabel);
        this.Controls.Add(this.iconPanel);
        this.Controls.Add(entryCaptionLabel);
        this.Controls.Add(infoLabel);
        this.Controls.Add(this.okButton);
        this.Controls.Add(this.cancelButton);
        this.Controls.Add(this.nextLink);
        this.Controls.Add(this.previousLink);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "TransferWizardEntryDialog";
        this.ShowInTaskbar = false;
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    #endregion

    private void UpdateCandidateDisplay() {
        // Next shows only while a later candidate exists; with three candidates at index 2, it
        // hides. Previous shows whenever a candidate is selected, so stepping back from index 0
        // reaches -1, the no-selection state.
        this.nextLink.Visible = candidates.Length > 0 && candidateIndex < candidates.Length - 1;
        this.previousLink.Visible = candidateIndex > -1;
        if (candidateIndex > -1) {
            this.candidateLabel.Text = candidates[candidateIndex].ToShortString();
        } else {
            this.candidateLabel.Text = ResourceStrings2.LocalizedText029();
            // When the query matched nothing, a second localized text is put in front of the
            // no-selection text.
            if (candidates.Length == 0)
                candidateLabel.Text = ResourceStrings2.LocalizedText123() + ": " + candidateLabel.Text;
        }
    }

    private void PreviousLinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
        candidateIndex--;
        UpdateCandidateDisplay ();
    }

    private void NextLinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
        candidateIndex++;
        UpdateCandidateDisplay ();
    }

    private void CancelButtonClick(object sender, EventArgs e) {
        this.DialogResult = DialogResult.Cancel;
        Close ();
    }

    private void OkButtonClick(object sender, EventArgs e) {
        this.DialogResult = DialogResult.OK;
        // SelectedEntry is null when the index is still -1, so callers must check it even after
        // OK.
        if (candidateIndex > -1) {
            SelectedEntry = candidates[candidateIndex];
        } else {
            SelectedEntry = null;
        }
        Close ();
    }
}
