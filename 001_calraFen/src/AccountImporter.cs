/*
 * Imports one account with its entries and split entries from an XML reader into the application's
 * in-memory tables. Before that, it loads companion object and category XML files from a folder
 * supplied through a status event. ImportAccountXml walks the reader node by node and keeps the
 * current account, entry and split rows plus the last element name as shared state, so each text
 * node lands in whichever row is open. Every attribute and element name is translated to a column
 * name by GetXmlColumns, and a value is written only when the target table has that column. The
 * two loaders run before the account stream is read, and a failed category load lets the user
 * cancel the whole import.
 */
using System;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using calraFen;

internal static class AccountImporter
{
    /// <summary>
    /// Returns the ID of the last account element read. It returns Guid.Empty when no folder is
    /// supplied, when the user declines after a failed category load, or when the account ID
    /// already exists. Account, entry and split rows are each added to their table only when their
    /// end element is reached.
    /// </summary>
    internal static Guid ImportAccountXml(XmlTextReader rdr)
    {
        Guid inserted = Guid.Empty;

        Data.AccountsRow accRow = null;
        Data.EntriesRow entryRow = null;
        Data.SplitEntriesRow spltRow = null;

        // Name of the most recently opened element that is not an account, entry or split; a
        // following text node is written to the column this name maps to.
        string lastName = null;

        // GUID read from an attribute of the element handled in the last attribute-scanning branch
        // below; it is the fallback when that element's text is not a GUID, and it is cleared
        // after each use.
        Guid? lastFoodCo = null;

        // Sort positions continue after the existing rows: with 10 transactions already present,
        // the first imported entry gets Sorter 11 and the next gets 12.
        int sorter = AppData.Database.GetTransactionsTable().GetRowCount();

        // The event's Message is used as a folder path; if no handler fills it in, the import
        // stops before anything is read.
        MessageEventArgs param = new MessageEventArgs(string.Empty);
        AppData.RaiseStatus(param);
        if (string.IsNullOrEmpty(param.Message))
            return Guid.Empty;

        // Objects stay loaded even if the user cancels at the category prompt; a missing object
        // file loads nothing.
        LoadObjectsXml(Path.Combine(param.Message, StringResolver.DecodeString(678247601)));

        // False means the category file is missing or finishing its load threw; the user may
        // continue without it.
        if (LoadCategoriesXml(Path.Combine(param.Message, StringResolver.DecodeString(678247619))) == false)
        {
            if (MessageBox.Show(ResourceStrings2.LocalizedText118(),
                    ResourceStrings2.LocalizedText080(),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Asterisk,
                    MessageBoxDefaultButton.Button1) == DialogResult.No)
                return Guid.Empty;
        }

        while (rdr.Read())
        {

            switch (rdr.NodeType)
            {
                case XmlNodeType.Element:
                    if (rdr.Name == StringResolver.DecodeString(678247656))
                    {
                        accRow = AppData.Database.GetAccountsTable().NewAccountsRow();
                        // The ID comes from the attribute when present, and new Guid throws
                        // FormatException on a malformed value; otherwise a fresh GUID is made.
                        inserted = (rdr.GetAttribute(StringResolver.DecodeString(678247456)) == null) ? Guid.NewGuid() : new Guid(rdr.GetAttribute(StringResolver.DecodeString(678247456)));

                        // An account whose ID already exists ends the whole import with
                        // Guid.Empty, so importing the same file again adds no account.
                        if (AppData.Database.GetAccountsTable().FindByID(inserted) != null)
                            return Guid.Empty;

                        accRow.ID = inserted;

                        if (rdr.HasAttributes)
                        {
                            while (rdr.MoveToNextAttribute())
                            {
                                // Only non-empty attributes whose mapped name is a column of the
                                // accounts table are copied; values are assigned as strings,
                                // leaving conversion to the column's data type.
                                if (AppData.Database.GetAccountsTable().Columns.IndexOf(GetXmlColumns(rdr.Name)) > -1)
                                {
                                    if (string.IsNullOrEmpty(rdr.Value) == false)
                                        accRow[GetXmlColumns(rdr.Name)] = rdr.Value;
                                }
                            }

                            // Moves the reader from the last attribute back to the element, so the
                            // next Read and any Name check act on the element again.
                            rdr.MoveToElement();
                        }
                    }
                    else if (rdr.Name == StringResolver.DecodeString(678247676))
                    {
                        // Entries hang off the current account, so an entry element must come
                        // after an account element, because accRow is dereferenced here.
                        entryRow = AppData.Database.GetTransactionsTable().NewEntriesRow();
                        entryRow.ID = Guid.NewGuid();
                        entryRow.AccountID = accRow.ID;
                        // The pre-increment gives each entry the next position after the existing
                        // row count.
                        entryRow.Sorter = ++sorter;
                        entryRow.CreatedAt = DateTime.Now;
                    }
                    else if (rdr.Name == StringResolver.DecodeString(678247666))
                    {
                        // The split row is linked to the open entry, and the entry is marked with
                        // the split type string; while spltRow is non-null, text nodes go to the
                        // split instead of the entry.
                        spltRow = AppData.Database.GetPostingsTable().NewSplitEntriesRow();
                        spltRow.EntryID = entryRow.ID;
                        entryRow.Type = StringResolver.DecodeString(678247481);
                    }
                    else if (rdr.Name == StringResolver.DecodeString(678247430))
                    {
                        // Sets a different type string on the open entry and copies its non-empty
                        // attributes that map to transaction columns.
                        entryRow.Type = StringResolver.DecodeString(678247473);
                        if (rdr.HasAttributes)
                        {
                            while (rdr.MoveToNextAttribute())
                            {
                                if (AppData.Database.GetTransactionsTable().Columns.IndexOf(GetXmlColumns(rdr.Name)) > -1)
                                    if (string.IsNullOrEmpty(rdr.Value) == false)
                                        entryRow[GetXmlColumns(rdr.Name)] = rdr.Value;
                            }

                            rdr.MoveToElement();
                        }

                        // After MoveToElement, rdr.Name is the element name again, so the
                        // following text lands in the column this element maps to.
                        lastName = rdr.Name;
                    }
                    else if (rdr.Name == StringResolver.DecodeString(678247446))
                    {
                        if (rdr.HasAttributes)
                        {
                            while (rdr.MoveToNextAttribute())
                            {
                                // Only the attribute matching the key that GetXmlColumns maps to
                                // the ID column in the category and object mappings is read; its
                                // GUID becomes the fallback for this element's text.
                                if (rdr.Name == StringResolver.DecodeString(678247497) && (string.IsNullOrEmpty(rdr.Value) == false))
                                {
                                    lastFoodCo = AppData.Database.GetEntriesTable().ParseGuid(rdr.Value, 0);
                                }
                            }

                            rdr.MoveToElement();
                        }

                        lastName = rdr.Name;
                    }
                    else
                        lastName = rdr.Name;
                    break;

                case XmlNodeType.Text:
                    // Inside a split, text is written to the postings table; otherwise it goes to
                    // the open entry.
                    if (spltRow != null)
                    {
                        if (AppData.Database.GetPostingsTable().Columns.IndexOf(GetXmlColumns(lastName)) > -1)
                        {
                            spltRow[GetXmlColumns(lastName)] = rdr.Value;

                            // When the field just written is the amount column, its value is added
                            // to the entry: splits of 10 and 15 add 25 to the entry's Value.
                            if (AppData.Database.GetPostingsTable().Columns[GetXmlColumns(lastName)].ColumnName == AppData.Database.GetPostingsTable().GetAmountColumn().ColumnName)
                            {
                                entryRow.Value += spltRow.Value;
                            }
                        }
                    }
                    else
                        if (AppData.Database.GetTransactionsTable().Columns.IndexOf(GetXmlColumns(lastName)) > -1)
                        {
                            // For this element, text that parses as a GUID wins; otherwise the
                            // attribute GUID is used, and if neither exists the column keeps its
                            // default.
                            if (lastName == StringResolver.DecodeString(678247446))
                            {
                                if (AppData.Database.GetEntriesTable().ParseGuid(rdr.Value, 0).HasValue)
                                    entryRow[GetXmlColumns(lastName)] = rdr.Value;
                                else
                                    if (lastFoodCo.HasValue)
                                    entryRow[GetXmlColumns(lastName)] = lastFoodCo.Value;

                                // Cleared so an attribute GUID from one element cannot carry over
                                // to a later one.
                                lastFoodCo = null;
                            }
                            else
                                entryRow[GetXmlColumns(lastName)] = rdr.Value;
                        }

                    break;

                case XmlNodeType.EndElement:
                    if (rdr.Name == StringResolver.DecodeString(678247656))
                    {
                        // The account is added only now, after its entries were already added as
                        // each one closed; its ID is then passed to MarkDirty.
                        AppData.Database.GetAccountsTable().AddAccountsRow(accRow);
                        AppData.MarkDirty(accRow.ID);
                    }
                    else if (rdr.Name == StringResolver.DecodeString(678247676))
                    {
                        // Its Value already holds the sum of any split amounts.
                        AppData.Database.GetTransactionsTable().AddEntriesRow(entryRow);
                    }
                    else if (rdr.Name == StringResolver.DecodeString(678247666))
                    {
                        AppData.Database.GetPostingsTable().AddSplitEntriesRow(spltRow);
                        // Resetting spltRow routes later text nodes back to the entry.
                        spltRow = null;
                    }
                    break;
            }
        }

        return inserted;
    }

