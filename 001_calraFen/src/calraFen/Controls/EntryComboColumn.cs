using System.Windows.Forms;

/// <summary>
/// Kategoriespalte der Teilbuchungen: Zellen mit der Kategorienauswahl
/// </summary>
public sealed class EntryComboColumn : DataGridViewComboBoxColumn
{
	public EntryComboColumn()
	{
		CellTemplate = new calraFen.CategoryComboCell();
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
