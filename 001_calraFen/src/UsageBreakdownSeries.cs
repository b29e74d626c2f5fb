/*
 * Sums transaction values per category to feed a breakdown chart. The constructor passes the chart
 * settings to the base class, then builds the title from one of three localized labels and the
 * display text of the balance row named by the category column. LoadAmounts reads each transaction
 * row that matches the filter, keeps it by the sign of its value and the two flags, and adds its
 * value into a total per category.
 */
using System;
using System.Collections.Generic;

internal sealed class UsageBreakdownSeries : ChartReportBase
{
    protected readonly string CategoryColumn;

    public UsageBreakdownSeries(
        System.Drawing.RectangleF bounds,
        string title,
        DateTime fromDate,
        DateTime toDate,
        ChartSeriesKey seriesKey,
        bool credits,
        bool descending,
        int limit,
        ChartFilterOptions options,
        string categoryColumn)
        : base(bounds, title, fromDate, toDate, seriesKey, credits, descending, limit, options)
    {
        this.CategoryColumn = categoryColumn;
        // The label depends on the flags: credits with descending order picks one label, credits
        // alone picks a second, and anything else picks a third.
        titleText = string.Format(
            ResourceStrings2.LocalizedText174(),
            isCredit && sortDescending
                ? ResourceStrings2.LocalizedText229()
                : isCredit
                    ? ResourceStrings2.LocalizedText089()
                    : ResourceStrings2.LocalizedText228(),
            AppData.Database.GetBalancesTable().FindByName(CategoryColumn).Text);
    }

    protected override Dictionary<string, decimal> LoadAmounts(
        string filter,
        ref decimal total)
    {
        // Keys are the category cell's text and values are running sums. For example, rows of 10
        // and 5 under "Food" give one entry, Food = 15.
        var rv = new Dictionary<string, decimal>();

        foreach (var dataRow in AppData.Database.GetTransactionsTable().Select(filter))
        {
            var entryRow = (calraFen.Data.EntriesRow)dataRow;

            // A row is kept if it is positive and credits is set, or if it is negative and
            // descending is set.
            if (isCredit && entryRow.Value > 0 || sortDescending && entryRow.Value < 0)
            {
                var exp = entryRow[CategoryColumn].ToString();

                // Rows with an empty or null category are left out and appear under no key.
                if (!string.IsNullOrEmpty(exp))
                {
                    if (rv.ContainsKey(exp))
                    {
                        rv[exp] += entryRow.Value;
                    }
                    else
                    {
                        rv.Add(exp, entryRow.Value);
                    }
                }
            }
        }

        return rv;
    }
}
