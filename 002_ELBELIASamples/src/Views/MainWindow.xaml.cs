using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using ELBELIA.Samples.ViewModel;
using Mvvm.Overlay.Views;

namespace ELBELIA.Samples.Views {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window {
        /// <summary>
        /// Initializes a new instance of the MainWindow class.
        /// </summary>
        public MainWindow() {
            this.InitializeComponent();

            // The overlay host is added before the notification host, so notifications draw above
            // overlays in the grid.
            this.MainGrid.Children.Add(new OverlayHost());
            this.MainGrid.Children.Add(new NotificationHost());

            // Call its load method
            MainViewModel viewModel = this.DataContext as MainViewModel;
            // The DataContext is read straight after InitializeComponent, so Load runs only when
            // XAML already set a MainViewModel.
            if (viewModel != null) {
                viewModel.Load();
            }
        }

        /// <summary>
        /// Dispose of view model objects at close
        /// </summary>
        /// <param name="sender">Sender causing the event.</param>
        /// <param name="args">Event arguments.</param>
        [SuppressMessage("Microsoft.Security", "CA2109:ReviewVisibleEventHandlers")]
        private void CloseWindowExecuted(object sender, ExecutedRoutedEventArgs args) {
            MainViewModel viewModel = this.DataContext as MainViewModel;
            if (viewModel != null) {
                // The view model is disposed before shutdown begins, so its resources are released
                // while the application still runs.
                viewModel.Dispose();
            }

            if (Application.Current != null) {
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Maximize/Restore the current window
        /// </summary>
        /// <param name="sender">Sender causing the event.</param>
        /// <param name="args">Event arguments.</param>
        [SuppressMessage("Microsoft.Security", "CA2109:ReviewVisibleEventHandlers")]
        private void MaximizeWindowExecuted(object sender, ExecutedRoutedEventArgs args) {
            if (this.WindowState == WindowState.Maximized) {
                // The window comes from the command parameter rather than this, so the invoking
                // button must pass its window or the cast yields null.
                SystemCommands.RestoreWindow((Window)args.Parameter);
            }
            else {
                SystemCommands.MaximizeWindow((Window)args.Parameter);
            }
        }

        /// <summary>
        /// Minimize the current window
        /// </summary>
        /// <param name="sender">Sender causing the event.</param>
        /// <param name="args">Event arguments.</param>
        [SuppressMessage("Microsoft.Security", "CA2109:ReviewVisibleEventHandlers")]
        private void MinimizeWindowExecuted(object sender, ExecutedRoutedEventArgs args) {
            SystemCommands.MinimizeWindow((Window)args.Parameter);
        }
    }
}
