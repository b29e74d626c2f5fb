/*
 * Small modal input dialogs plus a split-booking editor. PromptDialogBase places a caption, the
 * one input control a subclass passes in, and OK and Cancel buttons whose DialogResult closes the
 * form. TextInputDialog and EditTagDialog each build their box in a public constructor and pass it
 * through a private one, so the base lays it out and the subclass keeps a typed field to it. They
 * preset the box, show the dialog and copy the text out only on OK. SplitEntriesDialog edits
 * clones of the given split entries, always keeps one empty row at the end, shows the running sum,
 * and its Entries yields only rows that hold something.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using calraFen;

/// <summary>
/// Grundform der kleinen Eingabedialoge: ein Feld mit Beschriftung, OK und Abbrechen
/// </summary>
public abstract class PromptDialogBase : Form
{
	protected readonly Label promptLabel = new Label();
	protected readonly Button okButton = new Button();
	protected readonly Button cancelButton = new Button();

	/// <summary>
	/// The input's location, size and anchor are overwritten here, so any values the caller set are
	/// lost.
	/// </summary>
	protected PromptDialogBase(string title, string prompt, Control input)
	{
		SuspendLayout();
		promptLabel.AutoSize = true;
		promptLabel.Location = new Point(12, 12);
		promptLabel.Text = prompt;
		input.Location = new Point(12, 32);
		input.Size = new Size(290, 20);
		input.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		okButton.Text = "OK";
		okButton.DialogResult = DialogResult.OK;
		okButton.Location = new Point(146, 66);
		okButton.Size = new Size(75, 23);
		cancelButton.Text = "Abbrechen";
		cancelButton.DialogResult = DialogResult.Cancel;
		cancelButton.Location = new Point(227, 66);
		cancelButton.Size = new Size(75, 23);
		// Enter triggers OK and Esc triggers Cancel; with their DialogResult set, either one ends
		// ShowDialog.
		AcceptButton = okButton;
		CancelButton = cancelButton;
		ClientSize = new Size(314, 101);
		Controls.Add(promptLabel);
		Controls.Add(input);
		Controls.Add(okButton);
		Controls.Add(cancelButton);
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MaximizeBox = false;
		MinimizeBox = false;
		ShowInTaskbar = false;
		StartPosition = FormStartPosition.CenterParent;
		Text = title;
		ResumeLayout(false);
		PerformLayout();
	}
}

/// <summary>
/// Fragt einen Text ab (Wert einer Regel)
/// </summary>
public sealed class TextInputDialog : PromptDialogBase
{
	private readonly TextBox textBox;

	public string EnteredText;

	public TextInputDialog() : this(new TextBox())
	{
	}

	/// <summary>
	/// The same TextBox instance is handed to the base for layout and kept here, so ShowPrompt
	/// reads the box the user typed into.
	/// </summary>
	private TextInputDialog(TextBox input) : base("Wert eingeben", "Wert:", input)
	{
		textBox = input;
	}

	public DialogResult ShowPrompt(IWin32Window owner, string text)
	{
		textBox.Text = text;
		// Preselects the given text, so typing replaces it.
		textBox.SelectAll();
		DialogResult result = ShowDialog(owner);
		// On Cancel, EnteredText keeps its earlier value, which is null the first time.
		if (result == DialogResult.OK)
			EnteredText = textBox.Text;
		return result;
	}
}

/// <summary>
/// Fragt einen Tag ab, mit den Vorschlägen der vorhandenen Tags
/// </summary>
public sealed class EditTagDialog : PromptDialogBase
{
	private readonly TagTextBox tagBox;

	public string Value;
	public string data;

	public EditTagDialog() : this(new TagTextBox())
	{
	}

	private EditTagDialog(TagTextBox input) : base("Tag", "Tag:", input)
	{
		tagBox = input;
		tagBox.SetUpSuggestions();
		tagBox.SetAutoCompleteSource(AppData.TagHints);
	}

	/// <summary>
	/// This overload presets the tag; the inner ShowDialog(owner) call is the Form's own modal
	/// show.
	/// </summary>
	public DialogResult ShowDialog(IWin32Window owner, string tag)
	{
		tagBox.Text = tag;
		DialogResult result = ShowDialog(owner);
		if (result == DialogResult.OK)
			Value = data = tagBox.Text.Trim().TrimEnd(',').Trim();
		return result;
	}
}

/// <summary>
/// Bearbeitet die Teilbuchungen eines Eintrags in einer Tabelle und zeigt ihre Summe
/// </summary>
public sealed class SplitEntriesDialog : Form
{
	private readonly EntryGridControl grid = new EntryGridControl();
	private readonly SplitEntryList entries = new SplitEntryList();
	private readonly Label sumLabel = new Label();
	private readonly Button okButton = new Button();
	private readonly Button cancelButton = new Button();

	public SplitEntriesDialog(SplitEntryList splitEntries)
	{
		// eine Kopie bearbeiten, damit Abbrechen nichts ändert
		foreach (SplitEntry entry in splitEntries)
			entries.Add((SplitEntry)entry.Clone());
		SuspendLayout();
		grid.Location = new Point(12, 12);
		grid.Size = new Size(556, 180);
		grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		grid.ClearCategories();
		// Monos gebundene Neuzeile legt beim Betreten leere Einträge an: stattdessen steht am Ende immer eine leere Teilbuchung
		entries.Add(new SplitEntry());
		grid.SetBoundEntries(entries);
		// The cast expects the grid control's first child to be a DataGridView and throws
		// otherwise.
		DataGridView view = (DataGridView)grid.Controls[0];
		// The grid's own new row is turned off; the trailing empty SplitEntry takes its place.
		view.AllowUserToAddRows = false;
		view.Columns[0].HeaderText = ResourceStrings2.LocalizedText025();
		view.Columns[1].HeaderText = ResourceStrings2.LocalizedText146();
		view.Columns[2].HeaderText = ResourceStrings2.LocalizedText014();
		view.CellValueChanged += OnCellValueChanged;
		sumLabel.AutoSize = true;
		sumLabel.Location = new Point(12, 205);
		sumLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
		okButton.Text = "OK";
		okButton.DialogResult = DialogResult.OK;
		okButton.Location = new Point(412, 200);
		okButton.Size = new Size(75, 23);
		okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		cancelButton.Text = "Abbrechen";
		cancelButton.DialogResult = DialogResult.Cancel;
		cancelButton.Location = new Point(493, 200);
		cancelButton.Size = new Size(75, 23);
		cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		CancelButton = cancelButton;
		ClientSize = new Size(580, 235);
		MinimumSize = new Size(400, 200);
		Controls.Add(grid);
		Controls.Add(sumLabel);
		Controls.Add(okButton);
		Controls.Add(cancelButton);
		ShowInTaskbar = false;
		StartPosition = FormStartPosition.CenterParent;
		Text = "Teilbuchungen";
		Icon = ResourceStrings2.LocalizedIcon009();
		ResumeLayout(false);
		PerformLayout();
		// Subscribed after layout, so added or removed entries update the sum as well as edited
		// cells.
		entries.ListChanged += (sender, e) => UpdateSum();
		UpdateSum();
	}

	private void OnCellValueChanged(object sender, DataGridViewCellEventArgs e)
	{
		// An edit in the last, empty row appends a new empty one: with two filled rows plus the
		// empty one (Count 3), editing row index 2 makes Count 4.
		if (e.RowIndex == entries.Count - 1)
			entries.Add(new SplitEntry());
		UpdateSum();
	}

	private void UpdateSum()
	{
		// N2 uses the current culture, e.g. 1234.5 shows as "1,234.50" in English or "1.234,50" in
		// German.
		sumLabel.Text = "Summe: " + entries.SumValues().ToString("N2");
	}

	/// <summary>
	/// Die bearbeiteten Teilbuchungen
	/// </summary>
	public IEnumerable<SplitEntry> Entries
	{
		// Drops rows with no category, no purpose and a zero value, which includes the trailing
		// empty row; the filter runs again on each enumeration.
		get { return entries.Where(entry => entry.CategoryID.HasValue || !string.IsNullOrEmpty(entry.Purpose) || entry.Value != 0); }
	}
}
