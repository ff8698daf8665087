/*
 * Entry point for the SCiO self-test: StartCalibration refuses to start without a SCiO module, and
 * otherwise hands the gauge and logger to the first state, from which every later step is chained;
 * cancel and complete only log.
 */
using System;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.VCG.Properties;

namespace ELBELIA.Devices.VCG.Calibration
{
    /// <summary>
    /// Calibrator for running self tests on the SCiO.  The self test steps derive from <see cref="ScioCalibrationState"/>.
    /// </summary>
    public class ScioSelfTestCalibrator : ICalibrator
    {
        private readonly IH3GrainGage _grainGage;
        private readonly IDeviceLogger _logger;

        public ScioSelfTestCalibrator(IH3GrainGage grainGage, IDeviceLogger logger)
        {
            _grainGage = grainGage;
            _logger = logger;
        }

        public string Name
        {
            get { return Resources.SCiOSelfTest_CalibrationDisplayName; }
        }

        /// <summary>
        /// No tare is requested after the self-test, unlike the H2 weight calibrations.
        /// </summary>
        public bool TareOnCompletion
        {
            get { return false; }
        }

        public bool Advanced { get; }

        public void CancelCalibration()
        {
            _logger.Info("SCiO self-test calibration cancelled");
        }

        public void CompleteCalibration()
        {
            _logger.Info("Completed SCiO self-test calibration");
        }

        public CalibrationState StartCalibration()
        {
            // Throws NotSupportedException rather than returning a state when no SCiO module is
            // present.
            if (_grainGage.ScioModule == null)
            {
                throw new NotSupportedException("SCiO sensor not detected");
            }

            return new StartScioSelfTest(_grainGage, _logger);
        }
    }
}
