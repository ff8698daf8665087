using System.Windows.Controls;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// One live linear gauge of the real-time view, bound to a <see cref="RealTimeDatasource"/>.
    /// </summary>
    public partial class RealTimeDatasourceView : UserControl
    {
        public RealTimeDatasourceView()
        {
            InitializeComponent();
        }
    }
}
