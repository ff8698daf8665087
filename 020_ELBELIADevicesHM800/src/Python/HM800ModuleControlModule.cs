using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800.Python
{
    /// <summary>
    /// Python library module for common device controls.
    /// </summary>
    /// <remarks>
    /// <para><b>Summary</b></para>
    /// <para>
    /// Controls the resetting of device modules and the retrieval of serial numbers, build info, and hardware id.
    /// </para>
    /// <para><b>Usage Constraints</b></para>
    /// <para>
    /// None.
    /// </para>
    /// </remarks>
    public static class HM800ModuleControlModule
    {
        /// <summary>
        /// Device control for the H800.
        /// </summary>
        public class ModuleControl : HM800ControlBase<PlotCollector>
        {
            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="ModuleControl"/> class.
            /// </summary>
            /// <param name="device">The HM800 device.</param>
            /// <param name="logger">Logger for the device.</param>
            public ModuleControl(PlotCollector device, IDeviceLogger logger)
                : base(device, logger)
            {
            }

            #endregion Constructors


            /// <summary>
            /// Gets the available modules.
            /// </summary>
            public IList<HM800Module> get_available_modules()
            {
                // Only modules reporting a connection are returned, so the _all methods skip
                // disconnected ones.
                return Device.DeviceModules.OfType<HM800Module>().Where(module => module.ConnectionAvailable).ToList();
            }

            /// <summary>
            /// Determines whether the specified module is connected.
            /// </summary>
            /// <param name="module">The module.</param>
            public bool is_connected(HM800Module module)
            {
                // Reads the cached connection flag; no command is sent to the module.
                return module.ConnectionAvailable;
            }

            /// <summary>
            /// Retrieves the build info from the specified modules.
            /// </summary>
            /// <param name="module">The module.</param>
            /// <param name="timeout">The command timeout.</param>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            public void get_build_info(HM800Module module, int timeout = 5000)
            {
                // No null check on module; a null module fails inside the command when the lambda
                // runs.
                Execute(
                    () =>
                    {
                        Logger.InfoFormatted("Retrieving build info for the {0} module.", module.ModuleName);
                        return module.RetrieveBuildInfo();
                    },
                    timeout);
            }

            /// <summary>
            /// Retrieves the build info from all modules.
            /// </summary>
            /// <param name="timeout">The command timeout.</param>
            public void get_build_info_all(int timeout = 5000)
            {
                // The module list is taken at call time from modules currently reporting a
                // connection.
                get_build_info_multiple(get_available_modules(), timeout);
            }

            /// <summary>
            /// Retrieves the build info from the specified modules.
            /// </summary>
            /// <param name="modules">The modules.</param>
            /// <param name="timeout">The command timeout.</param>
            public void get_build_info_multiple(IList<HM800Module> modules, int timeout = 5000)
            {
                // Each module gets its own delegate, so the log name and the command always refer
                // to the same module.
                var commands = modules.Select(localModule => new Func<IDeviceCommandResult>(() =>
                {
                    Logger.InfoFormatted("Retrieving build info for the {0} module.", localModule.ModuleName);
                    return localModule.RetrieveBuildInfo();
                })).ToList();

                // An empty list passes an empty command set. All modules share the single timeout.
                ExecuteMultiple(commands, timeout);
            }

            /// <summary>
            /// Resets the specified module.
            /// (kills power to the module for about a second)
            /// 1. Planned use for the App.  When a module is disconnected then set it to Disconnected (either
            /// automatically as of H800 4.0, or manually for prior H800 versions) and power it down.
            /// 2. When needed, re-power it up and let the app auto-detect that it is connected.
            /// </summary>
            /// <param name="module">The module.</param>
            /// <param name="timeout">The command timeout.</param>
            public void reset_hard(HM800Module module, int timeout = 5000)
            {
                // A hard reset cuts power to the module, so it may report disconnected until it is
                // detected again.
                Execute(
                    () =>
                    {
                        Logger.InfoFormatted("Hard resetting the {0} module.", module.ModuleName);
                        return module.ResetHard();
                    },
                    timeout);
            }

            /// <summary>
            /// Resets all modules.
            /// (kills power to the module for about a second)
            /// 1. Planned use for the App.  When a module is disconnected then set it to Disconnected (either
            /// automatically as of H800 4.0, or manually for prior H800 versions) and power it down.
            /// 2. When needed, re-power it up and let the app auto-detect that it is connected.
            /// </summary>
            /// <param name="timeout">The command timeout.</param>
            public void reset_hard_all(int timeout = 5000)
            {
                // Resets every connected module, so the whole set may drop their connections
                // together.
                reset_hard_multiple(get_available_modules(), timeout);
            }

            /// <summary>
            /// Resets the specified modules.
            /// (kills power to the module for about a second)
            /// 1. Planned use for the App.  When a module is disconnected then set it to Disconnected (either
            /// automatically as of H800 4.0, or manually for prior H800 versions) and power it down.
            /// 2. When needed, re-power it up and let the app auto-detect that it is connected.
            /// </summary>
            /// <param name="modules">The modules.</param>
            /// <param name="timeout">The command timeout.</param>
            public void reset_hard_multiple(IList<HM800Module> modules, int timeout = 5000)
            {
                // Delegates are built eagerly with ToList, so the module list is read once, before
                // any reset happens.
                var commands = modules.Select(localModule => new Func<IDeviceCommandResult>(() =>
                {
                    Logger.InfoFormatted("Hard resetting the {0} module.", localModule.ModuleName);
                    return localModule.ResetHard();
                })).ToList();

                // Order follows the given list.
                ExecuteMultiple(commands, timeout);
            }

            /// <summary>
            /// Resets the specified module.
            /// </summary>
            /// <param name="module">The module.</param>
            /// <param name="timeout">The command timeout.</param>
            public void reset_soft(HM800Module module, int timeout = 5000)
            {
                // Unlike reset_hard, this sends the soft reset command.
                Execute(
                    () =>
                    {
                        Logger.InfoFormatted("Soft resetting the {0} module.", module.ModuleName);
                        return module.ResetSoft();
                    },
                    timeout);
            }

            /// <summary>
            /// Resets all modules.
            /// </summary>
            /// <param name="timeout">The command timeout.</param>
            public void reset_soft_all(int timeout = 5000)
            {
                // Only modules that are connected when this is called are included.
                reset_soft_multiple(get_available_modules(), timeout);
            }

            /// <summary>
            /// Resets the specified modules.
            /// </summary>
            /// <param name="modules">The modules.</param>
            /// <param name="timeout">The command timeout.</param>
            public void reset_soft_multiple(IList<HM800Module> modules, int timeout = 5000)
            {
                // Same shape as the other _multiple methods: one logged command per module.
                var commands = modules.Select(localModule => new Func<IDeviceCommandResult>(() =>
                {
                    Logger.InfoFormatted("Soft resetting the {0} module.", localModule.ModuleName);
                    return localModule.ResetSoft();
                })).ToList();

                // Runs under one shared timeout.
                ExecuteMultiple(commands, timeout);
            }

            /// <summary>
            /// Retrieves the serial number from the specified module.
            /// </summary>
            /// <param name="module">The module.</param>
            /// <param name="timeout">The command timeout.</param>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            public void get_serial_number(HM800Module module, int timeout = 5000)
            {
                // The serial number arrives through the command result; this method returns
                // nothing.
                Execute(
                    () =>
                    {
                        Logger.InfoFormatted("Retrieving the serial number for the {0} module.", module.ModuleName);
                        return module.RetrieveSerialNumber();
                    },
                    timeout);
            }

            /// <summary>
            /// Retrieves the serial number from all modules.
            /// </summary>
            /// <param name="timeout">The command timeout.</param>
            public void get_serial_number_all(int timeout = 5000)
            {
                // Disconnected modules are left out by get_available_modules.
                get_serial_number_multiple(get_available_modules(), timeout);
            }

            /// <summary>
            /// Retrieves the serial number from the specified modules.
            /// </summary>
            /// <param name="modules">The modules.</param>
            /// <param name="timeout">The command timeout.</param>
            public void get_serial_number_multiple(IList<HM800Module> modules, int timeout = 5000)
            {
                // Each module is read by its own command, in list order.
                var commands = modules.Select(localModule => new Func<IDeviceCommandResult>(() =>
                {
                    Logger.InfoFormatted("Retrieving the serial number for the {0} module.", localModule.ModuleName);
                    return localModule.RetrieveSerialNumber();
                })).ToList();

                // An empty list sends no commands.
                ExecuteMultiple(commands, timeout);
            }

            /// <summary>
            /// Retrieves the hardware ID from the specified module.
            /// </summary>
            /// <param name="module">The module.</param>
            /// <param name="timeout">The command timeout.</param>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            public void get_hardware_id(HM800Module module, int timeout = 5000)
            {
                // Same pattern as get_serial_number, with the hardware id command.
                Execute(
                    () =>
                    {
                        Logger.InfoFormatted("Retrieving the hardware id for the {0} module.", module.ModuleName);
                        return module.RetrieveHardwareId();
                    },
                    timeout);
            }

            /// <summary>
            /// Retrieves the hardware ID from all modules.
            /// </summary>
            /// <param name="timeout">The command timeout.</param>
            public void get_hardware_id_all(int timeout = 5000)
            {
                // Only connected modules are queried.
                get_hardware_id_multiple(get_available_modules(), timeout);
            }

            /// <summary>
            /// Retrieves the hardware ID from the specified modules.
            /// </summary>
            /// <param name="modules">The modules.</param>
            /// <param name="timeout">The command timeout.</param>
            public void get_hardware_id_multiple(IList<HM800Module> modules, int timeout = 5000)
            {
                // One command per module, built before any is sent.
                var commands = modules.Select(localModule => new Func<IDeviceCommandResult>(() =>
                {
                    Logger.InfoFormatted("Retrieving the hardware id for the {0} module.", localModule.ModuleName);
                    return localModule.RetrieveHardwareId();
                })).ToList();

                // All reads share one timeout.
                ExecuteMultiple(commands, timeout);
            }
        }
    }
}
