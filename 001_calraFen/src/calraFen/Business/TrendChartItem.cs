/*
 * Draws a bar chart of costs or usage per interval for one object, plus a line with the running
 * average. BuildGraph steps from the start date to the end date in monthStep months; for each
 * interval it finds the entry at or after the interval start and the one at or after the next
 * start, and from this pair computes either the difference of their readings or the sum of the
 * values between them, both scaled to 30 days. Bars and average line share the same x positions,
 * and one axis label is added per interval through the base class.
 */
using calraFen;
using System;
using System.Drawing;
using System.Windows.Forms;
using ZedGraph;
using ObjectsRow = calraFen.Data.ObjectsRow;
using EntriesRow = calraFen.Data.EntriesRow;

/// <summary>
/// A diagram for the overall consumption; Displays either costs or usage
/// </summary>
internal sealed class TrendChartItem : ChartBase
{
    // the displayed object
    private readonly ObjectsRow objectRow;

    // The type of displayed material
    private readonly bool showCosts;

    /// <summary>
    /// obj may be null, in which case BuildGraph only sets a title; cost selects summed values
    /// (true) over reading differences (false).
    /// </summary>
    public TrendChartItem(RectangleF rect, String title, DateTime start, DateTime end, ChartSeriesKey id, ObjectsRow obj, bool cost)
        : base(rect, title, start, end, id)
    {
        this.objectRow = obj;
        this.showCosts = cost;
    }

