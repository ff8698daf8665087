/*
 * Maps a NotificationSeverity to a new vector icon element: Success, Warning and Error get their
 * own icons, and any other value gets a Warning icon drawn with a white foreground. The value must
 * be a boxed NotificationSeverity for the cast to succeed, and converting back always yields null.
 */
using ELBELIA.Alta.Views.VectorImages;
using Mvvm.Overlay.Notification;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Mvvm.Overlay.Views.Converters
{
    public class NotificationSeverityIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            NotificationSeverity severity = (NotificationSeverity) value;
            switch (severity)
            {
                case NotificationSeverity.Success:
                    return new Success();
                case NotificationSeverity.Warning:
                    return new Warning();
                case NotificationSeverity.Error:
                    return new Failure();
                default:
                    return new Warning {Foreground = Brushes.White};
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
