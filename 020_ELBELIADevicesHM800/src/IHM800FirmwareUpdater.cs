using System;
using System.ComponentModel;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Update progress is reported through events; a handler can cancel through the CancelEventArgs
    /// of FirmwareUpdateStarting.
    /// </summary>
    public interface IHM800FirmwareUpdater : IDevice
    {
        /// <summary>
        /// Invoked immediately before a firmware update is processed.
        /// </summary>
        event EventHandler<CancelEventArgs> FirmwareUpdateStarting;

        /// <summary>
        /// Invoked repeatedly during the firmware update process.
        /// </summary>
        event EventHandler<ELBELIA.Devices.Firmware.FirmwareUpdatingEventArgs> FirmwareUpdating;

        /// <summary>
        /// Invoked when the firmware update has finished processing.
        /// </summary>
        event EventHandler FirmwareUpdateCompleted;

        /// <summary>
        /// With params the module list can be empty; which modules are then targeted is set by the
        /// implementation.
        /// </summary>
        void UpdateFirmware(string firmwarePath, params HM800Module[] modules);

        void UpdateFirmware(HM800Firmware firmware, params HM800Module[] modules);
    }
}
