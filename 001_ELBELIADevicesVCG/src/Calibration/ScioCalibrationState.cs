using ELBELIA.Devices.Calibration;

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
    }
}
