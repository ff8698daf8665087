/*
 * Holds the HM800 code for M2 firmware, module commands and DSP settings. M2Firmware reads a
 * .hmx-style file into a header version and a payload of bytes. M2FirmwareInstaller uses that
 * version to choose and check firmware for the DSP module, and passes the install itself to the
 * device. BulkModuleHelper issues a command to many modules at once on a thread-pool task, waits
 * for all of them, and reports which ones failed. The remaining types are an exception for a
 * halted gate actuator, an exception that names a DSP installer, a formatter between DSP streaming
 * rates and picklist text, and a step-tracking calibrator for the DSP test-weight procedure.
 */
namespace ELBELIA.Devices.HM800.Modules
{
    /// <summary>
    /// Carries the gate actuator that stopped, so a handler can tell which actuator hit its limit
    /// switch; no message is passed to the base Exception, so Message is the framework default.
    /// </summary>
    public class LimitSwitchHaltedException : System.Exception
    {
        public LimitSwitchHaltedException(ELBELIA.Devices.HM800.Modules.Actuators.GateActuator haltedActuator)
        {
            HaltedActuator = haltedActuator;
        }

        /// <summary>
        /// Set once in the constructor and never changed afterwards.
        /// </summary>
        public ELBELIA.Devices.HM800.Modules.Actuators.GateActuator HaltedActuator { get; }
    }

    /// <summary>
    /// Fits the M2 firmware of the DSP module into the shared FirmwareInstaller contract. It
    /// chooses firmware by version from the base FirmwareVersions table, passes the install itself
    /// to IH2Device, and relays the device's update events to its own subscribers.
    /// </summary>
    public class M2FirmwareInstaller : ELBELIA.Devices.Firmware.FirmwareInstaller
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:ELBELIA.Devices.HM800.Modules.M2FirmwareInstaller" /> class.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="versionRequirement">The version requirement.</param>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="device" /> is <see langword="null" />.</exception>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="versionRequirement" /> is <see langword="null" />.</exception>
        public M2FirmwareInstaller(IH2Device device, ELBELIA.Devices.Firmware.FirmwareVersionRequirement versionRequirement)
            : base(device, versionRequirement)
        {
            // Kept as a separate field because the base receives the device only as a general
            // device, and the overrides below need the M2-specific members such as DspModule and
            // UpdateM2Firmware.
            _h2Device = device;

            //Watch firmware events
            _h2Device.FirmwareUpdating += WhenFirmwareIsUpdating;
            // The three handlers are attached before FindFirmware runs and are never detached, so
            // this installer receives device update events for as long as the device holds it.
            _h2Device.FirmwareUpdateStarting += WhenFirmwareUpdateIsStarting;
            _h2Device.FirmwareUpdateCompleted += WhenFirmwareUpdateCompletes;

            // Base-class step; it runs only after _h2Device is assigned and the handlers are
            // attached.
            FindFirmware();
        }

        #region Constants

        /// <summary>
        /// The extension and prefix are returned through the overriding properties below instead of
        /// being read here directly.
        /// </summary>
        private const string M2FirmwareFileExtension = ".hmx";
        private const string M2FirmwareFilePrefix = "M2";

        #endregion

        #region Identity

        public override string FirmwareFileExtension
        {
            get { return M2FirmwareFileExtension; }
        }

        public override string FirmwareFilePrefix
        {
            get { return M2FirmwareFilePrefix; }
        }

        public override string FirmwareName
        {
            get { return ELBELIA.Devices.Properties.Resource.M2FirmwareName; }
        }

        /// <summary>
        /// Gets the modules with firmware.
        /// </summary>
        /// <value>The modules with firmware.</value>
        public override System.Collections.Generic.IList<IDeviceModule> ModulesWithFirmware
        {
            // A new one-item list is built on every read, so a caller that changes the returned
            // list changes nothing stored here; DSP is the only module this installer lists.
            get { return new System.Collections.Generic.List<IDeviceModule> {_h2Device.DspModule}; }
        }

        #endregion

        #region Firmware Versions

