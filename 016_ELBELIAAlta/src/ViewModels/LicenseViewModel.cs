/*
 * Drives the license activation step of the activation wizard. It shows the stored registration
 * number, collects a serial number and a two-part unlock code, and asks the license provider to
 * activate. The registration number is read once in the constructor and split into four
 * four-character groups for display. OK is enabled only when the inputs have the expected lengths,
 * and SelectOk reports each activation result and then broadcasts messages so licenses and plugins
 * are re-evaluated. Closing the step is intercepted to ask whether to skip activation; confirming
 * turns on demo mode and repeats the close with the stored arguments.
 */
using System;
using System.ComponentModel;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Controls;
using ELBELIA.Plugins;
using JS.Common.Licensing;
using Platform = DorneBex.Licensing.Platform;
using JS.Common.Logging;
using Mvvm.Overlay.Notification;
using ILogger = JS.Common.Logging.ILogger;

namespace ELBELIA.Alta.ViewModels
{

    public class LicenseViewModel : ActivationWizardStep
    {
        /// <summary>
        /// This is the step shown before this one. GoBack returns to it, and Cleanup cleans it up
        /// along with this step.
        /// </summary>
        private readonly ActivationWizardStep _previousStep;
        private readonly ILicenseManager _licenseManager;
        private readonly LicenseProvider<AltaLicense> _licenseProvider;
        private readonly ILogger _logger;
        private readonly string _registrationNumber;
        /// <summary>
        /// This is set once the user agrees to leave activation. While it is false, OnClose stops
        /// the close and asks first.
        /// </summary>
        private bool _confirmClose;
        private System.Windows.Input.ICommand _demoModeCmd;
        private string _serialNumber;
        private string _unlockCode;
        private string _unlockCode2;
        /// <summary>
        /// Holds the close arguments between OnClose and the Yes answer, so CloseConfirm can
        /// release that same close request.
        /// </summary>
        private ELBELIA.Alta.Views.Controls.ToolboxCancelledEventArgs _closeArgs;

        public LicenseViewModel(ActivationWizardStep previousStep, ILicenseManager licenseManager, LicenseProvider<AltaLicense> licenseProvider, ActivationWizardViewModel parent, ILogger logger) : base(parent)
        {
            _previousStep = previousStep;
            _licenseManager = licenseManager;
            _licenseProvider = licenseProvider;
            _logger = logger;

            // Without a stored provision, the registration number stays null. The four group
            // properties then return empty strings, and activation is attempted with a null
            // registration number.
            LicenseProvision<AltaLicense> licenseProvision = licenseProvider.GetStoredLicenseProvision();
            if (licenseProvision != null)
            {
                _registrationNumber = licenseProvision.RegistrationNumber;
            }
            else
            {
                _logger.Error("Failed to retreive license provision");
            }

            Header = Resource.MelbevoActivation;
        }

        /// <summary>
        /// The command is created on first read and reused afterwards.
        /// </summary>
        public System.Windows.Input.ICommand RunDemoModeComand => _demoModeCmd ?? (_demoModeCmd = new RelayCommand(RunDemoMode));

        public override void Cleanup()
        {
            base.Cleanup();

            if (_previousStep != null)
            {
                _previousStep.Cleanup();
            }
        }

        [Localizable(false)]
        public string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            set
            {
                _serialNumber = value;
                RaisePropertyChanged("SerialNumber");
            }
        }

        public string RegistrationNumber1
        {
            get
            {
                if (!String.IsNullOrEmpty(_registrationNumber))
                {
                    // The four groups cover characters 0-3, 4-7, 8-11 and 12-15, so
                    // ABCD1234EFGH5678 shows as ABCD, 1234, EFGH and 5678.
                    return _registrationNumber.Substring(0, 4);
                }
                return String.Empty;
            }
        }
        public string RegistrationNumber2
        {
            get
            {
                if (!String.IsNullOrEmpty(_registrationNumber))
                {
                    return _registrationNumber.Substring(4, 4);
                }
                return String.Empty;
            }
        }
        public string RegistrationNumber3
        {
            get
            {
                if (!String.IsNullOrEmpty(_registrationNumber))
                {
                    return _registrationNumber.Substring(8, 4);
                }
                return String.Empty;
            }
        }
        public string RegistrationNumber4
        {
            get
            {
                if (!String.IsNullOrEmpty(_registrationNumber))
                {
                    return _registrationNumber.Substring(12, 4);
                }
                return String.Empty;
            }
        }

        [Localizable(false)]
        public string UnlockCode
        {
            get
            {
                return _unlockCode;
            }
            set
            {
                _unlockCode = value;
                RaisePropertyChanged("UnlockCode");
            }
        }

        [Localizable(false)]
        public string UnlockCode2
        {
            get
            {
                return _unlockCode2;
            }
            set
            {
                _unlockCode2 = value;
                RaisePropertyChanged("UnlockCode2");
            }
        }

