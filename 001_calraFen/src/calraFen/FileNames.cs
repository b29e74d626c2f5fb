using System.Collections.Generic;
using System.IO;

/// <summary>
/// Names of the files in the data folder
/// </summary>
internal sealed class FileNames
{
    /// <summary>categories</summary>
    internal string zp = "Categories.xml";
    /// <summary>objects</summary>
    internal string zq = "Objects.xml";
    /// <summary>rules</summary>
    internal string zr = "Rules.xml";
    /// <summary>account list</summary>
    internal string zs = "Accounts.txt";
    /// <summary>location marker next to the program</summary>
    internal string zt = "calraFen.location";
    /// <summary>default data folder in the application data folder</summary>
    internal string zu = "calraFen";
    /// <summary>list columns</summary>
    internal string zv = "Columns.xml";
    /// <summary>settings</summary>
    internal string zw = "Settings.xml";
    /// <summary>backup list</summary>
    internal string zx = "Backup.txt";

    private static readonly List<string> computed = new List<string>(new string[] { "Filename", "Sum", "CategoryName", "ObjectName", "Debit", "Credit", "ObjectUsage" });

    /// <summary>
    /// Whether the column is computed or kept in memory only and so not written to a file
    /// </summary>
    internal bool zz(string columnName)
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
    internal void yx(string path)
    {
        Clear();
        if (File.Exists(path))
            AddRange(File.ReadAllLines(path));
    }

    /// <summary>
    /// Save the list
    /// </summary>
    internal void yw(string path)
    {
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
    public bool ChangeByCategory;
    public bool ListGrouping;
    public bool SplitInput;
    public bool UpdateInfo;
    public bool UseAlternatingRowColor;
}
