using System;
using System.Collections.Generic;
using ZedGraph;
using System.Drawing;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;

namespace calraFen
{
    internal abstract class ChartBase
    {
        protected readonly string filterExpression;
        protected readonly DateTime startDate;
        protected readonly DateTime endDate;
        protected GraphPane graphPane;
        protected readonly int monthStep;
        protected static Color[] seriesPalette;

        protected abstract void BuildGraph();

        protected StringCollection xLabels = new StringCollection();

        public ChartBase(RectangleF rect, string filter, DateTime start, DateTime end, ChartSeriesKey period, bool imagePane)
        {
            if (imagePane) {
                graphPane = new ChartImagePane(rect, string.Empty, string.Empty, string.Empty);
            } else {
                graphPane = new GraphPane(rect, string.Empty, string.Empty, string.Empty);
            }
            filterExpression = filter;
            startDate = start;
            endDate = end;
            monthStep = (int)period;
            this.InitPalette();
        }

        public ChartBase(RectangleF rect, string filter, DateTime start, DateTime end, ChartSeriesKey period) : this(rect, filter, start, end, period, false)
        {
        }

        protected static decimal ToDecimalOrZero(object value)
        {
            if (value == null) {
                return new decimal(0);
            }
            if (value is DBNull) {
                return new decimal(0);
            }
            return (decimal)value;
        }

        protected void SetTitle(string title)
        {
            this.ApplyLayout(title, true);
        }

        protected void ApplyLayout(string title, bool setDateRange)
        {
            graphPane.CurveList.Clear();
            graphPane.GraphObjList.Clear();
            graphPane.IsFontsScaled = false;
            graphPane.Chart.Border.IsVisible = false;
            graphPane.XAxis.MajorTic.IsInside = false;
            graphPane.XAxis.MajorTic.IsOpposite = false;
            graphPane.YAxis.MajorTic.IsOpposite = false;
            graphPane.YAxis.MajorTic.IsInside = false;
            graphPane.XAxis.MinorTic.IsAllTics = false;
            graphPane.XAxis.Type = AxisType.Text;
            graphPane.XAxis.Scale.FontSpec.Angle = 90f;
            graphPane.XAxis.Scale.AlignH = AlignH.Center;
            graphPane.XAxis.Scale.Align = AlignP.Inside;
            graphPane.XAxis.Scale.FontSpec.Size = 11.25f;
            graphPane.YAxis.Scale.FontSpec.Size = 11.25f;
            graphPane.Border.IsVisible = false;
            graphPane.Fill.IsVisible = false;
            graphPane.YAxis.MinorTic.IsAllTics = false;
            graphPane.YAxis.Scale.Mag = 0;
            graphPane.YAxis.Scale.Mag = 0;
            graphPane.YAxis.Title.IsOmitMag = true;
            graphPane.XAxis.Title.IsOmitMag = true;
            graphPane.Title.Text = title;
            graphPane.XAxis.Title.Text = string.Empty;
            graphPane.YAxis.Title.Text = string.Empty;
            graphPane.Legend.IsVisible = false;
            graphPane.YAxis.Scale.Format = StringResolver.DecodeString(678256048);
            graphPane.YAxis.MajorGrid.IsVisible = true;
            graphPane.YAxis.MajorGrid.DashOff = 0f;
            graphPane.YAxis.MajorGrid.Color = Color.DarkGray;
            if (xLabels.Count > 0) {
                for (int i = 0; i < xLabels.Count; i++) {
                    if (xLabels[i].Length > 27) {
                        xLabels[i] = xLabels[i].Substring(0, 25) + StringResolver.DecodeString(678239690);
                    }
                }
                graphPane.XAxis.Scale.TextLabels = new string[(xLabels.Count)];
                xLabels.CopyTo(graphPane.XAxis.Scale.TextLabels, 0);
                return;
            }
            graphPane.XAxis.Scale.Format = StringResolver.DecodeString(678256072);
            graphPane.XAxis.Type = AxisType.Date;
            graphPane.XAxis.Scale.MajorUnit = DateUnit.Month;
            graphPane.XAxis.Scale.MajorStep = 1d;
            if (setDateRange) {
                XDate date = new XDate(startDate);
                graphPane.XAxis.Scale.Min = date;
                date = new XDate(endDate);
                graphPane.XAxis.Scale.Max = date;
            }
        }

