/*
 * Installs firmware onto a device's hardware modules and checks that connected modules meet a
 * firmware version requirement. The Install overloads find a firmware file, either by looking up a
 * version in FirmwareVersions or from a given path. They load it, pair it with each module
 * address, and pass the list to the firmware command object that the constructor creates and
 * activates on the device's command processor. That object's progress, error and completion events
 * are re-raised through the base class's events. ValidateFirmwareVersionRequirement reads module
 * versions, retries with legacy reads and resets, and throws when modules are in boot loader,
 * unreachable or incompatible.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ELBELIA.Devices;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.VCG;
using ELBELIA.Devices.VCG.Commands;
using JS.Common;

namespace ELBELIA.ServiceApp.Commands
{
	public class ServiceFirmwareInstaller : FirmwareInstaller
	{
		private readonly IVCGDevice _device;
		private readonly VCGFirmwareCommands _firmwareCommands;
		/// <summary>
		/// Replaced on every progress event by GetModuleStatus so that OnErrorOccurred can report
		/// the last known per-module status. It is null until the first progress event arrives.
		/// </summary>
		private Dictionary<IDeviceModule, FirmwareUpdateStatusChangedEventArgs> _lastModuleStatus;

		/// <summary>
		/// When false, ValidateFirmwareVersionRequirement leaves out every module whose address,
		/// masked with 240, equals 64.
		/// </summary>
		public bool SupportActuatorModules { get; set; } = true;

		public ServiceFirmwareInstaller(
			IVCGDevice parentDevice,
			FirmwareVersionRequirement versionRequirement,
			List<IDeviceModule> pendingModules)
			: base(parentDevice, versionRequirement)
		{
			_device = parentDevice;
			_device.ThrowIfNull(new ArgumentException("Parent device must be a VCGDevice."));
			// Error and completion handlers are attached once for the installer's lifetime. The
			// progress handler is attached per update in the private Install and detached again in
			// both of these handlers.
			_firmwareCommands = new VCGFirmwareCommands(_device, _device.Logger);
			_device.CommandProcessor.ActivateCommand(_firmwareCommands);
			_firmwareCommands.ErrorOccurred += OnErrorOccurred;
			_firmwareCommands.UpdateComplete += OnUpdateComplete;
			// GetModuleStatus maps progress addresses only to modules in this list, so other
			// modules get no per-module status.
			ModulesWithFirmware = pendingModules;
		}

		/// <inheritdoc />
		public override string FirmwareFileExtension => ".enc";

		/// <inheritdoc />
		public override string FirmwareFilePrefix => null;

		/// <inheritdoc />
		public override string FirmwareName => "ELBELIA Firmware";

		/// <inheritdoc />
		public override IList<IDeviceModule> ModulesWithFirmware { get; }

		/// <summary>
		/// Ends an update on failure: stops progress reporting, reports the failure with the last
		/// per-module status, logs the error, forwards it to the device's error notification, and
		/// disables the device if it is enabled.
		/// </summary>
		private void OnErrorOccurred(object sender, FirmwareUpdateErrorEventArgs e)
		{
			_firmwareCommands.ProgressChanged -= OnProgressChanged;
			RaiseFirmwareUpdating(new FirmwareUpdatingEventArgs(e.Exception, _lastModuleStatus));
			_device.Logger.Error(e.Exception.Message, e.Exception);
			_device.NotifyErrorOccurred(new ELBELIA.Devices.ErrorEventArgs(e.Exception.Message, e.Exception));
			if (_device.IsEnabled)
			{
				((IEnableable)_device).Disable(true);
			}
		}

		/// <summary>
		/// Ends a successful update: stops progress reporting before raising completion, so late
		/// progress events are not forwarded.
		/// </summary>
		private void OnUpdateComplete(object sender, EventArgs e)
		{
			_firmwareCommands.ProgressChanged -= OnProgressChanged;
			RaiseFirmwareUpdateCompleted();
		}

		/// <inheritdoc />
		public override FirmwareVersion GetFirmwareVersion(string firmwarePath)
		{
			// Only InvalidFirmwareException is logged here, with the path, and rethrown unchanged.
			// Other exceptions from FromFile pass through without logging.
			try
			{
				VCGFirmware vcgFirmware = VCGFirmware.FromFile(firmwarePath);
				return new FirmwareVersion(vcgFirmware.Version, vcgFirmware.BuildType.ToReleaseType());
			}
			catch (InvalidFirmwareException ex)
			{
				ParentDevice.Logger.Error("File " + firmwarePath + " contains invalid firmware: " + ex.Message);
				throw;
			}
		}

		/// <inheritdoc />
		public override FirmwareVersion GetInstalledVersion(IDeviceModule module)
		{
			VCGHardwareModule vcgHardwareModule = module as VCGHardwareModule;
			if (vcgHardwareModule == null)
			{
				throw new ArgumentException("Module must be a VCGHardwareModule.");
			}

			// Asks the module for its version only when the cached one is missing or has a
			// negative Build (System.Version reports -1 for an unset build). The module must also
			// be out of the boot loader and have an enabled command processor.
			if ((vcgHardwareModule.FirmwareVersion?.Version == null ||
			     vcgHardwareModule.FirmwareVersion.Version.Build < 0) &&
			    !vcgHardwareModule.IsInBootLoader && (vcgHardwareModule.CommandProcessor?.IsEnabled ?? false))
			{
				_device.Logger.Info("Fetching firmware version for " + module.ModuleName);
				vcgHardwareModule.FirmwareInfo.RetrieveFirmwareVersion(false).Wait(true, 5000);
			}

			// Never returns null: an unknown version becomes an empty Version with release type
			// Unknown.
			return vcgHardwareModule.FirmwareVersion ?? new FirmwareVersion(new Version(), FirmwareReleaseType.Unknown);
		}

		/// <inheritdoc />
		public override void Install(FirmwareVersion version)
		{
			// Targets every hardware module of the device, not only ModulesWithFirmware.
			Install(version, _device.GetHardwareModules());
		}

		/// <inheritdoc />
		public override void Install(FirmwareVersion version, IList<IDeviceModule> modules)
		{
			// Picks the newest stored firmware with the same major version that is at least the
			// requested one. If none is found, it logs and throws instead of installing.
			string firmwarePath = MaybeGetFirmwarePath(version);
			if (firmwarePath == null)
			{
				_device.Logger.Warn(string.Format("Failed to find firmware version {0}", version));
				throw new FirmwareUpdateException("Temp Text");
			}

			Install(firmwarePath, modules, version);
		}

		/// <inheritdoc />
		public override void Install(string firmwarePath, IList<IDeviceModule> modules)
		{
			Install(firmwarePath, modules, null);
		}

		public void Install(string firmwarePath, IList<IDeviceModule> modules, FirmwareVersion minimumRequirement)
		{
			// The one loaded firmware object is paired with the address of every VCGHardwareModule
			// in the list. Modules of other types are dropped without notice, and an empty list
			// still reaches BeginUpdate.
			VCGFirmware vcgFirmware = VCGFirmware.FromFile(firmwarePath);
			IEnumerable<VCGHardwareModule> hwModules = modules.OfType<VCGHardwareModule>();
			List<Tuple<byte, VCGFirmware>> firmwareByAddress = new List<Tuple<byte, VCGFirmware>>();
			foreach (VCGHardwareModule vcgHardwareModule in hwModules)
			{
				firmwareByAddress.Add(new Tuple<byte, VCGFirmware>(vcgHardwareModule.Address, vcgFirmware));
			}

			Install(firmwareByAddress);
		}

		private void Install(IList<Tuple<byte, VCGFirmware>> modules)
		{
			// Listeners hear that the update is starting before progress is subscribed and the
			// update begins; the update does not run if a listener sets Cancel.
			var startingArgs = new CancelEventArgs();
			RaiseFirmwareUpdateStarting(startingArgs);
			if (startingArgs.Cancel)
			{
				return;
			}
			// Progress is subscribed only after the starting event has passed without
			// cancellation, so a cancelled start leaves no handler attached.
			_firmwareCommands.ProgressChanged += OnProgressChanged;
			_firmwareCommands.BeginUpdate(modules);
		}

		private string MaybeGetFirmwarePath(FirmwareVersion version)
		{
			// Candidates share the requested major version and are not older. For example, a
			// request for 3.2.0 matches 3.2.0 and 3.5.1 but not 3.1.9 or 4.0.0.
			var matchingVersions = FirmwareVersions.Where((f => f.Key.Version >= version.Version &&
			                                        f.Key.Version.Major == version.Version.Major)).ToList();
			// Sorts by ascending version. When versions are equal and both entries have a build
			// date and release type, it sorts by descending release type value, then by ascending
			// build date. If either entry lacks these, equal versions compare as 0. Last()
			// therefore gives the highest version and, among equal ones, the lowest release type
			// value with the latest build.
			matchingVersions.Sort((v1, v2) =>
			          {
				          int comparison = v1.Key.Version.CompareTo(v2.Key.Version);
				          if (comparison != 0 || !v1.Key.BuildDateTime.HasValue || !v1.Key.ReleaseType.HasValue ||
				              !v2.Key.BuildDateTime.HasValue || !v2.Key.ReleaseType.HasValue)
				          {
					          return comparison;
				          }

				          comparison = v2.Key.ReleaseType.Value.CompareTo(v1.Key.ReleaseType.Value);
				          if (comparison == 0)
				          {
					          return v1.Key.BuildDateTime.Value.CompareTo(v2.Key.BuildDateTime.Value);
				          }

				          return comparison;
			          });
			// No match returns null, which makes the public Install throw. With several matches,
			// the last one after sorting is used.
			switch (matchingVersions.Count)
			{
				case 0:
					_device.Logger.Debug(string.Format("Failed to find a path for firmware version {0}",
						                  version.Version));
					return null;
				case 1:
					return matchingVersions.First().Value;
				default:
					KeyValuePair<FirmwareVersion, string> newest = matchingVersions.Last();
					_device.Logger.Info(string.Format(
						                    "Found multiple ({0}) firmware versions that satisfied requirement for {1}. Using {2}",
						                    matchingVersions.Count, version.Version, newest.Key.Version));
					return newest.Value;
			}
		}

		private void OnProgressChanged(object sender, FirmwareUpdateProgressEventArgs e)
		{
			// Converts address-keyed progress into module-keyed status before raising it, and
			// GetModuleStatus also records that status for error reporting.
			RaiseFirmwareUpdating(new FirmwareUpdatingEventArgs(e.Status, GetModuleStatus(e.ModuleStatus)));
		}

		private Dictionary<IDeviceModule, FirmwareUpdateStatusChangedEventArgs> GetModuleStatus(
			IReadOnlyDictionary<byte, FirmwareUpdateProgressEventArgs> moduleStatus)
		{
			// Progress addresses are mapped to modules through ModulesWithFirmware; an address
			// reported for a module not in that list is skipped.
			VCGHardwareModule[] modules = ModulesWithFirmware.OfType<VCGHardwareModule>().ToArray();
			Dictionary<IDeviceModule, FirmwareUpdateStatusChangedEventArgs>
				firmwareUpdateStatusChangedEventArgsDictionary =
					new Dictionary<IDeviceModule, FirmwareUpdateStatusChangedEventArgs>();
			if (modules.Length != 0)
			{
				foreach (KeyValuePair<byte, FirmwareUpdateProgressEventArgs> item in moduleStatus)
				{
					// Percentage is computed in floating point because 100.0 is a double. For
					// example, frame 50 of 200 gives 25.0.
					FirmwareUpdateStatusChangedEventArgs eventArgs =
						new FirmwareUpdateStatusChangedEventArgs(
							100.0 * item.Value.CurrentFrame / item.Value.TotalFrames, item.Value.Status);
					VCGHardwareModule module = modules.FirstOrDefault(m => m.Address == item.Key);
					if (module == null)
					{
						continue;
					}

					firmwareUpdateStatusChangedEventArgsDictionary.Add(module, eventArgs);
				}
			}

			// Saved even when empty, so an error after a progress event with no known modules
			// reports an empty dictionary.
			_lastModuleStatus = firmwareUpdateStatusChangedEventArgsDictionary;
			return firmwareUpdateStatusChangedEventArgsDictionary;
		}

		/// <inheritdoc />
		public override void Install(string firmwarePath)
		{
			Install(firmwarePath, _device.GetHardwareModules());
		}

		/// <inheritdoc />
		public override bool ModuleHasVersion(IDeviceModule module, FirmwareVersion firmwareVersion)
		{
			VCGHardwareModule vcgHardwareModule = module as VCGHardwareModule;
			// A module of another type, or one with no cached version, counts as not having the
			// version. Otherwise the whole FirmwareVersion is compared with Equals.
			if (vcgHardwareModule?.FirmwareVersion == null)
				return false;
			return vcgHardwareModule.FirmwareVersion.Equals(firmwareVersion);
		}

		/// <inheritdoc />
		public override void ValidateFirmwareVersionRequirement(IList<IDeviceModule> modulesToIgnoreIfMissing,int timeout)
		{
			var modules = _device.GetHardwareModules().OfType<VCGHardwareModule>().Where(
				m => SupportActuatorModules || (m.Address & 240) != 64).ToArray();
			// Only addresses whose upper four bits are 48 or 64 get the first version request.
			VCGHardwareModule[] queriedModules = modules.Where((m => (m.Address & 240) == 48 || (m.Address & 240) == 64)).ToArray();
			foreach (VCGHardwareModule vcgHardwareModule in modules)
			{
				// Any module in the boot loader stops validation at once. The exception lists
				// every boot-loader module in the filtered set, not just the first one found.
				if (vcgHardwareModule.FirmwareInfo.IsInBootLoader)
				{
					List<IDeviceModule> inBootLoader = modules.Where((m => m.IsInBootLoader)).Cast<IDeviceModule>().ToList();
					throw new FirmwareUpdateRequiredException(this, inBootLoader, VersionRequirement.RequiredVersion);
				}

				_device.Logger.DebugFormatted(
					string.Format("VFVR:connected module {0:X} firmwareVersion:'{1}'", vcgHardwareModule.Address,
						vcgHardwareModule.FirmwareVersion?.Version));
			}

			// FailSilently is set on each module before its request. All requests are started
			// first and then awaited together with a timeout of 12000.
			var versionResults = queriedModules.Select(module =>
			                               {
				                               module.FirmwareInfo.FailSilently = true;
				                               _device.Logger.DebugFormatted(
					                               string.Format("VFVR:Retrieve firmware version module:{0:X}",
						                               module.Address));
				                               return new Tuple<VCGHardwareModule, DeviceCommandResult>(module,
					                               module.FirmwareInfo.RetrieveFirmwareVersion(true));
			                               }).ToArray();
			_device.Logger.DebugFormatted("VFVR:Await results requesting firmware version.");
			versionResults.Select((t => t.Item2)).ToArray().WaitAll(true, 12000);
			// noVersion is a deferred query, so it is evaluated again each time it is enumerated.
			// Modules in modulesToIgnoreIfMissing never count as failures.
			var noVersion =
				versionResults.Where((r => !r.Item2.CompletedSuccessfully &&
				                       !modulesToIgnoreIfMissing.Contains(r.Item1)));
			if (noVersion.Any())
			{
				foreach (Tuple<VCGHardwareModule, DeviceCommandResult> tuple in noVersion)
				{
					_device.Logger.DebugFormatted(
						string.Format("VFVR:Failed to communication to address {0:X}. Try retreive legacy version.",
							tuple.Item1.Address));
				}

				// The legacy retry queries every module in the filtered set, not just the ones
				// that failed, so versionResults now covers all of them and the final version check
				// uses the legacy results.
				versionResults = modules.Select((module =>
				                           {
					                           module.FirmwareInfo.FailSilently = true;
					                           return new Tuple<VCGHardwareModule, DeviceCommandResult>(module,
						                           module.FirmwareInfo.RetrieveFirmwareVersionLegacy());
				                           })).ToArray();
				versionResults.Select((t => t.Item2)).ToArray().WaitAll(true, 12000);
				noVersion = versionResults.Where((r => !r.Item2.CompletedSuccessfully &&
				                                 !modulesToIgnoreIfMissing.Contains(r.Item1)));
				if (noVersion.Any())
				{
					foreach (Tuple<VCGHardwareModule, DeviceCommandResult> tuple in noVersion)
					{
						_device.Logger.DebugFormatted(
							string.Format("VFVR:Failed to communication via legacy to address {0:X}. ",
								tuple.Item1.Address));
						// A module that fails the legacy read and is now in the boot loader
						// becomes an update-required error instead of a communication error.
						if (tuple.Item1.FirmwareInfo.IsInBootLoader)
						{
							List<IDeviceModule> inBootLoader = modules.Where((m => m.IsInBootLoader)).Cast<IDeviceModule>()
							                                .ToList();
							throw new FirmwareUpdateRequiredException(this, inBootLoader, VersionRequirement.RequiredVersion);
						}
					}

					// Every remaining module that is unreachable and not ignored is named in this
					// exception.
					throw new ModuleCommunicationFailedException(
						string.Format("Temp Text",
							string.Join(", ", noVersion.Select((m => m.Item1.DisplayName)))),
						noVersion.Select((m => m.Item1)).Cast<DeviceModule>().ToArray());
				}
			}

			// Only successful reads are checked against the requirement. Ignored modules whose
			// read failed are neither checked nor reported.
			List<IDeviceModule> incompatibilities = versionResults
			                            .Where((r =>
				                                    r.Item2.CompletedSuccessfully &&
				                                    !VersionRequirement.IsSatisfiedBy(
					                                    r.Item1.FirmwareVersion?.Version)))
			                            .Select((r => r.Item1)).Cast<IDeviceModule>().ToList();
			if (incompatibilities.Any())
			{
				var incompatibleModules = incompatibilities.OfType<VCGHardwareModule>().ToArray();
				foreach (VCGHardwareModule vcgHardwareModule in incompatibleModules)
				{
					_device.Logger.WarnFormatted(
						$"VFVR:incompatibale module {(($"{vcgHardwareModule.ModuleName} Version: '{vcgHardwareModule.FirmwareVersion?.Version}'"))}");
				}

				// Only modules with a legacy version and major version 7 get a reset and a second
				// try; other incompatible modules stay listed.
				foreach (VCGHardwareModule m in incompatibleModules.Where(
					         (m => m.FirmwareInfo.IsLegacyVersion && m.FirmwareVersion?.Version?.Major == 7)))
				{
					_device.Logger.Info(
						(string.Format("VFVR:Resetting module {0:X} because it reported VCG firmware but did not respond to version SDO read.",
							m.Address)));
					// After a legacy reset, the version is read again. The module is removed from
					// the list only if it has left the boot loader and its new version satisfies
					// the requirement.
					DeviceCommandResult deviceCommandResult = m.ResetNode.ResetNodeLegacy();
					deviceCommandResult.Wait(true, 5000);
					if (deviceCommandResult.CompletedSuccessfully)
					{
						DeviceCommandResult resultAsync = m.FirmwareInfo.RetrieveFirmwareVersion(true);
						resultAsync.Wait(true, 5000);
						if (!m.IsInBootLoader && m.FirmwareVersion != null &&
						    VersionRequirement.IsSatisfiedBy(m.FirmwareVersion.Version))
						{
							if (!incompatibilities.Remove(m))
							{
								_device.Logger.WarnFormatted(
									$"VFVR:Unable to remove after retrieve module {(($"{m.ModuleName} Version: '{m.FirmwareVersion?.Version}'"))}");
							}
							else
							{
								_device.Logger.InfoFormatted(
									$"VFVR:Removed from incompatible list module {(($"{m.ModuleName} Version: '{m.FirmwareVersion?.Version}'"))}");
							}
						}
					}
					else
					{
						// When the reset fails, a major and minor match with the required version
						// is enough to continue. For example, with 7.3.0 required, a module at
						// 7.3.5 is removed and one at 7.2.9 stays.
						_device.Logger.WarnFormatted(
							"VFVR: Reset Node didn't complete successfully. compairing major and minor version to see if we can continue ");
						// A null version gives a null moduleVersionPart, and the HasValue test keeps it
						// from matching a required major of 0.
						int? moduleVersionPart = m.FirmwareVersion?.Version.Major;
						int major = VersionRequirement.RequiredVersion.Version.Major;
						if ((moduleVersionPart.GetValueOrDefault() == major & moduleVersionPart.HasValue))
						{
							moduleVersionPart = m.FirmwareVersion?.Version.Minor;
							int minor = VersionRequirement.RequiredVersion.Version.Minor;
							if (moduleVersionPart.GetValueOrDefault() == minor & moduleVersionPart.HasValue)
							{
								_device.Logger.InfoFormatted(
									$"VFVR:Removing from incompatible list module {(($"{m.ModuleName} Version: '{m.FirmwareVersion?.Version}'"))}");
								if (!incompatibilities.Remove(m))
								{
									_device.Logger.WarnFormatted(
										$"VFVR:Unable to remove module {(($"{m.ModuleName} Version: '{m.FirmwareVersion?.Version}'"))}");
								}
							}
						}
					}
				}
			}

			// Anything left after the retries means the firmware must be updated on the modules
			// that are still listed.
			if (incompatibilities.Any())
			{
				throw new FirmwareUpdateRequiredException(this, incompatibilities, VersionRequirement.RequiredVersion);
			}

			_device.Logger.Info("VFVR: All modules compatiable.");
		}
	}
}
