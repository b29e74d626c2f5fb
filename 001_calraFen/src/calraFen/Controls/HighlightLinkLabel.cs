/*
 * Shows a link label that can be painted in one of three highlight states. SetHighlightStyle
 * stores the state, switches the font between bold and regular and repaints, and OnPaintBackground
 * fills the background according to the stored state. Link colors follow ForeColor, and resizing
 * resets the link area over the text.
 */
using calraFen;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

/// <summary>
/// A link label that can be drawn highlighted
/// </summary>
public sealed class HighlightLinkLabel : LinkLabel
{
	public enum HighlightStyle
	{
		None,
		Selected,
		Active
	}

	private IContainer components;
	private HighlightStyle highlightStyle;
	/// <summary>
	/// Guid.Empty unless the text-and-id constructor sets it.
	/// </summary>
	public Guid AccountId = Guid.Empty;

	public HighlightLinkLabel()
	{
		this.AutoSize = false;
		this.Height = 16;
		LinkBehavior = LinkBehavior.NeverUnderline;
		// All three link colors equal ForeColor, so the link looks like plain text until it is
		// highlighted.
		LinkColor = this.ForeColor;
		ActiveLinkColor = this.ForeColor;
		VisitedLinkColor = this.ForeColor;
		this.TextAlign = ContentAlignment.MiddleLeft;
		this.Padding = new Padding(5, 2, 0, 2);
		this.Margin = new Padding(0, 0, 0, 1);
		InitializeComponent();
	}

	public HighlightLinkLabel(string text, Guid accountId)
		: this()
	{
		this.Text = text;
		AccountId = accountId;
	}

	/// <summary>
	/// This constructor only registers with the container and skips the styling set in the
	/// parameterless one.
	/// </summary>
	public HighlightLinkLabel(IContainer container)
	{
		container.Add(this);
		InitializeComponent();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		components = new Container();
	}

	public HighlightStyle GetHighlightStyle()
	{
		return highlightStyle;
	}

	public void SetHighlightStyle(HighlightStyle style)
	{
		highlightStyle = style;
		// Any style other than None is shown in bold; the new font is built from the current one,
		// keeping its family and size.
		if (style != HighlightStyle.None)
			this.Font = new Font(this.Font, FontStyle.Bold);
		else
			this.Font = new Font(this.Font, FontStyle.Regular);
		this.Invalidate();
	}

	protected override void OnPaintBackground(PaintEventArgs e)
	{
		base.OnPaintBackground(e);
		if (GetHighlightStyle() != HighlightStyle.None)
		{
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			Rectangle rect = new Rectangle(0, 0, this.ClientRectangle.Width, this.ClientRectangle.Height);
			// Selected fills with the theme's highlight color; Active gets a vertical gradient
			// between two fixed orange tones.
			if (GetHighlightStyle() == HighlightStyle.Selected)
			{
				e.Graphics.FillRectangle(new SolidBrush(Theme.colorTable.GetHighlightColor()), rect);
				return;
			}
			e.Graphics.FillRectangle(new LinearGradientBrush(rect, Color.FromArgb(251, 230, 148), Color.FromArgb(238, 152, 25), LinearGradientMode.Vertical), rect);
		}
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		base.OnPaint(e);
	}

	protected override void OnResize(EventArgs e)
	{
		base.OnResize(e);
		// LinkArea is counted in characters; taking the pixel width as length covers the whole
		// text whenever it has no more characters than the control is pixels wide.
		LinkArea = new LinkArea(0, this.Width);
	}
}
