namespace ELBELIA.Alta.ViewModels
{
    using System;
    using System.Windows;
    using System.Windows.Input;

    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;

    using ELBELIA.Alta.Properties;
    using ELBELIA.Plugins.Services;

    using Mvvm.Overlay.Lightboxes;
    using Mvvm.Overlay.Notification;

    /// <summary>
    /// Used to serialize running each <see cref="HarvestButton"/> command, only one harvest button can be active 
    /// at a time. This is created when the command is first created and the original <see cref="HarvestButton"/> is 
    /// passed to the constructor.
    /// </summary>
    public class HarvestButtonProxy : ViewModelBase
    {
        #region Private Members

        /// <summary>
        /// The harvest screen button.
        /// </summary>
        private HarvestButton _button;

        /// <summary>
        /// The harvest screen request handler.
        /// </summary>
        private IHarvestScreenManager _manager;

        /// <summary>The command.</summary>
        private ICommand _command;

        /// <summary>Initializes a new instance of the <see cref="HarvestButtonProxy"/> class.</summary>
        /// <param name="manager">The manager.</param><param name="button">The button.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when any of the passed parameters are null.</exception>
        public HarvestButtonProxy(IHarvestScreenManager manager, HarvestButton button)
        {
            // Both arguments are required here. Cleanup later sets them to null, after which
            // CanClickButton always returns false.
            if (manager == null) throw new ArgumentNullException("manager");
            if (button == null) throw new ArgumentNullException("button");
            _manager = manager;
            _button = button;
        }

        #endregion

        /// <summary>Gets the full button wrapped by this proxy.</summary>
        public HarvestButton Button { get { return _button; } }

        /// <summary>Gets the command to serialize button clicks on this harvest button.</summary>
        public ICommand Command { get { return _command ?? (_command = new RelayCommand(ClickButton, CanClickButton)); } }

        /// <summary>
        /// Gets the sort order.
        /// </summary>
        public int SortOrder
        {
            get { return _button.SortOrder; }
        }

        /// <summary>
        /// Validates that the command can be used currently.
        /// </summary>
        /// <returns><c>true</c> if execution is allowed, otherwise <c>false</c>.</returns>
        private bool CanClickButton()
        {
            if (_manager == null) return false;
            if (_button == null) return false;

            // The loop checks the whole manager list, so enabling this button can depend on the
            // state of every other button.
            foreach (var button in _manager.Buttons)
            {
                if (button != null)
                {
                    // The wrapped button is disabled when its own command cannot execute.
                    if (button.Equals(_button))
                    {
                        // Equals matches the same HarvestButton instance, assuming default
                        // equality, so this button inherits the enabled state of the command it
                        // wraps.
                        if (!button.Command.CanExecute(null)) return false;
                    }

                    // If this is an exclusive selection button and another exclusive selection button
                    // is currently selected, then the command is disabled. This is used to ensure some
                    // harvest buttons do not remain enabled when the bottom fly out pane is covered by
                    // other temporary screens.
                    if (button.IsExclusiveSelection && button.IsSelected && button != Button) return false;
                }
            }
            return true;
        }

        /// <summary>Runs the method of the activated button over the binding to allow button serialization.</summary>
        private void ClickButton()
        {
            // No CanExecute check is made here, because RelayCommand runs CanClickButton before
            // this method when the command is invoked through binding.
            _button.Command.Execute(null);
        }

        /// <summary>
        /// Cleans up all of the variables used by this object and the harvest screen behind the scenes.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            _manager = null;
            _button = null;
        }
    }
}
