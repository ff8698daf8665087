/*
 * Represents one choice on the confirmation screen by pairing a launch action with a display
 * message and a callback. Its ApplyCommand hands the action back through that callback. ShowShield
 * combines an OS check with the engine's WixBundleElevated variable.
 */
using System;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using InstallerUI.Properties;
using SELVEREN.Installation;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUI.ViewModels
{
    public class ApplyActionViewModel : ViewModelBase
    {
        private readonly Action<LaunchAction> _confirmAction;
        private readonly MelbevoInstaller _installer;
        private readonly LaunchAction _launchAction;
        private ICommand _applyCommand;
        private string _applyMessage;

        /// <summary>
        /// The message depends on the action: uninstall has its own text, and Modify and Repair
        /// share the repair text. Install shows the upgrade text only when the bundle's related
        /// operation is MajorUpgrade. Any other action leaves ApplyMessage null.
        /// </summary>
        public ApplyActionViewModel(MelbevoInstaller installer, LaunchAction launchAction, Action<LaunchAction> confirmAction)
        {
            _installer = installer;
            _launchAction = launchAction;
            _confirmAction = confirmAction;

            switch (launchAction)
            {
                case LaunchAction.Uninstall:
                    {
                        ApplyMessage = Resources.UninstallApplyActionMessage;
                        break;
                    }
                case LaunchAction.Install:
                    {
                        ApplyMessage = _installer.Bundle.Operation == RelatedOperation.MajorUpgrade
                            ? Resources.UpgradeActionMessage
                            : Resources.InstallActionMessage;
                        break;
                    }
                case LaunchAction.Modify:
                case LaunchAction.Repair:
                    {
                        ApplyMessage = Resources.RepairActionMessage;
                        break;
                    }
            }
        }

        public ICommand ApplyCommand
        {
            // The RelayCommand is created on first read and reused afterwards.
            get { return _applyCommand ?? (_applyCommand = new RelayCommand(Apply)); }
        }

        public string ApplyMessage
        {
            get { return _applyMessage; }
            set
            {
                _applyMessage = value;
                RaisePropertyChanged(() => ApplyMessage);
            }
        }

        /// <summary>
        /// True only when IsVistaOrNewer holds and the engine does not report WixBundleElevated as
        /// 1. A missing variable counts as not elevated, and the variable is queried again on every
        /// read.
        /// </summary>
        public bool ShowShield
        {
            get
            {
                var elevated = false;
                long value;
                if (_installer.Bootstrapper.Engine.TryGetNumericVariable("WixBundleElevated", out value))
                {
                    elevated = value == 1;
                }
                return EnvironmentHelper.IsVistaOrNewer && !elevated;
            }
        }

        private void Apply()
        {
            _confirmAction.Invoke(_launchAction);
        }
    }
}
