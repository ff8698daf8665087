using System.Windows.Controls;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Column header of the real-time view: the plot position of the group's first data source.
    /// </summary>
    public partial class RealTimeDataPlotHeader : UserControl
    {
        public RealTimeDataPlotHeader()
        {
            InitializeComponent();
        }
    }
}