    // Queries the Database and adds curves depending on the type of chart to display
    protected override void BuildGraph()
    {
        var points = new PointPairList();
        var linePoints = new PointPairList();

        // Without an object no curves are built and only a localized title is shown.
        if (this.objectRow != null)
        {
            // Restricts rows to the object's ID; a base filter expression, when set, is AND-ed in
            // parentheses.
            var hardwareSelectionTerm = String.Format("{0}='{1}'", AppData.Database.GetTransactionsTable().GetObjectIDColumn().ColumnName, this.objectRow.ID.ToString());

            if (base.filterExpression != null)
                hardwareSelectionTerm += " AND (" + base.filterExpression + ")";    // only use a portion of the hardwares

            var dateSelectionTerm = String.Empty;

            DateTime monthIndex = base.startDate;
            Decimal valuePerMonth;
            Decimal sumValue;

            var sum = (Decimal)0;
            var intervalCount = 0;

            while (monthIndex <= base.endDate)
            {
                intervalCount++;
                // This term ends with an open parenthesis that the object term and the later ")
                // AND … IS NOT NULL" close; it covers only rows inside the current interval.
                dateSelectionTerm = String.Format("Date >= #" + monthIndex.ToString("yyyy-MM-dd") + "# AND Date < #" + monthIndex.AddMonths(base.monthStep).ToString("yyyy-MM-dd") + "# AND {0} IS NOT NULL AND (",
                    AppData.Database.GetTransactionsTable().GetCategoryIDColumn().ColumnName);

                // head1s holds entries dated at or after the interval start, oldest first, so
                // head1s[0] is the first reading from there on; head2s does the same from the next
                // interval's start.
                var head1s = (EntriesRow[])AppData.Database.GetTransactionsTable().Select(String.Format("Date >= #" + monthIndex.ToString("yyyy-MM-dd") + "# AND {0} IS NOT NULL AND (" + hardwareSelectionTerm + ")", AppData.Database.GetTransactionsTable().GetCategoryIDColumn().ColumnName, AppData.Database.GetTransactionsTable().GetDateColumn().ColumnName), String.Format("{0}", AppData.Database.GetTransactionsTable().GetDateColumn().ColumnName));
                var head2s = (EntriesRow[])AppData.Database.GetTransactionsTable().Select(String.Format("Date >= #" + monthIndex.AddMonths(base.monthStep).ToString("yyyy-MM-dd") + "# AND {0} IS NOT NULL AND (" + hardwareSelectionTerm + ")", AppData.Database.GetTransactionsTable().GetCategoryIDColumn().ColumnName, AppData.Database.GetTransactionsTable().GetDateColumn().ColumnName), String.Format("{0}", AppData.Database.GetTransactionsTable().GetDateColumn().ColumnName));

                // When nothing lies at or after a boundary, entries inside the interval are used
                // instead: the earliest for the start and, through the descending sort, the latest
                // for the end.
                if (head1s.Length == 0)
                    head1s = (EntriesRow[])AppData.Database.GetTransactionsTable().Select(dateSelectionTerm + hardwareSelectionTerm + String.Format(") AND {0} IS NOT NULL", AppData.Database.GetTransactionsTable().GetDateColumn().ColumnName), String.Format("{0}", AppData.Database.GetTransactionsTable().GetDateColumn().ColumnName));
                if (head2s.Length == 0)
                    head2s = (EntriesRow[])AppData.Database.GetTransactionsTable().Select(dateSelectionTerm + hardwareSelectionTerm + String.Format(") AND {0} IS NOT NULL", AppData.Database.GetTransactionsTable().GetDateColumn().ColumnName), String.Format("{0} DESC", AppData.Database.GetTransactionsTable().GetDateColumn().ColumnName));

                if (head1s.Length > 0 && head2s.Length > 0)
                {
                    // Sums the value column of all matching entries from the first reading's date
                    // up to, but not including, the second's.
                    sumValue = ChartBase.ToDecimalOrZero(AppData.Database.GetTransactionsTable().Compute(String.Format("Sum({0})", AppData.Database.GetTransactionsTable().GetValueColumn().ColumnName),
                                String.Format("Date >= #" + head1s[0].Date.ToString("yyyy-MM-dd") + "# AND Date < #" + head2s[0].Date.ToString("yyyy-MM-dd") + "# AND {0} IS NOT NULL AND (" + hardwareSelectionTerm + ")", AppData.Database.GetTransactionsTable().GetCategoryIDColumn().ColumnName, AppData.Database.GetTransactionsTable().GetDateColumn().ColumnName)));

                    var diff = head2s[0].Date.Subtract(head1s[0].Date);
                    // Example: readings 1000 and 1060 twenty days apart give (60 / 20) × 30 = 90
                    // units, and a value sum of -40 over those days gives |(-40 / 20) × 30| = 60;
                    // with both readings on the same day usage is 0 and sumValue keeps its
                    // unscaled sum.
                    if (diff.Days > 0)
                    {
                        Decimal diffMonth = ChartBase.ToDecimalOrZero(head2s[0].ObjectValue) - ChartBase.ToDecimalOrZero(head1s[0].ObjectValue);
                        diffMonth = diffMonth / diff.Days;
                        diffMonth = diffMonth * 30;
                        sumValue = sumValue / diff.Days;
                        sumValue = Math.Abs(sumValue * 30);

                        valuePerMonth = diffMonth;
                    }
                    else
                        valuePerMonth = 0;
                }
                else
                {
                    // Without a pair of readings the interval adds zero to the bars and to the
                    // average.
                    valuePerMonth = 0;
                    sumValue = 0;
                }

                if (this.showCosts)
                {
                    points.Add(new XDate(monthIndex), (Double)sumValue);

                    sum += sumValue;
                    // The line point is the mean of all bars so far: bars 90 and 60 give line
                    // points 90 and 75.
                    linePoints.Add(new XDate(monthIndex), (Double)sum / intervalCount);
                }
                else
                {
                    points.Add(new XDate(monthIndex), (Double)valuePerMonth);

                    sum += valuePerMonth;
                    linePoints.Add(new XDate(monthIndex), (Double)sum / intervalCount);
                }

                base.AddXLabel(monthIndex);

                // The last interval is the one starting at or before endDate; its end may lie past
                // endDate.
                monthIndex = monthIndex.AddMonths(base.monthStep);
            }

            base.SetTitle(String.Format("{0} - {1}: {2}", base.startDate.ToString("dd.MM.yyyy"), base.endDate.ToString("dd.MM.yyyy"), (this.showCosts ? ResourceStrings2.LocalizedText159() : ResourceStrings2.LocalizedText160())));
            // Set before the bar is added, because the usage bar's label is formatted from this
            // axis title.
            base.graphPane.YAxis.Title.Text = (this.showCosts ? String.Empty : this.objectRow.Unit);   // set the usage title

            {
                // costs and consumption
                var bar = base.graphPane.AddBar(this.showCosts ? ResourceStrings2.LocalizedText044() : String.Format(ResourceStrings2.LocalizedText173(), base.graphPane.YAxis.Title.Text), points, ChartBase.GetYellowColor());
                bar.Bar.Fill.Type = FillType.Solid;
            }
            {
                // trend costs and consumption
                var curve = base.graphPane.AddCurve(ResourceStrings2.LocalizedText015(), linePoints, ChartBase.GetRedColor(), SymbolType.Circle);
                // The average curve gets a thick line and small solid black circles without
                // border, set apart from the solid bars.
                curve.Line.Width = 2.5f;
                curve.Symbol.Fill.Type = FillType.Solid;
                curve.Symbol.Fill.Color = Color.Black;
                curve.Symbol.Border.IsVisible = false;
                curve.Symbol.Size = 4.0f;
            }
        }
        else
            this.SetTitle(ResourceStrings2.LocalizedText172());
    }
}
