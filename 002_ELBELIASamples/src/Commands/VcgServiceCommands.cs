/*
 * Activates a fixed set of VCG commands on the module's command processor at construction and
 * exposes them as properties. It also backs up and restores grain gage settings as JSON text over
 * a caller-supplied stream. Both operations go through PerformGrainGageIo, which takes a port from
 * the module's port manager and builds a temporary H2GrainGage on it. That gage has
 * initialization, validation, settings refresh and heartbeat timeout suppressed, is enabled, and
 * runs the given action. It is disposed even on failure.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using ELBELIA.Devices;
using ELBELIA.Devices.VCG;
using ELBELIA.Service;
using ELBELIA.Devices.VCG.Commands;
using System.Linq;


namespace ELBELIA.Samples.Commands
{
	public class VcgServiceCommands : IServiceCommands
	{
		readonly ModuleInterface _module;

		public VcgServiceCommands(ModuleInterface module)
		{
			_module = module;
			// Each command is activated on the module's command processor before it is stored, so
			// every property holds an already-active instance.
			CanTermination = RegisterCommand(new CanTerminationCommand(module), module);
			ChassisCoefficients  = RegisterCommand(new ChassisCoefficientsCommand(module), module);
			FactoryReset = RegisterCommand(new FactoryResetCommand(module), module);
			FirmwareVersion = RegisterCommand(new FirmwareVersionCommand(module), module);
			GrainGageType = RegisterCommand(new GrainGageTypeCommand(module), module);
			Heartbeat = RegisterCommand(new HeartbeatCommand(module), module);
			ModuleCoefficients  = RegisterCommand(new ModuleCoefficientsCommand(module), module);
			NodeId = RegisterCommand(new NodeIdCommand(module),  module);
			SerialNumber  = RegisterCommand(new SerialNumberCommand(module), module); 
		}

		/// <summary>
		/// Returns the same instance it was given, so the constructor can activate and assign in
		/// one expression.
		/// </summary>
		private T RegisterCommand<T>(T command, ModuleInterface module) where T : VCGCommand
		{
			module.CommandProcessor.ActivateCommand(command);
			return command;
		}

		public CanTerminationCommand CanTermination { get; }
		public IChassisCoefficientsCommand ChassisCoefficients { get; }
		public IFactoryResetCommand FactoryReset { get; }
		public VCG.Commands.FirmwareVersionCommand FirmwareVersion { get; }
		public IGrainGageTypeCommand GrainGageType { get; }
		public VCG.Commands.HeartbeatCommand Heartbeat { get; }
		public IModuleCoefficientsCommand ModuleCoefficients { get; }
		public VCG.Commands.NodeIdCommand NodeId { get; }
		public VCG.Commands.SerialNumberCommand SerialNumber { get; }

		private async Task PerformGrainGageIo(Func<H2GrainGage, Task> action)
		{
			H2GrainGage grainGage = null;
			try
			{
				await Task.Run(async () =>
				{
					var configurationRoot = @"C:\AllaLix\Melbevo\Config\H2GrainGage";
					var deviceRoot = @"C:\AllaLix\Melbevo\Devices\H2\H2GrainGage";
					// The port handle is disposed when this block ends, which is after Disable
					// when the action succeeds.
					using (var portHandle = await _module.PortManager.GetPortAsync())
					{
						grainGage = new H2GrainGage(configurationRoot, deviceRoot, _module.LoggerProvider)
						{
							CanPortImplementation = portHandle.Port
						};
						// The Skip flags and heartbeat suppression are set after Load and before
						// Enable, so they are in place when the gage is enabled.
						grainGage.Load();
						grainGage.SkipInitialization = true;
						grainGage.SkipFirmwareValidation = true;
						grainGage.SkipModuleValidation = true;
						grainGage.SkipSettingsRefresh = true;
						grainGage.Commands.Heartbeat.SuppressHeartbeatTimeout = true;
						grainGage.Enable();
						await action(grainGage);
						// Skipped if the action throws; the finally block still disposes the gage.
						grainGage.Disable();
					}
				});
			}
			catch (Exception ex)
			{
				_module.LoggerProvider.GetDeviceLogger("VcgServiceCommands").Error("Error during GrainGage IO.", ex);
				// The error is logged, then the original exception reaches the caller unchanged.
				throw;
			}
			finally
			{
				if (grainGage != null)
				{
					grainGage.Dispose();
				}
			}
		}

		public async Task BackupSettings(Stream stream)
		{
			await PerformGrainGageIo(async grainGage =>
			{
				grainGage.RefreshSettings();
				var json = H2Settings.CreateSettings(grainGage).Serialize();
				// The last argument keeps the caller's stream open after the writer is disposed.
				using (var writer = new StreamWriter(stream, Encoding.Default, 4096, true))
				{
					await writer.WriteAsync(json);
				}
			});
		}

		public async Task RestoreSettings(Stream stream)
		{
			await PerformGrainGageIo(async grainGage =>
			{
				// Does not detect encoding from byte order marks, and leaves the caller's stream
				// open.
				using (var reader = new StreamReader(stream, Encoding.Default, false, 4096, true))
				{   
					var settings = H2Settings.Deserialize(await reader.ReadToEndAsync());
					// Entries are dropped from the parsed settings before loading. For example,
					// "SkipInitialization" in group H2GrainGage matches the "Skip" prefix and is
					// removed.
					RemoveSetting(settings, "DSP Module", "SerialNumberPart1");
					RemoveSetting(settings, "DSP Module", "SerialNumberPart2");
					RemoveSettingWhere(settings, "H2GrainGage", s => s.StartsWith("Skip"));
					RemoveSettingWhere(settings, "DspTiltSettingsModule", s => s.StartsWith("Module"));

					grainGage.RefreshSettings();
					// The gage's settings are refreshed first, then the filtered values are
					// applied and saved.
					settings.LoadSettings(grainGage);
					grainGage.SaveSettings();
				}
			});
		}

		/// <summary>
		/// Returns false if the group is absent or has no entry with that name. Only the first
		/// matching entry is removed.
		/// </summary>
		private bool RemoveSetting(H2Settings settings, string group, string name)
		{
			if (!settings.Settings.ContainsKey(group))
			{
				return false;
			}
			var list = settings.Settings[@group];
			var item = list.FirstOrDefault(s => s.Name == name);
			if (item == null)
			{
				return false;
			}
			list.Remove(item);
			return true;
		}

		private void RemoveSettingWhere(H2Settings settings, string group, Predicate<string> filter)
		{
			if (!settings.Settings.ContainsKey(group))
			{
				return;
			}
			var list = settings.Settings[@group];
			// ToArray takes a snapshot of the matches so the list is not changed while it is being
			// enumerated.
			foreach (var item in list.Where(s => filter(s.Name)).ToArray())
			{
				list.Remove(item);
			}
		}
	}
}
