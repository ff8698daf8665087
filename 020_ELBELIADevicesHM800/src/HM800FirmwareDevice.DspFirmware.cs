/*
 * Runs DSP and M2 firmware installs through the DspModule instead of the multi-module updater.
 * Each update loads or accepts firmware, then starts a task that raises the cancellable starting
 * event, connects if the device isn't enabled, subscribes to the module's status event and starts
 * the module's update. Status changes become FirmwareUpdatingEventArgs keyed by the DspModule.
 * Intermediate statuses are forwarded at once. Completed or Failed unsubscribes, validates and
 * disconnects unless SkipFirmwarePostInstall is set, then raises the final event. Errors during
 * start are logged and cleaned up, then reported as an error event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800
{
    public abstract partial class HM800FirmwareDevice
    {
        /// <summary>
        /// The class doesn't declare IH2LegacyDevice, so this cast is checked at run time and fails
        /// with InvalidCastException in a subclass without it.
        /// </summary>
        private DspModule DspModule
        {
            get { return ((IH2LegacyDevice)this).DspModule; }
        }

        /// <summary>
        /// FromFile runs synchronously, so load errors are thrown to the caller rather than
        /// reported as events.
        /// </summary>
        public void UpdateDspFirmware(string firmwarePath)
        {
            var firmware = DspFirmware.FromFile(firmwarePath);
            UpdateDspFirmware(firmware);
        }

        /// <summary>
        /// Only the null check throws here; ConnectAndStartFirmwareInstall catches its own failures
        /// and reports them as FirmwareUpdating events.
        /// </summary>
        public void UpdateDspFirmware(DspFirmware firmware)
        {
            if (firmware == null)
            {
                throw new ArgumentNullException(nameof(firmware));
            }

            Task.Factory.StartNew(() => ConnectAndStartFirmwareInstall(() =>
            {
                // Subscribing before starting keeps status changes raised during the start from
                // being missed.
                DspModule.FirmwareUpdateStatusChanged += WhenDspFirmwareUpdateStatusChanges;
                DspModule.StartDspFirmwareUpdate(firmware);
            }), CultureInfo.CurrentUICulture);
        }

        public void UpdateM2Firmware(string firmwarePath)
        {
            var firmware = M2Firmware.FromFile(firmwarePath);
            UpdateM2Firmware(firmware);
        }

        public void UpdateM2Firmware(M2Firmware firmware)
        {
            if (firmware == null)
            {
                throw new ArgumentNullException(nameof(firmware));
            }

            Task.Factory.StartNew(() => ConnectAndStartFirmwareInstall(() =>
            {
                DspModule.FirmwareUpdateStatusChanged += WhenDspFirmwareUpdateStatusChanges;
                DspModule.StartM2FirmwareUpdate(firmware);
            }), CultureInfo.CurrentUICulture);
        }

        private void CleanupDspFirmwareUpdater()
        {
            DspModule.FirmwareUpdateStatusChanged -= WhenDspFirmwareUpdateStatusChanges;
        }

        /// <summary>
        /// Completed and Failed are the terminal statuses that take the teardown path; any other
        /// status is wrapped and forwarded immediately.
        /// </summary>
        protected void WhenDspFirmwareUpdateStatusChanges(object sender, FirmwareUpdateStatusChangedEventArgs e)
        {
            var data = new Dictionary<IDeviceModule, FirmwareUpdateStatusChangedEventArgs>();
            if (e.Status == FirmwareUpdateStatus.Completed || e.Status == FirmwareUpdateStatus.Failed)
            {
                FirmwareUpdatingEventArgs fuEvent;
                if (e.Status == FirmwareUpdateStatus.Failed)
                {
                    // A failed status carries only its error, so the overall event is built from
                    // the error and not from the status.
                    data.Add(DspModule, new FirmwareUpdateStatusChangedEventArgs(e.Error));
                    fuEvent = new FirmwareUpdatingEventArgs(e.Error, data);
                }
                else
                {
                    data.Add(DspModule, new FirmwareUpdateStatusChangedEventArgs(e.Progress, e.Status));
                    fuEvent = new FirmwareUpdatingEventArgs(e.Status, data);
                }

                // The handler is detached first, then versions are validated and the device
                // disconnected, and only then is the final event raised, which also raises
                // FirmwareUpdateCompleted.
                Task.Factory.StartNew(() =>
                {
                    CleanupDspFirmwareUpdater();

                    if (!SkipFirmwarePostInstall)
                    {
                        ValidateAfterFirmwareCompletes(e.Status == FirmwareUpdateStatus.Completed);

                        //  note:   must disconnect before the device is disabled, due to the 
                        //          special behaviors that occur with PCAN divers.
                        Disconnect();
                    }

                    RaiseFirmwareUpdating(fuEvent);
                }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default, CultureInfo.CurrentUICulture);
            }
            else
            {
                data.Add(DspModule, new FirmwareUpdateStatusChangedEventArgs(e.Progress, e.Status));
                RaiseFirmwareUpdating(new FirmwareUpdatingEventArgs(e.Status, data));
            }
        }

        private void ConnectAndStartFirmwareInstall(Action installAction)
        {
            try
            {
                // Allow cancellation, if needed
                var args = new CancelEventArgs(false);
                RaiseFirmwareUpdateStarting(args);

                if (args.Cancel)
                {
                    // Throwing lands in the catch below, so a cancelled install is reported like
                    // any other failure.
                    throw new OperationCanceledException(HM800.Properties.Resources.HM800FirmwareDevice_ConnectAndStartFirmwareInstall_The_firmware_installation_was_cancelled_);
                }

                if (!IsEnabled)
                {
                    // Listeners get an Idle event at progress 0 before the connection is made.
                    var data = new Dictionary<IDeviceModule, FirmwareUpdateStatusChangedEventArgs> { { DspModule, new FirmwareUpdateStatusChangedEventArgs(0, FirmwareUpdateStatus.Idle) } };
                    RaiseFirmwareUpdating(new FirmwareUpdatingEventArgs(FirmwareUpdateStatus.Idle, data));

                    Connect();

                    //  make the module appear "connected" for Download Mode
                    Dispatcher.SetModuleConnectionStatus(true);
                }

                installAction.Invoke();
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);

                CleanupDspFirmwareUpdater();
                // Passing false avoids a second error event before the one raised below; a failed
                // validation still disconnects and raises DeviceDisabled.
                ValidateAfterFirmwareCompletes(false);

                //  forward the exception in order to allow the firmware provider
                //  to handle the error.
                RaiseFirmwareUpdating(new FirmwareUpdatingEventArgs(e, null));
            }
        }
    }
}
