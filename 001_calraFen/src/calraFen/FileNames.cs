using System.Collections.Generic;
using System.IO;

/// <summary>
/// Names of the files in the data folder
/// </summary>
internal sealed class FileNames
{
    /// <summary>categories</summary>
    internal string categories = "Categories.xml";
    /// <summary>objects</summary>
    internal string objects = "Objects.xml";
    /// <summary>rules</summary>
    internal string rules = "Rules.xml";
    /// <summary>account list</summary>
    internal string accounts = "Accounts.txt";
    /// <summary>location marker next to the program</summary>
    internal string location = "calraFen.location";
    /// <summary>default data folder in the application data folder</summary>
    internal string defaultFolder = "calraFen";
    /// <summary>list columns</summary>
    internal string columns = "Columns.xml";
    /// <summary>settings</summary>
    internal string settings = "Settings.xml";
    /// <summary>backup list</summary>
    internal string backups = "Backup.txt";

    /// <summary>
    /// Matching is case-sensitive: "sum" is not treated as computed.
    /// </summary>
    private static readonly List<string> computed = new List<string>(new string[] { "Filename", "Sum", "CategoryName", "ObjectName", "Debit", "Credit", "ObjectUsage" });

    /// <summary>
    /// Whether the column is computed or kept in memory only and so not written to a file
    /// </summary>
    internal bool IsComputed(string columnName)
    {
        return computed.Contains(columnName);
    }
}

/// <summary>
/// List of backup copies (one file name a line)
/// </summary>
internal sealed class BackupFiles : List<string>
{
    /// <summary>
    /// Load the list
    /// </summary>
    internal void Load(string path)
    {
        Clear();
        // The list is cleared first, so a missing file gives an empty list and not the previous
        // entries.
        if (File.Exists(path))
            AddRange(File.ReadAllLines(path));
    }

    /// <summary>
    /// Save the list
    /// </summary>
    internal void Save(string path)
    {
        // This overwrites the file, or creates it. Empty lines read by Load are written back as
        // entries.
        File.WriteAllLines(path, ToArray());
    }
}

/// <summary>
/// Base of the settings items
/// </summary>
public abstract class SettingsBase
{
}

/// <summary>
/// Program settings (saved with the XmlSerializer)
/// </summary>
public sealed class calraFenSettings : valmeLix.bralevoSettings<calraFenSettings>
{
    /// <summary>
    /// XmlSerializer writes public fields. A field missing from the file stays false.
    /// </summary>
    public bool ChangeByCategory;
    public bool ListGrouping;
    public bool SplitInput;
    public bool UpdateInfo;
    public bool UseAlternatingRowColor;
}
