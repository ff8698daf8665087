/*
 * Exposes a grain gage device's sensor readings as diagnostic properties grouped into weight,
 * moisture, test weight and level categories, and keeps that set matched to the device's grain
 * gage type. The constructor registers nearly every property up front. When the device reports a
 * type change, InvalidateRegistrations adds or removes properties for that type and then calls
 * InvalidateMoistureDiagnostics, which uses SetRegistered to toggle the moisture properties for
 * the sensor type. Separately, the device's diagnostics enable and disable events attach and
 * detach a Weight handler, so every received weight value triggers LogDiagnosticData while
 * diagnostics are on.
 */
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.VCG.Commands;
using ELBELIA.Devices.VCG.DeviceProperties;
using System;

namespace ELBELIA.Devices.VCG
{
    /// <summary>
    /// Module that provides diagnostic properties.
    /// </summary>     
    public class DiagnosticModule : VCGModule, IGrainGageTypeMonitor
    {
        /// <summary>
        /// Diangostic module ctor.
        /// </summary>
        /// <param name="device">The device that this module is bound to.</param>
        public DiagnosticModule(IVCGDevice device)
            : base(device, "DiagnosticModule")
        {
            {
                // The device is stored before the event subscriptions that follow because they
                // cast H2, not the parameter. The cast requires the device to also implement
                // IDiagnosticsProvider, or an InvalidCastException is thrown during construction.
                this.H2 = device ?? throw new ArgumentNullException(nameof(device));
                {
                    ((IDiagnosticsProvider)this.H2).DiagnosticsEnabled += this.H2_DiagnosticsEnabled;
                    ((IDiagnosticsProvider)this.H2).DiagnosticsDisabled += this.H2_DiagnosticsDisabled;
                }
                // Each shared property definition from VCGProperties is registered as a diagnostic
                // under its category. The set is not yet filtered by grain gage type, so
                // properties a type lacks stay listed until InvalidateRegistrations runs. For
                // example, LoadCell4Voltage remains here although every type but Generic removes
                // it.
                this.Weight = VCGProperties.Weight.AsDiagnostic(this, ReservedPropertyGroupings.WeightCategory);
                this.WeightTareCheck = VCGProperties.WeightTareCheck.AsDiagnostic(this, ReservedPropertyGroupings.WeightCategory);
                this.UncompensatedWeight = VCGProperties.UncompensatedWeight.AsDiagnostic(this, ReservedPropertyGroupings.WeightCategory);
                this.LoadCell1Voltage = VCGProperties.LoadCell1Voltage.AsDiagnostic(this, ReservedPropertyGroupings.WeightCategory);
                this.LoadCell2Voltage = VCGProperties.LoadCell2Voltage.AsDiagnostic(this, ReservedPropertyGroupings.WeightCategory);
                // LoadCell3Voltage starts in the test weight category, the same category
                // InvalidateRegistrations restores it to for types that keep test weight
                // diagnostics; only the Generic case moves it to the weight category.
                this.LoadCell3Voltage = VCGProperties.LoadCell3Voltage.AsDiagnostic(this, ReservedPropertyGroupings.TestWeightCategory);
                this.LoadCell4Voltage = VCGProperties.LoadCell4Voltage.AsDiagnostic(this, ReservedPropertyGroupings.WeightCategory);
                this.QValuePW = VCGProperties.QValuePW.AsDiagnostic(this, ReservedPropertyGroupings.WeightCategory);
                this.AccelEOP = VCGProperties.AccelEOP.AsDiagnostic(this, ReservedPropertyGroupings.WeightCategory);
                this.SlopeAndMotionVoltage = VCGProperties.SlopeAndMotionVoltage.AsDiagnostic(this, ReservedPropertyGroupings.WeightCategory);
                this.CPWEOP = VCGProperties.CPWEOP.AsDiagnostic(this, ReservedPropertyGroupings.WeightCategory);
                this.UPWEOP = VCGProperties.UPWEOP.AsDiagnostic(this, ReservedPropertyGroupings.WeightCategory);
                this.AccelerometerTemperature = VCGProperties.AccelerometerTemperature.AsDiagnostic(this, ReservedPropertyGroupings.WeightCategory);
                this.Moisture = VCGProperties.Moisture.AsDiagnostic(this, ReservedPropertyGroupings.MoistureCategory);
                this.EmMoisture = VCGProperties.EmMoisture.AsDiagnostic(this, ReservedPropertyGroupings.MoistureCategory);
                // These test weight properties, with QValueTW, UTWEOP and CTWEOP below, form the
                // group that InvalidateRegistrations removes and restores as a unit, using
                // TestWeight as the marker for whether the group is present.
                this.TestWeight = VCGProperties.TestWeight.AsDiagnostic(this, ReservedPropertyGroupings.TestWeightCategory);
                this.BulkDensity = VCGProperties.BulkDensity.AsDiagnostic(this, ReservedPropertyGroupings.TestWeightCategory);
                this.ChamberWeight = VCGProperties.ChamberWeight.AsDiagnostic(this, ReservedPropertyGroupings.TestWeightCategory);
                this.UncompensatedChamberWeight = VCGProperties.UncompensatedChamberWeight.AsDiagnostic(this, ReservedPropertyGroupings.TestWeightCategory);
                // The moisture voltage, probe temperature, tare check and oscillator properties,
                // together with EmMoisture, make up the group that InvalidateMoistureDiagnostics
                // keeps only while the sensor type is EM.
                this.MoistureVoltage = VCGProperties.MoistureVoltage.AsDiagnostic(this, ReservedPropertyGroupings.MoistureCategory);
                this.AbsoluteMoistureVoltage = VCGProperties.AbsoluteMoistureVoltage.AsDiagnostic(this, ReservedPropertyGroupings.MoistureCategory);
                this.ProbeTemperature = VCGProperties.ProbeTemperature.AsDiagnostic(this, ReservedPropertyGroupings.MoistureCategory);
                this.MoistureTareCheck = VCGProperties.MoistureTareCheck.AsDiagnostic(this, ReservedPropertyGroupings.MoistureCategory);
                this.TestWeightTareCheck = VCGProperties.TestWeightTareCheck.AsDiagnostic(this, ReservedPropertyGroupings.TestWeightCategory);
                this.OSCVoltage = VCGProperties.OSCVoltage.AsDiagnostic(this, ReservedPropertyGroupings.MoistureCategory);
                this.EMSupplyVoltage = VCGProperties.EMSupplyVoltage.AsDiagnostic(this, ReservedPropertyGroupings.MoistureCategory);
                this.OSCFrequency = VCGProperties.OSCFrequency.AsDiagnostic(this, ReservedPropertyGroupings.MoistureCategory);
                this.QValueTW = VCGProperties.QValueTW.AsDiagnostic(this, ReservedPropertyGroupings.TestWeightCategory);
                this.UTWEOP = VCGProperties.UTWEOP.AsDiagnostic(this, ReservedPropertyGroupings.TestWeightCategory);
                this.CTWEOP = VCGProperties.CTWEOP.AsDiagnostic(this, ReservedPropertyGroupings.TestWeightCategory);
                {
                    // OverflowSensor has no shared definition in VCGProperties, so it is built
                    // here as a bool property with its own display name.
                    DevicePropertyMetadata metadata = new DevicePropertyMetadata(ELBELIA.Devices.Properties.Resource.OverflowSensor);

                    // The formatter displays the two boolean values with the tripped and untripped
                    // resource strings instead of raw true and false.
                    DevicePropertyValueMetadata valueMetadata =
                        new DevicePropertyValueMetadata(
                            new DeviceProperties.BooleanFormatter(
                                Properties.Resources.DiagnosticModule_DiagnosticModule_Tripped,
                                Properties.Resources.DiagnosticModule_DiagnosticModule_Untripped));

                    // The new property is registered with the module first, then marked as a
                    // level-category diagnostic, and the result of that chain is what gets stored.
                    this.OverflowSensor = this.RegisterProperty(
                        ComponentContainer.CreateProperty<bool>(
                            "OverflowSensor",
                            metadata,
                            valueMetadata))
                        .AsDiagnostic(this, ReservedPropertyGroupings.LevelCategory);
                }

                // The level readings are only stored here, not registered. They become diagnostics
                // only when InvalidateRegistrations sees a Twin or Triple type, and
                // Right2LevelReading only for Triple.
                this.LeftLevelReading = VCGProperties.LeftLevelReading;
                this.RightLevelReading = VCGProperties.RightLevelReading;
                this.Right2LevelReading = VCGProperties.Right2LevelReading;
            }
        }

