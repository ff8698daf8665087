namespace ELBELIA.Devices.HM800.Commands.Executors
{
    using System;
    using System.Resources;

    using ELBELIA.Devices.Commands;
    using Modules;

    /// <summary>
    /// Instantiates a new Analog Instance
    /// </summary>
    public class AnalogCommandExecutor : KernelCommandExecutor
    {
        #region Private Members
        /// <summary>
        /// Curve and tare values held between the three StoreMoistureCurve steps, because each
        /// later step is started from WhenCommandCompletes and needs the same arguments as step 1.
        /// </summary>
        private double _emTareFrequencyToStore;
        private double _emTareVoltageToStore;
        /// <summary>
        /// Cleared to zero and PendingCurve to null once step 3 completes or any store step fails,
        /// so stale values are never reused by a later load.
        /// </summary>
        private double _moistureTareToSTore;
        #endregion

        #region Constructor
        
        /// <summary>
        /// Instantiates an instance using the specified arguments.
        /// </summary>
        /// <param name="commands">
        /// The <see cref="IAnalogCommands"/> object encapsulating the command set to use.
        /// </param>
        /// <param name="kernelCommands">
        /// The <see cref="IKernelCommands"/> object encapsulating the command set to use.
        /// </param>
        /// <param name="moduleAddress">
        /// Specifies the module address in the range 2 - 31 to use when sending commands
        /// </param>
        /// <param name="moduleName">
        /// Specifies the module name
        /// </param>
        /// <param name="logger">
        /// The object used to log information about things that happen in the
        /// executor.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// This exception is thrown if any of the arguments are set to null.
        /// </exception>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// This exception is thrown if the moduleAddress is not valid.
        /// </exception>
        public AnalogCommandExecutor(
            IAnalogCommands commands,
            IKernelCommands kernelCommands,
            byte moduleAddress,
            string moduleName,
            IDeviceLogger logger
        )
            : base(kernelCommands, moduleAddress, moduleName, logger)
        {
            // AnalogCommands is dereferenced inside every command lambda, so a null here would
            // only surface later as a NullReferenceException on a background command.
            if (commands == null)
            {
                throw new ArgumentNullException(nameof(commands));
            }

            // Kernel commands, address range and logger are checked by the base constructor before
            // this line runs.
            this.AnalogCommands = commands;

            // Register all of the exceptions that can get transformed
            this.RegisterExceptionTransform(
                (int)AnalogCommandKey.RetrieveSettings,
                exception => new HM800CommandFailedException(
                    Devices.Properties.Resource.AnalogErrorRetrieveSettings,
                    exception));
            // Each transform maps a command key to a readable HM800CommandFailedException that
            // keeps the original failure as its inner exception.
            this.RegisterExceptionTransform(
                (int)AnalogCommandKey.ResetMoistureCurve,
                exception => new HM800CommandFailedException(
                    Devices.Properties.Resource.AnalogErrorResetMoistureCurve,
                    exception));
            this.RegisterExceptionTransform(
                (int)AnalogCommandKey.ResetSettings,
                exception => new HM800CommandFailedException(
                    Devices.Properties.Resource.AnalogErrorResetSettings,
                    exception));
            this.RegisterExceptionTransform(
                (int)AnalogCommandKey.RetrieveLevelReadings,
                exception => new HM800CommandFailedException(
                    Devices.Properties.Resource.AnalogErrorRetrieveLevelReadings,
                    exception));
            this.RegisterExceptionTransform(
                (int)AnalogCommandKey.StoreSettings,
                exception => new HM800CommandFailedException(
                    Devices.Properties.Resource.AnalogErrorStoreSettings,
                    exception));
            // LoadMoistureCurve and RetrieveMoistureCurve have transforms because WhenCommandFails
            // reports step failures under these parent keys, not under the step keys.
            this.RegisterExceptionTransform(
                (int)AnalogCommandKey.RetrieveMoistureCurve,
                incomingException => new HM800CommandFailedException(
                    Devices.Properties.Resource.AnalogErrorRetrieveMoistureCurve,
                    incomingException));
            this.RegisterExceptionTransform(
                (int)AnalogCommandKey.Tare,
                exception => new HM800CommandFailedException(
                    Devices.Properties.Resource.AnalogErrorTare,
                    exception));
            this.RegisterExceptionTransform(
                (int)AnalogCommandKey.CheckMoistureTare,
                incomingException => new HM800CommandFailedException(
                    Devices.Properties.Resource.AnalogErrorCheckMoistureTare,
                    incomingException));
            this.RegisterExceptionTransform(
                (int)AnalogCommandKey.RetrieveMoisture,
                incomingException => new HM800CommandFailedException(
                    Devices.Properties.Resource.AnalogErrorRetrieveMoisture,
                    incomingException));
            this.RegisterExceptionTransform(
                (int)AnalogCommandKey.RetrieveWeight,
                incomingException => new HM800CommandFailedException(
                    Devices.Properties.Resource.AnalogErrorRetrieveWeight,
                    incomingException));
            this.RegisterExceptionTransform(
                (int)AnalogCommandKey.CheckWeightTare,
                incomingException => new HM800CommandFailedException(
                    Devices.Properties.Resource.AnalogErrorCheckWeightTare,
                    incomingException));
            this.RegisterExceptionTransform(
                (int)AnalogCommandKey.LoadMoistureCurve,
                incomingException => new HM800CommandFailedException(
                    Devices.Properties.Resource.AnalogErrorLoadMoistureCurve,
                    incomingException));

            // Register exclusions
            this.CommandProcessor.RegisterLockExclusion(
                (int)AnalogCommandKey.RetrieveSettings,
                (int)AnalogCommandKey.RetrieveSettings);
            // A key excluded against itself means a second RetrieveSettings or ResetSettings is
            // refused while one is already running.
            this.CommandProcessor.RegisterLockExclusion(
                (int)AnalogCommandKey.ResetSettings,
                (int)AnalogCommandKey.ResetSettings);
        }
        #endregion
        #region Properties
        
        /// <summary>
        /// Gets or sets the moisture curve that should be passed through the finite
        /// state machine.
        /// </summary>
        internal MoistureCurve PendingCurve { get; set; }
        
        /// <summary>
        /// Gets the set of commands that can be executed on an analog module.
        /// </summary>
        /// <value>
        /// An object of type <see cref="IAnalogCommands"/> that encapsulates the set of commands
        /// that can be executed on an analog module.
        /// </value>
        protected internal IAnalogCommands AnalogCommands { get; private set; }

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
            InvalidOperationException exception = null;
            DeviceCommandResult result = null;

            // Execute the command
            int currentKey;
            // Fails when another RetrieveSettings holds the lock, per the self exclusion
            // registered in the constructor.
            if (!this.CommandProcessor.TryLockKey(
                (int)AnalogCommandKey.RetrieveSettings,
                out currentKey))
            {
                exception = new InvalidOperationException(Devices.Properties.Resource.SettingsResetInProcessErrorMessage);
                result = new DeviceCommandResult((int)AnalogCommandKey.RetrieveSettings);
            }

            if (exception != null)
            {
                // The failure goes through the callback as if the command had run; the two flags
                // are set only outside diagnostic mode.
                this.CommandProcessor.ProcessImmediateFailure(
                    (int)AnalogCommandKey.RetrieveSettings,
                    result,
                    callback,
                    exception,
                    !this.InDiagnosticMode,
                    !this.InDiagnosticMode);
                // The lock was not taken, so nothing is sent to the module on this path.
                return result;
            }

            return this.ExecuteCommand(
                (int)AnalogCommandKey.RetrieveSettings,
                callback,
                () => this.AnalogCommands.RetrieveSettings());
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
                (int)AnalogCommandKey.AbortCalibration,
                callback,
                () => this.AnalogCommands.AbortCalibration());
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
            // All calibration starts and finishes share the CalibrationStatus key, so their
            // results arrive under one key and cannot be told apart by key alone.
            return this.ExecuteCommand(
                (int)AnalogCommandKey.CalibrationStatus,
                callback,
                () => this.AnalogCommands.BeginAccelerometerCalibration());
        }

        /// <summary>
        /// Initiates an empty bucket calibration sequence.
        /// </summary>
        /// <param name="callback">The delegate to call when the calibration operation completes, fails or times out.</param>
        /// <returns>
        /// An object of type <see cref="IDeviceCommandResult"/> into which information about the state of the command
        /// is placed as the command progresses.
        /// </returns>
        public IDeviceCommandResult CalibrateEmptyBucket(DeviceCommandCallback callback)
        {
            return this.ExecuteCommand(
                (int)AnalogCommandKey.CalibrationStatus,
                callback,
                () => this.AnalogCommands.BeginWeightCalibration());
        }

        /// <summary>
        /// Initiates a first side calibration sequence.
        /// </summary>
        /// <param name="callback">The delegate to call when the calibration operation completes, fails or times out.</param>
        /// <returns>
        /// An object of type <see cref="IDeviceCommandResult"/> into which information about the state of the command
        /// is placed as the command progresses.
        /// </returns>
        public IDeviceCommandResult CalibrateFirstSide(DeviceCommandCallback callback)
        {
            return this.ExecuteCommand(
                (int)AnalogCommandKey.CalibrationStatus,
                callback,
                () => this.AnalogCommands.BeginFirstWeightCalibration());
        }

        /// <summary>
        /// Initiates a second side calibration sequence.
        /// </summary>
        /// <param name="callback">The delegate to call when the calibration operation completes, fails or times out.</param>
        /// <returns>
        /// An object of type <see cref="IDeviceCommandResult"/> into which information about the state of the command
        /// is placed as the command progresses.
        /// </returns>
        public IDeviceCommandResult CalibrateSecondSide(DeviceCommandCallback callback)
        {
            return this.ExecuteCommand(
                (int)AnalogCommandKey.CalibrationStatus,
                callback,
                () => this.AnalogCommands.BeginSecondWeightCalibration());
        }

        /// <summary>
        /// Initiates a third side calibration sequence.
        /// </summary>
        /// <param name="callback">The delegate to call when the calibration operation completes, fails or times out.</param>
        /// <returns>
        /// An object of type <see cref="IDeviceCommandResult"/> into which information about the state of the command
        /// is placed as the command progresses.
        /// </returns>
        public IDeviceCommandResult CalibrateThirdSide(DeviceCommandCallback callback)
        {
            return this.ExecuteCommand(
                (int)AnalogCommandKey.CalibrationStatus,
                callback,
                () => this.AnalogCommands.BeginThirdWeightCalibration());
        }

        /// <summary>
        /// Cancels level detect.
        /// </summary>
        /// <returns>Execution state of the command</returns>
        public CommandExecutionState CancelLevelDetect()
        {
            // Runs synchronously with no callback, lock or exception transform.
            return this.AnalogCommands.CancelLevelDetect();
        }

        /// <summary>
        /// The check moisture tare asynchronous method for calls to check moisture tare.
        /// </summary>
        /// <param name="callback">
        /// The callback.
        /// </param>
        /// <returns>
        /// The device command result.
        /// </returns>
        public IDeviceCommandResult CheckMoistureTare(DeviceCommandCallback callback)
        {
            InvalidOperationException exception = null;
            DeviceCommandResult result = null;

            int currentKey;
            // Refused while a moisture read or a silent tare check is running;
            // RetrieveMoistureData excludes this key in turn, so the two never overlap.
            if (!this.CommandProcessor.TryLockKey(
                (int)AnalogCommandKey.CheckMoistureTare,
                out currentKey,
                (int)AnalogCommandKey.RetrieveMoisture,
                (int)AnalogCommandKey.SilentCheckMoistureTare))
            {
                exception = new InvalidOperationException(Devices.Properties.Resource.AnalogErrorCheckTareWhileRetrievingMoistureCurve);
                result = new DeviceCommandResult((int)AnalogCommandKey.CheckMoistureTare);
            }

            if (exception != null)
            {
                this.CommandProcessor.ProcessImmediateFailure(
                    (int)AnalogCommandKey.CheckMoistureTare,
                    result,
                    callback,
                    exception,
                    !this.InDiagnosticMode,
                    !this.InDiagnosticMode);
                return result;
            }


            // The extra argument passes the diagnostic mode flag, as for the other reads.
            return this.ExecuteCommand(
                (int)AnalogCommandKey.CheckMoistureTare,
                callback,
                () => this.AnalogCommands.CheckMoistureTare(),
                this.InDiagnosticMode);
        }

        /// <summary>
        /// The check weight tare asynchronous method for calls to check weight tare.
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
        public IDeviceCommandResult CheckWeightTare(int weighTime, DeviceCommandCallback callback)
        {
            InvalidOperationException exception = null;
            DeviceCommandResult result = null;

            // Execute the command
            int currentKey;
            // The lock lasts the weigh time plus a 50 margin, e.g. weighTime 1000 gives a timeout
            // of 1050, so the lock outlives the weighing itself.
            var timeout = weighTime + 50;
            // True and timeout make the lock expire on its own if the command never completes;
            // weight reads are refused meanwhile.
            if (!this.CommandProcessor.TryLockKey(
                (int)AnalogCommandKey.CheckWeightTare,
                out currentKey,
                true,
                timeout,
                (int)AnalogCommandKey.RetrieveWeight))
            {
                exception = new InvalidOperationException(Devices.Properties.Resource.AnalogErrorCheckTareWhileRetrievingWeight);
                result = new DeviceCommandResult((int)AnalogCommandKey.CheckWeightTare);
            }

            if (exception != null)
            {
                this.CommandProcessor.ProcessImmediateFailure(
                    (int)AnalogCommandKey.CheckWeightTare,
                    result,
                    callback,
                    exception,
                    !this.InDiagnosticMode,
                    !this.InDiagnosticMode);
                return result;
            }

            return this.ExecuteCommand(
                (int)AnalogCommandKey.CheckWeightTare,
                callback,
                () => this.AnalogCommands.CheckWeightTare(weighTime),
                this.InDiagnosticMode);
        }

        /// <summary>
        /// The load moisture curve asynchronous method for calls to load moisture curve.
        /// </summary>
        /// <param name="moistureCurve">
        /// The moisture curve data structure.
        /// </param>
        /// <param name="emTareFrequency">
        /// The em tare frequency.
        /// </param>
        /// <param name="emTareVoltage">
        /// The em tare voltage.
        /// </param>
        /// <param name="moistureTare">
        /// The moisture tare.
        /// </param>
        /// <param name="callback">
        /// The callback.
        /// </param>
        /// <returns>
        /// The device command result.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// This exception is thrown if the moistureCurve parameter is null.
        /// </exception>
        public IDeviceCommandResult LoadMoistureCurve(MoistureCurve moistureCurve, double emTareFrequency, double emTareVoltage, double moistureTare, DeviceCommandCallback callback)
        {
            // Checked before any lock is taken, so a null curve throws and leaves no lock to
            // release.
            if (moistureCurve == null)
            {
                throw new ArgumentNullException(nameof(moistureCurve));
            }

            DeviceCommandException exception = null;
            DeviceCommandResult result = null;

            // Execute the command
            int currentKey;
            // Blocks a second load and any curve retrieval; both share the module's curve transfer
            // sequence.
            if (!this.CommandProcessor.TryLockKey(
                (int)AnalogCommandKey.LoadMoistureCurve,
                out currentKey,
                (int)AnalogCommandKey.LoadMoistureCurve,
                (int)AnalogCommandKey.RetrieveMoistureCurve))
            {
                // The message depends on which command holds the lock; any other holder leaves
                // exception null and falls through to run the load.
                if (currentKey == (int)AnalogCommandKey.RetrieveMoistureCurve)
                {
                    exception = new DeviceCommandException(Devices.Properties.Resource.AnalogErrorRetrieveCurveWhileLoadingCurve);
                    result = new DeviceCommandResult((int)AnalogCommandKey.LoadMoistureCurve);
                }
                else if (currentKey == (int)AnalogCommandKey.LoadMoistureCurve)
                {
                    exception = new DeviceCommandException(Devices.Properties.Resource.AnalogErrorSaveCurveWhileSavingCurve);
                    result = new DeviceCommandResult((int)AnalogCommandKey.LoadMoistureCurve);
                }
            }

            if (exception != null)
            {
                this.CommandProcessor.ProcessImmediateFailure(
                    (int)AnalogCommandKey.LoadMoistureCurve,
                    result,
                    callback,
                    exception,
                    !this.InDiagnosticMode,
                    !this.InDiagnosticMode);
                return result;
            }

            // Save the parameters for use in the delayed command processing
            this.PendingCurve = moistureCurve;
            this._emTareFrequencyToStore = emTareFrequency;
            this._emTareVoltageToStore = emTareVoltage;
            this._moistureTareToSTore = moistureTare;

            // The caller's callback is tied to the parent LoadMoistureCurve key, which is
            // completed only after step 3 or on a failing step.
            IDeviceCommandResult actualResult = this.CommandProcessor.RegisterCallback(
                (int)AnalogCommandKey.LoadMoistureCurve,
                callback);

            // Step 1 runs with no callback of its own; WhenCommandCompletes chains to steps 2 and
            // 3.
            this.ExecuteCommand(
                (int)AnalogCommandKey.StoreMoistureCurve1,
                null,
                () => this.AnalogCommands.StoreMoistureCurve(moistureCurve, emTareFrequency, emTareVoltage, moistureTare, 1));
            // Returns the parent result, not the step 1 result, so the caller sees one command
            // spanning all three steps.
            return actualResult;
        }

        /// <summary>
        /// Resets the moisture curves.
        /// </summary>
        /// <param name="grainGageSystem">
        ///  Grain gage system of interest
        /// </param>
        /// <param name="callback">
        /// The callback.
        /// </param> 
        /// <returns>
        /// The device command result.
        /// </returns>
        public IDeviceCommandResult ResetMoistureCurve(GrainGageSystem grainGageSystem, DeviceCommandCallback callback)
        {
            return this.ExecuteCommand(
                (int)AnalogCommandKey.ResetMoistureCurve,
                callback,
                () => this.AnalogCommands.ResetMoistureCurve(grainGageSystem));
        }

        /// <summary>
        /// The reset settings.
        /// </summary>
        /// <param name="grainGageSystem">
        /// The Grain Gage System.
        /// </param>
        /// <param name="callback">
        /// The Callback.
        /// </param>
        /// <returns>
        /// The device command result.
        /// </returns>
        public IDeviceCommandResult ResetSettings(GrainGageSystem grainGageSystem, DeviceCommandCallback callback)
        {
            InvalidOperationException exception = null;
            DeviceCommandResult result = null;

            int currentKey;
            // Shares its message with RetrieveSettings, but the two keys do not exclude each
            // other.
            if (!this.CommandProcessor.TryLockKey(
                (int)AnalogCommandKey.ResetSettings,
                out currentKey))
            {
                exception = new InvalidOperationException(Devices.Properties.Resource.SettingsResetInProcessErrorMessage);
                result = new DeviceCommandResult((int)AnalogCommandKey.ResetSettings);
            }

            if (exception != null)
            {
                this.CommandProcessor.ProcessImmediateFailure(
                    (int)AnalogCommandKey.ResetSettings,
                    result,
                    callback,
                    exception,
                    !this.InDiagnosticMode,
                    !this.InDiagnosticMode);
                return result;
            }

            return this.ExecuteCommand(
                (int)AnalogCommandKey.ResetSettings,
                callback,
                () => this.AnalogCommands.ResetSettings(grainGageSystem));
        }

        /// <summary>
        /// Retrieves level readings.
        /// </summary>
        /// <param name="callback">
        /// The callback that is called when the operation has completed.
        /// </param>
        /// <returns>
        /// The detail.
        /// </returns>
        public IDeviceCommandResult RetrieveLevelReadings(DeviceCommandCallback callback)
        {
            return this.ExecuteCommand(
                (int)AnalogCommandKey.RetrieveLevelReadings,
                callback,
                () => this.AnalogCommands.RetrieveLevelReadings(), 
                this.InDiagnosticMode);
        }

        /// <summary>
        /// The retrieve moisture curve  asynchronous method for calls to retrieve moisture curve.
        /// </summary>
        /// <param name="callback">
        /// The callback.
        /// </param>
        /// <returns>
        /// The device command result.
        /// </returns>
        public IDeviceCommandResult RetrieveMoistureCurve(DeviceCommandCallback callback)
        {
            DeviceCommandException exception = null;
            DeviceCommandResult result = null;

            int currentKey;
            if (!this.CommandProcessor.TryLockKey(
                (int)AnalogCommandKey.RetrieveMoistureCurve,
                out currentKey,
                (int)AnalogCommandKey.LoadMoistureCurve,
                (int)AnalogCommandKey.RetrieveMoistureCurve))
            {
                // A retrieve already running: the caller joins it by registering on the same key
                // instead of starting a second transfer.
                if (currentKey == (int)AnalogCommandKey.RetrieveMoistureCurve)
                {
                    return this.CommandProcessor.RegisterCallback(
                        (int)AnalogCommandKey.RetrieveMoistureCurve,
                        callback);
                }

                // Any holder other than these two leaves exception null and the retrieve goes
                // ahead.
                if (currentKey == (int)AnalogCommandKey.LoadMoistureCurve)
                {
                    exception = new DeviceCommandException(Devices.Properties.Resource.AnalogErrorRetrieveCurveWhileSavingCurve);
                    // The immediate failure result is keyed on step 1, while the failure itself is
                    // processed under the parent key.
                    result = new DeviceCommandResult((int)AnalogCommandKey.RetrieveMoistureCurve1);
                }
            }

            if (exception != null)
            {
                this.CommandProcessor.ProcessImmediateFailure(
                    (int)AnalogCommandKey.RetrieveMoistureCurve,
                    result,
                    callback,
                    exception,
                    !this.InDiagnosticMode,
                    !this.InDiagnosticMode);
                return result;
            }

            // The overall command takes several steps to complete, so provide an actual result object to the caller
            IDeviceCommandResult actualResult = this.CommandProcessor.RegisterCallback(
                (int)AnalogCommandKey.RetrieveMoistureCurve,
                callback);

            // Trigger the command
            // an exception could be thrown here if the module is disabled or not reset
            this.ExecuteCommand(
                (int)AnalogCommandKey.RetrieveMoistureCurve1,
                null,
                () => this.AnalogCommands.RetrieveMoistureCurve(1));
            return actualResult;
        }

        /// <summary>
        /// Retrieves the moisture curve.
        /// </summary>
        /// <returns>
        /// The retrieve moisture curve.
        /// </returns>
        public CommandExecutionState RetrieveMoistureCurve()
        {
            // Sends only step 1 synchronously; no handler tracks it, so steps 2 and 3 follow only
            // on the callback path.
            return this.AnalogCommands.RetrieveMoistureCurve(1);
        }

        /// <summary>
        /// The retreive moisture data asynchronous method for calls to retrieve moisture data.
        /// </summary>
        /// <param name="callback">
        /// The callback.
        /// </param>
        /// <returns>
        /// The device command result
        /// </returns>
        public IDeviceCommandResult RetrieveMoistureData(DeviceCommandCallback callback)
        {
            InvalidOperationException exception = null;
            DeviceCommandResult result = null;

            int currentKey;
            // Refused while either tare check runs, matching the exclusion list in
            // CheckMoistureTare.
            if (!this.CommandProcessor.TryLockKey(
                (int)AnalogCommandKey.RetrieveMoisture,
                out currentKey,
                (int)AnalogCommandKey.CheckMoistureTare,
                (int)AnalogCommandKey.SilentCheckMoistureTare))
            {
                exception = new InvalidOperationException(Devices.Properties.Resource.AnalogErrorRetrieveMoistureWhileCheckingTare);
                result = new DeviceCommandResult((int)AnalogCommandKey.RetrieveMoisture);
            }

            if (exception != null)
            {
                this.CommandProcessor.ProcessImmediateFailure(
                    (int)AnalogCommandKey.RetrieveMoisture,
                    result,
                    callback,
                    exception,
                    !this.InDiagnosticMode,
                    !this.InDiagnosticMode);
                return result;
            }

            return this.ExecuteCommand(
                (int)AnalogCommandKey.RetrieveMoisture,
                callback,
                () => this.AnalogCommands.RetrieveMoistureData(),
                this.InDiagnosticMode);
        }

        /// <summary>
        /// Retreives settings.
        /// </summary>
        /// <returns>
        /// The retrieve settings.
        /// </returns>
        public CommandExecutionState RetrieveSettings()
        {
            return this.AnalogCommands.RetrieveSettings();
        }

        /// <summary>
        /// The retrieve weight scale asynchronous method for calls to retrieve weight scale.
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
        public IDeviceCommandResult RetrieveWeightData(int weighTime, DeviceCommandCallback callback)
        {
            InvalidOperationException exception = null;
            DeviceCommandResult result = null;

            // Execute the command
            int currentKey;
            // Refused while a weight tare check holds its lock, which may last up to weighTime
            // plus 50.
            if (!this.CommandProcessor.TryLockKey(
                (int)AnalogCommandKey.RetrieveWeight,
                out currentKey,
                (int)AnalogCommandKey.CheckWeightTare))
            {
                exception = new InvalidOperationException(Devices.Properties.Resource.AnalogErrorRetrieveWeightWhileCheckingTare);
                result = new DeviceCommandResult((int)AnalogCommandKey.RetrieveWeight);
            }

            if (exception != null)
            {
                this.CommandProcessor.ProcessImmediateFailure(
                    (int)AnalogCommandKey.RetrieveWeight,
                    result,
                    callback,
                    exception,
                    !this.InDiagnosticMode,
                    !this.InDiagnosticMode);
                return result;
            }

            return this.ExecuteCommand(
                (int)AnalogCommandKey.RetrieveWeight,
                callback,
                () => this.AnalogCommands.RetrieveWeightData(weighTime),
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
                (int)AnalogCommandKey.CalibrationStatus,
                callback,
                () => this.AnalogCommands.FinishSlopeAndMotionCalibration());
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
                (int)AnalogCommandKey.CalibrationStatus,
                callback,
                () => this.AnalogCommands.FinishWeightCalibration());
        }

        /// <summary>
        /// Instructs the module to configure itself for level detect.
        /// </summary>
        /// <param name="levelA">The value for state A.</param>
        /// <param name="levelB">The value for state B.</param>
        /// <param name="levelC">The value for state C.</param>
        /// <param name="tripTrigger">The state in which to trip.</param>
        /// <returns>
        /// The command execution state.
        /// </returns>
        public CommandExecutionState SetLevelDetectThreshold(int levelA, int levelB, int levelC, TripTrigger tripTrigger)
        {
            return this.AnalogCommands.SetLevelDetectThreshold(levelA, levelB, levelC, tripTrigger);
        }

        /// <summary>
        /// Instructs the module to configure itself for level detect.
        /// </summary>
        /// <param name="levelA">The value for state A.</param>
        /// <param name="levelB">The value for state B.</param>
        /// <param name="levelC">The value for state C.</param>
        /// <param name="tripTrigger">The state in which to trip.</param>
        /// <param name="callback">The callback to return the status in.</param>
        /// <returns>
        /// An object of type <see cref="IDeviceCommandResult"/> into which information about the state of the command
        /// is placed as the command progresses.
        /// </returns>
        public IDeviceCommandResult SetLevelDetectThreshold(int levelA, int levelB, int levelC, TripTrigger tripTrigger, DeviceCommandCallback callback)
        {
            return this.ExecuteCommand(
                (int)AnalogCommandKey.SetLevelDetectThreshold,
                callback,
                () => this.AnalogCommands.SetLevelDetectThreshold(levelA, levelB, levelC, tripTrigger));
        }

        /// <summary>
        /// Instructs the module to configure itself for level detect.
        /// </summary>
        /// <param name="levelA">The value for state A.</param>
        /// <param name="levelB">The value for state B.</param>
        /// <param name="tripTrigger">The state in which to trip.</param>
        /// <returns>
        /// The command execution state.
        /// </returns>
        [Obsolete]
        public CommandExecutionState SetLevelDetectThreshold(int levelA, int levelB, TripTrigger tripTrigger)
        {
            // Two level overload kept for older callers; the three level form is the current one.
            return this.AnalogCommands.SetLevelDetectThreshold(levelA, levelB, tripTrigger);
        }

        /// <summary>
        /// The store settings asynchronous method for calls to store settings.
        /// </summary>
        /// <param name="settings">
        /// The Analog Settings.
        /// </param>
        /// <param name="callback">
        /// The callback.
        /// </param>
        /// <returns>
        /// The device command result.
        /// </returns>
        public IDeviceCommandResult StoreSettings(AnalogSettings settings, DeviceCommandCallback callback)
        {
            InvalidOperationException exception = null;
            DeviceCommandResult result = null;

            // Execute the command
            int currentKey;
            // Only the single lock key is given, so only a concurrent StoreSettings is refused.
            if (!this.CommandProcessor.TryLockKey(
                (int)AnalogCommandKey.StoreSettings,
                out currentKey))
            {
                exception = new InvalidOperationException(Devices.Properties.Resource.StoreSettingsMultipleTryErrorMessage);
                result = new DeviceCommandResult((int)AnalogCommandKey.StoreSettings);
            }

            if (exception != null)
            {
                this.CommandProcessor.ProcessImmediateFailure(
                    (int)AnalogCommandKey.StoreSettings,
                    result,
                    callback,
                    exception,
                    !this.InDiagnosticMode,
                    !this.InDiagnosticMode);
                return result;
            }

            return this.ExecuteCommand(
                (int)AnalogCommandKey.StoreSettings,
                callback,
                () => this.AnalogCommands.StoreSettings(settings));
        }

        /// <summary>
        /// The tare asynchronous method for calls to tare.
        /// </summary>
        /// <param name="weighTime">
        /// The weigh time.
        /// </param>
        /// <param name="tareOption">
        /// The tare option.
        /// </param>
        /// <param name="callback">
        /// The callback.
        /// </param>
        /// <returns>
        /// The device command result.
        /// </returns>
        public IDeviceCommandResult Tare(int weighTime, TareOption tareOption, DeviceCommandCallback callback)
        {
            // Runs with no lock, so a tare can overlap weight reads and tare checks.
            return this.ExecuteCommand(
                (int)AnalogCommandKey.Tare,
                callback,
                () => this.AnalogCommands.Tare(weighTime, tareOption));
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// The when command completes.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event being received.
        /// </param>
        protected override void WhenCommandCompletes(object sender, CompletedCommandEventArgs<int> e)
        {
            // Drives the multi step curve transfers: each step's completion starts the next, and
            // step 3 completes the parent command.
            switch (e.CommandKey)
            {
                // Store moisture curve cleanup
                case (int)AnalogCommandKey.StoreMoistureCurve1:
                    this.ExecuteCommand(
                        (int)AnalogCommandKey.StoreMoistureCurve2,
                        null,
                        () => this.AnalogCommands.StoreMoistureCurve(this.PendingCurve, this._emTareFrequencyToStore, this._emTareVoltageToStore, this._moistureTareToSTore, 2));
                    break;

                case (int)AnalogCommandKey.StoreMoistureCurve2:
                    // When the last step has completed, start off the next command in the finite
                    // state machine to trigger the curve
                    this.ExecuteCommand(
                        (int)AnalogCommandKey.StoreMoistureCurve3,
                        null,
                        () => this.AnalogCommands.StoreMoistureCurve(this.PendingCurve, this._emTareFrequencyToStore, this._emTareVoltageToStore, this._moistureTareToSTore, 3));
                    break;

                // Fields are cleared before the parent completes, so a new load started from the
                // caller's callback keeps its own values.
                case (int)AnalogCommandKey.StoreMoistureCurve3:
                    this.PendingCurve = null;
                    this._emTareFrequencyToStore = 0;
                    this._emTareVoltageToStore = 0;
                    this._moistureTareToSTore = 0;
                    this.CommandProcessor.CompleteCommand((int)AnalogCommandKey.LoadMoistureCurve);
                    break;

                // retrieve moisture curve cleanup
                case (int)AnalogCommandKey.RetrieveMoistureCurve1:
                    this.ExecuteCommand(
                        (int)AnalogCommandKey.RetrieveMoistureCurve2,
                        null,
                        () => this.AnalogCommands.RetrieveMoistureCurve(2));
                    break;

                // advance the state machine to finish up
                case (int)AnalogCommandKey.RetrieveMoistureCurve2:
                    this.ExecuteCommand(
                        (int)AnalogCommandKey.RetrieveMoistureCurve3,
                        null,
                        () => this.AnalogCommands.RetrieveMoistureCurve(3));
                    break;

                // Completing the parent also answers every caller that joined the running
                // retrieve.
                case (int)AnalogCommandKey.RetrieveMoistureCurve3:
                    // tell the system that the command is complete
                    this.CommandProcessor.CompleteCommand((int)AnalogCommandKey.RetrieveMoistureCurve);
                    break;
            }
        }

        /// <summary>
        /// The when command fails.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event being received.
        /// </param>
        protected override void WhenCommandFails(object sender, CommandFailedEventArgs<int> e)
        {
            // Store moisture curve cleanup
            if (e.CommandKey == (int)AnalogCommandKey.StoreMoistureCurve1 ||
                e.CommandKey == (int)AnalogCommandKey.StoreMoistureCurve2 ||
                e.CommandKey == (int)AnalogCommandKey.StoreMoistureCurve3)
            {
                // clean up objects used for the command
                this.PendingCurve = null;
                // Any failing step ends the load: nothing further is sent and the caller gets the
                // failure under the LoadMoistureCurve key.
                this._emTareFrequencyToStore = 0;
                this._emTareVoltageToStore = 0;
                this._moistureTareToSTore = 0;

                // return a failure for the command
                this.CompleteCommand((int)AnalogCommandKey.LoadMoistureCurve, this.TransformException((int)AnalogCommandKey.LoadMoistureCurve, e.Exception));
            }

            // retrieve moisture curve cleanup
            if (e.CommandKey == (int)AnalogCommandKey.RetrieveMoistureCurve1 ||
                e.CommandKey == (int)AnalogCommandKey.RetrieveMoistureCurve2 ||
                e.CommandKey == (int)AnalogCommandKey.RetrieveMoistureCurve3)
            {
                // A failed step skips the remaining steps and reports through the parent key's
                // transform.
                this.CompleteCommand(
                    (int)AnalogCommandKey.RetrieveMoistureCurve,
                    this.TransformException((int)AnalogCommandKey.RetrieveMoistureCurve, e.Exception));
            }
        }
        #endregion
    }
}
