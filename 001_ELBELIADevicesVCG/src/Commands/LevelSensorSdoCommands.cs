/*
 * Exposes the level sensor object of an H2 grain gage as device properties: three level
 * thresholds, an overflow enable, the level trip source and a clear delay as settings, and three
 * detect tares as info and diagnostic properties. SDO replies are routed by subindex into the
 * matching property. Before the device is enabled, and whenever the gage type changes,
 * InvalidateLevelSettings strips the level registrations and re-adds those that fit the type.
 * After enabling, a trip source that is not registered as a setting is forced to the type's
 * default and stored. Dispose detaches the two device event handlers.
 */
using static ELBELIA.Devices.VCG.VCG;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.VCG.Properties;
using static ELBELIA.Devices.VCG.VCG.Sdo;
using JS.Common;
using JS.Common.Units;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace ELBELIA.Devices.VCG.Commands
{
    /// <summary>
    /// Sdo communication commands for the H2Level grain gage module property settings.
    /// </summary>
    public class LevelSensorSdoCommands : SDOCommand<IH2GrainGage, LevelSensor>, IGrainGageTypeMonitor, IDisposable
    {
        /// <summary>
        /// Enum for TripTrigger
        /// </summary>
        public enum TripTrigger
        {
            /// <summary>
            /// Disabled
            /// </summary>
            Disabled,

            /// <summary>
            /// Left
            /// </summary>
            Left,

            /// <summary>
            /// Right
            /// </summary>
            Right,

            /// <summary>
            /// Left or right
            /// </summary>
            LeftOrRight,

            /// <summary>
            /// Weight
            /// </summary>
            Weight
        }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LevelSensorSdoCommands"/> class.
        /// </summary>
        /// <param name="grainGageDevice"></param>
        public LevelSensorSdoCommands(IH2GrainGage grainGageDevice)
            : base(0x5133, 19, grainGageDevice)
        {
            // Thresholds accept 0 to 2000 and detect tares 0 to 9000; the threshold metadata is
            // shared by all three thresholds, and the tares reuse only its count units.
            var thresholdValidator = new NumericPropertyValueValidator(0, 2000);
            var detectTareValidator = new NumericPropertyValueValidator(0, 9000);
            var thresholdMetadata = new DevicePropertyValueMetadata(thresholdValidator, new DevicePropertyUnits(Unit.Count));
            // The formatter shows each TripTrigger through ConvertTripTriggerToDisplay, so adding
            // an enum member needs a matching case there or display throws.
            var tripFormatter = new EnumPickListValueFormatter<LevelSensorSdoCommands.TripTrigger>(ConvertTripTriggerToDisplay);

            // Enabling rebuilds which level properties are registered for the current gage type
            // before the module is enabled; Enabled then corrects the trip source where it is not
            // a setting. Both handlers are detached in Dispose.
            Device.Enabling += WhenDeviceIsEnabling;
            Device.Enabled += WhenDeviceIsEnabled;

            // These registrations are only the starting state; InvalidateLevelSettings removes and
            // re-adds them per gage type.
            LeftLevelThreshold = RegisterSetting<int>(LevelSensor.LeftLevelThreshold, "LeftLevelThreshold", ReservedPropertyGroupings.LevelSensorGrouping,
                    new DevicePropertyMetadata(Resource.AnalogLeftLevelThresholdPropertyDisplayName, Resource.LeftLevelThreshold_Description), thresholdMetadata);

            RightLevelThreshold = RegisterSetting<int>(LevelSensor.RightLevelThreshold, "RightLevelThreshold", ReservedPropertyGroupings.LevelSensorGrouping,
                    new DevicePropertyMetadata(Resource.AnalogRightLevelThresholdPropertyDisplayName, Resource.RightLevelThreshold_Description), thresholdMetadata);

            Right2LevelThreshold = RegisterSetting<int>(LevelSensor.Right2LevelThreshold, "Right2LevelThreshold", ReservedPropertyGroupings.LevelSensorGrouping,
                    new DevicePropertyMetadata(Resource.Right2LevelThresholdDescription, Resource.RightLevelThreshold_Description), thresholdMetadata);

            OverflowSensorEnabled = RegisterSetting<bool>(LevelSensor.CapacitiveSensorEnabled, "OverflowSensorEnabled", ReservedPropertyGroupings.LevelSensorGrouping,
                new DevicePropertyMetadata(Resource.Overflow_Sensor_Enabled_DisplayName, Resource.Enables_the_capacitive_sensor_for_use_in_overflow_detection_Description),
                new DevicePropertyValueMetadata(new YesNoBooleanFormatter(), true));

            LevelTripSource = RegisterSetting<TripTrigger>(LevelSensor.LevelTripSource, "LevelTripSource", ReservedPropertyGroupings.LevelSensorGrouping,
                new DevicePropertyMetadata(Resource.AnalogLevelTripSourcePropertyDisplayName, Resources.LevelSensorSdoCommands_LevelSensorSdoCommands_Level_Trip_source_for_H2_Twin_and_Triple_default_is_Left_or_Right__),
                new DevicePropertyValueMetadata(tripFormatter));
            LevelTripSource.Advanced = true;
            // Each tare is registered with the same info and diagnostic groupings that
            // InvalidateLevelSettings re-applies for Twin and Triple.
            LeftLevelDetectTare = RegisterProperty<int>(LevelSensor.LeftLevelDetectTare, "LeftLevelDetectTare", Resource.AnalogLeftLevelTarePropertyDisplayName, null, null, true, detectTareValidator, null, thresholdMetadata.DevicePropertyUnits)
                                  .AsInfo(ReservedPropertyGroupings.SensorInfo)
                                  .AsDiagnostic(ReservedPropertyGroupings.LevelCategory);
            RightLevelDetectTare = RegisterProperty<int>(LevelSensor.RightLevelDetectTare, "RightLevelDetectTare", Resource.AnalogRightLevelTarePropertyDisplayName, null, null, true, detectTareValidator, null, thresholdMetadata.DevicePropertyUnits)
                                   .AsInfo(ReservedPropertyGroupings.SensorInfo)
                                   .AsDiagnostic(ReservedPropertyGroupings.LevelCategory);
            Right2LevelDetectTare = RegisterProperty<int>(LevelSensor.Right2LevelDetectTare, "Right2LevelDetectTare", Resources.LevelSensorSdoCommands_LevelSensorSdoCommands_Right_2_Level_Tare, null, null, true, detectTareValidator, null, thresholdMetadata.DevicePropertyUnits)
                                    .AsInfo(ReservedPropertyGroupings.SensorInfo)
                                    .AsDiagnostic(ReservedPropertyGroupings.LevelCategory);

            // The clear delay is limited to 0 to 15000 with an increment size of 100.
            ClearDelay = RegisterSetting<int>(LevelSensor.ClearDelay, "ClearDelay", ReservedPropertyGroupings.LevelSensorGrouping,
                new DevicePropertyMetadata(Resource.AnalogLevelClearDelayPropertyDisplayName, Resource.LevelClearDelay_Description),
                new DevicePropertyValueMetadata(new NumericPropertyValueValidator(0, 15000)
                {
                    IncrementSize = 100
                }, new NumericValueFormatter()));
        }

        private void WhenDeviceIsEnabling(object sender, CancelEventArgs e)
        {
            // The type is read from the device at the moment of enabling; the cancel argument is
            // never set, so this handler never blocks enabling.
            InvalidateLevelSettings(Device.GrainGageType);
        }

        #endregion

        /// <summary>
        /// Clear Level Delay
        /// </summary>
        public DeviceProperty<int> ClearDelay { get; }

        /// <summary>
        /// Right 2 Level Detect Tare.
        /// </summary>
        public DeviceProperty<int> Right2LevelDetectTare { get; }

        /// <summary>
        /// Right Level Detect Tare.
        /// </summary>
        public DeviceProperty<int> RightLevelDetectTare { get; }

        /// <summary>
        /// Left Level Detect Tare.
        /// </summary>
        public DeviceProperty<int> LeftLevelDetectTare { get; }

        /// <summary>
        /// Level Trip Source
        /// </summary>
        public DeviceSetting<TripTrigger> LevelTripSource { get; }

        /// <summary>
        /// Overflow Sensor Enabled
        /// </summary>
        public DeviceSetting<bool> OverflowSensorEnabled { get; }

        /// <summary>
        /// Right 2 Level threshold .
        /// </summary>
        public DeviceSetting<int> Right2LevelThreshold { get; }

        /// <summary>
        /// Right Level Threshold.
        /// </summary>
        public DeviceSetting<int> RightLevelThreshold { get; }

        /// <summary>
        /// Left Level threshold.
        /// </summary>
        public DeviceSetting<int> LeftLevelThreshold { get; }

        /// <summary>
        /// ConvertTripTriggerToDisplay
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private static string ConvertTripTriggerToDisplay(TripTrigger arg)
        {
            // Any value outside the five members, for example (TripTrigger)7, throws
            // ArgumentOutOfRangeException.
            switch (arg)
            {
                case TripTrigger.Disabled:
                    return Resource.TripTriggerDisabled;
                case TripTrigger.Left:
                    return Resource.TripTriggerLeft;
                case TripTrigger.Right:
                    return Resource.TripTriggerRight;
                case TripTrigger.LeftOrRight:
                    return Resource.TripTriggerLeftOrRight;
                case TripTrigger.Weight:
                    return Resource.Weight;
                default:
                    throw new ArgumentOutOfRangeException(nameof(arg), arg, null);
            }
        }

        /// <summary>
        /// Every reply value is read as a little-endian Int32 from offset 0 of the payload, and the
        /// subindex picks the target property; for example bytes 01 00 00 00 give true for the
        /// overflow enable and Left for the trip source.
        /// </summary>
        protected override void ProcessSdoReply( CanDataReceivedEventArgs args )
        {
            var canData = args.Data;
            switch ((LevelSensor)args.Data.SubIndex)
            {
                case LevelSensor.LeftLevelThreshold:
                    LeftLevelThreshold.TrySetValue(EndianAwareBitConverter.ToInt32(canData.Data, 0, Endianness.LittleEndian));
                    break;
                case LevelSensor.RightLevelThreshold:
                    RightLevelThreshold.TrySetValue(EndianAwareBitConverter.ToInt32(canData.Data, 0, Endianness.LittleEndian));
                    break;
                case LevelSensor.Right2LevelThreshold:
                    Right2LevelThreshold.TrySetValue(EndianAwareBitConverter.ToInt32(canData.Data, 0, Endianness.LittleEndian));
                    break;
                case LevelSensor.CapacitiveSensorEnabled:
                    // Any nonzero value counts as enabled; only 0 disables.
                    OverflowSensorEnabled.TrySetValue(EndianAwareBitConverter.ToInt32(canData.Data, 0, Endianness.LittleEndian) != 0);
                    break;
                case LevelSensor.LevelTripSource:
                    // The cast does not check range, so a value of 4 becomes Weight and a value of
                    // 9 becomes an undefined TripTrigger.
                    var tripSource = (TripTrigger)EndianAwareBitConverter.ToInt32(canData.Data, 0, Endianness.LittleEndian);
                    LevelTripSource.TrySetValue(tripSource);
                    break;
                case LevelSensor.LeftLevelDetectTare:
                    LeftLevelDetectTare.TrySetValue(EndianAwareBitConverter.ToInt32(canData.Data, 0, Endianness.LittleEndian));
                    break;
                case LevelSensor.RightLevelDetectTare:
                    RightLevelDetectTare.TrySetValue(EndianAwareBitConverter.ToInt32(canData.Data, 0, Endianness.LittleEndian));
                    break;
                case LevelSensor.Right2LevelDetectTare:
                    Right2LevelDetectTare.TrySetValue(EndianAwareBitConverter.ToInt32(canData.Data, 0, Endianness.LittleEndian));
                    break;
                case LevelSensor.ClearDelay:
                    ClearDelay.TrySetValue(EndianAwareBitConverter.ToInt32(canData.Data, 0, Endianness.LittleEndian));
                    break;
                default:
                    // An unlisted subindex throws here, before the reply is marked handled or the
                    // command is completed.
                    throw new ArgumentOutOfRangeException();
            }

            args.Handled = true;
            CompleteCommand(false);
        }

        /// <summary>
        /// First removes every tare, threshold and trip source registration, then re-adds those the
        /// gage type uses. OverflowSensorEnabled and ClearDelay are never re-registered here, only
        /// removed or changed by some types.
        /// </summary>
        protected virtual void InvalidateLevelSettings(GrainGageType grainGageType)
        {
            // The cast throws InvalidCastException if the device is not a ComponentContainer.
            var thisDevice = (ComponentContainer)Device;

            thisDevice.UnregisterDiagnostic(LeftLevelDetectTare);
            thisDevice.UnregisterInfo(LeftLevelDetectTare);
            thisDevice.UnregisterDiagnostic(LeftLevelThreshold);
            thisDevice.UnregisterSetting(LeftLevelThreshold);

            thisDevice.UnregisterDiagnostic(RightLevelDetectTare);
            thisDevice.UnregisterInfo(RightLevelDetectTare);
            thisDevice.UnregisterDiagnostic(RightLevelThreshold);
            thisDevice.UnregisterSetting(RightLevelThreshold);

            thisDevice.UnregisterDiagnostic(Right2LevelDetectTare);
            thisDevice.UnregisterInfo(Right2LevelDetectTare);
            thisDevice.UnregisterDiagnostic(Right2LevelThreshold);
            thisDevice.UnregisterSetting(Right2LevelThreshold);

            thisDevice.UnregisterSetting(LevelTripSource);

            switch (grainGageType)
            {
                // Unlisted types and Classic stop after the strip, leaving only the overflow
                // enable and clear delay as they were.
                default:
                    return;
#pragma warning disable 612
                case GrainGageType.Classic:
#pragma warning restore 612
                    return;

                // Every other case below ends by jumping here, so each of them removes the
                // overflow enable.
                case GrainGageType.Single:
                case GrainGageType.Stationary:
                    thisDevice.UnregisterSetting(OverflowSensorEnabled);
                    thisDevice.UnregisterDiagnostic(OverflowSensorEnabled);
                    break;

                // Twin ends with left and right tares and thresholds plus the trip source setting,
                // then drops the overflow enable via Single.
                case GrainGageType.Twin:
                    LeftLevelDetectTare.AsDiagnostic(ReservedPropertyGroupings.LevelCategory);
                    LeftLevelDetectTare.AsInfo(ReservedPropertyGroupings.SensorInfo);
                    LeftLevelThreshold.AsSetting(ReservedPropertyGroupings.LevelSensorGrouping);

                    RightLevelDetectTare.AsDiagnostic(ReservedPropertyGroupings.LevelCategory);
                    RightLevelDetectTare.AsInfo(ReservedPropertyGroupings.SensorInfo);
                    RightLevelThreshold.AsSetting(ReservedPropertyGroupings.LevelSensorGrouping);

                    LevelTripSource.AsSetting(ReservedPropertyGroupings.LevelSensorGrouping);
                    goto case GrainGageType.Single;

                // Triple adds the right 2 tare and threshold, then falls through Twin.
                case GrainGageType.Triple:
                    Right2LevelDetectTare.AsDiagnostic(ReservedPropertyGroupings.LevelCategory);
                    Right2LevelDetectTare.AsInfo(ReservedPropertyGroupings.SensorInfo);
                    Right2LevelThreshold.AsSetting(ReservedPropertyGroupings.LevelSensorGrouping);
                    // Trace for Triple: right 2 items, then left, right and trip source in Twin,
                    // then overflow removed in Single.
                    goto case GrainGageType.Twin;

                case GrainGageType.ELWS:
                    // ELWS loses both the clear delay and the overflow enable.
                    thisDevice.UnregisterSetting(ClearDelay);
                    goto case GrainGageType.Single;

                case GrainGageType.Generic:
                    // Generic keeps the clear delay but marks it advanced, then drops the overflow
                    // enable.
                    ClearDelay.Advanced = true;
                    goto case GrainGageType.Single;
            }
        }

        /// <summary>
        /// sets the trip source to the correct default. This should be called if the grain gage type changes and the trip source 
        /// was changed from default.
        /// </summary>
        /// <returns></returns>
        private async Task SetDefaultLevelTripSource()
        {
            var grainGageType = Device.GrainGageType;
            // Disabled is only a starting value; every non-throwing case assigns the default
            // again.
            var defaultTripSource = TripTrigger.Disabled;
            switch (grainGageType)
            {
                // Defaults: LeftOrRight for Twin and Triple, Weight for Unknown, Single, Classic,
                // Stationary and ELWS, Disabled for Generic; any other type throws.
                case GrainGageType.Twin:
                case GrainGageType.Triple:
                    defaultTripSource = TripTrigger.LeftOrRight;
                    break;
                case GrainGageType.Unknown:
                case GrainGageType.Single:
#pragma warning disable 612
                case GrainGageType.Classic:
#pragma warning restore 612
                case GrainGageType.Stationary:
                case GrainGageType.ELWS:
                    defaultTripSource = TripTrigger.Weight;
                    break;
                case GrainGageType.Generic:
                    defaultTripSource = TripTrigger.Disabled;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(grainGageType), grainGageType, null);
            }

            // The value is written and stored only when it differs; for example a Single gage
            // already on Weight sends nothing, while one on Left is set to Weight and stored.
            if (LevelTripSource.Value != defaultTripSource)
            {
                LevelTripSource.SetValue(defaultTripSource);
                await LevelTripSource.StoreAsync();
            }
        }

        #region IGrainGageTypeMonitor

        /// <summary>
        /// A gage type change only reshapes the registered properties; the trip source default is
        /// applied again only on the next Enabled event, and only for a type that has no trip
        /// source setting.
        /// </summary>
        void IGrainGageTypeMonitor.OnGrainGageTypeChanged(IVCGDevice gg, DevicePropertyChangedEventArgs<GrainGageType> e)
        {
            // The reshape uses the new type carried by the event.
            InvalidateLevelSettings(e.NewValue);
        }

        /// <summary>
        /// Enabling runs InvalidateLevelSettings first, so HasSetting reflects the current type
        /// here. As an async void handler, it hands control back to the raiser at the first await,
        /// and an exception from the default or store does not reach the raiser.
        /// </summary>
        private async void WhenDeviceIsEnabled(object sender, EnabledEventArgs e)
        {
            // Where the trip source is a setting (Twin and Triple), the user's choice is kept.
            if (!((ComponentContainer)Device).HasSetting(LevelTripSource))
                await SetDefaultLevelTripSource();
        }
        #endregion IGrainGageTypeMonitor

        /// <inheritdoc />
        public void Dispose()
        {
            // Only the two event handlers are detached; registered properties stay on the device.
            Device.Enabling -= WhenDeviceIsEnabling;
            Device.Enabled -= WhenDeviceIsEnabled;
        }
    }
}
