/*
 * Builds one FirmwareInstallerViewModel for each installer exposed by the given installable object
 * and publishes them as a bindable collection. This happens only once, in the constructor. Later
 * changes to the installable's installers are not reflected unless a new collection is assigned to
 * FirmwareInstallers.
 */
using System;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Devices;
using ELBELIA.Alta.ViewModels;

using ELBELIA.Devices.Firmware;
using Mvvm.Overlay;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Alta.ViewModels {
    public class FirmwareSetupViewModel : ViewModelBase {
        private readonly IFirmwareInstallable _installable;
        private ObservableCollection<FirmwareInstallerViewModel> _firmwareInstallers;

        public FirmwareSetupViewModel(IFirmwareInstallable installable) {
            if(installable == null) {
                throw new ArgumentNullException("installable");
            }

            _installable = installable;
            var installers = new ObservableCollection<FirmwareInstallerViewModel>();
            // Each installer is only wrapped here. Its modules are loaded later through that view
            // model's Loaded command.
            foreach(IFirmwareInstaller item in _installable.FirmwareInstallers) {
                installers.Add(new FirmwareInstallerViewModel(item));
            }

            FirmwareInstallers = installers;
        }

        public ObservableCollection<FirmwareInstallerViewModel> FirmwareInstallers {
            get {
                return _firmwareInstallers;
            }
            set {
                _firmwareInstallers = value;
                RaisePropertyChanged(() => FirmwareInstallers);
            }
        }
    }
}
