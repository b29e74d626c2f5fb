using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ZedGraph;

namespace calraFen
{
    /// <summary>
    /// Main window: the entries of the current account with the entry editor below and the favourites beside;
    /// opens the program's dialogs
    /// </summary>
    public sealed class MainForm : Form
    {
        private DataGridView entryGrid;
        private EntryEditor editor;
        private EntryListPanel favourites;
        private ToolStripStatusLabel statusLabel;

        public MainForm()
        {
            this.Text = "calraFen";
            this.Size = new Size(1180, 720);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Icon = ResourceStrings2.LocalizedIcon009();

            entryGrid = new DataGridView();
            entryGrid.Dock = DockStyle.Fill;
            entryGrid.ReadOnly = true;
            entryGrid.AllowUserToAddRows = false;
            entryGrid.AllowUserToDeleteRows = false;
            entryGrid.AutoGenerateColumns = false;
            entryGrid.RowHeadersVisible = false;
            entryGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            entryGrid.CellDoubleClick += delegate { EditEntry(); };
            entryGrid.CellFormatting += OnCellFormatting;

            editor = new EntryEditor();
            editor.Dock = DockStyle.Bottom;
            editor.Height = 180;
            editor.AddEntrySaved(delegate { AppData.RaiseAccountChanged(true); });

            favourites = new EntryListPanel();
            favourites.Dock = DockStyle.Right;
            favourites.Width = 290;
            favourites.SubscribeEntrySelected(delegate(object sender, ValueEventArgs<Guid> e) { editor.LoadEntry(e.Value, false); });

            MenuStrip menu = new MenuStrip();
            AddMenu(menu, "&Datei", "&Neues Konto...", (EventHandler)delegate { NewAccount(); }, "Konto &bearbeiten...", (EventHandler)delegate { EditAccount(); },
                "Konto &wechseln...", (EventHandler)delegate { SwitchAccount(); }, "&Speichern", (EventHandler)delegate { SaveAccounts(); },
                "&Importieren...", (EventHandler)delegate { ImportFile(); }, "&Beenden", (EventHandler)delegate { Close(); });
            AddMenu(menu, "&Bearbeiten", "Eintrag &bearbeiten", (EventHandler)delegate { EditEntry(); }, "Eintrag &löschen", (EventHandler)delegate { DeleteEntries(); },
                "&Mehrere Einträge bearbeiten...", (EventHandler)delegate { BulkEdit(); }, "&Daueraufträge...", (EventHandler)delegate { EditOrders(); },
                "&Regeln...", (EventHandler)delegate { EditRules(); }, "&Einstellungen...", (EventHandler)delegate { EditSettings(); });
            AddMenu(menu, "Be&richte", "&Diagramme...", (EventHandler)delegate { ShowReports(); });
            AddMenu(menu, "&Hilfe", "&Über calraFen...", (EventHandler)delegate { using (AboutForm2 about = new AboutForm2()) about.ShowDialog(this); });

            StatusStrip status = new StatusStrip();
            statusLabel = new ToolStripStatusLabel();
            status.Items.Add(statusLabel);

            // Docking is laid out in reverse order of adding. The menu, added last, takes the top
            // first, then the status strip, editor and favourites take their edges, and the grid,
            // added first, fills what is left.
            this.Controls.Add(entryGrid);
            this.Controls.Add(favourites);
            this.Controls.Add(editor);
            this.Controls.Add(status);
            this.Controls.Add(menu);
            this.MainMenuStrip = menu;

            AppData.AddAccountChanged(OnAccountChanged);
            AppData.AddIdAdded(OnAccountChanged);
            // SetUpColumns ends in ShowAccount, which writes to statusLabel and favourites, so it
            // must come after every control has been created.
            SetUpColumns();
            editor.ReloadData();
            editor.CancelEdit();
        }

        /// <summary>
        /// Lists of the entry editor (accounts, categories, objects) and the entries, after master data changed
        /// </summary>
        private void Reload()
        {
            editor.Refresh();
            ShowAccount();
        }

        private void OnAccountChanged(object sender, EventArgs e)
        {
            ShowAccount();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // AppData keeps a reference to these handlers. Without removing them it keeps the
            // closed form alive and could call ShowAccount on it after disposal.
            AppData.RemoveAccountChanged(OnAccountChanged);
            AppData.RemoveIdAdded(OnAccountChanged);
            base.OnFormClosed(e);
        }

