/*
 * Code-behind for the about screen of one installed plugin. It implements the generic IView for
 * InstalledPluginViewModel and stores that view model in a dependency property, so XAML bindings
 * can reach it.
 */
using ELBELIA.Alta.Views;
using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.PluginManager.Views
{
    /// <summary>
    /// Interaction logic for AboutPluginScreen.xaml
    /// </summary>
    public partial class AboutPluginScreen : UserControl, IView<PluginManager.ViewModels.InstalledPluginViewModel>
    {
        /// <summary>
        /// Registered under the name "ViewModel" with a null default, so bindings have no data
        /// until a view model is assigned.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(PluginManager.ViewModels.InstalledPluginViewModel), typeof(AboutPluginScreen), new PropertyMetadata(null));

        public AboutPluginScreen()
        {
            InitializeComponent();
        }

        public PluginManager.ViewModels.InstalledPluginViewModel ViewModel
        {
            get { return (PluginManager.ViewModels.InstalledPluginViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }
    }
}
