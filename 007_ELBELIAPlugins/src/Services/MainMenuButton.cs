/*
 * A main menu button with a fixed name and a changeable subtext. Its constructors pass an optional
 * logger factory and an optional command on to IconButtonViewModel.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorneBex.Wpf.ViewModels;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Plugins.Services
{
	public class MainMenuButton : IconButtonViewModel
    {
        #region Fields

        private readonly string _name;
        private string _subText;

        #endregion Fields

        #region Constructors

        public MainMenuButton([Localizable(false)]string name)
        {
            _name = name;
        }

        public MainMenuButton([Localizable(false)]string name, ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            _name = name;
        }

        /// <summary>
        /// Only this constructor supplies a command; the others leave Command to the base class.
        /// </summary>
        public MainMenuButton([Localizable(false)]string name, System.Windows.Input.ICommand command, ILoggerFactory loggerFactory)
            : base(command, loggerFactory)
        {
            _name = name;
        }

        #endregion Constructors

        #region Properties

        public string Name { get { return _name; } }

        /// <summary>
        /// Unlike Name, SubText can change after construction, and bound views are notified through
        /// SetProperty.
        /// </summary>
        public string SubText
        {
            get { return _subText; }
            set
            {
                SetProperty(ref _subText, value);
            }
        }

        #endregion Properties

        /// <summary>
        /// Has the button's command query its can-execute again.
        /// </summary>
        protected void InvalidateCommand()
        {
            (Command as IRelayCommand)?.NotifyCanExecuteChanged();
        }

    }
}
