/*
 * Provides a WinForms control for entering and editing one ledger entry, split across three tabbed
 * panels: the main entry fields, an optional object with value, amount and cost, and extra data
 * such as color, booking date, notes and a favorite flag. Save runs the checks and then calls
 * SaveEntry, which inserts or updates an EntriesRow in AppData.Database, replaces its tag rows and
 * adds its split rows. For transfers, SaveEntry links a contra entry in the target account through
 * UpdateContraEntry or CreateContraEntry. LoadEntry fills the controls from a stored row, either
 * to edit that row or to use it as a template for a new one. editedEntryId is the shared state
 * that decides between update and insert, and SetEditMode(false) clears it. Handlers added through
 * AddEntrySaved receive the entry's ID at the end of each SaveEntry that completes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.Linq;
using System.ComponentModel;
using calraFen;

/// <summary>
/// A UserControl that paints its own frame below the tab buttons. initialize creates the child
/// controls, and the constructor then repositions the panels and wires the entry list.
/// </summary>
public sealed class EntryEditor : UserControl
{
	/// <summary>
	/// List of existing entries. Picking one loads it as a template through LoadEntry(id, false),
	/// and SaveEntry reloads the list after writing rows.
	/// </summary>
	private EntryListPanel entryList;
	/// <summary>
	/// Popup hosting entryList. linklblFindCategory opens it, and it closes when an entry is picked
	/// or the list reports that it has no entries.
	/// </summary>
	private EntryPopup entryPopup;
	
	/// <summary>
	/// Backing delegate for the saved notification. AddEntrySaved and RemoveEntrySaved change it
	/// with compare-and-swap, and SaveEntry invokes it with the saved entry's ID.
	/// </summary>
	private EventHandler<ValueEventArgs<Guid>> cInternalEntryPropertiesSave;
	
	/// <summary>
	/// ID of the entry being edited; Guid.Empty means the next save inserts a new row. Only
	/// LoadEntry with be true sets it, and SetEditMode(false) resets it.
	/// </summary>
	private Guid editedEntryId = Guid.Empty;
	/// <summary>
	/// Split lines edited in SplitEntriesDialog. In split mode their sum is the amount, and
	/// SaveEntry turns each line into a SplitEntriesRow.
	/// </summary>
	private SplitEntryList splitEntries = new SplitEntryList();

	/// <summary>
	/// Container disposed in Dispose when it is not null.
	/// </summary>
	private IContainer components;
	private TextBox objectCostBox;
	private Label lblCat;
	private TextBox objectAmountBox;
	private ComboBox objectCombo;
	private Label lblObjectUseableQuantityUoM;
	private Label lblObjectUnitOfMeasurement;
	private Label lblObjectUseableValueUoM;
	private TextBox objectValueBox;
	private Label lblBookedAt;
	private ComboBox cmboEntryColor;
	private Label lblColor;
	private DateTimePicker dtMvnt;
	private CheckBox checkboxFavorite;
	private CommandBar commandBar;
	private Label lblCeatedAtValue;
	private Label lblCeatedAt;
	private TextBox textboxNotes;
	private Label lblNotes;
	private TextBox tbxObject;
	private Label lblFormula;
	private DataGridViewComboBoxColumn cmboObjects;
	protected TextBox purposeBox;
	protected TextBox amountBox;
	protected ErrorProvider errorProvider;
	protected CategoryComboBox categoryCombo;
	private Label lblCategory;
	private Label lblPurpose;
	private Label lblAmount;
	private Label lblEntryDate;
	private DateTimePicker dtpEntryDate;
	private RadioButton rbDebit;
	private RadioButton rbCredit;
	private Label lblValue;
	private TextBox recipientBox;
	private ComboBox cboAccounts;
	private Panel panel3;
	private Label lblObjectHint;
	private LinkLabel linkSplit;
	private TagTextBox textboxTags;
	private Label lblTags;
	private Panel panel6;
	private Panel panel7;
	private RadioButton rbSplitNone;
	private RadioButton rbTransfer;
	private RadioButton rbSplit;
	private Panel panel2;
	private Panel panel5;
	private Panel panel10;
	private Panel panel9;
	private TabButton tabMisc;
	private TabButton tabEntry;
	private TabButton tabObject;
	private Panel panel4;
	private Panel panel8;
	private LinkLabel linklblFindCategory;
	private Label lblPurposeMore;
	private TextBox cboContraAcount;

	/// <summary>
	/// Builds the controls, then subscribes to account changes so autocomplete hints are reloaded.
	/// It stacks the three tab panels at (0, 31) with size 907x141, so only the Visible switching
	/// in OnTabClick decides which panel is shown. Finally it creates the entry list and its popup.
	/// </summary>
	public EntryEditor()
	{
		initialize();
		// Each account-change notification reruns the handler that rebinds the recipient, purpose
		// and tag suggestions to AppData's current hint collections.
		AppData.AddAccountChanged(new EventHandler<CacheLoadedEventArgs>(okButtonEventEntriesPropertyChanged_Invoked));
		panel4.Location = panel8.Location = panel3.Location = new Point(0, 31);
		panel4.Size = panel8.Size = panel3.Size = new Size(907, 141);
		// User painting with double buffering lets the Paint handler redraw the frame on every
		// resize without flicker.
		this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
		this.Paint += new PaintEventHandler(this.UserControlInternalEntryProperties_Paint);
		// Marks the entry tab as selected at startup. The panels' Visible flags change only once a
		// tab is clicked.
		tabEntry.SetSelected(true);
		entryList = new EntryListPanel();
		entryPopup = new EntryPopup(entryList);
		// Choosing an entry closes the popup and copies the entry into the inputs with be false.
		// editedEntryId stays empty, so saving creates a new entry rather than changing the chosen
		// one.
		entryList.SubscribeEntrySelected(new EventHandler<ValueEventArgs<Guid>>((_param1, _param2) =>
		{
			this.entryPopup.Close();
			this.LoadEntry(_param2.Value, false);
		}));
		// The popup and the category search link follow whether the list has any entries at all.
		entryList.SubscribeHasEntries(new EventHandler<ValueEventArgs<bool>>(this.OnHasEntriesChanged));
	}
	
	/// <summary>
	/// Adds a handler without a lock. The loop combines the delegate it read with e and publishes
	/// the result only if the field still holds that value. If CompareExchange returns a different
	/// delegate, another thread changed the field in between, and the loop retries with that newer
	/// value as its base.
	/// </summary>
	public void AddEntrySaved(EventHandler<ValueEventArgs<Guid>> e)
	{
		EventHandler<ValueEventArgs<Guid>> prev = cInternalEntryPropertiesSave;
		EventHandler<ValueEventArgs<Guid>> curr;
		do
		{
			curr = prev;
			EventHandler<ValueEventArgs<Guid>> value = (EventHandler<ValueEventArgs<Guid>>)Delegate.Combine(curr, e);
			prev = System.Threading.Interlocked.CompareExchange(ref cInternalEntryPropertiesSave, value, curr);
		}
		while (prev != curr);
	}
	
	/// <summary>
	/// Same compare-and-swap loop as AddEntrySaved, using Delegate.Remove. Removing a handler that
	/// is not attached leaves the list unchanged, and removing the last handler sets the field to
	/// null.
	/// </summary>
	public void RemoveEntrySaved(EventHandler<ValueEventArgs<Guid>> e)
	{
		EventHandler<ValueEventArgs<Guid>> prev = cInternalEntryPropertiesSave;
		EventHandler<ValueEventArgs<Guid>> curr;
		do
		{
			curr = prev;
			EventHandler<ValueEventArgs<Guid>> value = (EventHandler<ValueEventArgs<Guid>>)Delegate.Remove(curr, e);
			prev = System.Threading.Interlocked.CompareExchange(ref cInternalEntryPropertiesSave, value, curr);
		}
		while (prev != curr);
	}

	/// <summary>
	/// Paints the background and border of the area under the tab buttons. Nothing is drawn while
	/// the control is hidden.
	/// </summary>
	private void UserControlInternalEntryProperties_Paint(Object sender, PaintEventArgs pea)
	{
		if(!this.Visible)
			return;

		Pen p = new Pen(new SolidBrush(Color.FromArgb(101, 147, 207)));
		// The top edge is tabEntry.Height - 1, so the border line meets the bottom edge of the tab
		// buttons. The width and height are one less than the client size so the right and bottom
		// border lines stay inside the control.
		Rectangle r = new Rectangle(0, tabEntry.Height - 1, this.ClientRectangle.Width - 1,
			this.ClientRectangle.Height - tabEntry.Height);
		pea.Graphics.FillRectangle(new SolidBrush(Theme.colorTable.ToolStripGradientBegin), r);
		pea.Graphics.DrawRectangle(p, r);
	}

	/// <summary>
	/// Handles account changes. It ignores both arguments and only rebinds the autocomplete sources
	/// to AppData's current hint collections.
	/// </summary>
	private void okButtonEventEntriesPropertyChanged_Invoked(object e, CacheLoadedEventArgs dnEntries)
	{
		recipientBox.AutoCompleteCustomSource = AppData.RecipientHints;
		purposeBox.AutoCompleteCustomSource = AppData.PurposeHints;
		textboxTags.SetAutoCompleteSource(AppData.TagHints);
	}

	private bool IsDebit()
	{
		return this.rbDebit.Checked;
	}

	/// <summary>
	/// Sets both sign buttons explicitly so exactly one of them is checked, whatever state the pair
	/// was in before.
	/// </summary>
	private void SetDebit( bool be )
	{
		this.rbDebit.Checked = be;
		this.rbCredit.Checked = !be;
	}

	private DateTime GetDate()
	{
		return this.dtpEntryDate.Value;
	}

	private void SetDate( DateTime dateTime )
	{
		this.dtpEntryDate.Value = dateTime;
	}

	private string GetRecipient()
	{
		return this.recipientBox.Text;
	}

	private void SetRecipient( string s )
	{
		this.recipientBox.Text = s;
	}

	private string GetRecord()
	{
		return this.cboContraAcount.Text;
	}

	private void SetRecord( string s )
	{
		this.cboContraAcount.Text = s;
	}

	private bool IsTransfer()
	{
		return this.rbTransfer.Checked;
	}

	/// <summary>
	/// Checks the transfer button. Because the three type buttons share panel2, the others are
	/// unchecked and OnTypeChanged rearranges the visible inputs.
	/// </summary>
	private void SetTransfer(  bool isChecked )
	{
		this.rbTransfer.Checked = true;
	}

	private bool IsSplit()
	{
		return this.rbSplit.Checked;
	}

	/// <summary>
	/// Checks the split button. OnTypeChanged then makes the amount box read-only and shows the
	/// split link.
	/// </summary>
	private void SetSplit( bool isChecked )
	{
		this.rbSplit.Checked = true;
	}

	/// <summary>
	/// Returns the selected account's Guid, or Guid.Empty when nothing is selected. The blank first
	/// item added by LoadTransferAccounts also returns Guid.Empty.
	/// </summary>
	private Guid GetTransferAccountId()
	{
		if (this.cboAccounts.SelectedItem != null) {
			return ((NamedValue<Guid>)this.cboAccounts.SelectedItem).GetValue();
		}
		return Guid.Empty;
	}

	/// <summary>
	/// Selects the account item whose value equals guid. If no item matches, the current selection
	/// stays unchanged, so a deleted target account leaves whatever was selected before.
	/// </summary>
	private void SelectTransferAccount( Guid guid )
	{
		foreach (NamedValue<Guid> current in this.cboAccounts.Items)
		{
			if (current.GetValue() == guid)
			{
				this.cboAccounts.SelectedItem = current;
			}
		}
	}

	/// <summary>
	/// True when the user typed a category that is not in the list: no item is selected and the
	/// trimmed text is not empty. Save uses this to offer creating the category.
	/// </summary>
	public bool HasNewCategory()
	{
		return this.categoryCombo.SelectedIndex == -1 && this.categoryCombo.Text.Trim() != string.Empty;
	}

	/// <summary>
	/// Returns the selected item's Name, or the raw typed text when nothing is selected. In the
	/// new-category case it therefore returns exactly what was typed, without trimming.
	/// </summary>
	public string GetNewCategoryName()
	{
		if (this.categoryCombo.SelectedItem != null)
		{
			return ((bralevoComboBoxItem)this.categoryCombo.SelectedItem).Name;
		}
		return this.categoryCombo.Text;
	}

	/// <summary>
	/// Returns Guid.Empty when no category is selected, which SaveEntry avoids by checking
	/// HasCategorySelected first.
	/// </summary>
	public Guid GetCategoryId()
	{
		if (this.categoryCombo.SelectedItem != null)
		{
			return ((bralevoComboBoxItem)this.categoryCombo.SelectedItem).ID;
		}
		return Guid.Empty;
	}

	/// <summary>
	/// Guid.Empty clears both the selection and the text, so HasNewCategory and HasCategorySelected
	/// both become false afterwards. Any other ID is passed to CategoryComboBox.SelectById.
	/// </summary>
	public void SelectCategory( Guid id )
	{
		if (id.Equals(Guid.Empty))
		{
			this.categoryCombo.SelectedItem = null;
			this.categoryCombo.Text = string.Empty;
			return;
		}
		this.categoryCombo.SelectById(id);
	}

	public bool HasCategorySelected()
	{
		return this.categoryCombo.SelectedItem != null;
	}

	public string GetPurpose()
	{
		return this.purposeBox.Text;
	}

	public void SetPurpose(string s)
	{
		this.purposeBox.Text = s;
	}

	/// <summary>
	/// Clears the text and selection before refilling the items. BeginUpdate and EndUpdate suppress
	/// redrawing while FillItems rebuilds the list.
	/// </summary>
	private void ClearCategories()
	{
		this.categoryCombo.Text = string.Empty;
		this.categoryCombo.SelectedIndex = -1;
		this.categoryCombo.BeginUpdate();
		CategoryComboBox.FillItems(categoryCombo.Items);
		this.categoryCombo.EndUpdate();
	}

	/// <summary>
	/// Rebuilds the transfer targets: a blank first item carrying Guid.Empty, then one item per
	/// account row in table order. The current account is listed as well, and Save rejects it as a
	/// transfer target.
	/// </summary>
	internal void LoadTransferAccounts()
	{
		this.cboAccounts.Items.Clear();
		this.cboAccounts.Items.Add(new NamedValue<Guid>(string.Empty, Guid.Empty));
		foreach (Data.AccountsRow current in AppData.Database.GetAccountsTable())
		{
			this.cboAccounts.Items.Add(new NamedValue<Guid>(current.Accountname, current.ID));
		}
	}

	/// <summary>
	/// Shows the debit and credit buttons only when the SplitInput setting is on. In that mode
	/// amounts are typed unsigned and the buttons supply the sign in GetAmount and SaveEntry.
	/// </summary>
	internal void UpdateSignButtons()
	{
		this.rbCredit.Visible = (this.rbDebit.Visible = AppData.Settings.SplitInput);
	}

	/// <summary>
	/// Returns the amount text only when it is not a plain number. If GetAmount is non-zero but
	/// Convert.ToDecimal rejects the raw text, the text is kept as the entry's formula. Text that
	/// Convert.ToDecimal accepts, such as 15, gives an empty formula. Text that evaluates to 0 also
	/// gives an empty formula, whatever its form.
	/// </summary>
	public string GetFormula()
	{
		string result;
		if (this.GetAmount() != new Decimal(0))
		{
			try
			{
				Convert.ToDecimal(this.amountBox.Text);
				result = string.Empty;
			}
			catch (Exception)
			{
				result = this.amountBox.Text;
			}
		}
		else
		{
			return string.Empty;
		}
		return result;
	}

	/// <summary>
	/// Computes the signed amount. In split mode it is the sum of the split lines; otherwise it is
	/// the parsed amount text, with any parse failure turned into 0.
	/// </summary>
	public Decimal GetAmount()
	{
		decimal d;
		if (this.IsSplit())
		{
			d = this.splitEntries.SumValues();
		}
		else
		{
			try
			{
				// Parsing receives the entry date, so the same text can give a different value
				// after the date changes.
				d = AppData.ParseAmountForDate(this.amountBox.Text, this.dtpEntryDate.Value);
			}
			catch (Exception)
			{
				d = new Decimal(0);
			}
		}
		// With SplitInput, in design mode or without settings, the sign comes from the buttons.
		// For example, text -12.50 gives -12.50 with debit checked and 12.50 with credit checked.
		// Otherwise the parsed sign is kept as typed.
		if (this.DesignMode || AppData.Settings == null || AppData.Settings.SplitInput)
		{
			d = Math.Abs(d);
			if (this.rbDebit.Checked)
			{
				d *= new decimal(-1);
			}
		}
		return d;
	}

	/// <summary>
	/// Formats the value with the format string returned by AppData.GetTypeName(). Setting the text
	/// fires OnAmountChanged.
	/// </summary>
	public void SetAmount(decimal value)
	{
		this.amountBox.Text = value.ToString(AppData.GetTypeName());
	}

	/// <summary>
	/// Only in split mode: writes the split sum into the read-only amount box, which raises
	/// TextChanged and refreshes the sign label.
	/// </summary>
	private void UpdateAmountFromSplits()
	{
		if (this.IsSplit())
		{
			this.amountBox.Text = this.splitEntries.SumValues().ToString();
		}
	}

	/// <summary>
	/// Reloads tag suggestions, then every list through Refresh, then binds the color list to
	/// AppData.Workspace. Last it raises the account-changed notification, which rebinds the
	/// autocomplete sources in this and any other subscribed control.
	/// </summary>
	public void ReloadData()
	{
		textboxTags.SetUpSuggestions();
		this.Refresh();
		this.cmboEntryColor.DataSource = AppData.Workspace;
		AppData.RaiseAccountChanged(false);
	}

	/// <summary>
	/// Hides Control.Refresh with new. Calls through an EntryEditor reference also reload objects,
	/// entries, sign buttons, transfer accounts and categories, while calls through a Control or
	/// UserControl reference only repaint.
	/// </summary>
	public new void Refresh()
	{
		base.Refresh();
		this.LoadObjects();
		entryList.LoadEntries();
		this.UpdateSignButtons();
		this.LoadTransferAccounts();
		this.ClearCategories();
	}

	/// <summary>
	/// Item 0 is an empty string, so SelectedIndex 0 means "no object". Every later item is a
	/// NamedValue&lt;Guid&gt;, which is why code elsewhere checks for index &gt; 0 before casting.
	/// </summary>
	private void LoadObjects()
	{
		this.objectCombo.Items.Clear();
		this.objectCombo.Items.Add(string.Empty);
		// Rows come sorted by the table's name column, using an empty filter that selects all
		// rows.
		foreach (DataRow dataRow in AppData.Database.GetTagsTable().Select(string.Empty, AppData.Database.GetTagsTable().GetNameColumn().ColumnName))
		{
			Data.ObjectsRow objectsRow = (Data.ObjectsRow)dataRow;
			this.objectCombo.Items.Add(new NamedValue<Guid>(objectsRow.Name, objectsRow.ID));
		}
	}

	/// <summary>
	/// Runs the checks in order and stops at the first failure with a message. It asks before
	/// overwriting an edited entry, requires a non-zero amount, rejects a transfer to the current
	/// account, and requires the three object numbers to parse when an object is chosen. It then
	/// offers to create a typed new category and calls SaveEntry. It returns false only when one of
	/// these steps stops the save. The inputs are cleared only when SaveEntry reports success.
	/// </summary>
	private bool Save()
	{
		// Only edits of an existing entry ask for confirmation. Answering No leaves all inputs as
		// they are.
		if (!editedEntryId.Equals(Guid.Empty) && MessageBox.Show(ResourceStrings2.LocalizedText038(), ResourceStrings2.LocalizedText039(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
			return false;

		decimal d = this.GetAmount();
		// Unparseable amount text also ends here, because GetAmount turns parse failures into 0.
		if (d == 0)
		{
			this.ShowInfo(ResourceStrings2.LocalizedText091(), ResourceStrings2.LocalizedText094());
			return false;
		}
		// A transfer back into the current account is rejected. With no target selected the ID is
		// Guid.Empty, which does not match the account and passes this check.
		if (this.IsTransfer() && AppData.GetCurrentAccount().ID == this.GetTransferAccountId())
		{
			this.ShowInfo(ResourceStrings2.LocalizedText098(), ResourceStrings2.LocalizedText094());
			return false;
		}
		// Index 0 is the blank object item, so the object numbers are checked only when a real
		// object is chosen. Each failing box gets its own message, built from that box's unit
		// label.
		if (this.objectCombo.SelectedIndex > 0)
		{
			try
			{
				AppData.ParseAmount(this.objectValueBox.Text);
			}
			catch (Exception)
			{
				this.ShowInfo(string.Format(ResourceStrings2.LocalizedText097(), this.lblObjectUnitOfMeasurement.Text), ResourceStrings2.LocalizedText094());
				return false;
			}
			try
			{
				AppData.ParseAmount(this.objectAmountBox.Text);
			}
			catch (Exception)
			{
				this.ShowInfo(string.Format(ResourceStrings2.LocalizedText097(), this.lblObjectUseableQuantityUoM.Text), ResourceStrings2.LocalizedText094());
				return false;
			}
			try
			{
				AppData.ParseAmount(this.objectCostBox.Text);
			}
			catch (Exception)
			{
				this.ShowInfo(string.Format(ResourceStrings2.LocalizedText097(), this.lblObjectUseableValueUoM.Text), ResourceStrings2.LocalizedText094());
				return false;
			}
		}
		// The new category is created only if the user agrees. Answering No still saves the entry,
		// but without a category, because HasCategorySelected stays false.
		if (this.HasNewCategory() && MessageBox.Show(ResourceStrings2.LocalizedText026(), ResourceStrings2.LocalizedText047(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
		{
			Data.CategoriesRow categoriesRow = AppData.Database.GetEntriesTable().NewCategoriesRow();
			categoriesRow.Name = this.GetNewCategoryName();
			// The new category's Income flag follows the amount's sign: zero or positive counts as
			// income, so 25 creates an income category and -25 does not.
			categoriesRow.Income = (d >= 0);
			categoriesRow.ID = Guid.NewGuid();
			AppData.Database.GetEntriesTable().AddCategoriesRow(categoriesRow);
			AppData.SaveCategories();
			// The object selection is captured before Refresh, because Refresh reloads objectCombo
			// and clears the categories. Both the object and the new category are selected again
			// afterwards.
			Guid objectId = this.objectCombo.SelectedIndex > 0 ? ((NamedValue<Guid>)this.objectCombo.SelectedItem).GetValue() : Guid.Empty;
			this.Refresh();
			this.SelectObject(objectId);
			this.SelectCategory(categoriesRow.ID);
		}
		// SaveEntry returns false when the user cancels a transfer dialog. The inputs then stay
		// filled so the entry can be corrected.
		if (this.SaveEntry(d))
		{
			this.ClearInputs();
		}
		return true;
	}

	private void ShowInfo( string text, string caption )
	{
		MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
	}

	/// <summary>
	/// Writes the inputs into a row. When editing, it uses the existing row; otherwise it creates a
	/// new detached row for the current account. Split rows are built into a list and added only at
	/// the very end, after an edited entry's old split rows are removed, so the new rows are not
	/// swept away by that removal. Tags are replaced as a whole. Transfers go through
	/// NearbyEntriesForm to pick or create a contra entry, and cancelling that dialog ends the save
	/// with false.
	/// </summary>
	private bool SaveEntry( decimal num )
	{
		Data.EntriesRow entriesRow = null;
		if (!this.editedEntryId.Equals(Guid.Empty))
		{
			entriesRow = AppData.Database.GetTransactionsTable().FindByID(this.editedEntryId);
			// Commits the row's pending changes, so a later RejectChanges after a cancelled
			// transfer dialog restores the row as it was at this point.
			entriesRow.AcceptChanges();
		}
		// A new entry gets a fresh ID, the current account and the current time as its creation
		// time. The row is not added to the table until after its fields are set.
		if (entriesRow == null)
		{
			entriesRow = AppData.Database.GetTransactionsTable().NewEntriesRow();
			entriesRow.ID = Guid.NewGuid();
			entriesRow.AccountID = AppData.GetCurrentAccount().ID;
			entriesRow.CreatedAt = DateTime.Now;
		}
		entriesRow.Date = this.GetDate();
		// Recipient, record and purpose pass through ReplaceWorkdayCount with the entry date
		// before they are stored.
		entriesRow.Recipient = AppData.ReplaceWorkdayCount(this.GetRecipient(), entriesRow.Date);
		entriesRow.Record = AppData.ReplaceWorkdayCount(this.GetRecord(), entriesRow.Date);
		// The color is stored as a 32-bit ARGB integer. LoadEntry finds the matching item by
		// comparing Color.FromArgb of this value.
		entriesRow.Color = ((ColorItem)this.cmboEntryColor.SelectedItem).GetColor().ToArgb();
		// The category is cleared first and set again only for a plain entry with a selected
		// category. Split and transfer entries therefore keep no category of their own.
		entriesRow.SetCategoryIDNull();
		entriesRow.Purpose = AppData.ReplaceWorkdayCount(this.GetPurpose(), entriesRow.Date);
		entriesRow.Favorit = this.checkboxFavorite.Checked;
		entriesRow.Notes = this.textboxNotes.Text;
		// A checked booking date picker stores its value; an unchecked one stores null.
		if (this.dtMvnt.Checked)
		{
			entriesRow.BookedAt = this.dtMvnt.Value;
		}
		else
		{
			entriesRow.SetBookedAtNull();
		}
		List<Data.SplitEntriesRow> list = new List<Data.SplitEntriesRow>();
		// num is the already signed result of GetAmount, computed before any dialog could change
		// the inputs.
		entriesRow.Value = num;
		// Split entries store no formula and get the split type value that LoadEntry checks for.
		// Each line becomes one new row with a fresh ID that points back at this entry.
		if (this.IsSplit())
		{
			entriesRow.Formula = string.Empty;
			entriesRow.Type = StringResolver.DecodeString(678247481);
			foreach (SplitEntry current in this.splitEntries)
			{
				Data.SplitEntriesRow splitEntriesRow = AppData.Database.GetPostingsTable().NewSplitEntriesRow();
				// With SplitInput, split values are held unsigned and take their sign from the
				// debit button. For example, a line of 20 becomes -20 with debit checked and stays
				// 20 with credit.
				if (AppData.Settings.SplitInput)
				{
					splitEntriesRow.Value = Math.Abs(current.Value);
					if (this.rbDebit.Checked)
					{
						splitEntriesRow.Value *= new decimal(-1);
					}
				}
				else
				{
					splitEntriesRow.Value = current.Value;
				}
				splitEntriesRow.EntryID = entriesRow.ID;
				splitEntriesRow.ID = Guid.NewGuid();
				// A split line without a category leaves the new row's CategoryID unset.
				Guid? categoryId = current.CategoryID;
				if (categoryId.HasValue)
				{
					splitEntriesRow.CategoryID = current.CategoryID.Value;
				}
				splitEntriesRow.Text = current.Purpose;
				list.Add(splitEntriesRow);
			}
		}
		else
		{
			// Plain and transfer entries keep a formula only when the amount text was not a plain
			// number.
			entriesRow.Formula = this.GetFormula();
			if (this.IsTransfer())
			{
				entriesRow.Type = StringResolver.DecodeString(678247473);
				entriesRow.TransferAccountID = this.GetTransferAccountId();
			}
			else
			{
				if (this.HasCategorySelected())
				{
					entriesRow.CategoryID = this.GetCategoryId();
				}
				entriesRow.Type = string.Empty;
			}
		}
		// Only a newly created row is still Detached. An edited row already belongs to the table
		// and must not be added again.
		if (entriesRow.RowState == DataRowState.Detached) AppData.Database.GetTransactionsTable().AddEntriesRow(entriesRow);
		this.ApplyObject(entriesRow);
		// Removes every existing tag row of the entry, then adds one row for each tag in the tag
		// box.
		foreach (Data.TagsRow current2 in entriesRow.GetTagsRows())
		{
			AppData.Database.GetReportsTable().Rows.Remove(current2);
		}
		foreach (string current3 in this.textboxTags.GetTagCollection())
		{
			Data.TagsRow tagsRow = AppData.Database.GetReportsTable().NewTagsRow();
			tagsRow.EntryID = entriesRow.ID;
			tagsRow.TagName = current3;
			AppData.Database.GetReportsTable().AddTagsRow(tagsRow);
		}
		// Rules run after the row and its tags are in place, and before the transfer handling
		// below.
		AppData.ApplyRules(entriesRow, RuleScope.AfterEdit);
		if (!this.editedEntryId.Equals(Guid.Empty))
		{
			// For an edited transfer, an entry without a contra entry lets the user pick or create
			// one. An entry already linked asks before overwriting its contra entry with this
			// entry's data.
			if (entriesRow.Type == StringResolver.DecodeString(678247473))
			{
				if (!entriesRow.HasContraEntry())
				{
					NearbyEntriesForm frmContraEntryProperties2 = new NearbyEntriesForm(entriesRow);
					if (frmContraEntryProperties2.ShowDialog() == DialogResult.OK)
					{
						// A null SelectedEntry after OK means the user chose to create a new
						// contra entry rather than link an existing one.
						if (frmContraEntryProperties2.SelectedEntry == null)
						{
							this.CreateContraEntry(entriesRow);
						}
						else
						{
							this.UpdateContraEntry(entriesRow, frmContraEntryProperties2.SelectedEntry, true);
						}
					}
					else
					{
						// Cancelling rolls the edited row back to the state committed at the
						// start. The save ends with false and the form stays in edit mode.
						entriesRow.RejectChanges();
						return false;
					}
				}
				else if (MessageBox.Show(ResourceStrings2.LocalizedText157(), ResourceStrings2.LocalizedText158(), MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes)
				{
					// Passing false makes UpdateContraEntry copy the tags and all writable columns
					// to the existing contra entry before relinking it.
					this.UpdateContraEntry(entriesRow, entriesRow.GetContraEntry(), false);
				}
			}
			else
			{
				// A non-transfer entry drops any link to a contra entry.
				entriesRow.SetContraEntryIDNull();
			}
			// Removes an edited entry's old split rows. The replacement rows collected in list are
			// added after this branch.
			foreach (Data.SplitEntriesRow splitEntriesRow2 in entriesRow.GetSplitEntriesRows())
			{
				AppData.Database.GetPostingsTable().Rows.Remove(splitEntriesRow2);
			}
			// Leaving edit mode clears editedEntryId, so the next save starts a new entry.
			this.SetEditMode(false);
		}
		else
		{
			// A new transfer always needs its contra entry chosen or created before the save
			// completes.
			if (entriesRow.Type == StringResolver.DecodeString(678247473))
			{
				NearbyEntriesForm frmContraEntryProperties = new NearbyEntriesForm(entriesRow);
				if (frmContraEntryProperties.ShowDialog() == DialogResult.OK)
				{
					if (frmContraEntryProperties.SelectedEntry == null)
					{
						this.CreateContraEntry(entriesRow);
					}
					else
					{
						this.UpdateContraEntry(entriesRow, frmContraEntryProperties.SelectedEntry, true);
					}
				}
				else
				{
					// Cancelling removes the just-added row, so the new entry is not left in the
					// table.
					AppData.Database.GetTransactionsTable().Rows.Remove(entriesRow);
					return false;
				}
			}
		}
		// Adds the collected split rows only now, after any removal of old rows above.
		foreach (Data.SplitEntriesRow row in list)
		{
			AppData.Database.GetPostingsTable().AddSplitEntriesRow(row);
		}
		// Subscribers are notified only after every row is in place.
		if (this.cInternalEntryPropertiesSave != null)
		{
			this.cInternalEntryPropertiesSave(this, new ValueEventArgs<Guid>(entriesRow.ID));
		}
		// Marks the entry's own account dirty and reloads the entry list so the saved entry shows
		// up there.
		AppData.MarkDirty(entriesRow.AccountID);
		this.entryList.LoadEntries();
		return true;
	}

	/// <summary>
	/// Links checkEntry and contraEntry in both directions. With flag false it first copies the
	/// tags and every writable column from checkEntry, keeping the contra's own ID, Sorter,
	/// CreatedAt and Date. With flag true, used when the user picked an existing entry, those
	/// columns stay as they are. In both cases the contra moves to the transfer account, points
	/// back at checkEntry's account and gets the negated value. For example, -50 in the source
	/// account gives +50 in the target. Nothing happens when contraEntry is null or the transfer
	/// account is not found.
	/// </summary>
	private void UpdateContraEntry( Data.EntriesRow checkEntry, Data.EntriesRow contraEntry, bool flag)
	{
		if (contraEntry == null)
		{
			return;
		}
		Data.AccountsRow accountsRow = AppData.Database.GetAccountsTable().FindByID(checkEntry.TransferAccountID);
		if (accountsRow != null)
		{
			// The account the contra entry belonged to before is marked dirty too, because the
			// contra may be moved to another account below.
			if (!contraEntry.IsAccountIDNull())
			{
				AppData.MarkDirty(contraEntry.AccountID);
			}
			if (!flag)
			{
				// The contra entry's tags are replaced by copies of checkEntry's tag names.
				foreach (Data.TagsRow current in contraEntry.GetTagsRows())
				{
					AppData.Database.GetReportsTable().Rows.Remove(current);
				}
				foreach (Data.TagsRow current2 in checkEntry.GetTagsRows())
				{
					Data.TagsRow tagsRow = AppData.Database.GetReportsTable().NewTagsRow();
					tagsRow.EntryID = contraEntry.ID;
					tagsRow.TagName = current2.TagName;
					AppData.Database.GetReportsTable().AddTagsRow(tagsRow);
				}
				// These four values are kept before the bulk column copy and put back afterwards.
				// This way the contra keeps its identity, its position in the order, its creation
				// time and its own booking date.
				Guid iD = contraEntry.ID;
				int sorter = contraEntry.Sorter;
				DateTime createdAt = contraEntry.CreatedAt;
				DateTime date = contraEntry.Date;
				contraEntry.BeginEdit();
				// ReadOnly columns are skipped. The copy also brings over fields such as
				// AccountID, TransferAccountID, ContraEntryID and Value, which the lines after
				// EndEdit set again.
				foreach (DataColumn dataColumn in checkEntry.Table.Columns)
				{
					if (!dataColumn.ReadOnly)
					{
						contraEntry[dataColumn.ColumnName] = checkEntry[dataColumn.ColumnName];
					}

				}
				contraEntry.ID = iD;
				contraEntry.Sorter = sorter;
				contraEntry.CreatedAt = createdAt;
				contraEntry.Date = date;
				contraEntry.EndEdit();
			}
			contraEntry.Type = StringResolver.DecodeString(678247473);
			checkEntry.ContraEntryID = contraEntry.ID;
			contraEntry.ContraEntryID = checkEntry.ID;
			contraEntry.AccountID = accountsRow.ID;
			contraEntry.TransferAccountID = checkEntry.AccountID;
			// The contra always carries the opposite sign of the source entry, whatever value it
			// had before.
			contraEntry.Value = checkEntry.Value * new decimal(-1);
			AppData.MarkDirty(accountsRow.ID);
		}
	}

	/// <summary>
	/// Creates a new row in the transfer target account with a fresh ID, the next Sorter and the
	/// current time. Its date is asked for with DatePromptForm, preset to the source entry's date.
	/// Only on OK is the row added and filled by UpdateContraEntry with flag false. Cancelling
	/// shows a message and creates nothing. Nothing happens when the target account does not exist.
	/// </summary>
	private void CreateContraEntry( Data.EntriesRow newEntry )
	{
		Data.AccountsRow accountsRow = AppData.Database.GetAccountsTable().FindByID(newEntry.TransferAccountID);
		if (accountsRow != null)
		{
			Data.EntriesRow entriesRow = AppData.Database.GetTransactionsTable().NewEntriesRow();
			entriesRow.ID = Guid.NewGuid();
			// Places the new row after every existing one: a largest Sorter of 41 gives 42.
			entriesRow.Sorter = AppData.Database.GetTransactionsTable().GetMaxSorter() + 1;
			entriesRow.CreatedAt = DateTime.Now;
			DatePromptForm frmBookingDate = new DatePromptForm();
			frmBookingDate.SetTitle(ResourceStrings2.LocalizedText019());
			frmBookingDate.SetMessage(string.Format(ResourceStrings2.LocalizedText059(), accountsRow.Accountname));
			frmBookingDate.SetSelectedDate(newEntry.Date);
			if (frmBookingDate.ShowDialog() == DialogResult.OK)
			{
				entriesRow.Date = frmBookingDate.GetSelectedDate();
				AppData.Database.GetTransactionsTable().AddEntriesRow(entriesRow);
				this.UpdateContraEntry(newEntry, entriesRow, false);
				return;
			}
			this.ShowInfo(ResourceStrings2.LocalizedText122(), ResourceStrings2.LocalizedText121());
		}
	}

	/// <summary>
	/// An index below 1 (the blank item or no selection) clears the object reference and sets all
	/// three object numbers to 0. Otherwise it stores the object's ID and parses the three boxes in
	/// order. If parsing fails, a message is shown and only the values before the failing box are
	/// assigned.
	/// </summary>
	private void ApplyObject( Data.EntriesRow er )
	{
		if (this.objectCombo.SelectedIndex < 1)
		{
			er.SetObjectIDNull();
			er.ObjectValue = new decimal(0);
			er.ObjectAmount = new decimal(0);
			er.ObjectCost = new decimal(0);
			return;
		}
		er.ObjectID = ((NamedValue<Guid>)this.objectCombo.SelectedItem).GetValue();
		try
		{
			er.ObjectValue = AppData.ParseAmount(this.objectValueBox.Text);
			er.ObjectAmount = AppData.ParseAmount(this.objectAmountBox.Text);
			er.ObjectCost = AppData.ParseAmount(this.objectCostBox.Text);
		}
		catch (Exception)
		{
			this.ShowInfo(ResourceStrings2.LocalizedText095(), ResourceStrings2.LocalizedText094());
		}
	}

	/// <summary>
	/// Resets the inputs to a new-entry state and then focuses the date picker. The date, sign,
	/// type button and category keep their current values. The amount box and the creation label
	/// get the same resource strings that initialize gives them.
	/// </summary>
	private void ClearInputs()
	{
		this.purposeBox.Text = string.Empty;
		this.amountBox.Text = StringResolver.DecodeString(678242142);
		this.recipientBox.Text = string.Empty;
		this.cboContraAcount.Text = string.Empty;
		this.cboAccounts.SelectedItem = null;
		// Clearing the split lines means a split amount would sum to 0 until new lines are
		// entered.
		this.splitEntries.Clear();
		this.textboxTags.ClearTags();
		this.lblCeatedAtValue.Text = StringResolver.DecodeString(678247416);
		this.textboxNotes.Text = string.Empty;
		this.tbxObject.Text = string.Empty;
		this.dtMvnt.Checked = false;
		this.checkboxFavorite.Checked = false;
		// The first color item and the blank object item (index 0) are the defaults.
		this.cmboEntryColor.SelectedIndex = 0;
		this.objectCombo.SelectedIndex = 0;
		this.objectValueBox.Text = string.Empty;
		this.objectAmountBox.Text = string.Empty;
		this.objectCostBox.Text = string.Empty;
		this.dtpEntryDate.Focus();
	}

	/// <summary>
	/// Invalidating on resize makes the Paint handler redraw the frame at the new size.
	/// </summary>
	private void UserControlInternalEntryProperties_Resize(Object sender, EventArgs e)
	{
		this.Invalidate();
	}

	/// <summary>
	/// Owner-draws each color item: a 10x10 swatch inset 2 pixels, followed by the item's text 12
	/// pixels from the left edge. Disabled items are drawn gray, and selected ones use the
	/// highlight text color. Index -1 occurs when the box has no item to draw, and it is skipped.
	/// </summary>
	private void cmboEntryColor_DrawItem(object sender, DrawItemEventArgs e)
	{
		if (e.Index < 0)
		{
			return;
		}
		e.DrawBackground();
		e.DrawFocusRectangle();
		Color color = ((ColorItem)this.cmboEntryColor.Items[e.Index]).GetColor();
		Color color2 = SystemColors.WindowText;
		if ((e.State & DrawItemState.Disabled) == DrawItemState.Disabled)
		{
			color = SystemColors.GrayText;
			color2 = SystemColors.GrayText;
		}
		e.Graphics.FillRectangle(new SolidBrush(color), new Rectangle(e.Bounds.X + 2, e.Bounds.Y + 2, 10, 10));
		e.Graphics.DrawString(this.cmboEntryColor.Items[e.Index].ToString(), this.cmboEntryColor.Font, new SolidBrush(((e.State & DrawItemState.Selected) == DrawItemState.Selected) ? SystemColors.HighlightText : color2), (float)(e.Bounds.X + 12), (float)e.Bounds.Y);
	}

	/// <summary>
	/// Entering edit mode only updates the command bar. Leaving it also clears editedEntryId, so
	/// the next save inserts a new entry.
	/// </summary>
	private void SetEditMode( bool be )
	{
		if (!be)
		{
			editedEntryId = Guid.Empty;
		}
		this.commandBar.SetEditMode(be);
	}

	/// <summary>
	/// Clears the inputs, then fills them from the stored row. With be true it edits that row: the
	/// ID is remembered, and the date, favorite flag, creation time and object numbers are loaded
	/// too. With be false the row is only a template: the current date is kept, the other fields
	/// stay as cleared, and saving creates a new entry. An unknown ID leaves the cleared inputs,
	/// but edit mode is still set when be is true.
	/// </summary>
	internal void LoadEntry( Guid guid, bool be )
	{
		this.ClearInputs();
		if (be)
		{
			this.editedEntryId = guid;
			this.SetEditMode(true);
		}
		else
		{
			this.SetEditMode(false);
		}
		Data.EntriesRow entriesRow = AppData.Database.GetTransactionsTable().FindByID(guid);
		if (entriesRow == null)
		{
			return;
		}
		if (be)
		{
			this.SetDate(entriesRow.Date);
		}
		this.SetRecipient(entriesRow.Recipient);
		this.SetRecord(entriesRow.Record);
		this.SetPurpose(entriesRow.Purpose);
		this.textboxNotes.Text = entriesRow.Notes;
		this.tbxObject.Text = entriesRow.Formula;
		// The stored type chooses the mode. The value SaveEntry writes for transfers selects the
		// transfer button and its target account. The split value, together with no category,
		// loads the split lines. Anything else selects the category and the plain type.
		if (entriesRow.Type == StringResolver.DecodeString(678247473))
		{
			this.SetTransfer(true);
			if (!entriesRow.IsTransferAccountIDNull())
			{
				this.SelectTransferAccount(entriesRow.TransferAccountID);
			}
			// Shows a message when the target account is unset or missing from the list, so a
			// transfer cannot silently lose its target.
			if (this.GetTransferAccountId() == Guid.Empty)
			{
				this.ShowInfo(ResourceStrings2.LocalizedText120(), ResourceStrings2.LocalizedText043());
			}
		}
		else if (entriesRow.IsCategoryIDNull() && entriesRow.Type == StringResolver.DecodeString(678247481))
		{
			this.SetSplit(true);
			foreach (Data.SplitEntriesRow sr in entriesRow.GetSplitEntriesRows())
			{
				if (sr.IsCategoryIDNull())
				{
					// Under SplitInput the stored signed values are loaded unsigned, matching how
					// SaveEntry reapplies the sign from the debit button.
					this.splitEntries.Add(new SplitEntry(sr.Text, null, AppData.Settings.SplitInput ? Math.Abs(sr.Value) : sr.Value));
				}
				else
				{
					this.splitEntries.Add(new SplitEntry(sr.Text, sr.CategoryID, AppData.Settings.SplitInput ? Math.Abs(sr.Value) : sr.Value));
				}
			}
		}
		else
		{
			if (entriesRow.IsCategoryIDNull())
			{
				this.SelectCategory(Guid.Empty);
			}
			else
			{
				this.SelectCategory(entriesRow.CategoryID);
			}
			this.rbSplitNone.Checked = true;
		}
		StringCollection stringCollection = new StringCollection();
		foreach (Data.TagsRow current in entriesRow.GetTagsRows())
		{
			stringCollection.Add(current.TagName);
		}
		this.textboxTags.SetTags(stringCollection);
		decimal num = entriesRow.Value;
		// The sign button follows the stored sign. Under SplitInput the box shows the absolute
		// value, so -30 checks debit and shows 30; otherwise it shows -30.
		this.SetDebit(num < new decimal(0));
		if(AppData.Settings.SplitInput)
			num = Math.Abs(num);
		this.SetAmount(num);
		// Falls back to the first color, then selects the item whose ARGB value equals the stored
		// one.
		this.cmboEntryColor.SelectedIndex = 0;
		foreach (ColorItem current2 in this.cmboEntryColor.Items)
		{
			if (current2.GetColor() == Color.FromArgb(entriesRow.Color))
			{
				this.cmboEntryColor.SelectedItem = current2;
			}
		}
		// Checks the booking date picker only when the row has a booking date, and then shows that
		// date.
		this.dtMvnt.Checked = !entriesRow.IsBookedAtNull();
		if (this.dtMvnt.Checked)
		{
			this.dtMvnt.Value = entriesRow.BookedAt;
		}
		if (be)
		{
			this.checkboxFavorite.Checked = (!entriesRow.IsFavoritNull() && entriesRow.Favorit);
			this.lblCeatedAtValue.Text = (entriesRow.IsCreatedAtNull() ? string.Empty : entriesRow.CreatedAt.ToString());
		}
		else
		{
			this.lblCeatedAtValue.Text = StringResolver.DecodeString(678247416);
		}
		// A row without an object resets the selection to the blank item. OnObjectChanged then
		// updates the unit labels.
		this.SelectObject(entriesRow.IsObjectIDNull() ? Guid.Empty : entriesRow.ObjectID);
		if (be)
		{
			this.objectValueBox.Text = entriesRow.ObjectValue.ToString();
			this.objectAmountBox.Text = entriesRow.ObjectAmount.ToString();
			this.objectCostBox.Text = entriesRow.ObjectCost.ToString();
		}
	}

	/// <summary>
	/// Selects the blank item first, then the item with a matching ID. Guid.Empty or an unknown ID
	/// therefore leaves the blank item selected.
	/// </summary>
	private void SelectObject( Guid objectId )
	{
		this.objectCombo.SelectedItem = this.objectCombo.Items[0];
		if (!objectId.Equals(Guid.Empty))
		{
			for (int i = 1; i < this.objectCombo.Items.Count; i++)
			{
				if (((NamedValue<Guid>)this.objectCombo.Items[i]).GetValue() == objectId)
				{
					this.objectCombo.SelectedItem = this.objectCombo.Items[i];
				}
			}
		}
	}

	/// <summary>
	/// Discards the inputs and any edit in progress, so the next save creates a new entry.
	/// </summary>
	public void CancelEdit()
	{
		this.ClearInputs();
		this.SetEditMode(false);
	}

	private void OnCancelClick(  object sender, EventArgs e )
	{
		this.CancelEdit();
	}

	private void OnSaveClick( object sender, EventArgs e )
	{
		this.Save();
	}

	/// <summary>
	/// Cancels only when an existing entry is being edited. A half-typed new entry is left as it
	/// is.
	/// </summary>
	internal void CancelIfEditing()
	{
		if (editedEntryId != Guid.Empty)
		{
			this.CancelEdit();
		}
	}

	/// <summary>
	/// Shows the chosen object's unit and usage unit in the three labels, or the default texts for
	/// the blank item. Save builds its parse-error messages from these labels, so each message
	/// names the current unit.
	/// </summary>
	private void OnObjectChanged( object sender, EventArgs e )
	{
		if (this.objectCombo.SelectedIndex > 0)
		{
			NamedValue<Guid> selected = (NamedValue<Guid>)this.objectCombo.SelectedItem;
			// Looks the object up through GetTagsTable, the same table LoadObjects reads the items
			// from.
			Data.ObjectsRow objectsRow = AppData.Database.GetTagsTable().FindByID(selected.GetValue());
			this.lblObjectUnitOfMeasurement.Text = string.Format(ResourceStrings2.LocalizedText234(), objectsRow.Unit);
			this.lblObjectUseableQuantityUoM.Text = string.Format(ResourceStrings2.LocalizedText148(), objectsRow.UsageUnit);
			this.lblObjectUseableValueUoM.Text = string.Format(ResourceStrings2.LocalizedText140(), objectsRow.UsageUnit);
			return;
		}
		this.lblObjectUnitOfMeasurement.Text = ResourceStrings2.LocalizedText230();
		this.lblObjectUseableQuantityUoM.Text = ResourceStrings2.LocalizedText147();
		this.lblObjectUseableValueUoM.Text = ResourceStrings2.LocalizedText139();
	}

	/// <summary>
	/// Enter in these inputs triggers Save. The key counts as handled only when Save returns true,
	/// so a failed check lets the control process the key normally.
	/// </summary>
	private void OnInputKeyPress( object sender, KeyPressEventArgs e )
	{
		if (e.KeyChar == '\r')
		{
			e.Handled = this.Save();
		}
	}

	/// <summary>
	/// Opens the split dialog with the current lines. Only OK replaces them with the dialog's
	/// entries and refreshes the amount box.
	/// </summary>
	private void OnSplitLinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
	{
		SplitEntriesDialog calculateDialog = new SplitEntriesDialog(this.splitEntries);
		calculateDialog.ShowDialog();
		if (calculateDialog.DialogResult == DialogResult.OK)
		{
			this.splitEntries.Clear();
			foreach (SplitEntry current in calculateDialog.Entries)
			{
				this.splitEntries.Add(current);
			}
			this.UpdateAmountFromSplits();
		}
	}

	/// <summary>
	/// Every type button raises this handler on both check and uncheck. The unchecked button's
	/// event is ignored, so the layout updates once per change.
	/// </summary>
	private void OnTypeChanged( object sender, EventArgs e )
	{
		if (((RadioButton)sender).Checked)
		{
			// The account list and the category box share the same position, so exactly one of
			// them is visible. Split mode makes the amount read-only and shows the split link,
			// while it disables category input.
			this.lblCategory.Text = (this.IsTransfer() ? StringResolver.DecodeString(678242134) : ResourceStrings2.LocalizedText025());
			this.categoryCombo.Visible = !this.IsTransfer();
			this.cboAccounts.Visible = this.IsTransfer();
			this.amountBox.ReadOnly = this.IsSplit();
			this.linkSplit.Visible = this.IsSplit();
			this.lblCategory.Enabled = !this.IsSplit();
			this.categoryCombo.Enabled = !this.IsSplit();
		}
	}

	private void OnAmountChanged( object sender, EventArgs e )
	{
		// Chooses the label text by sign: zero or negative amounts use one resource string and
		// positive amounts the other. Both sign buttons are wired here too, so the label follows
		// them.
		this.lblValue.Text = (this.GetAmount() <= new decimal(0) ? ResourceStrings2.LocalizedText153() : ResourceStrings2.LocalizedText132());
	}

	/// <summary>
	/// Each assignment sets a panel's visibility and passes the same bool to its tab button.
	/// Exactly the clicked tab and its panel become selected and visible.
	/// </summary>
	private void OnTabClick( object sender, EventArgs e )
	{
		this.tabEntry.SetSelected(this.panel3.Visible = sender == (object)this.tabEntry);
		this.tabObject.SetSelected(this.panel4.Visible = sender == (object)this.tabObject);
		this.tabMisc.SetSelected(this.panel8.Visible = sender == (object)this.tabMisc);
	}

	/// <summary>
	/// Closes the popup when the list becomes empty, and shows the search link only while entries
	/// exist.
	/// </summary>
	private void OnHasEntriesChanged( object sender, ValueEventArgs<bool> e )
	{
		if (!e.Value)
		{
			this.entryPopup.Close();
		}
		this.linklblFindCategory.Visible = e.Value;
	}

	/// <summary>
	/// Enter in a text box saves only when its whole text is selected and the selection is not
	/// empty. Enter on any other sender, such as categoryCombo, always saves. Save's result is not
	/// used here.
	/// </summary>
	private void OnInputPreviewKeyDown( object sender, PreviewKeyDownEventArgs e )
	{
		if (e.KeyCode == Keys.Return)
		{
			TextBox textBox = sender as TextBox;
			if (textBox != null)
			{
				if (textBox.SelectionLength > 0 && textBox.SelectionLength == textBox.Text.Length)
				{
					this.Save();
				}
			}
			else
			{
				this.Save();
			}
		}
	}

	/// <summary>
	/// Disposes the component container when disposing, then lets the base class release the child
	/// controls.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	// Required method for Designer support - do not modify
	// the contents of this method with the code editor.
	private void initialize()
	{
		// The resource manager is used only to read lblObjectHint's text.
		ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(EntryEditor));
		this.panel3 = new Panel();
		this.lblPurposeMore = new Label();
		this.cboContraAcount = new TextBox();
		this.linklblFindCategory = new LinkLabel();
		this.panel2 = new Panel();
		this.rbSplitNone = new RadioButton();
		this.rbTransfer = new RadioButton();
		this.rbSplit = new RadioButton();
		this.panel6 = new Panel();
		this.panel7 = new Panel();
		this.lblTags = new Label();
		this.textboxTags = new TagTextBox();
		this.linkSplit = new LinkLabel();
		this.lblEntryDate = new Label();
		this.dtpEntryDate = new DateTimePicker();
		this.rbDebit = new RadioButton();
		this.rbCredit = new RadioButton();
		this.lblValue = new Label();
		this.recipientBox = new TextBox();
		this.purposeBox = new TextBox();
		this.lblCategory = new Label();
		this.lblPurpose = new Label();
		this.amountBox = new TextBox();
		this.lblAmount = new Label();
		this.categoryCombo = new CategoryComboBox();
		this.cboAccounts = new ComboBox();
		this.panel5 = new Panel();
		this.objectCostBox = new TextBox();
		this.lblCat = new Label();
		this.objectValueBox = new TextBox();
		this.objectAmountBox = new TextBox();
		this.lblObjectUseableValueUoM = new Label();
		this.lblObjectUseableQuantityUoM = new Label();
		this.objectCombo = new ComboBox();
		this.lblObjectUnitOfMeasurement = new Label();
		this.lblObjectHint = new Label();
		this.panel10 = new Panel();
		this.panel9 = new Panel();
		this.tbxObject = new TextBox();
		this.lblFormula = new Label();
		this.lblNotes = new Label();
		this.lblCeatedAtValue = new Label();
		this.textboxNotes = new TextBox();
		this.lblCeatedAt = new Label();
		this.checkboxFavorite = new CheckBox();
		this.lblColor = new Label();
		this.dtMvnt = new DateTimePicker();
		this.cmboEntryColor = new ComboBox();
		this.lblBookedAt = new Label();
		this.panel4 = new Panel();
		this.panel8 = new Panel();
		this.commandBar = new CommandBar();
		this.tabMisc = new TabButton();
		this.tabObject = new TabButton();
		this.tabEntry = new TabButton();
		this.cmboObjects = new DataGridViewComboBoxColumn();
		// Layout is suspended on the panels and on the control itself while children are added,
		// then resumed at the end of this method.
		this.panel3.SuspendLayout();
		this.panel2.SuspendLayout();
		this.panel4.SuspendLayout();
		this.panel8.SuspendLayout();
		this.SuspendLayout();
		this.panel3.Controls.Add(this.lblPurposeMore);
		this.panel3.Controls.Add(this.cboContraAcount);
		this.panel3.Controls.Add(this.linklblFindCategory);
		this.panel3.Controls.Add(this.panel2);
		this.panel3.Controls.Add(this.panel6);
		this.panel3.Controls.Add(this.panel7);
		this.panel3.Controls.Add(this.lblTags);
		this.panel3.Controls.Add(this.textboxTags);
		this.panel3.Controls.Add(this.linkSplit);
		this.panel3.Controls.Add(this.lblEntryDate);
		this.panel3.Controls.Add(this.dtpEntryDate);
		this.panel3.Controls.Add(this.rbDebit);
		this.panel3.Controls.Add(this.rbCredit);
		this.panel3.Controls.Add(this.lblValue);
		this.panel3.Controls.Add(this.recipientBox);
		this.panel3.Controls.Add(this.purposeBox);
		this.panel3.Controls.Add(this.lblCategory);
		this.panel3.Controls.Add(this.lblPurpose);
		this.panel3.Controls.Add(this.amountBox);
		this.panel3.Controls.Add(this.lblAmount);
		this.panel3.Controls.Add(this.categoryCombo);
		this.panel3.Controls.Add(this.cboAccounts);
		// Designer position only. The constructor later moves all three tab panels to (0, 31) and
		// resizes them.
		this.panel3.Location = new System.Drawing.Point(0, 291);
		this.panel3.MinimumSize = new System.Drawing.Size(400, 153);
		this.panel3.Name = StringResolver.DecodeString(678242151);
		this.panel3.Size = new System.Drawing.Size(748, 153);
		this.panel3.TabIndex = 3;
		this.lblPurposeMore.AutoSize = true;
		this.lblPurposeMore.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.lblPurposeMore.Location = new System.Drawing.Point(506, 9);
		this.lblPurposeMore.Name = StringResolver.DecodeString(678242171);
		this.lblPurposeMore.Size = new System.Drawing.Size(46, 13);
		this.lblPurposeMore.TabIndex = 24;
		this.lblPurposeMore.Text = StringResolver.DecodeString(678241928);
		this.cboContraAcount.Location = new System.Drawing.Point(558, 5);
		this.cboContraAcount.Name = StringResolver.DecodeString(678241951);
		this.cboContraAcount.Size = new System.Drawing.Size(125, 20);
		this.cboContraAcount.TabIndex = 9;
		this.cboContraAcount.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnInputKeyPress);
		this.linklblFindCategory.AutoSize = true;
		this.linklblFindCategory.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
		this.linklblFindCategory.LinkColor = System.Drawing.Color.FromArgb(21, 66, 146);
		this.linklblFindCategory.Location = new System.Drawing.Point(506, 88);
		this.linklblFindCategory.Name = StringResolver.DecodeString(678241966);
		this.linklblFindCategory.Size = new System.Drawing.Size(165, 13);
		this.linklblFindCategory.TabIndex = 11;
		this.linklblFindCategory.TabStop = true;
		this.linklblFindCategory.Text = StringResolver.DecodeString(678241977);
		// The link opens the entry-list popup next to itself.
		this.linklblFindCategory.LinkClicked += new LinkLabelLinkClickedEventHandler((_param1, _param2) =>
		{
			this.entryPopup.ShowNear((Control)_param1);
		});
		this.panel2.Controls.Add(this.rbSplitNone);
		this.panel2.Controls.Add(this.rbTransfer);
		this.panel2.Controls.Add(this.rbSplit);
		this.panel2.Location = new System.Drawing.Point(194, 7);
		this.panel2.Name = StringResolver.DecodeString(678242006);
		this.panel2.Size = new System.Drawing.Size(288, 18);
		this.panel2.TabIndex = 5;
		this.rbSplitNone.AutoSize = true;
		// rbSplitNone starts checked, so a fresh form starts in plain-entry mode.
		this.rbSplitNone.Checked = true;
		this.rbSplitNone.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.rbSplitNone.Location = new System.Drawing.Point(8, 0);
		this.rbSplitNone.Name = StringResolver.DecodeString(678242027);
		this.rbSplitNone.Size = new System.Drawing.Size(68, 17);
		this.rbSplitNone.TabIndex = 0;
		this.rbSplitNone.TabStop = true;
		this.rbSplitNone.Text = StringResolver.DecodeString(678242041);
		this.rbSplitNone.UseVisualStyleBackColor = true;
		this.rbSplitNone.CheckedChanged += new System.EventHandler(this.OnTypeChanged);
		this.rbTransfer.AutoSize = true;
		this.rbTransfer.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.rbTransfer.Location = new System.Drawing.Point(92, 0);
		this.rbTransfer.Name = StringResolver.DecodeString(678241807);
		this.rbTransfer.Size = new System.Drawing.Size(83, 17);
		this.rbTransfer.TabIndex = 1;
		this.rbTransfer.Text = StringResolver.DecodeString(678247430);
		this.rbTransfer.UseVisualStyleBackColor = true;
		this.rbTransfer.CheckedChanged += new System.EventHandler(this.OnTypeChanged);
		this.rbSplit.AutoSize = true;
		this.rbSplit.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.rbSplit.Location = new System.Drawing.Point(191, 0);
		this.rbSplit.Name = StringResolver.DecodeString(678241816);
		this.rbSplit.Size = new System.Drawing.Size(87, 17);
		this.rbSplit.TabIndex = 2;
		this.rbSplit.Text = StringResolver.DecodeString(678241838);
		this.rbSplit.UseVisualStyleBackColor = true;
		this.rbSplit.CheckedChanged += new System.EventHandler(this.OnTypeChanged);
		this.panel6.BackColor = System.Drawing.Color.Silver;
		this.panel6.Location = new System.Drawing.Point(492, 5);
		this.panel6.Name = StringResolver.DecodeString(678241849);
		this.panel6.Size = new System.Drawing.Size(1, 100);
		this.panel6.TabIndex = 22;
		this.panel7.BackColor = System.Drawing.Color.Silver;
		this.panel7.Location = new System.Drawing.Point(184, 5);
		this.panel7.Name = StringResolver.DecodeString(678241870);
		this.panel7.Size = new System.Drawing.Size(1, 100);
		this.panel7.TabIndex = 21;
		this.lblTags.AutoSize = true;
		this.lblTags.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.lblTags.Location = new System.Drawing.Point(506, 34);
		this.lblTags.Name = StringResolver.DecodeString(678241859);
		this.lblTags.Size = new System.Drawing.Size(31, 13);
		this.lblTags.TabIndex = 20;
		this.lblTags.Text = StringResolver.DecodeString(678242226);
		this.textboxTags.Location = new System.Drawing.Point(558, 31);
		this.textboxTags.Name = StringResolver.DecodeString(678241872);
		this.textboxTags.Size = new System.Drawing.Size(178, 20);
		this.textboxTags.TabIndex = 10;
		this.textboxTags.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnInputKeyPress);
		this.linkSplit.AutoSize = true;
		this.linkSplit.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.linkSplit.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
		this.linkSplit.LinkColor = System.Drawing.Color.FromArgb(21, 66, 146);
		this.linkSplit.Location = new System.Drawing.Point(128, 88);
		this.linkSplit.Name = StringResolver.DecodeString(678241893);
		this.linkSplit.Size = new System.Drawing.Size(47, 13);
		this.linkSplit.TabIndex = 4;
		this.linkSplit.TabStop = true;
		this.linkSplit.Text = StringResolver.DecodeString(678241908);
		// Hidden until OnTypeChanged sees the split type selected.
		this.linkSplit.Visible = false;
		this.linkSplit.LinkClicked += new LinkLabelLinkClickedEventHandler(this.OnSplitLinkClicked);
		this.lblEntryDate.AutoSize = true;
		this.lblEntryDate.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.lblEntryDate.Location = new System.Drawing.Point(3, 9);
		this.lblEntryDate.Name = StringResolver.DecodeString(678238596);
		this.lblEntryDate.Size = new System.Drawing.Size(38, 13);
		this.lblEntryDate.TabIndex = 0;
		this.lblEntryDate.Text = StringResolver.DecodeString(678238617);
		this.dtpEntryDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
		this.dtpEntryDate.Location = new System.Drawing.Point(58, 5);
		this.dtpEntryDate.Name = StringResolver.DecodeString(678238638);
		this.dtpEntryDate.Size = new System.Drawing.Size(95, 20);
		this.dtpEntryDate.TabIndex = 0;
		this.dtpEntryDate.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnInputKeyPress);
		this.rbDebit.AutoSize = true;
		this.rbDebit.FlatStyle = System.Windows.Forms.FlatStyle.System;
		this.rbDebit.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.rbDebit.Location = new System.Drawing.Point(58, 59);
		this.rbDebit.Name = StringResolver.DecodeString(678238652);
		this.rbDebit.Size = new System.Drawing.Size(73, 18);
		this.rbDebit.TabIndex = 2;
		this.rbDebit.Text = StringResolver.DecodeString(678242403);
		// Both sign buttons refresh the amount label when toggled.
		this.rbDebit.CheckedChanged += new System.EventHandler(this.OnAmountChanged);
		this.rbDebit.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnInputKeyPress);
		this.rbCredit.AutoSize = true;
		// Credit starts checked, so under SplitInput GetAmount returns a positive amount until
		// debit is chosen.
		this.rbCredit.Checked = true;
		this.rbCredit.FlatStyle = System.Windows.Forms.FlatStyle.System;
		this.rbCredit.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.rbCredit.Location = new System.Drawing.Point(58, 33);
		this.rbCredit.Name = StringResolver.DecodeString(678238640);
		this.rbCredit.Size = new System.Drawing.Size(78, 18);
		this.rbCredit.TabIndex = 1;
		this.rbCredit.TabStop = true;
		this.rbCredit.Text = StringResolver.DecodeString(678242417);
		this.rbCredit.CheckedChanged += new System.EventHandler(this.OnAmountChanged);
		this.rbCredit.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnInputKeyPress);
		this.lblValue.AutoSize = true;
		this.lblValue.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.lblValue.Location = new System.Drawing.Point(199, 35);
		this.lblValue.Name = StringResolver.DecodeString(678238660);
		this.lblValue.Size = new System.Drawing.Size(58, 13);
		this.lblValue.TabIndex = 7;
		this.lblValue.Text = StringResolver.DecodeString(678238679);
		// AcceptsReturn keeps Enter in the box, where OnInputPreviewKeyDown decides whether it
		// saves.
		this.recipientBox.AcceptsReturn = true;
		this.recipientBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
		this.recipientBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
		this.recipientBox.Location = new System.Drawing.Point(286, 32);
		this.recipientBox.Name = StringResolver.DecodeString(678238695);
		this.recipientBox.Size = new System.Drawing.Size(184, 20);
		this.recipientBox.TabIndex = 6;
		this.recipientBox.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.OnInputPreviewKeyDown);
		this.purposeBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
		this.purposeBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
		this.purposeBox.Location = new System.Drawing.Point(286, 85);
		this.purposeBox.Name = StringResolver.DecodeString(678238706);
		this.purposeBox.Size = new System.Drawing.Size(184, 20);
		this.purposeBox.TabIndex = 8;
		this.purposeBox.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.OnInputPreviewKeyDown);
		this.lblCategory.AutoSize = true;
		this.lblCategory.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.lblCategory.Location = new System.Drawing.Point(199, 61);
		this.lblCategory.Name = StringResolver.DecodeString(678238464);
		this.lblCategory.Size = new System.Drawing.Size(52, 13);
		this.lblCategory.TabIndex = 9;
		this.lblCategory.Text = StringResolver.DecodeString(678242398);
		this.lblPurpose.AutoSize = true;
		this.lblPurpose.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.lblPurpose.Location = new System.Drawing.Point(199, 88);
		this.lblPurpose.Name = StringResolver.DecodeString(678238482);
		this.lblPurpose.Size = new System.Drawing.Size(40, 13);
		this.lblPurpose.TabIndex = 8;
		this.lblPurpose.Text = StringResolver.DecodeString(678242451);
		this.amountBox.Location = new System.Drawing.Point(58, 85);
		this.amountBox.Name = StringResolver.DecodeString(678238496);
		this.amountBox.Size = new System.Drawing.Size(64, 20);
		this.amountBox.TabIndex = 3;
		this.amountBox.Text = StringResolver.DecodeString(678242142);
		this.amountBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
		// Every change to the amount text refreshes the sign label through GetAmount.
		this.amountBox.TextChanged += new System.EventHandler(this.OnAmountChanged);
		this.amountBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnInputKeyPress);
		this.lblAmount.AutoSize = true;
		this.lblAmount.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.lblAmount.Location = new System.Drawing.Point(3, 88);
		this.lblAmount.Name = StringResolver.DecodeString(678238519);
		this.lblAmount.Size = new System.Drawing.Size(38, 13);
		this.lblAmount.TabIndex = 10;
		this.lblAmount.Text = StringResolver.DecodeString(678242482);
		this.categoryCombo.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
		this.categoryCombo.Location = new System.Drawing.Point(286, 58);
		this.categoryCombo.Name = StringResolver.DecodeString(678238534);
		this.categoryCombo.Size = new System.Drawing.Size(184, 21);
		this.categoryCombo.TabIndex = 7;
		// With the ChangeByCategory setting, selecting a category sets the sign buttons from its
		// type. Einnahme checks credit, and any other type checks debit.
		this.categoryCombo.SelectedIndexChanged += new System.EventHandler((_param1, _param2) =>
		{
			if (this.categoryCombo.SelectedItem != null && AppData.Settings.ChangeByCategory)
			{
				this.rbCredit.Checked = ((bralevoComboBoxItem)this.categoryCombo.SelectedItem).Type == bralevoComboBoxItem.ItemStatus.Einnahme;
				this.rbDebit.Checked = !(((bralevoComboBoxItem)this.categoryCombo.SelectedItem).Type == bralevoComboBoxItem.ItemStatus.Einnahme);
			}
		});
		this.categoryCombo.PreviewKeyDown += new PreviewKeyDownEventHandler(this.OnInputPreviewKeyDown);
		this.cboAccounts.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.cboAccounts.FormattingEnabled = true;
		// Same location and size as categoryCombo. OnTypeChanged shows exactly one of the two.
		this.cboAccounts.Location = new System.Drawing.Point(286, 58);
		this.cboAccounts.Name = StringResolver.DecodeString(678238545);
		this.cboAccounts.Size = new System.Drawing.Size(184, 21);
		this.cboAccounts.TabIndex = 11;
		// Hidden until the transfer type is chosen.
		this.cboAccounts.Visible = false;
		this.cboAccounts.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnInputKeyPress);
		this.panel5.BackColor = System.Drawing.Color.Silver;
		this.panel5.Location = new System.Drawing.Point(255, 5);
		this.panel5.Name = StringResolver.DecodeString(678238562);
		this.panel5.Size = new System.Drawing.Size(1, 100);
		this.panel5.TabIndex = 22;
		this.objectCostBox.Location = new System.Drawing.Point(84, 85);
		this.objectCostBox.Name = StringResolver.DecodeString(678238583);
		this.objectCostBox.Size = new System.Drawing.Size(88, 20);
		this.objectCostBox.TabIndex = 3;
		this.objectCostBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
		this.objectCostBox.KeyPress += new KeyPressEventHandler(this.OnInputKeyPress);
		this.lblCat.AutoSize = true;
		this.lblCat.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.lblCat.Location = new System.Drawing.Point(3, 9);
		this.lblCat.Name = StringResolver.DecodeString(678238341);
		this.lblCat.Size = new System.Drawing.Size(51, 13);
		this.lblCat.TabIndex = 10;
		this.lblCat.Text = StringResolver.DecodeString(678238357);
		this.objectValueBox.Location = new System.Drawing.Point(84, 33);
		this.objectValueBox.Name = StringResolver.DecodeString(678238372);
		this.objectValueBox.Size = new System.Drawing.Size(88, 20);
		this.objectValueBox.TabIndex = 1;
		this.objectValueBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
		this.objectValueBox.KeyPress += new KeyPressEventHandler(this.OnInputKeyPress);
		this.objectAmountBox.Location = new System.Drawing.Point(84, 59);
		this.objectAmountBox.Name = StringResolver.DecodeString(678238394);
		this.objectAmountBox.Size = new System.Drawing.Size(88, 20);
		this.objectAmountBox.TabIndex = 2;
		this.objectAmountBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
		this.objectAmountBox.KeyPress += new KeyPressEventHandler(this.OnInputKeyPress);
		this.lblObjectUseableValueUoM.AutoSize = true;
		this.lblObjectUseableValueUoM.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.lblObjectUseableValueUoM.Location = new System.Drawing.Point(3, 88);
		this.lblObjectUseableValueUoM.Name = StringResolver.DecodeString(678238408);
		this.lblObjectUseableValueUoM.Size = new System.Drawing.Size(30, 13);
		this.lblObjectUseableValueUoM.TabIndex = 13;
		this.lblObjectUseableValueUoM.Text = StringResolver.DecodeString(678238431);
		this.lblObjectUseableQuantityUoM.AutoSize = true;
		this.lblObjectUseableQuantityUoM.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.lblObjectUseableQuantityUoM.Location = new System.Drawing.Point(3, 62);
		this.lblObjectUseableQuantityUoM.Name = StringResolver.DecodeString(678238419);
		this.lblObjectUseableQuantityUoM.Size = new System.Drawing.Size(40, 13);
		this.lblObjectUseableQuantityUoM.TabIndex = 12;
		this.lblObjectUseableQuantityUoM.Text = StringResolver.DecodeString(678238434);
		this.objectCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.objectCombo.Location = new System.Drawing.Point(84, 6);
		this.objectCombo.Name = StringResolver.DecodeString(678238454);
		this.objectCombo.Size = new System.Drawing.Size(155, 21);
		this.objectCombo.TabIndex = 0;
		// Selection changes update the unit labels through OnObjectChanged.
		this.objectCombo.SelectedIndexChanged += new System.EventHandler(this.OnObjectChanged);
		this.lblObjectUnitOfMeasurement.AutoSize = true;
		this.lblObjectUnitOfMeasurement.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.lblObjectUnitOfMeasurement.Location = new System.Drawing.Point(3, 36);
		this.lblObjectUnitOfMeasurement.Name = StringResolver.DecodeString(678238214);
		this.lblObjectUnitOfMeasurement.Size = new System.Drawing.Size(35, 13);
		this.lblObjectUnitOfMeasurement.TabIndex = 11;
		this.lblObjectUnitOfMeasurement.Text = StringResolver.DecodeString(678238229);
		this.lblObjectHint.ForeColor = System.Drawing.Color.DimGray;
		this.lblObjectHint.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.lblObjectHint.Location = new System.Drawing.Point(277, 6);
		this.lblObjectHint.Name = StringResolver.DecodeString(678238249);
		this.lblObjectHint.Size = new System.Drawing.Size(471, 76);
		this.lblObjectHint.TabIndex = 15;
		this.lblObjectHint.Text = componentResourceManager.GetString(StringResolver.DecodeString(678238270));
		this.panel10.BackColor = System.Drawing.Color.Silver;
		this.panel10.Location = new System.Drawing.Point(255, 5);
		this.panel10.Name = StringResolver.DecodeString(678238280);
		this.panel10.Size = new System.Drawing.Size(1, 100);
		this.panel10.TabIndex = 22;
		this.panel9.BackColor = System.Drawing.Color.Silver;
		this.panel9.Location = new System.Drawing.Point(362, 5);
		this.panel9.Name = StringResolver.DecodeString(678238301);
		this.panel9.Size = new System.Drawing.Size(1, 100);
		this.panel9.TabIndex = 22;
		this.tbxObject.BackColor = System.Drawing.Color.FromArgb(227, 239, 255);
		this.tbxObject.BorderStyle = System.Windows.Forms.BorderStyle.None;
		this.tbxObject.Location = new System.Drawing.Point(110, 63);
		this.tbxObject.Name = StringResolver.DecodeString(678238290);
		// Read-only field; LoadEntry fills it with the stored formula.
		this.tbxObject.ReadOnly = true;
		this.tbxObject.Size = new System.Drawing.Size(121, 13);
		this.tbxObject.TabIndex = 13;
		this.tbxObject.TabStop = false;
		this.lblFormula.AutoSize = true;
		this.lblFormula.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.lblFormula.Location = new System.Drawing.Point(3, 63);
		this.lblFormula.Name = StringResolver.DecodeString(678238306);
		this.lblFormula.Size = new System.Drawing.Size(38, 13);
		this.lblFormula.TabIndex = 12;
		this.lblFormula.Text = StringResolver.DecodeString(678243220);
		this.lblNotes.AutoSize = true;
		this.lblNotes.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.lblNotes.Location = new System.Drawing.Point(387, 9);
		this.lblNotes.Name = StringResolver.DecodeString(678238327);
		this.lblNotes.Size = new System.Drawing.Size(73, 13);
		this.lblNotes.TabIndex = 11;
		this.lblNotes.Text = StringResolver.DecodeString(678239108);
		this.lblCeatedAtValue.AutoSize = true;
		this.lblCeatedAtValue.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.lblCeatedAtValue.Location = new System.Drawing.Point(107, 85);
		this.lblCeatedAtValue.Name = StringResolver.DecodeString(678239126);
		this.lblCeatedAtValue.Size = new System.Drawing.Size(10, 13);
		this.lblCeatedAtValue.TabIndex = 9;
		this.lblCeatedAtValue.Text = StringResolver.DecodeString(678247416);
		this.textboxNotes.Location = new System.Drawing.Point(466, 6);
		this.textboxNotes.Multiline = true;
		this.textboxNotes.Name = StringResolver.DecodeString(678239137);
		this.textboxNotes.Size = new System.Drawing.Size(270, 70);
		this.textboxNotes.TabIndex = 3;
		this.lblCeatedAt.AutoSize = true;
		this.lblCeatedAt.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.lblCeatedAt.Location = new System.Drawing.Point(3, 85);
		this.lblCeatedAt.Name = StringResolver.DecodeString(678239159);
		this.lblCeatedAt.Size = new System.Drawing.Size(55, 13);
		this.lblCeatedAt.TabIndex = 8;
		this.lblCeatedAt.Text = StringResolver.DecodeString(678242512);
		this.checkboxFavorite.AutoSize = true;
		this.checkboxFavorite.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.checkboxFavorite.Location = new System.Drawing.Point(280, 8);
		this.checkboxFavorite.Name = StringResolver.DecodeString(678239172);
		this.checkboxFavorite.Size = new System.Drawing.Size(58, 17);
		this.checkboxFavorite.TabIndex = 2;
		this.checkboxFavorite.Text = StringResolver.DecodeString(678245956);
		this.checkboxFavorite.UseVisualStyleBackColor = true;
		this.lblColor.AutoSize = true;
		this.lblColor.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.lblColor.Location = new System.Drawing.Point(3, 9);
		this.lblColor.Name = StringResolver.DecodeString(678239188);
		this.lblColor.Size = new System.Drawing.Size(80, 13);
		this.lblColor.TabIndex = 0;
		this.lblColor.Text = StringResolver.DecodeString(678239209);
		this.dtMvnt.Format = System.Windows.Forms.DateTimePickerFormat.Short;
		this.dtMvnt.Location = new System.Drawing.Point(110, 33);
		this.dtMvnt.Name = StringResolver.DecodeString(678239222);
		// ShowCheckBox lets the booking date be left unset. SaveEntry stores null while it is
		// unchecked.
		this.dtMvnt.ShowCheckBox = true;
		this.dtMvnt.Size = new System.Drawing.Size(121, 20);
		this.dtMvnt.TabIndex = 1;
		this.dtMvnt.KeyPress += new KeyPressEventHandler(this.OnInputKeyPress);
		// Owner-drawn so each color item shows its swatch through cmboEntryColor_DrawItem.
		this.cmboEntryColor.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
		this.cmboEntryColor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.cmboEntryColor.FormattingEnabled = true;
		this.cmboEntryColor.Location = new System.Drawing.Point(110, 6);
		this.cmboEntryColor.Name = StringResolver.DecodeString(678238977);
		this.cmboEntryColor.Size = new System.Drawing.Size(121, 21);
		this.cmboEntryColor.TabIndex = 0;
		this.cmboEntryColor.DrawItem += new DrawItemEventHandler(this.cmboEntryColor_DrawItem);
		this.cmboEntryColor.KeyPress += new KeyPressEventHandler(this.OnInputKeyPress);
		this.lblBookedAt.AutoSize = true;
		this.lblBookedAt.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.lblBookedAt.Location = new System.Drawing.Point(3, 37);
		this.lblBookedAt.Name = StringResolver.DecodeString(678238992);
		this.lblBookedAt.Size = new System.Drawing.Size(65, 13);
		this.lblBookedAt.TabIndex = 2;
		this.lblBookedAt.Text = StringResolver.DecodeString(678242503);
		this.panel4.Controls.Add(this.panel5);
		this.panel4.Controls.Add(this.lblCat);
		this.panel4.Controls.Add(this.objectCostBox);
		this.panel4.Controls.Add(this.lblObjectHint);
		this.panel4.Controls.Add(this.objectValueBox);
		this.panel4.Controls.Add(this.lblObjectUnitOfMeasurement);
		this.panel4.Controls.Add(this.objectAmountBox);
		this.panel4.Controls.Add(this.objectCombo);
		this.panel4.Controls.Add(this.lblObjectUseableValueUoM);
		this.panel4.Controls.Add(this.lblObjectUseableQuantityUoM);
		this.panel4.Location = new System.Drawing.Point(0, 31);
		this.panel4.Name = StringResolver.DecodeString(678239013);
		this.panel4.Size = new System.Drawing.Size(748, 124);
		this.panel4.TabIndex = 4;
		this.panel8.Controls.Add(this.panel10);
		this.panel8.Controls.Add(this.lblColor);
		this.panel8.Controls.Add(this.panel9);
		this.panel8.Controls.Add(this.tbxObject);
		this.panel8.Controls.Add(this.lblBookedAt);
		this.panel8.Controls.Add(this.lblFormula);
		this.panel8.Controls.Add(this.cmboEntryColor);
		this.panel8.Controls.Add(this.lblNotes);
		this.panel8.Controls.Add(this.dtMvnt);
		this.panel8.Controls.Add(this.lblCeatedAtValue);
		this.panel8.Controls.Add(this.checkboxFavorite);
		this.panel8.Controls.Add(this.textboxNotes);
		this.panel8.Controls.Add(this.lblCeatedAt);
		this.panel8.Location = new System.Drawing.Point(0, 161);
		this.panel8.Name = StringResolver.DecodeString(678239033);
		this.panel8.Size = new System.Drawing.Size(748, 124);
		this.panel8.TabIndex = 5;
		this.commandBar.Location = new System.Drawing.Point(322, 6);
		this.commandBar.Name = StringResolver.DecodeString(678239053);
		this.commandBar.Size = new System.Drawing.Size(202, 20);
		this.commandBar.TabIndex = 6;
		// The command bar's save and cancel buttons call Save and CancelEdit, and SetEditMode
		// switches its display between new and edit.
		this.commandBar.AddSaveClick(new System.EventHandler(this.OnSaveClick));
		this.commandBar.AddCancelClick(new System.EventHandler(this.OnCancelClick));
		this.tabMisc.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.tabMisc.Location = new System.Drawing.Point(198, 0);
		this.tabMisc.Margin = new System.Windows.Forms.Padding(0);
		this.tabMisc.Name = StringResolver.DecodeString(678239062);
		this.tabMisc.SetSelected(false);
		this.tabMisc.Size = new System.Drawing.Size(100, 28);
		this.tabMisc.TabIndex = 2;
		this.tabMisc.Text = StringResolver.DecodeString(678239076);
		this.tabMisc.UseVisualStyleBackColor = true;
		this.tabMisc.Click += new System.EventHandler(this.OnTabClick);
		this.tabObject.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.tabObject.Location = new System.Drawing.Point(99, 0);
		this.tabObject.Margin = new System.Windows.Forms.Padding(0);
		this.tabObject.Name = StringResolver.DecodeString(678239092);
		this.tabObject.SetSelected(false);
		this.tabObject.Size = new System.Drawing.Size(100, 28);
		this.tabObject.TabIndex = 1;
		this.tabObject.Text = StringResolver.DecodeString(678238858);
		this.tabObject.UseVisualStyleBackColor = true;
		this.tabObject.Click += new System.EventHandler(this.OnTabClick);
		this.tabEntry.ImeMode = System.Windows.Forms.ImeMode.NoControl;
		this.tabEntry.Location = new System.Drawing.Point(0, 0);
		this.tabEntry.Margin = new System.Windows.Forms.Padding(0);
		this.tabEntry.Name = StringResolver.DecodeString(678238870);
		this.tabEntry.SetSelected(false);
		this.tabEntry.Size = new System.Drawing.Size(100, 28);
		this.tabEntry.TabIndex = 0;
		this.tabEntry.Text = StringResolver.DecodeString(678238885);
		this.tabEntry.UseVisualStyleBackColor = true;
		this.tabEntry.Click += new System.EventHandler(this.OnTabClick);
		this.cmboObjects.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.Nothing;
		this.cmboObjects.DisplayStyleForCurrentCellOnly = true;
		this.cmboObjects.HeaderText = StringResolver.DecodeString(678238907);
		this.cmboObjects.Items.AddRange(new object[4]
		{
			StringResolver.DecodeString(678238922),
			StringResolver.DecodeString(678238941),
			StringResolver.DecodeString(678238929),
			StringResolver.DecodeString(678238949)
		});
		this.cmboObjects.Name = StringResolver.DecodeString(678238969);
		this.cmboObjects.Width = 78;
		this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		// Controls added first sit on top of the z-order. Where the panels overlap, panel3
		// therefore lies above panel8 and panel4 until OnTabClick hides it.
		this.Controls.Add(this.panel3);
		this.Controls.Add(this.panel8);
		this.Controls.Add(this.commandBar);
		this.Controls.Add(this.panel4);
		this.Controls.Add(this.tabMisc);
		this.Controls.Add(this.tabObject);
		this.Controls.Add(this.tabEntry);
		this.Margin = new System.Windows.Forms.Padding(0);
		this.Name = StringResolver.DecodeString(678238747);
		this.Size = new System.Drawing.Size(1130, 466);
		// Resizing invalidates the control so the painted frame is redrawn.
		this.Resize += new System.EventHandler(this.UserControlInternalEntryProperties_Resize);
		this.panel3.ResumeLayout(false);
		this.panel3.PerformLayout();
		this.panel2.ResumeLayout(false);
		this.panel2.PerformLayout();
		this.panel4.ResumeLayout(false);
		this.panel4.PerformLayout();
		this.panel8.ResumeLayout(false);
		this.panel8.PerformLayout();
		this.ResumeLayout(false);
	}
}
