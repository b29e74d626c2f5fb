/*
 * Builds a monthly income-versus-expenses chart from the transactions table. It walks from
 * startDate to endDate in steps of monthStep months. For each period it takes two aggregates from
 * DataTable.Compute and adds a point to five series: income, expenses, revenue, and two running
 * averages. The three flags passed to the constructor choose the base row filter, the sign used
 * for expenses, and whether the revenue and average curves are drawn. startDate, endDate,
 * monthStep, filterExpression and graphPane come from ChartBase, and BuildGraph reads them as they
 * are at the time it is called.
 */
using calraFen;
using System;
using System.Drawing;
using System.Windows.Forms;
using ZedGraph;

internal sealed class MonthlyBalanceChart : ChartBase
{
  /// <summary>
  /// Chooses which of the two base filters BuildGraph starts from.
  /// </summary>
  private readonly bool additionalValue1;
  /// <summary>
  /// When set, expenses keep their raw value and the revenue curve is drawn. When clear, expenses
  /// are plotted as absolute values.
  /// </summary>
  private readonly bool additionalValue2;
  /// <summary>
  /// When set, the running-average curves for income and expenses are added.
  /// </summary>
  private readonly bool additionalValue3;

  public MonthlyBalanceChart(RectangleF rectangle, string name, DateTime firstDate, DateTime lastDate, ChartSeriesKey interval, bool _additionalValue1, bool _additionalValue2, bool _additionalValue3) : base(rectangle, name, firstDate, lastDate, interval)
  {
    this.additionalValue1 = _additionalValue1;
    this.additionalValue2 = _additionalValue2;
    this.additionalValue3 = _additionalValue3;
  }

