/*
 * Keeps the program's shared state in static fields and moves it between disk and an in-memory
 * typed DataSet. LoadDataFolder must run before anything else here, because every load and save
 * builds its paths from the fileNames and dataFolder it sets. The data folder comes from a marker
 * file beside the executable, or else from the user's application data folder. Settings,
 * categories, objects, columns, rules and account files are read into Database, and each saver
 * writes a temporary file that is then copied over the real one. Account files are read either as
 * plain XML or, once GetFileVersion reports the wrapped form, decrypted with a remembered or
 * prompted password. Listeners subscribe through atomic add/remove helpers.
 */
using calraFen;
using valmeLix;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;

/// <summary>
/// Static, so every form shares one Database, one key map and one dirty list; only the event
/// add/remove helpers below use atomic updates, and everything else is read and written directly.
/// </summary>
static class AppData
{

    /// <summary>
    /// Dataset containing file contents
    /// </summary>
    internal static Data Database;
    /// <summary>
    /// Backup file handling
    /// </summary>
    internal static BackupFiles BackupFiles = new BackupFiles();
    /// <summary>
    /// Path to active data folder
    /// </summary>
    private static string dataFolder;
    /// <summary>
    /// File names
    /// </summary>
    private static FileNames fileNames;
    /// <summary>
    /// Workspace
    /// </summary>
    internal static Workspace Workspace = new Workspace();
    /// <summary>
    /// Settings class
    /// </summary>
    internal static calraFenSettings Settings;

    /// <summary>
    /// Backing delegates for the four notifications. They change only through the Add/Remove
    /// helpers, and the Raise and MarkDirty paths invoke them with a null sender.
    /// </summary>
    private static EventHandler<CacheLoadedEventArgs> accountChanged;
    private static EventHandler accountCreated;
    private static EventHandler idAdded;
    private static EventHandler<MessageEventArgs> statusChanged;
    /// <summary>
    /// Maps account IDs to passwords. SaveAccount encrypts an account only when its ID is present
    /// here, and LoadEncrypted tries every stored entry before it prompts the user.
    /// </summary>
    internal static CryptoKeyMap Keys = new CryptoKeyMap();
    /// <summary>
    /// List of accounts, which contents were changed and need to be saved
    /// </summary>
    internal static List<Guid> DirtyAccounts = new List<Guid>();
    /// <summary>
    /// Rebuilt from scratch by LoadRules; ApplyRules and SaveRules enumerate it and expect it to be
    /// non-null.
    /// </summary>
    internal static List<FilterDefinition> Rules;
    /// <summary>
    /// Chosen lazily by GetCurrentAccount or set by SetCurrentAccount; it stays null until one of
    /// them runs.
    /// </summary>
    private static Data.AccountsRow currentAccount = null;
    internal static AutoCompleteStringCollection RecipientHints;
    internal static AutoCompleteStringCollection PurposeHints;
    internal static AutoCompleteStringCollection TagHints;

    /// <summary>
    /// Runs before the first use of any AppData member, so Database exists even before LoadData is
    /// called.
    /// </summary>
    static AppData()
    {
        // The DataSet takes the culture of whichever thread first touches AppData.
        Database = new Data();
        Database.Locale = CultureInfo.CurrentCulture;

    }
    /// <summary>
    /// Add handler to the account changed event
    /// </summary>
    /// <param name="handler">Event Method</param>
    internal static void AddAccountChanged(EventHandler<CacheLoadedEventArgs> handler)
    {
        // Combines the handler with a snapshot of the list and publishes the result only if the
        // field still holds that snapshot. CompareExchange returns the value it found, so a
        // mismatch means another thread changed the list, and the loop retries on the newer head.
        // Example: A and B both read null; A installs its delegate; B's exchange then returns A's
        // delegate rather than null, so B loops and combines onto it.
        EventHandler<CacheLoadedEventArgs> head = accountChanged;
        EventHandler<CacheLoadedEventArgs> assumed;
        do
        {
            assumed = head;
            var newDelegate = (EventHandler<CacheLoadedEventArgs>)Delegate.Combine(assumed, handler);
            head = System.Threading.Interlocked.CompareExchange(ref accountChanged, newDelegate, assumed);
        } while (head != assumed);
    }
    /// <summary>
    /// Remove handler
    /// </summary>
    /// <param name="handler">Event Method</param>
    internal static void RemoveAccountChanged(EventHandler<CacheLoadedEventArgs> handler)
    {
        // Same retry loop with Delegate.Remove, which drops the last matching occurrence and
        // yields null once the list is empty. Removing a handler that was never added leaves the
        // list as it was.
        EventHandler<CacheLoadedEventArgs> head = accountChanged;
        EventHandler<CacheLoadedEventArgs> assumed;
        do
        {
            assumed = head;
            var newDelegate = (EventHandler<CacheLoadedEventArgs>)Delegate.Remove(assumed, handler);
            head = System.Threading.Interlocked.CompareExchange(ref accountChanged, newDelegate, assumed);
        } while (head != assumed);
    }

    /// <summary>
    /// Add handler to the account created event
    /// </summary>
    /// <param name="handler">Event Method</param>
    internal static void AddAccountCreated(EventHandler handler)
    {
        // Same compare-and-swap pattern as AddAccountChanged, here for the notification that
        // CreateDefaultAccount raises.
        EventHandler head = accountCreated;
        EventHandler assumed;
        do
        {
            assumed = head;
            var newDelegate = (EventHandler)Delegate.Combine(assumed, handler);
            head = System.Threading.Interlocked.CompareExchange(ref accountCreated, newDelegate, assumed);
        } while (head != assumed);
    }
    /// <summary>
    /// Remove handler
    /// </summary>
    /// <param name="handler">Event Method</param>
    internal static void RemoveAccountCreated(EventHandler handler)
    {
        // Mirror of the add helper; retries until the removal is published against an unchanged
        // list.
        EventHandler head = accountCreated;
        EventHandler assumed;
        do
        {
            assumed = head;
            var newDelegate = (EventHandler)Delegate.Remove(assumed, handler);
            head = System.Threading.Interlocked.CompareExchange(ref accountCreated, newDelegate, assumed);
        } while (head != assumed);
    }

    /// <summary>
    /// Add handler to the id added event
    /// </summary>
    /// <param name="handler">Event Method</param>
    internal static void AddIdAdded(EventHandler handler)
    {
        // Same compare-and-swap pattern, for the notification MarkDirty raises when an account
        // first becomes dirty.
        EventHandler head = idAdded;
        EventHandler assumed;
        do
        {
            assumed = head;
            var newDelegate = (EventHandler)Delegate.Combine(assumed, handler);
            head = System.Threading.Interlocked.CompareExchange(ref idAdded, newDelegate, assumed);
        } while (head != assumed);
    }
    /// <summary>
    /// Remove handler
    /// </summary>
    /// <param name="handler">Event Method</param>
    internal static void RemoveIdAdded(EventHandler handler)
    {
        // Mirror of AddIdAdded, with the same retry loop.
        EventHandler head = idAdded;
        EventHandler assumed;
        do
        {
            assumed = head;
            var newDelegate = (EventHandler)Delegate.Remove(assumed, handler);
            head = System.Threading.Interlocked.CompareExchange(ref idAdded, newDelegate, assumed);
        } while (head != assumed);
    }
    /// <summary>
    /// Same compare-and-swap pattern, for the status messages sent through RaiseStatus.
    /// </summary>
    internal static void AddStatusChanged(EventHandler<MessageEventArgs> handler)
    {
        EventHandler<MessageEventArgs> head = statusChanged;
        EventHandler<MessageEventArgs> assumed;
        do
        {
            assumed = head;
            var newDelegate = (EventHandler<MessageEventArgs>)Delegate.Combine(assumed, handler);
            head = System.Threading.Interlocked.CompareExchange(ref statusChanged, newDelegate, assumed);
        } while (head != assumed);
    }
    /// <summary>
    /// Mirror of AddStatusChanged.
    /// </summary>
    internal static void RemoveStatusChanged(EventHandler<MessageEventArgs> handler)
    {
        EventHandler<MessageEventArgs> head = statusChanged;
        EventHandler<MessageEventArgs> assumed;
        do
        {
            assumed = head;
            var newDelegate = (EventHandler<MessageEventArgs>)Delegate.Remove(assumed, handler);
            head = System.Threading.Interlocked.CompareExchange(ref statusChanged, newDelegate, assumed);
        } while (head != assumed);
    }

    /// <summary>
    /// Mark Contents as changed
    /// </summary>
    /// <param name="id">Account ID</param>
    internal static void MarkDirty(Guid id)
    {
        // Duplicate IDs are ignored, so the notification fires only the first time an account
        // becomes dirty. The ID is cleared only when SaveAccount finishes writing that account
        // successfully.
        if (!DirtyAccounts.Contains(id))
        {
            DirtyAccounts.Add(id);

            // Raised with empty arguments, so listeners must read DirtyAccounts themselves to
            // learn which account changed.
            if (idAdded != null)
                idAdded(null, new EventArgs());
        }
    }

    /// <summary>
    /// Load Settings
    /// </summary>
    internal static void LoadSettings()
    {
        // A fresh object supplies defaults when none exists yet. OpenFile receives it by ref and
        // can fill it from the file or replace it.
        if (Settings == null)
        {
            Settings = new calraFenSettings();

        }
        // HasFile records whether the file was read. On any exception it becomes false, the
        // message and stack trace go to the log, and Settings keeps whatever state it had.
        try
        {
            bool success = bralevoSettings<calraFenSettings>.OpenFile(Path.Combine(GetDataFolder(), fileNames.settings), ref Settings);
            Settings.HasFile = success;
        }
        catch (Exception ex)
        {
            Settings.HasFile = false;
            LogError(ex.Message + ex.StackTrace);
        }
    }
    /// <summary>
    /// Save Settings
    /// </summary>
    internal static void SaveSettings()
    {
        // Writes straight to the settings path, with no temporary file and no catch, so IO errors
        // reach the caller.
        bralevoSettings<calraFenSettings>.SaveFile(Path.Combine(GetDataFolder(), fileNames.settings), Settings);
    }

    /// <summary>
    /// Get folder suffix
    /// </summary>
    internal static string GetFolderSuffix()
    {
        return StringResolver.DecodeString(678238157);
    }
    /// <summary>
    /// Get type name
    /// </summary>
    /// <returns></returns>
    internal static string GetTypeName()
    {
        return StringResolver.DecodeString(678240458);
    }

    /// <summary>
    /// Check wether there are accounts
    /// </summary>
    internal static bool HasAccounts()
    {
        // The count can become non-zero as a side effect of GetCurrentAccount or
        // SetCurrentAccount, which create a default account when the table is empty.
        return Database.GetAccountsTable().GetRowCount() > 0;
    }

