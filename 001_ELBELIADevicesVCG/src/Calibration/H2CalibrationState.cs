/*
 * Adds a shared helper for H2 calibration steps that blocks the caller until the device's
 * calibration handler reports a given state, turning a timeout or a non-success status into a
 * failure transition.
 */
using System;
using System.Threading;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.VCG.Commands;
using JS.Common;

namespace ELBELIA.Devices.VCG.Calibration
{
    public abstract class H2CalibrationState : CalibrationState
    {
        /// <summary>
        /// Returns null on success. The handler is first run by hand with the current state, so a
        /// state already reached is seen at once; otherwise the timeout starts and the call blocks
        /// until the state-change handler or the timeout sets the event. E.g. awaiting
        /// EmptyCalibrationComplete while the device is already there with Success returns null
        /// after at most 1 ms.
        /// </summary>
        public static CalibrationStateTransition Wait(IH2GrainGage grainGage, CalibrationCommands.State stateToAwait, string timeoutMessage, int timeout = 25000)
        {
            var calibrationHandler = grainGage.Commands.Calibration;
            var timeoutProvider = new TimeoutProvider();
            var syncEvent = new ManualResetEvent(false);
            CalibrationStateTransition transition = null;

            grainGage.Commands.H2StateInfo.RegisterHaltDependencies(timeoutProvider);
            
            timeoutProvider.TimeoutOccurred += delegate
            {
                grainGage.Logger.WarnFormatted("Timeout waiting for calibration state: {0}.  Current state: {1}",
                    stateToAwait,
                    calibrationHandler.CalibrationState);

                transition = new CalibrationStateTransition(timeoutMessage, new TimeoutException("Command timed out"));
                syncEvent.Set();
            };

            EventHandler<ValueChangedEventArgs<CalibrationCommands.State>> h = delegate(object sender, ValueChangedEventArgs<CalibrationCommands.State> args)
            {
                if (args.NewValue != stateToAwait)
                {
                    return;
                }

                if (calibrationHandler.CalibrationStatus != CalibrationCommands.Status.Success)
                {
                    transition = new CalibrationStateTransition(
                        string.Format(Resource.H2CalibrationState_Wait_Calibration_failed_with_error___0_,
                            calibrationHandler.CalibrationDisplayStatus),
                        new DeviceCommandException(Resource.H2CalibrationState_Wait_Calibration_Failed));
                }

                syncEvent.Set();
            };

            calibrationHandler.CalibrationStateChanged += h;
            h(null, new ValueChangedEventArgs<CalibrationCommands.State>(calibrationHandler.CalibrationState, CalibrationCommands.State.None));

            if (!syncEvent.WaitOne(1))
            {
                timeoutProvider.Start(timeout);
                syncEvent.WaitOne();
            }

            // Cleaned up after the wait so that neither the timeout nor later state changes reach
            // this call's handler and locals.
            timeoutProvider.Dispose();
            calibrationHandler.CalibrationStateChanged -= h;
            return transition;
        }
    }
}
