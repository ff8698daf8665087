/*
 * Tracks one module's part of a firmware update for display: its name, status, progress and any
 * error. FirmwareUpdatingViewModel creates one per module and passes each installer status event
 * for that module to Update, whose property changes refresh the bound row.
 */
using GalaSoft.MvvmLight;
using ELBELIA.Devices;
using ELBELIA.Devices.Firmware;
using ELBELIA.Alta.Properties;
using JS.Common.Logging;
using System;
using System.ComponentModel;
using System.Globalization;

namespace ELBELIA.Alta.ViewModels
{
    public class UpdatingModuleFirmwareViewModel : ViewModelBase
    {
        private readonly IDeviceModule _module;
        private string _errorMessage;
        /// <summary>
        /// Once Update sets it, nothing in this class sets it back to false.
        /// </summary>
        private bool _hasError;
        private int _progressPercentage;
        private FirmwareUpdateStatus _status;

        public UpdatingModuleFirmwareViewModel(IDeviceModule module)
        {
            _module = module;
        }

        public IDeviceModule Module => _module;

        public string Name => _module.ModuleName;
        
        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }

        [Localizable(false)]
        public bool HasError
        {
            get => _hasError;
            set
            {
                _hasError = value;
                RaisePropertyChanged("HasError");
            }
        }

        [Localizable(false)]
        public FirmwareUpdateStatus Status
        {
            get => _status;
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }

        [Localizable(false)]
        public double ProgressPercentage
        {
            get => _progressPercentage;
            set
            {
                // Stored as an int, so fractional progress is truncated: 42.7 is shown as 42.
                _progressPercentage = (int) value;
                RaisePropertyChanged("ProgressPercentage");
            }
        }

        public void Update(FirmwareUpdateStatusChangedEventArgs arg)
        {
            // Status is applied even for an event that carries an error.
            Status = arg.Status;
            // On error the progress keeps its last value; the message is stored, the error is
            // logged with the module name, and HasError marks the row.
            if (arg.Error != null)
            {
                ErrorMessage = arg.Error.Message;
                ErrorLogger.Error(string.Format(CultureInfo.InvariantCulture, Resource.UpdatingModuleFirmwareViewModel_Update_Update_firmware_error_on_module__0_, Name), arg.Error);
                HasError = true;
                return;
            }

            ProgressPercentage = arg.Progress;
        }
    }
}
