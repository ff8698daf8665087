/*
 * Exposes a VCG device's weight sensor SDO values as typed device properties and settings. It
 * decodes the device's SDO replies into those properties and changes which ones the device shows
 * when its grain gage type changes. The constructor registers each value under its SDO sub-index
 * with a validator, formatter, units and default, and files it as info, setting or diagnostic.
 * Reads go out through Read, and the reply later reaches ProcessSdoReply, which converts the
 * big-endian payload for that sub-index into the matching property and completes the command.
 * OnGrainGageTypeChanged strips the gage-specific registrations and then re-adds the set for the
 * new type, replacing some validators along the way.
 */
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.VCG.DeviceProperties;
using ELBELIA.Devices.VCG.Properties;
using JS.Common;
using JS.Common.Units;
using System.Linq;

namespace ELBELIA.Devices.VCG.Commands
{
    /// <summary>
    /// Commands and results for VCG Combine weight sensor SDOs.
    /// </summary>
    public class WeightSensorSdoCommands : SDOCommand<IVCGDevice, VCG.Sdo.WeightSensor>, IGrainGageTypeMonitor
    {
        /// <summary>
        /// Constructor for <see cref="WeightSensorSdoCommands" />.
        /// </summary>
        /// <param name="grainGageDevice">The vcg device this belongs to.</param>
        public WeightSensorSdoCommands(IVCGDevice grainGageDevice)
            : base(20784, 5, grainGageDevice)
        {
            // Registered with RegisterProperty rather than RegisterSetting, with
            // RetrieveMinimumWeightThreshold passed as its retriever. It is stored as a double,
            // but ProcessSdoReply decodes it from a big-endian Int32, so it always holds a whole
            // number. A write to ChamberHeadRoom or FullBucketWeight triggers a re-read of it.
            MinimumWeightThreshold = RegisterProperty<double>(VCG.Sdo.WeightSensor.MinWeightThreshold, nameof(MinimumWeightThreshold), Resource.MinimumWeightThreshold, Resource.MinimumWeightThreshold_Description, RetrieveMinimumWeightThreshold, advanced: false, validator: GrainGageDataUnits.WeightDataSourceValidator, formatter: GrainGageDataUnits.WeightDataSourceFormatter, units: GrainGageDataUnits.WeightDataSourceUnits, defaultValue: 900)
                .AsInfo(ReservedPropertyGroupings.ChamberInfoGrouping);

            // Typed as double with int as a second type argument, matching ProcessSdoReply, which
            // decodes an Int32 payload and stores it as a double. The positional null and true sit
            // where the other registrations pass a grouping and the advanced flag.
            FullChamberWeight = RegisterSetting<double, int>(VCG.Sdo.WeightSensor.FullChamberWeight, nameof(FullChamberWeight), Resource.FullChamberWeightProperty, Resource.FullChamberWeightDescription, null, true, GrainGageDataUnits.WeightDataSourceValidator, GrainGageDataUnits.WeightDataSourceFormatter, GrainGageDataUnits.WeightDataSourceUnits, defaultValue: 1770)
                .AsInfo(ReservedPropertyGroupings.ChamberInfoGrouping);

            // The validator accepts 1 through 4 load cells. The value is decoded from an Int32
            // reply and is only re-added as a setting when the gage type is Generic.
            LoadCellCount = RegisterSetting(VCG.Sdo.WeightSensor.LoadCellCount, nameof(LoadCellCount), Resource.AnalogLoadCellCountPropertyDisplayName, Resources.WeightSensorSdoCommands_WeightSensorSdoCommands_Number_of_loadcells_included_in_the_weight_total,
                ReservedPropertyGroupings.WeightSensorGrouping, advanced: true, validator: new NumericPropertyValueValidator(1, 4), formatter: new NumericValueFormatter(), defaultValue: 0)
                    .AsInfo(ReservedPropertyGroupings.SensorInfo);

            // Milliseconds with a range of 800 to 2500 and IncrementSize 100. The Generic gage
            // type later replaces this validator with one that raises the upper bound to 6000.
            WeighTime = RegisterSetting(VCG.Sdo.WeightSensor.WeighTime, nameof(WeighTime), Resource.WeighTime,
                Resource.WeighTime_Description, ReservedPropertyGroupings.WeightSensorGrouping,
                validator: new NumericPropertyValueValidator(800, 2500)
                {
                    IncrementSize = 100
                }, formatter: new NumericValueFormatter(), units: new DevicePropertyUnits(Unit.Milliseconds), defaultValue: 1000);

            // The device sends this flag as an Int32; in ProcessSdoReply a raw 0 or any negative
            // value becomes false, and 1, 2 or higher becomes true.
            SlopeAndMotionCompensationEnabled = RegisterSetting(VCG.Sdo.WeightSensor.SlopeAndMotionEnabled, nameof(SlopeAndMotionCompensationEnabled), Resource.AnalogSlopeAndMotionCompensationPropertyDisplayName, Resource.SlopeAndMotionCompensationEnabled_Description,
                ReservedPropertyGroupings.WeightSensorGrouping, formatter: new EnableDisableBooleanFormatter(), defaultValue: true);

            // Load cell coefficients arrive as big-endian 32-bit floats and are widened to double.
            // All three share the VCGProperties default float validator and formatter.
            LoadCell1Coefficient = RegisterSetting<double>(VCG.Sdo.WeightSensor.LoadCell1Coefficient, nameof(LoadCell1Coefficient), Resource.AnalogLoadCell1CoefficientPropertyDisplayName, Resources.WeightSensorSdoCommands_WeightSensorSdoCommands_LoadCell1Coefficient,
                ReservedPropertyGroupings.WeightSensorGrouping, validator: VCGProperties.DefaultFloatValidator, formatter: VCGProperties.DefaultFloatFormatter)
                .AsInfo(ReservedPropertyGroupings.SensorInfo);

            LoadCell2Coefficient = RegisterSetting<double>(VCG.Sdo.WeightSensor.LoadCell2Coefficient, nameof(LoadCell2Coefficient), Resource.AnalogLoadCell2CoefficientPropertyDisplayName, Resources.WeightSensorSdoCommands_WeightSensorSdoCommands_LoadCell2Coefficient,
                ReservedPropertyGroupings.WeightSensorGrouping, validator: VCGProperties.DefaultFloatValidator, formatter: VCGProperties.DefaultFloatFormatter)
                .AsInfo(ReservedPropertyGroupings.SensorInfo);

            // Unlike coefficients 1 and 2, this one gets no AsInfo here; it is added to sensor
            // info only when the gage type becomes Generic.
            LoadCell4Coefficient = RegisterSetting<double>(VCG.Sdo.WeightSensor.LoadCell4Coefficient, nameof(LoadCell4Coefficient), Resource.AnalogLoadCell4CoefficientPropertyDisplayName, Resources.WeightSensorSdoCommands_WeightSensorSdoCommands_LoadCell3Coefficient,
                ReservedPropertyGroupings.WeightSensorGrouping, validator: VCGProperties.DefaultFloatValidator, formatter: VCGProperties.DefaultFloatFormatter);

            // Uses a DecimalPropertyValueValidator over 0 to 32767, with 3 as its third argument,
            // and a default of 227. ProcessSdoReply decodes the reply as an Int32.
            WeightTareWarningThreshold = RegisterSetting<double, int>(VCG.Sdo.WeightSensor.WeightTareWarningThreshold, nameof(WeightTareWarningThreshold), Resource.AnalogWeightTareWarningPropertyDisplayName, Resource.WeightTareWarningThreshold_Description,
                ReservedPropertyGroupings.WeightSensorGrouping, false, validator: new DecimalPropertyValueValidator(0, 32767, 3), formatter: VCGProperties.DefaultFloatFormatter, units: GrainGageDataUnits.WeightDataSourceUnits, defaultValue: 227);

            // Placed in VCGPropertyGroups.SystemSettings rather than the weight sensor grouping.
            // The range is 1 to 20 Hz with a default of 20, and the setting is unregistered when
            // the gage type is Generic.
            RealTimeStreamingRate = RegisterSetting(VCG.Sdo.WeightSensor.RealTimeStreamingRate, nameof(RealTimeStreamingRate), Resource.RegisterProperties_Real_Time_Streaming_Rate_DisplayName, Resource.The_rate_at_which_real_time_weight_readings_are_made_during_harvest_Description,
                                                    VCGPropertyGroups.SystemSettings, advanced: true, validator: new NumericPropertyValueValidator(1, 20), units: new DevicePropertyUnits(Unit.Hertz), defaultValue: 20);

            // This starting range of 1000 to 30000 ms is replaced by OverrideEvecautionDelay on
            // every EvacuationDelay reply and on each gage type change, and again by the ELWS and
            // Generic cases.
            EvacuationDelay = RegisterSetting(VCG.Sdo.WeightSensor.EvacuationDelay, nameof(EvacuationDelay), Resource.H2Device_EvacuationTime, Resource.Evacuation_Time_Description,
                ReservedPropertyGroupings.WeightSensorGrouping, validator: new NumericPropertyValueValidator(1000, 30000)
                {
                   IncrementSize = 100
                }, units: VCGProperties.Milliseconds, defaultValue: 3000);

            // The display name is the shared QTare resource with " PW" appended, and the same name
            // is reused for QTareTW with " TW". The raw Int32 is divided by 10000.0, so a raw
            // 12345 is stored as 1.2345.
            QTarePW = this.RegisterProperty<double>(VCG.Sdo.WeightSensor.QTare, nameof(QTarePW), Resource.AnalogQTarePropertyDescription + " PW",
                                                        advanced: true, formatter: VCGProperties.DefaultFloatFormatter)
                                             .AsInfo(ReservedPropertyGroupings.SensorInfo)
                                             .AsDiagnostic(ReservedPropertyGroupings.WeightCategory);

            // Same scaling as QTarePW but filed under the test weight diagnostic category. It is
            // re-added as a diagnostic only in the default gage type case.
            QTareTW = this.RegisterProperty<double>(VCG.Sdo.WeightSensor.QTareTW, nameof(QTareTW), Resource.AnalogQTarePropertyDescription + " TW",
                                                        advanced: true, formatter: VCGProperties.DefaultFloatFormatter)
                                             .AsInfo(ReservedPropertyGroupings.SensorInfo)
                                             .AsDiagnostic(ReservedPropertyGroupings.TestWeightCategory);

            // The same resource serves as both display name and description. The value is decoded
            // as a big-endian float.
            SlopeAndMotion1GValue = RegisterSetting<double>(VCG.Sdo.WeightSensor.SlopeAndMotion1GValue, nameof(SlopeAndMotion1GValue), Resource.AnalogSlopeAndMotion1GVoltagePropertyDescription, Resource.AnalogSlopeAndMotion1GVoltagePropertyDescription,
                ReservedPropertyGroupings.WeightSensorGrouping, formatter: VCGProperties.DefaultFloatFormatter, units: new DevicePropertyUnits(Unit.Millivolts, Unit.Volts, Unit.Volts), advanced: true)
                                                .AsDiagnostic(ReservedPropertyGroupings.WeightCategory)
                                                .AsInfo(ReservedPropertyGroupings.SensorInfo);

            // This AsInfo call passes this.Device along with the grouping, unlike the other AsInfo
            // calls here. The value is decoded from a big-endian float.
            WeightTare = RegisterProperty<double>(VCG.Sdo.WeightSensor.WeightTare, nameof(WeightTare), Resource.AnalogWeightTarePropertyDescription, null, null,
                                         advanced: true, validator: GrainGageDataUnits.WeightDataSourceValidator, formatter: GrainGageDataUnits.WeightDataSourceFormatter, units: GrainGageDataUnits.WeightDataSourceUnits)
                                  .AsInfo(this.Device, ReservedPropertyGroupings.SensorInfo)
                                  .AsDiagnostic(ReservedPropertyGroupings.WeightCategory);

            // Percentage from 0 to 100 with IncrementSize 5 and a default of 25. A completed write
            // to it makes CompleteSdoWriteCommand re-read MinWeightThreshold.
            ChamberHeadRoom = RegisterSetting(VCG.Sdo.WeightSensor.ChamberHeadRoom, nameof(ChamberHeadRoom), Resource.ChamberHeadRoom, Resource.ChamberHeadRoomDescription,
                ReservedPropertyGroupings.WeightSensorGrouping, validator: new NumericPropertyValueValidator(0, 100)
                {
                    IncrementSize = 5
                }, units: VCGProperties.Percent, defaultValue: 25);

            // Registered with RetrieveTripWeightThreshold as its retriever and a decimal validator
            // over 0 to 45000. A negative raw reply raises a device warning in ProcessSdoReply,
            // and a TripCapacity write triggers a re-read.
            WeightTripThreshold = RegisterProperty<double>(VCG.Sdo.WeightSensor.WeightTripThreshold, nameof(WeightTripThreshold), Resources.WeightSensorSdoCommands_WeightSensorSdoCommands_Trip_Weight_Threshold, null, RetrieveTripWeightThreshold, advanced: false,
                                                 validator: new DecimalPropertyValueValidator(0, 45000, 2), formatter: new DecimalValueFormatter(4, 2), units: GrainGageDataUnits.WeightDataSourceUnits)
                                                 .AsInfo(ReservedPropertyGroupings.ChamberInfoGrouping)
                                                 .AsDiagnostic(ReservedPropertyGroupings.LevelCategory);

            // No grouping argument is passed, unlike the neighbouring settings. The range is 0 to
            // 1500 ms with IncrementSize 100 and a default of 0.
            ImpactDelay = RegisterSetting(VCG.Sdo.WeightSensor.ImpactDelay, nameof(ImpactDelay), Resource.Impact_Delay_DisplayName, Resource.The_time_after_the_isolation_gate_opens_before_a_weight_trip_is_allowed_to_occur_Discription,
                validator: new NumericPropertyValueValidator(0, 1500)
                {
                    IncrementSize = 100
                }, units: VCGProperties.Milliseconds, defaultValue: 0);

            // Default 9000 in the weight data source units. A completed write to it re-reads
            // MinWeightThreshold, and the Generic gage type removes it from info.
            FullBucketWeight = RegisterSetting<double, int>(VCG.Sdo.WeightSensor.FullBucketWeight, nameof(FullBucketWeight), Resource.FullBucketWeightProperty, Resource.FullBucketWeightDescription, null, true, GrainGageDataUnits.WeightDataSourceValidator, GrainGageDataUnits.WeightDataSourceFormatter, GrainGageDataUnits.WeightDataSourceUnits, defaultValue: 9000)
                .AsInfo(ReservedPropertyGroupings.ChamberInfoGrouping);

            // Percentage from 10 to 150 with IncrementSize 10 and a default of 25. A completed
            // write to it re-reads WeightTripThreshold.
            TripCapacity = RegisterSetting(VCG.Sdo.WeightSensor.TripCapacity, nameof(TripCapacity), Resource.TripCapacity, Resource.TripCapacityDescription,
                ReservedPropertyGroupings.WeightSensorGrouping, validator: new NumericPropertyValueValidator(10, 150)
                {
                    IncrementSize = 10
                }, units: VCGProperties.Percent, defaultValue: 25)
                .AsInfo(ReservedPropertyGroupings.ChamberInfoGrouping);
        }


