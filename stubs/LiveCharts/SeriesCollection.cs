// Stand-in for LiveCharts.SeriesCollection (LiveCharts 0.9): the series a chart shows, kept in memory.
using System.Collections.ObjectModel;

namespace LiveCharts
{
    public class SeriesCollection : ObservableCollection<ISeriesView>
    {
    }
}
