// Stand-in for the QuinnCurtis charting library's datasets (com.quinncurtis.chart2dwpf): it keeps the points; it draws nothing.
using System.Collections.Generic;

namespace com.quinncurtis.chart2dwpf
{
    /// <summary>How a dataset is drawn.</summary>
    public class ChartAttribute
    {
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
