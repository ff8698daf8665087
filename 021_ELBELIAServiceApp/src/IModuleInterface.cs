/*
 * Describes a module: its address, firmware version, boot loader state and serial, with async
 * calls to refresh the firmware version and serial, update firmware while raising progress events,
 * and set the node ID or serial.
 */
using System;
using System.Threading.Tasks;
using ELBELIA.Devices.VCG.Commands;

namespace ELBELIA.ServiceApp
{
    public interface IModuleInterface
    {
        byte Address { get; set; }
        Version FirmwareVersion { get; set; }
        bool InBootLoader { get; set; }
        string Serial { get; }
        event EventHandler<FirmwareUpdateProgressEventArgs> FirmwareUpdateProgressChanged;
        Task<Version> RefreshFirmwareVersion();
        Task<string> RefreshSerial();
        Task UpdateFirmwareVersion(string firmwarePath);
        Task SetNodeId(byte id);
        Task SetSerial(string serial);
    }
}