        /// <summary>
        /// Gets the minimum weight threshold before a trip can occur.
        /// </summary>
        public DeviceProperty<double> MinimumWeightThreshold { get; }

        /// <summary>
        /// Gets the full chamber plot weight threshold.
        /// </summary>
        public DeviceSetting<double> FullChamberWeight { get; }

        /// <summary>
        /// Gets the number of load cells installed.
        /// </summary>
        public DeviceProperty<int> LoadCellCount { get; }

        /// <summary>
        /// Gets the number of milliseconds between trip and chamber weighing.
        /// </summary>
        public DeviceSetting<int> WeighTime { get; }

        /// <summary>
        /// Gets if slope and motion compensation is enabled.
        /// </summary>
        public DeviceSetting<bool> SlopeAndMotionCompensationEnabled { get; }

        /// <summary>
        /// Gets the LoadCell1 coefficient.
        /// </summary>
        public DeviceSetting<double> LoadCell1Coefficient { get; }

        /// <summary>
        /// Gets the LoadCell2 coefficient.
        /// </summary>
        public DeviceSetting<double> LoadCell2Coefficient { get; }

        /// <summary>
        /// Gets the LoadCell4 coefficient.
        /// </summary>
        /// <remarks>Commands can't have the same SDO sub index so for load cell 3 we dodged it due to load cell 4 being taken.</remarks>
        public DeviceSetting<double> LoadCell4Coefficient { get; }

