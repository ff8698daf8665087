/*
 * Bindable button description for a screen's Buttons list: its command, icon and visibility each
 * raise a change notification when set.
 */
using GalaSoft.MvvmLight;
using System.Windows.Input;
using ELBELIA.Alta.Views;

namespace ELBELIA.PluginManager.ViewModels
{
    public class MainScreenButton : ViewModelBase
    {
        #region Fields

        private ICommand _command;
        /// <summary>
        /// Defaults to false; the buttons created in these view models do not set it.
        /// </summary>
        private bool _isVisible;
        private ButtonIcons _icon;

        #endregion Fields

        #region Properties
        public ICommand Command
        {
            get
            {
                return _command;
            }
            set
            {
                _command = value;
                RaisePropertyChanged(() => Command);
            }
        }

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                _isVisible = value;
                RaisePropertyChanged(() => IsVisible);
            }
        }

        public ButtonIcons Icon
        {
            get
            {
                return _icon;
            }
            set
            {
                _icon = value;
                RaisePropertyChanged(() => Icon);
            }
        }
        #endregion Properties
    }
}
