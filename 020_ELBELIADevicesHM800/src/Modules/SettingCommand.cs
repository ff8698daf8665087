using System;
using ELBELIA.Devices.Commands;

namespace ELBELIA.Devices.HM800.Modules
{
    /// <summary>
    /// Holds the logic for refreshing and storing a setting.
    /// </summary>
    public class SettingCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingCommand"/> class.
        /// </summary>
        /// <param name="storeCommand">The store command.</param>
        /// <param name="refreshCommand">The refresh command.</param>
        public SettingCommand(Func<DeviceCommandCallback, IDeviceCommandResult> storeCommand, Func<IDeviceCommandResult> refreshCommand)
        {
            // Both delegates are stored as given, without null checks.
            StoreCommand = storeCommand;
            RefreshCommand = refreshCommand;
        }

        /// <summary>
        /// Gets the command to store the setting.
        /// </summary>
        public Func<DeviceCommandCallback, IDeviceCommandResult> StoreCommand { get; }

        /// <summary>
        /// Gets the command to refresh the setting.
        /// </summary>
        public Func<IDeviceCommandResult> RefreshCommand { get; }
    }
}