        #region Properties        

        /// <summary>
        /// Gets the slope and motion voltage.
        /// </summary>
        public DeviceProperty<double> SlopeAndMotionVoltage { get; }
        /// <summary>
        /// Gets the weight Aperature Photo Width end of processing. (UTW - Unloaded Test Weight)
        /// </summary>
        public DeviceProperty<int> UPWEOP { get; }
        /// <summary>
        /// Gets the Chamber Photo Width end of processing.
        /// </summary>
        public DeviceProperty<int> CPWEOP { get; }
        /// <summary>
        /// Gets the Accelerometer end of processing.
        /// </summary>
        public DeviceProperty<int> AccelEOP { get; }
        /// <summary>
        /// Gets the Qvalue Pulse Width.
        /// </summary>
        public DeviceProperty<double> QValuePW { get; }
        /// <summary>
        /// Gets the 3rd Load Cell Voltage.
        /// </summary>
        public DeviceProperty<double> LoadCell3Voltage { get; }
        /// <summary>
        /// Gets the 2nd Load Cell Voltage.
        /// </summary>
        public DeviceProperty<double> LoadCell2Voltage { get; }
        /// <summary>
        /// Gets the 1st Load Cell Voltage.
        /// </summary>
        public DeviceProperty<double> LoadCell1Voltage { get; }
        /// <summary>
        /// Gets the Load Cell 4 Voltage.
        /// </summary>
        public DeviceProperty<double> LoadCell4Voltage { get; }
        /// <summary>
        /// Gets the weight.
        /// </summary>
        public DeviceProperty<double> Weight { get; }
        /// <summary>
        /// Gets the uncompensated weight.
        /// </summary>
        public DeviceProperty<double> UncompensatedWeight { get; }
        /// <summary>
        /// Gets the accelerometer temperature.
        /// </summary>
        public DeviceProperty<double> AccelerometerTemperature { get; }
        /// <summary>
        /// Gets the weight tare check.
        /// </summary>
        public DeviceProperty<double> WeightTareCheck { get; }
        /// <summary>
        /// Gets the associated device.
        /// </summary>
        public IVCGDevice H2 { get; }
        /// <summary>
        /// Gets the Probe temperature.
        /// </summary>
        public DeviceProperty<double> ProbeTemperature { get; }
        /// <summary>
        /// Gets the absolute moisture voltage..
        /// </summary>
        public DeviceProperty<double> AbsoluteMoistureVoltage { get; }
        /// <summary>
        /// Gets the moisture voltage.
        /// </summary>
        public DeviceProperty<double> MoistureVoltage { get; }
        /// <summary>
        /// Gets the uncompensated chamber weight.
        /// </summary>
        public DeviceProperty<double> UncompensatedChamberWeight { get; }
        /// <summary>
        /// Gets the chamber weight.
        /// </summary>
        public DeviceProperty<double> ChamberWeight { get; }
        /// <summary>
        /// Gets the bulk density.
        /// </summary>
        public DeviceProperty<double> BulkDensity { get; }
        /// <summary>
        /// Gets the test weight.
        /// </summary>
        public DeviceProperty<double> TestWeight { get; }
        /// <summary>
        /// Gets the moisture.
        /// </summary>
        public DeviceProperty<double> Moisture { get; }
        /// <summary>
        /// Gets the EM moisture.
        /// </summary>
        public DeviceProperty<double> EmMoisture { get; }
        /// <summary>
        /// Gets the test weight tare check.
        /// </summary>
        public DeviceProperty<double> TestWeightTareCheck { get; }
        /// <summary>
        /// Gets the Moisture tare check.
        /// </summary>
        public DeviceProperty<double> MoistureTareCheck { get; }
        /// <summary>
        /// Gets the QValue Test Weight.
        /// </summary>
        public DeviceProperty<double> QValueTW { get; }
        /// <summary>
        /// Gets the OSC frequency.
        /// </summary>
        public DeviceProperty<double> OSCFrequency { get; }
        /// <summary>
        /// Gets the EM supply voltage.
        /// </summary>
        public DeviceProperty<double> EMSupplyVoltage { get; }
        /// <summary>
        /// Gets the OSC voltage.
        /// </summary>
        public DeviceProperty<double> OSCVoltage { get; }
        /// <summary>
        /// Gets the left level reading.
        /// </summary>
        public DeviceProperty<int> LeftLevelReading { get; }
        /// <summary>
        /// Gets the right level reading.
        /// </summary>
        public DeviceProperty<int> RightLevelReading { get; }
        /// <summary>
        /// Gets the second right level reading.
        /// </summary>
        public DeviceProperty<int> Right2LevelReading { get; }
        /// <summary>
        /// Gets a value indicating whether the device senses the overflow weight/bomb has been tripped.
        /// </summary>
        public DeviceProperty<bool> OverflowSensor { get; }
        /// <summary>
        /// Gets the Chamber Aperature Photo Width end of processing.
        /// </summary>
        public DeviceProperty<int> CTWEOP { get; }
        /// <summary>
        /// Gets the Unloaded Test Weight (chamber weight/compensation weight) Aperature Photo Width end of processing.
        /// </summary>
        public DeviceProperty<int> UTWEOP { get; }