  protected override void BuildGraph()
  {
    PointPairList income_line = new PointPairList();
    PointPairList expenses_line = new PointPairList();
    PointPairList amount_line = new PointPairList();
    PointPairList revenue_line = new PointPairList();
    PointPairList expenses_abs_line = new PointPairList();
    decimal sum_in = 0;
    decimal sum_ex = 0;
    // The filter is either a fixed string or one built around the operation-type column name. It
    // is later appended after each period's date condition.
    string filter = additionalValue1 ? StringResolver.DecodeString(678239256) : String.Format(StringResolver.DecodeString(678256064), AppData.Database.GetTransactionsTable().GetOperationTypeColumn().ColumnName);

    // The extra user filter is only appended when it is non-null, wrapped between two fixed
    // delimiter strings.
    if (filterExpression != null)
    {
      filter = filter + StringResolver.DecodeString(678256110) + filterExpression + StringResolver.DecodeString(678247355);
    }

    string filter_without_date;

    DateTime date = startDate;

    int month_counter = 0;

    // monthStep must be positive for this loop to end. For example, Jan 1 to Mar 1 with monthStep
    // 1 runs three times, for Jan, Feb and Mar, leaving month_counter at 3.
    while (date <= endDate)
    {
      month_counter++;

      // The date condition spans from date to date plus monthStep, with both ends formatted the
      // same way. The date column name is inserted through String.Format.
      filter_without_date = String.Format(StringResolver.DecodeString(678255904) + date.ToString(StringResolver.DecodeString(678255872)) + StringResolver.DecodeString(678255927)
        + date.AddMonths(monthStep).ToString(StringResolver.DecodeString(678255872)) + StringResolver.DecodeString(678233727), AppData.Database.GetTransactionsTable().GetDateColumn().ColumnName);

      // Income and expenses use the same aggregate over the value column. They differ only in the
      // value condition appended after the date and base filters.
      decimal in_value = ToDecimalOrZero(AppData.Database.GetTransactionsTable().Compute(String.Format(StringResolver.DecodeString(678255889), AppData.Database.GetTransactionsTable().GetValueColumn().ColumnName),
        filter_without_date + filter + String.Format(StringResolver.DecodeString(678255760), AppData.Database.GetTransactionsTable().GetValueColumn().ColumnName)));

      income_line.Add(new ZedGraph.XDate(date), (double)in_value);
      sum_in = sum_in + in_value;

      // Running average per step, not per calendar month. With monthStep 3 it is an average per
      // quarter. Incomes of 100 then 200 give points of 100 and 150.
      amount_line.Add(new ZedGraph.XDate(date), (double)sum_in / month_counter);

      decimal ex_value = ToDecimalOrZero(AppData.Database.GetTransactionsTable().Compute(String.Format(StringResolver.DecodeString(678255889), AppData.Database.GetTransactionsTable().GetValueColumn().ColumnName),
        filter_without_date + filter + String.Format(StringResolver.DecodeString(678255779), AppData.Database.GetTransactionsTable().GetValueColumn().ColumnName)));

      // With the flag set, sum_ex decreases, so its average plots below zero. Without it, both the
      // bar and the average are positive magnitudes.
      if (additionalValue2)
      {
        expenses_line.Add(new ZedGraph.XDate(date), (double)ex_value);
        sum_ex = sum_ex - Math.Abs(ex_value);
      }
      else
      {
        expenses_line.Add(new ZedGraph.XDate(date), (double)Math.Abs(ex_value));
        sum_ex = sum_ex + Math.Abs(ex_value);
      }

      expenses_abs_line.Add(new ZedGraph.XDate(date), (double)sum_ex / month_counter);

      // Revenue always adds the raw expense value, whatever the flag does to the plotted expense
      // bar.
      decimal rev_value = in_value + ex_value;

      revenue_line.Add(new ZedGraph.XDate(date), (double)rev_value);

      AddXLabel(date);

      date = date.AddMonths(monthStep);
    }

    string str_interval = string.Empty;

    // Only steps of 1, 3, 6 and 12 have a label. Any other step leaves the interval text empty in
    // the title.
    switch (monthStep)
    {
      case 1:
        str_interval = ResourceStrings2.LocalizedText108();
        break;
      case 3:
        str_interval = ResourceStrings2.LocalizedText151();
        break;
      case 6:
        str_interval = ResourceStrings2.LocalizedText085();
        break;
      case 12:
        str_interval = ResourceStrings2.LocalizedText006();
        break;
    }

    SetTitle(string.Format(ResourceStrings2.LocalizedText164(), str_interval));

    graphPane.Legend.IsVisible = true;

    // The revenue line is added before the bars, so it comes first in the pane's curve list.
    if (additionalValue2)
    {
      LineItem revenueCurve = graphPane.AddCurve(ResourceStrings2.LocalizedText179(), revenue_line, GetPurpleColor(), SymbolType.Circle);
      revenueCurve.Line.Width = 2.5F;
      revenueCurve.Symbol.Fill.Type = FillType.Solid;
      revenueCurve.Symbol.Fill.Color = System.Drawing.Color.Black;
      revenueCurve.Symbol.Border.IsVisible = false;
      revenueCurve.Symbol.Size = 4;
    }

    BarItem income_curve = graphPane.AddBar(ResourceStrings2.LocalizedText089(), income_line, GetGreenColor());
    BarItem expend_curve = graphPane.AddBar(ResourceStrings2.LocalizedText228(), expenses_line, GetBlueColor());
    income_curve.Bar.Fill.Type = FillType.Solid;
    expend_curve.Bar.Fill.Type = FillType.Solid;

    // Both average curves are added together or not at all.
    if (additionalValue3)
    {
      LineItem amountAverageCurve = graphPane.AddCurve(ResourceStrings2.LocalizedText166(), amount_line, GetTealColor(), SymbolType.Circle);
      amountAverageCurve.Line.Width = 2.5F;
      amountAverageCurve.Symbol.Fill.Type = FillType.Solid;
      amountAverageCurve.Symbol.Fill.Color = System.Drawing.Color.Black;
      amountAverageCurve.Symbol.Border.IsVisible = false;
      amountAverageCurve.Symbol.Size = 4;

      LineItem expenseAverageCurve = graphPane.AddCurve(ResourceStrings2.LocalizedText167(), expenses_abs_line, GetRedColor(), SymbolType.Circle);
      expenseAverageCurve.Line.Width = 2.5F;
      expenseAverageCurve.Symbol.Fill.Type = FillType.Solid;
      expenseAverageCurve.Symbol.Fill.Color = System.Drawing.Color.Black;
      expenseAverageCurve.Symbol.Border.IsVisible = false;
      expenseAverageCurve.Symbol.Size = 4;
    }
  }
}
