/*
 * Gives each GridView column an equal share of a ListView's actual width. For example, a width of
 * 600 with 4 columns gives 150.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ELBELIA.Alta.Views.Converters
{
    public class GridViewWidthConverter : IValueConverter
    {
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            var listView = o as ListView;
            if (listView?.View is GridView gridView)
            {
                return listView.ActualWidth / gridView.Columns.Count;
            }

            // Any value other than a ListView with a GridView gives 100, boxed as an int rather
            // than a double.
            return 100;
        }

        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
