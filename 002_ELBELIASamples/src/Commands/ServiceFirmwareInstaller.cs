/*
 * Installs firmware on VCG hardware modules and checks that connected modules meet the installer's
 * required firmware version, building on the base FirmwareInstaller. The Install overloads find a
 * firmware file, either by version through the FirmwareVersions lookup or by path, and pair each
 * VCGHardwareModule address with the loaded image. They then raise the starting event and pass the
 * list to a VCGFirmwareCommands object that the constructor creates and activates. That object
 * reports progress, errors and completion through events; progress becomes per-module percentages
 * and is cached in _lastModuleStatus so the error handler can report the last known state.
 * ValidateFirmwareVersionRequirement queries module versions, falls back to legacy queries and
 * node resets, and throws when modules are in bootloader, unreachable or incompatible.
 */
using ELBELIA.Devices;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.VCG;
using ELBELIA.Devices.VCG.Commands;
using JS.Common;
using JS.Common.Units;
using JS.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace ELBELIA.Samples.Commands
{
    public class ServiceFirmwareInstaller : FirmwareInstaller
    {
        /// <summary>
        /// The same object as the base ParentDevice, kept as IVCGDevice for its command processor,
        /// logger and hardware module list.
        /// </summary>
        private readonly IVCGDevice _device;
        /// <summary>
        /// Created once per installer and reused by every Install call; its events drive the three
        /// handlers below.
        /// </summary>
        private readonly VCGFirmwareCommands _firmwareCommands;
        /// <summary>
        /// Snapshot last built by GetModuleStatus; it stays null until the first progress report
        /// and is passed as-is when an error is reported.
        /// </summary>
        private Dictionary<IDeviceModule, FirmwareUpdateStatusChangedEventArgs> _lastModuleStatus;
        /// <summary>
        /// When false, ValidateFirmwareVersionRequirement leaves out every module whose address has
        /// 0x40 in its high nibble.
        /// </summary>
        public bool SupportActuatorModules { get; set; } = true;

        /// <summary>
        /// The error and completion handlers are subscribed once for the installer's lifetime,
        /// while the progress handler is attached per update. pendingModules becomes
        /// ModulesWithFirmware, which GetModuleStatus uses to map reported addresses back to
        /// modules.
        /// </summary>
        public ServiceFirmwareInstaller(IVCGDevice parentDevice, FirmwareVersionRequirement versionRequirement, List<IDeviceModule> pendingModules)
            : base(parentDevice, versionRequirement)
        {
            _device = parentDevice;
            _device.ThrowIfNull(new ArgumentException("Parent device must be a VCGDevice."));
            _firmwareCommands = new VCGFirmwareCommands(_device, _device.Logger);
            _device.CommandProcessor.ActivateCommand(_firmwareCommands);
            _firmwareCommands.ErrorOccurred += OnErrorOccurred;
            _firmwareCommands.UpdateComplete += OnUpdateComplete;
            ModulesWithFirmware = pendingModules;
        }

        /// <summary>
        /// Detaches the progress handler first so no progress is reported after the failure, then
        /// reports the error together with the last module snapshot, logs it, forwards it to the
        /// device and disables the device if it is enabled.
        /// </summary>
        private void OnErrorOccurred(object sender, FirmwareUpdateErrorEventArgs e)
        {
            _firmwareCommands.ProgressChanged -= OnProgressChanged;
            RaiseFirmwareUpdating(new FirmwareUpdatingEventArgs(e.Exception, _lastModuleStatus));
            _device.Logger.Error(e.Exception.Message, e.Exception);
            _device.NotifyErrorOccurred(new ELBELIA.Devices.ErrorEventArgs(e.Exception.Message, e.Exception));
            if (_device.IsEnabled)
            {
                _device.Disable(true);
            }
        }

        /// <summary>
        /// Detaches the progress handler so a later Install starts with exactly one subscription,
        /// then signals completion.
        /// </summary>
        private void OnUpdateComplete(object sender, EventArgs e)
        {
            _firmwareCommands.ProgressChanged -= OnProgressChanged;
            RaiseFirmwareUpdateCompleted();
        }

        public override string FirmwareFileExtension => ".enc";

        public override string FirmwareFilePrefix => null;

        public override string FirmwareName => "ELBELIA Firmware";

        public override IList<IDeviceModule> ModulesWithFirmware { get; }

        /// <summary>
        /// Reads the image and converts its build type to a release type; invalid firmware is
        /// logged with the path and rethrown, so callers still receive the exception.
        /// </summary>
        public override FirmwareVersion GetFirmwareVersion(string firmwarePath)
        {
            try
            {
                var firmware = VCGFirmware.FromFile(firmwarePath);
                return new FirmwareVersion(firmware.Version, firmware.BuildType.ToReleaseType());
            }
            catch (InvalidFirmwareException ife)
            {
                ParentDevice.Logger.Error($"File {firmwarePath} contains invalid firmware: {ife.Message}");
                throw;
            }
        }

        /// <summary>
        /// Non-VCG modules throw. The version is refreshed only when it is unknown or has a
        /// negative Build (System.Version reports Build -1 when only major.minor were given), and
        /// only outside bootloader.
        /// </summary>
        public override FirmwareVersion GetInstalledVersion(IDeviceModule module)
        {
            if (!(module is VCGHardwareModule hwModule))
            {
                throw new ArgumentException("Module must be a VCGHardwareModule.");
            }

            // Better to ask for the version if we don't know it, even if the device is not in bootloader
            if ((hwModule.FirmwareVersion?.Version == null
                 || hwModule.FirmwareVersion.Version.Build < 0)
                && !hwModule.IsInBootLoader)
            {
                // A null command processor counts as disabled, so no request is sent.
                if (hwModule.CommandProcessor?.IsEnabled ?? false)
                {
                    _device.Logger.Info($"Fetching firmware version for {module.ModuleName}");
                    // Waits up to 5000 for the reply without checking the result; whatever
                    // FirmwareVersion holds afterwards is returned, and null becomes version 0.0
                    // with Unknown release type.
                    hwModule.FirmwareInfo.RetrieveFirmwareVersion(false).Wait(true, 5000);
                }
            }

            return hwModule.FirmwareVersion ?? new FirmwareVersion(new Version(), FirmwareReleaseType.Unknown);
        }

        /// <summary>
        /// Targets every hardware module of the device.
        /// </summary>
        public override void Install(FirmwareVersion version)
        {
            Install(version, _device.GetHardwareModules());
        }

        /// <summary>
        /// Throws FirmwareUpdateException when no known file satisfies the version, before any
        /// event is raised.
        /// </summary>
        public override void Install(FirmwareVersion version, IList<IDeviceModule> modules)
        {
            var firmwarePath = MaybeGetFirmwarePath(version);
            if (firmwarePath == null)
            {
                _device.Logger.Warn($"Failed to find firmware version {version}");
                throw new FirmwareUpdateException("Temp Text");
            }

            Install(firmwarePath, modules, version);
        }

        public override void Install(string firmwarePath, IList<IDeviceModule> modules)
        {
            Install(firmwarePath, modules, null);
        }

        /// <summary>
        /// The file is loaded once, before any event, so an unreadable file throws before the
        /// starting event. The same image goes to every VCGHardwareModule in modules; other module
        /// types are dropped without notice.
        /// </summary>
        public void Install(string firmwarePath, IList<IDeviceModule> modules, FirmwareVersion minimumRequirement)
        {
            var deviceFirmware = VCGFirmware.FromFile(firmwarePath);

            var hwModules = modules.OfType<VCGHardwareModule>();

            var data = new List<Tuple<byte, VCGFirmware>>();

            foreach (var module in hwModules)
            {
                // Entries follow the order of modules, and two modules with the same address would
                // give two entries.
                data.Add(new Tuple<byte, VCGFirmware>(module.Address, deviceFirmware));
            }

            Install(data);
        }

        private void Install(IList<Tuple<byte, VCGFirmware>> modules)
        {
            // Starting is raised before the progress handler is attached and the update begins;
            // the update does not run if a listener sets Cancel.
            var startingArgs = new CancelEventArgs();
            RaiseFirmwareUpdateStarting(startingArgs);
            if (startingArgs.Cancel)
            {
                return;
            }
            // Subscribed only after a listener has had the chance to cancel; OnErrorOccurred or
            // OnUpdateComplete removes it again.
            _firmwareCommands.ProgressChanged += OnProgressChanged;
            _firmwareCommands.BeginUpdate(modules);
        }

        /// <summary>
        /// Keeps known files with the same major version and a version at least the one requested,
        /// then picks the newest. For example, a request for 3.2.0 with files 3.1.5, 3.4.0, 3.4.1
        /// and 4.0.0 keeps 3.4.0 and 3.4.1 and returns 3.4.1, not the closest match.
        /// </summary>
        private string MaybeGetFirmwarePath(FirmwareVersion version)
        {
            var matchingVersions = FirmwareVersions.Where(f => (f.Key.Version >= version.Version)
                                                               && (f.Key.Version.Major == version.Version.Major)).ToList();

            matchingVersions.Sort((v1, v2) =>
            {
                var versionSort = v1.Key.Version.CompareTo(v2.Key.Version);
                // Equal versions are ordered further only when both entries have a build date and
                // a release type; otherwise they compare equal, and since List.Sort is unstable
                // their order is arbitrary.
                if ((versionSort == 0)
                    && v1.Key.BuildDateTime.HasValue && v1.Key.ReleaseType.HasValue
                    && v2.Key.BuildDateTime.HasValue && v2.Key.ReleaseType.HasValue)
                {
                // Release types are compared in reverse, so among equal versions the lowest
                // release type value sorts last and is picked. Ties then fall to the build date,
                // so the latest build sorts last.
                var releaseTypeSort = v2.Key.ReleaseType.Value.CompareTo(v1.Key.ReleaseType.Value);
                return releaseTypeSort != 0 ? releaseTypeSort : v1.Key.BuildDateTime.Value.CompareTo(v2.Key.BuildDateTime.Value);
                }

                return versionSort;
            });


            if (matchingVersions.Count == 0)
            {
                _device.Logger.Debug($"Failed to find a path for firmware version {version.Version}");
                return null;
            }

            if (matchingVersions.Count == 1)
            {
                return matchingVersions.First().Value;
            }

            var newest = matchingVersions.Last();
            _device.Logger.Info($"Found multiple ({matchingVersions.Count}) firmware versions that satisfied requirement for {version.Version}. Using {newest.Key.Version}");
            
            return newest.Value;
        }

        /// <summary>
        /// Turns the address-keyed progress report into a module-keyed map before raising the
        /// updating event.
        /// </summary>
        private void OnProgressChanged(object sender, FirmwareUpdateProgressEventArgs e)
        {
            RaiseFirmwareUpdating(new FirmwareUpdatingEventArgs(e.Status, GetModuleStatus(e.ModuleStatus)));
        }

        /// <summary>
        /// Percent is 100.0 × CurrentFrame / TotalFrames in double arithmetic, e.g. 30 of 120
        /// frames gives 25.0; zero TotalFrames yields NaN or infinity rather than an exception.
        /// </summary>
        private Dictionary<IDeviceModule, FirmwareUpdateStatusChangedEventArgs> GetModuleStatus(IReadOnlyDictionary<byte, FirmwareUpdateProgressEventArgs> moduleStatus)
        {
            var modules = ModulesWithFirmware.OfType<VCGHardwareModule>().ToArray();

            var moduleStatusNotWorkingOnYet = new Dictionary<IDeviceModule, FirmwareUpdateStatusChangedEventArgs>();

            // With no VCG modules in ModulesWithFirmware the map stays empty, and that empty map
            // is still cached and returned.
            if (modules.Length > 0)
            {
                foreach (var keyValue in moduleStatus)
                {
                    var moduleState = new FirmwareUpdateStatusChangedEventArgs(
                                    100.0 * keyValue.Value.CurrentFrame / keyValue.Value.TotalFrames,
                                    keyValue.Value.Status);

                    // A reported address with no matching module in ModulesWithFirmware is
                    // skipped, and Add throws if two addresses map to the same module.
                    var module = modules.FirstOrDefault(m => m.Address == keyValue.Key);
                    if (module == null)
                    {
                        continue;
                    }

                    moduleStatusNotWorkingOnYet.Add(module, moduleState);
                }
            }

            // Cached so OnErrorOccurred can report the state of each module at the time of
            // failure.
            _lastModuleStatus = moduleStatusNotWorkingOnYet;
            return moduleStatusNotWorkingOnYet;
        }

        /// <summary>
        /// Installs the file on every hardware module of the device.
        /// </summary>
        public override void Install(string firmwarePath)
        {
            Install(firmwarePath, _device.GetHardwareModules());
        }
        /// <summary>
        /// Returns false for non-VCG modules and for modules whose version is not yet known.
        /// </summary>
        public override bool ModuleHasVersion(IDeviceModule module, FirmwareVersion firmwareVersion)
        {
            var vcgModule = module as VCGHardwareModule;
            if (vcgModule?.FirmwareVersion == null)
            {
                return false;
            }

            return vcgModule.FirmwareVersion.Equals(firmwareVersion);
        }

        /// <summary>
        /// Order of steps: filter modules, fail fast on any bootloader module, query versions,
        /// retry everything in legacy mode if some queries fail, then check compatibility, giving
        /// legacy 7.x modules a reset and a second query.
        /// </summary>
        public override void ValidateFirmwareVersionRequirement(IList<IDeviceModule> modulesToIgnoreIfMissing, int timeout)
        {
            var bootLoaderCount = 0;
            var modules = _device.GetHardwareModules()
                                 .OfType<VCGHardwareModule>()
                                 .Where(m => SupportActuatorModules || ((m.Address & 0xF0) != 0x40))
                                 .ToArray();

            foreach (var m in modules)
            {
                // This check runs before any communication, so one module in bootloader makes the
                // method throw at once, listing every module in bootloader.
                if (m.FirmwareInfo.IsInBootLoader)
                {
                    bootLoaderCount++;
                }

                _device.Logger.DebugFormatted($"VFVR:connected module {m.Address:X} firmwareVersion:'{m.FirmwareVersion?.Version}'");
            }

            if (bootLoaderCount > 0)
            {
                var inBootLoader = modules.Where(m => m.IsInBootLoader).Cast<IDeviceModule>().ToList();

                throw new FirmwareUpdateRequiredException(this, inBootLoader, VersionRequirement.RequiredVersion);
            }

            _device.Logger.DebugFormatted("VFVR:Waiting for module commands.", Array.Empty<object>());

            // Request firmware versions
            var versionResults = modules
                                 .Where(m => ((m.Address & 0xF0) == 0x30) || ((m.Address & 0xF0) == 0x40))
                                 .Select(module =>
                                 {
                                     // FailSilently is set before each request. Only modules with
                                     // 0x30 or 0x40 in the high nibble are queried here, so when
                                     // all succeed, other modules never reach the compatibility
                                     // check.
                                     module.FirmwareInfo.FailSilently = true;
                                     _device.Logger.DebugFormatted($"VFVR:Retrieve firmware version module:{module.Address:X}");
                                     return new Tuple<VCGHardwareModule, DeviceCommandResult>(
                                         module, module.FirmwareInfo.RetrieveFirmwareVersion(true));
                                 })
                                 .ToArray();

            _device.Logger.DebugFormatted("VFVR:Await results requesting firmware version.");
            // All requests run at once and are awaited together for up to 12_000.
            versionResults.Select(t => t.Item2).ToArray().WaitAll(timeout: 12_000);
            // Failures are tolerated only for modules listed in modulesToIgnoreIfMissing.
            var noVersion = versionResults.Where(r => !r.Item2.CompletedSuccessfully
                                                  && !modulesToIgnoreIfMissing.Contains(r.Item1))
                                          .ToArray();

            if (noVersion.Any())
            {
                foreach (var t in noVersion)
                {
                    _device.Logger.DebugFormatted($"VFVR:Failed to communication to address {t.Item1.Address:X}. Try retreive legacy version.");
                }

                // Try legacy mode to see if we get a response
                versionResults = modules.Select(module =>
                                        {
                                            // The legacy retry covers every filtered module, not
                                            // only those that failed, and replaces versionResults,
                                            // so the compatibility check below then covers all of
                                            // them.
                                            module.FirmwareInfo.FailSilently = true;
                                            return new Tuple<VCGHardwareModule, DeviceCommandResult>(
                                                module, module.FirmwareInfo.RetrieveFirmwareVersionLegacy());
                                        })
                                        .ToArray();

                versionResults.Select(t => t.Item2).ToArray().WaitAll(timeout: 12_000);

                noVersion = versionResults.Where(r => !r.Item2.CompletedSuccessfully
                                                      && !modulesToIgnoreIfMissing.Contains(r.Item1))
                                          .ToArray();

                if (noVersion.Any())
                {
                    foreach (var t in noVersion)
                    {
                        _device.Logger.DebugFormatted($"VFVR:Failed to communication via legacy to address {t.Item1.Address:X}. ");

                        // A failed module found in bootloader turns the failure into an
                        // update-required exception, thrown at the first such module, instead of a
                        // communication failure.
                        if (t.Item1.FirmwareInfo.IsInBootLoader)
                        {
                            var inBootLoader = modules.Where(m => m.IsInBootLoader).Cast<IDeviceModule>().ToList();

                            throw new FirmwareUpdateRequiredException(this, inBootLoader, VersionRequirement.RequiredVersion);
                        }
                    }

                    // Otherwise every unreachable module that is not ignored is reported together.
                    throw new ModuleCommunicationFailedException(string.Format("Temp Text", string.Join(", ", noVersion.Select(m => m.Item1.DisplayName))), noVersion.Select(m => m.Item1).Cast<DeviceModule>().ToArray());
                }
            }

            // Only successful queries are checked, so ignored modules that did not answer never
            // count as incompatible.
            var incompatibilities = versionResults.Where(r => r.Item2.CompletedSuccessfully && !VersionRequirement.IsSatisfiedBy(r.Item1.FirmwareVersion?.Version))
                .Select(r => r.Item1).Cast<IDeviceModule>().ToList();

            if (incompatibilities.Any())
            {
                var incompatibleModules = incompatibilities.OfType<VCGHardwareModule>().ToArray();

                foreach (var m in incompatibleModules)
                {
                    _device.Logger.WarnFormatted($"VFVR:incompatibale module {m.ModuleName} Version: '{m.FirmwareVersion?.Version}'");
                }

                // Modules reporting a legacy 7.x version are reset and asked for their version again.
                foreach (var addendum in incompatibleModules.Where(m => m.FirmwareInfo.IsLegacyVersion && (m.FirmwareVersion?.Version?.Major == 7)))
                {
                    _device.Logger.Info(string.Format("VFVR:Resetting module {0:X} because it reported VCG firmware but did not respond to version SDO read.", addendum.Address));
                    // Resets the node, waits up to 5000, asks for the version again with the same
                    // limit, and removes the module from the list when it is then outside
                    // bootloader and satisfies the requirement.
                    var resetResult = addendum.ResetNode.ResetNodeLegacy();
                    resetResult.Wait(true, 5000);
                    if (resetResult.CompletedSuccessfully)
                    {
                        addendum.FirmwareInfo.RetrieveFirmwareVersion(true).Wait(true, 5000);
                        if (!addendum.IsInBootLoader
                            && (addendum.FirmwareVersion != null)
                            && VersionRequirement.IsSatisfiedBy(addendum.FirmwareVersion.Version))
                        {
                            if (!incompatibilities.Remove(addendum))
                            {
                                _device.Logger.WarnFormatted(
                                    $"VFVR:Unable to remove after retrieve module {addendum.ModuleName} Version: '{addendum.FirmwareVersion?.Version}'");
                            }
                            else
                            {
                                _device.Logger.InfoFormatted(
                                    $"VFVR:Removed from incompatible list module {addendum.ModuleName} Version: '{addendum.FirmwareVersion?.Version}'");
                            }
                        }
                    }
                    else
                    {
                        _device.Logger.WarnFormatted(
                            "VFVR: Reset Node didn't complete successfully. compairing major and minor version to see if we can continue ");
                        // When the reset fails, matching major and minor is accepted: a module
                        // reporting 7.3.1 passes a 7.3.5 requirement, while 7.2.9 stays
                        // incompatible, as does a null version.
                        if ((addendum.FirmwareVersion?.Version.Major == VersionRequirement.RequiredVersion.Version.Major)
                            && (addendum.FirmwareVersion.Version.Minor == VersionRequirement.RequiredVersion.Version.Minor))
                        {
                            _device.Logger.InfoFormatted(
                                $"VFVR:Removing from incompatible list module {addendum.ModuleName} Version: '{addendum.FirmwareVersion?.Version}'");
                            if (!incompatibilities.Remove(addendum))
                            {
                                _device.Logger.WarnFormatted(
                                    $"VFVR:Unable to remove module {addendum.ModuleName} Version: '{addendum.FirmwareVersion?.Version}'");
                            }
                        }
                    }
                }
            }

            // Whatever is left after the reset attempts fails validation together.
            if (incompatibilities.Any())
            {
                throw new FirmwareUpdateRequiredException(this, incompatibilities, VersionRequirement.RequiredVersion);
            }
            _device.Logger.Info("VFVR: All modules compatiable.");
        }
    }
}
