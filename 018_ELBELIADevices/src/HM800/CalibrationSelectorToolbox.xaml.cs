/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;
using ELBELIA.Alta.Views;

namespace ELBELIA.Devices.HM800
{
    public partial class CalibrationSelectorToolbox : UserControl, IView
    {
        public CalibrationSelectorToolbox()
        {
            InitializeComponent();
        }
    }
}
