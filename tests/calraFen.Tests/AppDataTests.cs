/*
 * Exercises the static AppData layer against a throwaway data folder for each test. Start points
 * XDG_CONFIG_HOME at a new temporary folder, clears AppData's static tables, keys, dirty list and
 * settings, seeds the default Categories.xml, and runs the program's load sequence. Restart saves
 * and reloads from that same folder, and Dispose deletes it. AppData and the environment variable
 * are shared by the whole process, so the assembly attribute turns off parallel test runs. Two
 * tests run a first start in a separate mono process through FirstStartProgram. Every modal window
 * that opens is cancelled by the Idle handler, and its title is collected in Windows for the
 * asserts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using calraFen;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace calraFen.Tests
{
	/// <summary>
	/// The data layer as the program drives it: AppData on a temporary data folder
	/// </summary>
	public class AppDataTests : IDisposable
	{
		/// <summary>Temporary folder of the running test (the application data folder)</summary>
		private static string root;

		/// <summary>Titles of the windows that opened during a test (each is answered with Cancel)</summary>
		private static readonly List<string> Windows = new List<string>();

		static AppDataTests()
		{
			// Default cultures only reach threads created later. Invariant culture keeps decimal
			// points and dates in files and asserts the same on every machine.
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
			CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;
			// Registered once for the whole process: whenever the message loop goes idle, each
			// open modal form is recorded and closed with Cancel. A prompt inside AppData
			// therefore cannot block a test, and tests assert on Windows to see which prompts
			// came.
			Application.Idle += delegate
			{
				foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
				{
					if (form.Modal)
					{
						Windows.Add(form.GetType().Name + ": " + form.Text);
						form.DialogResult = DialogResult.Cancel;
					}
				}
			};
		}

		/// <summary>
		/// Program start on a new data folder (the one under the user's application data) that has the default
		/// categories; the test host is not the program folder (the first start runs in a process of its own)
		/// </summary>
		private static string Start()
		{
			// The static constructor's defaults do not reach the thread that already runs the
			// test, so its cultures are set here as well.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
			// A new folder name for each test keeps runs from seeing each other's files.
			root = Path.Combine(Path.GetTempPath(), "calraFen-test-" + Guid.NewGuid().ToString("N"));
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root);
			// AppData keeps its state in static members, so whatever a previous test left behind
			// is cleared before loading.
			AppData.Database.Clear();
			AppData.Keys.Clear();
			AppData.DirtyAccounts.Clear();
			AppData.Settings = null;
			Windows.Clear();
			string folder = Path.Combine(root, "calraFen");
			Directory.CreateDirectory(folder);
			// The default categories are copied from the test output folder into the new data
			// folder before the first load.
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Categories.xml"), Path.Combine(folder, "Categories.xml"));
			AppData.LoadDataFolder();
			Load();
			return folder;
		}

		/// <summary>
		/// The loading part of the program's start (data folder known)
		/// </summary>
		private static void Load()
		{
			AppData.LoadSettings();
			AppData.LoadCategories();
			AppData.LoadObjects();
			AppData.LoadColumns();
			AppData.LoadRules();
			AppData.LoadData();
		}

		/// <summary>
		/// Restart: empty the data set and load everything again from the same folder
		/// </summary>
		private static void Restart()
		{
			// Saving before clearing is what lets the reload prove persistence. Keys are not
			// cleared, so a password set before Restart still opens its account without a prompt.
			AppData.SaveAll();
			AppData.SaveSettings();
			AppData.Database.Clear();
			AppData.DirtyAccounts.Clear();
			Load();
		}

		/// <summary>
		/// Looks up a category row by name. Single throws when the name is missing or occurs twice,
		/// so a wrong name fails the test at once.
		/// </summary>
		private static Data.CategoriesRow Category(string name)
		{
			return AppData.Database.GetEntriesTable().Single(c => c.Name == name);
		}

		/// <summary>
		/// Adds an account with a new random ID to the in-memory table only; nothing is written
		/// until SaveAccount or SaveAll.
		/// </summary>
		private static Data.AccountsRow NewAccount(string name)
		{
			Data.AccountsRow account = AppData.Database.GetAccountsTable().NewAccountsRow();
			account.ID = Guid.NewGuid();
			account.Accountname = name;
			AppData.Database.GetAccountsTable().AddAccountsRow(account);
			return account;
		}

		private static Data.EntriesRow NewEntry(Data.AccountsRow account, DateTime date, decimal value, string recipient)
		{
			Data.EntriesRow entry = AppData.Database.GetTransactionsTable().NewEntriesRow();
			entry.AccountID = account.ID;
			entry.Date = date;
			entry.Value = value;
			entry.Recipient = recipient;
			AppData.Database.GetTransactionsTable().AddEntriesRow(entry);
			return entry;
		}

		/// <summary>
		/// Persisted values of all rows of a table, in a stable order
		/// </summary>
		private static List<string> Dump(DataTable table)
		{
			// Expression columns and the three named columns are left out, so only persisted
			// values take part in the comparison.
			var columns = table.Columns.Cast<DataColumn>().Where(c => c.Expression.Length == 0 && c.ColumnName != "Filename" && c.ColumnName != "Sum" && c.ColumnName != "Sorter");
			// Each row becomes one string such as ID=…|Accountname=Giro|… formatted with the
			// invariant culture. Sorting the strings makes the result independent of row order, so
			// two dumps are equal exactly when the same rows hold the same values.
			return table.Rows.Cast<DataRow>().Select(r => string.Join("|", columns.Select(c => c.ColumnName + "=" + Convert.ToString(r[c], CultureInfo.InvariantCulture)))).OrderBy(s => s).ToList();
		}

		public void Dispose()
		{
			// The folder is removed with everything in it. root is static, so it is reset for the
			// next test.
			if (root != null && Directory.Exists(root))
				Directory.Delete(root, true);
			root = null;
		}

		/// <summary>
		/// The program's first start in a process of its own (FirstStartProgram) on the application data folder root;
		/// file: an old-format account file it imports (with the objects and categories beside it)
		/// </summary>
		private static void FirstStart(string file)
		{
			// Runs the test assembly itself under mono with FirstStartProgram.Main as its entry
			// point. Both paths are quoted so paths with spaces stay single arguments. An empty
			// file string arrives in Main as an empty second argument, which skips the import.
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "calraFen.Tests.exe") + "\" \"" + root + "\" \"" + file + "\"");
			start.UseShellExecute = false;
			using (Process process = Process.Start(start))
			{
				// A hung child fails the test after 60 seconds instead of blocking the run; a
				// non-zero exit code fails it as well.
				Assert.True(process.WaitForExit(60000));
				Assert.Equal(0, process.ExitCode);
			}
		}

		[Fact]
		public void FirstStart_CreatesFolderSettingsAndDefaultCategories()
		{
			// Unlike Start, nothing is created or loaded in this process before the child runs, so
			// the child meets an application data folder it has not seen.
			root = Path.Combine(Path.GetTempPath(), "calraFen-test-" + Guid.NewGuid().ToString("N"));
			FirstStart(string.Empty);
			string folder = Path.Combine(root, "calraFen");
			Assert.True(File.Exists(Path.Combine(folder, "Categories.xml")));
			Assert.True(File.Exists(Path.Combine(folder, "Settings.xml")));
			Assert.True(File.Exists(Path.Combine(folder, "Columns.xml")));

			// Once the child has exited, this process loads the same folder to check what the
			// first start wrote.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root);
			AppData.Database.Clear();
			AppData.LoadDataFolder();
			Load();
			Assert.True(AppData.Settings.HasFile);
			Assert.Equal(10, AppData.Database.GetEntriesTable().Rows.Count);
			Assert.Equal(Category("Wohnen").ID, Category("Miete").ParentID);
			Assert.True(Category("Gehalt").Income);
			Assert.Equal("Mein Konto", AppData.GetCurrentAccount().Accountname);
		}

		[Theory]
		[InlineData(null)]
		[InlineData("geheim")]
		public void Account_SavedAndLoadedBack_FieldByField(string password)
		{
			// Covers every persisted field of accounts, entries, split parts, tags, a transfer and
			// a standing order, once without and once with a password.
			string folder = Start();
			Data.AccountsRow account = NewAccount("Giro");
			account.Bank = "Sparkasse";
			account.BankCode = "10050000";
			account.Accountnumber = "123456";
			account.Owner = "Erika Mustermann";
			account.Currency = "EUR";
			account.AccountType = "Girokonto";
			account.InitialValue = 1250.75m;
			account.Position = 2;
			Data.AccountsRow savings = NewAccount("Sparbuch");

			Data.EntriesRow entry = NewEntry(account, new DateTime(2024, 3, 1), -82.4m, "Stadtwerke");
			entry.Purpose = "Abschlag März";
			entry.Record = "R-17";
			entry.Notes = "Zähler 4711";
			entry.Formula = "2*41,2";
			entry.CategoryID = Category("Strom").ID;
			entry.BookedAt = new DateTime(2024, 3, 4);
			entry.CreatedAt = new DateTime(2024, 3, 1, 9, 30, 0);
			entry.Color = System.Drawing.Color.Red.ToArgb();
			entry.Favorit = true;
			entry.Type = "";
			Data.TagsRow tag = AppData.Database.GetReportsTable().NewTagsRow();
			tag.EntryID = entry.ID;
			tag.TagName = "Haus";
			AppData.Database.GetReportsTable().AddTagsRow(tag);

			Data.EntriesRow split = NewEntry(account, new DateTime(2024, 3, 2), -60m, "Markt");
			split.Type = "Split";
			// The two parts add up to -25 + -35 = -60, the value of the split entry.
			foreach (var part in new[] { Tuple.Create("Obst", -25m, "Lebensmittel"), Tuple.Create("Blumen", -35m, "Freizeit") })
			{
				Data.SplitEntriesRow row = AppData.Database.GetPostingsTable().NewSplitEntriesRow();
				row.ID = Guid.NewGuid();
				row.EntryID = split.ID;
				row.Text = part.Item1;
				row.Value = part.Item2;
				row.CategoryID = Category(part.Item3).ID;
				AppData.Database.GetPostingsTable().AddSplitEntriesRow(row);
			}

			Data.EntriesRow transfer = NewEntry(account, new DateTime(2024, 3, 5), -100m, "Sparen");
			transfer.Type = "Transfer";
			transfer.TransferAccountID = savings.ID;

			Data.OrdersRow order = AppData.Database.GetLedgerTable().NewOrdersRow();
			order.ID = Guid.NewGuid();
			order.AccountID = account.ID;
			order.CategoryID = Category("Miete").ID;
			order.Name = "Miete";
			order.Recipient = "Vermieter";
			order.Purpose = "Miete";
			order.ValueFormula = "-700";
			order.OrderType = 3;
			order.Month_DayOfMonth = 3;
			order.StartsAt = new DateTime(2030, 1, 1);
			order.ValidUntil = new DateTime(2031, 1, 1);
			order.AutoAdd = true;
			AppData.Database.GetLedgerTable().AddOrdersRow(order);

			// With a password the account is stored encrypted. The key stays in Keys across
			// Restart, so the reload can open the file without asking.
			if (password != null)
				AppData.Keys.SetValue(account.ID, password);
			// Snapshots are taken before saving. After Restart each table must dump the same,
			// apart from rows that mention the default account.
			var before = new[] { "Accounts", "Entries", "SplitEntries", "Tags", "Orders" }.ToDictionary(t => t, t => Dump(AppData.Database.Tables[t]));
			AppData.SaveAccount(account, true);
			AppData.SaveAccount(savings, true);
			string file = account.Filename;
			Guid id = account.ID, entryId = entry.ID;

			Restart();

			// The file name is the account ID with the .mn3 extension, inside the data folder.
			Assert.Equal(Path.Combine(folder, id + ".mn3"), file);
			foreach (var table in before)
				Assert.Equal(table.Value.Where(r => !r.Contains("Mein Konto")), Dump(AppData.Database.Tables[table.Key]).Where(r => !r.Contains("Mein Konto")));
			Assert.Equal(file, AppData.Database.GetAccountsTable().FindByID(id).Filename);
			// An encrypted file carries the EncryptedAccount marker and none of the plain
			// recipient text; a plain file is the reverse.
			Assert.Equal(password != null, File.ReadAllText(file).Contains("EncryptedAccount"));
			Assert.Equal(password == null, File.ReadAllText(file).Contains("Stadtwerke"));
			// CategoryName is resolved again from the stored category ID after loading.
			Assert.Equal("Strom", AppData.Database.GetTransactionsTable().FindByID(entryId).CategoryName);
			// No window may have opened; a password prompt here would mean the stored key did not
			// open the file.
			Assert.Empty(Windows);
		}

		[Fact]
		public void EncryptedAccount_WrongPassword_Refused()
		{
			Start();
			Data.AccountsRow account = NewAccount("Depot");
			NewEntry(account, new DateTime(2024, 1, 2), 10m, "Dividende");
			// The account is saved under one password. Afterwards Keys holds only a key for an
			// unrelated ID, so loading has no key for this file.
			AppData.Keys.SetValue(account.ID, "richtig");
			AppData.SaveAccount(account, true);
			Guid id = account.ID;
			AppData.Keys.Clear();
			AppData.Keys.SetValue(Guid.NewGuid(), "falsch");

			Restart();

			// The Idle handler cancels the password prompt, so the account stays unloaded and
			// exactly one PasswordDialog is seen.
			Assert.Null(AppData.Database.GetAccountsTable().FindByID(id));
			Assert.Single(Windows, w => w.StartsWith("PasswordDialog"));
		}

		[Fact]
		public void OldFormatFile_Imported()
		{
			string folder = Start();
			string old = Path.Combine(folder, "alt");
			Directory.CreateDirectory(old);
			Guid food = Guid.NewGuid();
			// The old format keeps categories and objects in kategorien.xml and objekte.xml beside
			// the account file. The entry's Kategorie refers to the category by that same id.
			File.WriteAllText(Path.Combine(old, "kategorien.xml"), "<Kategorien><Kategorie id=\"" + food + "\" name=\"Essen\" farbe=\"3\" /></Kategorien>");
			File.WriteAllText(Path.Combine(old, "objekte.xml"), "<Objekte><Objekt><id>" + Guid.NewGuid() + "</id><name>Auto</name><gruppe>KFZ</gruppe></Objekt></Objekte>");
			string file = Path.Combine(old, "konto.xml");
			File.WriteAllText(file, "<Konto kontoname=\"Altkonto\" bank=\"Volksbank\" kontonummer=\"999\" waehrung=\"DEM\">"
				+ "<Buchung><datum>2001-05-02</datum><betrag>-12.5</betrag><empfaenger>Bäcker</empfaenger><name>Brötchen</name><Kategorie id=\"" + food + "\">Essen</Kategorie><markiert>true</markiert></Buchung>"
				+ "<Buchung><datum>2001-05-03</datum><empfaenger>Markt</empfaenger><Splitbuchung><betrag>-3</betrag><beschreibung1>Obst</beschreibung1></Splitbuchung>"
				+ "<Splitbuchung><betrag>-4</betrag><beschreibung1>Brot</beschreibung1></Splitbuchung></Buchung></Konto>");
			// The handler sets the status message to the old folder, which is how the import is
			// given the folder of the old category and object files in this test.
			EventHandler<MessageEventArgs> folderPicker = (s, e) => e.Message = old;
			AppData.AddStatusChanged(folderPicker);
			Guid id;
			try
			{
				id = AppData.ImportFile(file);
			}
			finally
			{
				// Removed in finally, so a failing import does not leave the handler on AppData's
				// static event for later tests.
				AppData.RemoveStatusChanged(folderPicker);
			}

			Data.AccountsRow account = AppData.Database.GetAccountsTable().FindByID(id);
			Assert.Equal("Altkonto", account.Accountname);
			Assert.Equal("Volksbank", account.Bank);
			Assert.Equal("999", account.Accountnumber);
			Data.EntriesRow[] entries = account.GetEntriesRowsByAccount().OrderBy(e => e.Date).ToArray();
			Assert.Equal(2, entries.Length);
			Assert.Equal(new DateTime(2001, 5, 2), entries[0].Date);
			Assert.Equal(-12.5m, entries[0].Value);
			Assert.Equal("Bäcker", entries[0].Recipient);
			Assert.Equal("Brötchen", entries[0].Purpose);
			Assert.Equal("Essen", entries[0].GetCategoryName());
			Assert.True(entries[0].Favorit);
			Assert.Equal("Split", entries[1].Type);
			// The split Buchung had no betrag of its own, and its value is the sum of its parts:
			// -3 + -4 = -7.
			Assert.Equal(-7m, entries[1].Value);
			Assert.Equal(2, entries[1].GetSplitEntriesRows().Length);
			Assert.Contains(AppData.Database.GetTagsTable(), o => o.Name == "Auto");
			// The imported account is only marked dirty, not saved, while its categories are
			// already written to Categories.xml.
			Assert.Contains(id, AppData.DirtyAccounts);
			Assert.Contains("Essen", File.ReadAllText(Path.Combine(folder, "Categories.xml")));
			Assert.Empty(Windows);
		}

		[Fact]
		public void FirstStart_OldFormatFileImported()
		{
			// Here the old folder has no objekte.xml, and its only entry has neither a date nor an
			// amount of its own.
			root = Path.Combine(Path.GetTempPath(), "calraFen-test-" + Guid.NewGuid().ToString("N"));
			string old = Path.Combine(root, "alt");
			Directory.CreateDirectory(old);
			File.WriteAllText(Path.Combine(old, "kategorien.xml"), "<Kategorien />");
			File.WriteAllText(Path.Combine(old, "konto.xml"), "<Konto kontoname=\"Altkonto\"><Buchung><empfaenger>Bäcker</empfaenger><Splitbuchung><betrag>-3</betrag></Splitbuchung></Buchung></Konto>");
			// The child imports the file and saves the account, so this process must find the
			// account after loading.
			FirstStart(Path.Combine(old, "konto.xml"));

			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root);
			AppData.Database.Clear();
			AppData.LoadDataFolder();
			Load();
			Data.AccountsRow account = AppData.Database.GetAccountsTable().Single(a => a.Accountname == "Altkonto");
			Assert.Equal(new[] { "Bäcker" }, account.GetEntriesRowsByAccount().Select(e => e.Recipient));
		}

		[Theory]
		[InlineData("Stadtwerke Nord", -80, "Haus", true)]
		[InlineData("Stadtwerke Nord", 80, "Haus", false)]
		[InlineData("Bäcker", -80, "Haus", false)]
		[InlineData("Stadtwerke Nord", -80, "Auto", false)]
		[InlineData("Stadtwerke Nord", -80, "Urlaub", false)]
		public void Rules_AppliedToNewEntry(string recipient, int value, string tagName, bool applied)
		{
			Start();
			// A matching entry gets category Strom and tag Energie. The includes are value below
			// 0, a recipient containing stadtwerke, and, except in the Urlaub case, tag Haus.
			FilterDefinition rule = new FilterDefinition("Strom");
			rule.GetIncludeRules().Add(new AmountRule(0m, "Value", CompareType.LowerThan, false));
			rule.GetIncludeRules().Add(new TextCompareFilter("stadtwerke", "Recipient", CompareType.Contains, false));
			rule.GetExcludeRules().Add(new TagRule("Urlaub", true));
			rule.GetAcceptedValues().Add(new CategoryRule("Strom", "CategoryID"));
			rule.GetAcceptedValues().Add(new TagFilterAction("Energie"));
			// In the Urlaub case the Haus include is left out, so only the Urlaub exclude rule can
			// stop the match.
			if (tagName != "Urlaub")
				rule.GetIncludeRules().Add(new TagRule("Haus", false));
			AppData.Rules.Add(rule);
			// Saving and loading again sends the rule through the rules file before it is applied.
			AppData.SaveRules();
			AppData.LoadRules();

			Data.EntriesRow entry = NewEntry(AppData.GetCurrentAccount(), DateTime.Today, value, recipient);
			Data.TagsRow tag = AppData.Database.GetReportsTable().NewTagsRow();
			tag.EntryID = entry.ID;
			tag.TagName = tagName;
			AppData.Database.GetReportsTable().AddTagsRow(tag);
			AppData.ApplyRules(entry, RuleScope.AfterEdit);

			// Tracing the cases: 80 fails the amount rule, Bäcker fails the text rule, tag Auto
			// fails only the Haus rule, and Urlaub hits the exclude rule. Only the first case
			// applies both actions.
			Assert.Equal(applied ? "Strom" : "", entry.GetCategoryName());
			Assert.Equal(applied, entry.Tags().Contains("Energie"));
		}

		[Theory]
		[InlineData(3, 0, 31, 0, "2024-01-31", "2024-06-30", "2024-01-31 2024-02-29 2024-03-31 2024-04-30 2024-05-31 2024-06-30")]
		[InlineData(2, 0b0010010, 0, 0, "2024-01-01", "2024-01-14", "2024-01-01 2024-01-04 2024-01-08 2024-01-11")]
		[InlineData(1, 1, 0, 0, "2024-01-05", "2024-01-09", "2024-01-05 2024-01-08 2024-01-09")]
		[InlineData(4, 0, 29, 2, "2023-01-01", "2025-12-31", "2023-02-28 2024-02-29 2025-02-28")]
		public void StandingOrder_CreatesDueEntries(int type, int interval, int day, int month, string start, string end, string expected)
		{
			Start();
			Data.AccountsRow account = AppData.GetCurrentAccount();
			Data.OrdersRow order = AppData.Database.GetLedgerTable().NewOrdersRow();
			order.ID = Guid.NewGuid();
			order.AccountID = account.ID;
			order.Name = "Auftrag";
			order.Recipient = "Empfänger";
			order.ValueFormula = "-[Arbeitstage]*2";
			// The same numbers fill the fields of every order type, so one set of parameters per
			// case can drive any of the four types.
			order.OrderType = type;
			order.Day_Intervall = interval;
			order.Week_DaysOfWeek = interval;
			order.Month_DayOfMonth = day;
			order.Year_DayOfMonth = day;
			order.Year_Month = month;
			// With type 1, weekend days are skipped: from Friday 2024-01-05 to Tuesday 2024-01-09
			// only the 5th, 8th and 9th are due.
			order.WorkdayOnly = type == 1;
			order.AutoAdd = true;
			order.StartsAt = DateTime.Parse(start, CultureInfo.InvariantCulture);
			order.ValidUntil = DateTime.Parse(end, CultureInfo.InvariantCulture);
			AppData.Database.GetLedgerTable().AddOrdersRow(order);

			// As the expected lists show, type 3 with day 31 falls on the last day of shorter
			// months, and type 4 with February 29 falls on the 28th in non-leap years.
			AppData.CreateAutoEntries();

			Data.EntriesRow[] entries = account.GetEntriesRowsByAccount().OrderBy(e => e.Date).ToArray();
			Assert.Equal(expected, string.Join(" ", entries.Select(e => e.Date.ToString("yyyy-MM-dd"))));
			Assert.Equal(entries.Last().Date, order.LastInsertedAt);
			Assert.All(entries, e => Assert.Equal("Empfänger", e.Recipient));
			// The formula -[Arbeitstage]*2 is expected to give -46 for the first entry, so the
			// bracketed term evaluates to 23 there.
			if (type == 3)
				Assert.Equal(-46m, entries[0].Value);
			// Created entries mark the account dirty without saving it.
			Assert.Contains(account.ID, AppData.DirtyAccounts);
		}

		[Fact]
		public void DecodeString_ReturnsTableStrings()
		{
			Start();
			string repo = AppDomain.CurrentDomain.BaseDirectory;
			// Walks up from the output folder until it reaches the folder that holds 001_calraFen,
			// so the string table is read from the source tree.
			while (!Directory.Exists(Path.Combine(repo, "001_calraFen")))
				repo = Path.GetDirectoryName(repo.TrimEnd(Path.DirectorySeparatorChar));
			string table = Path.Combine(repo, "001_calraFen/res/StringTable.txt");
			int count = 0;
			foreach (string line in File.ReadAllLines(table))
			{
				if (line.StartsWith("#"))
					continue;
				string[] parts = line.Split(new[] { '\t' }, 2);
				// Escapes are undone in an order that keeps a doubled backslash literal. The text
				// a\\n first becomes a\0n, is left alone by the \n replacement, and ends as a,
				// backslash, n rather than a newline.
				string text = parts[1].Replace("\\\\", "\0").Replace("\\n", "\n").Replace("\\t", "\t").Replace("\0", "\\");
				// The number before the first tab is the key passed to DecodeString.
				Assert.Equal(text, StringResolver.DecodeString(int.Parse(parts[0])));
				count++;
			}
			// The count makes sure no line of the table was skipped.
			Assert.Equal(622, count);
		}
	}
}
