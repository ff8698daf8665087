/*
 * Offers to start the installed program from the final screen. Launch reads the engine's
 * LaunchTarget string variable and replaces the install-folder token in it with the chosen folder.
 * When the resulting file exists, it starts that file and asks the WPF application to shut down.
 * Whether or not anything was started, it then calls GoNext.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using InstallerUI.Properties;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUI.ViewModels
{
    public class LaunchViewModel : InstallViewModelBase
    {
        private readonly MelbevoInstaller _installer;
        private ICommand _launchCommand;
        private string _launchMessage;

        public LaunchViewModel(MelbevoInstaller installer)
            : base("Launch")
        {
            _installer = installer;

            LaunchMessage = Resources.LaunchMessage;
        }

        public ICommand LaunchCommand
        {
            // Created without a CanExecute delegate, so launching is always enabled.
            get { return _launchCommand ?? (_launchCommand = new RelayCommand(Launch)); }
        }

        public string LaunchMessage
        {
            get { return _launchMessage; }
            set
            {
                _launchMessage = value;
                RaisePropertyChanged(() => LaunchMessage);
            }
        }

        protected override bool CanGoNext()
        {
            return false;
        }

        private void Launch()
        {
            string targetExe;

            if (_installer.Engine.TryGetStringVariable("LaunchTarget", out targetExe))
            {
                // E.g. '[InstallFolder]\app.exe' with folder 'C:\X' becomes 'C:\X\app.exe'. A
                // missing file is only logged, and the existence check below then skips the
                // launch.
                targetExe = targetExe.Replace("[InstallFolder]", _installer.InstallFolder);

                if (!File.Exists(targetExe))
                {
                    _installer.LogToEngine(LogLevel.Error, "Melbevo couldn't be found.");
                    MelbevoInstaller.Logger.Error("Melbevo couldn't be found for launch.");
                }
            }

            if (File.Exists(targetExe))
            {
                Process.Start(targetExe);
                // Shutdown returns after requesting the exit, so the method still goes on to
                // GoNext.
                System.Windows.Application.Current.Shutdown();
            }

            GoNext();
        }
    }
}