        /// <summary>
        /// Gets the weight tare warning threshold percentage.
        /// </summary>
        public DeviceSetting<double> WeightTareWarningThreshold { get; }

        /// <summary>
        /// Gets the real time weighing rate during harvest in Hertz.
        /// </summary>
        public DeviceSetting<int> RealTimeStreamingRate { get; }

        /// <summary>
        /// Gets the evacuation time in milliseconds before the next trip cycle starts.
        /// </summary>
        public DeviceSetting<int> EvacuationDelay { get; }

        /// <summary>
        /// Gets the PW tare back calculation weight.
        /// </summary>
        public DeviceProperty<double> QTarePW { get; }

        /// <summary>
        /// Gets the slope and motion back calculation factor.
        /// </summary>
        public DeviceSetting<double> SlopeAndMotion1GValue { get; }

        /// <summary>
        /// Gets the weight tare.
        /// </summary>
        public DeviceProperty<double> WeightTare { get; }

        /// <summary>
        /// Gets the percentage full for which to stop loading a chamber.
        /// </summary>
        public DeviceSetting<int> ChamberHeadRoom { get; }

        /// <summary>
        /// Gets the threshold weight below which a trip cannot occur.
        /// </summary>
        public DeviceProperty<double> WeightTripThreshold { get; }

