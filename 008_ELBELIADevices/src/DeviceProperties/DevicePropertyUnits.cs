/*
 * Describes a property's units and converts its values between the unit the device reports and the
 * unit chosen for display. DevicePropertyUnits resolves one, two or three given units into a
 * device, a metric and an English unit, and its conversion and display members forward to
 * DevicePropertyFormatter. DevicePropertyFormatter keeps one process-wide display system in a
 * static field. Every display conversion and unit label reads that field at call time, so setting
 * DisplayUnits changes the results of later calls and raises DisplayUnitsChanged. Boxed numbers go
 * through UnitConverter while other values pass unchanged, and GrainGageDataUnits supplies shared
 * unit, validator and formatter instances for three data sources.
 */
using System;
using JS.Common.Units;

namespace ELBELIA.Devices.DeviceProperties
{
    /// <summary>
    /// The units of a property: the unit the device uses (DefaultUnit) and those shown in metric
    /// and English display.
    /// </summary>
    public class DevicePropertyUnits
    {
        /// <summary>
        /// Missing trailing units fall back to the unit before them. (Grams, Kilograms, Pounds)
        /// gives those three, (Percent) gives Percent for all three, and (Grams, null, Pounds)
        /// gives Grams, Grams, Pounds. Units past the third are ignored.
        /// </summary>
        public DevicePropertyUnits(params Unit[] units)
        {
            // A null or empty array becomes a single Unit.None, so reading units[0] below cannot
            // fail.
            units = units == null || units.Length == 0 ? new[] { Unit.None } : units;
            DefaultUnit = units[0] ?? Unit.None;
            MetricUnit = units.Length > 1 ? units[1] ?? DefaultUnit : DefaultUnit;
            EnglishUnit = units.Length > 2 ? units[2] ?? MetricUnit : MetricUnit;
        }

        /// <summary>
        /// Shared instance used wherever units are null; all three of its units are Unit.None.
        /// </summary>
        public static DevicePropertyUnits None { get; } = new DevicePropertyUnits(Unit.None);

        public Unit DefaultUnit { get; }

        public Unit MetricUnit { get; }

        public Unit EnglishUnit { get; }

        /// <summary>
        /// Only Metric and English pick their own unit. Default and every other Units value, such
        /// as NoUnits, return the device unit, so a display conversion then goes from DefaultUnit
        /// to DefaultUnit.
        /// </summary>
        public Unit GetUnit(Units units)
        {
            switch (units)
            {
                case Units.Metric:
                    return MetricUnit;
                case Units.English:
                    return EnglishUnit;
                default:
                    return DefaultUnit;
            }
        }

        /// <summary>
        /// Converts from the device unit to the metric unit whatever the current display system is.
        /// </summary>
        public double ConvertToMetric(double value) => UnitConverter.ConvertValue(value, DefaultUnit, MetricUnit);

        public object ConvertToMetric(object value) => value == null ? null : (object)ConvertToMetric(Convert.ToDouble(value));

        public double ConvertToEnglish(double value) => UnitConverter.ConvertValue(value, DefaultUnit, EnglishUnit);

        public object ConvertToEnglish(object value) => value == null ? null : (object)ConvertToEnglish(Convert.ToDouble(value));

        /// <summary>
        /// Uses the current DevicePropertyFormatter.DisplayUnits, unlike ConvertToMetric and
        /// ConvertToEnglish, which name their target unit.
        /// </summary>
        public double GetConvertedValueInDisplayUnits(double value) => DevicePropertyFormatter.GetConvertedValueInDisplayUnits(this, value);

        public object GetConvertedValueInDisplayUnits(object value) => DevicePropertyFormatter.GetConvertedValueInDisplayUnits(this, value);

        /// <summary>
        /// A null value is passed on as NaN, so the result is whatever UnitConverter gives for NaN
        /// rather than null.
        /// </summary>
        public double GetConvertedValueInDisplayUnits(double? value) => GetConvertedValueInDisplayUnits(value ?? double.NaN);

        public string ConvertToDisplayUnitsShort() => DevicePropertyFormatter.ConvertToDisplayUnitsShort(this);

        public override string ToString() => $"{DefaultUnit}/{MetricUnit}/{EnglishUnit}";
    }

    /// <summary>
    /// Converts and formats property values in the units chosen for display.
    /// </summary>
    public static class DevicePropertyFormatter
    {
        /// <summary>
        /// Process-wide setting read by every property's display conversion; it starts as Metric.
        /// </summary>
        private static Units _displayUnits = Units.Metric;

