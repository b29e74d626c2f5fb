/*
 * Lets the user edit the rows of the tags table, each shown as an object with name, unit, usage
 * unit and factor. LoadObjects fills the list and the two unit combo boxes; selecting an item
 * copies its row into the inputs, and leaving an input writes it back to the row and sets IsDirty.
 * Adding creates a row with defaults and selects it; removing deletes the row and records the
 * account IDs of its entries, which CommitDeletions later hands to AppData.MarkDirty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using ObjectsRow = calraFen.Data.ObjectsRow;
using EntriesRow = calraFen.Data.EntriesRow;

/// <summary>
/// Editor for the objects and their units.
/// </summary>
public sealed class ObjectEditor : UserControl
{
	private System.Windows.Forms.Label label2;
	private System.Windows.Forms.Button removeButton;
	private System.Windows.Forms.ComboBox unitComboBox;
	private System.Windows.Forms.TextBox factorTextBox;
	private System.Windows.Forms.Label label3;
	private System.Windows.Forms.TextBox nameTextBox;
	private System.Windows.Forms.Label label4;
	private System.Windows.Forms.ComboBox usageUnitComboBox;
	private System.Windows.Forms.Label valueLabel;
	private System.Windows.Forms.ListBox objectListBox;
	private CollapsiblePanel2 headerPanel;
	private System.Windows.Forms.Button addButton;
	private System.ComponentModel.Container components;
	private System.Windows.Forms.Label label5;
	private System.Windows.Forms.Label label6;
	private System.Windows.Forms.Label label7;

	/// <summary>
	/// Set by each add, remove or edit and never cleared in this class.
	/// </summary>
	internal bool IsDirty;

	/// <summary>
	/// Account IDs of entries that belonged to removed objects, kept until CommitDeletions; an
	/// account with several entries appears several times.
	/// </summary>
	private List<Guid> deletedHardware = new List<Guid>();

	/// <summary>
	/// Constructor
	/// </summary>
	public ObjectEditor()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Exits this control-context
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null) {
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		System.Windows.Forms.Label label1;
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ObjectEditor));
		this.label2 = new System.Windows.Forms.Label();
		this.unitComboBox = new System.Windows.Forms.ComboBox();
		this.removeButton = new System.Windows.Forms.Button();
		this.valueLabel = new System.Windows.Forms.Label();
		this.factorTextBox = new System.Windows.Forms.TextBox();
		this.label3 = new System.Windows.Forms.Label();
		this.nameTextBox = new System.Windows.Forms.TextBox();
		this.label4 = new System.Windows.Forms.Label();
		this.usageUnitComboBox = new System.Windows.Forms.ComboBox();
		this.objectListBox = new System.Windows.Forms.ListBox();
		this.addButton = new System.Windows.Forms.Button();
		this.headerPanel = new CollapsiblePanel2();
		this.label5 = new System.Windows.Forms.Label();
		this.label6 = new System.Windows.Forms.Label();
		this.label7 = new System.Windows.Forms.Label();
		label1 = new System.Windows.Forms.Label();
		this.SuspendLayout();
		// 
		// label1
		// 
		resources.ApplyResources(label1, "label1");
		label1.Name = "label1";
		// 
		// label2
		// 
		resources.ApplyResources(this.label2, "label2");
		this.label2.Name = "label2";
		// 
		// unitComboBox
		// 
		resources.ApplyResources(this.unitComboBox, "unitComboBox");
		this.unitComboBox.Name = "unitComboBox";
		this.unitComboBox.Leave += new System.EventHandler(this.Input_Leave);
		// 
		// removeButton
		// 
		resources.ApplyResources(this.removeButton, "_compare");
		this.removeButton.Name = "_compare";
		this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
		// 
		// valueLabel
		// 
		resources.ApplyResources(this.valueLabel, "valueLabel");
		this.valueLabel.Name = "valueLabel";
		// 
		// factorTextBox
		// 
		resources.ApplyResources(this.factorTextBox, "factorTextBox");
		this.factorTextBox.Name = "factorTextBox";
		this.factorTextBox.Leave += new System.EventHandler(this.Input_Leave);
		// 
		// label3
		// 
		resources.ApplyResources(this.label3, "label3");
		this.label3.Name = "label3";
		// 
		// nameTextBox
		// 
		resources.ApplyResources(this.nameTextBox, "nameTextBox");
		this.nameTextBox.Name = "nameTextBox";
		this.nameTextBox.Leave += new System.EventHandler(this.Input_Leave);
		// 
		// label4
		// 
		resources.ApplyResources(this.label4, "label4");
		this.label4.Name = "label4";
		// 
		// usageUnitComboBox
		// 
		resources.ApplyResources(this.usageUnitComboBox, "usageUnitComboBox");
		this.usageUnitComboBox.Name = "usageUnitComboBox";
		this.usageUnitComboBox.Leave += new System.EventHandler(this.Input_Leave);
		// 
		// objectListBox
		// 
		this.objectListBox.FormattingEnabled = true;
		resources.ApplyResources(this.objectListBox, "objectListBox");
		this.objectListBox.Name = "objectListBox";
		this.objectListBox.SelectedIndexChanged += new System.EventHandler(this.objectListBox_SelectedIndexChanged);
		// 
		// addButton
		// 
		resources.ApplyResources(this.addButton, "addButton");
		this.addButton.Name = "addButton";
		this.addButton.UseVisualStyleBackColor = true;
		this.addButton.Click += new System.EventHandler(this.addButton_Click);
		// 
		// headerPanel
		// 
		resources.ApplyResources(this.headerPanel, "headerPanel");
		this.headerPanel.SetExpandable(false);
		this.headerPanel.Name = "headerPanel";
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
		// label7
		// 
		resources.ApplyResources(this.label7, "label7");
		this.label7.Name = "label7";
		// 
		// ObjectEditor
		// 
		this.Controls.Add(label1);
		this.Controls.Add(this.label7);
		this.Controls.Add(this.label6);
		this.Controls.Add(this.label5);
		this.Controls.Add(this.addButton);
		this.Controls.Add(this.headerPanel);
		this.Controls.Add(this.objectListBox);
		this.Controls.Add(this.usageUnitComboBox);
		this.Controls.Add(this.label4);
		this.Controls.Add(this.nameTextBox);
		this.Controls.Add(this.factorTextBox);
		this.Controls.Add(this.label3);
		this.Controls.Add(this.valueLabel);
		this.Controls.Add(this.removeButton);
		this.Controls.Add(this.unitComboBox);
		this.Controls.Add(this.label2);
		this.Name = "ObjectEditor";
		resources.ApplyResources(this, "$this");
		this.ResumeLayout(false);
		this.PerformLayout();
	}

	/// <summary>
	/// fills the list from the data set
	/// </summary>
	internal void LoadObjects()
	{
		SetTexts();

		// An empty filter selects all rows, sorted by the name column.
		foreach (DataRow row in AppData.Database.GetTagsTable().Select(string.Empty, AppData.Database.GetTagsTable().GetNameColumn().ColumnName)) {
			ObjectsRow auc = (ObjectsRow)row;
			this.objectListBox.Items.Add(new NamedValue<Guid>(auc.Name, auc.ID));

			// Each distinct unit is offered once in its combo box.
			if (this.unitComboBox.Items.IndexOf(auc.Unit) < 0)
				this.unitComboBox.Items.Add(auc.Unit);

			if (this.usageUnitComboBox.Items.IndexOf(auc.UsageUnit) < 0)
				this.usageUnitComboBox.Items.Add(auc.UsageUnit);
		}

		// Selecting the first item fires SelectedIndexChanged, which fills the inputs.
		if (this.objectListBox.Items.Count > 0)
			this.objectListBox.SelectedIndex = 0;
	}

	/// <summary>
	/// sets the text for headings
	/// </summary>
	private void SetTexts()
	{
		this.Text = ResourceStrings2.LocalizedText013();
	}

	/// <summary>
	/// returns the ID of the selected object in the list
	/// </summary>
	private Guid GetSelectedId()
	{
		// Guid.Empty stands for no selection.
		if (this.objectListBox.SelectedIndex < 0)
			return Guid.Empty;

		return (((NamedValue<Guid>)this.objectListBox.SelectedItem).GetValue());
	}

	/// <summary>
	/// List itemindex changed
	/// </summary>
	private void objectListBox_SelectedIndexChanged(object sender, EventArgs e)
	{
		this.nameTextBox.Text = string.Empty;
		// Defaults shown when nothing is selected; a selected row overwrites them below.
		this.factorTextBox.Text = "100";

		if (GetSelectedId() != Guid.Empty)
		{
			ObjectsRow au = AppData.Database.GetTagsTable().FindByID(GetSelectedId());
			this.removeButton.Enabled = true;
			this.headerPanel.Text = String.Format(ResourceStrings2.LocalizedText143(), au.Name);
			// The row's units are added first so that IndexOf finds them when selecting.
			AddIfMissing(this.unitComboBox, au.Unit);
			AddIfMissing(this.usageUnitComboBox, au.UsageUnit);
			this.unitComboBox.SelectedIndex = this.unitComboBox.Items.IndexOf(au.Unit);
			this.usageUnitComboBox.SelectedIndex = this.usageUnitComboBox.Items.IndexOf(au.UsageUnit);
			this.nameTextBox.Text = au.Name;
			// A non-empty unit is appended in brackets, so unit kWh adds " [kWh]" to the label.
			this.valueLabel.Text = ResourceStrings2.LocalizedText055() + (au.Unit != String.Empty ? " [" + au.Unit + "]" : String.Empty);
			// A null factor is shown as an empty box.
			this.factorTextBox.Text = au.IsFactorNull() ? String.Empty : au.Factor.ToString();
		}
		else {
			this.headerPanel.Text = ResourceStrings2.LocalizedText142();
			this.removeButton.Enabled = false;
		}
	}

	/// <summary>
	/// remove list click
	/// </summary>
	private void removeButton_Click(object sender, EventArgs e)
	{
		if (GetSelectedId() != Guid.Empty)
		{
			if (MessageBox.Show(ResourceStrings2.LocalizedText035(), ResourceStrings2.LocalizedText036(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				// get the object
				ObjectsRow au = AppData.Database.GetTagsTable().FindByID(GetSelectedId());
				// The account IDs of the object's entries are gathered before the row is deleted,
				// for CommitDeletions to mark later.
				foreach (EntriesRow row in au.GetEntriesRows())
					deletedHardware.Add(row.AccountID);

				// Delete marks the row in the data table; the list item is removed separately.
				au.Delete();
				this.objectListBox.Items.RemoveAt(this.objectListBox.SelectedIndex);

				if (this.objectListBox.Items.Count > 0)
					this.objectListBox.SelectedIndex = 0;

				this.IsDirty = true;
			}
		}
	}

	/// <summary>
	/// any input field left
	/// </summary>
	private void Input_Leave(object sender, EventArgs e)
	{
		// One handler serves all four inputs; nothing is written when no row matches the
		// selection.
		ObjectsRow au = AppData.Database.GetTagsTable().FindByID(GetSelectedId());
		if (au == null)
			return;

		if (sender == this.nameTextBox) {
			au.Name = this.nameTextBox.Text;
			// The list item is replaced so that the list shows the new name.
			this.objectListBox.Items[this.objectListBox.SelectedIndex] = new NamedValue<Guid>(this.nameTextBox.Text, au.ID);
		} else if (sender == this.factorTextBox) {
			try {
				au.Factor = AppData.ParseAmount(this.factorTextBox.Text);
			} catch {
				MessageDialogs.ShowError(ResourceStrings2.LocalizedText096(), ResourceStrings2.LocalizedText094());
			}
		} else if (sender == this.unitComboBox) {
			au.Unit = this.unitComboBox.Text;
			// A typed unit is offered in the box from then on.
			AddIfMissing(unitComboBox, unitComboBox.Text);
		} else if (sender == this.usageUnitComboBox) {
			au.UsageUnit = this.usageUnitComboBox.Text;
			AddIfMissing(usageUnitComboBox, usageUnitComboBox.Text);
		}

		this.IsDirty = true;
	}

	private void AddIfMissing(ComboBox box, String item)
	{
		if (box.Items.IndexOf(item) < 0)
			box.Items.Add(item);
	}

	/// <summary>
	/// add
	/// </summary>
	private void addButton_Click(object sender, EventArgs e)
	{
		ObjectsRow auc = AppData.Database.GetTagsTable().NewObjectsRow();

		auc.ID = Guid.NewGuid();
		auc.Name = ResourceStrings2.LocalizedText110();
		auc.Unit = ResourceStrings2.LocalizedText099();
		// New objects start with factor 100, the same value the editor shows when nothing is
		// selected.
		auc.Factor = 100m;
		auc.UsageUnit = ResourceStrings2.LocalizedText100();

		AppData.Database.GetTagsTable().AddObjectsRow(auc);
		var i = this.objectListBox.Items.Add(new NamedValue<Guid>(auc.Name, auc.ID));
		// Selecting the new item fills the inputs through SelectedIndexChanged.
		this.objectListBox.SelectedIndex = i;

		this.IsDirty = true;
	}

	internal Boolean CommitDeletions(Boolean confirm)
	{
		// Without confirmation nothing is marked; the method returns true in both cases.
		if (confirm)
		{
			foreach (Guid hu in deletedHardware)
			{
				AppData.MarkDirty(hu);
			}
		}
		return true;
	}
}
