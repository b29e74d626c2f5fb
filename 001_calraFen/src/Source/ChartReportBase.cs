/*
 * Builds a pie or bar chart of amounts per group for a period. BuildGraph composes a query text
 * and passes it to the subclass's LoadAmounts, which returns group amounts and an initial rest
 * amount. The amounts are sorted, and the first maxSlices - 1 become labelled points. All further
 * groups are summed into one extra rest point. The points are then drawn into the inherited
 * graphPane, as pie slices or as a single bar series coloured by each point's Z index, using the
 * shared xLabels list.
 */
using calraFen;
using System;
using System.Collections.Generic;
using ZedGraph;
using System.Drawing;

/// <summary>
/// Base for charts that show the amounts per group as pie or bar chart,
/// using debits and/or credits
/// </summary>
internal abstract class ChartReportBase : ChartBase
{
    protected readonly bool isCredit;
    protected readonly bool sortDescending;
    protected readonly int maxSlices;
    protected readonly ChartFilterOptions chartType;
    protected readonly bool showPercentLabels;
    protected string titleText;
    /// <summary>
    /// Subclasses return the amount per group for the given query text. They may also set
    /// restAmount, which BuildGraph then increases by the amounts of groups beyond the slice limit.
    /// </summary>
    protected abstract Dictionary<string, decimal> LoadAmounts(string query, ref decimal restAmount);
    public ChartReportBase(RectangleF clientRectangle, string name, 
        DateTime periodStart, DateTime periodEnd, ChartSeriesKey groupColumn, 
        bool debits, bool haben, 
        int MaximumBarCount, ChartFilterOptions type)
        : base(clientRectangle, name, periodStart, periodEnd, groupColumn, type == ChartFilterOptions.Thumbnail)
    {
        // isCredit takes the debits argument and sortDescending takes the haben argument.
        // BuildGraph negates values only when sortDescending is true and isCredit is false.
        isCredit = debits;
        sortDescending = haben;
        maxSlices = MaximumBarCount;
        chartType = type;
        // Only PiePercent shows name plus percent on slices; every other pie shows name plus
        // value.
        showPercentLabels = type == ChartFilterOptions.PiePercent;
    }
    /// <summary>
    /// Orders the dictionary, will order on the absolute amount if requested, amount if not
    /// </summary>
    /// <param name="source"></param>
    /// <param name="orderOnScore"></param>
    /// <returns></returns>
    public static Dictionary<string, decimal> SortByAmount(Dictionary<string, decimal> source, bool orderOnScore)
    {
        // A dictionary cannot be sorted in place, so the pairs are sorted in a list and written
        // back into the same instance.
        List<KeyValuePair<string, decimal>> Values = new List<KeyValuePair<string, decimal>>(source);
        Values.Sort(
            delegate(KeyValuePair<string, decimal> c1, KeyValuePair<string, decimal> c2)
            {
                if (orderOnScore)
                {
                    // Comparing c2 against c1 gives descending order. For values -50 and 20,
                    // absolute ordering puts -50 first (50 > 20); plain ordering puts 20 first.
                    decimal absolute = Math.Abs(c2.Value); return absolute.CompareTo(Math.Abs(c1.Value));
                }
                else
                {
                    return c2.Value.CompareTo(c1.Value);
                }
            });
        // This mutates the caller's dictionary; the returned object is the same instance that was
        // passed in.
        source.Clear();
        foreach (KeyValuePair<string, decimal> c in Values)
        {
            source.Add(c.Key, c.Value);
        }
        return source;
    }

