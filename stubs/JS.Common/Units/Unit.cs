// Stand-in for JS.Common.Units.Unit of the maker's common library JS.Common (named SELVEREN.Common.Units in some files).
using System;
using System.Collections.Generic;
using System.Linq;

namespace JS.Common.Units
{
    /// <summary>
    /// A unit of measure: a name, short display text, and how it converts to the base unit of its
    /// quantity (base = value * Factor + Offset). Units are registered by name.
    /// </summary>
    public sealed class Unit : IEquatable<Unit>
    {
        private static readonly Dictionary<string, Unit> Registered = new Dictionary<string, Unit>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Unit> Known = new Dictionary<string, Unit>(StringComparer.OrdinalIgnoreCase);

        public static readonly Unit None = Define("None", string.Empty, "None", 1);
        public static readonly Unit Count = Define("Count", string.Empty, "Count", 1);
        public static readonly Unit Percent = Define("Percent", "%", "Percent", 1);
        public static readonly Unit QValue = Define("QValue", "Q", "QValue", 1);
        public static readonly Unit DeviceCoefficient = Define("DeviceCoefficient", string.Empty, "DeviceCoefficient", 1);
        public static readonly Unit NegativeDeviceCoefficient = Define("NegativeDeviceCoefficient", string.Empty, "DeviceCoefficient", -1);
        public static readonly Unit Bytes = Define("Bytes", "B", "Bytes", 1);
        public static readonly Unit Packets = Define("Packets", "pkts", "Packets", 1);

        public static readonly Unit Milliseconds = Define("Milliseconds", "ms", "Time", 0.001);

        public static readonly Unit Volts = Define("Volts", "V", "Voltage", 1);
        public static readonly Unit Millivolts = Define("Millivolts", "mV", "Voltage", 0.001);
        public static readonly Unit Microvolts = Define("Microvolts", "µV", "Voltage", 0.000001);

        public static readonly Unit Hertz = Define("Hertz", "Hz", "Frequency", 1);
        public static readonly Unit Megahertz = Define("Megahertz", "MHz", "Frequency", 1000000);

        public static readonly Unit Grams = Define("Grams", "g", "Mass", 0.001);
        public static readonly Unit Kilograms = Define("Kilograms", "kg", "Mass", 1);
        public static readonly Unit Pounds = Define("Pounds", "lb", "Mass", 0.45359237);

        public static readonly Unit KilogramsPerHectoliter = Define("KilogramsPerHectoliter", "kg/hl", "Density", 1);
        public static readonly Unit GramsPerHectoliter = Define("GramsPerHectoliter", "g/hl", "Density", 0.001);
        public static readonly Unit PoundsPerBushel = Define("PoundsPerBushel", "lb/bu", "Density", 0.45359237 / 0.3523907016688);

        public static readonly Unit CubicCentimeters = Define("CubicCentimeters", "cc", "Volume", 1);
        public static readonly Unit CubicInches = Define("CubicInches", "in³", "Volume", 16.387064);

        public static readonly Unit Meter = Define("Meter", "m", "Length", 1);
        public static readonly Unit Centimeters = Define("Centimeters", "cm", "Length", 0.01);
        public static readonly Unit Millimeter = Define("Millimeter", "mm", "Length", 0.001);
        public static readonly Unit Feet = Define("Feet", "ft", "Length", 0.3048);
        public static readonly Unit Inches = Define("Inches", "in", "Length", 0.0254);

        public static readonly Unit KilogramsPerHectare = Define("KilogramsPerHectare", "kg/ha", "Yield", 1);
        public static readonly Unit MetricTonsPerHectare = Define("MetricTonsPerHectare", "t/ha", "Yield", 1000);
        public static readonly Unit PoundsPerAcre = Define("PoundsPerAcre", "lb/ac", "Yield", 0.45359237 / 0.40468564224);
        public static readonly Unit TonsPerAcre = Define("TonsPerAcre", "ton/ac", "Yield", 2000 * 0.45359237 / 0.40468564224);
        public static readonly Unit BushelsPerAcre = Define("BushelsPerAcre", "bu/ac", "YieldVolume", 1);

        public static readonly Unit Celsius = Define("Celsius", "°C", "Temperature", 1);
        public static readonly Unit Celcius = Celsius;
        public static readonly Unit Farenheit = Define("Farenheit", "°F", "Temperature", 5.0 / 9.0, -32 * 5.0 / 9.0);

        private Unit(string name, string shortDisplay, string quantity, double factor, double offset)
        {
            Name = name;
            ShortDisplay = shortDisplay;
            Quantity = quantity;
            Factor = factor;
            Offset = offset;
        }

        public string Name { get; }

        public string ShortDisplay { get; }

        public string DisplayName => Name;

        /// <summary>The quantity measured; only units of the same quantity convert into each other.</summary>
        public string Quantity { get; }

        public double Factor { get; }

        public double Offset { get; }

        private static Unit Define(string name, string shortDisplay, string quantity, double factor, double offset = 0)
        {
            var unit = new Unit(name, shortDisplay, quantity, factor, offset);
            Known[name] = unit;
            Registered[name] = unit;
            return unit;
        }

        /// <summary>A unit nothing knows, carrying its name so it survives a save.</summary>
        public static Unit Unknown(string name)
        {
            return new Unit(name, name, "Unknown:" + name, 1, 0);
        }

        public static bool IsRegistered(string name)
        {
            lock (Registered)
            {
                return name != null && Registered.ContainsKey(name);
            }
        }

        public static Unit GetRegistered(string name)
        {
            lock (Registered)
            {
                return Registered.TryGetValue(name, out var unit) ? unit : null;
            }
        }

        /// <summary>Finds a known unit by name or short display and registers it.</summary>
        public static bool TryFindAndRegisterUnit(string name, out Unit unit)
        {
            unit = null;
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            lock (Registered)
            {
                if (!Known.TryGetValue(name, out unit))
                {
                    unit = Known.Values.FirstOrDefault(u => string.Equals(u.ShortDisplay, name, StringComparison.OrdinalIgnoreCase) && u.ShortDisplay.Length > 0);
                }

                if (unit == null)
                {
                    return false;
                }

                Registered[name] = unit;
                return true;
            }
        }

        public double ToBase(double value) => value * Factor + Offset;

        public double FromBase(double value) => (value - Offset) / Factor;

        public string ToShortString() => ShortDisplay;

        public string ToLongString() => Name;

        public override string ToString() => Name;

        public bool Equals(Unit other) => other is not null && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object obj) => Equals(obj as Unit);

        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Name ?? string.Empty);

        public static bool operator ==(Unit left, Unit right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(Unit left, Unit right) => !(left == right);
    }
}
