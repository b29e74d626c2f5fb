using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using ZedGraph;
using System.Drawing;

namespace calraFen
{
    /// <summary>
    /// Plots a running balance with one point every monthStep months, from startDate while the
    /// point date is not past endDate. The start value is the summed opening balances of the
    /// filtered accounts plus all filtered amounts before startDate.
    /// </summary>
    internal sealed class CumulativeSpendingChart : ChartBase
    {
        private readonly bool useDefaultFilter;

        public CumulativeSpendingChart(RectangleF rect, string filter, DateTime start, DateTime end, ChartSeriesKey period, bool defaultFilter) : base(rect, filter, start, end, period)
        {
            useDefaultFilter = defaultFilter;
        }

        protected override void BuildGraph()
        {
            PointPairList points = new PointPairList();
            // Either a fixed default filter or one built around the category column name.
            // filterExpression is appended afterwards in both cases.
            string filter = useDefaultFilter ? StringResolver.DecodeString(678239256) : string.Format(StringResolver.DecodeString(678256064), AppData.Database.GetTransactionsTable().GetCategoryColumn().ColumnName);
            string dateFilter;
            decimal openingBalance = new decimal(0);
            if (filterExpression != null) {
                filter = filter + StringResolver.DecodeString(678256110) + filterExpression + StringResolver.DecodeString(678247355);
            }
            // Opening balances live on the accounts table, so the transaction account column name
            // in filterExpression is rewritten to the accounts id column. The same expression can
            // then run there. A null filterExpression becomes an empty filter, which
            // DataTable.Compute applies to all rows.
            object openingSum = AppData.Database.GetAccountsTable().Compute(string.Format(StringResolver.DecodeString(678256099), AppData.Database.GetAccountsTable().GetOpeningBalanceColumn().ColumnName), (filterExpression == null ? string.Empty : filterExpression).Replace(AppData.Database.GetTransactionsTable().GetAccountColumn().ColumnName, AppData.Database.GetAccountsTable().GetIdColumn().ColumnName));
            // Compute returns DBNull when no row matches; both DBNull and null count as zero.
            openingBalance = openingSum == DBNull.Value || openingSum == null ? new decimal(0) : (decimal)openingSum;
            DateTime date = startDate;
            dateFilter = string.Format(StringResolver.DecodeString(678256114) + date.ToString(StringResolver.DecodeString(678255872)) + StringResolver.DecodeString(678233727), AppData.Database.GetTransactionsTable().GetDateColumn().ColumnName);
            // Amounts dated before startDate are summed first, so the first plotted point
            // continues from the earlier total instead of from the opening balance alone.
            decimal balance = ChartBase.ToDecimalOrZero(AppData.Database.GetTransactionsTable().Compute(string.Format(StringResolver.DecodeString(678255889), AppData.Database.GetTransactionsTable().GetAmountColumn().ColumnName), dateFilter + filter));
            balance = balance + openingBalance;
            LineItem curve;
            while (date <= endDate) {
                // Each pass sums only the window from date to date plus monthStep months and adds
                // it to the carried balance.
                dateFilter = string.Format(StringResolver.DecodeString(678255904) + date.ToString(StringResolver.DecodeString(678255872)) + StringResolver.DecodeString(678255927) + date.AddMonths(monthStep).ToString(StringResolver.DecodeString(678255872)) + StringResolver.DecodeString(678233727), AppData.Database.GetTransactionsTable().GetDateColumn().ColumnName);
                balance = balance + ChartBase.ToDecimalOrZero(AppData.Database.GetTransactionsTable().Compute(string.Format(StringResolver.DecodeString(678255889), AppData.Database.GetTransactionsTable().GetAmountColumn().ColumnName), dateFilter + filter));
                // The point for a window's start date already includes that window's amounts. For
                // example, with monthStep 3 and a start on the first of January and an end on the
                // last of December, points fall on January, April, July and October. The next step
                // lands past endDate and ends the loop.
                points.Add(new XDate(date), (double)balance);
                this.AddXLabel(date);
                date = date.AddMonths(monthStep);
            }
            this.SetTitle(string.Format(ResourceStrings2.LocalizedText163(), startDate.ToString(StringResolver.DecodeString(678256072)), endDate.ToString(StringResolver.DecodeString(678256072))));
            curve = graphPane.AddCurve(ResourceStrings2.LocalizedText162(), points, Color.Black, SymbolType.Circle);
            curve.Line.Width = 2.5f;
            curve.Line.GradientFill = new Fill(ChartBase.GetRedColor(), ChartBase.GetTealColor());
            curve.Line.GradientFill.Type = FillType.GradientByY;
            // With GradientByY over -1..1, the line takes the first (red) colour at or below -1
            // and the second (teal) at or above +1. The colour change therefore sits practically
            // at a zero balance.
            curve.Line.GradientFill.RangeMin = -1d;
            curve.Line.GradientFill.RangeMax = 1d;
            curve.Line.GradientFill.SecondaryValueGradientColor = Color.Empty;
            curve.Symbol.Size = 4f;
            curve.Symbol.Fill = new Fill(Color.Black);
            curve.Symbol.Border.IsVisible = false;
            curve.Symbol.Fill.Type = FillType.Solid;
        }
    }
    /// <summary>
    /// Compares, per budgeted category, the amount spent since startDate with the category budget
    /// multiplied by the number of months covered.
    /// </summary>
    internal sealed class BudgetComparisonChart : ChartBase
    {
        private RectangleF paneRect;
        private readonly Dictionary<bralevoComboBoxItem, string> categories;