        /// <summary>
        /// Gets the time after isolation for which a trip will not occur in milliseconds.
        /// </summary>
        public DeviceSetting<int> ImpactDelay { get; }

        /// <summary>
        /// Gets the full probe bucket weight threshold.
        /// </summary>
        public DeviceSetting<double> FullBucketWeight { get; }

        /// <summary>
        /// Gets the percentage full for which to stop loading the probe bucket.
        /// </summary>
        public DeviceSetting<int> TripCapacity { get; }

        /// <summary>
        /// Gets the TW tare back calculation weight.
        /// </summary>
        public DeviceProperty<double> QTareTW { get; }

        /// <summary>
        /// Retrieves minimum weight threshold
        /// </summary>
        /// <returns>Device Command</returns>
        public IDeviceCommandResult RetrieveMinimumWeightThreshold()
        {
            // Only issues the read for this sub-index. The MinimumWeightThreshold property changes
            // later, when ProcessSdoReply decodes the reply.
            return Read(VCG.Sdo.WeightSensor.MinWeightThreshold);
        }

        /// <summary>
        /// Retrieves the trip weight threshold
        /// </summary>
        /// <returns>Device Command</returns>
        public IDeviceCommandResult RetrieveTripWeightThreshold()
        {
            // Same pattern as RetrieveMinimumWeightThreshold. CompleteSdoWriteCommand sends this
            // read directly after a TripCapacity write.
            return Read(VCG.Sdo.WeightSensor.WeightTripThreshold);
        }

