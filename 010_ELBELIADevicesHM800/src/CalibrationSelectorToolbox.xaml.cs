/*
 * Code-behind for the calibration selector toolbox control; it only loads its XAML layout and
 * marks the control as an IView.
 */
using System.Windows.Controls;
using ELBELIA.Alta.Views;

namespace ELBELIA.Devices.HM800
{
   /// <summary>
   /// Interaction logic for CalibrationSelectorToolbox.xaml
   /// </summary>
   public partial class CalibrationSelectorToolbox : UserControl, IView
   {
      public CalibrationSelectorToolbox()
      {
         InitializeComponent();
      }
   }
}