    /// <summary>
    /// Create redirect File
    /// </summary>
    internal static void WriteLocationMarker()
    {
        // The empty catch ignores every failure here, such as a read-only program folder, so
        // callers get no sign that the marker was not written.
        try
        {
            // The old marker is deleted first. When the data folder is the default one, the method
            // returns with no marker in place, and LoadDataFolder then falls back to the default.
            string calraFenFile = Path.Combine(Application.StartupPath, fileNames.location);
            if (File.Exists(calraFenFile))
                File.Delete(calraFenFile);

            // The comparison ignores case and a trailing separator, so D:\Data\Folder\ and
            // d:\data\folder count as the same folder.
            if (GetDataFolder().TrimEnd(Path.DirectorySeparatorChar).ToLowerInvariant() == Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), fileNames.defaultFolder).TrimEnd(Path.DirectorySeparatorChar).ToLowerInvariant())
                return;

            using (StreamWriter sw = File.CreateText(calraFenFile))
            {
                // The format receives the relative path, the '*' separator and the absolute path.
                // LoadDataFolder splits this line on '*' and tries each non-empty part in turn.
                sw.WriteLine(string.Format(StringResolver.DecodeString(678237845), GetRelativePath(Application.StartupPath, GetDataFolder()), '*', GetDataFolder()));
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// retrieve data paths
    /// </summary>
    internal static void LoadDataFolder()
    {
        // Creates fileNames, which every other path in this class depends on.
        fileNames = new FileNames();

        // read path from local StartupPath     
        string calraFenFile = Path.Combine(Application.StartupPath, fileNames.location);

        // Only the first line of the marker is read. A missing or empty marker leaves strLine
        // empty, and the loop then tries nothing.
        string strLine = string.Empty;
        if (File.Exists(calraFenFile))
        {
            using (StreamReader sr = File.OpenText(calraFenFile))
            {
                strLine = sr.ReadLine() ?? string.Empty;
            }
        }
        strLine = strLine.Trim();
        // Each candidate is resolved against the program folder and accepted only if it already
        // exists, because create is false. Exceptions from malformed paths are ignored so the next
        // candidate gets its turn.
        foreach (string strFolder in strLine.Split('*'))
        {
            if (!string.IsNullOrEmpty(strFolder))
                // returns on first complete data directory
                try
                {
                    if (TrySetDataFolder(ResolvePath(strFolder), false))
                        return;
                }
                catch
                {
                }
        }

        // fall back to the application data folder
        TrySetDataFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), fileNames.defaultFolder), true);
    }

    /// <summary>
    /// Set global path
    /// </summary>
    /// <param name="folder">Absolute Directoryname</param>
    /// <param name="create">Whether path should be created, if not exists</param>
    internal static bool TrySetDataFolder(string folder, bool create)
    {
        // Returns false, leaving dataFolder unchanged, only when the folder is missing and create
        // is false. Otherwise the folder exists, or is created, and becomes the active data
        // folder.
        if (!Directory.Exists(folder))
        {
            if (!create)
                return false;

            Directory.CreateDirectory(folder);
        }
        dataFolder = folder;
        return true;
    }

    /// <summary>
    /// Determine absolute path
    /// </summary>
    private static string ResolvePath(string path)
    {
        // Changes the process-wide current directory so that GetFullPath resolves relative entries
        // against the program folder. That setting stays in effect after the call returns.
        Environment.CurrentDirectory = Application.StartupPath;
        return Path.GetFullPath(path);
    }

    /// <summary>
    /// Get current data folder
    /// </summary>
    internal static string GetDataFolder()
    {
        // Recreates the folder if it disappeared while the program was running. While dataFolder
        // is still null, Directory.Exists returns false and CreateDirectory throws, so
        // LoadDataFolder has to run first.
        if (!Directory.Exists(dataFolder))
            Directory.CreateDirectory(dataFolder);

        return dataFolder;
    }

    /// <summary>
    /// new row event for account
    /// </summary>
    private static void OnAccountNewRow(object sender, DataTableNewRowEventArgs args)
    {
        ((Data.AccountsRow)args.Row).ID = Guid.NewGuid();
    }

    /// <summary>
    /// new row event for category
    /// </summary>
    private static void OnCategoryNewRow(object sender, DataTableNewRowEventArgs args)
    {
        ((Data.CategoriesRow)args.Row).ID = Guid.NewGuid();
    }

    /// <summary>
    /// new row event for entries
    /// </summary>
    private static void OnEntryNewRow(object sender, DataTableNewRowEventArgs args)
    {
        ((Data.EntriesRow)args.Row).ID = Guid.NewGuid();
        ((Data.EntriesRow)args.Row).Sorter = Database.GetTransactionsTable().GetMaxSorter() + 1;
    }

    /// <summary>
    /// Get current account
    /// </summary>
    internal static Data.AccountsRow GetCurrentAccount()
    {
        // With no accounts, CreateDefaultAccount both adds a row and sets currentAccount.
        // Otherwise the first row in table order becomes current.
        if (currentAccount == null)
        {
            if (Database.GetAccountsTable().GetRowCount() == 0)
            {
                CreateDefaultAccount();
            }
            else
            {
                currentAccount = Database.GetAccountsTable().GetRow(0);
            }
        }
        return currentAccount;
    }
    /// <summary>
    /// Set current account, create default if there are no accounts
    /// </summary>
    internal static void SetCurrentAccount(Data.AccountsRow account)
    {
        // An empty table takes precedence over the argument: a default account is created and the
        // row passed in is ignored. A null argument selects the first row.
        if (Database.GetAccountsTable().GetRowCount() == 0)
        {
            CreateDefaultAccount();
            return;
        }

        if (account == null)
        {
            currentAccount = Database.GetAccountsTable().GetRow(0);
        }
        else
        {
            currentAccount = account;
        }
    }
    /// <summary>
    /// create default account
    /// </summary>
    private static void CreateDefaultAccount()
    {
        // The ID is also set here, so the row has one whether or not the TableNewRow handlers are
        // attached at this moment.
        Data.AccountsRow account = Database.GetAccountsTable().NewAccountsRow();
        account.ID = Guid.NewGuid();
        account.Accountname = ResourceStrings2.LocalizedText109();
        Database.GetAccountsTable().AddAccountsRow(account);
        currentAccount = account;

        // Raised after the row is added and made current, so listeners can already read it through
        // GetCurrentAccount.
        if (accountCreated != null)
            accountCreated(null, new EventArgs());
    }

    /// <summary>
    /// Load calraFen data files
    /// </summary>
    internal static void LoadData()
    {
        // The account list holds one account per line, and each line carries alternative paths
        // separated by '*'.
        string calraFenFile = Path.Combine(GetDataFolder(), fileNames.accounts);

        // BeginInit/EndInit bracket the whole load. AcceptChanges afterwards marks every loaded
        // row unchanged, so only later edits count as changes.
        Database.BeginInit();
        if (File.Exists(calraFenFile))
        {
            using (StreamReader sr = File.OpenText(calraFenFile))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    // Stops at the first alternative that either imports an account or merely
                    // exists on disk. A present file that yields no account, for example one whose
                    // ID is already loaded, therefore still suppresses the remaining alternatives.
                    foreach (string strFilename in line.Split('*'))
                    {
                        if (!string.IsNullOrEmpty(strFilename))
                            try
                            {
                                // Load only first
                                if (ImportFile(ResolvePath(strFilename)) != Guid.Empty || File.Exists(ResolvePath(strFilename)))
                                {
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failing alternative shows the resolved path and the exception
                                // message, then the next alternative on the same line is tried.
                                MessageBox.Show(string.Format(ResourceStrings2.LocalizedText070() + StringResolver.DecodeString(678237861), ResolvePath(strFilename), ex.Message.ToString()), ResourceStrings2.LocalizedText063(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                    }
                }
            }
        }
        // From here on, rows created through the accounts, transactions and entries tables get
        // fresh IDs from the new-row handlers.
        AttachNewRowHandlers();
        Database.EndInit();
        Database.AcceptChanges();

        // Null picks the first loaded account, or creates a default one when no file produced any.
        SetCurrentAccount(null);
    }

    /// <summary>
    /// Accept changes on all tables
    /// </summary>
    internal static void AcceptAllChanges()
    {
        Database.AcceptChanges();
    }

    /// <summary>
    /// Undo all changes to tables
    /// </summary>
    internal static void RejectAllChanges()
    {
        // Reverts every table to its state at the last AcceptChanges, which LoadData calls once
        // after loading.
        Database.RejectChanges();
    }

    /// <summary>
    /// Set default values, which need events to work
    /// </summary>
    private static void AttachNewRowHandlers()
    {
        // Each += adds another subscription, so Attach and Detach calls must stay paired.
        // ImportFile detaches at its start and attaches again at its end.
        Database.GetAccountsTable().TableNewRow += new DataTableNewRowEventHandler(OnAccountNewRow);
        Database.GetTransactionsTable().TableNewRow += new DataTableNewRowEventHandler(OnEntryNewRow);
        Database.GetEntriesTable().TableNewRow += new DataTableNewRowEventHandler(OnCategoryNewRow);
    }

    /// <summary>
    /// Remove special events set by AttachNewRowHandlers
    /// </summary>
    private static void DetachNewRowHandlers()
    {
        // Removing with a new delegate instance works because delegates compare equal by target
        // and method. Detaching a handler that is not attached does nothing.
        Database.GetAccountsTable().TableNewRow -= new DataTableNewRowEventHandler(OnAccountNewRow);
        Database.GetTransactionsTable().TableNewRow -= new DataTableNewRowEventHandler(OnEntryNewRow);
        Database.GetEntriesTable().TableNewRow -= new DataTableNewRowEventHandler(OnCategoryNewRow);
    }

    /// <summary>
    /// Save ColumnsXml
    /// </summary>
    internal static void SaveColumns()
    {
        // Writes to the target name plus a suffix that GetFileNameWithoutExtension later strips.
        // If writing fails partway, the previous columns file is left as it was.
        string fileName = Path.Combine(GetDataFolder(), fileNames.columns) + StringResolver.DecodeString(678237881);

        // Every exception is caught and ignored, so callers cannot tell whether the columns were
        // saved.
        try
        {
            XmlTextWriter writer = new XmlTextWriter(fileName, null);
            try
            {
                InitWriter(writer, StringResolver.DecodeString(678245659));

                // Every column of every row is written as a child element in its ToString form.
                // This method does not call WriteValue, so empty and computed values are written
                // too.
                foreach (Data.ColumnsRow rw in Database.GetBalancesTable())
                {
                    writer.WriteStartElement(StringResolver.DecodeString(678237900));
                    foreach (DataColumn dc in Database.GetBalancesTable().Columns)
                    {

                        writer.WriteElementString(dc.ColumnName, rw[dc.ColumnName].ToString());
                    }
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            finally
            {
                ((IDisposable)writer).Dispose();
            }

            // The finished temporary file is copied over the real one, overwrite enabled, and then
            // deleted.
            File.Copy(fileName, Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName)), true);
            File.Delete(fileName);
        }
        catch (System.Exception)
        {

        }
    }

    /// <summary>
    /// Make database entry xml compatible
    /// </summary>
    private static void WriteValue(XmlTextWriter writer, string columnName, Object value)
    {
        // Columns that fileNames marks as computed are never written.
        if (fileNames.IsComputed(columnName)) return;

        // Null, DBNull, empty strings and decimal or int zeros produce no element. The loaders set
        // only columns whose elements they find, so on reload these columns keep the values a new
        // row starts with.
        if (value == null || value is System.DBNull)
            return;

        if (value is string && string.IsNullOrEmpty((string)value))
            return;

        if (value is decimal && ((decimal)value) == 0)
            return;

        // Only decimal and int zeros are dropped; a double zero falls through and is written.
        if (value is int && ((int)value) == 0)
            return;

        string strValue = string.Empty;

        if (value is DateTime)
        {
            // The creation timestamp keeps its time of day and is written in UTC with the sortable
            // pattern: 14:30 local at UTC+2 becomes 12:30 UTC. Every other DateTime is cut to its
            // date and formatted with a fixed pattern under the invariant culture.
            if (columnName == Database.GetTransactionsTable().GetCreatedAtColumn().ColumnName)
            {
                DateTime dt = (DateTime)value;
                DateTime toUni = dt.ToUniversalTime();
                strValue = toUni.ToString(DateTimeFormatInfo.InvariantInfo.UniversalSortableDateTimePattern);
            }
            else
            {
                DateTime dt = (DateTime)value;
                strValue = dt.Date.ToString(StringResolver.DecodeString(678237889), DateTimeFormatInfo.InvariantInfo);
            }
        }
        else if (value is decimal || value is double)
        {
            // Doubles become decimals first, so both are written with the invariant '.' separator;
            // 1234.5m becomes "1234.5" in any culture.
            strValue = Convert.ToDecimal(value).ToString(NumberFormatInfo.InvariantInfo);
        }
        else
        {
            strValue = value.ToString();
        }

        writer.WriteElementString(columnName, strValue);
    }

    /// <summary>
    /// Save entries and categories for account
    /// </summary>
    /// <param name="account">Account</param>
    /// <param name="force">save anyway</param>
    internal static void SaveAccount(Data.AccountsRow account, bool force)
    {
        // Clean accounts are skipped unless force is set. On its first save an account gets a file
        // name made of its ID plus .mn3 in the data folder, and that path stays in the row.
        if (!DirtyAccounts.Contains(account.ID) && !force)
            return;

        if (account.IsFilenameNull()) account.Filename = Path.Combine(GetDataFolder(), account.ID + ".mn3");
        // Same temporary-suffix scheme as SaveColumns, so the real account file is replaced only
        // after a complete write.
        string fileName = account.Filename + StringResolver.DecodeString(678237881);

        try
        {
            using (Stream output = new FileStream(fileName, FileMode.Create))
            {
                MemoryStream strOutput = null;

                // When a key is registered for the account, the plain XML is built in memory first
                // and then written, encrypted, inside an outer document on the real file stream.
                if (Keys.ContainsId(account.ID))
                {
                    strOutput = new MemoryStream();
                }

                using (XmlTextWriter writer = new XmlTextWriter(strOutput == null ? output : strOutput, null))
                {

                    InitWriter(writer, StringResolver.DecodeString(678245264));

                    // Account columns become attributes on the root element, in ToString form and
                    // without computed ones. LoadEntries reads them back as attributes.
                    foreach (DataColumn dc in Database.GetAccountsTable().Columns)
                    {
                        if (fileNames.IsComputed(dc.ColumnName)) continue;
                        writer.WriteAttributeString(dc.ColumnName, account[dc.ColumnName].ToString());
                    }

                    // Orders come first, then entries; each entry carries optional split and tag
                    // groups, and a group element appears only when the entry has such rows.
                    foreach (Data.OrdersRow rwOr in account.GetOrdersRows())
                    {
                        writer.WriteStartElement(StringResolver.DecodeString(678237913));
                        // Order rows are written with the columns of the GetLedgerTable table, the
                        // same table LoadEntries uses to create them, so the two must stay in
                        // step.
                        foreach (DataColumn dc in Database.GetLedgerTable().Columns)
                        {
                            WriteValue(writer, dc.ColumnName, rwOr[dc.ColumnName]);
                        }

                        writer.WriteEndElement();
                    }

                    foreach (Data.EntriesRow rwEn in account.GetEntriesRowsByAccount())
                    {
                        writer.WriteStartElement(StringResolver.DecodeString(678237933));
                        foreach (DataColumn dc in Database.GetTransactionsTable().Columns)
                        {
                            WriteValue(writer, dc.ColumnName, rwEn[dc.ColumnName]);
                        }

                        // Split rows are nested inside their entry's element. LoadEntries relies
                        // on this nesting to link each split to the entry that encloses it.
                        if (rwEn.GetSplitEntriesRows().Length > 0)
                        {
                            writer.WriteStartElement(StringResolver.DecodeString(678241600));

                            foreach (Data.SplitEntriesRow rwSp in rwEn.GetSplitEntriesRows())
                            {
                                writer.WriteStartElement(StringResolver.DecodeString(678237921));

                                foreach (DataColumn dc in Database.GetPostingsTable().Columns)
                                {
                                    WriteValue(writer, dc.ColumnName, rwSp[dc.ColumnName]);
                                }

                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();
                        }

                        // Tag rows are likewise nested per entry and written with the columns of
                        // the GetReportsTable table, which LoadEntries uses when it reads them.
                        if (rwEn.GetTagsRows().Length > 0)
                        {
                            writer.WriteStartElement(StringResolver.DecodeString(678242226));

                            foreach (Data.TagsRow rwTags in rwEn.GetTagsRows())
                            {
                                writer.WriteStartElement(StringResolver.DecodeString(678237938));

                                foreach (DataColumn dc in Database.GetReportsTable().Columns)
                                {
                                    WriteValue(writer, dc.ColumnName, rwTags[dc.ColumnName]);
                                }

                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    // Flush pushes the buffered XML into strOutput before it is read back for
                    // encryption.
                    writer.Flush();

                    if (strOutput != null)
                    {
                        // The outer document carries the account name as a plain attribute, so
                        // LoadEncrypted can show it in the password prompt before anything is
                        // decrypted.
                        using (XmlTextWriter writerOut = new XmlTextWriter(output, null))
                        {
                            InitWriter(writerOut, StringResolver.DecodeString(678237700));
                            writerOut.WriteAttributeString(Database.GetAccountsTable().GetAccountnameColumn().ColumnName, account.Accountname);
                            writerOut.WriteStartElement(StringResolver.DecodeString(678237713));
                            strOutput.Position = 0;
                            byte[] strBuffer = strOutput.ToArray();
                            strOutput.Close();


                            // The cipher comes from the password stored under the account ID. The
                            // encrypted length is written as an attribute because LoadEncrypted
                            // sizes its buffer from it before decoding the Base64 text.
                            Cipher cipher = Keys.DeriveKeyMaterial(Keys[account.ID]);
                            byte[] encryptedCode = cipher.Encrypt(strBuffer);

                            writerOut.WriteAttributeString(StringResolver.DecodeString(678237735), encryptedCode.Length.ToString());
                            writerOut.WriteString(Convert.ToBase64String(encryptedCode));

                            writerOut.WriteEndElement();
                            writerOut.WriteEndElement();
                            writerOut.WriteEndDocument();
                        }
                    }
                }
            }

            // The real file is replaced only after both writers are disposed. On an exception the
            // account stays dirty and an error box is shown.
            File.Copy(fileName, Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName)), true);
            File.Delete(fileName);

            // Removes every occurrence of the ID, even if the list holds it more than once.
            while (DirtyAccounts.Remove(account.ID))
            { }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ResourceStrings2.LocalizedText072() + StringResolver.DecodeString(678237748) + ex.Message, ResourceStrings2.LocalizedText072(), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Formatting for calraFen xml file
    /// </summary>
    private static void InitWriter(XmlTextWriter writer, string rootElement)
    {
        // Tab-indented output with namespace handling off. An empty root name leaves the document
        // unstarted, so the caller then has to write the declaration and root itself.
        writer.Formatting = Formatting.Indented;
        writer.IndentChar = '\t';
        writer.Indentation = 1;
        writer.Namespaces = false;

        if (!string.IsNullOrEmpty(rootElement))
        {
            writer.WriteStartDocument();
            writer.WriteStartElement(rootElement);
            // Every root written through here carries the same attribute and value. GetFileVersion
            // reads that attribute back, and ImportFile sends this value to LoadEntries.
            writer.WriteAttributeString(StringResolver.DecodeString(678237773), StringResolver.DecodeString(678237763));
        }
    }

    public static void SaveObjects()
    {
        // Same temporary-file pattern. Rows of the GetTagsTable table go through WriteValue, so
        // empty, zero and computed values are left out.
        string strFile = Path.Combine(GetDataFolder(), fileNames.objects) + StringResolver.DecodeString(678237881);

        try
        {
            XmlTextWriter writer = new XmlTextWriter(strFile, null);
            try
            {
                InitWriter(writer, StringResolver.DecodeString(678240468));

                foreach (Data.ObjectsRow rw in Database.GetTagsTable())
                {
                    writer.WriteStartElement(StringResolver.DecodeString(678237787));
                    foreach (DataColumn dc in Database.GetTagsTable().Columns)
                    {
                        WriteValue(writer, dc.ColumnName, rw[dc.ColumnName]);
                    }

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            finally
            {
                ((IDisposable)writer).Dispose();
            }

            File.Copy(strFile, Path.Combine(Path.GetDirectoryName(strFile), Path.GetFileNameWithoutExtension(strFile)), true);
            File.Delete(strFile);
        }
        catch (System.Exception)
        {

        }
    }

    /// <summary>
    /// Save rules
    /// </summary>
    public static void SaveRules()
    {
        // Writes each rule as an element holding its name and three flags, followed by up to three
        // child groups: include conditions, exclude conditions and accepted actions. A group is
        // written only when it has members, and all exceptions are ignored.
        string strFile = Path.Combine(GetDataFolder(), fileNames.rules) + StringResolver.DecodeString(678237881);

        try
        {
            XmlTextWriter writer = new XmlTextWriter(strFile, null);
            try
            {
                InitWriter(writer, StringResolver.DecodeString(678237800));

                foreach (FilterDefinition r in Rules)
                {
                    writer.WriteStartElement(StringResolver.DecodeString(678237820));
                    writer.WriteAttributeString(StringResolver.DecodeString(678245341), r.Name);
                    // Booleans are written as True or False, which Convert.ToBoolean in LoadRules
                    // parses back.
                    writer.WriteAttributeString(StringResolver.DecodeString(678237815), r.IsDefault.ToString(NumberFormatInfo.InvariantInfo));
                    writer.WriteAttributeString(StringResolver.DecodeString(678234525), r.ShowInList.ToString(NumberFormatInfo.InvariantInfo));
                    writer.WriteAttributeString(StringResolver.DecodeString(678234533), r.IsEnabled.ToString(NumberFormatInfo.InvariantInfo));

                    if (r.GetIncludeRules().Count > 0)
                    {
                        writer.WriteStartElement(StringResolver.DecodeString(678234545));
                        foreach (ComparisonFilter c in r.GetIncludeRules())
                        {
                            // The condition kind starts as the text kind. An exact type
                            // comparison, not an 'is' test, picks the amount or tag kind, so a
                            // subclass of AmountRule is saved as text.
                            var conditionType = StringResolver.DecodeString(678234562);
                            if (c.GetType() == typeof(AmountRule))
                            {
                                conditionType = StringResolver.DecodeString(678234583);
                            }
                            else if (c.GetType() == typeof(TagRule))
                            {
                                conditionType = StringResolver.DecodeString(678234597);
                            }
                            writer.WriteStartElement(StringResolver.DecodeString(678234623));
                            writer.WriteAttributeString(StringResolver.DecodeString(678245978), conditionType);
                            // Tag conditions store only their value. The other kinds also store
                            // the comparison name, which LoadRules parses with Enum.Parse, and the
                            // caption.
                            if (conditionType != StringResolver.DecodeString(678234597))
                            {
                                writer.WriteAttributeString(StringResolver.DecodeString(678234383), c.Comparison.ToString());
                                writer.WriteAttributeString(StringResolver.DecodeString(678234393), c.caption);
                            }
                            // Values are converted under the invariant culture so that amounts
                            // read back correctly through Convert.ToDecimal in LoadRules under any
                            // locale.
                            writer.WriteAttributeString(StringResolver.DecodeString(678246100), Convert.ToString(c.value, NumberFormatInfo.InvariantInfo));
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }
                    if (r.GetExcludeRules().Count > 0)
                    {

                        // Exclude conditions use their own element name, and LoadRules tells the
                        // two lists apart by that element name alone.
                        writer.WriteStartElement(StringResolver.DecodeString(678234409));
                        foreach (ComparisonFilter cef in r.GetExcludeRules())
                        {
                            var efType = StringResolver.DecodeString(678234562);
                            if (cef.GetType() == typeof(AmountRule))
                            {
                                efType = StringResolver.DecodeString(678234583);
                            }
                            else if (cef.GetType() == typeof(TagRule))
                            {
                                efType = StringResolver.DecodeString(678234597);
                            }
                            writer.WriteStartElement(StringResolver.DecodeString(678234426));
                            writer.WriteAttributeString(StringResolver.DecodeString(678245978), efType);
                            if (efType != StringResolver.DecodeString(678234597))
                            {
                                writer.WriteAttributeString(StringResolver.DecodeString(678234383), cef.Comparison.ToString());
                                writer.WriteAttributeString(StringResolver.DecodeString(678234393), cef.caption);
                            }
                            writer.WriteAttributeString(StringResolver.DecodeString(678246100), Convert.ToString(cef.value, NumberFormatInfo.InvariantInfo));
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement(); // Effect
                    }
                    if (r.GetAcceptedValues().Count > 0)
                    {
                        writer.WriteStartElement(StringResolver.DecodeString(678234442));
                        foreach (ActionBase cae in r.GetAcceptedValues())
                        {
                            // Actions are either tag actions or the default kind with a caption.
                            // LoadRules rebuilds every non-tag action as a CategoryRule.
                            var efType = StringResolver.DecodeString(678234562);
                            if (cae.GetType() == typeof(TagFilterAction))
                            {
                                efType = StringResolver.DecodeString(678234597);
                            }
                            writer.WriteStartElement(StringResolver.DecodeString(678234456));
                            writer.WriteAttributeString(StringResolver.DecodeString(678245978), efType);
                            if (efType != StringResolver.DecodeString(678234597))
                            {
                                writer.WriteAttributeString(StringResolver.DecodeString(678234393), cae.caption);
                            }
                            writer.WriteAttributeString(StringResolver.DecodeString(678246100), Convert.ToString(cae.value, NumberFormatInfo.InvariantInfo));
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement(); // Additional Effect
                    }

                    writer.WriteEndElement();                        
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            finally
            {
                ((IDisposable)writer).Dispose();
            }

            File.Copy(strFile, Path.Combine(Path.GetDirectoryName(strFile), Path.GetFileNameWithoutExtension(strFile)), true);
            File.Delete(strFile);
        }
        catch (System.Exception)
        {

        }
    }

    public static void SaveCategories()
    {
        // Rows of the GetEntriesTable table are written as attribute-only elements, computed
        // columns skipped. LoadCategories reads the same element name back.
        string strFile = Path.Combine(GetDataFolder(), fileNames.categories) + StringResolver.DecodeString(678237881);

        try
        {
            XmlTextWriter writer = new XmlTextWriter(strFile, null);
            try
            {
                InitWriter(writer, StringResolver.DecodeString(678245324));

                foreach (Data.CategoriesRow rw in Database.GetEntriesTable())
                {
                    writer.WriteStartElement(StringResolver.DecodeString(678238907));
                    foreach (DataColumn dc in Database.GetEntriesTable().Columns)
                    {
                        if (fileNames.IsComputed(dc.ColumnName)) continue;
                        writer.WriteAttributeString(dc.ColumnName, rw[dc.ColumnName].ToString());
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            finally
            {
                ((IDisposable)writer).Dispose();
            }

            File.Copy(strFile, Path.Combine(Path.GetDirectoryName(strFile), Path.GetFileNameWithoutExtension(strFile)), true);
            File.Delete(strFile);
        }
        catch (System.Exception)
        {

        }
    }

    /// <summary>
    /// Save filenames of the account list
    /// </summary>
    internal static void SaveAccountList()
    {
        // Rewrites the list in place, without a temporary file. Rows are ordered by the position
        // column, and an account that has never been through SaveAccount has no file name and is
        // left out.
        string strFile = Path.Combine(GetDataFolder(), fileNames.accounts);

        if (File.Exists(strFile))
            File.Delete(strFile);

        using (StreamWriter sw = File.CreateText(strFile))
        {
            Data.AccountsRow rw;
            foreach (DataRow rwId in Database.GetAccountsTable().Select(string.Empty, string.Format(StringResolver.DecodeString(678237208), Database.GetAccountsTable().GetPositionColumn().ColumnName)))
            {
                rw = (Data.AccountsRow)rwId;
                // Same line shape as the location marker, so LoadData can try the relative path
                // and then the absolute one.
                if (!rw.IsFilenameNull())
                    sw.WriteLine(string.Format(StringResolver.DecodeString(678237845), GetRelativePath(Application.StartupPath, rw.Filename), '*', rw.Filename));
            }
        }
    }

    /// <summary>
    /// Copy file from the program folder to the data folder if it is missing there
    /// </summary>
    /// <param name="fileName">Filename</param>
    private static void EnsureFile(string fileName)
    {
        // Passes force = true, so a missing source file is reported instead of being silently
        // skipped.
        CopyDefaultFile(fileName, true);
    }

    /// <summary>
    /// Copy file from the program folder to the data folder if it is missing there
    /// </summary>
    /// <param name="fileName">Filename</param>
    /// <param name="force">Report a missing source file</param>
    private static void CopyDefaultFile(string fileName, bool force)
    {
        var dataFile = Path.Combine(GetDataFolder(), fileName);
        var appFile = Path.Combine(Application.StartupPath, fileName);

        // An existing file in the data folder is never overwritten.
        if (File.Exists(dataFile))
            return;

        // Without force, a missing program-folder file simply means there is no default to copy.
        if (!force && !File.Exists(appFile))
            return;


        // When the data folder is the program folder, both paths match case-insensitively and
        // nothing is copied.
        if (appFile.ToLowerInvariant() == dataFile.ToLowerInvariant())
            return;

        // With force, a missing source is shown to the user and logged before the copy is
        // attempted.
        if (!File.Exists(appFile))
        {
            string strMessage = string.Format(ResourceStrings2.LocalizedText078(), fileName, GetDataFolder());
            MessageBox.Show(strMessage, ResourceStrings2.LocalizedText076(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            LogError(strMessage);
        }
        File.Copy(appFile, dataFile);
    }

    /// <summary>
    /// Write log
    /// </summary>
    /// <param name="message">message</param>
    internal static void LogError(string message)
    {
        // Appends one timestamped line per call to a log in the data folder. Because it calls
        // GetDataFolder, logging also depends on LoadDataFolder having run.
        using (StreamWriter sr = new StreamWriter(Path.Combine(GetDataFolder(), StringResolver.DecodeString(678234477)), true))
        {
            sr.WriteLine(DateTime.Now.ToString(DateTimeFormatInfo.InvariantInfo) + StringResolver.DecodeString(678237748) + message);
        }
    }


    internal static void ImportBackup()
    {
        BackupFiles.Load(Path.Combine(GetDataFolder(), fileNames.backups));
    }

    internal static void ExportBackup()
    {
        // Same temporary-file pattern as the other savers but without a catch, so IO errors reach
        // the caller.
        string fileName = Path.Combine(GetDataFolder(), fileNames.backups) + StringResolver.DecodeString(678237881);
        BackupFiles.Save(fileName);
        File.Copy(fileName, Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName)), true);
        File.Delete(fileName);
    }

    /// <summary>
    /// Load categories from xml
    /// </summary>
    internal static void LoadCategories()
    {
        // Reads each category element's attributes into a new row, then looks at the following
        // child elements for a localized name when the attributes supplied none.
        Database.GetEntriesTable().BeginLoadData();

        Data.CategoriesRow rwCategory = null;
        bool blnConnect = false;

        string strFile = Path.Combine(GetDataFolder(), fileNames.categories);
        // Copies the program's categories file into the data folder if it is missing there; a
        // missing source is reported.
        EnsureFile(fileNames.categories);

        XmlTextReader reader = new XmlTextReader(strFile);
        reader.XmlResolver = null;

        try
        {
            while (reader.Read())
            {
                XmlNodeType nodeType = reader.NodeType;
                // if node type is an element
                if (nodeType == XmlNodeType.Element)
                {
                    if (reader.Name == StringResolver.DecodeString(678238907))
                    {
                        rwCategory = Database.GetEntriesTable().NewCategoriesRow();

                        if (reader.HasAttributes)
                        {
                            while (reader.MoveToNextAttribute())
                            {
                                // Only known, non-empty attributes are copied. The color and value
                                // columns are skipped whatever the file holds, and the names are
                                // compared case-insensitively.
                                if (Database.GetEntriesTable().Columns.IndexOf(reader.Name) > -1 && !string.IsNullOrEmpty(reader.Value) && reader.Name.ToLowerInvariant() != Database.GetEntriesTable().GetColorColumn().ColumnName.ToLowerInvariant() && reader.Name.ToLowerInvariant() != Database.GetEntriesTable().GetValueColumn().ColumnName.ToLowerInvariant())
                                {
                                    rwCategory[reader.Name] = reader.Value;
                                }
                            }
                            reader.MoveToElement();
                        }
                        // blnConnect is true when the attributes already gave a name; in that case
                        // the child elements of this category are ignored.
                        blnConnect = !string.IsNullOrEmpty(rwCategory.Name);
                        // The row is added before its children are read, so a name found later is
                        // set on a row that is already in the table.
                        Database.GetEntriesTable().AddCategoriesRow(rwCategory);
                        continue;
                    }

                    if (reader.Name == StringResolver.DecodeString(678245324))
                        continue;

                    if (!blnConnect && rwCategory != null)
                    {
                        // A child whose element name begins the UI culture name supplies the name:
                        // an element "de" matches culture "de-CH". Failing that, a child carrying
                        // the marked attribute fills the name only while it is still empty.
                        // blnConnect is not updated, so a later matching child overwrites an
                        // earlier one.
                        if (System.Threading.Thread.CurrentThread.CurrentUICulture != null && System.Threading.Thread.CurrentThread.CurrentUICulture.Name.ToLowerInvariant().StartsWith(reader.Name.ToLowerInvariant()) || (string.IsNullOrEmpty(rwCategory.Name) && reader.GetAttribute(StringResolver.DecodeString(678234493)) == StringResolver.DecodeString(678234483)))
                            rwCategory.Name = reader.ReadElementContentAsString();
                    }
                }
            }
        }
        finally
        {
            ((IDisposable)reader).Dispose();
        }
        try
        {
            // The catch ignores any exception from ending load mode, so startup continues.
            Database.GetEntriesTable().EndLoadData();
        }
        catch
        {

        }
    }

    /// <summary>
    /// Ensure an entry exists for every used tag name
    /// </summary>
    internal static void EnsureTags()
    {
        // Adds a name to the GetPeriodsTable table for each tag row whose name is missing there.
        // Tag rows that share a name add it once, because each lookup sees the additions made
        // before it.
        foreach (Data.TagsRow rw in Database.GetReportsTable().Rows)
        {
            if (Database.GetPeriodsTable().FindByTagName(rw.TagName) == null)
                Database.GetPeriodsTable().AddTagName(rw.TagName);
        }
    }

    /// <summary>
    /// Read Rules into list
    /// </summary>
    internal static void LoadRules()
    {
        // The list is created before the file check, so a missing file leaves Rules empty rather
        // than null.
        Rules = new List<FilterDefinition>();
        // A rule element creates the current rule, condition and action elements attach to it, and
        // the rule joins Rules only at its end tag.
        FilterDefinition rule = null; // Pointer to last rule
        string strFile = Path.Combine(GetDataFolder(), fileNames.rules);
        if (!File.Exists(strFile))
        {
            return;
        }

        XmlTextReader reader = new XmlTextReader(strFile);
        reader.XmlResolver = null;
        try
        {
            while (reader.Read())
            {
                ComparisonFilter condition;
                bool bEffect;
                CompareType compareType;
                ActionBase additionalEffect;

                XmlNodeType nodeType = reader.NodeType;
                switch (nodeType)
                {
                    case (System.Xml.XmlNodeType.Element):
                        if (reader.Name == StringResolver.DecodeString(678237820))
                        {
                            rule = new FilterDefinition();
                            rule.Name = reader.GetAttribute(StringResolver.DecodeString(678245341));
                            rule.IsDefault = Convert.ToBoolean(reader.GetAttribute(StringResolver.DecodeString(678237815)), NumberFormatInfo.InvariantInfo);
                            rule.ShowInList = Convert.ToBoolean(reader.GetAttribute(StringResolver.DecodeString(678234525)), NumberFormatInfo.InvariantInfo);
                            rule.IsEnabled = Convert.ToBoolean(reader.GetAttribute(StringResolver.DecodeString(678234533)), NumberFormatInfo.InvariantInfo);
                        }
                        else if (reader.Name == StringResolver.DecodeString(678234426) || reader.Name == StringResolver.DecodeString(678234623))
                        {
                            // The element name alone chooses the list: the exclude name sets
                            // bEffect, which is also passed into the condition's constructor.
                            bEffect = (reader.Name == StringResolver.DecodeString(678234426));

                            if (reader.GetAttribute(StringResolver.DecodeString(678245978)) == StringResolver.DecodeString(678234583))
                            {
                                // A missing or unreadable comparison falls back to Equals instead
                                // of failing the whole load.
                                var ctype = CompareType.Equals;
                                try
                                {
                                    ctype = (CompareType)Enum.Parse(typeof(CompareType), reader.GetAttribute(StringResolver.DecodeString(678234383)));
                                }
                                catch
                                {
                                }
                                // Amounts are parsed under the invariant culture, as SaveRules
                                // wrote them. A malformed amount throws out of LoadRules, after
                                // the reader has been disposed.
                                condition = new AmountRule(Convert.ToDecimal(reader.GetAttribute(StringResolver.DecodeString(678246100)), NumberFormatInfo.InvariantInfo), reader.GetAttribute(StringResolver.DecodeString(678234393)), ctype, bEffect);
                            }
                            else if (reader.GetAttribute(StringResolver.DecodeString(678245978)) == StringResolver.DecodeString(678234597))
                            {
                                condition = new TagRule(reader.GetAttribute(StringResolver.DecodeString(678246100)), bEffect);
                            }
                            else
                            {
                                // Same Equals fallback for text conditions, which are the default
                                // for any type attribute that is neither amount nor tag.
                                compareType = CompareType.Equals;
                                try
                                {
                                    compareType = (CompareType)Enum.Parse(typeof(CompareType), reader.GetAttribute(StringResolver.DecodeString(678234383)));
                                }
                                catch
                                {
                                }
                                condition = new TextCompareFilter(reader.GetAttribute(StringResolver.DecodeString(678246100)), reader.GetAttribute(StringResolver.DecodeString(678234393)), compareType, bEffect);
                            }
                            if (bEffect)
                                rule.GetExcludeRules().Add(condition);
                            else
                                rule.GetIncludeRules().Add(condition);
                        }
                        else if (reader.Name == StringResolver.DecodeString(678234456))
                        {
                            // Tag actions carry only a value; everything else becomes a
                            // CategoryRule built from value and caption.
                            if (reader.GetAttribute(StringResolver.DecodeString(678245978)) == StringResolver.DecodeString(678234597))
                            {
                                additionalEffect = new TagFilterAction(reader.GetAttribute(StringResolver.DecodeString(678246100)));
                            }
                            else
                            {
                                additionalEffect = new CategoryRule(reader.GetAttribute(StringResolver.DecodeString(678246100)), reader.GetAttribute(StringResolver.DecodeString(678234393)));
                            }
                            rule.GetAcceptedValues().Add(additionalEffect);
                        }
                        break;

                    case (System.Xml.XmlNodeType.EndElement):
                        if (reader.Name == StringResolver.DecodeString(678237820))
                        {
                            Rules.Add(rule);
                        }
                        break;
                }
            }
        }
        finally
        {
            ((IDisposable)reader).Dispose();
        }
    }

    /// <summary>
    /// Check Entry for corresponding Rules
    /// </summary>
    /// <param name="entry">Entry to check</param>
    /// <param name="scope">Occasion the rules are applied for</param>
    internal static void ApplyRules(Data.EntriesRow entry, RuleScope scope)
    {
        // Each scope selects rules by a different flag: AfterRecurringInstance by IsDefault,
        // AfterImport by ShowInList, AfterEdit by IsEnabled. Matching rules are tried in list
        // order.
        foreach (FilterDefinition rlC in Rules)
        {
            if (scope == RuleScope.AfterRecurringInstance && rlC.IsDefault)
                rlC.TryAccept(entry);
            else
                if (scope == RuleScope.AfterImport && rlC.ShowInList)
                    rlC.TryAccept(entry);
                else
                    if (scope == RuleScope.AfterEdit && rlC.IsEnabled)
                        rlC.TryAccept(entry);
        }
    }

    /// <summary>
    /// Load data for data object dataset
    /// </summary>
    internal static void LoadObjects()
    {
        // Only the object element starts a row. Any other element name becomes the column for the
        // text node that follows, and SetColumnValue ignores names that are not columns.
        Database.GetTagsTable().BeginLoadData();
        Data.ObjectsRow rwObject = null; // Current Object
        string strTag = string.Empty;
        string strFile = Path.Combine(GetDataFolder(), fileNames.objects);
        if (File.Exists(strFile))
        {
            XmlTextReader reader = new XmlTextReader(strFile);
            reader.XmlResolver = null;
            try
            {
                while (reader.Read())
                {
                    XmlNodeType nodeType = reader.NodeType;
                    switch (nodeType)
                    {
                        case (System.Xml.XmlNodeType.Element):
                            if (reader.Name == StringResolver.DecodeString(678237787)) // New Object found
                            {
                                rwObject = Database.GetTagsTable().NewObjectsRow();
                            }
                            else // Creates tag for current tag
                            {
                                strTag = reader.Name;
                            }
                            break;

                        case (System.Xml.XmlNodeType.Text):
                            // Save value of current tag into current object
                            SetColumnValue(strTag, rwObject, reader.Value);
                            break;

                        case (System.Xml.XmlNodeType.EndElement):
                            if (reader.Name == StringResolver.DecodeString(678237787)) // End of current object found
                            {
                                // The row is added only when its end tag is reached, after all its
                                // fields are set.
                                Database.GetTagsTable().AddObjectsRow(rwObject);
                            }
                            break;
                    }
                }
            }
            finally
            {
                ((IDisposable)reader).Dispose();
            }
        }
        Database.GetTagsTable().EndLoadData();
    }

    /// <summary>
    /// Get Columns from XML
    /// </summary>
    internal static void LoadColumns()
    {
        // Builds the default grid columns first, then lays values from the columns file onto rows
        // found by name. The file can therefore change existing columns but cannot add new ones.
        Database.GetBalancesTable().BeginLoadData();

        Data.ColumnsRow rwColumns = null; // current column
        string strTag = string.Empty;
        // intOrder++ passes the current value and then increments it, so the date column gets 0,
        // the recipient column 1, and so on up to 17 for the last of the eighteen defaults.
        int intOrder = 0;

        // Default columns
        Database.GetBalancesTable().AddColumn(Database.GetTransactionsTable().GetDateColumn().ColumnName, ResourceStrings2.LocalizedText050(), 100, StringResolver.DecodeString(678234251), StringResolver.DecodeString(678234270), intOrder++, true, true, StringResolver.DecodeString(678237403));
        Database.GetBalancesTable().AddColumn(Database.GetTransactionsTable().GetRecipientColumn().ColumnName, ResourceStrings2.LocalizedText154(), 100, StringResolver.DecodeString(678234251), String.Empty, intOrder++, true, true, String.Empty);
        Database.GetBalancesTable().AddColumn(Database.GetTransactionsTable().GetPurposeColumn().ColumnName, ResourceStrings2.LocalizedText146(), 100, StringResolver.DecodeString(678234251), String.Empty, intOrder++, true, true, String.Empty);
        Database.GetBalancesTable().AddColumn(Database.GetTransactionsTable().GetCategoryIDColumn().ColumnName, ResourceStrings2.LocalizedText025(), 100, StringResolver.DecodeString(678234251), String.Empty, intOrder++, true, true, String.Empty);
        // This column's key is not a transactions column name; it is the same decoded string
        // SaveAccount uses for an entry's tag group element.
        Database.GetBalancesTable().AddColumn(StringResolver.DecodeString(678242226), ResourceStrings2.LocalizedText232(), 100, StringResolver.DecodeString(678234251), String.Empty, intOrder++, false, true, String.Empty);
        Database.GetBalancesTable().AddColumn(Database.GetTransactionsTable().GetBookedAtColumn().ColumnName, ResourceStrings2.LocalizedText020(), 100, StringResolver.DecodeString(678234251), StringResolver.DecodeString(678234270), intOrder++, false, true, String.Empty);
        Database.GetBalancesTable().AddColumn(Database.GetTransactionsTable().GetCreatedAtColumn().ColumnName, ResourceStrings2.LocalizedText046(), 100, StringResolver.DecodeString(678234251), StringResolver.DecodeString(678234270), intOrder++, false, true, String.Empty);
        Database.GetBalancesTable().AddColumn(Database.GetTransactionsTable().GetRecordColumn().ColumnName, ResourceStrings2.LocalizedText010(), 100, StringResolver.DecodeString(678234251), String.Empty, intOrder++, false, true, String.Empty);
        Database.GetBalancesTable().AddColumn(Database.GetTransactionsTable().GetValueColumn().ColumnName, ResourceStrings2.LocalizedText014(), 100, StringResolver.DecodeString(678237383), StringResolver.DecodeString(678238157), intOrder++, false, true, String.Empty);
        Database.GetBalancesTable().AddColumn(Database.GetTransactionsTable().GetObjectValueColumn().ColumnName, ResourceStrings2.LocalizedText012(), 100, StringResolver.DecodeString(678237383), StringResolver.DecodeString(678238157), intOrder++, false, true, String.Empty);
        Database.GetBalancesTable().AddColumn(Database.GetTransactionsTable().GetObjectAmountColumn().ColumnName, ResourceStrings2.LocalizedText011(), 100, StringResolver.DecodeString(678237383), StringResolver.DecodeString(678238157), intOrder++, false, true, String.Empty);
        Database.GetBalancesTable().AddColumn(Database.GetTransactionsTable().GetDebitColumn().ColumnName, ResourceStrings2.LocalizedText075(), 100, StringResolver.DecodeString(678237383), StringResolver.DecodeString(678238157), intOrder++, true, true, String.Empty);
        Database.GetBalancesTable().AddColumn(Database.GetTransactionsTable().GetCreditColumn().ColumnName, ResourceStrings2.LocalizedText227(), 100, StringResolver.DecodeString(678237383), StringResolver.DecodeString(678238157), intOrder++, true, true, String.Empty);
        Database.GetBalancesTable().AddColumn(Database.GetTransactionsTable().GetObjectCostColumn().ColumnName, ResourceStrings2.LocalizedText004(), 100, StringResolver.DecodeString(678237383), StringResolver.DecodeString(678238157), intOrder++, false, true, String.Empty);
        Database.GetBalancesTable().AddColumn(Database.GetTransactionsTable().GetSumColumn().ColumnName, ResourceStrings2.LocalizedText016(), 100, StringResolver.DecodeString(678237383), StringResolver.DecodeString(678238157), intOrder++, true, true, String.Empty);
        Database.GetBalancesTable().AddColumn(Database.GetTransactionsTable().GetColorColumn().ColumnName, ResourceStrings2.LocalizedText030(), 20, String.Empty, String.Empty, intOrder++, true, false, String.Empty);
        Database.GetBalancesTable().AddColumn(Database.GetTransactionsTable().GetMemoColumn().ColumnName, ResourceStrings2.LocalizedText127(), 100, StringResolver.DecodeString(678234251), String.Empty, intOrder++, false, true, String.Empty);
        Database.GetBalancesTable().AddColumn(Database.GetTransactionsTable().GetObjectNameColumn().ColumnName, ResourceStrings2.LocalizedText155(), 100, StringResolver.DecodeString(678234251), String.Empty, intOrder++, false, true, String.Empty);

        // Copy Columns File to Data Folder
        CopyDefaultFile(fileNames.columns, false);
        // CopyDefaultFile with force false copies the program's columns file only if one exists
        // there. Without either file the defaults stand unchanged.
        string strFile = Path.Combine(GetDataFolder(), fileNames.columns);
        if (File.Exists(strFile))
        {
            XmlTextReader reader = new XmlTextReader(strFile);
            reader.XmlResolver = null;
            try
            {
                while (reader.Read())
                {
                    XmlNodeType nodeType = reader.NodeType;
                    switch (nodeType)
                    {
                        case (System.Xml.XmlNodeType.Element):
                            // A new column element clears the target. The name child then picks
                            // the row through FindByName, and later children set that row's
                            // fields.
                            if (reader.Name == StringResolver.DecodeString(678237900)) // New column found
                            {
                                rwColumns = null;
                            }
                            else if (reader.Name == StringResolver.DecodeString(678245514))
                            {
                                strTag = reader.Name;
                                rwColumns[strTag] = String.Empty;
                            }
                            else // Creates tag for current tag
                            {
                                strTag = reader.Name;
                            }
                            break;

                        case (System.Xml.XmlNodeType.Text):
                            // Only writable columns of a found row change. A name that matches no
                            // default column leaves rwColumns null, and the rest of that element
                            // is ignored.
                            if (strTag == StringResolver.DecodeString(678245341))
                            {
                                rwColumns = Database.GetBalancesTable().FindByName(reader.Value);
                            }
                            else
                                if (rwColumns != null && Database.GetBalancesTable().Columns.IndexOf(strTag) > -1 && !Database.GetBalancesTable().Columns[strTag].ReadOnly)
                                {
                                    rwColumns[strTag] = reader.Value.Replace(StringResolver.DecodeString(678234257), StringResolver.DecodeString(678242417));
                                }
                            break;

                        case (System.Xml.XmlNodeType.EndElement):
                            if (reader.Name == StringResolver.DecodeString(678237900)) // End of current column found
                            {
                                rwColumns = null;
                            }
                            break;
                    }
                }
            }
            finally
            {
                ((IDisposable)reader).Dispose();
            }
        }

        Database.GetBalancesTable().EndLoadData();
    }

    internal static decimal GetCurrentBalance()
    {
        // DateTime.MinValue tells CalculateBalance not to filter by date.
        return CalculateBalance(DateTime.MinValue);
    }

    internal static decimal CalculateBalance(DateTime date)
    {
        // Recomputes running totals into each entry's Sum for the current account, starting from
        // InitialValue. Entries are sorted by an expression built from the date and sorter column
        // names.
        decimal decTmp = GetCurrentAccount().InitialValue;

        string strOption = string.Empty;
        string strSort = string.Format(StringResolver.DecodeString(678234279), Database.GetTransactionsTable().GetDateColumn().ColumnName, Database.GetTransactionsTable().GetSorterColumn().ColumnName);

        string strFind = string.Format(StringResolver.DecodeString(678245643), Database.GetTransactionsTable().GetAccountIdColumn().ColumnName, GetCurrentAccount().ID);

        // With a real date, the last Sum among entries matched by the first filter seeds the
        // total, and only entries matched by the second filter are recomputed. With MinValue every
        // entry of the account is recomputed from InitialValue. Example: initial 100 with values
        // +20 and -5 gives sums 120 and 115 and returns 115.
        if (date > DateTime.MinValue)
        {
            strOption = string.Format(StringResolver.DecodeString(678234318), Database.GetTransactionsTable().GetDateColumn().ColumnName, date.Date.ToString());
            Data.EntriesRow[] arrI = (Data.EntriesRow[])Database.GetTransactionsTable().Select(strFind + strOption, strSort);
            if (arrI.Length > 0)
            {
                decTmp = arrI[arrI.Length - 1].Sum;
            }
            strOption = string.Format(StringResolver.DecodeString(678234331), Database.GetTransactionsTable().GetDateColumn().ColumnName, date.Date.ToString());
        }

        foreach (DataRow rw in Database.GetTransactionsTable().Select(strFind + strOption, strSort))
        {
            Data.EntriesRow rwEn = (Data.EntriesRow)rw;
            decTmp += rwEn.Value;
            // Writing Sum back into every visited row updates stored running balances as a side
            // effect of asking for a balance.
            rwEn.Sum = decTmp;
        }

        return decTmp;
    }

    /// <summary>
    /// Scans until an element decides the format. One root name maps to a fixed version value. The
    /// plain account root returns its version attribute. The wrapper root returns that attribute
    /// with a suffix appended, or empty when the attribute is missing. An empty result makes
    /// ImportFile show a warning.
    /// </summary>
    private static string GetFileVersion(string fileName)
    {
        string strResult = string.Empty;
        XmlTextReader reader = new XmlTextReader(fileName);
        reader.XmlResolver = null;
        try
        {
            // The loop stops as soon as strResult is non-empty. A deciding root whose attribute is
            // empty lets the scan continue into deeper elements.
            while (strResult == string.Empty && reader.Read())
            {
                XmlNodeType nodeType = reader.NodeType;
                if (nodeType == System.Xml.XmlNodeType.Element)
                {
                    if (reader.Name == StringResolver.DecodeString(678247656))
                    {
                        strResult = StringResolver.DecodeString(678234337);
                    }
                    else if (reader.Name == StringResolver.DecodeString(678245264))
                    {
                        strResult = reader.GetAttribute(StringResolver.DecodeString(678237773)) == null ? string.Empty : reader.GetAttribute(StringResolver.DecodeString(678237773));
                    }
                    else if (reader.Name == StringResolver.DecodeString(678237700))
                    {
                        strResult = reader.GetAttribute(StringResolver.DecodeString(678237773)) == null ? string.Empty : reader.GetAttribute(StringResolver.DecodeString(678237773)) + StringResolver.DecodeString(678247764);
                    }
                }
            }
        }
        finally
        {
            ((IDisposable)reader).Dispose();
        }
        return strResult;
    }

    /// <summary>
    /// Loads data xml
    /// </summary>
    /// <param name="fileName">Filename</param>
    internal static Guid ImportFile(string fileName)
    {
        // Returns the loaded account's ID, or Guid.Empty when the file is missing, its format is
        // unknown, decryption fails or the account is already loaded.
        Guid guReturn = Guid.Empty;
        if (File.Exists(fileName))
        {
            // Reset databind for performance
            DetachNewRowHandlers();

            // Bulk-load mode suspends notifications, index maintenance and constraint checks on
            // these tables until EndLoadData.
            Database.GetAccountsTable().BeginLoadData();
            Database.GetTransactionsTable().BeginLoadData();
            Database.GetPostingsTable().BeginLoadData();

            // Determine version
            string version = GetFileVersion(fileName);
            XmlTextReader reader = new XmlTextReader(fileName);
            reader.XmlResolver = null;
            try
            {
                if (version == StringResolver.DecodeString(678234337))
                {
                    // The format handled by AccountImporter also rewrites the objects and
                    // categories files immediately.
                    guReturn = AccountImporter.ImportAccountXml(reader);

                    SaveObjects();

                    SaveCategories();
                }
                else if (version == StringResolver.DecodeString(678237763))
                {
                    guReturn = LoadEntries(reader, fileName);
                }
                else if (version == StringResolver.DecodeString(678234361))
                {
                    // TrimEnd('e') strips trailing 'e' characters before passing the version on.
                    // LoadDecrypted loads content only when the trimmed value equals the version
                    // sent to LoadEntries.
                    guReturn = LoadEncrypted(reader, fileName, version.TrimEnd('e'));
                }
                else
                {
                    MessageBox.Show(ResourceStrings2.LocalizedText093(), ResourceStrings2.LocalizedText081(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            finally
            {
                ((IDisposable)reader).Dispose();
            }
            try
            {
                // Constraint checks resume here. If one throws, FixFaultyRows examines the rows
                // the tables flag with errors.
                Database.GetAccountsTable().EndLoadData();
                Database.GetTransactionsTable().EndLoadData();
                Database.GetPostingsTable().EndLoadData();
            }
            catch (Exception)
            {
                // Fall through all thrown exceptions and find faulty rows
                FixFaultyRows();
            }

            // Connect events again
            AttachNewRowHandlers();
        }
        return guReturn;
    }

    /// <summary>
    /// Loads Encrypted xml by looping through all known passwords
    /// </summary>
    private static Guid LoadEncrypted(XmlTextReader reader, string fileName, string version)
    {
        // Reads the wrapper SaveAccount writes: the account name from the root, used in the
        // prompt, and the byte length from the data element, which sizes the buffer for the Base64
        // body.
        Guid guReturn = Guid.Empty;
        int intLength = 0;
        string strFilename = string.Empty;
        while (reader.Read())
        {
            XmlNodeType nodeType = reader.NodeType;
            if (nodeType == XmlNodeType.Element)
            {
                if (reader.Name == StringResolver.DecodeString(678237700))
                {
                    if (reader.HasAttributes)
                    {
                        while (reader.MoveToNextAttribute())
                        {
                            if (Database.GetAccountsTable().GetAccountnameColumn().ColumnName == reader.Name)
                            {
                                strFilename = reader.Value;
                            }
                        }
                        reader.MoveToElement();
                    }
                }
                else if (reader.Name == StringResolver.DecodeString(678237713))
                {
                    // load info                          
                    if (reader.HasAttributes)
                    {
                        while (reader.MoveToNextAttribute())
                        {
                            if (StringResolver.DecodeString(678237735) == reader.Name)
                            {
                                // The length attribute is read as an integer. A missing or
                                // non-positive value throws, and LoadData reports that exception
                                // for the path it tried.
                                intLength = reader.ReadContentAsInt();
                            }
                        }
                        reader.MoveToElement();
                    }
                    // read xml data                    
                    if (intLength <= 0)
                        throw new Exception(StringResolver.DecodeString(678234354));


                    byte[] strOutput = new byte[intLength];
                    reader.ReadElementContentAsBase64(strOutput, 0, intLength);
                    // The first call fills the buffer. The second must return 0, confirming the
                    // body held no more bytes than declared; otherwise an exception is thrown.
                    if (reader.ReadElementContentAsBase64(strOutput, 0, intLength) != 0)
                        throw new Exception(StringResolver.DecodeString(678234171));
                    // Once the reader is closed, the outer loop ends at its next Read.
                    reader.Close();

                    MemoryStream ms = new MemoryStream(strOutput);

                    // look at memorized values
                    foreach (KeyValuePair<Guid, string> de in Keys)
                    {
                        guReturn = TryDecrypt(ms, de.Value, fileName, version, true);
                        if (guReturn != Guid.Empty)
                        {
                            Keys.SetValue(guReturn, de.Value);
                            break;
                        }
                    }

                    // ask user for password
                    if (guReturn == Guid.Empty)
                    {
                        // Up to three prompts. An empty password uses up an attempt without being
                        // tried, cancelling stops prompting, and decryption errors are shown only
                        // for prompted passwords.
                        PasswordDialog dlg = new PasswordDialog(PasswordDialog.PromptMode.Dictionary, strFilename);

                        for (int i = 0; i < 3; i++)
                        {

                            if (dlg.ShowDialog() == DialogResult.OK)
                            {
                                if (string.IsNullOrEmpty(dlg.GetPassword()))
                                    continue;

                                guReturn = TryDecrypt(ms, dlg.GetPassword(), fileName, version, false);
                                if (guReturn != Guid.Empty)
                                {
                                    Keys.SetValue(guReturn, dlg.GetPassword());
                                    break;
                                }
                            }
                            else
                                break;
                        }
                    }
                }
            }
        }
        return guReturn;
    }

    private static Guid TryDecrypt(MemoryStream data, string password, string fileName, string version, bool silent)
    {
        Guid guReturn = Guid.Empty;
        // Returns Guid.Empty on any failure. CryptographicException and other exceptions get
        // different messages, and both are shown only when silent is false.
        Cipher cipher = Keys.DeriveKeyMaterial(password);

        try
        {
            // ToArray copies the whole buffer regardless of Position, so the same stream can be
            // tried with several passwords.
            MemoryStream ms = new MemoryStream(cipher.Decrypt(data.ToArray()));
            ms.Position = 0;
            guReturn = LoadDecrypted(ms, fileName, version);
        }
        catch (System.Security.Cryptography.CryptographicException ex)
        {
            if (!silent) MessageBox.Show(string.Format(ResourceStrings2.LocalizedText065(), fileName, ex.Message), ResourceStrings2.LocalizedText071(), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        catch (Exception ex)
        {
            if (!silent) MessageBox.Show(string.Format(ResourceStrings2.LocalizedText069(), fileName, ex.Message), ResourceStrings2.LocalizedText071(), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        return guReturn;
    }

    private static Guid LoadDecrypted(Stream stream, string fileName, string version)
    {
        Guid guReturn = Guid.Empty;

        XmlTextReader reader = new XmlTextReader(stream);
        reader.XmlResolver = null;

        try
        {
            // Only content in the plain account version is loaded; any other version returns
            // Guid.Empty without reading.
            if (version == StringResolver.DecodeString(678237763))
            {
                guReturn = LoadEntries(reader, fileName);
            }
        }
        finally
        {
            ((IDisposable)reader).Dispose();
        }

        return guReturn;
    }

    private static Guid LoadEntries(XmlTextReader reader, string fileName)
    {
        // Works as a streaming state machine: element starts create the current row of their kind,
        // text nodes fill the column named by the last other element, and end tags add the
        // finished row to its table.
        Guid guReturn = Guid.Empty;
        Data.AccountsRow rwAccount = null; // Current account
        Data.EntriesRow rwEntry = null; // Current Entry
        Data.SplitEntriesRow rwSplitEntry = null; // Current split entry
        Data.OrdersRow rwOrder = null; // Current standing order
        Data.TagsRow rw = null;
        string strTag = null;
        // Sorters continue from the current maximum, so each imported file's entries follow those
        // already loaded: with a maximum of 40, the first entry here gets 41.
        int intSorter = Database.GetTransactionsTable().GetMaxSorter();

        while (reader.Read())
        {
            XmlNodeType nodeType = reader.NodeType;
            switch (nodeType)
            {
                case (System.Xml.XmlNodeType.Element):
                    if (reader.Name == StringResolver.DecodeString(678245264))
                    {
                        // A missing ID attribute yields a new GUID. An ID already in the table
                        // returns Guid.Empty before any row is added, so loading the same file
                        // twice adds nothing.
                        rwAccount = Database.GetAccountsTable().NewAccountsRow();
                        rwAccount.Filename = fileName;

                        // read guid
                        guReturn = reader.GetAttribute(StringResolver.DecodeString(678247456)) == null ? System.Guid.NewGuid() : new Guid(reader.GetAttribute(StringResolver.DecodeString(678247456)));

                        // avoid loading twice (problem with updates)
                        if (Database.GetAccountsTable().FindByID(guReturn) != null)
                            return Guid.Empty;

                        rwAccount.ID = guReturn;

                        if (reader.HasAttributes)
                        {
                            while (reader.MoveToNextAttribute())
                            {
                                // Attributes that match account columns overwrite row values. If
                                // the file carries a Filename attribute, it replaces the path
                                // assigned above.
                                if (Database.GetAccountsTable().Columns.IndexOf(reader.Name) > -1 && !string.IsNullOrEmpty(reader.Value))
                                {
                                    rwAccount[reader.Name] = reader.Value;
                                }
                            }
                            reader.MoveToElement();
                        }

                        // An empty account element produces no EndElement node, so the row is
                        // added here instead of at the end-tag case.
                        if (reader.IsEmptyElement)
                        {                                   
                            Database.GetAccountsTable().AddAccountsRow(rwAccount);                                   
                        }
                    }
                    else if (reader.Name == StringResolver.DecodeString(678237933))
                    {
                        rwEntry = Database.GetTransactionsTable().NewEntriesRow();
                        // Entries and orders link to the enclosing account, and splits and tags to
                        // the enclosing entry, through the IDs of the current rows.
                        rwEntry.AccountID = rwAccount.ID;
                        rwEntry.Sorter = ++intSorter;
                    }
                    else if (reader.Name == StringResolver.DecodeString(678237921))
                    {
                        rwSplitEntry = Database.GetPostingsTable().NewSplitEntriesRow();
                        rwSplitEntry.EntryID = rwEntry.ID;
                    }
                    else if (reader.Name == StringResolver.DecodeString(678237913))
                    {
                        rwOrder = Database.GetLedgerTable().NewOrdersRow();
                        rwOrder.AccountID = rwAccount.ID;
                    }
                    else if (reader.Name == StringResolver.DecodeString(678237938))
                    {
                        rw = Database.GetReportsTable().NewTagsRow();
                        rw.EntryID = rwEntry.ID;
                    }
                    else
                    {
                        strTag = reader.Name;
                    }
                    break;

                case (System.Xml.XmlNodeType.Text):
                    // Text goes to the innermost open row: split, then order, then tag, else the
                    // entry. Each of the first three is reset to null at its end tag, so later
                    // text falls back to the entry.
                    if (rwSplitEntry != null)
                    {
                        // Set split entry Values.
                        SetColumnValue(strTag, rwSplitEntry, reader.Value);
                    }
                    else if (rwOrder != null)
                        SetColumnValue(strTag, rwOrder, reader.Value);
                    else if (rw != null)
                    {
                        SetColumnValue(strTag, rw, reader.Value);
                    }
                    else
                    {
                        // Set entry Values.
                        SetColumnValue(strTag, rwEntry, reader.Value);
                    }
                    break;

                case (System.Xml.XmlNodeType.EndElement):
                    if (reader.Name == StringResolver.DecodeString(678245264))
                    {
                        Database.GetAccountsTable().AddAccountsRow(rwAccount);
                    }
                    else if (reader.Name == StringResolver.DecodeString(678237933))
                    {
                        Database.GetTransactionsTable().AddEntriesRow(rwEntry);
                    }
                    else if (reader.Name == StringResolver.DecodeString(678237921))
                    {
                        Database.GetPostingsTable().AddSplitEntriesRow(rwSplitEntry);
                        rwSplitEntry = null;
                        // Closing a split sets the parent entry's Type to a fixed value. Closing
                        // the element checked further below sets a different fixed value.
                        rwEntry.Type = StringResolver.DecodeString(678247481);
                    }
                    else if (reader.Name == StringResolver.DecodeString(678237913))
                    {
                        Database.GetLedgerTable().AddOrdersRow(rwOrder);
                        rwOrder = null;
                    }
                    else if (reader.Name == StringResolver.DecodeString(678237938))
                    {
                        Database.GetReportsTable().AddTagsRow(rw);
                        rw = null;
                    }
                    else if (reader.Name == StringResolver.DecodeString(678245997))
                    {
                        rwEntry.Type = StringResolver.DecodeString(678247473);
                    }
                    break;
            }
        }
        return guReturn;
    }

    public static List<Data.OrdersRow> GetDueOrders(Data.AccountsRow account)
    {
        // Recomputes NextInsertAt for every order of the account and keeps those whose next date
        // lies between StartsAt and ValidUntil inclusive. The result is sorted with
        // NextInsertAtComparer.
        List<Data.OrdersRow> results = new List<Data.OrdersRow>();

        foreach (Data.OrdersRow rwOr in account.GetOrdersRows())
        {
            rwOr.CalculateNextInsertAt();
            if (rwOr.NextInsertAt >= rwOr.StartsAt && rwOr.NextInsertAt <= rwOr.ValidUntil)
            {
                results.Add(rwOr);
            }
        }
        results.Sort(new NextInsertAtComparer());
        return results;
    }

    public static void CreateAutoEntries()
    {
        // Each pass creates at most one entry per due auto-add order whose next date is today or
        // earlier. The method calls itself again whenever a pass created any, and stops only after
        // a pass in which none was due.
        bool insert = false;
        foreach (Data.AccountsRow rwAc in Database.GetAccountsTable())
        {
            foreach (Data.OrdersRow rwOr in GetDueOrders(rwAc))
            {
                if (rwOr.AutoAdd)
                {
                    if (rwOr.NextInsertAt.Date <= DateTime.Today)
                    {
                        rwOr.CreateEntry();
                        insert = true;
                    }

                }
            }
        }

        if (insert)
        {
            CreateAutoEntries();
        }
    }

    private static void SetColumnValue(string columnName, DataRow row, string value)
    {
        // Unknown column names are ignored. Dates and decimals are parsed under the invariant
        // culture to match WriteValue, other values are assigned as strings for the DataTable to
        // convert, and a malformed date or number throws to the caller.
        int column = row.Table.Columns.IndexOf(columnName);
        if (column > -1)
        {
            if (row.Table.Columns[column].DataType == typeof(DateTime))
            {
                row[column] = DateTime.Parse(value, DateTimeFormatInfo.InvariantInfo);
            }
            else if (row.Table.Columns[column].DataType == typeof(decimal))
            {
                row[column] = decimal.Parse(value, NumberFormatInfo.InvariantInfo);
            }
            else
            {
                row[column] = value;
            }
        }
    }

    /// <summary>
    /// Find potentical faulty rows and fix
    /// </summary>
    private static void FixFaultyRows()
    {
        Data.EntriesRow rwEn;
        Data.AccountsRow rwAc;
        // For entries with errors, an object or category reference with no matching parent row is
        // cleared, so an entry naming a category that is not loaded ends up with no category.
        // Account errors are only shown, one message box per row.
        if (Database.GetTransactionsTable().HasErrors)
        {
            foreach (DataRow rw in Database.GetTransactionsTable().GetErrors())
            {
                rwEn = (Data.EntriesRow)rw;
                if (!rwEn.IsObjectIDNull() && rwEn.ObjectsRow == null)
                    rwEn.SetObjectIDNull();

                if (!rwEn.IsCategoryIDNull() && rwEn.KategorienRow == null)
                    rwEn.SetCategoryIDNull();
            }
        }

        if (Database.GetAccountsTable().HasErrors)
        {
            foreach (DataRow rw in Database.GetAccountsTable().GetErrors())
            {
                rwAc = (Data.AccountsRow)rw;

                MessageBox.Show(rwAc.RowError);

            }
        }
    }

    /// <summary>
    /// Create Relative Path
    /// </summary>
    /// <param name="fromPath">From path</param>
    /// <param name="toPath">To path</param>
    private static string GetRelativePath(string fromPath, string toPath)
    {
        // Splits both paths on the separator and counts the leading segments that are equal
        // ignoring case. When none match, toPath is returned unchanged, as with paths on different
        // drives.
        string[] arrBP = fromPath.Trim(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar);
        string[] arrFP = toPath.Trim(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar); int intCutAt = 0;

        for (int i = 0; i < Math.Min(arrBP.Length, arrFP.Length); i++)
            if (arrBP[i].ToLowerInvariant().Equals(arrFP[i].ToLowerInvariant()))
                intCutAt = i + 1;
            else
                break;

        if (intCutAt == 0)
            return toPath;

        string strRes = string.Empty;
        // One fixed step string is emitted for each segment of fromPath beyond the shared part.
        // Example: from X\App\Bin to X\Data, one segment is shared, so two step strings are joined
        // by a separator and then \Data is appended.
        for (int i = intCutAt; i < arrBP.Length; i++)
        {
            if (i > intCutAt)
                strRes += Path.DirectorySeparatorChar;

            strRes += StringResolver.DecodeString(678234202);
        }

        // When toPath lies inside fromPath, no steps are produced, and a different fixed string
        // starts the result before the remaining segments.
        if (strRes.Length == 0)
            strRes = StringResolver.DecodeString(678234195);

        for (int i = intCutAt; i < arrFP.Length; i++)
        {
            strRes += Path.DirectorySeparatorChar;
            strRes += arrFP[i];
        }

        return strRes;
    }

    internal static void RaiseStatus(MessageEventArgs args)
    {
        // Does nothing when no handler is subscribed; otherwise the sender is null.
        if (statusChanged != null)
            statusChanged(null, args);
    }
    /// <summary>
    /// Fires the account changed event
    /// </summary>
    internal static void RaiseAccountChanged(bool value)
    {
        // The flag is passed unchanged to listeners inside CacheLoadedEventArgs.
        if (accountChanged != null)
            accountChanged(null, new CacheLoadedEventArgs(value));
    }

    /// <summary>
    /// Save Objects, Categories, Rules, Columns and the account list
    /// </summary>
    internal static void SaveAll()
    {
        // Does not write account files; SaveAccount does that, and only for dirty accounts unless
        // forced. The account list lists only accounts that already have a file name.
        SaveObjects(); // Objects
        SaveCategories(); // Categories
        SaveRules(); // Rules     
        SaveColumns(); // Columns
        SaveAccountList(); // Account list
    }

    internal static decimal ParseAmount(string text)
    {
        // Leaves evaluation of the text to Amounts.Evaluate and converts its result to decimal;
        // exceptions from either step reach the caller.
        return Convert.ToDecimal(Amounts.Evaluate(text));
    }

    internal static decimal ParseAmountForDate(string text, DateTime percentageDateReference)
    {
        // Substitutes the workday count for the reference date's month before evaluating.
        return ParseAmount(ReplaceWorkdayCount(text, percentageDateReference));
    }

    /// <summary>
    /// Replaces the workday variable with the number of workdays in the month
    /// </summary>
    /// <param name="text"></param>
    /// <param name="percentageDateReference"></param>
    internal static string ReplaceWorkdayCount(string text, DateTime percentageDateReference)
    {
     
        // Counts Monday to Friday days in the reference month without regard to holidays, and
        // replaces every occurrence of the placeholder with that number. Example: a 30-day month
        // starting on a Monday has 22 such days, so each placeholder becomes "22".
        if (text.IndexOf(StringResolver.DecodeString(678234219)) > -1)
        {
            int weeks = 0;                
            // Subtracting Day and adding one moves to the 1st: from the 17th, 16 days back.
            percentageDateReference = percentageDateReference.AddDays((percentageDateReference.Day * -1) + 1);
            do
            {
                if (percentageDateReference.DayOfWeek != DayOfWeek.Saturday && percentageDateReference.DayOfWeek != DayOfWeek.Sunday)
                    weeks++;

                // Stepping one day at a time stops when Day wraps to 1, which happens on the first
                // day of the next month.
                percentageDateReference = percentageDateReference.AddDays(1);
            }
            while (percentageDateReference.Day != 1);
            text = text.Replace(StringResolver.DecodeString(678234219), weeks.ToString());
        }
        
        return text;
    }
}
