using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.VCG.Properties;
using JS.Common;

namespace ELBELIA.Devices.VCG.Calibration
{
    /// <summary>
    /// First state of the SCiO self-test; displays the introductory <see cref="CalibrationState.Message"/> and
    /// moves on to <see cref="Step1RemoveAirlines"/>.
    /// </summary>
    public class StartScioSelfTest : ScioCalibrationState
    {
        public StartScioSelfTest(IH3GrainGage h3, IDeviceLogger logger)
            : base(h3, logger)
        {
            Message = Resources.SCiOSelfTest_BeginCalibrationMessage;
        }

        public override CalibrationStateTransition Transition()
        {
            return new CalibrationStateTransition(new Step1RemoveAirlines(this));
        }
    }
}
