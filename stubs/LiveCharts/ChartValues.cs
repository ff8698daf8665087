// Stand-in for LiveCharts.ChartValues<T> (LiveCharts 0.9): an observable list of chart values.
using System.Collections.ObjectModel;

namespace LiveCharts
{
    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
    }
}
