/*
 * Maps a ConditionOperators value to the symbol shown for it in WPF bindings; for example,
 * GreaterThanOrEqual becomes ">=". Null gives null.
 */
using System;
using System.Windows.Data;

namespace ELBELIA.ConditionalActionPlugin
{
    public class OperatorToControlConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            // A value of any other type is returned unchanged rather than converted.
            if (!(value is ConditionOperators))
            {
                return value;
            }

            var opr = (ConditionOperators)value;
            switch (opr)
            {    
                case ConditionOperators.Equal:
                    return "=";
                case ConditionOperators.GreaterThan:
                    return ">";
                case ConditionOperators.LessThan:
                    return "<";
                case ConditionOperators.GreaterThanOrEqual:
                    return ">=";       
                case ConditionOperators.LessThanOrEqual:
                    return "<=";           
                case ConditionOperators.NotEqual:
                    return "!=";
                case ConditionOperators.Contains:
                    return "contains";
                // A value outside the seven named members, such as an integer cast to the enum,
                // throws instead of returning text.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
