/*
 * Drives a firmware update from the first question to the user through to the progress lightbox.
 * PromptUpdateFirmware builds an UpdateFirmwareCommand, keeps it in a static field and shows a
 * Yes/No warning. Yes runs the command, which packs a LightboxPayload and shows the firmware
 * lightbox. When that lightbox loads, OnLightboxLoad builds one UpdatingModuleFirmwareViewModel
 * per module, subscribes to the installer's FirmwareUpdating event and starts Install. Each later
 * event updates the rows and the summed progress until an error or a Completed status hides the
 * lightbox.
 */
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Controls;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using JS.Common.Logging;
using Mvvm.Overlay.Notification;
using System;
using System.Collections.Generic;
using Mvvm.Overlay.Lightboxes;
using System.ComponentModel;
using ELBELIA.Devices;
using ELBELIA.Devices.Firmware;
using ELBELIA.Alta.Properties;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ELBELIA.Alta.ViewModels
{
    /// <summary>
    /// One instance serves one showing of the lightbox; its installer subscription is removed on
    /// completion or in Cleanup.
    /// </summary>
    public class FirmwareUpdatingViewModel : GenericLightboxViewModel<FirmwareUpdatingViewModel.LightboxPayload>
    {
        /// <summary>
        /// Keeps the pending prompt's command reachable until the user answers; a newer prompt
        /// replaces it, and showing the lightbox sets it back to null.
        /// </summary>
        private static UpdateFirmwareCommand _firmwareUpdateLightboxCommand;

        /// <summary>
        /// Set in OnLightboxLoad and used later by the event handler for ParentDevice and for
        /// unsubscribing; stays null if the payload had no installer.
        /// </summary>
        private IFirmwareInstaller _firmwareInstaller;
        private double _maximumProgress;
        /// <summary>
        /// Maps each module to its row, so status events keyed by module reach the right row.
        /// </summary>
        private Dictionary<IDeviceModule, UpdatingModuleFirmwareViewModel> _moduleViewModels;
        private IList<UpdatingModuleFirmwareViewModel> _modules;
        private FirmwareUpdateStatus _overallStatus;
        private double _progressPercentage;

        [Localizable(false)]
        public IList<UpdatingModuleFirmwareViewModel> Modules
        {
            get => _modules;

            set
            {
                _modules = value;
                RaisePropertyChanged("Modules");
            }
        }

        [Localizable(false)]
        public FirmwareUpdateStatus OverallStatus
        {
            get => _overallStatus;

            set
            {
                _overallStatus = value;
                RaisePropertyChanged("OverallStatus");
            }
        }

        /// <summary>
        /// Holds the sum of all module progress values rather than a 0 to 100 percentage;
        /// MaximumProgress allows 100 per module, so the bar shows the overall fraction.
        /// </summary>
        [Localizable(false)]
        public double ProgressPercentage
        {
            get => _progressPercentage;

            set
            {
                _progressPercentage = value;
                RaisePropertyChanged("ProgressPercentage");
            }
        }

        [Localizable(false)]
        public double MaximumProgress
        {
            get => _maximumProgress;

            set
            {
                _maximumProgress = value;
                RaisePropertyChanged("MaximumProgress");
            }
        }

        protected override void OnLightboxLoad(CustomPayloadMessage<LightboxPayload> msg)
        {
            var payload = msg.Payload;
            // Checked first: without an installer there is nothing to subscribe to or install
            // with.
            if (payload.FirmwareInstaller == null)
            {
                UserNotification.SendError(Resource.FirmwareUpdatingViewModel_OnLightboxLoad_Unable_to_perform_firmware_update_because_device_does_not_exist_, Resource.FirmwareUpdatingViewModel_OnLightboxLoad_Firmware_Update);
                ErrorLogger.Error("Unable to assign event for HM800 FirmwareUpdating because hm800 object was null.");
                Hide();
                return;
            }

            _firmwareInstaller = payload.FirmwareInstaller;
            // Subscribed before Install is called so status events raised during installation are
            // not missed; Cleanup removes it if the lightbox closes early.
            _firmwareInstaller.FirmwareUpdating += OnFirmwareUpdating;

            FirmwareVersion firmwareVersion = payload.FirmwareVersion;
            var firmwarePath = payload.FirmwarePath;

            // Either source is enough; a non-empty path is preferred below.
            if (firmwarePath == null && firmwareVersion == null)
            {
                UserNotification.SendError(Resource.FirmwareUpdatingViewModel_OnLightboxLoad_Cannot_find_firmware_file_to_use_in_update, Resource.FirmwareUpdatingViewModel_OnLightboxLoad_Firmware_Update);
                Hide();
                return;
            }

            var moduleList = payload.ModulesToUpdate;
            if (moduleList == null)
            {
                UserNotification.SendError(Resource.FirmwareUpdatingViewModel_OnLightboxLoad_Cannot_determine_modules_to_update, Resource.FirmwareUpdatingViewModel_OnLightboxLoad_Firmware_Update);
                Hide();
                return;
            }

            _moduleViewModels = new Dictionary<IDeviceModule, UpdatingModuleFirmwareViewModel>();

            // Modules must be distinct: a module listed twice makes Dictionary.Add throw here,
            // outside the try below.
            foreach (var module in moduleList)
            {
                _moduleViewModels.Add(module, new UpdatingModuleFirmwareViewModel(module));
            }

            Modules = _moduleViewModels.Values.ToList();

            // Three modules give a maximum of 300; OnFirmwareUpdating recomputes it from each
            // event's module count.
            MaximumProgress = (Modules.Count*100);

            try
            {
                // A non-empty path wins even when a version is also given.
                if (!string.IsNullOrEmpty(firmwarePath))
                {
                    _firmwareInstaller.Install(firmwarePath, moduleList);
                }
                else
                {
                    _firmwareInstaller.Install(firmwareVersion, moduleList);
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                //Update the View Model as appropriate to clean-up before closing
                UserNotification.SendError(Resource.FirmwareNotFoundErrorMessage, Resource.FirmwareUpdatingViewModel_OnLightboxLoad_Firmware_Update);
                Hide();
            }
            catch (IncompatibleFirmwareException)
            {
                //Update the View Model as appropriate to clean-up before closing
                UserNotification.SendError(Resource.IncompatibleFirmwareErrorMessage, Resource.FirmwareUpdatingViewModel_OnLightboxLoad_Firmware_Update);
                Hide();
            }
            catch (System.Exception ex)
            {
                // Any other failure is logged and shown to the user with its message appended
                // after a line break.
                ErrorLogger.Warn(ex.Message, ex);
                //Update the View Model as appropriate to clean-up before closing
                UserNotification.SendError(Resource.FailedFirmwareInstallErrorMessage + "\r\n" + ex.Message, Resource.FirmwareUpdatingViewModel_OnLightboxLoad_Firmware_Update);
                Hide();
            }
        }

        /// <summary>
        /// Cancels the close request and asks for confirmation instead; only the Yes action,
        /// through ConfirmCancel, hides the lightbox, while No leaves the update running.
        /// </summary>
        protected override void CloseLightbox(ToolboxCancelledEventArgs toolboxCancelledEventArgs)
        {
            //Prevent closing
            toolboxCancelledEventArgs.StopClose = true;

            //Prompt user to cancel
            UserNotification.SendWarning(Resource.FirmwareUpdatingViewModel_OnCancel_Are_you_sure_you_want_to_stop_this_map_creation_, Resource.FirmwareUpdatingViewModel_OnCancel_Confirm_Cancel,
                UserNotificationAction.ForAction(ConfirmCancel, Resource.Yes_Button_Text), UserNotificationAction.NoOp(Resource.No_Button_Text));
        }

        private void ConfirmCancel()
        {
            Hide();
        }

        private void OnFirmwareUpdating(object sender, FirmwareUpdatingEventArgs e)
        {
            // An error ends the view at once: the lightbox hides and an enabled parent device is
            // disabled, and no status or progress from this event is applied.
            if (e.Error != null)
            {
                ErrorLogger.Error(e.Error.Message, e.Error);
                Hide();
                if (_firmwareInstaller.ParentDevice != null && _firmwareInstaller.ParentDevice.IsEnabled)
                {
                    _firmwareInstaller.ParentDevice.Disable();
                }
                return;
            }

            if (e.ModuleStatus != null)
            {
                double collectiveModuleProgress = 0;
                // Progress is summed over every reported module, whether or not it had a row
                // before.
                foreach (var moduleStatus in e.ModuleStatus)
                {
                    collectiveModuleProgress +=  moduleStatus.Value.Progress;
                    // A module the payload did not list gets a new row, and Modules is reassigned
                    // to a fresh list so the bound view picks it up.
                    if (_moduleViewModels.ContainsKey(moduleStatus.Key))
                    {
                        _moduleViewModels[moduleStatus.Key].Update(moduleStatus.Value);
                    }
                    else
                    {
                        ErrorLogger.Warn("Found a module being updated that wasn't specified as a module that should have been being updated.");

                        _moduleViewModels.Add(moduleStatus.Key, new UpdatingModuleFirmwareViewModel(moduleStatus.Key));
                        Modules = _moduleViewModels.Values.ToList();
                    }
                }
                
                // Example: two modules at 50 and 100 give 150 against a maximum of 200.
                ProgressPercentage = collectiveModuleProgress;
                MaximumProgress = e.ModuleStatus.Count * 100;
            }

            // Published on every event without an error, even when ModuleStatus is null.
            OverallStatus = e.OverallStatus;
            if (e.OverallStatus == FirmwareUpdateStatus.Completed)
            {
                // Unsubscribed first so no further events reach this view model after completion.
                _firmwareInstaller.FirmwareUpdating -= OnFirmwareUpdating;
                // Other listeners receive the parent device under the "DisconnectDevice"
                // notification.
                Messenger.Default.Send(new NotificationMessage<IDevice>( this, _firmwareInstaller.ParentDevice, "DisconnectDevice"));
                // Any module that reported an error turns the completion message into a warning
                // instead of a success.
                if (Modules.Any(module => module.HasError))
                {
                    UserNotification.SendWarning(Resource.FirmwareUpdatingViewModel_OnFirmwareUpdating_Firmware_update_complete, Resource.FirmwareUpdatingViewModel_OnFirmwareUpdating_Update_Complete);
                }
                else
                {
                    UserNotification.SendSuccess(Resource.FirmwareUpdatingViewModel_OnFirmwareUpdating_Firmware_update_complete, Resource.FirmwareUpdatingViewModel_OnFirmwareUpdating_Update_Complete);
                }
                Hide();
            }
        }

        private void Hide()
        {
            // Every close path in this class goes through here and returns no result data.
            CurrentLightboxMessage.RequestHide(LightboxResult.NoData);
        }

        /// <summary>
        /// The payload carries both sources; callers in this class pass null for the one they do
        /// not use.
        /// </summary>
        public static LightboxPayload GetLightboxBundle(IFirmwareInstaller installer, FirmwareVersion firmwareVersion, string firmwarePath, params IDeviceModule[] modules)
        {
            return new LightboxPayload(installer, firmwareVersion, firmwarePath, modules);
        }

        /// <summary>
        /// The program's form: the prompt goes through the lightbox messages, so the view
        /// navigation is not used.
        /// </summary>
        public static Task PromptUpdateFirmware(object viewNavigation, IFirmwareInstaller firmwareInstaller, IEnumerable<IncompatibleFirmwareModule> modulesToUpdate, FirmwareVersion firmwareVersion, string firmwarePath)
        {
            PromptUpdateFirmware(firmwareInstaller, modulesToUpdate.Select(module => module.Module).ToList(), firmwareVersion, firmwarePath);
            // The returned Task is already complete; it waits neither for the user's answer nor
            // for the update.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Exceptions thrown while building the command or the message are shown to the user and
        /// logged, not rethrown.
        /// </summary>
        public static void PromptUpdateFirmware(IFirmwareInstaller firmwareInstaller, IList<IDeviceModule> modulesToUpdate, FirmwareVersion firmwareVersion, string firmwarePath)
        {
            try
            {
                if (!string.IsNullOrEmpty(firmwarePath))
                {
                    _firmwareUpdateLightboxCommand = new UpdateFirmwareCommand(firmwareInstaller, modulesToUpdate, firmwarePath);
                }
                else
                {
                    _firmwareUpdateLightboxCommand = new UpdateFirmwareCommand(firmwareInstaller, modulesToUpdate, firmwareVersion);
                }

                // Lists only modules not already on the target version, one line each made of the
                // name, padding tabs, the installed version, " -> " and the target version.
                string firmwareVersionString = modulesToUpdate.Where(module => !firmwareInstaller.ModuleHasVersion(module, firmwareVersion))
                    .ToList()
                    .Aggregate(string.Empty, (current, module) => current + Environment.NewLine + module.ModuleName + GetTabsFromName(module.ModuleName) + (firmwareInstaller.GetInstalledVersion(module)) + " -> " +(firmwareVersion));
                // Empty means every module already has the version, or there are no modules, so
                // the user is asked whether to flash the same version again.
                if (string.IsNullOrWhiteSpace(firmwareVersionString))
                {
                    UserNotification.SendWarning(string.Format(CultureInfo.CurrentCulture, Resource.FirmwareUpdatingViewModel_PromptUpdateFirmware_All_modules_currently_have_firmware_version__0____Do_you_want_to_re_flash_the_firmware_with_this_version_again_, firmwareVersion), Resource.FirmwareUpdatingViewModel_PromptUpdateFirmware_Update_Firmware,
                        UserNotificationAction.ForCommand(_firmwareUpdateLightboxCommand.Command, Resource.Yes_Button_Text), UserNotificationAction.NoOp(Resource.No_Button_Text));
                }
                else
                {
                    UserNotification.SendWarning(
                        string.Format(CultureInfo.CurrentCulture, Resource.FirmwareUpdatingViewModel_PromptUpdateFirmware_Update_firmware_to__0___1_, firmwareVersion, firmwareVersionString), Resource.FirmwareUpdatingViewModel_PromptUpdateFirmware_Update_Firmware,
                        UserNotificationAction.ForCommand(_firmwareUpdateLightboxCommand.Command, Resource.Yes_Button_Text), UserNotificationAction.NoOp(Resource.No_Button_Text));
                }
            }
            catch (Exception ex)
            {
                UserNotification.SendError(ex.Message, Resource.FirmwareUpdatingViewModel_PromptUpdateFirmware_Firmware_Update_Error);
                ErrorLogger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Version source: the path slot is null, so OnLightboxLoad installs by version.
        /// </summary>
        private static void ShowUpdatingFirmwareLightbox(IFirmwareInstaller device, IEnumerable<IDeviceModule> modules, FirmwareVersion firmwareVersion)
        {
            MelbevoLightboxMessage<LightboxPayload>.ShowLightbox(MelbevoLightbox.Firmware, GetLightboxBundle(device, firmwareVersion, null, modules.ToArray()));
            // The prompt's command has served its purpose once the lightbox is requested.
            _firmwareUpdateLightboxCommand = null;
        }

        /// <summary>
        /// Path source: the version slot is null, and OnLightboxLoad installs from this path.
        /// </summary>
        private static void ShowUpdatingFirmwareLightbox(IFirmwareInstaller device, IEnumerable<IDeviceModule> modules, string firmwarePath)
        {
            MelbevoLightboxMessage<LightboxPayload>.ShowLightbox(MelbevoLightbox.Firmware, GetLightboxBundle(device, null, firmwarePath, modules.ToArray()));
            _firmwareUpdateLightboxCommand = null;
        }

        public static string GetTabsFromName(string name)
        {
            // Pads the name so versions line up in the prompt: "Controller" (10 characters) gets
            // two tabs, "MainController" (14) gets one.
            if(name.Length > 10)
            {
                return "\t";
            }

            return "\t\t";
        }

        /// <summary>
        /// Removes the event subscription in case the lightbox closed before Completed, such as
        /// after an error or a confirmed cancel.
        /// </summary>
        public override void Cleanup()
        {
            if (_firmwareInstaller != null)
            {
                _firmwareInstaller.FirmwareUpdating -= OnFirmwareUpdating;
            }
            base.Cleanup();
        }

        #region Nested type: LightboxPayload

        /// <summary>
        /// Immutable carrier from the prompt to OnLightboxLoad; the show methods in this class fill
        /// only one of FirmwareVersion and FirmwarePath.
        /// </summary>
        public class LightboxPayload
        {
            private readonly IFirmwareInstaller _firmwareInstaller;
            private readonly FirmwareVersion _firmwareVersion;
            private readonly string _firmwarePath;
            private readonly IDeviceModule[] _modulesToUpdate;

            public LightboxPayload(IFirmwareInstaller firmwareInstaller, FirmwareVersion firmwareVersion, string firmwarePath, IDeviceModule[] modulesToUpdate)
            {
                _firmwareInstaller = firmwareInstaller;
                _firmwareVersion = firmwareVersion;
                _firmwarePath = firmwarePath;
                _modulesToUpdate = modulesToUpdate;
            }

            public IFirmwareInstaller FirmwareInstaller => _firmwareInstaller;

            public FirmwareVersion FirmwareVersion => _firmwareVersion;

            public string FirmwarePath => _firmwarePath;

            public IDeviceModule[] ModulesToUpdate => _modulesToUpdate;
        }

        #endregion

        /// <summary>
        /// Holds the prompt's arguments until the user presses Yes; Execute then opens the lightbox
        /// with the path if it is non-empty, else with the version.
        /// </summary>
        private class UpdateFirmwareCommand
        {
            private readonly ICommand _command;
            private readonly IFirmwareInstaller _device;
            private readonly FirmwareVersion _firmwareVersion;
            private readonly IList<IDeviceModule> _modulesToUpdate;
            private readonly string _firmwarePath;

            public UpdateFirmwareCommand(IFirmwareInstaller device, IList<IDeviceModule> modulesToUpdate, FirmwareVersion firmwareVersion)
            {
                _device = device;
                _modulesToUpdate = modulesToUpdate;
                _firmwareVersion = firmwareVersion;
                _command = new RelayCommand(Execute);
            }

            public UpdateFirmwareCommand(IFirmwareInstaller device, IList<IDeviceModule> modulesToUpdate, string firmwarePath)
            {
                _device = device;
                _modulesToUpdate = modulesToUpdate;
                _firmwarePath = firmwarePath;
                _command = new RelayCommand(Execute);
            }

            public ICommand Command => _command;

            private void Execute()
            {
                if (!string.IsNullOrEmpty(_firmwarePath))
                {
                    ShowUpdatingFirmwareLightbox(_device, _modulesToUpdate, _firmwarePath);
                }
                else
                {
                    ShowUpdatingFirmwareLightbox(_device, _modulesToUpdate, _firmwareVersion);
                }
            }
        }
    }
}
