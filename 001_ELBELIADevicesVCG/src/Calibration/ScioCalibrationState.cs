using System;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.VCG.Properties;

namespace ELBELIA.Devices.VCG.Calibration
{
    /// <summary>
    /// Base <see cref="CalibrationState"/> for the states that step the user through the SCiO self-test
    /// functionality.  The derived states fill the <see cref="CalibrationState.Message"/> and
    /// <see cref="CalibrationState.TransitionMessage"/> properties for display.
    /// </summary>
    public abstract class ScioCalibrationState : CalibrationState
    {
        /// <summary>
        /// Chains states while passing on the same gauge and logger, so every step talks to one
        /// device.
        /// </summary>
        public ScioCalibrationState(ScioCalibrationState previous)
            : this(previous.H3, previous.Logger)
        {
        }

        public ScioCalibrationState(IH3GrainGage h3, IDeviceLogger logger)
        {
            H3 = h3;
            Logger = logger;
        }

        public IH3GrainGage H3 { get; }

        public IDeviceLogger Logger { get; }

        public override bool CanTransition
        {
            get { return true; }
        }

        public override bool IsPortraitVideo
        {
            get { return false; }
        }

        /// <summary>Set by a step once its own command to the SCiO has completed.</summary>
        public bool HasBeenTransitioned { get; protected set; }

        /// <summary>The failed transition of a step <typeparamref name="TState"/> the SCiO did not answer within <paramref name="milliseconds"/>.</summary>
        protected CalibrationStateTransition GenerateTimeoutTransition<TState>(int milliseconds) where TState : ScioCalibrationState
        {
            return GenerateTimeoutTransition(typeof(TState).Name, milliseconds);
        }

        /// <summary>The failed transition of this step when the SCiO did not answer within <paramref name="milliseconds"/>.</summary>
        protected CalibrationStateTransition GenerateTimeoutTransition(int milliseconds)
        {
            return GenerateTimeoutTransition(GetType().Name, milliseconds);
        }

        private CalibrationStateTransition GenerateTimeoutTransition(string step, int milliseconds)
        {
            var exception = new TimeoutException(string.Format(Resources.SCiOSelfTest_Transition_Timed_out_waiting_for_the_SCiO_in__0__after__1__ms, step, milliseconds));
            Logger.Error(exception.Message, exception);
            return new CalibrationStateTransition(exception.Message, exception);
        }

        /// <summary>Reports a failed self test: the step shows it in its message and the log keeps it.</summary>
        protected void SelfTestFailed(string reason)
        {
            Logger.Error("SCiO self-test failed: " + reason);
            Message = string.Format(Resources.SCiOSelfTest_SelfTestFailed, reason);
        }
    }
}
