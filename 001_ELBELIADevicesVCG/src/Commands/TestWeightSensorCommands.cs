using static ELBELIA.Devices.VCG.VCG;
using System;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.VCG.DeviceProperties;
using static ELBELIA.Devices.VCG.VCG.Sdo;
using JS.Common;
using JS.Common.Units;

namespace ELBELIA.Devices.VCG.Commands
{
    /// <summary>
    /// Defines Canbus SDOs related to tracking configuration settings of <see cref="IVCGDevice"/> objects specific to the test weight sensor.
    /// </summary>
    public class TestWeightSensorCommands : SDOCommand<IVCGDevice, TestWeightSensor>, IGrainGageTypeMonitor
    {
        /// <summary>
        /// Initializes a new <see cref="TestWeightSensorCommands"/> object.
        /// </summary>
        /// <param name="grainGageDevice">Device to operate on.</param>
        public TestWeightSensorCommands(IVCGDevice grainGageDevice) : base(20786, 11, grainGageDevice)
        {
            CompensatedChamberVolume = RegisterSetting<double>(Sdo.TestWeightSensor.CupSampleVolume,
                nameof(CompensatedChamberVolume), Resource.CupSampleVolume, Resource.Volume_of_the_cup_used_for_test_weight_calculation__Value_can_be_adjusted_or_generated_from_Volume_wizard_,
                validator: new DecimalPropertyValueValidator(minValue: 0, maxValue: int.MaxValue, maxDecimalPlaces: 2), formatter: new DecimalValueFormatter(unitWidth: 3, floatingPointDigits: 3),
                units: new DevicePropertyUnits(Unit.CubicCentimeters, Unit.CubicCentimeters, Unit.CubicInches), defaultValue: 2400);

            // Registered as info under SensorInfo; the Generic gage type turns it into an editable
            // setting.
            LoadCell3Coefficient = RegisterSetting<double>(Sdo.TestWeightSensor.LoadCell3Coefficient, nameof(LoadCell3Coefficient), Resource.AnalogLoadCell3CoefficientPropertyDisplayName,
                Properties.Resources.TestWeightSensorCommands_TestWeightSensorCommands_Load_cell_3__Port_c__Coefficient__calculated_via_actual_weight___measured_weight___current_coefficient_,
                ReservedPropertyGroupings.WeightSensorGrouping, validator: VCGProperties.DefaultFloatValidator, formatter: VCGProperties.DefaultFloatFormatter).AsInfo(ReservedPropertyGroupings.SensorInfo);

            // Not queried from the device; the value starts at the 2.5 default and
            // ToNativeTestWeight converts it when written.
            TestWeightTareWarningThreshold = RegisterSetting<double>(Sdo.TestWeightSensor.TestWeightTareWarningThreshold,
                nameof(TestWeightTareWarningThreshold), Resource.TestWeightTareWarning, Resource.Margin_of_error_before_test_weight_tare_warning_is_issued_, 
                ReservedPropertyGroupings.TestWeightSensorGrouping, ToNativeTestWeight, queryNeeded: false, validator: GrainGageDataUnits.TestWeightDataSourceValidator,
                formatter: GrainGageDataUnits.TestWeightDataSourceFormatter, units: GrainGageDataUnits.TestWeightDataSourceUnits, defaultValue: 2.5);
        }

        /// <summary>
        /// Encodes the tare warning margin as a 32-bit integer in tenths, e.g. 2.5 becomes 25;
        /// Convert.ToInt32 rounds half to even, so 0.25 gives 2, not 3.
        /// </summary>
        private byte[] ToNativeTestWeight(double arg)
        {
            return EndianAwareBitConverter.GetBytes(Convert.ToInt32(arg * 10));
        }

        #region Settings

        /// <summary>
        /// Calibrated sample volume of the cup used to measure test weight.
        /// </summary>
        public DeviceSetting<double> CompensatedChamberVolume { get; }

        /// <summary>
        /// Load cell 3 coefficient (port C).
        /// </summary>
        public DeviceSetting<double> LoadCell3Coefficient { get; }

        /// <summary>
        /// If the input value is outside of the tare range (0 ± input value) when issuing a command to tare the test weight sensor, a warning will be issued.
        /// </summary>
        public DeviceSetting<double> TestWeightTareWarningThreshold { get; }

        #endregion

        #region Command Implementation

