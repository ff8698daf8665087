/*
 * Turns raw numbers from a linear gauge into display text, using the units of the device property
 * given at construction.
 */
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Controls.LinearGauge;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices.HM800
{
    internal class DisplayConverter : ILinearGaugeDisplayConverter
    {
        #region Private Members

        private readonly IDeviceProperty _property;

        #endregion

        #region Constructors

        public DisplayConverter(IDeviceProperty property)
        {
            _property = property;
        }

        #endregion

        #region Implementation of ILinearGaugeDisplayConverter

        public string Convert(IView sender, double value)
        {
            // The sender is ignored. Each call builds a new DecimalValueFormatter(1, 1) that keeps
            // trailing zeroes and passes it, with the property's DevicePropertyUnits, to the
            // shared formatter.
            string display = DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(new DecimalValueFormatter(1, 1) { ShowTrailingZeroes = true }, _property.DevicePropertyUnits, value);
            return display;
        }

        #endregion
    }
}
