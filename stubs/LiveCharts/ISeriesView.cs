// Stand-in for the series contract of LiveCharts 0.9 (ISeriesView): a series and its values.
namespace LiveCharts
{
    public interface ISeriesView
    {
        string Title { get; set; }

        IChartValues Values { get; set; }
    }
}