        public static Units DisplayUnits
        {
            get => _displayUnits;
            set
            {
                // Setting the value it already has returns early, so handlers run only on a real
                // change.
                if (_displayUnits == value)
                {
                    return;
                }

                _displayUnits = value;
                // The sender is null because the event is static.
                DisplayUnitsChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        public static event EventHandler DisplayUnitsChanged;

        /// <summary>
        /// Null units fall back to DevicePropertyUnits.None, which makes the display unit
        /// Unit.None.
        /// </summary>
        public static Unit GetDisplayUnit(DevicePropertyUnits units) => (units ?? DevicePropertyUnits.None).GetUnit(DisplayUnits);

        /// <summary>
        /// Converts from the device unit into the current display unit. For the weight units under
        /// Metric, this goes from grams to kilograms.
        /// </summary>
        public static double GetConvertedValueInDisplayUnits(DevicePropertyUnits units, double value)
        {
            units = units ?? DevicePropertyUnits.None;
            return UnitConverter.ConvertValue(value, units.DefaultUnit, GetDisplayUnit(units));
        }

        /// <summary>Converts numbers; other values (text, enums, booleans) come back unchanged.</summary>
        public static object GetConvertedValueInDisplayUnits(DevicePropertyUnits units, object value)
        {
            // Only boxed numeric types are converted; numeric text, booleans and enums come back
            // as they are.
            if (!IsNumber(value))
            {
                return value;
            }

            return GetConvertedValueInDisplayUnits(units, Convert.ToDouble(value));
        }

        /// <summary>
        /// Inverse of GetConvertedValueInDisplayUnits: a value entered in the display unit goes
        /// back to the device unit, for example kilograms back to grams under Metric.
        /// </summary>
        public static double ConvertBackToDeviceUnits(double value, DevicePropertyUnits units)
        {
            units = units ?? DevicePropertyUnits.None;
            return UnitConverter.ConvertValue(value, GetDisplayUnit(units), units.DefaultUnit);
        }

        public static object ConvertBackToDeviceUnits(object value, DevicePropertyUnits units)
        {
            return IsNumber(value) ? ConvertBackToDeviceUnits(Convert.ToDouble(value), units) : value;
        }

        /// <summary>
        /// Gives the display unit's short label, or empty text when the display unit is null.
        /// </summary>
        public static string ConvertToDisplayUnitsShort(DevicePropertyUnits units) => GetDisplayUnit(units)?.ToShortString() ?? string.Empty;

        public static string ConvertToDisplayUnitsShort(Unit unit) => unit?.ToShortString() ?? string.Empty;

        /// <summary>
        /// Converts first and then formats. The formatter gets the current DisplayUnits as its unit
        /// argument, and a new DefaultValueFormatter is used when none is given.
        /// </summary>
        public static string GetConvertedValueAsStringInDisplayUnits(IDevicePropertyValueFormatter formatter, DevicePropertyUnits units, object value)
        {
            var converted = GetConvertedValueInDisplayUnits(units, value);
            return (formatter ?? new DefaultValueFormatter()).GetValueAsString(converted, DisplayUnits);
        }

        public static string GetConvertedValueAsStringInDisplayUnits(string format, DevicePropertyUnits units, double value)
        {
            // The format is a .NET numeric format string such as "0.00", applied in the current
            // culture after conversion.
            return GetConvertedValueInDisplayUnits(units, value).ToString(format, System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>Numbers are converted and formatted; any other value is shown as it is.</summary>
        public static string GetConvertedValueAsStringInDisplayUnits(string format, DevicePropertyUnits units, object value)
        {
            // Numeric text is not converted and is printed exactly as given; only boxed numbers
            // are converted and formatted.
            return IsNumber(value)
                ? GetConvertedValueAsStringInDisplayUnits(format, units, Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture))
                : Convert.ToString(value, System.Globalization.CultureInfo.CurrentCulture);
        }

        public static string GetConvertedValueAsStringInDisplayUnits(string format, DevicePropertyUnits units, int value)
        {
            return GetConvertedValueInDisplayUnits(units, (double)value).ToString(format, System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Formats the property's current Value with that property's own formatter and units.
        /// </summary>
        public static string GetConvertedValueAsStringInDisplayUnits(IDeviceProperty property)
        {
            return GetConvertedValueAsStringInDisplayUnits(property, property?.Value);
        }

        public static string GetConvertedValueAsStringInDisplayUnits(IDeviceProperty property, object value)
        {
            // Without a property there are no units or formatter, so the value is only turned into
            // text.
            if (property == null)
            {
                return Convert.ToString(value);
            }

            return GetConvertedValueAsStringInDisplayUnits(property.Formatter, property.DevicePropertyUnits, value);
        }

        /// <summary>
        /// Only the built-in numeric types count; char, bool, enums and strings do not.
        /// </summary>
        private static bool IsNumber(object value)
        {
            switch (value)
            {
                case double _:
                case float _:
                case decimal _:
                case int _:
                case long _:
                case short _:
                case uint _:
                case ulong _:
                case ushort _:
                case byte _:
                case sbyte _:
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Validators, formatters and units of the weight, moisture and test-weight data sources.
    /// </summary>
    public static class GrainGageDataUnits
    {
        /// <summary>
        /// Weight arrives from the device in grams; metric display shows kilograms and English
        /// display shows pounds.
        /// </summary>
        public static DevicePropertyUnits WeightDataSourceUnits { get; } = new DevicePropertyUnits(Unit.Grams, Unit.Kilograms, Unit.Pounds);

        /// <summary>
        /// One unit serves the device, metric display and English display alike.
        /// </summary>
        public static DevicePropertyUnits MoistureDataSourceUnits { get; } = new DevicePropertyUnits(Unit.Percent);

        /// <summary>
        /// Metric display keeps the device unit; English display uses pounds per bushel.
        /// </summary>
        public static DevicePropertyUnits TestWeightDataSourceUnits { get; } = new DevicePropertyUnits(Unit.KilogramsPerHectoliter, Unit.KilogramsPerHectoliter, Unit.PoundsPerBushel);

        /// <summary>
        /// Weight values are accepted from -1,000,000 to 1,000,000, and Coerce rounds them to three
        /// decimal places.
        /// </summary>
        public static DevicePropertyValueValidator WeightDataSourceValidator { get; } = new DecimalPropertyValueValidator(-1000000, 1000000, 3);

        public static DevicePropertyValueValidator MoistureDataSourceValidator { get; } = new DecimalPropertyValueValidator(-1000, 1000, 2);

        public static DevicePropertyValueValidator TestWeightDataSourceValidator { get; } = new DecimalPropertyValueValidator(-1000, 1000, 2);

        /// <summary>
        /// Four integer digits and two decimals with zero padding, so 1.5 shows as "1.50".
        /// IntegerDigits only matters when UseSignificantFigures is set.
        /// </summary>
        public static IDevicePropertyValueFormatter WeightDataSourceFormatter { get; } = new DecimalValueFormatter(4, 2) { ShowTrailingZeroes = true };

        public static IDevicePropertyValueFormatter MoistureDataSourceFormatter { get; } = new DecimalValueFormatter(2, 1) { ShowTrailingZeroes = true };

        public static IDevicePropertyValueFormatter TestWeightDataSourceFormatter { get; } = new DecimalValueFormatter(2, 1) { ShowTrailingZeroes = true };

        /// <summary>
        /// The backup log formatters keep more decimals than the display ones. This one keeps
        /// three, so 1.5 is written as "1.500".
        /// </summary>
        public static IDevicePropertyValueFormatter WeightDataSourceBackupLogFormatter { get; } = new DecimalValueFormatter(6, 3) { ShowTrailingZeroes = true };

        public static IDevicePropertyValueFormatter MoistureDataSourceBackupLogFormatter { get; } = new DecimalValueFormatter(3, 3) { ShowTrailingZeroes = true };

        public static IDevicePropertyValueFormatter TestWeightDataSourceBackupLogFormatter { get; } = new DecimalValueFormatter(3, 3) { ShowTrailingZeroes = true };
    }

    /// <summary>
    /// Numeric unit codes of older storage; each name is the name of a <see cref="Unit"/>.
    /// </summary>
    public enum OldUnit
    {
        /// <summary>
        /// The declared order sets each numeric code, starting with None at zero, so inserting or
        /// reordering members changes what stored numbers mean.
        /// </summary>
        None,
        Milliseconds,
        Volts,
        Millivolts,
        Microvolts,
        Grams,
        Kilograms,
        Pounds,
        KilogramsPerHectoliter,
        PoundsPerBushel,
        Percent,
        Celsius,
        Farenheit,
        Meter,
        Centimeters,
        Feet,
        Inches,
        CubicCentimeters,
        CubicInches,
        Count,
        Hertz,
        Megahertz,
        KilogramsPerHectare,
        MetricTonsPerHectare,
        PoundsPerAcre,
        TonsPerAcre,
        BushelsPerAcre
    }
}
