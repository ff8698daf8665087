/*
 * Runs a one-step wizard that checks which of the device's two actuator modules answers and
 * reconfigures that module when it does not match the actuator the user picked. While the lightbox
 * is open, IgnoreUnexpectedModuleReset is held true: OnLightboxLoad sets it and WhenLightboxHidden
 * clears it. OkCommand runs SelectOk, which shows a progress overlay and calls RunConfiguration on
 * a pool thread. An empty result string means success; any other string is the error text shown to
 * the user.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using Mvvm.Overlay;
using Mvvm.Overlay.Lightboxes;
using Mvvm.Overlay.Notification;
using ELBELIA.Alta.Properties;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800
{
    public class ActuatorConfiguratorWizardViewModel : LightboxViewModel<ActuatorConfiguratorWizard.LightboxMessage>
    {
        private ICommand _okCommand;
        private bool _isActuator1Checked;
        private HM800Device _device;

        public ActuatorConfiguratorWizardViewModel() {
            // Milliseconds RunConfiguration sleeps between a successful SetNodeId and the
            // following ResetHard.
            ModuleResetTimeout = 2000;
        }

        protected override void OnLightboxLoad(ActuatorConfiguratorWizard.LightboxMessage msg) {
            _device = msg.Device;
            _device.IgnoreUnexpectedModuleReset = true;
        }

        public ICommand OkCommand {
            get {
                return _okCommand ?? (_okCommand = 
                    new RelayCommand(SelectOk, CanSelectOk));
            }
        }

        public bool IsActuator1Checked {
            get {
                return _isActuator1Checked;
            }

            set {
                // IsActuator1Checked and IsActuator2Checked share this one field, so exactly one
                // of them is true; both notifications are raised so bindings to the other option
                // update as well.
                _isActuator1Checked = value;
                RaisePropertyChanged(() => IsActuator1Checked);
                RaisePropertyChanged(() => IsActuator2Checked);
            }
        }

        protected override void WhenLightboxHidden(ActuatorConfiguratorWizard.LightboxMessage lightboxMessage) {
            base.WhenLightboxHidden(lightboxMessage);
            _device.IgnoreUnexpectedModuleReset = false;
        }

        public bool IsActuator2Checked {
            get {
                return !_isActuator1Checked;
            }

            set {
                _isActuator1Checked = !value;
                RaisePropertyChanged(() => IsActuator2Checked);
                RaisePropertyChanged(() => IsActuator1Checked);
            }
        }

        private bool CanSelectOk() {
            if (!IsActuator1Checked && !IsActuator2Checked) { return false; }
            if (_device == null) { return false; }
            return true;
        }

        private async void SelectOk() {
            // Both notification paths close the lightbox when their Ok action is chosen.
            var msg = ProgressOverlayMessage.Show(Resource.StartingConfiguration, true);
            var result = await Task.Run(() => RunConfiguration(msg));
            msg.RequestHide(OverlayMessageResult.NoAction);

            if (string.IsNullOrEmpty(result)) {
                UserNotification.SendSuccess(Resource.CompletedSuccessfully, Resource.ConfigurationComplete,
                    UserNotificationAction.ForAction(() => {
                        this.HideLightbox(OverlayMessageResult.PositiveAction, null);
                    }, Resource.Ok)
                );
            }
            else {
                UserNotification.SendError(result, Resource.ConfigurationFailed,
                    UserNotificationAction.ForAction(() => {
                        this.HideLightbox(OverlayMessageResult.PositiveAction, null);
                    }, Resource.Ok)
                );
            }
        }

        private string RunConfiguration(ProgressOverlayMessage message) {
            message.Status = Resource.DetectingActuatorModule_ActuatorConfiguratorWizardViewModel_RunConfiguration;
            
            // Both serial-number requests are issued before any waiting, so the two modules are
            // probed side by side under one shared 4000 ms limit.
            var serialResult1 = _device.ActuatorModule1.RetrieveSerialNumber();
            var serialResult2 = _device.ActuatorModule2.RetrieveSerialNumber();

            bool succeeded1;
            bool succeeded2;

            using (serialResult1)
            using (serialResult2) {
                // The WaitAll return value is ignored; each module is judged only by
                // CompletedSuccessfully after the wait.
                WaitHandle.WaitAll(new WaitHandle[] { serialResult1.CommandWaitHandle, serialResult2.CommandWaitHandle }, 4000);
                succeeded1 = serialResult1.CompletedSuccessfully;
                succeeded2 = serialResult2.CompletedSuccessfully;
            }

            // Exactly one module must answer; if both answer or neither does, the method returns
            // an error message.
            if (succeeded1 && succeeded2) {
                return Resource.OnlyOneActuatorModuleCanBeConnectedDuringConfiguration_ActuatorConfiguratorWizardViewModel_RunConfiguration_;
            }

            if (!succeeded1 && !succeeded2) {
                return Resource.AConnectedActuatorModuleWasNotFound_ActuatorConfiguratorWizardViewModel_RunConfiguration;
            }

            // If the answering module already matches the selection, nothing is sent and the run
            // counts as success.
            if (succeeded1 && IsActuator1Checked) {
                return string.Empty;
            }

            if (succeeded2 && IsActuator2Checked) {
                return string.Empty;
            }

            message.Status = Resource.ConfiguringActuatorModule_ActuatorConfiguratorWizardViewModel_RunConfiguration_;

            IDeviceCommandResult result = null;

            try {
                // Example: module 1 answers but actuator 2 is checked, so module 1 gets node id 1,
                // and once that succeeds and ModuleResetTimeout passes, module 2 is sent
                // ResetHard.
                if (succeeded1) {
                    result = _device.ActuatorModule1.SetNodeId(1);
                }
                else if (succeeded2) {
                    result = _device.ActuatorModule2.SetNodeId(0);
                }

                if (result != null) {
                    var nodeIdResult = result;
                    try
                    {
                        result.CommandWaitHandle.WaitOne(4000);
                        // If the node-id command did not succeed within 4000 ms, no reset is sent
                        // and result still holds the node-id command, whose outcome is reported
                        // below.
                        if (result.CompletedSuccessfully)
                        {
                            Thread.Sleep(ModuleResetTimeout);
                            result.Dispose();
                            result = succeeded1 ? _device.ActuatorModule2.ResetHard() : _device.ActuatorModule1.ResetHard();
                            result.CommandWaitHandle.WaitOne(6000);
                        }
                    }
                    finally
                    {
                        nodeIdResult.Dispose();
                    }

                    // The last command sent decides the outcome: success returns empty, otherwise
                    // its exception message, or the generic unknown-error text when there is none.
                    if (result.CompletedSuccessfully) {
                        return string.Empty;
                    }

                    if (result.Exception != null) {
                       return result.Exception.Message;
                    }
                }
                
                return Resource.AnUnknownErrorOccurred_ActuatorConfiguratorWizardViewModel_RunConfiguration;
            }
            catch (Exception ex) {
                return ex.Message;
            }
        }

        public int ModuleResetTimeout { get; set; }
    }
}
