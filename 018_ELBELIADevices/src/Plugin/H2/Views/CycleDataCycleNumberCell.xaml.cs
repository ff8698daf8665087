/*
 * Code-behind that only loads the XAML for a cycle number cell.
 */
using System.Windows.Controls;

namespace ELBELIA.Devices.Plugin.H2.Views
{
    public partial class CycleDataCycleNumberCell : UserControl
    {
        public CycleDataCycleNumberCell()
        {
            InitializeComponent();
        }
    }
}
