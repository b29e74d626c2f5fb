/*
 * List view item that shows a LinkLabel's text with the link area underlined in the link colour.
 * EnableOwnerDraw makes the list owner-drawn and hands only these items to Draw; other items and
 * all column headers use default drawing. Draw fills the row, draws an optional check box, then
 * draws the text in three parts (before, inside and after the link area), moving right by each
 * part's measured width.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Listeneintrag, der den Text eines LinkLabels zeigt, den Link-Bereich unterstrichen in Linkfarbe
/// </summary>
public sealed class LinkListViewItem : ListViewItem
{
	private readonly LinkLabel link;

	/// <summary>
	/// The base text is set once; Draw reads link.Text on every paint, so later changes to the
	/// label show up.
	/// </summary>
	public LinkListViewItem(LinkLabel linkLabel) : base(linkLabel.Text)
	{
		link = linkLabel;
	}

	/// <summary>
	/// Schaltet das Zeichnen der Links in einer Liste ein
	/// </summary>
	public static void EnableOwnerDraw(ListView list)
	{
		list.OwnerDraw = true;
		list.DrawColumnHeader += (sender, e) => e.DrawDefault = true;
		// Subitems of link items are not drawn at all; Draw fills and paints the whole row bounds
		// itself.
		list.DrawSubItem += (sender, e) => e.DrawDefault = !(e.Item is LinkListViewItem);
		list.DrawItem += (sender, e) =>
		{
			LinkListViewItem item = e.Item as LinkListViewItem;
			if (item == null)
			{
				e.DrawDefault = true;
				return;
			}
			item.Draw(e);
		};
	}

	private int TextLeft(ListView list)
	{
		// The 18-pixel offset leaves room for the 13-pixel check box drawn at X + 2.
		return Bounds.X + (list.CheckBoxes ? 18 : 2);
	}

	private void Draw(DrawListViewItemEventArgs e)
	{
		ListView list = ListView;
		Rectangle bounds = e.Bounds;
		e.Graphics.FillRectangle(Selected ? SystemBrushes.Highlight : SystemBrushes.Window, bounds);
		if (list.CheckBoxes)
			CheckBoxRenderer.DrawCheckBox(e.Graphics, new Point(bounds.X + 2, bounds.Y + (bounds.Height - 13) / 2), Checked ? System.Windows.Forms.VisualStyles.CheckBoxState.CheckedNormal : System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedNormal);
		string text = link.Text;
		LinkArea area = link.LinkArea;
		// Clamps the link area into the text: with 10 characters, Start 7 and Length 5 give start
		// 7 and length 3; Start 12 gives start 10 and length 0.
		int start = Math.Max(0, Math.Min(area.Start, text.Length));
		int length = Math.Max(0, Math.Min(area.Length, text.Length - start));
		Color textColor = Selected ? SystemColors.HighlightText : SystemColors.WindowText;
		StringFormat format = (StringFormat)StringFormat.GenericTypographic.Clone();
		// Trailing spaces are counted when measuring, so the three parts join without gaps or
		// overlaps.
		format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
		format.LineAlignment = StringAlignment.Center;
		float x = TextLeft(list);
		string[] parts = { text.Substring(0, start), text.Substring(start, length), text.Substring(start + length) };
		for (int i = 0; i < parts.Length; i++)
		{
			if (parts[i].Length == 0)
				continue;
			// The link part is underlined even when selected; only its colour changes to the
			// highlight text colour.
			using (Font font = i == 1 ? new Font(list.Font, FontStyle.Underline) : (Font)list.Font.Clone())
			using (Brush brush = new SolidBrush(i == 1 && !Selected ? link.LinkColor : textColor))
			{
				e.Graphics.DrawString(parts[i], font, brush, new RectangleF(x, bounds.Y, bounds.Right - x, bounds.Height), format);
				// Advances x by the measured width so the next part starts where this one ends.
				x += e.Graphics.MeasureString(parts[i], font, PointF.Empty, format).Width;
			}
		}
		if (Focused)
			ControlPaint.DrawFocusRectangle(e.Graphics, bounds);
	}
}
