// Stand-in for the QuinnCurtis chart objects (com.quinncurtis.chart2dwpf): plots, axes, labels and their scales, kept as values; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace com.quinncurtis.chart2dwpf
{
    /// <summary>Base of everything placed in a chart view.</summary>
    public class GraphObj
    {
        public ChartAttribute ChartObjAttributes { get; private set; } = new ChartAttribute();

        public void SetChartObjAttributes(ChartAttribute attrib)
        {
            ChartObjAttributes = attrib;
        }

        public void SetLineWidth(double width)
        {
            ChartObjAttributes.LineWidth = width;
        }
    }

    /// <summary>The font of axis labels.</summary>
    public class ChartFont
    {
        public ChartFont(string family, double size, FontStyle style)
        {
            Family = family;
            Size = size;
            Style = style;
        }

        public string Family { get; }

        public double Size { get; }

        public FontStyle Style { get; }
    }

    /// <summary>A scale from data values to a rectangle of the view (given as fractions of its size).</summary>
    public class CartesianCoordinates
    {
        public CartesianCoordinates()
            : this(0, 0)
        {
        }

        public CartesianCoordinates(int xscale, int yscale)
        {
            XScale = xscale;
            YScale = yscale;
            ScaleStopX = 1;
            ScaleStopY = 1;
        }

        public int XScale { get; }

        public int YScale { get; }

        public double ScaleStartX { get; set; }

        public double ScaleStopX { get; set; }

        public double ScaleStartY { get; set; }

        public double ScaleStopY { get; set; }

        public Rect GraphBorder { get; private set; } = new Rect(0, 0, 1, 1);

        public void SetScaleStartX(double value) => ScaleStartX = value;

        public void SetScaleStopX(double value) => ScaleStopX = value;

        public void SetScaleStartY(double value) => ScaleStartY = value;

        public void SetScaleStopY(double value) => ScaleStopY = value;

        public void SetGraphBorderDiagonal(double x1, double y1, double x2, double y2)
        {
            GraphBorder = new Rect(new Point(x1, y1), new Point(x2, y2));
        }

        /// <summary>Sets the scale to the data's range; a non-zero rounding mode widens each end to a whole tick.</summary>
        public void AutoScale(SimpleDataset dataset, int xround, int yround)
        {
            AutoScaleAxis(dataset.XData, xround, v => ScaleStartX = v, v => ScaleStopX = v);
            AutoScaleAxis(dataset.YData.Where(y => y != double.MaxValue).ToArray(), yround, v => ScaleStartY = v, v => ScaleStopY = v);
        }

        private static void AutoScaleAxis(IReadOnlyCollection<double> values, int round, Action<double> setStart, Action<double> setStop)
        {
            if (values.Count == 0)
            {
                return;
            }

            double min = values.Min();
            double max = values.Max();
            if (max == min)
            {
                min -= 1;
                max += 1;
            }

            if (round != 0)
            {
                double tick = LinearAxis.NiceTickSpace(max - min);
                min = Math.Floor(min / tick) * tick;
                max = Math.Ceiling(max / tick) * tick;
            }

            setStart(min);
            setStop(max);
        }
    }

    /// <summary>A linear axis along X (0) or Y (1) of a scale.</summary>
    public class LinearAxis : GraphObj
    {
        public LinearAxis(CartesianCoordinates transform, int axtype)
        {
            Transform = transform;
            AxisType = axtype;
        }

        public CartesianCoordinates Transform { get; }

        public int AxisType { get; }

        public double AxisMinorTickLength { get; set; } = 5;

        public double AxisMajorTickSpace { get; private set; }

        public double AxisMin => AxisType == 0 ? Transform.ScaleStartX : Transform.ScaleStartY;

        public double AxisMax => AxisType == 0 ? Transform.ScaleStopX : Transform.ScaleStopY;

        public void CalcAutoAxis()
        {
            AxisMajorTickSpace = NiceTickSpace(AxisMax - AxisMin);
        }

        /// <summary>A tick space of 1, 2 or 5 times a power of ten giving about ten ticks over the range.</summary>
        internal static double NiceTickSpace(double range)
        {
            if (!(range > 0) || double.IsInfinity(range))
            {
                return 1;
            }

            double raw = range / 10;
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double step = raw / magnitude;
            return (step <= 1 ? 1 : step <= 2 ? 2 : step <= 5 ? 5 : 10) * magnitude;
        }
    }

    /// <summary>The numbers along an axis.</summary>
    public class NumericAxisLabels : GraphObj
    {
        public NumericAxisLabels(LinearAxis axis)
        {
            Axis = axis;
        }

        public LinearAxis Axis { get; }

        public ChartFont TextFont { get; private set; }

        public int AxisLabelsFormat { get; private set; }

        public int AxisLabelsDecimalPos { get; set; } = -1;

        public IList<string> Labels { get; private set; } = new List<string>();

        public void SetTextFont(ChartFont font) => TextFont = font;

        public void SetAxisLabelsFormat(int format) => AxisLabelsFormat = format;

        public void CalcAutoAxisLabels()
        {
            var labels = new List<string>();
            double space = Axis.AxisMajorTickSpace > 0 ? Axis.AxisMajorTickSpace : LinearAxis.NiceTickSpace(Axis.AxisMax - Axis.AxisMin);
            int decimals = AxisLabelsDecimalPos >= 0 ? AxisLabelsDecimalPos : Math.Max(0, -(int)Math.Floor(Math.Log10(space)));
            for (double v = Math.Ceiling(Axis.AxisMin / space) * space; v <= Axis.AxisMax && labels.Count < 100; v += space)
            {
                labels.Add(v.ToString("F" + decimals));
            }

            Labels = labels;
        }
    }

    /// <summary>A plot of one dataset on a scale.</summary>
    public class SimplePlot : GraphObj
    {
        private readonly Dictionary<int, ChartAttribute> _segmentAttributes = new Dictionary<int, ChartAttribute>();

        protected SimplePlot(CartesianCoordinates transform, SimpleDataset dataset, ChartAttribute attrib)
        {
            Transform = transform;
            Dataset = dataset;
            SetChartObjAttributes(attrib ?? new ChartAttribute());
        }

        public CartesianCoordinates Transform { get; }

        public SimpleDataset Dataset { get; }

        public int FastClipMode { get; private set; }

        public bool SegmentAttributesMode { get; private set; }

        public double BarWidth { get; private set; }

        public void SetFastClipMode(int mode) => FastClipMode = mode;

        public void SetBarWidth(double width) => BarWidth = width;

        public void SetSegmentAttributesMode(bool mode) => SegmentAttributesMode = mode;

        public void SetSegmentAttributes(int index, ChartAttribute attrib) => _segmentAttributes[index] = attrib;
    }

    /// <summary>A line through the points of a dataset.</summary>
    public class SimpleLinePlot : SimplePlot
    {
        public SimpleLinePlot(CartesianCoordinates transform, SimpleDataset dataset, ChartAttribute attrib)
            : base(transform, dataset, attrib)
        {
        }
    }

    /// <summary>A bar for each point of a dataset.</summary>
    public class SimpleBarPlot : SimplePlot
    {
        public SimpleBarPlot(CartesianCoordinates transform, SimpleDataset dataset, double barwidth, double barbase, ChartAttribute attrib, int barjust)
            : base(transform, dataset, attrib)
        {
            SetBarWidth(barwidth);
            BarBase = barbase;
            BarJustification = barjust;
        }

        public double BarBase { get; }

        public int BarJustification { get; }
    }
}
