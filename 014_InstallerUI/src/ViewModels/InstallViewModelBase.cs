/*
 * Serves as the shared base for installer screens. Each screen names its section, and moving
 * forward asks the navigator for the section that follows that name. Subclasses decide when Next
 * is enabled through CanGoNext and may override GoNext to save state before calling the base.
 * RaiseError logs an optional exception and hands the message to the navigator.
 */
using System;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.PluginManager.ViewModels;
using InstallerUI.Messaging;

namespace InstallerUI.ViewModels
{
    public abstract class InstallViewModelBase : MainScreenViewModelBase
    {
        private readonly string _section;

        private ICommand _goNextCommand;

        protected InstallViewModelBase(string section)
        {
            if (string.IsNullOrEmpty(section))
            {
                throw new ArgumentNullException(nameof(section));
            }

            _section = section;
            // Runs inside the base constructor, so when the navigator receives this instance, the
            // derived constructor body, and any fields it sets, have not run yet.
            InstallationNavigator.ConfigureButton(this);
        }

        public ICommand GoNextCommand
        {
            // Created on first access and reused afterwards; its enabled state comes from
            // CanGoNext.
            get { return _goNextCommand ?? (_goNextCommand = new RelayCommand(GoNext, CanGoNext)); }
        }

        public string Section
        {
            get { return _section; }
        }

        protected abstract bool CanGoNext();

        protected virtual void GoNext()
        {
            InstallationNavigator.GoToNextSection(_section);
        }
        
        protected void RaiseError(string errorMessage, Exception exception = null)
        {
            if (exception != null)
            {
                MelbevoInstaller.Logger.Error(exception.Message, exception);
            }

            InstallationNavigator.ShowError(errorMessage);
        }
    }
}
