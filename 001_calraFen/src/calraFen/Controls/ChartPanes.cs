using System;
using System.Collections.Generic;
using System.Drawing;
using ZedGraph;

/// <summary>
/// Diagrammfläche für Vorschaubilder: wird in Normalgröße gezeichnet und verkleinert als Bild ausgegeben,
/// damit Beschriftungen und Linien im Verhältnis bleiben
/// </summary>
public class ChartImagePane : GraphPane
{
	private static readonly SizeF FullSize = new SizeF(640f, 480f);

	public ChartImagePane(RectangleF rect, string title, string xTitle, string yTitle) : base(rect, title, xTitle, yTitle)
	{
	}

	public override void Draw(Graphics g)
	{
		RectangleF target = Rect;
		if (target.Width >= FullSize.Width || target.Width <= 0 || target.Height <= 0)
		{
			base.Draw(g);
			return;
		}
		using (Bitmap image = new Bitmap((int)FullSize.Width, (int)(FullSize.Width * target.Height / target.Width)))
		{
			using (Graphics ig = Graphics.FromImage(image))
			{
				Rect = new RectangleF(0, 0, image.Width, image.Height);
				try
				{
					base.Draw(ig);
				}
				finally
				{
					Rect = target;
				}
			}
			g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
			g.DrawImage(image, target);
		}
	}
}

/// <summary>
/// Diagrammfläche des Budgetvergleichs: unter dem Titel die Balken je Kategorie (ausgegeben gegen Budget)
/// mit der Markierung des heutigen Tages im Zeitraum
/// </summary>
public sealed class BudgetGraphPane : GraphPane
{
	private readonly List<ChartLimits> limits;
	private readonly DateTime startDate;
	private readonly DateTime endDate;

	public BudgetGraphPane(RectangleF rect, List<ChartLimits> limits, DateTime start, DateTime end) : base(rect, string.Empty, string.Empty, string.Empty)
	{
		this.limits = limits;
		startDate = start;
		endDate = end;
	}

	protected override void DrawChart(Graphics g, RectangleF area)
	{
		if (limits.Count == 0 || endDate <= startDate)
			return;
		using (Font font = MakeFont(9f, FontStyle.Regular))
		using (Image image = new BudgetBarChart(startDate, endDate).RenderChart(limits, new RectangleF(0, 0, area.Width, area.Height), font))
			g.DrawImage(image, area.X, area.Y, image.Width, image.Height);
	}
}
