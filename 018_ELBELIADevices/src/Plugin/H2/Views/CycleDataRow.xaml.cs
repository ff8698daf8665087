/*
 * Code-behind that only loads the XAML for a cycle data row.
 */
using System.Windows.Controls;

namespace ELBELIA.Devices.Plugin.H2.Views
{
    public partial class CycleDataRow : UserControl
    {
        public CycleDataRow()
        {
            InitializeComponent();
        }
    }
}
