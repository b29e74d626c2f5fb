using System;
using System.Windows.Forms;
using calraFen;

/// <summary>
/// Kategoriespalte der Teilbuchungen: Zellen mit der Kategorienauswahl; zeigt zur Kategorie-ID den Namen
/// und liest aus dem gewählten Namen die ID zurück
/// </summary>
public sealed class EntryComboColumn : DataGridViewComboBoxColumn
{
	private DataGridView grid;

	public EntryComboColumn()
	{
		CellTemplate = new calraFen.CategoryComboCell();
	}

	protected override void OnDataGridViewChanged()
	{
		base.OnDataGridViewChanged();
		if (grid != null)
		{
			grid.CellFormatting -= OnCellFormatting;
			grid.CellParsing -= OnCellParsing;
		}
		grid = DataGridView;
		if (grid != null)
		{
			grid.CellFormatting += OnCellFormatting;
			grid.CellParsing += OnCellParsing;
		}
	}

	private void OnCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
	{
		if (e.ColumnIndex != Index || !(e.Value is Guid))
			return;
		foreach (bralevoComboBoxItem item in Items)
		{
			if (item.ID == (Guid)e.Value)
			{
				e.Value = item.Name;
				e.FormattingApplied = true;
				return;
			}
		}
	}

	private void OnCellParsing(object sender, DataGridViewCellParsingEventArgs e)
	{
		if (e.ColumnIndex != Index || !(e.Value is string))
			return;
		foreach (bralevoComboBoxItem item in Items)
		{
			if (item.Name == (string)e.Value || item.ID.ToString() == (string)e.Value)
			{
				e.Value = item.ID;
				e.ParsingApplied = true;
				return;
			}
		}
		if (((string)e.Value).Length == 0)
		{
			e.Value = null;
			e.ParsingApplied = true;
		}
	}
}

namespace calraFen
{
	/// <summary>
	/// Auswahlfeld beim Bearbeiten einer Kategoriezelle: zeichnet die Kategorien wie die CategoryComboBox
	/// </summary>
	public sealed class DataGridViewCategoryComboEditingControl : DataGridViewComboBoxEditingControl
	{
		public DataGridViewCategoryComboEditingControl()
		{
			DrawMode = DrawMode.OwnerDrawFixed;
		}

		/// <summary>
		/// Übergibt die ID der gewählten Kategorie: Monos Zelle liest den Wert nur über den Typkonverter zurück
		/// </summary>
		public override object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
		{
			bralevoComboBoxItem item = SelectedItem as bralevoComboBoxItem;
			return item != null ? item.ID.ToString() : base.GetEditingControlFormattedValue(context);
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			if (e.Index >= 0)
				CategoryComboBox.PaintItem(e, Items[e.Index], Font, BackColor);
			else
				e.DrawBackground();
			base.OnDrawItem(e);
		}
	}
}
