/*
 * Bulk-edit dialog for booking entries. The list shows every row of the transactions table's
 * default view, and the panel below lets the user tick individual fields and write their values
 * into all selected rows at once. The constructor builds the controls and accepts pending data
 * changes, then configures the columns from stored column definitions and loads the entries and
 * categories. Each field checkbox enables its editor through UpdateEnabledState, and
 * ApplyToSelection writes only the values of enabled editors. Edits go straight into the shared
 * data rows; closing with OK accepts them, and any other dialog result rejects them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Windows.Forms;

using BinaryComponents.SuperList;
using BinaryComponents.SuperList.ColumnWidthScheme;
using BinaryComponents.SuperList.Sections;
using BinaryComponents.Utility;
using BinaryComponents.Utility.Collections;
using BinaryComponents.Utility.ObjectPool;
using BinaryComponents.WinFormsUtility;
using BinaryComponents.WinFormsUtility.Drawing;

namespace calraFen
{
    /// <summary>
    /// Bearbeiten-Dialog
    /// </summary>
    public sealed class EntryEditorForm : Form
    {
        /// <summary>
        /// Set to true by ApplyToSelection for each selected identifier it walks; nothing in this
        /// form clears it, so once an apply has run it stays true.
        /// </summary>
        public bool IsModified;

        private TextBox purposeEdit;
        private TextBox valueEdit;
        private Button okButton;
        private Button cancelButton;
        private Button applyButton;
        /// <summary>
        /// Built over entriesList right after InitializeComponent; its nested ColoredCellSection
        /// type is the cell type used for the color column.
        /// </summary>
        private SuperListCustomizer listCustomizer;
        private CheckBox recipientCheck;
        private CheckBox purposeCheck;
        private CheckBox dateCheck;
        private Panel editPanel;
        private DateTimePicker datePicker;
        private TextBox recipientEdit;
        private CheckBox valueCheck;
        private CheckBox categoryCheck;
        private System.ComponentModel.Container components;
        private CategoryComboBox categoryCombo;
        private Button refreshButton;
        /// <summary>
        /// Its items are Data.EntriesRow objects as added by LoadEntries; every column accessor and
        /// ApplyToSelection cast back to that type.
        /// </summary>
        private BinaryComponents.SuperList.ListControl entriesList;
        private CheckBox bookedAtCheck;
        private DateTimePicker bookedAtPicker;
        private CheckBox colorCheck;
        private CheckBox favoritCheck;
        private CheckBox favoritBox;
        private ComboBox colorCombo;
        private CollapsiblePanel2 listHeader;
        private CollapsiblePanel2 accountHeader;
        private CollapsiblePanel2 footerPanel;
        private CheckBox noteCheck;
        private TagTextBox noteEdit;
        private CheckBox recordCheck;
        private TextBox recordEdit;

        public EntryEditorForm()
        {
            InitializeComponent();

            listCustomizer = new SuperListCustomizer(entriesList);
            // Pending changes are accepted before any editing starts, so the Closing handler's
            // accept or reject concerns what happens while this dialog is open.
            AppData.AcceptAllChanges();

            // The current account's name is inserted into a localized format string for the top
            // header.
            accountHeader.Text = String.Format(ResourceStrings2.LocalizedText049(), AppData.GetCurrentAccount().Accountname);
            MessageDialogs.SetUpList(entriesList);
            // Called with null arguments so each editor starts in the same enabled state as its
            // checkbox, which is unchecked at this point.
            UpdateEnabledState(null, null);

            SetUpColumns();
            LoadEntries();
            LoadCategories();

            noteEdit.SetUpSuggestions();
            noteEdit.SetAutoCompleteSource(AppData.TagHints);

            // The workspace's items become the combo entries; DrawColorItem and ApplyToSelection
            // cast them to ColorItem.
            colorCombo.DataSource = AppData.Workspace;

            Icon = ResourceStrings2.LocalizedIcon009();
        }

        //----------------------------------------------------------------------
        private void LoadEntries()
        {
            // Clearing first lets this run again, as the hidden refresh button does.
            entriesList.Items.Clear();

            // Walking DefaultView keeps the view's current filter and sort order, and each view
            // row is unwrapped to its underlying EntriesRow before being added.
            foreach (DataRowView entry in AppData.Database.GetTransactionsTable().DefaultView)
                entriesList.Items.Add((Data.EntriesRow)entry.Row);
        }

        //----------------------------------------------------------------------
        private void LoadCategories()
        {
            // The combo's items are filled directly; ApplyToSelection later reads the ID of the
            // selected item.
            CategoryComboBox.FillCategories(categoryCombo.Items);
        }

        //----------------------------------------------------------------------
        private void SetUpColumns()
        {
            //---------- ListControl löschen
            entriesList.Columns.GroupedItems.Clear();
            // All three column collections are emptied so a rebuild starts with no leftover
            // grouping or visible columns.
            entriesList.Columns.VisibleItems.Clear();
            entriesList.Columns.Clear();

            //---------- Spalten einlesen und hinzufügen
            bool sorted = false;
            Column spalte = null;
            // The empty filter selects every definition row, and the sort string orders them
            // ascending by the display-order column, which gives the left-to-right order of the
            // list columns.
            foreach (DataRow row in AppData.Database.GetBalancesTable().Select(String.Empty, AppData.Database.GetBalancesTable().GetDisplayOrderColumn().ColumnName + " ASC"))
            {
                Data.ColumnsRow maske = (Data.ColumnsRow)row;
                string name = maske.Name;

                // The ID column is never shown.
                if (name != AppData.Database.GetTransactionsTable().GetIdColumn().ColumnName)
                {
                    // Each branch below attaches a raw accessor and, where the displayed text
                    // should differ from the raw value, a formatted accessor as well.
                    spalte = new Column(maske.Name, maske.Text, maske.Width, null);

                    if (maske.Align == "Right")
                        spalte.Alignment = Alignment.Right;

                    if (name == AppData.Database.GetTransactionsTable().GetDateColumn().ColumnName)
                    {
                        spalte.ColumnItemAccessor = entry => ((Data.EntriesRow)entry).Date;
                        spalte.ColumnItemFormattedAccessor = entry => ((Data.EntriesRow)entry).Date.ToShortDateString();
                    }
                    else if (name == AppData.Database.GetTransactionsTable().GetRecipientColumn().ColumnName)
                    {
                        spalte.ColumnItemAccessor = entry => ((Data.EntriesRow)entry).Recipient;
                    }
                    else if (name == AppData.Database.GetTransactionsTable().GetRecordColumn().ColumnName)
                    {
                        spalte.ColumnItemAccessor = entry => ((Data.EntriesRow)entry).Record;
                    }
                    else if (name == AppData.Database.GetTransactionsTable().GetPurposeColumn().ColumnName)
                    {
                        spalte.ColumnItemAccessor = entry => ((Data.EntriesRow)entry).Purpose;
                    }
                    else if (name == AppData.Database.GetTransactionsTable().GetCategoryColumn().ColumnName)
                    {
                        spalte.ColumnItemAccessor = entry => ((Data.EntriesRow)entry).CategoryNameWithParent();
                    }
                    else if (name == AppData.Database.GetTransactionsTable().GetBookedAtColumn().ColumnName)
                    {
                        // A missing booking date becomes DateTime.MinValue as the raw value and
                        // empty text, so unbooked entries show blank and compare lower than any
                        // real date.
                        spalte.ColumnItemAccessor = entry => ((Data.EntriesRow)entry).IsBookedAtNull() ? DateTime.MinValue : ((Data.EntriesRow)entry).BookedAt;
                        spalte.ColumnItemFormattedAccessor = entry => ((Data.EntriesRow)entry).IsBookedAtNull() ? string.Empty : ((Data.EntriesRow)entry).BookedAt.ToShortDateString();
                    }
                    else if (name == AppData.Database.GetTransactionsTable().GetCreatedAtColumn().ColumnName)
                    {
                        spalte.ColumnItemAccessor = entry => ((Data.EntriesRow)entry).IsCreatedAtNull() ? DateTime.MinValue : ((Data.EntriesRow)entry).CreatedAt;
                        // The creation time is shown as day, month, year, hours and minutes using
                        // a fixed custom pattern.
                        spalte.ColumnItemFormattedAccessor = entry => ((Data.EntriesRow)entry).IsCreatedAtNull() ? string.Empty : ((Data.EntriesRow)entry).CreatedAt.ToString(@"dd.MM.yyyy HH:mm");
                    }
                    else if (name == AppData.Database.GetTransactionsTable().GetObjectNameColumn().ColumnName)
                    {
                        spalte.ColumnItemAccessor = entry => ((Data.EntriesRow)entry).ObjectName;
                    }
                    else if (name == AppData.Database.GetTransactionsTable().GetObjectValueColumn().ColumnName)
                    {
                        spalte.ColumnItemAccessor = entry => ((Data.EntriesRow)entry).ObjectValue;
                        // Zero or negative object values display blank, while the raw value is
                        // still available; for example, 1234.5 shows as 1,234.50 with the N format
                        // in an en-US culture.
                        spalte.ColumnItemFormattedAccessor = entry => ((Data.EntriesRow)entry).ObjectValue <= 0 ? string.Empty : ((Data.EntriesRow)entry).ObjectValue.ToString(@"N");
                    }
                    else if (name == AppData.Database.GetTransactionsTable().GetObjectAmountColumn().ColumnName)
                    {
                        spalte.ColumnItemAccessor = entry => ((Data.EntriesRow)entry).ObjectAmount;
                        spalte.ColumnItemFormattedAccessor = entry => ((Data.EntriesRow)entry).ObjectAmount <= 0 ? string.Empty : ((Data.EntriesRow)entry).ObjectAmount.ToString(@"N");
                    }
                    else if (name == AppData.Database.GetTransactionsTable().GetObjectCostColumn().ColumnName)
                    {
                        spalte.ColumnItemAccessor = entry => ((Data.EntriesRow)entry).ObjectCost;
                        spalte.ColumnItemFormattedAccessor = entry => ((Data.EntriesRow)entry).ObjectCost <= 0 ? string.Empty : ((Data.EntriesRow)entry).ObjectCost.ToString(@"N");
                    }
                    else if (name == AppData.Database.GetTransactionsTable().GetDebitColumn().ColumnName)
                    {
                        // Null debit and credit amounts count as 0 and display blank.
                        spalte.ColumnItemAccessor = entry => ((Data.EntriesRow)entry).IsDebitNull() ? 0 : ((Data.EntriesRow)entry).Debit;
                        spalte.ColumnItemFormattedAccessor = entry => ((Data.EntriesRow)entry).IsDebitNull() ? string.Empty : ((Data.EntriesRow)entry).Debit.ToString(@"N");
                    }
                    else if (name == AppData.Database.GetTransactionsTable().GetCreditColumn().ColumnName)
                    {
                        spalte.ColumnItemAccessor = entry => ((Data.EntriesRow)entry).IsCreditNull() ? 0 : ((Data.EntriesRow)entry).Credit;
                        spalte.ColumnItemFormattedAccessor = entry => ((Data.EntriesRow)entry).IsCreditNull() ? string.Empty : ((Data.EntriesRow)entry).Credit.ToString(@"N");
                    }
                    else if (name == AppData.Database.GetTransactionsTable().GetValueColumn().ColumnName)
                    {
                        spalte.ColumnItemAccessor = entry => ((Data.EntriesRow)entry).IsValueNull() ? 0 : ((Data.EntriesRow)entry).Value;
                        // A null value counts as 0 but displays "-", unlike debit and credit,
                        // which display blank.
                        spalte.ColumnItemFormattedAccessor = entry => ((Data.EntriesRow)entry).IsValueNull() ? @"-" : ((Data.EntriesRow)entry).Value.ToString(@"N");
                    }
                    else if(name == AppData.Database.GetTransactionsTable().GetColorColumn().ColumnName)
                    {
                        spalte.ColumnItemAccessor = entry => ((Data.EntriesRow)entry).IsColorNull() ? 0 : ((Data.EntriesRow)entry).Color;
                        // The color is stored as an ARGB integer; the text comes from the
                        // workspace lookup, and the cell background comes from the same integer,
                        // with Color.Empty for uncolored rows.
                        spalte.ColumnItemFormattedAccessor = entry => ((Data.EntriesRow)entry).IsColorNull() ? string.Empty : AppData.Workspace.FindColor(((Data.EntriesRow)entry).Color).ToString();
                        spalte.ColumnItemBackgroundColorAccessor = entry => { if(!((Data.EntriesRow)entry).IsColorNull()) return Color.FromArgb(((Data.EntriesRow)entry).Color); else return Color.Empty; };
                        spalte.CellType = typeof(SuperListCustomizer.ColoredCellSection);
                    }
                    else if (name == @"Note")
                    {
                        spalte.ColumnItemAccessor = entry => ((Data.EntriesRow)entry).Tags();
                    }
                    else
                    {
                        // A definition with an unrecognised name yields no column.
                        spalte = null;
                    }

                    if (spalte != null)
                        entriesList.Columns.Add(spalte);
                }
            }

            // The favorite column is always appended after the stored definitions with a fixed
            // width of 50; a null flag counts the same as false when choosing between the two
            // localized texts.
            spalte = new Column(AppData.Database.GetTransactionsTable().GetFavoritColumn().ColumnName, ResourceStrings2.LocalizedText077(), 50, null);
            spalte.ColumnItemAccessor = entry => ((Data.EntriesRow)entry).IsFavoritNull() || !((Data.EntriesRow)entry).Favorit ? ResourceStrings2.LocalizedText115() : ResourceStrings2.LocalizedText249();
            entriesList.Columns.Add(spalte);

            // sorted is never set to true in this method, so the first column is always sorted
            // ascending; because the favorite column is always added, Columns[0] exists even when
            // there are no stored definitions.
            if (!sorted)
                entriesList.Columns[0].SortOrder = SortOrder.Ascending;
        }

        //----------------------------------------------------------------------
        private void UpdateEnabledState(object obj, EventArgs ea)
        {
            // Each editor is enabled exactly when its checkbox is ticked. ApplyToSelection tests
            // the editors' Enabled state, not the checkboxes, so this method decides which fields
            // get written.
            datePicker.Enabled = this.dateCheck.Checked;
            valueEdit.Enabled = this.valueCheck.Checked;
            recipientEdit.Enabled = this.recipientCheck.Checked;
            recordEdit.Enabled = this.recordCheck.Checked;
            categoryCombo.Enabled = this.categoryCheck.Checked;
            purposeEdit.Enabled = this.purposeCheck.Checked;
            bookedAtPicker.Enabled = this.bookedAtCheck.Checked;
            colorCombo.Enabled = this.colorCheck.Checked;
            favoritBox.Enabled = this.favoritCheck.Checked;

            noteEdit.Enabled = noteCheck.Checked;

            foreach (Control control in editPanel.Controls)
                if (control is CheckBox)
                    applyButton.Enabled |= ((control as CheckBox).Enabled &&
                        (control as CheckBox).Checked);
        }

        //----------------------------------------------------------------------
        private void ApplyToSelection(object obj, EventArgs ea)
        {
            // With nothing selected, only a message is shown and no row changes.
            if (entriesList.SelectedItems.Count > 0)
            {
                decimal value = 0;
                if (valueEdit.Enabled)
                {
                    try
                    {
                        // Parsing happens once, before the loop, so bad input aborts the whole
                        // apply before any row is touched.
                        value = AppData.ParseAmount(valueEdit.Text);
                    }
                    catch
                    {
                        MessageDialogs.ShowMessage(ResourceStrings2.LocalizedText060(), ResourceStrings2.LocalizedText244());
                        return;
                    }

                    // A zero amount is refused because 0 also means "no value to write": when the
                    // value editor is disabled, value stays 0 and the Value assignment below is
                    // skipped.
                    if (value == 0)
                    {
                        MessageDialogs.ShowMessage(ResourceStrings2.LocalizedText060(), ResourceStrings2.LocalizedText244());
                        return;
                    }
                }

                foreach (RowIdentifier id in entriesList.SelectedItems)
                {
                    // Only identifiers without a LastColumn are edited, with Items[0] taken as the
                    // entry row; the others still set IsModified.
                    if (null == id.LastColumn)
                    {
                        Data.EntriesRow entry = (Data.EntriesRow)id.Items[0];
                        if (entry != null)
                        {
                            // Entries of type "Start" keep their value even when a new amount is
                            // applied.
                            if ((value != 0) && (entry.Type != @"Start"))
                                entry.Value = value;

                            // Only the date part of the picker is stored, whereas the booked-at
                            // assignment below stores the picker's full value, including its time.
                            if (datePicker.Enabled)
                                entry.Date = datePicker.Value.Date;

                            if (recipientEdit.Enabled)
                                entry.Recipient = recipientEdit.Text;

                            if (recordEdit.Enabled)
                                entry.Record = this.recordEdit.Text;

                            // Category changes apply only to entries with an empty Type; with no
                            // combo selection, the category is cleared rather than left unchanged.
                            if (this.categoryCombo.Enabled && entry.Type == string.Empty)
                            {
                                if (categoryCombo.SelectedItem != null)
                                    entry.CategoryID = (categoryCombo.SelectedItem as bralevoComboBoxItem).ID;
                                else
                                    entry.SetCategoryIDNull();
                            }

                            if (purposeEdit.Enabled)
                                entry.Purpose = purposeEdit.Text;

                            if (bookedAtPicker.Enabled)
                                entry.BookedAt = bookedAtPicker.Value;

                            // The color is stored as the ARGB integer of the selected ColorItem,
                            // the same form the color column reads back.
                            if (colorCombo.Enabled)
                                entry.Color = (colorCombo.SelectedItem as ColorItem).GetColor().ToArgb();

                            if (favoritBox.Enabled)
                                entry.Favorit = favoritBox.Checked;

                            if (noteEdit.Enabled)
                            {
                                // Existing tags are deleted first and then one tag row is added
                                // per token, so the note replaces the tags instead of merging
                                // them; an empty tag collection leaves the entry with no tags.
                                foreach (Data.TagsRow tag in entry.GetTagsRows())
                                    tag.Delete();

                                foreach (string token in noteEdit.GetTagCollection())
                                {
                                    // New tag rows are created and added through the table
                                    // returned by GetReportsTable and are linked to the entry by
                                    // EntryID.
                                    Data.TagsRow tag = AppData.Database.GetReportsTable().NewTagsRow();
                                    tag.EntryID = entry.ID;
                                    tag.TagName = token;
                                    AppData.Database.GetReportsTable().AddTagsRow(tag);
                                }
                            }
                        }
                    }

                    IsModified = true;
                }

                // The rows were changed in place, so the list is resynchronised and its section
                // invalidated to repaint the new values.
                entriesList.Items.SynchroniseWithUINow();
                entriesList.ListSection.Invalidate();
            }
            else
            {
                MessageDialogs.ShowMessage(ResourceStrings2.LocalizedText225(), ResourceStrings2.LocalizedText104());
            }
        }

        //----------------------------------------------------------------------
        private void DrawColorItem(object obj, DrawItemEventArgs ea)
        {
            // Background and focus are drawn before the index check, so a call with index -1,
            // where there is no item, still gets a proper background.
            ea.DrawBackground();
            ea.DrawFocusRectangle();

            if (ea.Index < 0)
            {
                return;
            }

            Color rectColor = ((ColorItem)colorCombo.Items[ea.Index]).GetColor();
            Color textColor = SystemColors.WindowText;
            // The disabled state grays both the swatch and the text; selection only switches the
            // text to the highlight color, and the swatch keeps its color.
            if ((ea.State & DrawItemState.Disabled) == DrawItemState.Disabled)
            {
                rectColor = SystemColors.GrayText;
                textColor = SystemColors.GrayText;
            }

            // The swatch is a 10-by-10 square inset 2 pixels from the top-left corner of the
            // bounds, and the label starts 12 pixels to the right of the bounds' left edge.
            ea.Graphics.FillRectangle(new SolidBrush(rectColor), new Rectangle(ea.Bounds.X + 2, ea.Bounds.Y + 2, 10, 10));
            // Concatenating with a string uses ColorItem's ToString for the label.
            ea.Graphics.DrawString(@"" + ((ColorItem)colorCombo.Items[ea.Index]), colorCombo.Font,
                new SolidBrush((ea.State & DrawItemState.Selected) == DrawItemState.Selected ? SystemColors.HighlightText : textColor), ea.Bounds.X + 12, ea.Bounds.Y);
        }

        //----------------------------------------------------------------------
        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only on explicit disposal, not during
            // finalization.
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        //----------------------------------------------------------------------
        private void InitializeComponent()
        {
            SectionFactory sekf = new SectionFactory();

            purposeEdit = new TextBox();
            valueEdit = new TextBox();
            okButton = new Button();
            cancelButton = new Button();
            applyButton = new Button();
            datePicker = new DateTimePicker();
            recipientEdit = new TextBox();
            valueCheck = new CheckBox();
            recipientCheck = new CheckBox();
            purposeCheck = new CheckBox();
            dateCheck = new CheckBox();
            categoryCheck = new CheckBox();
            editPanel = new Panel();
            recordCheck = new CheckBox();
            recordEdit = new TextBox();
            noteCheck = new CheckBox();
            noteEdit = new TagTextBox();
            colorCombo = new ComboBox();
            colorCheck = new CheckBox();
            favoritCheck = new CheckBox();
            favoritBox = new CheckBox();
            bookedAtCheck = new CheckBox();
            bookedAtPicker = new DateTimePicker();
            categoryCombo = new CategoryComboBox();
            refreshButton = new Button();
            entriesList = new BinaryComponents.SuperList.ListControl();
            footerPanel = new CollapsiblePanel2();
            listHeader = new CollapsiblePanel2();
            accountHeader = new CollapsiblePanel2();
            editPanel.SuspendLayout();
            SuspendLayout();
            // 
            // purposeEdit
            // 
            purposeEdit.Location = new System.Drawing.Point(116, 56);
            purposeEdit.Name = "purposeEdit";
            purposeEdit.Size = new System.Drawing.Size(186, 20);
            purposeEdit.TabIndex = 5;
            // 
            // valueEdit
            // 
            valueEdit.Location = new System.Drawing.Point(426, 5);
            valueEdit.Name = "valueEdit";
            valueEdit.Size = new System.Drawing.Size(80, 20);
            valueEdit.TabIndex = 11;
            valueEdit.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // okButton
            // 
            okButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            okButton.Location = new System.Drawing.Point(467, 402);
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(75, 23);
            okButton.TabIndex = 5;
            okButton.Text = "&OK";
            // 
            // cancelButton
            // 
            cancelButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            cancelButton.Location = new System.Drawing.Point(548, 402);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.TabIndex = 6;
            cancelButton.Text = "&Abbrechen";
            // 
            // applyButton
            // 
            applyButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            applyButton.Location = new System.Drawing.Point(524, 107);
            applyButton.Name = "applyButton";
            applyButton.Size = new System.Drawing.Size(88, 23);
            applyButton.TabIndex = 20;
            applyButton.Text = "Auf Auswahl anwenden";
            applyButton.Click += new System.EventHandler(ApplyToSelection);
            // 
            // datePicker
            // 
            datePicker.Format = DateTimePickerFormat.Short;
            datePicker.Location = new System.Drawing.Point(116, 4);
            datePicker.Name = "datePicker";
            datePicker.Size = new System.Drawing.Size(80, 20);
            datePicker.TabIndex = 1;
            // 
            // recipientEdit
            // 
            recipientEdit.Location = new System.Drawing.Point(116, 30);
            recipientEdit.Name = "recipientEdit";
            recipientEdit.Size = new System.Drawing.Size(186, 20);
            recipientEdit.TabIndex = 3;
            // 
            // valueCheck
            // 
            valueCheck.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            valueCheck.Location = new System.Drawing.Point(318, 3);
            valueCheck.Name = "valueCheck";
            valueCheck.Size = new System.Drawing.Size(99, 24);
            valueCheck.TabIndex = 10;
            valueCheck.Text = "&Wert:";
            valueCheck.CheckedChanged += new System.EventHandler(UpdateEnabledState);
            // 
            // recipientCheck
            // 
            recipientCheck.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            recipientCheck.Location = new System.Drawing.Point(4, 28);
            recipientCheck.Name = "recipientCheck";
            recipientCheck.Size = new System.Drawing.Size(104, 24);
            recipientCheck.TabIndex = 2;
            recipientCheck.Text = "&Empfänger:";
            recipientCheck.CheckedChanged += new System.EventHandler(UpdateEnabledState);
            // 
            // purposeCheck
            // 
            purposeCheck.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            purposeCheck.Location = new System.Drawing.Point(4, 54);
            purposeCheck.Name = "purposeCheck";
            purposeCheck.Size = new System.Drawing.Size(104, 24);
            purposeCheck.TabIndex = 4;
            purposeCheck.Text = "&Zweck:";
            purposeCheck.CheckedChanged += new System.EventHandler(UpdateEnabledState);
            // 
            // dateCheck
            // 
            dateCheck.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            dateCheck.Location = new System.Drawing.Point(4, 3);
            dateCheck.Name = "dateCheck";
            dateCheck.Size = new System.Drawing.Size(104, 24);
            dateCheck.TabIndex = 0;
            dateCheck.Text = "&Datum:";
            dateCheck.CheckedChanged += new System.EventHandler(UpdateEnabledState);
            // 
            // categoryCheck
            // 
            categoryCheck.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            categoryCheck.Location = new System.Drawing.Point(4, 80);
            categoryCheck.Name = "categoryCheck";
            categoryCheck.Size = new System.Drawing.Size(104, 24);
            categoryCheck.TabIndex = 6;
            categoryCheck.Text = "&Kategorie:";
            categoryCheck.CheckedChanged += new System.EventHandler(UpdateEnabledState);
            // 
            // editPanel
            // 
            editPanel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            editPanel.Controls.Add(this.recordCheck);
            editPanel.Controls.Add(this.recordEdit);
            editPanel.Controls.Add(this.noteCheck);
            editPanel.Controls.Add(this.noteEdit);
            editPanel.Controls.Add(this.colorCombo);
            editPanel.Controls.Add(this.colorCheck);
            editPanel.Controls.Add(this.favoritCheck);
            editPanel.Controls.Add(this.favoritBox);
            editPanel.Controls.Add(this.bookedAtCheck);
            editPanel.Controls.Add(this.bookedAtPicker);
            editPanel.Controls.Add(this.categoryCombo);
            editPanel.Controls.Add(this.applyButton);
            editPanel.Controls.Add(this.recipientCheck);
            editPanel.Controls.Add(this.dateCheck);
            editPanel.Controls.Add(this.datePicker);
            editPanel.Controls.Add(this.valueEdit);
            editPanel.Controls.Add(this.recipientEdit);
            editPanel.Controls.Add(this.purposeCheck);
            editPanel.Controls.Add(this.valueCheck);
            editPanel.Controls.Add(this.purposeEdit);
            editPanel.Controls.Add(this.categoryCheck);
            editPanel.Location = new System.Drawing.Point(8, 243);
            editPanel.Name = "editPanel";
            editPanel.Size = new System.Drawing.Size(615, 140);
            editPanel.TabIndex = 3;
            // 
            // recordCheck
            // 
            recordCheck.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            recordCheck.Location = new System.Drawing.Point(318, 28);
            recordCheck.Name = "recordCheck";
            recordCheck.Size = new System.Drawing.Size(99, 24);
            recordCheck.TabIndex = 12;
            recordCheck.Text = "&Belegnummer:";
            recordCheck.CheckedChanged += new System.EventHandler(UpdateEnabledState);
            // 
            // recordEdit
            // 
            recordEdit.Location = new System.Drawing.Point(426, 30);
            recordEdit.Name = "recordEdit";
            recordEdit.Size = new System.Drawing.Size(186, 20);
            recordEdit.TabIndex = 13;
            // 
            // noteCheck
            // 
            noteCheck.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            noteCheck.Location = new System.Drawing.Point(4, 107);
            noteCheck.Name = "noteCheck";
            noteCheck.Size = new System.Drawing.Size(104, 24);
            noteCheck.TabIndex = 8;
            noteCheck.Text = "&Notiz:";
            noteCheck.CheckedChanged += new System.EventHandler(UpdateEnabledState);
            // 
            // noteEdit
            // 
            noteEdit.Location = new System.Drawing.Point(116, 109);
            noteEdit.Name = "noteEdit";
            noteEdit.Size = new System.Drawing.Size(186, 20);
            noteEdit.TabIndex = 9;
            // 
            // colorCombo
            // 
            colorCombo.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            colorCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            colorCombo.FormattingEnabled = true;
            colorCombo.Location = new System.Drawing.Point(426, 82);
            colorCombo.Name = "colorCombo";
            colorCombo.Size = new System.Drawing.Size(111, 21);
            colorCombo.TabIndex = 17;
            colorCombo.DrawItem += new DrawItemEventHandler(DrawColorItem);
            // 
            // colorCheck
            // 
            colorCheck.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            colorCheck.Location = new System.Drawing.Point(318, 80);
            colorCheck.Name = "colorCheck";
            colorCheck.Size = new System.Drawing.Size(99, 24);
            colorCheck.TabIndex = 16;
            colorCheck.Text = "&Farbe:";
            colorCheck.CheckedChanged += new System.EventHandler(UpdateEnabledState);
            // 
            // favoritCheck
            // 
            favoritCheck.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            favoritCheck.Location = new System.Drawing.Point(318, 106);
            favoritCheck.Name = "favoritCheck";
            favoritCheck.Size = new System.Drawing.Size(99, 24);
            favoritCheck.TabIndex = 18;
            favoritCheck.Text = "&Favorit";
            favoritCheck.CheckedChanged += new System.EventHandler(UpdateEnabledState);
            // 
            // favoritBox
            // 
            favoritBox.AutoSize = true;
            favoritBox.Location = new System.Drawing.Point(426, 110);
            favoritBox.Name = "favoritBox";
            favoritBox.Size = new System.Drawing.Size(58, 17);
            favoritBox.TabIndex = 19;
            favoritBox.Text = "&Favorit";
            favoritBox.UseVisualStyleBackColor = true;
            // 
            // bookedAtCheck
            // 
            bookedAtCheck.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            bookedAtCheck.Location = new System.Drawing.Point(318, 54);
            bookedAtCheck.Name = "bookedAtCheck";
            bookedAtCheck.Size = new System.Drawing.Size(99, 24);
            bookedAtCheck.TabIndex = 14;
            bookedAtCheck.Text = "&Gebucht am:";
            bookedAtCheck.CheckedChanged += new System.EventHandler(UpdateEnabledState);
            // 
            // bookedAtPicker
            // 
            bookedAtPicker.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            bookedAtPicker.Location = new System.Drawing.Point(426, 55);
            bookedAtPicker.Name = "bookedAtPicker";
            bookedAtPicker.Size = new System.Drawing.Size(80, 20);
            bookedAtPicker.TabIndex = 15;
            // 
            // categoryCombo
            // 
            categoryCombo.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            categoryCombo.FormattingEnabled = true;
            categoryCombo.Location = new System.Drawing.Point(116, 82);
            categoryCombo.Name = "categoryCombo";
            categoryCombo.Size = new System.Drawing.Size(186, 21);
            categoryCombo.TabIndex = 7;
            // 
            // refreshButton
            // 
            refreshButton.Location = new System.Drawing.Point(532, 12);
            refreshButton.Name = "refreshButton";
            refreshButton.Size = new System.Drawing.Size(88, 24);
            refreshButton.TabIndex = 2;
            refreshButton.Text = "Aktualisieren";
            refreshButton.Visible = false;
            refreshButton.Click += new System.EventHandler((object e, System.EventArgs a) => {
                LoadEntries();
            });
            // 
            // entriesList
            // 
            entriesList.AllowDrop = true;
            entriesList.AllowRowDragDrop = false;
            entriesList.AllowSorting = true;
            entriesList.AlternatingRowColor = System.Drawing.Color.Empty;
            entriesList.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right)));
            entriesList.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            entriesList.FocusedItem = null;
            entriesList.GroupSectionFont = null;
            entriesList.GroupSectionForeColor = System.Drawing.SystemColors.WindowText;
            entriesList.GroupSectionTextPlural = @"ExtendedListView_MehrereGruppierungsinformationen";
            entriesList.GroupSectionTextSingular = @"ExtendedListView_EineGruppierungsinformation";
            entriesList.GroupSectionVerticalAlignment = BinaryComponents.WinFormsUtility.Drawing.GdiPlusEx.VAlignment.Top;
            entriesList.IndentColor = System.Drawing.Color.LightGoldenrodYellow;
            entriesList.Location = new System.Drawing.Point(8, 31);
            entriesList.MultiSelect = true;
            entriesList.Name = "entriesList";
            entriesList.SectionFactory = sekf;
            entriesList.SeparatorColor = System.Drawing.Color.FromArgb(((int)(((byte)(123)))), ((int)(((byte)(164)))), ((int)(((byte)(224)))));
            entriesList.ShowCustomizeSection = false;
            entriesList.ShowHeaderSection = true;
            entriesList.Size = new System.Drawing.Size(615, 187);
            entriesList.TabIndex = 1;
            // 
            // footerPanel
            // 
            footerPanel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right)));
            footerPanel.SetExpandable(false);
            footerPanel.Location = new System.Drawing.Point(8, 389);
            footerPanel.Name = ("footerPanel");
            footerPanel.Size = new System.Drawing.Size(615, 13);
            footerPanel.TabIndex = 4;
            footerPanel.Text = null;
            // 
            // listHeader
            // 
            listHeader.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right)));
            listHeader.SetExpandable(false);
            listHeader.Location = new System.Drawing.Point(8, 224);
            listHeader.Name = ("listHeader");
            listHeader.Size = new System.Drawing.Size(615, 13);
            listHeader.TabIndex = 2;
            listHeader.Text = ("Gewählte Buchungen ändern");
            // 
            // accountHeader
            // 
            accountHeader.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)));
            accountHeader.SetExpandable(false);
            accountHeader.Location = new System.Drawing.Point(8, 12);
            accountHeader.Name = ("accountHeader");
            accountHeader.Size = new System.Drawing.Size(615, 13);
            accountHeader.TabIndex = 0;
            accountHeader.Text = ("box_EintrageGroupBox");
            // 
            // EntryEditorForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(635, 437);
            this.Controls.Add(this.footerPanel);
            this.Controls.Add(this.listHeader);
            this.Controls.Add(this.accountHeader);
            this.Controls.Add(this.entriesList);
            this.Controls.Add(this.refreshButton);
            this.Controls.Add(this.editPanel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.MinimumSize = new System.Drawing.Size(640, 424);
            this.Name = "EntryEditorForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Eintrag bearbeiten";
            this.Closing += new CancelEventHandler((object e, CancelEventArgs a) => {
                if (DialogResult == System.Windows.Forms.DialogResult.OK)
                    AppData.AcceptAllChanges();
                else
                    AppData.RejectAllChanges();
            });
            editPanel.ResumeLayout(false);
            editPanel.PerformLayout();
            ResumeLayout(false);
        }
    }
}
