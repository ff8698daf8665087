/*
 * Defines the device properties for this device type: each static getter builds a DeviceProperty
 * of double or int from a display name, a validator, a formatter and units, and callers read the
 * getter to get one. Two styles are mixed. The first few getters call the DeviceProperty
 * constructor directly, with nameof names and a default of 0. The rest go through Property<T>,
 * which passes null defaults, takes the property name from CallerMemberName and hands off to
 * ComponentContainer.CreateProperty. Shared validator, formatter and unit objects are created once
 * as static get-only properties and reused by many getters.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Properties;
using JS.Common.Units;

#pragma warning disable CS0419, CS1587

namespace ELBELIA.Devices.VCG.DeviceProperties
{
    internal static class VCGProperties
    {
        /// <summary>
        /// Created once when the class initialises, so every property that names it receives the
        /// same validator instance. Its bounds are the single-precision limits even though the
        /// properties using it hold doubles.
        /// </summary>
        public static DecimalPropertyValueValidator DefaultFloatValidator { get; } = new DecimalPropertyValueValidator(float.MinValue, float.MaxValue, 3);
        /// <summary>
        /// Also one shared instance; ShowTrailingZeroes is set in its initialiser, unlike the
        /// locally built DecimalValueFormatter(2, 1) used by the temperature properties, which does
        /// not set it.
        /// </summary>
        public static DecimalValueFormatter DefaultFloatFormatter { get; } = new DecimalValueFormatter(5, 3) {ShowTrailingZeroes = true};

        public static DeviceProperty<double> MoistureProbeTemperature
        {
            get
            {
                // Each read constructs a fresh DeviceProperty, so two reads give two distinct
                // objects and callers must keep the returned reference to keep its state.
                // ProbeTemperature further down uses the same display name resource and Celsius
                // units, but with a double-range validator and a null default.
                return new DeviceProperty<double>(nameof(MoistureProbeTemperature),
                    Resource.AnalogMoistureProbeTempPropertyDisplayName,
                    validator: DefaultFloatValidator,
                    formatter: new DecimalValueFormatter(2, 1),
                    units: new DevicePropertyUnits(Unit.Celsius),
                    defaultValue: 0);
            }
        }

        public static DeviceProperty<double> Moisture
        {
            get
            {
                // SortOrder -6 is the lowest of the shown properties, below EmMoisture at -2 and
                // the -1 used by MoistureVoltage, Weight and TestWeight.
                return new DeviceProperty<double>(nameof(Moisture),
                    Resource.Moisture,
                    validator: GrainGageDataUnits.MoistureDataSourceValidator,
                    formatter: GrainGageDataUnits.MoistureDataSourceFormatter,
                    units: GrainGageDataUnits.MoistureDataSourceUnits,
                    defaultValue: 0) {SortOrder = -6};
            }
        }

        public static DeviceProperty<double> EmMoisture
        {
            get
            {
                // Handles values exactly like Moisture except that it passes
                // bypassValueChangeFilter: true; it also uses the secondary moisture display name
                // and SortOrder -2.
                return new DeviceProperty<double>(nameof(EmMoisture),
                    Resource.SecondaryMoisture,
                    validator: GrainGageDataUnits.MoistureDataSourceValidator,
                    formatter: GrainGageDataUnits.MoistureDataSourceFormatter,
                    units: GrainGageDataUnits.MoistureDataSourceUnits,
                    defaultValue: 0,
                    bypassValueChangeFilter: true) {SortOrder = -2};
            }
        }

        public static DeviceProperty<double> MoistureVoltage
        {
            get
            {
                // MilliVoltToVoltUnits is declared near the end of the class, which is harmless
                // here because this getter only runs on access, after static initialisation has
                // finished.
                return new DeviceProperty<double>(nameof(MoistureVoltage),
                    Resource.AnalogMoistureVoltagePropertyDescription,
                    validator: DefaultFloatValidator,
                    formatter: DefaultFloatFormatter,
                    units: MilliVoltToVoltUnits,
                    defaultValue: 0) {SortOrder = -1};
            }
        }

        /// <summary>
        /// Offset corrected raw weight
        /// </summary>
        public static DeviceProperty<double> Weight
        {
            get
            {
                // UncompensatedWeight, ChamberWeight, UncompensatedChamberWeight and
                // RemainingWeight below reuse this same trio of weight validator, formatter and
                // units. WeightTareCheck keeps only the units and uses the shared float validator
                // and formatter instead.
                return new DeviceProperty<double>(nameof(Weight),
                    Resource.Weight,
                    validator: GrainGageDataUnits.WeightDataSourceValidator,
                    formatter: GrainGageDataUnits.WeightDataSourceFormatter,
                    units: GrainGageDataUnits.WeightDataSourceUnits,
                    defaultValue: 0) {SortOrder = -1};
            }
        }

        public static DeviceProperty<double> TestWeight
        {
            get
            {
                // BulkDensity reuses exactly this validator, formatter and unit trio, but goes
                // through Property<T>, so it has a null default and no SortOrder.
                return new DeviceProperty<double>(nameof(TestWeight),
                    Resource.TestWeight,
                    validator: GrainGageDataUnits.TestWeightDataSourceValidator,
                    formatter: GrainGageDataUnits.TestWeightDataSourceFormatter,
                    units: GrainGageDataUnits.TestWeightDataSourceUnits,
                    defaultValue: 0) {SortOrder = -1};
            }
        }

        /// <summary>
        /// No name is passed, so the compiler fills propertyName with "UncompensatedWeight"; the
        /// two trailing nulls are the default value and the parent. Renaming this property
        /// therefore also renames the property it creates.
        /// </summary>
        public static DeviceProperty<double> UncompensatedWeight
            => Property<double>(new DevicePropertyMetadata(Resource.UncompensatedWeight, true),
                new DevicePropertyValueMetadata(GrainGageDataUnits.WeightDataSourceValidator,
                    GrainGageDataUnits.WeightDataSourceFormatter,
                    GrainGageDataUnits.WeightDataSourceUnits),
                null, null);

        public static DeviceProperty<double> WeightTareCheck
            => Property<double>(new DevicePropertyMetadata(Resource.WeightTareCheck, true),
                new DevicePropertyValueMetadata(DefaultFloatValidator,
                    DefaultFloatFormatter, GrainGageDataUnits.WeightDataSourceUnits),
                null, null);

        public static DeviceProperty<double> BulkDensity
            => Property<double>(new DevicePropertyMetadata(Resource.BulkDensity, true),
                new DevicePropertyValueMetadata(GrainGageDataUnits.TestWeightDataSourceValidator,
                    GrainGageDataUnits.TestWeightDataSourceFormatter, GrainGageDataUnits.TestWeightDataSourceUnits),
                null, null);

        public static DeviceProperty<double> ChamberWeight
            => Property<double>(new DevicePropertyMetadata(Resource.ChamberWeight),
                new DevicePropertyValueMetadata(GrainGageDataUnits.WeightDataSourceValidator,
                    GrainGageDataUnits.WeightDataSourceFormatter,
                    GrainGageDataUnits.WeightDataSourceUnits),
                null, null);

        public static DeviceProperty<double> UncompensatedChamberWeight
            => Property<double>(new DevicePropertyMetadata(Resource.UncompensatedChamberWeight, true),
                new DevicePropertyValueMetadata(GrainGageDataUnits.WeightDataSourceValidator,
                    GrainGageDataUnits.WeightDataSourceFormatter, GrainGageDataUnits.WeightDataSourceUnits),
                null, null);

        public static DeviceProperty<double> RemainingWeight
            => Property<double>(new DevicePropertyMetadata(Resource.RemainingWeight, true),
                new DevicePropertyValueMetadata(GrainGageDataUnits.WeightDataSourceValidator,
                    GrainGageDataUnits.WeightDataSourceFormatter,
                    GrainGageDataUnits.WeightDataSourceUnits),
                null, null);

        public static DeviceProperty<double> AbsoluteMoistureVoltage
            => Property<double>(new DevicePropertyMetadata(Resource.AnalogAbsoluteMoistureVoltagePropertyDescription),
                new DevicePropertyValueMetadata(DefaultFloatValidator, DefaultFloatFormatter,
                    MilliVoltToVoltUnits), null, null);

        public static DeviceProperty<double> ProbeTemperature
            => Property<double>(new DevicePropertyMetadata(Resource.AnalogMoistureProbeTempPropertyDisplayName),
                new DevicePropertyValueMetadata(new DecimalPropertyValueValidator(double.MinValue, double.MaxValue, 2),
                    new DecimalValueFormatter(2, 1), new DevicePropertyUnits(Unit.Celsius)), null, null);

        public static DeviceProperty<double> MoistureTareCheck
            => Property<double>(new DevicePropertyMetadata(Resource.MoistureTareCheck, true),
                new DevicePropertyValueMetadata(DefaultFloatValidator,
                    DefaultFloatFormatter, GrainGageDataUnits.MoistureDataSourceUnits), null, null);

        public static DeviceProperty<double> TestWeightTareCheck
            => Property<double>(new DevicePropertyMetadata(Resource.TestWeightTareCheck),
                new DevicePropertyValueMetadata(DefaultFloatValidator,
                    DefaultFloatFormatter, GrainGageDataUnits.TestWeightDataSourceUnits), null, null);

        /// <summary>
        /// The four load cell voltages differ only in their display name resource, and all use
        /// MicroVoltToMilliVoltUnits rather than the units of the moisture voltages.
        /// </summary>
        public static DeviceProperty<double> LoadCell1Voltage
            => Property<double>(new DevicePropertyMetadata(Resource.AnalogLoadCell1VoltagePropertyDescription),
                new DevicePropertyValueMetadata(DefaultFloatValidator,
                    DefaultFloatFormatter, MicroVoltToMilliVoltUnits), null, null);

        public static DeviceProperty<double> LoadCell2Voltage
            => Property<double>(new DevicePropertyMetadata(Resource.AnalogLoadCell2VoltagePropertyDescription),
                new DevicePropertyValueMetadata(DefaultFloatValidator,
                    DefaultFloatFormatter, MicroVoltToMilliVoltUnits), null, null);

        public static DeviceProperty<double> LoadCell3Voltage
            => Property<double>(new DevicePropertyMetadata(Resource.AnalogLoadCell3VoltagePropertyDescription),
                new DevicePropertyValueMetadata(DefaultFloatValidator,
                    DefaultFloatFormatter, MicroVoltToMilliVoltUnits), null, null);

        public static DeviceProperty<double> LoadCell4Voltage
            => Property<double>(new DevicePropertyMetadata(Resource.AnalogLoadCell4VoltagePropertyDescription),
                new DevicePropertyValueMetadata(DefaultFloatValidator,
                    DefaultFloatFormatter, MicroVoltToMilliVoltUnits), null, null);

        /// <summary>
        /// Builds its own validator and formatter instead of the shared defaults, with
        /// ShowTrailingZeroes explicitly false, and gives a single unit, Millivolts.
        /// </summary>
        public static DeviceProperty<double> OSCVoltage
            => Property<double>(new DevicePropertyMetadata(Resource.AnalogEmVoltagePropertyDisplayName, false),
                new DevicePropertyValueMetadata(
                    new DecimalPropertyValueValidator(float.MinValue, float.MaxValue, 0),
                    new DecimalValueFormatter(5, 0) {ShowTrailingZeroes = false},
                    new DevicePropertyUnits(Unit.Millivolts)),
                null, null);

        public static DeviceProperty<double> EMSupplyVoltage
            => Property<double>(new DevicePropertyMetadata(Resource.AnalogSupplyVoltagePropertyDisplayName, false),
                new DevicePropertyValueMetadata(DefaultFloatValidator,
                    DefaultFloatFormatter, MilliVoltToVoltUnits), null, null);

        public static DeviceProperty<double> OSCFrequency
            => Property<double>(new DevicePropertyMetadata(Resource.AnalogEmFrequencePropertyDisplayName, false),
                new DevicePropertyValueMetadata(
                    new DecimalPropertyValueValidator(float.MinValue, float.MaxValue, 4),
                    new DecimalValueFormatter(5, 4) {ShowTrailingZeroes = true},
                    new DevicePropertyUnits(Unit.Megahertz)),
                null, null);

        /// <summary>
        /// The value metadata has a validator and a formatter but no units, and the validator
        /// bounds are -200000 and 200000 instead of the float range. QValueTW below matches it
        /// except for the display name.
        /// </summary>
        public static DeviceProperty<double> QValuePW
            => Property<double>(new DevicePropertyMetadata(Resource.AnalogQPropertyDescription, false),
                new DevicePropertyValueMetadata(new DecimalPropertyValueValidator(-200000, 200000, 3),
                    DefaultFloatFormatter), null, null);

        public static DeviceProperty<double> QValueTW
            => Property<double>(new DevicePropertyMetadata(Resource.TestWeightQPropertyName, false),
                new DevicePropertyValueMetadata(new DecimalPropertyValueValidator(-200000, 200000, 3),
                    DefaultFloatFormatter), null, null);

        /// <summary>
        /// The EOP properties pass only metadata, so they get no validator, formatter or units.
        /// AccelEOP takes its display name from a resource, while the other four use literal
        /// strings.
        /// </summary>
        public static DeviceProperty<int> AccelEOP
            => Property<int>(new DevicePropertyMetadata(Resource.AccelerometerEop, true), null, null, null);

        public static DeviceProperty<int> CPWEOP
            => Property<int>(new DevicePropertyMetadata("CPWEOP", true), null, null, null);

        public static DeviceProperty<int> UPWEOP =>
            Property<int>(new DevicePropertyMetadata("UPWEOP", true), null, null, null);

        public static DeviceProperty<int> UTWEOP =>
            Property<int>(new DevicePropertyMetadata("UTWEOP", true), null, null, null);

        public static DeviceProperty<int> CTWEOP =>
            Property<int>(new DevicePropertyMetadata("CTWEOP", true), null, null, null);

        /// <summary>
        /// Level readings are ints checked against bounds of -2000 and 2000 and shown in
        /// Unit.Count, and no formatter is supplied.
        /// </summary>
        public static DeviceProperty<int> LeftLevelReading
            => Property<int>(new DevicePropertyMetadata(Resource.AnalogLeftLevelReadingPropertyDisplayName),
                new DevicePropertyValueMetadata(new NumericPropertyValueValidator(-2000, 2000),
                    new DevicePropertyUnits(Unit.Count)), null, null);

        public static DeviceProperty<int> RightLevelReading
            => Property<int>(new DevicePropertyMetadata(Resource.AnalogRightLevelReadingPropertyDisplayName),
                new DevicePropertyValueMetadata(new NumericPropertyValueValidator(-2000, 2000),
                    new DevicePropertyUnits(Unit.Count)), null, null);

        /// <summary>
        /// The display name is rebuilt on each read by joining two resource strings with a space.
        /// </summary>
        public static DeviceProperty<int> Right2LevelReading
            => Property<int>(
                new DevicePropertyMetadata(Resource.Right2 + " " + Resource.LevelReading),
                new DevicePropertyValueMetadata(new NumericPropertyValueValidator(-2000, 2000),
                    new DevicePropertyUnits(Unit.Count)), null, null);


        /// <summary>
        /// Unlike the other temperature properties, its units list three entries, with Farenheit in
        /// the last position.
        /// </summary>
        public static DeviceProperty<double> AccelerometerTemperature
            => Property<double>(
                new DevicePropertyMetadata(Resource.BDSAccelerometerTemperature, true),
                new DevicePropertyValueMetadata(new DecimalPropertyValueValidator(double.MinValue, double.MaxValue, 2),
                    new DecimalValueFormatter(2, 1),
                    new DevicePropertyUnits(Unit.Celsius, Unit.Celsius, Unit.Farenheit)), null, null);

        public static DeviceProperty<double> SlopeAndMotionVoltage
            => Property<double>(
                new DevicePropertyMetadata(Resource.AnalogSlopeAndMotionVoltagePropertyDescription, true),
                new DevicePropertyValueMetadata(DefaultFloatValidator,
                    DefaultFloatFormatter, MilliVoltToVoltUnits), null, null);


        /// <summary>
        /// Lets getters avoid repeating their own name. The [CallerMemberName] parameter must stay
        /// last and be left out, because an explicit string replaces the member name; called from a
        /// method instead of a property, it gets that method's name.
        /// </summary>
        public static DeviceProperty<T> Property<T>(
            DevicePropertyMetadata propertyMetadata,
            DevicePropertyValueMetadata propertyValueMetadata = null,
            object defaultValue = null,
            ComponentContainer parent = null,
            [CallerMemberName] string propertyName = null)
        {
            return ComponentContainer.CreateProperty<T>(propertyName, propertyMetadata, propertyValueMetadata, defaultValue, parent);
        }

        /// <summary>
        /// Static auto-property initialisers run in textual order, so an initialiser above this
        /// line that read this value would get null; the getters above are safe only because they
        /// run on access. Millivolts is first and Volts fills the other two slots.
        /// </summary>
        public static DevicePropertyUnits MilliVoltToVoltUnits { get; } =
            new DevicePropertyUnits(Unit.Millivolts, Unit.Volts,
                Unit.Volts);

        public static DevicePropertyUnits Milliseconds { get; } =
            new DevicePropertyUnits(Unit.Milliseconds);

        public static DevicePropertyUnits Percent { get; } =
            new DevicePropertyUnits(Unit.Percent);


        /// <summary>
        /// Follows the same three-slot pattern, with Microvolts first and Millivolts in the other
        /// two slots; it is used by the four load cell voltages.
        /// </summary>
        public static DevicePropertyUnits MicroVoltToMilliVoltUnits { get; } =
            new DevicePropertyUnits(Unit.Microvolts, Unit.Millivolts, Unit.Millivolts);

    }
}
