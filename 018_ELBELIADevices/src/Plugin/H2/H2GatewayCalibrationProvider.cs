/*
 * Builds and caches the calibration routines offered for an H2 grain gage, choosing them from the
 * gage's current GrainGageType. The list is built on the first read of Calibrators and then
 * returned as is on later reads. If the gage is the concrete H2GrainGage, its GrainGageTypeChanged
 * event clears the cache, so the next read rebuilds the list for the new type.
 */
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Plugin.H2.ChamberCalibration;
using ELBELIA.Devices.VCG;
using ELBELIA.Devices.VCG.Calibration;
using ELBELIA.Plugins;
using System.Collections.Generic;

namespace ELBELIA.Devices.Plugin.H2
{
    public class H2GatewayCalibrationProvider : ICalibratorProvider
    {
        private readonly IH2GrainGage _grainGage;
        private readonly PluginConfiguration _configuration;

        public H2GatewayCalibrationProvider(IH2GrainGage grainGage, PluginConfiguration configuration)
        {
            _grainGage = grainGage;
            _configuration = configuration;

            // Only the concrete H2GrainGage is subscribed to, so for any other IH2GrainGage the
            // list built first is kept for the provider's whole life.
            if (_grainGage is H2GrainGage gateway)
            {
                gateway.GrainGageTypeChanged += OnGrainGageTypeChanged;
            }
        }

        private void OnGrainGageTypeChanged(object sender, DevicePropertyChangedEventArgs<GrainGageType> e)
        {
            // Drops the cached list so the next Calibrators read builds fresh calibrator instances
            // for the new type.
            _calibrators = null;
        }

        private IList<ICalibrator> _calibrators;
        public IList<ICalibrator> Calibrators
        {
            get
            {
                if (_calibrators != null)
                {
                    return _calibrators;
                }

                // The list is cached in the field before it is filled, and every branch below adds
                // to that cached instance.
                _calibrators = new List<ICalibrator>();

                switch (_grainGage.GrainGageType)
                {
                    case GrainGageType.TwoSensor:
                        _calibrators.Add(new GatewayWeightCalibration(_grainGage));
                        _calibrators.Add(new H2ChamberCalibration(_grainGage, _configuration));
                        break;
                    case GrainGageType.FourSensor:
                        _calibrators.Add(new GatewaySlopeAndMotionCalibrator(_grainGage));
                        _calibrators.Add(new GatewayWeightCalibration(_grainGage));
                        _calibrators.Add(new H2ChamberCalibration(_grainGage, _configuration));
                        break;
                    case GrainGageType.FourSensorAdvanced:
                        // The advanced four-sensor set marks slope and motion as advanced and,
                        // unlike plain FourSensor, leaves out the weight calibration.
                        _calibrators.Add(new GatewaySlopeAndMotionCalibrator(_grainGage) { Advanced = true });
                        _calibrators.Add(new H2ChamberCalibration(_grainGage, _configuration));
                        break;
                    // Any type not listed above gets the fullest set, and this is the only branch
                    // that adds the test-weight load cell calibration.
                    default:
                        _calibrators.Add(new GatewaySlopeAndMotionCalibrator(_grainGage));
                        _calibrators.Add(new GatewayWeightCalibration(_grainGage));
                        _calibrators.Add(new GatewayTestWeightLoadCellCalibration(_grainGage));
                        _calibrators.Add(new H2ChamberCalibration(_grainGage, _configuration));

                        // The self-test calibrator is added only when the gage also implements
                        // IH3GrainGage, and it gets its own named device logger.
                        if (_grainGage is IH3GrainGage sci)
                        {
                            _calibrators.Add(new ScioSelfTestCalibrator(sci, _configuration.ApplicationServiceProvider.GetDeviceLogger("ScioSelfTestCalibrator")));
                        }
                        break;
                }

                return _calibrators;
            }
        }

        public bool IsDiagnosticsEnabled { get; set; }
    }
}
