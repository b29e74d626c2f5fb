/*
 * Builds a bar chart of per-account amounts for each period between startDate and endDate, one bar
 * series per selected account. Each period's value is the sum of transactions booked to the
 * account plus postings to it from entries that carry no account of their own. When exactly one
 * account is shown, a line of the running average is added.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using ZedGraph;
using calraFen;
using static calraFen.Data;

internal sealed class AccountSeriesChart : ReportChartBase
{
    /// <summary>
    /// Maps each selected item to the account value matched against the account column; each pair
    /// yields one series.
    /// </summary>
    private readonly Dictionary<bralevoComboBoxItem, string> m_Filter;

    public AccountSeriesChart(RectangleF p_Bounds, string p_ChartTitle, DateTime p_DateFrom, DateTime p_DateTo, ChartSeriesKey p_Period, Dictionary<bralevoComboBoxItem, string> p_Filter)
        : base(p_Bounds, p_ChartTitle, p_DateFrom, p_DateTo, p_Period)
    {
        this.m_Filter = p_Filter;
    }

    protected override void BuildGraph()
    {
        // With no accounts selected nothing is plotted and only a fallback title is set.
        if (m_Filter != null && m_Filter.Count > 0)
        {
            // i ensures title and legend are set once, on the first account; j indexes the bar
            // palette and advances only when a bar is added.
            int i = 0, j = 0;
            bool hasAny;
            PointPairList _ppl, _avg;
            string w, dateWhere;
            DateTime dt;
            decimal bval,average;
            int count;
            foreach (var kvp in this.m_Filter)
            {
                hasAny = false;
                _ppl = new PointPairList();
                _avg = new PointPairList();
                w = string.Format("({0}='" + kvp.Value + "')", AppData.Database.GetTransactionsTable().AccountsColumn.ColumnName);
                if (this.filterExpression != null)
                    w += " AND (" + this.filterExpression + ")";
                dt = startDate;
                average = 0;
                count = 0;
                // Steps by monthStep months over half-open ranges; with a step of 3 from January
                // 1, the ranges are January to April, then April to July.
                while (dt <= endDate)
                {
                    count++;
                    dateWhere = string.Format("({0}>='" + dt.ToString("d") + "' and {0}<'" + dt.AddMonths(monthStep).ToString("d") + "') and ",
                            AppData.Database.GetTransactionsTable().EntryDateColumn.ColumnName);
                    bval = ChartBase.ToDecimalOrZero(AppData.Database.GetTransactionsTable().Compute(
                        string.Format("Sum({0})", AppData.Database.GetTransactionsTable().AmountColumn.ColumnName), dateWhere + w));
                    // Adds postings to this account from entries that have no account of their
                    // own.
                    bval = bval + SumEntryAmounts(dateWhere, kvp.Value, filterExpression);
                    average += bval;
                    // Tests the running total, so the flag turns true once any period leaves the
                    // cumulative sum nonzero.
                    hasAny |= average != 0;
                    _ppl.Add(new XDate(dt), (double)bval,
                        string.Format("{0}\r\n{1}\r\n{2}", bval, FormatLabel(dt), kvp.Key.Name));
                    // Mean of all periods so far: sums 10, 20 and 30 give averages 10, 15 and 20.
                    _avg.Add(new XDate(dt), (double)(average / count));
                    AddXLabel(dt);
                    dt = dt.AddMonths(monthStep);
                }
                if ((i++ == 0))
                {
                    if (m_Filter.Count == 1)
                        SetTitle(string.Format(ResourceStrings2.LocalizedText169(), kvp.Key.Name));
                    else
                        SetTitle(ResourceStrings2.LocalizedText168());
                    graphPane.Legend.IsVisible = true;
                }
                // The average line is drawn only for a single account.
                if (m_Filter.Count == 1)
                {
                    LineItem _targetLine = graphPane.AddCurve(ResourceStrings2.LocalizedText015(), _avg, ChartBase.GetPurpleColor(), SymbolType.Default);
                    _targetLine.Line.Width = 2.5F;
                    _targetLine.Symbol.Fill.Type = FillType.Solid;
                }
                // With several accounts, an account whose running total is never nonzero gets no
                // bar.
                if (m_Filter.Count == 1 || hasAny)
                {
                    BarItem _barData = graphPane.AddBar(kvp.Key.Name, _ppl, ChartBase.seriesPalette[j++]);
                    // wenn mehr Balken als Farben in der Liste, wieder canz vorne anfangen..
                    if (!ChartBase.IsPaletteIndexValid(j))
                        j = 0;
                    _barData.Bar.Fill.Type = FillType.Solid;
                }
            }
        }
        else
            SetTitle(ResourceStrings2.LocalizedText165());
    }

    /// <summary>
    /// Selects transactions in the date range with a null account and matching p_Filter, then sums
    /// each entry's postings whose account equals p_Account. p_DateWhere must end in " and "
    /// because the null test is appended straight after it.
    /// </summary>
    internal static decimal SumEntryAmounts(string p_DateWhere, string p_Account, string p_Filter)
    {
        decimal sum = 0;
        string where = p_DateWhere + string.Format("({0} IS NULL)", AppData.Database.GetTransactionsTable().AccountsColumn.ColumnName);
        if (p_Filter != null)
            where = where + " AND (" + p_Filter + ")";
        EntriesRow entry;
        foreach (DataRow row in AppData.Database.GetTransactionsTable().Select(where))
        {
            entry = (EntriesRow)row;
            PostingsDataTable postings = AppData.Database.GetPostingsTable();
            string sumExpression = string.Format("Sum({0})", AppData.Database.GetTransactionsTable().AmountColumn.ColumnName);
            // {0} is filled with the postings account column name in the following Compute call.
            string postingWhere = "(EntryID='" + entry.ID.ToString() + "' AND {0}='" + p_Account + "')";
            sum = sum + ChartBase.ToDecimalOrZero(postings.Compute(sumExpression,
                string.Format(postingWhere, AppData.Database.GetPostingsTable().AccountColumn.ColumnName)));
        }
        return sum;
    }
}