        public override void OnClose(ToolboxCancelledEventArgs args)
        {
            base.OnClose(args);

            // The close is cancelled through StopClose and a Yes/No warning is shown. No leaves
            // the step open; Yes runs CloseConfirm.
            if (!_confirmClose)
            {
                args.StopClose = true;
                _closeArgs = args;
                UserNotification.SendWarning(Resource.LicenseViewModel_OnCancel_Do_you_want_to_skip_activation_and_enter_demo_mode_,
                    Resource.LicenseViewModel_OnCancel_Cancel_Activation_,
                    UserNotificationAction.ForAction(CloseConfirm, Resource.Yes_Button_Text),
                    UserNotificationAction.NoOp(Resource.No_Button_Text));
            }
        }

        private void CloseConfirm()
        {
            // Clears StopClose on the held arguments and marks the close as confirmed before
            // re-running the parent's close command, so a further OnClose call lets it through.
            // The arguments are dropped afterwards.
            if (_closeArgs != null)
            {
                _closeArgs.StopClose = false;
            }
            _confirmClose = true;
            EnableDemo();
            Parent.CloseCommand.Execute(_closeArgs);
            _closeArgs = null;
        }

        /// <summary>
        /// Switches the license manager to demo mode with the standard platform and asks loaded
        /// plugins to refresh against it.
        /// </summary>
        private void EnableDemo()
        {
            _licenseManager.DemoEnabled = true;
            _licenseManager.DemoPlatform = (Platform)MelbevoPlatform.MelbevoStandard;
            Messenger.Default.Send(new NotificationMessage("RefreshLoadedPlugins"));
        }

        private void RunDemoMode()
        {
            if (Parent != null)
            {
                // Clearing the flag means that when OnClose runs for this close, it stops the
                // close and asks the demo-mode question.
                _confirmClose = false;
                Parent.CloseCommand.Execute(new ToolboxCancelledEventArgs { StopClose = false });
            }
        }

        protected override IView CreateView()
        {
            return ViewFactory.GetView<LicenseLightbox>();
        }

        protected override bool CanSelectOk()
        {
            // The serial must be 5 to 15 characters and each unlock part exactly 4. A 4-character
            // serial or a 3-character unlock part keeps OK disabled, and whitespace-only values
            // are rejected before lengths are checked.
            if (String.IsNullOrWhiteSpace(SerialNumber) || SerialNumber.Length < 5 || SerialNumber.Length > 15)
            {
                return false;
            }

            if (String.IsNullOrWhiteSpace(UnlockCode) || String.IsNullOrWhiteSpace(UnlockCode2))
            {
                return false;
            }

            if (UnlockCode.Length != 4 || UnlockCode2.Length != 4)
            {
                return false;
            }

            return true;
        }

        protected override void SelectOk()
        {
            try
            {
                // The two unlock parts are joined into one 8-character code.
                ActivationResult result = _licenseProvider.ActivateLicense(new AltaLicense { RegistrationNumber = _registrationNumber, SerialNumber = SerialNumber }, UnlockCode + UnlockCode2);
                switch (result)
                {
                    case ActivationResult.InvalidSerialNumber:
                        UserNotification.SendError(Resource.LicenseViewModel_OnOkClick_Invalid_Serial_Number_, Resource.LicenseViewModel_OnOkClick_Invalid_Serial);
                        break;
                    case ActivationResult.AlreadyActivated:
                        UserNotification.SendError(Resource.LicenseViewModel_OnOkClick_The_software_has_already_been_activated_on_another_device_, Resource.LicenseViewModel_OnOkClick_Multiple_Activations);
                        break;
                    case ActivationResult.Error:
                        UserNotification.SendError(Resource.LicenseViewModel_OnOkClick_An_error_occurred_while_activating_the_license_, Resource.MoistureCurveListItem_DeleteCurve_Error);
                        break;
                    case ActivationResult.InvalidUnlockCode:
                        UserNotification.SendError(Resource.LicenseViewModel_OnOkClick_The_unlock_code_provided_is_invalid_, Resource.LicenseViewModel_OnOkClick_Invalid_Unlock_Code);
                        break;
                    case ActivationResult.Expired:
                        UserNotification.SendError(Resource.LicenseViewModel_OnOkClick_The_License_is_expired_, Resource.LicenseViewModel_OnOkClick_Expired_License);
                        break;
                    case ActivationResult.Success:
                        break;
                    default:
                        // An unknown result throws here and lands in the catch below, which logs
                        // it and shows the generic activation failure.
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception e)
            {
                _logger.Error("Failed to activate license", e);
                UserNotification.SendError(Resource.LicenseViewModel_OnOkClick_Failed_to_activate_license, Resource.MoistureCurveListItem_DeleteCurve_Error);
            }
            // Both messages are sent after every attempt, whether it succeeded, was rejected or
            // threw.
            Messenger.Default.Send(new NotificationMessage("InvalidateLicense"));
            Messenger.Default.Send(new NotificationMessage("RefreshLoadedPlugins"));

        }

        protected override bool CanGoBack()
        {
            // Back is allowed whenever a previous step exists, even if the base class alone would
            // not allow it.
            return _previousStep != null || base.CanGoBack();
        }

        protected override void GoBack()
        {
            Parent.CurrentStep = _previousStep;
        }
    }
}
