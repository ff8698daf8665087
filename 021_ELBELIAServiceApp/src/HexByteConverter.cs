using System;
using System.Globalization;
using System.Windows.Data;

namespace ELBELIA.ServiceApp
{
  /// <summary>
  /// Hex Byte Converter
  /// </summary>
  public class HexByteConverter : IValueConverter
  {
    /// <summary>
    /// Converts a value.
    /// </summary>
    /// <param name="value">The value produced by the binding source.</param>
    /// <param name="targetType">The type of the binding target property.</param>
    /// <param name="parameter">The converter parameter to use.</param>
    /// <param name="culture">The culture to use in the converter.</param>
    /// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      try
      {
        // Non-numeric values and values outside 0–255 make ToByte throw, and the input is then
        // returned unchanged. "X" adds no padding: 10 becomes "A", 255 becomes "FF".
        return System.Convert.ToByte(value).ToString("X", culture);
      }
      catch (Exception)
      {
        return value;
      }
    }

    /// <summary>
    /// Converts a value.
    /// </summary>
    /// <param name="value">The value that is produced by the binding target.</param>
    /// <param name="targetType">The type to convert to.</param>
    /// <param name="parameter">The converter parameter to use.</param>
    /// <param name="culture">The culture to use in the converter.</param>
    /// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      try
      {
        // HexNumber accepts bare hex digits only, so "0x1A" fails, and "100" overflows a byte. On
        // failure, including null input, the original value is handed back.
        return byte.Parse(value.ToString(), NumberStyles.HexNumber, culture);
      }
      catch (Exception)
      {
        return value;
      }
    }
  }
}