        private static void AddMenu(MenuStrip menu, string text, params object[] items)
        {
            ToolStripMenuItem head = new ToolStripMenuItem(text);
            // Items come in pairs of menu text and EventHandler. An odd count throws, and the call
            // sites cast their anonymous methods because they cannot be passed as object
            // otherwise.
            for (int i = 0; i < items.Length; i += 2)
                head.DropDownItems.Add((string)items[i], null, (EventHandler)items[i + 1]);
            menu.Items.Add(head);
        }

        /// <summary>
        /// List columns from the Columns table (visible ones, in their order)
        /// </summary>
        internal void SetUpColumns()
        {
            Data.TransactionsDataTable entries = AppData.Database.GetTransactionsTable();
            entryGrid.Columns.Clear();
            foreach (DataRow row in AppData.Database.GetBalancesTable().Select(string.Empty, AppData.Database.GetBalancesTable().GetDisplayOrderColumn().ColumnName))
            {
                Data.ColumnsRow column = (Data.ColumnsRow)row;
                // A Columns entry for the category ID is bound to the first calculated column
                // instead of the ID column.
                DataColumn source = entries.Columns[column.Name == entries.GetCategoryIDColumn().ColumnName ? entries.GetCalculatedColumn1().ColumnName : column.Name];
                // Hidden columns, and columns with no counterpart in the entries table, are
                // skipped. The one exception is the column named by StringResolver for 678256611,
                // which has no source and is filled with tags in OnCellFormatting.
                if (!column.Visible || (source == null && column.Name != StringResolver.DecodeString(678256611)))
                    continue;

                DataGridViewColumn gridColumn = source != null && source.DataType == typeof(bool) ? (DataGridViewColumn)new DataGridViewCheckBoxColumn() : new DataGridViewTextBoxColumn();
                gridColumn.Name = column.Name;
                // An empty DataPropertyName leaves the cell unbound, so its text comes only from
                // OnCellFormatting.
                gridColumn.DataPropertyName = source == null ? string.Empty : source.ColumnName;
                gridColumn.HeaderText = column.Text;
                gridColumn.Width = column.Width;
                gridColumn.DefaultCellStyle.Format = column.Format;
                if (column.Align == "Right")
                    gridColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                entryGrid.Columns.Add(gridColumn);
            }
            // With the option off, alternating rows get the normal background, so no stripes
            // appear.
            entryGrid.AlternatingRowsDefaultCellStyle.BackColor = AppData.Settings.UseAlternatingRowColor ? Color.FromArgb(235, 242, 255) : entryGrid.DefaultCellStyle.BackColor;
            ShowAccount();
        }

        /// <summary>
        /// Shows the entries and the balance of the current account
        /// </summary>
        internal void ShowAccount()
        {
            Data.AccountsRow account = AppData.GetCurrentAccount();
            Data.TransactionsDataTable entries = AppData.Database.GetTransactionsTable();
            DataView view = entries.DefaultView;
            // DefaultView belongs to the table, so anything else bound to it gets this filter and
            // sort too. The ID is compared as quoted text.
            view.RowFilter = string.Format("{0} = '{1}'", entries.GetAccountIdColumn().ColumnName, account.ID);
            // Within one date, the sorter column decides the order.
            view.Sort = entries.GetDateColumn().ColumnName + ", " + entries.GetSorterColumn().ColumnName;
            // The source is only set when it differs, because assigning it again rebuilds the rows
            // and loses selection and scroll position.
            if (entryGrid.DataSource != view)
                entryGrid.DataSource = view;
            statusLabel.Text = string.Format("{0}: {1}", account.Accountname, AppData.GetCurrentBalance().ToString(AppData.GetFolderSuffix()));
            // The asterisk marks accounts with unsaved changes.
            this.Text = "calraFen - " + account.Accountname + (AppData.DirtyAccounts.Count > 0 ? " *" : string.Empty);
            favourites.LoadEntries();
        }