        /// <summary>
        /// Defines the received SDO messages related to <see cref="TestWeightSensorCommands"/>.
        /// </summary>
        /// <param name="args">Channel data received.</param>
        protected override void ProcessSdoReply(CanDataReceivedEventArgs args)
        {
            var data = args.Data;

            switch (data.SubIndex)
            {
                case (byte)Sdo.TestWeightSensor.CupSampleVolume:
                    // Cup volume arrives as a single-precision float even though the setting is a
                    // double, so precision is limited to about seven significant digits.
                    CompensatedChamberVolume.TrySetValue(EndianAwareBitConverter.ToSingle(data.Data, 0), true);
                    break;
                case (byte)Sdo.TestWeightSensor.LoadCell3Coefficient:
                    LoadCell3Coefficient.TrySetValue(EndianAwareBitConverter.ToSingle(data.Data, 0), true);
                    break;
                case (byte)Sdo.TestWeightSensor.TestWeightTareWarningThreshold:
                    // Reverses ToNativeTestWeight: the device reports tenths as an integer, e.g.
                    // 25 becomes 2.5, so only one decimal place survives a round trip.
                    TestWeightTareWarningThreshold.TrySetValue(EndianAwareBitConverter.ToInt32(data.Data, 0) / 10.0, true);
                    break;
                default:
                    // Any sub-index not registered above throws, so the command is neither marked
                    // handled nor completed.
                    throw new ArgumentOutOfRangeException();
            }

            // Marking handled and completing only after the value is stored means callers waiting
            // on the command see the updated setting.
            args.Handled = true;
            CompleteCommand();
        }

        #endregion

        #region IGrainGageTypeMonitor Members

        /// <summary>
        /// Allows <see cref="TestWeightSensorCommands"/> to be notified when there is a change to the grain gage type for the monitored <see cref="VCGDevice"/>.
        /// </summary>
        /// <param name="gg">VCGDevice that has its grain gage type changed.</param>
        /// <param name="e">Property changed event information.</param>
        public void OnGrainGageTypeChanged(IVCGDevice gg, DevicePropertyChangedEventArgs<GrainGageType> e)
        {
            // The cast assumes the device is a ComponentContainer and throws InvalidCastException
            // otherwise.
            var device = (ComponentContainer) Device;

            switch (e.NewValue)
            {
                // Stationary and ELWS hide both the tare margin and load cell 3.
                case GrainGageType.Stationary:
                    device.UnregisterSetting(TestWeightTareWarningThreshold);
                    device.UnregisterSetting(LoadCell3Coefficient);
                    break;
                case GrainGageType.ELWS:
                    device.UnregisterSetting(TestWeightTareWarningThreshold);
                    device.UnregisterSetting(LoadCell3Coefficient);
                    break;
                case GrainGageType.Generic:
                    device.UnregisterSetting(TestWeightTareWarningThreshold);

                    // Converts to a setting only once, because switching to Generic again would
                    // otherwise register it twice.
                    if (!device.HasSetting(LoadCell3Coefficient))
                    {
                        LoadCell3Coefficient.AsSetting(ReservedPropertyGroupings.WeightSensorGrouping);
                    }

                    LoadCell3Coefficient.Advanced = false;
                    // Replaces the unit metadata so the coefficient shows as a device coefficient
                    // instead of the registration defaults, reusing the existing query function.
                    device.OverrideMetadata(LoadCell3Coefficient.Name, new DevicePropertyValueMetadata(VCGProperties.DefaultFloatValidator, 
                        VCGProperties.DefaultFloatFormatter, LoadCell3Coefficient.QueryFunc, new DevicePropertyUnits(Unit.NegativeDeviceCoefficient, Unit.DeviceCoefficient, Unit.DeviceCoefficient)));
                    break;
                // Any other gage type restores the tare margin and leaves load cell 3 however the
                // last type left it, so an earlier Stationary or ELWS switch keeps it
                // unregistered.
                default:
                    if (!device.HasSetting(TestWeightTareWarningThreshold))
                    {
                        // The HasSetting check prevents a duplicate registration when the type
                        // changes between two types that both reach this branch.
                        device.RegisterSetting(TestWeightTareWarningThreshold, ReservedPropertyGroupings.TestWeightSensorGrouping);
                    }
                    break;
            }
        }

        #endregion
    }
}
