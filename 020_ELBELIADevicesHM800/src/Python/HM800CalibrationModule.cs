/*
 * Exposes weight and accelerometer calibration to Python scripts through snake_case wrappers
 * around three calibrator types. Each proxy builds display properties for load-cell weights and
 * slope-and-motion voltage, subscribes to the calibrator's events in its constructor and copies
 * each received reading into the matching property. Calibration steps call the calibrator and
 * block on the returned command result through CommandHandler.ProcessResult, with 130000 ms for
 * calibration passes and 5000 ms for abort and save. A script calls cleanup when finished to
 * detach the proxy's handlers from the calibrator.
 */
using System;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.Properties;
using JS.Common.Units;

namespace ELBELIA.Devices.HM800.Python
{
    public static class HM800CalibrationModule
    {

        #region Methods

        /// <summary>
        /// Delegates entirely to Calibrator.CalculateCupVolume, so scripts get the same cup volume
        /// calculation from the actual and measured test weights and the normal volume.
        /// </summary>
        public static double calculate_cup_volume(double actual_test_weight, double measured_test_weight, double normal_volume)
        {
            return Calibrator.CalculateCupVolume(actual_test_weight, measured_test_weight, normal_volume);
        }

        #endregion Methods

        #region Nested Types

        /// <summary>
        /// Drives weight calibration of an analog module with up to four load cells, one weight
        /// property per cell.
        /// </summary>
        public class AnalogWeightCalibrationProxy
        {
            #region Fields

            /// <summary>
            /// Taken from the analog module's WeightCalibrator; its events are subscribed in the
            /// constructor and released by cleanup.
            /// </summary>
            private readonly AnalogWeightCalibrator _calibrator;

            #endregion Fields
            #region Constructors

            /// <summary>
            /// Convenience overload for scripts that hold the device; device.AnalogModule is passed
            /// on, so a null module is rejected by the other constructor.
            /// </summary>
            public AnalogWeightCalibrationProxy(HM800Device device)
                : this(device.AnalogModule)
            {
            }

            public AnalogWeightCalibrationProxy(HM800.Modules.AnalogModule analogModule)
            {
                // Checked first so no properties are built and no events are subscribed for a
                // missing module.
                if (analogModule == null)
                {
                    throw new ArgumentNullException("analogModule");
                }

                // Weights use the shared grain-gage validator and formatter, offered in grams,
                // kilograms and pounds.
                var dataUnits = new DevicePropertyUnits(Unit.Grams, Unit.Kilograms, Unit.Pounds);
                var validator = GrainGageDataUnits.WeightDataSourceValidator;
                var formatter = GrainGageDataUnits.WeightDataSourceFormatter;

                // Voltage values are limited to the float range by the validator and are formatted
                // with trailing zeroes kept.
                var voltageUnits = new DevicePropertyUnits(Unit.Millivolts, Unit.Volts, Unit.Volts);
                var voltageValidator = new DecimalPropertyValueValidator(float.MinValue, float.MaxValue, 3);
                var voltageFormatter = new DecimalValueFormatter(5, 3) { ShowTrailingZeroes = true };

                // Assigned before the event subscriptions below, which need it.
                _calibrator = analogModule.WeightCalibrator;

                // The keys cal_lc1 to cal_lc4 pair with the LoadCell numbers 1 to 4 handled in
                // WhenLoadCellWeightIsReceived; the cell number is formatted into a shared display
                // name.
                load_cell_1_property = new DeviceProperty("cal_lc1", string.Format(Resource.Cal_LoadCellWeightFormat, 1), null, validator, formatter, dataUnits);
                load_cell_2_property = new DeviceProperty("cal_lc2", string.Format(Resource.Cal_LoadCellWeightFormat, 2), null, validator, formatter, dataUnits);
                load_cell_3_property = new DeviceProperty("cal_lc3", string.Format(Resource.Cal_LoadCellWeightFormat, 3), null, validator, formatter, dataUnits);
                load_cell_4_property = new DeviceProperty("cal_lc4", string.Format(Resource.Cal_LoadCellWeightFormat, 4), null, validator, formatter, dataUnits);
                s_m_voltage_property = new DeviceProperty("cal_smv", Resource.Cal_SlopeAndMotionVoltage, null, voltageValidator, voltageFormatter, voltageUnits);

                // Readings start flowing into the properties as soon as the proxy exists; each
                // subscription here is undone by cleanup.
                _calibrator.LoadCellWeightReceived += WhenLoadCellWeightIsReceived;
                _calibrator.SlopeAndMotionVoltageReceived += WhenSlopeAndMotionVoltageIsReceived;
            }

