/*
 * Defines the tables of the typed data set Data and the row class each one creates. Every table
 * derives from TypedTable, whose constructors set the table name and call the subclass's
 * InitClass; InitClass adds columns through Add and, for most tables, a primary key through Key,
 * which the FindBy... lookups depend on. Row classes derive from TypedRow and read columns by name
 * through Get, which casts the stored value, so columns holding DBNull must be tested with the
 * IsXNull helpers first. Some string getters return an empty string for DBNull instead. Rows reach
 * related rows through relations of the owning Data set, found via Owner(), so they need a table
 * that belongs to a Data instance.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;

namespace calraFen
{
	/// <summary>
	/// Tables and rows of the typed data set (the table classes keep the names Data.cs gives them)
	/// </summary>
	public sealed partial class Data
	{
		/// <summary>
		/// Common part of the typed tables
		/// </summary>
		public abstract class TypedTable<TRow> : TypedTableBase<TRow> where TRow : DataRow
		{
			/// <summary>
			/// Builds a new, empty table. The name is set before InitClass adds any column.
			/// BeginInit and EndInit are the DataTable's ISupportInitialize pair, and they wrap the
			/// adding of columns and the key.
			/// </summary>
			protected TypedTable(string name)
			{
				this.TableName = name;
				this.BeginInit();
				this.InitClass();
				this.EndInit();
			}

			/// <summary>
			/// Builds a table with the same column layout as an existing DataTable. It copies only
			/// the table-level settings shown and then runs InitClass. No rows are taken over, and
			/// there is no BeginInit/EndInit bracket here.
			/// </summary>
			protected TypedTable(DataTable table)
			{
				this.TableName = table.TableName;
				this.Locale = table.Locale;
				this.Namespace = table.Namespace;
				this.Prefix = table.Prefix;
				this.MinimumCapacity = table.MinimumCapacity;
				this.InitClass();
			}

			/// <summary>
			/// Called once from each constructor, before the table holds any row. Each subclass
			/// adds its columns here, and all but the SplitEntries and Tags tables also declare
			/// their key.
			/// </summary>
			protected abstract void InitClass();

			internal void InitVars()
			{
			}

			/// <summary>
			/// A null defaultValue leaves the column's default as DBNull, so rows created by NewRow
			/// hold DBNull there until it is set. The column is returned so a caller can change it
			/// in the same statement, as the date columns do with DateTimeMode.
			/// </summary>
			protected DataColumn Add(string name, Type type, object defaultValue)
			{
				DataColumn column = new DataColumn(name, type);
				if (defaultValue != null)
					column.DefaultValue = defaultValue;
				this.Columns.Add(column);
				return column;
			}

			/// <summary>
			/// Must run after Add has created the column, because Columns[name] is looked up here.
			/// The UniqueConstraint is created with isPrimaryKey set to true, so the column becomes
			/// the table's PrimaryKey, which Rows.Find needs. Key values must then be unique and
			/// not null.
			/// </summary>
			protected void Key(string name)
			{
				this.Constraints.Add(new UniqueConstraint(this.Columns[name], true));
				this.Columns[name].AllowDBNull = false;
			}

			/// <summary>
			/// Looks up a row by the table's primary key and returns null when no row has that key.
			/// DataRowCollection.Find throws on a table without a primary key, which is why the
			/// SplitEntries and Tags tables offer no FindBy... wrappers.
			/// </summary>
			protected TRow Find(object key)
			{
				return (TRow)this.Rows.Find(key);
			}

			public int GetRowCount()
			{
				return this.Rows.Count;
			}

			/// <summary>
			/// DataTable uses this type when it builds row arrays, such as those returned by
			/// GetChildRows. That is why the row classes below can cast such arrays to
			/// EntriesRow[], OrdersRow[] and so on.
			/// </summary>
			protected override Type GetRowType()
			{
				return typeof(TRow);
			}
		}

		/// <summary>
		/// Common part of the typed rows
		/// </summary>
		public abstract class TypedRow : DataRow
		{
			protected TypedRow(DataRowBuilder rb) : base(rb)
			{
			}

			/// <summary>
			/// Unboxes the stored value directly. A column holding DBNull therefore throws
			/// InvalidCastException here, unless the property tests IsNull first the way the string
			/// getters do.
			/// </summary>
			protected T Get<T>(string column)
			{
				return (T)this[column];
			}

			/// <summary>
			/// Casts the containing DataSet to Data so a row can reach the relations it defines. A
			/// row whose table is not inside a Data instance fails here.
			/// </summary>
			protected Data Owner()
			{
				return (Data)this.Table.DataSet;
			}
		}

		/// <summary>
		/// Categories (tree by ParentID, monthly budget)
		/// </summary>
		public sealed class EntriesDataTable : TypedTable<CategoriesRow>
		{
			/// <summary>
			/// The table is named Categories and creates CategoriesRow rows. The rows form a tree
			/// through ParentID.
			/// </summary>
			public EntriesDataTable() : base("Categories") { }
			internal EntriesDataTable(DataTable table) : base(table) { }

			/// <summary>
			/// Income defaults to false. Budget, ParentID and the string columns have no default,
			/// so a new row holds DBNull in them until they are set.
			/// </summary>
			protected override void InitClass()
			{
				Add("ID", typeof(Guid), null);
				Add("ParentID", typeof(Guid), null);
				Add("Name", typeof(string), null);
				Add("Income", typeof(bool), false);
				Add("Budget", typeof(decimal), null);
				Add("Color", typeof(string), null);
				Add("Value", typeof(string), null);
				Key("ID");
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new CategoriesRow(builder); }

			public DataColumn GetIdColumn() { return Columns["ID"]; }
			public DataColumn GetParentColumn() { return Columns["ParentID"]; }
			public DataColumn GetNameColumn() { return Columns["Name"]; }
			public DataColumn GetColorColumn() { return Columns["Color"]; }
			public DataColumn GetValueColumn() { return Columns["Value"]; }

			/// <summary>
			/// All three make the same primary-key lookup and return null for an unknown id.
			/// </summary>
			public CategoriesRow FindByID(Guid id) { return Find(id); }
			public CategoriesRow FindById(Guid id) { return Find(id); }
			public CategoriesRow GetCategoryRow(Guid id) { return Find(id); }
			public CategoriesRow NewCategoriesRow() { return (CategoriesRow)NewRow(); }
			public void AddCategoriesRow(CategoriesRow row) { Rows.Add(row); }

			/// <summary>
			/// Reads a category id from <paramref name="text"/> (from <paramref name="start"/> on); null if it is none
			/// </summary>
			public Guid? ParseGuid(string text, int start)
			{
				// Only a FormatException is caught, so any text that is not a Guid gives null. A
				// null text, or a start past the end of the text, throws from Substring instead;
				// GetOrAdd rules out both cases before it calls this method. Surrounding
				// whitespace is trimmed away first.
				try
				{
					return new Guid(text.Substring(start).Trim());
				}
				catch (FormatException)
				{
					return null;
				}
			}

			/// <summary>
			/// Id of the category named (or identified) by <paramref name="text"/>; the category is added if there is none
			/// </summary>
			public Guid? GetOrAdd(string text, int start)
			{
				// If the text is null or has no characters from start on, nothing is looked up or
				// added. For example, text "ab" with start 2 returns null.
				if (text == null || text.Length <= start)
					return null;
				Guid? id = ParseGuid(text, start);
				// A Guid counts as an id only if a category with that id exists. Otherwise the
				// same text goes on to the name search below, so Guid text for an unknown id can
				// end up as the name of a new category.
				if (id.HasValue && FindByID(id.Value) != null)
					return id;
				string name = text.Substring(start).Trim();
				// The name match ignores case under the current culture. Deleted rows are skipped,
				// because reading their fields would throw, and so are rows with a null name. If
				// several categories share the name, the first one in table order is returned.
				foreach (CategoriesRow row in this)
				{
					if (row.RowState != DataRowState.Deleted && !row.IsNameNull() && string.Compare(row.Name, name, true, CultureInfo.CurrentCulture) == 0)
						return row.ID;
				}
				// Sets only ID and Name on the new category. ParentID stays DBNull, which makes it
				// a top-level category, Income is false and Budget is DBNull. Text that is only
				// whitespace after start gives an empty name, so a category named "" is created
				// unless one already exists.
				CategoriesRow added = NewCategoriesRow();
				added.ID = Guid.NewGuid();
				added.Name = name;
				AddCategoriesRow(added);
				return added.ID;
			}
		}

		public sealed class CategoriesRow : TypedRow
		{
			internal CategoriesRow(DataRowBuilder rb) : base(rb) { }

			public Guid ID { get { return Get<Guid>("ID"); } set { this["ID"] = value; } }
			/// <summary>
			/// ParentID and Budget throw when DBNull, so test IsParentIDNull or IsBudgetNull first.
			/// Name never throws and gives an empty string instead.
			/// </summary>
			public Guid ParentID { get { return Get<Guid>("ParentID"); } set { this["ParentID"] = value; } }
			public string Name { get { return IsNameNull() ? string.Empty : Get<string>("Name"); } set { this["Name"] = value; } }
			public bool Income { get { return Get<bool>("Income"); } set { this["Income"] = value; } }
			public decimal Budget { get { return Get<decimal>("Budget"); } set { this["Budget"] = value; } }

			public bool IsNameNull() { return IsNull("Name"); }
			public bool IsBudgetNull() { return IsNull("Budget"); }
			public bool IsParentIDNull() { return IsNull("ParentID"); }
			public void SetParentIDNull() { this["ParentID"] = DBNull.Value; }

			/// <summary>
			/// Both arrays come from relations of the owning Data set. Entries are found through
			/// EntriesAccountsRelation and split entries through EntriesPostingsRelation.
			/// </summary>
			public EntriesRow[] GetEntriesRows() { return (EntriesRow[])GetChildRows(Owner().EntriesAccountsRelation); }
			public SplitEntriesRow[] GetSplitEntriesRows() { return (SplitEntriesRow[])GetChildRows(Owner().EntriesPostingsRelation); }
		}

		/// <summary>
		/// Accounts
		/// </summary>
		public sealed class AccountsDataTable : TypedTable<AccountsRow>
		{
			/// <summary>
			/// The table is named Accounts. InitialValue and Position default to 0.
			/// </summary>
			public AccountsDataTable() : base("Accounts") { }
			internal AccountsDataTable(DataTable table) : base(table) { }

			protected override void InitClass()
			{
				Add("ID", typeof(Guid), null);
				Add("Accountname", typeof(string), null);
				Add("AccountType", typeof(string), null);
				Add("Accountnumber", typeof(string), null);
				Add("Bank", typeof(string), null);
				Add("BankCode", typeof(string), null);
				Add("Owner", typeof(string), null);
				Add("Currency", typeof(string), null);
				Add("InitialValue", typeof(decimal), 0m);
				Add("Position", typeof(int), 0);
				Add("Filename", typeof(string), null);
				Add("Rate", typeof(string), null);
				Add("Limit", typeof(string), null);
				Key("ID");
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new AccountsRow(builder); }

			public DataColumn GetIdColumn() { return Columns["ID"]; }
			/// <summary>
			/// GetAccountnameColumn and GetNameColumn return the same Accountname column.
			/// </summary>
			public DataColumn GetAccountnameColumn() { return Columns["Accountname"]; }
			public DataColumn GetNameColumn() { return Columns["Accountname"]; }
			public DataColumn GetBankColumn() { return Columns["Bank"]; }
			public DataColumn GetNumberColumn() { return Columns["Accountnumber"]; }
			public DataColumn GetOwnerColumn() { return Columns["Owner"]; }
			public DataColumn GetCurrencyColumn() { return Columns["Currency"]; }
			public DataColumn GetOpeningBalanceColumn() { return Columns["InitialValue"]; }
			public DataColumn GetRateColumn() { return Columns["Rate"]; }
			public DataColumn GetLimitColumn() { return Columns["Limit"]; }
			public DataColumn GetPositionColumn() { return Columns["Position"]; }

			public AccountsRow FindByID(Guid id) { return Find(id); }
			public AccountsRow GetAccountsRowByID(Guid id) { return Find(id); }
			public AccountsRow NewAccountsRow() { return (AccountsRow)NewRow(); }
			public void AddAccountsRow(AccountsRow row) { Rows.Add(row); }
			public AccountsRow GetRow(int index) { return (AccountsRow)Rows[index]; }

			public int GetMaxPosition()
			{
				// Compute gives DBNull when the table has no rows, and that case is mapped to 0.
				// For example, positions 0, 3 and 5 give 5.
				object max = Compute("Max(Position)", string.Empty);
				return max == DBNull.Value ? 0 : (int)max;
			}
		}

		public sealed class AccountsRow : TypedRow
		{
			internal AccountsRow(DataRowBuilder rb) : base(rb) { }

			public Guid ID { get { return Get<Guid>("ID"); } set { this["ID"] = value; } }
			/// <summary>
			/// Only Accountname maps DBNull to an empty string. The other string getters throw on
			/// DBNull, so the matching IsXNull helper has to be checked first.
			/// </summary>
			public string Accountname { get { return IsNull("Accountname") ? string.Empty : Get<string>("Accountname"); } set { this["Accountname"] = value; } }
			public string AccountType { get { return Get<string>("AccountType"); } set { this["AccountType"] = value; } }
			public string Accountnumber { get { return Get<string>("Accountnumber"); } set { this["Accountnumber"] = value; } }
			public string Bank { get { return Get<string>("Bank"); } set { this["Bank"] = value; } }
			public string BankCode { get { return Get<string>("BankCode"); } set { this["BankCode"] = value; } }
			public string Owner { get { return Get<string>("Owner"); } set { this["Owner"] = value; } }
			public string Currency { get { return Get<string>("Currency"); } set { this["Currency"] = value; } }
			public decimal InitialValue { get { return Get<decimal>("InitialValue"); } set { this["InitialValue"] = value; } }
			public int Position { get { return Get<int>("Position"); } set { this["Position"] = value; } }
			public string Filename { get { return Get<string>("Filename"); } set { this["Filename"] = value; } }

			public bool IsAccountTypeNull() { return IsNull("AccountType"); }
			public bool IsAccountnumberNull() { return IsNull("Accountnumber"); }
			public bool IsBankNull() { return IsNull("Bank"); }
			public bool IsBankCodeNull() { return IsNull("BankCode"); }
			public bool IsOwnerNull() { return IsNull("Owner"); }
			public bool IsCurrencyNull() { return IsNull("Currency"); }
			public bool IsInitialValueNull() { return IsNull("InitialValue"); }
			public bool IsFilenameNull() { return IsNull("Filename"); }

			/// <summary>
			/// Entries are read through AccountsTransactionsRelation and standing orders through
			/// AccountsLedgerRelation, both defined by the owning Data set.
			/// </summary>
			public EntriesRow[] GetEntriesRowsByAccount() { return (EntriesRow[])GetChildRows(Owner().AccountsTransactionsRelation); }
			public OrdersRow[] GetOrdersRows() { return (OrdersRow[])GetChildRows(Owner().AccountsLedgerRelation); }
		}

		/// <summary>
		/// Entries of all accounts
		/// </summary>
		public sealed class TransactionsDataTable : TypedTable<EntriesRow>
		{
			/// <summary>
			/// The public constructor passes false, so the five calculated columns stay plain
			/// columns without an Expression. Only the internal overload with true sets the
			/// expressions. The copy constructor never sets them.
			/// </summary>
			public TransactionsDataTable() : this(false) { }
			internal TransactionsDataTable(bool initExpressions) : base("Entries")
			{
				if (initExpressions)
					InitExpressions();
			}
			internal TransactionsDataTable(DataTable table) : base(table) { }

			/// <summary>
			/// Date and BookedAt use DataSetDateTime.Unspecified, so their values are kept as
			/// DateTimeKind.Unspecified; CreatedAt keeps the default mode. Value, Sum, Sorter,
			/// Color and the Object amounts default to 0. Favorit, Debit, Credit and ObjectUsage
			/// have no default, so a new row holds DBNull in them.
			/// </summary>
			protected override void InitClass()
			{
				Add("ID", typeof(Guid), null);
				Add("AccountID", typeof(Guid), null);
				Add("CategoryID", typeof(Guid), null);
				Add("ObjectID", typeof(Guid), null);
				Add("TransferAccountID", typeof(Guid), null);
				Add("ContraEntryID", typeof(Guid), null);
				Add("Date", typeof(DateTime), null).DateTimeMode = DataSetDateTime.Unspecified;
				Add("BookedAt", typeof(DateTime), null).DateTimeMode = DataSetDateTime.Unspecified;
				Add("CreatedAt", typeof(DateTime), null);
				Add("Recipient", typeof(string), null);
				Add("Record", typeof(string), null);
				Add("Purpose", typeof(string), null);
				Add("Notes", typeof(string), null);
				Add("Formula", typeof(string), null);
				Add("Type", typeof(string), null);
				Add("Value", typeof(decimal), 0m);
				Add("Sum", typeof(decimal), 0m);
				Add("Sorter", typeof(int), 0);
				Add("Color", typeof(int), 0);
				Add("Favorit", typeof(bool), null);
				Add("ObjectValue", typeof(decimal), 0m);
				Add("ObjectAmount", typeof(decimal), 0m);
				Add("ObjectCost", typeof(decimal), 0m);
				Add("CategoryName", typeof(string), null);
				Add("ObjectName", typeof(string), null);
				Add("Debit", typeof(decimal), null);
				Add("Credit", typeof(decimal), null);
				Add("ObjectUsage", typeof(decimal), null);
				Key("ID");
			}

			/// <summary>
			/// Gives CategoryName, ObjectName, Debit, Credit and ObjectUsage their Expression,
			/// which turns them into computed columns. This must run after InitClass has created
			/// the columns, which is the order the constructor uses. The matching EntriesRow
			/// properties have getters only.
			/// </summary>
			private void InitExpressions()
			{
				GetCalculatedColumn1().Expression = StringResolver.DecodeString(678243241);
				GetCalculatedColumn2().Expression = StringResolver.DecodeString(678243136);
				GetCalculatedColumn3().Expression = StringResolver.DecodeString(678243004);
				GetCalculatedColumn4().Expression = StringResolver.DecodeString(678243039);
				GetCalculatedColumn5().Expression = StringResolver.DecodeString(678243064);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new EntriesRow(builder); }

			public DataColumn GetIdColumn() { return Columns["ID"]; }
			public DataColumn GetAccountIdColumn() { return Columns["AccountID"]; }
			public DataColumn GetAccountColumn() { return Columns["AccountID"]; }
			public DataColumn AccountsColumn { get { return Columns["AccountID"]; } }
			/// <summary>
			/// Several getters return columns whose names differ from their own. GetEntryIdColumn
			/// returns CategoryID, GetTagIdColumn returns ObjectID, BookingColumn returns Date,
			/// GetValutaColumn returns BookedAt, GetContentColumn returns Purpose, and
			/// GetTaggedColumn returns Color.
			/// </summary>
			public DataColumn GetEntryIdColumn() { return Columns["CategoryID"]; }
			public DataColumn GetCategoryIDColumn() { return Columns["CategoryID"]; }
			public DataColumn GetCategoryColumn() { return Columns["CategoryID"]; }
			public DataColumn GetTagIdColumn() { return Columns["ObjectID"]; }
			public DataColumn GetObjectIDColumn() { return Columns["ObjectID"]; }
			public DataColumn GetObjectColumn() { return Columns["ObjectID"]; }
			public DataColumn GetLinkedAccountIdColumn() { return Columns["TransferAccountID"]; }
			public DataColumn TransferAccountColumn() { return Columns["TransferAccountID"]; }
			public DataColumn GetDateColumn() { return Columns["Date"]; }
			public DataColumn EntryDateColumn { get { return Columns["Date"]; } }
			public DataColumn BookingColumn() { return Columns["Date"]; }
			public DataColumn GetBookedAtColumn() { return Columns["BookedAt"]; }
			public DataColumn GetValutaColumn() { return Columns["BookedAt"]; }
			public DataColumn GetCreatedAtColumn() { return Columns["CreatedAt"]; }
			public DataColumn GetRecipientColumn() { return Columns["Recipient"]; }
			public DataColumn GetPayeeColumn() { return Columns["Recipient"]; }
			public DataColumn GetRecordColumn() { return Columns["Record"]; }
			public DataColumn GetBookingTextColumn() { return Columns["Record"]; }
			public DataColumn GetPurposeColumn() { return Columns["Purpose"]; }
			public DataColumn GetContentColumn() { return Columns["Purpose"]; }
			public DataColumn GetMemoColumn() { return Columns["Notes"]; }
			public DataColumn GetOperationTypeColumn() { return Columns["Type"]; }
			public DataColumn GetValueColumn() { return Columns["Value"]; }
			public DataColumn GetAmountColumn() { return Columns["Value"]; }
			public DataColumn AmountColumn { get { return Columns["Value"]; } }
			public DataColumn ValueColumn() { return Columns["Value"]; }
			public DataColumn GetSumColumn() { return Columns["Sum"]; }
			public DataColumn GetSorterColumn() { return Columns["Sorter"]; }
			public DataColumn GetColorColumn() { return Columns["Color"]; }
			public DataColumn GetMarkedColumn() { return Columns["Favorit"]; }
			public DataColumn GetFavoritColumn() { return Columns["Favorit"]; }
			public DataColumn GetTaggedColumn() { return Columns["Color"]; }
			public DataColumn FavoritColumn { get { return Columns["Favorit"]; } }
			public DataColumn GetObjectValueColumn() { return Columns["ObjectValue"]; }
			public DataColumn GetObjectAmountColumn() { return Columns["ObjectAmount"]; }
			public DataColumn GetObjectQuantityColumn() { return Columns["ObjectAmount"]; }
			public DataColumn GetObjectCostColumn() { return Columns["ObjectCost"]; }
			public DataColumn GetCalculatedColumn1() { return Columns["CategoryName"]; }
			public DataColumn GetCalculatedColumn2() { return Columns["ObjectName"]; }
			public DataColumn GetObjectNameColumn() { return Columns["ObjectName"]; }
			public DataColumn GetCalculatedColumn3() { return Columns["Debit"]; }
			public DataColumn GetDebitColumn() { return Columns["Debit"]; }
			public DataColumn GetCalculatedColumn4() { return Columns["Credit"]; }
			public DataColumn GetCreditColumn() { return Columns["Credit"]; }
			public DataColumn GetCalculatedColumn5() { return Columns["ObjectUsage"]; }
			public DataColumn GetObjectUsageColumn() { return Columns["ObjectUsage"]; }

			public EntriesRow FindByID(Guid id) { return Find(id); }
			public EntriesRow NewEntriesRow() { return (EntriesRow)NewRow(); }
			public void AddEntriesRow(EntriesRow row) { Rows.Add(row); }

			public int GetMaxSorter()
			{
				// CreateEntry gives a new entry this value plus 1. An empty table yields 0 here,
				// so the first entry gets Sorter 1; existing sorters 4 and 9 give the next entry
				// 10.
				object max = Compute("Max(Sorter)", string.Empty);
				return max == DBNull.Value ? 0 : (int)max;
			}
		}

		public sealed class EntriesRow : TypedRow
		{
			internal EntriesRow(DataRowBuilder rb) : base(rb) { }

			public Guid ID { get { return Get<Guid>("ID"); } set { this["ID"] = value; } }
			/// <summary>
			/// The Guid and date getters throw when the column holds DBNull. CategoryID, ObjectID,
			/// TransferAccountID, BookedAt and CreatedAt can be unset, so test them with their
			/// IsXNull helpers first.
			/// </summary>
			public Guid AccountID { get { return Get<Guid>("AccountID"); } set { this["AccountID"] = value; } }
			public Guid CategoryID { get { return Get<Guid>("CategoryID"); } set { this["CategoryID"] = value; } }
			public Guid ObjectID { get { return Get<Guid>("ObjectID"); } set { this["ObjectID"] = value; } }
			public Guid TransferAccountID { get { return Get<Guid>("TransferAccountID"); } set { this["TransferAccountID"] = value; } }
			public Guid ContraEntryID { get { return Get<Guid>("ContraEntryID"); } set { this["ContraEntryID"] = value; } }
			public DateTime Date { get { return Get<DateTime>("Date"); } set { this["Date"] = value; } }
			public DateTime BookedAt { get { return Get<DateTime>("BookedAt"); } set { this["BookedAt"] = value; } }
			public DateTime CreatedAt { get { return Get<DateTime>("CreatedAt"); } set { this["CreatedAt"] = value; } }
			public string Recipient { get { return Text("Recipient"); } set { this["Recipient"] = value; } }
			public string Record { get { return Text("Record"); } set { this["Record"] = value; } }
			public string Purpose { get { return Text("Purpose"); } set { this["Purpose"] = value; } }
			public string Notes { get { return Text("Notes"); } set { this["Notes"] = value; } }
			public string Formula { get { return Text("Formula"); } set { this["Formula"] = value; } }
			public string Type { get { return Text("Type"); } set { this["Type"] = value; } }
			public decimal Value { get { return Get<decimal>("Value"); } set { this["Value"] = value; } }
			public decimal Sum { get { return Get<decimal>("Sum"); } set { this["Sum"] = value; } }
			public int Sorter { get { return Get<int>("Sorter"); } set { this["Sorter"] = value; } }
			public int Color { get { return Get<int>("Color"); } set { this["Color"] = value; } }
			/// <summary>
			/// Favorit has no default and throws on DBNull, so check IsFavoritNull on rows where it
			/// was never set.
			/// </summary>
			public bool Favorit { get { return Get<bool>("Favorit"); } set { this["Favorit"] = value; } }
			public decimal ObjectValue { get { return Get<decimal>("ObjectValue"); } set { this["ObjectValue"] = value; } }
			public decimal ObjectAmount { get { return Get<decimal>("ObjectAmount"); } set { this["ObjectAmount"] = value; } }
			public decimal ObjectCost { get { return Get<decimal>("ObjectCost"); } set { this["ObjectCost"] = value; } }
			/// <summary>
			/// These read computed columns, so they have no setters. Debit and Credit throw when
			/// DBNull, which IsDebitNull and IsCreditNull test.
			/// </summary>
			public decimal Debit { get { return Get<decimal>("Debit"); } }
			public decimal Credit { get { return Get<decimal>("Credit"); } }
			public string CategoryName { get { return Text("CategoryName"); } }
			public string ObjectName { get { return Text("ObjectName"); } }

			/// <summary>
			/// Maps DBNull to an empty string. So a null Recipient or Purpose compares equal to an
			/// empty one, as in the matching done by OrdersRow.FindLastInseredAt.
			/// </summary>
			private string Text(string column)
			{
				return IsNull(column) ? string.Empty : (string)this[column];
			}

			public bool IsAccountIDNull() { return IsNull("AccountID"); }
			public bool IsCategoryIDNull() { return IsNull("CategoryID"); }
			public bool IsObjectIDNull() { return IsNull("ObjectID"); }
			public bool IsTransferAccountIDNull() { return IsNull("TransferAccountID"); }
			public bool IsBookedAtNull() { return IsNull("BookedAt"); }
			public bool IsCreatedAtNull() { return IsNull("CreatedAt"); }
			public bool IsRecipientNull() { return IsNull("Recipient"); }
			public bool IsPurposeNull() { return IsNull("Purpose"); }
			public bool IsFavoritNull() { return IsNull("Favorit"); }
			public bool IsColorNull() { return IsNull("Color"); }
			public bool IsValueNull() { return IsNull("Value"); }
			public bool IsDebitNull() { return IsNull("Debit"); }
			public bool IsCreditNull() { return IsNull("Credit"); }
			public void SetCategoryIDNull() { this["CategoryID"] = DBNull.Value; }
			public void SetObjectIDNull() { this["ObjectID"] = DBNull.Value; }
			public void SetBookedAtNull() { this["BookedAt"] = DBNull.Value; }
			public void SetContraEntryIDNull() { this["ContraEntryID"] = DBNull.Value; }

			/// <summary>
			/// Both parents are found through relations of the owning Data set. Each gives null
			/// when no parent row matches the id.
			/// </summary>
			public CategoriesRow KategorienRow { get { return (CategoriesRow)GetParentRow(Owner().EntriesAccountsRelation); } }
			public ObjectsRow ObjectsRow { get { return (ObjectsRow)GetParentRow(Owner().TagsEntriesRelation); } }

			public SplitEntriesRow[] GetSplitEntriesRows() { return (SplitEntriesRow[])GetChildRows(Owner().PostingsTransactionsRelation); }
			public TagsRow[] GetTagsRows() { return (TagsRow[])GetChildRows(Owner().TransactionsReportsRelation); }

			/// <summary>
			/// Tag names of this entry
			/// </summary>
			public StringCollection Tags()
			{
				StringCollection tags = new StringCollection();
				foreach (TagsRow row in GetTagsRows())
					tags.Add(row.TagName);
				return tags;
			}

			public string GetCategoryName()
			{
				// Returns an empty string both when CategoryID is unset and when no category with
				// that id exists.
				return IsCategoryIDNull() || KategorienRow == null ? string.Empty : KategorienRow.Name;
			}

			/// <summary>
			/// Category name preceded by the names of its parents
			/// </summary>
			public string CategoryNameWithParent()
			{
				// Walks up the ParentID chain and puts each parent's name in front, joined by " :
				// ". For example, a category Car whose parent Mobility has no parent gives
				// "Mobility : Car". The walk stops at a null ParentID, at a category that is its
				// own parent, or at a parent id not found in the table; the name built so far is
				// kept.
				string name = GetCategoryName();
				CategoriesRow category = IsCategoryIDNull() ? null : KategorienRow;
				while (category != null && !category.IsParentIDNull() && category.ParentID != category.ID)
				{
					category = ((EntriesDataTable)category.Table).FindByID(category.ParentID);
					if (category != null)
						name = category.Name + " : " + name;
				}
				return name;
			}

			public bool HasContraEntry()
			{
				// Returns false when ContraEntryID is unset and also when it names an entry that
				// is not in the table.
				return !IsNull("ContraEntryID") && GetContraEntry() != null;
			}

			public EntriesRow GetContraEntry()
			{
				// Looks the contra entry up in this row's own table and returns null when the id
				// is unset or unknown.
				return IsNull("ContraEntryID") ? null : ((TransactionsDataTable)Table).FindByID(ContraEntryID);
			}

			public string ToShortString()
			{
				// Date is written in the current culture's short format. Value uses the string
				// from AppData.GetFolderSuffix() as its numeric format.
				return Date.ToShortDateString() + " " + Recipient + " " + Value.ToString(AppData.GetFolderSuffix()) + " " + Purpose;
			}
		}

		/// <summary>
		/// Objects (consumption meters)
		/// </summary>
		public sealed class TagsDataTable : TypedTable<ObjectsRow>
		{
			/// <summary>
			/// The table is named Objects and creates ObjectsRow rows. Factor has no default.
			/// </summary>
			public TagsDataTable() : base("Objects") { }
			internal TagsDataTable(DataTable table) : base(table) { }

			protected override void InitClass()
			{
				Add("ID", typeof(Guid), null);
				Add("Name", typeof(string), null);
				Add("Unit", typeof(string), null);
				Add("UsageUnit", typeof(string), null);
				Add("Factor", typeof(decimal), null);
				Add("Color", typeof(string), null);
				Add("Value", typeof(string), null);
				Add("Group", typeof(string), null);
				Key("ID");
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ObjectsRow(builder); }

			public DataColumn GetIdColumn() { return Columns["ID"]; }
			public DataColumn GetNameColumn() { return Columns["Name"]; }
			public DataColumn GetColorColumn() { return Columns["Color"]; }
			public DataColumn GetValueColumn() { return Columns["Value"]; }
			public DataColumn GetGroupColumn() { return Columns["Group"]; }

			public ObjectsRow FindByID(Guid id) { return Find(id); }
			public ObjectsRow NewObjectsRow() { return (ObjectsRow)NewRow(); }
			public void AddObjectsRow(ObjectsRow row) { Rows.Add(row); }
		}

		public sealed class ObjectsRow : TypedRow
		{
			internal ObjectsRow(DataRowBuilder rb) : base(rb) { }

			public Guid ID { get { return Get<Guid>("ID"); } set { this["ID"] = value; } }
			public string Name { get { return IsNull("Name") ? string.Empty : Get<string>("Name"); } set { this["Name"] = value; } }
			public string Unit { get { return IsNull("Unit") ? string.Empty : Get<string>("Unit"); } set { this["Unit"] = value; } }
			public string UsageUnit { get { return IsNull("UsageUnit") ? string.Empty : Get<string>("UsageUnit"); } set { this["UsageUnit"] = value; } }
			/// <summary>
			/// Factor throws on DBNull, so check IsFactorNull first. The string getters return an
			/// empty string instead.
			/// </summary>
			public decimal Factor { get { return Get<decimal>("Factor"); } set { this["Factor"] = value; } }

			public bool IsFactorNull() { return IsNull("Factor"); }

			/// <summary>
			/// The entries come through TagsEntriesRelation of the owning Data set.
			/// </summary>
			public EntriesRow[] GetEntriesRows() { return (EntriesRow[])GetChildRows(Owner().TagsEntriesRelation); }
		}

		/// <summary>
		/// Split entries (parts of an entry)
		/// </summary>
		public sealed class PostingsDataTable : TypedTable<SplitEntriesRow>
		{
			/// <summary>
			/// The table is named SplitEntries. It declares no key, so IDs are not checked for
			/// uniqueness and there is no FindByID.
			/// </summary>
			public PostingsDataTable() : base("SplitEntries") { }
			internal PostingsDataTable(DataTable table) : base(table) { }

			protected override void InitClass()
			{
				Add("ID", typeof(Guid), null);
				Add("EntryID", typeof(Guid), null);
				Add("CategoryID", typeof(Guid), null);
				Add("Text", typeof(string), null);
				Add("Value", typeof(decimal), 0m);
				Add("AccountID", typeof(Guid), null);
				Add("Description1", typeof(string), null);
				Add("Description2", typeof(string), null);
				Add("Description3", typeof(string), null);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new SplitEntriesRow(builder); }

			public DataColumn GetIdColumn() { return Columns["ID"]; }
			/// <summary>
			/// GetTransactionIdColumn returns the EntryID column, and GetEntryIdColumn returns the
			/// CategoryID column.
			/// </summary>
			public DataColumn GetTransactionIdColumn() { return Columns["EntryID"]; }
			public DataColumn GetEntryIdColumn() { return Columns["CategoryID"]; }
			public DataColumn GetAmountColumn() { return Columns["Value"]; }
			public DataColumn AccountColumn { get { return Columns["AccountID"]; } }
			public DataColumn GetDescription1Column() { return Columns["Description1"]; }
			public DataColumn GetDescription2Column() { return Columns["Description2"]; }
			public DataColumn GetDescription3Column() { return Columns["Description3"]; }

			public SplitEntriesRow NewSplitEntriesRow() { return (SplitEntriesRow)NewRow(); }
			public void AddSplitEntriesRow(SplitEntriesRow row) { Rows.Add(row); }
		}

		public sealed class SplitEntriesRow : TypedRow
		{
			internal SplitEntriesRow(DataRowBuilder rb) : base(rb) { }

			/// <summary>
			/// The Guid getters throw on DBNull. Only CategoryID has an IsNull test.
			/// </summary>
			public Guid ID { get { return Get<Guid>("ID"); } set { this["ID"] = value; } }
			public Guid EntryID { get { return Get<Guid>("EntryID"); } set { this["EntryID"] = value; } }
			public Guid CategoryID { get { return Get<Guid>("CategoryID"); } set { this["CategoryID"] = value; } }
			public string Text { get { return IsNull("Text") ? string.Empty : Get<string>("Text"); } set { this["Text"] = value; } }
			public decimal Value { get { return Get<decimal>("Value"); } set { this["Value"] = value; } }

			public bool IsCategoryIDNull() { return IsNull("CategoryID"); }

			/// <summary>
			/// The parent entry is reached through PostingsTransactionsRelation.
			/// CategoriesRow.GetSplitEntriesRows uses a different relation,
			/// EntriesPostingsRelation.
			/// </summary>
			public EntriesRow EntriesRow { get { return (EntriesRow)GetParentRow(Owner().PostingsTransactionsRelation); } }
		}

		/// <summary>
		/// Columns of the entry list (layout)
		/// </summary>
		public sealed class BalancesDataTable : TypedTable<ColumnsRow>
		{
			/// <summary>
			/// The table is named Columns and holds the layout of the entry list, keyed by the
			/// column Name. New rows default to a width of 100, a BounceIndex of 0, and visible and
			/// sortable set to true.
			/// </summary>
			public BalancesDataTable() : base("Columns") { }
			internal BalancesDataTable(DataTable table) : base(table) { }

			protected override void InitClass()
			{
				Add("Name", typeof(string), null);
				Add("Text", typeof(string), null);
				Add("Width", typeof(int), 100);
				Add("Align", typeof(string), null);
				Add("Format", typeof(string), null);
				Add("BounceIndex", typeof(int), 0);
				Add("Visible", typeof(bool), true);
				Add("Sortable", typeof(bool), true);
				Add("Sort", typeof(string), null);
				Key("Name");
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ColumnsRow(builder); }

			public DataColumn GetDisplayOrderColumn() { return Columns["BounceIndex"]; }

			/// <summary>
			/// All three are the same key lookup by Name. String matching follows the table's
			/// CaseSensitive setting.
			/// </summary>
			public ColumnsRow FindByName(string name) { return Find(name); }
			public ColumnsRow FindByColumn(string name) { return Find(name); }
			public ColumnsRow GetColumnLabel(string name) { return Find(name); }

			/// <summary>
			/// Adds a column of the entry list
			/// </summary>
			public ColumnsRow AddColumn(string name, string text, int width, string align, string format, int displayOrder, bool visible, bool sortable, string sort)
			{
				// Rows.Add enforces the key, so a name that is already present throws
				// ConstraintException and a null name is rejected. displayOrder is stored in the
				// BounceIndex column, which ColumnsRow.DisplayOrder reads back.
				ColumnsRow row = (ColumnsRow)NewRow();
				row["Name"] = name;
				row["Text"] = text;
				row["Width"] = width;
				row["Align"] = align;
				row["Format"] = format;
				row["BounceIndex"] = displayOrder;
				row["Visible"] = visible;
				row["Sortable"] = sortable;
				row["Sort"] = sort;
				Rows.Add(row);
				return row;
			}
		}

		public sealed class ColumnsRow : TypedRow
		{
			internal ColumnsRow(DataRowBuilder rb) : base(rb) { }

			public string Name { get { return Get<string>("Name"); } set { this["Name"] = value; } }
			public string Text { get { return IsNull("Text") ? string.Empty : Get<string>("Text"); } set { this["Text"] = value; } }
			public int Width { get { return Get<int>("Width"); } set { this["Width"] = value; } }
			public string Align { get { return IsNull("Align") ? string.Empty : Get<string>("Align"); } set { this["Align"] = value; } }
			public string Format { get { return IsNull("Format") ? string.Empty : Get<string>("Format"); } set { this["Format"] = value; } }
			/// <summary>
			/// DisplayOrder reads and writes the BounceIndex column.
			/// </summary>
			public int DisplayOrder { get { return Get<int>("BounceIndex"); } set { this["BounceIndex"] = value; } }
			public bool Visible { get { return Get<bool>("Visible"); } set { this["Visible"] = value; } }
		}

		/// <summary>
		/// Standing orders
		/// </summary>
		public sealed class LedgerDataTable : TypedTable<OrdersRow>
		{
			/// <summary>
			/// The table is named Orders. OrderType defaults to 1, which CalculateNextInsertAt
			/// treats as daily, and the intervals default to 1. Week_DaysOfWeek defaults to 0,
			/// meaning no weekday, and Year_Month to 0, which the scheduling clamps to January.
			/// StartsAt and ValidUntil have no default and must be set before
			/// CalculateNextInsertAt, because their getters throw on DBNull.
			/// </summary>
			public LedgerDataTable() : base("Orders") { }
			internal LedgerDataTable(DataTable table) : base(table) { }

			protected override void InitClass()
			{
				Add("ID", typeof(Guid), null);
				Add("AccountID", typeof(Guid), null);
				Add("CategoryID", typeof(Guid), null);
				Add("Name", typeof(string), null);
				Add("Recipient", typeof(string), null);
				Add("Purpose", typeof(string), null);
				Add("ValueFormula", typeof(string), null);
				Add("Color", typeof(int), 0);
				Add("AutoAdd", typeof(bool), false);
				Add("WorkdayOnly", typeof(bool), false);
				Add("StartsAt", typeof(DateTime), null).DateTimeMode = DataSetDateTime.Unspecified;
				Add("ValidUntil", typeof(DateTime), null).DateTimeMode = DataSetDateTime.Unspecified;
				Add("LastInsertedAt", typeof(DateTime), null).DateTimeMode = DataSetDateTime.Unspecified;
				Add("NextInsertAt", typeof(DateTime), null).DateTimeMode = DataSetDateTime.Unspecified;
				Add("OrderType", typeof(int), 1);
				Add("Day_Intervall", typeof(int), 1);
				Add("Week_Intervall", typeof(int), 1);
				Add("Week_DaysOfWeek", typeof(int), 0);
				Add("Month_DayOfMonth", typeof(int), 1);
				Add("Month_Intervall", typeof(int), 1);
				Add("Year_DayOfMonth", typeof(int), 1);
				Add("Year_Month", typeof(int), 0);
				Key("ID");
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new OrdersRow(builder); }

			public DataColumn GetIdColumn() { return Columns["ID"]; }
			public DataColumn GetAccountIdColumn() { return Columns["AccountID"]; }
			public DataColumn GetEntryIdColumn() { return Columns["CategoryID"]; }
			public DataColumn GetNameColumn() { return Columns["Name"]; }

			public OrdersRow FindByID(Guid id) { return Find(id); }
			public OrdersRow NewOrdersRow() { return (OrdersRow)NewRow(); }
			public void AddOrdersRow(OrdersRow row) { Rows.Add(row); }
		}

		public sealed partial class OrdersRow : TypedRow
		{
			internal OrdersRow(DataRowBuilder rb) : base(rb) { }

			public Guid ID { get { return Get<Guid>("ID"); } set { this["ID"] = value; } }
			public Guid AccountID { get { return Get<Guid>("AccountID"); } set { this["AccountID"] = value; } }
			/// <summary>
			/// CategoryID throws on DBNull, so test IsCategoryIDNull first, as CreateEntry does.
			/// </summary>
			public Guid CategoryID { get { return Get<Guid>("CategoryID"); } set { this["CategoryID"] = value; } }
			public string Name { get { return IsNull("Name") ? string.Empty : Get<string>("Name"); } set { this["Name"] = value; } }
			public string Recipient { get { return IsNull("Recipient") ? string.Empty : Get<string>("Recipient"); } set { this["Recipient"] = value; } }
			public string Purpose { get { return IsNull("Purpose") ? string.Empty : Get<string>("Purpose"); } set { this["Purpose"] = value; } }
			public string ValueFormula { get { return IsNull("ValueFormula") ? string.Empty : Get<string>("ValueFormula"); } set { this["ValueFormula"] = value; } }
			public int Color { get { return Get<int>("Color"); } set { this["Color"] = value; } }
			public bool AutoAdd { get { return Get<bool>("AutoAdd"); } set { this["AutoAdd"] = value; } }
			public bool WorkdayOnly { get { return Get<bool>("WorkdayOnly"); } set { this["WorkdayOnly"] = value; } }
			public DateTime StartsAt { get { return Get<DateTime>("StartsAt"); } set { this["StartsAt"] = value; } }
			public DateTime ValidUntil { get { return Get<DateTime>("ValidUntil"); } set { this["ValidUntil"] = value; } }
			/// <summary>
			/// LastInsertedAt throws on DBNull. CalculateNextInsertAt checks IsLastInsertedAtNull
			/// before it reads the value.
			/// </summary>
			public DateTime LastInsertedAt { get { return Get<DateTime>("LastInsertedAt"); } set { this["LastInsertedAt"] = value; } }
			/// <summary>
			/// An unset NextInsertAt reads as DateTime.MaxValue, so it compares as later than any
			/// real date.
			/// </summary>
			public DateTime NextInsertAt { get { return IsNull("NextInsertAt") ? DateTime.MaxValue : Get<DateTime>("NextInsertAt"); } set { this["NextInsertAt"] = value; } }
			public int OrderType { get { return Get<int>("OrderType"); } set { this["OrderType"] = value; } }
			public int Day_Intervall { get { return Get<int>("Day_Intervall"); } set { this["Day_Intervall"] = value; } }
			public int Week_Intervall { get { return Get<int>("Week_Intervall"); } set { this["Week_Intervall"] = value; } }
			/// <summary>
			/// A bit mask where bit i stands for DayOfWeek i, with Sunday as bit 0. For example,
			/// Monday and Friday give 2 + 32 = 34. GetScheduledDate tests the bits in this order,
			/// starting each week on a Sunday.
			/// </summary>
			public int Week_DaysOfWeek { get { return Get<int>("Week_DaysOfWeek"); } set { this["Week_DaysOfWeek"] = value; } }
			public int Month_DayOfMonth { get { return Get<int>("Month_DayOfMonth"); } set { this["Month_DayOfMonth"] = value; } }
			public int Month_Intervall { get { return Get<int>("Month_Intervall"); } set { this["Month_Intervall"] = value; } }
			public int Year_DayOfMonth { get { return Get<int>("Year_DayOfMonth"); } set { this["Year_DayOfMonth"] = value; } }
			public int Year_Month { get { return Get<int>("Year_Month"); } set { this["Year_Month"] = value; } }

			public bool IsCategoryIDNull() { return IsNull("CategoryID"); }
			public bool IsLastInsertedAtNull() { return IsNull("LastInsertedAt"); }
			public void SetCategoryIDNull() { this["CategoryID"] = DBNull.Value; }
		}

		/// <summary>
		/// Tags of the entries
		/// </summary>
		public sealed class ReportsDataTable : TypedTable<TagsRow>
		{
			/// <summary>
			/// The table is named Tags and links entries to tag names. It has no key, so the same
			/// pair can appear more than once and there is no Find lookup.
			/// </summary>
			public ReportsDataTable() : base("Tags") { }
			internal ReportsDataTable(DataTable table) : base(table) { }

			protected override void InitClass()
			{
				Add("EntryID", typeof(Guid), null);
				Add("TagName", typeof(string), null);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new TagsRow(builder); }

			/// <summary>
			/// GetPeriodIdColumn returns the TagName column.
			/// </summary>
			public DataColumn GetTransactionIdColumn() { return Columns["EntryID"]; }
			public DataColumn GetPeriodIdColumn() { return Columns["TagName"]; }

			public TagsRow NewTagsRow() { return (TagsRow)NewRow(); }
			public void AddTagsRow(TagsRow row) { Rows.Add(row); }
		}

		public sealed class TagsRow : TypedRow
		{
			internal TagsRow(DataRowBuilder rb) : base(rb) { }

			public Guid EntryID { get { return Get<Guid>("EntryID"); } set { this["EntryID"] = value; } }
			public string TagName { get { return IsNull("TagName") ? string.Empty : Get<string>("TagName"); } set { this["TagName"] = value; } }
		}

		/// <summary>
		/// Known tag names
		/// </summary>
		public sealed class PeriodsDataTable : TypedTable<TagNamesRow>
		{
			/// <summary>
			/// The table is named TagNames and is keyed by TagName, so each name can appear only
			/// once.
			/// </summary>
			public PeriodsDataTable() : base("TagNames") { }
			internal PeriodsDataTable(DataTable table) : base(table) { }

			protected override void InitClass()
			{
				Add("TagName", typeof(string), null);
				Key("TagName");
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new TagNamesRow(builder); }

			public DataColumn GetIdColumn() { return Columns["TagName"]; }
			public DataColumn GetTagNameColumn() { return Columns["TagName"]; }

			public TagNamesRow FindByTagName(string name) { return Find(name); }

			/// <summary>
			/// Rows.Add enforces the key, so a name already present throws ConstraintException.
			/// FindByTagName can test for it first.
			/// </summary>
			public TagNamesRow AddTagName(string name)
			{
				TagNamesRow row = (TagNamesRow)NewRow();
				row.TagName = name;
				Rows.Add(row);
				return row;
			}
		}

		public sealed class TagNamesRow : TypedRow
		{
			internal TagNamesRow(DataRowBuilder rb) : base(rb) { }

			/// <summary>
			/// TagName is read without a null test, because the key column cannot hold DBNull.
			/// </summary>
			public string TagName { get { return Get<string>("TagName"); } set { this["TagName"] = value; } }
		}
	}
}
