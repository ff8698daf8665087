/*
 * Code-behind for a XAML user control marked as IView; its constructor only loads the markup.
 */
using System.Windows.Controls;

namespace ELBELIA.Alta.Views.SetupViews.DeviceSetup
{
    /// <summary>
    /// Interaction logic for PluginSetupButtons.xaml
    /// </summary>
    public partial class PluginSetupButtons : UserControl, IView
    {
        public PluginSetupButtons()
        {
            InitializeComponent();
        }
    }
}