        private void OnCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (entryGrid.Columns[e.ColumnIndex].Name == StringResolver.DecodeString(678256611) && e.RowIndex >= 0)
            {
                Data.EntriesRow entry = (Data.EntriesRow)((DataRowView)entryGrid.Rows[e.RowIndex].DataBoundItem).Row;
                string[] tags = new string[entry.Tags().Count];
                entry.Tags().CopyTo(tags, 0);
                // Tags are joined as "a, b"; an entry without tags gives an empty cell.
                e.Value = string.Join(", ", tags);
            }
            else if (entryGrid.Columns[e.ColumnIndex].Name == AppData.Database.GetTransactionsTable().GetColorColumn().ColumnName && e.Value is int)
            {
                // The int is a full 32-bit ARGB value, alpha byte included. 0 means no colour and
                // keeps the default background.
                e.CellStyle.BackColor = (int)e.Value == 0 ? e.CellStyle.BackColor : Color.FromArgb((int)e.Value);
                // Only the colour is shown, not the number.
                e.Value = string.Empty;
            }
        }

        /// <summary>
        /// Rows come in the grid's SelectedRows order, which need not match display order.
        /// EditEntry takes the first in that order.
        /// </summary>
        private List<Data.EntriesRow> SelectedEntries()
        {
            List<Data.EntriesRow> result = new List<Data.EntriesRow>();
            foreach (DataGridViewRow row in entryGrid.SelectedRows)
                result.Add((Data.EntriesRow)((DataRowView)row.DataBoundItem).Row);
            return result;
        }

        internal void EditEntry()
        {
            List<Data.EntriesRow> selected = SelectedEntries();
            if (selected.Count > 0)
                editor.LoadEntry(selected[0].ID, true);
        }

        internal void DeleteEntries()
        {
            // The editor is made to stop editing first, since it may hold one of the entries about
            // to be deleted.
            editor.CancelIfEditing();
            foreach (Data.EntriesRow entry in SelectedEntries())
            {
                // The account is marked dirty before Delete because reading AccountID from a
                // deleted row throws.
                AppData.MarkDirty(entry.AccountID);
                entry.Delete();
            }
            ShowAccount();
        }

        internal void NewAccount()
        {
            using (AccountEditForm dialog = new AccountEditForm(true))
            {
                dialog.ShowDialog(this);
                // An empty SavedId means nothing was saved, and the current account stays. The
                // lists are reloaded either way.
                if (dialog.SavedId != Guid.Empty)
                    AppData.SetCurrentAccount(AppData.Database.GetAccountsTable().FindByID(dialog.SavedId));
            }
            Reload();
        }

        internal void EditAccount()
        {
            using (AccountEditForm dialog = new AccountEditForm(AppData.GetCurrentAccount().ID))
                dialog.ShowDialog(this);
            Reload();
        }

        internal void SwitchAccount()
        {
            using (AccountPickerForm dialog = new AccountPickerForm(AppData.GetCurrentAccount().ID))
            {
                // The account changes only on OK with a selection. Editing is still cancelled and
                // the view refreshed after Cancel.
                if (dialog.ShowDialog(this) == DialogResult.OK && dialog.GetSelectedAccountId().HasValue)
                    AppData.SetCurrentAccount(AppData.Database.GetAccountsTable().FindByID(dialog.GetSelectedAccountId().Value));
            }
            editor.CancelIfEditing();
            ShowAccount();
        }

        internal void SaveAccounts()
        {
            // A copy is iterated, so the loop is not affected if saving changes DirtyAccounts. Ids
            // whose account no longer exists are skipped.
            foreach (Guid id in AppData.DirtyAccounts.ToArray())
            {
                Data.AccountsRow account = AppData.Database.GetAccountsTable().FindByID(id);
                if (account != null)
                    AppData.SaveAccount(account, false);
            }
            AppData.SaveAll();
            ShowAccount();
        }

