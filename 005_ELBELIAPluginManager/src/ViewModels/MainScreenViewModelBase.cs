/*
 * Common base for the plugin-manager screens. It holds the toolbar buttons and whether Back is
 * allowed, and both raise a change notification when set.
 */
using GalaSoft.MvvmLight;
using System.Collections.Generic;

namespace ELBELIA.PluginManager.ViewModels
{
    public class MainScreenViewModelBase : ViewModelBase
    {
        #region Fields
        private IList<MainScreenButton> _buttons;
        private bool _allowsBack;
        #endregion

        #region Constructor
        public MainScreenViewModelBase()
        {
            // Starts as an empty list, so screens that never assign Buttons expose no buttons
            // rather than null.
            _buttons = new List<MainScreenButton>();
        }
        #endregion Constructor

        #region Properties
        public IList<MainScreenButton> Buttons
        {
            get { return _buttons; }
            set
            {
                _buttons = value;
                RaisePropertyChanged(() => Buttons);
            }
        }
        /// <summary>
        /// Set to true by the install screen when it is opened with a package.
        /// </summary>
        public bool AllowsBack
        {
            get { return _allowsBack; }
            set
            {
                _allowsBack = value;
                RaisePropertyChanged(() => AllowsBack);
            }
        }

        #endregion Properties
    }
}
