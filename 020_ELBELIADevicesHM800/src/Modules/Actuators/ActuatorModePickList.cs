/*
 * Maps the actuator module modes to localized display strings for a pick list, and converts
 * between a mode, its integer value and its text. The dictionary built in the constructor is the
 * one table that both string lookups scan. The integer conversions go straight through the enum
 * and do not consult it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800.Properties;

namespace ELBELIA.Devices.HM800.Modules.Actuators
{
    /// <inheritdoc />
    public class ActuatorModePickList : PickListValueFormatter
    {
        /// <summary>
        ///     Pick List Values and corresponding Actuator Mode enumeration.
        /// </summary>
        private readonly Dictionary<string, ActuatorModuleMode> _pickListValues;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ActuatorModePickList" /> class.
        /// </summary>
        public ActuatorModePickList()
        {
            // The keys are resource strings, so two resources with the same text would make this
            // initializer throw ArgumentException on the duplicate key. Only three modes are
            // listed, so any other mode has no display text.
            _pickListValues = new Dictionary<string, ActuatorModuleMode>
                              {
                                  {Resources.ActuatorModePickList_ActuatorModePickList_Actuator, ActuatorModuleMode.Actuator},
                                  {Resources.ActuatorModePickList_ActuatorModePickList_Planter_1, ActuatorModuleMode.Planter0},
                                  {Resources.ActuatorModePickList_ActuatorModePickList_Planter_2, ActuatorModuleMode.Planter270}
                              };
        }

        #region PickListValueFormatter Interface

        /// <inheritdoc />
        public override IList<string> PickListValues => _pickListValues.Select(pair => pair.Key).ToList();

        /// <inheritdoc />
        public override int? GetValueAsInt(object value)
        {
            // A value that is not a boxed ActuatorModuleMode, including null, gives null instead
            // of throwing.
            return value is ActuatorModuleMode ? (int?) (ActuatorModuleMode) value : null;
        }

        /// <inheritdoc />
        public override string GetValueAsString(object value, Units units)
        {
            // A mode missing from the table gives null. Unboxing null throws
            // NullReferenceException, and a boxed value of another type throws
            // InvalidCastException.
            return _pickListValues.Where(pair => pair.Value == (ActuatorModuleMode) value).Select(pair => pair.Key).FirstOrDefault();
        }

        /// <inheritdoc />
        public override object GetValueFromInt(int value)
        {
            // Enum.ToObject accepts any int, so for example 99 becomes a mode value with no named
            // member.
            return (ActuatorModuleMode) Enum.ToObject(typeof (ActuatorModuleMode), value);
        }

        /// <inheritdoc />
        public override object GetValueFromString(string value)
        {
            // Unknown text falls through to the enum's zero value, boxed, and never to null.
            return _pickListValues.Where(pair => pair.Key == value).Select(pair => pair.Value).FirstOrDefault();
        }

        #endregion
    }
}