        /// <inheritdoc />
        protected override void ProcessSdoReply(CanDataReceivedEventArgs args)
        {
            // args.Data carries the sub-index and the payload bytes. Every case below decodes from
            // offset 0 in big-endian order.
            var data = args.Data;

            // The sub-index picks the target property. Integer sub-indexes go through ToInt32 and
            // floating-point ones through ToSingle, even when the property is a double.
            switch ((VCG.Sdo.WeightSensor)data.SubIndex)
            {
                case VCG.Sdo.WeightSensor.MinWeightThreshold:
                    MinimumWeightThreshold.TrySetValue(EndianAwareBitConverter.ToInt32(data.Data, 0, Endianness.BigEndian), updateCanProtocol: false);
                    break;
                case VCG.Sdo.WeightSensor.FullChamberWeight:
                    FullChamberWeight.TrySetValue(EndianAwareBitConverter.ToInt32(data.Data, 0, Endianness.BigEndian), updateCanProtocol: false);
                    break;
                case VCG.Sdo.WeightSensor.LoadCellCount:
                    LoadCellCount.TrySetValue(EndianAwareBitConverter.ToInt32(data.Data, 0, Endianness.BigEndian), updateCanProtocol: false);
                    break;
                case VCG.Sdo.WeightSensor.WeighTime:
                    WeighTime.TrySetValue(EndianAwareBitConverter.ToInt32(data.Data, 0, Endianness.BigEndian), updateCanProtocol: false);
                    break;
                case VCG.Sdo.WeightSensor.SlopeAndMotionEnabled:
                    // Example: a raw 1 stores true and a raw 0 stores false, since the test is
                    // greater than or equal to 1.
                    SlopeAndMotionCompensationEnabled.TrySetValue(EndianAwareBitConverter.ToInt32(data.Data, 0, Endianness.BigEndian) >= 1, updateCanProtocol: false);
                    break;
                case VCG.Sdo.WeightSensor.LoadCell1Coefficient:
                    LoadCell1Coefficient.TrySetValue(EndianAwareBitConverter.ToSingle(data.Data, 0, Endianness.BigEndian), updateCanProtocol: false);
                    break;
                case VCG.Sdo.WeightSensor.LoadCell2Coefficient:
                    LoadCell2Coefficient.TrySetValue(EndianAwareBitConverter.ToSingle(data.Data, 0, Endianness.BigEndian), updateCanProtocol: false);
                    break;
                case VCG.Sdo.WeightSensor.LoadCell4Coefficient:
                    LoadCell4Coefficient.TrySetValue(EndianAwareBitConverter.ToSingle(data.Data, 0, Endianness.BigEndian), updateCanProtocol: false);
                    break;
                case VCG.Sdo.WeightSensor.WeightTareWarningThreshold:
                    WeightTareWarningThreshold.TrySetValue(EndianAwareBitConverter.ToInt32(data.Data, 0, Endianness.BigEndian), updateCanProtocol: false);
                    break;
                case VCG.Sdo.WeightSensor.RealTimeStreamingRate:
                    RealTimeStreamingRate.TrySetValue(EndianAwareBitConverter.ToInt32(data.Data, 0, Endianness.BigEndian), updateCanProtocol: false);
                    break;
                case VCG.Sdo.WeightSensor.EvacuationDelay:
                    // Resets the EvacuationDelay validator from the current developer mode before
                    // TrySetValue runs. This also replaces any range an earlier ELWS or Generic
                    // gage type change had set.
                    OverrideEvecautionDelay();
                    EvacuationDelay.TrySetValue(EndianAwareBitConverter.ToInt32(data.Data, 0, Endianness.BigEndian), updateCanProtocol: false);
                    break;
                case VCG.Sdo.WeightSensor.QTare:
                    // Fixed-point scaling by 10000.0; for example, a raw -5000 becomes -0.5.
                    QTarePW.TrySetValue(EndianAwareBitConverter.ToInt32(data.Data, 0, Endianness.BigEndian) / 10000.0, updateCanProtocol: false);
                    break;
                case VCG.Sdo.WeightSensor.SlopeAndMotion1GValue:
                    SlopeAndMotion1GValue.TrySetValue(EndianAwareBitConverter.ToSingle(data.Data, 0, Endianness.BigEndian), updateCanProtocol: false);
                    break;
                case VCG.Sdo.WeightSensor.WeightTare:
                    WeightTare.TrySetValue(EndianAwareBitConverter.ToSingle(data.Data, 0, Endianness.BigEndian), updateCanProtocol: false);
                    break;
                case VCG.Sdo.WeightSensor.ChamberHeadRoom:
                    ChamberHeadRoom.TrySetValue(EndianAwareBitConverter.ToInt32(data.Data, 0, Endianness.BigEndian), updateCanProtocol: false);
                    break;
                case VCG.Sdo.WeightSensor.WeightTripThreshold:
                    var threshold = EndianAwareBitConverter.ToInt32(data.Data, 0, Endianness.BigEndian);

                    // A negative threshold raises a warning through the device, but the value is
                    // still stored on the next line.
                    if (threshold < 0)
                    {
                        this.Device.NotifyWarningOccurred(new WarningEventArgs(Resources.WeightSensorSdoCommands_ProcessSdoReply_Invalid_trip_weight_threshold__Calibration_required_or_trip_point_percentage_is_invalid_));
                    }

                    WeightTripThreshold.TrySetValue(threshold, updateCanProtocol: false);
                    break;
                case VCG.Sdo.WeightSensor.ImpactDelay:
                    ImpactDelay.TrySetValue(EndianAwareBitConverter.ToInt32(data.Data, 0, Endianness.BigEndian), updateCanProtocol: false);
                    break;
                case VCG.Sdo.WeightSensor.FullBucketWeight:
                    FullBucketWeight.TrySetValue(EndianAwareBitConverter.ToInt32(data.Data, 0, Endianness.BigEndian), updateCanProtocol: false);
                    break;
                case VCG.Sdo.WeightSensor.TripCapacity:
                    TripCapacity.TrySetValue(EndianAwareBitConverter.ToInt32(data.Data, 0, Endianness.BigEndian), updateCanProtocol: false);
                    break;
                case VCG.Sdo.WeightSensor.QTareTW:
                    QTareTW.TrySetValue(EndianAwareBitConverter.ToInt32(data.Data, 0, Endianness.BigEndian) / 10000.0, updateCanProtocol: false);
                    break;
                // Sub-indexes without a case are logged, and the method returns early.
                // args.Handled stays unset and CompleteCommand is not called for this reply.
                default:
                    this.Logger.Error($"Received invalid or unsupported weight sensor SDO sub index {data.SubIndex}");
                    return;
            }

            // Reached only after a recognised sub-index has been decoded. The reply is marked
            // handled and the pending command is completed.
            args.Handled = true;
            this.CompleteCommand();
        }

