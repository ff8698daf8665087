/*
 * Shows an actuator as text for WPF binding. It prefers a public "DisplayValue" property found by
 * reflection on the runtime type and falls back to the actuator's Name; anything that is not an
 * IActuator passes through unchanged.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;
using ELBELIA.Devices.Actuators;

namespace ELBELIA.ConditionalActionPlugin
{
    public class ActionValueToControlConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IActuator actuator)
            {
                var displayValueProperty = actuator.GetType().GetProperty("DisplayValue");
                if (displayValueProperty != null)
                {
                    // If the property is missing, null or not a string, the code falls through to
                    // Name, so every actuator gets some label.
                    if (displayValueProperty.GetValue(actuator) is string disValue)
                    {
                        return disValue;
                    }
                }

                return actuator.Name;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
