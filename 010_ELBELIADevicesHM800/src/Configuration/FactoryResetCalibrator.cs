using ELBELIA.Alta.Properties;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.Commands;
using System;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices.HM800.Configuration
{
    /// <summary>
    /// Represents a calibration class that resets the settings of the device to factory default.
    /// </summary>
    public class FactoryResetCalibrator : ICalibrator
    {
        /// <summary>
        /// The device to operate upon.
        /// </summary>
        private readonly IHMGrainGage _device;

        /// <summary>
        /// The settings manager for the device.
        /// </summary>
        private readonly HM800SettingsManager _settingsManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="FactoryResetCalibrator"/> class.
        /// </summary>
        /// <param name="device">The <see cref="IHMGrainGage"/> to operate upon.</param>
        /// <param name="settingsManager">The <see cref="HM800SettingsManager"/> used to restore defaults.</param>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="device"/> is null.
        /// If <paramref name="settingsManager"/> is null.
        /// </exception>
        public FactoryResetCalibrator(IHMGrainGage device, HM800SettingsManager settingsManager)
        {
            // Both dependencies are checked here so that ResetState, which does not check them,
            // always receives non-null values.
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }
            if (settingsManager == null)
            {
                throw new ArgumentNullException("settingsManager");
            }
            
            _device = device;
            _settingsManager = settingsManager;
        }

        /// <summary>
        /// Gets the name of this calibrator to display to the user.
        /// </summary>
        public string Name
        {
            get { return Resource.FactoryReset; }
        }

        /// <summary>
        /// Gets whether this calibrator will tare the device once calibration is finished.
        /// </summary>
        public Boolean TareOnCompletion
        {
            get { return true; }
        }

        /// <summary>
        /// Gets whether this calibrator should show up in advanced calibration only.
        /// </summary>
        public Boolean Advanced
        {
            get { return false; }
        }

        /// <summary>
        /// Cancels calibration; there is nothing to undo.
        /// </summary>
        public void CancelCalibration()
        {
            // no-op.
        }

        public void CompleteCalibration()
        {
            // no-op?
        }

        /// <summary>
        /// Starts calibration.
        /// </summary>
        /// <returns>The first <see cref="CalibrationState"/>.</returns>
        public CalibrationState StartCalibration()
        {
            // A new ResetState is made on every start, so the wizard can be run again from
            // scratch.
            return new ResetState(_device, _settingsManager);
        }

        /// <summary>
        /// State for the reset command.
        /// </summary>
        private class ResetState : CalibrationState
        {
            /// <summary>
            /// The device to operate upon.
            /// </summary>
            private readonly IHMGrainGage _device;

            /// <summary>
            /// The settings manager for the device.
            /// </summary>
            private readonly HM800SettingsManager _settingsManager;

            /// <summary>
            /// Sets up the reset state.
            /// </summary>
            /// <param name="device">The device to reset.</param>
            /// <param name="settingsManager">The settings manager for the device.</param>
            public ResetState(IHMGrainGage device, HM800SettingsManager settingsManager)
            {
                _device = device;
                _settingsManager = settingsManager;
                Message = Resource.InitiateFactoryResetMessage;
                TransitionMessage = Resource.ResettingToFactoryDefaultsMessage;
            }

            /// <summary>
            /// Gets if we can transition to the next stage.
            /// </summary>
            public override Boolean CanTransition
            {
                get { return true; }
            }

            /// <summary>
            /// Performs the reset and returns the next (only) state.
            /// </summary>
            /// <returns>The final <see cref="CalibrationState"/> (there are no other calibration states)</returns>
            public override CalibrationStateTransition Transition()
            {
                try
                {
                    _device.Logger.Warn("Resetting to factory defaults");
                    // The local settings are restored first, then each device-side reset is
                    // awaited in turn before the settings are refreshed and saved.
                    _settingsManager.RestoreDefaultSettings(); // Restore 800 settings, including moisture curve.
                    CommandHandler.WaitOnResult(_device.ResetSettings(), false);
                    CommandHandler.WaitOnResult(_device.MoistureCurveProvider.ResetMoistureCurve(), false);
                    // Only BDS devices also have their BDS module settings reset.
                    var twin = _device as BDSDevice;
                    if (twin != null)
                    {
                        CommandHandler.WaitOnResult(twin.BDSModule.ResetSettings(), false);
                    }

                    // Only H2 legacy devices also have their test weight settings reset.
                    var legacy = _device as H2LegacyDevice;
                    if (legacy != null)
                    {
                        CommandHandler.WaitOnResult(legacy.DspModule.ResetTestWeightSettings(), false);
                    }

                    // Settings are read back from the device after the resets and before saving,
                    // so the saved values are those the device reports.
                    _device.RefreshSettings();
                    _device.SaveSettings();
                    // Saves the moisture curve that was restored by the steps above.
                    _settingsManager.SaveCurrentMoistureCurve(true);
                    return new CalibrationStateTransition(new FinishState());
                }
                catch (Exception ex)
                {
                    // Any failure in the sequence ends the step with the exception message instead
                    // of throwing; the steps before it are not undone.
                    return new CalibrationStateTransition(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// The calibration state for this class. Last and only state.
        /// </summary>
        private class FinishState : CalibrationState
        {
            /// <summary>
            /// Sets up last state.
            /// </summary>
            public FinishState() 
            {
                Message = Resource.FactoryResetCompleteMessage;
            }

            /// <summary>
            /// Gets <c>false</c> (this state is the last and only one we can get).
            /// </summary>
            public override Boolean CanTransition
            {
                get { return false; }
            }

            /// <summary>
            /// Does nothing, as we can never transition from this state.
            /// </summary>
            /// <returns><c>null</c>.</returns>
            public override CalibrationStateTransition Transition()
            {
                return null;
            }
        }
    }
}
