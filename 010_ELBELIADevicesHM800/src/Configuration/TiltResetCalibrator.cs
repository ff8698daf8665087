using ELBELIA.Alta.Properties;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.HM800.Modules;
using System;

namespace ELBELIA.Devices.HM800.Configuration
{
    /// <summary>
    /// Represents a calibrator that resets the tilt sensor calibration.
    /// </summary>
    public class TiltResetCalibrator : ICalibrator
    {
        /// <summary>
        /// The module to operate upon.
        /// </summary>
        private readonly DspTiltSettingsModule _tiltSettingsModule;

        /// <summary>
        /// Initializes a new instance of the <see cref="TiltResetCalibrator"/> class.
        /// </summary>
        /// <param name="tiltSettingsModule">The <see cref="DspTiltSettingsModule"/> to operate upon.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="tiltSettingsModule"/> is null.</exception>
        public TiltResetCalibrator(DspTiltSettingsModule tiltSettingsModule)
        {
            // ResetState does not check its module, so this constructor check is the only guard
            // against null.
            if (tiltSettingsModule == null)
            {
                throw new ArgumentNullException("tiltSettingsModule");
            }
            
            _tiltSettingsModule = tiltSettingsModule;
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
            return new ResetState(_tiltSettingsModule);
        }

        /// <summary>
        /// State for the reset command.
        /// </summary>
        private class ResetState : CalibrationState
        {
            /// <summary>
            /// The module to wrap.
            /// </summary>
            private readonly DspTiltSettingsModule _tiltSettingsModule;

            /// <summary>
            /// Sets up the reset state.
            /// </summary>
            /// <param name="tiltSettingsModule">The tilt module to reset.</param>
            public ResetState(DspTiltSettingsModule tiltSettingsModule)
            {
                _tiltSettingsModule = tiltSettingsModule;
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
                // The order is refresh and save the current settings, then reset the chassis
                // calibration and then the module calibration, each awaited, then refresh and save
                // again so the stored settings match the values after the reset.
                try
                {
                    _tiltSettingsModule.RefreshSettings();
                    _tiltSettingsModule.SaveSettings();
                    CommandHandler.WaitOnResult(_tiltSettingsModule.ResetChassisCalibration(), false);
                    CommandHandler.WaitOnResult(_tiltSettingsModule.ResetModuleCalibration(), false);
                    _tiltSettingsModule.RefreshSettings();
                    _tiltSettingsModule.SaveSettings();
                    return new CalibrationStateTransition(new FinishState());
                }
                catch (Exception ex)
                {
                    // Any failure ends the step with the exception message and is not rethrown;
                    // steps that already completed stay applied.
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