        /// <summary>
        /// Gets or sets an override of the moisture sensor type, which overrides the sensor type reported by the device if not null.
        /// </summary>
        public MoistureSensorType? MoistureTypeOverride { get; set; }
        #endregion

        /// <summary>
        /// Runs when the device reports a grain gage type change and rebuilds the diagnostic set
        /// for the new type; within this class it is the only caller of InvalidateRegistrations, so
        /// until then the constructor's unfiltered set stays in place.
        /// </summary>
        void IGrainGageTypeMonitor.OnGrainGageTypeChanged(IVCGDevice gg, DevicePropertyChangedEventArgs<GrainGageType> e)
        {
            this.InvalidateRegistrations();
        }

        /// <summary>
        /// Detaching stops per-value logging. An event += adds one more delegate on each call, so
        /// enable and disable notifications need to alternate; two enables in a row would make
        /// every weight value log twice.
        /// </summary>
        private void H2_DiagnosticsDisabled(object sender, EventArgs e)
        {
            this.Weight.ValueReceived -= this.OnValueReceived;
        }

        /// <summary>
        /// Attaching on enable means logging starts with the next weight value received, not with
        /// values that arrived earlier.
        /// </summary>
        private void H2_DiagnosticsEnabled(object sender, EventArgs e)
        {
            this.Weight.ValueReceived += this.OnValueReceived;
        }

