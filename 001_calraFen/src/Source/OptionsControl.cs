/*
 * An options page for a WinForms application. LoadSettings copies flags from AppData.Settings into
 * checkboxes and shows the data folder. It also fills a checked list with the balances table's
 * columns in display order, each checked when the column is visible. The up and down buttons swap
 * the selected column with its neighbour, keeping both check states. ApplySettings(true) writes
 * everything back. It requires at least one checked column, moves the data folder if the path
 * changed, then stores each column's visibility and order and saves the settings.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.IO;
using static calraFen.Data;

public sealed class OptionsControl : UserControl
{
    private System.Windows.Forms.CheckBox cbGroupByList;
    private System.Windows.Forms.CheckBox cbIgnoreSign;
    private System.Windows.Forms.CheckedListBox m_lbItems;
    private System.Windows.Forms.Button btDown;
    private System.Windows.Forms.Button btUp;
    private System.Windows.Forms.Label label12;
    private System.ComponentModel.Container components;
    private CollapsiblePanel2 collapsiblePanel2;
    private CollapsiblePanel2 collapsiblePanel1;
    private System.Windows.Forms.TextBox backupPath;
    private System.Windows.Forms.Button bBrowse;
    private System.Windows.Forms.Label label16;
    private System.Windows.Forms.Label label17;
    private System.Windows.Forms.CheckBox cbUpdateInfo;
    private System.Windows.Forms.CheckBox cbAlternatingRowColor;
    private System.Windows.Forms.CheckBox cbChangeByCategory;

    public OptionsControl()
    {
        InitializeComponent();

    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
    #region Windows Form Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsControl));
        this.cbGroupByList = new System.Windows.Forms.CheckBox();
        this.cbIgnoreSign = new System.Windows.Forms.CheckBox();
        this.label12 = new System.Windows.Forms.Label();
        this.btDown = new System.Windows.Forms.Button();
        this.btUp = new System.Windows.Forms.Button();
        this.m_lbItems = new System.Windows.Forms.CheckedListBox();
        this.backupPath = new System.Windows.Forms.TextBox();
        this.bBrowse = new System.Windows.Forms.Button();
        this.label16 = new System.Windows.Forms.Label();
        this.label17 = new System.Windows.Forms.Label();
        this.cbUpdateInfo = new System.Windows.Forms.CheckBox();
        this.cbAlternatingRowColor = new System.Windows.Forms.CheckBox();
        this.cbChangeByCategory = new System.Windows.Forms.CheckBox();
        this.collapsiblePanel1 = new CollapsiblePanel2();
        this.collapsiblePanel2 = new CollapsiblePanel2();
        this.SuspendLayout();
        // 
        // cbGroupByList
        // 
        resources.ApplyResources(this.cbGroupByList, StringResolver.DecodeString(678255448));
        this.cbGroupByList.Name = StringResolver.DecodeString(678255448);
        this.cbGroupByList.Tag = string.Empty;
        // 
        // cbIgnoreSign
        // 
        resources.ApplyResources(this.cbIgnoreSign, StringResolver.DecodeString(678255467));
        this.cbIgnoreSign.Name = StringResolver.DecodeString(678255467);
        this.cbIgnoreSign.Tag = StringResolver.DecodeString(678255478);
        // 
        // label12
        // 
        resources.ApplyResources(this.label12, StringResolver.DecodeString(678238249));
        this.label12.Name = StringResolver.DecodeString(678238249);
        // 
        // btDown
        // 
        resources.ApplyResources(this.btDown, StringResolver.DecodeString(678255235));
        this.btDown.Name = StringResolver.DecodeString(678255235);
        this.btDown.Click += new System.EventHandler(this.btDown_Click);
        // 
        // btUp
        // 
        resources.ApplyResources(this.btUp, StringResolver.DecodeString(678255249));
        this.btUp.Name = StringResolver.DecodeString(678255249);
        this.btUp.Click += new System.EventHandler(this.btTop_Click);
        // 
        // m_lbItems
        // 
        this.m_lbItems.CheckOnClick = true;
        resources.ApplyResources(this.m_lbItems, StringResolver.DecodeString(678255269));
        this.m_lbItems.Name = StringResolver.DecodeString(678255269);
        this.m_lbItems.SelectedIndexChanged += new System.EventHandler(this.m_lbItems_SelectedIndexChanged);
        // 
        // backupPath
        // 
        this.backupPath.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
        this.backupPath.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
        resources.ApplyResources(this.backupPath, StringResolver.DecodeString(678239732));
        this.backupPath.Name = StringResolver.DecodeString(678239732);
        // 
        // bBrowse
        // 
        resources.ApplyResources(this.bBrowse, StringResolver.DecodeString(678255287));
        this.bBrowse.Name = StringResolver.DecodeString(678255287);
        this.bBrowse.UseVisualStyleBackColor = true;
        // 
        // label16
        // 
        resources.ApplyResources(this.label16, StringResolver.DecodeString(678239188));
        this.label16.Name = StringResolver.DecodeString(678239188);
        // 
        // label17
        // 
        resources.ApplyResources(this.label17, StringResolver.DecodeString(678255301));
        this.label17.Name = StringResolver.DecodeString(678255301);
        // 
        // cbUpdateInfo
        // 
        resources.ApplyResources(this.cbUpdateInfo, StringResolver.DecodeString(678255319));
        this.cbUpdateInfo.Name = StringResolver.DecodeString(678255319);
        this.cbUpdateInfo.UseVisualStyleBackColor = true;
        // 
        // cbAlternatingRowColor
        // 
        resources.ApplyResources(this.cbAlternatingRowColor, StringResolver.DecodeString(678255358));
        this.cbAlternatingRowColor.Name = StringResolver.DecodeString(678255358);
        this.cbAlternatingRowColor.UseVisualStyleBackColor = true;
        // 
        // cbChangeByCategory
        // 
        resources.ApplyResources(this.cbChangeByCategory, StringResolver.DecodeString(678255109));
        this.cbChangeByCategory.Name = StringResolver.DecodeString(678255109);
        this.cbChangeByCategory.Tag = StringResolver.DecodeString(678255150);
        // 
        // collapsiblePanel1
        // 
        resources.ApplyResources(this.collapsiblePanel1, StringResolver.DecodeString(678235621));
        this.collapsiblePanel1.SetExpandable(false);
        this.collapsiblePanel1.Name = StringResolver.DecodeString(678235621);
        // 
        // collapsiblePanel2
        // 
        resources.ApplyResources(this.collapsiblePanel2, StringResolver.DecodeString(678239437));
        this.collapsiblePanel2.SetExpandable(false);
        this.collapsiblePanel2.Name = StringResolver.DecodeString(678239437);
        // 
        // OptionsControl
        // 
        this.Controls.Add(this.cbChangeByCategory);
        this.Controls.Add(this.cbAlternatingRowColor);
        this.Controls.Add(this.cbUpdateInfo);
        this.Controls.Add(this.label17);
        this.Controls.Add(this.label16);
        this.Controls.Add(this.bBrowse);
        this.Controls.Add(this.backupPath);
        this.Controls.Add(this.collapsiblePanel1);
        this.Controls.Add(this.cbIgnoreSign);
        this.Controls.Add(this.label12);
        this.Controls.Add(this.collapsiblePanel2);
        this.Controls.Add(this.btDown);
        this.Controls.Add(this.btUp);
        this.Controls.Add(this.cbGroupByList);
        this.Controls.Add(this.m_lbItems);
        this.Name = StringResolver.DecodeString(678255156);
        resources.ApplyResources(this, StringResolver.DecodeString(678239485));
        this.ResumeLayout(false);
        this.PerformLayout();

    }
    #endregion  Windows Form Designer generated code

    #region Functions
    /// <summary>
    /// Probes write access by deleting the probe file if it exists or else creating and closing it.
    /// Any exception makes the result false.
    /// </summary>
    private static bool CheckPathAccessibility(string path, System.Security.Principal.WindowsIdentity identity)
    {
        try
        {
            string FilePath = Path.Combine(path, StringResolver.DecodeString(678255175));
            if (File.Exists(FilePath)) File.Delete(FilePath);
            else File.Create(FilePath).Dispose();
            return true;
        }
        catch
        {
        }
        return false;
    }


    internal void LoadSettings()
    {
        LoadColumnNamesIntoChecklistBox();
        backupPath.Text = AppData.GetDataFolder();
        // The probe runs against Application.StartupPath. When it fails, the path box becomes
        // read-only and label17 is shown.
        backupPath.ReadOnly = !CheckPathAccessibility(Application.StartupPath, null);
        label17.Visible = backupPath.ReadOnly;
    }


    private void LoadColumnNamesIntoChecklistBox()
    {
        // In the designer this returns early, so AppData is not touched.
        if (DesignMode) return;

        cbGroupByList.Checked = AppData.Settings.ListGrouping;
        cbIgnoreSign.Checked = AppData.Settings.SplitInput;
        cbChangeByCategory.Checked = AppData.Settings.ChangeByCategory;
        cbUpdateInfo.Checked = AppData.Settings.UpdateInfo;
        cbAlternatingRowColor.Checked = AppData.Settings.UseAlternatingRowColor;

        // An empty filter with a sort on the display order column lists every column in its stored
        // order.
        foreach (ColumnsRow cr in AppData.Database.GetBalancesTable().Select(string.Empty, AppData.Database.GetBalancesTable().GetDisplayOrderColumn().ColumnName))
        {
            // Each item keeps the column's display text and its name; WriteConfiguration uses the
            // name to find the row again.
            m_lbItems.Items.Add(new NamedValue<string>(cr.Text, cr.Name), cr.Visible);
        }
        // With nothing selected (SelectedIndex -1), both move buttons end up disabled.
        UpdateButtons();
    }

    /// <summary>
    /// Writes the information entered to the settings.
    /// </summary>
    /// <returns></returns>
    private bool WriteConfiguration()
    {


        // Saving is refused, with a warning, unless at least one column is checked.
        if (m_lbItems.CheckedItems.Count == 0) //something has to be selected
        {
            MessageDialogs.ShowWarning(ResourceStrings2.LocalizedText224(), ResourceStrings2.LocalizedText245());
            return false;
        }

        try
        {
            // The paths are compared as full, lowercased paths, so a difference in case alone does
            // not move the data folder. A SaveAll failure is only reported and saving continues.
            // Any other exception here, for example from an invalid path, reports an error and
            // returns false.
            if (Path.GetFullPath(backupPath.Text).ToLowerInvariant() != Path.GetFullPath(AppData.GetDataFolder()).ToLowerInvariant())
            {
                AppData.TrySetDataFolder(backupPath.Text, true);
                try
                {
                    AppData.SaveAll();
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ResourceStrings2.LocalizedText073() + StringResolver.DecodeString(678237748) + ex.ToString(), ResourceStrings2.LocalizedText063(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        catch
        {
            System.Windows.Forms.MessageBox.Show(ResourceStrings2.LocalizedText092(), ResourceStrings2.LocalizedText063(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }

        ColumnsRow cr;
        int count = 0;

        //Write all the checkbox information to the column rows.
        foreach (NamedValue<string> kp in m_lbItems.Items)
        {
            // The row is found by the name stored in the item's value.
            cr = AppData.Database.GetBalancesTable().FindByName(kp.GetValue());
            //save order stuff
            cr.Visible = !(m_lbItems.CheckedItems.IndexOf(kp) == -1);
            // DisplayOrder becomes the item's 0-based position in the list as the user arranged
            // it.
            cr.DisplayOrder = count;
            count++;
        }
        AppData.Settings.ListGrouping = cbGroupByList.Checked;
        AppData.Settings.SplitInput = cbIgnoreSign.Checked;
        AppData.Settings.ChangeByCategory = cbChangeByCategory.Checked;
        AppData.Settings.UpdateInfo = cbUpdateInfo.Checked;
        AppData.Settings.UseAlternatingRowColor = cbAlternatingRowColor.Checked;
        // Settings are saved only after every column row has been updated.
        AppData.SaveSettings();
        return true;
    }
    /// <summary>
    /// The result is false only when Save is true and writing fails; with Save false nothing is
    /// written and the result is true.
    /// </summary>
    public bool ApplySettings(bool Save)
    {
        if (Save)
        {
            if (!WriteConfiguration()) return false;
        }
        return true;
    }
    #endregion Functions

    #region Event Handlers
    /// <summary>
    /// listbox stuff: diese methode tut das ausgewählte element ändern
    /// </summary>
    private void btTop_Click(object sender, System.EventArgs e)
    {
        // This needs SelectedIndex of at least 1, which UpdateButtons ensures by enabling btUp
        // only then. Both check states are read before the swap and reapplied at the new
        // positions, so each column keeps its visibility.
        object o = m_lbItems.Items[m_lbItems.SelectedIndex - 1];
        object oo = m_lbItems.Items[m_lbItems.SelectedIndex];
        bool overOld = m_lbItems.CheckedItems.IndexOf(o) > -1;

        bool thisOld = m_lbItems.CheckedItems.IndexOf(oo) > -1;
        //von oben nach unten tauschen

        m_lbItems.Items[m_lbItems.SelectedIndex - 1] = oo;
        m_lbItems.SetItemChecked(m_lbItems.SelectedIndex - 1, thisOld);
        m_lbItems.Items[m_lbItems.SelectedIndex] = o;
        m_lbItems.SetItemChecked(m_lbItems.SelectedIndex, overOld);
        // The selection follows the moved item. SelectedIndexChanged then also calls
        // UpdateButtons.
        m_lbItems.SelectedIndex--;
        UpdateButtons();
    }

    /// <summary>
    /// listbox stuff: diese methode tut das ausgewählte element ändern
    /// </summary>
    private void btDown_Click(object sender, System.EventArgs e)
    {
        // This needs a selection above the last item, which the enabled state of btDown ensures.
        object o = m_lbItems.Items[m_lbItems.SelectedIndex];
        object oo = m_lbItems.Items[m_lbItems.SelectedIndex + 1];
        bool thisOld = m_lbItems.CheckedItems.IndexOf(o) > -1;

        bool underOld = m_lbItems.CheckedItems.IndexOf(oo) > -1;
        //von oben nach unten tauschen

        m_lbItems.Items[m_lbItems.SelectedIndex + 1] = o;
        m_lbItems.SetItemChecked(m_lbItems.SelectedIndex + 1, thisOld);

        m_lbItems.Items[m_lbItems.SelectedIndex] = oo;
        m_lbItems.SetItemChecked(m_lbItems.SelectedIndex, underOld);
        m_lbItems.SelectedIndex++;
        UpdateButtons();

    }

    private void UpdateButtons()
    {
        // In a list of 5, index 0 allows only down, index 4 allows only up, and -1 allows neither.
        this.btUp.Enabled = m_lbItems.SelectedIndex > 0; //kann nur hochgeschoben werden, wenn über einem nicht die letzte position ist
        this.btDown.Enabled = m_lbItems.SelectedIndex < m_lbItems.Items.Count - 1 && m_lbItems.SelectedIndex > -1; //kann nur runtergeschoben werden, wenn es nicht an der letzten position ist
    }
    private void m_lbItems_SelectedIndexChanged(object sender, System.EventArgs e)
    {
        UpdateButtons();
    }
    #endregion


}
