/*
 * Maps a boolean binding value to an opacity: true gives full opacity 1 and false dims to 0.45.
 * Any non-boolean value, including null, also gives 1. Converting back is not supported and
 * throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ELBELIA.Devices.HM800
{
    public class BooleanToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value is bool value2)
            {
                if (value2)
                {
                    return 1;
                }
                return 0.45;
            }
            return 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
