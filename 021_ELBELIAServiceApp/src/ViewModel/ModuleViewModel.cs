/*
 * Backs the screen for one module: wraps an IModuleInterface, exposes its address and serial as
 * editable settings, and saves, refreshes or updates firmware through the module. Every device
 * operation runs through PerformIo. PerformIo sets IsBusy under a lock so only one operation runs
 * at a time, reports failures to the logger and the user, and clears IsBusy afterwards. Changing
 * IsBusy re-evaluates command availability. Settings registered in the constructor feed HasChanges
 * and IsInvalid, which gate SaveCommand and decide whether going back asks to discard edits.
 * Progress events from the module become a percentage and status text for the UI.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Devices;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.VCG;
using ELBELIA.Devices.VCG.Commands;
using ELBELIA.ServiceApp.Interfaces;
using Mvvm.Overlay.Notification;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JS.Common;
using System.IO;

namespace ELBELIA.ServiceApp.ViewModel
{
    public class ModuleViewModel : ViewModelBase
    {
        public const string ErrorLogsFolderName = "ErrorLogs";
        private readonly Microsoft.Win32.OpenFileDialog _firmwareDialog;
        /// <summary>
        /// Fixed at construction from the address and the display name at that moment; later edits
        /// to the address do not change it.
        /// </summary>
        private readonly bool _firmwareUpdateSupported;
        /// <summary>
        /// Holds every setting passed to RegisterSettingViewModel; HasChanges, IsInvalid and the
        /// reset loops in PromptGoBack and OnLoad all read this list.
        /// </summary>
        private readonly List<IInputViewModel> _settingViewModels;
        private readonly IViewHelper _viewHelper;
        private string _busyStatus;
        private bool _firmwareUpdateInProgress;
        private bool _isBusy;
        private double _progress;
        /// <summary>
        /// Guards the check-and-set of IsBusy in PerformIo so two commands started from different
        /// threads cannot both claim the busy flag.
        /// </summary>
        private readonly object _lock = new object();

        public ModuleViewModel(IModuleInterface module, IViewHelper viewHelper,
            Microsoft.Win32.OpenFileDialog firmwareDialog, IDeviceLogger logger)
        {
            _firmwareDialog = firmwareDialog;
            _viewHelper = viewHelper;
            Logger = logger;

            Module = module;

            _settingViewModels = new List<IInputViewModel>();
            // The module's current address becomes the saved value, so the setting starts out with
            // no changes.
            AddressInputViewModel = RegisterSettingViewModel(new NumericInputViewModel("Address",
                module.Address));

            // The upper four bits of the address pick the allowed range. For example, 0x3B & 0xF0
            // is 0x30, which gives the range 0x30 to 0x38 with step 8. The validator then accepts
            // only 0x30 and 0x38.
            var moduleTypeID = module.Address & 0xF0;
            if (moduleTypeID == 0x30)
            {
                AddressInputViewModel.MinValue = 0x30;
                AddressInputViewModel.MaxValue = 0x38;
                AddressInputViewModel.Step = 8;
            }
            else if (moduleTypeID == 0x40)
            {
                // In the 0x40 family, each of 0x40, 0x41 and 0x42 is accepted.
                AddressInputViewModel.MinValue = 0x40;
                AddressInputViewModel.MaxValue = 0x42;
                AddressInputViewModel.Step = 1;
            }
            else
            {
                // Any other family has its minimum and maximum pinned to the current address. Only
                // that value validates, and the increment and decrement commands stay disabled.
                AddressInputViewModel.MinValue = module.Address;
                AddressInputViewModel.MaxValue = module.Address;
                AddressInputViewModel.Step = 1;
            }

            // A serial is valid only when it is neither null nor whitespace.
            SerialInputViewModel = RegisterSettingViewModel(new TextInputViewModel("Serial", module.Serial,
                s => !string.IsNullOrWhiteSpace(s)));

            BackCommand = new RelayCommand(ExecuteBack);
            // The button does a partial refresh, which rereads only values that are unknown or
            // that the bootloader state requires.
            RefreshCommand = new RelayCommand(() => ExecuteRefresh(false), () => !IsBusy);
            // Setting change events and the IsBusy setter both re-raise this condition, so the
            // button follows edits and busy state.
            SaveCommand = new RelayCommand(ExecuteSave, () => HasChanges && !IsInvalid && !IsBusy);
            UpdateFirmwareCommand = new RelayCommand(ExecuteUpdateFirmware, () => !IsBusy);

            // DisplayName is derived from the address as it is at construction. Firmware update is
            // turned off for the CAN converter and for modules named CCI or VCG.
            _firmwareUpdateSupported = module.Address != HM800ModuleAddresses.CanConverter &&
                                       DisplayName != "CCI" &&
                                       DisplayName != "VCG";
            Module.FirmwareUpdateProgressChanged += HandleFirmwareUpdateProgress;
        }

        public IDeviceLogger Logger { get; }

        public IModuleInterface Module { get; }

        public byte Address
        {
            // The cast keeps the low byte of the input value; the range limits set in the
            // constructor keep the 0x30 and 0x40 families within a byte.
            get => (byte)AddressInputViewModel.Value;
            set => AddressInputViewModel.Value = value;
        }

        public bool AddressConflict { get; set; }

        public string BusyStatus
        {
            get => _busyStatus;
            set => Set(ref _busyStatus, value);
        }

        /// <summary>
        /// Depends on IsBusy, so the IsBusy setter raises a change for this property as well.
        /// </summary>
        public bool CanUpdateFirmware => _firmwareUpdateSupported && !IsBusy;

        /// <summary>
        /// Built from the currently entered address, not the saved one.
        /// </summary>
        public string DisplayName => GetDisplayName(Address);

        public Version FirmwareVersion
        {
            get => Module.FirmwareVersion;
            set => Module.FirmwareVersion = value;
        }

        public bool InBootLoader
        {
            get => Module.InBootLoader;
            set => Module.InBootLoader = value;
        }

        public bool IsBusy
        {
            get => _isBusy;
            // Besides notifying, the setter re-queries the Refresh and Save commands. It also asks
            // the WPF command manager to requery bound commands, because their enabled state
            // depends on this flag.
            protected set
            {
                Set(ref _isBusy, value);
                RaisePropertyChanged(nameof(CanUpdateFirmware));
                RefreshCommand.RaiseCanExecuteChanged();
                SaveCommand.RaiseCanExecuteChanged();
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }
        public bool FirmwareUpdateInProgress
        {
            get => _firmwareUpdateInProgress;
            set => Set(ref _firmwareUpdateInProgress, value);
        }

        public double Progress
        {
            get => _progress;
            set => Set(ref _progress, value);
        }

        // <summary> Lastest serial number get from device. </summary>
        public string Serial
        {
            get => SerialInputViewModel.Value;
            // Writing stores the value as the saved baseline through UpdateSaved, so a serial read
            // from the device does not count as a user change. Reading returns the value currently
            // entered.
            set => SerialInputViewModel.UpdateSaved(value);
        }

        /// <summary>
        /// True as soon as any registered setting fails its validator.
        /// </summary>
        public virtual bool IsInvalid => _settingViewModels.Any(s => s.IsInvalid);

        /// <summary>
        /// True as soon as any registered setting differs from its saved value.
        /// </summary>
        public virtual bool HasChanges => _settingViewModels.Any(s => s.HasChanges);

        #region commands

        public NumericInputViewModel AddressInputViewModel { get; }

        public TextInputViewModel SerialInputViewModel { get; }

        public RelayCommand BackCommand { get; }

        public RelayCommand RefreshCommand { get; }

        public RelayCommand SaveCommand { get; }

        public RelayCommand UpdateFirmwareCommand { get; }

        #endregion

        #region setting interaction

        /// <summary>
        /// Used to setup events and other properties on view model objects. 
        /// In general, if a module setting is going to be displayed in the UI, it should have a view model.
        /// </summary>
        /// <typeparam name="T">Type of setting view model.</typeparam>
        /// <param name="viewModel">Setting view model.</param>
        /// <returns>Setting view model provided (same object).</returns>
        protected T RegisterSettingViewModel<T>(T viewModel) where T : IInputViewModel
        {
            // Returns the same instance so the constructor can register a setting and assign it in
            // one expression.
            _settingViewModels.Add(viewModel);

            // Register on change setting events
            viewModel.HasChangesChanged += SettingHasChangesChanged;
            viewModel.IsInvalidChanged += SettingIsInvalidChanged;

            return viewModel;
        }

        /// <summary>
        /// Called whenever a setting view model setting has changes.
        /// </summary>
        /// <param name="sender">Setting view model.</param>
        /// <param name="e">Event args.</param>
        private void SettingHasChangesChanged(object sender, ValueChangedEventArgs<bool> e)
        {
            // A setting's changed state feeds HasChanges, which is part of SaveCommand's
            // condition.
            SaveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Called whenever a setting is either valid or invalid.
        /// </summary>
        /// <param name="sender">Setting view model.</param>
        /// <param name="e">Event args.</param>
        private void SettingIsInvalidChanged(object sender, ValueChangedEventArgs<bool> e)
        {
            // A setting's validity feeds IsInvalid, which is part of SaveCommand's condition.
            SaveCommand.RaiseCanExecuteChanged();
        }

        #endregion

        #region command implementation

        /// <summary>
        /// Navigates back to the previous view when the UI back button is pressed.
        /// </summary>
        public void ExecuteBack()
        {
            _viewHelper.CloseView();
        }

        /// <summary>
        /// Saves settings that are currently being viewed in the UI or selected node type.
        /// </summary>
        public async void ExecuteSave()
        {
            // Returns true only if no other operation was busy and both the save and the full
            // refresh that follows finished without throwing.
            var saved = await PerformIo("Failed to save module info.", async () =>
            {
                await Save();
                await Refresh(true);
            });

            // Only a completed save makes the typed address the saved baseline.
            if (saved)
                AddressInputViewModel.SavedValue = AddressInputViewModel.Value;
        }

        /// <summary>
        ///     Refresh module info.
        /// </summary>
        public async void ExecuteRefresh(bool refresh)
        {
            // The result is ignored; PerformIo has already reported any failure to the user.
            await PerformIo("Failed to refresh module info.", () => Refresh(refresh));
        }

        /// <summary>
        /// Prompt for a firmware file to update the connected device.
        /// </summary>
        private async void ExecuteUpdateFirmware()
        {
            // Returns null when the dialog is cancelled, which the check below treats as "do
            // nothing".
            var firmwarePath = PromptFirmwarePath();
            if (string.IsNullOrEmpty(firmwarePath))
            {
                return;
            }

            await UpdateFirmware(firmwarePath);
        }

        public async Task UpdateFirmware(string updateFile)
        {
            await PerformIo("Failed to update firmware.", async () =>
            {

                try
                {
                    // The flag is set inside the try, so the finally block clears it even when
                    // UpdateFirmwareVersion throws. The exception then reaches PerformIo, which
                    // reports it and skips the delay and refresh below.
                    FirmwareUpdateInProgress = true;
                    UpdateFirmwareCommand.RaiseCanExecuteChanged();
                    await Module.UpdateFirmwareVersion(updateFile);
                }
                finally
                {
                    FirmwareUpdateInProgress = false;
                }

                // Waits five seconds before the full refresh rereads the firmware version,
                // bootloader state and serial.
                await Task.Delay(5000);
                await Refresh(true);
            });
            // Raised after PerformIo has cleared IsBusy, so the update button is re-evaluated
            // against the final state.
            UpdateFirmwareCommand.RaiseCanExecuteChanged();
        }

        private void HandleFirmwareUpdateProgress(object sender, FirmwareUpdateProgressEventArgs args)
        {
            // The percentage uses floating-point division; for example, frame 25 of 200 gives
            // 12.5.
            Progress = ((double)args.CurrentFrame * 100) / args.TotalFrames;
            BusyStatus = args.Status.ToString();
        }

        /// <summary>
        /// Executes an async action on a task thread.
        /// </summary>
        /// <param name="failMessage">Fail message to be displayed.</param>
        /// <param name="action">Action to execute.</param>
        /// <returns>True if the action was executed, false if IsBusy was set.</returns>
        protected async Task<bool> PerformIo(string failMessage, Func<Task> action)
        {
            // Records whether this call claimed IsBusy, so the finally block clears only a flag
            // this call set.
            var acquired = false;
            try
            {
                // The lock covers only the check and the set. The awaited action runs outside it,
                // since an await cannot occur inside a lock block.
                lock (_lock)
                {
                    // When the call returns false here, the finally block still runs but leaves
                    // IsBusy of the other, running call alone.
                    if (IsBusy) return false;
                    IsBusy = true;
                    acquired = true;
                }

                await action();

                return true;
            }
            catch (Exception ex)
            {
                // The error is logged and shown to the user, and false tells callers such as
                // ExecuteSave that the work did not complete.
                ReportError(failMessage, ex);
                return false;
            }
            finally
            {
                if (acquired) IsBusy = false;
            }
        }

        #region class overrides

        /// <summary>
        /// Writes each setting only if it changed, address before serial. Once a write succeeds,
        /// that setting is marked saved. If SetNodeId throws, the serial is not written and its
        /// edit remains pending.
        /// </summary>
        protected virtual async Task Save()
        {
            if (AddressInputViewModel.HasChanges)
            {
                // Address here is the newly entered value from the input view model.
                await Module.SetNodeId(Address);

                AddressInputViewModel.UpdateSaved();
                RaisePropertyChanged(nameof(Address));
            }

            if (SerialInputViewModel.HasChanges)
            {
                await Module.SetSerial(Serial);

                SerialInputViewModel.UpdateSaved();
                RaisePropertyChanged(nameof(Serial));
            }
        }

        /// <summary>
        /// A full refresh rereads both values. A partial refresh rereads the firmware version only
        /// when the module is in the bootloader or the version is unknown, and the serial only when
        /// it is unknown. For example, Refresh(false) with a known version and serial, outside the
        /// bootloader, makes no device call.
        /// </summary>
        protected virtual async Task Refresh(bool full)
        {
            if (full || InBootLoader || FirmwareVersion == null)
            {
                await Module.RefreshFirmwareVersion();
                RaisePropertyChanged(nameof(FirmwareVersion));
                RaisePropertyChanged(nameof(InBootLoader));
            }

            // InBootLoader is checked after any firmware refresh above, so it reflects the state
            // just read.
            if ((full || Serial == null) && !InBootLoader)
            {
                // Pauses 50 ms before the serial request.
                await Task.Delay(50);
                // Goes through the Serial setter, so the value read becomes the saved baseline
                // rather than an edit.
                Serial = await Module.RefreshSerial();
            }
        }
        #endregion

        #endregion

        #region methods

        /// <summary>
        /// Logs errors and displays an error message to the user.
        /// </summary>
        /// <param name="message">Message to displayu to the user.</param>
        /// <param name="ex">Exception that occured.</param>
        protected void ReportError(string message, Exception ex)
        {
            Logger.Error(message, ex);
            // The user sees the caller's message followed by the exception's own message.
            UserNotification.SendError(message + " Error: " + ex.Message, "Error");
        }

        /// <summary>
        /// Gets a name for known node ID's.
        /// </summary>
        /// <param name="address">Module node ID.</param>
        /// <returns>Display name.</returns>
        private static string GetDisplayName(byte address)
        {
            // Exact known addresses are matched first; the default branch then names addresses by
            // module family.
            switch (address)
            {
                case HM800ModuleAddresses.Actuator1:
                    return "Actuator 1";
                case HM800ModuleAddresses.Actuator2:
                    return "Actuator 2";

                case HM800ModuleAddresses.Analog:
                    return "Analog/DSP";
                case HM800ModuleAddresses.BDSHybrid:
                    return "BDS";
                case HM800ModuleAddresses.CanConverter:
                    return "CAN Converter";

                case HM800ModuleAddresses.Console:
                    return "Console";

                default:
                    // "{0}" serves as a format template, so string.Format(name, x) returns x
                    // unchanged.
                    var name = "{0}";
                    if (HM800ModuleAddresses.IsActuatorModule(address))
                    {
                        // Numbers actuators from 1 relative to Actuator1; Actuator1 + 2 yields
                        // "Actuator 3".
                        var offset = address - HM800ModuleAddresses.Actuator1 + 1;
                        return string.Format("Actuator {0}", offset);
                    }
                    else if (HM800ModuleAddresses.IsAnalogModule(address))
                    {
                        // Within the analog family, the gateway, CCI and secondary DSP addresses
                        // get fixed names ahead of the numbered "Analog n" name.
                        if ((address == VCG.GatewayNodeId) || (address == VCG.Gateway2NodeId))
                        {
                            return "VCG";
                        }

                        if ((address == 0x33) || (address == 0x3b))
                        {
                            return "CCI";
                        }

                        if (address == VCG.Dsp2NodeId)
                        {
                            return "DSP (Secondary)";
                        }

                        var offset = address - HM800ModuleAddresses.Analog + 1;
                        return string.Format(name, string.Format("Analog {0}", offset));
                    }
                    else if (HM800ModuleAddresses.IsConsoleModule(address))
                    {
                        var offset = address - HM800ModuleAddresses.Console + 1;
                        return string.Format(name, string.Format("Unknown Console {0}", offset));
                    }
                    else if (HM800ModuleAddresses.IsBDSModule(address))
                    {
                        var offset = address - HM800ModuleAddresses.BDSHybrid + 1;
                        return string.Format(name, string.Format("BDS {0}", offset));
                    }
                    else
                    {
                        // Printed as two uppercase hex digits, so address 171 appears as "AB".
                        name = $"Unknown Node ID: {address:X2}";
                    }

                    return (name);
            }
        }

        /// <summary>
        /// Prompt user for a firmware file.
        /// </summary>
        /// <returns>Path to firmware file.</returns>
        private string PromptFirmwarePath()
        {
            // ShowDialog returns a nullable bool; both false and null count as cancelled.
            if (_firmwareDialog.ShowDialog() != true)
            {
                return null;
            }

            return _firmwareDialog.FileName;
        }

        #endregion

        public void PromptGoBack()
        {
            // With nothing unsaved, the view closes at once without a prompt.
            if (!HasChanges)
            {
                _viewHelper.CloseView();
                return;
            }

            // Otherwise a blocking warning offers Cancel, which does nothing, and Discard. Discard
            // resets every registered setting to its saved value before closing, so no edit
            // survives into the next visit.
            BlockingUserNotification.SendWarning(
                "Module has unsaved changes. Would you like to discard them?",
                "Discard Changes",
                UserNotificationAction.NoOp("Cancel"),
                UserNotificationAction.ForAction
                (() =>
                {
                    foreach (var setting in _settingViewModels)
                    {
                        setting.Reset();
                    }

                    _viewHelper.CloseView();
                }, "Discard")
            );
        }

        /// <summary>
        /// Called whenever this view model is loaded. I.e. 'OnNavigatedTo'.
        /// </summary>
        public virtual void OnLoad()
        {
            // Drops any edits left from an earlier visit so the screen opens showing the saved
            // values.
            foreach (var setting in _settingViewModels)
            {
                setting.Reset();
            }
        }
    }

    public class NavigateBackArgs
    {
        public bool Stop { get; set; }
    }
}
