/*
 * Builds and activates the VCG commands for one module, and backs up or restores the module's
 * settings through a temporary H2GrainGage. The constructor creates each command, registers it
 * with the module's command processor and keeps it in a property. BackupSettings and
 * RestoreSettings both run through PerformGrainGageIo, which borrows a CAN port, sets up and
 * enables the grain gage, runs the given action, then disables and disposes it. Restore strips
 * selected entries from the loaded settings before applying them.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ELBELIA.Devices;
using ELBELIA.Devices.VCG;
using ELBELIA.Devices.VCG.Commands;
using JS.Common;

namespace ELBELIA.ServiceApp.Commands
{
    public class VcgServiceCommands : IServiceCommands
    {
        /// <summary>
        /// Source of the command processor, port manager and logger provider used below.
        /// </summary>
        private readonly ModuleInterface _module;

        public VcgServiceCommands(ModuleInterface module)
        {
            _module = module;
            // Each command is activated as soon as it is built, so all nine are active on the
            // module's processor once construction finishes.
            CanTermination = RegisterCommand(new CanTerminationCommand(module), module);
            ChassisCoefficients = RegisterCommand(new ChassisCoefficientsCommand(module), module);
            FactoryReset = RegisterCommand(new FactoryResetCommand(module), module);
            FirmwareVersion = RegisterCommand(new FirmwareVersionCommand(module), module);
            GrainGageType = RegisterCommand(new GrainGageTypeCommand(module), module);
            Heartbeat = RegisterCommand(new HeartbeatCommand(module), module);
            ModuleCoefficients = RegisterCommand(new ModuleCoefficientsCommand(module), module);
            NodeId = RegisterCommand(new NodeIdCommand(module), module);
            SerialNumber = RegisterCommand(new SerialNumberCommand(module), module);
        }

        /// <summary>
        /// CanTermination and Heartbeat are not part of IServiceCommands and are reachable only
        /// through this class.
        /// </summary>
        public CanTerminationCommand CanTermination { get; }
        public HeartbeatCommand Heartbeat { get; }
        public IChassisCoefficientsCommand ChassisCoefficients { get; }
        public IFactoryResetCommand FactoryReset { get; }
        public FirmwareVersionCommand FirmwareVersion { get; }
        public IGrainGageTypeCommand GrainGageType { get; }
        public IModuleCoefficientsCommand ModuleCoefficients { get; }
        public NodeIdCommand NodeId { get; }
        public SerialNumberCommand SerialNumber { get; }

        /// <summary>
        /// Generic so each property keeps its concrete command type while the command is activated
        /// on the given module's processor.
        /// </summary>
        private T RegisterCommand<T>(T command, ModuleInterface module)
            where T : VCGCommand
        {
            module.CommandProcessor.ActivateCommand(command);
            return command;
        }

        /// <summary>
        /// Runs action against a temporary grain gage bound to a port from the module's port
        /// manager; the whole sequence runs inside Task.Run, off the caller's thread.
        /// </summary>
        private async Task PerformGrainGageIo(Func<H2GrainGage, Task> action)
        {
            H2GrainGage grainGage = null;
            try
            {
                await Task.Run(async () =>
                {
                    const string configurationRoot = @"C:\AllaLix\Melbevo\Config\H2GrainGage";
                    const string deviceRoot = @"C:\AllaLix\Melbevo\Devices\H2\H2GrainGage";

                    // The port handle is disposed when this using block ends, after Disable, so
                    // the port is held for the whole action.
                    using (var portHandle = await _module.PortManager.GetPortAsync())
                    {
                        grainGage = new H2GrainGage(configurationRoot, deviceRoot, _module.LoggerProvider)
                        {
                            CanPortImplementation = portHandle.Port
                        };

                        // Configuration is loaded first, and the skip flags and heartbeat timeout
                        // suppression are set next, so they are already in place when Enable runs.
                        grainGage.Load();
                        grainGage.SkipInitialization = true;
                        grainGage.SkipFirmwareValidation = true;
                        grainGage.SkipModuleValidation = true;
                        grainGage.SkipSettingsRefresh = true;
                        grainGage.Commands.Heartbeat.SuppressHeartbeatTimeout = true;
                        grainGage.Enable();

                        // If action throws, Disable is not reached; the exception is logged and
                        // rethrown below, and the grain gage is still disposed in finally.
                        await action(grainGage);

                        grainGage.Disable();
                    }
                });
            }
            catch (Exception ex)
            {
                _module.LoggerProvider.GetDeviceLogger("VcgServiceCommands")
                    .Error("Error during GrainGage IO.", ex);

                throw;
            }
            finally
            {
                // grainGage stays null if getting the port or building the object failed, hence
                // the null check.
                grainGage?.Dispose();
            }
        }

        /// <summary>
        /// Refreshes settings from the device, serializes them and writes the text to stream.
        /// </summary>
        public async Task BackupSettings(Stream stream)
        {
            await PerformGrainGageIo(async grainGage =>
            {
                grainGage.RefreshSettings();

                var settings = H2Settings.CreateSettings(grainGage);
                var serialized = settings.Serialize();

                // leaveOpen is true, so the caller's stream stays open; disposing the writer
                // flushes the text into it. RestoreSettings reads with the same Encoding.Default.
                using (var writer = new StreamWriter(stream, Encoding.Default, 4096, true))
                {
                    await writer.WriteAsync(serialized);
                }
            });
        }

        /// <summary>
        /// Reads the whole stream as serialized settings, drops the entries listed below, then
        /// applies the rest to the device and saves them.
        /// </summary>
        public async Task RestoreSettings(Stream stream)
        {
            await PerformGrainGageIo(async grainGage =>
            {
                using (var reader = new StreamReader(stream, Encoding.Default, false, 4096, true))
                {
                    var text = await reader.ReadToEndAsync();

                    var settings = H2Settings.Deserialize(text);

                    // Serial number parts, H2GrainGage settings starting with Skip and
                    // DspTiltSettingsModule settings starting with Module are removed, so the
                    // backup's values for them are not applied; absent groups or names are
                    // ignored.
                    RemoveSetting(settings, "DSP Module", "SerialNumberPart1");
                    RemoveSetting(settings, "DSP Module", "SerialNumberPart2");
                    RemoveSettingWhere(settings, "H2GrainGage", s => s.StartsWith("Skip"));
                    RemoveSettingWhere(settings, "DspTiltSettingsModule", s => s.StartsWith("Module"));

                    // Settings are refreshed from the device first, then the backup values are
                    // laid over them, then saved.
                    grainGage.RefreshSettings();
                    settings.LoadSettings(grainGage);
                    grainGage.SaveSettings();
                }
            });
        }

        /// <summary>
        /// Removes the first setting in group whose name equals name; returns false when the group
        /// or the name is absent.
        /// </summary>
        private bool RemoveSetting(H2Settings settings, string group, string name)
        {
            if (!settings.Settings.ContainsKey(group))
            {
                return false;
            }

            var list = settings.Settings[group];
            var setting = list.FirstOrDefault(s => s.Name == name);

            if (setting == null)
            {
                return false;
            }

            list.Remove(setting);

            return true;
        }

        private void RemoveSettingWhere(H2Settings settings, string group, Predicate<string> filter)
        {
            if (!settings.Settings.ContainsKey(group))
            {
                return;
            }

            var list = settings.Settings[group];
            // Matches are copied to an array before any removal, so the list is not changed while
            // the Where query is still enumerating it.
            var items = list.Where(s => filter(s.Name)).ToArray();

            foreach (var item in items)
            {
                list.Remove(item);
            }
        }
    }
}