        /// <summary>
        /// paneRect is kept because BuildGraph replaces graphPane with a BudgetGraphPane of the
        /// same size.
        /// </summary>
        public BudgetComparisonChart(RectangleF rect, string filter, DateTime start, DateTime end, ChartSeriesKey period, Dictionary<bralevoComboBoxItem, string> categoryFilters) : base(rect, filter, start, end, period, false)
        {
            paneRect = rect;
            categories = categoryFilters;
        }

        protected override void BuildGraph()
        {
            List<ChartLimits> limits = new List<ChartLimits>();
            DateTime periodEnd = startDate;
            if (categories != null && categories.Count > 0) {
                int months = 0;
                // periodEnd ends on the first step past endDate, so the compared period can reach
                // beyond endDate. For example, a start on the first of January, an end in
                // mid-March and monthStep 1 give months = 3 and a periodEnd on the first of April.
                while (periodEnd <= endDate) {
                    months += monthStep;
                    periodEnd = periodEnd.AddMonths(monthStep);
                }
                Data.CategoriesRow category;
                string categoryFilter, dateFilter;
                decimal sum, spent;
                ChartLimits total;
                foreach (KeyValuePair<bralevoComboBoxItem, string> pair in categories) {
                    category = AppData.Database.GetEntriesTable().FindById(pair.Key.ID);
                    // Only existing categories with a non-null budget above zero get a bar; all
                    // others are left out of the total as well.
                    if (category != null && !category.IsBudgetNull() && category.Budget > new decimal(0)) {
                        categoryFilter = string.Format(StringResolver.DecodeString(678255939) + pair.Value + StringResolver.DecodeString(678255952), AppData.Database.GetTransactionsTable().GetCategoryColumn().ColumnName);
                        if (filterExpression != null) {
                            categoryFilter = categoryFilter + StringResolver.DecodeString(678256110) + filterExpression + StringResolver.DecodeString(678247355);
                        }
                        spent = new decimal(0);
                        dateFilter = string.Format(StringResolver.DecodeString(678255904) + startDate.ToString(StringResolver.DecodeString(678255872)) + StringResolver.DecodeString(678255927) + periodEnd.ToString(StringResolver.DecodeString(678255872)) + StringResolver.DecodeString(678233727), AppData.Database.GetTransactionsTable().GetDateColumn().ColumnName);
                        sum = ChartBase.ToDecimalOrZero(AppData.Database.GetTransactionsTable().Compute(string.Format(StringResolver.DecodeString(678255889), AppData.Database.GetTransactionsTable().GetAmountColumn().ColumnName), dateFilter + categoryFilter));
                        // Adds what SumEntryAmounts returns for the same date window and category
                        // filter to the transaction sum.
                        sum = sum + AccountSeriesChart.SumEntryAmounts(dateFilter + " AND ", pair.Value, filterExpression);
                        // A positive net sum (more in than out) counts as nothing spent. A
                        // negative net sum is flipped to a positive spending amount, so -120
                        // becomes 120.
                        if (sum < new decimal(0)) {
                            spent = spent + sum * new decimal(-1);
                        }
                        // The budget scales with the period length: a budget of 50 over months = 3
                        // gives 150.
                        limits.Add(new ChartLimits(category.Name, spent, category.Budget * months));
                    }
                }
                {
                    // The total row sums both limits of every category row. It is only added when
                    // the summed UpperLimit is above zero.
                    total = new ChartLimits(ResourceStrings2.LocalizedText182(), new decimal(0), new decimal(0));
                    foreach (ChartLimits item in limits) {
                        total.UpperLimit = total.UpperLimit + item.UpperLimit;
                        total.LowerLimit = total.LowerLimit + item.LowerLimit;
                    }
                    if (total.UpperLimit > new decimal(0)) {
                        limits.Add(total);
                    }
                }
            }
            // The pane is rebuilt even when limits is empty, so the previous graph is never kept.
            // Axes are hidden because BudgetGraphPane draws its own layout.
            graphPane = new BudgetGraphPane(paneRect, limits, startDate, periodEnd);
            graphPane.XAxis.IsVisible = false;
            graphPane.YAxis.IsVisible = false;
            // With no budgeted category, only the title from LocalizedText117 is set and
            // ApplyLayout is skipped.
            if (limits.Count > 0) {
                this.ApplyLayout(string.Format(ResourceStrings2.LocalizedText161(), startDate.ToString(StringResolver.DecodeString(678256072)), endDate.ToString(StringResolver.DecodeString(678256072))), false);
                return;
            }
            SetTitle(ResourceStrings2.LocalizedText117());
        }
    }
}
