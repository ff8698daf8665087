/*
 * Code-behind for a user control whose constructor does nothing except load its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.ServiceApp.Views
{
    /// <summary>
    /// Interaction logic for DspModuleButtonsView.xaml
    /// </summary>
    public partial class DspModuleButtonsView : UserControl
    {
        public DspModuleButtonsView()
        {
            InitializeComponent();
        }
    }
}