            #endregion Constructors
            #region Properties

            /// <summary>
            /// Set once in the constructor and then updated in place by the event handlers, so
            /// scripts can keep the same property object.
            /// </summary>
            public DeviceProperty load_cell_1_property { get; private set; }

            public DeviceProperty load_cell_2_property { get; private set; }

            public DeviceProperty load_cell_3_property { get; private set; }

            public DeviceProperty load_cell_4_property { get; private set; }

            public DeviceProperty s_m_voltage_property { get; private set; }

            #endregion Properties
            #region Methods

            /// <summary>
            /// Aborts the running calibration and waits up to 5000 ms for the result.
            /// </summary>
            public void abort()
            {
                var result = _calibrator.AbortCalibration();
                CommandHandler.ProcessResult(result, false, 5000);
            }

            /// <summary>
            /// Calibration passes wait up to 130000 ms, far longer than abort or save.
            /// </summary>
            public void calibrate_accelerometer()
            {
                var result = _calibrator.CalibrateAccelerometer();
                CommandHandler.ProcessResult(result, false, 130000);
            }

            /// <summary>
            /// Empty-bucket step, with the same 130000 ms wait as the side steps.
            /// </summary>
            public void calibrate_empty()
            {
                var result = _calibrator.CalibrateEmptyBucket();
                CommandHandler.ProcessResult(result, false, 130000);
            }

            public void calibrate_first()
            {
                var result = _calibrator.CalibrateFirstSide();
                CommandHandler.ProcessResult(result, false, 130000);
            }

            public void calibrate_second()
            {
                var result = _calibrator.CalibrateSecondSide();
                CommandHandler.ProcessResult(result, false, 130000);
            }

            public void calibrate_third()
            {
                var result = _calibrator.CalibrateThirdSide();
                CommandHandler.ProcessResult(result, false, 130000);
            }

            /// <summary>
            /// Removes both handlers; afterwards the properties keep their last values but no
            /// longer update.
            /// </summary>
            public void cleanup()
            {
                _calibrator.LoadCellWeightReceived -= WhenLoadCellWeightIsReceived;
                _calibrator.SlopeAndMotionVoltageReceived -= WhenSlopeAndMotionVoltageIsReceived;
            }

            /// <summary>
            /// Stores the accelerometer calibration, waiting up to 5000 ms.
            /// </summary>
            public void save_accelerometer_settings()
            {
                var result = _calibrator.SaveAccelerometerCalibrationSettings();
                CommandHandler.ProcessResult(result, false, 5000);
            }

            public void save_weight_settings()
            {
                var result = _calibrator.SaveWeightCalibrationSettings();
                CommandHandler.ProcessResult(result, false, 5000);
            }

            /// <summary>
            /// Routes a weight to the property for its load cell; cell numbers outside 1 to 4 are
            /// ignored. Example: LoadCell 3 with Weight 250 sets load_cell_3_property to 250.
            /// </summary>
            private void WhenLoadCellWeightIsReceived(object sender, CalibrationWeightReceivedEventArgs e)
            {
                switch (e.LoadCell)
                {
                    case 1:
                        load_cell_1_property.SetValue(e.Weight);
                        break;
                    case 2:
                        load_cell_2_property.SetValue(e.Weight);
                        break;
                    case 3:
                        load_cell_3_property.SetValue(e.Weight);
                        break;
                    case 4:
                        load_cell_4_property.SetValue(e.Weight);
                        break;
                    default:
                        break;
                }
            }

            /// <summary>
            /// Forwards the received value unchanged to the voltage property.
            /// </summary>
            private void WhenSlopeAndMotionVoltageIsReceived(object sender, DevicePropertyValueReceivedEventArgs e)
            {
                s_m_voltage_property.SetValue(e.Value);
            }

            #endregion Methods
        }

        /// <summary>
        /// Single-load-cell variant for a BDS device, whose empty-cup step sends the module's
        /// configured calibration weight.
        /// </summary>
        public class BDSWeightCalibrationProxy
        {
            #region Fields

            private readonly BDSWeightCalibrator _calibrator;
            /// <summary>
            /// Invoked at each calibrate_empty call, so a change to the module's calibration weight
            /// after construction is still picked up.
            /// </summary>
            private readonly Func<int> _getCalibrationWeightFunc;

            #endregion Fields
            #region Constructors

