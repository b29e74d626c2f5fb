/*
 * Shows a bound SplitEntryList in a three-column grid: a category combo, a reference text and a
 * currency amount. SetBoundEntries stores the list and makes it the grid's DataSource, and
 * GetBoundEntries returns that same instance. The constructor runs after the designer setup and
 * sets the binding members. Header cells are painted with a gradient and separator lines, and the
 * Paint handler draws a border around the grid. Bad input in the amount column shows a message box
 * instead of an exception.
 */
using calraFen;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

// Erweitert das DataGridView um einige Funktionen und
// gemeinsame Eigenschaften.
public sealed class EntryGridControl : UserControl
{
	private IContainer components;
	private DataGridView gridView;
	private EntryComboColumn dcKategorie;
	private DataGridViewTextBoxColumn dcSubject;
	private DataGridViewTextBoxColumn dcValue;
	private SplitEntryList subEntries;

	public EntryGridControl()
	{
		InitializeComponent();

		// Without this, binding a list would add an extra column for each of its public properties
		// beside the three designer columns.
		gridView.AutoGenerateColumns = false;
		dcKategorie.ValueMember = StringResolver.DecodeString(678247456);

		dcKategorie.DisplayMember = StringResolver.DecodeString(678245341);
		dcKategorie.DataPropertyName = StringResolver.DecodeString(678246091);
		// This replaces the "Subject" property name set by InitializeComponent, because the
		// constructor runs after it.
		dcSubject.DataPropertyName = StringResolver.DecodeString(678246069);
		dcValue.DataPropertyName = StringResolver.DecodeString(678246100);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}