    /// <summary>
    /// Maps a name with string.Empty as the selector; ImportAccountXml uses this form for account,
    /// entry and split names.
    /// </summary>
    private static string GetXmlColumns(string p)
    {
        return GetXmlColumns(p, string.Empty);
    }

    /// <summary>
    /// Translates an XML name into a column name. The selector picks the category mapping, the
    /// object mapping, or else one shared mapping that covers transaction, posting and account
    /// columns; callers then check the result against their own table's columns. Matching uses the
    /// invariant-lowercased name, and an unmatched name is returned unchanged, so an XML name equal
    /// to a column name still maps to it.
    /// </summary>
    private static string GetXmlColumns(string p, string composite)
    {
        if (composite == StringResolver.DecodeString(678247516))
        {
            string categoryKey = p.ToLowerInvariant();

            if (categoryKey == StringResolver.DecodeString(678247523))
                return AppData.Database.GetEntriesTable().GetNameColumn().ColumnName;
            if (categoryKey == StringResolver.DecodeString(678247497))
                return AppData.Database.GetEntriesTable().GetIdColumn().ColumnName;
            if (categoryKey == StringResolver.DecodeString(678247540))
                return AppData.Database.GetEntriesTable().GetColorColumn().ColumnName;
            if (categoryKey == StringResolver.DecodeString(678248329))
                return AppData.Database.GetEntriesTable().GetValueColumn().ColumnName;

            return p;
        }

        if (composite == StringResolver.DecodeString(678247533))
        {
            string objectKey = p.ToLowerInvariant();

            if (objectKey == StringResolver.DecodeString(678248344))
                return AppData.Database.GetTagsTable().GetColorColumn().ColumnName;
            if (objectKey == StringResolver.DecodeString(678248366))
                return AppData.Database.GetTagsTable().GetValueColumn().ColumnName;
            if (objectKey == StringResolver.DecodeString(678248374))
                return AppData.Database.GetTagsTable().GetGroupColumn().ColumnName;
            if (objectKey == StringResolver.DecodeString(678247497))
                return AppData.Database.GetTagsTable().GetIdColumn().ColumnName;
            if (objectKey == StringResolver.DecodeString(678247523))
                return AppData.Database.GetTagsTable().GetNameColumn().ColumnName;

            return p;
        }

        // Because this mapping mixes tables, a name that resolves to a transaction column is
        // dropped by a caller checking the postings or accounts table, unless that table has a
        // column of the same name.
        string key = p.ToLowerInvariant();

        if (key == StringResolver.DecodeString(678247523))
            return AppData.Database.GetTransactionsTable().GetContentColumn().ColumnName;
        if (key == StringResolver.DecodeString(678248395))
            return AppData.Database.GetTransactionsTable().GetDateColumn().ColumnName;
        if (key == StringResolver.DecodeString(678248415))
            return AppData.Database.GetTransactionsTable().GetValueColumn().ColumnName;
        if (key == StringResolver.DecodeString(678248424))
            return AppData.Database.GetTransactionsTable().GetMemoColumn().ColumnName;
        if (key == StringResolver.DecodeString(678248444))
            return AppData.Database.GetTransactionsTable().GetMarkedColumn().ColumnName;
        if (key == StringResolver.DecodeString(678248433))
            return AppData.Database.GetTransactionsTable().GetTaggedColumn().ColumnName;
        if (key == StringResolver.DecodeString(678248192))
            return AppData.Database.GetTransactionsTable().GetSorterColumn().ColumnName;
        if (key == StringResolver.DecodeString(678248215))
            return AppData.Database.GetTransactionsTable().GetIdColumn().ColumnName;
        if (key == StringResolver.DecodeString(678248225))
            return AppData.Database.GetTransactionsTable().GetCategoryColumn().ColumnName;
        if (key == StringResolver.DecodeString(678248243))
            return AppData.Database.GetTransactionsTable().GetObjectColumn().ColumnName;
        if (key == StringResolver.DecodeString(678248285))
            return AppData.Database.GetTransactionsTable().GetPayeeColumn().ColumnName;
        if (key == StringResolver.DecodeString(678248275))
            return AppData.Database.GetPostingsTable().GetDescription1Column().ColumnName;
        if (key == StringResolver.DecodeString(678248291))
            return AppData.Database.GetPostingsTable().GetDescription2Column().ColumnName;
        if (key == StringResolver.DecodeString(678248310))
            return AppData.Database.GetPostingsTable().GetDescription3Column().ColumnName;
        if (key == StringResolver.DecodeString(678248064))
            return AppData.Database.GetAccountsTable().GetNameColumn().ColumnName;
        if (key == StringResolver.DecodeString(678248080))
            return AppData.Database.GetAccountsTable().GetBankColumn().ColumnName;
        if (key == StringResolver.DecodeString(678248098))
            return AppData.Database.GetAccountsTable().GetNumberColumn().ColumnName;
        if (key == StringResolver.DecodeString(678248117))
            return AppData.Database.GetAccountsTable().GetRateColumn().ColumnName;
        if (key == StringResolver.DecodeString(678248143))
            return AppData.Database.GetAccountsTable().GetOwnerColumn().ColumnName;
        if (key == StringResolver.DecodeString(678248157))
            return AppData.Database.GetAccountsTable().GetCurrencyColumn().ColumnName;
        if (key == StringResolver.DecodeString(678248172))
            return AppData.Database.GetAccountsTable().GetLimitColumn().ColumnName;
        if (key == StringResolver.DecodeString(678248163))
            return AppData.Database.GetTransactionsTable().GetBookingTextColumn().ColumnName;
        if (key == StringResolver.DecodeString(678248177))
            return AppData.Database.GetTransactionsTable().GetValutaColumn().ColumnName;

        return p;
    }


