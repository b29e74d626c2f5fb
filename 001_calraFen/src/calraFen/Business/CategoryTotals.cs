/*
 * Totals transaction amounts per color name for a chart report: LoadAmounts runs the filter string
 * over the transactions table, keeps rows according to the sign of their value, and adds each kept
 * row's value under the name of its workspace color.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using EntriesRow = calraFen.Data.EntriesRow;

/// <summary>
/// Sums the amounts of the entries per category
/// </summary>
internal sealed class CategoryTotals : ChartReportBase
{
	public CategoryTotals(RectangleF rect, string title, DateTime start, DateTime end, ChartSeriesKey id, bool credit, bool descending, int maxItems, ChartFilterOptions options)
		: base(rect, title, start, end, id, credit, descending, maxItems, options)
	{
		// The title format gets two arguments, and the first is picked from isCredit and
		// sortDescending: both set, only isCredit set, or isCredit not set.
		titleText = String.Format(ResourceStrings2.LocalizedText174(), (isCredit && sortDescending ? ResourceStrings2.LocalizedText229() : isCredit ? ResourceStrings2.LocalizedText089() : ResourceStrings2.LocalizedText228()), ResourceStrings2.LocalizedText031());
	}

	protected override Dictionary<string, decimal> LoadAmounts(string filter, ref decimal total)
	{
		var totals = new Dictionary<string, decimal>();

		foreach (DataRow dataRow in AppData.Database.GetTransactionsTable().Select(filter))
		{
			EntriesRow row = (EntriesRow)dataRow;
			// A row counts when isCredit is set and its value is positive, or when sortDescending
			// is set and its value is negative; a zero value never counts.
			if (isCredit && row.Value > 0 || sortDescending && row.Value < 0)
			{
				string category = AppData.Workspace.FindColor(row.Color).Name;
				// Rows whose color has an empty name are dropped rather than summed under an empty
				// key.
				if (!String.IsNullOrEmpty(category))
				{
					if (totals.ContainsKey(category))
						totals[category] = totals[category] + row.Value;
					else
						totals.Add(category, row.Value);
				}
			}
		}

		// The ref total parameter is left unchanged here; only the per-name dictionary carries the
		// result.
		return totals;
	}
}