		base.Dispose(disposing);
	}

	#region Designer-generated code

	// Required method for Designer support - do not modify
	// the contents of this method with the code editor.

	private void InitializeComponent()
	{
		DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
		this.gridView = new System.Windows.Forms.DataGridView();
		this.dcKategorie = new EntryComboColumn();
		this.dcSubject = new System.Windows.Forms.DataGridViewTextBoxColumn();
		this.dcValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
		((System.ComponentModel.ISupportInitialize)(this.gridView)).BeginInit();
		this.SuspendLayout();
		// 
		// gridView
		// 
		this.gridView.AllowUserToResizeRows = false;
		this.gridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
		this.gridView.BackgroundColor = System.Drawing.SystemColors.Window;
		this.gridView.BorderStyle = System.Windows.Forms.BorderStyle.None;
		this.gridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
		this.gridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
        this.dcKategorie,
        this.dcSubject,
        this.dcValue});
		this.gridView.Dock = System.Windows.Forms.DockStyle.Fill;
		this.gridView.Location = new System.Drawing.Point(0, 0);
		this.gridView.MultiSelect = false;
		this.gridView.Name = "gridView";
		this.gridView.RowHeadersWidth = 25;
		this.gridView.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
		this.gridView.Size = new System.Drawing.Size(556, 123);
		this.gridView.TabIndex = 0;
		this.gridView.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.gridView_CellPainting);
		this.gridView.Paint += new System.Windows.Forms.PaintEventHandler(this.gridView_Paint);
		this.gridView.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.gridView_DataError);
		// 
		// dcKategorie
		// 
		this.dcKategorie.DisplayStyleForCurrentCellOnly = true;
		this.dcKategorie.FillWeight = 80F;
		this.dcKategorie.HeaderText = "Category";
		this.dcKategorie.Name = "dcKategorie";
		this.dcKategorie.Resizable = System.Windows.Forms.DataGridViewTriState.True;
		// 
		// dcSubject
		// 
		this.dcSubject.DataPropertyName = "Subject";
		this.dcSubject.HeaderText = "Reference";
		this.dcSubject.Name = "dcSubject";
		// 
		// dcValue
		// 
		dataGridViewCellStyle2.Format = "c";
		dataGridViewCellStyle2.NullValue = "0,00 €";
		this.dcValue.DefaultCellStyle = dataGridViewCellStyle2;
		this.dcValue.FillWeight = 40F;
		this.dcValue.HeaderText = "Amount";
		this.dcValue.Name = "dcValue";
		// 
		// GridView
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.Controls.Add(this.gridView);
		this.Name = "GridView";
		this.Size = new System.Drawing.Size(556, 123);
		((System.ComponentModel.ISupportInitialize)(this.gridView)).EndInit();
		this.ResumeLayout(false);

	}

	#endregion

	// Liefert die gebundenen Teilbuchungen
	public SplitEntryList GetBoundEntries()
	{
		return subEntries;
	}

	// Bindet die Teilbuchungen an das Grid
	public void SetBoundEntries(SplitEntryList entries)
	{
		subEntries = entries;
		// The field is set first so GetBoundEntries returns exactly the list the grid edits.
		gridView.DataSource = subEntries;
	}

	// Wird verwendet um das standartmäßige Rendering des Gridviews
	// zu unterbinden
	private void gridView_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
	{

		// Only header cells are handled here: column headers (row -1), row headers (column -1) and
		// the corner cell (both -1). Data cells keep the default painting.
		if (e.RowIndex == -1 || e.ColumnIndex == -1)
		{
			e.Graphics.FillRectangle(new LinearGradientBrush(
				e.CellBounds, Color.White, Theme.colorTable.GetHeaderBackColor(), LinearGradientMode.Vertical), e.CellBounds);
			// Horizontale Trennlinie nach dem Header
			if (e.RowIndex == -1)
				e.Graphics.DrawLine(new Pen(new SolidBrush(Theme.colorTable.OverflowButtonGradientEnd)), 0, e.CellBounds.Height - 1, this.Width, e.CellBounds.Height - 1);

			// Every column header except the last gets a right separator, inset 4 pixels at top
			// and bottom. Row headers instead get a bottom line and a right line.
			if (e.ColumnIndex < gridView.Columns.Count - 1 && e.ColumnIndex > -1)
				// Spaltentrennlinien nach dem Header
				e.Graphics.DrawLine(new Pen(new SolidBrush(Theme.colorTable.OverflowButtonGradientEnd)),
					e.CellBounds.Right - 1, 4, e.CellBounds.Right - 1, e.CellBounds.Bottom - 4);
			else if (e.RowIndex > -1)
			{
				// Zeilentrennlinie nach den Eintragsfeldern
				e.Graphics.DrawLine(new Pen(new SolidBrush(Theme.colorTable.OverflowButtonGradientEnd)),
					e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right, e.CellBounds.Bottom - 1);
				// Spaltentrennlinie nach dem Betrag
				e.Graphics.DrawLine(new Pen(new SolidBrush(Theme.colorTable.OverflowButtonGradientEnd)),
					e.CellBounds.Right - 1, 0, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
			}

			// Zeichnen der Zelle von uns.
			e.PaintContent(e.CellBounds);

			// Wir sind nun fertig
			e.Handled = true;
		}
	}

	// Abschließendes Zeichnen des Gitters
	private void gridView_Paint(object sender, PaintEventArgs e)
	{
		// Kasten um das GridView
		e.Graphics.DrawRectangle(new Pen(new SolidBrush(Theme.colorTable.OverflowButtonGradientEnd)), gridView.ClientRectangle.X, gridView.ClientRectangle.Y, gridView.ClientRectangle.Width - 1, gridView.ClientRectangle.Height - 1);
	}

	// Setzt die Einträge der Kategoriespalte zurück.
	public void ClearCategories()
	{
		// The category column's item list is rebuilt by the shared combo box helper.
		CategoryComboBox.ResetCategoryItems(dcKategorie.Items);
	}

	// Meldet ungültige Eingaben in der Betragsspalte.
	private void gridView_DataError(object sender, DataGridViewDataErrorEventArgs e)
	{
		// Errors in other columns are left to the grid's default handling.
		if (e.ColumnIndex == dcValue.Index)
		{
			MessageBox.Show(ResourceStrings2.LocalizedText238(), ResourceStrings2.LocalizedText246(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			// After the warning, the exception is not rethrown from the grid.
			e.ThrowException = false;
		}

	}

}
