/*
 * Chooses a Material Design pack icon for a notification severity. Success, Attention, Warning and
 * Error each map to their own icon, and any other severity or non-severity value gets the
 * help-circle icon. Conversion works in one direction only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using DorneBex.Mvvm.Notification;
using MaterialDesignThemes.Wpf;

namespace ELBELIA.Alta.Views.Converters
{
    internal class NotificationSeverityToPackIconKindConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is NotificationSeverity severity)
            {
                // Severities without a case fall through to the default icon below.
                switch (severity)
                {
                    case NotificationSeverity.Success: return PackIconKind.CheckCircle;
                    case NotificationSeverity.Attention: return PackIconKind.PriorityHigh;
                    case NotificationSeverity.Warning: return PackIconKind.AlertOutline;
                    case NotificationSeverity.Error: return PackIconKind.AlertCircleOutline;
                }
            }

            return PackIconKind.HelpCircle;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
