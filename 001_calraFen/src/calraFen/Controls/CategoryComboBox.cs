using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using calraFen;

/// <summary>
/// Auswahlliste der Kategorien: Hauptkategorien mit ihren Unterkategorien darunter (eingerückt),
/// Einnahmen grün, Ausgaben rot
/// </summary>
public sealed class CategoryComboBox : ComboBox
{
	private const int Indent = 12;

	public CategoryComboBox()
	{
	}

	/// <summary>
	/// Der Kategorienbaum in Anzeigereihenfolge: jede Kategorie gefolgt von ihren Unterkategorien, je Ebene nach Namen sortiert
	/// </summary>
	private static List<bralevoComboBoxItem> GetCategoryItems(bool mainOnly)
	{
		List<bralevoComboBoxItem> items = new List<bralevoComboBoxItem>();
		List<Data.CategoriesRow> rows = new List<Data.CategoriesRow>();
		foreach (Data.CategoriesRow row in AppData.Database.GetEntriesTable())
		{
			if (row.RowState != System.Data.DataRowState.Deleted)
				rows.Add(row);
		}
		rows.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase));
		AddChildren(items, rows, null, 0, mainOnly);
		return items;
	}

	private static void AddChildren(List<bralevoComboBoxItem> items, List<Data.CategoriesRow> rows, Data.CategoriesRow parent, int depth, bool mainOnly)
	{
		foreach (Data.CategoriesRow row in rows)
		{
			bool isChild = parent == null ? (row.IsParentIDNull() || rows.Find(p => p.ID == row.ParentID) == null) : (!row.IsParentIDNull() && row.ParentID == parent.ID);
			if (!isChild)
				continue;
			items.Add(new bralevoComboBoxItem(row.Income ? bralevoComboBoxItem.ItemStatus.Einnahme : bralevoComboBoxItem.ItemStatus.Ausgabe, row.ID, row.Name, depth > 0));
			if (!mainOnly)
				AddChildren(items, rows, row, depth + 1, false);
		}
	}

	/// <summary>
	/// Füllt eine Auswahlliste mit allen Kategorien
	/// </summary>
	public static void FillItems(ComboBox.ObjectCollection items)
	{
		FillCategoryItems(items, false, false);
	}

	public static void FillCategories(ComboBox.ObjectCollection items)
	{
		FillCategoryItems(items, false, false);
	}

	/// <summary>
	/// Füllt eine Auswahlliste neu
	/// </summary>
	/// <param name="items">die Liste</param>
	/// <param name="mainOnly">nur Hauptkategorien (mögliche übergeordnete Kategorien)</param>
	/// <param name="withEmpty">vorn einen leeren Eintrag für "keine Kategorie"</param>
	public static void FillCategoryItems(ComboBox.ObjectCollection items, bool mainOnly, bool withEmpty)
	{
		items.Clear();
		if (withEmpty)
			items.Add(new bralevoComboBoxItem(bralevoComboBoxItem.ItemStatus.undefiniert, Guid.Empty, string.Empty, false));
		foreach (bralevoComboBoxItem item in GetCategoryItems(mainOnly))
			items.Add(item);
	}

	public static void AddCategoryItems(ListBox.ObjectCollection items)
	{
		foreach (bralevoComboBoxItem item in GetCategoryItems(false))
			items.Add(item);
	}

	public static void ResetCategoryItems(DataGridViewComboBoxCell.ObjectCollection items)
	{
		items.Clear();
		foreach (bralevoComboBoxItem item in GetCategoryItems(false))
			items.Add(item);
	}

	/// <summary>
	/// Zeichnet einen Eintrag einer Kategorienliste
	/// </summary>
	public static void DrawCategoryItem(ListBox box, DrawItemEventArgs e)
	{
		if (e.Index >= 0)
			PaintItem(e, box.Items[e.Index], box.Font, box.BackColor);
	}

	internal static void PaintItem(DrawItemEventArgs e, object entry, Font font, Color backColor)
	{
		bool selected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
		using (Brush back = new SolidBrush(selected ? SystemColors.Highlight : backColor))
			e.Graphics.FillRectangle(back, e.Bounds);
		bralevoComboBoxItem item = entry as bralevoComboBoxItem;
		string text = entry == null ? string.Empty : entry.ToString();
		Color color = selected ? SystemColors.HighlightText : (item == null ? SystemColors.WindowText : item.Color);
		int left = e.Bounds.X + 2 + (item != null && item.IsSubItem ? Indent : 0);
		// ohne Einrückung im Eingabefeld der geschlossenen Liste
		if ((e.State & DrawItemState.ComboBoxEdit) == DrawItemState.ComboBoxEdit)
			left = e.Bounds.X + 2;
		TextRenderer.DrawText(e.Graphics, text, font, new Rectangle(left, e.Bounds.Y, e.Bounds.Right - left, e.Bounds.Height), color, TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis);
		if ((e.State & DrawItemState.Focus) == DrawItemState.Focus)
			e.DrawFocusRectangle();
	}

	protected override void OnDrawItem(DrawItemEventArgs e)
	{
		if (e.Index >= 0)
			PaintItem(e, Items[e.Index], Font, BackColor);
		else
			e.DrawBackground();
		base.OnDrawItem(e);
	}

	/// <summary>
	/// Wählt die Kategorie mit der ID aus; keine Auswahl, wenn sie nicht in der Liste ist
	/// </summary>
	public void SelectById(Guid id)
	{
		for (int i = 0; i < Items.Count; i++)
		{
			bralevoComboBoxItem item = Items[i] as bralevoComboBoxItem;
			if (item != null && item.ID == id)
			{
				SelectedIndex = i;
				return;
			}
		}
		SelectedIndex = -1;
	}

	public void SelectCategory(Guid id)
	{
		SelectById(id);
	}
}