    protected override void BuildGraph()
    {

        PointPairList Points = new PointPairList();

        // The query covers startDate to endDate.AddMonths(monthStep). string.Format fills in the
        // transactions table's date and colour column names.
        string Name = string.Format(StringResolver.DecodeString(678255999) + startDate.ToString(StringResolver.DecodeString(678255872)) + StringResolver.DecodeString(678255927) + endDate.AddMonths(monthStep).ToString(StringResolver.DecodeString(678255872)) + StringResolver.DecodeString(678233727), AppData.Database.GetTransactionsTable().GetDateColumn().ColumnName, AppData.Database.GetTransactionsTable().GetColorColumn().ColumnName);
        // The filter expression is appended only when one is set.
        if (filterExpression != null)
        {
            Name += StringResolver.DecodeString(678256110) + filterExpression + StringResolver.DecodeString(678247355);
        }
        decimal RestAmount = 0;
        decimal total = 0;
        Dictionary<string, decimal> values = LoadAmounts(Name, ref RestAmount);
        int Scount = 0;
        values = ChartReportBase.SortByAmount(values, sortDescending);
        foreach (KeyValuePair<string, decimal> kv in values)
        {

            decimal Val = kv.Value;
            // For example, -120 becomes 120 when sortDescending is true and isCredit is false.
            if (sortDescending && !isCredit) Val *= -1;
            // One slot is kept for the rest point. With maxSlices 5 and 8 groups, 4 groups get
            // their own points and 4 are summed into RestAmount. With maxSlices at 1 or below,
            // every group goes to the rest.
            if (Scount < maxSlices - 1)
            {
                xLabels.Add(kv.Key);
                Points.Add(0, (double)Val, Scount);
                Scount++;
            }
            else
            {
                RestAmount += Val;
            }
            // total sums every group, but not the rest amount preset by LoadAmounts.
            total += Val;
        }
        // The rest point is added only when non-zero. Its Z value is Points.Count, so it continues
        // the index sequence used for bar colouring.
        if (RestAmount != 0)
        {
            xLabels.Add(ResourceStrings2.LocalizedText133());
            Points.Add(0, (double)RestAmount, Points.Count);
        }

        // The second argument is true for every chart type except Bar.
        ApplyLayout(titleText, !(chartType == ChartFilterOptions.Bar));

        switch(chartType)
        {
            case ChartFilterOptions.Pie:
            case ChartFilterOptions.PiePercent:

                    int i = 0; 
                    double cumTotal=0;
                    int cindx=0;
                    foreach (PointPair pp in Points)
                    {
                        cumTotal += pp.Y;
                        // A slice is pulled out by 0.2 once the running total reaches 80% of
                        // total. For slices 50, 30, 20 (total 100), the running totals are 50, 80
                        // and 100, so only the first slice stays at 0.
                        PieItem pier = graphPane.AddPieSlice(pp.Y, ChartBase.seriesPalette[cindx], cumTotal * 100 / (double)total < 80?0:.2,  xLabels[i]);
                        pier.LabelType = showPercentLabels ? PieLabelType.Name_Percent : PieLabelType.Name_Value;
                        cindx++;
                        // The palette index wraps to 0 when it runs past the palette.
                        if (!ChartBase.IsPaletteIndexValid(cindx)) cindx = 0;
                        i++;
                    }

                break;
            // Bar and Thumbnail both draw bars. GradientByZ over the range 0 to 24 picks each
            // bar's palette colour from its Z value, which is its position in the sorted list.
            default:
                BarItem bar = graphPane.AddBar(ResourceStrings2.LocalizedText004(), Points, ChartBase.GetGreenColor());
                bar.Bar.Fill = new Fill(ChartBase.seriesPalette);
                bar.Bar.Fill.SecondaryValueGradientColor = System.Drawing.Color.Empty;
                bar.Bar.Fill.Type = FillType.GradientByZ;
                bar.Bar.Fill.RangeMin = 0;
                bar.Bar.Fill.RangeMax = 24;

                break;
        }
        // Thumbnails hide both axes so that only the plotted data remains.
        if (chartType == ChartFilterOptions.Thumbnail)
        {
            graphPane.XAxis.IsVisible = false;
            graphPane.YAxis.IsVisible = false;
        }
    }


}
