/*
 * Supplies fixed RGB colours for the blue look. The ProfessionalColorTable overrides feed
 * ToolStrip rendering, and the helper methods are called directly for headers, highlights, links
 * and text.
 */
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Die blauen Farben der Oberfläche: Leisten, Kopfzeilen, Rahmen, Links und Hervorhebungen
/// </summary>
public sealed class ToolStripColorTable : ProfessionalColorTable
{
	public override Color ToolStripGradientBegin
	{
		get { return Color.FromArgb(227, 239, 255); }
	}

	public override Color ToolStripGradientMiddle
	{
		get { return Color.FromArgb(214, 232, 255); }
	}

	/// <summary>
	/// Routed through GetGradientEnd, so the override and any direct caller get the same value.
	/// </summary>
	public override Color ToolStripGradientEnd
	{
		get { return GetGradientEnd(); }
	}

	public override Color OverflowButtonGradientEnd
	{
		get { return Color.FromArgb(101, 147, 207); }
	}

	public override Color ToolStripBorder
	{
		// Uses borderInt, whose RGB value equals that of OverflowButtonGradientEnd.
		get { return borderInt(); }
	}

	public Color GetGradientEnd()
	{
		return Color.FromArgb(191, 219, 255);
	}

	public Color GetHeaderBackColor()
	{
		return Color.FromArgb(208, 227, 252);
	}

	public Color GetHighlightColor()
	{
		return Color.FromArgb(255, 231, 162);
	}

	/// <summary>Linkfarbe</summary>
	public Color GetLinkColor()
	{
		return Color.FromArgb(21, 66, 146);
	}

	/// <summary>Rahmen- und Trennlinienfarbe</summary>
	public Color borderInt()
	{
		return Color.FromArgb(101, 147, 207);
	}

	/// <summary>Textfarbe auf hellem Blau</summary>
	public Color txtBright()
	{
		return Color.FromArgb(21, 66, 139);
	}
}
