// Stand-in for the ZedGraph chart library (ZedGraph.dll): the data side of a chart as calraFen hands it over -
// point lists, dates, fills, curves (lines, bars, pie slices) and their labels. Drawn by GraphPane.Draw.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ZedGraph
{
    /// <summary>
    /// SymbolType, AxisType, DateUnit, FillType and PieLabelType hold only a few of ZedGraph's
    /// values. ZedGraph also has, for example, square and diamond symbols, log and ordinal axes,
    /// hour to millisecond date units, and a gradient by x.
    /// </summary>
    public enum SymbolType { Default, Circle, None }
    public enum AxisType { Linear, Date, Text }
    public enum AlignH { Left, Center, Right }
    public enum AlignP { Inside, Center, Outside }
    public enum DateUnit { Year, Month, Day }
    public enum PieLabelType { Name_Percent, Name_Value }
    public enum FillType { None, Solid, Brush, GradientByY, GradientByZ }

    /// <summary>A date as the chart's x value: days since 30.12.1899 (OLE automation date).</summary>
    public struct XDate
    {
        private readonly double xlDate;

        public XDate(DateTime date)
        {
            xlDate = date.ToOADate();
        }

        public static implicit operator double(XDate date)
        {
            return date.xlDate;
        }
    }

    public class PointPair
    {
        public double X;
        public double Y;
        public double Z;
        public object Tag;

        public PointPair(double x, double y, double z, object tag)
        {
            X = x;
            Y = y;
            Z = z;
            Tag = tag;
        }
    }

    public class PointPairList : List<PointPair>
    {
        public void Add(double x, double y)
        {
            Add(new PointPair(x, y, 0, null));
        }

        public void Add(double x, double y, double z)
        {
            Add(new PointPair(x, y, z, null));
        }

        public void Add(double x, double y, string tag)
        {
            Add(new PointPair(x, y, 0, tag));
        }
    }

    public class Label
    {
        public string Text;
        public bool IsVisible = true;

        public Label(string text)
        {
            Text = text;
        }
    }

    public class FontSpec
    {
        public float Angle;
        public float Size = 12f;
    }

    public class Border
    {
        public bool IsVisible = true;
        public Color Color = Color.Black;
    }

    /// <summary>How an area is filled: one colour, a gradient, or a colour picked by the point's y or z value.</summary>
    public class Fill
    {
        public Color Color;
        public Color SecondaryValueGradientColor = Color.Empty;
        public FillType Type;
        public double RangeMin;
        public double RangeMax = 1d;
        public bool IsVisible = true;
        private readonly Color[] colors;

        public Fill(Color color)
        {
            Color = color;
            Type = FillType.Solid;
        }

        public Fill(Color color1, Color color2) : this(new Color[] { color1, color2 })
        {
        }

        public Fill(Color[] colors)
        {
            this.colors = colors;
            Color = colors[0];
            Type = FillType.Brush;
        }

        /// <summary>The colour for a point: by y or z within RangeMin..RangeMax for the gradient types.</summary>
        internal Color GetColor(double y, double z)
        {
            if (colors == null || (Type != FillType.GradientByY && Type != FillType.GradientByZ)) {
                return Color;
            }
            double value = Type == FillType.GradientByY ? y : z;
            double range = RangeMax - RangeMin;
            double t = range == 0 ? 0 : (value - RangeMin) / range;
            t = Math.Max(0, Math.Min(1, t)) * (colors.Length - 1);
            int i = (int)Math.Floor(t);
            if (i >= colors.Length - 1) {
                return colors[colors.Length - 1];
            }
            double f = t - i;
            Color a = colors[i], b = colors[i + 1];
            return Color.FromArgb((int)(a.R + (b.R - a.R) * f), (int)(a.G + (b.G - a.G) * f), (int)(a.B + (b.B - a.B) * f));
        }

        internal Brush MakeBrush(RectangleF rect, double y, double z)
        {
            // A Brush fill with a colour array paints a gradient at 45 degrees from the first
            // colour straight to the last and skips any colours in between, while ZedGraph blends
            // every colour of the array.
            if (Type == FillType.Brush && colors != null && rect.Width > 0 && rect.Height > 0) {
                return new System.Drawing.Drawing2D.LinearGradientBrush(rect, colors[0], colors[colors.Length - 1], 45f);
            }
            return new SolidBrush(GetColor(y, z));
        }
    }

    public abstract class CurveItem
    {
        public Label Label;
        public PointPairList Points;
        public Color Color;

        protected CurveItem(string label, PointPairList points, Color color)
        {
            Label = new Label(label);
            Points = points ?? new PointPairList();
            Color = color;
        }
    }

    public class Line
    {
        public float Width = 1f;
        public Color Color;
        public Fill GradientFill;
    }

    public class Symbol
    {
        public SymbolType Type;
        public float Size = 7f;
        public Fill Fill;
        public Border Border = new Border();
    }

    public class LineItem : CurveItem
    {
        public Line Line = new Line();
        public Symbol Symbol = new Symbol();

        public LineItem(string label, PointPairList points, Color color, SymbolType symbolType) : base(label, points, color)
        {
            Line.Color = color;
            Symbol.Type = symbolType;
            Symbol.Fill = new Fill(color);
            Symbol.Fill.Type = FillType.None;
            Symbol.Border.Color = color;
        }
    }

    public class Bar
    {
        public Fill Fill;
    }

    public class BarItem : CurveItem
    {
        public Bar Bar = new Bar();

        public BarItem(string label, PointPairList points, Color color) : base(label, points, color)
        {
            Bar.Fill = new Fill(color, Color.White);
        }
    }

    public class PieItem : CurveItem
    {
        public double Value;
        public double Displacement;
        public PieLabelType LabelType;

        public PieItem(double value, Color color, double displacement, string label) : base(label, null, color)
        {
            Value = value;
            Displacement = displacement;
        }
    }
}
