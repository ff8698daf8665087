/*
 * Edits one module's address and serial through registered input view models, and runs refresh,
 * save and firmware-update IO against the module. Every IO path goes through PerformIo, which lets
 * only one operation run at a time and turns failures into a log entry and a user message.
 * Registered settings feed HasChanges and IsInvalid, and those gate SaveCommand. Going back asks
 * before discarding unsaved edits and then closes through the view helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.VCG.Commands;
using ELBELIA.Samples.Interfaces;
using ELBELIA.Devices.HM800;
using JS.Common;
using Microsoft.Win32;
using Mvvm.Overlay.Notification;
using ELBELIA.Devices;

namespace ELBELIA.Samples.ViewModel
{
    public class ModuleViewModel : ViewModelBase
    {
        public const string ErrorLogsFolderName = "ErrorLogs";

        private readonly OpenFileDialog _firmwareDialog;
        private readonly bool _firmwareUpdateSupported;
        private readonly object _lock = new object();
        private readonly List<IInputViewModel> _settingViewModels;
        private readonly IViewHelper _viewHelper;

        private string _busyStatus;

        private bool _firmwareUpdateInProgress;
        private bool _isBusy;
        private double _progress;

        public ModuleViewModel( IModuleInterface module, IViewHelper viewHelper, OpenFileDialog firmwareDialog, IDeviceLogger logger )
        {
            _firmwareDialog = firmwareDialog;
            _viewHelper = viewHelper;
            Logger = logger;
            Module = module;
            _settingViewModels = new List<IInputViewModel>();


            AddressInputViewModel = RegisterSettingViewModel( new NumericInputViewModel( "Address", module.Address ) );

            // The high nibble picks the allowed range. For example, 0x3A gives 0x30, so the range
            // is 48..56 in steps of 8, and only 48 and 56 validate. 0x41 gives 0x40, so the range
            // is 64..66. Any other address is fixed to itself.
            var baseAddress = module.Address & 0xF0;
            if( baseAddress == 0x30 )
            {
                //technically serial is 0x231-8 so 48 wouldn't be valid, but just ignore that for visual purposes
                AddressInputViewModel.MinValue = 48;
                AddressInputViewModel.MaxValue = 56;
                AddressInputViewModel.Step = 8;
            }
            else if( baseAddress == 0x40 )
            {
                AddressInputViewModel.MinValue = 64;
                AddressInputViewModel.MaxValue = 66;
                AddressInputViewModel.Step = 1;
            }
            else
            {
                AddressInputViewModel.MinValue = module.Address;
                AddressInputViewModel.MaxValue = module.Address;
                AddressInputViewModel.Step = 1;
            }

            // The serial is valid only when it is not blank.
            SerialInputViewModel = RegisterSettingViewModel( new TextInputViewModel( "Serial", module.Serial, s => !string.IsNullOrWhiteSpace( s ) ) );

            BackCommand= new RelayCommand( ExecuteBack );
            // The refresh button does a partial refresh, so firmware is re-read only when needed.
            RefreshCommand = new RelayCommand( () => ExecuteRefresh( false ), () => !IsBusy );
            SaveCommand = new RelayCommand( ExecuteSave, () => HasChanges && !IsInvalid && !IsBusy );
            UpdateFirmwareCommand = new RelayCommand( ExecuteUpdateFirmware, () => !IsBusy );

            // At this point DisplayName still comes from the module's own address, because the
            // input holds it unchanged.
            _firmwareUpdateSupported = module.Address != 0x10;
            if( (DisplayName == "CCI") || (DisplayName == "VCG") ) //Don't want to update these anyway, they're not true analog modules.
                _firmwareUpdateSupported = false;

            // Progress events update Progress and BusyStatus while a firmware update runs.
            Module.FirmwareUpdateProgressChanged += HandleFirmwareUpdateProgress;
        }

        /// <summary>
        /// Registration returns the same instance, so it can be assigned inline. Its change and
        /// validity events requery SaveCommand.
        /// </summary>
        protected T RegisterSettingViewModel<T>( T viewModel ) where T : IInputViewModel
        {
            _settingViewModels.Add( viewModel );
            viewModel.HasChangesChanged += SettingHasChangesChanged;
            viewModel.IsInvalidChanged += SettingIsInvalidChanged;
            return viewModel;
        }

        private void SettingHasChangesChanged( object sender, ValueChangedEventArgs<bool> e )
        {
            SaveCommand.RaiseCanExecuteChanged();
        }

        private void SettingIsInvalidChanged( object sender, ValueChangedEventArgs<bool> e )
        {
            SaveCommand.RaiseCanExecuteChanged();
        }

        public IDeviceLogger Logger { get; }
        public IModuleInterface Module { get; }

        public byte Address
        {
            get => (byte)AddressInputViewModel.Value;
            set => AddressInputViewModel.Value = value;
        }

        public bool AddressConflict { get; set; }

        public string BusyStatus
        {
            get => _busyStatus;
            set => Set( ref _busyStatus, value );
        }

        public bool CanUpdateFirmware => _firmwareUpdateSupported && !IsBusy;

        /// <summary>
        /// Follows the typed address, not the saved one, so the name changes as the user edits.
        /// </summary>
        public string DisplayName => GetDisplayName( Address );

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
            protected set
            {
                // CanUpdateFirmware is derived from IsBusy, so it is raised here. The commands
                // gated on IsBusy then requery, and WPF is asked to requery all of its commands.
                Set( ref _isBusy, value );
                RaisePropertyChanged( nameof( CanUpdateFirmware ) );
                RefreshCommand.RaiseCanExecuteChanged();
                SaveCommand.RaiseCanExecuteChanged();

                CommandManager.InvalidateRequerySuggested();
            }
        }

        public bool FirmwareUpdateInProgress
        {
            get => _firmwareUpdateInProgress;
            set => Set( ref _firmwareUpdateInProgress, value );
        }

        public double Progress
        {
            get => _progress;
            set => Set( ref _progress, value );
        }

        public string Serial
        {
            get => SerialInputViewModel.Value;
            // Setting Serial moves the saved baseline, so a value read from the module does not
            // count as a user change.
            set => SerialInputViewModel.UpdateSaved( value );
        }

        public virtual bool IsInvalid => _settingViewModels.Any( s => s.IsInvalid );
        public virtual bool HasChanges => _settingViewModels.Any( s => s.HasChanges );

        public NumericInputViewModel AddressInputViewModel { get; }
        public TextInputViewModel SerialInputViewModel { get; }

        public RelayCommand BackCommand { get; }
        public RelayCommand RefreshCommand { get; }
        public RelayCommand SaveCommand { get; }
        public RelayCommand UpdateFirmwareCommand { get; }

        public void ExecuteBack()
        {
            _viewHelper.CloseView();
        }

        /// <summary>
        /// Saves changed settings and then does a full refresh, all as one busy operation.
        /// </summary>
        public async void ExecuteSave()
        {
            var saved = await PerformIo( "Failed to save module info.", async () =>
            {
                await Save();
                await Refresh( true );
            } );
            // Only a completed save makes the typed address the saved baseline.
            if( saved )
                AddressInputViewModel.SavedValue = AddressInputViewModel.Value;
        }

        public async void ExecuteRefresh( bool full )
        {
            await PerformIo( "Failed to refresh module info.", async () => await Refresh( full ) );
        }

        private async void ExecuteUpdateFirmware()
        {
            // A cancelled dialog gives null, and nothing is done.
            var firmwareFile = PromptFirmwarePath();
            if( string.IsNullOrEmpty( firmwareFile ) )
                return;

            await UpdateFirmware( firmwareFile );
        }

        public async Task UpdateFirmware( string file )
        {
            //fair to say that if this is getting called, always force first reload
            await PerformIo( "Failed to update firmware.", async () =>
            {
                // FirmwareUpdateInProgress is cleared even if the update throws. PerformIo then
                // reports the error and skips the delay and the refresh.
                try
                {
                    FirmwareUpdateInProgress = true;
                    UpdateFirmwareCommand.RaiseCanExecuteChanged();
                    await Module.UpdateFirmwareVersion( file );
                }
                finally
                {
                    FirmwareUpdateInProgress = false;
                }



                // The full refresh runs only after a fixed 5000 ms pause following a successful
                // update.
                await Task.Delay( 5000 );
                await Refresh( true );
            } );
            // By now PerformIo has cleared IsBusy, so the command can enable again.
            UpdateFirmwareCommand.RaiseCanExecuteChanged();
        }

        private void HandleFirmwareUpdateProgress( object sender, FirmwareUpdateProgressEventArgs args )
        {
            // For example, frame 30 of 120 gives 25.0 percent.
            Progress = args.CurrentFrame * 100.0 / args.TotalFrames;
            BusyStatus = args.Status.ToString();
        }

        protected async Task<bool> PerformIo( string failMessage, Func<Task> action )
        {
            // The lock makes the busy check and the set atomic. A second call while busy returns
            // false without running its action.
            lock( _lock )
            {
                if( IsBusy )
                    return false;

                IsBusy = true;
            }

            try
            {
                await action.Invoke();
                return true;
            }
            catch( Exception ex )
            {
                // Exceptions are logged and shown to the user, not rethrown. Callers only see
                // false.
                ReportError( failMessage, ex );
                return false;
            }
            finally
            {
                // Clears busy after success and after failure, which re-enables the gated
                // commands.
                IsBusy = false;
            }
        }

        protected virtual async Task Save()
        {
            // Only changed settings are written, the address before the serial. If SetNodeId
            // throws, the serial is not written and neither baseline moves.
            if( AddressInputViewModel.HasChanges )
            {
                await Module.SetNodeId( Address );
                AddressInputViewModel.UpdateSaved();
                RaisePropertyChanged( nameof( Address ) );
            }

            if( SerialInputViewModel.HasChanges )
            {
                await Module.SetSerial( Serial );
                SerialInputViewModel.UpdateSaved();
                RaisePropertyChanged( nameof( Serial ) );
            }
        }

        protected virtual async Task Refresh( bool full )
        {
            // Firmware is re-read on a full refresh, while in the boot loader, or when no version
            // is known yet.
            if( full || InBootLoader || FirmwareVersion == null )
            {
                await Module.RefreshFirmwareVersion();
                RaisePropertyChanged( nameof( FirmwareVersion ) );
                RaisePropertyChanged( nameof( InBootLoader ) );
            }

            // This check runs after the firmware refresh, so it sees the updated InBootLoader. The
            // serial is not read while in the boot loader.
            if( ( full || Serial == null ) && !InBootLoader )
            {
                await Task.Delay( 50 );
                Serial = await Module.RefreshSerial();
            }
        }

        protected void ReportError( string message, Exception ex )
        {
            Logger.Error( message, ex );
            UserNotification.SendError( $"{message} Error: {ex.Message}", "Error" );
        }

        private static string GetDisplayName( byte address )
        {
            // Exact addresses are matched first. Other addresses fall through to the helper range
            // checks in order, and anything unmatched becomes "Unknown Node ID: " plus two hex
            // digits, such as "7F".
            switch( address )
            {
                //Actuators
                case 0x40:
                    return "Actuator 1";
                case 0x41:
                    return "Actuator 2";

                //Analog
                case 0x30:
                    return "Analog/DSP";

                //BDS
                case 0x50:
                    return "BDS";

                //CAN converter
                case 0x10:
                    return "CAN Converter";

                //Console
                case 0x20:
                    return "Console";

                default:
                {
                    // "{0}" passes the formatted name through unchanged.
                    var format = "{0}";
                    if( HM800ModuleAddresses.IsActuatorModule( address ) )
                    {
                        var index = address - 0x40 + 1;
                        return $"Actuator {index}";
                    }

                    if( HM800ModuleAddresses.IsAnalogModule( address ) )
                    {
                        // These special analog addresses are named before the numbered fallback.
                        if( (address == 0x32) || (address == 0x3A) )
                            return "VCG";
                        if( (address == 0x33) || (address == 0x3B) )
                            return "CCI";
                        if( address == 0x38 )
                            return "DSP (Secondary)";

                        // For example, 0x35 gives index 6, so the name is "Analog 6".
                        var index = address - 0x30 + 1;
                        return string.Format( format, $"Analog {index}" );
                    }

                    if( HM800ModuleAddresses.IsConsoleModule( address ) )
                    {
                        var index = address - 0x20 + 1;
                        return string.Format( format, $"Unknown Console {index}" );
                    }

                    if( HM800ModuleAddresses.IsBDSModule( address ) )
                    {
                        var index = address - 0x50 + 1;
                        return string.Format( format, $"BDS {index}" );
                    }

                    format = $"Unknown Node ID: {address:X2}";
                    return format;
                }
            }
        }

        private string PromptFirmwarePath()
        {
            // ShowDialog returns a nullable bool, and both null and false count as cancel.
            var result = _firmwareDialog.ShowDialog();
            if( result != true )
                return null;

            return _firmwareDialog.FileName;
        }

        public void PromptGoBack()
        {
            // With nothing unsaved, the view closes without asking.
            if( !HasChanges )
            {
                _viewHelper.CloseView();
                return;
            }

            // Choosing Discard resets each registered setting and closes. Choosing Cancel leaves
            // everything as it is.
            BlockingUserNotification.SendWarning(
                "Module has unsaved changes. Would you like to discard them?",
                "Discard Changes", UserNotificationAction.NoOp( "Cancel" ),
                UserNotificationAction.ForAction( () =>
                {
                    foreach( var svm in _settingViewModels )
                        svm.Reset();
                    _viewHelper.CloseView();
                }, "Discard" ) );
        }

        public virtual void OnLoad()
        {
            // LoadView calls this before showing the module, so each registered setting starts
            // from a reset state.
            foreach( var svm in _settingViewModels )
                svm.Reset();
        }
    }
}
