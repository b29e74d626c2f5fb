/*
 * Builds chart data that sums entry amounts per tag name. Totals are keyed by tag name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using ZedGraph;

// Summiert die Beträge der Einträge je Tag
// für die Diagrammdarstellung.
sealed class TagTotalsReport : ChartReportBase
{
	public TagTotalsReport(RectangleF rectRef, string tblName, DateTime startDate,
		DateTime endDate, ChartSeriesKey histMode, bool withExpence, bool withIncome, int OrderMode, ChartFilterOptions logic) : base(rectRef, tblName, startDate, endDate, histMode, withExpence, withIncome, OrderMode, logic)
	{
		// The title argument is one of three texts, chosen by both isCredit and sortDescending.
		titleText = String.Format(ResourceStrings2.LocalizedText176(), ((isCredit && sortDescending) ? ResourceStrings2.LocalizedText229() : (isCredit ? ResourceStrings2.LocalizedText089() : ResourceStrings2.LocalizedText228())));
	}


	#region "Anderungen"

	protected override Dictionary<string, decimal> LoadAmounts(string sqlCmd, ref decimal totalSum)
	{
		Dictionary<string, decimal> tmpData = new Dictionary<string, decimal>();
		calraFen.Data.EntriesRow rowEntry;

		DataRow[] rows = AppData.Database.GetTransactionsTable().Select(sqlCmd);

		foreach (DataRow loopRow in rows)
		{
			rowEntry = (calraFen.Data.EntriesRow)loopRow;

			// Only positive values count when isCredit is set, and negative values when
			// sortDescending is set.
			if (((isCredit && rowEntry.Value > 0) || (sortDescending && rowEntry.Value < 0)))
			{
				// An entry with several tags adds its full value to each of them, so 50 tagged A
				// and B adds 50 to both totals.
				foreach (calraFen.Data.TagsRow rowTags in rowEntry.GetTagsRows())
				{
					if (tmpData.ContainsKey(rowTags.TagName))
						tmpData[rowTags.TagName] += rowEntry.Value;
					else
						tmpData.Add(rowTags.TagName, rowEntry.Value);
				}
			}
		}

		return tmpData;
	}
	#endregion
}