        /// <summary>
        /// Gets the firmware version of the given file.
        /// </summary>
        /// <param name="firmwarePath">The firmware path.</param>
        /// <returns></returns>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="firmwarePath" /> is <see langword="null" />.</exception>
        public override ELBELIA.Devices.Firmware.FirmwareVersion GetFirmwareVersion(string firmwarePath)
        {
            // The whole file is parsed through M2Firmware.FromFile, payload included, only to read
            // the header version.
            try
            {
                return new ELBELIA.Devices.Firmware.FirmwareVersion(M2Firmware.FromFile(firmwarePath).Version);
            }
            catch (ELBELIA.Devices.Firmware.InvalidFirmwareException ex)
            {
                // Only InvalidFirmwareException is logged here, and it is then rethrown unchanged;
                // FileNotFoundException and ArgumentNullException from FromFile pass up without a
                // log entry.
                base.ParentDevice.Logger.Error("File " + firmwarePath + " contains invalid firmware: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Gets a firmware version for the given module.
        /// </summary>
        /// <param name="module">The module.</param>
        /// <returns>
        /// The version of firmware installed on the given module or <see langword="null" /> if <paramref name="module" />
        /// does not contain a known version.
        /// </returns>
        public override ELBELIA.Devices.Firmware.FirmwareVersion GetInstalledVersion(IDeviceModule module)
        {
            // Tests the concrete DspModule class, so any other module, or null, returns null here
            // rather than throwing.
            var dspModule = module as DspModule;
            if (dspModule != null)
            {
                return new ELBELIA.Devices.Firmware.FirmwareVersion(dspModule.M2FirmwareVersion);
            }

            return null;
        }

        #endregion

        #region Firmware Installation

        /// <summary>
        /// Installs the given version of the firmware onto the device.
        /// </summary>
        /// <param name="version">The version.</param>
        public override void Install(ELBELIA.Devices.Firmware.FirmwareVersion version)
        {
            // Falls through the list overload to the path overload, so every install path ends in
            // the device's UpdateM2Firmware.
            Install(version, ModulesWithFirmware);
        }

        /// <summary>
        /// Installs the given version of the firmware onto the specified modules.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="modules">The modules to update with the firmware on the device.</param>
        /// <exception cref="System.IO.FileNotFoundException">
        /// The firmware version requested is not valid, or is not included with
        /// this installer.
        /// </exception>
        public override void Install(ELBELIA.Devices.Firmware.FirmwareVersion version, System.Collections.Generic.IList<IDeviceModule> modules)
        {
            // Picks the first key, in the table's enumeration order, whose version is equal to or
            // newer than the requested one and has the same major number. Example: a request for
            // 2.1.0 against keys 1.9.0, 2.0.5 and 2.3.0 rejects 1.9.0 on major and 2.0.5 as older,
            // and picks 2.3.0. A request for 3.0.0 matches none of them.
            var resultVersion = System.Linq.Enumerable.FirstOrDefault(base.FirmwareVersions.Keys, (ELBELIA.Devices.Firmware.FirmwareVersion f) => (f.Version == version.Version || f.Version > version.Version) && f.Version.Major == version.Version.Major);

            // A null result means no bundled firmware shares the major version at or above the
            // request, and no fallback to another major version is tried.
            if (resultVersion == null)
            {
                throw new System.IO.FileNotFoundException("The firmware version is not available.");
            }

            // The value stored for the chosen key is passed with the same module list, which
            // resolves to the path overload below.
            Install(base.FirmwareVersions[resultVersion], modules);
        }

        /// <summary>
        /// Installs the firmware found at the given path to the specified modules.
        /// </summary>
        /// <param name="firmwarePath">The firmware path.</param>
        /// <param name="modules">The modules.</param>
        public override void Install(string firmwarePath, System.Collections.Generic.IList<IDeviceModule> modules)
        {
            // The module list is not passed on; the device performs the M2 update from the path
            // alone.
            _h2Device.UpdateM2Firmware(firmwarePath);
        }

        /// <summary>
        /// Installs the firmware found at the given path to the device.
        /// </summary>
        /// <param name="firmwarePath">The firmware path.</param>
        public override void Install(string firmwarePath)
        {
            Install(firmwarePath, ModulesWithFirmware);
        }

        /// <summary>
        /// Determines whether the module has the given firmware version.
        /// </summary>
        /// <param name="module">The module.</param>
        /// <param name="firmwareVersion">The firmware version.</param>
        /// <returns></returns>
        /// <exception cref="T:System.InvalidOperationException">The module does not contain firmware from this installer.</exception>
        public override bool ModuleHasVersion(IDeviceModule module,
                                              ELBELIA.Devices.Firmware.FirmwareVersion firmwareVersion)
        {
            // Uses the IDspModule interface, which is broader than the DspModule class check in
            // GetInstalledVersion, so a module that only implements the interface is accepted
            // here.
            IDspModule dspModule = module as IDspModule;

            if (!(module is IDspModule))
            {
                throw new System.InvalidOperationException("The module does not contain firmware from this installer.");
            }

            // An exact equality of versions, so a newer installed build counts as not having the
            // requested version.
            return dspModule.M2FirmwareVersion == firmwareVersion.Version;
        }

        #endregion

        #region Version Validation

        /// <summary>
        /// Validates that the DSP module has the correct version of M2 firmware.
        /// </summary>
        /// <param name="modulesToIgnoreIfMissing">The modules to ignore if missing.</param>
        /// <param name="timeout">The timeout.</param>
        /// <exception cref="T:ELBELIA.Devices.HM800.Modules.M2FirmwareUpdateRequiredException">
        /// When the module firmware version does not match the required firmware version.
        /// </exception>
        public override void ValidateFirmwareVersionRequirement(System.Collections.Generic.IList<IDeviceModule> modulesToIgnoreIfMissing, int timeout)
        {
            // Asks the DSP module to re-read its M2 version, with no callback, and blocks for up
            // to 5000 ms on the command result before the cached M2FirmwareVersion is compared.
            ELBELIA.Devices.Commands.CommandHandlerWaitResult waitResult = ELBELIA.Devices.Commands.CommandHandler.WaitOnResult(_h2Device.DspModule.RetrieveM2FirmwareVersion(null), false, 5000);

            // Either a command that did not succeed or a version that fails the requirement leads
            // to the same exception, so a communication timeout is reported as a needed update.
            if (waitResult != ELBELIA.Devices.Commands.CommandHandlerWaitResult.Success || !base.VersionRequirement.IsSatisfiedBy(_h2Device.DspModule.M2FirmwareVersion))
            {
                ((IDevice)_h2Device).Logger.WarnFormatted("Failed to validate M2 firmware version: {0}", waitResult);
                // The exception always names only the DSP module and the base requirement's
                // RequiredVersion, whatever modulesToIgnoreIfMissing holds.
                throw new M2FirmwareUpdateRequiredException(this, new System.Collections.Generic.List<IDeviceModule>()
                {
                  _h2Device.DspModule
                }, base.VersionRequirement.RequiredVersion);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// An overload for firmware that is already loaded, for example from M2Firmware.FromFile,
        /// so the version lookup and the path are skipped.
        /// </summary>
        public void Install(M2Firmware firmware)
        {
            _h2Device.UpdateM2Firmware(firmware);
        }

        #endregion

        #region Event Handlers

        void WhenFirmwareIsUpdating(object sender, ELBELIA.Devices.Firmware.FirmwareUpdatingEventArgs e)
        {
            // Forwards the device's progress arguments unchanged to subscribers of this installer.
            RaiseFirmwareUpdating(e);
        }

        void WhenFirmwareUpdateIsStarting(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The same CancelEventArgs instance is passed on, so a subscriber that sets Cancel is
            // setting it on the object the device raised.
            RaiseFirmwareUpdateStarting(e);
        }

        void WhenFirmwareUpdateCompletes(object sender, System.EventArgs e)
        {
            // The device's sender and arguments are dropped; subscribers get only the installer's
            // own completion event.
            RaiseFirmwareUpdateCompleted();
        }

        #endregion

        /// <summary>
        /// The same object the base class holds as ParentDevice, kept with its M2-specific type.
        /// </summary>
        private readonly IH2Device _h2Device;
    }

    /// <summary>
    /// Both helpers follow one pattern: they start a command on every module inside one thread-pool
    /// task, wait on the command wait handles, collect the modules whose result did not complete
    /// successfully, and dispose every collected result in a finally block.
    /// </summary>
    public static class BulkModuleHelper
    {
        /// <summary>
        /// Returns the modules whose command failed or had not finished when the wait ended; an
        /// empty list means every result reported success. Example: with three modules and the
        /// second timing out, the list holds only that second module.
        /// </summary>
        public static System.Collections.Generic.IList<HM800FirmwareModule> AggregateCommand(System.Collections.Generic.IList<HM800FirmwareModule> modules, System.Func<HM800FirmwareModule, IDeviceCommandResult> commandFunc, int timeout)
        {
            // Keyed by module, so a module that appears twice in the input list makes
            // Dictionary.Add throw inside the task.
            var results = new System.Collections.Generic.Dictionary<DeviceModule, IDeviceCommandResult>();
            try
            {
                // The body runs on the default scheduler, and Wait blocks the caller until it
                // ends; an exception inside the body comes out of Wait wrapped in an
                // AggregateException, after which the finally block still disposes the results
                // collected so far.
                System.Threading.Tasks.Task.Factory.StartNew(new System.Action(() =>
                {
                    System.Collections.Generic.List<System.Threading.WaitHandle> waitHandles = new System.Collections.Generic.List<System.Threading.WaitHandle>();
                    // Commands are issued one after another in list order, and all of them are
                    // started before any waiting begins, so the modules work in parallel.
                    foreach (var module in modules)
                    {
                        var commandResult = commandFunc.Invoke(module);
                        results.Add(module, commandResult);
                        waitHandles.Add(commandResult.CommandWaitHandle);
                    }

                    // This fallback runs only when there are results but no handles, which this
                    // loop cannot produce because each result adds its handle.
                    if (results.Count > 0 && waitHandles.Count == 0)
                    {
                        waitHandles.Add(System.Linq.Enumerable.First(results).Value.CommandWaitHandle);
                    }

                    // Skips the wait for an empty module list, so no WaitAll call is made on an
                    // empty array.
                    if (waitHandles.Count > 0)
                    {
                        // The return value of WaitAll is not used; success is judged afterwards
                        // from each result's CompletedSuccessfully, so a module that was still
                        // running when the timeout ran out counts as failed.
                        System.Threading.WaitHandle.WaitAll(waitHandles.ToArray(), timeout);
                    }
                }), System.Threading.CancellationToken.None, System.Threading.Tasks.TaskCreationOptions.None, System.Threading.Tasks.TaskScheduler.Default).Wait();

                // Selects the keys of results that did not complete successfully, in the
                // dictionary's enumeration order.
                System.Collections.Generic.List<DeviceModule> failedModules = System.Linq.Enumerable.ToList(
                    System.Linq.Enumerable.Select(
                        System.Linq.Enumerable.Where(results, result => !result.Value.CompletedSuccessfully),
                        result => result.Key));

                // Each failed key was added from the HM800FirmwareModule list, so the cast back
                // always succeeds.
                if (failedModules.Count > 0)
                {
                    return System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<HM800FirmwareModule>(failedModules));
                }
                return new System.Collections.Generic.List<HM800FirmwareModule>();
            }
            finally
            {
                // Disposes every result added to the dictionary, whether the method returns
                // normally or throws.
                foreach (System.Collections.Generic.KeyValuePair<DeviceModule, IDeviceCommandResult> commandResult in results)
                {
                    commandResult.Value.Dispose();
                }
            }
        }


        /// <summary>
        /// Resets every module and throws ModuleCommunicationFailedException if any of them does
        /// not acknowledge within the timeout. It returns quietly if the console is in bootloader
        /// mode while something failed, or if the only failures are modules listed in
        /// modulesToIgnoreIfMissing.
        /// </summary>
        public static void ResetAndValidateModuleCommunication(System.Collections.Generic.IList<HM800Module> modules, System.Collections.Generic.IList<HM800Module> modulesToIgnoreIfMissing, int timeout)
        {
            var results = new System.Collections.Generic.Dictionary<DeviceModule, IDeviceCommandResult>();

            // Declared outside the task so that the bootloader check after Wait can see the
            // console module the loop found.
            ConsoleModule consoleModule = null;
            try
            {
                System.Threading.Tasks.Task.Factory.StartNew(new System.Action(() =>
                {
                    System.Collections.Generic.List<System.Threading.WaitHandle> waitHandles = new System.Collections.Generic.List<System.Threading.WaitHandle>();
                    IDeviceCommandResult pendingConsoleResetResult = null;

                    foreach (var module in modules)
                    {
                        // A reset of all motors is sent before the hard reset, and its result is
                        // not kept or awaited.
                        module.ResetCommand(MotorType.All);

                        var commandResult = module.ResetHard(null);

                        // The console's hard-reset result is held apart and left out of results
                        // and waitHandles, so a console failure never appears in failedModules or
                        // in the thrown exception.
                        var possibleConsoleModule = module as ConsoleModule;
                        if (possibleConsoleModule != null)
                        {
                            consoleModule = possibleConsoleModule;
                            pendingConsoleResetResult = commandResult;
                            continue;
                        }

                        results.Add(module, commandResult);
                        waitHandles.Add(commandResult.CommandWaitHandle);
                    }

                    // The console reset is awaited on its own before the other modules are
                    // awaited, so in the worst case the method can wait about twice the timeout.
                    if (pendingConsoleResetResult != null)
                    {
                        pendingConsoleResetResult.CommandWaitHandle.WaitOne(timeout);
                    }

                    // Same guard as in AggregateCommand; every result in this loop also adds a
                    // handle.
                    if (results.Count > 0 && waitHandles.Count == 0)
                    {
                        waitHandles.Add(System.Linq.Enumerable.First(results).Value.CommandWaitHandle);
                    }

                    if (waitHandles.Count > 0)
                    {
                        // As in AggregateCommand, the return value is not used and failure is read
                        // from CompletedSuccessfully afterwards.
                        System.Threading.WaitHandle.WaitAll(waitHandles.ToArray(), timeout);
                    }
                }), System.Threading.CancellationToken.None, System.Threading.Tasks.TaskCreationOptions.None, System.Threading.Tasks.TaskScheduler.Default).Wait();

                // Holds only modules other than the console, since the console's result never
                // entered results.
                System.Collections.Generic.List<DeviceModule> failedModules = System.Linq.Enumerable.ToList(
                    System.Linq.Enumerable.Select(
                        System.Linq.Enumerable.Where(results, result => !result.Value.CompletedSuccessfully),
                        result => result.Key));

                // Deal with the special case of the console being in bootloader mode
                if (consoleModule != null && consoleModule.InBootloader && failedModules.Count > 0)
                {
                    // Any failure of other modules is then left unreported, on the grounds that a
                    // console in bootloader mode is expected to leave them unreachable.
                    consoleModule.Logger.Debug("Console is in bootloader mode");
                    return;
                }

                // Ignore failed communications to any of the modules in the list provided
                var ignoredModules = new System.Collections.Generic.List<DeviceModule>();
                // Matching uses List.Contains on DeviceModule, so an ignored module must be the
                // same object, or compare equal, to the one that failed.
                foreach (var module in modulesToIgnoreIfMissing)
                {
                    if (failedModules.Contains(module))
                    {
                        failedModules.Remove(module);
                        ignoredModules.Add(module);
                    }
                }

                // Ignored modules alone never cause a throw; they travel only inside the
                // exception's FailedButNotRequired when some other module also failed.
                if (failedModules.Count > 0)
                {
                    string exceptionMessage;
                    // One failure gets a resource sentence naming that module, and several
                    // failures get a header line followed by a comma-separated list.
                    if (failedModules.Count == 1)
                    {
                        exceptionMessage = System.String.Format(System.Globalization.CultureInfo.CurrentCulture, ELBELIA.Devices.Properties.Resource.HM800Device_RetrieveFirmwareVersions_Failed_to_communicate_with_the__0__module_,
                            failedModules[0].ModuleName);
                    }
                    else
                    {
                        // Example: failures of modules named A and B produce the header, a blank
                        // line, then "A, B, ", and the trims at the end remove the trailing comma
                        // and space.
                        var exceptionMessageBuilder = new System.Text.StringBuilder();
                        exceptionMessageBuilder.AppendLine(ELBELIA.Devices.Properties.Resource.HM800Device_RetrieveFirmwareVersions_Failed_to_communicate_with_the_following_modules_);
                        exceptionMessageBuilder.AppendLine();

                        foreach (var module in System.Linq.Enumerable.OfType<HM800Module>(failedModules))
                        {
                            exceptionMessageBuilder.Append(System.String.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}, ", module.ModuleName));
                        }

                        // Trim removes the trailing space, then Trim(',') removes the last comma
                        // left after it.
                        exceptionMessage = exceptionMessageBuilder.ToString().Trim().Trim(',');
                    }

                    // The exception receives only the failures that were not ignored, while the
                    // ignored ones ride along for callers that want to report them.
                    throw new ModuleCommunicationFailedException(exceptionMessage, failedModules.ToArray())
                    {
                        FailedButNotRequired = ignoredModules
                    };
                }

            }
            finally
            {
                // Disposes the non-console results; the console's own reset result was never added
                // to this dictionary.
                foreach (var commandResult in results)
                {
                    commandResult.Value.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// An M2 firmware image: a 120-byte ASCII header carries the version and build date, and the
    /// bytes after it are the payload given to RomFirmware with a 500-byte frame size.
    /// </summary>
    public class M2Firmware : RomFirmware
    {
        #region Constants

        /// <summary>
        /// The frame size given to RomFirmware. Example: a file of 1120 bytes leaves a payload of
        /// 1000 bytes, which is two 500-byte frames.
        /// </summary>
        private const int M2FrameSize = 500;

        /// <summary>
        /// The longer header form; its three groups capture the version text, the build date text
        /// and the build time text, each running up to the next label.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex
            InfoTagRegex = new System.Text.RegularExpressions.Regex(
                ":INFOTAG:\\s+M2_VERSION:(.*)" +
                "BDATE:(.*)" +
                "BTIME:(.*)",
                System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// The shorter header form; its two groups capture a three-part version and a date of
        /// digits, word, digits. Neither group has a time part, so this form passes an empty
        /// release string on to ParseBuildDate.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex SimpleInfoTagRegex = new System.Text.RegularExpressions.Regex(@"/\s+EM2\sFirmware\sV\s(\d+.\d+.\d+)\s+(\d+\s\w+\s\d+)",
            System.Text.RegularExpressions.RegexOptions.Compiled);

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="M2Firmware" /> class
        /// without any additional header information. We can only determine
        /// version information from this constructor.
        /// </summary>
        /// <param name="firmwareData">The firmware data.</param>
        /// <param name="version">The version.</param>
        /// <param name="buildTimeStamp">The build time stamp.</param>
        /// <exception cref="System.ArgumentException">
        /// The firmware data must be less than 2^17 and evenly divisible by the M2 frame size.
        /// </exception>
        /// <exception cref="System.ArgumentNullException"><paramref name="firmwareData"/> is <see langword="null" />.</exception>
        /// <exception cref="System.ArgumentNullException"><paramref name="version" /> is <see langword="null" />.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException"><paramref name="buildTimeStamp" /> is out of range.</exception>
        public M2Firmware(byte[] firmwareData, System.Version version, System.DateTime buildTimeStamp) :
            base(firmwareData, version, buildTimeStamp, M2FrameSize)
        {
        }

        #region Static Methods

        /// <summary>
        /// Extracts the version.
        /// </summary>
        /// <param name="firmwarePath">The firmware path.</param>
        /// <returns>
        /// The version of the firmware.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="firmwarePath" /> is <see langword="null" />.</exception>
        /// <exception cref="System.IO.FileNotFoundException">The file specified in <paramref name="firmwarePath" /> does not exist.</exception>
        /// <exception cref="Devices.Firmware.InvalidFirmwareException">
        /// The firmware is not in the expected format.
        /// - or -
        /// The build date is not in the expected format.
        /// </exception>
        public static ELBELIA.Devices.Firmware.FirmwareVersion ExtractVersion(string firmwarePath)
        {
            // An empty path throws the same ArgumentNullException as a null path.
            if (string.IsNullOrEmpty(firmwarePath))
            {
                throw new System.ArgumentNullException("firmwarePath");
            }

            if (!System.IO.File.Exists(firmwarePath))
            {
                throw new System.IO.FileNotFoundException(ELBELIA.Devices.HM800.Properties.Resources.DspFirmware_ExtractVersion_The_firmware_file_does_not_exist_, firmwarePath);
            }

            // Opened read-only with FileShare.Read, so other readers of the file can still open it
            // at the same time.
            using (var firmwareStream = new System.IO.FileStream(firmwarePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
            using (var reader = new System.IO.BinaryReader(firmwareStream))
            {
                return GetFirmwareVersionFromHeader(reader);
            }
        }

        /// <summary>
        /// Gets the firmware version data from an M2 header.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns></returns>
        /// <exception cref="ELBELIA.Devices.Firmware.InvalidFirmwareException">The firmware is not in the expected format.</exception>
        private static ELBELIA.Devices.Firmware.FirmwareVersion GetFirmwareVersionFromHeader(System.IO.BinaryReader reader)
        {
            // Read in and strip off the binary info tag
            var infoTagBytes = reader.ReadBytes(120);
            // Reads exactly the 120 header bytes, or fewer for a shorter file; the reader is left
            // at the start of the payload, which FromFile depends on.
            var infoTag = System.Text.Encoding.ASCII.GetString(infoTagBytes);
            // Trailing NUL padding is removed before the regexes run, then surrounding white
            // space.
            infoTag = infoTag.TrimEnd('\0').Trim();

            // The short form is tried first; the long form is used only when the group count of
            // this match is not 3.
            var match = SimpleInfoTagRegex.Match(infoTag);
            var release = string.Empty;

            // Groups.Count is the group count of the pattern itself, so this test checks the shape
            // of the pattern rather than whether the text matched.
            if (match.Groups.Count != 3)
            {
                match = InfoTagRegex.Match(infoTag);

                if (match.Groups.Count != 4)
                {
                    throw new ELBELIA.Devices.Firmware.InvalidFirmwareException(ELBELIA.Devices.HM800.Properties.Resources.DspFirmware_ExtractVersion_The_info_tag_was_invalid_);
                }

                // In the long form the third group, the build time text, is passed as the release
                // argument of ParseBuildDate.
                release = match.Groups[3].Captures[0].Value.Trim();
            }

            // Group 1 holds the version text in both forms and group 2 the date text, so parsing
            // below is the same for either form.
            var version = RomFirmware.ParseVersion(match.Groups[1].Captures[0].Value.Trim());
            // A date that ParseBuildDate cannot read makes it throw, as the documented
            // InvalidFirmwareException for a bad build date shows.
            var buildDate = RomFirmware.ParseBuildDate(match.Groups[2].Captures[0].Value.Trim(), release);

            // Every header yields the Release type; nothing in the header is read to choose
            // another type.
            return new ELBELIA.Devices.Firmware.FirmwareVersion(version, buildDate, ELBELIA.Devices.Firmware.FirmwareReleaseType.Release);
        }

        /// <summary>
        /// Instantiates a new M2 firmware file based on the given file path.
        /// </summary>
        /// <param name="firmwarePath">The firmware path.</param>
        /// <returns>
        /// An M2Firmware instance.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="firmwarePath" /> is <see langword="null" />.</exception>
        /// <exception cref="System.IO.FileNotFoundException">The file specified in <paramref name="firmwarePath" /> does not exist.</exception>
        /// <exception cref="Devices.Firmware.InvalidFirmwareException">
        /// The firmware is not in the expected format.
        /// - or -
        /// The build date is not in the expected format.
        /// </exception>
        public static M2Firmware FromFile(string firmwarePath)
        {
            // The same argument and existence checks as in ExtractVersion, so both entry points
            // fail the same way.
            if (string.IsNullOrEmpty(firmwarePath))
            {
                throw new System.ArgumentNullException("firmwarePath");
            }

            if (!System.IO.File.Exists(firmwarePath))
            {
                throw new System.IO.FileNotFoundException(ELBELIA.Devices.HM800.Properties.Resources.DspFirmware_ExtractVersion_The_firmware_file_does_not_exist_, firmwarePath);
            }

            using (var firmwareStream = new System.IO.FileStream(firmwarePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
            using (var reader = new System.IO.BinaryReader(firmwareStream))
            {
                // This call must come first, because it moves the reader past the 120-byte header
                // and leaves it at the start of the payload.
                var version = GetFirmwareVersionFromHeader(reader);
                // Reads the rest of the stream. A file shorter than 120 bytes gives a negative
                // count, and ReadBytes throws ArgumentOutOfRangeException for a negative count.
                var firmwareData = reader.ReadBytes((int)(reader.BaseStream.Length - 120));

                // GetValueOrDefault on a missing build time would give DateTime.MinValue rather
                // than throwing.
                return new M2Firmware(firmwareData, version.Version, version.BuildDateTime.GetValueOrDefault() /* It is from a file and will not be null */);
            }
        }

        #endregion
    }

    /// <summary>
    /// Raised when the Dsp module requires a firmware update.
    /// </summary>
    public class DspFirmwareUpdateRequiredException
        : ELBELIA.Devices.Firmware.FirmwareUpdateRequiredException
    {
        /// <summary>
        /// Each of the three public constructors passes the same arguments to the base and also
        /// keeps the installer with its DspFirmwareInstaller type in Installer.
        /// </summary>
        public DspFirmwareUpdateRequiredException(DspFirmwareInstaller installer, System.Collections.Generic.IList<IDeviceModule> incompatibleModules, ELBELIA.Devices.Firmware.FirmwareVersion requiredVersion)
            : base(installer, incompatibleModules, requiredVersion)
        {
            Installer = installer;
        }

        public DspFirmwareUpdateRequiredException(DspFirmwareInstaller installer, System.Collections.Generic.IList<IDeviceModule> incompatibleModules, ELBELIA.Devices.Firmware.FirmwareVersion requiredVersion, string message)
            : base(installer, incompatibleModules, requiredVersion, message)
        {
            Installer = installer;
        }

        public DspFirmwareUpdateRequiredException(DspFirmwareInstaller installer, System.Collections.Generic.IList<IDeviceModule> incompatibleModules, ELBELIA.Devices.Firmware.FirmwareVersion requiredVersion, string message, System.Exception innerException)
            : base(installer, incompatibleModules, requiredVersion, message, innerException)
        {
            Installer = installer;
        }

        protected DspFirmwareUpdateRequiredException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// A typed view of the installer, so a handler can call DSP-specific members without a
        /// cast.
        /// </summary>
        public DspFirmwareInstaller Installer { get; private set; }
    }

    /// <summary>
    /// Converts between DspStreamingRate values, their integer form and fixed picklist strings; a
    /// value outside the eight known rates throws ArgumentOutOfRangeException when converted to or
    /// from text.
    /// </summary>
    public class DspStreamingRatePickListFormatter : ELBELIA.Devices.DeviceProperties.PickListValueFormatter
    {

        private const string FiveHertz = "5 Hz";
        private const string FourHertz = "4 Hz";
        private const string Off = "Off";
        private const string OneHertz = "1 Hz";
        private const string TenHertz = "10 Hz";
        private const string ThreeHertz = "3 Hz";
        private const string TwentyHertz = "20 Hz";
        private const string TwoHertz = "2 Hz";

        /// <summary>
        /// A new list on every read, ordered from Off up to 20 Hz; each string here must match a
        /// case in GetValueFromString.
        /// </summary>
        public override System.Collections.Generic.IList<string> PickListValues
        {
            get
            {
                return new System.Collections.Generic.List<string>
                    {
                        Off,
                        OneHertz,
                        TwoHertz,
                        ThreeHertz,
                        FourHertz,
                        FiveHertz,
                        TenHertz,
                        TwentyHertz
                    };
            }
        }

        public override int? GetValueAsInt(object value)
        {
            // Unboxes value as DspStreamingRate, so a boxed value of another type throws
            // InvalidCastException.
            return (int)((DspStreamingRate)value);
        }

        /// <summary>
        /// The unit argument is not used; the rate text is the same for every unit.
        /// </summary>
        public override string GetValueAsString(object value, ELBELIA.Devices.DeviceProperties.Units unit)
        {
            switch ((DspStreamingRate)value)
            {
                case DspStreamingRate.Off:
                    return Off;
                case DspStreamingRate.OneHertz:
                    return OneHertz;
                case DspStreamingRate.TwoHertz:
                    return TwoHertz;
                case DspStreamingRate.ThreeHertz:
                    return ThreeHertz;
                case DspStreamingRate.FourHertz:
                    return FourHertz;
                case DspStreamingRate.FiveHertz:
                    return FiveHertz;
                case DspStreamingRate.TenHertz:
                    return TenHertz;
                case DspStreamingRate.TwentyHertz:
                    return TwentyHertz;
                default:
                    // Reached by an integer that GetValueFromInt turned into an undefined enum
                    // value.
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        public override object GetValueFromInt(int value)
        {
            // Enum.ToObject accepts any integer, including one that names no defined rate, so no
            // check happens here.
            return (DspStreamingRate)System.Enum.ToObject(typeof(DspStreamingRate), value);
        }

        public override object GetValueFromString(string value)
        {
            // An exact, case-sensitive match: "5 Hz" is accepted, but "5 hz" or "5Hz" throws.
            switch (value)
            {
                case Off:
                    return DspStreamingRate.Off;
                case OneHertz:
                    return DspStreamingRate.OneHertz;
                case TwoHertz:
                    return DspStreamingRate.TwoHertz;
                case ThreeHertz:
                    return DspStreamingRate.ThreeHertz;
                case FourHertz:
                    return DspStreamingRate.FourHertz;
                case FiveHertz:
                    return DspStreamingRate.FiveHertz;
                case TenHertz:
                    return DspStreamingRate.TenHertz;
                case TwentyHertz:
                    return DspStreamingRate.TwentyHertz;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// Tracks the DSP test-weight calibration as one current step. A request for a step other than
    /// the current one returns an already-failed result instead of sending a command; a null step,
    /// after an abort, an error or a completion event, accepts any step.
    /// </summary>
    public class DspWeightCalibrator : WeightCalibrator
    {
        public DspWeightCalibrator(ELBELIA.Devices.HM800.Commands.Executors.DspCommandExecutor commandExecutor, IDeviceLogger logger) :
            base(commandExecutor, logger)
        {
            // Kept with its DspCommandExecutor type because the calibration commands below are
            // members of that type and not of the base executor.
            _dspCommandExecutor = commandExecutor;

            if (commandExecutor == null)
            {
                throw new System.ArgumentNullException("commandExecutor");
            }

            if (logger == null)
            {
                throw new System.ArgumentNullException("logger");
            }

            // Subscribes through the base CommandExecutor property to the executor given to the
            // base, so command events can clear the current step.
            CommandExecutor.CommandFailed += WhenCommandFails;
            CommandExecutor.CommandCompleted += WhenCommandCompletes;
        }

        /// <summary>
        /// Clears the step without taking the Gate lock, then asks the executor to abort.
        /// </summary>
        public override IDeviceCommandResult AbortCalibration(DeviceCommandCallback callback = null)
        {
            _currentStep = null;
            return _dspCommandExecutor.AbortTestWeightCalibration(callback);
        }

        public override IDeviceCommandResult CalibrateAccelerometer(DeviceCommandCallback callback = null)
        {
            throw new System.NotSupportedException();
        }

        public override IDeviceCommandResult SaveAccelerometerCalibrationSettings(DeviceCommandCallback callback = null)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// The empty-cup step of the procedure; calibrationWeight is passed unchanged to
        /// CalibrateEmptyTestWeight.
        /// </summary>
        public IDeviceCommandResult CalibrateEmptyCup(int calibrationWeight, DeviceCommandCallback callback = null)
        {
            // Locks the executor's Gate so that the step test and the step update cannot
            // interleave with another command that uses the same lock.
            lock (CommandExecutor.Gate)
            {
                // A repeat of the current step is allowed, and so is any step when none is set.
                // Example: with the step at WeightedCupCalibrate, this call is refused with the
                // waiting-for-weighted-cup message.
                if (_currentStep.HasValue && _currentStep.Value != TestWeightCalibrationStep.EmptyCupCalibrate)
                {
                    System.Exception exception = GetInvalidStepException();
                    // Each of the three refusals is tagged with the WriteTestWeightSettings key
                    // whichever step was asked for, and the result is completed with the exception
                    // before it is returned.
                    var result = new DeviceCommandResult((int)ELBELIA.Devices.HM800.Commands.DspCommand.WriteTestWeightSettings);
                    result.Complete(exception, true);
                    return result;
                }

                // The step is recorded before the command is sent, so a second request that
                // arrives while this one is running already sees it.
                _currentStep = TestWeightCalibrationStep.EmptyCupCalibrate;
                return _dspCommandExecutor.CalibrateEmptyTestWeight(calibrationWeight, callback);
            }
        }

        /// <summary>
        /// The weighted-cup step; it follows the same step test and lock as CalibrateEmptyCup.
        /// </summary>
        public IDeviceCommandResult CalibrateWeightedCup(DeviceCommandCallback callback = null)
        {
            lock (CommandExecutor.Gate)
            {
                if (_currentStep.HasValue && _currentStep.Value != TestWeightCalibrationStep.WeightedCupCalibrate)
                {
                    System.Exception exception = GetInvalidStepException();
                    var result = new DeviceCommandResult((int)ELBELIA.Devices.HM800.Commands.DspCommand.WriteTestWeightSettings);
                    result.Complete(exception, true);
                    return result;
                }

                _currentStep = TestWeightCalibrationStep.WeightedCupCalibrate;
                return _dspCommandExecutor.CalibrateTestWeight(callback);
            }
        }

        /// <summary>
        /// Returns true and clears the step for an error on either test-weight calibrate command,
        /// so the caller knows the error belongs to the calibration; every other command returns
        /// false and leaves the step unchanged.
        /// </summary>
        public bool ProcessError(int cmdId, System.Exception exception)
        {
            // Covers both the empty and the weighted calibrate commands, while the two event
            // handlers below react only to CalibrateTestWeight.
            if (cmdId == (int)ELBELIA.Devices.HM800.Commands.DspCommand.CalibrateTestWeightEmpty ||
                cmdId == (int)ELBELIA.Devices.HM800.Commands.DspCommand.CalibrateTestWeight)
            {
                _currentStep = null;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the WeightFinish step before the save command is sent, and refuses the save while
        /// another step is pending.
        /// </summary>
        public IDeviceCommandResult SaveWeightCalibrationSettings(DeviceCommandCallback callback = null)
        {
            lock (CommandExecutor.Gate)
            {
                if (_currentStep.HasValue && _currentStep.Value != TestWeightCalibrationStep.WeightFinish)
                {
                    System.Exception exception = GetInvalidStepException();
                    var result = new DeviceCommandResult((int)ELBELIA.Devices.HM800.Commands.DspCommand.WriteTestWeightSettings);
                    result.Complete(exception, true);
                    return result;
                }

                _currentStep = TestWeightCalibrationStep.WeightFinish;
                return _dspCommandExecutor.SaveTestWeightCalibrationSettings(callback);
            }
        }

        /// <summary>
        /// Maps the pending step to the message a refused request carries; it returns null when no
        /// step is set, although its callers reach it only when a step is set.
        /// </summary>
        System.Exception GetInvalidStepException()
        {
            // The CalibrateAccelerometer case below has a message, yet no method shown here sets
            // that step.
            if (!_currentStep.HasValue)
            {
                return null;
            }

            switch (_currentStep.Value)
            {
                case TestWeightCalibrationStep.EmptyCupCalibrate:
                    return new DeviceCommandException(ELBELIA.Devices.Properties.Resource.BDSWeightCalibratorWaitingForEmptyCup);
                case TestWeightCalibrationStep.WeightedCupCalibrate:
                    return new DeviceCommandException(ELBELIA.Devices.Properties.Resource.BDSWeightCalibratorWaitingForWeightedCup);
                case TestWeightCalibrationStep.CalibrateAccelerometer:
                    return new DeviceCommandException(ELBELIA.Devices.Properties.Resource.BDSWeightCalibratorWaitingForAccelerometer);
                case TestWeightCalibrationStep.WeightFinish:
                    return new DeviceCommandException("Waiting for the weight calibration settings to be saved.");
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Raised by the shared executor for every command, so the key filter keeps unrelated
        /// commands from clearing the step.
        /// </summary>
        void WhenCommandCompletes(object sender, ELBELIA.Devices.Commands.CommandEventArgs<int> e)
        {
            if (e.CommandKey == (int)ELBELIA.Devices.HM800.Commands.DspCommand.CalibrateTestWeight)
            {
                // A completed calibration step ends the step, so the next may be asked.
                _currentStep = null;
            }
        }

        void WhenCommandFails(object sender, ELBELIA.Devices.Commands.CommandFailedEventArgs<int> e)
        {
            if (e.CommandKey == (int)ELBELIA.Devices.HM800.Commands.DspCommand.CalibrateTestWeight)
            {
                // A failed step also ends it, so the operator can start over.
                _currentStep = null;
            }
        }

        /// <summary>
        /// The same executor the base holds, kept with its DSP-specific type.
        /// </summary>
        private readonly ELBELIA.Devices.HM800.Commands.Executors.DspCommandExecutor _dspCommandExecutor;
        /// <summary>
        /// Null means no step is in progress. It is read and written under the Gate lock in the
        /// three step methods, and written without the lock in the abort, error and event paths.
        /// </summary>
        private TestWeightCalibrationStep? _currentStep;
    }
}
