/*
 * Charts the cost of each transaction booked on one object over the chart's date range. It also
 * fills three formatted summary fields from the same row filter. BuildGraph builds the filter,
 * computes the summary fields, and then selects and plots the rows sorted by date. Without an
 * object it only sets a fallback title, and the summary fields stay null.
 */
using calraFen;
using System;
using System.Linq;
using ZedGraph;
using System.Drawing;
using System.Data;

internal sealed class ObjectUsageChart : ChartBase
{
    private readonly calraFen.Data.ObjectsRow localObject;

    /// <summary>
    /// Filled only by calculateCharacteristicNumbers, during BuildGraph, and only when an object
    /// row was given.
    /// </summary>
    public string UsagePercent;
    public string SecondaryTotal;
    public string PrimaryTotal;

    public ObjectUsageChart(RectangleF rectangle, string name, DateTime firstDate, DateTime lastDate, ChartSeriesKey interval, calraFen.Data.ObjectsRow objectRow) : base(rectangle, name, firstDate, lastDate, interval)
    {
        localObject = objectRow;
    }

    protected override void BuildGraph()
    {
        PointPairList usage_line = new PointPairList();

        if (localObject != null)
        {
            string filter;

            // The filter combines the object ID with a date range running from startDate to
            // endDate plus monthStep. The date column name is filled in through String.Format.
            filter = String.Format(StringResolver.DecodeString(678255678) +
                localObject.ID.ToString() + StringResolver.DecodeString(678255695) +
                startDate.ToString(StringResolver.DecodeString(678255872)) + StringResolver.DecodeString(678255927) +
                endDate.AddMonths(monthStep).ToString(StringResolver.DecodeString(678255872)) + StringResolver.DecodeString(678233727), AppData.Database.GetTransactionsTable().GetDateColumn().ColumnName);

            if (filterExpression != null)
            {
                filter = filter + StringResolver.DecodeString(678256110) + filterExpression + StringResolver.DecodeString(678247355);
            }

            // Runs before the plot so the summary fields describe exactly the rows that are drawn.
            calculateCharacteristicNumbers(filter);

            // The second argument to Select is the sort order, built on the date column, so points
            // arrive in date order.
            foreach (DataRow _row in AppData.Database.GetTransactionsTable().Select(filter, String.Format(StringResolver.DecodeString(678255861), AppData.Database.GetTransactionsTable().GetDateColumn().ColumnName)))
            {
                // Every selected row is treated as an EntriesRow. The cast throws if the table
                // yields another row type.
                calraFen.Data.EntriesRow object_row = (calraFen.Data.EntriesRow)_row;
                usage_line.Add(new XDate(object_row.Date), (double)object_row.ObjectCost);
            }

            SetTitle(string.Format(ResourceStrings2.LocalizedText178(), startDate.ToString(StringResolver.DecodeString(678256072)), endDate.ToString(StringResolver.DecodeString(678256072))));

            ((Label)graphPane.YAxis.Title).Text = string.Format(ResourceStrings2.LocalizedText177(), localObject.UsageUnit);

            // The curve's legend label is the Y-axis title text. The line is then recoloured
            // purple, while the symbols get a separate solid black fill.
            LineItem ObjectUseCurve = graphPane.AddCurve(((Label)graphPane.YAxis.Title).Text, usage_line, Color.Black, SymbolType.Circle);
            ObjectUseCurve.Line.Width = 2.5F;
            ObjectUseCurve.Line.Color = GetPurpleColor();

            ObjectUseCurve.Symbol.Size = 4;
            ObjectUseCurve.Symbol.Fill = new Fill(Color.Black);
            ObjectUseCurve.Symbol.Border.IsVisible = false;
            ObjectUseCurve.Symbol.Fill.Type = FillType.Solid;
        }
        else
        {
            SetTitle(ResourceStrings2.LocalizedText172());
        }
    }

    private void calculateCharacteristicNumbers(string filter)
    {
        // in_sum aggregates object cost under an extra cost condition, and usage aggregates the
        // usage column under the plain filter.
        decimal in_sum = ToDecimalOrZero(AppData.Database.GetTransactionsTable().Compute(String.Format(StringResolver.DecodeString(678255700), AppData.Database.GetTransactionsTable().GetObjectCostColumn().ColumnName), filter + String.Format(StringResolver.DecodeString(678255740), AppData.Database.GetTransactionsTable().GetObjectCostColumn().ColumnName)));
        decimal usage = ToDecimalOrZero(AppData.Database.GetTransactionsTable().Compute(String.Format(StringResolver.DecodeString(678256099), AppData.Database.GetTransactionsTable().GetObjectUsageColumn().ColumnName), filter));

        decimal usage_percent = new decimal(0);
        // The percentage is only computed when both sums are positive, and otherwise stays 0.
        if (usage > new decimal(0) && in_sum > new decimal(0))
        {
            usage_percent = (usage * new decimal(100)) / in_sum;
            
            if (localObject != null)
            {
                // This replaces the ×100 result above, because the only caller runs with a
                // non-null object. For example, usage 50, cost 200 and Factor 100 give 25.
                usage_percent = (usage * localObject.Factor) / in_sum;
            }
        }

        decimal number = ToDecimalOrZero(AppData.Database.GetTransactionsTable().Compute(String.Format(StringResolver.DecodeString(678256525), AppData.Database.GetTransactionsTable().GetObjectQuantityColumn().ColumnName), filter));

        // All three results are formatted with the string returned by AppData.GetFolderSuffix(),
        // used as the numeric format.
        PrimaryTotal = ToDecimalOrZero(AppData.Database.GetTransactionsTable().Compute(String.Format(StringResolver.DecodeString(678244565), AppData.Database.GetTransactionsTable().GetObjectCostColumn().ColumnName), filter)).ToString(AppData.GetFolderSuffix());
        UsagePercent = usage_percent.ToString(AppData.GetFolderSuffix());
        SecondaryTotal = number.ToString(AppData.GetFolderSuffix());
    }
}
