/*
 * Plots a usage curve for one object row. Its transactions within the date range, plus any extra
 * filter, are read in date order. Their object amounts are added up as the loop goes. Each row
 * adds a point: that running sum divided by the row's object value less an aggregate of the
 * object-amount column, times the object's factor. The title and Y axis come from the dates and
 * the object's usage unit. With no object, only a fallback title is set.
 */
using calraFen;
using System;
using System.Data;

internal sealed class UsageCurveSeries : ChartBase
{
    private readonly calraFen.Data.ObjectsRow usageObject;

    public UsageCurveSeries(
        System.Drawing.RectangleF bounds,
        string title,
        DateTime fromDate,
        DateTime toDate,
        ChartSeriesKey seriesKey,
        calraFen.Data.ObjectsRow objectRow)
        : base(bounds, title, fromDate, toDate, seriesKey)
    {
        usageObject = objectRow;
    }

    protected override void BuildGraph()
    {
        var grId = new ZedGraph.PointPairList();
        // The factor stays zero unless an object is present. It is only read inside that branch.
        var factor = new decimal();

        if (usageObject != null)
        {
            factor = usageObject.Factor;

            // The row condition embeds the object ID, the start date and an end bound moved
            // monthStep months past endDate, all formatted with the same pattern. The date
            // column's name is then put into the format placeholders.
            var whereClause = string.Format(
                string.Concat(
                    StringResolver.DecodeString(678255678),
                    usageObject.ID.ToString(),
                    StringResolver.DecodeString(678255695),
                    startDate.ToString(StringResolver.DecodeString(678255872)),
                    StringResolver.DecodeString(678255927),
                    endDate.AddMonths(monthStep).ToString(StringResolver.DecodeString(678255872)),
                    StringResolver.DecodeString(678233727)),
                AppData.Database.GetTransactionsTable().GetDateColumn().ColumnName);

            if (filterExpression != null)
            {
                // The optional filter is added to the same condition. Because of this, the
                // aggregate below and the row loop see the same rows.
                whereClause += StringResolver.DecodeString(678256110)
                    + filterExpression + StringResolver.DecodeString(678247355);
            }

            // Computed once over the filtered rows, with one more condition on the object-amount
            // column. Each row's object value is reduced by this same amount.
            var dec4ObjectAmountSum = ChartBase.ToDecimalOrZero(
                AppData.Database.GetTransactionsTable().Compute(
                    string.Format(
                        StringResolver.DecodeString(678256540),
                        AppData.Database.GetTransactionsTable().GetObjectAmountColumn().ColumnName),
                    whereClause
                    + string.Format(
                        StringResolver.DecodeString(678255740),
                        AppData.Database.GetTransactionsTable()
                        .GetObjectAmountColumn().ColumnName)));

            var decRealObjectValueSum = new decimal();
            var decNearlyRealValue = new decimal();

            foreach (calraFen.Data.EntriesRow erEntry in AppData.Database.GetTransactionsTable().Select(
                whereClause,
                string.Format(
                    StringResolver.DecodeString(678255861),
                    AppData.Database.GetTransactionsTable().GetDateColumn().ColumnName)))
            {
                // The amounts accumulate in the order given by the date sort. Each point therefore
                // reflects every earlier row as well as the current one.
                decRealObjectValueSum += ChartBase.ToDecimalOrZero(erEntry.ObjectAmount);
                decNearlyRealValue = ChartBase.ToDecimalOrZero(erEntry.ObjectValue)
                    - dec4ObjectAmountSum;

                // Points are plotted only when both the running sum and the divisor are positive.
                // This skips division by zero and negative ratios. For example, a sum of 30 with a
                // value of 130 less 10 and a factor of 2 gives 30/120×2 = 0.5.
                if (decRealObjectValueSum > 0
                    && decNearlyRealValue > 0)
                {
                    grId.Add(new ZedGraph.XDate(erEntry.Date),
                        (double)(decRealObjectValueSum / decNearlyRealValue
                        * factor));
                }
            }

            SetTitle(
                string.Format(
                    ResourceStrings2.LocalizedText171(),
                    startDate.ToString(StringResolver.DecodeString(678256072)),
                    endDate.ToString(StringResolver.DecodeString(678256072))));

            graphPane.YAxis.Title.Text = usageObject.UsageUnit;

            var dtStart = graphPane.AddCurve(
                string.Format(
                    ResourceStrings2.LocalizedText170(), usageObject.UsageUnit),
                grId,
                System.Drawing.Color.Black,
                ZedGraph.SymbolType.Circle);

            dtStart.Line.Width = 2.5F;
            dtStart.Line.Color = ChartBase.GetPurpleColor();
            dtStart.Symbol.Size = 4;
            dtStart.Symbol.Fill = new ZedGraph.Fill(System.Drawing.Color.Black);
            dtStart.Symbol.Border.IsVisible = false;
            dtStart.Symbol.Fill.Type = ZedGraph.FillType.Solid;
        }
        else
        {
            // Without an object, no query runs and no curve is added.
            SetTitle(ResourceStrings2.LocalizedText172());
        }
    }
}
