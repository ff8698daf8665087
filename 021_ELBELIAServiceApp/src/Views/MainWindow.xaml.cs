/*
 * After loading its markup, the main window adds the overlay and notification hosts to its grid.
 * It attaches a helper that saves and restores its placement, and it loads the main view model.
 * Its close, maximize and minimize handlers act on the window passed as the command parameter.
 */
using System.Windows;
using System.Windows.Input;

namespace ELBELIA.ServiceApp.Views
{
    public partial class MainWindow : Window
    {
        private readonly WindowPlacementHelper _placementHelper;

        public MainWindow()
        {
            InitializeComponent();
            // Add our overlay host.
            this.MainGrid.Children.Add(new Mvvm.Overlay.Views.OverlayHost());
            this.MainGrid.Children.Add(new Mvvm.Overlay.Views.NotificationHost());
			// Save the placement helper. This will save the position of the window when it's being closed.
			this._placementHelper = new WindowPlacementHelper(this);
			// Load runs only if the markup already set the DataContext during InitializeComponent.
			// A context assigned later is not loaded here.
			if (this.DataContext is ViewModel.MainViewModel mainVm)
			{
				mainVm.Load();
			}
		}

        private void CloseWindowExecuted(object sender, ExecutedRoutedEventArgs e)
        {
			if (this.DataContext is ViewModel.MainViewModel viewModel)
			{
				// The view model is disposed before shutdown, and only when the DataContext is the
				// main view model.
				viewModel.Dispose();
			}

			if (Application.Current != null)
			{
				Application.Current.Shutdown();
			}			
        }

        private void MaximizeWindowExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // This toggles the window: a maximized window is restored, and any other state is
            // maximized.
            if (this.WindowState == WindowState.Maximized)
            {
                SystemCommands.RestoreWindow((Window)e.Parameter);
            }
            else
            {
                SystemCommands.MaximizeWindow((Window)e.Parameter);
            }
        }

        private void MinimizeWindowExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow((Window)e.Parameter);
        }
    }
}