        /// <inheritdoc />
        protected override void CompleteSdoWriteCommand(CanDataReceivedEventArgs args)
        {
            // The base completion runs for every write reply first. The follow-up reads below
            // apply only to replies whose universal command id matches the one passed to this
            // class's base constructor.
            base.CompleteSdoWriteCommand(args);

            if (args.Data.GetUniversalCommandId() != 20784)
            {
                return;
            }

            // The default label comes first here, but a C# switch still reaches it only for
            // sub-indexes that match no other case, so writes to any other value need no re-read.
            switch ((VCG.Sdo.WeightSensor)args.Data.SubIndex)
            {
                default:
                    return;
                // A change in trip capacity refreshes the trip weight threshold held by this
                // class. The new value arrives through ProcessSdoReply.
                case VCG.Sdo.WeightSensor.TripCapacity:
                    this.Read(VCG.Sdo.WeightSensor.WeightTripThreshold);
                    break;
                // Either of these writes refreshes the minimum weight threshold through a separate
                // read.
                case VCG.Sdo.WeightSensor.ChamberHeadRoom:
                case VCG.Sdo.WeightSensor.FullBucketWeight:
                    this.Read(VCG.Sdo.WeightSensor.MinWeightThreshold);
                    break;
            }
        }

        /// <summary>
        /// Removes all grain gage only settings.
        /// </summary>
        protected void ResetGrainGageSettings()
        {
            // The direct cast throws InvalidCastException if the device is not a
            // ComponentContainer. This method only removes registrations; putting any back is left
            // to OnGrainGageTypeChanged.
            var container = (ComponentContainer)Device;
            container.UnregisterInfo(FullChamberWeight, ReservedPropertyGroupings.ChamberInfoGrouping);
            container.UnregisterInfo(MinimumWeightThreshold, ReservedPropertyGroupings.ChamberInfoGrouping);
            container.UnregisterSetting(ChamberHeadRoom);
            container.UnregisterSetting(SlopeAndMotionCompensationEnabled);
            container.UnregisterSetting(TripCapacity);
            container.UnregisterDiagnostic(WeightTripThreshold);
            container.UnregisterDiagnostic(QTareTW);
            container.UnregisterDiagnostic(QTarePW);
            container.UnregisterDiagnostic(SlopeAndMotion1GValue);
            container.UnregisterSetting(LoadCell4Coefficient);
            container.UnregisterInfo(LoadCell4Coefficient);
            container.UnregisterSetting(LoadCell4Coefficient);
            container.UnregisterSetting(LoadCellCount);
        }

