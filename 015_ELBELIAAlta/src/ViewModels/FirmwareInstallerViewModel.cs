/*
 * Lists the modules that one firmware installer can update and lets the user pick a firmware file
 * for them. The Loaded command builds one ModuleFirmwareViewModel per module, with its installed
 * version, on a background task while a progress overlay is shown. The update command opens a file
 * dialog filtered by the installer's extension and reads the file's version. It then passes the
 * enabled modules to FirmwareUpdatingViewModel.PromptUpdateFirmware, but first asks the user to
 * confirm if any enabled module's installed major version differs from the file's. Modules stays
 * null until Load completes, so the update command expects Load to have run.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Devices;
using ELBELIA.Devices.Firmware;
using JS.Common.Logging;
using Microsoft.Win32;
using Mvvm.Overlay;
using Mvvm.Overlay.Notification;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ELBELIA.Alta.ViewModels {
    public class FirmwareInstallerViewModel : ViewModelBase {
        /// <summary>
        /// Required, because the constructor rejects null. Every property and command reads through
        /// it.
        /// </summary>
        private readonly IFirmwareInstaller _firmwareInstaller;
        private ICommand _loadCmd;
        private IList<ModuleFirmwareViewModel> _modules;
        private ICommand _updateFirmwareCommand;

        public FirmwareInstallerViewModel(IFirmwareInstaller firmwareInstaller) {
            if(firmwareInstaller == null) {
                throw new ArgumentNullException("firmwareInstaller");
            }

            _firmwareInstaller = firmwareInstaller;
        }

        public string FirmwareName {
            get {
                return _firmwareInstaller.FirmwareName;
            }
        }

        public ICommand LoadedCmd {
            get {
                // Created on first read and then reused, so every binding gets the same command
                // instance.
                return _loadCmd ?? (_loadCmd = new RelayCommand(new Action(Load)));
            }
        }

        /// <summary>
        /// I think it's just my weirdo system, but data binding the IsCheckedProperty is 
        /// breaking something with the WPF toolkit too.  What I mean is that if this is a
        /// straight up observable collection it appears that the IsCheckedProperty
        /// is not updating properly.
        /// </summary>
        [Localizable(false)]
        public IList<ModuleFirmwareViewModel> Modules {
            get {
                return _modules;
            }
            set {
                _modules = value;
                RaisePropertyChanged("Modules");
            }
        }

        public ICommand UpdateFirmwareCommand {
            get {
                return _updateFirmwareCommand ?? (_updateFirmwareCommand = new RelayCommand(new Action(OnUpdateFirmwareClick)));
            }
        }

        /// <summary>
        /// Exceptions thrown inside the background task surface at the await and are caught below,
        /// so they do not escape this async void method.
        /// </summary>
        private async void Load() {
            // The overlay is shown before the scan starts and hidden after it, whether the scan
            // succeeded or failed.
            var msg = ProgressOverlayMessage.Show(null, true);
            try {
                await Task.Run(delegate {
                    // GetInstalledVersion is called once per module inside the background task, so
                    // the device queries run off the calling thread.
                    var moduleList = _firmwareInstaller.ModulesWithFirmware.Select(module =>
                            new ModuleFirmwareViewModel(module, _firmwareInstaller.GetInstalledVersion(module), _firmwareInstaller))
                        .ToList();

                    // The list is replaced as a whole, so a single Modules change notification
                    // covers all the new entries.
                    Modules = moduleList;
                });
            }
            catch (Exception ex) {
                ErrorLogger.Error(ex.Message, ex);
                // The user sees the raw exception message under a fixed caption.
                UserNotification.SendError(ex.Message, Properties.Resource.FirmwareLoadErrorCaptionMessage);
            }

            // This runs only after the background scan has completed or failed.
            msg.RequestHide(OverlayMessageResult.None);

        }

        
        [Localizable(false)]
        private void OnUpdateFirmwareClick() {
            
            // With a FirmwareName of Main and an extension of .bin, the filter is "Main|*.bin":
            // one entry that matches only that extension.
            var openFileDialog = new OpenFileDialog{
                    Filter = string.Format(CultureInfo.InvariantCulture, string.Format("{0}|*{1}",
                        _firmwareInstaller.FirmwareName, _firmwareInstaller.FirmwareFileExtension))
                };
            // ShowDialog returns bool?. Only true continues, and a cancelled dialog does nothing.
            if (openFileDialog.ShowDialog() == true) {
                try {
                    // The file's version is read first, so an unreadable file ends in the catch
                    // before any prompt is shown.
                    var fileFirmwareVersion = _firmwareInstaller.GetFirmwareVersion(openFileDialog.FileName);
                    
                    // Only enabled modules are passed on. Disabled ones in the list are skipped.
                    var moduleToUpdate = Modules
                        .Select(module => module.Module)
                        .Where(m => m.IsEnabled).ToList();

                    // Only major versions are compared. Installed 2.x against a 3.x file counts as
                    // a mismatch, while 2.1 against 2.5 does not.
                    var modulesWithWrongFirmware = Modules
                        .Select(module => module.Module)
                        .Where(m => m.IsEnabled 
                            && _firmwareInstaller.GetInstalledVersion(m).Version.Major != fileFirmwareVersion.Version.Major).ToList();

                    // On a mismatch, the user is asked first. Yes runs the same prompt as the else
                    // branch, and No does nothing.
                    if (modulesWithWrongFirmware.Count > 0) {
                        UserNotification.SendError(string.Format(CultureInfo.CurrentCulture,
                            Properties.Resource.PossibleIncompatibleFirmwareFile, fileFirmwareVersion),
                                                   Properties.Resource.FirmwareUpdatingViewModel_PromptUpdateFirmware_Update_Firmware, 
                                                   UserNotificationAction.ForAction( () => FirmwareUpdatingViewModel.PromptUpdateFirmware(_firmwareInstaller, moduleToUpdate, fileFirmwareVersion,
                                                                  openFileDialog.FileName), Properties.Resource.Yes_Button_Text),
                                                  UserNotificationAction.NoOp(Properties.Resource.No_Button_Text));
                    }
                    else {
                        FirmwareUpdatingViewModel.PromptUpdateFirmware(_firmwareInstaller, moduleToUpdate, fileFirmwareVersion,
                                                                  openFileDialog.FileName);
                    }
                    
                }
                catch (Exception ex) {
                    // Unlike Load, the user gets a fixed message here instead of ex.Message, while
                    // the full exception is still logged.
                    ErrorLogger.Error(ex.Message, ex);
                    UserNotification.SendError(Properties.Resource.FirmwareCouldNotBeLoadedErrorMessage,
                                               Properties.Resource.FirmwareLoadErrorCaptionMessage);
                }
            }
        }
    }
}