        /// <summary>
        /// Weight is the only property that triggers logging. Each value it receives causes one
        /// LogDiagnosticData call; values of the other properties do not trigger logging on their
        /// own.
        /// </summary>
        private void OnValueReceived(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            this.LogDiagnosticData();
        }

        /// <summary>
        /// Invalidates the registrations based on the grain gage type.
        /// </summary>
        protected virtual void InvalidateRegistrations()
        {
            // The switch handles load cells, the overflow sensor and level readings for each type.
            // The test weight group and the moisture group are settled afterwards by the steps
            // that read the type again.
            switch (this.H2.GrainGageType)
            {
                // Classic is the only case that adds OverflowSensor back to the level category, so
                // switching from Single to Classic restores it; LoadCell4Voltage is dropped as for
                // most types.
                case GrainGageType.Classic:
                    this.OverflowSensor.AsDiagnostic(ReservedPropertyGroupings.LevelCategory);
                    this.UnregisterDiagnostic(this.LoadCell4Voltage);
                    break;
                case GrainGageType.Single:
                    this.UnregisterDiagnostic(this.LoadCell4Voltage);
                    this.UnregisterDiagnostic(this.OverflowSensor);
                    break;
                // Twin and Triple chain through goto. Triple adds Right2LevelReading and jumps to
                // Twin, which adds the left and right readings and jumps to Single for its
                // removals. Example: a Triple device ends with all three level readings registered
                // and with neither LoadCell4Voltage nor OverflowSensor.
                case GrainGageType.Twin:
                    this.LeftLevelReading.AsDiagnostic(this, ReservedPropertyGroupings.LevelCategory);
                    this.RightLevelReading.AsDiagnostic(this, ReservedPropertyGroupings.LevelCategory);
                    goto case GrainGageType.Single;
                case GrainGageType.Triple:
                    this.Right2LevelReading.AsDiagnostic(this, ReservedPropertyGroupings.LevelCategory);
                    goto case GrainGageType.Twin;
                // Generic strips load cells 3 and 4, the test weight group, the moisture
                // properties and the overflow sensor, then re-adds load cells 3 and 4 under the
                // weight category, so for them the net effect is a change of category. The
                // moisture properties removed here are added again by
                // InvalidateMoistureDiagnostics if the sensor type keeps them.
                case GrainGageType.Generic:
                    this.UnregisterDiagnostic(this.LoadCell3Voltage);
                    this.UnregisterDiagnostic(this.LoadCell4Voltage);

                    this.UnregisterDiagnostic(this.TestWeight);
                    this.UnregisterDiagnostic(this.TestWeightTareCheck);
                    this.UnregisterDiagnostic(this.ChamberWeight);
                    this.UnregisterDiagnostic(this.BulkDensity);
                    this.UnregisterDiagnostic(this.UncompensatedChamberWeight);
                    this.UnregisterDiagnostic(this.QValueTW);
                    this.UnregisterDiagnostic(this.UTWEOP);
                    this.UnregisterDiagnostic(this.CTWEOP);
                    this.UnregisterDiagnostic(this.Moisture);
                    this.UnregisterDiagnostic(this.MoistureVoltage);
                    this.UnregisterDiagnostic(this.AbsoluteMoistureVoltage);
                    this.UnregisterDiagnostic(this.ProbeTemperature);
                    this.UnregisterDiagnostic(this.MoistureTareCheck);
                    this.UnregisterDiagnostic(this.OSCVoltage);
                    this.UnregisterDiagnostic(this.EMSupplyVoltage);
                    this.UnregisterDiagnostic(this.OSCFrequency);
                    this.UnregisterDiagnostic(this.OverflowSensor);
                    this.LoadCell3Voltage.AsDiagnostic(ReservedPropertyGroupings.WeightCategory);
                    this.LoadCell4Voltage.AsDiagnostic(ReservedPropertyGroupings.WeightCategory);
                    break;
                // Stationary and ELWS share one case: both lose load cells 3 and 4 and the
                // overflow sensor.
                case GrainGageType.Stationary:
                case GrainGageType.ELWS:
                    this.UnregisterDiagnostic(this.LoadCell3Voltage);
                    this.UnregisterDiagnostic(this.LoadCell4Voltage);
                    this.UnregisterDiagnostic(this.OverflowSensor);
                    break;
                // Any type not listed above only loses LoadCell4Voltage, and OverflowSensor keeps
                // whatever registration it already had.
                default:
                    this.UnregisterDiagnostic(this.LoadCell4Voltage);
                    break;
            }

            // Stationary, ELWS and Generic drop the whole test weight group. Stationary also drops
            // SlopeAndMotionVoltage and QValuePW from the weight category.
            if (this.H2.GrainGageType == GrainGageType.Stationary || this.H2.GrainGageType == GrainGageType.ELWS || this.H2.GrainGageType == GrainGageType.Generic)
            {
                this.UnregisterDiagnostic(this.TestWeight);
                this.UnregisterDiagnostic(this.TestWeightTareCheck);
                this.UnregisterDiagnostic(this.ChamberWeight);
                this.UnregisterDiagnostic(this.BulkDensity);
                this.UnregisterDiagnostic(this.UncompensatedChamberWeight);
                this.UnregisterDiagnostic(this.QValueTW);
                this.UnregisterDiagnostic(this.UTWEOP);
                this.UnregisterDiagnostic(this.CTWEOP);

                if (this.H2.GrainGageType == GrainGageType.Stationary)
                {
                    this.UnregisterDiagnostic(this.SlopeAndMotionVoltage);
                    this.UnregisterDiagnostic(this.QValuePW);
                }
            }
            else if (!this.HasDiagnostic(this.TestWeight))
            {
                // For every other type the group is restored only if TestWeight is missing, which
                // relies on the group having been removed together. Restoring also puts
                // LoadCell3Voltage back in the test weight category and SlopeAndMotionVoltage and
                // QValuePW back in the weight category. Example: going from Stationary to Single,
                // TestWeight is absent, so all eleven properties here are registered again.
                this.TestWeight.AsDiagnostic(ReservedPropertyGroupings.TestWeightCategory);
                this.TestWeightTareCheck.AsDiagnostic(ReservedPropertyGroupings.TestWeightCategory);
                this.ChamberWeight.AsDiagnostic(ReservedPropertyGroupings.TestWeightCategory);
                this.BulkDensity.AsDiagnostic(ReservedPropertyGroupings.TestWeightCategory);
                this.UncompensatedChamberWeight.AsDiagnostic(ReservedPropertyGroupings.TestWeightCategory);
                this.LoadCell3Voltage.AsDiagnostic(ReservedPropertyGroupings.TestWeightCategory);
                this.QValueTW.AsDiagnostic(ReservedPropertyGroupings.TestWeightCategory);
                this.UTWEOP.AsDiagnostic(ReservedPropertyGroupings.TestWeightCategory);
                this.CTWEOP.AsDiagnostic(ReservedPropertyGroupings.TestWeightCategory);
                this.SlopeAndMotionVoltage.AsDiagnostic(ReservedPropertyGroupings.WeightCategory);
                this.QValuePW.AsDiagnostic(ReservedPropertyGroupings.WeightCategory);
            }

            // An explicit MoistureTypeOverride takes precedence over what the device reports. It
            // is a plain auto-property, so setting it has no effect until this method or
            // InvalidateMoistureDiagnostics runs again.
            if (this.MoistureTypeOverride != null)
            {
                this.InvalidateMoistureDiagnostics(this.MoistureTypeOverride.Value);
            }
            else
            {
                // Only IH2GrainGage devices expose a reported sensor type through their system
                // info. Any other device is treated as having an EM sensor, which keeps the full
                // moisture group.
                if (this.H2 is IH2GrainGage hxGrainGage)
                {
                    this.InvalidateMoistureDiagnostics(hxGrainGage.Commands.SystemInfo.MoistureSensorType);
                }
                else
                {
                    this.InvalidateMoistureDiagnostics(MoistureSensorType.EM);
                }
            }
        }