        internal void ImportFile()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    ImportFile(dialog.FileName);
            }
        }

        internal void ImportFile(string fileName)
        {
            Guid id = AppData.ImportFile(fileName);
            // An empty id means nothing was imported, and nothing is changed.
            if (id == Guid.Empty)
                return;

            AppData.MarkDirty(id);
            AppData.SetCurrentAccount(AppData.Database.GetAccountsTable().FindByID(id));
            AppData.EnsureTags();
            Reload();
        }

        internal void EditOrders()
        {
            using (OrderScheduleForm dialog = new OrderScheduleForm())
                dialog.ShowDialog(this);
            ShowAccount();
        }

        internal void BulkEdit()
        {
            using (EntryEditorForm dialog = new EntryEditorForm())
            {
                // Any result but OK rolls back through RejectAllChanges. OK marks the current
                // account dirty only if the dialog reports a modification.
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    AppData.RejectAllChanges();
                else if (dialog.IsModified)
                    AppData.MarkDirty(AppData.GetCurrentAccount().ID);
            }
            ShowAccount();
        }

        /// <summary>
        /// All conditions and actions a rule can have (the choice OptionsDialog offers)
        /// </summary>
        internal static FilterDefinition RuleTemplate()
        {
            Data.TransactionsDataTable entries = AppData.Database.GetTransactionsTable();
            FilterDefinition all = new FilterDefinition();
            // Both the include and the exclude list get the same set: Contains and Equals for each
            // of the three text columns, three amount comparisons and one tag rule, making 10 per
            // list. The two actions follow.
            foreach (bool exclude in new bool[] { false, true })
            {
                CriteriaList list = exclude ? all.GetExcludeRules() : all.GetIncludeRules();
                foreach (DataColumn column in new DataColumn[] { entries.GetRecipientColumn(), entries.GetPurposeColumn(), entries.GetRecordColumn() })
                {
                    list.Add(new TextCompareFilter(null, column.ColumnName, CompareType.Contains, exclude));
                    list.Add(new TextCompareFilter(null, column.ColumnName, CompareType.Equals, exclude));
                }
                foreach (CompareType type in new CompareType[] { CompareType.Equals, CompareType.LowerThan, CompareType.GreaterThan })
                    list.Add(new AmountRule(null, entries.GetValueColumn().ColumnName, type, exclude));
                list.Add(new TagRule(null, exclude));
            }
            all.GetAcceptedValues().Add(new CategoryRule(null, entries.GetCategoryIDColumn().ColumnName));
            all.GetAcceptedValues().Add(new TagFilterAction(null));
            return all;
        }

        /// <summary>
        /// Edits a rule (null: a new one) in OptionsDialog and saves the rules
        /// </summary>
        internal bool EditRule(FilterDefinition rule)
        {
            using (OptionsDialog dialog = new OptionsDialog())
            {
                if (dialog.ShowEditor(this, RuleTemplate(), rule) != DialogResult.OK)
                    return false;

                // For a new rule (null) IndexOf finds nothing, so the result is appended. An
                // edited rule is replaced at its position, and rules are saved only after OK.
                int index = AppData.Rules.IndexOf(rule);
                if (index < 0)
                    AppData.Rules.Add(dialog.GetWorkingConfig());
                else
                    AppData.Rules[index] = dialog.GetWorkingConfig();
            }
            AppData.SaveRules();
            return true;
        }

        internal void EditRules()
        {
            using (Form dialog = new Form())
            {
                ListBox list = new ListBox();
                list.Dock = DockStyle.Fill;
                FlowLayoutPanel buttons = new FlowLayoutPanel();
                buttons.Dock = DockStyle.Bottom;
                buttons.Height = 34;
                EventHandler reload = delegate { list.Items.Clear(); list.Items.AddRange(AppData.Rules.ToArray()); };
                AddButton(buttons, "&Neu...", delegate { if (EditRule(null)) reload(null, null); });
                AddButton(buttons, "&Bearbeiten...", delegate { if (list.SelectedItem != null && EditRule((FilterDefinition)list.SelectedItem)) reload(null, null); });
                // Deleting removes and saves at once, without asking.
                AddButton(buttons, "&Löschen", delegate { if (list.SelectedItem != null) { AppData.Rules.Remove((FilterDefinition)list.SelectedItem); AppData.SaveRules(); reload(null, null); } });
                AddButton(buttons, "&Schließen", delegate { dialog.Close(); });
                dialog.Text = "Regeln";
                dialog.Size = new Size(440, 320);
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.Controls.Add(list);
                dialog.Controls.Add(buttons);
                reload(null, null);
                dialog.ShowDialog(this);
            }
        }

        private static Button AddButton(Control parent, string text, EventHandler click)
        {
            Button button = new Button();
            button.Text = text;
            button.Width = 96;
            button.Click += click;
            parent.Controls.Add(button);
            return button;
        }

        /// <summary>
        /// Settings dialog: options, categories and objects with OK and Cancel
        /// </summary>
        internal void EditSettings()
        {
            // Pending changes are accepted before the dialog opens, so the RejectAllChanges on
            // Cancel rolls back only what was changed inside this dialog and not earlier unsaved
            // edits.
            AppData.AcceptAllChanges();
            using (Form dialog = new Form())
            {
                OptionsControl options = new OptionsControl();
                CategoryEditor categories = new CategoryEditor();
                ObjectEditor objects = new ObjectEditor();
                TabControl tabs = new TabControl();
                tabs.Dock = DockStyle.Fill;
                foreach (Control page in new Control[] { options, categories, objects })
                {
                    TabPage tab = new TabPage(page == options ? "Optionen" : page == categories ? "Kategorien" : "Objekte");
                    page.Dock = DockStyle.Fill;
                    tab.Controls.Add(page);
                    tabs.TabPages.Add(tab);
                }
                FlowLayoutPanel buttons = new FlowLayoutPanel();
                buttons.Dock = DockStyle.Bottom;
                // Right to left, so the first button added (Abbrechen) is the rightmost and OK
                // stands to its left.
                buttons.FlowDirection = FlowDirection.RightToLeft;
                buttons.Height = 34;
                dialog.CancelButton = AddButton(buttons, "Abbrechen", delegate { dialog.DialogResult = DialogResult.Cancel; });
                // The dialog closes only when ApplySettings succeeds. Otherwise it stays open with
                // the entered values.
                dialog.AcceptButton = AddButton(buttons, "OK", delegate { if (options.ApplySettings(true)) dialog.DialogResult = DialogResult.OK; });
                dialog.Text = "Einstellungen";
                dialog.Size = new Size(640, 560);
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.Controls.Add(tabs);
                dialog.Controls.Add(buttons);
                options.LoadSettings();
                categories.LoadCategories();
                objects.LoadObjects();

                bool ok = dialog.ShowDialog(this) == DialogResult.OK;
                // Both editors get the dialog's outcome before the accept or reject below runs.
                categories.ApplyDeletions(ok);
                objects.CommitDeletions(ok);
                if (ok)
                {
                    AppData.AcceptAllChanges();
                    AppData.SaveAll();
                }
                else
                    AppData.RejectAllChanges();
            }
            // Settings can change the columns and the row colouring. SetUpColumns already shows
            // the account, and Reload shows it again after refreshing the editor.
            SetUpColumns();
            Reload();
        }

        /// <summary>
        /// The charts of the current account over the last twelve months (objects: one set per object)
        /// </summary>
        internal static List<KeyValuePair<string, Func<RectangleF, GraphPane>>> Charts()
        {
            Data.TransactionsDataTable entries = AppData.Database.GetTransactionsTable();
            string filter = string.Format("{0} = '{1}'", entries.GetAccountIdColumn().ColumnName, AppData.GetCurrentAccount().ID);
            DateTime end = DateTime.Today;
            // This is the first day of the month eleven months back, so together with the current
            // month it covers twelve months. In month 5 it is day 1 of month 6 of the previous
            // year.
            DateTime start = new DateTime(end.Year, end.Month, 1).AddMonths(-11);
            ChartSeriesKey month = ChartSeriesKey.VMonth;
            Dictionary<bralevoComboBoxItem, string> categories = new Dictionary<bralevoComboBoxItem, string>();
            foreach (Data.CategoriesRow category in AppData.Database.GetEntriesTable())
                categories.Add(new bralevoComboBoxItem(bralevoComboBoxItem.ItemStatus.undefiniert, category.ID, category.Name, false), category.ID.ToString());
            Dictionary<bralevoComboBoxItem, string> accounts = new Dictionary<bralevoComboBoxItem, string>();
            foreach (Data.AccountsRow account in AppData.Database.GetAccountsTable())
                accounts.Add(new bralevoComboBoxItem(bralevoComboBoxItem.ItemStatus.undefiniert, account.ID, account.Accountname, false), account.ID.ToString());
            StringCollection tags = new StringCollection();
            foreach (Data.TagNamesRow tag in AppData.Database.GetPeriodsTable())
                tags.Add(tag.TagName);

            List<KeyValuePair<string, Func<RectangleF, GraphPane>>> charts = new List<KeyValuePair<string, Func<RectangleF, GraphPane>>>();
            Action<string, Func<RectangleF, ChartBase>> add = delegate(string name, Func<RectangleF, ChartBase> create)
            {
                // Charts are built only when chosen, sized to the rectangle passed at that moment.
                charts.Add(new KeyValuePair<string, Func<RectangleF, GraphPane>>(name, rect => create(rect).GetGraphPane()));
            };
            add("Einnahmen und Ausgaben", rect => new MonthlyBalanceChart(rect, filter, start, end, month, false, true, true));
            add("Kontostand", rect => new CumulativeSpendingChart(rect, filter, start, end, month, false));
            add("Budget", rect => new BudgetComparisonChart(rect, filter, start, end, month, categories));
            // No account filter is passed here, so this chart spans all accounts.
            add("Konten", rect => new AccountSeriesChart(rect, null, start, end, month, accounts));
            add("Tags je Monat", rect => new MonthlyTagChart(rect, filter, start, end, month, tags, StringResolver.DecodeString(678256611)));
            add("Ausgaben nach Farbe", rect => new CategoryTotals(rect, filter, start, end, month, false, true, 8, ChartFilterOptions.Pie));
            add("Ausgaben nach Empfänger", rect => new UsageBreakdownSeries(rect, filter, start, end, month, false, true, 8, ChartFilterOptions.Bar, entries.GetRecipientColumn().ColumnName));
            add("Ausgaben nach Tags", rect => new TagTotalsReport(rect, filter, start, end, month, false, true, 8, ChartFilterOptions.PiePercent));
            foreach (Data.ObjectsRow item in AppData.Database.GetTagsTable())
            {
                // Each lambda captures its own copy of the row. With compilers before C# 5 the
                // foreach variable is shared, and every chart would get the last object.
                Data.ObjectsRow current = item;
                add("Kosten je Nutzeinheit: " + item.Name, rect => new ObjectUsageChart(rect, filter, start, end, month, current));
                add("Verbrauch: " + item.Name, rect => new UsageCurveSeries(rect, filter, start, end, month, current));
                add("Kosten: " + item.Name, rect => new TrendChartItem(rect, filter, start, end, month, current, true));
            }
            return charts;
        }

        internal void ShowReports()
        {
            using (Form dialog = new Form())
            {
                ComboBox choice = new ComboBox();
                choice.Dock = DockStyle.Top;
                choice.DropDownStyle = ComboBoxStyle.DropDownList;
                ZedGraphControl graph = new ZedGraphControl();
                graph.Dock = DockStyle.Fill;
                List<KeyValuePair<string, Func<RectangleF, GraphPane>>> charts = Charts();
                foreach (KeyValuePair<string, Func<RectangleF, GraphPane>> chart in charts)
                    choice.Items.Add(chart.Key);
                // Every selection builds a new pane at the control's current size.
                choice.SelectedIndexChanged += delegate { graph.GraphPane = charts[choice.SelectedIndex].Value(graph.ClientRectangle); };
                dialog.Text = "Berichte";
                dialog.Size = new Size(900, 600);
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.Controls.Add(graph);
                dialog.Controls.Add(choice);
                // The first chart is chosen once the dialog is shown and the graph has its final
                // size. Charts always returns at least eight entries, so index 0 exists.
                dialog.Shown += delegate { choice.SelectedIndex = 0; };
                // KeyPreview lets Escape reach the form even while the combo box has focus.
                dialog.KeyPreview = true;
                dialog.KeyDown += delegate(object sender, KeyEventArgs e) { if (e.KeyCode == Keys.Escape) dialog.Close(); };
                dialog.ShowDialog(this);
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The base runs first so that handlers can cancel. SaveOnExit is asked only if closing
            // still goes ahead, and false keeps the window open.
            base.OnFormClosing(e);
            if (!e.Cancel && !Program.SaveOnExit(this))
                e.Cancel = true;
        }
    }
}
