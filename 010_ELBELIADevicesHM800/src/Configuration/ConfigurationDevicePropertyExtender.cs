using ELBELIA.Devices.DeviceProperties;
using JS.Common.Logging;
using System;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Alta.Properties;

namespace ELBELIA.Devices.HM800.Configuration
{
    /// <summary>
    /// Creates device properties which build upon one another, representing processed load coefficients from raw voltages.
    /// </summary>
    public sealed class ConfigurationDevicePropertyExtender : IDisposable
    {
        /// <summary>
        /// Name of the load cell 1 weight property.
        /// </summary>
        public const String LoadCell1WeightPropertyName = "LoadCell1Weight";

        /// <summary>
        /// Name of the load cell 2 weight property.
        /// </summary>
        public const String LoadCell2WeightPropertyName = "LoadCell2Weight";

        /// <summary>
        /// Name of the load cell 3 weight property.
        /// </summary>
        public const String LoadCell3WeightPropertyName = "LoadCell3Weight";

        /// <summary>
        /// The device we are wrapping.
        /// </summary>
        private readonly HM800Device _device;

        /// <summary>
        /// Load cell 1 tare value (a-to-d).
        /// </summary>
        private int _lc1Tare;

        /// <summary>
        /// Load cell 2 tare value (a-to-d).
        /// </summary>
        private int _lc2Tare;

        /// <summary>
        /// Load cell 3 tare value (a-to-d).
        /// </summary>
        private int _lc3Tare;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationDevicePropertyExtender"/> class.
        /// </summary>
        /// <param name="device">The <see cref="HM800Device"/> to wrap.</param>
        /// <exception cref="ArgumentNullException">Parameter device is null.</exception>
        public ConfigurationDevicePropertyExtender(HM800Device device)
        {
            // The extender subscribes to events on the device, so it cannot work without one.
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            // Hold ref to device.
            _device = device;

            // 1.  Create weight properties that will calculate weight based on voltage.
            device.RegisterDetachedProperty<Double>(LoadCell1WeightPropertyName,
                new DevicePropertyMetadata(Resource.Load_Cell_1_Weight_ConfigurationDevicePropertyExtender_ConfigurationDevicePropertyExtender),
                new DevicePropertyValueMetadata(GrainGageDataUnits.WeightDataSourceValidator,
                    GrainGageDataUnits.WeightDataSourceFormatter,
                    GrainGageDataUnits.WeightDataSourceUnits)).AsDiagnostic(ReservedPropertyGroupings.WeightGroupings);
            // All three weight properties use the same weight validator, formatter and units and
            // sit in the weight diagnostics grouping; only the name and the display resource
            // differ.
            device.RegisterDetachedProperty<Double>(LoadCell2WeightPropertyName,
                new DevicePropertyMetadata(Resource.Load_Cell_2_Weight_ConfigurationDevicePropertyExtender_ConfigurationDevicePropertyExtender),
                new DevicePropertyValueMetadata(GrainGageDataUnits.WeightDataSourceValidator,
                    GrainGageDataUnits.WeightDataSourceFormatter,
                    GrainGageDataUnits.WeightDataSourceUnits)).AsDiagnostic(ReservedPropertyGroupings.WeightGroupings);
            device.RegisterDetachedProperty<Double>(LoadCell3WeightPropertyName,
                new DevicePropertyMetadata(Resource.Load_Cell_3_Weight_ConfigurationDevicePropertyExtender_ConfigurationDevicePropertyExtender),
                new DevicePropertyValueMetadata(GrainGageDataUnits.WeightDataSourceValidator,
                    GrainGageDataUnits.WeightDataSourceFormatter,
                    GrainGageDataUnits.WeightDataSourceUnits)).AsDiagnostic(ReservedPropertyGroupings.WeightGroupings);

            // 2.  Hook A-to-D properties to perform calculations above.
            device.AnalogModule.GetProperty("LoadCell1Voltage").ValueReceived += WhenLoadCellValue1Received;
            // Voltage events are hooked after the weight properties are registered, so every
            // handler has a target property to set.
            device.AnalogModule.GetProperty("LoadCell2Voltage").ValueReceived += WhenLoadCellValue2Received;
            device.AnalogModule.GetProperty("LoadCell3Voltage").ValueReceived += WhenLoadCellValue3Received;

            // 3.  Hook events to handle tares.
            device.Tared += WhenTareCompletes;

        }

        /// <summary>
        /// When tare values are successfully returned store taring for that load cell into a class member.
        /// </summary>
        /// <param name="sender">Value not used.</param>
        /// <param name="e">Value not used.</param>
        private void WhenTareCompletes(object sender, EventArgs e)
        {
            // Stores the current raw A-to-D reading of each cell as its zero point. Until the
            // first Tared event all three stay 0, so weights are computed from the raw reading.
            _lc1Tare = _device.AnalogModule.LoadCell1Voltage;
            _lc2Tare = _device.AnalogModule.LoadCell2Voltage;
            _lc3Tare = _device.AnalogModule.LoadCell3Voltage;
        }

        /// <summary>
        /// When actual value gets returned calculate and set new property, broadway!
        /// </summary>
        /// <param name="sender">Value not used.</param>
        /// <param name="e">The <see cref="DevicePropertyValueReceivedEventArgs"/> with the updated value.</param>
        private void WhenLoadCellValue1Received(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            // Weight equals coefficient times (raw reading minus tare). For example, a coefficient
            // of 0.5, a reading of 1200 and a tare of 1000 give 0.5 × 200 = 100. A reading below
            // the tare gives a negative weight.
            _device.TrySetPropertyValue(LoadCell1WeightPropertyName, _device.AnalogModule.LoadCell1Coefficient * (Convert.ToDouble(e.Value) - _lc1Tare));
        }

        /// <summary>
        /// When actual value gets returned calculate and set new property, broadway!
        /// </summary>
        /// <param name="sender">Value not used.</param>
        /// <param name="e">The <see cref="DevicePropertyValueReceivedEventArgs"/> with the updated value.</param>
        private void WhenLoadCellValue2Received(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            // Same formula as cell 1, using cell 2's coefficient and tare.
            _device.TrySetPropertyValue(LoadCell2WeightPropertyName, _device.AnalogModule.LoadCell2Coefficient * (Convert.ToDouble(e.Value) - _lc2Tare));
        }

        /// <summary>
        /// When actual value gets returned calculate and set new property, broadway!
        /// </summary>
        /// <param name="sender">Value not used.</param>
        /// <param name="e">The <see cref="DevicePropertyValueReceivedEventArgs"/> with the updated value.</param>
        private void WhenLoadCellValue3Received(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            // Same formula as cell 1, using cell 3's coefficient and tare.
            _device.TrySetPropertyValue(LoadCell3WeightPropertyName, _device.AnalogModule.LoadCell3Coefficient * (Convert.ToDouble(e.Value) - _lc3Tare));
        }

        /// <summary>
        /// Dispose from the device and release obvious references.
        /// </summary>
        public void Dispose()
        {
            // Each handler removed here was added in the constructor, so after this the device
            // stops updating the weight properties and holds no reference back to this extender.
            _device.AnalogModule.GetProperty("LoadCell1Voltage").ValueReceived -= WhenLoadCellValue1Received;
            _device.AnalogModule.GetProperty("LoadCell2Voltage").ValueReceived -= WhenLoadCellValue2Received;
            _device.AnalogModule.GetProperty("LoadCell3Voltage").ValueReceived -= WhenLoadCellValue3Received;
            _device.Tared -= WhenTareCompletes;
        }
    }
}
