/*
 * Sets up an abstract H2 legacy device that starts a strip cycle when a streamed analog weight
 * reaches a configurable threshold, in place of the level-sensor trigger. SetupH2Device must run
 * before collection starts, because it captures the weight property that StartCollection
 * subscribes to and registers the threshold setting read on every reading. During an
 * individual-cycle collection, each diagnostic weight value is compared with the threshold. On a
 * hit, the device stops real-time data, turns off the clear delay if it is on, and queues a strip
 * script for observer 1 unless a strip or flush is already running or queued.
 */
using System;
using System.Linq;

using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.Scripting;
using ELBELIA.Devices.Properties;
using System.Reflection;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Derived from H2LegacyDevice, WeightLevelH2Device contains a family of settings
    /// that are related to the weight threshold trigger type.
    /// </summary>
    public abstract class WeightLevelH2Device : H2LegacyDevice, IWeightTripDevice
    {

        /// <summary>
        /// Holds null until SetupH2Device fills it from the assembly attribute.
        /// </summary>
        private string _version;
        public override string Version
        {
            get
            {
                return _version;
            }
        }

        public const string TripWeightThresholdPropertyName = "TripWeightThreshold";
        /**************************************************************************************************
         * 
         * This class contains a small number of overrides and settings that need to be
         * tied to the Trip Weight threshold setting.  Most of the level specific settings will
         * be hidden.
         * 
         **************************************************************************************************/
        protected WeightLevelH2Device(DeviceScriptRunner scriptRunner, HM800ModuleBuilder moduleBuilder, IDeviceLogger logger)
            : base(scriptRunner, moduleBuilder, logger)
        {
        }
        private DeviceProperty _weightProperty;
        public override void SetupH2Device()
        {
            base.SetupH2Device();
            // Reads the informational version attribute of the executing assembly; First() throws
            // if the assembly has no such attribute.
            var attr = (AssemblyInformationalVersionAttribute[])
                System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);

            this._version = attr.First().InformationalVersion;
            // Kept so that StartCollection and StopCollection can attach and detach the weight
            // handler; it is null until setup has run.
            _weightProperty = this.AnalogModule.GetProperty("AnalogWeight");
            // Accepts values from 2000 to 23500 and places the setting in the level sensor
            // grouping, where it replaces the level thresholds that are removed below.
            RegisterProperty<double>(TripWeightThresholdPropertyName,
                new DevicePropertyMetadata(
                    name: Resource.Trip_Weight_Threshold,
                    description: Resource.The_weight_threshold_used_to_trigger_a_cycle),
                    new DevicePropertyValueMetadata(
                        validator: new DecimalPropertyValueValidator(2000d, 23500d, 3),
                        dataSourceFormatter: GrainGageDataUnits.WeightDataSourceFormatter,
                        dataSourceUnits: GrainGageDataUnits.WeightDataSourceUnits)).AsSetting(DeviceProperties.ReservedPropertyGroupings.LevelSensorGrouping);


            // Level detects no longer drive strip mode; the weight handler decides when to strip.
            UseLevelDetectsForStripMode = false;

            //Removing level settings and diagnostics
            DeviceProperty lltDeviceProperty = this.AnalogModule.GetProperty("LeftLevelThreshold");
            // Removes the left and right level thresholds and the level trip trigger from the
            // visible settings, so only the weight threshold governs the trip.
            AnalogModule.UnregisterSetting(lltDeviceProperty, ReservedPropertyGroupings.LevelSensorGrouping);
            DeviceProperty rltDeviceProperty = this.AnalogModule.GetProperty("RightLevelThreshold");
            AnalogModule.UnregisterSetting(rltDeviceProperty, ReservedPropertyGroupings.LevelSensorGrouping);

            DeviceProperty ltntDeviceProperty = this.AnalogModule.GetProperty("LevelTripTrigger");
            AnalogModule.UnregisterSetting(ltntDeviceProperty, ReservedPropertyGroupings.LevelSensorGrouping);
            
            // Hides the level readings and tares from diagnostics as well.
            AnalogModule.UnregisterDiagnostic(this.AnalogModule.GetProperty("LeftLevelReading"), ReservedPropertyGroupings.LevelCategory);
            AnalogModule.UnregisterDiagnostic(this.AnalogModule.GetProperty("RightLevelReading"), ReservedPropertyGroupings.LevelCategory);

            AnalogModule.UnregisterDiagnostic(this.AnalogModule.GetProperty("LeftLevelTare"), ReservedPropertyGroupings.LevelCategory);
            AnalogModule.UnregisterDiagnostic(this.AnalogModule.GetProperty("RightLevelTare"), ReservedPropertyGroupings.LevelCategory);
        }

     
        public double TripWeightThreshold
        {
            get
            {
                // Backed by the setting registered in SetupH2Device, so it is only usable after
                // setup.
                return this.GetPropertyValue<double>(TripWeightThresholdPropertyName);
            }
            set
            {
                this.SetPropertyValue(TripWeightThresholdPropertyName, value);
            }
        }

        protected override void StartCollection(CollectionMode collectionMode)
        {
            // Only individual-cycle collection uses the weight trip; other modes go straight to
            // the base behaviour.
            if (collectionMode == CollectionMode.IndividualCycle)
            {
                // Override the weight streaming rate for HMGrainGage, because we don't need to over speed
                if (this.DspModule.CollectionWeightStreamingRate < DspStreamingRate.ThreeHertz)
                {
                    // Rates below three hertz are raised to it; faster rates are left unchanged.
                    this.DspModule.CollectionWeightStreamingRate = DspStreamingRate.ThreeHertz;
                }

                // Each call adds one subscription, which the matching StopCollection removes.
                _weightProperty.ValueReceived += WhenWeightValueIsReceived;
            }

            base.StartCollection(collectionMode);
        }

        protected override void StopCollection(CollectionMode collectionMode)
        {
            base.StopCollection(collectionMode);
            // Removing a handler that was never attached, as in non-individual modes, has no
            // effect.
            _weightProperty.ValueReceived -= WhenWeightValueIsReceived;
        }

        private void WhenWeightValueIsReceived(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            // Ignores non-diagnostic values and readings that arrive after collection has been
            // disabled.
            if (e.Diagnostic == false || CollectionEnabled == false)
                return;

            double weight = Convert.ToDouble(e.Value);

            if (weight >= TripWeightThreshold)
            {
                // Real-time data stops as soon as the threshold is met, before any script is
                // queued.
                DisableRealTimeData();
                Logger.DebugFormatted("TripWeight threshold met. IsClearDelayEnabled:{0} flushesRemaining:{1}", AnalogModule.IsClearDelayEnabled, FlushesRemaining);
                
                if (AnalogModule.IsClearDelayEnabled)
                {
                    bool result = AnalogModule.DisableClearDelay();
                    Logger.InfoFormatted("Disabled clear delay after weight threshold was met. result:{0}", result);
                }

                // For observer 1, a strip that is already running or queued wins; otherwise a
                // pending flush blocks a new strip.
                if (!ScriptRunner.HasRunningOrQueuedCycleScript(CycleScriptType.Strip, 1))
                {
                    if (ScriptRunner.HasRunningOrQueuedCycleScript(CycleScriptType.Flush, 1))
                    {
                        Logger.Warn("Flush script was already queued when weight trip occurred");
                    }
                    else
                    {
                        Logger.InfoFormatted("Weight trip threshold reached at {0:N3}. Starting Strip script.", weight);
                        // A failed queue is only logged, and no retry is made for this reading.
                        if (QueueScript(CycleScriptType.Strip, 1) == false)
                        {
                            Logger.WarnFormatted("Failed to queue strip script for observer {0}.", 1);
                        }
                    }
                }
                else
                {
                    Logger.Info("Strip script was already queued when weight threshold was met");
                }
            }
        }
    }
}
