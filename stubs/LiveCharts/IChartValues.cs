// Stand-in for LiveCharts.IChartValues (LiveCharts 0.9): the values of a series.
using System.Collections;

namespace LiveCharts
{
    public interface IChartValues : IList
    {
    }
}
