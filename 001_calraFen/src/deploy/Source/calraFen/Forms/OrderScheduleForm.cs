/*
 * Provides a dialog for editing recurring orders held in the ledger table of AppData.Database. One
 * order at a time is loaded into the controls, and its values are written back into the row before
 * another order is shown, before a new order is created or one is deleted, and when the dialog
 * closes with OK. The four schedule pages keep their controls until a radio button moves one
 * page's controls into schedulePanel. The currentOrder field ties loading, saving and selection
 * together. Closing with OK accepts all changes and creates auto entries; any other close rejects
 * them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using calraFen;


// Auftragsverwaltung

public sealed class OrderScheduleForm : Form
{

	/// <summary>
	/// The row whose values the controls show, or null when none is loaded. SaveCurrentOrder writes
	/// the controls back into this row, and SelectCurrentOrder uses its ID to find the list entry
	/// to select.
	/// </summary>
	calraFen.Data.OrdersRow currentOrder = null;

	private System.ComponentModel.IContainer components;
	private Button cancelButton;
	private Button okButton;
	private CollapsiblePanel2 headerPanel;
	private CheckBox workdayOnlyCheckBox;
	private NumericUpDown monthDayOfMonthUpDown;
	private Label monthIntervalLabel;
	private NumericUpDown monthIntervalUpDown;
	private System.Windows.Forms.Label monthDayLabel;
	private FlatTabControl scheduleTabControl;
	private System.Windows.Forms.TabPage dailyTabPage;
	private Label dayIntervalLabel;
	private Label daysLabel;
	private NumericUpDown dayIntervalUpDown;
	private TabPage weeklyTabPage;
	private CheckBox wednesdayCheckBox;
	private CheckBox saturdayCheckBox;
	private CheckBox tuesdayCheckBox;
	private CheckBox fridayCheckBox;
	private CheckBox thursdayCheckBox;
	private CheckBox mondayCheckBox;
	private CheckBox sundayCheckBox;
	private Label weekIntervalLabel;
	private Label weeksLabel;
	private NumericUpDown weekIntervalUpDown;
	private TabPage monthlyTabPage;
	private TabPage yearlyTabPage;
	private NumericUpDown yearDayOfMonthUpDown;
	private Label yearDayLabel;
	private ComboBox yearMonthComboBox;
	private System.Windows.Forms.Label orderLabel;
	private System.Windows.Forms.Label nameLabel;
	private System.Windows.Forms.TextBox nameTextBox;
	private CollapsiblePanel2 orderPanel;
	private DateTimePicker startsAtPicker;
	private System.Windows.Forms.Label startsAtLabel;
	private System.Windows.Forms.Label monthsLabel;
	private System.Windows.Forms.Label yearMonthLabel;
	private System.Windows.Forms.Label scheduleLabel;
	private System.Windows.Forms.Label recipientLabel;
	private System.Windows.Forms.TextBox recipientTextBox;
	protected System.Windows.Forms.TextBox purposeTextBox;
	private System.Windows.Forms.Label purposeLabel;
	private System.Windows.Forms.Label valueFormulaLabel;
	protected System.Windows.Forms.TextBox valueFormulaTextBox;
	private System.Windows.Forms.Label categoryLabel;
	protected CategoryComboBox categoryComboBox;
	private RadioButton dailyRadioButton;
	private RadioButton weeklyRadioButton;
	private RadioButton monthlyRadioButton;
	private RadioButton yearlyRadioButton;
	private Panel schedulePanel;
	private ComboBox orderComboBox;
	private CollapsiblePanel2 settingsPanel;
	private Button newButton;
	private Button deleteButton;
	private CheckBox autoAddCheckBox;
	private ComboBox accountComboBox;
	private System.Windows.Forms.Label accountLabel;
	private System.Windows.Forms.Label colorLabel;
	private ComboBox colorComboBox;
	private Label validUntilLabel;
	private DateTimePicker validUntilPicker;
	private KeywordLinkLabel lastInsertedLinkLabel;


	public OrderScheduleForm()
	{

		InitializeComponent();

        // Moves the daily page's controls into schedulePanel to match dailyRadioButton, which
        // starts out checked.
        ScheduleTypeChanged(dailyRadioButton, null);

        // Accepts pending changes before any editing starts, so the RejectAllChanges call made on
        // cancel goes back to this state.
        AppData.AcceptAllChanges();
        int index = 0;

        yearMonthComboBox.Items.Clear();

        // Index counts only the non-empty names, so the first month gets 0. A stored Year_Month of
        // 3 is then shown at index 2.
        foreach (string sMonthGenitiveName in DateTimeFormatInfo.CurrentInfo.MonthGenitiveNames)
        {
            if (!String.IsNullOrEmpty(sMonthGenitiveName))
            {
                yearMonthComboBox.Items.Add(new NamedValue<int>(sMonthGenitiveName, index++));
            }
        }

        // The items carry the account ID, and loading an order uses that ID to select its account.
        foreach (calraFen.Data.AccountsRow rowAccount in AppData.Database.GetAccountsTable().Select(String.Empty, String.Format(StringResolver.DecodeString(678237208), AppData.Database.GetAccountsTable().GetAccountnameColumn().ColumnName)))
        {
            accountComboBox.Items.Add(new NamedValue<Guid>(rowAccount.Accountname, rowAccount.ID));
        }

        sundayCheckBox.Text = DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Sunday);
        mondayCheckBox.Text = DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Monday);
        tuesdayCheckBox.Text = DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Tuesday);
        wednesdayCheckBox.Text = DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Wednesday);
        thursdayCheckBox.Text = DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Thursday);
        fridayCheckBox.Text = DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Friday);
        saturdayCheckBox.Text = DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Saturday);

        colorComboBox.DataSource = AppData.Workspace;

        // Order lists, categories and colors must be filled before SelectCurrentOrder, because
        // selecting an order loads its values into these combo boxes.
        FillOrderList();

        FillCategories();

        SelectCurrentOrder();
	}

	/// <summary>
	/// Enables or disables controls.
	/// </summary>
	private void UpdateControlStates()
	{
		accountComboBox.Enabled = currentOrder != null;
		categoryComboBox.Enabled = currentOrder != null;
		scheduleTabControl.Enabled = currentOrder != null;
		valueFormulaTextBox.Enabled = currentOrder != null;
		recipientTextBox.Enabled = currentOrder != null;
		nameTextBox.Enabled = currentOrder != null;
		purposeTextBox.Enabled = currentOrder != null;
		dailyRadioButton.Enabled = currentOrder != null;
		weeklyRadioButton.Enabled = currentOrder != null;
		monthlyRadioButton.Enabled = currentOrder != null;
		yearlyRadioButton.Enabled = currentOrder != null;
		schedulePanel.Enabled = currentOrder != null;
		monthDayOfMonthUpDown.Enabled = currentOrder != null;
		monthIntervalUpDown.Enabled = currentOrder != null;
		dayIntervalUpDown.Enabled = currentOrder != null;
		startsAtPicker.Enabled = currentOrder != null;
		validUntilPicker.Enabled = currentOrder != null;
		autoAddCheckBox.Enabled = currentOrder != null;
		workdayOnlyCheckBox.Enabled = currentOrder != null;
		colorComboBox.Enabled = currentOrder != null;
		lastInsertedLinkLabel.Enabled = currentOrder != null;

	}

	/// <summary>
	/// Returns the schedule page whose controls currently sit in schedulePanel, which is the only
	/// page left with no controls. Returns null before the first move.
	/// </summary>
	private Control FindEmptyTabPage()
	{
		foreach (TabPage page in scheduleTabControl.TabPages)
		{
			if (page.Controls.Count == 0)
			{
				return page;
			}
		}

		return null;
	}

	/// <summary>
	/// Also wired to CheckedChanged on all four radio buttons. Each call first puts the panel's
	/// controls back on the empty page, so only one page's controls are in the panel at a time.
	/// </summary>
	private void ScheduleTypeChanged(object sender, EventArgs e)
	{

		Control emptyPage = FindEmptyTabPage();

		if (emptyPage != null)
		{
			MoveControls(schedulePanel, emptyPage);
		}

		if (sender == dailyRadioButton)
		{
			MoveControls(dailyTabPage, schedulePanel);
		}
		else if (sender == weeklyRadioButton)
		{
			MoveControls(weeklyTabPage, schedulePanel);
		}
		else if (sender == monthlyRadioButton)
		{
			MoveControls(monthlyTabPage, schedulePanel);
		}
		else if (sender == yearlyRadioButton)
		{
			MoveControls(yearlyTabPage, schedulePanel);
		}

	}

	private void MoveControls(Control source, Control target)
	{
		// Setting Parent removes the control from source.Controls, so the loop keeps taking index
		// 0 until the collection is empty. A foreach would fail because the collection changes
		// while it is being walked.
		while (source.Controls.Count > 0)
		{
			source.Controls[0].Parent = target;
		}
	}

	/// <summary>
	/// Saves the order being left before filling the controls with the newly selected one. If the
	/// selection resolves to the row already loaded, nothing is saved or reloaded.
	/// </summary>
	private void OrderComboBoxSelectedIndexChanged(object sender, EventArgs e)
	{

		UpdateControlStates();

		NamedValue<Guid> selectedItem = (NamedValue<Guid>)orderComboBox.SelectedItem;

		calraFen.Data.OrdersRow order = AppData.Database.GetLedgerTable().FindByID(selectedItem.GetValue());

		if (order == currentOrder)
		{
			return;
		}

		// Saving must happen before the controls are overwritten below, or the edits to the
		// previous order would be lost.
		if (currentOrder != null)
		{
			SaveCurrentOrder();
		}

		if (orderComboBox.SelectedIndex > -1)
		{

			currentOrder = order;

			orderPanel.Text = String.Format(ResourceStrings2.LocalizedText144(), currentOrder.Name);
			valueFormulaTextBox.Text = currentOrder.ValueFormula;
			recipientTextBox.Text = currentOrder.Recipient;
			nameTextBox.Text = currentOrder.Name;
			purposeTextBox.Text = currentOrder.Purpose;
			autoAddCheckBox.Checked = currentOrder.AutoAdd;
			workdayOnlyCheckBox.Checked = currentOrder.WorkdayOnly;

			if (!currentOrder.IsLastInsertedAtNull())
			{
				lastInsertedLinkLabel.Text = String.Format(ResourceStrings2.LocalizedText051(), currentOrder.LastInsertedAt);
			}
			else
			{
				lastInsertedLinkLabel.Text = StringResolver.DecodeString(678247416);
			}

			if (currentOrder.IsCategoryIDNull())
			{
				categoryComboBox.SelectedIndex = -1;
			}
			else
			{
				categoryComboBox.SelectCategory(currentOrder.CategoryID);
			}

			foreach (NamedValue<Guid> accountItem in accountComboBox.Items)
			{
				if (accountItem.GetValue() == currentOrder.AccountID)
				{

					accountComboBox.SelectedItem = accountItem;

					break;
				}
			}

			// If no list color matches the stored ARGB value, the first color stays selected.
			colorComboBox.SelectedIndex = 0;

			int colorIndex = 0;

			foreach (ColorItem colorItem in colorComboBox.Items)
			{
				if (colorItem.GetColor() == Color.FromArgb(currentOrder.Color))
				{
					colorComboBox.SelectedIndex = colorIndex;
					break;
				}

				colorIndex++;
			}

			startsAtPicker.Value = currentOrder.StartsAt;
			validUntilPicker.Value = currentOrder.ValidUntil;
			dailyRadioButton.Checked = currentOrder.OrderType == 1;
			weeklyRadioButton.Checked = currentOrder.OrderType == 2;
			monthlyRadioButton.Checked = currentOrder.OrderType == 3;
			yearlyRadioButton.Checked = currentOrder.OrderType == 4;
			// NumericUpDown throws when a value is outside its range. The ranges are 1–365 for day
			// interval, 1–53 for week interval, 1–31 for day of month and 1–12 for month interval.
			dayIntervalUpDown.Value = (decimal)currentOrder.Day_Intervall;
			weekIntervalUpDown.Value = (decimal)currentOrder.Week_Intervall;
			// Weekdays are stored as a bit mask from Sunday=1 up to Saturday=64. For example, a
			// value of 34 (2|32) checks Monday and Friday.
			sundayCheckBox.Checked = ((currentOrder.Week_DaysOfWeek & 1) == 1);
			mondayCheckBox.Checked = ((currentOrder.Week_DaysOfWeek & 2) == 2);
			tuesdayCheckBox.Checked = ((currentOrder.Week_DaysOfWeek & 4) == 4);
			wednesdayCheckBox.Checked = ((currentOrder.Week_DaysOfWeek & 8) == 8);
			thursdayCheckBox.Checked = ((currentOrder.Week_DaysOfWeek & 16) == 16);
			fridayCheckBox.Checked = ((currentOrder.Week_DaysOfWeek & 32) == 32);
			saturdayCheckBox.Checked = ((currentOrder.Week_DaysOfWeek & 64) == 64);
			monthDayOfMonthUpDown.Value = (decimal)currentOrder.Month_DayOfMonth;
			monthIntervalUpDown.Value = (decimal)currentOrder.Month_Intervall;
			yearDayOfMonthUpDown.Value = (decimal)currentOrder.Year_DayOfMonth;

			// A Year_Month of 0 means no month was chosen, and the previous combo selection is
			// left as it is.
			if (currentOrder.Year_Month > 0)
			{
				yearMonthComboBox.SelectedIndex = currentOrder.Year_Month - 1;
			}
		}
	}

	/// <summary>
	/// Copies the control values into currentOrder. It does nothing when no order is loaded. Only
	/// the fields of the checked schedule type are written, so the other types keep their stored
	/// values.
	/// </summary>
	private void SaveCurrentOrder()
	{
		if (currentOrder == null)
		{
			return;
		}

		currentOrder.ValueFormula = valueFormulaTextBox.Text;
		currentOrder.Recipient = recipientTextBox.Text;
		currentOrder.Name = nameTextBox.Text;
		currentOrder.Purpose = purposeTextBox.Text;
		currentOrder.AutoAdd = autoAddCheckBox.Checked;
		currentOrder.WorkdayOnly = workdayOnlyCheckBox.Checked;

		if (categoryComboBox.SelectedIndex > -1)
		{
			currentOrder.CategoryID = ((bralevoComboBoxItem)categoryComboBox.SelectedItem).ID;
		}
		else
		{
			currentOrder.SetCategoryIDNull();
		}

		// Kept so that moving an order to another account marks both the old and the new account
		// dirty.
		Guid previousAccountID = currentOrder.AccountID;

		currentOrder.AccountID = ((NamedValue<Guid>)accountComboBox.SelectedItem).GetValue();
		currentOrder.Color = ((ColorItem) colorComboBox.SelectedItem).GetColor().ToArgb();
		currentOrder.StartsAt = startsAtPicker.Value;
		currentOrder.ValidUntil = validUntilPicker.Value;

		if (dailyRadioButton.Checked)
		{

			currentOrder.OrderType = 1;
			currentOrder.Day_Intervall = Convert.ToInt32(dayIntervalUpDown.Value);

		}
		else if (weeklyRadioButton.Checked)
		{

			currentOrder.OrderType = 2;
			currentOrder.Week_Intervall = Convert.ToInt32(weekIntervalUpDown.Value);
			// The mask is rebuilt from zero so that unchecked days are cleared. For example,
			// Sunday and Wednesday give 1|8 = 9.
			currentOrder.Week_DaysOfWeek = 0;
			currentOrder.Week_DaysOfWeek |= sundayCheckBox.Checked ? 1 : 0;
			currentOrder.Week_DaysOfWeek |= mondayCheckBox.Checked ? 2 : 0;
			currentOrder.Week_DaysOfWeek |= tuesdayCheckBox.Checked ? 4 : 0;
			currentOrder.Week_DaysOfWeek |= wednesdayCheckBox.Checked ? 8 : 0;
			currentOrder.Week_DaysOfWeek |= thursdayCheckBox.Checked ? 16 : 0;
			currentOrder.Week_DaysOfWeek |= fridayCheckBox.Checked ? 32 : 0;
			currentOrder.Week_DaysOfWeek |= saturdayCheckBox.Checked ? 64 : 0;

		}
		else if (monthlyRadioButton.Checked)
		{

			currentOrder.OrderType = 3;
			currentOrder.Month_DayOfMonth = Convert.ToInt32(monthDayOfMonthUpDown.Value);
			currentOrder.Month_Intervall = Convert.ToInt32(monthIntervalUpDown.Value);

		}
		else if (yearlyRadioButton.Checked)
		{

			currentOrder.OrderType = 4;
			currentOrder.Year_DayOfMonth = Convert.ToInt32(yearDayOfMonthUpDown.Value);
			// A SelectedIndex of -1 stores 0, which the loader treats as no month.
			currentOrder.Year_Month = yearMonthComboBox.SelectedIndex + 1;
		}

		if (currentOrder.RowState == DataRowState.Modified || currentOrder.RowState == DataRowState.Added)
		{
			AppData.MarkDirty(currentOrder.AccountID);
			AppData.MarkDirty(previousAccountID);
		}


	}

	/// <summary>
	/// Saves the current order, then adds a daily order that repeats every day and runs from today
	/// until one year later. It then selects that order by ID, whatever its position in the
	/// name-sorted list.
	/// </summary>
	private void NewButtonClick(object sender, EventArgs e)
	{

		SaveCurrentOrder();

		calraFen.Data.OrdersRow newOrder = AppData.Database.GetLedgerTable().NewOrdersRow();

		newOrder.ID = Guid.NewGuid();
		newOrder.Name = ResourceStrings2.LocalizedText113();
		newOrder.AccountID = AppData.GetCurrentAccount().ID;
		newOrder.OrderType = 1;
		newOrder.StartsAt = DateTime.Today;
		newOrder.ValidUntil = DateTime.Today.AddYears(1);
		newOrder.Day_Intervall = 1;
		newOrder.Month_DayOfMonth = 1;
		newOrder.Month_Intervall = 1;
		newOrder.Week_Intervall = 1;
		newOrder.Year_DayOfMonth = 1;

		AppData.Database.GetLedgerTable().AddOrdersRow(newOrder);

		currentOrder = newOrder;

		FillOrderList();

		SelectCurrentOrder();

		nameTextBox.Focus();
	}

	private void FillOrderList()
	{

		orderComboBox.BeginUpdate();

		orderComboBox.Items.Clear();

		// CurrentRows leaves out deleted rows, so a deleted order drops out of the list before
		// changes are accepted.
		foreach (DataRow row in AppData.Database.GetLedgerTable().Select(String.Empty, AppData.Database.GetLedgerTable().GetNameColumn().ColumnName, DataViewRowState.CurrentRows))
		{

			calraFen.Data.OrdersRow order = (calraFen.Data.OrdersRow)row;

			NamedValue<Guid> item = new NamedValue<Guid>(order.Name, order.ID);

			orderComboBox.Items.Add(item);

		}

		orderComboBox.EndUpdate();

	}

	/// <summary>
	/// With no current order, selects the first entry, or nothing when the list is empty. Otherwise
	/// it selects the entry that matches currentOrder's ID.
	/// </summary>
	private void SelectCurrentOrder()
	{

		orderComboBox.BeginUpdate();

		if (currentOrder == null && orderComboBox.Items.Count > 0)
		{

			orderComboBox.SelectedIndex = 0;

		}
		else
		{

			foreach (NamedValue<Guid> item in orderComboBox.Items)
			{

				if (item.GetValue() == currentOrder.ID)
				{
					// Cleared before the selection changes so that the SelectedIndexChanged
					// handler sees a different row, skips saving and loads the row into the
					// controls.
					currentOrder = null;
					orderComboBox.SelectedItem = item;
					break;
				}
			}
		}

		orderComboBox.EndUpdate();

		UpdateControlStates();

	}

	private void FillCategories()
	{
		categoryComboBox.Text = String.Empty;
		categoryComboBox.SelectedIndex = -1;
		categoryComboBox.BeginUpdate();
		CategoryComboBox.FillItems(categoryComboBox.Items);
		categoryComboBox.EndUpdate();
	}

	/// <summary>
	/// Saves pending edits, then deletes the selected row. It then clears currentOrder so that
	/// SelectCurrentOrder falls back to the first remaining order.
	/// </summary>
	private void DeleteButtonClick(object sender, EventArgs e)
	{

		if (orderComboBox.SelectedIndex > -1)
		{

			SaveCurrentOrder();

			NamedValue<Guid> selectedItem = (NamedValue<Guid>)orderComboBox.SelectedItem;

			calraFen.Data.OrdersRow order = AppData.Database.GetLedgerTable().FindByID(selectedItem.GetValue());

			// A row that was only added in this dialog has never reached its account, so only an
			// existing row marks its account dirty.
			if (order.RowState != DataRowState.Added)
			{
				AppData.MarkDirty(order.AccountID);
			}

			order.Delete();

			currentOrder = null;

			FillOrderList();

			SelectCurrentOrder();
		}
	}

	/// <summary>
	/// Any close other than OK, including the window's close box, rejects every change made since
	/// the constructor accepted them.
	/// </summary>
	private void FormClosingHandler(object sender, FormClosingEventArgs e)
	{

		if (DialogResult == DialogResult.OK)
		{
			SaveCurrentOrder();
			AppData.CreateAutoEntries();
			AppData.AcceptAllChanges();
		}
		else
		{
			AppData.RejectAllChanges();
		}
	}

	private void OkButtonClick(object sender, EventArgs e)
	{
		DialogResult = DialogResult.OK;
		Close();
	}

	private void CancelButtonClick(object sender, EventArgs e)
	{
		DialogResult = DialogResult.Cancel;
		Close();
	}

	/// <summary>
	/// Owner-draws each color entry as a 10×10 swatch inset by 2 pixels, with the name drawn 12
	/// pixels from the left. Index -1 (no item) draws only the background.
	/// </summary>
	private void ColorComboBoxDrawItem(object sender, DrawItemEventArgs e)
	{

		e.DrawBackground();
		e.DrawFocusRectangle();

		if (e.Index < 0)
		{
			return;
		}

		Color fillColor = ((ColorItem)colorComboBox.Items[e.Index]).GetColor();
		Color textColor = SystemColors.WindowText;

		// In a disabled combo, both the swatch and the text are drawn in GrayText.
		if ((e.State & DrawItemState.Disabled) == DrawItemState.Disabled)
		{
			fillColor = System.Drawing.SystemColors.GrayText;
			textColor = System.Drawing.SystemColors.GrayText;
		}

		e.Graphics.FillRectangle(new SolidBrush(fillColor), new Rectangle(e.Bounds.X + 2, e.Bounds.Y + 2, 10, 10));;

		e.Graphics.DrawString(((ColorItem) colorComboBox.Items[e.Index]).ToString(), colorComboBox.Font, new SolidBrush((e.State & DrawItemState.Selected) == DrawItemState.Selected ? SystemColors.HighlightText : textColor), e.Bounds.X + 12, e.Bounds.Y);
    }

    /// <summary>
    /// Sets LastInsertedAt to one day before the latest insertion that FindLastInseredAt reports.
    /// If that call returns DateTime.MinValue, the start date is used instead. The label is then
    /// refreshed with the new value.
    /// </summary>
    private void LastInsertedLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {

        if (e.Link.LinkData.ToString() == StringResolver.DecodeString(678260996))
        {
            DateTime lastInserted = currentOrder.FindLastInseredAt();
            if (lastInserted == DateTime.MinValue)
            {
                lastInserted = currentOrder.StartsAt;
            }
            currentOrder.LastInsertedAt = lastInserted.AddDays(-1);
            if (!currentOrder.IsLastInsertedAtNull())
            {
                lastInsertedLinkLabel.Text = String.Format(ResourceStrings2.LocalizedText051(), currentOrder.LastInsertedAt);
            }
            else
            {
                lastInsertedLinkLabel.Text = StringResolver.DecodeString(678247416);
            }
        }
    }

    /// <summary>
    ///Clean up any resources being used.
    ///</summary>
    ///<param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
	{
		// Disposes the designer components container only when called from Dispose, not from the
		// finalizer.
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	#region Vom Windows Form-Designer generierter Code

	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new ComponentResourceManager(typeof(OrderScheduleForm));
		this.cancelButton = new Button();
		this.okButton = new Button();
		this.workdayOnlyCheckBox = new CheckBox();
		this.orderLabel = new Label();
		this.nameLabel = new Label();
		this.nameTextBox = new TextBox();
		this.startsAtPicker = new DateTimePicker();
		this.startsAtLabel = new Label();
		this.scheduleLabel = new Label();
		this.recipientLabel = new Label();
		this.recipientTextBox = new TextBox();
		this.purposeTextBox = new TextBox();
		this.purposeLabel = new Label();
		this.valueFormulaLabel = new Label();
		this.valueFormulaTextBox = new TextBox();
		this.categoryLabel = new Label();
		this.dailyRadioButton = new RadioButton();
		this.weeklyRadioButton = new RadioButton();
		this.monthlyRadioButton = new RadioButton();
		this.yearlyRadioButton = new RadioButton();
		this.schedulePanel = new Panel();
		this.orderComboBox = new ComboBox();
		this.newButton = new Button();
		this.deleteButton = new Button();
		this.autoAddCheckBox = new CheckBox();
		this.accountComboBox = new ComboBox();
		this.accountLabel = new Label();
		this.colorLabel = new Label();
		this.colorComboBox = new ComboBox();
		this.validUntilLabel = new Label();
		this.validUntilPicker = new DateTimePicker();
		this.lastInsertedLinkLabel = new KeywordLinkLabel();
		this.settingsPanel = new CollapsiblePanel2();
		this.orderPanel = new CollapsiblePanel2();
		this.headerPanel = new CollapsiblePanel2();
		this.scheduleTabControl = new FlatTabControl();
		this.dailyTabPage = new TabPage();
		this.dayIntervalLabel = new Label();
		this.daysLabel = new Label();
		this.dayIntervalUpDown = new NumericUpDown();
		this.monthlyTabPage = new TabPage();
		this.monthsLabel = new Label();
		this.monthDayLabel = new System.Windows.Forms.Label();
		this.monthDayOfMonthUpDown = new NumericUpDown();
		this.monthIntervalUpDown = new NumericUpDown();
		this.monthIntervalLabel = new Label();
		this.yearlyTabPage = new TabPage();
		this.yearMonthLabel = new Label();
		this.yearDayLabel = new Label();
		this.yearMonthComboBox = new ComboBox();
		this.yearDayOfMonthUpDown = new NumericUpDown();
		this.weeklyTabPage = new TabPage();
		this.wednesdayCheckBox = new CheckBox();
		this.saturdayCheckBox = new CheckBox();
		this.tuesdayCheckBox = new CheckBox();
		this.fridayCheckBox = new CheckBox();
		this.thursdayCheckBox = new CheckBox();
		this.mondayCheckBox = new CheckBox();
		this.sundayCheckBox = new CheckBox();
		this.weekIntervalLabel = new Label();
		this.weeksLabel = new Label();
		this.weekIntervalUpDown = new NumericUpDown();
		this.categoryComboBox = new CategoryComboBox();
		this.scheduleTabControl.SuspendLayout();
		this.dailyTabPage.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.dayIntervalUpDown)).BeginInit();
		this.monthlyTabPage.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.monthDayOfMonthUpDown)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.monthIntervalUpDown)).BeginInit();
		this.yearlyTabPage.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.yearDayOfMonthUpDown)).BeginInit();
		this.weeklyTabPage.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.weekIntervalUpDown)).BeginInit();
		this.SuspendLayout();
		// 
		// cancelButton
		// 
		resources.ApplyResources(this.cancelButton, StringResolver.DecodeString(678239642));
		this.cancelButton.DialogResult = DialogResult.Cancel;
		this.cancelButton.Name = StringResolver.DecodeString(678239642);
		this.cancelButton.UseVisualStyleBackColor = true;
		this.cancelButton.Click += this.CancelButtonClick;
		// 
		// okButton
		// 
		resources.ApplyResources(this.okButton, StringResolver.DecodeString(678239497));
		this.okButton.DialogResult = DialogResult.OK;
		this.okButton.Name = StringResolver.DecodeString(678239497);
		this.okButton.UseVisualStyleBackColor = true;
		this.okButton.Click += this.OkButtonClick;
		// 
		// workdayOnlyCheckBox
		// 
		resources.ApplyResources(this.workdayOnlyCheckBox, StringResolver.DecodeString(678261016));
		this.workdayOnlyCheckBox.Name = StringResolver.DecodeString(678261016);
		this.workdayOnlyCheckBox.UseVisualStyleBackColor = true;
		// 
		// orderLabel
		// 
		resources.ApplyResources(this.orderLabel, StringResolver.DecodeString(678238596));
		this.orderLabel.Name = StringResolver.DecodeString(678238596);
		// 
		// nameLabel
		// 
		resources.ApplyResources(this.nameLabel, StringResolver.DecodeString(678241859));
		this.nameLabel.Name = StringResolver.DecodeString(678241859);
		// 
		// nameTextBox
		// 
		resources.ApplyResources(this.nameTextBox, StringResolver.DecodeString(678262870));
		this.nameTextBox.Name = StringResolver.DecodeString(678262870);
		// 
		// startsAtPicker
		// 
		this.startsAtPicker.Format = DateTimePickerFormat.Short;
		resources.ApplyResources(this.startsAtPicker, StringResolver.DecodeString(678261028));
		this.startsAtPicker.Name = StringResolver.DecodeString(678261028);
		// 
		// startsAtLabel
		// 
		resources.ApplyResources(this.startsAtLabel, StringResolver.DecodeString(678235296));
		this.startsAtLabel.Name = StringResolver.DecodeString(678235296);
		// 
		// scheduleLabel
		// 
		resources.ApplyResources(this.scheduleLabel, StringResolver.DecodeString(678240241));
		this.scheduleLabel.Name = StringResolver.DecodeString(678240241);
		// 
		// recipientLabel
		// 
		resources.ApplyResources(this.recipientLabel, StringResolver.DecodeString(678261051));
		this.recipientLabel.Name = StringResolver.DecodeString(678261051);
		// 
		// recipientTextBox
		// 
		this.recipientTextBox.AutoCompleteMode = AutoCompleteMode.Suggest;
		this.recipientTextBox.AutoCompleteSource = AutoCompleteSource.CustomSource;
		resources.ApplyResources(this.recipientTextBox, StringResolver.DecodeString(678238695));
		this.recipientTextBox.Name = StringResolver.DecodeString(678238695);
		// 
		// purposeTextBox
		// 
		this.purposeTextBox.AutoCompleteMode = AutoCompleteMode.Suggest;
		this.purposeTextBox.AutoCompleteSource = AutoCompleteSource.CustomSource;
		resources.ApplyResources(this.purposeTextBox, StringResolver.DecodeString(678238706));
		this.purposeTextBox.Name = StringResolver.DecodeString(678238706);
		// 
		// purposeLabel
		// 
		resources.ApplyResources(this.purposeLabel, StringResolver.DecodeString(678261065));
		this.purposeLabel.Name = StringResolver.DecodeString(678261065);
		// 
		// valueFormulaLabel
		// 
		resources.ApplyResources(this.valueFormulaLabel, StringResolver.DecodeString(678238482));
		this.valueFormulaLabel.Name = StringResolver.DecodeString(678238482);
		// 
		// valueFormulaTextBox
		// 
		resources.ApplyResources(this.valueFormulaTextBox, StringResolver.DecodeString(678238496));
		this.valueFormulaTextBox.Name = StringResolver.DecodeString(678238496);
		// 
		// categoryLabel
		// 
		resources.ApplyResources(this.categoryLabel, StringResolver.DecodeString(678238519));
		this.categoryLabel.Name = StringResolver.DecodeString(678238519);
		// 
		// dailyRadioButton
		// 
		resources.ApplyResources(this.dailyRadioButton, StringResolver.DecodeString(678261087));
		this.dailyRadioButton.Checked = true;
		this.dailyRadioButton.Name = StringResolver.DecodeString(678261087);
		this.dailyRadioButton.TabStop = true;
		this.dailyRadioButton.UseVisualStyleBackColor = true;
		this.dailyRadioButton.CheckedChanged += this.ScheduleTypeChanged;
		// 
		// weeklyRadioButton
		// 
		resources.ApplyResources(this.weeklyRadioButton, StringResolver.DecodeString(678261101));
		this.weeklyRadioButton.Name = StringResolver.DecodeString(678261101);
		this.weeklyRadioButton.UseVisualStyleBackColor = true;
		this.weeklyRadioButton.CheckedChanged += this.ScheduleTypeChanged;
		// 
		// monthlyRadioButton
		// 
		resources.ApplyResources(this.monthlyRadioButton, StringResolver.DecodeString(678261116));
		this.monthlyRadioButton.Name = StringResolver.DecodeString(678261116);
		this.monthlyRadioButton.UseVisualStyleBackColor = true;
		this.monthlyRadioButton.CheckedChanged += this.ScheduleTypeChanged;
		// 
		// yearlyRadioButton
		// 
		resources.ApplyResources(this.yearlyRadioButton, StringResolver.DecodeString(678260876));
		this.yearlyRadioButton.Name = StringResolver.DecodeString(678260876);
		this.yearlyRadioButton.UseVisualStyleBackColor = true;
		this.yearlyRadioButton.CheckedChanged += this.ScheduleTypeChanged;
		// 
		// schedulePanel
		// 
		resources.ApplyResources(this.schedulePanel, StringResolver.DecodeString(678260867));
		this.schedulePanel.Name = StringResolver.DecodeString(678260867);
		// 
		// orderComboBox
		// 
		this.orderComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
		this.orderComboBox.FormattingEnabled = true;
		resources.ApplyResources(this.orderComboBox, StringResolver.DecodeString(678260883));
		this.orderComboBox.Name = StringResolver.DecodeString(678260883);
		this.orderComboBox.SelectedIndexChanged += this.OrderComboBoxSelectedIndexChanged;
		// 
		// newButton
		// 
		resources.ApplyResources(this.newButton, StringResolver.DecodeString(678262964));
		this.newButton.Name = StringResolver.DecodeString(678262964);
		this.newButton.UseVisualStyleBackColor = true;
		this.newButton.Click += this.NewButtonClick;
		// 
		// deleteButton
		// 
		resources.ApplyResources(this.deleteButton, StringResolver.DecodeString(678238820));
		this.deleteButton.Name = StringResolver.DecodeString(678238820);
		this.deleteButton.UseVisualStyleBackColor = true;
		this.deleteButton.Click += this.DeleteButtonClick;
		// 
		// autoAddCheckBox
		// 
		resources.ApplyResources(this.autoAddCheckBox, StringResolver.DecodeString(678260898));
		this.autoAddCheckBox.Name = StringResolver.DecodeString(678260898);
		this.autoAddCheckBox.UseVisualStyleBackColor = true;
		// 
		// accountComboBox
		// 
		this.accountComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
		this.accountComboBox.FormattingEnabled = true;
		resources.ApplyResources(this.accountComboBox, StringResolver.DecodeString(678260919));
		this.accountComboBox.Name = StringResolver.DecodeString(678260919);
		// 
		// accountLabel
		// 
		resources.ApplyResources(this.accountLabel, StringResolver.DecodeString(678260935));
		this.accountLabel.Name = StringResolver.DecodeString(678260935);
		// 
		// colorLabel
		// 
		resources.ApplyResources(this.colorLabel, StringResolver.DecodeString(678260949));
		this.colorLabel.Name = StringResolver.DecodeString(678260949);
		// 
		// colorComboBox
		// 
		this.colorComboBox.DrawMode = DrawMode.OwnerDrawFixed;
		this.colorComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
		this.colorComboBox.FormattingEnabled = true;
		resources.ApplyResources(this.colorComboBox, StringResolver.DecodeString(678238977));
		this.colorComboBox.Name = StringResolver.DecodeString(678238977);
		this.colorComboBox.DrawItem += this.ColorComboBoxDrawItem;
		// 
		// validUntilLabel
		// 
		resources.ApplyResources(this.validUntilLabel, StringResolver.DecodeString(678260971));
		this.validUntilLabel.Name = StringResolver.DecodeString(678260971);
		// 
		// validUntilPicker
		// 
		this.validUntilPicker.Format = DateTimePickerFormat.Short;
		resources.ApplyResources(this.validUntilPicker, StringResolver.DecodeString(678260984));
		this.validUntilPicker.Name = StringResolver.DecodeString(678260984);
		// 
		// lastInsertedLinkLabel
		// 
		this.lastInsertedLinkLabel.SetLinksEnabled(true);
		resources.ApplyResources(this.lastInsertedLinkLabel, StringResolver.DecodeString(678260749));
		this.lastInsertedLinkLabel.LinkBehavior = LinkBehavior.HoverUnderline;
		this.lastInsertedLinkLabel.LinkColor = Color.FromArgb(((int)(((byte)(21)))), ((int)(((byte)(66)))), ((int)(((byte)(146)))));
		this.lastInsertedLinkLabel.Name = StringResolver.DecodeString(678260749);
		this.lastInsertedLinkLabel.SetLinkValues(StringResolver.DecodeString(678260996));
		this.lastInsertedLinkLabel.SetLinkTexts(ResourceStrings2.LocalizedText051().Split('{')[0].Trim());
		this.lastInsertedLinkLabel.LinkClicked += this.LastInsertedLinkClicked;
		// 
		// settingsPanel
		// 
		resources.ApplyResources(this.settingsPanel, StringResolver.DecodeString(678235471));
		this.settingsPanel.SetExpandable(false);
		this.settingsPanel.Name = StringResolver.DecodeString(678235471);
		// 
		// orderPanel
		// 
		resources.ApplyResources(this.orderPanel, StringResolver.DecodeString(678264775));
		this.orderPanel.SetExpandable(false);
		this.orderPanel.Name = StringResolver.DecodeString(678264775);
		// 
		// headerPanel
		// 
		resources.ApplyResources(this.headerPanel, StringResolver.DecodeString(678239437));
		this.headerPanel.SetExpandable(false);
		this.headerPanel.Name = StringResolver.DecodeString(678239437);
		this.headerPanel.Text = null;
		// 
		// scheduleTabControl
		// 
		this.scheduleTabControl.Controls.Add(this.dailyTabPage);
		this.scheduleTabControl.Controls.Add(this.monthlyTabPage);
		this.scheduleTabControl.Controls.Add(this.yearlyTabPage);
		this.scheduleTabControl.Controls.Add(this.weeklyTabPage);
		resources.ApplyResources(this.scheduleTabControl, StringResolver.DecodeString(678264654));
		this.scheduleTabControl.Name = StringResolver.DecodeString(678264654);
		this.scheduleTabControl.SelectedIndex = 0;
		this.scheduleTabControl.SizeMode = TabSizeMode.Fixed;
		// 
		// dailyTabPage
		// 
		this.dailyTabPage.BackColor = System.Drawing.Color.FromArgb(227, 239, 255);
		this.dailyTabPage.Controls.Add(this.dayIntervalLabel);
		this.dailyTabPage.Controls.Add(this.daysLabel);
		this.dailyTabPage.Controls.Add(this.dayIntervalUpDown);
		resources.ApplyResources(this.dailyTabPage, StringResolver.DecodeString(678260760));
		this.dailyTabPage.Name = StringResolver.DecodeString(678260760);
		// 
		// dayIntervalLabel
		// 
		resources.ApplyResources(this.dayIntervalLabel, StringResolver.DecodeString(678239159));
		this.dayIntervalLabel.Name = StringResolver.DecodeString(678239159);
		// 
		// daysLabel
		// 
		resources.ApplyResources(this.daysLabel, StringResolver.DecodeString(678238249));
		this.daysLabel.Name = StringResolver.DecodeString(678238249);
		// 
		// dayIntervalUpDown
		// 
		resources.ApplyResources(this.dayIntervalUpDown, StringResolver.DecodeString(678260782));
		this.dayIntervalUpDown.Maximum = new decimal(new int[] {365, 0, 0, 0});
		this.dayIntervalUpDown.Minimum = new decimal(new int[] {1, 0, 0, 0});
		this.dayIntervalUpDown.Name = StringResolver.DecodeString(678260782);
		this.dayIntervalUpDown.Value = new decimal(new int[] {1, 0, 0, 0});
		// 
		// monthlyTabPage
		// 
		this.monthlyTabPage.BackColor = System.Drawing.Color.FromArgb(227, 239, 255);
		this.monthlyTabPage.Controls.Add(this.monthsLabel);
		this.monthlyTabPage.Controls.Add(this.monthDayLabel);
		this.monthlyTabPage.Controls.Add(this.monthDayOfMonthUpDown);
		this.monthlyTabPage.Controls.Add(this.monthIntervalUpDown);
		this.monthlyTabPage.Controls.Add(this.monthIntervalLabel);
		resources.ApplyResources(this.monthlyTabPage, StringResolver.DecodeString(678260789));
		this.monthlyTabPage.Name = StringResolver.DecodeString(678260789);
		// 
		// monthsLabel
		// 
		resources.ApplyResources(this.monthsLabel, StringResolver.DecodeString(678235264));
		this.monthsLabel.Name = StringResolver.DecodeString(678235264);
		// 
		// monthDayLabel
		// 
		resources.ApplyResources(this.monthDayLabel, StringResolver.DecodeString(678238992));
		this.monthDayLabel.Name = StringResolver.DecodeString(678238992);
		// 
		// monthDayOfMonthUpDown
		// 
		resources.ApplyResources(this.monthDayOfMonthUpDown, StringResolver.DecodeString(678260805));
		this.monthDayOfMonthUpDown.Maximum = new decimal(new int[] {31, 0, 0, 0});
		this.monthDayOfMonthUpDown.Minimum = new decimal(new int[] {1, 0, 0, 0});
		this.monthDayOfMonthUpDown.Name = StringResolver.DecodeString(678260805);
		this.monthDayOfMonthUpDown.Value = new decimal(new int[] {1, 0, 0, 0});
		// 
		// monthIntervalUpDown
		// 
		resources.ApplyResources(this.monthIntervalUpDown, StringResolver.DecodeString(678260844));
		this.monthIntervalUpDown.Maximum = new decimal(new int[] {12, 0, 0, 0});
		this.monthIntervalUpDown.Minimum = new decimal(new int[] {1, 0, 0, 0});
		this.monthIntervalUpDown.Name = StringResolver.DecodeString(678260844);
		this.monthIntervalUpDown.Value = new decimal(new int[] {1, 0, 0, 0});
		// 
		// monthIntervalLabel
		// 
		resources.ApplyResources(this.monthIntervalLabel, StringResolver.DecodeString(678239188));
		this.monthIntervalLabel.Name = StringResolver.DecodeString(678239188);
		// 
		// yearlyTabPage
		// 
		this.yearlyTabPage.BackColor = System.Drawing.Color.FromArgb(227, 239, 255);
		this.yearlyTabPage.Controls.Add(this.yearMonthLabel);
		this.yearlyTabPage.Controls.Add(this.yearDayLabel);
		this.yearlyTabPage.Controls.Add(this.yearMonthComboBox);
		this.yearlyTabPage.Controls.Add(this.yearDayOfMonthUpDown);
		resources.ApplyResources(this.yearlyTabPage, StringResolver.DecodeString(678260855));
		this.yearlyTabPage.Name = StringResolver.DecodeString(678260855);
		// 
		// yearMonthLabel
		// 
		resources.ApplyResources(this.yearMonthLabel, StringResolver.DecodeString(678261638));
		this.yearMonthLabel.Name = StringResolver.DecodeString(678261638);
		// 
		// yearDayLabel
		// 
		resources.ApplyResources(this.yearDayLabel, StringResolver.DecodeString(678242171));
		this.yearDayLabel.Name = StringResolver.DecodeString(678242171);
		// 
		// yearMonthComboBox
		// 
		this.yearMonthComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
		this.yearMonthComboBox.FormattingEnabled = true;
		this.yearMonthComboBox.Items.AddRange(new object[] {resources.GetString(StringResolver.DecodeString(678261652)), resources.GetString(StringResolver.DecodeString(678261667)), resources.GetString(StringResolver.DecodeString(678261707)), resources.GetString(StringResolver.DecodeString(678261715)), resources.GetString(StringResolver.DecodeString(678261755)), resources.GetString(StringResolver.DecodeString(678261507)), resources.GetString(StringResolver.DecodeString(678261547)), resources.GetString(StringResolver.DecodeString(678261555)), resources.GetString(StringResolver.DecodeString(678261595)), resources.GetString(StringResolver.DecodeString(678261603)), resources.GetString(StringResolver.DecodeString(678261387)), resources.GetString(StringResolver.DecodeString(678261420))});
		resources.ApplyResources(this.yearMonthComboBox, StringResolver.DecodeString(678261429));
		this.yearMonthComboBox.Name = StringResolver.DecodeString(678261429);
		// 
		// yearDayOfMonthUpDown
		// 
		resources.ApplyResources(this.yearDayOfMonthUpDown, StringResolver.DecodeString(678261446));
		this.yearDayOfMonthUpDown.Maximum = new decimal(new int[] {31, 0, 0, 0});
		this.yearDayOfMonthUpDown.Minimum = new decimal(new int[] {1, 0, 0, 0});
		this.yearDayOfMonthUpDown.Name = StringResolver.DecodeString(678261446);
		this.yearDayOfMonthUpDown.Value = new decimal(new int[] {1, 0, 0, 0});
		// 
		// weeklyTabPage
		// 
		this.weeklyTabPage.BackColor = System.Drawing.Color.FromArgb(227, 239, 255);
		this.weeklyTabPage.Controls.Add(this.wednesdayCheckBox);
		this.weeklyTabPage.Controls.Add(this.saturdayCheckBox);
		this.weeklyTabPage.Controls.Add(this.tuesdayCheckBox);
		this.weeklyTabPage.Controls.Add(this.fridayCheckBox);
		this.weeklyTabPage.Controls.Add(this.thursdayCheckBox);
		this.weeklyTabPage.Controls.Add(this.mondayCheckBox);
		this.weeklyTabPage.Controls.Add(this.sundayCheckBox);
		this.weeklyTabPage.Controls.Add(this.weekIntervalLabel);
		this.weeklyTabPage.Controls.Add(this.weeksLabel);
		this.weeklyTabPage.Controls.Add(this.weekIntervalUpDown);
		resources.ApplyResources(this.weeklyTabPage, StringResolver.DecodeString(678261484));
		this.weeklyTabPage.Name = StringResolver.DecodeString(678261484);
		// 
		// wednesdayCheckBox
		// 
		resources.ApplyResources(this.wednesdayCheckBox, StringResolver.DecodeString(678261475));
		this.wednesdayCheckBox.Name = StringResolver.DecodeString(678261475);
		this.wednesdayCheckBox.UseVisualStyleBackColor = true;
		// 
		// saturdayCheckBox
		// 
		resources.ApplyResources(this.saturdayCheckBox, StringResolver.DecodeString(678261260));
		this.saturdayCheckBox.Name = StringResolver.DecodeString(678261260);
		this.saturdayCheckBox.UseVisualStyleBackColor = true;
		// 
		// tuesdayCheckBox
		// 
		resources.ApplyResources(this.tuesdayCheckBox, StringResolver.DecodeString(678261277));
		this.tuesdayCheckBox.Name = StringResolver.DecodeString(678261277);
		this.tuesdayCheckBox.UseVisualStyleBackColor = true;
		// 
		// fridayCheckBox
		// 
		resources.ApplyResources(this.fridayCheckBox, StringResolver.DecodeString(678261294));
		this.fridayCheckBox.Name = StringResolver.DecodeString(678261294);
		this.fridayCheckBox.UseVisualStyleBackColor = true;
		// 
		// thursdayCheckBox
		// 
		resources.ApplyResources(this.thursdayCheckBox, StringResolver.DecodeString(678261311));
		this.thursdayCheckBox.Name = StringResolver.DecodeString(678261311);
		this.thursdayCheckBox.UseVisualStyleBackColor = true;
		// 
		// mondayCheckBox
		// 
		resources.ApplyResources(this.mondayCheckBox, StringResolver.DecodeString(678261320));
		this.mondayCheckBox.Name = StringResolver.DecodeString(678261320);
		this.mondayCheckBox.UseVisualStyleBackColor = true;
		// 
		// sundayCheckBox
		// 
		resources.ApplyResources(this.sundayCheckBox, StringResolver.DecodeString(678261337));
		this.sundayCheckBox.Name = StringResolver.DecodeString(678261337);
		this.sundayCheckBox.UseVisualStyleBackColor = true;
		// 
		// weekIntervalLabel
		// 
		resources.ApplyResources(this.weekIntervalLabel, StringResolver.DecodeString(678238327));
		this.weekIntervalLabel.Name = StringResolver.DecodeString(678238327);
		// 
		// weeksLabel
		// 
		resources.ApplyResources(this.weeksLabel, StringResolver.DecodeString(678238306));
		this.weeksLabel.Name = StringResolver.DecodeString(678238306);
		// 
		// weekIntervalUpDown
		// 
		resources.ApplyResources(this.weekIntervalUpDown, StringResolver.DecodeString(678261354));
		this.weekIntervalUpDown.Maximum = new decimal(new int[] {53, 0, 0, 0});
		this.weekIntervalUpDown.Minimum = new decimal(new int[] {1, 0, 0, 0});
		this.weekIntervalUpDown.Name = StringResolver.DecodeString(678261354);
		this.weekIntervalUpDown.Value = new decimal(new int[] {1, 0, 0, 0});
		// 
		// categoryComboBox
		// 
		this.categoryComboBox.DrawMode = DrawMode.OwnerDrawFixed;
		resources.ApplyResources(this.categoryComboBox, StringResolver.DecodeString(678238534));
		this.categoryComboBox.Name = StringResolver.DecodeString(678238534);
		// 
		// OrderScheduleForm
		// 
		resources.ApplyResources(this, StringResolver.DecodeString(678239485));
		this.AutoScaleMode = AutoScaleMode.Font;
		this.Controls.Add(this.lastInsertedLinkLabel);
		this.Controls.Add(this.validUntilLabel);
		this.Controls.Add(this.validUntilPicker);
		this.Controls.Add(this.colorLabel);
		this.Controls.Add(this.colorComboBox);
		this.Controls.Add(this.accountLabel);
		this.Controls.Add(this.accountComboBox);
		this.Controls.Add(this.autoAddCheckBox);
		this.Controls.Add(this.deleteButton);
		this.Controls.Add(this.newButton);
		this.Controls.Add(this.settingsPanel);
		this.Controls.Add(this.orderComboBox);
		this.Controls.Add(this.schedulePanel);
		this.Controls.Add(this.yearlyRadioButton);
		this.Controls.Add(this.monthlyRadioButton);
		this.Controls.Add(this.weeklyRadioButton);
		this.Controls.Add(this.dailyRadioButton);
		this.Controls.Add(this.recipientLabel);
		this.Controls.Add(this.recipientTextBox);
		this.Controls.Add(this.purposeTextBox);
		this.Controls.Add(this.purposeLabel);
		this.Controls.Add(this.valueFormulaLabel);
		this.Controls.Add(this.valueFormulaTextBox);
		this.Controls.Add(this.categoryLabel);
		this.Controls.Add(this.categoryComboBox);
		this.Controls.Add(this.scheduleLabel);
		this.Controls.Add(this.startsAtLabel);
		this.Controls.Add(this.startsAtPicker);
		this.Controls.Add(this.orderPanel);
		this.Controls.Add(this.nameTextBox);
		this.Controls.Add(this.nameLabel);
		this.Controls.Add(this.orderLabel);
		this.Controls.Add(this.workdayOnlyCheckBox);
		this.Controls.Add(this.headerPanel);
		this.Controls.Add(this.okButton);
		this.Controls.Add(this.cancelButton);
		this.Controls.Add(this.scheduleTabControl);
		this.FormBorderStyle = FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = StringResolver.DecodeString(678261363);
		this.ShowInTaskbar = false;
		this.FormClosing += this.FormClosingHandler;
		this.scheduleTabControl.ResumeLayout(false);
		this.dailyTabPage.ResumeLayout(false);
		this.dailyTabPage.PerformLayout();
		((System.ComponentModel.ISupportInitialize)(this.dayIntervalUpDown)).EndInit();
		this.monthlyTabPage.ResumeLayout(false);
		this.monthlyTabPage.PerformLayout();
		((System.ComponentModel.ISupportInitialize)(this.monthDayOfMonthUpDown)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.monthIntervalUpDown)).EndInit();
		this.yearlyTabPage.ResumeLayout(false);
		this.yearlyTabPage.PerformLayout();
		((System.ComponentModel.ISupportInitialize)(this.yearDayOfMonthUpDown)).EndInit();
		this.weeklyTabPage.ResumeLayout(false);
		this.weeklyTabPage.PerformLayout();
		((System.ComponentModel.ISupportInitialize)(this.weekIntervalUpDown)).EndInit();
		this.ResumeLayout(false);
		this.PerformLayout();

	}

	#endregion
}
