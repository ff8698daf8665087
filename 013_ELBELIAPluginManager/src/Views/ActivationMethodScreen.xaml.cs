/*
 * Code-behind for the activation method screen. It holds a PluginLicenseViewModel in a dependency
 * property for XAML bindings and implements the non-generic IView.
 */
using System.Windows;
using System.Windows.Controls;
using ELBELIA.Alta.Views;

namespace ELBELIA.PluginManager.Views
{
    /// <summary>
    /// Interaction logic for ActivationMethodScreen.xaml
    /// </summary>
    public partial class ActivationMethodScreen : UserControl, IView
    {
        /// <summary>
        /// The default is null, so the screen shows no license data until the ViewModel property is
        /// set.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(PluginManager.ViewModels.PluginLicenseViewModel), typeof(ActivationMethodScreen), new PropertyMetadata(null));

        public ActivationMethodScreen()
        {
            InitializeComponent();
        }

        public PluginManager.ViewModels.PluginLicenseViewModel ViewModel
        {
            get { return (PluginManager.ViewModels.PluginLicenseViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }
    }
}
