/*
 * Code-behind for the main window. The close command calls Close, and the Closing handler cancels
 * it unless ShutdownService.CanShutdown returns true.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace InstallerUI.Views
{
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void CloseWindowExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void WhenWindowIsClosing(object sender, CancelEventArgs e)
        {
            // prevent the window from closing
            if (!ShutdownService.CanShutdown()) e.Cancel = true;
        }

        // Custom Mouse Wheel control for the license content.
        private void WhenMouseWheelIsPreviewed(object sender, MouseWheelEventArgs e)
        {
            var scroller = (ScrollViewer)sender;
            // A forward wheel notch with Delta 120 lowers the offset by 120, and setting Handled
            // stops the ScrollViewer from scrolling a second time.
            scroller.ScrollToVerticalOffset(scroller.VerticalOffset - e.Delta);
            e.Handled = true;
        }
    }
}
