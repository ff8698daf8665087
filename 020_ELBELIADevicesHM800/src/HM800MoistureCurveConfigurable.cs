using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ELBELIA.Devices.HM800 {
    /// <summary>
    ///     Provides access to the moisture curve the following device can use
    /// </summary>
    public sealed class HM800MoistureCurveConfigurable : IMoistureCurveConfigurable, ICalibrationCycle, IDisposable {
        /// <summary>
        /// Curves are kept as "&lt;name&gt;.xml" files in the curve directory; a curve's name is
        /// its file name without the extension.
        /// </summary>
        private readonly IHM800Device _device;
        private readonly string _moistureCurveDirectory;

        /// <summary>
        ///     Initializes a new instance of the <see cref="HM800MoistureCurveConfigurable" /> class.
        /// </summary>
        /// <param name="device">IHM800Device used to talk to device API to set curve.</param>
        /// <param name="moistureCurveDirectory">Directory where .XML files will be searched.</param>
        /// <param name="calibrator">
        ///     If provided, the <see cref="HM800MoistureCurveConfigurable" />'s functionality will be
        ///     supplemented with calibration-related features.
        /// </param>
        public HM800MoistureCurveConfigurable(IHM800Device device, string moistureCurveDirectory, Calibration.ICalibrator calibrator = null) {
            if (device == null) {
                throw new ArgumentNullException("device");
            }

            if (string.IsNullOrEmpty(moistureCurveDirectory)) {
                throw new ArgumentNullException("moistureCurveDirectory");
            }

            _device = device;
            _moistureCurveDirectory = moistureCurveDirectory;
            Calibrator = calibrator;
            // Subscribed here and removed in Dispose; without Dispose the device keeps this
            // instance alive and keeps calling it on enable.
            _device.Enabled += WhenDeviceIsEnabled;
        }

        public string MoistureCurveDirectory {
            get { return _moistureCurveDirectory; }
        }

        public bool IsLinearCurveDevice {
            // Only the device's runtime type decides this.
            get { return (_device is H2LegacyDevice); }
        }
        /// <summary>
        ///     Gets the name the calibration module should display
        /// </summary>
        public string DisplayName {
            get { return null; }
        }
        /// <summary>
        ///     Gets a sub-title of the calibration module
        /// </summary>
        public string SubTitle {
            get { return null; }
        }
        /// <summary>
        ///     Gets the calibration provider associated with the moisture curve provider
        /// </summary>
        public Calibration.ICalibrator Calibrator { get; private set; }
        /// <summary>
        ///     Gets a reference to the device's active moisture curve.
        /// </summary>
        public MoistureCurve ActiveCurve {
            get { return _device.MoistureCurveProvider.MoistureCurve; }
        }

        public DeviceProperties.IDataSourceProperty MoistureDataSource {
            get { return _device.MoistureDataSource; }
        }

        public DeviceProperties.IDeviceProperty MoistureProbeTemperatureProperty {
            get { return _device.MoistureCurveProvider.ProbeTemperatureProperty; }
        }

        public DeviceProperties.IDeviceProperty MoistureVoltageProperty {
            get { return _device.MoistureCurveProvider.MoistureVoltageProperty; }
        }
        /// <summary>
        ///     Instructs the device to download and activate the moisture curve identified by <paramref name="curveName" /> (an
        ///     XML file).
        /// </summary>
        public void ActivateCurve(string curveName) {
            MoistureCurve curve = GetCurve(curveName);
            ActivateCurve(curve);
        }
        public void ActivateCurve(MoistureCurve curve) {
            // Skips the download when the device already holds an equal curve, so repeated
            // activation costs no device traffic.
            if (_device.MoistureCurveProvider.MoistureCurve == null || !MoistureCurve.AreSame(_device.MoistureCurveProvider.MoistureCurve, curve)) {
                // Waits up to 5000 ms; a timeout or failure throws, so the caller does not take the
                // curve as active.
                IDeviceCommandResult result = _device.MoistureCurveProvider.LoadMoistureCurve(curve, null);
                if (Devices.Commands.CommandHandler.WaitOnResult(result, false, 5000) != Devices.Commands.CommandHandlerWaitResult.Success) {
                    throw new DeviceCommandException(Devices.Properties.Resource.AnalogErrorLoadMoistureCurve, result.Exception);
                }
            } else {
                _device.Logger.InfoFormatted("The active curve is already set to {0}", curve.Name);
            }
        }
        /// <summary>
        ///     Deletes the moisture curve, identified by <paramref name="curveName" />, from the local cache. This has no effect
        ///     on a curve
        ///     that has been downloaded to an device.
        /// </summary>
        public void DeleteCurve(string curveName) {
            // No existing file is not an error, so deleting twice is harmless.
            string fileName = string.Format("{0}{1}", curveName, ".xml");

            string filePath = Path.Combine(_moistureCurveDirectory, fileName);

            if (File.Exists(filePath)) {
                File.Delete(filePath);
            }
        }

        public void Dispose() {
            _device.Enabled -= WhenDeviceIsEnabled;
        }

        public IList<string> GetAvailableMoistureCurveNames() {
            var retval = new List<string>();

            // A missing directory gives an empty list rather than an exception.
            if (!string.IsNullOrEmpty(_moistureCurveDirectory) && Directory.Exists(_moistureCurveDirectory)) {
                // Names come from the file names, not from the curve contents, so a renamed file
                // lists under its new name.
                retval.AddRange(Directory.EnumerateFiles(_moistureCurveDirectory, string.Format("*{0}", ".xml"))
                    .Select(Path.GetFileNameWithoutExtension));
            }

            return retval;
        }
        /// <summary>
        ///     Determines whether the specified curve has been cached locally.
        /// </summary>
        /// <param name="curveName">Name of the curve.</param>
        /// <returns>
        ///     <c>true</c> if the specified curve has been cached locally; otherwise, <c>false</c>.
        /// </returns>
        public bool HasCurve(string curveName) {
            string curveFileName = string.Format("{0}{1}", curveName, ".xml");
            return File.Exists(Path.Combine(_moistureCurveDirectory, curveFileName));
        }
        /// <summary>
        ///     Loads the MoistureCurve identified by the specified name, relative to configured cache.
        /// </summary>
        /// <param name="curveName">Name of the curve.</param>
        /// <returns>MoistureCurve.</returns>
        /// <exception cref="System.IO.FileNotFoundException"></exception>
        public MoistureCurve GetCurve(string curveName) {
            string curveFileName = string.Format("{0}{1}", curveName, ".xml");
            string curveFilePath = Path.Combine(_moistureCurveDirectory, curveFileName);

            // Checked up front so a missing curve gives a localized message naming the curve
            // instead of a bare file error.
            if (!File.Exists(curveFilePath)) {
                throw new FileNotFoundException(string.Format(Properties.Resources.HM800MoistureCurveConfigurable_GetCurve_The_moisture_curve___0___does_not_exist_, curveName));
            }

            return MoistureCurve.Deserialize(curveFilePath);
        }

        /// <summary>
        ///     Retrieves the device's active calibration curve and replaces any other instances.
        /// </summary>
        public bool RefreshActiveCurve() {
            // Refreshes the active curve by reading it back from the device; the wait below allows
            // 8000 ms.
            IDeviceCommandResult commandResult = _device.MoistureCurveProvider.RetrieveMoistureCurve(null);

            // If we don't receive a response from the grainGage to set the moisture curve, retry one time
            // If the grainGage still doesnt respond, then come up with an error, but dont throw an exception as this is usually called from the enabled event
            var commandHandlerWaitResult = Devices.Commands.CommandHandler.WaitOnResult(commandResult, false, 8000);

            // On an abort, the first call marks the result as handled and retries once with a
            // fresh command; if that retry does not complete, the refresh fails.
            if (commandHandlerWaitResult == Devices.Commands.CommandHandlerWaitResult.Aborted) {
                // See if we should handle this ourselves.
                if (!commandResult.ErrorDecisionHandled) {
                    _device.Logger.Warn("Retrying refresh of graingage moisture curve");
                    //Command aborted, we are handling it, set handled to true and retry the refresh.
                    commandResult.ErrorDecisionHandled = true;
                    var retryWaitResult = Devices.Commands.CommandHandler.WaitOnResult(_device.MoistureCurveProvider.RetrieveMoistureCurve(null), false, 8000);
                    if (retryWaitResult != Devices.Commands.CommandHandlerWaitResult.Completed) {
                        _device.Logger.ErrorFormatted("Failed to refresh active moisture curve from graingage: {0}", retryWaitResult);
                        return false;
                    }

                    return true;
                }

                // Another handler took the decision, so this counts as success even though no
                // curve was read.
                _device.Logger.Warn("Somewhere else handled the retry of the moisture curve refresh");
                return true;
            } else if (commandHandlerWaitResult != Devices.Commands.CommandHandlerWaitResult.Completed) {
                _device.Logger.ErrorFormatted("Failed to refresh active moisture curve from graingage: {0}", commandHandlerWaitResult);
                return false;
            }

            return true;
        }

        public void RunCalibrationCycle() {
            _device.RunCalibrationCycle();
        }

        public void UpdateCurve(MoistureCurve moistureCurve) {
            // The file name is taken from the curve's Name, so a curve saved under a new name
            // leaves the old file in place.
            string curveFileName = string.Format("{0}{1}", moistureCurve.Name, ".xml");
            string curveFilePath = Path.Combine(_moistureCurveDirectory, curveFileName);

            if (File.Exists(curveFilePath)) {
                _device.Logger.InfoFormatted("Overwritting moisture curve found at {0}", curveFilePath);
            }

            // An existing file with that name is replaced; the log line above is the only notice.
            MoistureCurve.Serialize(curveFilePath, moistureCurve);
        }

        private void WhenDeviceIsEnabled(object sender, EnabledEventArgs e) {
            // Only fetched when no curve is known yet, so an enable after a curve was read skips
            // device traffic.
            if (ActiveCurve == null) {
                if (!RefreshActiveCurve()) {
                    // A first connect fails hard when the curve cannot be read, while a reconnect
                    // only logs a warning and keeps going.
                    if (!e.IsReconnect) {
                        throw new DeviceEnableException(Properties.Resources.HM800MoistureCurveConfigurable_WhenDeviceIsEnabled_Could_not_retrieve_moisture_curve___Possible_communiation_failure_);
                    }

                    _device.Logger.Warn("Failed to refresh active moisture curve when device reconnected.");
                }
            }
        }
    }
}
