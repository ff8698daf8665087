/*
 * Code-behind for the installed plugins list. It holds an InstalledPluginsViewModel in a
 * dependency property for XAML bindings. It also has an event handler that opens a clicked
 * element's context menu in code rather than waiting for a right-click.
 */
using System.Windows;
using System.Windows.Controls;
using ELBELIA.Alta.Views;

namespace ELBELIA.PluginManager.Views
{
    /// <summary>
    /// Interaction logic for InstalledPluginsScreen.xaml
    /// </summary>
    public partial class InstalledPluginsScreen : UserControl, IView
    {
        /// <summary>
        /// Registered as "ViewModel" with a null default, which matches the other screens' pattern.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(PluginManager.ViewModels.InstalledPluginsViewModel), typeof(InstalledPluginsScreen), new PropertyMetadata(null));

        public InstalledPluginsScreen()
        {
            InitializeComponent();
        }

        public PluginManager.ViewModels.InstalledPluginsViewModel ViewModel
        {
            get { return (PluginManager.ViewModels.InstalledPluginsViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// Opens the context menu attached to the element that raised the event. Senders that are
        /// not FrameworkElements are ignored.
        /// </summary>
        private void ShowContextMenu(object sender, RoutedEventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element != null)
                element.ContextMenu.IsOpen = true;
        }
    }
}
