/*
 * Runs the main window's side of the messaging between view models and the desktop. After the
 * markup is loaded, the constructor reads the view model from DataContext and registers with the
 * default MvvmLight messenger for file-dialog and window messages. A file-dialog message opens a
 * native open-file dialog and sends the outcome back through the message. A close message, and the
 * window's close command, shut the application down.
 */
using System.Windows;
using System.Windows.Input;
using ELBELIA.PluginManager.Messaging;
using ELBELIA.PluginManager.ViewModels;
using Microsoft.Win32;

namespace ELBELIA.PluginManager.Views
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
        private MainWindowViewModel _viewModel;

        public MainWindow()
		{
			InitializeComponent();
            // This must follow InitializeComponent so any DataContext the markup sets is already
            // in place; a DataContext of another type makes this cast throw.
            _viewModel = (MainWindowViewModel)DataContext;
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<OpenFileDialogMsg>(this, WhenOpenFileDialogMsgReceived);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<MainWindowMsg>(this, WhenMainWindowMsgReceived);
        }

	    /// <summary>
	    /// Only Close is acted on; any other message type is ignored.
	    /// </summary>
	    private void WhenMainWindowMsgReceived(MainWindowMsg msg)
	    {
	        switch (msg.MsgType)
	        {
                case MainWindowMsgType.Close:
	                if (Application.Current != null)
	                {
                        Application.Current.Shutdown();
	                }
	                break;
	        }
	    }


        private void WhenOpenFileDialogMsgReceived(OpenFileDialogMsg msg)
	    {
	        var openFileDialog = new OpenFileDialog
	        {
	            Filter = msg.Filter,
	            CheckPathExists = msg.CheckPathExists,
	            CheckFileExists = msg.CheckFileExists,
	            Multiselect = msg.Multiselect,
	            InitialDirectory = msg.InitialDirectory
            };
            var result = openFileDialog.ShowDialog();
	        var fileDialogResult = new OpenFileDialogResult
	        {
	            FileName = openFileDialog.FileName,
	            FileNames = openFileDialog.FileNames,
	            Result = result
	        };
	        // The result goes back even when the user cancels, with Result false.
	        msg.NotifyResult(fileDialogResult);
	    }

        private void CloseWindowExecuted(object sender, ExecutedRoutedEventArgs e)
	    {
            if (Application.Current != null)
            {
                Application.Current.Shutdown();
            }
        }

	    private void MaximizeWindowExecuted(object sender, ExecutedRoutedEventArgs e)
	    {
	        if (WindowState == WindowState.Maximized)
	        {
                // The state checked is this window's, while the action goes to the window passed
                // as the command parameter, which must be a Window.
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
