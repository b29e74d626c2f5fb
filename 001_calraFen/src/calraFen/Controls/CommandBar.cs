/*
 * Two link buttons right-aligned in a transparent bar: "Hinzufügen" while adding, and "Speichern"
 * plus "Abbrechen" once SetEditMode(true) is called. SetEditMode changes the texts and whether
 * cancel is visible, then forces a new layout, because the AutoSize links change width. TabButton
 * paints itself as a tab: the selected one is filled to its bottom edge and has no bottom line, so
 * it merges with the area below, and its text is bold.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using calraFen;

/// <summary>
/// Befehlsleiste des Eingabebereichs: "Hinzufügen" für neue Einträge,
/// im Bearbeitungsmodus "Speichern" und "Abbrechen"
/// </summary>
public sealed class CommandBar : Control
{
	private readonly LinkLabel saveLink = new LinkLabel();
	private readonly LinkLabel cancelLink = new LinkLabel();

	public CommandBar()
	{
		SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.ResizeRedraw, true);
		BackColor = Color.Transparent;
		// Cancel comes first, so OnLayout puts it at the right edge and the save link to its left.
		foreach (LinkLabel link in new LinkLabel[] { cancelLink, saveLink })
		{
			link.AutoSize = true;
			link.LinkBehavior = LinkBehavior.HoverUnderline;
			link.LinkColor = Color.FromArgb(21, 66, 146);
			link.BackColor = Color.Transparent;
			Controls.Add(link);
		}
		// Starts in add mode, so the cancel link is hidden until edit mode is turned on.
		SetEditMode(false);
	}

	// die sichtbaren Links rechtsbündig nebeneinander
	protected override void OnLayout(LayoutEventArgs e)
	{
		base.OnLayout(e);
		// Example: Width 200 with a 60-pixel cancel link gives cancel x = 140; then right = 134,
		// and a 70-pixel save link goes to x = 64. A hidden link takes no space.
		int right = Width;
		foreach (LinkLabel link in new LinkLabel[] { cancelLink, saveLink })
		{
			if (!link.Visible)
				continue;
			link.Location = new Point(right - link.Width, 3);
			right = link.Left - 6;
		}
	}

	public void AddSaveClick(EventHandler handler)
	{
		// Clicks reach the handler with the bar as sender, not the LinkLabel; the lambda is
		// anonymous, so the handler cannot be removed later.
		saveLink.LinkClicked += (sender, e) => handler(this, e);
	}

	public void AddCancelClick(EventHandler handler)
	{
		cancelLink.LinkClicked += (sender, e) => handler(this, e);
	}

	/// <summary>
	/// Schaltet zwischen Neuanlage und Bearbeitung eines Eintrags um
	/// </summary>
	public void SetEditMode(bool edit)
	{
		saveLink.Text = edit ? "Speichern" : "Hinzufügen";
		cancelLink.Text = "Abbrechen";
		cancelLink.Visible = edit;
		// Needed because the new text and the cancel link's visibility change the widths OnLayout
		// places the links by.
		PerformLayout();
		Invalidate();
	}
}

/// <summary>
/// Karteireiter des Eingabebereichs; der gewählte Reiter geht in die Fläche darunter über
/// </summary>
public sealed class TabButton : Button
{
	private bool selected;

	public TabButton()
	{
		SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
		FlatStyle = FlatStyle.Flat;
		TabStop = false;
	}

	public void SetSelected(bool value)
	{
		selected = value;
		Invalidate();
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		// Unselected tabs are one pixel shorter and get the bottom line drawn further down; the
		// selected tab fills its full height and leaves its bottom open.
		Rectangle rect = new Rectangle(0, 0, Width - 1, Height - (selected ? 0 : 1));
		Color border = Theme.colorTable.OverflowButtonGradientEnd;
		Color top = selected ? Color.White : Theme.colorTable.GetHeaderBackColor();
		using (Brush brush = new LinearGradientBrush(new Rectangle(0, 0, Width, Height), top, Theme.colorTable.ToolStripGradientBegin, LinearGradientMode.Vertical))
			e.Graphics.FillRectangle(brush, rect);
		using (Pen pen = new Pen(border))
		{
			e.Graphics.DrawLine(pen, 0, Height - 1, 0, 0);
			e.Graphics.DrawLine(pen, 0, 0, Width - 1, 0);
			e.Graphics.DrawLine(pen, Width - 1, 0, Width - 1, Height - 1);
			if (!selected)
				e.Graphics.DrawLine(pen, 0, Height - 1, Width - 1, Height - 1);
		}
		// The bold or regular font is made anew on every paint and disposed afterwards.
		using (Font font = new Font(Font, selected ? FontStyle.Bold : FontStyle.Regular))
			TextRenderer.DrawText(e.Graphics, Text, font, ClientRectangle, Theme.colorTable.txtBright(), TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
	}
}
