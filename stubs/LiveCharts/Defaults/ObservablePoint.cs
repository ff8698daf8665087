// Stand-in for LiveCharts.Defaults.ObservablePoint (LiveCharts 0.9): an x/y point.
namespace LiveCharts.Defaults
{
    public class ObservablePoint
    {
        public ObservablePoint()
        {
        }

        public ObservablePoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Setting X or Y raises no PointChanged event in this stub, unlike LiveCharts, whose
        /// ObservablePoint raises it from both setters.
        /// </summary>
        public double X { get; set; }

        public double Y { get; set; }
    }
}
