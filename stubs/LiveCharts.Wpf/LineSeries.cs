// Stand-in for LiveCharts.Wpf.LineSeries (LiveCharts.Wpf 0.9): keeps its title, values and fill; draws nothing.
using System.Windows.Media;

namespace LiveCharts.Wpf
{
    public class LineSeries : ISeriesView
    {
        public string Title { get; set; }

        public IChartValues Values { get; set; }

        public Brush Fill { get; set; }
    }
}
