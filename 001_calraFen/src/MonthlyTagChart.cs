/*
 * Builds a bar chart of period sums for each selected item between startDate and endDate, stepping
 * monthStep months at a time. For each item and period it selects the bookings in that date range,
 * narrowed by filterExpression if one is set. It sums the booking values that match the item by
 * tag, by resolved color name or by the value of the groupBy column. A running total divided by
 * the number of periods so far gives an average line, drawn only when exactly one item is
 * selected.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using ZedGraph;

/// <summary>
/// Balkendiagramm der Monatssummen je Tag, Farbe oder Spalte
/// </summary>
internal sealed class MonthlyTagChart : ReportChartBase
{
	/// <summary>
	/// Each entry yields one series; the string is compared with tag names, color names or column
	/// values depending on groupBy.
	/// </summary>
	private readonly StringCollection selectedItems;
	private readonly string groupBy;

	/// <summary>
	/// Konstruktor
	/// </summary>
	/// <param name="bounds">Zeichenbereich</param>
	/// <param name="title">Titel</param>
	/// <param name="start">Beginn des Zeitraums</param>
	/// <param name="end">Ende des Zeitraums</param>
	/// <param name="seriesKey">Art der Datenreihe</param>
	/// <param name="items">Ausgewählte Einträge</param>
	/// <param name="groupColumn">Spalte, nach der gruppiert wird</param>
	public MonthlyTagChart(RectangleF bounds, string title, DateTime start, DateTime end, ChartSeriesKey seriesKey, StringCollection items, string groupColumn) : base(bounds, title, start, end, seriesKey)
	{
		selectedItems	= items;
		groupBy			= groupColumn;
	}

	/// <summary>
	/// Diagramm aufbauen
	/// </summary>
	protected override void BuildGraph()
	{
		// With nothing selected only a title is set and no curve or bar is added.
		if(selectedItems == null || selectedItems.Count == 0)
		{
			SetTitle(ResourceStrings2.LocalizedText126());
			return;
		}

		int paletteIndex = 0;
		int seriesIndex = 0;

		foreach(string item in selectedItems)
		{
			bool hasValues = false;
			PointPairList values = new PointPairList();
			PointPairList averages = new PointPairList();

			// Zusätzlicher Filter aus der Auswahl

			string filter = string.Empty;

			if(filterExpression != null)
			{
				filter = filter + StringResolver.DecodeString(678256110) + filterExpression + StringResolver.DecodeString(678247355);
			}

			DateTime month = startDate;
			// total and months run across the periods of one item, so the average is cumulative:
			// sums 10, 0, 20 give averages 10, 5, 10.
			decimal total = 0m;
			int months = 0;

			while(month <= endDate)
			{
				months++;

				decimal sum = 0m;
				string dateFormat = StringResolver.DecodeString(678255872);

				string period = string.Format(
					StringResolver.DecodeString(678255904) + month.ToString(dateFormat)
					+ StringResolver.DecodeString(678255927) + month.AddMonths(monthStep).ToString(dateFormat)
					+ StringResolver.DecodeString(678233727),
					AppData.Database.GetTransactionsTable().GetDateColumn().ColumnName);

				foreach(DataRow row in AppData.Database.GetTransactionsTable().Select(period + filter))
				{
					calraFen.Data.EntriesRow entry = (calraFen.Data.EntriesRow)row;

					// In this branch a booking adds its value once for every tag whose name equals
					// the item, so duplicate tag names count twice.
					if(groupBy == StringResolver.DecodeString(678256611))
					{
						// Summe über die Tags der Buchung

						foreach(calraFen.Data.TagsRow tag in entry.GetTagsRows())
						{
							if(tag.TagName == item)
							{
								sum += entry.Value;
							}
						}
					}
					else if(groupBy == AppData.Database.GetTransactionsTable().GetColorColumn().ColumnName)
					{
						// Summe über den Namen der Farbe

						string colorName = AppData.Workspace.FindColor(entry.Color).Name;

						// Colors whose resolved name is empty never match, even an empty item.
						if(!string.IsNullOrEmpty(colorName) && colorName == item)
						{
							sum += entry.Value;
						}
					}
					else if(entry[groupBy].ToString() == item)
					{
						sum += entry.Value;
					}
				}

				total += sum;
				// Once the running total is non-zero the flag stays set; with several items,
				// series whose totals stay zero get no bar.
				hasValues |= total != 0m;

				values.Add((double)new XDate(month), (double)sum, string.Format(StringResolver.DecodeString(678256551), sum, FormatLabel(month), item));
				averages.Add((double)new XDate(month), (double)(total / months));

				AddXLabel(month);

				month = month.AddMonths(monthStep);
			}

			// Titel und Legende nur beim ersten Eintrag setzen

			if(seriesIndex++ == 0)
			{
				if(selectedItems.Count == 1)
				{
					SetTitle(string.Format(ResourceStrings2.LocalizedText181(), item));
				}
				else
				{
					SetTitle(ResourceStrings2.LocalizedText180());
				}

				graphPane.Legend.IsVisible = true;
			}

			// Durchschnittslinie nur bei einem einzelnen Eintrag

			if(selectedItems.Count == 1)
			{
				LineItem curve = graphPane.AddCurve(ResourceStrings2.LocalizedText015(), averages, GetPurpleColor(), SymbolType.Default);

				curve.Line.Width = 2.5f;
				curve.Symbol.Fill.Type = FillType.Solid;
			}

			if(selectedItems.Count == 1 || hasValues)
			{
				// The palette index only advances when a bar is added and wraps to 0 once
				// IsPaletteIndexValid rejects it.
				BarItem bar = graphPane.AddBar(item, values, seriesPalette[paletteIndex++]);

				if(!IsPaletteIndexValid(paletteIndex))
				{
					paletteIndex = 0;
				}

				bar.Bar.Fill.Type = FillType.Solid;
			}
		}
	}
}
