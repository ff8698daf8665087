// Stand-in for JS.Common.Data.Statistics.VarianceAggregator: running statistics of data points, here their mean.
namespace JS.Common.Data.Statistics
{
    public class VarianceAggregator
    {
        private long _count;
        private double _mean;

        public double Mean => _mean;

        public void AddDataPoint(double value)
        {
            _count++;
            _mean += (value - _mean) / _count;
        }

        public void Reset()
        {
            _count = 0;
            _mean = 0;
        }
    }
}
