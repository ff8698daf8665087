/*
 * Code-behind part of the view, whose constructor loads the XAML-defined content through
 * InitializeComponent.
 */
using ELBELIA.Alta.Views;
using System.Windows.Controls;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Interaction logic for ActuatorControlsView.xaml
    /// </summary>
    public partial class ActuatorControlsView : UserControl, IView
    {
        public ActuatorControlsView()
        {
            InitializeComponent();
        }
    }
}