        public static string FormatPeriodLabel(DateTime date, ChartSeriesKey period)
        {
            if (period == ChartSeriesKey.VMonth) {
                return date.ToString(StringResolver.DecodeString(678256072));
            }
            if (period == ChartSeriesKey.VQuarter) {
                return string.Format(ResourceStrings2.LocalizedText152(), Math.Ceiling((decimal)date.Month / 3), date.Year);
            }
            if (period == ChartSeriesKey.VHalfYear) {
                return string.Format(ResourceStrings2.LocalizedText086(), Math.Ceiling((decimal)date.Month / 6), date.Year);
            }
            if (period == ChartSeriesKey.VYear) {
                return date.Year.ToString();
            }
            return string.Empty;
        }

        protected string FormatLabel(DateTime date)
        {
            return FormatPeriodLabel(date, (ChartSeriesKey)monthStep);
        }

        protected void AddXLabel(DateTime date)
        {
            xLabels.Add(FormatLabel(date));
        }

        public GraphPane GetGraphPane()
        {
            BuildGraph();
            return graphPane;
        }

        internal static Color GetBlueColor()
        {
            return Color.FromArgb(122, 161, 230);
        }

        internal static Color GetGreenColor()
        {
            return Color.FromArgb(66, 185, 32);
        }

        internal static Color GetYellowColor()
        {
            return Color.FromArgb(255, 231, 132);
        }

        internal static Color GetRedColor()
        {
            return Color.FromArgb(192, 81, 74);
        }

        internal static Color GetTealColor()
        {
            return Color.FromArgb(66, 138, 107);
        }

        internal static Color GetPurpleColor()
        {
            return Color.FromArgb(165, 89, 123);
        }

        protected static bool IsPaletteIndexValid(int index)
        {
            return index < seriesPalette.Length;
        }

        internal static Color GetPaletteColor(int index)
        {
            if (IsPaletteIndexValid(index)) {
                return seriesPalette[index];
            }
            return Color.White;
        }

        private void InitPalette()
        {
            if (seriesPalette != null) {
                return;
            }
            seriesPalette = new Color[] {
                Color.FromArgb(92, 131, 180),
                Color.FromArgb(165, 88, 124),
                Color.FromArgb(108, 124, 101),
                Color.FromArgb(230, 121, 99),
                Color.FromArgb(91, 160, 154),
                Color.FromArgb(207, 93, 96),
                Color.FromArgb(70, 136, 106),
                Color.FromArgb(245, 163, 97),
                Color.FromArgb(158, 153, 88),
                Color.FromArgb(255, 140, 90),
                Color.FromArgb(90, 130, 181),
                Color.FromArgb(165, 89, 123),
                Color.FromArgb(107, 125, 99),
                Color.FromArgb(90, 162, 156),
                Color.FromArgb(206, 93, 99),
                Color.FromArgb(123, 150, 173),
                Color.FromArgb(82, 142, 132),
                Color.FromArgb(189, 203, 148),
                Color.FromArgb(165, 97, 99),
                Color.FromArgb(75, 142, 173),
                Color.FromArgb(255, 231, 132),
                Color.FromArgb(74, 97, 148),
                Color.FromArgb(198, 81, 74),
                Color.FromArgb(140, 182, 99),
                Color.FromArgb(132, 166, 214)
            };
        }
    }
    public sealed class TextHintScope : IDisposable
    {
        private Graphics graphics;
        private System.Drawing.Text.TextRenderingHint previousHint;

        public TextHintScope(Graphics target)
        {
            graphics = target;
            previousHint = graphics.TextRenderingHint;
            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
        }

        public void Dispose()
        {
            graphics.TextRenderingHint = previousHint;
        }
    }
}
