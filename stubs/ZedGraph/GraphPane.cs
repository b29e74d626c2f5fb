// Stand-in for the ZedGraph chart library (ZedGraph.dll): GraphPane holds a chart's title, axes, legend and curves
// and draws them with System.Drawing - bars grouped per x value, lines with symbols, pie slices with their labels,
// axes with tic labels (text, date or number scale), grid lines and the legend.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ZedGraph
{
    public class GraphPane
    {
        public RectangleF Rect;
        public Label Title;
        public XAxis XAxis;
        public YAxis YAxis;
        public Legend Legend = new Legend();
        public Border Border = new Border();
        public Chart Chart = new Chart();
        public Fill Fill = new Fill(Color.White, Color.LightGoldenrodYellow);
        public bool IsFontsScaled = true;
        public List<CurveItem> CurveList = new List<CurveItem>();
        /// <summary>
        /// Nothing in GraphObjList is ever drawn in this stub, whereas ZedGraph draws the pane's
        /// graph objects (text, boxes, arrows and the like) as part of the pane.
        /// </summary>
        public List<object> GraphObjList = new List<object>();

        public GraphPane(RectangleF rect, string title, string xTitle, string yTitle)
        {
            Rect = rect;
            Title = new Label(title);
            XAxis = new XAxis(xTitle);
            YAxis = new YAxis(yTitle);
        }

        public LineItem AddCurve(string label, PointPairList points, Color color, SymbolType symbolType)
        {
            LineItem curve = new LineItem(label, points, color, symbolType);
            CurveList.Add(curve);
            return curve;
        }

        public BarItem AddBar(string label, PointPairList points, Color color)
        {
            BarItem bar = new BarItem(label, points, color);
            CurveList.Add(bar);
            return bar;
        }

        public PieItem AddPieSlice(double value, Color color, double displacement, string label)
        {
            PieItem slice = new PieItem(value, color, displacement, label);
            CurveList.Add(slice);
            return slice;
        }

        /// <summary>The pane drawn into a bitmap of its size.</summary>
        public Bitmap GetImage()
        {
            Bitmap bitmap = new Bitmap(Math.Max(1, (int)Rect.Width), Math.Max(1, (int)Rect.Height));
            using (Graphics g = Graphics.FromImage(bitmap)) {
                RectangleF rect = Rect;
                Rect = new RectangleF(0, 0, rect.Width, rect.Height);
                try {
                    Draw(g);
                } finally {
                    Rect = rect;
                }
            }
            return bitmap;
        }

        public virtual void Draw(Graphics g)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            if (Fill.IsVisible) {
                using (Brush brush = Fill.MakeBrush(Rect, 0, 0)) {
                    g.FillRectangle(brush, Rect);
                }
            }
            if (Border.IsVisible) {
                g.DrawRectangle(Pens.Black, Rect.X, Rect.Y, Rect.Width - 1, Rect.Height - 1);
            }
            RectangleF area = RectangleF.Inflate(Rect, -8, -8);
            if (Title.IsVisible && !string.IsNullOrEmpty(Title.Text)) {
                using (Font font = MakeFont(16f, FontStyle.Bold)) {
                    SizeF size = g.MeasureString(Title.Text, font, (int)area.Width);
                    StringFormat format = new StringFormat();
                    format.Alignment = StringAlignment.Center;
                    g.DrawString(Title.Text, font, Brushes.Black, new RectangleF(area.X, area.Y, area.Width, size.Height), format);
                    area.Y += size.Height + 4;
                    area.Height -= size.Height + 4;
                }
            }
            if (Legend.IsVisible && CurveList.Count > 0) {
                // This stub places the legend in rows along the bottom of the area, whereas
                // ZedGraph places it at the top of the pane by default.
                area.Height -= DrawLegend(g, area);
            }
            if (area.Width > 10 && area.Height > 10) {
                DrawChart(g, area);
            }
        }

        protected Font MakeFont(float size, FontStyle style)
        {
            float scale = IsFontsScaled ? Math.Max(0.1f, (Rect.Width + Rect.Height) / 2f / 576f) : 1f;
            return new Font(FontFamily.GenericSansSerif, Math.Max(1f, size * scale), style, GraphicsUnit.Point);
        }

        // One row after the other at the bottom of the area; returns the height used.
        private float DrawLegend(Graphics g, RectangleF area)
        {
            using (Font font = MakeFont(12f, FontStyle.Regular)) {
                float line = font.GetHeight(g) + 2, x = area.Left, rows = 1;
                foreach (CurveItem curve in CurveList) {
                    float width = 20 + g.MeasureString(curve.Label.Text, font).Width + 10;
                    if (x + width > area.Right && x > area.Left) {
                        x = area.Left;
                        rows++;
                    }
                    x += width;
                }
                float y = area.Bottom - rows * line;
                x = area.Left;
                foreach (CurveItem curve in CurveList) {
                    float width = 20 + g.MeasureString(curve.Label.Text, font).Width + 10;
                    if (x + width > area.Right && x > area.Left) {
                        x = area.Left;
                        y += line;
                    }
                    LineItem lineItem = curve as LineItem;
                    if (lineItem != null) {
                        using (Pen pen = new Pen(lineItem.Line.Color, lineItem.Line.Width)) {
                            g.DrawLine(pen, x, y + line / 2, x + 16, y + line / 2);
                        }
                        DrawSymbol(g, lineItem.Symbol, x + 8, y + line / 2);
                    } else {
                        using (Brush brush = new SolidBrush(curve is BarItem ? ((BarItem)curve).Bar.Fill.Color : curve.Color)) {
                            g.FillRectangle(brush, x, y + 2, 16, line - 4);
                        }
                    }
                    g.DrawString(curve.Label.Text, font, Brushes.Black, x + 20, y);
                    x += width;
                }
                return rows * line + 4;
            }
        }

        /// <summary>Draws what lies inside the title and legend: pie slices, or the axes with bars and lines.</summary>
        protected virtual void DrawChart(Graphics g, RectangleF area)
        {
            if (CurveList.Count > 0 && CurveList.TrueForAll(c => c is PieItem)) {
                DrawPies(g, area);
                return;
            }
            bool ordinal = XAxis.Type == AxisType.Text;
            bool hasBars = false;
            int count = 0;
            double xMin = double.MaxValue, xMax = double.MinValue, yMin = double.MaxValue, yMax = double.MinValue;
            foreach (CurveItem curve in CurveList) {
                if (curve is PieItem) {
                    continue;
                }
                hasBars |= curve is BarItem;
                count = Math.Max(count, curve.Points.Count);
                for (int i = 0; i < curve.Points.Count; i++) {
                    double x = ordinal ? i + 1 : curve.Points[i].X;
                    xMin = Math.Min(xMin, x);
                    xMax = Math.Max(xMax, x);
                    yMin = Math.Min(yMin, curve.Points[i].Y);
                    yMax = Math.Max(yMax, curve.Points[i].Y);
                }
            }
            if (yMin > yMax) {
                yMin = 0;
                yMax = 1;
            }
            if (hasBars) {
                yMin = Math.Min(0, yMin);
                yMax = Math.Max(0, yMax);
            }
            double slot;
            if (ordinal) {
                if (count == 0 && XAxis.Scale.TextLabels != null) {
                    count = XAxis.Scale.TextLabels.Length;
                }
                xMin = 0.5;
                xMax = Math.Max(1, count) + 0.5;
                slot = 1;
            } else {
                if (!double.IsNaN(XAxis.Scale.Min)) {
                    xMin = XAxis.Scale.Min;
                }
                if (!double.IsNaN(XAxis.Scale.Max)) {
                    xMax = XAxis.Scale.Max;
                }
                if (xMin > xMax) {
                    xMin = 0;
                    xMax = 1;
                }
                slot = count > 1 ? (xMax - xMin) / (count - 1) : 1;
                if (hasBars) {
                    xMin -= slot / 2;
                    xMax += slot / 2;
                }
            }
            if (xMax <= xMin) {
                xMax = xMin + 1;
            }
            if (yMax <= yMin) {
                yMax = yMin + 1;
            }
            // Only the x axis reads Scale.Min and Scale.Max here, so the y range always comes from
            // the data, widened out to whole steps; ZedGraph keeps a Min or Max that has been set
            // on either axis.
            double yStep = NiceStep((yMax - yMin) / 5);
            yMin = Math.Floor(yMin / yStep) * yStep;
            yMax = Math.Ceiling(yMax / yStep) * yStep;

            List<KeyValuePair<double, string>> yTics = new List<KeyValuePair<double, string>>();
            for (double y = yMin; y <= yMax + yStep / 2; y += yStep) {
                // The y axis is always laid out and labelled as linear in this stub, whatever
                // YAxis.Type holds; ZedGraph also applies the other axis types, such as log, to
                // the y axis.
                yTics.Add(new KeyValuePair<double, string>(y, YAxis.Scale.FormatValue(y, AxisType.Linear)));
            }
            List<KeyValuePair<double, string>> xTics = MakeXTics(ordinal, count, xMin, xMax);

            using (Font xFont = MakeFont(XAxis.Scale.FontSpec.Size, FontStyle.Regular))
            using (Font yFont = MakeFont(YAxis.Scale.FontSpec.Size, FontStyle.Regular))
            using (Font titleFont = MakeFont(14f, FontStyle.Bold)) {
                RectangleF plot = area;
                if (YAxis.IsVisible) {
                    float width = 0;
                    foreach (KeyValuePair<double, string> tic in yTics) {
                        width = Math.Max(width, g.MeasureString(tic.Value, yFont).Width);
                    }
                    float titleWidth = string.IsNullOrEmpty(YAxis.Title.Text) ? 0 : titleFont.GetHeight(g) + 4;
                    plot.X += width + 6 + titleWidth;
                    plot.Width -= width + 6 + titleWidth;
                    plot.Y += yFont.GetHeight(g) / 2;
                    plot.Height -= yFont.GetHeight(g) / 2;
                }
                if (XAxis.IsVisible) {
                    bool upright = Math.Abs(XAxis.Scale.FontSpec.Angle) > 45;
                    float extent = 0;
                    foreach (KeyValuePair<double, string> tic in xTics) {
                        SizeF size = g.MeasureString(tic.Value, xFont);
                        extent = Math.Max(extent, upright ? size.Width : size.Height);
                    }
                    float titleHeight = string.IsNullOrEmpty(XAxis.Title.Text) ? 0 : titleFont.GetHeight(g) + 4;
                    plot.Height -= Math.Min(extent + 6 + titleHeight, plot.Height / 2);
                    plot.Width -= 8;
                }
                if (plot.Width < 4 || plot.Height < 4) {
                    return;
                }
                Func<double, float> px = x => plot.Left + (float)((x - xMin) / (xMax - xMin)) * plot.Width;
                Func<double, float> py = y => plot.Bottom - (float)((y - yMin) / (yMax - yMin)) * plot.Height;

                if (YAxis.MajorGrid.IsVisible) {
                    using (Pen pen = new Pen(YAxis.MajorGrid.Color)) {
                        // The dash lengths are not used here, so any positive DashOff gives the
                        // pen's standard dash; ZedGraph builds the grid's dash pattern from DashOn
                        // and DashOff.
                        if (YAxis.MajorGrid.DashOff > 0) {
                            pen.DashStyle = DashStyle.Dash;
                        }
                        foreach (KeyValuePair<double, string> tic in yTics) {
                            g.DrawLine(pen, plot.Left, py(tic.Key), plot.Right, py(tic.Key));
                        }
                    }
                }
                if (Chart.Border.IsVisible) {
                    g.DrawRectangle(Pens.Black, plot.X, plot.Y, plot.Width, plot.Height);
                }
                if (YAxis.IsVisible) {
                    DrawYAxis(g, plot, yTics, py, yFont, titleFont);
                }
                if (XAxis.IsVisible) {
                    DrawXAxis(g, plot, xTics, px, xFont, titleFont);
                }
                DrawBars(g, plot, ordinal, slot, px, py);
                DrawLines(g, ordinal, px, py);
            }
        }

        private List<KeyValuePair<double, string>> MakeXTics(bool ordinal, int count, double xMin, double xMax)
        {
            List<KeyValuePair<double, string>> tics = new List<KeyValuePair<double, string>>();
            if (ordinal) {
                string[] labels = XAxis.Scale.TextLabels;
                for (int i = 1; i <= count; i++) {
                    tics.Add(new KeyValuePair<double, string>(i, labels != null && i <= labels.Length ? labels[i - 1] : i.ToString()));
                }
            } else if (XAxis.Type == AxisType.Date) {
                DateTime date = DateTime.FromOADate(Math.Ceiling(xMin));
                int step = Math.Max(1, (int)XAxis.Scale.MajorStep);
                if (XAxis.Scale.MajorUnit != DateUnit.Day) {
                    date = XAxis.Scale.MajorUnit == DateUnit.Year ? new DateTime(date.Year, 1, 1) : new DateTime(date.Year, date.Month, 1);
                    if (date.ToOADate() < xMin) {
                        date = Next(date, step);
                    }
                }
                for (int i = 0; date.ToOADate() <= xMax && i < 120; i++) {
                    tics.Add(new KeyValuePair<double, string>(date.ToOADate(), XAxis.Scale.FormatValue(date.ToOADate(), AxisType.Date)));
                    date = Next(date, step);
                }
            } else {
                // The step for a linear x axis is always worked out from the range here, and
                // XAxis.Scale.MajorStep is ignored; in ZedGraph, setting MajorStep fixes the step.
                double step = NiceStep((xMax - xMin) / 5);
                for (double x = Math.Ceiling(xMin / step) * step; x <= xMax; x += step) {
                    tics.Add(new KeyValuePair<double, string>(x, XAxis.Scale.FormatValue(x, AxisType.Linear)));
                }
            }
            return tics;
        }

        private DateTime Next(DateTime date, int step)
        {
            switch (XAxis.Scale.MajorUnit) {
                case DateUnit.Year:
                    return date.AddYears(step);
                case DateUnit.Month:
                    return date.AddMonths(step);
                default:
                    return date.AddDays(step);
            }
        }

        private static double NiceStep(double raw)
        {
            if (raw <= 0 || double.IsNaN(raw) || double.IsInfinity(raw)) {
                return 1;
            }
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double f = raw / magnitude;
            return (f <= 1 ? 1 : f <= 2 ? 2 : f <= 5 ? 5 : 10) * magnitude;
        }

        /// <summary>
        /// Only major tics are drawn in this stub, and MinorTic is never read; ZedGraph also draws
        /// minor tics between the major ones by default.
        /// </summary>
        private void DrawYAxis(Graphics g, RectangleF plot, List<KeyValuePair<double, string>> tics, Func<double, float> py, Font font, Font titleFont)
        {
            g.DrawLine(Pens.Black, plot.Left, plot.Top, plot.Left, plot.Bottom);
            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Far;
            format.LineAlignment = StringAlignment.Center;
            float labelWidth = 0;
            foreach (KeyValuePair<double, string> tic in tics) {
                float y = py(tic.Key);
                DrawTic(g, YAxis.MajorTic, plot.Left, y, -1, 0);
                if (YAxis.MajorTic.IsOpposite) {
                    DrawTic(g, YAxis.MajorTic, plot.Right, y, 1, 0);
                }
                g.DrawString(tic.Value, font, Brushes.Black, plot.Left - 5, y, format);
                labelWidth = Math.Max(labelWidth, g.MeasureString(tic.Value, font).Width);
            }
            if (!string.IsNullOrEmpty(YAxis.Title.Text)) {
                GraphicsState state = g.Save();
                g.TranslateTransform(plot.Left - labelWidth - 8 - titleFont.GetHeight(g), plot.Top + plot.Height / 2);
                g.RotateTransform(-90);
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Near;
                g.DrawString(YAxis.Title.Text, titleFont, Brushes.Black, 0, 0, format);
                g.Restore(state);
            }
        }

        private void DrawXAxis(Graphics g, RectangleF plot, List<KeyValuePair<double, string>> tics, Func<double, float> px, Font font, Font titleFont)
        {
            g.DrawLine(Pens.Black, plot.Left, plot.Bottom, plot.Right, plot.Bottom);
            float angle = XAxis.Scale.FontSpec.Angle, extent = 0;
            foreach (KeyValuePair<double, string> tic in tics) {
                float x = px(tic.Key);
                DrawTic(g, XAxis.MajorTic, x, plot.Bottom, 0, 1);
                if (XAxis.MajorTic.IsOpposite) {
                    DrawTic(g, XAxis.MajorTic, x, plot.Top, 0, -1);
                }
                SizeF size = g.MeasureString(tic.Value, font);
                GraphicsState state = g.Save();
                g.TranslateTransform(x, plot.Bottom + 5);
                if (angle == 0) {
                    g.DrawString(tic.Value, font, Brushes.Black, -size.Width / 2, 0);
                    extent = Math.Max(extent, size.Height);
                } else {
                    // turned text ends at the axis, centred on the tic
                    g.RotateTransform(-angle);
                    g.DrawString(tic.Value, font, Brushes.Black, -size.Width, -size.Height / 2);
                    extent = Math.Max(extent, Math.Abs(angle) > 45 ? size.Width : size.Height);
                }
                g.Restore(state);
            }
            if (!string.IsNullOrEmpty(XAxis.Title.Text)) {
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                g.DrawString(XAxis.Title.Text, titleFont, Brushes.Black, plot.Left + plot.Width / 2, plot.Bottom + extent + 8, format);
            }
        }

        // A tic of 5 pixels, outside the chart (direction dx/dy) unless it is drawn inside
        private static void DrawTic(Graphics g, MajorTic tic, float x, float y, int dx, int dy)
        {
            int sign = tic.IsInside ? -1 : 1;
            g.DrawLine(Pens.Black, x, y, x + dx * 5 * sign, y + dy * 5 * sign);
        }

        private void DrawBars(Graphics g, RectangleF plot, bool ordinal, double slot, Func<double, float> px, Func<double, float> py)
        {
            List<BarItem> bars = new List<BarItem>();
            foreach (CurveItem curve in CurveList) {
                if (curve is BarItem) {
                    bars.Add((BarItem)curve);
                }
            }
            if (bars.Count == 0) {
                return;
            }
            float slotWidth = Math.Abs(px(slot) - px(0));
            float barWidth = Math.Max(1f, slotWidth * 0.75f / bars.Count);
            for (int b = 0; b < bars.Count; b++) {
                PointPairList points = bars[b].Points;
                for (int i = 0; i < points.Count; i++) {
                    float x = px(ordinal ? i + 1 : points[i].X) - slotWidth * 0.375f + b * barWidth;
                    float y0 = py(0), y1 = py(points[i].Y);
                    RectangleF rect = new RectangleF(x, Math.Min(y0, y1), barWidth, Math.Abs(y1 - y0));
                    if (rect.Height <= 0) {
                        continue;
                    }
                    using (Brush brush = bars[b].Bar.Fill.MakeBrush(rect, points[i].Y, points[i].Z)) {
                        g.FillRectangle(brush, rect);
                    }
                    g.DrawRectangle(Pens.DimGray, rect.X, rect.Y, rect.Width, rect.Height);
                }
            }
        }

        private void DrawLines(Graphics g, bool ordinal, Func<double, float> px, Func<double, float> py)
        {
            foreach (CurveItem curve in CurveList) {
                LineItem line = curve as LineItem;
                if (line == null) {
                    continue;
                }
                PointF[] points = new PointF[line.Points.Count];
                for (int i = 0; i < points.Length; i++) {
                    points[i] = new PointF(px(ordinal ? i + 1 : line.Points[i].X), py(line.Points[i].Y));
                }
                for (int i = 1; i < points.Length; i++) {
                    Color color = line.Line.Color;
                    if (line.Line.GradientFill != null) {
                        color = line.Line.GradientFill.GetColor((line.Points[i - 1].Y + line.Points[i].Y) / 2, 0);
                    }
                    using (Pen pen = new Pen(color, line.Line.Width)) {
                        g.DrawLine(pen, points[i - 1], points[i]);
                    }
                }
                foreach (PointF point in points) {
                    DrawSymbol(g, line.Symbol, point.X, point.Y);
                }
            }
        }

        private static void DrawSymbol(Graphics g, Symbol symbol, float x, float y)
        {
            if (symbol.Type == SymbolType.None) {
                return;
            }
            RectangleF rect = new RectangleF(x - symbol.Size / 2, y - symbol.Size / 2, symbol.Size, symbol.Size);
            if (symbol.Fill.Type != FillType.None) {
                using (Brush brush = new SolidBrush(symbol.Fill.Color)) {
                    if (symbol.Type == SymbolType.Circle) {
                        g.FillEllipse(brush, rect);
                    } else {
                        g.FillRectangle(brush, rect);
                    }
                }
            }
            if (symbol.Border.IsVisible) {
                using (Pen pen = new Pen(symbol.Border.Color)) {
                    if (symbol.Type == SymbolType.Circle) {
                        g.DrawEllipse(pen, rect);
                    } else {
                        g.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
                    }
                }
            }
        }

        private void DrawPies(Graphics g, RectangleF area)
        {
            double total = 0;
            foreach (PieItem slice in CurveList) {
                total += Math.Abs(slice.Value);
            }
            if (total == 0) {
                return;
            }
            float diameter = Math.Min(area.Width, area.Height) * 0.6f;
            RectangleF circle = new RectangleF(area.X + (area.Width - diameter) / 2, area.Y + (area.Height - diameter) / 2, diameter, diameter);
            float start = 0;
            using (Font font = MakeFont(10f, FontStyle.Regular)) {
                foreach (PieItem slice in CurveList) {
                    float sweep = (float)(Math.Abs(slice.Value) / total * 360);
                    double mid = (start + sweep / 2) * Math.PI / 180;
                    float shift = (float)(slice.Displacement * diameter / 2);
                    RectangleF rect = circle;
                    rect.Offset((float)Math.Cos(mid) * shift, (float)Math.Sin(mid) * shift);
                    using (Brush brush = new SolidBrush(slice.Color)) {
                        g.FillPie(brush, rect.X, rect.Y, rect.Width, rect.Height, start, sweep);
                    }
                    g.DrawPie(Pens.White, rect.X, rect.Y, rect.Width, rect.Height, start, sweep);
                    string text = slice.LabelType == PieLabelType.Name_Percent
                        ? string.Format("{0}\n{1:0.##}%", slice.Label.Text, Math.Abs(slice.Value) / total * 100)
                        : string.Format("{0}\n{1:N}", slice.Label.Text, slice.Value);
                    float radius = diameter / 2 + shift + 6;
                    PointF center = new PointF(rect.X + rect.Width / 2 + (float)Math.Cos(mid) * radius, rect.Y + rect.Height / 2 + (float)Math.Sin(mid) * radius);
                    StringFormat format = new StringFormat();
                    format.Alignment = Math.Cos(mid) >= 0 ? StringAlignment.Near : StringAlignment.Far;
                    format.LineAlignment = StringAlignment.Center;
                    g.DrawString(text, font, Brushes.Black, center, format);
                    start += sweep;
                }
            }
        }
    }
}
