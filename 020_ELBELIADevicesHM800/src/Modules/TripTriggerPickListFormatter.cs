using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.HM800.Modules
{
    /// <summary>
    ///     ValueFormatter for getting TriggerType pick list.
    /// </summary>
    /// <seealso cref="PickListValueFormatter" />
    public class TripTriggerPickListFormatter : PickListValueFormatter
    {
        /// <summary>
        ///     Represents a map of TriggerTypes and their display strings.
        /// </summary>
        private readonly Dictionary<string, TripTrigger> _triggerTypesMap;

        /// <summary>
        ///     Initializes a new instance of the <see cref="TripTriggerPickListFormatter" /> class.
        /// </summary>
        public TripTriggerPickListFormatter()
        {
            // Keys are the localized display strings. Two resources with the same text would make
            // this initializer throw ArgumentException when the formatter is constructed.
            _triggerTypesMap = new Dictionary<string, TripTrigger>
                               {
                                   {Resource.TripTriggerDisabled, TripTrigger.Disabled},
                                   {Resource.TripTriggerLeft, TripTrigger.Left},
                                   {Resource.TripTriggerRight, TripTrigger.Right},
                                   {Resource.TripTriggerLeftOrRight, TripTrigger.LeftOrRight}
                               };
        }

        #region PickListValueFormatter implementations

        /// <summary>
        ///     Gets the pick list values.
        /// </summary>
        /// <value>The pick list values.</value>
        public override IList<string> PickListValues
        {
            // The list follows the dictionary's enumeration order, which for this add-only map is
            // in practice the order the entries were inserted.
            get { return _triggerTypesMap.Select(pair => pair.Key).ToList(); }
        }

        /// <summary>
        ///     Gets the integer representation of the current value.
        /// </summary>
        /// <param name="value">The current value.</param>
        /// <returns>System.Int32.</returns>
        public override int? GetValueAsInt(object value)
        {
            // Any other type, including null or a boxed int, gives null rather than a number.
            if (value is TripTrigger)
            {
                return (int) (TripTrigger) value;
            }

            return null;
        }

        /// <summary>
        ///     Gets the string representation of the current value.
        /// </summary>
        /// <param name="value">The current value.</param>
        /// <param name="unit">The current unit.</param>
        /// <returns>System.String.</returns>
        public override string GetValueAsString(object value, Units unit)
        {
            // The unboxing cast throws on null or on any value that is not a TripTrigger. A
            // TripTrigger with no entry in the map gives null.
            return _triggerTypesMap.Where(pair => pair.Value == (TripTrigger) value).Select(pair => pair.Key).FirstOrDefault();
        }

        /// <summary>
        ///     Gets the value from an integer.
        /// </summary>
        /// <param name="value">The int value.</param>
        /// <returns>System.Object.</returns>
        public override object GetValueFromInt(int value)
        {
            // Enum.ToObject does not check range, so an int with no named member still produces a
            // TripTrigger. Formatting it later gives null.
            return (TripTrigger) Enum.ToObject(typeof (TripTrigger), value);
        }

        /// <summary>
        ///     Gets the value from a string.
        /// </summary>
        /// <param name="value">The string value.</param>
        /// <returns>System.Object.</returns>
        public override object GetValueFromString(string value)
        {
            // Matching is exact and case-sensitive. An unknown string gives default(TripTrigger),
            // which is the member whose value is zero, and not null.
            return _triggerTypesMap.Where(pair => pair.Key == value).Select(pair => pair.Value).FirstOrDefault();
        }

        #endregion
    }
}
