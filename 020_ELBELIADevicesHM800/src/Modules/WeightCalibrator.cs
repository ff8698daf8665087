using System;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800.Commands.Executors;

namespace ELBELIA.Devices.HM800.Modules
{
    /// <summary>
    /// Base class that holds the latest load-cell weights and slope/motion voltage, and raises
    /// change events. Subclasses supply the abort, accelerometer calibration and save commands.
    /// </summary>
    public abstract class WeightCalibrator
    {
        /// <summary>
        ///     The logger
        /// </summary>
        private readonly IDeviceLogger _logger;

        /// <summary>
        /// Each cached value starts at 0.0 until its internal setter is called.
        /// </summary>
        private double _loadCell1Weight;
        private double _loadCell2Weight;
        private double _loadCell3Weight;
        private double _slopeAndMotionVoltage;

        /// <summary>
        ///     Initializes a new instance of the <see cref="WeightCalibrator" /> class.
        /// </summary>
        /// <param name="commandExecutor">The command executor.</param>
        /// <param name="logger">The logger.</param>
        /// <exception cref="System.ArgumentNullException">
        ///     commandExecutor
        ///     or
        ///     logger
        /// </exception>
        protected WeightCalibrator(ModuleCommandExecutor commandExecutor, IDeviceLogger logger)
        {
            // commandExecutor is checked before logger, so if both are null the exception names
            // commandExecutor.
            if (commandExecutor == null)
            {
                throw new ArgumentNullException("commandExecutor");
            }

            CommandExecutor = commandExecutor;

            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            _logger = logger;
        }

        /// <summary>
        ///     Occurs when [load cell weight received].
        /// </summary>
        public event EventHandler<CalibrationWeightReceivedEventArgs> LoadCellWeightReceived;

        /// <summary>
        ///     Occurs when [slope and motion voltage received].
        /// </summary>
        public event EventHandler<DevicePropertyValueReceivedEventArgs> SlopeAndMotionVoltageReceived;

        /// <summary>
        ///     Aborts the calibration.
        /// </summary>
        /// <param name="callback">The callback.</param>
        /// <returns>IDeviceCommandResult.</returns>
        public abstract IDeviceCommandResult AbortCalibration(DeviceCommandCallback callback = null);

        /// <summary>
        ///     Calibrates the weight accelerometer.
        /// </summary>
        /// <param name="callback">The callback.</param>
        /// <returns>IDeviceCommandResult.</returns>
        public abstract IDeviceCommandResult CalibrateAccelerometer(DeviceCommandCallback callback = null);

        /// <summary>
        ///     Gets the load cell1 weight.
        /// </summary>
        /// <value>The load cell1 weight.</value>
        public double LoadCell1Weight
        {
            get { return _loadCell1Weight; }
            internal set
            {
                _loadCell1Weight = value;
                // The event is raised on every assignment, even when the value has not changed.
                // Handlers run synchronously on the thread that set the value.
                OnLoadCellWeightReceived(1, value);
            }
        }

        /// <summary>
        ///     Gets the load cell2 weight.
        /// </summary>
        /// <value>The load cell2 weight.</value>
        public double LoadCell2Weight
        {
            get { return _loadCell2Weight; }
            internal set
            {
                _loadCell2Weight = value;
                // The cell number passed to the event is 1-based. This setter reports cell 2.
                OnLoadCellWeightReceived(2, value);
            }
        }

        /// <summary>
        ///     Gets the load cell3 weight.
        /// </summary>
        /// <value>The load cell3 weight.</value>
        public double LoadCell3Weight
        {
            get { return _loadCell3Weight; }
            internal set
            {
                _loadCell3Weight = value;
                // Cell 3 is reported the same way, with the number 3.
                OnLoadCellWeightReceived(3, value);
            }
        }

        /// <summary>
        ///     Gets the logger.
        /// </summary>
        public IDeviceLogger Logger
        {
            get { return _logger; }
        }

        /// <summary>
        ///     Gets the slope and motion voltage.
        /// </summary>
        /// <value>The slope and motion voltage.</value>
        public double SlopeAndMotionVoltage
        {
            get { return _slopeAndMotionVoltage; }
            internal set
            {
                _slopeAndMotionVoltage = value;
                // The event is raised on every assignment, with the same synchronous behaviour as
                // the weight setters.
                OnSlopeAndMotionVoltageReceived(value);
            }
        }

        /// <summary>
        ///     Saves the accelerometer calibration settings.
        /// </summary>
        /// <param name="callback">The callback.</param>
        /// <returns>IDeviceCommandResult.</returns>
        public abstract IDeviceCommandResult SaveAccelerometerCalibrationSettings(DeviceCommandCallback callback = null);

        /// <summary>
        ///     Gets the module command executor.
        /// </summary>
        /// <value>The module command executor.</value>
        protected internal ModuleCommandExecutor CommandExecutor { get; private set; }

        /// <summary>
        ///     Called when [load cell weight received].
        /// </summary>
        /// <param name="loadCell">The load cell.</param>
        /// <param name="weight">The weight.</param>
        protected virtual void OnLoadCellWeightReceived(int loadCell, double weight)
        {
            // The null-conditional invoke skips the call when there are no subscribers. An
            // exception thrown by a handler propagates to the property setter.
            LoadCellWeightReceived?.Invoke(this, new CalibrationWeightReceivedEventArgs(loadCell, weight));
        }

        /// <summary>
        ///     Called when [slope and motion voltage received].
        /// </summary>
        /// <param name="voltage">The voltage value.</param>
        protected virtual void OnSlopeAndMotionVoltageReceived(double voltage)
        {
            // The voltage is reported with false as the second event argument.
            SlopeAndMotionVoltageReceived?.Invoke(this, new DevicePropertyValueReceivedEventArgs(voltage, false));
        }
    }
}
