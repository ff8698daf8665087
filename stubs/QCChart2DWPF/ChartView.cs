// Stand-in for the QuinnCurtis chart view (com.quinncurtis.chart2dwpf.ChartView): it keeps its chart objects; it draws nothing.
using System.Collections;
using System.Windows.Controls;

namespace com.quinncurtis.chart2dwpf
{
    /// <summary>The control that holds the chart objects.</summary>
    public class ChartView : UserControl
    {
        private readonly ArrayList _chartObjects = new ArrayList();

        public void AddChartObject(GraphObj obj)
        {
            if (obj != null && !_chartObjects.Contains(obj))
            {
                _chartObjects.Add(obj);
            }
        }

        public void DeleteChartObject(GraphObj obj)
        {
            _chartObjects.Remove(obj);
        }

        public ArrayList GetChartObjectsArrayList() => _chartObjects;

        public void ClearChartObjectsFromDrawingSurface()
        {
            _chartObjects.Clear();
        }

        public void UpdateDraw()
        {
            InvalidateVisual();
        }
    }
}
