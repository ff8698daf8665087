/*
 * Converts between actuator objects and their display strings for device properties: formatting
 * takes an actuator's name, and parsing looks the name up among the provider's current actuators.
 */
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices.HM800.Modules
{
    internal class ActuatorFormatter : IDevicePropertyValueFormatter
    {
        #region Fields

        private readonly IActuatorProvider _actuatorProvider;

        #endregion Fields

        #region Constructors

        public ActuatorFormatter(IActuatorProvider actuatorProvider)
        {
            _actuatorProvider = actuatorProvider;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The unit is ignored; a value that is not an actuator falls back to ToString, and null
        /// stays null.
        /// </summary>
        public string GetValueAsString(object value, Units unit)
        {
            var act = value as IActuator;

            if (act != null)
            {
                return act.Name;
            }

            return value == null ? null : value.ToString();
        }

        /// <summary>
        /// Linear, case-sensitive search of the provider's actuators on each call; the first
        /// actuator with a matching name wins, and an unmatched name returns null.
        /// </summary>
        public object GetValueFromString(string value)
        {
            foreach (var actuator in _actuatorProvider.Actuators)
            {
                if (actuator.Name == value)
                {
                    return actuator;
                }
            }

            return null;
        }

        #endregion Methods
    }
}
