// Stand-in for the QuinnCurtis charting library's datasets (com.quinncurtis.chart2dwpf): it keeps the points; it draws nothing.
using System.Collections.Generic;
using System.Windows.Media;

namespace com.quinncurtis.chart2dwpf
{
    /// <summary>How a dataset is drawn.</summary>
    public class ChartAttribute
    {
        public ChartAttribute()
        {
        }

        public ChartAttribute(Color color, double linewidth)
            : this(color, linewidth, DashStyles.Solid, color)
        {
        }

        public ChartAttribute(Color color, double linewidth, DashStyle linestyle, Color fillcolor)
        {
            PrimaryColor = color;
            LineWidth = linewidth;
            LineStyle = linestyle;
            FillColor = fillcolor;
        }

        public Color PrimaryColor { get; set; }

        public double LineWidth { get; set; }

        public DashStyle LineStyle { get; set; }

        public Color FillColor { get; set; }
    }

    /// <summary>A named series of X and Y values.</summary>
    public class SimpleDataset
    {
        private readonly List<double> _x;
        private readonly List<double> _y;

        public SimpleDataset(string sname, double[] x, double[] y)
        {
            DataName = sname;
            _x = new List<double>(x);
            _y = new List<double>(y);
        }

        public string DataName { get; set; }

        public double[] XData => _x.ToArray();

        public double[] YData => _y.ToArray();

        public int NumberDatapoints => _x.Count;

        public void AddDataPoint(double x, double y)
        {
            _x.Add(x);
            _y.Add(y);
        }

        public void DeleteDataPoint(int index)
        {
            _x.RemoveAt(index);
            _y.RemoveAt(index);
        }
    }
}
