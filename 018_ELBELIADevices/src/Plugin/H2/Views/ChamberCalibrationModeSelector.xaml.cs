/*
 * Code-behind for a calibration mode selector that only loads its XAML and marks the control as an
 * IView.
 */
using System.Windows;
using System.Windows.Controls;
using ELBELIA.Alta.Views;

namespace ELBELIA.Devices.Plugin.H2.Views
{
    /// <summary>
    /// Interaction logic for ChamberCalibrationModeSelector.xaml
    /// </summary>
    public partial class ChamberCalibrationModeSelector : UserControl, IView
    {
        public ChamberCalibrationModeSelector()
        {
            InitializeComponent();
        }
    }
}