        /// <inheritdoc />
        public void OnGrainGageTypeChanged(IVCGDevice gg, DevicePropertyChangedEventArgs<GrainGageType> e)
        {
            // Needs the same ComponentContainer cast as ResetGrainGageSettings for the
            // type-specific removals below.
            var container = (ComponentContainer)Device;
            // Order matters here: stripping first gives every gage type the same reduced starting
            // set, and the evacuation validator is then set from developer mode. The ELWS and
            // Generic cases then overwrite that validator.
            ResetGrainGageSettings();
            OverrideGrainGageSettings();

            // Stationary re-adds nothing and keeps the reduced set. Any value not listed falls to
            // the default case, which restores the chamber, trip and tare registrations.
            switch (e.NewValue)
            {
                case GrainGageType.ELWS:
                    SlopeAndMotionCompensationEnabled.AsSetting(ReservedPropertyGroupings.WeightSensorGrouping);
                    QTarePW.AsDiagnostic(ReservedPropertyGroupings.WeightCategory);
                    SlopeAndMotion1GValue.AsDiagnostic(ReservedPropertyGroupings.WeightCategory);
                    container.UnregisterDiagnostic(QTareTW);
                    container.UnregisterInfo(WeightTripThreshold);
                    // ELWS narrows the evacuation range to 1000 to 15000 ms whatever the developer
                    // mode. The next EvacuationDelay reply runs OverrideEvecautionDelay and
                    // replaces it.
                    EvacuationDelay.Validator = new NumericPropertyValueValidator(1000, 15000)
                    {
                        IncrementSize = 100
                    };
                    break;
                case GrainGageType.Generic:
                    QTarePW.AsDiagnostic(ReservedPropertyGroupings.WeightCategory);
                    // Advanced is set on the object AsSetting returns, so slope and motion
                    // compensation is re-added but marked advanced for Generic.
                    SlopeAndMotionCompensationEnabled.AsSetting(ReservedPropertyGroupings.WeightSensorGrouping).Advanced = true;
                    SlopeAndMotion1GValue.AsDiagnostic(ReservedPropertyGroupings.WeightCategory);
                    LoadCellCount.AsSetting(ReservedPropertyGroupings.WeightSensorGrouping);
                    // Load cell 4 is re-added both as a setting and as sensor info, since the
                    // reset removed it from both.
                    LoadCell4Coefficient.AsSetting(ReservedPropertyGroupings.WeightSensorGrouping).AsInfo(ReservedPropertyGroupings.SensorInfo);
                    container.UnregisterInfo(FullBucketWeight);
                    container.UnregisterInfo(WeightTripThreshold);
                    container.UnregisterInfo(TripCapacity);
                    // Generic allows an evacuation delay from 0 up to 30000 ms in steps of 100.
                    EvacuationDelay.Validator = new NumericPropertyValueValidator(0, 30000)
                    {
                        IncrementSize = 100
                    };
                    container.UnregisterSetting(RealTimeStreamingRate);
                    // Generic raises the weigh time ceiling from 2500 to 6000 ms and keeps the
                    // lower bound at 800.
                    WeighTime.Validator = new NumericPropertyValueValidator(800, 6000)
                    {
                        IncrementSize = 100
                    };

                   // Finds the first info category whose name matches the chamber info grouping
                   // and flattens its groups into properties. If the category or its groups are
                   // missing, the null-conditional and ?? yield an empty sequence, and the loop
                   // does nothing.
                   var groups =  container.Info.FirstOrDefault(p => p.CategoryName == ReservedPropertyGroupings.ChamberInfoGrouping.CategoryName)?.PropertyGroups?.
                        SelectMany(g => g.Properties) ??
                        Enumerable.Empty<IDeviceProperty>();
                    foreach (var property in groups)
                    {
                        // Every property found in the chamber info category is removed from that
                        // grouping. For Generic the chamber info section therefore ends up with
                        // none of its properties.
                        container.UnregisterInfo(property, ReservedPropertyGroupings.ChamberInfoGrouping);
                    }

                    break;
                case GrainGageType.Stationary:
                    break;
                default:
                    // Restores the full set removed by ResetGrainGageSettings, except the load
                    // cell count and load cell 4 coefficient, which only Generic re-adds.
                    MinimumWeightThreshold.AsInfo(ReservedPropertyGroupings.ChamberInfoGrouping);
                    FullChamberWeight.AsInfo(ReservedPropertyGroupings.ChamberInfoGrouping);
                    ChamberHeadRoom.AsSetting(ReservedPropertyGroupings.WeightSensorGrouping);
                    SlopeAndMotionCompensationEnabled.AsSetting(ReservedPropertyGroupings.WeightSensorGrouping);
                    TripCapacity.AsSetting(ReservedPropertyGroupings.WeightSensorGrouping);
                    QTarePW.AsDiagnostic(ReservedPropertyGroupings.WeightCategory);
                    SlopeAndMotion1GValue.AsDiagnostic(ReservedPropertyGroupings.WeightCategory);
                    QTareTW.AsDiagnostic(ReservedPropertyGroupings.TestWeightCategory);
                    break;
            }
        }

        private void OverrideGrainGageSettings()
        {
            // Currently the only override applied after a reset is the evacuation delay range.
            OverrideEvecautionDelay();
        }

        private void OverrideEvecautionDelay()
        {
            // Developer mode lowers the minimum evacuation delay from 1000 to 100 ms. Both
            // branches keep the 30000 ms maximum and IncrementSize 100.
            if (Device.IsDeveloperModeActive)
            {
                EvacuationDelay.Validator = new NumericPropertyValueValidator(100, 30000)
                {
                    IncrementSize = 100
                };
            }
            else
            {
                EvacuationDelay.Validator = new NumericPropertyValueValidator(1000, 30000)
                {
                    IncrementSize = 100
                };
            }
        }
    }
}
