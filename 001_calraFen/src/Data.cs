using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;
namespace calraFen
{
	[Serializable()]
	[ToolboxItem(true)]
	[XmlSchemaProvider("GetTypedDataSetSchema")]
	[XmlRoot("Data")]
	[HelpKeyword("vs.data.DataSet")]
	public sealed partial class Data : DataSet
	{
		[GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
		public sealed class EntriesRowChangeEvent : EventArgs
		{
			private EntriesRow entriesRow;
			private DataRowAction action;
			[DebuggerNonUserCode()]
			[GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
			public EntriesRowChangeEvent(EntriesRow row, DataRowAction action)
			{
				this.entriesRow = row;
				this.action = action;
			}
			public EntriesRow EntriesRow2()
			{
				return this.entriesRow;
			}
			public DataRowAction Action()
			{
				return this.action;
			}
		}
		private EntriesDataTable entriesTable;
		private AccountsDataTable accountsTable;
		private TransactionsDataTable transactionsTable;
		private TagsDataTable tagsTable;
		private PostingsDataTable postingsTable;
		private BalancesDataTable balancesTable;
		private LedgerDataTable ledgerTable;
		private ReportsDataTable reportsTable;
		private PeriodsDataTable periodsTable;
		private DataRelation EntriesAccountsRelation;
		private DataRelation TagsEntriesRelation;
		private DataRelation AccountsTransactionsRelation;
		private DataRelation EntriesPostingsRelation;
		private DataRelation PostingsTransactionsRelation;
		private DataRelation AccountsLedgerRelation;
		private DataRelation EntriesLedgerRelation;
		private DataRelation TransactionsReportsRelation;
		private DataRelation EntriesBalancesRelation;
		private DataRelation AccountsReportsRelation;
		private DataRelation ReportsPeriodsRelation;
		private SchemaSerializationMode schemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
		[DebuggerNonUserCode(), GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
		public Data()
		{
			this.BeginInit();
			this.InitializeClass();
			CollectionChangeEventHandler value = new CollectionChangeEventHandler(this.OnTablesCollectionChanged);
			this.Tables.CollectionChanged += value;
			this.Relations.CollectionChanged += value;
			this.EndInit();
			this.InitializeExpressions();
		}
		[DebuggerNonUserCode(), GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
		protected Data(SerializationInfo info, StreamingContext context) : base(info, context, false)
		{
			if (this.IsBinarySerialized(info, context))
			{
				this.InitializeTableReferencesAndValidate(false);
				CollectionChangeEventHandler value = new CollectionChangeEventHandler(this.OnTablesCollectionChanged);
				this.GetTables().CollectionChanged += value;
				this.GetRelations().CollectionChanged += value;
				if (this.DetermineSchemaSerializationMode(info, context) == System.Data.SchemaSerializationMode.ExcludeSchema)
				{
					this.InitializeExpressions();
				}
			}
			else
			{
				string s = (string)info.GetValue(StringResolver.DecodeString(678242065), typeof(string));
				if (this.DetermineSchemaSerializationMode(info, context) == System.Data.SchemaSerializationMode.IncludeSchema)
				{
					DataSet dataSet = new DataSet();
					dataSet.ReadXmlSchema(new System.Xml.XmlTextReader(new System.IO.StringReader(s)));
					if (dataSet.Tables[StringResolver.DecodeString(678245324)] != null)
					{
						this.Tables.Add(new EntriesDataTable(dataSet.Tables[StringResolver.DecodeString(678245324)]));
					}
					if (dataSet.Tables[StringResolver.DecodeString(678244740)] != null)
					{
						this.Tables.Add(new AccountsDataTable(dataSet.Tables[StringResolver.DecodeString(678244740)]));
					}
					if (dataSet.Tables[StringResolver.DecodeString(678246028)] != null)
					{
						this.Tables.Add(new TransactionsDataTable(dataSet.Tables[StringResolver.DecodeString(678246028)]));
					}
					if (dataSet.Tables[StringResolver.DecodeString(678240468)] != null)
					{
						this.Tables.Add(new TagsDataTable(dataSet.Tables[StringResolver.DecodeString(678240468)]));
					}
					if (dataSet.Tables[StringResolver.DecodeString(678241600)] != null)
					{
						this.Tables.Add(new PostingsDataTable(dataSet.Tables[StringResolver.DecodeString(678241600)]));
					}
					if (dataSet.Tables[StringResolver.DecodeString(678245659)] != null)
					{
						this.Tables.Add(new BalancesDataTable(dataSet.Tables[StringResolver.DecodeString(678245659)]));
					}
					if (dataSet.Tables[StringResolver.DecodeString(678240377)] != null)
					{
						this.Tables.Add(new LedgerDataTable(dataSet.Tables[StringResolver.DecodeString(678240377)]));
					}
					if (dataSet.Tables[StringResolver.DecodeString(678242226)] != null)
					{
						this.Tables.Add(new ReportsDataTable(dataSet.Tables[StringResolver.DecodeString(678242226)]));
					}
					if (dataSet.Tables[StringResolver.DecodeString(678241390)] != null)
					{
						this.Tables.Add(new PeriodsDataTable(dataSet.Tables[StringResolver.DecodeString(678241390)]));
					}
					this.DataSetName = dataSet.DataSetName;
					this.Prefix = dataSet.Prefix;
					this.Namespace = dataSet.Namespace;
					this.Locale = dataSet.Locale;
					this.CaseSensitive = dataSet.CaseSensitive;
					this.EnforceConstraints = dataSet.EnforceConstraints;
					this.Merge(dataSet, false, System.Data.MissingSchemaAction.Add);
					this.InitializeTableReferences();
				}
				else
				{
					this.ReadXmlSchema(new System.Xml.XmlTextReader(new System.IO.StringReader(s)));
					this.InitializeExpressions();
				}
				this.GetSerializationData(info, context);
				CollectionChangeEventHandler value2 = new CollectionChangeEventHandler(this.OnTablesCollectionChanged);
				this.Tables.CollectionChanged += value2;
				this.GetRelations().CollectionChanged += value2;
			}
		}
		public EntriesDataTable GetEntriesTable()
		{
			return this.entriesTable;
		}
		public AccountsDataTable GetAccountsTable()
		{
			return this.accountsTable;
		}
		public TransactionsDataTable GetTransactionsTable()
		{
			return this.transactionsTable;
		}
		public TagsDataTable GetTagsTable()
		{
			return this.tagsTable;
		}
		public PostingsDataTable GetPostingsTable()
		{
			return this.postingsTable;
		}
		public BalancesDataTable GetBalancesTable()
		{
			return this.balancesTable;
		}
		public LedgerDataTable GetLedgerTable()
		{
			return this.ledgerTable;
		}
		public ReportsDataTable GetReportsTable()
		{
			return this.reportsTable;
		}
		public PeriodsDataTable GetPeriodsTable()
		{
			return this.periodsTable;
		}
		[DebuggerNonUserCode(), GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public override SchemaSerializationMode SchemaSerializationMode
		{
			get
			{
				return this.schemaSerializationMode;
			}
			set
			{
				this.schemaSerializationMode = value;
			}
		}
		public DataTableCollection GetTables()
		{
			return this.Tables;
		}
		public DataRelationCollection GetRelations()
		{
			return this.Relations;
		}
		[DebuggerNonUserCode(), GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
		protected override void InitializeDerivedDataSet()
		{
			this.BeginInit();
			this.InitializeClass();
			this.EndInit();
		}
		[DebuggerNonUserCode(), GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
		public override DataSet Clone()
		{
			Data @data = (Data)base.Clone();
			@data.InitializeTableReferences();
			@data.InitializeExpressions();
			@data.SchemaSerializationMode = this.SchemaSerializationMode;
			return @data;
		}
		[DebuggerNonUserCode(), GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
		protected override bool ShouldSerializeTables()
		{
			return false;
		}
		[DebuggerNonUserCode(), GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
		protected override bool ShouldSerializeRelations()
		{
			return false;
		}
		[DebuggerNonUserCode(), GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
		protected override void ReadXmlSerializable(System.Xml.XmlReader reader)
		{
			if (this.DetermineSchemaSerializationMode(reader) == System.Data.SchemaSerializationMode.IncludeSchema)
			{
				this.Reset();
				DataSet dataSet = new DataSet();
				dataSet.ReadXml(reader);
				if (dataSet.Tables[StringResolver.DecodeString(678245324)] != null)
				{
					this.Tables.Add(new EntriesDataTable(dataSet.Tables[StringResolver.DecodeString(678245324)]));
				}
				if (dataSet.Tables[StringResolver.DecodeString(678244740)] != null)
				{
					this.Tables.Add(new AccountsDataTable(dataSet.Tables[StringResolver.DecodeString(678244740)]));
				}
				if (dataSet.Tables[StringResolver.DecodeString(678246028)] != null)
				{
					this.Tables.Add(new TransactionsDataTable(dataSet.Tables[StringResolver.DecodeString(678246028)]));
				}
				if (dataSet.Tables[StringResolver.DecodeString(678240468)] != null)
				{
					this.Tables.Add(new TagsDataTable(dataSet.Tables[StringResolver.DecodeString(678240468)]));
				}
				if (dataSet.Tables[StringResolver.DecodeString(678241600)] != null)
				{
					this.Tables.Add(new PostingsDataTable(dataSet.Tables[StringResolver.DecodeString(678241600)]));
				}
				if (dataSet.Tables[StringResolver.DecodeString(678245659)] != null)
				{
					this.Tables.Add(new BalancesDataTable(dataSet.Tables[StringResolver.DecodeString(678245659)]));
				}
				if (dataSet.Tables[StringResolver.DecodeString(678240377)] != null)
				{
					this.Tables.Add(new LedgerDataTable(dataSet.Tables[StringResolver.DecodeString(678240377)]));
				}
				if (dataSet.Tables[StringResolver.DecodeString(678242226)] != null)
				{
					this.Tables.Add(new ReportsDataTable(dataSet.Tables[StringResolver.DecodeString(678242226)]));
				}
				if (dataSet.Tables[StringResolver.DecodeString(678241390)] != null)
				{
					this.Tables.Add(new PeriodsDataTable(dataSet.Tables[StringResolver.DecodeString(678241390)]));
				}
				this.DataSetName = dataSet.DataSetName;
				this.Prefix = dataSet.Prefix;
				this.Namespace = dataSet.Namespace;
				this.Locale = dataSet.Locale;
				this.CaseSensitive = dataSet.CaseSensitive;
				this.EnforceConstraints = dataSet.EnforceConstraints;
				this.Merge(dataSet, false, System.Data.MissingSchemaAction.Add);
				this.InitializeTableReferences();
				return;
			}
			this.ReadXml(reader);
			this.InitializeTableReferences();
		}
		[DebuggerNonUserCode(), GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
		protected override System.Xml.Schema.XmlSchema GetSchemaSerializable()
		{
			System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
			this.WriteXmlSchema(new System.Xml.XmlTextWriter(memoryStream, null));
			memoryStream.Position = 0L;
			return System.Xml.Schema.XmlSchema.Read(new System.Xml.XmlTextReader(memoryStream), null);
		}
		[DebuggerNonUserCode(), GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
		internal void InitializeTableReferences()
		{
			this.InitializeTableReferencesAndValidate(true);
		}
		[DebuggerNonUserCode(), GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
		internal void InitializeTableReferencesAndValidate(bool initVars)
		{
			this.entriesTable = (EntriesDataTable)this.Tables[StringResolver.DecodeString(678245324)];
			if (initVars && this.entriesTable != null)
			{
				this.entriesTable.InitVars();
			}
			this.accountsTable = (AccountsDataTable)this.Tables[StringResolver.DecodeString(678244740)];
			if (initVars && this.accountsTable != null)
			{
				this.accountsTable.InitVars();
			}
			this.transactionsTable = (TransactionsDataTable)this.Tables[StringResolver.DecodeString(678246028)];
			if (initVars && this.transactionsTable != null)
			{
				this.transactionsTable.InitVars();
			}
			this.tagsTable = (TagsDataTable)this.Tables[StringResolver.DecodeString(678240468)];
			if (initVars && this.tagsTable != null)
			{
				this.tagsTable.InitVars();
			}
			this.postingsTable = (PostingsDataTable)this.Tables[StringResolver.DecodeString(678241600)];
			if (initVars && this.postingsTable != null)
			{
				this.postingsTable.InitVars();
			}
			this.balancesTable = (BalancesDataTable)this.Tables[StringResolver.DecodeString(678245659)];
			if (initVars && this.balancesTable != null)
			{
				this.balancesTable.InitVars();
			}
			this.ledgerTable = (LedgerDataTable)this.Tables[StringResolver.DecodeString(678240377)];
			if (initVars && this.ledgerTable != null)
			{
				this.ledgerTable.InitVars();
			}
			this.reportsTable = (ReportsDataTable)this.Tables[StringResolver.DecodeString(678242226)];
			if (initVars && this.reportsTable != null)
			{
				this.reportsTable.InitVars();
			}
			this.periodsTable = (PeriodsDataTable)this.Tables[StringResolver.DecodeString(678241390)];
			if (initVars && this.periodsTable != null)
			{
				this.periodsTable.InitVars();
			}
			this.EntriesAccountsRelation = this.GetRelations()[StringResolver.DecodeString(678245858)];
			this.TagsEntriesRelation = this.GetRelations()[StringResolver.DecodeString(678240398)];
			this.AccountsTransactionsRelation = this.GetRelations()[StringResolver.DecodeString(678245264)];
			this.EntriesPostingsRelation = this.GetRelations()[StringResolver.DecodeString(678245826)];
			this.PostingsTransactionsRelation = this.GetRelations()[StringResolver.DecodeString(678240418)];
			this.AccountsLedgerRelation = this.GetRelations()[StringResolver.DecodeString(678245263)];
			this.EntriesLedgerRelation = this.GetRelations()[StringResolver.DecodeString(678245818)];
			this.TransactionsReportsRelation = this.GetRelations()[StringResolver.DecodeString(678240404)];
			this.EntriesBalancesRelation = this.GetRelations()[StringResolver.DecodeString(678245782)];
			this.AccountsReportsRelation = this.GetRelations()[StringResolver.DecodeString(678245286)];
			this.ReportsPeriodsRelation = this.GetRelations()[StringResolver.DecodeString(678242214)];
		}
		[DebuggerNonUserCode(), GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
		private void InitializeClass()
		{
			this.DataSetName = StringResolver.DecodeString(678242081);
			this.Prefix = string.Empty;
			this.Namespace = StringResolver.DecodeString(678245194);
			this.EnforceConstraints = true;
			this.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
			this.entriesTable = new EntriesDataTable();
			this.Tables.Add(this.entriesTable);
			this.accountsTable = new AccountsDataTable();
			this.Tables.Add(this.accountsTable);
			this.transactionsTable = new TransactionsDataTable(false);
			this.Tables.Add(this.transactionsTable);
			this.tagsTable = new TagsDataTable();
			this.Tables.Add(this.tagsTable);
			this.postingsTable = new PostingsDataTable();
			this.Tables.Add(this.postingsTable);
			this.balancesTable = new BalancesDataTable();
			this.Tables.Add(this.balancesTable);
			this.ledgerTable = new LedgerDataTable();
			this.Tables.Add(this.ledgerTable);
			this.reportsTable = new ReportsDataTable();
			this.Tables.Add(this.reportsTable);
			this.periodsTable = new PeriodsDataTable();
			this.Tables.Add(this.periodsTable);
			ForeignKeyConstraint value = new ForeignKeyConstraint(StringResolver.DecodeString(678245858), new DataColumn[]
			{
				this.entriesTable.GetIdColumn()
			}, new DataColumn[]
			{
				this.transactionsTable.GetEntryIdColumn()
			});
			this.transactionsTable.Constraints.Add(value);
			value.AcceptRejectRule = AcceptRejectRule.None;
			value.DeleteRule = Rule.SetNull;
			value.UpdateRule = Rule.SetNull;
			ForeignKeyConstraint value2 = new ForeignKeyConstraint(StringResolver.DecodeString(678240398), new DataColumn[]
			{
				this.tagsTable.GetIdColumn()
			}, new DataColumn[]
			{
				this.transactionsTable.GetTagIdColumn()
			});
			this.transactionsTable.Constraints.Add(value2);
			value2.AcceptRejectRule = AcceptRejectRule.None;
			value2.DeleteRule = Rule.SetNull;
			value2.UpdateRule = Rule.SetNull;
			ForeignKeyConstraint value3 = new ForeignKeyConstraint(StringResolver.DecodeString(678242100), new DataColumn[]
			{
				this.accountsTable.GetIdColumn()
			}, new DataColumn[]
			{
				this.transactionsTable.GetAccountIdColumn()
			});
			this.transactionsTable.Constraints.Add(value3);
			value3.AcceptRejectRule = AcceptRejectRule.None;
			value3.DeleteRule = Rule.Cascade;
			value3.UpdateRule = Rule.Cascade;
			ForeignKeyConstraint value4 = new ForeignKeyConstraint(StringResolver.DecodeString(678245826), new DataColumn[]
			{
				this.entriesTable.GetIdColumn()
			}, new DataColumn[]
			{
				this.postingsTable.GetEntryIdColumn()
			});
			this.postingsTable.Constraints.Add(value4);
			value4.AcceptRejectRule = AcceptRejectRule.None;
			value4.DeleteRule = Rule.SetNull;
			value4.UpdateRule = Rule.Cascade;
			ForeignKeyConstraint value5 = new ForeignKeyConstraint(StringResolver.DecodeString(678240418), new DataColumn[]
			{
				this.transactionsTable.GetIdColumn()
			}, new DataColumn[]
			{
				this.postingsTable.GetTransactionIdColumn()
			});
			this.postingsTable.Constraints.Add(value5);
			value5.AcceptRejectRule = AcceptRejectRule.None;
			value5.DeleteRule = Rule.Cascade;
			value5.UpdateRule = Rule.None;
			ForeignKeyConstraint value6 = new ForeignKeyConstraint(StringResolver.DecodeString(678245263), new DataColumn[]
			{
				this.accountsTable.GetIdColumn()
			}, new DataColumn[]
			{
				this.ledgerTable.GetAccountIdColumn()
			});
			this.ledgerTable.Constraints.Add(value6);
			value6.AcceptRejectRule = AcceptRejectRule.None;
			value6.DeleteRule = Rule.Cascade;
			value6.UpdateRule = Rule.Cascade;
			ForeignKeyConstraint value7 = new ForeignKeyConstraint(StringResolver.DecodeString(678245818), new DataColumn[]
			{
				this.entriesTable.GetIdColumn()
			}, new DataColumn[]
			{
				this.ledgerTable.GetEntryIdColumn()
			});
			this.ledgerTable.Constraints.Add(value7);
			value7.AcceptRejectRule = AcceptRejectRule.None;
			value7.DeleteRule = Rule.Cascade;
			value7.UpdateRule = Rule.Cascade;
			ForeignKeyConstraint value8 = new ForeignKeyConstraint(StringResolver.DecodeString(678240404), new DataColumn[]
			{
				this.transactionsTable.GetIdColumn()
			}, new DataColumn[]
			{
				this.reportsTable.GetTransactionIdColumn()
			});
			this.reportsTable.Constraints.Add(value8);
			value8.AcceptRejectRule = AcceptRejectRule.None;
			value8.DeleteRule = Rule.Cascade;
			value8.UpdateRule = Rule.None;
			this.EntriesAccountsRelation = new DataRelation(StringResolver.DecodeString(678245858), new DataColumn[]
			{
				this.entriesTable.GetIdColumn()
			}, new DataColumn[]
			{
				this.transactionsTable.GetEntryIdColumn()
			}, false);
			this.GetRelations().Add(this.EntriesAccountsRelation);
			this.TagsEntriesRelation = new DataRelation(StringResolver.DecodeString(678240398), new DataColumn[]
			{
				this.tagsTable.GetIdColumn()
			}, new DataColumn[]
			{
				this.transactionsTable.GetTagIdColumn()
			}, false);
			this.GetRelations().Add(this.TagsEntriesRelation);
			this.AccountsTransactionsRelation = new DataRelation(StringResolver.DecodeString(678245264), new DataColumn[]
			{
				this.accountsTable.GetIdColumn()
			}, new DataColumn[]
			{
				this.transactionsTable.GetAccountIdColumn()
			}, false);
			this.GetRelations().Add(this.AccountsTransactionsRelation);
			this.EntriesPostingsRelation = new DataRelation(StringResolver.DecodeString(678245826), new DataColumn[]
			{
				this.entriesTable.GetIdColumn()
			}, new DataColumn[]
			{
				this.postingsTable.GetEntryIdColumn()
			}, false);
			this.GetRelations().Add(this.EntriesPostingsRelation);
			this.PostingsTransactionsRelation = new DataRelation(StringResolver.DecodeString(678240418), new DataColumn[]
			{
				this.transactionsTable.GetIdColumn()
			}, new DataColumn[]
			{
				this.postingsTable.GetTransactionIdColumn()
			}, false);
			this.GetRelations().Add(this.PostingsTransactionsRelation);
			this.AccountsLedgerRelation = new DataRelation(StringResolver.DecodeString(678245263), new DataColumn[]
			{
				this.accountsTable.GetIdColumn()
			}, new DataColumn[]
			{
				this.ledgerTable.GetAccountIdColumn()
			}, false);
			this.GetRelations().Add(this.AccountsLedgerRelation);
			this.EntriesLedgerRelation = new DataRelation(StringResolver.DecodeString(678245818), new DataColumn[]
			{
				this.entriesTable.GetIdColumn()
			}, new DataColumn[]
			{
				this.ledgerTable.GetEntryIdColumn()
			}, false);
			this.GetRelations().Add(this.EntriesLedgerRelation);
			this.TransactionsReportsRelation = new DataRelation(StringResolver.DecodeString(678240404), new DataColumn[]
			{
				this.transactionsTable.GetIdColumn()
			}, new DataColumn[]
			{
				this.reportsTable.GetTransactionIdColumn()
			}, false);
			this.GetRelations().Add(this.TransactionsReportsRelation);
			this.EntriesBalancesRelation = new DataRelation(StringResolver.DecodeString(678245782), new DataColumn[]
			{
				this.entriesTable.GetParentColumn()
			}, new DataColumn[]
			{
				this.entriesTable.GetIdColumn()
			}, false);
			this.EntriesBalancesRelation.Nested = true;
			this.GetRelations().Add(this.EntriesBalancesRelation);
			this.AccountsReportsRelation = new DataRelation(StringResolver.DecodeString(678245286), new DataColumn[]
			{
				this.accountsTable.GetIdColumn()
			}, new DataColumn[]
			{
				this.transactionsTable.GetLinkedAccountIdColumn()
			}, false);
			this.GetRelations().Add(this.AccountsReportsRelation);
			this.ReportsPeriodsRelation = new DataRelation(StringResolver.DecodeString(678242214), new DataColumn[]
			{
				this.periodsTable.GetIdColumn()
			}, new DataColumn[]
			{
				this.reportsTable.GetPeriodIdColumn()
			}, false);
			this.GetRelations().Add(this.ReportsPeriodsRelation);
		}
		[DebuggerNonUserCode(), GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
		private bool ShouldSerializeEntries()
		{
			return false;
		}
		[DebuggerNonUserCode(), GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
		private bool ShouldSerializeAccounts()
		{
			return false;
		}
		[DebuggerNonUserCode(), GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
		private bool ShouldSerializeTransactions()
		{
			return false;
		}
		[DebuggerNonUserCode(), GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
		private bool ShouldSerializeTags()
		{
			return false;
		}
		[DebuggerNonUserCode(), GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
		private bool ShouldSerializePostings()
		{
			return false;
		}
		[DebuggerNonUserCode(), GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
		private bool ShouldSerializeBalances()
		{
			return false;
		}
		[DebuggerNonUserCode(), GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
		private bool ShouldSerializeLedger()
		{
			return false;
		}
		[DebuggerNonUserCode(), GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
		private bool ShouldSerializeReports()
		{
			return false;
		}
		[DebuggerNonUserCode(), GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
		private bool ShouldSerializePeriods()
		{
			return false;
		}
		[DebuggerNonUserCode(), GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
		private void OnTablesCollectionChanged(object sender, CollectionChangeEventArgs e)
		{
			if (e.Action == CollectionChangeAction.Remove)
			{
				this.InitializeTableReferences();
			}
		}
		[DebuggerNonUserCode(), GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
		public static System.Xml.Schema.XmlSchemaComplexType GetTypedDataSetSchema(System.Xml.Schema.XmlSchemaSet schemaSet)
		{
			Data @data = new Data();
			System.Xml.Schema.XmlSchemaComplexType result = new System.Xml.Schema.XmlSchemaComplexType();
			System.Xml.Schema.XmlSchemaSequence xmlSchemaSequence = new System.Xml.Schema.XmlSchemaSequence();
			System.Xml.Schema.XmlSchemaAny xmlSchemaAny = new System.Xml.Schema.XmlSchemaAny();
			xmlSchemaAny.Namespace = @data.Namespace;
			xmlSchemaSequence.Items.Add(xmlSchemaAny);
			result.Particle = xmlSchemaSequence;
			System.Xml.Schema.XmlSchema schemaSerializable = @data.GetSchemaSerializable();
			if (schemaSet.Contains(schemaSerializable.TargetNamespace))
			{
				System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
				System.IO.MemoryStream memoryStream2 = new System.IO.MemoryStream();
				try
				{
					System.Xml.Schema.XmlSchema xmlSchema = null;
					schemaSerializable.Write(memoryStream);
					System.Collections.IEnumerator enumerator = schemaSet.Schemas(schemaSerializable.TargetNamespace).GetEnumerator();
					while (enumerator.MoveNext())
					{
						xmlSchema = (System.Xml.Schema.XmlSchema)enumerator.Current;
						memoryStream2.SetLength(0L);
						xmlSchema.Write(memoryStream2);
						if (memoryStream.Length == memoryStream2.Length)
						{
							memoryStream.Position = 0L;
							memoryStream2.Position = 0L;
							while (memoryStream.Position != memoryStream.Length && memoryStream.ReadByte() == memoryStream2.ReadByte())
							{
							}
							if (memoryStream.Position == memoryStream.Length)
							{
								return result;
							}
						}
					}
				}
				finally
				{
					if (memoryStream != null)
					{
						memoryStream.Close();
					}
					if (memoryStream2 != null)
					{
						memoryStream2.Close();
					}
				}
			}
			schemaSet.Add(schemaSerializable);
			return result;
		}
		[DebuggerNonUserCode(), GeneratedCode("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
		private void InitializeExpressions()
		{
			this.GetTransactionsTable().GetCalculatedColumn1().Expression = StringResolver.DecodeString(678243241);
			this.GetTransactionsTable().GetCalculatedColumn2().Expression = StringResolver.DecodeString(678243136);
			this.GetTransactionsTable().GetCalculatedColumn3().Expression = StringResolver.DecodeString(678243004);
			this.GetTransactionsTable().GetCalculatedColumn4().Expression = StringResolver.DecodeString(678243039);
			this.GetTransactionsTable().GetCalculatedColumn5().Expression = StringResolver.DecodeString(678243064);
		}
	}
}