        /// <summary>
        /// Invalidates moisture diagnostics registrations based on the type of sensor.
        /// </summary>
        /// <param name="type">The type of sensor.</param>
        public void InvalidateMoistureDiagnostics(MoistureSensorType type)
        {
            // Only the EM type keeps the eight EM-specific properties; any other type, None
            // included, removes them. SetRegistered does nothing when a property is already in the
            // wanted state, so this method can run repeatedly with the same type.
            bool em = type == MoistureSensorType.EM;
            this.SetRegistered(this.EmMoisture, em, ReservedPropertyGroupings.MoistureCategory);
            this.SetRegistered(this.MoistureVoltage, em, ReservedPropertyGroupings.MoistureCategory);
            this.SetRegistered(this.AbsoluteMoistureVoltage, em, ReservedPropertyGroupings.MoistureCategory);
            this.SetRegistered(this.ProbeTemperature, em, ReservedPropertyGroupings.MoistureCategory);
            this.SetRegistered(this.MoistureTareCheck, em, ReservedPropertyGroupings.MoistureCategory);
            this.SetRegistered(this.OSCVoltage, em, ReservedPropertyGroupings.MoistureCategory);
            this.SetRegistered(this.EMSupplyVoltage, em, ReservedPropertyGroupings.MoistureCategory);
            this.SetRegistered(this.OSCFrequency, em, ReservedPropertyGroupings.MoistureCategory);
            // Moisture itself follows a different rule and is kept for every type except SCiO and
            // None. Example: EM keeps all nine properties, SCiO and None keep none, and any other
            // type keeps only Moisture.
            if (type == MoistureSensorType.SCiO || type == MoistureSensorType.None)
            {
                this.Moisture.UnregisterDiagnostic(ReservedPropertyGroupings.MoistureCategory);
            }
            else
            {
                this.Moisture.AsDiagnostic(ReservedPropertyGroupings.MoistureCategory);
            }
        }

        /// <summary>
        /// Brings one property's diagnostic registration to the wanted state and acts only on a
        /// change. A registered property is removed when registered is false, and a missing one is
        /// added with the given groupings when it is true. The groupings are used only when adding;
        /// removal is passed the property alone.
        /// </summary>
        private void SetRegistered(DeviceProperty prop, bool registered, params DevicePropertyGrouping[] groupings)
        {
            if (this.HasDiagnostic(prop) && !registered)
            {
                this.UnregisterDiagnostic(prop);
            }
            else if (!this.HasDiagnostic(prop) && registered)
            {
                prop.AsDiagnostic(groupings);
            }
        }
    }
}
