using ELBELIA.Devices.Calibration;
using System;
using System.Collections.Generic;
using System.IO;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800.Python;
using ELBELIA.Devices.Scripting;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Builds the calibrator list once, in the constructor; later changes to the script folders are
    /// not picked up.
    /// </summary>
    public class HM800CalibratorProvider : ICalibratorProvider
    {
        private const string CalibrationModuleRelativePath = "Calibration";
        private readonly string _calibrationModuleRoot;
        private readonly IDeviceLogger _logger;

        private readonly List<ICalibrator> _calibrators;
        private readonly IHM800Device _device;
        private readonly string _deviceRoot;

        public HM800CalibratorProvider(IHM800Device device, IDeviceLogger logger, string deviceRoot, params Tuple<string, string, string>[] configs)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            if (string.IsNullOrEmpty(deviceRoot))
            {
                throw new ArgumentNullException("deviceRoot");
            }

            _device = device;
            _logger = logger;
            _deviceRoot = deviceRoot;

            // Add calibration directories to the script paths
            _calibrationModuleRoot = Path.Combine(_device.ScriptRoot, CalibrationModuleRelativePath);
            // The resource calibration folder must be on both search paths before any script is
            // loaded, or scripts that import its modules fail to load.
            HM800ResourceModule.AddSearchPath(_calibrationModuleRoot);
            device.ScriptRunner.AddModulePath(_calibrationModuleRoot);

            try
            {
                // A failure here is logged and rethrown, so the provider is never built with a
                // partial list.
                _calibrators = GetScriptedCalibrators(configs);
            }
            catch (Exception e)
            {
                // configs is an array, so this formats as the array type name rather than the
                // script names.
                _logger.ErrorFormatted("GetScripted calibrator '{0}' failed. ex:{1} ", configs, e.Message);
                throw;
            }
        }


        public IList<ICalibrator> Calibrators
        {
            get { return _calibrators; }
        }


        public bool IsDiagnosticsEnabled
        {
            get { return _device.IsDiagnosticsEnabled; }
            set
            {
                if (value)
                {
                    _device.EnableDiagnostics();
                }
                else
                {
                    _device.DisableDiagnostics();
                }
            }
        }

        /// <summary>
        /// Return the hm800 ScriptConfiguration for a given script path and class name
        /// </summary>
        /// <param name="scriptPath"></param>
        /// <param name="className"></param>
        /// <returns></returns>
        protected ScriptConfiguration GetHM800ScriptConfiguration(string scriptPath,
                                                                  string className)
        {
            var scriptConfig = new ScriptConfiguration(scriptPath, _logger) {ClassName = className};
            scriptConfig.AddAssemblyRequirement("ELBELIA.Devices.HM800");
            scriptConfig.AddHeaderItem("from ELBELIA.Devices.HM800 import *");
            scriptConfig.AddHeaderItem("from ELBELIA.Devices.HM800.Modules import *");
            return scriptConfig;
        }


        /// <summary>
        /// Return a list of calibrators created from scripts in the device root module
        /// </summary>
        /// <param name="scriptConfig"></param>
        /// <returns></returns>
        protected List<ICalibrator> GetScriptedCalibrators(
            IEnumerable<Tuple<string, string, string>> scriptConfig)
        {
            // Create a list of calibrators
            List<ICalibrator> calibrators = new List<ICalibrator>();

            // Calculate the root calibration directory
            var moduleRoot = Path.Combine(_deviceRoot, CalibrationModuleRelativePath);
            // Include the root calibration directory in the script paths
            HM800ResourceModule.AddSearchPath(moduleRoot);

            // Attempt to create each calibrator
            foreach (var scriptConfigItem in scriptConfig)
            {
                // First try to load a calibrator from the device root path
                var calibratorFileName = Path.Combine(moduleRoot, scriptConfigItem.Item1);
                // Item1 is the file name relative to the calibration folder, Item2 the script
                // class and Item3 the display name.
                var calibrator = LoadScriptedCalibrator(calibratorFileName, scriptConfigItem.Item2, scriptConfigItem.Item3);

                // A file in the device root calibration folder takes precedence over one of the
                // same name in the resource folder.
                if (calibrator == null)
                {
                    // Next try to load from the resource path
                    calibratorFileName = Path.Combine(_calibrationModuleRoot, scriptConfigItem.Item1);
                    calibrator = LoadScriptedCalibrator(calibratorFileName, scriptConfigItem.Item2, scriptConfigItem.Item3);
                }
                

                // A config whose file exists in neither folder is skipped without error, so the
                // list may be shorter than configs or empty.
                if (calibrator != null)
                {
                    calibrators.Add(calibrator);
                }
            }

            return calibrators;
        }

        /// <summary>
        /// Load a scripted calibrator. The calibrator is null if there is load error
        /// </summary>
        /// <param name="scriptFilePath">The calibrator filename</param>
        /// <param name="className">The calibrator class name</param>
        /// <param name="calibratorName">The display name</param>
        /// <returns></returns>
        protected ICalibrator LoadScriptedCalibrator(string scriptFilePath, string className, string calibratorName)
        {
            ICalibrator calibrator = null;

            // Only a missing file yields null here; errors raised while building the calibrator
            // propagate to the constructor.
            if (File.Exists(scriptFilePath))
            {
                // The cast requires the device to be a ScriptedDevice and throws
                // InvalidCastException otherwise.
                calibrator =
                    new ScriptedCalibrator(
                        GetHM800ScriptConfiguration(scriptFilePath, className),
                        calibratorName, (ScriptedDevice)_device);
            }

            return calibrator;
        }
    }
}
