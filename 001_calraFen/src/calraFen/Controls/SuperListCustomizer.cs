using System.Drawing;
using BinaryComponents.SuperList;
using BinaryComponents.SuperList.Sections;
using calraFen;

/// <summary>
/// Passt eine Eintragsliste an die Einstellungen an: abwechselnde Zeilenfarbe, Farbspalte
/// </summary>
public sealed class SuperListCustomizer
{
	private readonly ListControl list;

	public SuperListCustomizer(ListControl listControl)
	{
		list = listControl;
		list.AlternatingRowColor = AppData.Settings.UseAlternatingRowColor ? Theme.colorTable.ToolStripGradientBegin : Color.Empty;
		list.IndentColor = Theme.colorTable.GetHeaderBackColor();
	}

	/// <summary>
	/// Zelle, die vor dem Text ein Farbfeld in der Farbe des Eintrags zeigt
	/// </summary>
	public sealed class ColoredCellSection : CellSection
	{
		public override void Paint(Graphics g, Rectangle bounds, Column column, object item, Font font, Color foreColor)
		{
			Color color = column.ColumnItemBackgroundColorAccessor == null ? Color.Empty : column.ColumnItemBackgroundColorAccessor(item);
			if (!color.IsEmpty && color.A > 0)
			{
				Rectangle box = new Rectangle(bounds.X + 3, bounds.Y + (bounds.Height - 10) / 2, 10, 10);
				using (Brush brush = new SolidBrush(color))
					g.FillRectangle(brush, box);
				g.DrawRectangle(Pens.DimGray, box);
				bounds = new Rectangle(bounds.X + 14, bounds.Y, bounds.Width - 14, bounds.Height);
			}
			base.Paint(g, bounds, column, item, font, foreColor);
		}
	}
}
