/*
 * Drives MainForm the way a user would. Program.Start builds the window on a temporary data
 * folder, and private controls and methods are reached through reflection with Field and the
 * editor's Save. Each modal dialog is answered by the next action queued with Answer. The Answers
 * filter is added in the constructor and removed in Dispose, and it checks on every message before
 * dispatch, so a dialog is answered as soon as it shows. Dialogs with no queued answer are
 * cancelled and listed in Unexpected, which most tests assert to be empty, and Start(false) and
 * Restart reopen the same folder to check what was saved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using calraFen;
using Xunit;

namespace calraFen.Tests.Main
{
	/// <summary>
	/// Each job as the main window runs it: its own handlers, with the dialogs they open answered as a user would,
	/// on a temporary data folder (the one under the user's application data, pointed at by XDG_CONFIG_HOME)
	/// </summary>
	public sealed class MainWindowTests : IDisposable
	{
		/// <summary>
		/// Static, so one queue and one list serve every window and every start within a test;
		/// Start clears Unexpected and Dispose clears Pending.
		/// </summary>
		private static readonly Answers Dialogs = new Answers();
		private MainForm window;
		private string root;
		private string folder;

		/// <summary>
		/// The answers stand only while a test of this class runs (the other tests count the windows they see)
		/// </summary>
		public MainWindowTests()
		{
			// xUnit creates the class once per test, so each test adds the filter here and Dispose
			// removes it.
			Application.AddMessageFilter(Dialogs);
		}

		/// <summary>
		/// Answers the modal windows in turn as they open (before the message loop goes idle); a window nobody
		/// expects is cancelled and recorded
		/// </summary>
		private sealed class Answers : IMessageFilter
		{
			/// <summary>
			/// Answers in the order the dialogs are expected to open; each one is used once.
			/// </summary>
			internal readonly Queue<Action<Form>> Pending = new Queue<Action<Form>>();
			internal readonly List<string> Unexpected = new List<string>();
			/// <summary>
			/// Forms that were answered and are still visible, so later messages do not answer the
			/// same dialog a second time.
			/// </summary>
			private readonly HashSet<Form> answered = new HashSet<Form>();

			public bool PreFilterMessage(ref Message m)
			{
				foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
				{
					// Only visible modal forms not yet in answered are handled; Add returns false
					// for a form that was already answered.
					if (!form.Modal || !form.Visible || !answered.Add(form))
						continue;
					// Once the form is hidden it leaves the set, so the same form object shown
					// again gets a fresh answer.
					form.VisibleChanged += delegate { if (!form.Visible) answered.Remove(form); };
					if (Pending.Count == 0)
					{
						Unexpected.Add(form.GetType().Name + ": " + form.Text);
						// Cancel closes an unexpected dialog, so the test goes on and fails on
						// Unexpected instead of hanging.
						form.DialogResult = DialogResult.Cancel;
					}
					else
						Pending.Dequeue()(form);
				}
				// Returning false lets every message go on to its window; the filter only watches.
				return false;
			}
		}

		/// <summary>
		/// Queued answers are taken strictly in order, so the list must match the order in which
		/// dialogs open, notices included.
		/// </summary>
		private static void Answer(params Action<Form>[] answers)
		{
			foreach (Action<Form> answer in answers)
				Dialogs.Pending.Enqueue(answer);
		}

		/// <summary>
		/// Setting DialogResult on a modal form closes it with that result.
		/// </summary>
		private static Action<Form> Result(DialogResult result)
		{
			return form => form.DialogResult = result;
		}

		/// <summary>
		/// Reads an instance field, public or not, by name from the object's runtime type. A wrong
		/// name makes GetField return null, and the call then throws.
		/// </summary>
		private static T Field<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
		}

		/// <summary>
		/// Program start as Main runs it; fresh: on a new data folder with the default categories
		/// </summary>
		private void Start(bool fresh)
		{
			// Invariant culture keeps typed amounts such as -45.90 and the asserts the same on
			// every machine.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
			// Without fresh, the previous root, folder and XDG_CONFIG_HOME are kept, which is how
			// Restart reopens the same data.
			if (fresh)
			{
				root = Path.Combine(Path.GetTempPath(), "calraFen-main-" + Guid.NewGuid().ToString("N"));
				folder = Path.Combine(root, "calraFen");
				Directory.CreateDirectory(folder);
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Categories.xml"), Path.Combine(folder, "Categories.xml"));
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root);
			}
			// AppData is static, so its state is cleared to look like a new process before
			// Program.Start loads again.
			AppData.Database.Clear();
			AppData.Keys.Clear();
			AppData.DirtyAccounts.Clear();
			AppData.Settings = null;
			Dialogs.Unexpected.Clear();
			// Showing the window and pumping messages lets its start-up work run, and the filter
			// answers the dialogs that come with it.
			window = Program.Start();
			window.Show();
			Application.DoEvents();
		}

		/// <summary>
		/// Closes the window as the user does (answering the save prompt if one comes) and starts again
		/// </summary>
		private void Restart(params Action<Form>[] answers)
		{
			// Answers are queued before Close, because closing and the following start may both
			// open dialogs.
			Answer(answers);
			window.Close();
			window.Dispose();
			Start(false);
		}

		public void Dispose()
		{
			// Leftover answers are dropped so they cannot answer a dialog in the next test.
			Dialogs.Pending.Clear();
			AppData.DirtyAccounts.Clear();
			if (window != null)
			{
				window.Close();
				window.Dispose();
			}
			// Removes Program.OnStatus from AppData's static status event, so it does not stay
			// registered for later tests.
			AppData.RemoveStatusChanged(Program.OnStatus);
			Application.RemoveMessageFilter(Dialogs);
		}

		private EntryEditor Editor
		{
			get { return Field<EntryEditor>(window, "editor"); }
		}

		private DataGridView Grid
		{
			get { return Field<DataGridView>(window, "entryGrid"); }
		}

		private List<Data.EntriesRow> Listed()
		{
			// First checks that the grid is bound to the entries table's DefaultView, then returns
			// the rows in the view's order, the order the tests index into.
			Assert.Same(AppData.Database.GetTransactionsTable().DefaultView, Grid.DataSource);
			return AppData.Database.GetTransactionsTable().DefaultView.Cast<DataRowView>().Select(r => (Data.EntriesRow)r.Row).ToList();
		}

		/// <summary>
		/// Types an entry into the docked entry editor and saves it as its Add link does
		/// </summary>
		private void Enter(string amount, string recipient, string tags = "", Action<EntryEditor> more = null)
		{
			// Fills the editor's private fields directly and calls its non-public Save through
			// reflection. DoEvents then lets the window process the result.
			EntryEditor editor = Editor;
			Field<TextBox>(editor, "amountBox").Text = amount;
			Field<TextBox>(editor, "recipientBox").Text = recipient;
			Field<TagTextBox>(editor, "textboxTags").Text = tags;
			if (more != null)
				more(editor);
			typeof(EntryEditor).GetMethod("Save", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(editor, null);
			Application.DoEvents();
		}

		/// <summary>
		/// Grid rows are matched by their bound DataRow, so the selection works whatever the sort
		/// order.
		/// </summary>
		private void Select(params Data.EntriesRow[] entries)
		{
			Grid.ClearSelection();
			foreach (DataGridViewRow row in Grid.Rows)
				row.Selected = entries.Contains(((DataRowView)row.DataBoundItem).Row);
		}

		private Data.AccountsRow Account(string name)
		{
			return AppData.Database.GetAccountsTable().Single(a => a.Accountname == name);
		}

		private static Action<Form> NewAccount(string name, string initialValue, string password)
		{
			return form =>
			{
				Field<TextBox>(form, "txtAccountname").Text = name;
				Field<TextBox>(form, "txtInitValue").Text = initialValue;
				if (password != null)
				{
					// Queued before the password box is checked, so a dialog that opens while the
					// password is set up is answered OK instead of being cancelled as unexpected.
					Answer(Result(DialogResult.OK));
					Field<CheckBox>(form, "chkPassword").Checked = true;
					Field<TextBox>(form, "txtPassword").Text = password;
					Field<TextBox>(form, "txtRepeat").Text = password;
				}
				form.DialogResult = DialogResult.OK;
			};
		}

		private static Action<Form> Password(string password)
		{
			return form =>
			{
				Field<TextBox>(form, "passwordTextBox").Text = password;
				form.DialogResult = DialogResult.OK;
			};
		}

		[Fact]
		public void Start_OnNewFolder_ShowsDefaultAccountWithTheColumnsTable()
		{
			Start(true);

			// The default account's name comes from the resource string. The grid shows exactly
			// the visible columns of the column table, in their DisplayOrder.
			Assert.Equal(ResourceStrings2.LocalizedText109(), AppData.GetCurrentAccount().Accountname);
			var visible = AppData.Database.GetBalancesTable().Where(c => c.Visible).OrderBy(c => c.DisplayOrder).Select(c => c.Name);
			Assert.Equal(visible, Grid.Columns.Cast<DataGridViewColumn>().Select(c => c.Name));
			Assert.NotNull(AppData.Rules);
			Assert.Empty(Dialogs.Unexpected);
		}

		[Fact]
		public void Accounts_NewWithEmptyInitialValueAndWithPassword_SavedAndReopenedOnlyWithThePassword()
		{
			Start(true);
			Answer(NewAccount("Giro", "", null));
			window.NewAccount();
			Answer(NewAccount("Sparen", "50", "geheim"));
			window.NewAccount();
			// The account created last becomes the current one, and an empty initial value is
			// stored as 0.
			Assert.Equal("Sparen", AppData.GetCurrentAccount().Accountname);
			Assert.Equal(0m, Account("Giro").InitialValue);
			window.SaveAccounts();
			Assert.Contains("EncryptedAccount", File.ReadAllText(Account("Sparen").Filename));

			// Each wrong password is followed by one more dialog, answered OK. With the right
			// password the encrypted account loads with its initial value 50.
			Action<Form> refused = Result(DialogResult.OK);
			Restart(Password("falsch"), refused, Password("geheim"));
			Assert.Equal(50m, Account("Sparen").InitialValue);

			// Three wrong passwords in a row, each followed by its dialog, leave the account
			// unloaded.
			Restart(Password("falsch"), refused, Password("falsch"), refused, Password("falsch"), refused);
			Assert.DoesNotContain(AppData.Database.GetAccountsTable(), a => a.Accountname == "Sparen");
			Assert.Empty(Dialogs.Unexpected);
		}

		[Fact]
		public void Entries_TaggedSplitAndTransfer_ListedWithCounterEntry()
		{
			Start(true);
			// Sparen is created first, so Giro, created last, is current and receives the entries.
			Answer(NewAccount("Sparen", "0", null));
			window.NewAccount();
			Answer(NewAccount("Giro", "100", null));
			window.NewAccount();

			Enter("-45.90", "Markt", "essen, haushalt");
			// A split entry typed with amount 0 takes its value from its parts: -3 + -7 = -10.
			Enter("0", "Drogerie", "", e =>
			{
				Field<RadioButton>(e, "rbSplit").Checked = true;
				Field<SplitEntryList>(e, "splitEntries").Add(new SplitEntry("Seife", null, -3m));
				Field<SplitEntryList>(e, "splitEntries").Add(new SplitEntry("Creme", null, -7m));
			});
			// Saving the transfer opens two dialogs, and both are answered OK.
			Answer(Result(DialogResult.OK), Result(DialogResult.OK));
			Enter("-200", "Umbuchung", "", e =>
			{
				Field<RadioButton>(e, "rbTransfer").Checked = true;
				ComboBox accounts = Field<ComboBox>(e, "cboAccounts");
				accounts.SelectedItem = accounts.Items.Cast<NamedValue<Guid>>().Single(a => a.GetValue() == Account("Sparen").ID);
			});

			List<Data.EntriesRow> listed = Listed();
			Assert.Equal(new[] { -45.90m, -10m, -200m }, listed.Select(e => e.Value));
			Assert.Equal(new[] { "essen", "haushalt" }, listed[0].Tags().Cast<string>());
			Assert.Equal(new[] { "Seife", "Creme" }, listed[1].GetSplitEntriesRows().Select(s => s.Text));
			// Giro's balance: initial 100 - 45.90 - 10 - 200 = -155.90.
			Assert.Equal(-155.90m, AppData.GetCurrentBalance());
			// The transfer has a counter entry on Sparen with the opposite sign.
			Data.EntriesRow contra = listed[2].GetContraEntry();
			Assert.Equal(Account("Sparen").ID, contra.AccountID);
			Assert.Equal(200m, contra.Value);
			Assert.Contains("essen", AppData.TagHints.Cast<string>());
			Assert.Empty(Dialogs.Unexpected);
		}

		[Fact]
		public void Entries_EditedAsFavouriteAndDeleted()
		{
			Start(true);
			Enter("-10", "Kiosk");
			Enter("-20", "Bäcker", "brot, lohn");
			// Index 1 of the list is the Bäcker entry.
			Select(Listed()[1]);
			window.EditEntry();
			Assert.Equal("brot, lohn", Field<TagTextBox>(Editor, "textboxTags").Text);
			// Yes answers the dialog that saving the edited entry brings up. The entry is then
			// replaced rather than added, as the two listed values show.
			Answer(Result(DialogResult.Yes));
			Enter("-25", "Bäcker", "", e => Field<CheckBox>(e, "checkboxFavorite").Checked = true);

			Assert.Equal(new[] { -10m, -25m }, Listed().Select(e => e.Value));
			// Marking the entry as a favourite puts exactly one control in the favourites panel.
			Assert.Single(Field<EntryListPanel>(window, "favourites").Controls.Cast<Control>());
			Select(Listed()[0]);
			window.DeleteEntries();
			Assert.Equal(new[] { "Bäcker" }, Listed().Select(e => e.Recipient));
			Assert.Contains(AppData.GetCurrentAccount().ID, AppData.DirtyAccounts);
			window.SaveAccounts();
			// The deletion reaches the file only through SaveAccounts.
			Assert.DoesNotContain("Kiosk", File.ReadAllText(AppData.GetCurrentAccount().Filename));
			Assert.Empty(Dialogs.Unexpected);
		}

		[Fact]
		public void Entries_EditedAndSavedAfterItsPrompt_KeepCategoryAndColour()
		{
			Start(true);
			Guid car = AppData.Database.GetEntriesTable().Single(c => c.Name == "Mobilität").ID;
			Enter("-60", "Tankstelle", "", e =>
			{
				e.SelectCategory(car);
				// The colour at index 1 is asserted below to be red.
				Field<ComboBox>(e, "cmboEntryColor").SelectedIndex = 1;
			});
			Select(Listed()[0]);
			window.EditEntry();
			Answer(Result(DialogResult.Yes));
			// Only the amount is typed again, so the category and colour from the first save must
			// survive the edit.
			Enter("-65", "Tankstelle");

			Assert.Equal(new[] { -65m }, Listed().Select(e => e.Value));
			Assert.Equal("Mobilität", Listed()[0].GetCategoryName());
			Assert.Equal(System.Drawing.Color.Red.ToArgb(), Listed()[0].Color);
			Assert.Empty(Dialogs.Unexpected);
		}

		[Fact]
		public void FindCategory_PopupShowsTheFavouritesWithinIt()
		{
			Start(true);
			Enter("-20", "Bäcker", "", e => Field<CheckBox>(e, "checkboxFavorite").Checked = true);
			LinkLabel link = Field<LinkLabel>(Editor, "linklblFindCategory");
			// OnLinkClicked is protected, so it is invoked through reflection to simulate a click
			// on the first link.
			typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
			Application.DoEvents();

			ToolStripDropDown popup = Field<ToolStripDropDown>(Editor, "entryPopup");
			Assert.True(popup.Visible);
			// The first item's hosted control must lie inside the popup's client area, so the
			// favourites are not cut off.
			Assert.True(popup.ClientRectangle.Contains(((ToolStripControlHost)popup.Items[0]).Control.Bounds));
			popup.Close();
		}

		[Fact]
		public void Entries_EmptyAmount_RefusedWithANotice()
		{
			Start(true);
			// One OK is queued for the expected notice; an empty Pending afterwards shows that the
			// notice really came.
			Answer(Result(DialogResult.OK));
			Enter("", "Kiosk");

			Assert.Empty(Listed());
			Assert.Empty(Dialogs.Pending);
			Assert.Empty(Dialogs.Unexpected);
		}

		[Fact]
		public void BulkEdit_SetsThePurposeOfTheSelectedEntries()
		{
			Start(true);
			Enter("-10", "Kiosk");
			Enter("-20", "Bäcker");
			// Cleared so the later assert shows that the bulk edit itself marked the account
			// dirty.
			AppData.DirtyAccounts.Clear();
			Answer(form =>
			{
				// The dialog's list keeps its selection in a SelectedObjects set, which is filled
				// here with every entry.
				object list = Field<object>(form, "entriesList");
				HashSet<object> selected = Field<HashSet<object>>(list, "SelectedObjects");
				foreach (Data.EntriesRow entry in AppData.Database.GetTransactionsTable())
					selected.Add(entry);
				Field<CheckBox>(form, "purposeCheck").Checked = true;
				Field<TextBox>(form, "purposeEdit").Text = "Haushalt";
				// Apply writes the purpose before OK closes the dialog.
				Field<Button>(form, "applyButton").PerformClick();
				form.DialogResult = DialogResult.OK;
			});
			window.BulkEdit();

			Assert.Equal(new[] { "Haushalt", "Haushalt" }, Listed().Select(e => e.Purpose));
			Assert.Contains(AppData.GetCurrentAccount().ID, AppData.DirtyAccounts);
			Assert.Empty(Dialogs.Unexpected);
		}

		[Fact]
		public void BulkEdit_CancelKeepsTheTagsOfTheEntries()
		{
			Start(true);
			Enter("-10", "Kiosk", "zeitung");
			Answer(form =>
			{
				object list = Field<object>(form, "entriesList");
				Field<HashSet<object>>(list, "SelectedObjects").Add(AppData.Database.GetTransactionsTable().Rows[0]);
				Field<CheckBox>(form, "noteCheck").Checked = true;
				Field<TagTextBox>(form, "noteEdit").Text = "kino";
				Field<Button>(form, "applyButton").PerformClick();
				// Cancel after Apply must roll the change back, so the entry keeps only its tag
				// zeitung.
				form.DialogResult = DialogResult.Cancel;
			});
			window.BulkEdit();

			Assert.Equal(new[] { "zeitung" }, Listed()[0].Tags().Cast<string>());
			Assert.Empty(Dialogs.Unexpected);
		}

		[Fact]
		public void Settings_ColumnsFlagsBudgetAndObject_AppliedOnOk()
		{
			Start(true);
			Answer(form =>
			{
				TabControl tabs = form.Controls.OfType<TabControl>().Single();
				// The first control of each tab page holds that page's settings; pages 0, 1 and 2
				// are used here.
				Control[] pages = tabs.TabPages.Cast<TabPage>().Select(p => p.Controls[0]).ToArray();
				CheckedListBox columns = Field<CheckedListBox>(pages[0], "m_lbItems");
				// Unchecks the Recipient column, found by the value of its item.
				columns.SetItemChecked(columns.Items.Cast<NamedValue<string>>().ToList().FindIndex(c => c.GetValue() == "Recipient"), false);
				Field<CheckBox>(pages[0], "cbAlternatingRowColor").Checked = true;
				ListBox categories = Field<ListBox>(pages[1], "listBox1");
				categories.SelectedItem = categories.Items.Cast<bralevoComboBoxItem>().Single(c => c.Name == "Lebensmittel");
				Field<NumericUpDown>(pages[1], "numericUpDown1").Value = 300m;
				tabs.SelectedIndex = 1;
				// button3 stores the budget of 300 for the selected category, which the assert
				// later finds in Categories.xml.
				Field<Button>(pages[1], "button3").PerformClick();
				tabs.SelectedIndex = 2;
				// addButton adds an object, which Objects.xml must contain after OK.
				Field<Button>(pages[2], "addButton").PerformClick();
				((Button)form.AcceptButton).PerformClick();
			});
			window.EditSettings();

			Assert.DoesNotContain("Recipient", Grid.Columns.Cast<DataGridViewColumn>().Select(c => c.Name));
			Assert.True(AppData.Settings.UseAlternatingRowColor);
			Assert.Contains("Budget=\"300\"", File.ReadAllText(Path.Combine(folder, "Categories.xml")));
			Assert.Contains("<Object>", File.ReadAllText(Path.Combine(folder, "Objects.xml")));
			Assert.Empty(Dialogs.Unexpected);
		}

		[Fact]
		public void Settings_NewDataFolder_FilesSavedThere()
		{
			Start(true);
			string moved = Path.Combine(root, "moved");
			Answer(form =>
			{
				Control options = form.Controls.OfType<TabControl>().Single().TabPages[0].Controls[0];
				// As the GetDataFolder assert shows, the backupPath box on the first page sets the
				// data folder.
				Field<TextBox>(options, "backupPath").Text = moved;
				((Button)form.AcceptButton).PerformClick();
			});
			window.EditSettings();

			Assert.Equal(moved, AppData.GetDataFolder());
			Assert.True(File.Exists(Path.Combine(moved, "Categories.xml")));
			Assert.True(File.Exists(Path.Combine(moved, "Columns.xml")));
			// Sets the data folder back to the test folder after the asserts.
			AppData.TrySetDataFolder(folder, false);
			Assert.Empty(Dialogs.Unexpected);
		}

		[Fact]
		public void Rule_EditedInTheWizard_SetsTheCategoryOfMatchingNewEntries()
		{
			Start(true);
			Answer(form =>
			{
				OptionsDialog wizard = (OptionsDialog)form;
				// The rule's conditions are written into the wizard's working copy directly, and
				// the search box text later shows up in Rules.xml.
				wizard.GetWorkingConfig().GetIncludeRules().Add(new TextCompareFilter("tank", "Recipient", CompareType.Contains, false));
				wizard.GetWorkingConfig().GetAcceptedValues().Add(new CategoryRule("Mobilität", "CategoryID"));
				Field<TextBox>(form, "te_search").Text = "Tanken";
				Field<CheckBox>(form, "cb_date_max").Checked = true;
				Field<Button>(form, "bt_apply").PerformClick();
			});
			// EditRule returns true when the wizard was applied. The rule then acts on new
			// entries: tank matches Tankstelle Nord but not Kiosk.
			Assert.True(window.EditRule(null));
			Enter("-60", "Tankstelle Nord");
			Enter("-5", "Kiosk");

			Assert.Contains("Tanken", File.ReadAllText(Path.Combine(folder, "Rules.xml")));
			Assert.Equal(new[] { "Mobilität", "" }, Listed().Select(e => e.GetCategoryName()));
			Assert.Empty(Dialogs.Unexpected);
		}

		[Fact]
		public void Rule_TagActionLink_AsksForTheTag()
		{
			Start(true);
			Answer(form =>
			{
				Field<Button>(form, "bt_next").PerformClick();
				Field<ListView>(form, "li_options").Items.Cast<ListViewItem>().Single(i => i.Tag is TagFilterAction).Checked = true;
				// Queued inside this answer, so it is next in line for the tag dialog that the
				// link opens while the wizard is still shown.
				Answer(tag =>
				{
					Field<TagTextBox>(tag, "tagBox").Text = "urlaub";
					tag.DialogResult = DialogResult.OK;
				});
				LinkLabel link = Field<Panel>(form, "pn_editbox").Controls.OfType<LinkLabel>().Single();
				// A control's OnClick is protected, so it is called through reflection to simulate
				// the click.
				typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(link, new object[] { EventArgs.Empty });
				Field<Button>(form, "bt_apply").PerformClick();
			});
			Assert.True(window.EditRule(null));

			Assert.Contains("Value=\"urlaub\"", File.ReadAllText(Path.Combine(folder, "Rules.xml")));
			Assert.Empty(Dialogs.Unexpected);
		}

		[Fact]
		public void StandingOrder_FormulaNoNumber_EntriesOfZeroAlsoAfterRestart()
		{
			Start(true);
			Answer(form =>
			{
				Field<Button>(form, "newButton").PerformClick();
				// A formula that is not a number leads to entries of value 0, as the asserts show.
				Field<TextBox>(form, "valueFormulaTextBox").Text = "abc";
				Field<CheckBox>(form, "autoAddCheckBox").Checked = true;
				// Starting a month back makes many entries due at once; the test expects more than
				// 27.
				Field<DateTimePicker>(form, "startsAtPicker").Value = DateTime.Today.AddMonths(-1);
				Field<Button>(form, "okButton").PerformClick();
			});
			window.EditOrders();
			int count = Listed().Count;

			// Yes answers the save prompt on closing. After the restart the same number of
			// entries, all of value 0, must be listed, so none is created twice.
			Restart(Result(DialogResult.Yes));

			Assert.True(count > 27);
			Assert.Equal(count, Listed().Count(e => e.Value == 0m));
			Assert.Empty(Dialogs.Unexpected);
		}

		[Fact]
		public void StandingOrder_DueEntriesCreatedAtStart()
		{
			Start(true);
			Data.OrdersRow order = AppData.Database.GetLedgerTable().NewOrdersRow();
			order.ID = Guid.NewGuid();
			order.AccountID = AppData.GetCurrentAccount().ID;
			order.Name = "Miete";
			order.Recipient = "Vermieter";
			order.ValueFormula = "-500";
			order.AutoAdd = true;
			order.OrderType = 3;
			order.Month_DayOfMonth = 1;
			// StartsAt is the 2nd of the month two months back, so that month's day 1 is skipped.
			// Only day 1 of the last month and of the current month is due, giving 2 entries.
			order.StartsAt = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-2).AddDays(1);
			order.ValidUntil = DateTime.Today.AddYears(1);
			AppData.Database.GetLedgerTable().AddOrdersRow(order);
			// Marking the account dirty makes closing prompt to save, and the Yes answer writes
			// the order to the file.
			AppData.MarkDirty(order.AccountID);

			Restart(Result(DialogResult.Yes));

			Assert.Equal(2, Listed().Count(e => e.Recipient == "Vermieter" && e.Value == -500m));
			Assert.Empty(Dialogs.Unexpected);
		}

		[Fact]
		public void Reports_EveryChartShowsTheEnteredData()
		{
			Start(true);
			Data.CategoriesRow food = AppData.Database.GetEntriesTable().Single(c => c.Name == "Lebensmittel");
			food.Budget = 300m;
			Data.ObjectsRow car = AppData.Database.GetTagsTable().NewObjectsRow();
			car.ID = Guid.NewGuid();
			car.Name = "Auto";
			car.Factor = 100m;
			AppData.Database.GetTagsTable().AddObjectsRow(car);
			// Refresh lets the editor pick up the new object, which is item 1 of its object list
			// below.
			Editor.Refresh();
			Enter("2500", "Firma", "lohn");
			Enter("-80", "Markt", "essen", e => Editor.SelectCategory(food.ID));
			foreach (int month in new[] { -2, -1 })
				Enter("-70", "Tankstelle", "", e =>
				{
					// For months -2 and -1 the values are 10000 - 1200 = 8800 and 10000 - 600 =
					// 9400, each with amount 40 and cost 70.
					Field<DateTimePicker>(e, "dtpEntryDate").Value = DateTime.Today.AddMonths(month);
					ComboBox objects = Field<ComboBox>(e, "objectCombo");
					objects.SelectedIndex = 1;
					Field<TextBox>(e, "objectValueBox").Text = (10000 + 600 * month).ToString();
					Field<TextBox>(e, "objectAmountBox").Text = "40";
					Field<TextBox>(e, "objectCostBox").Text = "70";
				});

			// Each chart builds a pane for the given rectangle. Each pane must have curves or
			// graph objects, or, for the budget chart, at least one limit.
			var charts = MainForm.Charts();
			Assert.Equal(11, charts.Count);
			foreach (var chart in charts)
			{
				ZedGraph.GraphPane pane = chart.Value(new System.Drawing.RectangleF(0, 0, 600, 400));
				Assert.True(pane.CurveList.Count > 0 || pane.GraphObjList.Count > 0 || (pane is BudgetGraphPane && Field<List<ChartLimits>>(pane, "limits").Count > 0), chart.Key);
			}
			Assert.Empty(Dialogs.Unexpected);
		}

		[Fact]
		public void Import_OldFormatFile_BecomesTheCurrentAccount()
		{
			Start(true);
			string old = Path.Combine(root, "alt");
			Directory.CreateDirectory(old);
			File.WriteAllText(Path.Combine(old, "kategorien.xml"), "<Kategorien />");
			File.WriteAllText(Path.Combine(old, "objekte.xml"), "<Objekte />");
			string file = Path.Combine(old, "konto.xml");
			File.WriteAllText(file, "<Konto kontoname=\"Altkonto\"><Buchung><datum>2001-05-02</datum><betrag>-12.5</betrag><empfaenger>Bäcker</empfaenger></Buchung></Konto>");
			Answer(form =>
			{
				// The folder of the old files is entered in the dialog that the import opens.
				Field<TextBox>(form, "pathTextBox").Text = old;
				form.DialogResult = DialogResult.OK;
			});
			window.ImportFile(file);

			Assert.Equal("Altkonto", AppData.GetCurrentAccount().Accountname);
			Assert.Equal(new[] { "Bäcker" }, Listed().Select(e => e.Recipient));
			Assert.Contains(AppData.GetCurrentAccount().ID, AppData.DirtyAccounts);
			Assert.Empty(Dialogs.Unexpected);
		}

		[Fact]
		public void Closing_CancelKeepsTheWindow_YesSavesAndRestartFindsEverything()
		{
			Start(true);
			Enter("-10", "Kiosk", "zeitung");
			// Cancel at the close prompt must keep the window open.
			Answer(Result(DialogResult.Cancel));
			window.Close();
			Assert.True(window.Visible);

			Restart(Result(DialogResult.Yes));

			Assert.Equal(new[] { "Kiosk" }, Listed().Select(e => e.Recipient));
			Assert.Equal(new[] { "zeitung" }, Listed()[0].Tags().Cast<string>());
			Assert.True(File.Exists(Path.Combine(folder, "Settings.xml")));
			Assert.Empty(Dialogs.Unexpected);
		}
	}
}
