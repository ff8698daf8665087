namespace ELBELIA.Devices.VCG
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;

    using ELBELIA.Devices.Firmware;
    using ELBELIA.Devices.VCG.Commands;
    using ELBELIA.Devices.VCG.Properties;

    using JS.Common;

    /// <summary>
    /// Represents a mechanism for installing firmware for all <see cref="VCGDevice"/> hardware modules.
    /// </summary>
    public class VCGFirmwareInstaller : FirmwareInstaller
    {
        #region Fields

        /// <summary>
        /// Contains a parent device as a VCGDevice.
        /// </summary>
        private readonly IVCGDevice _device;

        /// <summary>
        /// Contains an instance of <see cref="VCGFirmwareCommands"/>.
        /// </summary>
        private readonly VCGFirmwareCommands _firmwareCommands;

        /// <summary>
        /// Contains the last reported update status of each module.
        /// </summary>
        private Dictionary<IDeviceModule, FirmwareUpdateStatusChangedEventArgs> _lastModuleStatus;

        #endregion

        #region Constructors and Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="VCGFirmwareInstaller"/> class.
        /// </summary>
        /// <param name="parentDevice">The parent device.</param>
        /// <param name="versionRequirement">The version requirement.</param>
        public VCGFirmwareInstaller(IVCGDevice parentDevice, FirmwareVersionRequirement versionRequirement)
            : base(parentDevice, versionRequirement)
        {
            // Assigned before the null check so that a null parent throws the ArgumentException
            // here. Note that the base constructor has already received the parent at this point.
            this._device = parentDevice;
            this._device.ThrowIfNull(new ArgumentException(@"Parent device must be a VCGDevice."));

            this._firmwareCommands = new VCGFirmwareCommands(this._device, this._device.Logger);
            // Subscribed once for the lifetime of the installer. ProgressChanged, by contrast, is
            // attached per update in Install and detached on completion or error.
            this._firmwareCommands.ErrorOccurred += this.OnErrorOccurred;
            this._firmwareCommands.UpdateComplete += this.OnUpdateComplete;

            parentDevice.CommandRegistry.RegisterCommand(this._firmwareCommands);
        }

        private void OnErrorOccurred(object sender, FirmwareUpdateErrorEventArgs e)
        {
            // Detaches progress first so that late progress reports after a failure do not raise
            // further updating events.
            this._firmwareCommands.ProgressChanged -= this.OnProgressChanged;
            // Reports the failure together with the last per-module status, which is null if no
            // progress was ever received.
            this.RaiseFirmwareUpdating(new FirmwareUpdatingEventArgs(e.Exception, this._lastModuleStatus));

            this._device.Logger.Error(e.Exception.Message, e.Exception);
            this._device.NotifyErrorOccurred(new Devices.ErrorEventArgs(e.Exception.Message, e.Exception));

            // The device is disabled after any update error, if it is currently enabled.
            if (this._device.IsEnabled)
            {
                this._device.Disable();
            }
        }

        private void OnUpdateComplete(object sender, EventArgs e)
        {
            // Detaching here pairs with the attach in Install, so repeated updates do not stack
            // handlers.
            this._firmwareCommands.ProgressChanged -= this.OnProgressChanged;
            this.RaiseFirmwareUpdateCompleted();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether actuator modules are included in the firmware validation.
        /// </summary>
        /// <value>
        /// <c>true</c> if actuator modules are supported; otherwise, <c>false</c>.
        /// </value>
        public bool SupportActuatorModules { get; set; } = true;

        /// <summary>
        /// Gets the file extension that is used for firmware.
        /// The value returned may be a regular expression.
        /// Applications can use the value to perform searches on the specified or computed path
        /// and arguments to find matching files.
        /// </summary>
        /// <value>
        /// The file extension that is used for firmware.
        /// </value>
        public override string FirmwareFileExtension
        {
            // Also used as the search pattern "*.enc" when looking for sibling firmware files.
            get { return ".enc"; }
        }

        /// <summary>
        /// Gets a firmware file prefix.
        /// </summary>
        /// <value>
        /// The firmware file prefix.
        /// </value>
        public override string FirmwareFilePrefix
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the name of the firmware.
        /// </summary>
        /// <value>
        /// The name of the firmware.
        /// </value>
        public override string FirmwareName
        {
            get { return "ELBELIA Firmware"; }
        }

        /// <summary>
        /// Gets the hardware modules that have firmware.
        /// </summary>
        /// <value>
        /// The hardware modules that have firmware.
        /// </value>
        public override IList<IDeviceModule> ModulesWithFirmware
        {
            get { return this._device.GetHardwareModules(); }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Gets the firmware version for the specified file path.
        /// </summary>
        /// <param name="firmwarePath">The firmware path.</param>
        /// <returns>The version of the firmware.</returns>
        /// <exception cref="InvalidFirmwareException">Throws this exception when the firmware is invalid.</exception>
        public override FirmwareVersion GetFirmwareVersion(string firmwarePath)
        {
            try
            {
                VCGFirmware firmware = VCGFirmware.FromFile(firmwarePath);
                return new FirmwareVersion(firmware.Version, firmware.BuildType.ToReleaseType());
            }
            catch (InvalidFirmwareException e)
            {
                this.ParentDevice.Logger.Error(@"File " + firmwarePath + @" contains invalid firmware: " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Gets the installed version of the firmware on the specified module.
        /// </summary>
        /// <param name="module">The module.</param>
        /// <returns>The firmware version.</returns>
        public override FirmwareVersion GetInstalledVersion(IDeviceModule module)
        {
            var vcgHardwareModule = module as VCGHardwareModule;
            if (vcgHardwareModule == null)
            {
                throw new ArgumentException(@"Module must be a VCGHardwareModule.");
            }

            // The version is fetched only when it is unknown or has a negative build number, and
            // the module is not in the bootloader. A disabled or missing command processor skips
            // the fetch, and the cached value, possibly null, is used.
            if (((vcgHardwareModule.FirmwareVersion?.Version == null) || (vcgHardwareModule.FirmwareVersion.Version.Build < 0)) && !vcgHardwareModule.IsInBootLoader)
            {
                if (vcgHardwareModule.CommandProcessor?.IsEnabled ?? false)
                {
                    this._device.Logger.Info(@"Fetching firmware version for " + module.ModuleName);
                    // Blocks up to 5000 ms for the version reply.
                    DeviceComandExtensions.Wait(vcgHardwareModule.FirmwareInfo.RetrieveFirmwareVersion(), true, 5000);
                }
            }

            // When no version is known, an all-zero release version is returned instead of null.
            return vcgHardwareModule.FirmwareVersion ?? new FirmwareVersion(new Version(), FirmwareReleaseType.Release);
        }

        /// <inheritdoc />
        public override void Install(FirmwareVersion version)
        {
            this.Install(version, this._device.GetHardwareModules());
        }

        /// <inheritdoc />
        public override void Install(FirmwareVersion version, IList<IDeviceModule> modules)
        {
            // Throws FirmwareUpdateException when no known firmware satisfies the version.
            // Otherwise the resolved version is passed on as the minimum requirement for module
            // matching.
            string firmwarePath = this.MaybeGetFirmwarePath(version);
            if (firmwarePath == null)
            {
                this._device.Logger.Warn(string.Format(@"Failed to find firmware version {0}", version));
                throw new FirmwareUpdateException(
                    string.Format(Resources.VCGFirmwareInstaller_Install_Unable_to_find_firmware_binary_version__0__, version));
            }

            this.Install(firmwarePath, modules, version);
        }

        /// <summary>
        /// Installs the firmware on multiple modules.
        /// </summary>
        /// <param name="firmwarePath">The firmware path.</param>
        /// <param name="modules">The hardware modules.</param>
        public override void Install(string firmwarePath, IList<IDeviceModule> modules)
        {
            Install(firmwarePath, modules, null);
        }

        /// <summary>
        /// Installs the firmware on multiple modules.
        /// </summary>
        /// <param name="firmwarePath">The firmware path.</param>
        /// <param name="modules">The hardware modules.</param>
        /// <param name="minimumRequirement">The lowest firmeware that will be installed</param>
        public void Install(string firmwarePath, IList<IDeviceModule> modules, FirmwareVersion minimumRequirement)
        {
            // Builds one (address, firmware) pair per module. A module whose target differs from
            // the given file's target gets a matching file found on disk. If none is found, that
            // module is reported as failed and left out, and the update still starts for the rest.
            VCGFirmware moduleFirmware = VCGFirmware.FromFile(firmwarePath);
            // Modules that are not VCGHardwareModule are dropped here without any report, so they
            // are never updated.
            IEnumerable<VCGHardwareModule> vcgHardwareModules = modules.OfType<VCGHardwareModule>();
            var moduleFirmwares = new List<Tuple<byte, VCGFirmware>>();

            // This method will attempt to find a compatible firmware version given the firmware at firmwarePath
            foreach (VCGHardwareModule module in vcgHardwareModules)
            {
                FirmwareModuleTarget moduleTarget = this.GetFirmwareModuleTarget(module);

                if (moduleFirmware.Module != moduleTarget)
                {
                    VCGFirmware firmware = this.TryFindMatchingFirmware(firmwarePath, moduleFirmware, moduleTarget, minimumRequirement);
                    if (firmware != null)
                    {
                        moduleFirmwares.Add(new Tuple<byte, VCGFirmware>(module.Address, firmware));
                        continue;
                    }

                    this._device.Logger.Warn(string.Format(@"Failed to find matching module firmware for {0} {1}", moduleTarget, moduleFirmware.Version));
                    this.RaiseFirmwareUpdating(new FirmwareUpdatingEventArgs(
                        FirmwareUpdateStatus.None, 
                        new Dictionary<IDeviceModule, FirmwareUpdateStatusChangedEventArgs>
                        {
                            {
                                module,
                                new FirmwareUpdateStatusChangedEventArgs(0, FirmwareUpdateStatus.FailedMatchingModuleVersionNotFound)
                            }
                        }));
                    this._device.NotifyWarningOccurred(new WarningEventArgs(
                        string.Format(Resources.VCGFirmwareInstaller_Install_Failed_to_find_compatible__0__module_firmware_for__1_, moduleFirmware.Version, module.DisplayName)));
                    continue;
                }

                moduleFirmwares.Add(new Tuple<byte, VCGFirmware>(module.Address, moduleFirmware));
            }

            this.Install(moduleFirmwares);
        }

        /// <summary>
        /// Try to find a matching firmware given the other node firmware.
        /// </summary>
        /// <param name="firmwarePath">Path to the firmware that was asked to update.</param>
        /// <param name="otherModuleFirmware">The firmware of the other module.</param>
        /// <param name="target">The target that the matching firmware must be.</param>
        /// <param name="minimumRequirement">The minimum FW version that will be installed</param>
        /// <returns>The firmware or null.</returns>
        private VCGFirmware TryFindMatchingFirmware(string firmwarePath, VCGFirmware otherModuleFirmware, FirmwareModuleTarget target, FirmwareVersion minimumRequirement)
        {
            // Directories are remembered so the folder of the requested file is not searched a
            // second time in the known-version loop.
            var directoriesAlreadyChecked = new List<string>();

            // Check for additional fw in the same folder as the one defined by firmwarePath
            var firmwareDirectory = Path.GetDirectoryName(firmwarePath);
            if (firmwareDirectory != null)
            {
                directoriesAlreadyChecked.Add(firmwareDirectory);
            }

            VCGFirmware firmware = this.TryFindFirmwareInDirectory(otherModuleFirmware, target, firmwareDirectory, minimumRequirement);
            if (firmware != null)
            {
                return firmware;
            }

            // Check for additional fw in the known versions firmware directories.
            foreach (KeyValuePair<FirmwareVersion, string> firmwareVersion in this.FirmwareVersions)
            {
                // Only known firmware entries with exactly the same version as the other module's
                // firmware are searched. Other versions' folders are skipped.
                if (firmwareVersion.Key.Version != otherModuleFirmware.Version)
                {
                    continue;
                }

                firmwareDirectory = Path.GetDirectoryName(firmwareVersion.Value);

                if (directoriesAlreadyChecked.Contains(firmwareDirectory) || !Directory.Exists(firmwareDirectory))
                {
                    continue;
                }

                firmware = this.TryFindFirmwareInDirectory(otherModuleFirmware, target, firmwareDirectory, minimumRequirement);

                if (firmware != null)
                {
                    return firmware;
                }
            }

            return null;
        }

        /// <summary>
        /// Tries to find the first firmware that matches the target in the specified directory.
        /// </summary>
        /// <param name="otherModuleFirmware">The other module firmware.</param>
        /// <param name="target">The target.</param>
        /// <param name="firmwareDirectory">The firmware directory.</param>
        /// <param name="minimumRequirement">The minimum FW version that will be installed</param>
        /// <returns>The firmware or null.</returns>
        private VCGFirmware TryFindFirmwareInDirectory(VCGFirmware otherModuleFirmware, FirmwareModuleTarget target, string firmwareDirectory, FirmwareVersion minimumRequirement)
        {
            // A null directory becomes the empty string. Directory.GetFiles throws on an empty
            // path, so the caller only reaches this safely with a non-null directory.
            foreach (string file in Directory.GetFiles(firmwareDirectory ?? string.Empty, "*" + this.FirmwareFileExtension))
            {
                VCGFirmware firmware = this.TryGetFirmware(otherModuleFirmware, target, file, minimumRequirement);

                if (firmware != null)
                {
                    return firmware;
                }
            }

            return null;
        }

        /// <summary>
        /// Tries to get the firmware.
        /// </summary>
        /// <param name="otherModuleFirmware">The other module firmware.</param>
        /// <param name="target">The target.</param>
        /// <param name="file">The file.</param>
        /// <param name="minimumRequirement">The minimum FW version that will be installed</param>
        /// <returns>The firmware or null.</returns>
        private VCGFirmware TryGetFirmware(VCGFirmware otherModuleFirmware, FirmwareModuleTarget target, string file, FirmwareVersion minimumRequirement)
        {
            try
            {
                if (!File.Exists(file))
                {
                    return null;
                }

                VCGFirmware firmware = VCGFirmware.FromFile(file);
                // A file is accepted if its target matches and it is at least as new as the other
                // module's firmware within the same major version. For example, other firmware
                // 3.2.0 accepts 3.4.1 but not 4.0.0 or 3.1.9.
                if (firmware.Version >= otherModuleFirmware.Version
                    && firmware.Module == target
                    && firmware.Version.Major == otherModuleFirmware.Version.Major)
                {
                    this._device.Logger.Info(string.Format(@"Found suitable {0} module firmware with version {1}", target, firmware.Version));
                    return firmware;
                }

                // Second chance: a file older than the other module's firmware is still accepted
                // if it meets the minimum requirement within that requirement's major version.
                // This is skipped when the minimum is null, which is the case for path-only
                // installs.
                if (minimumRequirement != null && firmware.Version >= minimumRequirement.Version
                    && firmware.Module == target
                    && firmware.Version.Major == minimumRequirement.Version.Major)
                {
                    this._device.Logger.Info(string.Format(@"Found suitable {0} module firmware with version {1}", target, firmware.Version));
                    return firmware;
                }
            }
            catch (Exception e)
            {
                this._device.Logger.Warn(e.Message, e);
            }

            return null;
        }

        /// <summary>
        /// Gets the firmware target of the specified module from its address.
        /// </summary>
        /// <param name="module">The hardware module.</param>
        /// <returns>The firmware module target.</returns>
        private FirmwareModuleTarget GetFirmwareModuleTarget(VCGHardwareModule module)
        {
            // Module type follows from the bus address: 0x40 to 0x4F is an actuator, for example
            // address 0x45 gives Actuator. The four listed addresses are DSP, and any other
            // address is Generic.
            if (module.Address >= 0x40 && module.Address <= 0x4F)
            {
                return FirmwareModuleTarget.Actuator;
            }

            if (module.Address == VCG.DspNodeId || module.Address == VCG.GatewayNodeId || module.Address == VCG.Dsp2NodeId || module.Address == VCG.Gateway2NodeId)
            {
                return FirmwareModuleTarget.DSP;
            }

            return FirmwareModuleTarget.Generic;
        }

        /// <summary>
        /// Maybe gets the firmware path given a version.
        /// </summary>
        /// <param name="version">The firmware version.</param>
        /// <returns>The path to the firmware file or nothing.</returns>
        private string MaybeGetFirmwarePath(FirmwareVersion version)
        {
            // Only versions at or above the request within the same major qualify. For example, a
            // request for 2.1 matches 2.1 and 2.5 but never 3.0.
            List<KeyValuePair<FirmwareVersion, string>> matching = this.FirmwareVersions.Where(f => f.Key.Version >= version.Version && f.Key.Version.Major == version.Version.Major).ToList();
            // Sorts ascending by version. Equal versions with full metadata are ordered by
            // descending release type and then by ascending build time. The last entry is the one
            // picked, so it is the highest version, with the lowest release type and the latest
            // build among equal ones.
            matching.Sort((v1, v2) =>
            {
                int compare = v1.Key.Version.CompareTo(v2.Key.Version);
                if ((compare == 0) && v1.Key.BuildDateTime.HasValue && v1.Key.ReleaseType.HasValue
                            && v2.Key.BuildDateTime.HasValue && v2.Key.ReleaseType.HasValue)
                {
                    compare = v2.Key.ReleaseType.Value.CompareTo(v1.Key.ReleaseType.Value);
                    if (compare == 0)
                    {
                        return v1.Key.BuildDateTime.Value.CompareTo(v2.Key.BuildDateTime.Value);
                    }
                }

                return compare;
            });

            if (matching.Count == 0)
            {
                this._device.Logger.Debug(string.Format("Failed to find a path for firmware version {0}", version.Version));
                return null;
            }

            if (matching.Count == 1)
            {
                return matching.First().Value;
            }

            // With several candidates the last one after sorting wins, which is the newest one.
            KeyValuePair<FirmwareVersion, string> lastKey = matching.Last();
            this._device.Logger.Info(string.Format("Found multiple ({0}) firmware versions that satisfied requirement for {1}. Using {2}", matching.Count, version.Version, lastKey.Key.Version));
            return lastKey.Value;
        }

        private void OnProgressChanged(object sender, FirmwareUpdateProgressEventArgs e)
        {
            this.RaiseFirmwareUpdating(new FirmwareUpdatingEventArgs(e.Status, this.GetModuleStatus(e.ModuleStatus)));
        }

        private Dictionary<IDeviceModule, FirmwareUpdateStatusChangedEventArgs> GetModuleStatus(IReadOnlyDictionary<byte, FirmwareUpdateProgressEventArgs> moduleStatus)
        {
            VCGHardwareModule[] modulesWithFirmware = this.ModulesWithFirmware.OfType<VCGHardwareModule>().ToArray();
            var updateStatus = new Dictionary<IDeviceModule, FirmwareUpdateStatusChangedEventArgs>();

            // When no VCG modules exist, an empty status map is stored and returned.
            if (modulesWithFirmware.Length > 0)
            {
                foreach (KeyValuePair<byte, FirmwareUpdateProgressEventArgs> item in moduleStatus)
                {
                    // Throws if a reported address matches no current hardware module, or if an
                    // address appears twice. Progress is CurrentFrame over TotalFrames as a
                    // percent; for example, 50 of 200 frames gives 25.
                    updateStatus.Add(
                        modulesWithFirmware.First(m => m.Address == item.Key), 
                        new FirmwareUpdateStatusChangedEventArgs(100d * item.Value.CurrentFrame / item.Value.TotalFrames, item.Value.Status));
                }
            }

            this._lastModuleStatus = updateStatus;
            return updateStatus;
        }

        /// <summary>
        /// Installs the firmware.
        /// </summary>
        /// <param name="firmwarePath">The firmware path.</param>
        public override void Install(string firmwarePath)
        {
            this.Install(firmwarePath, this._device.GetHardwareModules());
        }

        /// <summary>
        /// Installs the specified modules.
        /// </summary>
        /// <param name="modules">The hardware modules.</param>
        private void Install(IList<Tuple<byte, VCGFirmware>> modules)
        {
            // The update does not run if a listener sets Cancel.
            var startingArgs = new CancelEventArgs();
            this.RaiseFirmwareUpdateStarting(startingArgs);
            if (startingArgs.Cancel)
            {
                return;
            }

            // Must be attached before BeginUpdate so that early progress reports are not missed.
            // The completion and error handlers detach it.
            this._firmwareCommands.ProgressChanged += this.OnProgressChanged;
            this._firmwareCommands.BeginUpdate(modules);
        }

        /// <inheritdoc />
        public override bool ModuleHasVersion(IDeviceModule module, FirmwareVersion firmwareVersion)
        {
            var vcgHardwareModule = module as VCGHardwareModule;
            // Non-VCG modules and modules with an unknown version never count as having the
            // version.
            if (vcgHardwareModule?.FirmwareVersion == null)
            {
                return false;
            }

            return vcgHardwareModule.FirmwareVersion.Equals(firmwareVersion);
        }

        /// <summary>
        /// Validates the committed firmware version requirement.
        /// </summary>
        /// <param name="modulesToIgnoreIfMissing">Some modules are supported but are not required by every device so if a device doesn't have
        /// such a module that shouldn't be considered an error.</param>
        /// <param name="timeout">The time out.</param>
        /// <exception cref="FirmwareUpdateRequiredException">Thrown when a module has an incompatible firmware version.</exception>
        public override void ValidateFirmwareVersionRequirement(IList<IDeviceModule> modulesToIgnoreIfMissing, int timeout)
        {
            // When SupportActuatorModules is false, modules in the 0x40 to 0x4F range are excluded
            // from every check below.
            var realModules = this._device.GetHardwareModules()
                .OfType<VCGHardwareModule>()
                .Where(m => this.SupportActuatorModules || ((m.Address & 0xF0) != 0x40))
                .ToArray();
            
            // If any module is in the bootloader
            foreach (var module in realModules)
            {
                // Any module already in the bootloader needs an update. All bootloader modules are
                // reported together, and no versions are queried.
                if (module.FirmwareInfo.IsInBootLoader)
                {
                    var moduleDevices = realModules.Where(m => m.IsInBootLoader).Cast<IDeviceModule>().ToList();

                    throw new FirmwareUpdateRequiredException(this, moduleDevices, this.VersionRequirement.RequiredVersion);
                }
                this._device.Logger.DebugFormatted($"VFVR:connected module {module.Address:X} firmwareVersion:'{module.FirmwareVersion?.Version}'");
            }

            // The first query goes only to modules in the 0x30 and 0x40 ranges. FailSilently is
            // set so that non-responding modules are counted below rather than raised as errors.
            var moduleResponses = realModules
                .Where(m => (m.Address & 0xF0) == 0x30 ||
                            (m.Address & 0xF0) == 0x40)
                .Select(
                    module =>
                        {
                            module.FirmwareInfo.FailSilently = true;
                            this._device.Logger.DebugFormatted($"VFVR:Retrieve firmware version module:{module.Address:X}");
                            return new Tuple<VCGHardwareModule, DeviceCommandResult>(
                                module, 
                                module.FirmwareInfo.RetrieveFirmwareVersion(true));
                        })
                .ToArray();

            this._device.Logger.DebugFormatted($"VFVR:Await results requesting firmware version.");
            // Waits up to 12000 ms in total for all version replies.
            DeviceComandExtensions.WaitAll(moduleResponses.Select(t => t.Item2).ToArray(), true, 12000);

            // Check to see if any of them failed.
            Tuple<VCGHardwareModule, DeviceCommandResult>[] failedModules =
                moduleResponses.Where(r => !r.Item2.CompletedSuccessfully && !modulesToIgnoreIfMissing.Contains(r.Item1)).ToArray();

            if (failedModules.Any())
            {
                foreach (var failedModule in failedModules)
                {
                    this._device.Logger.DebugFormatted($"VFVR:Failed to communication to address {failedModule.Item1.Address:X}. Try retreive legacy version.");
                }

                // If any are still failed, try the legacy firmware retrieval protocol
                moduleResponses = realModules
                    .Select(module =>
                    {
                        module.FirmwareInfo.FailSilently = true;
                        return new Tuple<VCGHardwareModule, DeviceCommandResult>(module, module.FirmwareInfo.RetrieveFirmwareVersionLegacy());
                    })
                    .ToArray();

                DeviceComandExtensions.WaitAll(moduleResponses.Select(t => t.Item2).ToArray(), true, 12000);

                // Check to see if any of them failed.
                failedModules =
                    moduleResponses.Where(r => !r.Item2.CompletedSuccessfully && !modulesToIgnoreIfMissing.Contains(r.Item1)).ToArray();

                if (failedModules.Any())
                {
                    foreach (var failedModule in failedModules)
                    {
                        this._device.Logger.DebugFormatted($"VFVR:Failed to communication via legacy to address {failedModule.Item1.Address:X}. ");
                        // A module that fell into the bootloader turns the failure into an update
                        // requirement instead of a communication error.
                        if (failedModule.Item1.FirmwareInfo.IsInBootLoader)
                        {
                            var moduleDevices = realModules.Where(m => m.IsInBootLoader).Cast<IDeviceModule>().ToList();
                            throw new FirmwareUpdateRequiredException(this, moduleDevices, this.VersionRequirement.RequiredVersion);
                        }
                    }

                    throw new ModuleCommunicationFailedException(
                        string.Format(Resources.VCGFirmwareInstaller_ValidateFirmwareVersionRequirement_, string.Join(", ", failedModules.Select(m => m.Item1.DisplayName))),
                        failedModules.Select(m => m.Item1).Cast<DeviceModule>().ToArray());
                }
            }

            // Only modules that answered are judged. Ignored modules that did not respond are
            // neither failed nor incompatible.
            var incompatibleModules =
                moduleResponses.Where(r => r.Item2.CompletedSuccessfully) // modules that responded
                    .Where(r => !this.VersionRequirement.IsSatisfiedBy(r.Item1.FirmwareVersion?.Version)) // modules that don't have a compatible firmware
                    .Select(r => r.Item1)
                    .ToList<IDeviceModule>();

            // End of default fw check.
            if (incompatibleModules.Any())
            {
                var incompatibleVcgModules =
                    incompatibleModules.OfType<VCGHardwareModule>().ToArray();
                foreach (var incompatibleModule in incompatibleVcgModules)
                {
                    this._device.Logger.WarnFormatted($"VFVR:incompatibale module {incompatibleModule.ModuleName} Version: '{incompatibleModule.FirmwareVersion?.Version}'");
                }

                // Reset legacy modules with major version 7 and check their version again.
                foreach (var module in incompatibleVcgModules.Where(m => m.FirmwareInfo.IsLegacyVersion && m.FirmwareVersion?.Version?.Major == 7))
                {
                    this._device.Logger.Info($"VFVR:Resetting module {module.Address:X} because it reported VCG firmware but did not respond to version SDO read.");
                    DeviceCommandResult resetResult = module.ResetNode.ResetNodeLegacy();
                    DeviceComandExtensions.Wait(resetResult, true, 5000);

                    // After a successful reset, a module is removed from the incompatible list
                    // only if it is out of the bootloader and now satisfies the requirement.
                    if (resetResult.CompletedSuccessfully)
                    {
                        DeviceComandExtensions.Wait(module.FirmwareInfo.RetrieveFirmwareVersion(true), true, 5000);

                        // handle the case after reset that the fw is compatible.
                        if (!module.IsInBootLoader && (module.FirmwareVersion != null) && this.VersionRequirement.IsSatisfiedBy(module.FirmwareVersion.Version))
                        {
                            if (!incompatibleModules.Remove(module))
                            {
                                this._device.Logger.WarnFormatted($"VFVR:Unable to remove after retrieve module {module.ModuleName} Version: '{module.FirmwareVersion?.Version}'");
                            }
                            else
                            {
                                this._device.Logger.InfoFormatted($"VFVR:Removed from incompatible list module {module.ModuleName} Version: '{module.FirmwareVersion?.Version}'");
                            }
                        }
                    }
                    else
                    {
                        this._device.Logger.WarnFormatted("VFVR: Reset Node didn't complete successfully. compairing major and minor version to see if we can continue ");
                        // If the reset fails, a module is still accepted when its major and minor
                        // versions equal the required ones, whatever its build number.
                        if ((module.FirmwareVersion?.Version.Major == this.VersionRequirement.RequiredVersion.Version.Major)
                            && (module.FirmwareVersion?.Version.Minor == this.VersionRequirement.RequiredVersion.Version.Minor))
                        {
                            this._device.Logger.InfoFormatted($"VFVR:Removing from incompatible list module {module.ModuleName} Version: '{module.FirmwareVersion?.Version}'");
                            if (!incompatibleModules.Remove(module))
                            {
                                this._device.Logger.WarnFormatted($"VFVR:Unable to remove module {module.ModuleName} Version: '{module.FirmwareVersion?.Version}'");
                            }
                        }
                    }
                }
            }

            if (incompatibleModules.Any())
            {
                throw new FirmwareUpdateRequiredException(this, incompatibleModules, this.VersionRequirement.RequiredVersion);
            }

            this._device.Logger.Info("VFVR: All modules compatiable.");
        }

        #endregion
    }
}
