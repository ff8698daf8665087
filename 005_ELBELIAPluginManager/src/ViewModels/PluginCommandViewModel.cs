using System.Windows.Input;
using GalaSoft.MvvmLight;
using ELBELIA.Alta.Views;

namespace ELBELIA.PluginManager.ViewModels
{
	// A command we get from a plugin and converted into a form we can bind to within this application.
	public class PluginCommandViewModel : ViewModelBase
	{
		private ButtonIcons _icon;
        private ICommand _command;
		private string _commandName;

		public PluginCommandViewModel(PluginCommand pluginCommand)
		{
			CommandType = pluginCommand;
		}

		#region Public Properties
		
		// Executable icon in the Run floater button.
		public ButtonIcons Icon
        {
			get { return _icon; }
			set { _icon = value; RaisePropertyChanged(() => Icon); }
        }

        public ICommand Command
		{
			get { return _command; }
			set { _command = value; RaisePropertyChanged(() => Command); }
		}

		// Display name for the command in the run list-item line.
		public string CommandName
		{
			get { return _commandName; }
			set { _commandName = value; RaisePropertyChanged(()=> CommandName); }
		}

		public PluginCommand CommandType { get; }
		#endregion
	}
}
