/*
 * Turns a raw linear-gauge value into display text in the units of the device property passed to
 * the constructor. A new DecimalValueFormatter with trailing zeroes shown is built on every call.
 */
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Controls.LinearGauge;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices.HM800
{
   internal class DisplayConverter : ILinearGaugeDisplayConverter
   {
      private readonly IDeviceProperty _property;

      public DisplayConverter(IDeviceProperty property)
      {
         _property = property;
      }

      public string Convert(IView sender, double value)
      {
         // A null property passes null units to the formatter.
         return DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(new DecimalValueFormatter(1, 1) { ShowTrailingZeroes = true }, _property?.DevicePropertyUnits, value);
      }
   }
}