    /// <summary>
    /// Loads object rows from an XML file into the tags table. Child element text fills the current
    /// row through the object mapping, and each row is added at its end element unless a row with
    /// its ID is already there. A missing file loads nothing.
    /// </summary>
    internal static void LoadObjectsXml(string p)
    {
        // BeginLoadData suspends notifications, index upkeep and constraints until the EndLoadData
        // call below, which runs whether or not the file exists.
        AppData.Database.GetTagsTable().BeginLoadData();
        Data.ObjectsRow objRow = null;

        string lastName = string.Empty;

        if (File.Exists(p))
        {
            using (XmlTextReader rdr = new XmlTextReader(p))
            {
                // With no resolver, the reader does not fetch external resources named in the
                // file.
                rdr.XmlResolver = null;

                while (rdr.Read())
                {

                    switch (rdr.NodeType)
                    {
                        case XmlNodeType.Element:
                            // An object element starts a fresh row; any other element name is
                            // remembered for the text that follows it.
                            if (rdr.Name == StringResolver.DecodeString(678247943))
                                objRow = AppData.Database.GetTagsTable().NewObjectsRow();
                            else
                                lastName = rdr.Name;
                            break;

                        case XmlNodeType.Text:
                            if (AppData.Database.GetTagsTable().Columns.IndexOf(GetXmlColumns(lastName, StringResolver.DecodeString(678247533))) > -1)
                                objRow[GetXmlColumns(lastName, StringResolver.DecodeString(678247533))] = rdr.Value;
                            break;

                        case XmlNodeType.EndElement:
                            if (rdr.Name == StringResolver.DecodeString(678247943))
                            {
                                // An existing object with the same ID is kept as it is, and the
                                // file's copy is dropped.
                                if (AppData.Database.GetTagsTable().FindByID(objRow.ID) == null)
                                    AppData.Database.GetTagsTable().AddObjectsRow(objRow);
                            }
                            break;
                    }
                }

                rdr.Close();
            }
        }

        AppData.Database.GetTagsTable().EndLoadData();
    }