            /// <summary>
            /// The lambda captures the device and converts CalibrationWeight to int when invoked;
            /// if that value is fractional the cast truncates it, e.g. 99.7 becomes 99.
            /// </summary>
            public BDSWeightCalibrationProxy(BDSDevice device)
                : this(device.BDSModule.WeightCalibrator, () => (int)device.BDSModule.CalibrationWeight)
            {
            }

            /// <summary>
            /// Private, so the calibrator and the weight source come from the same BDS module.
            /// </summary>
            private BDSWeightCalibrationProxy(BDSWeightCalibrator calibrator, Func<int> getCalibrationWeightFunc)
            {
                if (calibrator == null)
                {
                    throw new ArgumentNullException("calibrator");
                }

                if (getCalibrationWeightFunc == null)
                {
                    throw new ArgumentNullException("getCalibrationWeightFunc");
                }

                var dataUnits = new DevicePropertyUnits(Unit.Grams, Unit.Kilograms, Unit.Pounds);
                var validator = GrainGageDataUnits.WeightDataSourceValidator;
                var formatter = GrainGageDataUnits.WeightDataSourceFormatter;

                var voltageUnits = new DevicePropertyUnits(Unit.Millivolts, Unit.Volts, Unit.Volts);
                var voltageValidator = new DecimalPropertyValueValidator(float.MinValue, float.MaxValue, 3);
                var voltageFormatter = new DecimalValueFormatter(5, 3) { ShowTrailingZeroes = true };

                _calibrator = calibrator;
                _getCalibrationWeightFunc = getCalibrationWeightFunc;

                // Passing string.Empty leaves no cell number in the display name, since there is
                // only one load cell.
                load_cell_property = new DeviceProperty("cal_lc", string.Format(Resource.Cal_LoadCellWeightFormat, string.Empty), null, validator, formatter, dataUnits);
                s_m_voltage_property = new DeviceProperty("cal_smv", Resource.Cal_SlopeAndMotionVoltage, null, voltageValidator, voltageFormatter, voltageUnits);

                _calibrator.LoadCellWeightReceived += WhenLoadCellWeightIsReceived;
                _calibrator.SlopeAndMotionVoltageReceived += WhenSlopeAndMotionVoltageIsReceived;
            }

            #endregion Constructors
            #region Properties

            public DeviceProperty load_cell_property { get; private set; }

            public DeviceProperty s_m_voltage_property { get; private set; }

            #endregion Properties
            #region Methods

            public void abort()
            {
                var result = _calibrator.AbortCalibration();
                CommandHandler.ProcessResult(result, false, 5000);
            }

            public void calibrate_accelerometer()
            {
                var result = _calibrator.CalibrateAccelerometer();
                CommandHandler.ProcessResult(result, false, 130000);
            }

            public void calibrate_empty()
            {
                // Evaluates the weight function now, so the current configured weight goes with
                // the empty-cup command.
                var result = _calibrator.CalibrateEmptyCup(_getCalibrationWeightFunc());
                CommandHandler.ProcessResult(result, false, 130000);
            }

            /// <summary>
            /// Weighted-cup step; unlike the empty step it sends no weight.
            /// </summary>
            public void calibrate_weighted()
            {
                var result = _calibrator.CalibrateWeightedCup();
                CommandHandler.ProcessResult(result, false, 130000);
            }

            public void cleanup()
            {
                _calibrator.LoadCellWeightReceived -= WhenLoadCellWeightIsReceived;
                _calibrator.SlopeAndMotionVoltageReceived -= WhenSlopeAndMotionVoltageIsReceived;
            }

            public void save_accelerometer_settings()
            {
                var result = _calibrator.SaveAccelerometerCalibrationSettings();
                CommandHandler.ProcessResult(result, false, 5000);
            }

            public void save_weight_settings()
            {
                var result = _calibrator.SaveWeightCalibrationSettings();
                CommandHandler.ProcessResult(result, false, 5000);
            }

            /// <summary>
            /// Only load cell 1 is reported; readings tagged with any other cell number are
            /// dropped.
            /// </summary>
            private void WhenLoadCellWeightIsReceived(object sender, CalibrationWeightReceivedEventArgs e)
            {
                switch (e.LoadCell)
                {
                    case 1:
                        load_cell_property.SetValue(e.Weight);
                        break;
                    default:
                        break;
                }
            }

