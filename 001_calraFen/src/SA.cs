/*
 * Provides several Windows Forms pieces that share the application's data set through
 * AppData.Database: a category editor, a favourites list panel, a budget bar chart renderer, a
 * flat-painted tab control and a few small helpers. The category editor works on the categories
 * table through a list, a set of detail fields and three buttons. It records which accounts lose
 * categories so the caller can mark them dirty later. The favourites panel builds one link panel
 * per flagged entry and reports clicks and emptiness through two events. The chart draws each
 * item's progress toward its limit as a horizontal bar, with a vertical line at today's date
 * clamped into the chart's range.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using calraFen;

/// <summary>
/// Selection in listBox1 drives everything else: OnListSelectionChanged calls ShowSelectedCategory
/// to copy the row into the fields, and UpdateButtons enables delete and save only while an item is
/// selected. Add, delete and save edit the data set directly and set hasChanges.
/// </summary>
public sealed class CategoryEditor : UserControl
{
	private ListBox listBox1;

	private Button button1;

	private Button button2;

	private IContainer components;

	private CategoryComboBox comboBox;

	private CollapsiblePanel2 formHeader1;

	private CheckBox checkBox1;

	private TextBox textBox1;

	private RadioButton radioButton1;

	private RadioButton radioButton2;

	private Label label4;

	private Button button3;

	private NumericUpDown numericUpDown1;

	private Label label6;

	/// <summary>
	/// Set to true by add, delete and save; nothing in this control sets it back to false.
	/// </summary>
	internal bool hasChanges;

	/// <summary>
	/// Filled by OnDeleteClick with one ID per entry or split entry of each deleted category, so
	/// the same account can appear many times; read by ApplyDeletions.
	/// </summary>
	private List<Guid> affectedAccounts = new List<Guid>();

	public CategoryEditor()
	{
		this.InitializeComponent();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Builds and lays out the child controls from localized resources. The inline handler on
	/// button1 adds a category with a localized default name, then reloads the list with that new
	/// ID so it ends up selected. radioButton2, which ShowSelectedCategory and OnSaveClick treat as
	/// the income option, starts checked. numericUpDown1 takes two decimal places up to 9,999,999.
	/// </summary>
	private void InitializeComponent()
	{
		ComponentResourceManager resources = new ComponentResourceManager(typeof(CategoryEditor));
		Label label = new Label();
		this.button1 = new Button();
		this.button2 = new Button();
		this.listBox1 = new ListBox();
		this.formHeader1 = new CollapsiblePanel2();
		this.checkBox1 = new CheckBox();
		this.textBox1 = new TextBox();
		this.radioButton1 = new RadioButton();
		this.radioButton2 = new RadioButton();
		this.label4 = new Label();
		this.button3 = new Button();
		this.numericUpDown1 = new NumericUpDown();
		this.label6 = new Label();
		this.comboBox = new CategoryComboBox();
		((ISupportInitialize)this.numericUpDown1).BeginInit();
		this.SuspendLayout();
		resources.ApplyResources(label, "label1");
		label.Name = "label1";
		resources.ApplyResources(this.button1, "button1");
		this.button1.Name = "button1";
		this.button1.Click += new EventHandler(delegate(object sender, EventArgs e)
		{
			Data.CategoriesRow categoriesRow = AppData.Database.GetEntriesTable().NewCategoriesRow();
			categoriesRow.Name = ResourceStrings2.LocalizedText112();
			AppData.Database.GetEntriesTable().AddCategoriesRow(categoriesRow);
			this.ReloadList(categoriesRow.ID);
			this.hasChanges = true;
		});
		resources.ApplyResources(this.button2, "button2");
		this.button2.Name = "button2";
		this.button2.Click += new EventHandler(this.OnDeleteClick);
		this.listBox1.DrawMode = DrawMode.OwnerDrawFixed;
		resources.ApplyResources(this.listBox1, "listBox1");
		this.listBox1.Name = "listBox1";
		this.listBox1.DrawItem += new DrawItemEventHandler(this.OnListDrawItem);
		this.listBox1.SelectedIndexChanged += new EventHandler(this.OnListSelectionChanged);
		resources.ApplyResources(this.formHeader1, "formHeader1");
		this.formHeader1.SetExpandable(false);
		this.formHeader1.Name = "formHeader1";
		resources.ApplyResources(this.checkBox1, "checkBox1");
		this.checkBox1.Name = "checkBox1";
		this.checkBox1.CheckedChanged += new EventHandler(this.OnParentCheckedChanged);
		resources.ApplyResources(this.textBox1, "textBox1");
		this.textBox1.Name = "textBox1";
		resources.ApplyResources(this.radioButton1, "radioButton1");
		this.radioButton1.Name = "radioButton1";
		resources.ApplyResources(this.radioButton2, "radioButton2");
		this.radioButton2.Checked = true;
		this.radioButton2.Name = "radioButton2";
		this.radioButton2.TabStop = true;
		resources.ApplyResources(this.label4, "label4");
		this.label4.Name = "label4";
		resources.ApplyResources(this.button3, "button3");
		this.button3.Name = "button3";
		this.button3.UseVisualStyleBackColor = true;
		this.button3.Click += new EventHandler(this.OnSaveClick);
		this.numericUpDown1.DecimalPlaces = 2;
		resources.ApplyResources(this.numericUpDown1, "numericUpDown1");
		this.numericUpDown1.Maximum = new decimal(new int[] { 9999999, 0, 0, 0 });
		this.numericUpDown1.Name = "numericUpDown1";
		resources.ApplyResources(this.label6, "label6");
		this.label6.Name = "label6";
		this.comboBox.DrawMode = DrawMode.OwnerDrawFixed;
		this.comboBox.FormattingEnabled = true;
		resources.ApplyResources(this.comboBox, "comboBox");
		this.comboBox.Name = "comboBox";
		this.Controls.Add(this.label6);
		this.Controls.Add(this.numericUpDown1);
		this.Controls.Add(this.button3);
		this.Controls.Add(this.comboBox);
		this.Controls.Add(this.formHeader1);
		this.Controls.Add(this.checkBox1);
		this.Controls.Add(this.textBox1);
		this.Controls.Add(this.radioButton1);
		this.Controls.Add(this.radioButton2);
		this.Controls.Add(this.label4);
		this.Controls.Add(label);
		this.Controls.Add(this.listBox1);
		this.Controls.Add(this.button2);
		this.Controls.Add(this.button1);
		this.Name = "CategoryEditView";
		resources.ApplyResources(this, "$this");
		((ISupportInitialize)this.numericUpDown1).EndInit();
		this.ResumeLayout(false);
		this.PerformLayout();
	}

	internal void LoadCategories()
	{
		// A freshly generated Guid matches no item, so the list is rebuilt with nothing selected
		// and the detail fields stay empty.
		this.ReloadList(Guid.NewGuid());
		// Fills the parent-category choices, which ShowSelectedCategory later searches by ID.
		CategoryComboBox.FillCategoryItems(this.comboBox.Items, true, false);
	}

	/// <summary>
	/// Rebuilds the list and selects the item whose ID equals guid; setting SelectedItem raises
	/// SelectedIndexChanged, so the detail fields follow. When no item matches, nothing is selected
	/// and the final UpdateButtons still brings the buttons into line.
	/// </summary>
	private void ReloadList(Guid guid)
	{
		this.listBox1.Items.Clear();
		CategoryComboBox.AddCategoryItems(this.listBox1.Items);
		foreach (bralevoComboBoxItem bralevoComboBoxItem in this.listBox1.Items)
		{
			if (bralevoComboBoxItem.ID == guid)
			{
				this.listBox1.SelectedItem = bralevoComboBoxItem;
				break;
			}
		}
		this.UpdateButtons();
	}

	private void UpdateButtons()
	{
		// Both delete (button2) and save (button3) act on the selected row, so without a selection
		// they are disabled.
		if (this.listBox1.SelectedIndex > -1)
		{
			this.button2.Enabled = true;
			this.button3.Enabled = true;
		}
		else
		{
			this.button2.Enabled = false;
			this.button3.Enabled = false;
		}
		this.comboBox.Enabled = this.checkBox1.Checked;
	}

	/// <summary>
	/// When apply is true, marks each recorded account dirty; the list is not cleared, so a later
	/// call marks the same accounts again. The method returns true whether or not apply is set.
	/// </summary>
	public bool ApplyDeletions(bool apply)
	{
		if (apply)
		{
			foreach (Guid current in this.affectedAccounts)
			{
				AppData.MarkDirty(current);
			}
		}
		return true;
	}

	private void OnDeleteClick(object sender, EventArgs e)
	{
		// Nothing is deleted unless an item is selected and the user answers Yes.
		if (this.listBox1.SelectedIndex > -1 && (MessageBox.Show(ResourceStrings2.LocalizedText037(), ResourceStrings2.LocalizedText052(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes))
		{
			Data.CategoriesRow categoriesRow = AppData.Database.GetEntriesTable().FindByID(((bralevoComboBoxItem)this.listBox1.SelectedItem).ID);
			// The accounts are gathered while the row and its child relations are still intact,
			// before Delete runs.
			foreach (Data.EntriesRow current in categoriesRow.GetEntriesRows())
			{
				this.affectedAccounts.Add(current.AccountID);
			}
			foreach (Data.SplitEntriesRow current2 in categoriesRow.GetSplitEntriesRows())
			{
				// A split entry is counted against the account of the entry that owns it.
				this.affectedAccounts.Add(current2.EntriesRow.AccountID);
			}
			categoriesRow.Delete();
			this.hasChanges = true;
			this.listBox1.Items.Remove(this.listBox1.SelectedItem);
			// The parent combo is refilled so the deleted category can no longer be chosen as a
			// parent.
			CategoryComboBox.FillCategoryItems(this.comboBox.Items, true, false);
		}
		this.UpdateButtons();
	}

	private void OnListSelectionChanged(object sender, EventArgs e)
	{
		this.UpdateButtons();
		this.ShowSelectedCategory();
	}

	private void OnListDrawItem(object sender, DrawItemEventArgs e)
	{
		// Shares the drawing routine used for category combo items, so both lists look the same.
		CategoryComboBox.DrawCategoryItem(this.listBox1, e);
	}

	/// <summary>
	/// Looks the row up by the selected item's ID; returns null when nothing is selected.
	/// </summary>
	private Data.CategoriesRow GetSelectedCategory()
	{
		if (this.listBox1.SelectedIndex > -1)
		{
			return AppData.Database.GetEntriesTable().FindByID(((bralevoComboBoxItem)this.listBox1.SelectedItem).ID);
		}
		return null;
	}

	private void ShowSelectedCategory()
	{
		Data.CategoriesRow categoriesRow = this.GetSelectedCategory();
		if (categoriesRow != null)
		{
			this.formHeader1.Text = string.Format(ResourceStrings2.LocalizedText143(), categoriesRow.Name);
			this.textBox1.Text = categoriesRow.Name;
			// Income maps to radioButton2 and its opposite to radioButton1, so exactly one of them
			// ends up checked.
			this.radioButton2.Checked = categoriesRow.Income;
			this.radioButton1.Checked = (!categoriesRow.Income);
			// Changing Checked raises OnParentCheckedChanged, which enables or disables the parent
			// combo.
			this.checkBox1.Checked = (!categoriesRow.IsParentIDNull());
			if (categoriesRow.IsBudgetNull())
			{
				// A null budget is shown as 0, so saving afterwards stores 0 rather than null.
				this.numericUpDown1.Value = new decimal(0);
			}
			else
			{
				this.numericUpDown1.Value = categoriesRow.Budget;
			}
			if (this.checkBox1.Checked)
			{
				// The parent is selected by matching IDs; if none matches, the combo keeps
				// whatever it showed before.
				foreach (bralevoComboBoxItem bralevoComboBoxItem in this.comboBox.Items)
				{
					if (bralevoComboBoxItem.ID == categoriesRow.ParentID)
					{
						this.comboBox.SelectedItem = bralevoComboBoxItem;
						break;
					}
				}
			}
		}
		else
		{
			// With no selection the text fields and checkbox are reset, but the radio buttons and
			// combo keep their last state.
			this.formHeader1.Text = ResourceStrings2.LocalizedText142();
			this.textBox1.Text = string.Empty;
			this.checkBox1.Checked = false;
			this.numericUpDown1.Value = new decimal(0);
		}
		this.UpdateButtons();
	}

	private void OnParentCheckedChanged(object sender, EventArgs e)
	{
		this.comboBox.Enabled = this.checkBox1.Checked;
	}

	/// <summary>
	/// Returns without writing anything if there is no selection, if an income category with a
	/// budget above 0 is not confirmed, or if the category is chosen as its own parent. Otherwise
	/// it writes parent, name, income flag and budget to the row, then refills the combo and
	/// reloads the list on the same ID so the edited name appears and stays selected.
	/// </summary>
	private void OnSaveClick(object sender, EventArgs e)
	{
		Data.CategoriesRow categoriesRow = this.GetSelectedCategory();
		if (categoriesRow == null)
		{
			return;
		}
		if (this.radioButton2.Checked && this.numericUpDown1.Value > 0m && MessageBox.Show(ResourceStrings2.LocalizedText021(), ResourceStrings2.LocalizedText022(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
		{
			return;
		}
		// When the box is checked but no parent is picked, the else branch clears the parent
		// instead.
		if (this.checkBox1.Checked && this.comboBox.SelectedItem != null)
		{
			// The self-parent check runs before any field is assigned, so a rejected save leaves
			// the row unchanged.
			if (categoriesRow.ID == ((bralevoComboBoxItem)this.comboBox.SelectedItem).ID)
			{
				MessageDialogs.ShowError(ResourceStrings2.LocalizedText027(), ResourceStrings2.LocalizedText242());
				return;
			}
			categoriesRow.ParentID = ((bralevoComboBoxItem)this.comboBox.SelectedItem).ID;
		}
		else
		{
			categoriesRow.SetParentIDNull();
		}
		categoriesRow.Name = this.textBox1.Text;
		categoriesRow.Income = this.radioButton2.Checked;
		categoriesRow.Budget = this.numericUpDown1.Value;
		CategoryComboBox.FillCategoryItems(this.comboBox.Items, true, false);
		this.ReloadList(categoriesRow.ID);
		this.hasChanges = true;
	}
}

public sealed class CriteriaList : NamedItemList<ComparisonFilter>
{
	public CriteriaList()
	{
	}

	/// <summary>
	/// Stops at the first filter that fails; an empty list returns true.
	/// </summary>
	public bool AllMatch(object obj)
	{
		foreach (ComparisonFilter current in this)
		{
			if (!current.Matches(obj))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Stops at the first filter that matches; an empty list returns false.
	/// </summary>
	public bool AnyMatch(object obj)
	{
		foreach (ComparisonFilter current in this)
		{
			if (current.Matches(obj))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Each filter is cloned on its own, so changing the copy's filters leaves this list's filters
	/// untouched.
	/// </summary>
	public override object Clone()
	{
		CriteriaList list = new CriteriaList();
		foreach (ComparisonFilter current in this)
		{
			list.Add((ComparisonFilter)current.Clone());
		}
		return list;
	}
}

internal sealed class HeaderToolStrip : ToolStrip
{
	public HeaderToolStrip()
	{
		// With AutoSize off the strip keeps its fixed 35-pixel height instead of shrinking to its
		// items.
		this.Padding = new Padding(2);
		this.AutoSize = false;
		this.Height = 35;
		this.GripStyle = ToolStripGripStyle.Hidden;
		this.ForeColor = System.Drawing.Color.Black;
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		base.OnPaint(e);
	}
}

/// <summary>
/// LoadEntries rebuilds the panel from entries whose favourite column is true and raises
/// hasEntriesChanged afterwards. Clicking an entry's first link raises entrySelected with the entry
/// ID kept in the panel's Tag. The second link clears the favourite flag and reloads the list.
/// </summary>
public sealed class EntryListPanel : UserControl
{
	private IContainer components;

	private EventHandler<ValueEventArgs<Guid>> entrySelected;

	private EventHandler<ValueEventArgs<bool>> hasEntriesChanged;

	public EntryListPanel()
	{
		this.InitializeComponent();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		base.SuspendLayout();
		this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.AutoScroll = true;
		this.BackColor = System.Drawing.Color.FromArgb(227, 239, 255);
		this.BorderStyle = BorderStyle.FixedSingle;
		base.Margin = new Padding(3, 3, 30, 3);
		this.Name = "GoodMemories";
		base.Padding = new Padding(5);
		this.Size = new System.Drawing.Size(286, 148);
		base.ResumeLayout(false);
	}

	public void SubscribeEntrySelected(EventHandler<ValueEventArgs<Guid>> eventHandler)
	{
		// Reads the current delegate, builds a combined one and stores it only if the field still
		// holds the value that was read; otherwise it retries with the newer value, so two
		// subscriptions at the same time cannot lose each other.
		EventHandler<ValueEventArgs<Guid>> eventHandler2 = this.entrySelected;
		EventHandler<ValueEventArgs<Guid>> eventHandler3;
		do
		{
			eventHandler3 = eventHandler2;
			EventHandler<ValueEventArgs<Guid>> value = (EventHandler<ValueEventArgs<Guid>>)Delegate.Combine(eventHandler3, eventHandler);
			eventHandler2 = Interlocked.CompareExchange<EventHandler<ValueEventArgs<Guid>>>(ref this.entrySelected, value, eventHandler3);
		}
		while (eventHandler2 != eventHandler3);
	}

	/// <summary>
	/// Same compare-and-retry loop as SubscribeEntrySelected, using Delegate.Remove; removing a
	/// handler that was never added leaves the list unchanged.
	/// </summary>
	public void UnsubscribeEntrySelected(EventHandler<ValueEventArgs<Guid>> eventHandler)
	{
		EventHandler<ValueEventArgs<Guid>> eventHandler2 = this.entrySelected;
		EventHandler<ValueEventArgs<Guid>> eventHandler3;
		do
		{
			eventHandler3 = eventHandler2;
			EventHandler<ValueEventArgs<Guid>> value = (EventHandler<ValueEventArgs<Guid>>)Delegate.Remove(eventHandler3, eventHandler);
			eventHandler2 = Interlocked.CompareExchange<EventHandler<ValueEventArgs<Guid>>>(ref this.entrySelected, value, eventHandler3);
		}
		while (eventHandler2 != eventHandler3);
	}

	/// <summary>
	/// Same compare-and-retry pattern as SubscribeEntrySelected, for the hasEntriesChanged handler
	/// list.
	/// </summary>
	public void SubscribeHasEntries(EventHandler<ValueEventArgs<bool>> eventHandler)
	{
		EventHandler<ValueEventArgs<bool>> eventHandler2 = this.hasEntriesChanged;
		EventHandler<ValueEventArgs<bool>> eventHandler3;
		do
		{
			eventHandler3 = eventHandler2;
			EventHandler<ValueEventArgs<bool>> value = (EventHandler<ValueEventArgs<bool>>)Delegate.Combine(eventHandler3, eventHandler);
			eventHandler2 = Interlocked.CompareExchange<EventHandler<ValueEventArgs<bool>>>(ref this.hasEntriesChanged, value, eventHandler3);
		}
		while (eventHandler2 != eventHandler3);
	}

	/// <summary>
	/// Same compare-and-retry pattern as UnsubscribeEntrySelected, for the hasEntriesChanged
	/// handler list.
	/// </summary>
	public void UnsubscribeHasEntries(EventHandler<ValueEventArgs<bool>> eventHandler)
	{
		EventHandler<ValueEventArgs<bool>> eventHandler2 = this.hasEntriesChanged;
		EventHandler<ValueEventArgs<bool>> eventHandler3;
		do
		{
			eventHandler3 = eventHandler2;
			EventHandler<ValueEventArgs<bool>> value = (EventHandler<ValueEventArgs<bool>>)Delegate.Remove(eventHandler3, eventHandler);
			eventHandler2 = Interlocked.CompareExchange<EventHandler<ValueEventArgs<bool>>>(ref this.hasEntriesChanged, value, eventHandler3);
		}
		while (eventHandler2 != eventHandler3);
	}

	public bool HasEntries()
	{
		// LoadEntries adds one child panel per favourite entry, so a count of 0 means no
		// favourites.
		return base.Controls.Count > 0;
	}

	internal void LoadEntries()
	{
		base.Controls.Clear();
		// num is the y position of the next panel; it starts at 5 and grows by each panel's
		// height, so the panels stack with no gap between them.
		int num = 5;
		// Selects rows where the favourite column is true, with an empty sort string.
		foreach (DataRow row in AppData.Database.GetTransactionsTable().Select(string.Format("{0} = true", AppData.Database.GetTransactionsTable().FavoritColumn.ColumnName), string.Empty))
		{
			Data.EntriesRow entriesRow = (Data.EntriesRow)row;
			LinkPanel panel = new LinkPanel();
			panel.SetFirstLinkText(string.Format(StringResolver.DecodeString(678248002), entriesRow.Recipient, entriesRow.Value.ToString()));
			panel.AutoSize = false;
			// Leaves room for the horizontal padding and a vertical scroll bar: a 286-pixel panel
			// with 5-pixel padding and a 17-pixel scroll bar gives panels 264 pixels wide.
			panel.Width = base.Width - base.Padding.Horizontal - SystemInformation.VerticalScrollBarWidth;
			panel.Left = base.Padding.Left;
			panel.Top = num;
			panel.SetDetailText(string.Format(StringResolver.DecodeString(678248017), entriesRow.Purpose, entriesRow.CategoryName));
			panel.AddFirstLinkClicked(new EventHandler(this.OnEntryClicked));
			panel.AddSecondLinkClicked(new EventHandler(delegate(object sender, EventArgs e)
			{
				if (MessageBox.Show(ResourceStrings2.LocalizedText040(), ResourceStrings2.LocalizedText034(), MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes)
				{
					// The entry is found again by the ID kept in the sender's Tag, so the handler
					// does not hold on to the row itself.
					Data.EntriesRow entriesRow2 = AppData.Database.GetTransactionsTable().FindByID((Guid)((LinkPanel)sender).Tag);
					if (entriesRow2 != null)
					{
						entriesRow2.Favorit = false;
						AppData.MarkDirty(entriesRow2.AccountID);
						// Rebuilding the list drops the unflagged entry's panel and raises
						// hasEntriesChanged again.
						this.LoadEntries();
					}
				}
			}));
			panel.Tag = entriesRow.ID;
			base.Controls.Add(panel);
			num += panel.Height;
		}
		// Raised after every load, including one that finds no favourites.
		if (this.hasEntriesChanged != null)
		{
			this.hasEntriesChanged(this, new ValueEventArgs<bool>(this.HasEntries()));
		}
	}

	private void OnEntryClicked(object sender, EventArgs e)
	{
		if (this.entrySelected != null)
		{
			this.entrySelected(this, new ValueEventArgs<Guid>((Guid)((LinkPanel)sender).Tag));
		}
	}
}

public sealed class BudgetBarChart
{
	private List<ChartLimits> items;

	private readonly DateTime markerDate;

	private readonly DateTime startDate;

	private readonly DateTime endDate;

	/// <summary>
	/// Places the date marker at today, clamped into [from, to]: if the range ended ten days ago
	/// the marker sits at the range's end, and if it starts next week the marker sits at its start.
	/// </summary>
	public BudgetBarChart(DateTime from, DateTime to)
	{
		this.markerDate = DateTime.Today;
		this.startDate = from;
		this.endDate = to;
		if (this.endDate < this.markerDate)
		{
			this.markerDate = this.endDate;
		}
		else if (this.startDate > this.markerDate)
		{
			this.markerDate = this.startDate;
		}
	}

	/// <summary>
	/// Returns a blank bitmap for empty data. The title column is as wide as the widest title plus
	/// 5 pixels, and the right column is the last item's upper-limit text plus 20. The bars fill
	/// the width that remains. Bars are 20 pixels high, spaced 28 pixels apart, starting 10 pixels
	/// from the top.
	/// </summary>
	public Image RenderChart(List<ChartLimits> data, RectangleF imageBounds, Font font)
	{
		this.items = data;
		Bitmap bitmap = new Bitmap((int)imageBounds.Width, (int)imageBounds.Height);
		using (Graphics graphics = Graphics.FromImage(bitmap))
		{
			int num = 10;
			if (data.Count == 0)
			{
				return bitmap;
			}
			int num2 = 0;
			foreach (ChartLimits current in this.items)
			{
				// The item's Scale field is overwritten with its measured title width.
				current.Scale = graphics.MeasureString(current.Title, font).Width;
				if ((float)num2 < current.Scale + 5f)
				{
					num2 = (int)current.Scale + 5;
				}
			}
			// The right-hand column is sized from the last item's upper-limit text only.
			float width = graphics.MeasureString(this.items[this.items.Count - 1].UpperLimit.ToString("N"), font).Width;
			float num3 = width + 20f;
			int num4 = bitmap.Width - (int)num3 - num2;
			// Marker x is the bar area's width scaled by elapsed days: bar area 240 pixels, 30-day
			// range, marker 15 days in, title column 100 gives 100 + 120 = 220.
			int num5 = num2 + Convert.ToInt32(decimal.Divide(num4, this.endDate.Subtract(this.startDate).Days) * this.markerDate.Subtract(this.startDate).Days);
			StringFormat format = new StringFormat(StringFormatFlags.DirectionRightToLeft);
			format.LineAlignment = StringAlignment.Center;
			StringFormat format2 = new StringFormat();
			format2.LineAlignment = StringAlignment.Center;
			Brush brush;
			foreach (ChartLimits current2 in this.items)
			{
				// Bar length is the share of the upper limit reached, capped at the full width:
				// lower 50 of upper 200 over 240 pixels gives 60.
				int num6 = Convert.ToInt32((decimal)num4 * current2.LowerLimit / current2.UpperLimit);
				if (num6 > num4)
				{
					num6 = num4;
				}
				graphics.FillRectangle(Brushes.LightGray, num2, num, num4, 20);
				brush = new SolidBrush(ChartBase.GetGreenColor());
				// Red means the limit is exceeded; yellow means the bar reaches past the date
				// marker; otherwise the bar is green.
				if (current2.LowerLimit > current2.UpperLimit)
				{
					brush = new SolidBrush(ChartBase.GetRedColor());
				}
				else if (num2 + num6 > num5)
				{
					brush = new SolidBrush(ChartBase.GetYellowColor());
				}
				graphics.FillRectangle(brush, num2, num, num6, 20);
				// The right-to-left format ends the title 5 pixels left of the bar, vertically
				// centred on it.
				graphics.DrawString(current2.Title, font, Brushes.Black, (float)(num2 - 5), (float)(num + 10), format);
				graphics.DrawString(current2.UpperLimit.ToString("N"), font, Brushes.Black, (float)(num2 + num4 + 5), (float)(num + 10), format2);
				float width2 = graphics.MeasureString(current2.LowerLimit.ToString("N"), font).Width;
				// The value text goes just past the bar's end when the bar is narrower than the
				// text, and inside its right end otherwise.
				if (width2 > (float)num6)
				{
					graphics.DrawString(current2.LowerLimit.ToString("N"), font, Brushes.Black, (float)(num2 + num6), (float)(num + 10), format2);
				}
				else
				{
					graphics.DrawString(current2.LowerLimit.ToString("N"), font, Brushes.Black, num2 + num6 - width2, (float)(num + 10), format2);
				}
				graphics.DrawRectangle(Pens.DimGray, num2, num, num4, 20);
				num += 20 + 8;
			}
			// The marker line runs from the top of the first bar to just below the last one, with
			// the date centred beneath it.
			graphics.DrawLine(Pens.Black, num5, 10, num5, num);
			StringFormat format3 = new StringFormat();
			format3.Alignment = StringAlignment.Center;
			graphics.DrawString(this.markerDate.ToShortDateString(), font, Brushes.Black, (float)num5, (float)num, format3);
		}
		return bitmap;
	}
}

internal static class NativeMethods
{
	/// <summary>
	/// Sequential layout keeps the five fields in the order declared when the struct is marshalled.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct WindowLayout
	{
		public Point Origin;

		public Size Extent;

		public Point ClientOrigin;

		public Size ClientExtent;

		public Size MaxSize;
	}

	internal static int GetHighWord(int i)
	{
		// Shifts out the low 16 bits and masks: 0x00050003 gives 5.
		return i >> 16 & 65535;
	}

	internal static int GetHighWord(IntPtr WParam)
	{
		// The cast through long to int keeps the lower 32 bits of a 64-bit pointer value.
		return NativeMethods.GetHighWord((int)(long)WParam);
	}

	internal static int GetLowWord(int i)
	{
		// Keeps only the low 16 bits: 0x00050003 gives 3.
		return i & 65535;
	}

	internal static int GetLowWord(IntPtr LParam)
	{
		return NativeMethods.GetLowWord((int)(long)LParam);
	}
}

public sealed class DefaultPage : SettingsBase
{
	public DefaultPage()
	{
	}
}

/// <summary>
/// All painting is done here: the background fills with the parent's colour and draws the left,
/// bottom and right borders below the 28-pixel tab strip. PaintTabs then draws the strip and each
/// tab. Invalidating on every selection change repaints the highlighted tab.
/// </summary>
[ToolboxBitmap(typeof(TabControl))]
public sealed class FlatTabControl : TabControl
{
	public System.Drawing.Color TabBorderColor = System.Drawing.Color.FromArgb(173, 209, 255);

	private IContainer components;

	private System.Drawing.SolidBrush borderBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(101, 147, 207));

	public FlatTabControl()
	{
		this.InitializeComponent();
		base.SetStyle(ControlStyles.UserPaint, true);
		base.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
		base.SetStyle(ControlStyles.DoubleBuffer, true);
		base.SetStyle(ControlStyles.ResizeRedraw, true);
		base.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
		this.SizeMode = TabSizeMode.Fixed;
		this.ItemSize = new Size(100, 28);
		this.Margin = new Padding(0);
		this.SelectedIndexChanged += delegate(object sender, EventArgs e)
		{
			this.Invalidate();
		};
	}

	protected override void OnControlAdded(ControlEventArgs e)
	{
		base.OnControlAdded(e);
		// Visual-style backgrounds are turned off so the themed BackColor actually shows on each
		// added page.
		if (e.Control is TabPage)
		{
			((TabPage)e.Control).UseVisualStyleBackColor = false;
			((TabPage)e.Control).BackColor = Theme.colorTable.ToolStripGradientBegin;
		}
	}

	public void RemoveTabPage(TabPage page)
	{
		base.TabPages.Remove(page);
	}

	public void InsertTabPage(TabPage page, int index)
	{
		// Pages already present are not inserted again, so a page cannot appear twice.
		if (!base.TabPages.Contains(page))
		{
			base.TabPages.Insert(index, page);
		}
	}

	/// <summary>
	/// Removes page, then inserts tabPage at index unless it is already present; passing the same
	/// page twice moves it to index.
	/// </summary>
	public void MoveTabPage(TabPage page, TabPage tabPage, int index)
	{
		base.TabPages.Remove(page);
		if (!base.TabPages.Contains(tabPage))
		{
			base.TabPages.Insert(index, tabPage);
		}
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		base.OnPaint(e);
		this.PaintTabs(e.Graphics);
	}

	protected override void OnPaintBackground(PaintEventArgs e)
	{
		e.Graphics.FillRectangle(new System.Drawing.SolidBrush(this.Parent.BackColor), e.ClipRectangle);
		e.Graphics.DrawLine(new Pen(this.borderBrush), 2, 28, 2, base.Height);
		e.Graphics.DrawLine(new Pen(this.borderBrush), 2, base.Height - 1, base.Width + 2, base.Height - 1);
		e.Graphics.DrawLine(new Pen(this.borderBrush), base.Width - 2, 28, base.Width - 2, base.Height - 1);
	}

	internal void PaintTabs(System.Drawing.Graphics graphics)
	{
		// Nothing is drawn while the control is hidden or has no tabs, because GetTabRect(0) needs
		// at least one tab.
		if (!base.Visible || this.TabCount == 0)
		{
			return;
		}
		Rectangle tabRect = this.GetTabRect(0);
		Rectangle rectangle = new Rectangle(tabRect.Location, new Size(base.Width - 4, this.GetTabRect(0).Height));
		// The strip takes its colour from the parent's parent, so a parent is required at paint
		// time.
		graphics.FillRectangle(new System.Drawing.SolidBrush(this.Parent.Parent.BackColor), rectangle);
		graphics.DrawRectangle(new Pen(this.borderBrush), rectangle);
		for (int i = 0; i < this.TabCount; i++)
		{
			this.PaintTab(graphics, this.TabPages[i], i);
		}
	}

	internal void PaintTab(System.Drawing.Graphics graphics, TabPage page, int index)
	{
		Rectangle tabRect = this.GetTabRect(index);
		// A tab with zero width or height is skipped.
		if (tabRect.Height * tabRect.Width == 0)
		{
			return;
		}
		RectangleF tabRect2 = this.GetTabRect(index);
		bool flag = this.SelectedIndex == index;
		graphics.SmoothingMode = SmoothingMode.HighQuality;
		Rectangle rect = new Rectangle(tabRect.Location, tabRect.Size);
		Rectangle rect2 = new Rectangle(tabRect.Location, tabRect.Size);
		// The top band is 11 pixels and the lower band starts 10 pixels down, overlapping by one
		// row so no seam shows; a 28-pixel tab gives bands of 11 and 18.
		rect.Height = 11;
		rect2.Offset(0, 10);
		rect2.Height -= 10;
		if (flag)
		{
			graphics.FillRectangle(new LinearGradientBrush(rect2, System.Drawing.Color.FromArgb(255, 171, 63), System.Drawing.Color.FromArgb(255, 225, 122), LinearGradientMode.Vertical), rect2);
			graphics.FillRectangle(new LinearGradientBrush(rect, System.Drawing.Color.FromArgb(255, 217, 170), System.Drawing.Color.FromArgb(255, 188, 111), LinearGradientMode.Vertical), rect);
		}
		else if (page.Tag != null)
		{
			graphics.FillRectangle(new LinearGradientBrush(rect, System.Drawing.Color.FromArgb(239, 239, 239), System.Drawing.Color.FromArgb(225, 225, 225), LinearGradientMode.Vertical), rect);
			graphics.FillRectangle(new LinearGradientBrush(rect2, System.Drawing.Color.FromArgb(214, 214, 214), System.Drawing.Color.FromArgb(223, 223, 223), LinearGradientMode.Vertical), rect2);
		}
		else
		{
			graphics.FillRectangle(new LinearGradientBrush(rect, Theme.colorTable.ToolStripGradientBegin, System.Drawing.Color.FromArgb(197, 221, 255), LinearGradientMode.Vertical), rect);
			graphics.FillRectangle(new LinearGradientBrush(rect2, this.TabBorderColor, System.Drawing.Color.FromArgb(192, 219, 255), LinearGradientMode.Vertical), rect2);
		}
		graphics.DrawRectangle(new Pen(new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(101, 147, 207)), 1f), tabRect);
		StringFormat stringFormat = new StringFormat();
		stringFormat.Alignment = StringAlignment.Center;
		stringFormat.LineAlignment = StringAlignment.Center;
		System.Drawing.Brush brush = new System.Drawing.SolidBrush(page.ForeColor);
		graphics.DrawString(page.Text, this.Font, brush, tabRect2, stringFormat);
	}

	public void FitToParent()
	{
		// Moves the control two pixels up and left and makes it 3 pixels wider and 2 taller than
		// its parent, so its edges reach past the parent's client area.
		this.Parent.Padding = new Padding(0);
		this.Parent.Margin = new Padding(0);
		this.Parent.BackColor = Theme.colorTable.ToolStripGradientBegin;
		this.Location = new Point(-2, -2);
		this.Width = this.Parent.Width + 3;
		this.Height = this.Parent.Height + 2;
		this.Invalidate();
	}

	private void InitializeComponent()
	{
		this.components = new Container();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}
}

public sealed class CategoryComparer : IComparer
{
	public CategoryComparer()
	{
	}

	public int Compare(object x, object y)
	{
		// Orders nodes by their sort keys; any other pair, including null, raises an exception.
		if (x is CategoryNode && y is CategoryNode)
		{
			return ((CategoryNode)x).GetSortKey().CompareTo(((CategoryNode)y).GetSortKey());
		}
		throw new Exception(StringResolver.DecodeString(678264196));
	}
}
