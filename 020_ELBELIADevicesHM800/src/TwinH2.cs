/*
 * Sets up a two-observer H2 device whose left and right hopper actuators sit on the second
 * actuator module. SetupH2Device runs the base setup, sets the analog module's grain gage system
 * and reads the assembly's informational version for Version. It then names the actuators, exposes
 * them to the flushing scripts as "left" and "right", narrows their timing ranges, hides
 * weight-related settings and watches the DSP module for streaming rate changes. Collection is
 * allowed only in OnePlusOne and SemiCont modes.
 */
using System;
using System.Linq;
using System.Reflection;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Commands.CAN;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.HM800.Modules.Actuators;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.Scripting;
using JS.Common.Units;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Used for HM800 systems which do not have HM5003 dsp / weight modules
    /// </summary>
    public class TwinH2 : H2LegacyDevice
    {
        private const string DeviceName = "Twin H2";

        /// <summary>
        /// Two plot collector devices (TA needs one entry for each pair of BDS / EMS hopper doors)
        /// </summary>
        private const int ObserversCount = 2;

        /// <summary>
        /// Filled by SetupH2Device; Version returns null until that has run.
        /// </summary>
        private string _version;

        public TwinH2(IDeviceLogger logger)
            : this(
                new DeviceScriptRunner("Twin H2"),
                new CanH2ModuleBuilder(new CanCommunication(logger), logger),
                logger)
        {
        }

        public TwinH2(DeviceScriptRunner scriptRunner, HM800ModuleBuilder moduleBuilder, IDeviceLogger logger)
            : base(scriptRunner, moduleBuilder, logger)
        {
            // Real-time data is off by default for this device.
            IsRealTimeDataRequested = false;
        }

        /// <summary>
        /// Name of this HM800 device
        /// </summary>
        public override string Name
        {
            get { return DeviceName; }
        }

        /// <summary>
        /// Forces the number of observers on this device
        /// </summary>
        public override int TotalObservers
        {
            get { return ObserversCount; }
        }

        public override string Version
        {
            get { return _version; }
        }

        /// <summary>
        /// Every mode other than OnePlusOne and SemiCont returns false.
        /// </summary>
        public override bool CanCollectInMode(CollectionMode collectionMode)
        {
            return collectionMode == CollectionMode.OnePlusOne || collectionMode == CollectionMode.SemiCont;
        }

        /// <summary>
        /// Performs the setup for usage of a Twin H2 device
        /// </summary>
        public override void SetupH2Device()
        {
            base.SetupH2Device();

            AnalogModule.GrainGageSystem = GrainGageSystem.TwinH2;

            // Takes the first AssemblyInformationalVersionAttribute on the executing assembly;
            // First throws if the assembly carries none.
            _version = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false).Cast<AssemblyInformationalVersionAttribute>().First().InformationalVersion;

            // The second actuator module is required before its actuators are named and configured
            // below.
            RequireModule(ActuatorModule2);
            ActuatorModule2.Actuator1.SetActuatorName(Resource.LeftHopper);
            ActuatorModule2.Actuator2.SetActuatorName(Resource.RightHopper);

            //Add the left actuator so the automatic flushing program works with actuator1
            ScriptRunner.AddVariable(new ScriptVariable("left", ActuatorModule2.Actuator1));
            //Add the right actuator so the automatic flushing program works with actuator2
            ScriptRunner.AddVariable(new ScriptVariable("right", ActuatorModule2.Actuator2));

            // Metadata changes on the Actuators for Twin H2 hammer mill specific number ranges and units
            ActuatorModule2.Actuator1.OverrideMetadata(
                GateActuator.OpenTransitionTimePropertyName,
                new DevicePropertyValueMetadata(
                    new NumericPropertyValueValidator(400, 800) { IncrementSize = 25 },
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
            // The open state window is 300 to 600 ms in 25 ms steps, shorter than the 400 to 800
            // ms transition windows set above and below.
            ActuatorModule2.Actuator1.OverrideMetadata(
                Actuator.OpenStateTimePropertyName,
                new DevicePropertyValueMetadata(
                    new NumericPropertyValueValidator(300, 600) { IncrementSize = 25 },
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
            ActuatorModule2.Actuator1.OverrideMetadata(
                GateActuator.CloseTransitionTimePropertyName,
                new DevicePropertyValueMetadata(
                    new NumericPropertyValueValidator(400, 800) { IncrementSize = 25 },
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
            // The right hopper gets the same three ranges as the left, so both doors accept
            // identical timings.
            ActuatorModule2.Actuator2.OverrideMetadata(
                GateActuator.OpenTransitionTimePropertyName,
                new DevicePropertyValueMetadata(
                    new NumericPropertyValueValidator(400, 800) { IncrementSize = 25 },
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
            ActuatorModule2.Actuator2.OverrideMetadata(
                Actuator.OpenStateTimePropertyName,
                new DevicePropertyValueMetadata(
                    new NumericPropertyValueValidator(300, 600) { IncrementSize = 25 },
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
            ActuatorModule2.Actuator2.OverrideMetadata(
                GateActuator.CloseTransitionTimePropertyName,
                new DevicePropertyValueMetadata(
                    new NumericPropertyValueValidator(400, 800) { IncrementSize = 25 },
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

            // Hide unneeded weight and streaming rate settings
            DeviceProperty totalSubSamples = GetProperty(() => TotalSubSampleCount);
            // The total sub-sample count and the DSP streaming rate are removed from the weight
            // sensor grouping, so neither appears with the weight settings.
            UnregisterSetting(totalSubSamples, ReservedPropertyGroupings.WeightSensorGrouping);
            DspModule.UnregisterSetting(DspModule.GetProperty("CollectionWeightStreamingRate"), ReservedPropertyGroupings.WeightSensorGrouping);
            // The streaming rate setting is hidden but still watched, so a nonzero value set
            // elsewhere is logged.
            DspModule.DevicePropertyChanged += OnDspPropertyChanged;
        }

        private void OnDspPropertyChanged(object sender, DevicePropertyChangedEventArgs e)
        {
            if (e.Property.Name == "CollectionWeightStreamingRate")
            {
                // The cast expects the new value of this property to be a DspStreamingRate; a
                // value of any other type throws InvalidCastException.
                var value = (DspStreamingRate)e.NewValue;

                // Only a rate whose underlying value is above zero is logged as a warning; a zero
                // or negative rate passes silently.
                if ((int)value > 0)
                {
                    Logger.WarnFormatted("Collection streaming rate is set to {0}", value);
                }
            }
        }
    }
}