            private void WhenSlopeAndMotionVoltageIsReceived(object sender, DevicePropertyValueReceivedEventArgs e)
            {
                s_m_voltage_property.SetValue(e.Value);
            }

            #endregion Methods
        }

        /// <summary>
        /// Same pattern for the DSP module of an H2 legacy device, without accelerometer
        /// calibration or its save step.
        /// </summary>
        public class DspWeightCalibrationProxy
        {
            #region Fields

            private readonly DspWeightCalibrator _calibrator;
            private readonly Func<int> _getCalibrationWeightFunc;

            #endregion Fields
            #region Constructors

            /// <summary>
            /// Uses the DSP module's test-weight calibrator and its test-weight calibration weight,
            /// converted to int each time calibrate_empty runs.
            /// </summary>
            public DspWeightCalibrationProxy(H2LegacyDevice device)
                : this(device.DspModule.TestWeightCalibrator, () => (int)device.DspModule.TestWeightCalibrationWeight)
            {
            }

            /// <summary>
            /// Both arguments are required; a null either way throws before any property is built
            /// or event subscribed.
            /// </summary>
            private DspWeightCalibrationProxy(DspWeightCalibrator calibrator, Func<int> getCalibrationWeightFunc)
            {
                if (calibrator == null)
                {
                    throw new ArgumentNullException("calibrator");
                }

                if (getCalibrationWeightFunc == null)
                {
                    throw new ArgumentNullException("getCalibrationWeightFunc");
                }

                var dataUnits = new DevicePropertyUnits(Unit.Grams, Unit.Kilograms, Unit.Pounds);
                var validator = GrainGageDataUnits.WeightDataSourceValidator;
                var formatter = GrainGageDataUnits.WeightDataSourceFormatter;

                var voltageUnits = new DevicePropertyUnits(Unit.Millivolts, Unit.Volts, Unit.Volts);
                var voltageValidator = new DecimalPropertyValueValidator(float.MinValue, float.MaxValue, 3);
                var voltageFormatter = new DecimalValueFormatter(5, 3) { ShowTrailingZeroes = true };

                _calibrator = calibrator;
                _getCalibrationWeightFunc = getCalibrationWeightFunc;

                load_cell_property = new DeviceProperty("cal_lc", string.Format(Resource.Cal_LoadCellWeightFormat, string.Empty), null, validator, formatter, dataUnits);
                s_m_voltage_property = new DeviceProperty("cal_smv", Resource.Cal_SlopeAndMotionVoltage, null, voltageValidator, voltageFormatter, voltageUnits);

                _calibrator.LoadCellWeightReceived += WhenLoadCellWeightIsReceived;
                _calibrator.SlopeAndMotionVoltageReceived += WhenSlopeAndMotionVoltageIsReceived;
            }

            #endregion Constructors
            #region Properties

            public DeviceProperty load_cell_property { get; private set; }

            public DeviceProperty s_m_voltage_property { get; private set; }

            #endregion Properties
            #region Methods

            public void abort()
            {
                var result = _calibrator.AbortCalibration();
                CommandHandler.ProcessResult(result, false, 5000);
            }

            public void calibrate_empty()
            {
                var result = _calibrator.CalibrateEmptyCup(_getCalibrationWeightFunc());
                CommandHandler.ProcessResult(result, false, 130000);
            }

            public void calibrate_weighted()
            {
                var result = _calibrator.CalibrateWeightedCup();
                CommandHandler.ProcessResult(result, false, 130000);
            }

            public void cleanup()
            {
                _calibrator.LoadCellWeightReceived -= WhenLoadCellWeightIsReceived;
                _calibrator.SlopeAndMotionVoltageReceived -= WhenSlopeAndMotionVoltageIsReceived;
            }

            public void save_weight_settings()
            {
                var result = _calibrator.SaveWeightCalibrationSettings();
                CommandHandler.ProcessResult(result, false, 5000);
            }

            /// <summary>
            /// As in the BDS proxy, only cell 1 updates load_cell_property.
            /// </summary>
            private void WhenLoadCellWeightIsReceived(object sender, CalibrationWeightReceivedEventArgs e)
            {
                switch (e.LoadCell)
                {
                    case 1:
                        load_cell_property.SetValue(e.Weight);
                        break;
                    default:
                        break;
                }
            }

            private void WhenSlopeAndMotionVoltageIsReceived(object sender, DevicePropertyValueReceivedEventArgs e)
            {
                s_m_voltage_property.SetValue(e.Value);
            }

            #endregion Methods
        }

        #endregion Nested Types
    }
}
