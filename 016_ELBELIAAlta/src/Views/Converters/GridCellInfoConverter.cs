/*
 * Reads per-cell display data for a DataGrid bound to a DataTable whose cells hold GridCellInfo
 * objects. The converter receives the cell itself and finds the GridCellInfo at the column's
 * display position in the row. It then returns the property named by the parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace ELBELIA.Alta.Views.Converters
{
    /// <summary>
    /// Holds a brush and the RangeRow string for one grid cell.
    /// </summary>
    public class GridCellInfo
    {
        public SolidColorBrush CellBackgroundColor { get; set; }
        public string RangeRow { get; set; }
    }

    [ValueConversion(typeof(DataGridCell), typeof(object))]
    public class GridCellInfoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The type check is exact, so a subclass of DataGridCell gets UnsetValue.
            if (value.GetType() == typeof(DataGridCell))
            {
                var cell = (DataGridCell)value;
                // DisplayIndex follows the column's on-screen position, so if a column is moved
                // the item read from the row changes with it.
                int index = cell.Column.DisplayIndex;
                var rowView = (System.Data.DataRowView)cell.DataContext;
                // The cast throws if the row item at that index is not a GridCellInfo.
                GridCellInfo rangeRow = (GridCellInfo)rowView.Row[index];

                if (parameter.ToString() == "RangeRow")
                {
                    return rangeRow.RangeRow;
                }

                if (parameter.ToString() == "CellBackgroundColor")
                {
                    return rangeRow.CellBackgroundColor;
                }

                // A parameter naming neither property gives null.
                return null;
            }

            // UnsetValue makes the binding use its fallback value.
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
