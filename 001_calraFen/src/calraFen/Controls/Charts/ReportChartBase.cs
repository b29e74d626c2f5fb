/*
 * Abstract base for report charts that only passes bounds, title, date range and period through to
 * ChartBase.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using ZedGraph;
using static calraFen.Data;
using calraFen;

internal abstract class ReportChartBase : ChartBase
{
    public ReportChartBase(RectangleF p_Bounds, string p_ChartTitle, DateTime p_DateFrom, DateTime p_DateTo, ChartSeriesKey p_Period)
        : base(p_Bounds, p_ChartTitle, p_DateFrom, p_DateTo, p_Period)
    {
    }
}
