/*
 * Describes one device module in a firmware list. It gives the module's display name, resolved
 * through the firmware installer, and the firmware version passed in at construction, shown as the
 * version followed by a release-type label.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Microsoft.Win32;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Devices;
using ELBELIA.Devices.Firmware;
using JS.Common.Logging;
using ELBELIA.Alta.Views;
using Mvvm.Overlay;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Alta.ViewModels
{
    public class ModuleFirmwareViewModel : ViewModelBase {
        private readonly IDeviceModule _module;
        /// <summary>
        /// Fixed at construction, so the Version text does not change after a firmware update
        /// unless the list is rebuilt.
        /// </summary>
        private readonly FirmwareVersion _version;
        private readonly IFirmwareInstaller _firmwareInstaller;

        public ModuleFirmwareViewModel(IDeviceModule module, FirmwareVersion version, IFirmwareInstaller firmwareInstaller ) {
            _module = module;
            _version = version;
            _firmwareInstaller = firmwareInstaller;
        }

        public IDeviceModule Module {
            get { return _module; }
        }

        public string Name {
            get {
                // Asked from the installer on every read rather than stored.
                return _firmwareInstaller.GetModuleName(_module);
            }
        }
        
        [Localizable(false)]
        public string Version {
            get {
                string label = string.Empty;
                // Alpha, Beta and Development add a lowercase label. Any other release type leaves
                // it empty, so a version shown as 2.1 becomes "2.1 " with a trailing space, and
                // "2.1 beta" for Beta.
                switch (_version.ReleaseType) {
                    case FirmwareReleaseType.Alpha:
                        label = "alpha";
                        break;
                    case FirmwareReleaseType.Beta:
                        label = "beta";
                        break;
                    case FirmwareReleaseType.Development:
                        label = "development";
                        break;
                }
                return string.Format(CultureInfo.CurrentCulture, "{0} {1}", _version.Version, label);
            }
        }
    }
}
