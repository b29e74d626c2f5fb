// Stand-in for the ZedGraph chart library (ZedGraph.dll): axes with their scale, tics, grid and title,
// the legend and the chart frame, holding what calraFen sets; GraphPane.Draw reads them.
using System;
using System.Drawing;

namespace ZedGraph
{
    public class AxisLabel : Label
    {
        public bool IsOmitMag;

        public AxisLabel(string text) : base(text)
        {
        }
    }

    public class MajorTic
    {
        public bool IsInside;
        public bool IsOpposite = true;
    }

    public class MinorTic
    {
        public bool IsAllTics = true;
    }

    public class MajorGrid
    {
        public bool IsVisible;
        public float DashOff = 5f;
        public Color Color = Color.Black;
    }

    public class Scale
    {
        public FontSpec FontSpec = new FontSpec();
        public AlignH AlignH = AlignH.Center;
        public AlignP Align = AlignP.Center;
        public int Mag;
        public string Format = "g";
        public string[] TextLabels;
        public DateUnit MajorUnit = DateUnit.Day;
        public double MajorStep = 1d;
        /// <summary>Bounds of the scale; NaN lets the data decide.</summary>
        public double Min = double.NaN;
        public double Max = double.NaN;

        /// <summary>The text of a value as this scale shows it.</summary>
        internal string FormatValue(double value, AxisType type)
        {
            try {
                if (type == AxisType.Date) {
                    return DateTime.FromOADate(value).ToString(Format);
                }
                return (value / Math.Pow(10, Mag)).ToString(Format);
            } catch (FormatException) {
                return value.ToString();
            }
        }
    }

    public class Axis
    {
        public bool IsVisible = true;
        public AxisType Type = AxisType.Linear;
        public MajorTic MajorTic = new MajorTic();
        public MinorTic MinorTic = new MinorTic();
        public MajorGrid MajorGrid = new MajorGrid();
        public AxisLabel Title;
        public Scale Scale = new Scale();

        public Axis(string title)
        {
            Title = new AxisLabel(title);
        }
    }

    public class XAxis : Axis
    {
        public XAxis(string title) : base(title)
        {
        }
    }

    public class YAxis : Axis
    {
        public YAxis(string title) : base(title)
        {
        }
    }

    public class Legend
    {
        public bool IsVisible = true;
    }

    public class Chart
    {
        public Border Border = new Border();
    }
}