    /// <summary>
    /// Loads category rows, taking every field from the attributes of each category element.
    /// Returns false when the file is missing or when finishing the load throws.
    /// </summary>
    internal static bool LoadCategoriesXml(string p)
    {
        if (File.Exists(p) == false)
            return false;

        AppData.Database.GetEntriesTable().BeginLoadData();
        Data.CategoriesRow catRow = null;

        using (XmlTextReader rdr = new XmlTextReader(p))
        {
            rdr.XmlResolver = null;

            while (rdr.Read())
            {
                switch (rdr.NodeType)
                {
                    case XmlNodeType.Element:
                        if (rdr.Name == StringResolver.DecodeString(678247956))
                        {
                            catRow = AppData.Database.GetEntriesTable().NewCategoriesRow();

                            if (rdr.HasAttributes)
                            {
                                while (rdr.MoveToNextAttribute())
                                {
                                    // An attribute is copied when it maps to a column of the
                                    // table, is non-empty and is not the parent column (compared
                                    // without case), so parent links are never set from the file.
                                    if (AppData.Database.GetEntriesTable().Columns.IndexOf(GetXmlColumns(rdr.Name, StringResolver.DecodeString(678247516))) > -1)
                                    {
                                        if (string.IsNullOrEmpty(rdr.Value) == false)
                                            if (GetXmlColumns(rdr.Name, StringResolver.DecodeString(678247516)).ToLowerInvariant() != AppData.Database.GetEntriesTable().GetParentColumn().ColumnName.ToLower())
                                            {
                                                catRow[GetXmlColumns(rdr.Name, StringResolver.DecodeString(678247516))] = rdr.Value;
                                            }
                                    }
                                }

                                rdr.MoveToElement();
                            }

                            // The row is added as soon as its element is read, since categories
                            // carry data only in attributes; a row whose ID already exists is
                            // skipped.
                            if (AppData.Database.GetEntriesTable().FindByID(catRow.ID) == null)
                                AppData.Database.GetEntriesTable().AddCategoriesRow(catRow);
                        }
                        break;

                }
            }

            rdr.Close();
        }

        // EndLoadData re-enables constraints, so rows that break one, such as a duplicate key,
        // make it throw, and the method then reports false.
        try
        {
            AppData.Database.GetEntriesTable().EndLoadData();
        }
        catch
        {
            return false;
        }

        return true;
    }
}
