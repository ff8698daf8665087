namespace ELBELIA.Devices.HM800.Commands.Executors
{
    using System;
    using System.Resources;

    using ELBELIA.Devices.Commands;
    using ELBELIA.Devices.HM800.Modules;
    
    /// <summary>
    /// The bulk descent sensor process.
    /// </summary>
    public class BDSCommandExecutor : KernelCommandExecutor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BDSCommandExecutor"/> class.
        /// </summary>
        /// <param name="bdsCommands">
        /// The BDS commands.
        /// </param>
        /// <param name="kernelCommands">
        /// The kernel commands.
        /// </param>
        /// <param name="moduleAddress">
        /// The module address.
        /// </param>
        /// <param name="moduleName">
        /// The module name.
        /// </param>
        /// <param name="logger">
        /// The logger.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if bdsCommands is null
        /// </exception>
        public BDSCommandExecutor(
            IBDSCommands bdsCommands,
            IKernelCommands kernelCommands,
            byte moduleAddress,
            string moduleName,
            IDeviceLogger logger)
            : base(kernelCommands, moduleAddress, moduleName, logger)
        {
            // Kernel command validation is left to the base constructor.
            if (bdsCommands == null)
            {
                throw new ArgumentNullException(nameof(bdsCommands));
            }

            this.BDSCommands = bdsCommands;

            // Register all of the exceptions that can get transformed
            this.RegisterExceptionTransform(
                (int)BDSCommandKey.RetrieveSettings,
                exception => new HM800CommandFailedException(
                    Devices.Properties.Resource.BDSErrorGetSettings,
                    exception));
            // No lock exclusions are registered, so every BDS command may overlap any other.
            this.RegisterExceptionTransform(
                (int)BDSCommandKey.CheckTare,
                exception => new HM800CommandFailedException(
                    Devices.Properties.Resource.BDSErrorCheckTare,
                    exception));
            this.RegisterExceptionTransform(
                (int)BDSCommandKey.Tare,
                exception => new HM800CommandFailedException(
                    Devices.Properties.Resource.BDSErrorTare,
                    exception));
            this.RegisterExceptionTransform(
                (int)BDSCommandKey.StoreSettings,
                exception => new HM800CommandFailedException(
                    Devices.Properties.Resource.BDSErrorSetSettings,
                    exception));
            this.RegisterExceptionTransform(
                (int)BDSCommandKey.RetrieveData,
                exception => new HM800CommandFailedException(
                    Devices.Properties.Resource.BDSErrorGetData,
                    exception));
            this.RegisterExceptionTransform(
                (int)BDSCommandKey.ResetSettings,
                exception => new HM800CommandFailedException(
                    Devices.Properties.Resource.BDSErrorResetSettings,
                    exception));
        }
        #region Properties
        /// <summary>
        /// Gets the set of commands that can be executed on an BDS.
        /// </summary>
        /// <value>
        /// An object of type <see cref="IBDSCommands"/> that encapsulates the set of commands
        /// that can be executed on an BDS.
        /// </value>
        protected internal IBDSCommands BDSCommands { get; private set; }
        #endregion


        #region Methods
        /// <summary>
        /// The retrieve settings method, for asynchronous calls to retrieve settings.
        /// </summary>
        /// <param name="callback">
        /// The callback.
        /// </param>
        /// <returns>
        /// The device command result
        /// </returns>
        public virtual IDeviceCommandResult RetrieveSettings(DeviceCommandCallback callback)
        {
            return this.ExecuteCommand(
                (int)BDSCommandKey.RetrieveSettings,
                callback,
                () => this.BDSCommands.RetrieveSettings());
        }

        /// <summary>
        /// Aborts a calibration cycle.
        /// </summary>
        /// <param name="callback">The delegate to call when the abort operation completes, fails or times out.</param>
        /// <returns>
        /// An object of type <see cref="IDeviceCommandResult"/> into which information about the state of the command
        /// is placed as the command progresses.
        /// </returns>
        public IDeviceCommandResult AbortCalibration(DeviceCommandCallback callback)
        {
            return this.ExecuteCommand(
                (int)BDSCommandKey.AbortCalibration,
                callback,
                () => this.BDSCommands.AbortCalibration());
        }

        /// <summary>
        /// Begins an accelerometer calibration sequence.
        /// </summary>
        /// <param name="callback">The delegate to call when the calibration operation completes, fails or times out.</param>
        /// <returns>
        /// An object of type <see cref="IDeviceCommandResult"/> into which information about the state of the command
        /// is placed as the command progresses.
        /// </returns>
        public IDeviceCommandResult CalibrateAccelerometer(DeviceCommandCallback callback)
        {
            // All calibration steps report under the shared CalibrationStatus key.
            return this.ExecuteCommand(
                (int)BDSCommandKey.CalibrationStatus,
                callback,
                () => this.BDSCommands.BeginAccelerometerCalibration());
        }

        /// <summary>
        /// Initiates an empty cup calibration sequence.
        /// </summary>
        /// <param name="calibrationWeight">
        /// The weight of the empty cup
        /// </param>
        /// <param name="callback">The delegate to call when the calibration operation completes, fails or times out.</param>
        /// <returns>
        /// An object of type <see cref="IDeviceCommandResult"/> into which information about the state of the command
        /// is placed as the command progresses.
        /// </returns>
        public IDeviceCommandResult CalibrateEmptyCup(int calibrationWeight, DeviceCommandCallback callback)
        {
            return this.ExecuteCommand(
                (int)BDSCommandKey.CalibrationStatus,
                callback,
                () => this.BDSCommands.BeginEmptyCupCalibration(calibrationWeight));
        }

        /// <summary>
        /// Initiates a weighted cup sequence.
        /// </summary>
        /// <param name="callback">The delegate to call when the calibration operation completes, fails or times out.</param>
        /// <returns>
        /// An object of type <see cref="IDeviceCommandResult"/> into which information about the state of the command
        /// is placed as the command progresses.
        /// </returns>
        public IDeviceCommandResult CalibrateWeightedCup(DeviceCommandCallback callback)
        {
            return this.ExecuteCommand(
                (int)BDSCommandKey.CalibrationStatus,
                callback,
                () => this.BDSCommands.BeginWeightedCupCalibration());
        }

        /// <summary>
        /// Checks the tare.
        /// </summary>
        /// <param name="weighTime">
        /// The weigh time.
        /// </param>
        /// <param name="callback">
        /// The callback.
        /// </param>
        /// <returns>
        /// The device command result.
        /// </returns>
        public IDeviceCommandResult CheckTare(int weighTime, DeviceCommandCallback callback)
        {
            // The diagnostic mode flag is passed, as for RetrieveData.
            return this.ExecuteCommand(
                (int)BDSCommandKey.CheckTare,
                callback,
                () => this.BDSCommands.CheckTare(weighTime),
                this.InDiagnosticMode);
        }

        /// <summary>
        /// The reset settings.
        /// </summary>
        /// <param name="callback">
        /// The Callback.
        /// </param>
        /// <returns>
        /// The device command result.
        /// </returns>
        public IDeviceCommandResult ResetSettings(DeviceCommandCallback callback)
        {
            return this.ExecuteCommand(
                (int)BDSCommandKey.ResetSettings,
                callback,
                () => this.BDSCommands.ResetSettings());
        }

        /// <summary>
        /// Retrieves the manure raw data.
        /// </summary>
        /// <param name="weighTime">
        /// The weigh time.
        /// </param>
        /// <param name="callback">
        /// The callback that is called when the operation has completed.
        /// </param>
        /// <returns>
        /// The detail.
        /// </returns>
        public IDeviceCommandResult RetrieveData(int weighTime, DeviceCommandCallback callback)
        {
            return this.ExecuteCommand(
                (int)BDSCommandKey.RetrieveData, 
                callback,
                () => this.BDSCommands.RequestData(weighTime),
                this.InDiagnosticMode);
        }

        /// <summary>
        /// Finishes the calibration cycle in modes 2 and 3.
        /// </summary>
        /// <param name="callback">The delegate to call when the save operation completes, fails or times out.</param>
        /// <returns>
        /// An object of type <see cref="IDeviceCommandResult"/> into which information about the state of the command
        /// is placed as the command progresses.
        /// </returns>
        public IDeviceCommandResult SaveAccelerometerCalibrationSettings(DeviceCommandCallback callback)
        {
            return this.ExecuteCommand(
                (int)BDSCommandKey.CalibrationStatus,
                callback,
                () => this.BDSCommands.FinishAccelerometerCalibration());
        }

        /// <summary>
        /// Finishes the calibration cycle in modes 2 and 3, saving calibration results to memory.
        /// </summary>
        /// <param name="callback">The delegate to call when the save operation completes, fails or times out.</param>
        /// <returns>
        /// An object of type <see cref="IDeviceCommandResult"/> into which information about the state of the command
        /// is placed as the command progresses.
        /// </returns>
        public IDeviceCommandResult SaveWeightCalibrationSettings(DeviceCommandCallback callback)
        {
            return this.ExecuteCommand(
                (int)BDSCommandKey.CalibrationStatus,
                callback,
                () => this.BDSCommands.FinishWeightCalibration());
        }

        /// <summary>
        /// The store settings method, for asynchronous calls to store settings.
        /// </summary>
        /// <param name="bdsSettings">
        /// The settings.
        /// </param>
        /// <param name="callback">
        /// The Callback.
        /// </param>
        /// <returns>
        /// The device command result.
        /// </returns>
        public IDeviceCommandResult StoreSettings(BDSSettings bdsSettings, DeviceCommandCallback callback)
        {
            return this.ExecuteCommand(
                (int)BDSCommandKey.StoreSettings,
                callback,
                () => this.BDSCommands.StoreSettings(bdsSettings));
        }

        /// <summary>
        /// The tare method, for asynchronous  calls to tare.
        /// </summary>
        /// <param name="weighTime">
        /// The weigh time.
        /// </param>
        /// <param name="callback">
        /// The Callback.
        /// </param>
        /// <returns>
        /// The device command result.
        /// </returns>
        public IDeviceCommandResult Tare(int weighTime, DeviceCommandCallback callback)
        {
            // Unlike CheckTare and RetrieveData, passes true always, whatever the diagnostic mode.
            return this.ExecuteCommand(
                (int)BDSCommandKey.Tare,
                callback,
                () => this.BDSCommands.TareLoadCell(weighTime),
                true);
        }
        #endregion
    }
}
